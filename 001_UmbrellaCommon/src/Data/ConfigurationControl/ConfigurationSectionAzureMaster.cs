using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     The [Azure.Master] section: this installation's id as the master of its edge clients, and
    ///     how long instant tasks are kept.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionAzureMaster : ConfigurationSectionBase
    {
        [SectionKey("mode_master_id", true)]
        [ValidationLength(0, 255)]
        public string ModeMasterId { get; private set; } = string.Empty;

        /// <summary>Set from the Azure mode at load, never read from the file.</summary>
        public bool IsMaster { get; set; }

        [SectionKey("task.maintenance_interval_hour", true)]
        [ValidationValue(1, 8760)]
        public int TaskMaintenanceIntervalHour { get; set; } = 24;

        [SectionKey("task.valid_period_hour", true)]
        [ValidationValue(1, 8760)]
        public int TaskValidPeriodHour { get; set; } = 168;
    }
}
