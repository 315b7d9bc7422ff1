namespace Umbrella.Common.Message
{
/// <summary>
/// Members are numbered 0 to 3 in declaration order, and None is 4. default(SmtpMessageId) is
/// therefore SMTP_MES0001, not None.
/// </summary>
public enum SmtpMessageId
    {
        /// <summary>
        /// Invalid username or password.
        /// </summary>
        SMTP_MES0001,

        /// <summary>
        /// Username and Password not accepted. Learn more at
        /// </summary>
        SMTP_MES0002,

        /// <summary>
        /// The SMTP server requires a secure connection or the client was not authenticated.
        /// </summary>
        SMTP_MES0003,

        /// <summary>
        /// 5.7.14 Please log in via your web browser and
        /// </summary>
        SMTP_MES0004,

        /// <summary>
        /// None
        /// </summary>
        None,

        // used by 002: the lines of the test mail's body (BusinessLogic/Test/SmtpTest)
        BODY_FIXED_MSG1,
        BODY_FIXED_MSG2,
        BODY_COMPUTER_NAME,
        BODY_SOFTWARE_VERSION,
    }
}
