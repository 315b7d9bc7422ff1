namespace Umbrella.PF.Protocol.Phoenix.CertificateDetailByPhoenix
{
    using System;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Util;

    /// <summary>
    /// Checks the administrator password like CertificateByPhoenix, but reports why a check
    /// failed as a CallbackResult.
    /// </summary>
    public class CertificateDetailByPhoenix : PhoenixClientBase
    {
        public CertificateDetailByPhoenix(string password)
            : base("admin", password, "GET", true)
        {
        }

        /// <summary>
        /// A fixed body is posted to device_info with the template query, and only the status code
        /// is used, never the answer body.
        /// </summary>
        public async Task<CallbackResult> CertificateAsync(string address)
        {
            try
            {
                string strUri = IpUtil.GetUrl(address, "phoenix/device_info", "src=template");
                var content = new ByteArrayContent(Encoding.ASCII.GetBytes("success"));
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                using (HttpResponseMessage response = await HttpClient.PostAsync(strUri, content).ConfigureAwait(false))
                {
                    this.Log($"Response : {response.StatusCode}");
                    var result = ConvertResult(response.StatusCode);
                    // An access violation here means the password was refused, so it becomes
                    // PasswordNotMatched, while every other result passes through unchanged.
                    return result == CallbackResult.AccessViolation ? CallbackResult.PasswordNotMatched : result;
                }
            }
            catch (Exception ex)
            {
                this.Log(string.Format("Exception : {0}", ex));
                // Any exception, a timed-out request included, is reported as ConnectionFailed.
                return CallbackResult.ConnectionFailed;
            }
        }
    }
}
