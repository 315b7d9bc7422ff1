/*
 * Request body for RegisterShortcut; each JsonProperty sets the exact key sent to the shortcut
 * endpoint: url, name or iconResource.
 */
namespace Braravik.Ralvirix.RemoteDeployment.Model
{
    using Newtonsoft.Json;

    internal class RegisterRequest
    {
        [JsonProperty(PropertyName = "url")]
        public string EccUrl { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string ShortcutText { get; set; }

        [JsonProperty(PropertyName = "iconResource")]
        public string Base64Image { get; set; }
    }
}
