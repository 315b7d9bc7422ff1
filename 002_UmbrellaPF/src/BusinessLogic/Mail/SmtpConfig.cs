/*
 * Holds the SMTP server address, credentials and the auth and encryption choices that SendEmail
 * maps onto SmtpWrapper options.
 */
namespace Umbrella.PF.BusinessLogic.Mail
{
    public class SmtpConfig
    {
        /// <summary>
        /// Off and On have the same numeric values as None and SmtpAuth, so either name gives the
        /// same setting.
        /// </summary>
        public enum SettingAuth
        {
            None = 0,
            SmtpAuth,
            // the names 007 (SettingCommand) sets
            Off = None, On = SmtpAuth,
        }

        /// <summary>
        /// The aliases share values with the first three members, so SendEmail's checks for Ssl and
        /// Tls also match On and Automatic.
        /// </summary>
        public enum SettingSsl
        {
            None = 0,
            Ssl,
            Tls,
            // the names 007 (SettingCommand) sets: On is SSL, Automatic is TLS
            Off = None, On = Ssl, Automatic = Tls,
        }

        public string ServerName { get; set; }

        public int ServerPort { get; set; }

        public string AuthUsername { get; set; }

        public string AuthPassword { get; set; }

        public SettingAuth Auth { get; set; }

        public SettingSsl Ssl { get; set; }

        public bool SslVerifyCertificate { get; set; }

    }
}
