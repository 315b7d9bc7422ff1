/*
 * Records when a client's refresh and discovery runs started and ended, serialized under
 * snake_case JSON names; each time stays null until set.
 */
using Newtonsoft.Json;
using System;

namespace Umbrella.Common.Data.Azure
{
    public class ClientProgressData
    {
        [JsonProperty(PropertyName = "refresh_starttime")]
        public DateTimeOffset? RefreshStartTime;

        [JsonProperty(PropertyName = "refresh_endtime")]
        public DateTimeOffset? RefreshEndTime;

        [JsonProperty(PropertyName = "discover_starttime")]
        public DateTimeOffset? DiscoverStartTime;

        [JsonProperty(PropertyName = "discover_endtime")]
        public DateTimeOffset? DiscoverEndTime;
    }
}
