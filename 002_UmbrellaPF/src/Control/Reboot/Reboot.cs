using System.Threading.Tasks;

using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;

namespace Umbrella.PF.Control.Reboot
{
    /// <summary>
    /// Reboot System
    /// </summary>
    public static class Reboot
    {
        /// <summary>
        /// Device Reboot For Net
        /// </summary>
        /// <param name="address">address</param>
        /// <param name="password">password</param>
        /// <param name="config">snmp config</param>
        /// <param name="capability">phoenix capability</param>
        /// <param name="shouldValidatePasswordWhenSnmp">whether to validate the password when rebooting via SNMP</param>
        /// <returns>callback result</returns>
        public static async Task<CallbackResult> DeviceRebootForNetAsync(string address, string password, SnmpConfig config, PhoenixCapability.CapabilityStatus capability, bool shouldValidatePasswordWhenSnmp)
        {
            // Only a Supported Phoenix status uses the Phoenix API. Every other status falls back
            // to SNMP.
            if (capability == PhoenixCapability.CapabilityStatus.Supported)
            {
                // PhoenixAPIで送信の場合
                return await Phoenix.PhoenixFunction.DeviceRebootAsync(address, password, config).ConfigureAwait(false);
            }
            else
            {
                // Over SNMP, the password is checked only when asked; otherwise the reboot is sent
                // with no credentials.
                if (shouldValidatePasswordWhenSnmp)
                {
                    return await Snmp.SnmpFunction.DeviceRebootWithPasswordValidationAsync(address, password, config).ConfigureAwait(false);
                }
                else
                {
                    return await Snmp.SnmpFunction.DeviceRebootWithoutPasswordValidationAsync(address, config).ConfigureAwait(false);
                }
            }
        }
    }
}
