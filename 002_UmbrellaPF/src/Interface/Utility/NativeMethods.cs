using System;
using System.Linq;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Umbrella.PF.Interface.Utility
{
    /// <summary>
    /// Win32 API関数群
    /// </summary>
    internal class NativeMethods
    {
        #region ユーザー

        /// <summary>
        /// Win32 API User32 "RemoveMenu"関数の宣言。
        /// </summary>
        [DllImport("USER32.DLL")]
        internal static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);

        /// <summary>
        /// Win32 API User32 "SetForegroundWindow"関数の宣言。
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Win32 API User32 "IsIconic" 関数の宣言。
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Win32 API Shlwapi "IsOS" 関数の宣言。
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        internal static extern bool IsOS(int os);

        #endregion

        #region プリンタ

        /// <summary>
        /// spool file を印刷サブシステムに渡す記述子情報。
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DOC_INFO_1
        {
            /// <summary>
            /// 実行するドキュメントの名前。 
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;

            /// <summary>
            /// 出力ファイルの名前。 
            /// pOutputFile が NULL の場合、出力はプリンタに送られます。
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;

            /// <summary>
            /// プリンタに送信するデータ タイプを指定します。
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>
        /// Win32 API Winspool 関数群
        /// </summary>
        internal class WinspoolCaller
        {
            /// <summary>
            /// プリンタのハンドルを開きます。
            /// </summary>
            [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern bool OpenPrinter(string pPrinterName, out IntPtr hPrinter, IntPtr pDefault);

            /// <summary>
            /// プリンタのハンドルを閉じます。
            /// </summary>
            [DllImport("winspool.drv", SetLastError = true)]
            internal static extern bool ClosePrinter(IntPtr hPrinter);

            /// <summary>
            /// バッファをプリンターに出力
            /// </summary>
            [DllImport("winspool.drv", SetLastError = true)]
            internal static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

            /// <summary>
            /// Level 1 pairs with DOC_INFO_1. With no CharSet the import is ANSI, so the call
            /// resolves to the ANSI variant, which matches the LPStr fields of DOC_INFO_1. The
            /// class instance is passed as a pointer to its fields. WritePrinter calls belong
            /// between this call and EndDocPrinter on the same handle.
            /// </summary>
            [DllImport("winspool.drv", SetLastError = true)]
            internal static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOC_INFO_1 di);

            /// <summary>
            /// Ends the document started by StartDocPrinter on the same handle. It has to run
            /// before ClosePrinter releases that handle.
            /// </summary>
            [DllImport("winspool.drv", SetLastError = true)]
            internal static extern bool EndDocPrinter(IntPtr hPrinter);

            /// <summary>
            /// プリンタの情報を取得します。
            /// </summary>
            [DllImport("winspool.drv", SetLastError = true)]
            internal static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

            /// <summary>
            /// プリンタのハンドルを開きます。
            /// </summary>
            [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool OpenPrinterW(string pPrinterName, out IntPtr hPrinter, IntPtr pDefault);

            /// <summary>
            /// プリンタの情報を取得します。
            /// </summary>
            [DllImport("winspool.drv", SetLastError = true)]
            public static extern bool GetPrinterW(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

            /// <summary>
            /// プリンタドライバーの情報を取得します。
            /// </summary>
            /// <param name="pcbNeeded">要求された情報の正確なサイズ（バイト単位）を指定する変数へのポインタ。</param>
            /// <remarks>
            /// 戻り値
            /// 関数が成功すると、ゼロ以外の値が返ります。
            /// 関数が失敗すると、ゼロが返ります。拡張エラー情報を取得するには、GetLastError を呼び出します。
            /// </remarks>
            [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int GetPrinterDriverW(IntPtr hPrinter, string pEnvironment, int dwLevel, IntPtr pPrinter, int cbBuf, out int pcbNeeded);
        }

        /// <summary>
        /// Win32 API BRLM03A 関数群
        /// </summary>
        internal class Brlm03aCaller
        {
            /// <summary>
            /// The printer name is passed as an ANSI string. The byte array reaches native code
            /// only as a pointer to its first element, so native code learns its length solely
            /// through pjlsize.
            /// </summary>
            [DllImport("brlm03a.dll", CharSet = CharSet.Ansi, SetLastError = true)]
            internal static extern IntPtr brOpenLMPrinter(string pPrinterName, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]  Byte[] pjl, uint pjlsize);

            /// <summary>
            /// There are no string parameters, so CharSet.Ansi has no effect here. SetLastError
            /// lets the caller read the failure code with Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("brlm03a.dll", CharSet = CharSet.Ansi, SetLastError = true)]
            internal static extern bool brGetLMPort(IntPtr hPort, uint priority);

            /// <summary>
            /// A byte[] is blittable, so it is pinned and the native side writes straight into it.
            /// Native code cannot see the managed length, so dwSize must not exceed pBuf.Length.
            /// dwRead reports how many bytes were filled.
            /// </summary>
            [DllImport("brlm03a.dll", CharSet = CharSet.Ansi, SetLastError = true)]
            internal static extern bool brReadPort(IntPtr hPort,
                                                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]  Byte[] pBuf,
                                                UInt32 dwSize,
                                                out UInt32 dwRead);

            /// <summary>
            /// This call returns IntPtr rather than bool. There are no string parameters, so
            /// CharSet has no effect.
            /// </summary>
            [DllImport("brlm03a.dll", CharSet = CharSet.Ansi, SetLastError = true)]
            internal static extern IntPtr brReleaseLMPort(IntPtr hPort);

            /// <summary>
            /// The bool return is marshaled as a 4-byte Win32 BOOL, which is the P/Invoke default
            /// for bool.
            /// </summary>
            [DllImport("brlm03a.dll", CharSet = CharSet.Ansi, SetLastError = true)]
            internal static extern bool brCloseLMPrinter(IntPtr hPort);

            /// <summary>
            /// The same buffer rule as brReadPort applies: dwSize must not exceed buffer.Length,
            /// and lpdwRead holds the count of bytes written.
            /// </summary>
            [DllImport("brlm03a.dll", CharSet = CharSet.Ansi, SetLastError = true)]
            internal static extern bool brGet1284ID(IntPtr hPort, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]  Byte[] buffer, UInt32 dwSize, out UInt32 lpdwRead);

        }

        /// <summary>
        /// Every brsmtp.dll entry point is declared Cdecl, and a mismatched calling convention
        /// unbalances the stack in 32-bit processes. Strings go out as ANSI. Message, subject and
        /// attachment data are byte arrays so the caller chooses the encoding. They arrive as bare
        /// pointers, so each must end with a zero byte. WinsockStart must come before any other
        /// call here, and WinsockClose after the last one.
        /// </summary>
        internal class BrSmtpDllCaller
        {
            /// <summary>
            /// SMTP enum for the authentication param of methods.
            /// </summary>
            private enum SmtpAuth : int
            {
                /// <summary>
                /// Values 0, 1 and 2 match the authType codes listed for SendMailEx and
                /// CheckMailServerEx. The native methods take plain int, so cast when passing.
                /// </summary>
                None,
                Smtp,
                Pop3,
            }

            /// <summary>
            /// SMTP enum for the encryption param of methods.
            /// </summary>
            private enum SmtpEncrypt : int
            {
                /// <summary>
                /// Values 0, 1 and 2 match the NONE/SSL/TLS codes of the smtp and pop encryption
                /// parameters.
                /// </summary>
                None,
                Ssl,
                Tls
            }


            /// <summary>
            /// Initializes the brsmtp.dll.
            /// </summary>
            /// <remarks>
            /// This function must be called before calling any other BrSMTP.DLL functions.
            /// </remarks>
            /// <returns>
            /// Return true; if the function succeeds. Otherwise, return false.
            /// </returns>
            [DllImport("brsmtp.dll", CharSet = CharSet.Ansi, SetLastError = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern bool WinsockStart();


            /// <summary>
            ///This function releases the resources which are allocated by the function 'WinsockStart'.
            /// </summary>
            /// <remarks>
            /// This function must be called when the brsmtp.dll is not used,
            /// and after all of the brsmtp.dll communications is finished.
            /// You must call 'WinsockStart' before calling this function.
            /// </remarks>
            [DllImport("brsmtp.dll", CharSet = CharSet.Ansi, SetLastError = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void WinsockClose();


            /// <summary>
            /// This function sends the email by using SMTP.
            /// </summary>
            /// <param name="message">The email message. It is a ZERO terminated string.</param>
            /// <param name="subject">The subject of the email. It is a ZERO terminated string.</param>
            /// <param name="toAddress">The email address of the recipient.</param>
            /// <param name="lang">Three language's values（English,French,Italian）</param>
            /// <param name="smtpServer">The SMTP server name. For example, '192.168.0.1'.</param>
            /// <param name="smtpPort">The SMTP server Port. For example, '25'.
            /// The standard port value is '25'.
            /// The secure(encrypt) port value is '465' or '587'.</param>
            /// <param name="timeout">The value waiting time;</param>
            /// <param name="fromAddress">The email address of the sender. For example, 'xxx@abc.example'.
            /// The SMTP server needs the value, even if it does not need the authentication.</param>
            /// <param name="filePath">The attached file name.(Optional)</param>
            /// <param name="mailSize">If the authType is SMTP, please set the size of mail to mailSize.
            /// If the authType is POP before SMTP, please set the size of mail to 0.
            /// If the authType is POP3, please set the size of mail as 0.
            /// If the authType is CRAM_MD5, DIGEST_MD5 or NTLM and the file path is not NULL,
            /// please set the size of the attached file(Optional).
            /// </param>
            /// <param name="authType">The authentication type.
            /// NONE: 0,Do not use authentication.
            /// SMTP: 1
            /// POP3: 2
            /// </param>
            /// <param name="useNtlm">Value indicating whether the NTLM (Windows) authentication protocol is used.
            /// TRUE: Use the specified user name/password instead of Windows settings (Windows log-in) to
            ///  perform authentication.
            /// FALSE: Version 1 records authentication settings that you have specified using the printer settings
            /// software (BraleNix Professional) or the Web Based Management (web browser) and sends e-mail using
            /// that setting.If authentication is performed, the text in the e-mail itself is replaced
            /// with the user name/password that is recorded in the printer.
            /// You must specify the user name/password when sending transmission results that are submitted from
            /// the operation panel of the machine</param>
            /// <param name="domainName">Domain name when authentication insists on that.</param>
            /// <param name="username">If the authType is SMTP authentication type,
            /// it is an encrypted user name used for SMTP authentication. For example,
            /// if the mail address is 'Machine1@MyDomain.example', specify 'Machine1'.
            /// If the authType is POP authentication type, it is an encrypted user name used for
            /// POP authentication. </param>
            /// <param name="password">If the authType is SMTP authentication type,
            /// it is an encrypted password used for SMTP authentication.
            /// If the authType is POP authentication type, it is an encrypted password used for
            /// POP authentication</param>
            /// <param name="pop3Server">The POP3 server.</param>
            /// <param name="pop3Port">The POP3 port.</param>
            /// <param name="useApop">Value indicating whether to use APOP authentication or not.</param>
            /// <param name="smtpEncrytionType">The encryption type.
            /// NONE: 0
            /// SSL:  1
            /// TLS:  2
            ///</param>
            ///<param name="useSmtpCetificate">Value indicating whether to use the SMTP_TLS certificate or not.</param>
            ///<param name="popEncrytionType">The encryption type.NONE = 0, SSL = 1, TLS = 2</param>
            ///<param name="usePopCetificate">Value indicating whether to use the POP_TLS certificate or not.</param>
            /// <returns>
            /// The return value is nonzero if sending is successful.
            /// Otherwise, The return value is below:
            /// <list type="bullet">
            ///     <item>
            ///     <description>In case of other error occurrence. :0</description>
            ///     </item>
            ///     <item>
            ///     <description>The brsmtp.dll is not initialized.	:-2</description>
            ///     </item>
            ///     <item>
            ///     <description>Fail to log in POP server. :-8</description>
            ///     </item>
            ///     <item>
            ///     <description>Invalid SMTP domain name. :-16</description>
            ///     </item>
            ///    <item>
            ///    <description>Invalid username. :-17</description>
            ///    </item>
            ///     <item>
            ///     <description>Fail in acquri a DNS. :-20</description>
            ///     </item>
            ///     <item>
            ///     <description>Fail to connect to the mail server. :-21</description>
            ///     </item>
            ///     <item>
            ///     <description>Server does not assess(HELO). :-22</description>
            ///     </item>
            ///     <item>
            ///     <description>Ignored on the mail server(MAIL). :-23</description>
            ///     </item>
            ///     <item>
            ///     <description>Unrecognized e-mail address(RCPT). :-24</description>
            ///     </item>
            ///     <item>
            ///     <description>Ignored on the mail server(DATA1). :-25</description>
            ///     </item>
            ///     <item>
            ///     <description>Fail in transmission(DATA2). :-26</description>
            ///     </item>
            ///     <item>
            ///     <description>Fail in transmission(DATA3). :-27</description>
            ///     </item>
            ///     <item>
            ///     <description>Fail to acquire size after receiving(DATA4). :-28</description>
            ///     </item>
            ///     <item>
            ///     <description>No Server response(DNS) :-29</description>
            ///     </item>
            ///     <item>
            ///     <description>fail in receipt(DATA5) :-30</description>
            ///     </item>
            ///     <item>
            ///     <description>Only when -37 or -38, MAC Address:IP ADDRESS:HOST NAME. :-37～-38 </description>
            ///     </item>
            ///     <item>
            ///     <description>Fail in authentication, dis-match MAC Address. :-35</description>
            ///     </item>
            ///     <item>
            ///     <description>Fail in awarding receipt. :-36</description>
            ///     </item>
            ///     <item>
            ///     <description>Only when -37, MAC Address:IP ADDRESS:HOST NAME. :-37</description>
            ///     </item>
            ///     <item>
            ///     <description>Only when -38, MAC Address:IP ADDRESS:HOST NAME. :-38</description>
            ///     </item>
            ///     <item>
            ///     <description>Timeout. :-5</description>
            ///     </item>
            ///     <item>
            ///     <description>Fail in authentication type check. :-4</description>
            ///     </item>
            ///     <item>
            ///     <description>Wrong username/ password. :-11</description>
            ///     </item>
            ///     <item>
            ///     <description>Use of the SSL/TLS encryption to SMTP server in </description>
            ///     </item>
            ///     <item>
            ///     <description>The selected SMTP Port does not correspond to the selected authentication type.
            ///     For example, the SMTP Port is 25 and the encryption is set to SSL. :-42</description>
            ///     </item>
            ///     <item>
            ///     <description>Use the SSL/TLS encryption to POP server in Version 1-43</description>
            ///     </item>
            ///     <item>
            ///     <description>The selected POP3 Port does not correspond to the selected authentication
            ///     type.For example, the POP3 Port is 110 and the encryption is set to SSL. :-44</description>
            ///     </item>
            /// </list>
            /// </returns>
            [DllImport("brsmtp.dll", CharSet = CharSet.Ansi, SetLastError = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 SendMailEx(
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] message,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] subject,
                string toAddress,
                int lang,
                string smtpServer,
                int smtpPort,
                int timeout,
                string fromAddress,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] filePath = null,
                uint mailSize = 0,
                int authType = 0x0,
                [MarshalAs(UnmanagedType.Bool)] bool useNtlm = false,
                string domainName = null,
                string username = null,
                string password = null,
                string pop3Server = null,
                int pop3Port = 110, // POP protocol's default port.
                [MarshalAs(UnmanagedType.Bool)] bool useApop = false,
                int smtpEncrytionType = 0x0,
                [MarshalAs(UnmanagedType.Bool)] bool useSmtpCetificate = false,
                int popEncrytionType = 0x0,
                [MarshalAs(UnmanagedType.Bool)] bool usePopCetificate = false,
                string xMailer = null);

            /// <summary>
            /// Sends the text mail with attached files by using SMTP.
            /// </summary>
            /// <param name="message">The email message. It is a ZERO terminated string.</param>
            /// <param name="subject">The subject of the email. It is a ZERO terminated string.</param>
            /// <param name="toAddress">The email address of the recipient.</param>
            /// <param name="lang">Three language's values（English,French,Italian）</param>
            /// <param name="smtpServer">The SMTP server name. For example, '192.168.0.1'.</param>
            /// <param name="smtpPort">The SMTP server Port. For example, '25'.
            /// The standard port value is '25'.
            /// The secure(encrypt) port value is '465' or '587'.</param>
            /// <param name="timeout">The value waiting time;/</param>
            /// <param name="fromAddress">The email address of the sender..</param>
            /// <param name="fileName1">First attached file name.(Optional).</param>
            /// <param name="mailSize">The size of Mail(Optional).</param>
            /// <param name="authType">The authentication type.
            /// Kerberos:5
            /// CRAM_MD5:6
            /// DIGEST_MD5:7
            /// NTLM:8
            /// </param>
            /// <param name="domainName">Domain name when authentication insists on that.</param>
            /// <param name="username">Encrypted username.</param>
            /// <param name="password">Encrypted password.</param>
            /// <param name="smtpEncryptionType">The encryption type.NONE = 0, SSL = 1, TLS = 2</param>
            /// <param name="useSmtpCertificate">Value indicating whether to use the SMTP_TLS certificate or not.</param>
            /// <param name="errorInfo"></param>
            /// <param name="xMailer"></param>
            /// <param name="fileContent1">Content of the first attached file.</param>
            /// <param name="fileName2">The name of the second file.(Optional)</param>
            /// <param name="fileContent2">Content of the second attachment.(Optional)</param>
            /// <param name="fileName3">The name of the third file.(Optional)</param>
            /// <param name="fileContent3">The Content of the third attachment.(Optional)</param>
            /// <returns>
            /// The return value is nonzero if sending is successful.
            /// The return value is below:
            /// <list type="bullet">
            ///     <item>In case of other error occurrence.	:0</item>
            ///     <item>The brsmtp.dll is not initialized.	:-2</item>
            ///     <item>Invalid SMTP domain name.	:-16</item>
            ///     <item>Invalid username.	:-17</item>
            ///     <item>Fail to acquire DNS.	:-20</item>
            ///     <item>Fail to connect to the mail server.	:-21</item>
            ///     <item>Server does not accept ID(HELO).	:-22</item>
            ///     <item>Ignored on the mail server(MAIL).	:-23</item>
            ///     <item>The e-mail address is not registered(RCPT).	:-24</item>
            ///     <item>Ignored on the mail server(DATA1).	:-25</item>
            ///     <item>Fail in transmission(DATA2).	:-26</item>
            ///     <item>Fail in transmission(DATA3).	:-27</item>
            ///     <item>Fail to acquire size after receiving(DATA4).	:-28</item>
            ///     <item>No response of a server(DNS).	:-29</item>
            ///     <item>Fail to acquire DNS(DATA5).	:-30</item>
            ///     <item>Timeout.	:-5</item>
            ///     <item>Check the authentication type.	:-4</item>
            ///     <item>Wrong password.	:-11</item>
            ///     <item>When you set the authentication type as Kerberos, you have used the IP address in setting the SMTP server address. You have to change it to the FQDN address.	:-12</item>
            ///     <item>When you set the Globle address with Kerberos authentication type, you have to add REALM name with target SMTP server address. Check your setting.	:-13</item>
            ///     <item>Unrecognized e-mail address.	:-14</item>
            ///     <item>Wrong domain name.	:-19</item>
            ///     <item>Fail to acquire the certification. Check the SMTP Port number for SSL/TLS.	:-39</item>
            ///     <item>Fail to confirm the SMTP certification. Check the SMTP server ID / SUBJECT / Life Cycle.:-40</item>
            ///     <item>Cannot support BG file format.	:-41</item>
            ///     <item>Use of the SSL/TLS encryption to SMTP server in Version 1.	:-42</item>
            ///     <item>The selected SMTP Port does not correspond to the selected authentication type. For example, the SMTP Port is 25 and the encryption is set to SSL.	:-44</item>
            /// </list>
            /// </returns>
            [DllImport("brsmtp.dll", CharSet = CharSet.Ansi, SetLastError = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 SendTextAttachedMailEx(
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] message,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] subject,
                string toAddress,
                int lang,
                string smtpServer,
                int smtpPort,
                int timeout,
                string fromAddress,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] fileName1 = null,
                uint mailSize = 0,
                int authType = 0x0,
                string domainName = null,
                string username = null,
                string password = null,
                int smtpEncryptionType = 0x0,
                [MarshalAs(UnmanagedType.Bool)] bool useSmtpCertificate = false,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] errorInfo = null,
                string xMailer = null,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] fileContent1 = null,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] fileName2 = null,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] fileContent2 = null,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] fileName3 = null,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] fileContent3 = null);

            /// <summary>
            /// Verifies whether the SMTP and POP3 servers are functional using the set authentication method,
            /// the support of APOP (to check the net response), and the appropriateness of the SMTP server address,
            /// username and password (by acquiring the DNS of the domain).
            /// </summary>
            /// <param name="smtpServer">The SMTP server name. For example, 'mail.xxxxx.com' Must be specified.</param>
            /// <param name="smtpPort">The SMTP port number.</param>
            /// <param name="timeout">The value waiting time;</param>
            /// <param name="authType">The authentication type.NONE = 0, SMTP_AUTH = 1, POP3_AUTH = 2</param>
            /// <param name="useNTLM">Value indicates whether use the NTLM(Whndows) or not.</param>
            /// <param name="domainName">Windows domain name.</param>
            /// <param name="username">Windows user name. For example, 'xxxxx@mail.xxxxx.com' Must be specified.</param>
            /// <param name="password">Windows password.</param>
            /// <param name="serverAddress">The POP3 server name. For example,'pop.xxxxx.com' Must be specified.</param>
            /// <param name="pop3Port">The POP3 port.</param>
            /// <param name="bUseAPOP">Value indicates whether use  APOP or not.</param>
            /// <param name="smtpEncryptionType">NONE = 0, SSL = 1, TLS = 2</param>
            /// <param name="useSmtpCertificate">Value indicates whether use the SMTP_TLS certificate or not.
            /// Not support in the current version.</param>
            /// <param name="nPOPEncryptionType">NONE = 0, SSL = 1, TLS = 2</param>
            /// <param name="bPOPUseCetificate">Value indicates whether use the POP_TLS certificate or not.
            /// Not support in the current version.</param>
            /// <returns>
            /// The return value is nonzero if sending is successful.
            /// Otherwise, The return value is below:
            /// <list type="">
            ///     <item>In case of other error occurrence. :0</item>
            ///     <item>Check the authentication type. :-4</item>
            ///     <item>Fail to log in POP server. :-8</item>
            ///     <item>Fail in acquire a DNS. :-20</item>
            ///     <item>Fail to connect to the mail server. :-21</item>
            ///     <item>Server does not assess(HELO). :-21</item>
            ///     <item>Timeout. :-5</item>
            ///     <item>Fail to acquire DNS(DATA5). :-30</item>
            ///     <item>Fail to acquire the certification. Check the SMTP Port number for SSL/TLS. :-39</item>
            ///     <item>Fail to confirm the SMTP certification(SERVER ID, SUBJECT, LIFETIME). :-40</item>
            ///     <item>Use of the SSL/TLS encryption to SMTP server in Version 1.:-42</item>
            /// </list>
            /// </returns>
            [DllImport("brsmtp.dll", CharSet = CharSet.Ansi, SetLastError = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern int CheckMailServerEx(
                string smtpServer,
                int smtpPort,
                int timeout,
                int authType,
                bool useNTLM,
                string domainName = null,
                string username = null,
                string password = null,
                string serverAddress = "",
                int pop3Port = 110,
                bool bUseAPOP = false,
                int smtpEncryptionType = 0x0,
                bool useSmtpCertificate = false,
                Int32 nPOPEncryptionType = 0x0,
                bool bPOPUseCetificate = false);
        }

        #endregion
    }
}
