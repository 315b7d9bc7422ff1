/*
 * Finishes a task run: each TaskDeInit overload works out or receives the task log status, stores
 * the task log, marks the scenario finished where it has one, records Success or Fail for the
 * action type, and writes a "scenario has been finished" JSON command through _servers. The steps
 * run in that order in every overload that has them. Each data manager is created on _dataBasePath
 * and disposed right after its single write. The overloads differ in where the status comes from:
 * per-device callback results, one callback result, a value already on the log, or a
 * caller-supplied value.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.TaskLogManager;
using Umbrella.DataService.TaskStatusManager;
using Umbrella.PF.Control.ConnectionErrorDevice;

namespace Umbrella.BackgroundService
{
    #region 共通プロパティ定義
    public partial class BackgroundService
    {
        /// <summary>
        /// Used when a scenario produces one callback result per device. The results are sorted
        /// into errors and warnings by rules that depend on the action type and sub type. Those two
        /// lists decide the log status. Passwords in ap are masked before ap is stored as the log's
        /// CommentText.
        /// </summary>
        private void TaskDeInit(
            TaskLogData taskLogData,
            DeviceActionScenarioData scenario,
            List<DeviceData> deviceDataList,
            IReadOnlyCollection<UmbrellaCallbackResult> result, ActionParameter ap)
        {
            // Gets a fresh List copy of the read-only results.
            MakeTaskLogDataDeviceResults(taskLogData, deviceDataList, result.ToList());
            // The target count is the number of callback results, not deviceDataList.Count.
            taskLogData.TargetDeviceNum = result.Count;

            // Only whether these lists are empty is used below; their contents are never read
            // again.
            var errorResults = new List<UmbrellaCallbackResult>();
            var warningResults = new List<UmbrellaCallbackResult>();
            
            // In every branch, Success and ConnectMaxLessThan70 never count as errors. Each branch
            // only adds its own extra codes that are tolerated or downgraded to warnings.
            switch (scenario.ActionTypeMainId)
            {
                //機器管理
                case DeviceActionScenarioData.ActionType.StandardSetting:
                    // Standard setting also tolerates the IPv4 and IPv6 "unsupported" results. It
                    // has no warning case, so such a device leaves the status at OK.
                    result.ForEach(x =>
                    {
                        if (x.Result != CallbackResult.Success && 
                            x.Result != CallbackResult.StandardSettingIpV4Unsupported && 
                            x.Result != CallbackResult.StandardSettingIpV6Unsupported && 
                            x.Result != CallbackResult.ConnectMaxLessThan70)
                            errorResults.Add(x);
                    });
                    break;

                case DeviceActionScenarioData.ActionType.CommonButtonPressActivate:
                    // Uses the default error rule.
                    result.ForEach(x =>
                    {
                        if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70)
                            errorResults.Add(x);
                    });
                    // One CloudConnectionResult is built per callback result, whatever its
                    // outcome. The remote panel command is written before the finished command
                    // sent at the end.
                    var rs = new List<CloudConnectionResult>();
                    result.ForEach(x =>
                    {
                        rs.Add(new CloudConnectionResult(x));
                    });
                    _servers.Write(UmbrellaCommand.CreateRemotePanelCommand(rs).ToJson());
                    break;

                //コマンド送信
                case DeviceActionScenarioData.ActionType.DeviceCommand:
                    // Only the connection-setting-change sub type turns
                    // TeeSecuredExternalApplication into a warning. Every other DeviceCommand sub
                    // type counts that code as an error.
                    if (scenario.ActionTypeSubId == (int)DeviceActionScenarioData.DeviceCommandSubActionType.ConnectSettingChange)
                    {
                        result.ForEach(x =>
                        {
                            if (x.Result == CallbackResult.TeeSecuredExternalApplication)
                                warningResults.Add(x);
                            else if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70)
                                errorResults.Add(x);
                        });
                    }
                    else
                    {
                        result.ForEach(x =>
                        {
                            if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70)
                                errorResults.Add(x);
                        });
                    }
                    break;

                case DeviceActionScenarioData.ActionType.OnlineRegistration:
                    // TransferInProcessOtherUsers becomes a warning, not an error.
                    result.ForEach(x =>
                    {
                        if (x.Result == CallbackResult.TransferInProcessOtherUsers)
                            warningResults.Add(x);
                        else if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70)
                            errorResults.Add(x);
                    });

                    // Only the password is checked for emptiness; a null Proxy skips the masking.
                    // Masking happens before ap is serialized into CommentText, so the real proxy
                    // password does not end up in the stored log.
                    if (ap.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy != null && !string.IsNullOrEmpty(ap.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy.Password))
                    {
                        ap.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy.Password = "********";
                    }
                    break;

                case DeviceActionScenarioData.ActionType.Download:
                    switch (scenario.ActionTypeSubId)
                    {
                        //Download only
                        //Download and Install
                        //Erase, Download and Install
                        case (int)DeviceActionScenarioData.DownloadSubActionType.DownloadOnly:
                        // All three listed download sub types share one rule: the four "Succeeded
                        // ... UnsupportedModel" codes are warnings.
                        case (int)DeviceActionScenarioData.DownloadSubActionType.DownloadAndInstall:
                        case (int)DeviceActionScenarioData.DownloadSubActionType.EraseDownloadAndInstall:
                            result.ForEach(x =>
                            {
                                if (x.Result == CallbackResult.SucceededFromDownloadUnsupportedModel ||
                                    x.Result == CallbackResult.SucceededFromInstallUnsupportedModel ||
                                    x.Result == CallbackResult.SucceededFromEraseUnsupportedModel ||
                                    x.Result == CallbackResult.SucceededFromCopyIdCardUnsupportedModel)
                                    warningResults.Add(x);
                                else if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70)
                                    errorResults.Add(x);
                            });
                            break;

                        // Other Download sub types have no warnings. DeleteFileIsNotDelete is
                        // tolerated like Success.
                        default:
                            result.ForEach(x =>
                            {
                                if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70 && x.Result != CallbackResult.DeleteFileIsNotDelete)
                                    errorResults.Add(x);
                            });
                            break;
                    }
                    break;

                case DeviceActionScenarioData.ActionType.Dsr:
                    switch (scenario.ActionTypeSubId)
                    {
                        //ドキュメントサービス
                        case (int)DeviceActionScenarioData.DsrSubActionType.DownloadForMobile:
                        // Both mobile download sub types treat DeletionOfFilesIneligibleExists as
                        // a warning.
                        case (int)DeviceActionScenarioData.DsrSubActionType.DownloadForMobileAndPrint:
                            result.ForEach(x =>
                            {
                                if (x.Result == CallbackResult.DeletionOfFilesIneligibleExists)
                                    warningResults.Add(x);
                                else if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70)
                                    errorResults.Add(x);
                            });
                            break;

                        // Any other Dsr sub type uses the default error rule.
                        default:
                            result.ForEach(x =>
                            {
                                if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70)
                                    errorResults.Add(x);
                            });
                            break;
                    }
                    break;

                default:
                    // Action types not listed above use the default error rule.
                    result.ForEach(x =>
                    {
                        if (x.Result != CallbackResult.Success && x.Result != CallbackResult.ConnectMaxLessThan70)
                            errorResults.Add(x);
                    });
                    break;
            }

            // Precedence is Cancel, then Error, then Warning, then OK. For example, a run with one
            // error result and one warning result that was not cancelled is stored as Error. A
            // cancelled run is stored as Cancel even if every device succeeded.
            if (scenario.CancellationTokenSource.IsCancellationRequested)
            {
                taskLogData.Status = Umbrella.Common.Data.TaskLog.TaskStatus.Cancel;
            }
            else if (errorResults.Any())
            {
                taskLogData.Status = Umbrella.Common.Data.TaskLog.TaskStatus.Error;
            }
            else if (warningResults.Any())
            {
                taskLogData.Status = Common.Data.TaskLog.TaskStatus.Warning;
            } 
            else
            {
                taskLogData.Status = Umbrella.Common.Data.TaskLog.TaskStatus.OK;
            }

            // The device password is replaced by the mask only when it is non-empty, again before
            // ap is serialized.
            if (!string.IsNullOrEmpty(ap.InstantTask.DevicePassword))
            {
                ap.InstantTask.DevicePassword = "********";
            }
            // Called after masking and before serialization, so anything it changes in ap is
            // included in CommentText.
            ModifyTaskLogFilePath(scenario, ap);

            // The whole action parameter set, with masked passwords, becomes the log's comment
            // text.
            taskLogData.CommentText = JsonUtil.Serialize(ap);

            using (var taskLogManager = new TaskLogManager(_dataBasePath))
            {
                // The finish time is taken right before the log is inserted.
                taskLogData.FinishedTime = DateTimeOffset.Now;
                taskLogManager.AddTaskLog(taskLogData);
            }
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(_dataBasePath))
            {
                // The scenario is marked Finish whatever the outcome, including cancellation.
                scenario.Status = DeviceActionScenarioData.TaskStatus.Finish;
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }

            // A cancelled run leaves the task status record untouched. Otherwise only OK maps to
            // Success; Warning and Error both map to Fail.
            if (taskLogData.Status != Common.Data.TaskLog.TaskStatus.Cancel)
            {
                using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
                {
                    UpdateTaskStatus(scenario.ActionTypeMainId,
                        taskStatusManager,
                        taskLogData.Status == Common.Data.TaskLog.TaskStatus.OK
                            ? TaskStatusData.TaskStatus.Success
                            : TaskStatusData.TaskStatus.Fail, scenario.ActionTypeSubId);
                }
            }
            // Sent in every case, including cancellation. The command carries the scenario id and
            // both the main and sub type taken from the log.
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommandWithSubType(taskLogData.DeviceActionScenarioId, taskLogData.ActionTypeMainId, taskLogData.ActionTypeSubId).ToJson());
        }

        /// <summary>
        /// Ends a connection-error-device run. The whole run's status comes from its single result,
        /// and no scenario record is updated.
        /// </summary>
        private void TaskDeInit(
            TaskLogData taskLogData,
            ConnectionErrorDeviceResult connectionErrorDeviceResult,
            List<DeviceData> errorDeviceList)
        {
            // Any result other than Success makes the log Error.
            taskLogData.Status = connectionErrorDeviceResult.Result == CallbackResult.Success ? Umbrella.Common.Data.TaskLog.TaskStatus.OK : Common.Data.TaskLog.TaskStatus.Error;
            // The target count is the number of devices in the error list.
            taskLogData.TargetDeviceNum = errorDeviceList.Count;

            using (var taskLogManager = new TaskLogManager(_dataBasePath))
            {
                taskLogData.FinishedTime = DateTimeOffset.Now;
                taskLogManager.AddTaskLog(taskLogData);
            }
            using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
            {
                // The status is always recorded under CyclicSendB, whatever ActionTypeMainId the
                // log carries, using the log's sub type.
                UpdateTaskStatus(DeviceActionScenarioData.ActionType.CyclicSendB,
                    taskStatusManager,
                    taskLogData.Status == Common.Data.TaskLog.TaskStatus.OK
                        ? TaskStatusData.TaskStatus.Success
                        : TaskStatusData.TaskStatus.Fail, taskLogData.ActionTypeSubId);
            }

            // The finish notice carries no sub type.
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(taskLogData.DeviceActionScenarioId, taskLogData.ActionTypeMainId).ToJson());
        }

        /// <summary>
        /// Ends a run whose result is a single callback result plus a list of names.
        /// </summary>
        private void TaskDeInit(
            TaskLogData taskLogData,
            DeviceActionScenarioData scenario,
            List<string> discoveryAutomationNameList,
            CallbackResult callbackResult)
        {
            taskLogData.Status = callbackResult == CallbackResult.Success ? Common.Data.TaskLog.TaskStatus.OK : Umbrella.Common.Data.TaskLog.TaskStatus.Error;
            if (taskLogData.Status == Common.Data.TaskLog.TaskStatus.Error)
            {
                // The failing code is stored as the status detail only on error; on success
                // StatusDetail keeps whatever the caller set.
                taskLogData.StatusDetail = callbackResult;
            }
            // The name list is stored as JSON in the comment text. An empty list is stored as an
            // empty JSON array.
            taskLogData.CommentText = JsonUtil.Serialize(discoveryAutomationNameList);

            using (var taskLogManager = new TaskLogManager(_dataBasePath))
            {
                taskLogData.FinishedTime = DateTimeOffset.Now;
                taskLogManager.AddTaskLog(taskLogData);
            }

            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(_dataBasePath))
            {
                scenario.Status = DeviceActionScenarioData.TaskStatus.Finish;
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }

            using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
            {
                UpdateTaskStatus(scenario.ActionTypeMainId,
                    taskStatusManager,
                    taskLogData.Status == Common.Data.TaskLog.TaskStatus.OK
                        ? TaskStatusData.TaskStatus.Success
                        : TaskStatusData.TaskStatus.Fail, scenario.ActionTypeSubId);
            }

            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(taskLogData.DeviceActionScenarioId, taskLogData.ActionTypeMainId).ToJson());
        }

        /// <summary>
        /// Relies on the caller having set taskLogData.Status already; this overload computes no
        /// status.
        /// </summary>
        private void TaskDeInit(
            TaskLogData taskLogData,
            DeviceActionScenarioData scenario,
            int addDeviceNum = 0)
        {
            using (var taskLogManager = new TaskLogManager(_dataBasePath))
            {
                taskLogData.FinishedTime = DateTimeOffset.Now;
                taskLogManager.AddTaskLog(taskLogData);
            }
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(_dataBasePath))
            {
                scenario.Status = DeviceActionScenarioData.TaskStatus.Finish;
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }

            using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
            {
                // Only a pre-set OK gives Success; any other status, including Cancel or Warning,
                // is recorded as Fail.
                UpdateTaskStatus(scenario.ActionTypeMainId,
                    taskStatusManager,
                    taskLogData.Status == Common.Data.TaskLog.TaskStatus.OK
                        ? TaskStatusData.TaskStatus.Success
                        : TaskStatusData.TaskStatus.Fail, scenario.ActionTypeSubId);
            }

            // addDeviceNum is passed through in the finished command; it is 0 when the caller
            // omits it.
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(taskLogData.DeviceActionScenarioId,
                taskLogData.ActionTypeMainId, addDeviceNum).ToJson());
        }

        /// <summary>
        /// Same flow as the name-list overload, but it does not write CommentText.
        /// </summary>
        private void TaskDeInit(
            TaskLogData taskLogData,
            DeviceActionScenarioData scenario,
            CallbackResult callbackResult)
        {
            // Any code other than Success makes the log Error, and that code is kept as the status
            // detail.
            taskLogData.Status = callbackResult == CallbackResult.Success ? Common.Data.TaskLog.TaskStatus.OK : Umbrella.Common.Data.TaskLog.TaskStatus.Error;
            if (taskLogData.Status == Common.Data.TaskLog.TaskStatus.Error)
            {
                taskLogData.StatusDetail = callbackResult;
            }

            using (var taskLogManager = new TaskLogManager(_dataBasePath))
            {
                taskLogData.FinishedTime = DateTimeOffset.Now;
                taskLogManager.AddTaskLog(taskLogData);
            }

            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(_dataBasePath))
            {
                scenario.Status = DeviceActionScenarioData.TaskStatus.Finish;
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }

            using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
            {
                UpdateTaskStatus(scenario.ActionTypeMainId,
                    taskStatusManager,
                    taskLogData.Status == Umbrella.Common.Data.TaskLog.TaskStatus.OK
                        ? TaskStatusData.TaskStatus.Success
                        : TaskStatusData.TaskStatus.Fail, scenario.ActionTypeSubId);
            }

            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(taskLogData.DeviceActionScenarioId, taskLogData.ActionTypeMainId).ToJson());
        }

        /// <summary>
        /// Builds a new ExecHistory log from caller values instead of taking an existing one. No
        /// scenario record is updated.
        /// </summary>
        private void TaskDeInit(DeviceActionScenarioData.ActionType action,
            DeviceActionScenarioData.ApplicationType application,
            string profileName,
            string profileId,
            DateTimeOffset startTime,
            int deviceCount,
            Common.Data.TaskLog.TaskStatus result,
            long? deviceActionScenarioId = null)
        {
            // FinishedTime is set here, when the log is built, and the caller's startTime becomes
            // StartedTime. ActionTypeSubId is not assigned, so it keeps the TaskLogData default.
            var taskLogData = new TaskLogData
            {
                ActionTypeMainId = action,
                ApplicationId = application,
                TargetDeviceNum = deviceCount,
                StartedTime = startTime,
                Status = result,
                FinishedTime = DateTimeOffset.Now,
                ProfileId = profileId,
                ProfileName = profileName,
                TaskType = Common.Data.TaskLog.TaskType.ExecHistory
            };
            // With no scenario id given, DeviceActionScenarioId keeps the TaskLogData default.
            if (deviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = (long)deviceActionScenarioId;
            }
            using (var taskLogManager = new TaskLogManager(_dataBasePath))
            {
                taskLogManager.AddTaskLog(taskLogData);
            }

            using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
            {
                // The log's unset sub type is passed through to UpdateTaskStatus.
                UpdateTaskStatus(taskLogData.ActionTypeMainId,
                    taskStatusManager,
                    taskLogData.Status == Common.Data.TaskLog.TaskStatus.OK
                        ? TaskStatusData.TaskStatus.Success
                        : TaskStatusData.TaskStatus.Fail, taskLogData.ActionTypeSubId);
            }
            // The notice is sent with a null scenario id even when deviceActionScenarioId was
            // supplied.
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, taskLogData.ActionTypeMainId).ToJson());
        }
        /// <summary>
        /// Same as the previous overload, but it also records actionSub on the log. The sub type
        /// goes into both the task status update and the notice.
        /// </summary>
        private void TaskDeInit(DeviceActionScenarioData.ActionType action,
            int actionSub,
            DeviceActionScenarioData.ApplicationType application,
            string profileName,
            string profileId,
            DateTimeOffset startTime,
            int deviceCount,
            Common.Data.TaskLog.TaskStatus result,
            long? deviceActionScenarioId = null)
        {
            var taskLogData = new TaskLogData
            {
                ActionTypeMainId = action,
                ApplicationId = application,
                ActionTypeSubId = actionSub,
                TargetDeviceNum = deviceCount,
                StartedTime = startTime,
                Status = result,
                FinishedTime = DateTimeOffset.Now,
                ProfileId = profileId,
                ProfileName = profileName,
                TaskType = Common.Data.TaskLog.TaskType.ExecHistory
            };
            // The nullable id is copied to the log only when it is present.
            if (deviceActionScenarioId != null)
            {
                taskLogData.DeviceActionScenarioId = (long)deviceActionScenarioId;
            }
            using (var taskLogManager = new TaskLogManager(_dataBasePath))
            {
                taskLogManager.AddTaskLog(taskLogData);
            }

            using (var taskStatusManager = new TaskStatusManager(_dataBasePath))
            {
                UpdateTaskStatus(taskLogData.ActionTypeMainId,
                    taskStatusManager,
                    taskLogData.Status == Common.Data.TaskLog.TaskStatus.OK
                        ? TaskStatusData.TaskStatus.Success
                        : TaskStatusData.TaskStatus.Fail, taskLogData.ActionTypeSubId);
            }
            // This notice also uses a null scenario id, but it is the sub-type form of the command
            // and carries actionSub.
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommandWithSubType(null, taskLogData.ActionTypeMainId, actionSub).ToJson());
        }
    }
    #endregion
}
