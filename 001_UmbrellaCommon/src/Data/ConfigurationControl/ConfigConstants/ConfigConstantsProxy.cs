namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Proxy constant.
    /// </summary>
    public static class ConfigConstantsProxy
    {
        /// <summary>
        /// Mode
        /// </summary>
        public const string Mode = "mode";

        /// <summary>
        /// IP Address/FQDN
        /// </summary>
        public const string Server = "server";

        /// <summary>
        /// Port
        /// </summary>
        public const string Port = "port";

        /// <summary>
        /// User name
        /// </summary>
        public const string UserName = "user_name";

        /// <summary>
        /// Password
        /// </summary>
        public const string Password = "password";
    }
}
