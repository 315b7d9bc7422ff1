/*
 * Reboots devices after activation and waits for them to come back; it also reads the PJL
 * challenge key with retries for the activation sender. RebootDevice filters the server's finish
 * response. Reboot then sends a reboot command to each device flagged for it, over SNMP on the
 * network or as a reboot PJL over USB, and RebootWait waits for the rebooted devices to respond
 * again. Reboot must run before RebootWait, because GetRebootDevices only collects devices whose
 * UmbrellaResult is still Success, so devices that failed their reboot command are not waited on.
 * Response entries are joined to LsDevice objects by TempId, and wait results are mapped back by
 * Serial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.SnmpFunction;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.LightSolution.Server;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Snmp;
using Umbrella.Common.Log;

namespace Umbrella.PF.Control.LightSolution
{
    public static class OperationUtils
    {
        /// <summary>
        /// デバイスRebootを実行する
        /// </summary>
        /// <param name="deviceList"></param>
        /// <param name="sendDataDevice"></param>
        /// <param name="cfg"></param>
        /// <param name="useNodeName"></param>
        public static async Task<int> Reboot(List<ResponseDevice> deviceList, List<LsDevice> sendDataDevice, SnmpConfig cfg, bool useNodeName)
        {
            Send.Send checkSend = new Send.Send();
        
            // Devices are rebooted one after another, each command awaited before the next.
            foreach (var dev in deviceList)
            {
                //Rebootする必要がないアプリケーションの場合
                if (dev.Reboot == null || !dev.Reboot.Value)
                {
                    continue;
                }

                // Response entries without an LsDevice of the same TempId are skipped.
                var select = sendDataDevice.FirstOrDefault(x => x.TempId == dev.TempId);
                if (select == null) continue;

                if (select.ConnectIf == CommunicationType.Net)
                {
                    // Network devices are addressed by node name or IP according to useNodeName;
                    // any nonzero return code is treated as a connection error.
                    var ret = await BusinessLogic.SnmpFunction.SnmpFunction.DeviceRebootAsync(
                        useNodeName ? select.NodeName : select.IpAddress,
                        cfg
                    ).ConfigureAwait(false);
                    if (ret != 0)
                    {
                        Logger.Error(LogCategory.LightSolution, $"ConnectionError Reboot(ModelName:{select.ModelName},Serial Number{select.Serial},Node Name{select.NodeName},IP Address{select.IpAddress})");
                        select.UmbrellaResult = CallbackResult.ConnectionError;
                     　continue;
                    }
                }
                else
                {
                    // USB devices get the reboot PJL through the same Send path used for
                    // activation; only a ConnectionError result marks the device, so other
                    // non-success results leave it Success and it is still waited on.
                    DeviceData data = new DeviceData()
                    {
                        ModelName = select.ModelName,
                        Serial = select.Serial,
                        ModelType = select.ModelType,
                        CommunicationType = CommunicationType.Usb,
                        VendorId = select.VendorId,
                        ProductId = select.ProductId
                    };

                    var ret = await checkSend.SendFileToDevice(
                        data,
                        PjlSendData.PjlSetReboot,
                        DataType.Pjl,
                        cfg,
                        true,
                        true
                        ).ConfigureAwait(false);

                    if (ret == CallbackResult.ConnectionError)
                    {
                        Logger.Error(LogCategory.LightSolution, $"ConnectionError Reboot(ModelName:{select.ModelName},Serial Number{select.Serial},USB Connection)");
                        select.UmbrellaResult = CallbackResult.ConnectionError;
                    }
                }
            }

            // The return value is always 0; outcomes are recorded only on each device's
            // UmbrellaResult.
            return 0;
        }

        /// <summary>
        /// デバイスRebootを待機する
        /// </summary>
        /// <param name="finishResult"></param>
        /// <param name="deviceList"></param>
        /// <param name="config"></param>
        /// <param name="useNodeName"></param>
        public static void RebootWait(List<ResponseDevice> finishResult, List<LsDevice> deviceList, SnmpConfig config, bool useNodeName)
        {
            Logger.Trace(LogCategory.LightSolution, $"RebootWaitTask Start");

            // Only devices flagged for reboot whose result is still Success are collected, split
            // by interface.
            var devices = GetRebootDevices(finishResult, deviceList);
            var netdevs = devices.Item1;
            var usbdevs = devices.Item2;

            // Both waits are blocked on through Result, network devices first and USB afterwards,
            // so the total time is the sum of the two.
            var task = LsNetworkUtil.WaitBootDeviceForNet(netdevs, config, useNodeName);
            // A null result means every network device answered; otherwise each returned device
            // did not come back and is marked ConnectionError, found in deviceList by serial
            // number.
            if (task.Result != null)
            {
                foreach (var dev in task.Result)
                {
                    var data = deviceList.FirstOrDefault(x => x.Serial == dev.Serial);
                    if (data != null) 
                    {
                        data.UmbrellaResult = CallbackResult.ConnectionError;
                    }
                }
            }
            // Devices returned by the USB wait are marked ConnectionError in the same way.
            var task1 = LsUsbUtil.WaitBootDeviceForUsb(usbdevs);
            if (task1.Result != null)
            {
                foreach (var dev in task1.Result)
                {
                    var data = deviceList.FirstOrDefault(x => x.Serial == dev.Serial);
                    if (data != null) 
                    {
                        data.UmbrellaResult = CallbackResult.ConnectionError;
                    }
                }
            }
           
            Logger.Trace(LogCategory.LightSolution, $"RebootWaitTask End");
        }

        static (List<DeviceData>, List<DeviceData>) GetRebootDevices(List<ResponseDevice> finishResult, List<LsDevice> deviceList)
        {
            var netDevList = new List<DeviceData>();
            var usbDevList = new List<DeviceData>();
            foreach(var dev in finishResult)
            {
                // Reboot is a nullable bool, so null is treated like false.
                if (dev.Reboot == true)
                {
                    // Devices whose result is no longer Success, for example after a failed reboot
                    // command, are left out.
                    var sel = deviceList
                        .FirstOrDefault(x => x.TempId == dev.TempId && x.UmbrellaResult == CallbackResult.Success);
                    if (sel != null) 
                    {
                        if (sel.ConnectIf == CommunicationType.Net)
                        {
                            // The network entry carries only IP, serial and node name, which
                            // WaitBootDeviceForNet uses for addressing and for matching the serial
                            // it reads back.
                            DeviceData data = new DeviceData()
                                {
                                    Ip = sel.IpAddress,
                                    Serial = sel.Serial,
                                    NodeName = sel.NodeName,
                                    CommunicationType = CommunicationType.Net
                                };
                            netDevList.Add(data);
                        }
                        else
                        {
                            // The USB entry carries the model and USB IDs and no address.
                            DeviceData data = new DeviceData()
                                {
                                    ModelName = sel.ModelName,
                                    Serial = sel.Serial,
                                    ModelType = sel.ModelType,
                                    CommunicationType = CommunicationType.Usb,
                                    ProductId = sel.ProductId,
                                    VendorId = sel.VendorId
                                };
                            usbDevList.Add(data);
                        }
                    }
                }
            }

            return (netDevList, usbDevList);
        }
        
        /// <summary>
        /// Rebootが必要なデバイスをRebootし、起動を待機する。
        /// </summary>
        /// <param name="deviceList">アクティベート成功デバイス</param>
        public static void RebootDevice(List<LsDevice> deviceList, List<ResponseDevice> responseDevices, SnmpConfig config, bool useNodeName, bool checkMessage)
        {
            // With checkMessage set, entries carrying a server message are dropped and only those
            // with a null or empty message go on to reboot.
            var finishResult = checkMessage ? responseDevices.Where(x => string.IsNullOrEmpty(x.Message)).ToList() : responseDevices;
            // With nothing left to reboot, the method returns before any command or wait.
            if (!finishResult.Any()) return;

            // The asynchronous Reboot is blocked on until every command is sent, and its constant
            // return value is discarded.
            _ = Reboot(finishResult, deviceList, config, useNodeName).Result;
        
            RebootWait(finishResult, deviceList, config, useNodeName);
        }

        public static (bool Success, string ChallengeKey) GetChallengeKeyWithRetry(LsDevice dev, SnmpConfig config, int initWaitTime, int totalWaitTime = 30)
        {
            // An initial wait longer than the total resets both values to 5 and 30 seconds; for
            // example, 40 and 30 become 5 and 30.
            if (initWaitTime > totalWaitTime)
            {
                initWaitTime = 5;
                totalWaitTime = 30;
            }

            // The stopwatch starts before the initial sleep, so that sleep counts against the
            // total: with 5 and 30, about 25 seconds remain for polling, one read per second plus
            // each read's own time.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            if (initWaitTime > 0)
            {
                System.Threading.Thread.Sleep(initWaitTime * 1000);
            }

            while (sw.ElapsedMilliseconds < totalWaitTime * 1000 )
            {
                Logger.Trace(LogCategory.LightSolution, $"Pjl Challenge Key Retry:{sw.ElapsedMilliseconds}");
                var ret = GetChallengeKey(dev, config);
                // A read that yields a key ends the loop with success, and a read that failed
                // outright ends it with failure at once; a reachable device with no key yet is
                // polled again after 1 s.
                if (ret.Complete)
                {
                    Logger.Trace(LogCategory.LightSolution, $"Pjl Challenge Key Get:" + ret.ChallengeKey);
                    return (true, ret.ChallengeKey);
                }
                if (!ret.Success)
                {
                    Logger.Trace(LogCategory.LightSolution, $"Pjl Challenge Key:ConnectionError({dev.IpAddress})");
                    return (false, string.Empty);
                }
                System.Threading.Thread.Sleep(1000);
            }

            Logger.Trace(LogCategory.LightSolution, $"can not get Pjl Challenge Key");
            // Running out of time returns failure with an empty key, which SendPjlFile treats the
            // same as a connection error.
            return (false, string.Empty);
        }

        /// <summary>
        /// Returns three states: Success false for a failed read, Success true with Complete false
        /// when the device answered but has no key yet, and both true together with the key.
        /// </summary>
        public static (bool Success, bool Complete, string ChallengeKey) GetChallengeKey(LsDevice dev, SnmpConfig config)
        {
            if (dev.ConnectIf == CommunicationType.Net)
            {
                var snmp = new SnmpManagerWrapper(config);
                var result = snmp.Get(dev.IpAddress, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.11.0", 0);
                // Any nonzero SNMP result code counts as a failed read, which stops
                // GetChallengeKeyWithRetry from retrying.
                if (result.Result.Item1 != 0)
                {
                    Logger.Trace(LogCategory.LightSolution, $"Pjl Challenge Key result:{result.Result.Item1}");
                    return (false, false, string.Empty);
                }
                // A missing value or an empty string is not a failure; it means the key is not
                // available yet, and polling continues.
                if (result.Result.Item2 == null || string.IsNullOrEmpty(result.Result.Item2.Ostring))
                {
                    return (true, false, string.Empty);
                }
                Logger.Trace(LogCategory.LightSolution, $"Pjl Challenge Key Refresh:" + result.Result.Item2.Ostring);
                return (true, true, result.Result.Item2.Ostring);
            }
            else
            {
                // The USB path never reports a failed read: a null or empty key only means not
                // complete, so over USB GetChallengeKeyWithRetry keeps polling until its time runs
                // out.
                var result = LsUsbUtil.GetChallengeKeyForUsb(dev);
                if (string.IsNullOrEmpty(result.Result))
                {
                    return (true, false, string.Empty);
                }
                Logger.Trace(LogCategory.LightSolution, $"Pjl Challenge Key Refresh:" + result.Result);
                return (true, true, result.Result);
            }
        }
    }
}
