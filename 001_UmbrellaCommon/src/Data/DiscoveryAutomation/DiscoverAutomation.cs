/*
 * Describes JSON shapes for discovery automation. ConfigProfiles groups four lists of
 * configuration sections under snake_case keys. EveryThingButBaseContractResolver leaves out
 * properties declared on a type named ConfigurationSectionBase. ApplyAction names one profile and
 * turns itself into JSON through JsonUtil.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Reflection;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.DiscoveryAutomation
{
    public class ConfigProfiles
    {
        [JsonProperty("device_log_profiles")]
        public List<ConfigurationSectionDeviceLogProfile> DeviceLogProfiles { get; set; }
        [JsonProperty("device_status_profiles")]
        public List<ConfigurationSectionDeviceStatusProfile> DeviceStatusProfiles { get; set; }
        [JsonProperty("static_groups")]
        public List<ConfigurationSectionStaticGroup> StaticGroups { get; set; }
        [JsonProperty("smart_filters")]
        public List<ConfigurationSectionSmartFilter> SmartFilters { get; set; }
    }

    public class EveryThingButBaseContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            // The check compares the simple type name, so properties a derived section declares
            // itself are still serialized, while any member whose declaring type is that base is
            // dropped. Returning null here gives the member no JSON property.
            if (member.DeclaringType != null && member.DeclaringType.Name == "ConfigurationSectionBase")
                return null;

            return base.CreateProperty(member, memberSerialization);
        }
    }

    public class ApplyAction
    {
        [JsonProperty("profile_type")]
        public ProfileType ProfileType { get; set; }

        [JsonProperty("profile_id")]
        public string ProfileId { get; set; }

        [JsonProperty("profile_name")]
        public string ProfileName { get; set; }

        public string ToJSON()
        {
            return JsonUtil.Serialize<ApplyAction>(this);
        }
    }
}
