using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.BusinessLogic.CryptPjl
{
    /// <summary>
    /// Sends a crypt.pjl to devices: the file is checked against the solution provider id, the
    /// device's challenge re-encrypts it, and the re-encrypted PJL goes to the device.
    /// </summary>
    public static class CryptPjl
    {
        public static async Task<List<UmbrellaCallbackResult>> SetCryptPjlData(
            Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceDataList,
            string cryptPjlDataPath,
            string providerId,
            string devicePassword,
            SnmpConfig config,
            CancellationToken cancelToken,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            // At most connectionMax devices at a time, results in the order of deviceDataList, and
            // a device still waiting at cancellation is reported as Waiting without a callback.
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);
            return (await Task.WhenAll(deviceDataList.Select(async deviceData =>
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var result = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };
                    await Task.Delay(1).ConfigureAwait(false);
                    if (cancelToken.IsCancellationRequested)
                    {
                        result.Result = CallbackResult.Waiting;
                        return result;
                    }

                    result.Result = CallbackResult.Proceeding;
                    callbackAction?.Invoke(result);
                    // The password is written onto the caller's DeviceData and stays there after
                    // the call.
                    deviceData.DevicePassword = devicePassword;

                    // One instance a device: the check and the re-encryption share its native handle.
                    var cryptPjl = new Control.CryptPjl.CryptPjl();
                    result.Result = cryptPjl.CheckCryptPjl(cryptPjlDataPath, providerId);
                    if (result.Result == CallbackResult.Success)
                    {
                        var isNet = deviceData.CommunicationType == CommunicationType.Network;
                        var (ret, pjls) = isNet
                            ? await cryptPjl.ReCryptPjlDataNet(deviceData, config, bUseNodeName).ConfigureAwait(false)
                            : cryptPjl.ReCryptPjlDataUsb(deviceData);
                        // TakeWhile tests ret before each file, so sending stops after the first
                        // failure and a failed re-encryption sends nothing; ret is then the
                        // result.
                        foreach (var pjl in pjls.TakeWhile(_ => ret == CallbackResult.Success))
                        {
                            // A device that isn't a network device is sent to over USB; a USB send
                            // that fails is reported as DeviceNotFound.
                            ret = isNet
                                ? await new Control.Send.Send().SendFileToDevice(deviceData, pjl, DataType.Pjl, config, bUseNodeName, false).ConfigureAwait(false)
                                : new PjlUsbWrapper(deviceData.ModelName, deviceData.Serial).SendDataViaUsb(pjl) ? CallbackResult.Success : CallbackResult.DeviceNotFound;
                        }
                        result.Result = ret;
                    }

                    callbackAction?.Invoke(result);
                    return result;
                }
                finally
                {
                    semaphore.Release();
                }
            })).ConfigureAwait(false)).ToList();
        }
    }
}
