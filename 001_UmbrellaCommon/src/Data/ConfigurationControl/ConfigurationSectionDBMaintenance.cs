/*
 * Database maintenance settings bound to the ConfigConstantsDbMaintenance keys through SectionKey
 * and JsonProperty attributes. Defaults come from the property initializers, and ValidationValue
 * gives each numeric setting its allowed range. InsertNewKey fills in a value only when
 * IsKeyExists does not yet report the key, so a value already present is not overwritten.
 */
using System;
using Newtonsoft.Json;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;
using Umbrella.Common.Util;
using log4net;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [Serializable]
    public class ConfigurationSectionDbMaintenance : ConfigurationSectionBase
    {
        [SectionKey(ConfigConstantsDbMaintenance.Mode, true)]
        [JsonProperty("mode")]
        public MethodFilter Mode { get; set; }

        /// <summary>
        /// Writes val through the KeyPropertyTable entry for the key and then marks the key as
        /// present, so a second call for the same key returns early. A key missing from
        /// KeyPropertyTable is dropped without any error.
        /// </summary>
        public void InsertNewKey(string key, object val)
        {
            if (IsKeyExists(key))
            {
                //ignore "Already exist"
                return;
            }

            if (KeyPropertyTable.ContainsKey(key))
            {
                KeyPropertyTable[key].SetValue(this, val);
                SetKeyExists(key, true);
            }
        }

        [SectionKey(ConfigConstantsDbMaintenance.Enable, true)]
        [JsonProperty("enable")]
        public bool Enable { get; set; } = true;

        [SectionKey(ConfigConstantsDbMaintenance.MaintenanceInterval, true)]
        [ValidationValue(1, 365)]
        [JsonProperty("maintenance.interval")]
        public int MaintenanceInterval { get; set; } = 30;

        [SectionKey(ConfigConstantsDbMaintenance.PrintVolumeEnable, true)]
        [JsonProperty("print_volume.enable")]
        public bool PrintVolumeEnable { get; set; } = true;

        [SectionKey(ConfigConstantsDbMaintenance.PrintVolumePeriodMonths, true)]
        [ValidationValue(1, 120)]
        [JsonProperty("print_volume.period.months")]
        public int PrintVolumePeriodMonths { get; set; } = 24;

        /// <summary>
        /// Zero is allowed here, unlike the period settings, whose minimum is 1.
        /// </summary>
        [SectionKey(ConfigConstantsDbMaintenance.PrintVolumeMaxNumber, true)]
        [ValidationValue(0, 500000)]
        [JsonProperty("print_volume.max.number")]
        public int PrintVolumeMaxNumber { get; set; } = 100000;

        [SectionKey(ConfigConstantsDbMaintenance.TaskLogEnable, true)]
        [JsonProperty("task_log.enable")]
        public bool TaskLogEnable { get; set; } = true;

        [SectionKey(ConfigConstantsDbMaintenance.TaskLogPeriodMonths, true)]
        [ValidationValue(1, 120)]
        [JsonProperty("task_log.period.months")]
        public int TaskLogPeriodMonths { get; set; } = 24;

        [SectionKey(ConfigConstantsDbMaintenance.TaskLogMaxNumber, true)]
        [ValidationValue(0, 1000)]
        [JsonProperty("task_log.max.number")]
        public int TaskLogMaxNumber { get; set; } = 200;
    }
}
