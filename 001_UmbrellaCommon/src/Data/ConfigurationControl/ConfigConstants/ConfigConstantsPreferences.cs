namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Preferences constant.
    /// </summary>
    public static class ConfigConstantsPreferences
    {
        /// <summary>
        /// Language
        /// </summary>
        public const string Language = "lang";

        /// <summary>
        /// Enable Status Refresh
        /// </summary>
        public const string StatusRefreshEnable = "status_refresh.enable";

        /// <summary>
        /// Network device polling interval
        /// </summary>
        public const string StatusRefreshNetworkInterval = "status_refresh.network.interval";

        /// <summary>
        /// USB device polling interval
        /// </summary>
        public const string StatusRefreshUsbInterval = "status_refresh.usb.interval";

        /// <summary>
        /// Enable Discovery On Startup
        /// </summary>
        public const string DiscoveryOnStartupEnable = "discovery_on_startup.enable";

        /// <summary>
        /// Date format
        /// </summary>
        public const string DateFormat = "dateformat";

        /// <summary>
        /// Connection Max
        /// Default is 0. It mean No limit.
        /// </summary>
        public const string ConnectionMax = "connection.max";
    }
}
