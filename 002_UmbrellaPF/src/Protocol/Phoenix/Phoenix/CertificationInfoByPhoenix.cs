namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Util;
    using Umbrella.PF.Protocol.Phoenix;

    /// <summary>
    /// Class that runs Get Certification Information.
    /// </summary>
    public class CertificationInfoByPhoenix : PhoenixClientBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificationInfoByPhoenix" /> class.
        /// </summary>
        /// <param name="username">Username (Optional)</param>
        /// <param name="password">Password (Optional)</param>
        public CertificationInfoByPhoenix(string username = "Public", string password = "0000") :
            base(username, password, "GET", true)
        {
        }

        /// <summary>
        /// Method of querying the certification information.
        /// </summary>
        /// <param name="address">The ip address to query the certification information.</param>
        /// <param name="certificateType">The type of certification.</param>
        /// <returns>
        /// A tuple containing the certification information and the HttpStatusCode from the http response.
        /// The HttpStatusCode is HttpStatusCode.InternalServerError If it was failed with exception.
        /// </returns>
        public async Task<(string, HttpStatusCode)> GetCertInfoAsync(
            string address,
            CertificateType certificateType = CertificateType.preinstall)
        {
            try
            {
                // The enum name is lowercased for the query, so CertificateType.preinstall becomes
                // "name=preinstall"; renaming an enum member changes the request sent.
                string strUri = IpUtil.GetUrl(address, "phoenix/device_info", $"src=cert&name={certificateType.ToString().ToLowerInvariant()}");
                var content = new ByteArrayContent(Encoding.ASCII.GetBytes("success"));
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                // A non-success status does not throw; the body and status are returned as
                // received so the caller can map the status, for example through ConvertResult.
                using (HttpResponseMessage response = await HttpClient.GetAsync(strUri).ConfigureAwait(continueOnCapturedContext: false))
                {
                    var status = response.StatusCode;
                    string message = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                    this.Log($"Response : {status} - {message}");

                    string message2 = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                    return (message2, response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                this.Log(string.Format("Exception : {0}", ex));
                // InternalServerError here is produced locally for an exception, not sent by the
                // device; ConvertResult maps it to InvalidParam, the same as a real 500, and only
                // the null body tells the two apart.
                return (null, HttpStatusCode.InternalServerError);
            }
        }
    }
}
