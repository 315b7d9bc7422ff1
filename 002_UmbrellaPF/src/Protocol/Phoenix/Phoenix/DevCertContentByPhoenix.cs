namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Umbrella.Common.Util;

    /// <summary>
    /// Fetches the PEM content of one device certificate entry, selected by its 1-based index.
    /// </summary>
    public class DevCertContentByPhoenix : PhoenixClientBase
    {
        private const string DefaultUsername = "Public";
        private const string DefaultPassword = "0000";

        public DevCertContentByPhoenix(string username = DefaultUsername, string password = DefaultPassword)
            : base(username, password, "GET", true)
        { }

        /// <summary>
        /// Retrieves the PEM content of the pair certificate from the device via the phoenix content endpoint.
        /// </summary>
        /// <param name="address">Device IP address.</param>
        /// <param name="entryIdx">
        /// Phoenix certificate entry index (1-based). This value is recorded in the pair certificate key name.
        /// </param>
        /// <returns>
        /// A tuple containing:
        /// - Item1: Retrieved certificate content (PEM string), or empty string when not available.
        /// - Item2: HTTP status code returned by the device.
        /// </returns>
        public async Task<(string, HttpStatusCode)> GetDevCertContentAsync(string address, int entryIdx)
        {
            // Input checks return BadRequest without any network call, so this 400 never came from
            // the device.
            if (string.IsNullOrEmpty(address))
            {
                Log("Invalid address (null or empty).");
                return (string.Empty, HttpStatusCode.BadRequest);
            }

            // entry_idx is 1-based; zero and negative values are rejected here.
            if (entryIdx < 1)
            {
                Log(string.Format("Invalid entry_idx: {0}. Must be 1 or greater.", entryIdx));
                return (string.Empty, HttpStatusCode.BadRequest);
            }

            try
            {
                // Note: Use "search_key=id" and entry_idx to target a specific certificate entry.
                string param = string.Format("search_key=id&entry_idx={0}&data_type=cert_only", entryIdx);
                // For example, entryIdx 2 gives the query
                // "search_key=id&entry_idx=2&data_type=cert_only".
                string strUri = IpUtil.GetUrl(address, @"phoenix/pki/certjob/device_cert/content", param);

                // Note:
                // - Certificate server may reject requests with no authentication (PhoenixClientBase handles credentials).
                // - The content endpoint uses GET.
                using (HttpResponseMessage response = await HttpClient.GetAsync(strUri).ConfigureAwait(false))
                {
                    string pem = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    Log(string.Format("Response : HttpStatusCode:{0}", response.StatusCode));

                    // The body is returned for every status, so on failure Item1 may hold error
                    // text from the device rather than PEM.
                    return (pem, response.StatusCode);
                }
            }
            catch (HttpRequestException hre)
            {
                // Every status from the catch blocks is produced locally: transport errors become
                // BadGateway, cancellation or timeout RequestTimeout, and anything else
                // InternalServerError, each with an empty string.
                Log("HTTP Request Error: " + hre.Message);
                return (string.Empty, HttpStatusCode.BadGateway);
            }
            catch (OperationCanceledException)
            {
                Log("Request canceled or timeout");
                return (string.Empty, HttpStatusCode.RequestTimeout);
            }
            catch (Exception ex)
            {
                Log(string.Format("Unexpected error: {0} - {1}", ex.GetType().FullName, ex));
                return (string.Empty, HttpStatusCode.InternalServerError);
            }
        }
    }
}
