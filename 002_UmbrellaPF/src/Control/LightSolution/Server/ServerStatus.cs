namespace Umbrella.PF.Control.LightSolution.Server
{
    /// <summary>
    /// Integer return codes of the activation program. Values 0 to 12 equal the members of
    /// ServerControllerStatus with the same names. Default (-1) has no member there.
    /// ConnectionError, InternalError and ProxyError (13 to 15) exist only in the enum.
    /// </summary>
    public static class ServerStatus
    {
        /// <summary>
        /// Default value of Activation return value
        /// </summary>
        public const int Default = -1;

        /// <summary>
        /// The Status of the activation program file happened to Success.
        /// </summary>
        public const int Success = 0;

        /// <summary>
        /// Occurred unknown errors.
        /// </summary>
        public const int UnknownError = 1;

        /// <summary>
        /// Unauthorized access error.
        /// </summary>
        public const int UnauthorizedAccessError = 2;

        /// <summary>
        /// Invalid Codes Input.
        /// </summary>
        public const int InputError = 3;

        /// <summary>
        /// Tmp Id error.
        /// </summary>
        public const int TempIdError = 4;

        /// <summary>
        /// Activation ID error.
        /// </summary>
        public const int ActivationIdError = 5;

        /// <summary>
        /// Backup file and current Activation ID is different
        /// </summary>
        public const int NeedRecovery = 6;

        /// <summary>
        /// Invalid Activation Code
        /// </summary>
        public const int InvalidCodeError = 7;

        /// <summary>
        /// Invalid Activation Code High
        /// </summary>
        public const int InvalidCodeHighError = 8;

        /// <summary>
        ///  given Code packages are different
        /// </summary>
        public const int MultipleTypePackage = 9;

        /// <summary>
        /// Some code type are missing
        /// </summary>
        public const int CodeMissing = 10;

        /// <summary>
        /// Code file error
        /// </summary>
        public const int CodeFileError = 11;

        /// <summary>
        /// The device can be activated or no loop addresss
        /// </summary>
        public const int NoActivateDevices = 12;
    }
}
