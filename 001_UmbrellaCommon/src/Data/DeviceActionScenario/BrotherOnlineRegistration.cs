/*
 * Carries an online registration request as JSON: a proxy edit flag, a PIN code, and a proxy
 * settings object.
 */
using Newtonsoft.Json;

namespace Umbrella.Common.Data.DeviceActionScenario
{
    public class BrotherOnlineRegistration
    {
        [JsonProperty("edit_proxy_settings")] public bool EditProxySettings;
        [JsonProperty("pin_code")] public string PinCode;
        [JsonProperty("proxy")] public Umbrella.Common.Data.BrotherOnlineRegistration.ProxySettings Proxy;
    }
}
