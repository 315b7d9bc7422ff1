// Written from its callers (EmailUtil, SendEmail, SmtpTest, Bralenix's SMTP check): the wrapper over the
// printer maker's native brsmtp.dll is not part of this tree, so the mail goes out through MailKit/MimeKit.
using System;
using System.Net.Sockets;
using System.Text;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace Umbrella.PF.Protocol.Smtp
{
    /// <summary>
    /// Sends text mail, with up to three attachments, and checks a mail server.
    /// </summary>
    public class SmtpWrapper
    {
        /// <summary>
        /// The authentication of the SMTP server; callers name the two values in several ways.
        /// </summary>
        public enum AuthMethodType
        {
            /// <summary>
            /// The aliases share values, so None, AuthNone and NoAuth compare equal, and only
            /// SmtpAuth (1) makes Run log in.
            /// </summary>
            None = 0,
            AuthNone = None,
            NoAuth = None,
            SmtpAuth = 1,
            Login = SmtpAuth,
            PlainText = SmtpAuth,
        }

        /// <summary>
        /// The encryption of the connection: Ssl is SMTP over SSL, Tls is STARTTLS.
        /// </summary>
        public enum EncryptionType
        {
            /// <summary>
            /// Ssl maps to SslOnConnect and Tls to StartTls, and any other value connects without
            /// encryption.
            /// </summary>
            None = 0,
            Ssl = 1,
            SMTPS = Ssl,
            Tls = 2,
            StartTLS = Tls,
        }

        /// <summary>
        /// The character set of subject, body and attachment. Base64 sends UTF-8 in base64.
        /// </summary>
        public enum BrSmtpEncoding
        {
            /// <summary>
            /// These members have no explicit values, so their order sets their numbers (UsAscii 0
            /// through Base64 6), and reordering them changes those numbers.
            /// </summary>
            UsAscii,
            Iso8859_1,
            Iso8859_2,
            Iso2022Jp,
            Gb2312,
            Windows1251,
            Base64,
        }

        readonly string host;
        readonly int port;
        readonly AuthMethodType auth;
        readonly EncryptionType encryption;
        readonly bool verifyCertificate;
        readonly string username;
        readonly string password;

        public SmtpWrapper(string host, int port, AuthMethodType auth, EncryptionType encryption, bool verifyCertificate, string username, string password)
        {
            this.host = host;
            this.port = port;
            this.auth = auth;
            this.encryption = encryption;
            this.verifyCertificate = verifyCertificate;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Sends one text mail; each non-empty file name adds an attachment holding its content.
        /// Returns the result and, on failure, the error text.
        /// </summary>
        public Tuple<SmtpWrapperResult, string> SendMail_TextAndAttached(
            string subject, string toAddress, string fromAddress, BrSmtpEncoding encoding, int timeout, string message,
            string fileName1, string xMailer, string fileContent1,
            string fileName2 = "", string fileContent2 = "", string fileName3 = "", string fileContent3 = "")
        {
            // An empty host or address is rejected before any connection is made, with an empty
            // error text.
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(toAddress) || string.IsNullOrEmpty(fromAddress))
            {
                return Tuple.Create(SmtpWrapperResult.ErrorParameter, string.Empty);
            }
            MimeMessage mail;
            try
            {
                // An address that fails to parse or an encoding lookup that fails throws here and
                // is reported as ErrorBody with the exception text.
                mail = CreateMessage(subject, toAddress, fromAddress, encoding, message, xMailer,
                    new[] { fileName1, fileName2, fileName3 }, new[] { fileContent1, fileContent2, fileContent3 });
            }
            catch (Exception e)
            {
                return Tuple.Create(SmtpWrapperResult.ErrorBody, e.Message);
            }
            // The send runs after connect and login, so a failure while sending is reported as
            // ErrorFailure.
            return Run(timeout, client => client.Send(mail));
        }

        /// <summary>
        /// Connects, and logs in where authentication is set, without sending.
        /// </summary>
        public SmtpWrapperResult CheckMailServer(int timeout)
        {
            // The empty action stops the check after login, so success means the connection, plus
            // authentication for SmtpAuth, worked.
            return Run(timeout, client => { }).Item1;
        }

        static MimeMessage CreateMessage(string subject, string toAddress, string fromAddress, BrSmtpEncoding encoding, string message, string xMailer, string[] fileNames, string[] fileContents)
        {
            var charset = GetCharset(encoding);
            var mail = new MimeMessage();
            mail.From.Add(MailboxAddress.Parse(fromAddress));
            mail.To.Add(MailboxAddress.Parse(toAddress));
            mail.Headers.Replace(HeaderId.Subject, charset, subject ?? string.Empty);
            if (!string.IsNullOrEmpty(xMailer))
            {
                mail.Headers.Replace(HeaderId.XMailer, xMailer);
            }
            // Only Base64 forces base64 on the text part, and otherwise MimeKit chooses the
            // transfer encoding.
            var transferEncoding = encoding == BrSmtpEncoding.Base64 ? ContentEncoding.Base64 : ContentEncoding.Default;
            var text = new TextPart("plain") { ContentTransferEncoding = transferEncoding };
            text.SetText(charset, message ?? string.Empty);
            var body = new Multipart("mixed") { text };
            // The two arrays are indexed together, so they must be the same length; both are
            // always three here.
            for (int i = 0; i < fileNames.Length; i++)
            {
                if (string.IsNullOrEmpty(fileNames[i]))
                {
                    continue;
                }
                // Attachments are text parts in the same charset, always sent in base64.
                var file = new TextPart("plain") { FileName = fileNames[i], ContentTransferEncoding = ContentEncoding.Base64 };
                file.SetText(charset, fileContents[i] ?? string.Empty);
                body.Add(file);
            }
            // Without attachments the mail is a single text part instead of a multipart with one
            // part.
            mail.Body = body.Count == 1 ? (MimeEntity)text : body;
            return mail;
        }

        /// <summary>
        /// Base64 and any unlisted value fall back to UTF-8.
        /// </summary>
        static Encoding GetCharset(BrSmtpEncoding encoding)
        {
            switch (encoding)
            {
                case BrSmtpEncoding.UsAscii: return Encoding.ASCII;
                case BrSmtpEncoding.Iso8859_1: return Encoding.GetEncoding("iso-8859-1");
                case BrSmtpEncoding.Iso8859_2: return Encoding.GetEncoding("iso-8859-2");
                case BrSmtpEncoding.Iso2022Jp: return Encoding.GetEncoding("iso-2022-jp");
                case BrSmtpEncoding.Gb2312: return Encoding.GetEncoding("gb2312");
                case BrSmtpEncoding.Windows1251: return Encoding.GetEncoding("windows-1251");
                default: return Encoding.UTF8;
            }
        }

        Tuple<SmtpWrapperResult, string> Run(int timeout, Action<SmtpClient> work)
        {
            using (var client = new SmtpClient())
            {
                // The stage records how far the session got, so a general exception is reported as
                // the step that failed: connect, then authentication, then the work.
                var stage = SmtpWrapperResult.ErrorSmtpConnect;
                try
                {
                    // The timeout is given in seconds and MailKit takes milliseconds, so 30
                    // becomes 30000.
                    client.Timeout = timeout * 1000;
                    if (!verifyCertificate)
                    {
                        client.ServerCertificateValidationCallback = (s, c, h, e) => true;
                    }
                    var options = encryption == EncryptionType.Ssl ? SecureSocketOptions.SslOnConnect
                        : encryption == EncryptionType.Tls ? SecureSocketOptions.StartTls : SecureSocketOptions.None;
                    client.Connect(host, port, options);
                    if (auth == AuthMethodType.SmtpAuth)
                    {
                        stage = SmtpWrapperResult.ErrorAuthFailSmtp;
                        // The capabilities are known only after connecting, STARTTLS included, and
                        // a server without AUTH gets its own result instead of an authentication
                        // failure.
                        if (!client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                        {
                            return Tuple.Create(SmtpWrapperResult.ErrorAuthNotsupported, "The server offers no authentication.");
                        }
                        // Null credentials are sent as empty strings.
                        client.Authenticate(username ?? string.Empty, password ?? string.Empty);
                    }
                    stage = SmtpWrapperResult.ErrorFailure;
                    work(client);
                    // Disconnect(true) sends QUIT, and an error there is still reported as
                    // ErrorFailure.
                    client.Disconnect(true);
                    return Tuple.Create(SmtpWrapperResult.Success, string.Empty);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.HostNotFound || e.SocketErrorCode == SocketError.NoData)
                {
                    // A failed name lookup is reported on its own, whatever stage was reached.
                    return Tuple.Create(SmtpWrapperResult.ErrorSmtpName, e.Message);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    return Tuple.Create(SmtpWrapperResult.ErrorSmtpAccess, e.Message);
                }
                catch (Exception e)
                {
                    // Every other error takes the current stage, so a timeout while connecting
                    // gives ErrorSmtpConnect.
                    return Tuple.Create(stage, e.Message);
                }
            }
        }
    }
}
