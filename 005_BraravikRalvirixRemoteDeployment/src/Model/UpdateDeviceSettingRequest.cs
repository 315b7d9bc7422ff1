/*
 * Request body that SetBrowserSetting serializes for the settings endpoint. The JsonProperty
 * names, not the C# names, decide the keys the device receives. For example, SavePasswords goes
 * out as savePassword and RestrictUsageForUsers goes out as restrictUsageforUsers.
 */
using Newtonsoft.Json;

namespace Braravik.Ralvirix.RemoteDeployment.Model
{
    internal class UpdateDeviceSettingRequest
    {
        [JsonProperty(PropertyName = "initialPage")]
        public string InitialPage { get; set; }

        [JsonProperty(PropertyName = "savePassword")]
        public bool SavePasswords { get; set; }

        [JsonProperty(PropertyName = "saveFormData")]
        public bool SaveFormData { get; set; }

        [JsonProperty(PropertyName = "saveCookie")]
        public bool SaveCookie { get; set; }

        [JsonProperty(PropertyName = "storeApplicationCache")]
        public bool StoreApplicationCache { get; set; }

        [JsonProperty(PropertyName = "restrictUsageforUsers")]
        public bool RestrictUsageForUsers { get; set; }

        [JsonProperty(PropertyName = "checkSSLError")]
        public bool CheckSSLError { get; set; }
    }
}
