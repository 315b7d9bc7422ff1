/*
 * Dispatches device action scenarios and records how each task runs. DoScenario routes a scenario
 * by its main action type. Discover goes to a background worker. Device log export, device list
 * export, refresh and client refresh are put on the shared schedule task queue. Other types go to
 * DoScenarioDefaultProcess. While a busy flag is set, a second Discover, Refresh or ClientRefresh
 * is not started; it is persisted as Completed or Queueing and reported as finished. TaskInit
 * marks a scenario Running and builds its task log record. TaskDeInit classifies the callback
 * results, writes the log, completes the scenario, updates the aggregate task status and notifies
 * the connected servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.BackgroundService.DeviceActionScenario.Discovery;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.TaskLogManager;
using Umbrella.DataService.TaskStatusManager;
using TaskLogStatus = Umbrella.Common.Data.TaskLog.TaskStatus;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// Returns nothing; the outcome is visible only through the scenario status persisted by
        /// the data managers and through the commands written to _servers.
        /// </summary>
        private void DoScenario(DeviceActionScenarioData scenario)
        {
            // While an import is in progress, the scenario is dropped entirely: no status is
            // persisted and no command is sent to the servers.
            if (_importProcessing)
            {
                return;
            }

            switch (scenario.ActionTypeMainId)
            {
                case DeviceActionScenarioData.ActionType.Discover:
                    // The busy flag is set before the worker starts, so a second Discover arriving
                    // before the worker has run takes the else branch instead of calling
                    // RunWorkerAsync again.
                    if (!_isDiscoverBusy)
                    {
                        _isDiscoverBusy = true;
                        using (var mgr = new TaskStatusManager(_dataBasePath))
                        {
                            // The aggregate status is set to Running before the worker starts.
                            // UpdateTaskStatus leaves it unchanged if the status of that category
                            // is already Error.
                            this.UpdateTaskStatus(scenario.ActionTypeMainId, mgr, TaskStatusData.TaskStatus.Running, scenario.ActionTypeSubId);
                        }
                        // The scenario object itself is handed to the worker as its argument.
                        backgroundWorkerDiscovery.RunWorkerAsync(scenario);
                    }
                    else
                    {
                        // Busy case: a scenario with at least one Instant schedule parameter is
                        // persisted as Completed, so the request is dropped. Otherwise it is
                        // persisted as Queueing. For example, a list holding one Instant entry
                        // among others gives Any() true, so Completed.
                        var scheduleParameters = scenario.ScheduleParameterList.Where(x => x.Frequency == FrequencyType.Instant);
                        scenario.Status = (scheduleParameters.Any() ? DeviceActionScenarioData.TaskStatus.Completed : DeviceActionScenarioData.TaskStatus.Queueing);
                        using (var mgr = new DeviceActionScenarioManager(_dataBasePath))
                        {
                            mgr.UpdateDeviceActionScenario(scenario);
                        }
                        // This passes a third argument of 0 to the finished command, while the
                        // Refresh and ClientRefresh branches call the form without it.
                        this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(scenario.DeviceActionScenarioId, scenario.ActionTypeMainId, 0).ToJson());
                        Logger.Inform(LogCategory.BackgroundService, "Discover is running.");
                    }
                    break;
                case DeviceActionScenarioData.ActionType.DeviceLogExport:
                    // Sub ids other than 1 and 2 match no case, so nothing happens for them.
                    switch (scenario.ActionTypeSubId)
                    {
                        // Sub id 1 queues the export, but only if its scheduled task is active; an
                        // inactive task leaves the scenario status untouched.
                        case 1: // 実行
                            var actionParameter = scenario.ActionParameter.Deserialize<ActionParameter>();
                            if (actionParameter.ScheduledTask.Active)
                            {
                                scenario.Status = DeviceActionScenarioData.TaskStatus.Running;
                                using (var mgr = new DeviceActionScenarioManager(_dataBasePath))
                                {
                                    mgr.UpdateDeviceActionScenario(scenario);
                                }
                                var profileId = actionParameter.ScheduledTask.DeviceLog.DeviceLogProfile;
                                // The queue key is a tuple of task kind and profile id. Unlike the
                                // ExportDeviceList case, no Contains check is made before adding.
                                this._scheduleTaskQueue.TryAdd((ScheduleTask.DeviceLog, profileId), Timeout.Infinite);
                            }
                            break;
                        // Sub id 2 (delete) is handled by the common default processing.
                        case 2: // 削除
                            DoScenarioDefaultProcess(scenario);
                            break;
                    }
                    break;
                case DeviceActionScenarioData.ActionType.ExportDeviceList:
                    switch (scenario.ActionTypeSubId)
                    {
                        case 1: // 実行
                            var actionParameter = scenario.ActionParameter.Deserialize<ActionParameter>();
                            var profileId = actionParameter.ScheduledTask.ExportDeviceList.ExportDeviceListProfile;
                            // An ExportDeviceList entry for the same profile that is already
                            // waiting is not added again. Here the scenario status is neither
                            // changed nor persisted, unlike the DeviceLogExport branch.
                            if (!this._scheduleTaskQueue.Contains((ScheduleTask.ExportDeviceList, profileId)))
                            {
                                this._scheduleTaskQueue.TryAdd((ScheduleTask.ExportDeviceList, profileId), Timeout.Infinite);
                            }
                            break;
                        case 2: // 削除
                            DoScenarioDefaultProcess(scenario);
                            break;
                    }
                    break;
                case DeviceActionScenarioData.ActionType.Refresh:
                    // Same busy pattern as Discover, except that the work is queued rather than
                    // started on a background worker.
                    if (!_isRefreshBusy)
                    {
                        _isRefreshBusy = true;

                        // A new CancellationTokenSource is attached before the scenario is
                        // persisted as Running. The ClientRefresh branch does not create one, and
                        // TaskDeInit reads this property.
                        scenario.CancellationTokenSource = new CancellationTokenSource();
                        scenario.Status = DeviceActionScenarioData.TaskStatus.Running;

                        using (var mgr = new DeviceActionScenarioManager(_dataBasePath))
                        {
                            mgr.UpdateDeviceActionScenario(scenario);
                        }
                        // AllRefresh has no profile, so its key carries null. The Contains check
                        // stops a second entry from being added while one is still waiting.
                        if (!this._scheduleTaskQueue.Contains((ScheduleTask.AllRefresh, null)))
                        {
                            this._scheduleTaskQueue.TryAdd((ScheduleTask.AllRefresh, null), Timeout.Infinite);
                        }
                    }
                    else
                    {
                        // Same Completed-or-Queueing rule as the Discover busy branch: any Instant
                        // schedule parameter means the repeat request is dropped.
                        var scheduleParameters = scenario.ScheduleParameterList.Where(x => x.Frequency == FrequencyType.Instant);
                        scenario.Status = (scheduleParameters.Any() ? DeviceActionScenarioData.TaskStatus.Completed : DeviceActionScenarioData.TaskStatus.Queueing);

                        using (var mgr = new DeviceActionScenarioManager(_dataBasePath))
                        {
                            mgr.UpdateDeviceActionScenario(scenario);
                        }
                        this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(scenario.DeviceActionScenarioId, scenario.ActionTypeMainId).ToJson());
                        Logger.Inform(LogCategory.BackgroundService, "Refresh is running.");
                    }
                    break;
                case DeviceActionScenarioData.ActionType.ClientRefresh:
                    // Mirrors Refresh, using its own busy flag and queue key, and without a new
                    // cancellation source.
                    if (!_isClientRefreshBusy)
                    {
                        _isClientRefreshBusy = true;

                        scenario.Status = DeviceActionScenarioData.TaskStatus.Running;

                        using (var mgr = new DeviceActionScenarioManager(_dataBasePath))
                        {
                            mgr.UpdateDeviceActionScenario(scenario);
                        }
                        if (!this._scheduleTaskQueue.Contains((ScheduleTask.ClientRefresh, null)))
                        {
                            this._scheduleTaskQueue.TryAdd((ScheduleTask.ClientRefresh, null), Timeout.Infinite);
                        }
                    }
                    else
                    {
                        // Busy case, resolved exactly as the Refresh busy case.
                        var scheduleParameters = scenario.ScheduleParameterList.Where(x => x.Frequency == FrequencyType.Instant);
                        scenario.Status = (scheduleParameters.Any() ? DeviceActionScenarioData.TaskStatus.Completed : DeviceActionScenarioData.TaskStatus.Queueing);

                        using (var mgr = new DeviceActionScenarioManager(_dataBasePath))
                        {
                            mgr.UpdateDeviceActionScenario(scenario);
                        }
                        this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(scenario.DeviceActionScenarioId, scenario.ActionTypeMainId).ToJson());
                        Logger.Inform(LogCategory.BackgroundService, "Client refresh is running.");
                    }
                    break;
                default:
                    // Every other action type, including ones with no special queueing, goes to
                    // the common default processing.
                    DoScenarioDefaultProcess(scenario);
                    break;
            }
        }

        /// <summary>
        /// タスクステータスのアップデート
        /// </summary>
        /// <param name="actionType">タスク種類</param>
        /// <param name="taskStatusManager">TaskStatusManager</param>
        private void UpdateTaskStatus(DeviceActionScenarioData.ActionType actionType, TaskStatusManager taskStatusManager, TaskStatusData.TaskStatus status, int subActionType)
        {
            // If no record is stored yet, a new TaskStatusData is used, so the first update
            // creates the stored record.
            TaskStatusData taskStatusData = taskStatusManager.GetTaskStatusData() ?? new TaskStatusData();

            // Instant tasks and client tasks share the single InstantTaskStatus field.
            if (DeviceActionScenarioData.IsInstantTask(actionType) || DeviceActionScenarioData.IsClientTask(actionType))
            {
                // In each category Error is sticky. Once a category holds Error, any later update
                // to it, including Idle, returns early without writing or notifying.
                if (taskStatusData.InstantTaskStatus == TaskStatusData.TaskStatus.Error)
                {
                    return;
                }
                taskStatusData.InstantTaskStatus = status;
            }
            else if (actionType == DeviceActionScenarioData.ActionType.DeviceLogExport)
            {
                if (taskStatusData.DeviceLogStatus == TaskStatusData.TaskStatus.Error)
                {
                    return;
                }
                taskStatusData.DeviceLogStatus = status;
            }
            else if (actionType == DeviceActionScenarioData.ActionType.DeviceStatusExport)
            {
                if (taskStatusData.DeviceStatusStatus == TaskStatusData.TaskStatus.Error)
                {
                    return;
                }
                taskStatusData.DeviceStatusStatus = status;
            }
            else if (actionType == DeviceActionScenarioData.ActionType.ExportDeviceList)
            {
                if (taskStatusData.DeviceListStatus == TaskStatusData.TaskStatus.Error)
                {
                    return;
                }
                taskStatusData.DeviceListStatus = status;
            }
            else if (actionType == DeviceActionScenarioData.ActionType.AutoConfiguration)
            {
                if (taskStatusData.AutoConfigurationStatus == TaskStatusData.TaskStatus.Error)
                {
                    return;
                }
                taskStatusData.AutoConfigurationStatus = status;
            }
            else if (actionType == DeviceActionScenarioData.ActionType.DeviceMasterSettingExportOrImport)
            {
                if (taskStatusData.DeviceMasterSettingsStatus == TaskStatusData.TaskStatus.Error)
                {
                    return;
                }
                taskStatusData.DeviceMasterSettingsStatus = status;
            }
            else if (actionType == DeviceActionScenarioData.ActionType.ManageCertificate)
            {
                if (taskStatusData.ManageCertificateStatus == TaskStatusData.TaskStatus.Error)
                {
                    return;
                }
                taskStatusData.ManageCertificateStatus = status;
            }
            else
            {
                // Action types outside these categories change nothing and send no notification.
                return;
            }

            // The whole record is written back, and only after that are listeners notified of the
            // change.
            taskStatusManager.AddTaskStatusData(taskStatusData);
            this.NotifyUpdateTaskStatus();
        }

        #region Task

        private TaskLogData TaskInit(DeviceActionScenarioData scenario)
        {
            // nowUTC holds DateTimeOffset.Now, which is local time with its offset. The same
            // instant is used for both StartedDate and the log's StartedTime.
            var nowUTC = DateTimeOffset.Now;

            scenario.Status = DeviceActionScenarioData.TaskStatus.Running;
            scenario.StartedDate = nowUTC;
            using (var mgr = new DeviceActionScenarioManager(_dataBasePath))
            {
                mgr.UpdateDeviceActionScenario(scenario);
            }
            // The scenario is persisted as Running before the started command goes out, so a
            // client reacting to the command reads the updated row.
            this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenStartedCommand(scenario.DeviceActionScenarioId).ToJson());

            var actionParameter = scenario.ActionParameter.Deserialize<ActionParameter>();

            // CommentText defaults to the raw ActionParameter string. It is re-serialized only for
            // AddDeviceRemote with a non-null list, and then without the list.
            var commentText = scenario.ActionParameter;
            if (scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.AddDeviceRemote)
            {
                if (actionParameter.InstantTask.DeviceActionCommon.AddDevice.AddDeviceList != null)
                {
                    // 追加デバイスリストは大量になり得るため、タスクログからはリストを削除する。
                    actionParameter.InstantTask.DeviceActionCommon.AddDevice.AddDeviceList = null;
                    commentText = actionParameter.Serialize<ActionParameter>();
                }
            }

            // TargetDeviceNum counts client ids for ClientReset and device ids otherwise, and
            // TaskDeInit later overwrites it with the result count. IsRemoteTask is true when the
            // scenario has any Azure transaction id.
            var taskLogData = new TaskLogData()
            {
                ActionTypeMainId = scenario.ActionTypeMainId,
                ActionTypeSubId = scenario.ActionTypeSubId,
                ApplicationId = scenario.ApplicationId,
                TargetDeviceNum = (scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.ClientReset) ? actionParameter.ClientId.Count : actionParameter.DeviceId.Count,
                CommentText = commentText,
                StartedTime = nowUTC,
                TaskType = TaskType.ByScenario,
                IsRemoteTask = scenario.AzureTransactionIdList.Any(),
            };

            // DeviceActionScenarioId is nullable here; when it is null, the log keeps its default
            // id.
            if (scenario.DeviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = scenario.DeviceActionScenarioId.Value;
            }

            return taskLogData;
        }

        /// <summary>
        /// Builds a task log for work not started from a scenario. id and name are recorded only
        /// for DiscoveryAutomation and are ignored for every other action type.
        /// </summary>
        private TaskLogData TaskInitForNonScenario(DeviceActionScenarioData.ActionType actionType, TaskType taskType
            , long id, string name)
        {
            var taskLogData = new TaskLogData()
            {
                ApplicationId = DeviceActionScenarioData.ApplicationType.Main,
                ActionTypeMainId = actionType,
                TaskType = taskType,
                StartedTime = DateTimeOffset.Now,
            };

            if (taskLogData.ActionTypeMainId == DeviceActionScenarioData.ActionType.DiscoveryAutomation)
            {
                taskLogData.DiscoveryAutomationId = id;
                taskLogData.DiscoveryAutomationName = name;
            }

            return taskLogData;
        }

        private static void ModifyTaskLogFilePath(DeviceActionScenarioData scenario, ActionParameter ap)
        {
            // Only scenarios that carry Azure transaction ids, which TaskInit treats as remote,
            // have their parameters altered; local ones keep them as given.
            if (!scenario.AzureTransactionIdList.Any())
            {
                return;
            }

            switch (scenario.ActionTypeMainId)
            {
                case DeviceActionScenarioData.ActionType.FileTransfer:
                    // The file path field is passed by ref, so MaskFilePath writes its result
                    // straight into ap, which TaskDeInit later serializes as the log comment.
                    MaskFilePath(ref ap.InstantTask.DeviceActionCommon.Send.SendFile.File);
                    break;
                case DeviceActionScenarioData.ActionType.PJLCommand:
                    MaskFilePath(ref ap.InstantTask.DeviceActionCommon.Send.SendCryptPjl.File);
                    break;
                case DeviceActionScenarioData.ActionType.DeviceSettingsCommand:
                // DeviceSettingsCommand and Mapply share one sub id switch: 1 apply, 2 retrieve, 3
                // Mapply deployment profile. Other sub ids leave ap unchanged.
                case DeviceActionScenarioData.ActionType.Mapply:
                    switch (scenario.ActionTypeSubId)
                    {
                        case 1: // Apply
                            MaskFilePath(ref ap.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.SettingFile);
                            break;
                        case 2: // Retrieve
                            // For retrieval the output location is cleared to an empty string
                            // rather than masked.
                            ap.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.Output = string.Empty;
                            break;
                        case 3: // Mapply
                            MaskFilePath(ref ap.InstantTask.DeviceActionCommon.Mapply.DeploymentProfilePath);
                            break;
                    }
                    break;
                case DeviceActionScenarioData.ActionType.RetrieveDeviceSettings:
                    ap.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.Output = string.Empty;
                    break;
                case DeviceActionScenarioData.ActionType.ManageSolution:
                    // Only sub id 1 carries a file here; other ManageSolution sub ids are left as
                    // they are.
                    if (scenario.ActionTypeSubId == 1) // CustomUi
                    {
                        MaskFilePath(ref ap.InstantTask.DeviceActionCommon.ManageSolution.DeployCustomUi.CustomUiFile);
                    }
                    break;
                case DeviceActionScenarioData.ActionType.Execute_Command:
                    // Only sub id 2 touches the light solution license file.
                    if (scenario.ActionTypeSubId == 2)
                    {
                        MaskFilePath(ref ap.InstantTask.DeviceActionCommon.ManageSolution.ActivateLightSolution.LicenseFile);
                    }
                    break;
            }
        }

        /// <summary>
        /// Finishes a scenario task. It classifies the results, sets the log status, stores the
        /// log, completes the scenario, updates the aggregate status, and notifies servers last.
        /// </summary>
        private async Task TaskDeInit(TaskLogData taskLogData
            , DeviceActionScenarioData scenario
            , List<ClientData> clientList
            , IReadOnlyCollection<UmbrellaCallbackResult> result
            , ActionParameter ap)
        {
            this.MakeTaskLogClientResults(taskLogData, clientList, result.ToList());
            // The target count becomes the number of results returned, replacing the count taken
            // from the parameters in TaskInit.
            taskLogData.TargetDeviceNum = result.Count;

            var errorResults = new List<UmbrellaCallbackResult>();
            var warningResults = new List<UmbrellaCallbackResult>();
            // Attention results count as warnings first. Any other result that is neither Success
            // nor SuccessfulMasterUpdate is an error.
            result.ForEach(x =>
            {

                if (UmbrellaCallbackResult.IsAttention(x.Result))
                {
                    warningResults.Add(x);
                }
                else if (x.Result != CallbackResult.Success && x.Result != CallbackResult.SuccessfulMasterUpdate)
                {
                    errorResults.Add(x);
                }
            });

            // Precedence is Cancelled, then Error, then Warning, then Success. For example,
            // results of Success, an attention result and one other failure give Error.
            // scenario.CancellationTokenSource must be non-null here.
            if (scenario.CancellationTokenSource.IsCancellationRequested)
            {
                taskLogData.Status = TaskLogStatus.Cancelled;
            }
            else if (errorResults.Any())
            {
                taskLogData.Status = TaskLogStatus.Error;
            }
            else if (warningResults.Any())
            {
                taskLogData.Status = TaskLogStatus.Warning;
            }
            else
            {
                taskLogData.Status = TaskLogStatus.Success;
            }

            // CommentText is replaced by the serialized ap passed in, so any change made to ap
            // before this call is what the log keeps.
            taskLogData.CommentText = ap.Serialize<ActionParameter>();
            using (var mgr = new TaskLogManager(this._dataBasePath))
            {
                taskLogData.FinishedTime = DateTimeOffset.Now;
                mgr.AddTaskLog(taskLogData);
            }

            using (var mgr = new DeviceActionScenarioManager(_dataBasePath))
            {
                // The scenario is marked Completed whatever the outcome, including Error and
                // Cancelled.
                scenario.Status = DeviceActionScenarioData.TaskStatus.Completed;
                mgr.UpdateDeviceActionScenario(scenario);
            }

            // Cancelled tasks never touch the aggregate status, and in AllOn mode it is not
            // updated either.
            if (taskLogData.Status != TaskLogStatus.Cancelled)
            {
                using (var mgr = new TaskStatusManager(this._dataBasePath))
                {
                    if (this._config.SectionAzureConnect.Mode != ModeFilter.AllOn)
                    {
                        // Only Success maps to Idle; Warning maps to Error just like Error does,
                        // and that Error then stays sticky in UpdateTaskStatus.
                        this.UpdateTaskStatus(scenario.ActionTypeMainId, mgr, (taskLogData.Status == TaskLogStatus.Success) ? TaskStatusData.TaskStatus.Idle : TaskStatusData.TaskStatus.Error, scenario.ActionTypeSubId);
                    }
                }
            }

            // In Client mode with sub id 3, devices are registered in Azure if at least one result
            // succeeded.
            if (this._config.SectionAzureConnect.Mode == ModeFilter.Client && taskLogData.ActionTypeSubId == 3)
            {
                // 正常のデバイスがあった場合、Azureのデバイスを登録する。
                if (result.Any(x => x.Result == CallbackResult.Success))
                {
                    // The returned count is reported as an AddDeviceRemote finish with no scenario
                    // id. This is awaited, so it is sent before the final finished command.
                    var num = await AddDevicesScenario.AddDeviceAzureAsync(this._config, this._dataBasePath);
                    this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, DeviceActionScenarioData.ActionType.AddDeviceRemote, num).ToJson());
                }
            }

            // The final finished command is always sent last, carrying the sub type so listeners
            // can tell sub actions apart.
            this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommandWithSubType(taskLogData.DeviceActionScenarioId, taskLogData.ActionTypeMainId, taskLogData.ActionTypeSubId).ToJson());
        }

        #endregion Task
    }
}
