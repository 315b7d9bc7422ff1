namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Configuration section constant
    /// This constant is used when retrieving data from ini files.
    /// </summary>
    public static class ConstIniSection
    {
        /// <summary>
        /// Installation section
        /// </summary>
        public const string Installation = "Installation";

        /// <summary>
        /// Device targeting section
        /// </summary>
        public const string DeviceTarget = "DeviceTarget";

        /// <summary>
        /// Section for IP range setting for device targeting
        /// </summary>
        public const string DeviceTargetIpRange = "DeviceTarget.IPRange";

        /// <summary>
        /// Section for device log collection
        /// </summary>
        public const string DeviceLog = "DeviceLog";

        /// <summary>
        /// Profiled section for device log collection
        /// </summary>
        public const string DeviceLogProfile = "DeviceLog.Profile";

        /// <summary>
        /// Section for scheduling device log collection
        /// </summary>
        public const string DeviceLogProfileSchedule = "DeviceLog.Profile.Schedule";

        /// <summary>
        /// Section for device status monitoring
        /// </summary>
        public const string DeviceStatus = "DeviceStatus";

        /// <summary>
        /// Profiled section for device status monitoring
        /// </summary>
        public const string DeviceStatusProfile = "DeviceStatus.Profile";

        /// <summary>
        /// Section for SMTP server settings
        /// </summary>
        public const string SmtpSettings = "SMTPSettings";

        /// <summary>
        /// Section for miscellaneous settings
        /// </summary>
        public const string Etc = "Etc";

        /// <summary>
        /// Section for SNMP settings
        /// </summary>
        public const string Snmp = "SNMP";

        /// <summary>
        /// Section for connection error device settings
        /// </summary>
        public const string ConnectionErrorDevice = "ConnectionErrorDevice";

        /// <summary>
        /// Section for scheduling device targeting
        /// </summary>
        public const string DeviceTargetSchedule = "DeviceTarget.Schedule";

        /// <summary>
        /// Section for device status thresholds
        /// </summary>
        public const string DeviceStatusThreshold = "DeviceStatus.Threshold";

        /// <summary>
        /// Section for proxy settings
        /// </summary>
        public const string Proxy = "Proxy";

        /// <summary>
        /// Section for static group settings
        /// </summary>
        public const string StaticGroup = "StaticGroup";

        /// <summary>
        /// Section for smart filter settings
        /// </summary>
        public const string SmartFilter = "SmartFilter";

        /// <summary>
        /// Section for user preferences
        /// </summary>
        public const string Preferences = "Preferences";

        /// <summary>
        /// Section for security settings
        /// </summary>
        public const string Security = "Security";

        /// <summary>
        /// Operation mode section
        /// </summary>
        public const string OperationMode = "OperationMode";

        /// <summary>
        /// Solution-specific section
        /// </summary>
        public const string Solution = "Solution";

        /// <summary>
        /// Section for device list profiling
        /// </summary>
        public const string DeviceListProfile = "DeviceList.Profile";

        /// <summary>
        /// Section for scheduling device list profiling
        /// </summary>
        public const string DeviceListSchedule = "DeviceList.Profile.Schedule";

        /// <summary>
        /// Settings section for the device list columns
        /// </summary>
        public const string DeviceListColumn = "DeviceListColumn";

        /// <summary>
        /// Section for Azure connection settings
        /// </summary>
        public const string SectionAzureConnect = "Azure";

        /// <summary>
        /// プロファイルセクション
        /// </summary>
        public const string SectionAzureProfile = "Azure.Profile";

        /// <summary>
        /// Dashboard section
        /// </summary>
        public const string SectionDashBoard = "DashBoard";

        /// <summary>
        /// Section for master settings on Azure
        /// </summary>
        public const string SectionAzureMaster = "Azure.Master";
    }
}
