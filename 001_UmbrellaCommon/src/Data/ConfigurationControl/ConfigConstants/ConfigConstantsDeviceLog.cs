namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Device log constant.
    /// </summary>
    public static class ConfigConstantsDeviceLog
    {
        /// <summary>
        /// Active
        /// </summary>
        public const string Active = "active";

        /// <summary>
        /// Device log ID
        /// </summary>
        public const string Id = "id";

        /// <summary>
        /// Device log name
        /// </summary>
        public const string Name = "name";

        /// <summary>
        /// Device informations: Device Status
        /// </summary>
        public const string LogItemStatus = "logitem.status";

        /// <summary>
        /// Device information: Consumable meter
        /// </summary>
        public const string LogItemConsumableMeter = "logitem.consumable_meter";

        /// <summary>
        /// Device information: Consumable Replace
        /// </summary>
        public const string LogItemConsumableReplace = "logitem.consumable_replace";

        /// <summary>
        /// Device information: Jam Count
        /// </summary>
        public const string LogItemJamCount = "logitem.jam_count";

        /// <summary>
        /// Device information: Error History
        /// </summary>
        public const string LogItemErrorHistories = "logitem.error_histories";

        /// <summary>
        /// Device information: Toner Remaining Life
        /// </summary>
        public const string LogItemInkTonerRemainingLife = "logitem.ink_toner_remaining_life";

        /// <summary>
        /// Device information: Toner Coverage
        /// </summary>
        public const string LogItemCoverage = "logitem.coverage";

        /// <summary>
        /// Whether mail is enabled.
        /// </summary>
        public const string OutputEmail = "output.email";

        /// <summary>
        /// Whether file is enabled.
        /// </summary>
        public const string OutputFile = "output.file";

        /// <summary>
        /// Log file format
        /// </summary>
        public const string Logformat = "logformat";

        /// <summary>
        /// Email Address : From
        /// </summary>
        public const string EmailFrom = "email.from";

        /// <summary>
        /// Email Address : To
        /// </summary>
        public const string EmailTo = "email.to";

        /// <summary>
        /// Disable connection error device
        /// </summary>
        public const string DisableConnectionErrorDevice = "disable_connection_error_device";

        /// <summary>
        /// Daily Collection
        /// </summary>
        public const string DailyCollection = "daily_collection";

        /// <summary>
        /// Checksum
        /// </summary>
        public const string Checksum = "checksum";

        /// <summary>
        /// Date format
        /// </summary>
        public const string DateFormat = "dateformat";

        /// <summary>
        /// Connection Error Device Without LogItem
        /// </summary>
        public const string ConnectionErrorDeviceWithoutLogitem = "connection_error_device_without_logitem";

        /// <summary>
        /// Email subject
        /// </summary>
        public const string EmailSubject = "email.subject";

        /// <summary>
        /// Log file Name
        /// </summary>
        public const string Logfilename = "logfilename";

        /// <summary>
        /// Device Log Provisioning
        /// Device Information: Log File Folder
        /// </summary>
        public const string DeviceLogFileFolder = "device_log_file_folder";
    }
}
