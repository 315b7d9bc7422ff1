/*
 * Holds one auto-configuration profile as a database row. The filter, scenario and result lists
 * live in public fields and are stored through text properties that turn them into JSON on read
 * and rebuild them on write; the start time is stored as an invariant-culture string.
 * CanBecomeActive checks the profile against a ConfigurationControl and a list of
 * DeviceMasterSettingsProfile objects. It needs both a usable target device filter and at least
 * one usable active action. The list fields start empty, so the checks can run on a new profile,
 * but assigning one of the string properties replaces the matching list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.AutoProvisioning
{
    [Table("AutoConfigurationProfile")]
    public class AutoConfigurationProfile
    {
        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey),
            JsonProperty("auto_configuration_id")]
        public long? AutoConfigurationId { get; set; }

        /// <summary>
        /// Database form of TargetDeviceFilters; JsonIgnore keeps this text out of JSON output,
        /// where the public list field already appears.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText),
            JsonIgnore]
        public string TargetDeviceFiltersString
        {
            get { return JsonUtil.GetStringFromClassList(TargetDeviceFilters); }
            set { TargetDeviceFilters = JsonUtil.GetClassListFromString<TargetDeviceFilter>(value); }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TriggerType Trigger { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText),
            JsonIgnore]
        public string DeviceActionScenarioDataListString
        {
            // Assigning this property replaces the whole DeviceActionScenarioDataList with a newly
            // built list rather than merging into it.
            get { return JsonUtil.Serialize(DeviceActionScenarioDataList); }
            set { DeviceActionScenarioDataList = JsonConvert.DeserializeObject<List<DeviceActionScenarioData>>(value); }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText),
            JsonIgnore]
        public string AutoConfigurationResultListString
        {
            get { return JsonUtil.GetStringFromClassList(AutoConfigurationResultList); }
            set { AutoConfigurationResultList = JsonUtil.GetClassListFromString<AutoConfigurationResult>(value); }
        }

        [NotMapped]
        public DateTimeOffset StartDateTime { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText),
            JsonIgnore]
        public string StartDateTimeString
        {
            // Round-trips StartDateTime through invariant-culture text, so the stored form does
            // not depend on the machine's culture.
            get { return StartDateTime.ToString(CultureInfo.InvariantCulture); }
            // Text that does not parse sets DateTimeOffset.MinValue instead of throwing, so a bad
            // stored value still loads.
            set { StartDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int AppliedDeviceNum { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int FailedDeviceNum { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool ExecutedFlag { get; set; }

        public bool CanBecomeActive(ConfigurationControl.ConfigurationControl config, List<DeviceMasterSettingsProfile> dmsList)
        {
            // Both checks must pass; because && short-circuits, the action check runs only when a
            // filter is valid. A null config or dmsList makes every ID-based lookup count as
            // invalid.
            return HasValidTargetDeviceFilter(config) && HasValidApplyAction(config, dmsList);
        }

        private bool HasValidTargetDeviceFilter(ConfigurationControl.ConfigurationControl config)
        {
            // A SmartFilterID filter counts only when its Filter equals the Id of some
            // config.SectionSmartFilter entry; a null config or section gives false through the ==
            // true comparison. Example: filter "a" with section Ids ["b"] fails here and falls
            // through to the next test.
            if (TargetDeviceFilters.Where(filter => filter.Type == TargetDeviceFilterType.SmartFilterID)
                                   .Select(filter => config?.SectionSmartFilter?.Any(x => x.Id == filter.Filter) == true)
                                   .Any(valid => valid)) return true;

            // Any other filter type is accepted when its Filter text is non-empty, with no lookup
            // in config. An empty filter list fails both tests and returns false.
            return TargetDeviceFilters.Where(filter => filter.Type != TargetDeviceFilterType.SmartFilterID)
                                      .Any(filter => !string.IsNullOrEmpty(filter.Filter));
        }

        private bool HasValidApplyAction(ConfigurationControl.ConfigurationControl config, List<DeviceMasterSettingsProfile> dmsList)
        {
            // Active actions other than AddToGroup and ApplyProfile need no lookup and make the
            // profile valid at once. Inactive actions are ignored in both steps.
            if (DeviceActionScenarioDataList.Where(x => x.Active &&
                                                        x.ActionTypeMainId != DeviceActionScenarioData.ActionType.AddToGroup &&
                                                        x.ActionTypeMainId != DeviceActionScenarioData.ActionType.ApplyProfile)
                                            .Any()) return true;

            return DeviceActionScenarioDataList
                   .Where(x => x.Active && (x.ActionTypeMainId == DeviceActionScenarioData.ActionType.AddToGroup || x.ActionTypeMainId == DeviceActionScenarioData.ActionType.ApplyProfile))
                   .Select(scenario =>
                            {
                                // AddToGroup and ApplyProfile carry their targets in the
                                // ActionParameter JSON; each ApplyActions entry is matched by
                                // ProfileId against the section of config that fits its
                                // ProfileType.
                                var actionParam = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                                return actionParam.AutoConfigurationTask.ApplyProfile.ApplyActions.Select(action =>
                                                  {
                                                      switch (action.ProfileType)
                                                      {
                                                          case ProfileType.StaticGroup:
                                                              return config?.SectionStaticGroup?.Any(x => x.Id == action.ProfileId) == true;
                                                          case ProfileType.DeviceLog:
                                                              return config?.SectionDeviceLogProfile?.Any(x => x.Id == action.ProfileId) == true;
                                                          case ProfileType.Notification:
                                                              return config?.SectionDeviceStatusProfile?.Any(x => x.Id == action.ProfileId) == true;
                                                          case ProfileType.DeviceMasterSettings:
                                                              // Device master settings profiles are looked up in
                                                              // dmsList by ProfileId, not in config.
                                                              return dmsList?.Any(x => x.ProfileId == action.ProfileId) == true;
                                                          default:
                                                              // Unknown profile types never count as valid.
                                                              return false;
                                                      }
                                                  });
                            })
                   .SelectMany(x => x)
                   .Any(valid => valid);
        }

        /// <summary>
        /// Each new instance gets a fresh Guid in format N: 32 hex digits with no hyphens.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileId { get; set; } = Guid.NewGuid().ToString("N");

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Name { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Working copy read by the validity checks; the database column is
        /// TargetDeviceFiltersString.
        /// </summary>
        [NotMapped]
        public List<TargetDeviceFilter> TargetDeviceFilters = new List<TargetDeviceFilter>();

        [NotMapped]
        public List<DeviceActionScenarioData> DeviceActionScenarioDataList = new List<DeviceActionScenarioData>();

        [NotMapped]
        public List<AutoConfigurationResult> AutoConfigurationResultList = new List<AutoConfigurationResult>();
    }
}
