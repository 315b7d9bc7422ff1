using MassDeploymentTool.Properties;
using Umbrella.Common.Data.Result;

namespace MassDeploymentTool.Extensions
{
    /// <summary>
    /// The text the device list, the apply window and the log show for a device's result.
    /// </summary>
    public static class CallbackResultExtensions
    {
        /// <summary>
        /// No result gives an empty text; a result without a text of its own gives the "other
        /// error" text.
        /// </summary>
        public static string GetMessage(this CallbackResult? result)
        {
            // A device with no result shows an empty text, not the "not run" text that is kept for
            // Waiting.
            if (!result.HasValue)
            {
                return string.Empty;
            }

            // Each case returns, so none falls through. Any value without a case goes to the
            // default, including a member CallbackResult gains later or an integer cast outside
            // the enum.
            switch (result.Value)
            {
                // These results take an Info text. PartiallyCompleteError and
                // AlreadyActivatedError are among them despite their names.
                case CallbackResult.Success: return Resources.Common_DeviceResult_Info_Complete;
                case CallbackResult.Start: return Resources.Common_DeviceResult_Info_Working;
                case CallbackResult.Warning: return Resources.Common_DeviceResult_Info_DeplySucceedWithWarning;
                case CallbackResult.PartiallyCompleteError: return Resources.Common_DeviceResult_Info_PartiallyComplete;
                case CallbackResult.AlreadyActivatedError: return Resources.Common_DeviceResult_Info_Activated;
                case CallbackResult.AdminAccountLocked: return Resources.Common_DeviceResult_Info_AccLocked;
                case CallbackResult.DeployFirmwareUpdateRequired: return Resources.Common_DeviceResult_Info_DeployLowFirmware;
                case CallbackResult.DeployNewVersionSchemaRequired: return Resources.Common_DeviceResult_Info_DeployLowSchema;
                case CallbackResult.NewFirmwareUpdateAvailable: return Resources.Common_DeviceResult_Info_NewFirmExist;
                case CallbackResult.FirmwareIsUpToDate: return Resources.Common_DeviceResult_Info_FirmUpToDate;
                // From Cancelled on, every result takes an Error text.
                case CallbackResult.Cancelled: return Resources.Common_DeviceResult_Error_Cancelled;
                case CallbackResult.PasswordAlreadyChanged: return Resources.Common_DeviceResult_Error_AlreadySet;
                case CallbackResult.PasswordIncorrect: return Resources.Common_DeviceResult_Error_Password;
                case CallbackResult.InitialPasswordError: return Resources.Common_DeviceResult_Error_InitialPassword;
                case CallbackResult.SerialNumberMismatch: return Resources.Common_DeviceResult_Error_MismatchSerial;
                case CallbackResult.DeviceIsBusy: return Resources.Common_DeviceResult_Error_Busy;
                case CallbackResult.FileWriteError: return Resources.Common_DeviceResult_Error_FileWrite;
                case CallbackResult.FileNotFound: return Resources.Common_DeviceResult_Error_FileNotFound;
                case CallbackResult.PermissionError: return Resources.Common_DeviceResult_Error_Permission;
                case CallbackResult.SnmpError: return Resources.Common_DeviceResult_Error_Snmp;
                case CallbackResult.SnmpV3SecurityError: return Resources.Common_DeviceResult_Error_SnmpV3;
                case CallbackResult.ServerConnectionError: return Resources.Common_DeviceResult_Error_Server;
                case CallbackResult.ConnectionError: return Resources.Common_DeviceResult_Error_Connection;
                case CallbackResult.FirmwareUpdateIsDisabled: return Resources.Common_DeviceResult_Error_FirmwareUpdateDisable;
                case CallbackResult.DefaultSerialNumberError: return Resources.Common_DeviceResult_Error_DefaultSerial;
                case CallbackResult.LsUnauthorizedAccessError: return Resources.Common_DeviceResult_Error_AuthAccess;
                case CallbackResult.LsSessionTimeout: return Resources.Common_DeviceResult_Error_Timeout;
                case CallbackResult.LsLicenseError: return Resources.Common_DeviceResult_Error_License;
                case CallbackResult.SolutionNotSupportedError: return Resources.Common_DeviceResult_Error_SolutionUnsupported;
                case CallbackResult.SolutionNotSupportedOrAlreadyActivatedError: return Resources.Common_DeviceResult_Error_SolutionUnsupportedOrActivated;
                case CallbackResult.InvalidSolutionProviderIdError: return Resources.Common_DeviceResult_Error_InvalidSolutionId;
                case CallbackResult.FileExpiredError: return Resources.Common_DeviceResult_Error_FileExpired;
                case CallbackResult.InvalidFileError: return Resources.Common_DeviceResult_Error_InvalidFile;
                case CallbackResult.WriteLockError: return Resources.Common_DeviceResult_Error_WriteLock;
                case CallbackResult.WriteLockPasswordError: return Resources.Common_DeviceResult_Error_WriteLockPassword;
                case CallbackResult.InvalidDeploySettingFile: return Resources.Common_DeviceResult_Error_InvalidDeployFile;
                case CallbackResult.CannotConvertToPjl: return Resources.Common_DeviceResult_Error_ConvertToPjl;
                // CannotConvertToSettingFile is the conversion out of PJL, so it takes the
                // ConvertFromPjl text, the reverse of the case above.
                case CallbackResult.CannotConvertToSettingFile: return Resources.Common_DeviceResult_Error_ConvertFromPjl;
                case CallbackResult.DeployResultsMismatch: return Resources.Common_DeviceResult_Error_DeployComparison;
                case CallbackResult.DeviceInternalError: return Resources.Common_DeviceResult_Error_DeviceInternal;
                case CallbackResult.PjlfNotFound: return Resources.Common_DeviceResult_Error_Pjl;
                case CallbackResult.CommunicationTypeUnknown: return Resources.Common_DeviceResult_Error_UnknowCommType;
                case CallbackResult.InternalError: return Resources.Common_DeviceResult_Error_Internal;
                case CallbackResult.IniFileError: return Resources.Common_DeviceResult_Error_Ini;
                // NotFound is about the device; a missing file has FileNotFound above.
                case CallbackResult.NotFound: return Resources.Common_DeviceResult_Error_DeviceNotFound;
                // Waiting is a device that was never run. It is shown as an error, unlike a null
                // result, which is empty.
                case CallbackResult.Waiting: return Resources.Common_DeviceResult_Error_NotRun;
                default: return Resources.Common_DeviceResult_Error_Other;
            }
        }
    }
}
