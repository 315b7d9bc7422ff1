/*
 * Describes a tree of filter entries read from JSON: a root with a children_list, and nodes that
 * each hold a message_id, a json_path and their own children_list, nested to any depth.
 * Required.Default lets any key be absent, leaving that property null, so code walking the tree
 * must handle null Children.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace MassDeploymentTool.Models
{
    public class FilterSettingsRoot
    {
        [JsonProperty("children_list", Required = Required.Default)]
        public Collection<FilterSetting> Children
        {
            get;
            private set;
        }
    }

    [JsonObject(Description = "Secure Function Lock")]
    public class FilterSetting
    {
        [JsonProperty("message_id", Required = Required.Default)]
        public string MessageID
        {
            get;
            private set;
        }

        [JsonProperty("json_path", Required = Required.Default)]
        public string JsonPath
        {
            get;
            private set;
        }

        [JsonProperty("children_list", Required = Required.Default)]
        public Collection<FilterSetting> Children
        {
            get;
            private set;
        }
    }

    public static class FilterSettingsManager
    {
        public static FilterSettingsRoot CreateFilterSettings(string jsonText)
        {
            // Json.NET fills the private setters because the properties carry JsonProperty.
            return JsonConvert.DeserializeObject<FilterSettingsRoot>(jsonText);
        }
    }
}
