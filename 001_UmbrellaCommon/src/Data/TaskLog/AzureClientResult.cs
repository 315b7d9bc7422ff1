/*
 * JSON shapes for a client task log entry: a callback result under "result", and client id, name
 * and profile under "client_info". Missing keys leave fields null.
 */
using Umbrella.Common.Data.Result;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.TaskLog
{
    public class AzureClientResult
    {
        [JsonProperty("result")]
        public CallbackResult Result;

        [JsonProperty("client_info")]
        public ClientInfo ClientInfo;
    }

    public class ClientInfo
    {
        [JsonProperty("client_id")]
        public string ClientId;

        [JsonProperty("client_name")]
        public string ClientName;

        [JsonProperty("profile_name")]
        public string ProfileName;
    }
}
