/*
 * Drives the activation step for a batch of devices: for each device still in Processing state it
 * downloads an activation PJL from the server per command ID, sends it to the device over network
 * or USB, and then re-reads the device's solution switch status. SendActivateFinish afterwards
 * reports completion to the server. Device outcomes are recorded on each LsDevice's UmbrellaResult
 * and SendingResultMessage, so callers read per-device results from the device objects and not
 * only from the returned tuples. Before every download, SendPjlFile refreshes the device's PJL
 * challenge key through OperationUtils.GetChallengeKeyWithRetry and stores it on the device
 * object, which GetActivatePjl passes to the server request.
 */
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.LightSolution.Server;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.Snmp;
using Umbrella.Common.Data.Snmp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Log;

namespace Umbrella.PF.Control.LightSolution
{
    /// <summary>
    /// デバイスアクティベーション管理クラス
    /// </summary>
    public static class DeviceActivation
    {
        /// <summary>
        /// サーバーからダウンロードしたPJLをSendする
        /// </summary>
        /// <param name="commonData">CommonData</param>
        /// <param name="deviceList">アクティベートに使用したデバイスリスト</param>
        /// <param name="connectionMax">最大並列処理実行数</param>
        public static Tuple<ServerControllerStatus, string> SendPjlFile(LightSolutionCommonData commonData, ref List<LsDevice> deviceList, SnmpConfig config, int connectionMax = 1000)
        {
        　　Logger.Trace(LogCategory.LightSolution, "SendPjlFile Start");
            ServerControllerStatus status = ServerControllerStatus.Success;
            string message = string.Empty;
        
            // Parallel.ForEach runs devices concurrently, with connectionMax (default 1000) as the
            // upper bound on simultaneous devices; status and message below are shared by every
            // device iteration.
            var paraOption = new ParallelOptions() { MaxDegreeOfParallelism = connectionMax };
            // One Send instance is used by all device iterations.
            Send.Send sendPjl = new Send.Send();
        
            Parallel.ForEach(deviceList, paraOption, dev =>
            {
        // Devices that already carry a result other than Processing are skipped; returning from
        // the lambda ends only this device's iteration, not the whole loop.
        　　 if (dev.UmbrellaResult != CallbackResult.Processing)
	        {
	　　	    Logger.Error(LogCategory.LightSolution, $"do not send pjl file, {dev.IpAddress}:{dev.UmbrellaResult}");
                    Logger.Debug(LogCategory.LightSolution, $"SendPjlFile end ({dev.ModelName}, {dev.IpAddress}, {dev.Serial})");
                    return;
                    }

                // The first command ID polls for the challenge key at once; after a successful
                // send waitTime becomes 5, so each later command first sleeps 5 seconds inside
                // GetChallengeKeyWithRetry before polling.
                int waitTime = 0;
                // Command IDs run in list order, and any failure returns from the device's
                // iteration, so the remaining IDs for that device are skipped.
                foreach (string id in dev.CommandIds)
                {
                    var getChallengeKeyRet = OperationUtils.GetChallengeKeyWithRetry(dev, config, waitTime);
                	// A failed key read, whether a connection failure or the 30-second timeout,
                	// marks the device ConnectionError without contacting the server.
                	if (!getChallengeKeyRet.Success) 
	                {
                        dev.UmbrellaResult = CallbackResult.ConnectionError;
                        Logger.Debug(LogCategory.LightSolution, $"SendPjlFile end ({dev.ModelName}, {dev.IpAddress}, {dev.Serial})");
                        return;
                    }
                    // The key is stored on the device before GetActivatePjl, which hands this same
                    // device object to the server request.
                    dev.PjlChallengeKey = getChallengeKeyRet.ChallengeKey;
        
                    var tmpRet = GetActivatePjl(commonData, dev, id);
                    byte[] pjl = tmpRet.PjlData;
                    ServerControllerStatus ret = tmpRet.Status;
                    string message1 = tmpRet.Message;
                    // A server failure or a missing PJL marks the device ServerError and, like
                    // a failed send, ends processing for this device.
                    if (ret != ServerControllerStatus.Success || pjl == null)
                    {
                        dev.UmbrellaResult = CallbackResult.ServerConnectionError;
                        // The shared status and message keep the last server failure written by
                        // any device; with no server failure the method returns Success and an
                        // empty message, even if some devices failed a key read or a send.
                        status = ret;
                        message = message1;
                        Logger.Debug(LogCategory.LightSolution, $"SendPjlFile end ({dev.ModelName}, {dev.IpAddress}, {dev.Serial})");
                        return;
                    } else
                    {
                        DeviceData data = new DeviceData()
                        {
                            ModelName = dev.ModelName,
                            Ip = dev.IpAddress,
                            ModelType = dev.ModelType,
                            NodeName = dev.NodeName,
                            Serial = dev.Serial,
                            CommunicationType = dev.ConnectIf,
                            VendorId = dev.VendorId,
                            ProductId = dev.ProductId,
                            DevicePassword = dev.DeviceNetworkPassword,
                        };
                        // The send is waited on synchronously through Result; its outcome is
                        // stored directly on the device, and anything other than Success stops
                        // this device.
                        dev.UmbrellaResult = sendPjl.SendFileToDevice(data, pjl, DataType.Pjl, config, false, false).Result;
                        if (dev.UmbrellaResult != CallbackResult.Success)
                        {
                            Logger.Debug(LogCategory.LightSolution, $"SendPjlFile end ({dev.ModelName}, {dev.IpAddress}, {dev.Serial})");
                            return;
                        }
        
                        // For the network path the status is polled over SNMP until it differs
                        // from the previous value or the retries run out, in which case the
                        // previous value is kept.
                        if (dev.ConnectIf == CommunicationType.Net)
                        {
                            var result  = LsNetworkUtil.GetSolutionSwitchAllStatusForNet(dev.IpAddress, dev.SolutionSwitchAllStatus, config);
                            dev.SolutionSwitchAllStatus = result.Result;
                        }
                        else
                        {
                            var result = LsUsbUtil.GetSolutionSwitchAllStatusForUsb(dev);
                            // A null or empty USB reading is stored as an empty string, replacing
                            // the previous status.
                            dev.SolutionSwitchAllStatus = string.IsNullOrEmpty(result.Result) ? string.Empty : result.Result;
                        }
                        waitTime = 5;　//リトライ時間を設定
                    }
                }
            });
            Logger.Trace(LogCategory.LightSolution, "SendPjlFile end");

            return new Tuple<ServerControllerStatus, string>(status, message);
        }

