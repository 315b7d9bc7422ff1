namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Azure connection constant.
    /// </summary>
    public static class ConfigConstantsAzureConnect
    {
        /// <summary>
        /// Mode
        /// </summary>
        public const string Mode = "mode";
    }
}
