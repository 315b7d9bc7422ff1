namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Device List column constant.
    /// </summary>
    public static class ConfigConstantsDeviceListColumn
    {
        /// <summary>
        /// Device status
        /// </summary>
        public const string DeviceStatus = "device_status";

        /// <summary>
        /// Model name
        /// </summary>
        public const string ModelName = "model_name";

        /// <summary>
        /// Toner/Ink volume
        /// </summary>
        public const string TonerInkVolume = "toner_ink_volume";

        /// <summary>
        /// Host name
        /// </summary>
        public const string NodeName = "node_name";

        /// <summary>
        /// IP address
        /// </summary>
        public const string IpAddress = "ip_address";

        /// <summary>
        /// Serial number
        /// </summary>
        public const string SerialNumber = "serial_number";

        /// <summary>
        /// MAC address
        /// </summary>
        public const string MacAddress = "mac_address";

        /// <summary>
        /// Location
        /// </summary>
        public const string Location = "location";

        /// <summary>
        /// Contact
        /// </summary>
        public const string Contact = "contact";

        /// <summary>
        /// Total page count
        /// </summary>
        public const string TotalPageCount = "total_page_count";

        /// <summary>
        /// Color page count
        /// </summary>
        public const string ColorPageCount = "color_page_count";

        /// <summary>
        /// Monochrome page count
        /// </summary>
        public const string MonochromePageCount = "monochrome_page_count";

        /// <summary>
        /// Firmware version: main
        /// </summary>
        public const string FirmVersionMain = "firm_version_main";

        /// <summary>
        /// Firmware version: sub
        /// </summary>
        public const string FirmVersionSub = "firm_version_sub";

        /// <summary>
        /// Updated date
        /// </summary>
        public const string UpdatedDate = "updated_date";

        /// <summary>
        /// Discovered date
        /// </summary>
        public const string DiscoveredDate = "discovered_date";

        /// <summary>
        /// Device log profile name(s)
        /// </summary>
        public const string DeviceLogProfiles = "device_log_profiles";

        /// <summary>
        /// Device notification profile name(s)
        /// </summary>
        public const string DeviceNotificationProfiles = "device_notification_profiles";

        /// <summary>
        /// Device master settings
        /// </summary>
        public const string DeviceMasterSettingsProfile = "device_master_settings_profiles";

        /// <summary>
        /// Activated functions
        /// </summary>
        public const string ActivatedFunctions = "activated_functions";

        /// <summary>
        /// Custom WEB UI version
        /// </summary>
        public const string CustomUiVersion = "customui_version";

        /// <summary>
        /// Custom WEB UI with writelock
        /// </summary>
        public const string CustomWriteLock = "customui_writelock";

        /// <summary>
        /// Online status
        /// </summary>
        public const string BrotherOnlineStatus = "brother_online_status";

        /// <summary>
        /// Connection type
        /// </summary>
        public const string ConnectionType = "connection_type";

        /// <summary>
        /// Edge device connection
        /// </summary>
        public const string EdgeClient = "edge_client";

        /// <summary>
        /// Azure profile
        /// </summary>
        public const string AzureProfile = "azure_profile";
    }
}
