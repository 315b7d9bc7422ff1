using Umbrella.Common.Data.Result;

namespace Umbrella.PF.Control.Deploy.Utility
{
    /// <summary>The error a failed refresh of a device profile (SettingUtils.UpdateDeviceProfile) is reported as.</summary>
    public static class ErrorTypeToMessage
    {
        /// <summary>
        /// Both kinds of connection failure read as an unreachable device, and a refused password
        /// reads as an authentication error.
        /// </summary>
        public static (SettingErrorInfo.ErrorType, string) GetUpdateDeviceCommonErrorTypeAndMessage(CallbackResult result)
        {
            switch (result)
            {
                case CallbackResult.NetworkConnectFailed:
                case CallbackResult.ConnectionError:
                    return (SettingErrorInfo.ErrorType.ERR_DEVICE_NETWORK_UNREACHABLE, "The device can't be reached.");
                case CallbackResult.InvalidPassword:
                    return (SettingErrorInfo.ErrorType.AuthenticationError, "The password is not accepted.");
                // Every other result is reported as a device not found, including Success and any
                // result added later.
                default:
                    return (SettingErrorInfo.ErrorType.TargetNotFound, "The device is not found.");
            }
        }
    }
}
