using Newtonsoft.Json;

namespace Umbrella.Common.Data.BrotherOnlineRegistration
{
    /// <summary>
    /// The proxy a device uses to reach the online registration service.
    /// </summary>
    public class ProxySettings
    {
        [JsonProperty("enable")] public bool Enable { get; set; }
        [JsonProperty("server")] public string Server { get; set; }
        [JsonProperty("port")] public int Port { get; set; }
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
    }
}
