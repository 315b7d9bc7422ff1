namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Installation constant.
    /// </summary>
    public static class ConfigConstantsInstallation
    {
        /// <summary>
        /// Show EULA
        /// default = 1
        /// </summary>
        public const string ShowEula = "show_eula";

        /// <summary>
        /// Wheter no GUI desktop icon is appearance or not in installation.
        /// default = 0
        /// </summary>
        public const string NoGui = "nogui";

        /// <summary>
        /// Install destination
        /// default = ""
        /// </summary>
        public const string InstallFolder = "install_folder";

        /// <summary>
        /// Data destination.
        /// default = ""
        /// </summary>
        public const string DataFolder = "data_folder";

        /// <summary>
        /// Fixed-value determination for location tracking.
        /// default = 0
        /// </summary>
        public const string UsbLocation = "usb.location";

        /// <summary>
        /// Fixed-value determination for contact tracking.
        /// default = 0
        /// </summary>
        public const string UsbContact = "usb.contact";

        /// <summary>
        /// Enable Discover device
        /// </summary>
        public const string DiscoverDevice = "discover_device";
    }
}
