/*
 * Runs the service's background jobs: scheduled discovery automation passes, discovery automation
 * data import and export, on-demand test tasks that mail device list, device log or notification
 * results, Azure client-mode device log and notification runs, device setting file retrieval, and
 * application data export. Most scenario methods deserialize the scenario's ActionParameter JSON,
 * read or write the database through a manager opened on _dataBasePath and disposed at once, call
 * a scenario class, then close the task log through TaskInit/TaskDeInit. The shared _scenarioList
 * is only touched under _scenarioListLock, and _servers broadcasts commands to connected clients.
 * CheckIfExistProcessingTask reads executing scenarios from the database to report whether the
 * service is busy and can cancel them.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

using Umbrella.BackgroundService.DiscoveryAutomation;
using Umbrella.Common;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.DiscoveryAutomationManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.PF.Control.DeviceListExport;
using Umbrella.DataService.TaskLogManager;
using Umbrella.Common.Data;
using Umbrella.Common.Data.Notification;
using Umbrella.BackgroundService.DeviceActionScenario.Deploy;
using Umbrella.BackgroundService.DeviceActionScenario.DeviceListExport;
using TaskStatus = Umbrella.Common.Data.TaskLog.TaskStatus;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// 自動実行設定を行います.
        /// </summary>
        private void DoDiscoveryAutomation()
        {
            // Declared outside the using block so the list outlives the manager, which is disposed
            // right after the read.
            List<DiscoveryAutomationData> discoveryAutomationList;

            // 自動実行設定情報の取得
            using (var discoveryAutomationManager = new DiscoveryAutomationManager(this._dataBasePath))
            {
                // すべてのタスクを対象とする
                discoveryAutomationList = discoveryAutomationManager.GetDiscoveryAutomationDataList();
            }

            // The counts fall back to 0 through ?? so a null list logs "Total task count : 0
            // (Active : 0)" instead of throwing.
            Logger.Debug(LogCategory.None, String.Format($"Start Discovery Automation - Total task count : {discoveryAutomationList?.Count ?? 0} (Active : {discoveryAutomationList?.Count(x => x.Active) ?? 0})"));

            // One entry per executed automation; both follow-up steps at the end of the method
            // (scenario refresh and config notification) are decided from this list alone.
            var automationResults = new List<(List<UmbrellaCallbackResult> umbrellaCallbackResultList, bool IsBackup)>();

            // Inactive entries and entries with a null DiscoveryAutomationId add nothing to
            // automationResults, so its Count is the number of executed tasks, not the number of
            // configured ones.
            discoveryAutomationList?.ForEach(x =>
            {
                // Each task runs synchronously inside ForEach, so automations execute one after
                // another in list order.
                if (x.Active)
                {
                    if (x.DiscoveryAutomationId != null)
                    {
                        // Task Log data
                        var taskLogData = TaskInitForNonScenario(DeviceActionScenarioData.ActionType.Discovery, TaskType.DeviceAutomation, (long)x.DiscoveryAutomationId, x.Name);
                        // Scheduler App Task start
                        var result = DiscoveryAutomation.DiscoveryAutomation.Execute(x, this._config, AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"),_dataBasePath);
                        // The Execute result is unpacked into the callback list and the backup
                        // flag, which feed the task log and the later notifications.
                        var umbrellaCallbackResultList = result.umbrellaCallbackResultList;
                        var IsBackup = result.IsBackup;
                        // Task Log update
                        if (umbrellaCallbackResultList?.Count > 0)
                        {
                            // TaskDeInitForNonScenario is only called when at least one callback
                            // result came back; with a null or empty list no closing call is made
                            // for that task's log.
                            TaskDeInitForNonScenario(taskLogData, umbrellaCallbackResultList);
                        }
                        // Added even when the callback list is null, so such a task still counts
                        // as executed and is handled with ?. in every query below.
                        automationResults.Add((umbrellaCallbackResultList, IsBackup));
                    }
                }
            });

            // Notify finished History screen.
            this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, DeviceActionScenarioData.ActionType.Discovery).ToJson());
            // Sum over int? skips null lists; e.g. task A with 3 of 4 callbacks Success and task B
            // with a null list logs "Executed tasks: 2. Applied devices: 3 [in 1 tasks]".
            Logger.Debug(LogCategory.None, $"Result - " +
                $"Total task count : {discoveryAutomationList?.Count ?? 0}. " +
                $"Executed tasks: {automationResults.Count}. " +
                $"Applied devices: {automationResults.Sum(x => x.umbrellaCallbackResultList?.Count(y => y.Result == CallbackResult.Success))} " +
                $"[in {automationResults.Count(x => x.umbrellaCallbackResultList?.Any(y => y.Result == CallbackResult.Success) == true)} tasks].");

            Logger.Debug(LogCategory.None, "End Discovery Automation");

            // Backup success check
            if (automationResults.Any(x => x.umbrellaCallbackResultList?.Any(y => y.Result == CallbackResult.Success) == true))
            {
                // Scheduled task scenarios are rebuilt once if any task succeeded on at least one
                // device; the lock keeps other threads from reading or replacing _scenarioList
                // mid-update.
                lock (this._scenarioListLock)
                {
                    using (var deviceActionScenarioManagaer = new DeviceActionScenarioManager(this._dataBasePath))
                    {
                        // UpdateScheduledTaskScenario returns the list that replaces the shared
                        // reference, so the assignment must stay inside the lock.
                        this._scenarioList = UpdateScheduledTaskScenario(deviceActionScenarioManagaer, this._scenarioList, this._config);
                    }
                }
            }

            // Backup succeeded in a task -> notify update config to clients
            if (automationResults.Any(x => x.IsBackup))
            {
                // Sent once no matter how many tasks reported a backup, and independently of the
                // success check above.
                NotifyUpdateConfig(-1);
            }
        }

        /// <summary>
        /// Export Discovery Automation Data
        /// </summary>
        private async Task DoExportDiscoveryAutomationDataAsync(DeviceActionScenarioData scenario)
        {
            // Task Log data
            var taskLogData = TaskInit(scenario);

            // Each ID string is parsed with the invariant culture; a non-numeric or out-of-range
            // entry makes Convert.ToInt64 throw, which ends the method after TaskInit and before
            // any export or TaskDeInit.
            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var idList = actionParameter.InstantTask.DeviceActionCommon.ExportDiscoveryAutomationData.DiscoveryAutomationIdList.Select(x => Convert.ToInt64(x, CultureInfo.InvariantCulture)).ToList();
            var zipFileFullPathName = actionParameter.InstantTask.DeviceActionCommon.ExportDiscoveryAutomationData.ZipFileFullPathName;

            // DB data of id list
            List<DiscoveryAutomationData> datalist;
            using (var discoveryAutomationManager = new DiscoveryAutomationManager(this._dataBasePath))
            {
                // Only the rows returned for the requested IDs are exported and named in the task
                // log.
                datalist = discoveryAutomationManager.GetDiscoveryAutomationDataList(idList);
            }
            // Names are taken from the database rows, in the order the manager returned them, for
            // the task log entry.
            var nameList = datalist.Select(x => x.Name).ToList();

            // Export API
            var result = await Umbrella.BackgroundService.DeviceActionScenario.DiscoveryAutomationData.ExportScenario.ExportAsync(this._config, datalist, zipFileFullPathName);

            // Task Log update
            TaskDeInit(taskLogData, scenario, nameList, result.Item2);
        }

        /// <summary>
        /// Import Discovery Automation Data
        /// </summary>
        private async Task DoImportDiscoveryAutomationDataAsync(DeviceActionScenarioData scenario)
        {
            // Task Log data
            var taskLogData = TaskInit(scenario);

            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var zipFileFullPathName = actionParameter.InstantTask.DeviceActionCommon.ImportDiscoveryAutomationData.ZipFileFullPathName;

            // Import API
            var (isSuccess, callbackResult, nameList) = await Umbrella.BackgroundService.DeviceActionScenario.DiscoveryAutomationData.ImportScenario.ImportAsync(this._config, zipFileFullPathName, this._dataBasePath);

            // Clients are told to reload configuration only on a full Success; TaskDeInit runs for
            // every outcome, and the progress command is written after it so the task log already
            // holds the result when clients are notified.
            if (callbackResult == CallbackResult.Success)
            {
                // Notify update config to clients
                NotifyUpdateConfig(-1);
            }

            // Task Log update
            TaskDeInit(taskLogData, scenario, nameList, callbackResult);
            // The installer (012) reads the import's result from the task log of this scenario.
            this._servers.Write(new UmbrellaCommand { Type = CommandType.DeviceDiscoveryProgressUpdate, ActionType = scenario.ActionTypeMainId, ScenarioId = scenario.DeviceActionScenarioId }.ToJson());
        }

        /// <summary>
        /// Device List Export Test
        /// </summary>
        private async Task DoExportDeviceListTestAsync(DeviceActionScenarioData scenario)
        {
            // Captured before any work so the task log records the whole test duration.
            DateTimeOffset startTime = DateTimeOffset.Now;

            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var emailTo = actionParameter.TestTask.ExportDeviceListTest.EmailTo;
            // The profile ID is matched against SectionDeviceListProfile; a match failure leaves
            // profile null.
            var profileId = actionParameter.TestTask.ExportDeviceListTest.ExportDeviceListProfile;

            // Get DeviceList Profile
            var profile = this._config.SectionDeviceListProfile.FirstOrDefault(x => x.Id == profileId);

            // Get Device List
            List<DeviceData> deviceDataList;
            using (var deviceManager = new DeviceManager(this._dataBasePath))
            {
                // Its Count becomes the device count written to the task log in both branches
                // below.
                deviceDataList = deviceManager.GetDeviceList(null);
            }

            // Device list name check
            TaskStatus status = await DeviceListExportScenario.DeviceListExportTestEmailAsync(profile, this._config, deviceDataList, emailTo, this._dataBasePath) == DeviceListExportStatus.True ? TaskStatus.Success : TaskStatus.Error;

            // Update finish
            scenario.Status = DeviceActionScenarioData.TaskStatus.ScenarioHasBeenFinished;
            // The scenario is marked finished and saved before the task log is written, whatever
            // the email test returned.
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
            {
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }

            // Task Log update
            if (profile == null)
            {
                // Without a matching profile the log gets empty name and ID and is forced to Error
                // regardless of the email result, and no scenario ID is passed.
                TaskDeInit(DeviceActionScenarioData.ActionType.AttributionPreset, (int)TaskType.Test, DeviceActionScenarioData.ApplicationType.Gui, string.Empty, string.Empty, startTime, deviceDataList.Count, TaskStatus.Error);
            }
            else
            {
                // With a profile, the computed Success/Error status and the scenario ID are
                // logged.
                TaskDeInit(DeviceActionScenarioData.ActionType.AttributionPreset, (int)TaskType.Test, DeviceActionScenarioData.ApplicationType.Gui, profile.Name, profile.Id, startTime, deviceDataList.Count, status, scenario.DeviceActionScenarioId);
            }
        }

        /// <summary>
        /// DeviceLog開始
        /// </summary>
        private async Task DoAzureClientDeviceLogAsync()
        {
            // Every failure, including from the mode check, is caught and logged here, so the
            // returned task never faults.
            try
            {
                // Azure IoT clientモードでない場合は終了する
                if (this._config.SectionAzureConnect.Mode != ModeFilter.Client)
                {
                    // Outside Azure client mode the method returns without logging or touching the
                    // database.
                    return;
                }
                var deviceLogScenario = new Umbrella.BackgroundService.DeviceActionScenario.DeviceLog.DeviceLogScenario();
                await deviceLogScenario.DeviceLogClientModeAsync(this._config, this._dataBasePath, @"AZURECLIENTDEVICELOGPROFILETHIJKESLBZ6UTNVLISHULTEYIPREUILARY4R89732YT68GHRUEOUIT43YHOIGREHT8O4AWEHT");
            }
            catch (Exception ex)
            {
                // The full exception text is written under the Communication category.
                Logger.Error(LogCategory.Communication, $"DeviceLog Error {ex}");
            }
        }

        /// <summary>
        /// Notification.
        /// </summary>
        private async Task DoAzureClientNotificationAsync(Umbrella.PF.BusinessLogic.Contents.CommunicationTarget target)
        {
            try
            {
                // Same client-mode gate as the device log run; other modes return without any
                // work.
                if (this._config.SectionAzureConnect.Mode != ModeFilter.Client)
                {
                    return;
                }
                var notificationScenario = new Umbrella.BackgroundService.DeviceActionScenario.Notification.NotificationScenario();
                await notificationScenario.NotificationClientModeAsync(this._config, target, this._dataBasePath);
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so the caller's task always completes
                // normally.
                Logger.Error(LogCategory.Communication, $"Notification Error {ex}");
            }
        }

        /// <summary>
        /// Device Log Test
        /// </summary>
        private async Task DoDeviceLogTestAsync(DeviceActionScenarioData scenario)
        {
            // Taken before the test runs so the task log covers the full duration.
            DateTimeOffset startTime = DateTimeOffset.Now;

            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var emailTo = actionParameter.TestTask.DeviceLogTest.EmailTo;
            var profileId = actionParameter.TestTask.DeviceLogTest.DeviceLogProfile;

            var deviceLogScenario = new Umbrella.BackgroundService.DeviceActionScenario.DeviceLog.DeviceLogScenario();
            // ConfigureAwait(false) lets the rest run on a pool thread; the code after it uses
            // only the database and _config, not a captured context.
            var (status, collectionCount) = await deviceLogScenario.DeviceLogTestAsync(this._config, this._dataBasePath, profileId, emailTo).ConfigureAwait(false);

            // Update finish
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
            {
                // Marked finished and saved before the task log, regardless of the returned
                // status.
                scenario.Status = DeviceActionScenarioData.TaskStatus.ScenarioHasBeenFinished;
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }

            // Task Log update
            var profileName = this._config.SectionDeviceLogProfile.FirstOrDefault(x => x.Id == profileId)?.Name;

            // The profile is looked up after the test; if the ID no longer matches a profile, or
            // its name is empty, the log is forced to Error and written without the scenario ID.
            if (string.IsNullOrEmpty(profileName))
            {
                TaskDeInit(DeviceActionScenarioData.ActionType.CollectDeviceLog, (int)TaskType.Test, DeviceActionScenarioData.ApplicationType.Gui, profileName, profileId, startTime, collectionCount, TaskStatus.Error);
            }
            else
            {
                // Otherwise the status and collection count returned by DeviceLogTestAsync are
                // logged with the scenario ID.
                TaskDeInit(DeviceActionScenarioData.ActionType.CollectDeviceLog, (int)TaskType.Test, DeviceActionScenarioData.ApplicationType.Gui, profileName, profileId, startTime, collectionCount, status, scenario.DeviceActionScenarioId);
            }
        }

        /// <summary>
        /// Device Notification Test
        /// </summary>
        private async Task DoNotificationTestAsync(DeviceActionScenarioData scenario)
        {
            DateTimeOffset startTime = DateTimeOffset.Now;

            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var emailTo = actionParameter.TestTask.DeviceNotificationTest.EmailTo;
            var profileId = actionParameter.TestTask.DeviceNotificationTest.DeviceNotificationProfile;

            var notificationScenario = new Umbrella.BackgroundService.DeviceActionScenario.Notification.NotificationScenario();
            // The result carries both the collected entries, whose Count goes to the task log, and
            // the email send outcome.
            var result = await notificationScenario.NotificationTestAsync(this._config, profileId, emailTo, this._dataBasePath).ConfigureAwait(false);

            // Update finish
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
            {
                // As in the other tests, the scenario is finished in the database before its task
                // log is written.
                scenario.Status = DeviceActionScenarioData.TaskStatus.ScenarioHasBeenFinished;
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }

            // Task Log update
            var profileName = this._config.SectionDeviceStatusProfile.FirstOrDefault(x => x.Id == profileId)?.Name;

            // The name comes from SectionDeviceStatusProfile; a missing or empty name forces Error
            // without the scenario ID.
            if (string.IsNullOrEmpty(profileName))
            {
                TaskDeInit(DeviceActionScenarioData.ActionType.SendDeviceNotification, (int)TaskType.Test, DeviceActionScenarioData.ApplicationType.Gui, profileName, profileId, startTime, result.CollectionResult.Count, TaskStatus.Error);
            }
            else
            {
                // Success depends only on whether sending mail for this profile failed, not on how
                // many entries were collected.
                TaskStatus status = result.ContainSendEmailError(profileName) ? TaskStatus.Error : TaskStatus.Success;
                TaskDeInit(DeviceActionScenarioData.ActionType.SendDeviceNotification, (int)TaskType.Test, DeviceActionScenarioData.ApplicationType.Gui, profileName, profileId, startTime, result.CollectionResult.Count, status, scenario.DeviceActionScenarioId);
            }
        }

        /// <summary>
        /// Retrieve.
        /// </summary>
        private async Task DoRetrieveAsync(DeviceActionScenarioData scenario)
        {
            // TaskInit runs first, so the task log is opened even if parameter parsing or
            // retrieval fails afterwards.
            var taskLogData = TaskInit(scenario);

            // INFO: RetrieveDeviceSettingFileシナリオ実行情報の取得
            var ap = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            // Device IDs are read from the top level of ActionParameter, not from InstantTask.
            List<string> idList = ap.DeviceId;

            // デバイス一覧の取得
            List<DeviceData> deviceDataList;
            using (var deviceManager = new DeviceManager(this._dataBasePath))
            {
                // Only the devices found for these IDs are retrieved from and reported in the task
                // log.
                deviceDataList = deviceManager.GetDeviceList(idList);
            }

            // パラメータの取得
            var output = ap.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.Output;
            var password = ap.InstantTask.DevicePassword;
            // When IsCheckAll is set, null is passed instead of the selected item list.
            var backupItems = ap.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.IsCheckAll ? null : ap.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.BackupItems;
            // The device-specific settings file at AppInfo.DeviceSpecificSettingsFilePath is
            // loaded only when exclusion is requested; otherwise null is passed.
            var DeviceSpecificSettings = ap.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.ExcludeDeviceSpecificSettings ? new PF.BusinessLogic.Deploy.Deploy.DeviceSpecificSettings(AppInfo.DeviceSpecificSettingsFilePath) : null;

            DeployScenario sut = new DeployScenario();
            // The scenario's cancellation token lets CheckIfExistProcessingTask stop this run;
            // interim results, _servers and the scenario ID let RetrieveAsync report per-device
            // progress, and needOutputFile asks it to write the output file.
            var umbrellaCallbackResultList = await sut.RetrieveAsync(
                deviceDataList,
                output,
                password,
                backupItems,
                scenario.InterimResults,
                this._config,
                scenario.CancellationTokenSource.Token,
                this._servers,
                scenario.DeviceActionScenarioId,
                this._config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                deviceSpecificSettings: DeviceSpecificSettings,
                needOutputFile: true);

            // Devices, callback results and parameters are all passed so the log can be written
            // per device.
            TaskDeInit(taskLogData, scenario, deviceDataList, umbrellaCallbackResultList, ap);
        }

        /// <summary>
        /// Export Application Data.
        /// </summary>
        private async Task DoExportApplicationDataAsync(DeviceActionScenarioData scenario)
        {
            // The task log is opened before the scenario is removed from storage.
            var taskLogData = TaskInit(scenario);

            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
            {
                // Removes every stored ExportApplicationData scenario by action type, not only
                // this one.
                deviceActionScenarioManager.RemoveDeviceActionScenario(DeviceActionScenarioData.ActionType.ExportApplicationData);
            }

            lock (this._scenarioListLock)
            {
                // The in-memory entry is dropped under the lock, so neither the database nor
                // _scenarioList holds this scenario while the export runs.
                this._scenarioList.RemoveAll(x => x.DeviceActionScenarioId == scenario.DeviceActionScenarioId);
            }

            // パラメータの取得
            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var exportPath = actionParameter.InstantTask.DeviceActionCommon.ExportApplicationData.ExportPath;


            var exportApplicationDataScenario = new Umbrella.BackgroundService.DeviceActionScenario.ExportApplicationData.ExportApplicationDataScenario();
            // ConfigureAwait(true) resumes on the captured context before TaskDeInit, unlike the
            // test methods above.
            var umbrellaCallbackResult = await exportApplicationDataScenario.ExportApplicationDataAsync
            (
                exportPath,
                scenario.CancellationTokenSource.Token
            ).ConfigureAwait(true);

            TaskDeInit(taskLogData, scenario, umbrellaCallbackResult);
        }

        /// <summary>
        /// Returns true when any scenario is executing, unless the only one is a DeviceSetting
        /// scenario and no scheduled task is processing; with doCancel it also cancels the
        /// executing scenarios in the cases that return true at the end.
        /// </summary>
        private bool CheckIfExistProcessingTask(bool doCancel)
        {
            var scenarioList = new List<DeviceActionScenarioData>();
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
            {
                // Reads scenario state from the database rather than the in-memory _scenarioList.
                scenarioList = deviceActionScenarioManager.GetDeviceActionScenario(DeviceActionScenarioManager.DeviceActionScenarioAllGet);
            }

            // Only scenarios in ExecutingScenario state count as busy; queued or finished ones are
            // ignored.
            var scenarioProcessingList =
            scenarioList.FindAll
            (
                x => x.Status == DeviceActionScenarioData.TaskStatus.ExecutingScenario
            );
            // Nothing executing (the import itself has not started its run yet): not busy.
            if (!scenarioProcessingList.Any())
            {
                return false;
            }
            // This branch returns false only when all three hold: exactly one scenario is
            // executing, that executing scenario is a DeviceSetting scenario, and no scheduled
            // task is processing. When this branch returns,
            // nothing is cancelled, even if doCancel is set.
            if (scenarioProcessingList.Count == 1)
            {
                if (scenarioProcessingList.Any(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.DeviceSetting))
                {
                    if (!this._scheduleTaskProcessing)
                    {
                        return false;
                    }
                    return true;
                }
            }
            // E.g. two executing scenarios with doCancel set: both tokens are cancelled and true
            // is returned; a single DeviceSetting scenario during scheduled processing returns
            // true earlier without cancelling.
            if (doCancel)
            {
                // Scenarios whose CancellationTokenSource is null are skipped by ?. instead of
                // throwing.
                scenarioProcessingList.ForEach(x => x.CancellationTokenSource?.Cancel());
            }
            return true;
        }
    }
}
