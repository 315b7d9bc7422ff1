namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    using Umbrella.Common.Util;
    using Umbrella.PF.Protocol.Phoenix;

    /// <summary>
    /// Register the certificate on the device with Phoenix.
    /// </summary>
    public class CertificateByPhoenix : PhoenixClientBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateByPhoenix" /> class.
        /// </summary>
        /// <param name="username">Username (Optional)</param>
        /// <param name="password">Password (Optional)</param>
        public CertificateByPhoenix(string username = "Public", string password = "0000") : 
            base(username, password, "GET", true)
        {
        }

        /// <summary>
        /// It executes the registration of the certificate of the device.
        /// </summary>
        /// <param name="address">The IP address of the device.</param>
        /// <returns>
        /// Success: <c>true</c>, Failure: <c>false</c>, Exception: <c>null</c>.
        /// </returns>
        public async Task<bool?> CertificateAsync(string address)
        {
            // Any exception, including an unreachable device or a malformed address, becomes null
            // so callers can tell it apart from a non-success HTTP reply.
            try
            {
                string strUri = IpUtil.GetUrl(address, "phoenix/device_info", "src=template");
                var content = new ByteArrayContent(Encoding.ASCII.GetBytes("success"));
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                // The shared client also sends the "X-HTTP-Method-Override: GET" header set by the
                // base constructor. The body is an octet-stream carrying the ASCII bytes of
                // "success".
                using (HttpResponseMessage response = await HttpClient.PostAsync(strUri, content).ConfigureAwait(continueOnCapturedContext: false))
                {
                    var status = response.StatusCode;
                    string message = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                    this.Log($"Response : {status} - {message}");

                    // Any 2xx status counts as true, not only 200; the body is read only for the
                    // log.
                    return response.IsSuccessStatusCode;
                }
            }
            catch (System.Exception ex)
            {
                this.Log(string.Format("Exception : {0}", ex));
                return null;
            }
        }
    }
}
