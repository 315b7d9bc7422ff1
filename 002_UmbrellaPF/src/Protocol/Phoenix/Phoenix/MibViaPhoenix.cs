namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Util;
    using Umbrella.PF.Control.Phoenix;

    /// <summary>
    /// Sets MIB items through the device's web API: one JSON request of keys and values, one
    /// status per item in the answer.
    /// </summary>
    public class MibViaPhoenix : PhoenixClientBase
    {
        public MibViaPhoenix(string username, string password)
            : base(username, password, "POST", true)
        {
        }

        /// <summary>
        /// Returns the HTTP result and, when some items failed, the status of each item.
        /// </summary>
        public async Task<(CallbackResult, List<MibStatusCode>)> PostMibAsync(string address, Request request)
        {
            try
            {
                string strUri = IpUtil.GetUrl(address, "phoenix/mib", null);
                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await HttpClient.PostAsync(strUri, content).ConfigureAwait(false))
                {
                    string message = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    this.Log($"Response : {response.StatusCode} - {message}");
                    var result = ConvertResult(response.StatusCode);
                    if (result != CallbackResult.Success)
                    {
                        // An HTTP failure returns an empty list, not a status for each item.
                        return (result, new List<MibStatusCode>());
                    }

                    // A missing Items list gives no statuses, which the check below counts as
                    // success. Status text that fails the case-insensitive parse becomes Other.
                    var statuses = (JsonConvert.DeserializeObject<Response>(message)?.Items ?? new List<Result>())
                        .Select(item => Enum.TryParse(item.Status, true, out MibStatusCode code) ? code : MibStatusCode.Other)
                        .ToList();
                    // The status list is returned only when at least one item failed. It is empty
                    // both on full success and on HTTP failure, so only the CallbackResult tells
                    // those two apart.
                    return statuses.All(code => code == MibStatusCode.Success)
                               ? (CallbackResult.Success, new List<MibStatusCode>())
                               : (CallbackResult.PartialDeviceReport, statuses);
                }
            }
            catch (Exception ex)
            {
                this.Log(string.Format("Exception : {0}", ex));
                return (CallbackResult.ConnectionFailed, new List<MibStatusCode>());
            }
        }
    }
}
