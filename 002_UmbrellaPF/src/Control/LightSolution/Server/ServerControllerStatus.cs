namespace Umbrella.PF.Control.LightSolution.Server
{
    /// <summary>
    /// The status of light solution activation server program.
    /// </summary>
    public enum ServerControllerStatus
    {
        /// <summary>
        /// The Status of the activation program file happened to Success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Occurred unknown errors.
        /// </summary>
        UnknownError = 1,

        /// <summary>
        /// Unauthorized access error.
        /// </summary>
        UnauthorizedAccessError = 2,

        /// <summary>
        /// Invalid Codes Input.
        /// </summary>
        InputError = 3,

        /// <summary>
        /// Tmp Id error.
        /// </summary>
        TempIdError = 4,

        /// <summary>
        /// Activation ID error.
        /// </summary>
        ActivationIdError = 5,

        /// <summary>
        /// Backup file and current Activation ID is different
        /// </summary>
        NeedRecovery = 6,

        /// <summary>
        /// Invalid Activation Code
        /// </summary>
        InvalidCodeError = 7,

        /// <summary>
        /// Invalid Activation Code High
        /// </summary>
        InvalidCodeHighError = 8,

        /// <summary>
        ///  given Code packages are different
        /// </summary>
        MultipleTypePackage = 9,

        /// <summary>
        /// Some code type are missing
        /// </summary>
        CodeMissing = 10,

        /// <summary>
        /// Code file error
        /// </summary>
        CodeFileError = 11,

        /// <summary>
        /// The device can be activated or no loop address
        /// </summary>
        NoActivateDevices = 12,

        /// <summary>
        /// Connection to Activation Server Error
        /// </summary>
        ConnectionError = 13,

        /// <summary>
        /// Application internal error.
        /// </summary>
        InternalError = 14,

        /// <summary>
        /// Occurred proxy configuration or authentication error.
        /// </summary>
        ProxyError = 15,
    }
}
