namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using System.Net.Http;
    using System.Threading.Tasks;

    using Umbrella.Common.Util;
    using Umbrella.PF.Protocol.Phoenix;

    /// <summary>
    /// Class that runs User Data Reset.
    /// </summary>
    public class ResetLmUserDataByPhoenix : PhoenixClientBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResetLmUserDataByPhoenix" /> class.
        /// </summary>
        /// <param name="username">Username (Optional)</param>
        /// <param name="password">Password (Optional)</param>
        public ResetLmUserDataByPhoenix(string username = "Public", string password = "0000") :
            base(username, password, "POST", true)
        {
        }

        /// <summary>
        /// Method of running User Data Reset.
        /// </summary>
        /// <param name="address">The ip address which run the User Data Reset.</param>
        /// <returns>
        /// The result of the User Data Reset.
        /// <c>True</c>If it was successfully OK.
        /// <c>False</c>If it was failed.
        /// <c>Null</c>If it was failed with exception.
        /// </returns>
        public async Task<bool?> ResetLmUserDataAsync(string address)
        {
            try
            {
                // The command endpoint is posted a single byte, 0x06, as an octet-stream; that
                // byte is the command payload, so changing it changes what the device is asked to
                // do.
                string strUri = IpUtil.GetUrl(address, "phoenix/command", null);
                var content = new ByteArrayContent(new byte[] { 0x06 });
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                using (HttpResponseMessage response = await HttpClient.PostAsync(strUri, content).ConfigureAwait(continueOnCapturedContext: false))
                {
                    var status = response.StatusCode;
                    string message = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                    this.Log($"Response : {status} - {message}");

                    // Any 2xx counts as true; the body is read only for the log.
                    return response.IsSuccessStatusCode;
                }
            }
            catch (System.Exception ex)
            {
                this.Log(string.Format("Exception : {0}", ex));
                // Null means the request itself failed, so callers need to check HasValue before
                // treating false as a refusal by the device.
                return null;
            }
        }
    }
}
