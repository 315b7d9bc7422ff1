/*
 * Serves as the one shared relay between the platform layer and the view models: it receives each
 * incoming UmbrellaCommand and republishes it as a value on one of many Rx subjects. The private
 * constructor registers CallbackAction as the platform callback, so creating the static instance
 * is what wires commands into this class. CallbackAction dispatches on the command type and then
 * on the action type. Some branches first query the platform for the device list, task logs or
 * scenarios, and treat a null reply as fatal by showing an error dialog and exiting. Data-update
 * and task-status notices both finish in UpdateTaskStatus, which publishes on
 * TaskStatusChangedSubject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Bralenix.Models;
using Bralenix.Services;
using Livet;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Util.Azure;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.Models {
  /// <summary>
  /// Subscribers listen on the public subjects; a plain Subject keeps no past values, so a
  /// subscriber only sees values pushed after it subscribes.
  /// </summary>
  public class DbModule : ViewModel {

    public Subject<Tuple<string, DeviceStatus>> StatusChangedSubject { get; } = new Subject<Tuple<string, DeviceStatus>>();
    public Subject<ReadOnlyCollection<Umbrella.Common.Data.Device.DeviceData>> UpdateDeviceListSubject { get; } = new Subject<ReadOnlyCollection<Umbrella.Common.Data.Device.DeviceData>>();
    public Subject<bool> UpdateClientListSubject { get; } = new Subject<bool>();
    public Subject<(CallbackResult callbackResult, bool isRestore)> UpdateApplicationSettingObservable { get; } = new Subject<(CallbackResult callbackResult, bool isRestore)>();
    /// <summary>
    /// Receives true on every ActionStart and false on every ActionFinish, whatever the action
    /// type, after the matching per-action subject (if any) below has been pushed.
    /// </summary>
    public Subject<bool> CanWriteSubject = new Subject<bool>();
    /// <summary>
    /// Carries the action type with the flag, so a subscriber can tell which read has started or
    /// finished.
    /// </summary>
    public Subject<(bool isEnabled, DeviceActionScenarioData.ActionType actionType)> CanReadSubject = new Subject<(bool, DeviceActionScenarioData.ActionType)>();
    public Subject<bool> CanWriteDeviceListSubject = new Subject<bool>();
    public Subject<bool> CanWriteErrorDeviceListSubject = new Subject<bool>();
    public Subject<bool> CanImportDiscoveryActionSubject = new Subject<bool>();
    public Subject<bool> CanExportDiscoveryActionSubject = new Subject<bool>();
    public Subject<bool> CanImportApplicationDataSubject = new Subject<bool>();
    public Subject<bool> CanExportApplicationDataSubject = new Subject<bool>();
    public Subject<bool> CanWriteDeviceLogSubject = new Subject<bool>();
    public Subject<List<DeviceActionScenarioData.ActionType>> FilePathPermissionCheckSubject = new Subject<List<DeviceActionScenarioData.ActionType>>();
    public Subject<bool> IsRemoveOldFlowFromAutoConfigProfileSubject = new Subject<bool>();

    public Subject<bool> UpdateTaskStatusSubject { get; } = new Subject<bool>();
    /// <summary>
    /// Notify that AzureTable URL has been checked
    /// </summary>
    public Subject<(AzureCommon.AccessCheckResult result, string url)> CheckTableUrlSubject { get; set; } = new Subject<(AzureCommon.AccessCheckResult result, string url)>();
    /// <summary>
    /// Notify that AzureBlob URL has been checked
    /// </summary>
    public Subject<(AzureCommon.AccessCheckResult result, string url)> CheckBlobUrlSubject { get; set; } = new Subject<(AzureCommon.AccessCheckResult result, string url)>();
    public Subject<bool> UpdateAzureSettingAndTemplateSubject { get; } = new Subject<bool>();
    public Subject<bool> UpdateTableClientHasBeenFinishedSubject { get; } = new Subject<bool>();
    public Subject<bool> UpdateTableDeviceRegistrationResultSubject { get; } = new Subject<bool>();
    /// <summary>
    /// Keyed by the first comma-separated field of each progress entry in a BradminListProgressSend
    /// command.
    /// </summary>
    public Subject<Dictionary<string, (bool sendResult, Umbrella.Common.Data.Device.RegisterStatus status)>> UpdateTableDeviceProgressSubject { get; set; } = new Subject<Dictionary<string, (bool sendResult, Umbrella.Common.Data.Device.RegisterStatus status)>>();
    public Subject<bool> UpdateTableDeviceImageResultSubject { get; } = new Subject<bool>();
    public Subject<bool> NotifyAzureConnectedSubject { get; set; } = new Subject<bool>();
    public Subject<BradminTableEntity> GetTableAzureSettingsSubject { get; set; } = new Subject<BradminTableEntity>();
    public Subject<bool> DeleteTableDateResultSubject { get; } = new Subject<bool>();
    public Subject<Umbrella.Common.Deployment.ValidateDeploymentProfileResult> ValidateDeploymentProfileResultSubject { get; set; } = new Subject<Umbrella.Common.Deployment.ValidateDeploymentProfileResult>();
    public Subject<(bool isTaskLogListExportCompleted, string errorMessage)> TaskLogExportSubject { get; set; } = new Subject<(bool isTaskLogListExportCompleted, string errorMessage)>();
    public Subject<(UmbrellaCommand command, DeviceActionScenarioData.TaskStatus status)> TaskStatusChangedSubject { get; } = new Subject<(UmbrellaCommand command, DeviceActionScenarioData.TaskStatus status)>();
    /// <summary>
    /// Receives either a one-element list built from a single machine's result or the whole interim
    /// result list, depending on the notice type.
    /// </summary>
    public Subject<(long? scenarioId, List<UmbrellaCallbackResult> results)> UpdateTaskDetailSubject = new Subject<(long? scenarioId, List<UmbrellaCallbackResult> results)>();
    /// <summary>
    /// Notify CloudConnection result
    /// </summary>
    public Subject<List<CloudConnectionResult>> RemotePanelSubject = new Subject<List<CloudConnectionResult>>();

    public Subject<List<DeviceActionScenarioData>> UpdateScenarioListSubject { get; } = new Subject<List<DeviceActionScenarioData>>();

    public Subject<(CallbackResult callbackResult, DeviceActionScenarioData.ActionType actionType)> BackupRestoreResultSubject = new Subject<(CallbackResult callbackResult, DeviceActionScenarioData.ActionType actionType)>();

    public Subject<(CallbackResult callbackResult, int importNotReflectedNumber)> DiscoveryAutomationExportImportSubject = new Subject<(CallbackResult callbackResult, int importNotReflectedNumber)>();
    
    /// <summary>
    /// Field initializers run before the constructor body, so this reference is already set when
    /// the constructor registers the callback on it.
    /// </summary>
    private readonly PlatformAccess _pfAccess = PlatformAccess.Instance;

    /// <summary>
    /// Assigning the property stores CallbackAction as the command callback, replacing any delegate
    /// held there before.
    /// </summary>
    private DbModule() {
      _pfAccess.CallbackActionCommand = CallbackAction;
    }

    /// <summary>
    /// Get Module instance
    /// </summary>
    public static DbModule GetModule() {
      // Returns the same instance as Current.
      return DateBaseModule;
    }

    /// <summary>
    /// The static initializer runs the first time the class is used, so the platform callback is
    /// registered on first access to GetModule or Current.
    /// </summary>
    private static readonly DbModule DateBaseModule = new DbModule();

    public static DbModule Current {
      get { return DateBaseModule; }
    }

    public void GetAllDeviceList() {
      // Fire-and-forget: the caller returns at once and the list arrives later through
      // UpdateDeviceListSubject. It may arrive on a thread-pool thread, so subscribers should not
      // assume they run on the UI thread.
      Task.Run(async () => { await ReturnDeviceList().ConfigureAwait(false); }).ConfigureAwait(false);
    }

    /// <summary>
    /// DeviceListUpdateNotice request command received processing
    /// </summary>
    private async Task ReturnDeviceList() {
      var deviceList = await _pfAccess.GetDeviceAsync().ConfigureAwait(true);
      // A null list means the fetch failed; the error dialog and exit replace publishing. An empty
      // list is still published.
      if (deviceList == null) {
        await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
        return;
      }
      // Wrapping in ReadOnlyCollection stops subscribers from changing the list through the value
      // they receive.
      UpdateDeviceListSubject.OnNext(new ReadOnlyCollection<Umbrella.Common.Data.Device.DeviceData>(deviceList));
    }

    /// <summary>
    /// A null command makes command?.Type null, which matches no case, so nothing is published.
    /// Unlisted command types are also ignored.
    /// </summary>
    public async Task CallbackAction(UmbrellaCommand command) {
      switch (command?.Type) {
        case CommandType.DataUpdateNotice:
          // Action types with no case here publish nothing themselves but still reach
          // UpdateTaskStatus below.
          switch (command.ActionType) {
            case DeviceActionScenarioData.ActionType.Discovery:
            case DeviceActionScenarioData.ActionType.SpecifyAddressDiscovery:
            case DeviceActionScenarioData.ActionType.Register:
            case DeviceActionScenarioData.ActionType.CloudConnection:
            case DeviceActionScenarioData.ActionType.RemotePanel:
            case DeviceActionScenarioData.ActionType.AddDeviceRemote:
          // Register only refreshes the list when its sub-action is DeviceList; the other five
          // action types always refresh.
          if (command.ActionType != DeviceActionScenarioData.ActionType.Register || command.ActionSubType == (int?) SubActionType.DeviceList) {
                  var deviceList = await _pfAccess.GetDeviceAsync().ConfigureAwait(true);
                  if (deviceList == null) {
                    await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                    return;
                  }
                  UpdateDeviceListSubject.OnNext(new ReadOnlyCollection<Umbrella.Common.Data.Device.DeviceData>(deviceList));
                  // Only these two types also signal an Azure connection, and only after the new
                  // device list has been pushed, so subscribers see the updated list first.
                  if (command.ActionType == DeviceActionScenarioData.ActionType.CloudConnection || command.ActionType == DeviceActionScenarioData.ActionType.RemotePanel) {
                    NotifyAzureConnectedSubject.OnNext(true);
                  }
                }
          break;

            case DeviceActionScenarioData.ActionType.ChangeClientList:
            case DeviceActionScenarioData.ActionType.ClientRefresh:
              UpdateClientListSubject.OnNext(true);
              break;

            case DeviceActionScenarioData.ActionType.ApplicationExport:
            case DeviceActionScenarioData.ActionType.ApplicationImport:
              {
                var taskLogList = await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync().ConfigureAwait(true);
                if (taskLogList == null) {
                  await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                  return;
                }
                // The first task log whose scenario id matches the command is used; if none
                // matches, no result is published, but UpdateTaskStatus still runs.
                var log = taskLogList.FirstOrDefault(x => x.DeviceActionScenarioId == command.ScenarioId);
                if (log != null) {
                  if (command.ActionType == DeviceActionScenarioData.ActionType.ApplicationImport) {
                    // An import also sends the status detail to the application-setting subject
                    // with isRestore true, before the backup/restore result; CallbackNotice pushes
                    // the same subject with false.
                    UpdateApplicationSettingObservable.OnNext((log.StatusDetail, true));
                  }
                  BackupRestoreResultSubject.OnNext((log.StatusDetail, command.ActionType));
                }

                break;
              }
          }

          // Each DataUpdateNotice ends here unless a platform fetch returned null and the method
          // returned early.
          await UpdateTaskStatus(command).ConfigureAwait(true);
          break;

        case CommandType.TaskStatusUpdateNotice:
          await UpdateTaskStatus(command).ConfigureAwait(true);
          break;

        case CommandType.TaskDetailUpdateNotice: {
            // A single detail is wrapped in a one-element list so subscribers get the same shape
            // as from TaskDetailUpdateListNotice.
            var results = new List<UmbrellaCallbackResult>() {
                new UmbrellaCallbackResult(){
                  MachineId=command.MachineId,
                  Result=command.Result
                }
              };
            UpdateTaskDetailSubject.OnNext((command.ScenarioId, results));
          }
          break;

        case CommandType.TaskDetailUpdateListNotice:
          UpdateTaskDetailSubject.OnNext((command.ScenarioId, command.InterimResults));
          break;

        case CommandType.CloudConnectionResult:
          RemotePanelSubject.OnNext(command.CloudConnectionResults);
          break;

        case CommandType.TaskScenarioListUpdateNotice:
          UpdateTaskStatusSubject.OnNext(true);
          break;

        case CommandType.CallbackNotice:
          UpdateApplicationSettingObservable.OnNext((command.Result, false));
          break;

        case CommandType.ActionStart:
          switch (command.ActionType) {
            case DeviceActionScenarioData.ActionType.ChangeDeviceList:
              CanWriteDeviceListSubject.OnNext(true);
              break;
            case DeviceActionScenarioData.ActionType.ErrorDeviceListClear:
              CanWriteErrorDeviceListSubject.OnNext(true);
              break;
            case DeviceActionScenarioData.ActionType.ApplicationExport:
              CanExportApplicationDataSubject.OnNext(true);
              break;
            case DeviceActionScenarioData.ActionType.LogClear:
              CanWriteDeviceLogSubject.OnNext(true);
              break;
          }
          // Sent after the per-action subject above, for every ActionStart, including action types
          // with no case in the inner switch.
          CanWriteSubject.OnNext(true);
          break;

        case CommandType.ActionFinish:
          switch (command.ActionType) {
            case DeviceActionScenarioData.ActionType.ChangeDeviceList:
              CanWriteDeviceListSubject.OnNext(false);
              break;
            case DeviceActionScenarioData.ActionType.ErrorDeviceListClear:
              CanWriteErrorDeviceListSubject.OnNext(false);
              break;
            case DeviceActionScenarioData.ActionType.ApplicationExport:
              CanExportApplicationDataSubject.OnNext(false);
              break;
            case DeviceActionScenarioData.ActionType.LogClear:
              CanWriteDeviceLogSubject.OnNext(false);
              break;
          }
          // Mirrors ActionStart: the per-action flag is cleared first, then the general write
          // flag.
          CanWriteSubject.OnNext(false);
          break;

        case CommandType.ActionReadStart:
          if (command.ActionType == DeviceActionScenarioData.ActionType.ApplicationImport) {
            CanImportApplicationDataSubject.OnNext(true);
          }
          // Every read start is reported here; only ApplicationImport also raises its own flag
          // first.
          CanReadSubject.OnNext((true, command.ActionType));
          break;

        case CommandType.ActionReadFinish:
          if (command.ActionType == DeviceActionScenarioData.ActionType.ApplicationImport) {
            CanImportApplicationDataSubject.OnNext(false);
          }
          CanReadSubject.OnNext((false, command.ActionType));
          break;

        case CommandType.TaskScenarioListReloadNotice: {

            // Reloads the full scenario list from the platform rather than using data carried by
            // the command.
            var taskScenarios = await PlatformAccess.Instance.GetDeviceActionScenarioAsync().ConfigureAwait(true);
            if (taskScenarios == null) {
              await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
              return;
            }
            // A scenario is kept unless its parameter's ClientTaskDisplay equals NotDisplay. If
            // the parameter, InstantTask or ClientTaskDisplay comes back null, the ?. chain gives
            // null, null != NotDisplay is true, and the scenario is kept.
            var scenarios = taskScenarios.Where(
              x => JsonUtil.Deserialize<ActionParameter>(x.ActionParameter)?.InstantTask?.ClientTaskDisplay != (int)ActionParameter.TaskInfo.ClientTaskDisplayType.NotDisplay).ToList();
            // When every scenario is hidden, or none exist, nothing is published and subscribers
            // keep their previous list.
            if (!scenarios.Any())
              return;
            UpdateScenarioListSubject.OnNext(scenarios);
            break;
          }

        //Azure settings
        case CommandType.AzureTableAccessCheck:
          // The parameter string is a JSON-serialized (result, url) tuple and is passed on
          // unchanged.
          var checkResultTable = JsonUtil.DeserializeStruct<(AzureCommon.AccessCheckResult, string)>(command.ExtendAzureParam.ActionParamString);
          CheckTableUrlSubject.OnNext(checkResultTable);
          break;

        case CommandType.AzureBlobAccessCheck:
          var checkResultBlob = JsonUtil.DeserializeStruct<(AzureCommon.AccessCheckResult, string)>(command.ExtendAzureParam.ActionParamString);
          CheckBlobUrlSubject.OnNext(checkResultBlob);
          break;

        case CommandType.GetTableAzureSettings:
          // Holds the deserialized settings entity, not a success flag, and it is pushed as is.
          var isSettingSuccess = JsonUtil.Deserialize<BradminTableEntity>(command.ExtendAzureParam.ActionParamString);
          GetTableAzureSettingsSubject.OnNext(isSettingSuccess);
          break;

        case CommandType.CloseSettingWindow:
          var isSettingSaved = JsonUtil.DeserializeStruct<bool>(command.ExtendAzureParam.ActionParamString);
          UpdateAzureSettingAndTemplateSubject.OnNext(isSettingSaved);
          break;

        // Completing the table client update and closing the client window both report that the
        // update has finished.
        case CommandType.UpdateTableClientComplete:
        case CommandType.CloseClientWindow:
          UpdateTableClientHasBeenFinishedSubject.OnNext(true);
          break;

        case CommandType.GetDeviceImage:
          UpdateTableDeviceImageResultSubject.OnNext(true);
          break;

        case CommandType.RegisterBradminList:
          UpdateTableDeviceRegistrationResultSubject.OnNext(true);
          break;

        case CommandType.BradminListProgressSend:
          // Each entry is "key,bool,status": "dev1,True,S" adds key "dev1" with (true, S), where S
          // must be a RegisterStatus member name or number. A duplicate key, fewer than three
          // fields, or an unparsable bool or status throws, and then nothing is published.
          var progressResult = new Dictionary<string, (bool sendResult, Umbrella.Common.Data.Device.RegisterStatus status)>();
          command.ExtendAzureParam.ActionParamList.ForEach(
            p => {
              var tmpVal = p.Split(',');
              progressResult.Add(tmpVal[0], (Convert.ToBoolean(tmpVal[1]), (Umbrella.Common.Data.Device.RegisterStatus) Enum.Parse(
              typeof(Umbrella.Common.Data.Device.RegisterStatus), tmpVal[2])));
            });
          UpdateTableDeviceProgressSubject.OnNext(progressResult);
          break;

        case CommandType.DeleteAzureTableProfileData:
          // The string must be "True" or "False" (case-insensitive); a null string converts to
          // false.
          DeleteTableDateResultSubject.OnNext(Convert.ToBoolean(command.ExtendAzureParam.ActionParamString));
          break;
        case CommandType.ValidateProfile:
          ValidateDeploymentProfileResultSubject.OnNext(command.ValidateDeploymentProfileResult);
          break;
        case CommandType.TaskLogExportNotice:
          TaskLogExportSubject.OnNext((command.TaskLogListCsvResult, command.TaskLogExportError));
          break;
        case CommandType.FilePathPermissionCheck:
          FilePathPermissionCheckSubject.OnNext(command.FilePathPermissionCheckErrorList);
          break;
        case CommandType.IsRemoveOldFlowFromAutoConfigProfile:
          IsRemoveOldFlowFromAutoConfigProfileSubject.OnNext(command.IsRemoveOldFlow);
          break;
      }
    }

    /// <summary>
    /// LoggerProfile commands are reported as Completed only on DataUpdateNotice; their
    /// TaskStatusUpdateNotice is ignored. For other actions, a TaskStatusUpdateNotice looks up the
    /// stored status and a DataUpdateNotice reports Completed. Any other command type publishes
    /// nothing.
    /// </summary>
    public async Task UpdateTaskStatus(UmbrellaCommand command) {
      if (command.ActionType == DeviceActionScenarioData.ActionType.LoggerProfile) {
        if (command.Type == CommandType.DataUpdateNotice) {
          TaskStatusChangedSubject.OnNext((command, DeviceActionScenarioData.TaskStatus.Completed));
        }
      } else {
        if (command.Type == CommandType.TaskStatusUpdateNotice) {
          // A missing scenario id becomes -1. The long id is narrowed to int before the lookup.
          var scenarios = await _pfAccess.GetDeviceActionScenarioAsync((int)command.ScenarioId.GetValueOrDefault(-1)).ConfigureAwait(true);
          if (scenarios == null) {
            await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
            return;
          }
          // An empty result publishes nothing; otherwise the status of the first returned scenario
          // is reported alongside the original command.
          if (scenarios.Count > 0) {
            TaskStatusChangedSubject.OnNext((command, scenarios[0].Status));
          }
        } else if (command.Type == CommandType.DataUpdateNotice) {
          TaskStatusChangedSubject.OnNext((command, DeviceActionScenarioData.TaskStatus.Completed));
        }
      }
    }
  }
}
