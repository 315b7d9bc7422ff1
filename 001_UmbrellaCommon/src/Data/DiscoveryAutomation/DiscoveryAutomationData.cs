/*
 * Holds a discovery automation rule: name, active flag, target device filters and apply actions.
 * Both lists are public fields used for JSON and are stored in the database as text through
 * properties that convert them with JsonUtil. CanBecomeActive checks both lists against a
 * ConfigurationControl, and UpdateProfilesName copies current names from that configuration onto
 * the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Db;
using System.ComponentModel.DataAnnotations.Schema;
using Umbrella.Common.Util;
using Newtonsoft.Json;
using Umbrella.Common.Data.ConfigurationControl;

namespace Umbrella.Common.Data.DiscoveryAutomation
{
    [Table("DiscoveryAutomation")]
    public class DiscoveryAutomationData
    {
        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        [JsonProperty("discovery_automation_id")]
        public long? DiscoveryAutomationId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// New instances start active; this flag is not tied to CanBecomeActive here.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        [JsonProperty("active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Not mapped to a column; the database reads and writes TargetDeviceFiltersString instead,
        /// while JSON uses this field.
        /// </summary>
        [NotMapped]
        [JsonProperty("target_device_filters")]
        public List<TargetDeviceFilter> TargetDeviceFilters = new List<TargetDeviceFilter>();

        /// <summary>
        /// Hidden from JSON so the filters are not written twice.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [JsonIgnore]
        public string TargetDeviceFiltersString
        {
            get { return JsonUtil.GetStringFromClassList(TargetDeviceFilters); }
            // Assigning replaces the list with a newly parsed one, so references to the old list
            // go stale.
            set { TargetDeviceFilters = JsonUtil.GetClassListFromString<TargetDeviceFilter>(value); }
        }

        [NotMapped]
        [JsonProperty("apply_actions")]
        public List<ApplyAction> ApplyActions = new List<ApplyAction>();

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [JsonIgnore]
        public string ApplyActionsString
        {
            get { return JsonUtil.GetStringFromClassList(ApplyActions); }
            set { ApplyActions = JsonUtil.GetClassListFromString<ApplyAction>(value); }
        }

        /// <summary>
        /// Both checks must pass, so an empty filter list or an empty action list never qualifies.
        /// </summary>
        public bool CanBecomeActive(ConfigurationControl.ConfigurationControl config)
        {
            return HasValidTargetDeviceFilter(config) && HasValidApplyAction(config);
        }

        private bool HasValidTargetDeviceFilter(ConfigurationControl.ConfigurationControl config)
        {
            // True when some smart-filter entry names an Id present in SectionSmartFilter; a null
            // config or section makes every entry false.
            var hasValidFilterID = TargetDeviceFilters
                                .Where(filter => filter.Type == TargetDeviceFilterType.SmartFilterID)
                                .Select(filter => config?.SectionSmartFilter?.Any(x => x.Id == filter.Filter) == true)
                                .Any(valid => valid);

            if (hasValidFilterID) return true;

            // Other filter types need no lookup: non-empty Filter text is enough, so an unresolved
            // smart filter beside one such filter still passes.
            return TargetDeviceFilters
                .Where(filter => filter.Type != TargetDeviceFilterType.SmartFilterID)
                .Any(filter => !string.IsNullOrEmpty(filter.Filter));
        }


        private bool HasValidApplyAction(ConfigurationControl.ConfigurationControl config)
        {
            // One resolvable action suffices; Notification actions are looked up among device
            // status profiles, and other types never count.
            return ApplyActions.Select(action =>
            {
                switch (action.ProfileType)
                {
                    case ProfileType.StaticGroup:
                        return config?.SectionStaticGroup?.Any(x => x.Id == action.ProfileId) == true;
                    case ProfileType.DeviceLog:
                        return config?.SectionDeviceLogProfile?.Any(x => x.Id == action.ProfileId) == true;
                    case ProfileType.Notification:
                        return config?.SectionDeviceStatusProfile?.Any(x => x.Id == action.ProfileId) == true;
                    default:
                        return false;
                }
            }).Any(valid => valid);
        }

        public void UpdateProfilesName(ConfigurationControl.ConfigurationControl config)
        {
            // ToList gives access to ForEach; the names are set on the filter objects the list
            // holds.
            TargetDeviceFilters
                .Where(filter => filter.Type == TargetDeviceFilterType.SmartFilterID)
                .ToList()
                .ForEach(filter =>
                {
                    // Keeps the previous name when config, the section or the matching entry is
                    // missing.
                    filter.SmartFilterName = config?.SectionSmartFilter?.FirstOrDefault(x => x.Id == filter.Filter)?.GroupName ?? filter.SmartFilterName;
                });
            ApplyActions.ToList().ForEach(action =>
            {
                switch (action.ProfileType)
                {
                    case ProfileType.StaticGroup:
                        // Static groups supply GroupName, the two profile kinds supply Name; other
                        // types are left unchanged.
                        action.ProfileName = config?.SectionStaticGroup?.FirstOrDefault(x => x.Id == action.ProfileId)?.GroupName ?? action.ProfileName;
                        break;
                    case ProfileType.DeviceLog:
                        action.ProfileName = config?.SectionDeviceLogProfile?.FirstOrDefault(x => x.Id == action.ProfileId)?.Name ?? action.ProfileName;
                        break;
                    case ProfileType.Notification:
                        action.ProfileName = config?.SectionDeviceStatusProfile?.FirstOrDefault(x => x.Id == action.ProfileId)?.Name ?? action.ProfileName;
                        break;
                }
            });
        }
    }
}
