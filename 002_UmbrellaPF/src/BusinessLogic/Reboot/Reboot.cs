/*
 * Sends a reboot to each device in a list at the same time and reports progress through an
 * optional callback. It limits concurrency with a semaphore. Before reboot, a network device must
 * pass a support check, a busy check and a serial-number match, each run in that order. USB
 * devices get a PJL reboot job through the send control. The returned list holds one result per
 * input device, in input order, because Task.WhenAll keeps the order of the tasks it was given.
 */
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.Snmp;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Log;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;
using System.Threading.Tasks;
using Umbrella.Common.Util;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Reboot;
using Umbrella.PF.Control.Contents;

namespace Umbrella.PF.BusinessLogic.Reboot
{
    using SnmpFunction = Umbrella.PF.Control.Snmp.SnmpFunction;

    /// <summary>
    /// 再起動処理に関する機能を提供するクラスです。
    /// </summary>
    public static class Reboot
    {
        /// <summary>
        /// 再起動命令を行う機能です。
        /// </summary>
        /// <param name="callbackAction">コールバックアクション</param>
        /// <param name="deviceList">デバイスデータリスト</param>
        /// <param name="password">パスワード</param>
        /// <param name="config">SNMP設定</param>
        /// <param name="cancelToken">キャンセルトークン</param>
        /// <returns>(MachineId, Result)の配列が格納された非同期タスク</returns>
        public static async Task<List<UmbrellaCallbackResult>> DeviceRebootAsync(
            Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceList,
            string password,
            SnmpConfig config,
            CancellationToken cancelToken,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            // Shared by every device task, so at most connectionMax devices are processed at once;
            // connectionMax must be above zero or the constructor throws.
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);

            // MachineIDとこの関数の最終的な戻り値(resultは直接resultに代入して良い)の組み合わせを取得、resultをcallbackで返す
            return (await Task.WhenAll(deviceList.Select(async deviceData =>
            {
                try
                {
                    // Waits without the cancel token, so queued devices keep waiting for a slot
                    // and check cancellation only after they get one.
                    await semaphore.WaitAsync().ConfigureAwait(false);

                    var machineIdAndResult = new UmbrellaCallbackResult() { MachineId = deviceData.MachineId };
                    // Forces a real asynchronous yield, so the checks and calls that follow run as
                    // a continuation rather than synchronously inside the Select loop.
                    await Task.Delay(1).ConfigureAwait(false);

                    // Cancellation is checked once, before any work; a device already past this
                    // point runs to completion.
                    if (cancelToken.IsCancellationRequested)
                    {
                        // 命令開始前キャンセルの場合は待機状態に戻る
                        machineIdAndResult.Result = CallbackResult.Waiting;
                        // No callback is raised here, so the caller sees Waiting only in the
                        // returned list.
                        return machineIdAndResult;
                    }

                    // コールバックで実行中表示にする
                    machineIdAndResult.Result = CallbackResult.Proceeding;
                    // Every device that passes the cancel check gets this Proceeding callback and
                    // then exactly one more callback carrying its final result.
                    callbackAction?.Invoke(machineIdAndResult);

                    // BusinessLogic想定なので、要求仕様で定義されたデバイスのみ実行対象とするチェックをここで行う
                    // アプリ側でのチェック不可
                    // 該当しないデバイスの場合は非対応として返す。
                    if (false == DeviceDataSupported.IsRebootDeviceSupported(deviceData))
                    {
                        // The support check comes before any network or USB traffic, so
                        // unsupported models are never contacted.
                        machineIdAndResult.Result = CallbackResult.NotSupported;
                        Logger.Error(LogCategory.System,
                            $"NotSupported Device : Model Name = {deviceData.ModelName} Node Name = {deviceData.NodeName} Serial Number = {deviceData.Serial}");
                        callbackAction?.Invoke(machineIdAndResult);
                        return machineIdAndResult;
                    }

                    if (deviceData.CommunicationType == CommunicationType.Net)
                    {
                        // IPアドレスかホスト名どちらを使うかを決定
                        var ip = deviceData.Ip;
                        if (bUseNodeName)
                        {
                            // When node names are used, the serial check and the reboot go to the
                            // address resolved from the host name instead of the stored Ip.
                            ip = IpUtil.GetIpAddressByHost(deviceData, false);
                        }

                        // 該当すプリンタがビジー状態かどうか判定
                        CallbackResult ret = await SnmpFunction.IsDeviceBusyAsync(deviceData, config, bUseNodeName).ConfigureAwait(false);
                        // Anything but Success, including a busy device or an SNMP failure, ends
                        // this device with that result.
                        if (ret != CallbackResult.Success)
                        {
                            machineIdAndResult.Result = ret;
                            callbackAction?.Invoke(machineIdAndResult);
                            return machineIdAndResult;
                        }

                        // SerialNoが一致するか判定
                        var (match, snmpRet) = await SnmpFunction.IsDeviceSerialMatchAsync(ip, deviceData.Serial, config).ConfigureAwait(false);
                        // The serial check stops a reboot reaching a different printer that now
                        // holds the same address.
                        if (!match)
                        {
                            // A mismatch reports whatever result the SNMP serial query returned.
                            machineIdAndResult.Result = snmpRet;
                            callbackAction?.Invoke(machineIdAndResult);
                            return machineIdAndResult;
                        }

                        // 再起動処理
                        machineIdAndResult.Result = await Control.Reboot.Reboot.DeviceRebootForNetAsync(ip, password, config, deviceData.PhoenixCapability.MibSet, true).ConfigureAwait(false);

                    }
                    else if (deviceData.CommunicationType == CommunicationType.Usb)
                    {
                        var send = new Control.Send.Send();

                        // USB devices skip the busy and serial checks and only send the reboot PJL
                        // job.
                        machineIdAndResult.Result = await send.SendBytesToDevice(deviceData, PjlSendData.PjlSetReboot, DataType.Pjl, config, true, true).ConfigureAwait(false);
                    }

                    // For a communication type that is neither Net nor Usb, the result is still
                    // Proceeding when it gets here.
                    callbackAction?.Invoke(machineIdAndResult);
                    return machineIdAndResult;
                }
                finally
                {
                    // Releases in finally, so the slot comes back on early returns and on
                    // exceptions.
                    semaphore.Release();
                }
            })).ConfigureAwait(false)).ToList();
        }
    }

}
