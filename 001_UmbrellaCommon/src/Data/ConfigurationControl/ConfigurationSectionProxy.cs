using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionProxy.
    /// </summary>
    /// <seealso cref="Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionProxy : ConfigurationSectionBase
    {
        ///     Enum ProxyMode
        public enum ProxyMode
        {
            /// <summary>
            ///     The automatic
            /// </summary>
            [EnumKeyValInfo("Auto")] Auto,

            /// <summary>
            ///     The manual
            /// </summary>
            [EnumKeyValInfo("Manual")] Manual
        }

        /// <summary>
        ///     Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        [SectionKey("mode", true)]
        public ProxyMode Mode { get; set; }

        /// <summary>
        ///     Gets the server.
        /// </summary>
        /// <value>The server.</value>
        [SectionKey("server", true)]
        [ValidationLength(0, 80)]
        public string Server { get; private set; } = string.Empty;

        /// <summary>
        ///     Gets the port.
        /// </summary>
        /// <value>The port.</value>
        [SectionKey("port", true)]
        [ValidationValue(1, 65535)]
        public int ServerPort { get; private set; } = 8080;

        /// <summary>
        ///     Gets the name of the username.
        /// </summary>
        /// <value>The name of the username.</value>
        [SectionKey("user_name", true)]
        [ValidationRegEx(@"^[\x20-\x7E\s]+$")]
        [ValidationLength(0, 32)]
        public string Username { get; private set; } = string.Empty;

        /// <summary>
        ///     Gets the password.
        /// </summary>
        /// <value>The password.</value>
        [SectionKey("password")]
        [ValidationRegEx(@"^[\x20-\x7E\s]+$")]
        [CipherKey("PROXY_PASSWORD_CIPHER_KEY")]
        [ValidationLength(0, 32)]
        public string Password { get; private set; } = string.Empty;
    }
}
