using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Represent SMTP configuration section.
    /// </summary>
    /// <seealso cref="Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionSmtpSettings : ConfigurationSectionBase
    {
        /// <summary>
        /// Gets the authentication.
        /// </summary>
        /// <value>
        /// The authentication.
        /// </value>
        [SectionKey("smtp.auth", true)]
        public SmtpSettingAuth Auth { get; set; }
        /// <summary>
        /// Gets the SSL.
        /// </summary>
        /// <value>
        /// The SSL.
        /// </value>
        [SectionKey("smtp.ssl", true)]
        public SmtpSettingSsl Ssl { get; set; }
        /// <summary>
        /// Gets the name of the server.
        /// </summary>
        /// <value>
        /// The name of the server.
        /// </value>
        [SectionKey("smtp.server.name", true)]
        [ValidationRegEx("^[\\x20-\\x7E\\s]+$")]
        [ValidationLength(0, 255)]
        public string ServerName { get; private set; } = string.Empty;
        /// <summary>
        /// Gets the server port.
        /// </summary>
        /// <value>
        /// The server port.
        /// </value>
        [SectionKey("smtp.server.port", true)]
        [ValidationValue(1, 65535)]
        public int ServerPort { get; private set; } = 25;
        /// <summary>
        /// Gets the authentication username.
        /// </summary>
        /// <value>
        /// The authentication username.
        /// </value>
        [SectionKey("smtp.auth.username", true)]
        [ValidationRegEx("^[\\x20-\\x7E\\s]+$")]
        [ValidationLength(0, 255)]
        public string AuthUsername { get; private set; } = string.Empty;
        /// <summary>
        /// Gets the authentication password.
        /// </summary>
        /// <value>
        /// The authentication password.
        /// </value>
        [SectionKey("smtp.auth.password")]
        [ValidationRegEx("^[\\x20-\\x7E\\s]+$")]
        [CipherKey("00000000000000000000000000000000")]
        [ValidationLength(1, 255)]
        public string AuthPassword { get; private set; } = string.Empty;
        /// <summary>
        /// Gets or sets a value indicating whether [SSL verify certificate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [SSL verify certificate]; otherwise, <c>false</c>.
        /// </value>
        [SectionKey("smtp.ssl.verify_certificate", true)]
        public bool SslVerifyCertificate { get; set; } = true;
    }
}
