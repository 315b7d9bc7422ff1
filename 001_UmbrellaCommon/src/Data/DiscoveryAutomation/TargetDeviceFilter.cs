/*
 * Holds one target device condition of a discovery automation: its type, its filter text and a
 * cached smart filter name, under snake_case JSON keys.
 */
using System;
using Umbrella.Common.Util;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.DiscoveryAutomation
{
    public class TargetDeviceFilter
    {
        [JsonProperty("type")]
        public TargetDeviceFilterType Type { get; set; }

        [JsonProperty("filter")]
        public string Filter { get; set; }

        [JsonProperty("smart_filter_name")]
        public string SmartFilterName { get; set; }

        public string ToJSON()
        {
            return JsonUtil.Serialize(this);
        }
    }
}
