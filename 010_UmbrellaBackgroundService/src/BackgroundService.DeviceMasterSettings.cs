/*
 * Runs device-action scenarios and records how they ended: each run turns callback results into a
 * task-log record, updates the task status and scenario row, and tells pipe listeners the scenario
 * finished. DoDeviceMasterSettingsAsync picks a profile and eligible devices, runs the scenario
 * through ScenarioClassifier, refreshes device data, then hands the results to the TaskDeInit
 * overload for that profile type. DoInstantTaskAsync follows the same run-then-refresh path for
 * generic instant tasks. TaskInternalErrorDeInitForClient records a failed client-targeted task
 * from interim results already stored on the scenario. The methods share _dataBasePath, _config,
 * the _servers pipe writer and the cached _deviceMasterSettingsProfileList.
 */
using System;
using Umbrella.BackgroundService.DeviceActionScenarioClassifier;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.AutoProvisioningManager;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.DataService.ClientDataManager;
using Umbrella.DataService.TaskLogManager;
using Umbrella.DataService.TaskStatusManager;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// Writes a Failure task log for a client-targeted scenario. Client rows are read from
        /// _dataBasePath, but the task log, task status and scenario row are written through the
        /// dbPath argument.
        /// </summary>
        private void TaskInternalErrorDeInitForClient(DeviceActionScenarioData scenario, string dbPath)
        {
            // TargetDeviceNum is the count of requested client ids, including ids that
            // GetClientDataRange does not return.
            var ap = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var startedTime = DateTimeOffset.Now;

            var taskLog = new TaskLogData
            {
                ActionTypeMainId = scenario.ActionTypeMainId,
                ActionTypeSubId = scenario.ActionTypeSubId,
                ApplicationId = scenario.ApplicationId,
                TargetDeviceNum = ap.ClientId.Count,
                CommentText = scenario.ActionParameter,
                StartedTime = startedTime
            };

            if (scenario.DeviceActionScenarioId != null)
            {
                taskLog.DeviceActionScenarioId = (long)scenario.DeviceActionScenarioId;
            }

            var clientIdList = ap.ClientId;

            using (var dataService = new ClientDataManager(_dataBasePath))
            {
                // Only clients that GetClientDataRange returns get an entry, so ClientResults can
                // be shorter than TargetDeviceNum.
                dataService.GetClientDataRange(clientIdList).ForEach(client =>
                {
                    // Deferred query over the stored interim results: for a client whose results
                    // are [Success, A, B], the result is A; if it has only Success entries or
                    // none, the result is NoMatchingData.
                    var firstNotSuccessResult = scenario.InterimResults
                        .Where(x => (x.ClientId == client.ClientPrimaryId) && x.Result != CallbackResult.Success)
                        .Select(y => y.Result);
                    var result = firstNotSuccessResult.Any()
                        ? firstNotSuccessResult.FirstOrDefault() : CallbackResult.NoMatchingData;
                    var clientResult = new Common.Data.TaskLog.AzureClientResult
                    {
                        Result = result,
                        ClientInfo = new ClientInfo()
                        {
                            ClientId = client.ClientPrimaryId,
                            ClientName = client.ClientName,
                            ProfileName = client.ProfileName
                        }
                    };
                    taskLog.ClientResults.Add(clientResult);
                });

                taskLog.TargetDeviceNum = ap.ClientId.Count;
                taskLog.Status = Common.Data.TaskLog.TaskStatus.Failure;

                // Replaces the raw ActionParameter text from the initializer with a reserialized
                // copy of the parsed parameter.
                taskLog.CommentText = JsonUtil.Serialize(ap);
                using (var taskLogManager = new TaskLogManager(dbPath))
                {
                    taskLog.FinishedTime = DateTimeOffset.Now;
                    taskLogManager.AddTaskLog(taskLog);
                }

                using (var taskStatusManager = new TaskStatusManager(dbPath))
                {
                    // The shared task-status table is left untouched when this service runs in
                    // Client mode.
                    if (_config.SectionAzureConnect.Mode != ModeFilter.Client)
                    {
                        UpdateTaskStatus(scenario.ActionTypeMainId, taskStatusManager,
                            Common.Data.TaskStatus.TaskStatusData.TaskStatus.Failure, scenario.ActionTypeSubId);
                    }
                }

                using (var scenarioManager = new DeviceActionScenarioManager(dbPath))
                {
                    scenario.Status =
                        DeviceActionScenarioData.TaskStatus
                            .DoNotDo; // 今回実行時には不要データになったので未実行扱いとする
                    scenarioManager.UpdateDeviceActionScenario(scenario);
                }
                // Passes the real scenario id so listeners can match it; the null-conditional
                // skips the notification when no pipe server exists.
                _servers?.Write(UmbrellaCommand
                    .CreateScenarioHasBeenFinishedCommand(
                        taskLog.DeviceActionScenarioId,
                        taskLog.ActionTypeMainId)
                    .ToJson());
            }
        }

        /// <summary>
        /// Status rules: Failure if any result is something other than TaskFinished,
        /// ServiceIsNotRunningOnTheMachine or Cancel. Otherwise Cancel if any result is Cancel,
        /// otherwise Success. An empty list gives Success. Example: [TaskFinished, Cancel] gives
        /// Cancel, while [Cancel, NoResult] gives Failure.
        /// </summary>
        private void TaskDeInit(DeviceActionScenarioData scenario, DeviceMasterSettingsProfile profile, List<UmbrellaCallbackResult> resultList, List<DeviceData> targetDeviceList)
        {
            var status = Common.Data.TaskLog.TaskStatus.Success;
            var isInstantTask = scenario.ActionTypeSubId == (int)DeviceActionScenarioData.TaskTriggerType.InstantTask;

            if (resultList.Any(x => x.Result != CallbackResult.TaskFinished && x.Result != CallbackResult.ServiceIsNotRunningOnTheMachine && x.Result != CallbackResult.Cancel))
            {
                status = Common.Data.TaskLog.TaskStatus.Failure;
            }
            else if (resultList.Any(x => x.Result == CallbackResult.Cancel))
            {
                status = Common.Data.TaskLog.TaskStatus.Cancel;
            }

            // Masks the passwords before the profile is serialized into CommentText. This changes
            // the caller's object, and when the profile came from _deviceMasterSettingsProfileList
            // it also changes that cached entry.
            if (profile != null)
            {
                profile.DevicePassword = "********";
                profile.SettingsFile.EdpkPassword = "********";
            }

            var taskLogData = new TaskLogData
            {
                ActionTypeMainId = scenario.ActionTypeMainId,
                ApplicationId = Common.Data.DeviceActionScenario.DeviceActionScenarioData.ApplicationType.Umbrella,
                StartedTime = scenario.StartedDate,
                TargetDeviceNum = targetDeviceList.Count,
                Status = status,
                FinishedTime = DateTimeOffset.Now,
                ProfileId = profile?.ProfileId,
                ProfileName = profile?.Name,
                TaskType = isInstantTask ? TaskType.InstantTask : TaskType.ScheduledTask,
                CommentText = JsonUtil.Serialize(profile)
            };

            // Fills DeviceResults from the target devices and results; the counts below depend on
            // it running first.
            MakeTaskLogDataDeviceResults(taskLogData, targetDeviceList, resultList);
            // For this profile type, ModifiedDeviceNum counts the device results whose result is
            // Cancel.
            taskLogData.ModifiedDeviceNum = taskLogData.DeviceResults.Count(result => result.Result == CallbackResult.Cancel);
            if (scenario.DeviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = (long)scenario.DeviceActionScenarioId;
            }

            using (var manager = new TaskLogManager(_dataBasePath))
            {
                manager.AddTaskLog(taskLogData);
            }
            using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
            {
                // Only a Success log maps to a Success task status, so a Cancel log is stored as a
                // Failure status.
                this.UpdateTaskStatus(taskLogData.ActionTypeMainId, taskStatusManager, taskLogData.Status == Common.Data.TaskLog.TaskStatus.Success ? Common.Data.TaskStatus.TaskStatusData.TaskStatus.Success : Common.Data.TaskStatus.TaskStatusData.TaskStatus.Failure, taskLogData.ActionTypeSubId);
            }

            // Sends a null scenario id, so listeners get only the action type.
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, taskLogData.ActionTypeMainId).ToJson());
        }

        /// <summary>
        /// Certificate-management version of the method above. Here NoResult counts as acceptable
        /// and ManageCertificateCancel decides Cancel, in place of ServiceIsNotRunningOnTheMachine
        /// and Cancel.
        /// </summary>
        private void TaskDeInit(DeviceActionScenarioData scenario, ManageCertificateProfile profile, List<UmbrellaCallbackResult> resultList, List<DeviceData> targetDeviceList)
        {
            var status = Common.Data.TaskLog.TaskStatus.Success;
            var isInstantTask = scenario.ActionTypeSubId == (int)DeviceActionScenarioData.TaskTriggerType.InstantTask;

            if (resultList.Any(x => x.Result != CallbackResult.TaskFinished && x.Result != CallbackResult.NoResult && x.Result != CallbackResult.ManageCertificateCancel))
            {
                status = Common.Data.TaskLog.TaskStatus.Failure;
            }
            else if (resultList.Any(x => x.Result == CallbackResult.ManageCertificateCancel))
            {
                status = Common.Data.TaskLog.TaskStatus.Cancel;
            }

            // Masks both passwords in place before the profile goes into CommentText.
            if (profile != null)
            {
                profile.DevicePassword = "********";
                profile.DeviceCertificatePassword = "********";
            }

            var taskLogData = new TaskLogData
            {
                ActionTypeMainId = scenario.ActionTypeMainId,
                ApplicationId = Common.Data.DeviceActionScenario.DeviceActionScenarioData.ApplicationType.Umbrella,
                StartedTime = scenario.StartedDate,
                TargetDeviceNum = targetDeviceList.Count,
                Status = status,
                FinishedTime = DateTimeOffset.Now,
                ProfileId = profile?.ProfileId,
                ProfileName = profile?.Name,
                TaskType = isInstantTask ? TaskType.InstantTask : TaskType.ScheduledTask,
                CommentText = JsonUtil.Serialize(profile)
            };

            MakeTaskLogDataDeviceResults(taskLogData, targetDeviceList, resultList);
            // Keeps only the device results flagged as modified by certificate management.
            var modifiedResults = taskLogData.DeviceResults
                .Where(result => result.MachineInfo.ManageCertResultInfo.IsModified)
                .ToList();
            // Counts distinct machines rather than results: two modified results for machine A and
            // one for machine B give 2.
            taskLogData.ModifiedDeviceNum = modifiedResults.Select(device => device.MachineInfo.MachineId).Distinct().Count();
            if (scenario.DeviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = (long)scenario.DeviceActionScenarioId;
            }

            using (var manager = new TaskLogManager(_dataBasePath))
            {
                manager.AddTaskLog(taskLogData);
            }
            using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
            {
                this.UpdateTaskStatus(taskLogData.ActionTypeMainId, taskStatusManager, taskLogData.Status == Common.Data.TaskLog.TaskStatus.Success ? Common.Data.TaskStatus.TaskStatusData.TaskStatus.Success : Common.Data.TaskStatus.TaskStatusData.TaskStatus.Failure, taskLogData.ActionTypeSubId);
            }

            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, taskLogData.ActionTypeMainId).ToJson());
        }

        /// <summary>
        /// Runs a generic instant task. TaskInit builds the task-log record before the scenario
        /// runs, and the final TaskDeInit overload completes it with the results.
        /// </summary>
        async private Task DoInstantTaskAsync(DeviceActionScenarioData scenario, bool needRefresh)
        {
            var taskLogData = TaskInit(scenario);

            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var deviceIdList = actionParameter.DeviceId;

            using (var deviceManager = new DeviceManager(_dataBasePath))
            {
                // Resolves the device ids in the action parameter to device rows; the classifier
                // works on these rows.
                var deviceDataList = deviceManager.GetDeviceList(deviceIdList);
                var result = await ScenarioClassifier.ClassifyAndDoScenarioAsync(
                    _config, scenario, _servers, deviceDataList, null, actionParameter, _dataBasePath);

                // The device-data refresh is optional and decided by the caller.
                if (needRefresh)
                {
                    await NotifyDeviceDataRefreshAsync(scenario.ActionTypeMainId, result, deviceDataList, deviceManager);
                }

                // For invocation-style client tasks the scenario row is deleted and no task log is
                // written. The return inside the using blocks still disposes both managers.
                if (actionParameter?.InstantTask?.ClientTaskDisplay == (int)AzureTaskType.Invocation)
                {
                    using (var dataService = new DeviceActionScenarioManager(_dataBasePath))
                    {
                        if (scenario.DeviceActionScenarioId != null)
                        {
                            dataService.RemoveDeviceActionScenario((long)scenario.DeviceActionScenarioId);
                        }
                        return;
                    }
                }

                TaskDeInit(taskLogData, scenario, deviceDataList, result, actionParameter);
            }
        }

        /// <summary>
        /// Runs a device-master-settings scenario. Without an embedded profile entity the profile
        /// comes from the local profile list and only DirectExecution devices are targeted. With an
        /// entity, the profile is read from that JSON and only CommunicationTaskRequired devices
        /// are targeted.
        /// </summary>
        async private Task DoDeviceMasterSettingsAsync(DeviceActionScenarioData scenario)
        {
            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            // Assumes InstantTask and DeviceActionCommon are present. A missing settings block
            // only logs and returns, leaving the scenario status as it was.
            if (actionParameter.InstantTask.DeviceActionCommon.DeviceMasterSettings == null)
            {
                Logger.Error(LogCategory.BackgroundServiceLog, "DeviceMasterSettings:invalid actionParameter.");
                return;
            }

            using (var deviceManager = new DeviceManager(_dataBasePath))
            {
                var deviceList = deviceManager.GetDeviceList();

                using (var dataService = new DeviceMasterSettingsManager(_dataBasePath))
                {
                    // Reloads the shared profile cache on every run so the lookup below sees
                    // current profiles.
                    _deviceMasterSettingsProfileList = dataService.GetDeviceMasterSettingsProfileList();
                }

                var profileId = actionParameter.InstantTask.DeviceActionCommon.DeviceMasterSettings?.DeviceMasterSettingsProfile;
                var isInstantTask = scenario.ActionTypeSubId == (int)DeviceActionScenarioData.TaskTriggerType.InstantTask;
                // Whether a serialized profile entity is already embedded decides the branch
                // below.
                bool isClientAzureTask = actionParameter.InstantTask.DeviceActionCommon.DeviceMasterSettings?.DeviceMasterSettingsEntity != null;

                DeviceMasterSettingsProfile profile;
                List<DeviceData> targetDeviceList;
                if (!isClientAzureTask)
                {
                    profile = _deviceMasterSettingsProfileList.FirstOrDefault(x => x.ProfileId == profileId);
                    // Embeds a snapshot of the looked-up profile into the action parameter so the
                    // scenario carries the profile itself and not just its id.
                    actionParameter.InstantTask.DeviceActionCommon.DeviceMasterSettings.DeviceMasterSettingsEntity = JsonUtil.Serialize(profile);

                    if (profile == null)
                    {
                        // Stops the run with a logged reason; no task log or scenario update is
                        // written.
                        this.Stop(LogCategory.BackgroundServiceLog, "Profile does not exist.(Profile id = " + profileId + ")");
                        return;
                    }

                    // An inactive profile ends the run without a log entry, task log or scenario
                    // status change.
                    if (!profile.Active)
                    {
                        return;
                    }

                    targetDeviceList = deviceList.Where(device => DeviceMasterSettings.CanExecute
                        (device, profile.SettingsFile.AuthorityLevel, isInstantTask) == DeviceMasterSettings.ExecutionClassification
                            .DirectExecution).ToList();

                    if (!targetDeviceList.Any())
                    {
                        this.Stop(LogCategory.BackgroundServiceLog, "Target devices do not exist.(Profile id = " + profileId + ")");
                        return;
                    }

                    // Narrows DeviceId to the eligible machines so downstream steps see only
                    // devices that will run.
                    actionParameter.DeviceId = targetDeviceList.Select(x => x.MachineId).ToList();

                    // In Master mode every schedule of this scenario is switched to the
                    // master-settings transaction frequency.
                    if (_config.SectionAzureConnect.Mode == ModeFilter.Master)
                    {
                        foreach (var schedule in scenario.ScheduleParameterList)
                        {
                            schedule.Frequency = FrequencyType.MasterSettingTransaction;
                        }
                    }
                    // Writes the changed parameters back into the scenario, so the row saved later
                    // and the classifier both use them.
                    scenario.ActionParameter = JsonUtil.Serialize(actionParameter);
                }
                else
                {
                    profile = JsonUtil.Deserialize<DeviceMasterSettingsProfile>(actionParameter.InstantTask.DeviceActionCommon.DeviceMasterSettings.DeviceMasterSettingsEntity);
                    if (profile == null)
                    {
                        this.Stop(LogCategory.BackgroundServiceLog, "Profile does not exist.(Profile id = " + profileId + ")");
                        return;
                    }

                    // Client-side profiles target the devices that need a communication task, not
                    // the ones run directly.
                    targetDeviceList = deviceList.Where(device => DeviceMasterSettings.CanExecute
                        (device, profile.SettingsFile.AuthorityLevel, isInstantTask) == DeviceMasterSettings.ExecutionClassification
                            .CommunicationTaskRequired).ToList();

                    if (!targetDeviceList.Any())
                    {
                        this.Stop(LogCategory.BackgroundServiceLog, "Target devices do not exist.(Profile id = " + profileId + ")");
                        return;
                    }
                }

                Logger.Inform(LogCategory.BackgroundServiceLog, "Start device master settings (Profile Name = " + profile.Name + ", Trigger = " + (isInstantTask ? "Instant" : "Schedule") + ")");

                // Runs with the filtered device list; the returned per-device results drive the
                // task log and the notifications.
                var result = await ScenarioClassifier.ClassifyAndDoScenarioAsync(_config, scenario, _servers, targetDeviceList, null, actionParameter, _dataBasePath);

                await NotifyDeviceDataRefreshAsync(scenario.ActionTypeMainId, result, targetDeviceList, deviceManager);

                // Task-log and task-status entries are written only for locally resolved profiles.
                if (!isClientAzureTask)
                {
                    // TaskLogへの保存
                    TaskDeInit(scenario, profile, result, targetDeviceList);
                }

                using (var dataService = new DeviceActionScenarioManager(_dataBasePath))
                {
                    // An instant run is marked DoNotDo so it does not run again; a scheduled run
                    // returns to Waiting for its next trigger.
                    scenario.Status = isInstantTask
                        ? DeviceActionScenarioData.TaskStatus.DoNotDo
                        : DeviceActionScenarioData.TaskStatus.Waiting;
                    dataService.UpdateDeviceActionScenario(scenario);
                }

                // Announces completion under the fixed device-master-settings action type,
                // whichever scenario ran.
                _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, DeviceActionScenarioData.ActionType.DeviceMasterSettingsData).ToJson());

                using (var dataService = new PlatformDataManager(_dataBasePath))
                {
                    // Creates the platform record if none exists, then stamps the last
                    // master-settings update time.
                    var platform = dataService.GetPlatformData() ?? new PlatformData();
                    platform.DeviceMasterSettingsLastUpdate = DateTimeOffset.Now;
                    dataService.AddPlatformData(platform);
                }

                // In Master mode, results for client devices are first announced separately with
                // the flag set to true. After that, every result is announced with false.
                if (_config.SectionAzureConnect.Mode == ModeFilter.Master)
                {
                    var clientDevices = targetDeviceList.Where(device =>
                        DeviceDataHelper.IsClientDevice(device)).ToList();

                    if (clientDevices.Any())
                        NotifyDeviceDataRefresh(result.Where(res => clientDevices.Select(device => device.MachineId).Contains(res.MachineId)).ToList(), true);
                }

                NotifyDeviceDataRefresh(result, false);

                Logger.Inform(LogCategory.BackgroundServiceLog, "End device master settings (Profile Name = " + profile.Name + ")");
            }
        }
    }
}
