/*
 * Business-level entry points that run firmware update and update-check work over lists of
 * DeviceData. The two instance methods hand the work to Control.LoadFirmware.LoadFirmware and
 * write the outcome back onto the caller's devices. The static method runs the check itself in two
 * throttled rounds: it asks each device for its firmware version, then asks the server about the
 * devices that answered, and flags every matching device and sub-device. All three change and
 * return the same DeviceData instances they were given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Umbrella.Common.Data;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Log;
using Umbrella.Common.Message;
using Umbrella.Common.Util;

namespace Umbrella.PF.BusinessLogic.LoadFirmware
{
    public class LoadFirmware
    {
        /// <summary>
        /// ファームウェアのアップデート処理をまかされた場所
        /// </summary>
        /// <param name="callbackAction"></param>
        /// <param name="deviceList"></param>
        /// <param name="devicePassword"></param>
        /// <param name="proxy"></param>
        /// <param name="snmp"></param>
        /// <param name="cancelToken"></param>
        /// <param name="bUseNodeName"></param>
        /// <param name="connectionMax"></param>
        /// <returns>最後は成功か失敗</returns>
        public async Task<List<UmbrellaCallbackResult>> DoFirmwareUpdate(
            Action<UmbrellaCallbackResult> callbackAction,
            List<DeviceData> deviceList,
            string devicePassword,
            System.Net.IWebProxy proxy,
            SnmpConfig snmp,
            CancellationToken cancelToken,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            // Every device gets the same password, which replaces whatever each DeviceData held
            // before; the change stays on the caller's objects after the call.
            deviceList.ForEach(d =>
            {
                d.DevicePassword = devicePassword;
            });

            var lf = new Control.LoadFirmware.LoadFirmware();
            // The control layer is given no password argument, so it depends on the values set
            // just above.
            List<UmbrellaCallbackResult> result = await lf.LoadFirmwareControl(
                callbackAction,
                deviceList,
                proxy,
                snmp,
                cancelToken,
                bUseNodeName,
                connectionMax
            ).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// 指定ファームウェアバージョンを確認する処理
        /// </summary>
        /// <param name="callbackAction"></param>
        /// <param name="deviceList"></param>
        /// <returns></returns>
        public async Task<(List<UmbrellaCallbackResult>, List<DeviceData>)> DoCheckFirmwareUpdate(
            Action<UmbrellaCallbackResult> callbackAction,
            List<DeviceData> deviceList,
            System.Net.IWebProxy proxy,
            SnmpConfig snmp, 
            CancellationToken cancelToken,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            var lf = new Control.LoadFirmware.LoadFirmware();
            List<UmbrellaCallbackResult> result = await lf.FirmwareUpdateChecker(callbackAction, 
                                                            deviceList, 
                                                            proxy, 
                                                            snmp, 
                                                            cancelToken,
                                                            bUseNodeName,
                                                            connectionMax).ConfigureAwait(false);

            // CallbackAction を通じて得たファームウェア情報結果を使って、DeviceListを更新する
            deviceList.ForEach(x =>
            {
                // Results are matched to devices by MachineId, and if several results share an id
                // only the first is used. A device with no result keeps its previous flag and
                // check date.
                var status = result.FirstOrDefault(y => y.MachineId == x.MachineId);

                if (status == null)
                {
                    return;
                }

                // Only NeedToUpdate and UpdatedAlready change a device. Any other result leaves
                // both the flag and the date as they were.
                switch (status.Result)
                {
                    case CallbackResult.NeedToUpdate:
                        x.NewFirmwareIsAvailableFlag = true;
                        x.LastUpdateFirmwareUpdateCheckDate = DateTimeOffset.Now;
                        break;
                    case CallbackResult.UpdatedAlready:
                        x.NewFirmwareIsAvailableFlag = false;
                        x.LastUpdateFirmwareUpdateCheckDate = DateTimeOffset.Now;
                        break;
                }
            });

            return (result, deviceList);
        }


        //====================================================================
        // DevicePropertyForm用の透過プロキシ
        // （通常は直接LoadFirmwareControlのFirmwareUpdateCheckerを呼ぶため、氾用性を持たせない）
        // DuplicateCode:MachineIdManager:ExtractLoadFirmwareResultToMachineId
        //====================================================================

        /// <summary>
        /// メイン以外のApplicationから共通実装のファームウェア更新処理を一括で行い、更新情報を機器リストへ記載
        /// </summary>
        /// <param name="deviceDataList"></param>
        /// <returns></returns>
        public static async Task<(bool, List<DeviceData>)> UpdateFirmwareUpdateInfoOnDeviceData(
            List<DeviceData> deviceDataList,
            ConfigurationControl config,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            try
            {
                // Proxy and SNMP settings come from the passed configuration. An exception while
                // building them, or anywhere below, is logged and returns (false, deviceDataList).
                var proxy = ProxyHelper.CreateWebProxy(config.SectionProxy);
                var snmpConfig = config.SectionSnmp.ConvertToSnmpConfig();
                var lf = new Control.LoadFirmware.LoadFirmware();
                // This is a deferred query that is evaluated when it is enumerated below, so only
                // devices of the selected maker reach the firmware check.
                var extractedSourceDevDataList = deviceDataList.Where(x => x.DeviceMaker == DeviceMaker.Brother);

                // ファームウェア更新対象でない機器状態を一括初期化
                deviceDataList.Where(x => x.DeviceMaker != DeviceMaker.Brother)
                              .ForEach(x =>
                              {
                                  // Devices of other makers are marked as having no new firmware
                                  // before any network work, so this reset stays in place even if
                                  // a later step throws.
                                  x.NewFirmwareIsAvailableFlag = false;
                              });

                // サーバにアクセスするための情報
                List<DeviceInformation> deviceInformationList = new List<DeviceInformation>();
                extractedSourceDevDataList.ForEach(deviceData =>
                {
                    // For network devices, when bUseNodeName is true, the address comes from
                    // IpUtil.GetHostIpv4Address; otherwise the stored Ip is used. Each entry
                    // starts with an empty firmware list.
                    deviceInformationList.Add(new DeviceInformation(
                        deviceData.MachineId,
                        deviceData.ModelName,
                        deviceData.ModelType,
                        deviceData.Serial,
                        deviceData.CommunicationType,
                        bUseNodeName && deviceData.CommunicationType == CommunicationType.Network ? IpUtil.GetHostIpv4Address(deviceData) : deviceData.Ip,
                        deviceData.DevicePassword,
                        new List<Firmware>(),
                        deviceData.DeviceMaker));
                });

                // Limits concurrent device queries to connectionMax. With the default of 1000, a
                // list of 1500 devices has at most 1000 queries in flight at once. A connectionMax
                // of zero or less makes the SemaphoreSlim constructor throw, which ends in the
                // catch below.
                SemaphoreSlim semaphoreFirmwareInfo = new SemaphoreSlim(connectionMax, connectionMax);

                // 機器からFWVer情報を取得
                List<(CallbackResult, DeviceInformation)> retour1 = (await Task.WhenAll(deviceInformationList
                                            .Select(async deviceInformation =>
                                            {
                                                try
                                                {
                                                    await semaphoreFirmwareInfo.WaitAsync();
                                                    return await lf.CheckDeviceFirmwareVersion(deviceInformation, proxy, snmpConfig).ConfigureAwait(false);
                                                }
                                                finally
                                                {
                                                    // The release is in finally, so a query that fails
                                                    // still frees its slot for the next waiting device.
                                                    semaphoreFirmwareInfo.Release();
                                                }
                                            })).ConfigureAwait(false)).ToList();

                //通信してきたモデルを整理し、ASR対象を選定。UpdateDateやUpDateVerもサーバ連携するためDeviceInformationを更新する
                deviceInformationList = retour1.Where(x => x.Item1 == CallbackResult.Success).Select(x => x.Item2).ToList();
                // Devices whose version query did not return Success are dropped here, so their
                // flags stay unchanged. SelectServerRequestDevice returns pairs: the first item is
                // sent to the server, and the second lists devices that take the same result.
                var requestDevicesAndSubDevices = lf.SelectServerRequestDevice(deviceInformationList);

                // サーバにリクエストして最終版FW情報を得る
                SemaphoreSlim semaphoreUpdateInfo = new SemaphoreSlim(connectionMax, connectionMax);
                (await Task.WhenAll(requestDevicesAndSubDevices.Select(x => x.Item1).Select(async deviceInformation =>
                {
                    try
                    {
                        await semaphoreUpdateInfo.WaitAsync();
                        return await lf.GetFirmwareInfoFromServer(deviceInformation, proxy).ConfigureAwait(false);
                    }
                    finally
                    {
                        // The server round uses its own semaphore with the same limit, so its
                        // slots are separate from those of the device round.
                        semaphoreUpdateInfo.Release();
                    }
                })).ConfigureAwait(false)).ToList().ForEach(resultDevInfo =>
                {
                    //resultDevInfo:各デバイス1回目のサーバリクエスト結果
                    //サブデバイス（例:PT-E100）リクエスト結果の扱いも親デバイスと同じく、ONLINEバージョン情報に更新する

                    //dataListにあるResultデバイスと同じデバイスをサブデバイス情報から見つける
                    string targetRequestDevId = resultDevInfo.Item2.MachineId;
                    // The server result is tied back to its request pair by MachineId, and the
                    // MachineIds in that pair's second list are collected so those devices receive
                    // the same outcome.
                    var targetSubDevIds = requestDevicesAndSubDevices.FirstOrDefault(requestSubDevices => requestSubDevices.Item1.MachineId == resultDevInfo.Item2.MachineId).Item2.Select(sub => sub.MachineId);

                    deviceDataList.ForEach(dev =>
                    {
                        if (dev.MachineId == targetRequestDevId || targetSubDevIds.Contains(dev.MachineId))
                        {
                            // A matching device is flagged only for NeedToUpdate; any other
                            // result, errors included, sets the flag to false. For example, an
                            // UpdatedAlready result for a device with one sub-device clears the
                            // flag on both and stamps both with the current time.
                            dev.NewFirmwareIsAvailableFlag = resultDevInfo.Item1 == CallbackResult.NeedToUpdate;
                            dev.LastUpdateFirmwareUpdateCheckDate = DateTimeOffset.Now;
                        }
                    });
                });

                return (true, deviceDataList);
            }
            catch (Exception e)
            {
                // The full exception is logged. Devices updated before the failure keep their new
                // values in the returned list.
                Logger.Error(LogCategory.Line, string.Format("{0}", e));
                // NOP
                return (false, deviceDataList);
            }
        }

    }
}
