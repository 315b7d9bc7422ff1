/*
 * Part of the Windows service class that turns timer ticks into queued schedule tasks, writes
 * task-log entries for notification results, and answers the connected programs by writing JSON
 * commands built by UmbrellaCommand to _servers. Notification and refresh ticks add (task, null)
 * entries to the shared _scheduleTaskQueue, and the two refresh ticks also share the
 * _isRefreshBusy flag so only one refresh is queued at a time. The refresh notifiers run a
 * RefreshScenario on the devices that succeeded and then announce that the scenario has finished.
 * The permission checks probe configured folders and files by really creating, opening or listing
 * them and report each outcome as a possible/impossible command. The last two methods compute the
 * next cyclic start time from a base time and a period.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Umbrella.Common.ApplicationCommunication;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.PrintVolumeDataManager;
using Umbrella.DataService.TaskLogManager;
using Umbrella.PF.BusinessLogic.Contents;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.BusinessLogic.Notification;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.BackgroundService.DeviceActionScenario.Discovery;
using Umbrella.Common.Util.AutoConfiguration;
using Umbrella.Common.Deployment;

namespace Umbrella.BackgroundService
{
    /// <summary>
    /// バックグラウンドサービスの処理クラス
    /// </summary>
    public partial class BackgroundService : ServiceBase
    {
        #region Notification

        /// <summary>
        /// NetworkNotificationのタイマーイベント
        /// </summary>
        private void notification_network_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Notification ticks queue work only when at least one device status profile is
            // active; with none active, the tick does nothing.
            if (_config.SectionDeviceStatusProfile.Any(x => x.Active))
            {
                // The Contains check keeps the tick from adding a second NetworkNotification entry
                // while one is still waiting in the queue.
                if (!_scheduleTaskQueue.Contains((ScheduleTask.NetworkNotification, null)))
                {
                    _scheduleTaskQueue.TryAdd((ScheduleTask.NetworkNotification, null), Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// UsbNotificationのタイマーイベント
        /// </summary>
        private void notification_usb_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Same rule as the network tick: only queue when some device status profile is active.
            if (_config.SectionDeviceStatusProfile.Any(x => x.Active))
            {
                // Skips the add when a UsbNotification entry is already waiting, so repeated ticks
                // do not pile up duplicates.
                if (!_scheduleTaskQueue.Contains((ScheduleTask.UsbNotification, null)))
                {
                    _scheduleTaskQueue.TryAdd((ScheduleTask.UsbNotification, null), Timeout.Infinite);
                }
            }
        }
        #endregion

        #region Refresh

        /// <summary>
        /// NetworkRefreshのタイマーイベント
        /// </summary>
        private void refresh_network_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try {
                // A refresh is queued only if no NetworkRefresh entry is waiting and
                // _isRefreshBusy is false; because the USB refresh tick reads and sets the same
                // flag, a pending network refresh also blocks a USB refresh and the other way
                // round.
                if (!_scheduleTaskQueue.Contains((ScheduleTask.NetworkRefresh, null)) && !_isRefreshBusy)
                {
                    // The flag is set before the entry is added, so a tick of the other refresh
                    // timer that arrives in between already sees the refresh as busy.
                    _isRefreshBusy = true;
                    _scheduleTaskQueue.TryAdd((ScheduleTask.NetworkRefresh, null), Timeout.Infinite);
                }
                else
                {
                    // Both the duplicate case and the busy case end here, so this message appears
                    // whenever the tick queued nothing.
                    Logger.Inform(LogCategory.Device, "Refresh is running.");
                }
            } catch (Exception ex)
            {
                // Errors are only logged, so a failing tick never stops the timer handler from
                // returning.
                Logger.Error(LogCategory.Device, "refresh_network_timer Error " + ex.Message);
            }
        }

        /// <summary>
        /// UsbRefresh 手動による1台の端末検索 (USB/Network) 30分周期でも実行される。
        /// </summary>
        private void refresh_usb_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Shares _isRefreshBusy with the network refresh tick: while either refresh is
                // pending or busy, this tick only logs "Refresh is running.".
                if (!_scheduleTaskQueue.Contains((ScheduleTask.UsbRefresh, null)) && !_isRefreshBusy)
                {
                    _isRefreshBusy = true;
                    _scheduleTaskQueue.TryAdd((ScheduleTask.UsbRefresh, null), Timeout.Infinite);
                }
                else
                {
                    Logger.Inform(LogCategory.Device, "Refresh is running.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Device, "refresh_usb_timer_Elapsed Error " + ex.Message);
            }
        }
        #endregion

        #region PrintVolume

        /// <summary>
        /// Add printVolumeData
        /// </summary>
        private void AddPrintVolumeData(string _dataBasePath, List<DeviceData> deviceData)
        {
            // A new print volume manager is opened on the given database path for each call and
            // disposed as soon as the rows are added.
            using (var cls = new Umbrella.DataService.PrintVolumeDataManager.PrintVolumeDataManager(_dataBasePath, null))
            {
                cls.AddPrintVolume(deviceData);
            }
            return;
        }
        #endregion

        #region TaskLog
        /// <summary>
        /// Notificationを走らせた結果からTaskLogにログを記録する。
        /// </summary>
        /// <param name="config">Configuartion情報のインスタンス</param>
        /// <param name="target">Notificationのターゲット(Network,Usb,Both)</param>
        /// <param name="ret">Notificationの実行結果</param>
        /// <param name="devs">ネットワーク・USBから取得してきたDevice情報</param>
        private void NotificationResultAddTaskLog(ConfigurationControl config, CommunicationTarget target, DeviceStatusMainResult ret, List<DeviceData> devs, DateTimeOffset startTime)
        {
            // One task-log entry is written per device status profile that sent e-mail in this
            // run; profiles for which IsSendEmail is false get no entry.
            foreach (var profile in config.SectionDeviceStatusProfile)
            {
                if (ret.IsSendEmail(profile.Name))
                {
                    int deviceCount;
                    // The device count is restricted by the run's target. For example, with
                    // NetworkOnly and devs holding three network devices and two USB devices that
                    // all list this profile id, deviceCount is 3; with any other target all five
                    // are counted.
                    if (target == CommunicationTarget.NetworkOnly)
                    {
                        deviceCount = devs.Count(x => x.CommunicationType == CommunicationType.Network && x.NotificationProfiles.Contains(profile.Id));
                    }
                    else if (target == CommunicationTarget.UsbOnly)
                    {
                        deviceCount = devs.Count(x => x.CommunicationType == CommunicationType.USB && x.NotificationProfiles.Contains(profile.Id));
                    }
                    else
                    {
                        deviceCount = devs.Count(x => x.NotificationProfiles.Contains(profile.Id));
                    }
                    // A single e-mail error for the profile marks the whole entry as Fail;
                    // otherwise it is Success.
                    var status = (ret.ContainSendEmailError(profile.Name)) ? Common.Data.TaskLog.TaskStatus.Fail : Common.Data.TaskLog.TaskStatus.Success;

                    // The entry is recorded as a DeviceStatus action of the BackGroundUnattend
                    // application, with the start time passed in by the caller and the counted
                    // devices.
                    TaskDeInit(Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.DeviceStatus, Common.Data.DeviceActionScenario.DeviceActionScenarioData.ApplicationType.BackGroundUnattend
                        , profile.Name, profile.Id, startTime, deviceCount, status);
                }
            }
        }

        #endregion

        #region NotifyCommand
        /// <summary>
        /// コアノーティフィケーションコマンド
        /// </summary>
        private void NotifyUpdateConfig(int pipeId = -1)
        {
            // A pipeId of -1 means the command is broadcast to every connected pipe; any other
            // value sends it to every pipe but that one (the sender).
            if (pipeId == -1)
                _servers?.Write(UmbrellaCommand.CreateUpdateConfigCommand(false).ToJson());
            else
                _servers?.Write(pipeId, UmbrellaCommand.CreateUpdateConfigCommand(false).ToJson());
        }

        /// <summary>
        /// 設定情報更新終了を通知する。
        /// </summary>
        private void FinishedUpdateConfig()
        {
            // Unlike the Notify methods, this one has no pipe id and always writes to _servers
            // without a target pipe.
            _servers?.Write(UmbrellaCommand.CreateUpdateConfigHasBeenFinishedCommand().ToJson());
        }

        /// <summary>
        /// コアノーティフィケーションコマンド(シナリオ更新)
        /// </summary>
        private void NotifyUpdateScenario(int pipeId = -1)
        {
            // Same pipe rule as NotifyUpdateConfig, but the command asks the programs to reload
            // the scenario list.
            if (pipeId == -1)
                _servers?.Write(UmbrellaCommand.CreateUpdateScenarioListCommand(false).ToJson());
            else
                _servers?.Write(pipeId, UmbrellaCommand.CreateUpdateScenarioListCommand(false).ToJson());
        }

        /// <summary>
        /// コアノーティフィケーションコマンド（ステータス更新）
        /// </summary>
        private void NotifyUpdateTaskStatus(int pipeId = -1)
        {
            // Same pipe rule as NotifyUpdateConfig, but the command asks the programs to reload
            // the task status.
            if (pipeId == -1)
                _servers?.Write(UmbrellaCommand.CreateUpdateTaskStatusCommand(false).ToJson());
            else
                _servers?.Write(pipeId, UmbrellaCommand.CreateUpdateTaskStatusCommand(false).ToJson());
        }

        /// <summary>
        /// Refreshes the devices whose results SelectTargetDeviceIds picks for actionType and then
        /// writes a ScenarioHasBeenFinished command for DeviceDataRefresh; when no id is picked,
        /// neither the refresh nor the command happens.
        /// </summary>
        private async Task NotifyDeviceDataRefreshAsync(DeviceActionScenarioData.ActionType actionType, List<UmbrellaCallbackResult> umbrellaCallbackResultList, List<DeviceData> deviceDataList, DeviceManager deviceManager)
        {
            // For ChangeIpMode every result is picked; for other actions only results equal to
            // CallbackResult.Success are.
            var successDeviceIdList = SelectTargetDeviceIds(actionType, umbrellaCallbackResultList);
            if (successDeviceIdList.Any())
            {
                // Only devices of deviceDataList whose MachineId is among the picked ids are
                // passed on; ids with no matching device data are dropped.
                var successDeviceDataList = deviceDataList.Where(x => successDeviceIdList.ToList().Contains(x.MachineId));
                RefreshScenario refreshScenario = new RefreshScenario();
                await refreshScenario.RefreshScenarioAsync(_config, successDeviceDataList.ToList(), _dataBasePath);
                // The finished command is written only after RefreshScenarioAsync has completed,
                // so the programs reload data that is already refreshed.
                this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, DeviceActionScenarioData.ActionType.DeviceDataRefresh).ToJson());
            }
        }

        /// <summary>
        /// Refreshes the devices of the given results and tells the programs. Client devices
        /// (isClientDevice) hold their data on their client PCs, so the client data is read
        /// again instead.
        /// </summary>
        private void NotifyDeviceDataRefresh(List<UmbrellaCallbackResult> umbrellaCallbackResultList, bool isClientDevice)
        {
            // Client devices ignore the result list: the whole client data is read again through
            // NotifyClientDataRefreshAsync.
            if (isClientDevice)
            {
                // Wait blocks the calling thread until the discovery and the finished command are
                // done; a failure comes out of Wait wrapped in an AggregateException.
                NotifyClientDataRefreshAsync(_config, _dataBasePath).Wait();
                return;
            }
            // The device manager stays open until the awaited refresh has ended, because the using
            // block closes only after Wait returns.
            using (var deviceManager = new DeviceManager(_dataBasePath))
            {
                // Device data is read only for the machine ids in the callback results, whatever
                // their result; the success filter is applied later in
                // NotifyDeviceDataRefreshAsync.
                var deviceDataList = deviceManager.GetDeviceList(umbrellaCallbackResultList.Select(x => x.MachineId).ToList());
                NotifyDeviceDataRefreshAsync(DeviceActionScenarioData.ActionType.DeviceDataRefresh, umbrellaCallbackResultList, deviceDataList, deviceManager).Wait();
            }
        }

        // 最終の更新処理で更新対象を取得する
        private IEnumerable<string> SelectTargetDeviceIds(DeviceActionScenarioData.ActionType actionType, List<UmbrellaCallbackResult> callbackResults)
        {
            // ChangeIpMode takes every machine id regardless of result; any other action type
            // takes only ids whose result is Success. For example, results A=Success and B=Fail
            // give A and B for ChangeIpMode, but only A otherwise.
            return actionType == DeviceActionScenarioData.ActionType.ChangeIpMode ? 
                callbackResults.Select(x => x.MachineId) :
                callbackResults.Where(x => x.Result == CallbackResult.Success).Select(x => x.MachineId);
        }

        /// <summary>
        /// Runs client discovery over the whole client set and, once it has finished, tells the
        /// programs with a ClientAllDiscovery finished command.
        /// </summary>
        private async Task NotifyClientDataRefreshAsync(ConfigurationControl config, string dbPath)
        {
            // クライアント全体を最新に更新
            await DiscoveryScenario.DiscoverClientAsync(config, dbPath);
            // Written only after DiscoverClientAsync completes; if discovery throws, no finished
            // command is sent.
            this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, DeviceActionScenarioData.ActionType.ClientAllDiscovery).ToJson());
        }

        /// <summary>
        /// Same flow as NotifyDeviceDataRefreshAsync, except that the device ids are chosen by
        /// AutoConfigurationUtil.IsComplete instead of by Success.
        /// </summary>
        private async Task AutoConfigurationNotifyDeviceDataRefreshAsync(List<UmbrellaCallbackResult> umbrellaCallbackResultList, List<DeviceData> deviceDataList, DeviceManager deviceManager)
        {
            // AutoConfigでは機器情報リフレッシュ処理で Complete が返却されるため、success ではない。
            var successDeviceIdList = umbrellaCallbackResultList.Where(x => AutoConfigurationUtil.IsComplete(x.Result)).Select(x => x.MachineId);
            // With no completed device, nothing is refreshed and no finished command is written.
            if (successDeviceIdList.Any())
            {
                var successDeviceDataList = deviceDataList.Where(x => successDeviceIdList.ToList().Contains(x.MachineId));
                RefreshScenario refreshScenario = new RefreshScenario();
                await refreshScenario.RefreshScenarioAsync(_config, successDeviceDataList.ToList(), _dataBasePath);
                // Announces DeviceDataRefresh, the same action type as the ordinary refresh, so
                // the programs handle both refresh paths alike.
                this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, DeviceActionScenarioData.ActionType.DeviceDataRefresh).ToJson());
            }
        }

        /// <summary>
        /// 対象のフォルダの書き込み権限を確認する。
        /// 1. ExecuteScenarioDb内で呼び出す方針
        ///  └ 対象はSection項目の「ログ出力フォルダ」、「そのほか出力フォルダ」、「エラー端末出力フォルダ」
        /// 2. 確認する旨と確認結果をそれぞれ申請する必要があるため、別のリクエストを作成する
        ///  └ NotificationResult.cs 参照
        /// </summary>
        /// <param name="path">対象のパス</param>
        private static bool WritePermissionCheck(string path)
        {
            // Returns true only when a file could really be created in the folder; any exception,
            // such as a missing folder or denied access, is logged and gives false.
            try
            {
                // 拡張子がファイル名に含まれていたらディレクトリパスに切り替える
                // 「拡張子無しのファイル名」のように拡張子なしのファイルも可読性の観点からフォルダである場合は末尾に"\"をつけるが、
                // end-userがつけた場合フォルダパスに拡張子を付けた場合どちらにも動ける保険
                if (Path.GetExtension(path) != string.Empty)
                {
                    // For "C:\out\log.txt" the check moves to "C:\out". A folder whose last
                    // segment contains a dot, such as "C:\v1.2", is also treated as a file, so its
                    // parent folder is checked instead.
                    path = Path.GetDirectoryName(path);
                }
                // End-userが入力したパスが存在しない可能性もあるため、整合性の確認を行う
                if (path == null)
                {
                    // A null path reaches here as well, because its extension is not string.Empty
                    // and its directory name is null, so null input returns false without
                    // throwing.
                    return false;
                };
                // テンポラリファイルを作成し、実際の書き込み権限を調査する
                path = Path.Combine(path, Path.GetRandomFileName());
                // FileStreamで作ってしまうと90000Length分0で作成されてしまうため、Createを使用する
                File.Create(path).Close();
                // The random file name keeps the probe from overwriting an existing file in the
                // folder, and the file is removed right after the probe.
                if (File.Exists(path))
                {
                    File.Delete(path); // 成功したため削除
                }
                // Success means only that one create and close worked at the moment of the check.
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.System, e.Message);
                return false;
            }
        }

        /// <summary>
        /// 書き込み権限判定処理
        /// Bad: caseを増やすたびに新規メソッドを定義する必要がある
        /// </summary>
        /// <param name="path">対象のパス</param>
        private void NotifyWritePermissionCheckResult(string path, DeviceActionScenarioData.ActionType actionType)
        {
            // 成功
            if (WritePermissionCheck(path))
            {
                // A possible and an impossible command are the only two replies; both carry the
                // checked path and the caller's action type.
                _servers.Write(UmbrellaCommand.CreateNotifyWritePossibleCommand(path, actionType).ToJson());
                return;
            }
            // 失敗
            _servers.Write(UmbrellaCommand.CreateNotifyWriteImpossibleCommand(path, actionType).ToJson());
        }

        /// <summary>
        /// 対象のファイルの読み込み権限を確認する。
        /// </summary>
        /// <param name="filePath">対象のパス</param>
        private static bool ReadPermissionCheck(string filePath)
        {
            // Opening with FileShare.ReadWrite lets a file that another process holds open for
            // writing still count as readable.
            try
            {
                using (new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    // The stream is closed on leaving the using block, so the check holds no lock
                    // on the file afterwards.
                    return true;
                }
            }
            catch (Exception e)
            {
                // A missing file, a denied open or a bad path all end here and give false.
                Logger.Error(LogCategory.System, e.Message);
                return false;
            }
        }

        /// <summary>
        /// 対象のフォルダの読み込み権限を確認する。
        /// </summary>
        /// <param name="folderPath">対象のフォルダパス</param>
        private static bool FolderReadPermissionCheck(string folderPath)
        {
            // Listing the files in the folder (not in subfolders) is the probe; a missing folder
            // or denied listing throws and gives false.
            try
            {
                Directory.GetFiles(folderPath).ToList();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.System, e.Message);
                return false;
            }
        }

        /// <summary>
        /// 読み込み権限判定処理
        /// Bad: caseを増やすたびに新規メソッドを定義する必要がある
        /// </summary>
        /// <param name="filePath">対象のファイルパス</param>
        private void NotifyReadPermissionCheckResult(string filePath, DeviceActionScenarioData.ActionType actionType)
        {
            // Only DeviceCertificateReference treats the path as a folder and lists it; every
            // other action type opens the path as a single file.
            bool isReadable = actionType == DeviceActionScenarioData.ActionType.DeviceCertificateReference ?
                                                    FolderReadPermissionCheck(filePath): 
                                                    ReadPermissionCheck(filePath);


            // 成功
            if (isReadable)
            {
                // As with writing, the reply carries the checked path and action type back to the
                // programs.
                _servers.Write(UmbrellaCommand.CreateNotifyReadPossibleCommand(filePath, actionType).ToJson());
                return;
            }
            // 失敗
            _servers.Write(UmbrellaCommand.CreateNotifyReadImpossibleCommand(filePath, actionType).ToJson());
        }

        /// <summary>
        /// 対象のファイルの検証を行う。
        /// </summary>
        /// <param name="filePath">対象のパス</param>
        /// <param name="password">秘密鍵</param>
        private void NotifyValidateDeploymentProfileResult(string filePath, string password)
        {
            // The delimiter comes from the CSV delimiter setting in the preferences section and is
            // passed on for reading the profile file.
            string delimiter = Umbrella.Common.Util.CsvUtil.DelimiterToString(_config.SectionPreferences.CsvDelimiter);
            (ValidateDeploymentProfileResult ret, List<MapplyProfile> mapply) = MapplyManager.CreateMapplyProfiles(filePath, password, delimiter);
            // Only the validation result is sent back; the profiles built from the file are not
            // part of the command.
            _servers.Write(UmbrellaCommand.CreateNotifyValidateDeploymentProfileResultCommand(ret).ToJson());
            return;
        }

        /// <summary>
        /// 各Sectionに指定されているPathの権限に関する確認を行う
        /// </summary>
        private void NotifyFilePathPermissionCheckResult(ConfigurationControl config)
        {
            // Collects the action types whose configured paths fail their check; an empty list
            // sent at the end means all checked paths passed.
            List<DeviceActionScenarioData.ActionType> result = new List<DeviceActionScenarioData.ActionType>();
            // Device log folders need write access; the loop stops at the first failing folder, so
            // DeviceLog is added at most once.
            if (config.SectionDeviceLogProfile.Count >= 1)
            {
                foreach (var x in config.SectionDeviceLogProfile)
                {
                    if (!string.IsNullOrEmpty(x.LogFolder))
                    {
                        if (!WritePermissionCheck(x.LogFolder))
                        {
                            result.Add(DeviceActionScenarioData.ActionType.DeviceLog);
                            break;
                        }
                    }
                }
            }
            // Device list folders follow the same rule and add DeviceList at most once.
            if (config.SectionDeviceListProfile.Count >= 1)
            {
                foreach (var x in config.SectionDeviceListProfile)
                {
                    if (!string.IsNullOrEmpty(x.Folder))
                    {
                        if (!WritePermissionCheck(x.Folder))
                        {
                            result.Add(DeviceActionScenarioData.ActionType.DeviceList);
                            break;
                        }
                    }
                }
            }
            // The connection-error folder is checked only when output to a file is switched on and
            // a folder is set.
            if (config.SectionConnectionErrorDevice.OutputFile)
            {
                if (!string.IsNullOrEmpty(config.SectionConnectionErrorDevice.Folder))
                {
                    if (!WritePermissionCheck(config.SectionConnectionErrorDevice.Folder))
                    {
                        result.Add(DeviceActionScenarioData.ActionType.UnrefreshedDevice);
                    }
                }
            }

            // Device master settings files need read access; the first unreadable file adds
            // DeviceSetting once and ends the loop.
            foreach (var  deviceMasterSettingsProfile in GetDeviceMasterSettingsProfiles())
            {
                if(!string.IsNullOrEmpty(deviceMasterSettingsProfile.SettingsFile.SettingFile))
                {
                    if (!ReadPermissionCheck(deviceMasterSettingsProfile.SettingsFile.SettingFile))
                    {
                        result.Add(DeviceActionScenarioData.ActionType.DeviceSetting);
                        break;
                    }
                }
            }

            // Both certificate paths are checked as folders; the first failing one, CA or device,
            // adds DeviceCertificateReference and stops the loop over all certificate profiles.
            foreach(var manageCertificateProfile in GetManageCertificateProfiles())
            {
                if(!string.IsNullOrEmpty(manageCertificateProfile.CaCertificateFile))
                {
                    if (!FolderReadPermissionCheck(manageCertificateProfile.CaCertificateFile))
                    {
                        result.Add(DeviceActionScenarioData.ActionType.DeviceCertificateReference);
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(manageCertificateProfile.DeviceCertificateFile))
                {
                    if(!FolderReadPermissionCheck(manageCertificateProfile.DeviceCertificateFile))
                    {
                        result.Add(DeviceActionScenarioData.ActionType.DeviceCertificateReference);
                        break;
                    }
                }
            }

            // The auto-configuration checks run last, so when one fails and the result is written
            // early, the list already holds the failures of all earlier sections.
            var autoConfigurationProfile = GetAutoConfigurationProfile();

            if (autoConfigurationProfile.Count >= 1)
            {
                foreach (var dsd in autoConfigurationProfile)
                {
                    foreach (var dsdData in dsd.DeviceActionScenarioDataList)
                    {
                        // When the parameter JSON yields null, the null-conditional chains below
                        // skip every auto-configuration check for that scenario.
                        var param = JsonUtil.Deserialize<ActionParameter>(dsdData.ActionParameter);
                        // The license file must be readable and the output path writable; the
                        // first failure adds AutoConfiguration, writes the result and returns
                        // without checking further scenarios.
                        var licenseFile = param?.AutoConfigurationTask?.ActivateLightSolution?.LicenseFile;
                        var output = param?.AutoConfigurationTask?.ActivateLightSolution?.Output;
                        if (!string.IsNullOrEmpty(licenseFile))
                        {
                            if (!ReadPermissionCheck(licenseFile))
                            {
                                result.Add(DeviceActionScenarioData.ActionType.AutoConfiguration);
                                _servers.Write(UmbrellaCommand.CreateNotifyFilePathPermissionResultCommand(result).ToJson());
                                return;
                            }
                        }

                        if (!string.IsNullOrEmpty(output))
                        {
                            //書込み権限のチェックを行います。
                            if (!WritePermissionCheck(output))
                            {
                                result.Add(DeviceActionScenarioData.ActionType.AutoConfiguration);
                                _servers.Write(UmbrellaCommand.CreateNotifyFilePathPermissionResultCommand(result).ToJson());
                                return;
                            }
                        }

                        // Each item of the send list may carry a send file, a crypt PJL file and a
                        // settings file; each one present must be readable, and a null item is
                        // passed over by the null checks.
                        if (param is not null)
                        {
                            if (param.AutoConfigurationTask?.SendList?.Count >= 1)
                            {
                                foreach (var sendItem in param.AutoConfigurationTask.SendList)
                                {
                                    if (!string.IsNullOrEmpty(sendItem?.SendFile?.File))
                                    {
                                        if (!ReadPermissionCheck(sendItem.SendFile.File))
                                        {
                                            result.Add(DeviceActionScenarioData.ActionType.AutoConfiguration);
                                            _servers.Write(UmbrellaCommand.CreateNotifyFilePathPermissionResultCommand(result).ToJson());
                                            return;
                                        }
                                    }
                                   

                                    //SendPjlの確認
                                    if (!string.IsNullOrEmpty(sendItem?.SendCryptPjl?.File))
                                    {
                                        if (!ReadPermissionCheck(sendItem.SendCryptPjl.File))
                                        {
                                            result.Add(DeviceActionScenarioData.ActionType.AutoConfiguration);
                                            _servers.Write(UmbrellaCommand.CreateNotifyFilePathPermissionResultCommand(result).ToJson());
                                            return;
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(sendItem?.ApplyDeviceSettingFile?.SettingFile))
                                    {
                                        if (!ReadPermissionCheck(sendItem?.ApplyDeviceSettingFile?.SettingFile))
                                        {
                                            result.Add(DeviceActionScenarioData.ActionType.AutoConfiguration);
                                            _servers.Write(UmbrellaCommand.CreateNotifyFilePathPermissionResultCommand(result).ToJson());
                                            return;
                                        }
                                    }
                                }
                            }
                        }

                        // The custom UI file is checked last for each scenario and follows the
                        // same report-and-return rule.
                        if (!string.IsNullOrEmpty(param?.AutoConfigurationTask?.DeployCustomUi?.CustomUiFile))
                        {
                            if (!ReadPermissionCheck(param.AutoConfigurationTask.DeployCustomUi.CustomUiFile))
                            {
                                result.Add(DeviceActionScenarioData.ActionType.AutoConfiguration);
                                _servers.Write(UmbrellaCommand.CreateNotifyFilePathPermissionResultCommand(result).ToJson());
                                return;
                            }
                        }
                    }
                }
            }

            // Reached only when no auto-configuration check failed; the list may still hold
            // failures from the earlier sections.
            _servers.Write(UmbrellaCommand.CreateNotifyFilePathPermissionResultCommand(result).ToJson());
        }

        private void NotifyRemoveOldFlowFromAutoConfigProfileResult()
        {
            // The flag acts as a one-shot: the first call after it is set reports true and clears
            // it, so every later call reports false until the flag is set again.
            if (_isRemoveOldFlowFromAutoConfigProfile)
            {
                _isRemoveOldFlowFromAutoConfigProfile = false;
                _servers.Write(UmbrellaCommand.CreateNotifyIsRemoveOldFlowFromAutoConfigProfileResultCommand(true).ToJson());
                return;
            }
            _servers.Write(UmbrellaCommand.CreateNotifyIsRemoveOldFlowFromAutoConfigProfileResultCommand(false).ToJson());
        }
        #endregion

        #region CalcStartTimeMethod
        /// <summary>
        /// Cyclic系のスケジュールの開始時間を計算する。
        /// </summary>
        /// <param name="baseDateTime">最初の時刻</param>
        /// <param name="nowDateTime">現在時刻</param>
        /// <param name="cyclicHour">周期時間</param>
        /// <returns>現在時刻から見た、baseDateTimeを元にして計算した次の開始時間</returns>
        private DateTimeOffset CalcCyclicScheduleTaskStartTime(DateTimeOffset baseDateTime, DateTimeOffset nowDateTime, int cyclicHour)
        {
            // 開始時間計算
            var diffrence = nowDateTime - baseDateTime;
            // Counts whole periods elapsed since baseDateTime. For example, base 00:00, now 07:30
            // and cyclicHour 3 give 7.5 / 3 = 2.5, truncated to 2, so the start is 00:00 + 3 × 3 h
            // = 09:00.
            var calcHour = Convert.ToInt32(Math.Truncate(diffrence.TotalHours / cyclicHour));
            // Adding one more period always gives a time after nowDateTime when now is at or after
            // the base; with now before the base, for example 1.5 h earlier with a 3 h period,
            // truncation gives 0 and the start is base + 3 h, not the base itself.
            var calcStartTimeHour = baseDateTime + new TimeSpan((calcHour + 1) * cyclicHour, 0, 0);
            // A cyclicHour of 0 makes the quotient infinite and Convert.ToInt32 throw
            // OverflowException; the result is converted to the local offset.
            return calcStartTimeHour.ToLocalTime();
        }

        /// <summary>
        /// クライアント生存確認の開始時間を計算する
        /// </summary>
        /// <param name="baseDateTime"></param>
        /// <param name="nowDateTime"></param>
        /// <param name="cyclicMinute"></param>
        /// <returns></returns>
        private DateTimeOffset ClientAzureCheckStartTime(DateTimeOffset baseDateTime, DateTimeOffset nowDateTime, int cyclicMinute)
        {
            // 開始時間計算
            var diffrence = nowDateTime - baseDateTime;
            // Same calculation in minutes: base 10:00, now 10:25 and cyclicMinute 10 give 2.5,
            // truncated to 2, so the next start is 10:00 + 3 × 10 min = 10:30.
            var calcHour = Convert.ToInt32(Math.Truncate(diffrence.TotalMinutes / cyclicMinute));
            // TimeSpan(0, minutes, 0) accepts minutes above 59, so long periods still add
            // correctly; a cyclicMinute of 0 makes Convert.ToInt32 throw OverflowException.
            var calcStartTimeHour = baseDateTime + new TimeSpan(0, (calcHour + 1) * cyclicMinute, 0);
            return calcStartTimeHour.ToLocalTime();
        }
        #endregion
    }
}
