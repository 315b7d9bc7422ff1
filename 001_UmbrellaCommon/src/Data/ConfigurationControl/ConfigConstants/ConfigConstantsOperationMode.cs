namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Operation mode constant.
    /// </summary>
    public static class ConfigConstantsOperationMode
    {
        /// <summary>
        /// Enable advanced operation mode
        /// </summary>
        public const string AdvancedModeEnable = "advanced_mode.enable";

        /// <summary>
        /// Enable encrypt PJL
        /// </summary>
        public const string CryptPjl = "crypt_pjl";

        /// <summary>
        /// Enable Custom UI
        /// </summary>
        public const string CustomUi = "custom_ui";
    }
}
