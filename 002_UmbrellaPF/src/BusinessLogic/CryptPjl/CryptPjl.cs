using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.BusinessLogic.CryptPjl
{
    /// <summary>
    /// Sends an encrypted PJL file (crypt.pjl) to devices: the file is checked against the solution
    /// provider id, each device's challenge has it re-encrypted for that device, and the re-encrypted
    /// PJL is sent to it.
    /// </summary>
    public static class CryptPjl
    {
        /// <summary>
        /// At most connectionMax devices at a time; a start notice, then one result a device.
        /// </summary>
        public static async Task<IEnumerable<UmbrellaCallbackResult>> SetCryptPjlData(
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
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);
            return await Task.WhenAll(deviceDataList.Select(async device =>
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var result = new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.Cancelled };
                    if (!cancelToken.IsCancellationRequested)
                    {
                        callbackAction?.Invoke(new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.Start });
                        device.DevicePassword = devicePassword;
                        result.Result = await SetCryptPjlDataAsync(device, cryptPjlDataPath, providerId, config, bUseNodeName).ConfigureAwait(false);
                    }
                    callbackAction?.Invoke(result);
                    return result;
                }
                finally
                {
                    semaphore.Release();
                }
            })).ConfigureAwait(false);
        }

        private static async Task<CallbackResult> SetCryptPjlDataAsync(DeviceData device, string cryptPjlDataPath,
            string providerId, SnmpConfig config, bool bUseNodeName)
        {
            try
            {
                // One instance holds the checked file for the re-encryption that follows.
                var cryptPjl = new Control.CryptPjl.CryptPjl();
                var check = cryptPjl.CheckCryptPjl(cryptPjlDataPath, providerId);
                if (check != CallbackResult.Success)
                {
                    return check;
                }

                if (device.CommunicationType == CommunicationType.Usb)
                {
                    if (device.ModelType == ModelType.System17)
                    {
                        var (adsResult, adsPjl) = cryptPjl.ReCryptPjlDataAds(device.ModelName, device.Serial);
                        if (adsResult != CallbackResult.Success)
                        {
                            return adsResult;
                        }
                        using (var adsDevice = AdsPjl.GetAdsDevice(device.ModelName, device.Serial, out CallbackResult status))
                        {
                            if (adsDevice == null)
                            {
                                return status;
                            }
                            adsPjl.ForEach(data => AdsPjl.GetAdsDeviceBytes(adsDevice, data, 1));
                        }
                        return CallbackResult.Success;
                    }
                    var (usbResult, usbPjl) = cryptPjl.ReCryptPjlDataUsb(device);
                    if (usbResult != CallbackResult.Success)
                    {
                        return usbResult;
                    }
                    var usb = new PjlUsbWrapper(device.ModelName, device.Serial);
                    return usbPjl.All(usb.SendDataViaUsb) ? CallbackResult.Success : CallbackResult.UsbWriteError;
                }

                var (result, pjlData) = await cryptPjl.ReCryptPjlDataNet(device, config, bUseNodeName).ConfigureAwait(false);
                if (result != CallbackResult.Success)
                {
                    return result;
                }
                foreach (var data in pjlData)
                {
                    var sent = await new Control.Send.Send().SendFileToDevice(device, data, DataType.Pjl, config, bUseNodeName, false).ConfigureAwait(false);
                    if (sent != CallbackResult.Success)
                    {
                        return sent;
                    }
                }
                return CallbackResult.Success;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // The maker's Crypto.dll (or the USB driver library) is not on this machine.
                Logger.Error(LogCategory.Send, $"CryptPjl: {ex.Message}");
                return CallbackResult.InternalError;
            }
        }
    }
}
