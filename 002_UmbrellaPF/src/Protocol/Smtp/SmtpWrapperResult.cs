namespace Umbrella.PF.Protocol.Smtp
{
    /// <summary>
    /// The result values of SmtpWrapper.
    /// </summary>
    /// <remarks>See BrdSmtpWrapper.h</remarks>
    public enum SmtpWrapperResult
    {
        #region ================================================================================
        #region //////////////////////////////////////////////////////////////////////////////////
        #region General

        /// <summary>
        /// Generic error condition or fault.
        /// </summary>
        ErrorFailure = -1,

        /// <summary>
        /// Processing completed successfully.
        /// </summary>
        Success = 0x00000000,

        /// <summary>
        /// Insufficient memory error.
        /// </summary>
        ErrorMemory = 0x00000001,

        /// <summary>
        /// There was an error validating the parameter items.
        /// </summary>
        ErrorParameter = 0x00000002,

        /// <summary>
        /// An error occurred in the Win32 API.
        /// </summary>
        ErrorWin32Api = 0x00000003,

        /// <summary>
        /// An error occurred in various functions.
        /// </summary>
        ErrorException = 0x00000004,
        #endregion ----------------------------------------------------------------------

        #region Create Body
        /// <summary>
        /// An error occurred in the creation body.
        /// </summary>
        ErrorBody = 0x00000400,

        /// <summary>
        /// Crypto is unsupported.
        /// </summary>
        ErrorCryptNotsupported = 0x00000050,

        /// <summary>
        /// An error occurred in the crypt process.
        /// </summary>
        ErrorCryptCertFailed = 0x00000051,
        #endregion ----------------------------------------------------------------------

        #region SMTP
        /// <summary>
        /// SMTP authentication is not supported.
        /// </summary>
        ErrorAuthNotsupported = 0x00000100,

        /// <summary>
        /// SMTP authentication is not supported.
        /// </summary>
        ErrorAuthNotsupported1 = 0x00000101,

        /// <summary>
        /// SMTP authentication failed.
        /// </summary>
        ErrorAuthFailSmtp = 0x00000102,

        /// <summary>
        /// POP authentication faileder.
        /// </summary>
        ErrorAuthFailPop = 0x00000103,

        /// <summary>
        /// APOP authentication is not supported.
        /// </summary>
        ErrorAuthNotsupportedApop = 0x00000104,
        #endregion ----------------------------------------------------------------------

        #region SMTP
        /// <summary>
        /// Failed lookup SMTP Server.
        /// </summary>
        ErrorSmtpName = 0x00000200,

        /// <summary>
        /// Failed create SMTP Socket.
        /// </summary>
        ErrorSmtpSocket = 0x00000201,

        /// <summary>
        /// Connection denied to SMTP Server.
        /// </summary>
        ErrorSmtpAccess = 0x00000202,

        /// <summary>
        /// Failed connect to SMTP Server.
        /// </summary>
        ErrorSmtpConnect = 0x00000203,
        #endregion ----------------------------------------------------------------------

        #region POP before SMTP
        /// <summary>
        /// Failed lookup POP Server.
        /// </summary>
        ErrorPopName = 0x00000300,

        /// <summary>
        /// Failed create POP Socket.
        /// </summary>
        ErrorPopSocket = 0x00000301,

        /// <summary>
        /// Connection denied to POP Server.
        /// </summary>
        ErrorPopAccess = 0x00000302,

        /// <summary>
        /// Failed connect to POP Server.
        /// </summary>
        ErrorPopConnect = 0x00000303,
        #endregion ----------------------------------------------------------------------
        #endregion //////////////////////////////////////////////////////////////////////////////////

        #endregion ================================================================================
    }
}
