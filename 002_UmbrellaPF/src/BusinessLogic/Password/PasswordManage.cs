using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Password;

namespace Umbrella.PF.BusinessLogic.Password
{
    using SnmpFunction = Umbrella.PF.Control.Snmp.SnmpFunction;

    /// <summary>
    /// Administrator password of many devices at once: change, initial setting and check, each
    /// device through DevicePassword (phoenix or SNMP as its capability says).
    /// </summary>
    public static class PasswordManage
    {
        /// <summary>Changes the password of each device from nowPassword to newPassword.</summary>
        public static Task<List<UmbrellaCallbackResult>> ChangePasswordAsync(Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceDataList, string nowPassword, string newPassword, ConfigurationControl config,
            CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
            => RunAsync(callbackAction, deviceDataList, config, cancelToken, bUseNodeName, connectionMax,
                (ip, device, snmp) => DevicePassword.ChangePasswordViaPhoenixOrSnmpAsync(ip, nowPassword ?? device.DevicePassword, newPassword, snmp, device.PhoenixCapability));

        /// <summary>Changes the password of each device from the password it is known by (DeviceData.DevicePassword).</summary>
        public static Task<List<UmbrellaCallbackResult>> ChangePasswordAsync(Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceDataList, string newPassword, ConfigurationControl config,
            CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
            => ChangePasswordAsync(callbackAction, deviceDataList, null, newPassword, config, cancelToken, bUseNodeName, connectionMax);

        /// <summary>Sets the first password of devices that still have the initial one.</summary>
        public static Task<List<UmbrellaCallbackResult>> ChangeInitialPasswordAsync(Action<UmbrellaCallbackResult> callbackAction,
            List<DeviceData> deviceDataList, string newPassword, ConfigurationControl config,
            CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
            => RunAsync(callbackAction, deviceDataList, config, cancelToken, bUseNodeName, connectionMax,
                (ip, device, snmp) => DevicePassword.ChangeInitialPasswordAsync(ip, newPassword, device.PhoenixCapability));

        /// <summary>Checks that nowPassword is the password of each device; nothing is called back.</summary>
        public static Task<List<UmbrellaCallbackResult>> CheckPasswordAsync(IEnumerable<DeviceData> deviceDataList,
            ConfigurationControl config, string nowPassword, bool bUseNodeName = true, int connectionMax = 1000)
            => RunAsync(null, deviceDataList, config, CancellationToken.None, bUseNodeName, connectionMax,
                (ip, device, snmp) => DevicePassword.ValidateDevicePasswordAsync(ip, nowPassword, snmp, device.PhoenixCapability));

        /// <summary>
        /// Runs work on every device with at most connectionMax devices at a time and returns one
        /// result per device, in the order of deviceDataList. An empty list gives an empty result
        /// without calling back.
        /// </summary>
        private static async Task<List<UmbrellaCallbackResult>> RunAsync(Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceDataList, ConfigurationControl config, CancellationToken cancelToken, bool bUseNodeName,
            int connectionMax, Func<string, DeviceData, SnmpConfig, Task<CallbackResult>> work)
        {
            var snmpConfig = config.SectionSnmp.ConvertToSnmpConfig();
            // connectionMax must be at least 1, since SemaphoreSlim rejects a maximum count of
            // zero or less.
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);

            return (await Task.WhenAll(deviceDataList.Select(async deviceData =>
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var result = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };
                    // Forces a yield, so each device continues on a pool thread instead of running
                    // synchronously while Select is enumerated on the caller's thread.
                    await Task.Delay(1).ConfigureAwait(false);
                    // Cancellation is only looked at before a device starts. A device already past
                    // this point runs to its end.
                    if (cancelToken.IsCancellationRequested)
                    {
                        // Not started: the device goes back to waiting without a callback.
                        result.Result = CallbackResult.Waiting;
                        return result;
                    }

                    result.Result = CallbackResult.Proceeding;
                    callbackAction?.Invoke(result);
                    // A fresh object, so the Proceeding result already handed to the callback is
                    // never changed afterwards.
                    result = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };

                    // Devices that cannot set a password, or that are not reached over the
                    // network, get NotSupported without any traffic.
                    if (!deviceData.IsPasswordSettingSupported() || deviceData.CommunicationType != CommunicationType.Network)
                    {
                        result.Result = CallbackResult.NotSupported;
                    }
                    else
                    {
                        var ip = IpUtil.ResolveName(deviceData, bUseNodeName, false);
                        // The address must still belong to the device's serial number.
                        var (match, snmpResult) = await SnmpFunction.IsDeviceSerialMatchAsync(ip, deviceData.Serial, snmpConfig).ConfigureAwait(false);
                        // On a serial mismatch, work is never called and the device gets the
                        // result of the SNMP check instead.
                        result.Result = match ? await work(ip, deviceData, snmpConfig).ConfigureAwait(false) : snmpResult;
                    }

                    callbackAction?.Invoke(result);
                    return result;
                }
                finally
                {
                    // Released in finally, so a throwing device still frees its slot for the
                    // waiting ones.
                    semaphore.Release();
                }
            })).ConfigureAwait(false)).ToList();
        }
    }
}
