/*
 * Sends a fixed English test mail through EmailUtil.DoSend with the given SMTP settings and
 * US-ASCII encoding, and reports only whether the send succeeded. The body is built from message
 * texts plus the local host name and the product version read through AppInfo.
 */
using Umbrella.PF.Control.EmailControl;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Message;
using Umbrella.Common.Util;
using Umbrella.PF.Protocol.Smtp;
using static Umbrella.PF.Protocol.Smtp.SmtpWrapper;
using System;
using System.Linq;
using System.Net;

namespace Umbrella.PF.BusinessLogic.Test
{
    public static class SmtpTest
    {
        /// <summary>
        /// Returns true only for SmtpWrapperResult.Success; the error text returned by DoSend is dropped. The
        /// body is sent as US-ASCII.
        /// </summary>
        public static bool SendEmailTest(string title, String from, String emailTo, ConfigurationSectionSmtpSettings config)
        {
            var result = EmailUtil.DoSend(title, Body(), from, emailTo, BrSmtpEncoding.UsAscii, config);
            if(result.Item1 == SmtpWrapperResult.Success)
            {
                return true;
            }
            return false;
        }

        private static string Body()
        {
            // Lines are joined with Environment.NewLine, so the separator follows the running
            // platform rather than being fixed.
            string backSlash = Environment.NewLine;    // "\r\n";

            // The layout is the first fixed message, an empty line, the second fixed message, then
            // the computer-name line and the software-version line. The last line has no trailing
            // line break.
            string body =
                // Fixed character strings
                Smtp2Str.GetMessage(SmtpMessageId.BODY_FIXED_MSG1, MessageConstants.LanguageId.English) + backSlash +
                backSlash +
                Smtp2Str.GetMessage(SmtpMessageId.BODY_FIXED_MSG2, MessageConstants.LanguageId.English) + backSlash +
                Smtp2Str.GetMessage(SmtpMessageId.BODY_COMPUTER_NAME, MessageConstants.LanguageId.English) + GetPcName() + backSlash +

                Smtp2Str.GetMessage(SmtpMessageId.BODY_SOFTWARE_VERSION, MessageConstants.LanguageId.English) + AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath);

            return body;
        }

        private static string GetPcName()
        {
            // PC名を取得
            try
            {
                string hostname = Dns.GetHostName();

                // Both an empty host name and any lookup exception yield an empty string, so the
                // body is still built, with a blank computer name.
                if (!string.IsNullOrEmpty(hostname))
                {
                    return (hostname);
                }
                else
                {
                    return (string.Empty);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
                return (string.Empty);
            }
        }
    }
}
