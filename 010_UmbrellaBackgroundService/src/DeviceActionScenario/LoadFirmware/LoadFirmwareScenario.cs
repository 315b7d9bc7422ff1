/*
 * Runs firmware actions for a background scenario by passing device lists to the LoadFirmware
 * business logic, then logging and storing the outcomes. LoadFirmwareAsync applies updates, logs a
 * count for each outcome, then refreshes the devices' firmware info through
 * UpdateFirmwareUpdateInfoOnDeviceDataAsync. That method writes the reserved devices to the
 * database only when the logic reports that it ran. FirmwareUpdateCheckerAsync checks for
 * available updates and stores the devices whose check gave a definite answer. In both the update
 * and the check, the callback adds each result to the caller's resultList under a lock and sends a
 * scenario-running command over the named pipe as soon as that result arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.DataService.DeviceManager;
using Umbrella.PF.BusinessLogic.LoadFirmware;
using Umbrella.Common.Data.Proxy;

namespace Umbrella.BackgroundService.DeviceActionScenario.LoadFirmware
{
    /// <summary>
    /// Holds no state of its own; each call makes its own lock and LoadFirmware instance, so a lock
    /// only guards resultList against the callbacks of the same call.
    /// </summary>
    public static class LoadFirmwareScenario
    {
        /// <summary>
        /// ファームウェア更新処理
        /// </summary>
        /// <param name="deviceDataList">デバイス情報</param>
        /// <param name="devicePassword">デバイスのパスワード</param>
        /// <param name="resultList">結果格納</param>
        /// <param name="cancelToken">キャンセルトークン</param>
        /// <returns>処理結果</returns>
        public static async Task<List<UmbrellaCallbackResult>> LoadFirmwareAsync(
            List<DeviceData> deviceDataList,
            string devicePassword,
            string dbPath,
            List<UmbrellaCallbackResult> resultList,
            ConfigurationControl config,
            CancellationToken cancelToken,
        NamedPipeServerManager pipe,
        long? scenarioId,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            // Proxy and SNMP settings are built here from the configuration sections, whereas
            // FirmwareUpdateCheckerAsync receives them ready-made from its caller.
            var proxy = ProxyHelper.CreateWebProxy(config.SectionProxy);
            var snmp = config.SectionSnmp.ConvertToSnmpConfig();

            // List<T> does not allow concurrent writes, and the callback may be invoked from
            // several parallel tasks when connectionMax permits; the pipe write is kept outside
            // the lock so that one slow send does not hold up other adds.
            object resultListLock = new object();

            // ファーム更新
            var resultTable = await new Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware().DoFirmwareUpdate(
                umbrellaCallbackResult =>
                {
                    // Add結果
                    lock (resultListLock)
                        resultList.Add(umbrellaCallbackResult);

                    // 完了通知を送る
                    pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
                },
                deviceDataList,
                devicePassword,
                proxy,
                snmp,
                cancelToken,
                bUseNodeName,
                connectionMax).ConfigureAwait(false);

            // 処理結果
            // ファームなし
            var resultNotExist = resultTable.Count(item => item.Result == CallbackResult.WAR_FIRMWARE_IS_UPDATE_NOT_EXIST);
            // ファーム更新キャンセル
            var resultCancel = resultTable.Count(item => item.Result == CallbackResult.ERR_OPERATION_IS_CANCELED);
            // ファーム更新成功
            var resultSuccess = resultTable.Count(item => item.Result == CallbackResult.RESULT_SUCCESS);
            // ファーム更新エラー
            var resultError = resultTable.Count - resultSuccess - resultNotExist - resultCancel;
            // 結果出力
            Logger.Inform(LogCategory.Update, $"Result Total : {resultTable.Count} Update Success: {resultSuccess}, Update Not Exist : {resultNotExist} Canceled : {resultCancel}, Error: {resultError}");

            // DeviceDataListのファーム情報更新
            await UpdateFirmwareUpdateInfoOnDeviceDataAsync(deviceDataList, dbPath, config, bUseNodeName, connectionMax).ConfigureAwait(false);

            // The logged error figure is whatever is not a success, not-exist or canceled result.
            // For example, 10 entries with 6 successes, 2 not-exist and 1 canceled log Error: 1.
            return resultTable;
        }

        /// <summary>
        /// ファームウェア更新チェック
        /// </summary>
        /// <param name="deviceDataList">デバイス情報</param>
        /// <param name="resultList">結果格納</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="snmp">SNMP情報</param>
        /// <param name="cancelToken">キャンセルトークン</param>
        /// <returns>処理結果</returns>
        public static async Task<List<UmbrellaCallbackResult>> FirmwareUpdateCheckerAsync(
            List<DeviceData> deviceDataList,
            string dbPath,
            List<UmbrellaCallbackResult> resultList,
            System.Net.IWebProxy proxy,
            SnmpConfig snmp,
            CancellationToken cancelToken,
        NamedPipeServerManager pipe,
        long? scenarioId,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            // This is a separate lock from the one in LoadFirmwareAsync and serves the same
            // purpose for this call's callbacks.
            object resultListLock = new object();

            // ファーム更新
            var (result, targetDeviceDataList) = await new Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware().DoCheckFirmwareUpdate(
                umbrellaCallbackResult =>
                {
                    // Add結果
                    lock (resultListLock)
                        resultList.Add(umbrellaCallbackResult);

                    // 完了通知を送る
                    pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
                },
                deviceDataList,
                proxy,
                snmp,
                cancelToken,
                bUseNodeName,
                connectionMax);

            // 処理結果
            // 更新ありファームなし
            var resultNotExist = result.Count(item => item.Result == CallbackResult.WAR_FIRMWARE_IS_UPDATE_NOT_EXIST);
            // ファーム更新キャンセル
            var resultCancel = result.Count(item => item.Result == CallbackResult.ERR_OPERATION_IS_CANCELED);
            // ファーム更新あり
            var resultExist = result.Count(item => item.Result == CallbackResult.WAR_FIRMWARE_IS_UPDATE_EXIST);
            // ファーム更新エラー
            var resultError = result.Count - resultExist - resultCancel - resultNotExist;
            // 結果出力
            Logger.Inform(LogCategory.Update, $"Result Total : {result.Count} Update Exist: {resultExist}, Update Not Exist : {resultNotExist} Canceled : {resultCancel}, Error: {resultError}");

            // DB書き込み
            // DB書き込むMachineIDリスト取得
            var targetMachineId = result.Where(x => x.Result == CallbackResult.WAR_FIRMWARE_IS_UPDATE_EXIST || x.Result == CallbackResult.WAR_FIRMWARE_IS_UPDATE_NOT_EXIST).Select(x => x.MachineId);
            // DB書き込み
            using (DeviceManager dbDeviceManager = new DeviceManager(dbPath))
            {
                // Only devices whose check returned update-exist or update-not-exist are written,
                // so errored or canceled devices keep their stored values. For example, three
                // devices that return exist, not-exist and canceled lead to two rows being
                // updated. targetMachineId is a deferred query that is evaluated again by each
                // Contains call, so the cost grows with the number of results times the number of
                // devices.
                dbDeviceManager.UpdateDevice(
                    targetDeviceDataList.Where(x => targetMachineId.Contains(x.MachineId)),
                    new List<string> { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId", "ManageCertificateProfileId" },
                    true);
            }

            // The caller's resultList was already filled through the callback while the check ran;
            // this return value is the logic's own result list.
            return result;
        }

        /// <summary>
        /// DeviceListのファームウェア情報を初期化します。
        /// </summary>
        /// <param name="deviceDataList">デバイス情報</param>
        /// <param name="dbPath">dbファイルのパス</param>
        /// <param name="config">パラメータ情報</param>
        /// <param name="bUseNodeName">ノード名を使用するか</param>
        /// <param name="connectionMax">並列最大数</param>
        public static async Task UpdateFirmwareUpdateInfoOnDeviceDataAsync(
            List<DeviceData> deviceDataList,
            string dbPath,
            ConfigurationControl config,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            // The logic reports whether it did any work (executed) and which devices it prepared
            // for saving (reserved); this method only decides whether to store them.
            var (executed, reserved) = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(
                deviceDataList, config, bUseNodeName, connectionMax
            ).ConfigureAwait(false);

            // When executed is false, no database connection is opened and nothing is written.
            if (executed)
            {
                // The DeviceManager on dbPath lives only for this single write and is disposed by
                // the using block, even if the write throws.
                using (DeviceManager dbDeviceManager = new DeviceManager(dbPath))
                {
                    // The same field names and flag are passed here as in the check method, so
                    // both paths update stored devices the same way.
                    dbDeviceManager.UpdateDevice(
                        reserved,
                        new List<string> { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId", "ManageCertificateProfileId" },
                        true);
                }
            }
        }
    }
}
