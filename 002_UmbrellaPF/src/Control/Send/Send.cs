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
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Port9100;

namespace Umbrella.PF.Control.Send
{
    /// <summary>
    /// Sends files or bytes to network devices, through the web API where the device takes the
    /// data type there and through port 9100 otherwise.
    /// </summary>
    public class Send
    {
        /// <summary>
        /// Sends each file to its device, at most connectionMax at a time; one result a device.
        /// </summary>
        public async Task<UmbrellaCallbackResult[]> SendFileToDevice(Action<UmbrellaCallbackResult> callbackAction,
            List<KeyValuePair<DeviceData, string>> deviceAndFileList, SnmpConfig config, CancellationToken cancelToken,
            bool bUseNodeName = true, bool needStartNotification = true, int connectionMax = 1000, bool useIpv6 = false)
        {
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);
            return await Task.WhenAll(deviceAndFileList.Select(async deviceAndFile =>
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var device = deviceAndFile.Key;
                    var result = new UmbrellaCallbackResult { MachineId = device.MachineId };
                    if (cancelToken.IsCancellationRequested)
                    {
                        result.Result = CallbackResult.Cancelled;
                        callbackAction?.Invoke(result);
                        return result;
                    }
                    if (needStartNotification)
                    {
                        callbackAction?.Invoke(new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.Start });
                    }
                    var address = Address(device, bUseNodeName, useIpv6);
                    result.Result = await new SendFileToNetDevice().SendFileForNetAsync(deviceAndFile.Value, address,
                        device.DevicePassword, config, device.PhoenixCapability).ConfigureAwait(false);
                    callbackAction?.Invoke(result);
                    return result;
                }
                finally
                {
                    semaphore.Release();
                }
            })).ConfigureAwait(false);
        }

        public Task<UmbrellaCallbackResult[]> SendFileToDevice(Action<UmbrellaCallbackResult> callbackAction,
            List<DeviceData> deviceList, string sendFilePath, SnmpConfig config, CancellationToken cancelToken,
            bool bUseNodeName = true, bool needStartNotification = true, int connectionMax = 1000)
        {
            return this.SendFileToDevice(callbackAction,
                deviceList.Select(d => new KeyValuePair<DeviceData, string>(d, sendFilePath)).ToList(),
                config, cancelToken, bUseNodeName, needStartNotification, connectionMax);
        }

        /// <summary>
        /// Sends bytes to one device and returns the result only.
        /// </summary>
        public async Task<CallbackResult> SendFileToDevice(DeviceData device, byte[] sendBuf, DataType dataType,
            SnmpConfig config, bool bUseNodeName, bool readFlag)
        {
            var address = bUseNodeName ? IpUtil.GetHostIpv4Address(device) : device.Ip;
            return await SendFileToNetDevice.SendBytesAsync(sendBuf, dataType, address, device.DevicePassword, config,
                device.PhoenixCapability, readFlag).ConfigureAwait(false);
        }

        /// <summary>
        /// The name Reboot sends its PJL by: SendFileToDevice.
        /// </summary>
        public Task<CallbackResult> SendBytesToDevice(DeviceData device, byte[] sendBuf, DataType dataType,
            SnmpConfig config, bool bUseNodeName, bool readFlag)
            => SendFileToDevice(device, sendBuf, dataType, config, bUseNodeName, readFlag);

        /// <summary>
        /// Sends bytes to one device over port 9100 (after checking its serial number over SNMP
        /// when asked) and returns what it answered. readDataEndCheck, when given, tells whether
        /// the answer is complete.
        /// </summary>
        public async Task<(CallbackResult result, byte[] response)> SendFileToDeviceEx(DeviceData device, byte[] sendBuf,
            DataType dataType, SnmpConfig config, bool bUseNodeName, int readTimeout = 3, int writeTimeOut = 3,
            bool bSerialCheck = true, Func<byte[], byte[], bool> readDataEndCheck = null, bool useIpv6 = false)
        {
            var address = Address(device, bUseNodeName, useIpv6);
            if (bSerialCheck)
            {
                var (match, response) = await SnmpApplication.IsDeviceSerialMatchAsync(address, device.Serial, config).ConfigureAwait(false);
                if (!match)
                {
                    return (response == 0 ? CallbackResult.SerialNumberMismatch : CallbackResult.ConnectionError, null);
                }
            }

            var port9100 = new P9100 { ReadTimeout = readTimeout * 1000, WriteTimeout = writeTimeOut * 1000 };
            var recv = new byte[0];
            if (!port9100.Send(sendBuf, ref recv, address, true))
            {
                return (CallbackResult.ConnectionError, null);
            }
            if (readDataEndCheck != null && !readDataEndCheck(recv, sendBuf))
            {
                return (CallbackResult.ErrorOccured, recv);
            }
            Logger.Debug(LogCategory.Send, $"Received {recv.Length} bytes from {address}.");
            return (CallbackResult.Success, recv);
        }

        /// <summary>
        /// The device's address: its node name's (IPv6 when asked, else IPv4) or its stored IP.
        /// </summary>
        private static string Address(DeviceData device, bool bUseNodeName, bool useIpv6)
        {
            return useIpv6 ? IpUtil.ResolveName(device, bUseNodeName, true)
                : bUseNodeName ? IpUtil.GetHostIpv4Address(device) : device.Ip;
        }
    }
}
