/*
 * Runs the bodies of the service's background work and a few helpers. The discovery worker runs
 * one discovery scenario, stores its status before and after, records the discovery time, sends
 * completion commands through _servers, then runs auto-configuration. The instant-task worker
 * reads scenarios from _instantTaskQueue, looks up the live copy in _scenarioList and runs only
 * those still in Standby. It marks them Started and dispatches on action type to the matching Do*
 * method; on an exception it ends a Started or Running scenario through the de-init helpers.
 * InitializeComponent wires the timers and BackgroundWorkers, and the static helpers count
 * callback results into log lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.BackgroundService.DeviceActionScenario.Discovery;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.DataService.TaskStatusManager;
using static Umbrella.Common.ApplicationCommunication.Command.UmbrellaCommand;

using AzureSettings = Umbrella.Common.Data.Azure.AzureSettings;
using Path = System.IO.Path;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// Managed resources are released only when disposing is true and components is not null.
        /// The three task queues are disposed inside that same branch, after components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // Disposing the queues after the containers matches the order used here; a
                // consumer still inside GetConsumingEnumerable on a disposed queue would get an
                // exception, which the instant-task loop does not catch.
                _scheduleTaskQueue.Dispose();
                _instantTaskQueue.Dispose();
                _nonScenarioTaskQueue.Dispose();
            }

            // The ServiceBase cleanup always runs, whether or not the managed branch above ran.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a scenario's status in the database, then copies the same status onto the entry in
        /// _scenarioList with the same DeviceActionScenarioId. The passed object need not be the
        /// instance held in _scenarioList. The instant-task loop reads status from that list, so
        /// without the second step it would act on a stale status.
        /// </summary>
        private void UpdateTaskStatusOfDeviceActionScenarioData(
            DeviceActionScenarioData scenario,
            DeviceActionScenarioData.TaskStatus status)
        {
            // A new manager is opened per call on _dataBasePath and disposed at the end of the
            // using block.
            using (var mng = new DeviceActionScenarioManager(_dataBasePath, null))
            {
                scenario.Status = status;
                mng.UpdateDeviceActionScenario(scenario);

                // 非同期処理のタスクステータス向けにする。
                var internalScenario = _scenarioList.FirstOrDefault(x =>
                    x.DeviceActionScenarioId == scenario.DeviceActionScenarioId);
                // If no entry in _scenarioList has this id, only the database row is changed.
                if (internalScenario != null)
                {
                    internalScenario.Status = status;
                }
            }
        }

        /// <summary>
        /// DoWork handler of backgroundWorkerDiscovery. Because it is async void, the worker sees
        /// DoWork return at the first incomplete await, while the rest continues on later.
        /// _isDiscoverBusy is the flag reset when the whole body has ended.
        /// </summary>
        private async void BackgroundWorkerDiscovery_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The worker argument must be a DeviceActionScenarioData; any other type throws
                // here and is handled by the catch below.
                var scenario = (DeviceActionScenarioData) e.Argument;
                // A fresh token source per run lets this run be cancelled on its own, through the
                // token passed to DiscoveryScenarioAsync.
                scenario.CancellationTokenSource = new CancellationTokenSource();
                scenario.Status = DeviceActionScenarioData.TaskStatus.Started;

                int? discoverDevice;
                using (var mng = new DeviceActionScenarioManager(_dataBasePath, null))
                {
                    // Storing Started before the discovery call lets other readers of the database
                    // see that the scenario is running for the whole scan.
                    mng.UpdateDeviceActionScenario(scenario);

                    // The discovery result is an int? that is passed unchanged into the
                    // scenario-finished command below, null included.
                    var discovery = new DiscoveryScenario();
                    // Discover
                    discoverDevice = await discovery.DiscoveryScenarioAsync(
                        _config, _dataBasePath, scenario.CancellationTokenSource.Token, true, false);

                    // Immediate device scan execution execution completion (If you perform a cyclic device scan for asynchronous execution, set the status to Completed.)
                    var asyncScanJobList = scenario.ScheduleParameterList.Where(x => x.Frequency == FrequencyType.Cyclic || x.Frequency == FrequencyType.OneTime);
                    // A scenario with any Cyclic or one-time schedule parameter is closed as Completed.
                    // Otherwise it goes back to Standby so it can be picked up again.
                    scenario.Status = asyncScanJobList.Any()
                        ? DeviceActionScenarioData.TaskStatus.Completed
                        : DeviceActionScenarioData.TaskStatus.Standby;
                    // The final status (Completed or Standby) is written in the same manager scope
                    // that wrote Started.
                    mng.UpdateDeviceActionScenario(scenario);
                }

                using (var mng = new PlatformDataManager(_dataBasePath, null))
                {
                    // If no platform data exists yet, a new record is made, so DiscoverLastUpdate
                    // is stored even on the first discovery.
                    var platformData = mng.GetPlatformData() ?? new PlatformData();
                    platformData.DiscoverLastUpdate = DateTimeOffset.Now;
                    mng.AddPlatformData(platformData);
                }

                // Two messages go out in order: first the scenario-finished command with the
                // scenario id, main action type and the discovery result, then a progress update
                // with ActionType Completed.
                _servers.Write(
                    CreateScenarioHasBeenFinishedCommand(
                        scenario.DeviceActionScenarioId,
                        scenario.ActionTypeMainId,
                        discoverDevice).ToJson());
                // The installer (012) waits for this to end its discovery.
                _servers.Write(new UmbrellaCommand { Type = CommandType.DeviceDiscoveryProgressUpdate, ActionType = DeviceActionScenarioData.ActionType.Completed }.ToJson());

                // Since existing auto configuration is effective for newly added devices,
                // Apply auto-configuration after running discovery ahead of schedule.
                // (However, in cases where a device has been added that fails a certificate, etc.,
                //  the setting is rejected as intended by the device side. However, it does not cause a practical problem)
                await DoAutoConfigurationAsync(null);
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged here. The steps after the failing
                // one are skipped, so the status and platform data may not be written.
                Logger.Error(LogCategory.DiscoverProcessing, $"Discovery Error {ex}");
            }
            finally
            {
                // The busy flag is reset in finally, so it clears after success and after an error
                // alike.
                _isDiscoverBusy = false;
            }
        }

        /// <summary>
        /// DoWork handler of backgroundWorkerInstantTask. It runs the instant-task queue one
        /// scenario at a time, and each task is awaited before the next item is taken. The loop
        /// ends only when the queue's consuming enumeration ends.
        /// </summary>
        private async void BackgroundWorkerInstantTask_DoWork(object sender, DoWorkEventArgs e)
        {
            // GetConsumingEnumerable blocks until an item is added and removes each item as it is
            // yielded, so a skipped item is not requeued.
            foreach (var tmpScenario in _instantTaskQueue.GetConsumingEnumerable())
            {
                // The timer starts before the import check and the status check, but it is only
                // logged for scenarios that reach the dispatch.
                var sw = new Stopwatch();
                sw.Start();

                // While an import is running, each item taken from the queue is dropped without a
                // log entry.
                if (_importProcessing)
                {
                    continue;
                }

                //If you have already entered magic, be sure to obtain new one.
                var scenario = _scenarioList
                    .FirstOrDefault(sce => sce.DeviceActionScenarioId == tmpScenario.DeviceActionScenarioId);
                try
                {
                    // Items whose id is no longer in _scenarioList, or whose live status is
                    // anything but Standby (for example one already Started by an earlier item
                    // with the same id), are logged as Cancel and skipped.
                    if (scenario == null || scenario.Status != DeviceActionScenarioData.TaskStatus.Standby)
                    {
                        Logger.Inform(LogCategory.DiscoverProcessing, $"Cancel {tmpScenario.ActionTypeMainId}");
                        continue;
                    }

                    // Same start sequence as discovery: new token source, status Started, and the
                    // status stored before the work begins.
                    scenario.CancellationTokenSource = new CancellationTokenSource();
                    scenario.Status = DeviceActionScenarioData.TaskStatus.Started;
                    using (var mng = new DeviceActionScenarioManager(_dataBasePath, null))
                    {
                        mng.UpdateDeviceActionScenario(scenario);
                    }

                    // The task-status record is set to Started for every action, except a
                    // DefaultValueDecision scenario when the Azure connect mode is Client.
                    using (var taskStatusManager = new TaskStatusManager(_dataBasePath, null))
                    {
                        Logger.Inform(LogCategory.DiscoverProcessing, $"Start {scenario.ActionTypeMainId}");
                        if ((_config.SectionAzureConnect.Mode != ModeFilter.Client) ||
                            (scenario.ActionTypeMainId != DeviceActionScenarioData.ActionType.DefaultValueDecision))
                        {
                            UpdateTaskStatus(scenario.ActionTypeMainId, taskStatusManager, TaskStatusData.TaskStatus.Started, scenario.ActionTypeSubId);
                        }
                    }

                    // Dispatch on main action type, and for some types on the sub type. A sub type
                    // that no case lists does nothing, except under DeviceListManagement, where it
                    // falls to DoInstantTaskAsync with false.
                    switch (scenario.ActionTypeMainId)
                    {
                        // Only the LogTest sub type runs work; other log-management sub types
                        // finish with no action.
                        case DeviceActionScenarioData.ActionType.DeviceLogManagement:
                            switch (scenario.ActionTypeSubId)
                            {
                                case DeviceActionScenarioData.ActionTypeSubLogManagement.LogTest:
                                    await DoDeviceLogTestAsync(scenario);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.ExportApplicationData:
                            await DoExportApplicationDataAsync(scenario);
                            break;
                        case DeviceActionScenarioData.ActionType.ImportApplicationData:
                            await DoImportApplicationDataAsync(scenario);
                            break;
                        case DeviceActionScenarioData.ActionType.NotificationTest:
                            switch (scenario.ActionTypeSubId)
                            {
                                case DeviceActionScenarioData.ActionTypeSubNotificationManagement.Test:
                                    await DoNotificationTestAsync(scenario);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        // The NetworkSetting sub type passes true to DoInstantTaskAsync and
                        // UsbSetting passes false; other sub types do nothing.
                        case DeviceActionScenarioData.ActionType.NotificationSetting:
                            switch (scenario.ActionTypeSubId)
                            {
                                case DeviceActionScenarioData.ActionTypeSubNotificationSetting.NetworkSetting:
                                    await DoInstantTaskAsync(scenario, true);
                                    break;
                                case DeviceActionScenarioData.ActionTypeSubNotificationSetting.UsbSetting:
                                    await DoInstantTaskAsync(scenario, false);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.DeviceListCsvUpload:
                            await DoInstantTaskAsync(scenario, true);
                            break;
                        // Test uses DoInstantTaskAsync with true, unconfigured-device
                        // configuration has its own handler, and every other sub type uses
                        // DoInstantTaskAsync with false.
                        case DeviceActionScenarioData.ActionType.DeviceListManagement:
                            switch (scenario.ActionTypeSubId)
                            {
                                case DeviceActionScenarioData.ActionTypeSubDeviceListManage.Test:
                                    await DoInstantTaskAsync(scenario, true);
                                    break;
                                case DeviceActionScenarioData.ActionTypeSubDeviceListManage.ConfigureUnconfiguredDevices:
                                    await DoConfigureUnConfiguredDeviceAsync(scenario);
                                    break;
                                default:
                                    await DoInstantTaskAsync(scenario, false);
                                    break;
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.OutputListManagement:
                            switch (scenario.ActionTypeSubId)
                            {
                                case DeviceActionScenarioData.ActionTypeSubOutputListManagement.ExportTest:
                                    await DoExportDeviceListTestAsync(scenario);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        // All of these action types share one handler, DoInstantTaskAsync with
                        // true.
                        case DeviceActionScenarioData.ActionType.DeviceSettingManagement:
                        case DeviceActionScenarioData.ActionType.ClientSettingManagement:
                        case DeviceActionScenarioData.ActionType.Snmp:
                        case DeviceActionScenarioData.ActionType.SendFile:
                        case DeviceActionScenarioData.ActionType.Send:
                        case DeviceActionScenarioData.ActionType.SendCryptPjl:
                        case DeviceActionScenarioData.ActionType.FirmwareUpdate:
                        case DeviceActionScenarioData.ActionType.CustomUiDeploy:
                        case DeviceActionScenarioData.ActionType.LightSolution:
                        case DeviceActionScenarioData.ActionType.BrotherOnlineRegistration:
                        case DeviceActionScenarioData.ActionType.EditAndSendConfigFile:
                        case DeviceActionScenarioData.ActionType.CommonButtonPressActivate:
                        case DeviceActionScenarioData.ActionType.DeviceMaster:
                            await DoInstantTaskAsync(scenario, true);
                            break;
                        // Adding the device and the auto-configuration run are awaited one after
                        // the other, so auto-configuration sees the newly added device.
                        case DeviceActionScenarioData.ActionType.ProductRegistration:
                            await DoAddDeviceAsync(scenario);
                            // Product registration is performed back because AutoConfig on Service launch will be incompatible.
                            await DoAutoConfigurationAsync(null);
                            break;
                        // Only the export and import sub types run; any other sub type does
                        // nothing.
                        case DeviceActionScenarioData.ActionType.DiscoverAutomationData:
                            switch (scenario.ActionTypeSubId)
                            {
                                case DeviceActionScenarioData.ActionTypeSubDiscoverAutomationData.ExportDiscoveryDeviceEntry:
                                    await DoExportDiscoveryAutomationDataAsync(scenario);
                                    break;
                                case DeviceActionScenarioData.ActionTypeSubDiscoverAutomationData.ImportDiscoveryDeviceEntry:
                                    await DoImportDiscoveryAutomationDataAsync(scenario);
                                    break;
                                default:
                                    break;
                            }
                            break;

                        // List of corresponding tasks
                        case DeviceActionScenarioData.ActionType.NoticeService:
                        // These types, like NoticeService, use DoInstantTaskAsync with false.
                        case DeviceActionScenarioData.ActionType.InstantConfiguration:
                        case DeviceActionScenarioData.ActionType.DeploymentSettingsManagement:
                        case DeviceActionScenarioData.ActionType.FactoryResetAndWriteBackup:
                            await DoInstantTaskAsync(scenario, false);
                            break;
                        case DeviceActionScenarioData.ActionType.BackUpDeviceSettings:
                            await DoRetrieveAsync(scenario);
                            break;

                        case DeviceActionScenarioData.ActionType.DeviceMasterSettingManagement:
                            await DoDeviceMasterSettingsAsync(scenario);
                            break;
                        case DeviceActionScenarioData.ActionType.CertificateManagement:
                            await DoManageCertificateAsync(scenario);
                            break;
                        // Both auto-configure types pass the scenario itself. The discovery worker
                        // and ProductRegistration pass null instead.
                        case DeviceActionScenarioData.ActionType.AutoConfigure:
                        case DeviceActionScenarioData.ActionType.AutoConfigureExclusionDevice:
                            await DoAutoConfigurationAsync(scenario);
                            break;
                        // DefaultValueDecision has its own client-side handler. It is also the
                        // type that takes the client de-init path in the catch below.
                        case DeviceActionScenarioData.ActionType.DefaultValueDecision:
                            await DoInstantTaskForClientAsync(scenario);
                            break;
                        // No work is dispatched for this type here.
                        case DeviceActionScenarioData.ActionType.DeviceStatusRefresh:
                            break;
                        // An action type not listed throws. The catch below then ends the
                        // scenario, which is already Started, through TaskInternalErrorDeInit.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // Elapsed time covers the status updates and the awaited handler, because the
                    // timer started when the item was taken.
                    sw.Stop();
                    Logger.Inform(LogCategory.DiscoverProcessing,
                        $"End {scenario.ActionTypeMainId} (Execution Time:{sw.Elapsed})");
                }
                catch (Exception ex)
                {
                    // Errors are caught per item, so one failing scenario does not stop the loop
                    // from taking the next one.
                    Logger.Error(LogCategory.DiscoverProcessing, $"Instant Task Error {ex}");
                    // A scenario this loop moved to Started (or its job to Running) is ended as
                    // failed. Scenarios skipped earlier keep their status.
                    if (scenario != null && (scenario.Status == DeviceActionScenarioData.TaskStatus.Started || scenario.Status == DeviceActionScenarioData.TaskStatus.Running))
                    {
                        var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                        // DefaultValueDecision scenarios are ended through the client variant of
                        // the de-init; all other types use the general one.
                        if (scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.DefaultValueDecision)
                        {
                            TaskInternalErrorDeInitForClient(scenario, _dataBasePath);
                        }
                        else
                        {
                            TaskInternalErrorDeInit(scenario, _dataBasePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the timers and BackgroundWorkers and attaches their handlers, between paired
        /// BeginInit and EndInit calls. Only schedule_timer (60000 ms, one minute) and
        /// oauth_refresh_timer (259200000 ms, three days) are enabled here. The notification and
        /// refresh timers get handlers only and stay disabled with their default interval. Only the
        /// schedule and discovery workers allow cancellation. The cyclic non-scenario worker runs
        /// ProcessTask through a lambda.
        /// </summary>
        private void InitializeComponent()
        {
            this.schedule_timer = new System.Timers.Timer();
            this.oauth_refresh_timer = new System.Timers.Timer();
            this.notification_network_timer = new System.Timers.Timer();
            this.notification_usb_timer = new System.Timers.Timer();
            this.refresh_network_timer = new System.Timers.Timer();
            this.refresh_usb_timer = new System.Timers.Timer();
            this.backgroundWorkerScheduleTask = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerDiscovery = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerInstantTask = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerCyclicNonScenarioTask = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.schedule_timer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.oauth_refresh_timer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.notification_network_timer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.notification_usb_timer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.refresh_network_timer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.refresh_usb_timer)).BeginInit();
            // 
            // schedule_timer
            // 
            this.schedule_timer.Enabled = true;
            this.schedule_timer.Interval = 60000;
            this.schedule_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.schedule_timer_Elapsed);
            // 
            // oauth_refresh_timer
            // 
            this.oauth_refresh_timer.Enabled = true;
            this.oauth_refresh_timer.Interval = 259200000;
            this.oauth_refresh_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.oauth_refresh_timer_Elapsed);
            // 
            // notification_network_timer
            // 
            this.notification_network_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.notification_network_timer_Elapsed);
            // 
            // notification_usb_timer
            // 
            this.notification_usb_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.notification_usb_timer_Elapsed);
            // 
            // refresh_network_timer
            // 
            this.refresh_network_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.refresh_network_timer_Elapsed);
            // 
            // refresh_usb_timer
            // 
            this.refresh_usb_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.refresh_usb_timer_Elapsed);
            // 
            // backgroundWorkerScheduleTask
            // 
            this.backgroundWorkerScheduleTask.WorkerSupportsCancellation = true;
            this.backgroundWorkerScheduleTask.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerScheduleTask_DoWork);
            // 
            // backgroundWorkerDiscovery
            // 
            this.backgroundWorkerDiscovery.WorkerSupportsCancellation = true;
            this.backgroundWorkerDiscovery.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerDiscovery_DoWork);
            // 
            // backgroundWorkerInstantTask
            // 
            this.backgroundWorkerInstantTask.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerInstantTask_DoWork);
            // 
            // backgroundWorkerCyclicNonScenarioTask
            // 
            this.backgroundWorkerCyclicNonScenarioTask.DoWork += (sender, e) => this.ProcessTask();
            // 
            // BackgroundService
            // 
            this.ServiceName = "Brother BraleNix Service";
            ((System.ComponentModel.ISupportInitialize)(this.schedule_timer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.oauth_refresh_timer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.notification_network_timer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.notification_usb_timer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.refresh_network_timer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.refresh_usb_timer)).EndInit();
        }

        /// <summary>
        ///     Get the file name from a fully qualified file name string.
        /// </summary>
        /// <param name="filePath">File Full Path</param>
        internal static void GetFileName(ref string filePath)
        {
            // The argument is replaced in place by its last path part; for example
            // "C:\data\list.csv" becomes "list.csv".
            filePath = Path.GetFileName(filePath);
        }

        /// <summary>
        /// Output result analysis log (restore21) to log file
        /// </summary>
        /// <param name="result">Deploy result list</param>
        /// <param name="isClientLog">Whether to output client log</param>
        internal static void AnalyzeAndOutputLogFileRecoveryDeviceSetting(IReadOnlyCollection<UmbrellaCallbackResult> result, bool isClientLog)
        {
            // Client results are written at Debug level and total results at Inform level, both
            // under ClientRefreshDeviceSetting.
            var category = isClientLog ? "Client" : "Total";
            var noChangeCount = result.Count(item => item.Result == CallbackResult.NoChange);
            var modified = result.Count(item => item.Result == CallbackResult.Modified);
            var failToModify = result.Count(item => item.Result == CallbackResult.FailToModify);
            var canceled = result.Count(item => item.Result == CallbackResult.Canceled);
            // Error is the remainder after the four named results. For example, 10 results with 3
            // NoChange, 4 Modified, 1 FailToModify and 0 Canceled give 10-4-3-1-0 = 2.
            var error = result.Count() - modified - noChangeCount - failToModify - canceled;

            var log = $"Recovery device settings" +
                      $"({category}) - Result Total: {result.Count()}, " +
                      $"NoChange: {modified}, " +
                      $"Modified: {noChangeCount}, " +
                      $"FailToModify: {failToModify}, " +
                      $"Error: {error}, " +
                      $"Canceled: {canceled}";

            // Returning here keeps a client summary from also being logged at Inform.
            if (isClientLog)
            {
                Logger.Debug(LogCategory.ClientRefreshDeviceSetting, log);
                return;
            }

            Logger.Inform(LogCategory.ClientRefreshDeviceSetting, log);
        }

        /// <summary>
        /// Output result analysis log (manage certificate) to log file
        /// </summary>
        /// <param name="result">Manage Certificate result list</param>
        /// <param name="isClientLog">Whether to output client log</param>
        internal static void AnalyzeAndOutputLogFileManageCertificate(
            IReadOnlyCollection<UmbrellaCallbackResult> result, 
            bool isClientLog)
        {
            // Same counting as the device-setting summary, but logged under CertificateManagement:
            // Debug for client results, Inform for totals.
            var category = isClientLog ? "Client" : "Total";
            var noChangeCount = result.Count(item => item.Result == CallbackResult.NoChange);
            var modified = result.Count(item => item.Result == CallbackResult.Modified);
            var failToModify = result.Count(item => item.Result == CallbackResult.FailToModify);
            var canceled = result.Count(item => item.Result == CallbackResult.Canceled);
            // Any result value other than the four counted ones is counted as Error; an empty
            // collection gives all zeros.
            var error = result.Count() - modified - noChangeCount - failToModify - canceled;

            var log = $"Recovery manage certificate" +
                      $"({category}) - Result Total: {result.Count()}, " +
                      $"NoChange: {modified}, " +
                      $"Modified: {noChangeCount}, " +
                      $"FailToModify: {failToModify}, " +
                      $"Error: {error}, " +
                      $"Canceled: {canceled}";

            if (isClientLog)
            {
                Logger.Debug(LogCategory.CertificateManagement, log);
                return;
            }

            Logger.Inform(LogCategory.CertificateManagement, log);
        }

        /// <summary>
        /// 1. Obtain the settings applied to AzureSettings.
        /// 2. It is determined whether it is a difference by comparing the acquired value with the current value.
        /// 3. If it is a difference, update
        /// </summary>
        private async Task TableUpdateAsync(ConfigurationSectionAzureProfile p)
        {
            // The table template is updated first, before the stored settings are read.
            await AzureCommon.UpdateTableTemplateAsync(p, _config.SectionProxy);

            // Reads the stored settings row for this profile. Only isExist and the returned row
            // decide the path below; isSucceeded is not checked.
            var (isSucceeded, isExist, tableAzureSettings) =
                await AzureCommon.GetTableAzureSettingAsync(p, _config.SectionProxy, "BraleNix");

            // A missing row, or a row that does not exist, goes straight to the update at the end.
            if (tableAzureSettings != null && isExist)
            {
                var deserializedTableAzureSettings
                    = JsonUtil.Deserialize<AzureSettings>(tableAzureSettings.NotifyParameter);

                // A row whose NotifyParameter does not deserialize is logged with the table name
                // and partition key, then overwritten by the update below.
                if (deserializedTableAzureSettings == null)
                {
                    Logger.Error(
                        LogCategory.ConnectingAzure,
                        $"AzureSettings : Deserialize Failed. " +
                        $"Table名 : {AzureUtil.GetContainerName(p.TableUri)} , " +
                        $"TableId : {tableAzureSettings.PartitionKey}");
                }
                else
                {
                    // The stored ConnectionPollingInterval is compared with 60 times the profile's
                    // value; for example a profile value of 5 matches a stored 300. The other
                    // three intervals must be equal as they are.
                    if (deserializedTableAzureSettings.ClientNetworkInterval == p.ClientNetworkInterval &&
                        deserializedTableAzureSettings.ClientUsbInterval == p.ClientUsbInterval &&
                        deserializedTableAzureSettings.ConnectionPollingInterval == p.ConnectionPollingInterval * 60 &&
                        deserializedTableAzureSettings.ConnectionLogInterval == p.ConnectionLogInterval)
                    {
                        // All four values already match, so the table is not written.
                        return;
                    }
                }
            }

            // Reached when the row is missing, cannot be read, or differs in any of the four
            // intervals.
            await AzureCommon.UpdateTableAzureSettingsAsync(p, _config.SectionProxy);
        }
    }
}