        /// <summary>
        /// サーバーからアクティベーション実行用PJLをダウンロードする
        /// </summary>
        /// <param name="commonData">CommonData</param>
        /// <param name="device">デバイスオブジェクト</param>
        /// <param name="commandId">実行用ID</param>
        /// <returns>PJLバイトデータ、処理結果コード、エラーメッセージのTuple</returns>
        static (byte[] PjlData, ServerControllerStatus Status, string Message) GetActivatePjl(LightSolutionCommonData commonData, LsDevice device, string commandId)
        {
            // The response is used only when it lists exactly one device whose TempId matches this
            // device, so a PJL listed for any other device is never decoded.
            var result = ServerController.GetActivateCommand(commonData, device, commandId);
            Task.WhenAll();
            
            if (result.Item1.Devices != null && result.Item1.Devices.Count == 1 && result.Item1.Devices.First().TempId == device.TempId)
            {
                // A matching device with no UpdatePjlFile yields a null PJL together with the
                // server's status, which SendPjlFile treats as ServerConnectionError.
                if (result.Item1.Devices.First().UpdatePjlFile != null)
                {
                    // UpdatePjlFile holds Base64 text; Convert.FromBase64String turns it into the
                    // raw PJL bytes sent to the device.
                    return (Convert.FromBase64String(result.Item1.Devices.First().UpdatePjlFile), result.Item2, result.Item1.Message);
                }
            }
            else
            {
                Logger.Trace(LogCategory.LightSolution, $"GetActivatePJL Error:{result.Item2}:{result.Item1.Message}");
            }
            return (null, result.Item2, result.Item1.Message);
        }

        /// <summary>
        /// サーバーにアクティベーション終了を通知する
        /// </summary>
        /// <param name="commonData">CommonData</param>
        /// <param name="devices">デバイスデータ</param>
        /// <param name="tempIdErrorOk">TempIdが存在しないサーバーコールを許可するか</param>
        /// <returns>エラーになったオブジェクトは返却しないため、戻り値としてはnullが返る</returns>
        public static Tuple<List<ResponseDevice>, ServerControllerStatus, string> SendActivateFinish(LightSolutionCommonData commonData, List<LsDevice> devices, bool tempIdErrorOk)
        {
            var result = ServerController.SendActivateFinish(commonData, devices);
            Task.WaitAll();

            // Per-device messages are copied onto the matching LsDevice by TempId before the
            // overall status is checked, so they are kept even when the call as a whole fails;
            // entries with no match or an empty message are ignored.
            if (result.Item1.Devices != null)
            {
                foreach(ResponseDevice dev in result.Item1.Devices)
                {
                    if (!string.IsNullOrEmpty(dev.Message))
                    {
                        var data = devices.FirstOrDefault(x => x.TempId == dev.TempId);
                        if (data != null) 
                        {
                            data.SendingResultMessage = dev.Message;
                        }
                    }
                }
            }

            // tempIdErrorOk is passed through to ServerStatusResultCheck, which decides whether
            // this result counts as a failure.
            if (!ServerController.ServerStatusResultCheck(result.Item2, result.Item1.Message, tempIdErrorOk))
            {
                // On failure every device in the batch gets the same result: ServerConnectionError
                // for a connection failure, DownloadedPatchError for any other status.
                if (result.Item2 == ServerControllerStatus.ConnectionError)
                {
                    devices.ForEach(x =>
                    {
                        x.UmbrellaResult = CallbackResult.ServerConnectionError;
                    });
                }
                else
                {
                    devices.ForEach(x =>
                    {
                        x.UmbrellaResult = CallbackResult.DownloadedPatchError;
                    });
                }
                Logger.Trace(LogCategory.LightSolution, $"SendActivateFinish Error:{result.Item2}:{result.Item1.Message}");
                // A failed call returns a null device list alongside the status and message.
                return new Tuple<List<ResponseDevice>, ServerControllerStatus, string>(null, result.Item2, result.Item1.Message);
            }
            // On success the server's device list, with its per-device Reboot flags and messages,
            // is returned as received.
            return new Tuple<List<ResponseDevice>, ServerControllerStatus, string>(result.Item1.Devices, result.Item2, result.Item1.Message);
        }
    }
}
