using System;
using System.Threading.Tasks;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Phoenix;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Phoenix.CertificateDetailByPhoenix;

namespace Umbrella.PF.Control.Password
{
    /// <summary>
    /// Chooses between phoenix and SNMP for each password operation based on the capability flags
    /// the caller passes in.
    /// </summary>
    public class DevicePassword
    {
        /// <summary>
        ///     Validate the device password.
        /// </summary>
        /// <param name="address">The IP address of the device</param>
        /// <param name="password">The password to be validated</param>
        /// <param name="config">The SNMP configuration</param>
        /// <param name="phoenixCapability">Phoenix capacity of the device</param>
        /// <returns>Result of the password validation</returns>
        public static async Task<CallbackResult> ValidateDevicePasswordDetailAsync(string address,
                                                                                   string password,
                                                                                   SnmpConfig config,
                                                                                   PhoenixCapability phoenixCapability)
        {
            // The detail variant calls CertificateDetailByPhoenix directly, which returns a
            // CallbackResult, so the specific failure reason reaches the caller instead of a bare
            // boolean.
            if (phoenixCapability.Pjl == PhoenixCapability.CapabilityStatus.Supported)
            {
                using (var client = new CertificateDetailByPhoenix(password))
                {
                    var result = await client.CertificateAsync(address).ConfigureAwait(false);

                    // Both branches return the same value as result, so this expression always
                    // yields result itself.
                    return result != CallbackResult.Success
                               ? result
                               : CallbackResult.Success;
                }
            }

            // Without phoenix support the password is checked over SNMP, and its error result is
            // returned whenever the check fails.
            var (isPasswordValid, err) =
                await SnmpFunction.UmbrellaValidatePasswordAsync(address, password, config, true, false)
                                                          .ConfigureAwait(false);

            return isPasswordValid
                       ? CallbackResult.Success
                       : err;
        }

        /// <summary>
        ///     Validate the device password.
        /// </summary>
        /// <param name="address">The IP address of the device</param>
        /// <param name="password">The password to be validated</param>
        /// <param name="config">The SNMP configuration</param>
        /// <param name="phoenixCapability">Phoenix capacity of the device</param>
        /// <returns>Result of the password validation</returns>
        public static async Task<CallbackResult> ValidateDevicePasswordAsync(string address,
                                                                             string password,
                                                                             SnmpConfig config,
                                                                             PhoenixCapability phoenixCapability)
        {
            // Support is decided by the Pjl flag, not the MibSet flag that the password change
            // checks.
            if (phoenixCapability.Pjl == PhoenixCapability.CapabilityStatus.Supported)
            {
                var result = await
                                 PhoenixFunction.ValidatePasswordAsync(address, password).ConfigureAwait(false);

                // A null answer means validity could not be determined and is mapped to
                // ErrorUnknown; only an explicit false is reported as PasswordNotMatched.
                return result is null
                           ? CallbackResult.ErrorUnknown
                           : ((bool)result
                                  ? CallbackResult.Success
                                  : CallbackResult.PasswordNotMatched);
            }

            var (isPasswordValid, err) =
                await SnmpFunction.UmbrellaValidatePasswordAsync(address, password, config, true, false)
                                                          .ConfigureAwait(false);

            return isPasswordValid
                       ? CallbackResult.Success
                       : err;
        }

        /// <summary>
        ///     Change device password.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="oldPassword">The current password of the device</param>
        /// <param name="newPassword">The new password to be set</param>
        /// <param name="snmpConfig">The SNMP configuration</param>
        /// <param name="capability">The device capability</param>
        /// <returns>The result of the password change</returns>
        public static async Task<CallbackResult> ChangePasswordViaPhoenixOrSnmpAsync(string address,
                                                                                     string oldPassword,
                                                                                     string newPassword,
                                                                                     SnmpConfig snmpConfig,
                                                                                     PhoenixCapability capability)
        {
            // Uses the MibSet flag, because the phoenix path changes the password by writing a
            // settings entry through MibSetAsync.
            if (capability.MibSet == PhoenixCapability.CapabilityStatus.Supported)
            {
                return await PhoenixFunction.ChangePasswordAsync(address, oldPassword, newPassword).ConfigureAwait(false);
            }
            else
            {
                return await SnmpFunction.ChangeDevicePasswordAsync(address, oldPassword, newPassword, snmpConfig).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Set initial password of the device.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="newPassword">The password to be set</param>
        /// <param name="capability">The device capability</param>
        /// <returns>The result of the password change</returns>
        public static async Task<CallbackResult> ChangeInitialPasswordAsync(string address,
                                                                            string newPassword,
                                                                            PhoenixCapability capability)
        {
            // There is no SNMP fallback here; a device without phoenix ChangePassword support gets
            // OperationNotPermitted and is never contacted.
            if (capability.ChangePassword == PhoenixCapability.CapabilityStatus.Supported)
            {
                return await PhoenixFunction.ChangeInitialPasswordAsync(address, newPassword).ConfigureAwait(false);
            }
            else
            {
                return CallbackResult.OperationNotPermitted;
            }
        }
    }
}
