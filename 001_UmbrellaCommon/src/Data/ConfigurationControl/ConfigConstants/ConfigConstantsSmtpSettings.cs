namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Smtp Settings constant.
    /// </summary>
    public static class ConfigConstantsSmtpSettings
    {
        /// <summary>
        /// SmtpServerName
        /// </summary>
        public const string SmtpServerName = "smtp.server.name";

        /// <summary>
        /// Port
        /// </summary>
        public const string SmtpServerPort = "smtp.server.port";

        /// <summary>
        /// SMTP Authentication
        /// </summary>
        public const string SmtpAuth = "smtp.auth";

        /// <summary>
        /// Account name
        /// </summary>
        public const string SmtpAuthUserName = "smtp.auth.username";

        /// <summary>
        /// Password
        /// </summary>
        public const string SmtpAuthPassword = "smtp.auth.password";

        /// <summary>
        /// SSL/TLS
        /// </summary>
        public const string SmtpSsl = "smtp.ssl";

        /// <summary>
        /// Verify certificate
        /// </summary>
        public const string SmtpSslVerifyCertificate = "smtp.ssl.verify_certificate";
    }
}
