namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// One error of a setting job (deploy, retrieve, certificate or device query): its kind and a
    /// message for the log.
    /// </summary>
    public class SettingErrorInfo
    {
        /// <summary>
        /// Other is 0, so a default ErrorType reads as Other. Members take implicit numbers, so
        /// inserting one renumbers every member after it.
        /// </summary>
        public enum ErrorType
        {
            Other,
            AccessDenied,
            AccountLocked,
            AuthenticationError,
            ComparisonError,
            DeviceBusy,
            DeviceInternalError,
            ERR_AUTHENTICATE_FAILED,
            ERR_COMMUNICATION_PHOENIX,
            ERR_DEVICE_NETWORK_UNREACHABLE,
            ERR_INTERNAL_APP,
            ERR_PAGE_NOT_AVAILABLE,
            ERR_UNSUPPORTED_SETTING_FUNCTION,
            FileNotFound,
            FileSendFailed,
            InvalidDevice,
            InvalidParameter,
            InvalidPassword,
            InvalidSettingFile,
            MismatchSerialNumber,
            OpenExternalCertificate,
            OsNotAcceptable,
            PasswordLock,
            ResponseInvalidLogin,
            TargetNotFound,
            TimeoutExternalCertificate,
            TransferError,
            UserCanceled,
            WrongPassword,
        }

        public ErrorType Type { get; }

        public string Message { get; }

        public SettingErrorInfo(ErrorType type, string message)
        {
            this.Type = type;
            this.Message = message;
        }
    }
}
