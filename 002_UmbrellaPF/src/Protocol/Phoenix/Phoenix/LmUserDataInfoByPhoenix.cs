namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    using Umbrella.Common.Util;
    using Umbrella.PF.Protocol.Phoenix;

    /// <summary>
    /// Class that run Get LM UserData Info.
    /// </summary>
    public class LmUserDataInfoByPhoenix : PhoenixClientBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LmUserDataInfoByPhoenix" /> class.
        /// </summary>
        /// <param name="username">Username (Optional)</param>
        /// <param name="password">Password (Optional)</param>
        public LmUserDataInfoByPhoenix(string username = "Public", string password = "0000") :
            base(username, password, "GET", true)
        {
        }

        /// <summary>
        /// Method of running Get LM UserData Info.
        /// </summary>
        /// <param name="address">The ip address which run the Get Lm UserData Info.</param>
        /// <returns>
        /// The encoded UserData Json string.
        /// </returns>
        public async Task<(string, HttpStatusCode)> GetLmUserDataInfoAsync(string address)
        {
            try
            {
                string strUri = IpUtil.GetUrl(address, "phoenix/userdata/getinfo", null);
                var content = new ByteArrayContent(Encoding.ASCII.GetBytes("success"));
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                using (HttpResponseMessage response = await HttpClient.GetAsync(strUri).ConfigureAwait(continueOnCapturedContext: false))
                {
                    var enc = System.Text.Encoding.UTF8;
                    // A UTF-8 reader with byte order mark detection decodes by the BOM, or as
                    // UTF-8 if there is none, regardless of any charset in the Content-Type
                    // header.
                    using (var respStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext: false))
                    using (var reader = new System.IO.StreamReader(respStream, enc, true))
                    {
                        string message = await reader.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
                        this.Log($"Response : {response.StatusCode} - {message}");
                        // The whole body is logged and returned for every status; a non-success
                        // reply does not throw.
                        return (message, response.StatusCode);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log(string.Format("Exception : {0}", ex));
                // The status is produced locally, so a genuine 500 from the device and a local
                // failure differ only in that the body here is null.
                return (null, HttpStatusCode.InternalServerError);
            }
        }
    }
}
