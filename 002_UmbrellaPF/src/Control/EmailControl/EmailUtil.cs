/*
 * Sends a mail with an optional text attachment, either through an OAuth capability or through a
 * configured SMTP server. The OAuth-aware overload does one of three things: it rejects a missing,
 * invalid or expired sign-in, hands the mail to the OAuth capability, or falls back to the
 * language-based SMTP overload. Both SMTP overloads read host, port, credentials, authentication
 * and encryption from the same settings section. They build one SmtpWrapper per call and return
 * its result tuple unchanged. They differ only in whether the mail encoding is derived from a
 * device language or passed in, and in whether the attachment name is given or cut from a path.
 */
using System;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;
using Umbrella.Common.Util.OAuth;
using Umbrella.PF.Protocol.Smtp;

namespace Umbrella.PF.Control.EmailControl
{
    internal static class EmailUtil
    {
        /// <summary>
        /// Sends with the OAuth account when useOAuth is set (the mail server's authentication is
        /// OAuth), else over SMTP like the overload below.
        /// </summary>
        public static Tuple<SmtpWrapperResult, string> DoSend(bool useOAuth, OAuthUtil oauthUtil, string title, string message, string fromAddress, string toAddress,
            DeviceStatusLanguage lang, ConfigurationSectionSmtpSettings smtpConfig, string fileName = "", string fileContent = "")
        {
            // With useOAuth false, oauthUtil is never read, so it may be null on this path.
            if (!useOAuth)
            {
                return DoSend(title, message, fromAddress, toAddress, lang, smtpConfig, fileName, fileContent);
            }

            // The ?. sends a null oauthUtil into this branch instead of throwing. The checks run
            // left to right, so OAuthData is inspected only after it is known to be non-null.
            if (oauthUtil?.OAuthCapability == null || oauthUtil.OAuthData == null || !oauthUtil.OAuthData.IsValid || oauthUtil.OAuthData.IsExpired)
            {
                return Tuple.Create(SmtpWrapperResult.ErrorFailure, "OAuth account is not signed in");
            }

            // Blocks the calling thread until the asynchronous send completes. The second element
            // of its result is discarded, so the returned message is empty on success and on
            // failure alike.
            var (success, _) = oauthUtil.OAuthCapability.DoSend(oauthUtil.OAuthData.AccessToken, title, message, fromAddress, toAddress, fileName, fileContent).GetAwaiter().GetResult();
            return Tuple.Create(success ? SmtpWrapperResult.Success : SmtpWrapperResult.ErrorFailure, string.Empty);
        }

        public static Tuple<SmtpWrapperResult, string> DoSend(
            string title, 
            string message, 
            string fromAddress, 
            string toAddress,
            DeviceStatusLanguage lang,
            ConfigurationSectionSmtpSettings smtpConfig,
            string fileName = "",
            string fileContent = "")
        {
            var host = smtpConfig.ServerName;
            var port = smtpConfig.ServerPort;
            var username = smtpConfig.AuthUsername;
            var password = smtpConfig.AuthPassword;
            // Any Auth value other than None selects Login with the configured user name and
            // password, not only one particular value.
            var authType = smtpConfig.Auth == SmtpSettingAuth.None ? 
                SmtpWrapper.AuthMethodType.AuthNone : SmtpWrapper.AuthMethodType.Login;
            var encryption = SmtpWrapper.EncryptionType.None;
            // Ssl and SslIgnoreCertificate select SSL, Tls selects TLS. Every other value,
            // including ones not listed, keeps None.
            switch (smtpConfig.Ssl)
            {
                case SmtpSettingSsl.Ssl:
                case SmtpSettingSsl.SslIgnoreCertificate:
                    encryption = SmtpWrapper.EncryptionType.Ssl;
                    break;
                case SmtpSettingSsl.Tls:
                    encryption = SmtpWrapper.EncryptionType.Tls;
                    break;
                case SmtpSettingSsl.None:
                default:
                    break;
            }
            // Certificate checking needs both the verify flag and a mode other than
            // SslIgnoreCertificate. For example, Ssl = SslIgnoreCertificate with
            // SslVerifyCertificate true still encrypts with SSL but passes false here.
            var certificate = smtpConfig.SslVerifyCertificate && smtpConfig.Ssl != SmtpSettingSsl.SslIgnoreCertificate;
            // A new wrapper is built on every call, so nothing is shared between sends.
            var smtp = new SmtpWrapper(host, port, authType, encryption, certificate, username, password);
            // The wrapper's tuple is returned as is. The last-but-one argument is the product
            // name, " Ver." and the product version, both looked up by AppInfo with
            // Pro4RegistryPath.
            return smtp.SendMail_TextAndAttached(
                title,
                toAddress,
                fromAddress,
                ConvertBrSmtpEncoding(lang),
                30,
                message,
                fileName,
                String.Format("{0} Ver.{1}", AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath)),
                fileContent);
        }

