/*
 * Fetches each device's activation state from the management server and writes it back onto the
 * caller's LsDevice objects, optionally probing the devices first. GetActivatedFunction is the
 * entry point. When asked, CheckDeviceAlive queries every device in parallel over the network or
 * USB and records whether it answered. GetActivatedFunctionList then sends the list through
 * ServerController and merges the returned per-device data into the matching list entries. The
 * list's elements are changed in place, so after the call the caller sees updated TempId,
 * ActiveFunctions, CommandIds, UmbrellaResult and SolutionSwitchAllStatus.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.LightSolution.Server;

namespace Umbrella.PF.Control.LightSolution
{
    /// <summary>
    /// アクティベーションチェッククラスです。
    /// </summary>
    public static class ActivatedFunction
    {
        /// <summary>
        /// 管理サーバにデバイスリストを渡し、対象デバイスのアクティベーション状態を取得します。
        /// </summary>
        /// <param name="commonData">管理サーバ管理に必要な定型データ</param>
        /// <param name="deviceList">ユーザ定義ファイル出力対象デバイスリスト</param>
        /// <param name="config">SnmpConfig</param>
        /// <param name="useNodeName">nodeNameが有効かどうか</param>
        /// <param name="useTmpId">TempIdで検索するかどうか</param>
        /// <param name="checkDeviceAlive">デバイスが生存しているかどうかを確認するかどうか</param>
        /// <returns>GetActivatedFunctionのステータスと、メッセージの文字列</returns>
        public static (ServerControllerStatus, string) GetActivatedFunction(LightSolutionCommonData commonData, ref List<LsDevice> deviceList, SnmpConfig config, bool useNodeName, bool useTmpId = false, bool checkDeviceAlive = false)
        {
            // The probe runs before the server query so that UmbrellaResult and
            // SolutionSwitchAllStatus reflect the current reply. With the default false the
            // devices are not contacted at all.
            if(checkDeviceAlive)
            {
                CheckDeviceAlive(ref deviceList, config, useNodeName);
            }

            return GetActivatedFunctionList(commonData, ref deviceList, useTmpId);
        }

        /// <summary>
        /// 管理サーバにデバイスリストを渡し、対象デバイスのアクティベーション状態を取得します。
        /// </summary>
        /// <param name="commonData">管理サーバ管理に必要な定型データ</param>
        /// <param name="deviceList">ユーザ定義ファイル出力対象デバイスリスト</param>
        /// <param name="useTmpId">TempIdで検索するかどうか</param>
        /// <returns>GetActivatedFunctionのステータスと、メッセージの文字列</returns>
        private static (ServerControllerStatus, string) GetActivatedFunctionList(LightSolutionCommonData commonData, ref List<LsDevice> deviceList, bool useTmpId)
        {
            // A null or empty list returns InternalError with an empty message without contacting
            // the server, which is the same pair the catch below returns for an exception.
            if(deviceList == null || deviceList.Count == 0)
            {
                return (ServerControllerStatus.InternalError, string.Empty);
            }

            try
            {
                // ServerController returns the parsed response as Item1, and as Item2 the status
                // taken from the response body or mapped from the HTTP code.
                var ret = ServerController.GetActivatedFunctionList(commonData, deviceList, useTmpId);
                var retStatus = ret.Item2;
                // A null server message is turned into an empty string, so every path out of this
                // method returns a non-null message.
                var retMsg = ret.Item1.Message ?? string.Empty;

                // Only Success and NeedRecovery lead to a merge of device data. For any other
                // status the list is left untouched and returned alongside the server's message.
                if (retStatus == ServerControllerStatus.Success
                    || retStatus == ServerControllerStatus.NeedRecovery)
                {
                    if (useTmpId)
                    {
                        foreach (var x in ret.Item1.Devices)
                        {
                            // Matching is by TempId. If two devices share a TempId, only the first
                            // gets the data, and returned entries with no match are ignored.
                            var orgDevice = deviceList.FirstOrDefault((device) => device.TempId == x.TempId);
                            if (orgDevice != null)
                            {
                                orgDevice.ActiveFunctions = x.Message;
                                orgDevice.CommandIds = x.CommandIds;
                            }
                        }
                    }
                    else
                    {
                        foreach (var x in ret.Item1.Devices)
                        {
                            // Without temporary IDs the server's ActivationId is matched to
                            // DeviceValidationId. The TempId the server assigned is stored on the
                            // device, which is what the useTmpId branch above matches on.
                            var orgDevice = deviceList.FirstOrDefault((device) => device.DeviceValidationId == x.ActivationId);
                            if (orgDevice != null)
                            {
                                orgDevice.TempId = x.TempId;
                                orgDevice.ActiveFunctions = x.Message;
                                orgDevice.CommandIds = x.CommandIds;
                            }
                        }
                    }
                }

                return (retStatus, retMsg);
            }
            catch (System.Exception)
            {
                // Any exception thrown by the server call or the merge is reported as
                // InternalError with an empty message.
                return (ServerControllerStatus.InternalError, string.Empty);
            }
        }

        /// <summary>
        /// デバイスが存在するかどうか確認し、存在しなければ削除
        /// </summary>
        /// <param name="deviceList">対象デバイスリスト</param>
        /// <param name="config">SnmpConfig</param>
        /// <param name="useNodeName">nodeNameを使用するか</param>
        /// <param name="connectionMax">並列接続数</param>
        private static void CheckDeviceAlive(ref List<LsDevice> deviceList, SnmpConfig config, bool useNodeName, int connectionMax = 1000)
        {
            // Up to connectionMax devices (1000 by default) are probed concurrently. Each
            // iteration writes only to its own device object.
            var options = new ParallelOptions { MaxDegreeOfParallelism = connectionMax };

            System.Threading.Tasks.Parallel.ForEach(deviceList, options, x =>
            {
                Logger.Trace(LogCategory.LightSolution, "CheckDeviceAlive start (" + x.ModelName + ", " + x.Serial + ")");

                // The previous status is remembered so that a device that does not answer keeps
                // its last known value instead of an empty result.
                var orgAllStatus = x.SolutionSwitchAllStatus;

                var ip = x.IpAddress;
                // When node names are in use, the host name is resolved to an IPv4 address. An
                // empty resolution falls back to the stored IpAddress.
                if (useNodeName)
                {
                    ip = IpUtil.GetHostIpv4Address(x.NodeName);
                    if (string.IsNullOrEmpty(ip))
                    {
                        ip = x.IpAddress;
                    }
                }

                // Network-connected devices are queried over SNMP with the given config. Any other
                // connection type goes through the USB PJL query.
                var allStatus = (x.ConnectIf == Umbrella.Common.Data.Device.CommunicationType.Network) ? LsNetworkUtil.GetSolutionSwitchAllStatusForNet(ip, string.Empty, config, 10, 1000)
                    : LsUsbUtil.GetSolutionSwitchAllStatusForUsb(x);

                // Reading Result blocks this worker until the status query finishes. An empty
                // string, which the USB path returns when no reply came, marks the device
                // NoResponse.
                if (string.IsNullOrEmpty(allStatus.Result))
                {
                    x.UmbrellaResult = CallbackResult.NoResponse;
                    x.SolutionSwitchAllStatus = orgAllStatus;
                }
                else
                {
                    x.UmbrellaResult = CallbackResult.Success;
                    x.SolutionSwitchAllStatus = allStatus.Result;
                }

                Logger.Trace(LogCategory.LightSolution, "CheckDeviceAlive end (" + x.ModelName + ", " + x.Serial + ")");
            });
        }
    }
}
