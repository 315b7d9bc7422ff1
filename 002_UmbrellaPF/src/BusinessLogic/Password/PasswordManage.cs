using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Password;

namespace Umbrella.PF.BusinessLogic.Password
{
    /// <summary>
    /// Changes the administrator password of many devices, at most connectionMax at a time; one
    /// Start and one result callback a device.
    /// </summary>
    public static class PasswordManage
    {
        /// <summary>
        /// Each device's current password is its DevicePassword.
        /// </summary>
        public static Task<List<UmbrellaCallbackResult>> ChangePasswordAsync(Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceDataList, string newPassword, ConfigurationControl config,
            CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
        {
            var snmpConfig = config.SectionSnmp.ConvertToSnmpConfig();
            return ForEachDeviceAsync(callbackAction, deviceDataList, cancelToken, bUseNodeName, connectionMax,
                (device, address) => DevicePassword.ChangePasswordViaPhoenixOrSnmpAsync(address, device.DevicePassword, newPassword, snmpConfig, device.PhoenixCapability));
        }

        /// <summary>
        /// Sets the first password of devices that still have none.
        /// </summary>
        public static Task<List<UmbrellaCallbackResult>> ChangeInitialPasswordAsync(Action<UmbrellaCallbackResult> callbackAction,
            List<DeviceData> deviceDataList, string newPassword, ConfigurationControl config,
            CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
        {
            return ForEachDeviceAsync(callbackAction, deviceDataList, cancelToken, bUseNodeName, connectionMax,
                (device, address) => DevicePassword.ChangeInitialPasswordAsync(address, newPassword, device.PhoenixCapability));
        }

        private static async Task<List<UmbrellaCallbackResult>> ForEachDeviceAsync(Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceDataList, CancellationToken cancelToken, bool bUseNodeName, int connectionMax,
            Func<DeviceData, string, Task<CallbackResult>> change)
        {
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);
            var results = await Task.WhenAll(deviceDataList.Select(async device =>
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var result = new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.Cancelled };
                    if (!cancelToken.IsCancellationRequested)
                    {
                        callbackAction?.Invoke(new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.Start });
                        var address = bUseNodeName ? IpUtil.GetHostIpv4Address(device) : device.Ip;
                        result.Result = await change(device, address).ConfigureAwait(false);
                    }

                    callbackAction?.Invoke(result);
                    return result;
                }
                finally
                {
                    semaphore.Release();
                }
            })).ConfigureAwait(false);
            return results.ToList();
        }
    }
}