        /// <summary>
        /// Follows the same SMTP path as the overload above, but the caller supplies the mail
        /// encoding directly and passes a path whose file-name part becomes the attachment name.
        /// </summary>
        public static Tuple<SmtpWrapperResult, string> DoSend(
            string title,
            string message,
            string fromAddress,
            string toAddress,
            SmtpWrapper.BrSmtpEncoding lang,
            ConfigurationSectionSmtpSettings smtpConfig,
            string attachedFilePath = "",
            string fileContent = "")
        {
            var host = smtpConfig.ServerName;
            var port = smtpConfig.ServerPort;
            var username = smtpConfig.AuthUsername;
            var password = smtpConfig.AuthPassword;
            var authType = smtpConfig.Auth == SmtpSettingAuth.None ?
                SmtpWrapper.AuthMethodType.AuthNone : SmtpWrapper.AuthMethodType.Login;
            var encryption = SmtpWrapper.EncryptionType.None;
            switch (smtpConfig.Ssl)
            {
                case SmtpSettingSsl.Ssl:
                case SmtpSettingSsl.SslIgnoreCertificate:
                    encryption = SmtpWrapper.EncryptionType.Ssl;
                    break;
                case SmtpSettingSsl.Tls:
                    encryption = SmtpWrapper.EncryptionType.Tls;
                    break;
                case SmtpSettingSsl.None:
                default:
                    break;
            }
            var certificate = smtpConfig.SslVerifyCertificate && smtpConfig.Ssl != SmtpSettingSsl.SslIgnoreCertificate;
            var smtp = new SmtpWrapper(host, port, authType, encryption, certificate, username, password);
            // Only the last path segment is sent as the attachment name, so a full path to log.txt
            // yields just log.txt. The empty default stays empty.
            var fileName = System.IO.Path.GetFileName(attachedFilePath);
            return smtp.SendMail_TextAndAttached(
                title,
                toAddress,
                fromAddress,
                lang,
                30,
                message,
                fileName,
                String.Format("{0} Ver.{1}", AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath)),
                fileContent);
        }

        /// <summary>
        /// Maps a device language to the charset used for the mail. The five listed Western
        /// European languages and any language without a case all share Iso8859_1, so a newly added
        /// language gets that charset until a case is written for it.
        /// </summary>
        static SmtpWrapper.BrSmtpEncoding ConvertBrSmtpEncoding(DeviceStatusLanguage lang)
        {
            switch (lang)
            {
                case DeviceStatusLanguage.Japanese:
                    return SmtpWrapper.BrSmtpEncoding.Iso2022Jp;
                case DeviceStatusLanguage.ChineseSimple:
                    return SmtpWrapper.BrSmtpEncoding.Gb2312;
                case DeviceStatusLanguage.Russian:
                    return SmtpWrapper.BrSmtpEncoding.Windows1251;
                case DeviceStatusLanguage.Slovenian:
                    return SmtpWrapper.BrSmtpEncoding.Iso8859_2;
                case DeviceStatusLanguage.English:
                    return SmtpWrapper.BrSmtpEncoding.UsAscii;
                case DeviceStatusLanguage.French:
                case DeviceStatusLanguage.Germany:
                case DeviceStatusLanguage.Italian:
                case DeviceStatusLanguage.Portuguese:
                case DeviceStatusLanguage.Spanish:
                default:
                    return SmtpWrapper.BrSmtpEncoding.Iso8859_1;
            }
        }
    }
}
