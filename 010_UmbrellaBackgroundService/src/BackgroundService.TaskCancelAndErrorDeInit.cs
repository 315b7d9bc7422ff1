/*
 * Finalizes background tasks by building a task-log record, storing it, updating the stored
 * scenario and task status, and in most paths sending pipe clients a scenario-finished command.
 * Auto-provisioning runs end in the two TaskDeInit overloads, which derive device counts from the
 * profile's result list. Non-scenario tasks get their status from callback results. Cancellations
 * mark every looked-up device or client UmbrellaAbort with Interrupt status, and internal errors
 * keep each device's last settled interim result under Failed status. Every store is reached
 * through a short-lived manager in a using block, opened on a database path and disposed before
 * the next step.
 */
namespace Umbrella.BackgroundService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using Umbrella.Common.ApplicationCommunication.NamedPipe;
    using Umbrella.Common.ApplicationCommunication.Command;
    using DeviceActionScenarioData = Common.Data.DeviceActionScenario.DeviceActionScenarioData;
    using DiscoveryAutomation = Common.Data.DiscoveryAutomation;
    using Umbrella.Common.Data.Device;
    using Umbrella.Common.Data.Azure.ClientConfigureSettings;
    using UmbrellaDataService = Umbrella.DataService;
    using Umbrella.Common.Util;

    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// Builds a fresh auto-provisioning log from the scenario and profile. The three counts
        /// come from separate passes over AutoConfigurationResultList: a result list of Complete,
        /// Complete, Error plus one Ignore-flagged entry gives CompletedDevNum 2 and ErrorDevNum 1
        /// by callback result, and IgnoredDevNum 1 by flag. Overall status is left to
        /// GetAutoconfigurationTaskStatus, which also sees FailedDeviceNum.
        /// </summary>
        private void TaskDeInit(DeviceActionScenarioData scenario, Common.Data.AutoProvisioning.AutoConfigurationProfile profile, List<Common.Data.Device.DeviceData> devList)
        {
            var taskLogData = new Common.Data.TaskLog.TaskLogData
            {
                ActionTypeMainId = scenario.ActionTypeMainId,
                ActionTypeSubId = scenario.ActionTypeSubId,
                ApplicationId = DeviceActionScenarioData.ApplicationType.AutoProvisioning,
                AppliedDeviceNum = profile.AppliedDeviceNum,
                StartedTime = scenario.StartedDate,
                Status = GetAutoconfigurationTaskStatus(profile.AutoConfigurationResultList, profile.FailedDeviceNum),
                FinishedTime = DateTimeOffset.Now,
                ProfileId = profile.ProfileId,
                ProfileName = profile.Name,
                TaskType = Common.Data.TaskLog.TaskType.AutoProvisioning,
                CompletedDevNum = profile.AutoConfigurationResultList.Count(r => Common.Util.AutoConfiguration.AutoConfigurationUtil.IsComplete(r.UmbrellaCallbackResult.Result)),
                IgnoredDevNum = profile.AutoConfigurationResultList.Count(r => r.Ignore),
                ErrorDevNum = profile.AutoConfigurationResultList.Count(r => Common.Util.AutoConfiguration.AutoConfigurationUtil.IsError(r.UmbrellaCallbackResult.Result)),
            };
            // NotDiscoveredDevNum is counted only after this call, so it reads whatever
            // filter-and-match results the task log holds once the profile and device list have
            // been applied.
            MakeAutoConfigurationTaskLogData(taskLogData, profile, devList);
            // An entry counts as not discovered when its matched list (Item2) is empty; three
            // entries matching 2, 0 and 0 devices give 2.
            taskLogData.NotDiscoveredDevNum = taskLogData.AutoConfigurationTaskLogResult.AutoConfigurationFilterAndMatchDeviceResults.Count(r => r.Item2.Count == 0);
            // A null scenario id leaves DeviceActionScenarioId at its default; only a present
            // value is unwrapped.
            if (scenario.DeviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = (long)scenario.DeviceActionScenarioId;
            }
            // Only the Cancel and Run sub-ids write the scenario back: Cancel stores Canceled and
            // Run stores Completed, whatever the task log's own status. Any other sub-id leaves
            // the stored scenario unchanged.
            if (scenario.ActionTypeSubId == (int)DeviceActionScenarioData.ActionOption.Cancel)
            {
                using (var deviceActionScenarioManager = new DataService.DeviceActionScenarioManager.DeviceActionScenarioManager(_dataBasePath))
                {
                    scenario.Status = DeviceActionScenarioData.TaskStatus.Canceled;
                    deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
                }
            }
            else if (scenario.ActionTypeSubId == (int)DeviceActionScenarioData.ActionOption.Run)
            {
                using (var deviceActionScenarioManager = new DataService.DeviceActionScenarioManager.DeviceActionScenarioManager(_dataBasePath))
                {
                    scenario.Status = DeviceActionScenarioData.TaskStatus.Completed;
                    deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
                }
            }

            // The prune runs after AddTaskLog, so the entry just written is already part of the
            // set it trims.
            using (var taskLogManager = new UmbrellaDataService.TaskLogManager.TaskLogManager(_dataBasePath))
            {
                taskLogManager.AddTaskLog(taskLogData);
                taskLogManager.RemoveAutoConfigTaskLogExceptForLatestOne();
            }
            using (var taskStatusManager = new UmbrellaDataService.TaskStatusManager.TaskStatusManager(_dataBasePath))
            {
                // Only a task-log status of Complete maps to Completed. Failed, Interrupt or any
                // other value maps to Failed.
                var lastestScenarioState = taskLogData.Status == Common.Data.TaskLog.TaskStatus.Complete ?
                    Common.Data.TaskStatus.TaskStatusData.TaskStatus.Completed : Common.Data.TaskStatus.TaskStatusData.TaskStatus.Failed;
                UpdateTaskStatus(taskLogData.ActionTypeMainId, taskStatusManager, lastestScenarioState, taskLogData.ActionTypeSubId);
            }

            // ここでパイプに書き込む
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, taskLogData.ActionTypeMainId).ToJson());
        }

        /// <summary>
        /// Completes a task log the caller has already started. ActionTypeMainId and
        /// ActionTypeSubId are read from it, not set here, and drive both the status update and the
        /// pipe command. Unlike the scenario overload, it never sets StartedTime or
        /// DeviceActionScenarioId and never writes a scenario record.
        /// </summary>
        private void TaskDeInit(Common.Data.AutoProvisioning.AutoConfigurationProfile profile, List<Common.Data.Device.DeviceData> devList, Common.Data.TaskLog.TaskLogData taskLogData)
        {
            taskLogData.ApplicationId = DeviceActionScenarioData.ApplicationType.AutoProvisioning;
            taskLogData.AppliedDeviceNum = profile.AppliedDeviceNum;
            taskLogData.Status = GetAutoconfigurationTaskStatus(profile.AutoConfigurationResultList, profile.FailedDeviceNum);
            taskLogData.FinishedTime = DateTimeOffset.Now;
            taskLogData.ProfileId = profile.ProfileId;
            taskLogData.ProfileName = profile.Name;
            taskLogData.TaskType = Common.Data.TaskLog.TaskType.AutoProvisioning;
            taskLogData.CompletedDevNum = profile.AutoConfigurationResultList.Count(r => Common.Util.AutoConfiguration.AutoConfigurationUtil.IsComplete(r.UmbrellaCallbackResult.Result));
            taskLogData.IgnoredDevNum = profile.AutoConfigurationResultList.Count(r => r.Ignore);
            taskLogData.ErrorDevNum = profile.AutoConfigurationResultList.Count(r => Common.Util.AutoConfiguration.AutoConfigurationUtil.IsError(r.UmbrellaCallbackResult.Result));
            // As in the other overload, NotDiscoveredDevNum is counted after this call so it sees
            // the filter-and-match results left on the log.
            MakeAutoConfigurationTaskLogData(taskLogData, profile, devList);
            taskLogData.NotDiscoveredDevNum = taskLogData.AutoConfigurationTaskLogResult.AutoConfigurationFilterAndMatchDeviceResults.Count(r => r.Item2.Count == 0);
            using (var taskLogManager = new UmbrellaDataService.TaskLogManager.TaskLogManager(_dataBasePath))
            {
                // Same order as the other overload: add, then prune, so the new entry is among
                // those kept or trimmed.
                taskLogManager.AddTaskLog(taskLogData);
                taskLogManager.RemoveAutoConfigTaskLogExceptForLatestOne();
            }
            using (var taskStatusManager = new UmbrellaDataService.TaskStatusManager.TaskStatusManager(_dataBasePath))
            {
                var lastestScenarioState = taskLogData.Status == Common.Data.TaskLog.TaskStatus.Complete ?
                    Common.Data.TaskStatus.TaskStatusData.TaskStatus.Completed : Common.Data.TaskStatus.TaskStatusData.TaskStatus.Failed;
                UpdateTaskStatus(taskLogData.ActionTypeMainId, taskStatusManager, lastestScenarioState, taskLogData.ActionTypeSubId);
            }
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, taskLogData.ActionTypeMainId).ToJson());
        }

        /// <summary>
        /// Finalizes tasks with no auto-provisioning profile. It writes the log and task status but
        /// sends no pipe command and does not prune older logs.
        /// </summary>
        private void TaskDeInitForNonScenario(Common.Data.TaskLog.TaskLogData taskLogData, List<Common.Data.Result.UmbrellaCallbackResult> results)
        {
            
            // A null list counts as Complete, and so does an empty list, since Any finds nothing.
            // One Success plus one non-Success result gives Failed.
            taskLogData.Status = results == null ?
                    Common.Data.TaskLog.TaskStatus.Complete :
                    results.Any(x => x.Result != Common.Data.Result.CallbackResult.Success) ?
                        Common.Data.TaskLog.TaskStatus.Failed :
                        Common.Data.TaskLog.TaskStatus.Complete;
            taskLogData.FinishedTime = DateTimeOffset.Now;
            if (results != null)
            {
                // 対象機器のDeviceData取得
                using (var deviceManager = new UmbrellaDataService.DeviceManager.DeviceManager(_dataBasePath))
                {
                    // Device details are fetched by the MachineIds found in the results, so only
                    // devices that reported are looked up.
                    MakeTaskLogDataDeviceResults(taskLogData, deviceManager.GetDeviceList(results.Select(x => x.MachineId).ToList()), results);
                }

                // Only two task types take a count from results: three results on DeviceRefresh
                // set TargetDeviceNum to 3, while on DeviceStatusWrite they set AppliedDeviceNum
                // to 3. Other types keep whatever counts the caller set.
                switch (taskLogData.TaskType)
                {
                    // 機器情報更新
                    case Common.Data.TaskLog.TaskType.DeviceRefresh:
                        taskLogData.TargetDeviceNum = results.Count;
                        break; 
                    case Common.Data.TaskLog.TaskType.DeviceStatusWrite:
                        taskLogData.AppliedDeviceNum = results.Count;
                        break;
                }

            }

            using (var taskLogManager = new UmbrellaDataService.TaskLogManager.TaskLogManager(_dataBasePath))
            {
                taskLogManager.AddTaskLog(taskLogData);
            }
            using (var taskStatusManager = new UmbrellaDataService.TaskStatusManager.TaskStatusManager(_dataBasePath))
            {
                var lastestScenarioState = taskLogData.Status == Common.Data.TaskLog.TaskStatus.Complete ?
                    Common.Data.TaskStatus.TaskStatusData.TaskStatus.Completed : Common.Data.TaskStatus.TaskStatusData.TaskStatus.Failed;
                UpdateTaskStatus(taskLogData.ActionTypeMainId, taskStatusManager, lastestScenarioState, taskLogData.ActionTypeSubId);
            }
        }

        /// <summary>
        /// Records a device task as cancelled: every device found for the parameter's ids is logged
        /// with UmbrellaAbort, the log gets Interrupt status, the scenario is stored as Canceled,
        /// and pipe clients are told. No task-status record is touched.
        /// </summary>
        private void TaskCancelDeInit(DeviceActionScenarioData scenario)
        {
            // finishedTime is taken once and used as StartedTime, so the log's start is the moment
            // of cancellation. FinishedTime is stamped separately further down.
            var instantConfiguration = JsonUtil.Deserialize<Common.Data.DeviceActionScenario.ActionParameter>(scenario.ActionParameter);
            var finishedTime = DateTimeOffset.Now;
            // Runs before the parameter is serialized, so the comment text reflects whatever this
            // call changes on the parameter.
            ModifyTaskLogFilePath(scenario, instantConfiguration);

            // IsRemoteTask is true when the scenario carries at least one Azure transaction id.
            // CommentText set here is replaced further down by the masked serialization.
            var taskLogData = new Common.Data.TaskLog.TaskLogData()
            {
                ActionTypeMainId = scenario.ActionTypeMainId,
                ActionTypeSubId = scenario.ActionTypeSubId,
                ApplicationId = scenario.ApplicationId,
                TargetDeviceNum = instantConfiguration.DeviceId.Count,
                CommentText = JsonUtil.Serialize(instantConfiguration),
                StartedTime = finishedTime,
                IsRemoteTask = scenario.AzureTransactionIdList.Any()
            };
            if (scenario.DeviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = (long)scenario.DeviceActionScenarioId;
            }
            
            var deviceIds = instantConfiguration.DeviceId;
            // TargetDeviceNum is counted from the requested ids, not the returned list. If five
            // ids yield four stored devices, the log shows 5 targets but only 4 DeviceResults.
            List<Common.Data.Device.DeviceData> devList;
            using (var deviceManager = new UmbrellaDataService.DeviceManager.DeviceManager(_dataBasePath))
            {
                devList = deviceManager.GetDeviceList(deviceIds);
            }
            // Each device's machine, firmware and network details are copied into the log so the
            // entry describes the device as stored at cancellation time.
            devList.ForEach(device => {
                var deviceResult = new Common.Data.TaskLog.DeviceResult()
                {
                    Result = Common.Data.Result.CallbackResult.UmbrellaAbort,
                    MachineInfo = new Common.Data.TaskLog.MachineInfo()
                    {
                        Contact = device.Contact,
                        FirmVersion = new Common.Data.TaskLog.FirmVersion
                        {
                            FirmVersionMain = device.MainFirmwareVersion,
                            FirmVersionSub = device.SubFirmwareVersion,
                        },
                        Location = device.Location,
                        ModelName = device.ModelName,
                        SerialNo = device.Serial,
                        MachineId = device.MachineId,
                        CommunicationType = device.CommunicationType
                    },
                    NetworkSettings = new Common.Data.TaskLog.NetworkSettings
                    {
                        MacAddress = device.MacAddress,
                        NodeName = device.NodeName,
                        IpAddress = device.Ip,
                    },
                };
                taskLogData.DeviceResults.Add(deviceResult);
            });
            taskLogData.TargetDeviceNum = instantConfiguration.DeviceId.Count;
            taskLogData.Status = Common.Data.TaskLog.TaskStatus.Interrupt;
            // A non-empty device password is replaced by asterisks before the parameter is
            // serialized again. The re-serialization overwrites the earlier CommentText, so the
            // stored comment carries the masked form.
            if (!string.IsNullOrEmpty(instantConfiguration.InstantTask.DevicePassword))
            {
                instantConfiguration.InstantTask.DevicePassword = "********";
            }
            taskLogData.CommentText = JsonUtil.Serialize(instantConfiguration);
            taskLogData.FinishedTime = DateTimeOffset.Now;

            // ロギング
            using (var taskLogManager = new UmbrellaDataService.TaskLogManager.TaskLogManager(_dataBasePath))
            {
                taskLogManager.AddTaskLog(taskLogData);
            }
            // The scenario is marked Canceled only after the log is written. The pipe command then
            // carries the scenario id; TaskDeInit passes null in that slot.
            scenario.Status = Common.Data.DeviceActionScenario.DeviceActionScenarioData.TaskStatus.Canceled;
            using (var deviceActionScenarioManager = new DataService.DeviceActionScenarioManager.DeviceActionScenarioManager(_dataBasePath))
            {
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }

            // ここでパイプに書き込む
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(taskLogData.DeviceActionScenarioId, taskLogData.ActionTypeMainId).ToJson());
        }

        /// <summary>
        /// Client-side counterpart of the device cancel. Targets come from ClientId, and each
        /// client returned by the data manager is logged with UmbrellaAbort under Interrupt status.
        /// It does no password masking, no log-path change and no IsRemoteTask flag.
        /// </summary>
        private void TaskCancelDeInitForClient(DeviceActionScenarioData scenario)
        {
            var instantConfiguration = JsonUtil.Deserialize<Common.Data.DeviceActionScenario.ActionParameter>(scenario.ActionParameter);
            var finishedTime = DateTimeOffset.Now;

            // CommentText starts as the raw ActionParameter string and is later replaced by
            // re-serializing the parsed parameter.
            var taskLogData = new Common.Data.TaskLog.TaskLogData()
            {
                ActionTypeMainId = scenario.ActionTypeMainId,
                ActionTypeSubId = scenario.ActionTypeSubId,
                ApplicationId = scenario.ApplicationId,
                TargetDeviceNum = instantConfiguration.ClientId.Count,
                CommentText = scenario.ActionParameter,
                StartedTime = finishedTime,
            };
            if (scenario.DeviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = (long)scenario.DeviceActionScenarioId;
            }

            var clientIds = instantConfiguration.ClientId;
            // The client manager stays open for the rest of the method. The log write, scenario
            // update and pipe write all happen inside its using block.
            using (var clientManager = new UmbrellaDataService.ClientDataManager.ClientDataManager(_dataBasePath))
            {
                clientManager.GetClientDataRange(clientIds).ForEach(client => {
                    var clientResult = new Common.Data.TaskLog.AzureClientResult()
                    {
                        Result = Common.Data.Result.CallbackResult.UmbrellaAbort,
                        ClientInfo = new Common.Data.TaskLog.ClientInfo()
                        {
                            ClientId = client.ClientPrimaryId,
                            ClientName = client.ClientName,
                            ProfileName = client.ProfileName,
                        },
                    };
                    taskLogData.ClientResults.Add(clientResult);
                });
                // As in the device cancel, the target count is the number of requested ids, not
                // the number of clients found.
                taskLogData.TargetDeviceNum = instantConfiguration.ClientId.Count;
                taskLogData.Status = Common.Data.TaskLog.TaskStatus.Interrupt;
                taskLogData.CommentText = JsonUtil.Serialize(instantConfiguration);
                taskLogData.FinishedTime = DateTimeOffset.Now;

                // ロギング
                using (var taskLogManager = new UmbrellaDataService.TaskLogManager.TaskLogManager(_dataBasePath))
                {
                    taskLogManager.AddTaskLog(taskLogData);
                }

                // The order matches the device cancel: log first, then the scenario stored as
                // Canceled, then the pipe notification with the scenario id.
                scenario.Status = Common.Data.DeviceActionScenario.DeviceActionScenarioData.TaskStatus.Canceled;
                using (var deviceActionScenarioManager = new DataService.DeviceActionScenarioManager.DeviceActionScenarioManager(_dataBasePath))
                {
                    deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
                }
                _servers.Write(
                    UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(taskLogData.DeviceActionScenarioId, taskLogData.ActionTypeMainId).ToJson());
            }
        }

        /// <summary>
        /// Records a task that ended by internal error. Unlike the other methods, it opens every
        /// manager on the dbPath argument instead of _dataBasePath. The log is stored as Failed,
        /// the task status as Failed and the scenario as Canceled.
        /// </summary>
        private void TaskInternalErrorDeInit(DeviceActionScenarioData scenario, string dbPath)
        {
            var instantConfiguration = JsonUtil.Deserialize<Common.Data.DeviceActionScenario.ActionParameter>(scenario.ActionParameter);
            var finishedTime = DateTimeOffset.Now;
            // As in the cancel path, the log-path change happens before the parameter is first
            // serialized.
            ModifyTaskLogFilePath(scenario, instantConfiguration);

            var taskLogData = new Common.Data.TaskLog.TaskLogData()
            {
                ActionTypeMainId = scenario.ActionTypeMainId,
                ActionTypeSubId = scenario.ActionTypeSubId,
                ApplicationId = scenario.ApplicationId,
                TargetDeviceNum = instantConfiguration.DeviceId.Count,
                CommentText = JsonUtil.Serialize(instantConfiguration),
                StartedTime = finishedTime,
                IsRemoteTask = scenario.AzureTransactionIdList.Any()
            };
            if (scenario.DeviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = (long)scenario.DeviceActionScenarioId;
            }

            var deviceIds = instantConfiguration.DeviceId;
            List<Common.Data.Device.DeviceData> devList;
            using (var deviceManager = new UmbrellaDataService.DeviceManager.DeviceManager(dbPath))
            {
                devList = deviceManager.GetDeviceList(deviceIds);
            }
            // Each device's result is the first interim entry for its MachineId that is not
            // Processing. Entries Processing then Success give Success; only Processing entries,
            // or none, give Unknown.
            devList.ForEach(device => {
                var result = scenario.InterimResults
                                     .Where(x => x.MachineId == device.MachineId && x.Result != Common.Data.Result.CallbackResult.Processing)
                                     .Select(y => y.Result);
                Common.Data.Result.CallbackResult resultStatus = result.Any() ? result.FirstOrDefault() : Common.Data.Result.CallbackResult.Unknown;
                var deviceResult = new Common.Data.TaskLog.DeviceResult()
                {
                    // 値設定
                    Result = resultStatus,
                    MachineInfo = new Common.Data.TaskLog.MachineInfo()
                    {
                        Contact = device.Contact,
                        FirmVersion = new Common.Data.TaskLog.FirmVersion
                        {
                            FirmVersionMain = device.MainFirmwareVersion,
                            FirmVersionSub = device.SubFirmwareVersion,
                        },
                        Location = device.Location,
                        ModelName = device.ModelName,
                        SerialNo = device.Serial,
                        MachineId = device.MachineId,
                        CommunicationType = device.CommunicationType
                    },
                    NetworkSettings = new Common.Data.TaskLog.NetworkSettings
                    {
                        MacAddress = device.MacAddress,
                        NodeName = device.NodeName,
                        IpAddress = device.Ip,
                    },
                };
                taskLogData.DeviceResults.Add(deviceResult);
            });
            taskLogData.TargetDeviceNum = instantConfiguration.DeviceId.Count;
            // An auto-configuration's log carries its result, which the task-log migration reads at every start.
            if (scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.AutoConfiguration)
            {
                // The profile is matched by the id nested in the parameter. Any null step in the
                // chain compares against null, so a missing id matches only a profile whose
                // ProfileId is itself null.
                var profile = _autoConfigurationProfileList.FirstOrDefault(x => x.ProfileId == instantConfiguration.InstantTask?.DeviceActionCommon?.AutoConfiguration?.AutoConfigurationProfile);
                // With no matching profile, an empty profile is passed instead of null, and
                // ProfileId and ProfileName keep whatever the log already held.
                MakeAutoConfigurationTaskLogData(taskLogData, profile ?? new Common.Data.AutoProvisioning.AutoConfigurationProfile(), devList);
                taskLogData.ProfileId = profile?.ProfileId ?? taskLogData.ProfileId;
                taskLogData.ProfileName = profile?.Name ?? taskLogData.ProfileName;
            }
            // Failed is set unconditionally, whatever the per-device results collected above say.
            taskLogData.Status = Common.Data.TaskLog.TaskStatus.Failed;
            // A non-empty device password is masked before the final serialization overwrites
            // CommentText.
            if (!string.IsNullOrEmpty(instantConfiguration.InstantTask.DevicePassword))
            {
                instantConfiguration.InstantTask.DevicePassword = "********";
            }
            taskLogData.CommentText = JsonUtil.Serialize(instantConfiguration);

            // ロギング
            using (var taskLogManager = new UmbrellaDataService.TaskLogManager.TaskLogManager(dbPath))
            {
                // FinishedTime is stamped inside the log manager's block, just before the write.
                taskLogData.FinishedTime = DateTimeOffset.Now;
                taskLogManager.AddTaskLog(taskLogData);
            }

            using (var taskStatusManager = new UmbrellaDataService.TaskStatusManager.TaskStatusManager(dbPath))
            {
                // The task status is set to Failed directly, not mapped from the log status as in
                // the other paths.
                UpdateTaskStatus(scenario.ActionTypeMainId, taskStatusManager,
                                Common.Data.TaskStatus.TaskStatusData.TaskStatus.Failed, scenario.ActionTypeSubId);
            }
            using (var deviceActionScenarioManager = new DataService.DeviceActionScenarioManager.DeviceActionScenarioManager(dbPath))
            {
                scenario.Status = Common.Data.DeviceActionScenario.DeviceActionScenarioData.TaskStatus.Canceled;
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }
            // The null-conditional write means no notification is sent when _servers is null,
            // without an exception.
            _servers?.Write(
                UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(taskLogData.DeviceActionScenarioId, taskLogData.ActionTypeMainId).ToJson());
        }

    }
}
