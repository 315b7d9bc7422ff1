namespace Umbrella.PF.Protocol.Phoenix.InitAdmin
{
    using System;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Util;

    /// <summary>
    /// Sets the first administrator password of a device that still has its initial one; the
    /// request carries no credentials.
    /// </summary>
    public class InitAdmin : PhoenixClientBase
    {
        /// <summary>
        /// No username or password is passed, so the request to set the initial password goes out
        /// without credentials.
        /// </summary>
        public InitAdmin()
            : base(null, null, "POST", true)
        {
        }

        public async Task<CallbackResult> ChangeInitialPasswordAsync(string address, string newPassword)
        {
            try
            {
                string strUri = IpUtil.GetUrl(address, "phoenix/init_admin", null);
                // The body is {"password": newPassword}, and a null password is written as a JSON
                // null rather than left out.
                var content = new StringContent(JsonConvert.SerializeObject(new { password = newPassword }), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await HttpClient.PostAsync(strUri, content).ConfigureAwait(false))
                {
                    this.Log($"Response : {response.StatusCode}");
                    // Only the status code is used, and any answer body is ignored.
                    return ConvertResult(response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                this.Log(string.Format("Exception : {0}", ex));
                return CallbackResult.ConnectionFailed;
            }
        }
    }
}
