/*
 * Key strings that ConfigurationSectionDbMaintenance binds to its properties through SectionKey
 * attributes. The print volume and task log groups each pair an enable flag with a period in
 * months and a maximum number.
 */
namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    public class ConfigConstantsDbMaintenance
    {
        #region const for configuration
        //keys
        public const string Enable = "enable";
        public const string Mode = "mode";
        public const string MaintenanceInterval = "maintenance.interval";

        public const string PrintVolumeEnable = "print_volume.enable";
        public const string PrintVolumePeriodMonths = "print_volume.period.months";
        public const string PrintVolumeMaxNumber = "print_volume.max.number";

        public const string TaskLogEnable = "task_log.enable";
        public const string TaskLogPeriodMonths = "task_log.period.months";
        public const string TaskLogMaxNumber = "task_log.max.number";
        #endregion
    }
}
