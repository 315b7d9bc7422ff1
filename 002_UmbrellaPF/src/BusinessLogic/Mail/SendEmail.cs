/*
 * Sends one e-mail through SmtpWrapper using the settings in SmtpConfig and reports the outcome as
 * an UmbrellaCallbackResult. The config's auth and SSL choices are mapped onto the wrapper's
 * enums, the send runs as a thread-pool task, and its result code decides between Success and
 * SmtpSendFail.
 */
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Umbrella.Common.Data;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Protocol.Smtp;

namespace Umbrella.PF.BusinessLogic.Mail
{
    public static class SendEmail
    {
        public static async Task<UmbrellaCallbackResult> Send(
            string title,
            string message,
            string fromAddress,
            string toAddress,
            SmtpWrapper.BrSmtpEncoding lang,
            SmtpConfig smtpConfig,
            string attachedFilePath = "",
            int timeout = 30,
            string fileContent = "" )
        {
            string SmtpServerName = smtpConfig.ServerName;
            int SmtpPortNumber = smtpConfig.ServerPort;
            string AuthUsername = smtpConfig.AuthUsername;
            string AuthPassword = smtpConfig.AuthPassword;
            // Only SettingAuth.SmtpAuth turns authentication on; every other value, including Off
            // (which equals None), maps to None.
            SmtpWrapper.AuthMethodType AuthType = smtpConfig.Auth == SmtpConfig.SettingAuth.SmtpAuth ? SmtpWrapper.AuthMethodType.SmtpAuth : SmtpWrapper.AuthMethodType.None;
            SmtpWrapper.EncryptionType EncryptionMode = SmtpWrapper.EncryptionType.None;
            // Ssl maps to Ssl and Tls maps to Tls; any other value leaves encryption off.
            if (smtpConfig.Ssl == SmtpConfig.SettingSsl.Ssl)
            {
                EncryptionMode = SmtpWrapper.EncryptionType.Ssl;
            }
            else if (smtpConfig.Ssl == SmtpConfig.SettingSsl.Tls)
            {
                EncryptionMode = SmtpWrapper.EncryptionType.Tls;
            }
            bool VerifyCertFlag = smtpConfig.SslVerifyCertificate;

            var smtp = new SmtpWrapper(SmtpServerName, SmtpPortNumber, AuthType, EncryptionMode, VerifyCertFlag, AuthUsername, AuthPassword);

            // This method does not open the attachment. It passes only the file name, with
            // fileContent alongside it, and an empty path gives an empty name.
            var attachedFileName = Path.GetFileName(attachedFilePath);

            var tasks = new[]{
                Task.Run(() =>
                smtp.SendMail_TextAndAttached(
                    title,
                    toAddress,
                    fromAddress,
                    lang,
                    timeout,
                    message,
                    attachedFileName,
                    "Ver.0.01",
                    fileContent,
                    "",
                    "",
                    "",
                    ""))}
                .ToList();

            // The infinite delay never finishes, so this await ends only when the send task does;
            // the timeout argument is applied inside the wrapper call instead. If the send throws,
            // this await does not throw, but reading Result below raises an AggregateException.
            await Task.WhenAny(Task.WhenAll(tasks.ToArray()), Task.Delay(Timeout.Infinite)).ConfigureAwait(false);

            // The task has finished by this point, so reading Result does not block. Any code from
            // the wrapper other than Success becomes SmtpSendFail.
            CallbackResult callbackResult = (tasks.Any(t => t.Result.Item1 != SmtpWrapperResult.Success)) ? CallbackResult.SmtpSendFail : CallbackResult.Success;

            return new UmbrellaCallbackResult()
            {
                Result = callbackResult
            };
        }
    }
}
