using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Deployment;

namespace Umbrella.Common.ApplicationCommunication.Command
{
    /// <summary>
    /// A command passed between the service and the programs, and kept in the UmbrellaCommand table.
    /// On "UmbrellaPipe" each command travels as one JSON object (UTF-16); objects follow each other
    /// without a separator.
    /// </summary>
    [Table("UmbrellaCommand")]
    public class UmbrellaCommand
    {
        /// <summary>
        /// Command of a task removed from the run list (see the programs' task handling).
        /// </summary>
        public const string TaskDelete = nameof(TaskDelete);

        public CommandType Type { get; set; }
        public DeviceActionScenarioData.ActionType ActionType { get; set; }
        public int? ActionSubType { get; set; }
        public long? ScenarioId { get; set; }

        /// <summary>
        /// When set, the service passes the change on to the other connected programs.
        /// </summary>
        public bool AllClientSend { get; set; }

        public string Path { get; set; }
        public string ZipPassword { get; set; }
        public ConfigurationControl Config { get; set; }
        public List<TaskLogData> TaskLogList { get; set; }
        public AzureCommandData ExtendAzureParam { get; set; }
        public string MachineId { get; set; }
        public CallbackResult Result { get; set; }
        public List<UmbrellaCallbackResult> InterimResults { get; set; }
        public List<CloudConnectionResult> CloudConnectionResults { get; set; }
        public ValidateDeploymentProfileResult ValidateDeploymentProfileResult { get; set; }
        public bool TaskLogListCsvResult { get; set; }
        public string TaskLogExportError { get; set; }
        public List<DeviceActionScenarioData.ActionType> FilePathPermissionCheckErrorList { get; set; }
        public bool IsRemoveOldFlow { get; set; }

        /// <summary>
        /// Number of devices a finished scenario added, if it counts them.
        /// </summary>
        public int? AddDeviceNum { get; set; }

        /// <summary>
        /// A settings section travels as the settings export writes it, without the members of its
        /// base (the key tables its constructor fills), and with the values its private setters keep.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { ContractResolver = new CommandContractResolver() };

        private class CommandContractResolver : EveryThingButBaseContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (property != null && (member as PropertyInfo)?.GetSetMethod(true) != null)
                {
                    property.Writable = true;
                }

                return property;
            }
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, JsonSettings);
        }

        /// <summary>
        /// Splits received text into the complete JSON objects it holds. An unfinished last object is
        /// returned as the rest, to be prefixed to the next packet. An object that does not
        /// read as a command gives a null entry.
        /// </summary>
        public static (List<UmbrellaCommand> commands, string rest) DeserializeAll(string text)
        {
            var commands = new List<UmbrellaCommand>();
            int depth = 0, start = -1;
            bool inString = false, escaped = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inString)
                {
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = true;
                    else if (c == '"') inString = false;
                }
                else if (c == '"')
                {
                    inString = true;
                }
                else if (c == '{')
                {
                    if (depth++ == 0) start = i;
                }
                else if (c == '}' && depth > 0 && --depth == 0)
                {
                    commands.Add(Deserialize(text.Substring(start, i - start + 1)));
                }
            }

            // Text outside the objects (padding) is dropped.
            return (commands, depth > 0 ? text.Substring(start) : string.Empty);
        }

        private static UmbrellaCommand Deserialize(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<UmbrellaCommand>(json, JsonSettings);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static UmbrellaCommand CreateUpdateConfigCommand(bool allClientSend)
            => new UmbrellaCommand { Type = CommandType.UpdateConfig, AllClientSend = allClientSend };

        public static UmbrellaCommand CreateUpdateConfigHasBeenFinishedCommand()
            => new UmbrellaCommand { Type = CommandType.UpdateConfigComplete };

        /// <summary>
        /// Tells the programs that the scenario list in the database changed and is to be read again.
        /// </summary>
        public static UmbrellaCommand CreateUpdateScenarioListCommand(bool allClientSend = true)
            => new UmbrellaCommand { Type = CommandType.TaskScenarioListReloadNotice, AllClientSend = allClientSend };

        public static UmbrellaCommand CreateUpdateTaskStatusCommand(bool allClientSend)
            => new UmbrellaCommand { Type = CommandType.TaskScenarioListUpdateNotice, AllClientSend = allClientSend };

        public static UmbrellaCommand CreateUpdateTableClientHasBeenFinishedCommand()
            => new UmbrellaCommand { Type = CommandType.UpdateTableClientComplete };

        public static UmbrellaCommand CreateScenarioHasBeenStartedCommand(long? scenarioId)
            => new UmbrellaCommand { Type = CommandType.TaskStatusUpdateNotice, ScenarioId = scenarioId };

        /// <summary>
        /// A scenario has finished: the programs read again the data it changed.
        /// </summary>
        public static UmbrellaCommand CreateScenarioHasBeenFinishedCommand(long? scenarioId = null,
            DeviceActionScenarioData.ActionType actionType = DeviceActionScenarioData.ActionType.Other, int? addDeviceNum = null)
            => new UmbrellaCommand { Type = CommandType.DataUpdateNotice, ScenarioId = scenarioId, ActionType = actionType, AddDeviceNum = addDeviceNum };

        public static UmbrellaCommand CreateScenarioHasBeenFinishedCommandWithSubType(long? scenarioId,
            DeviceActionScenarioData.ActionType actionType, int? actionSubType)
            => new UmbrellaCommand { Type = CommandType.DataUpdateNotice, ScenarioId = scenarioId, ActionType = actionType, ActionSubType = actionSubType };

        public static UmbrellaCommand CreateScenarioHasBeenFinishedCommandWithTaskLogExport(bool success, string errorMessage)
            => new UmbrellaCommand { Type = CommandType.TaskLogExportNotice, TaskLogListCsvResult = success, TaskLogExportError = errorMessage };

        /// <summary>
        /// One device's result while the scenario is still running.
        /// </summary>
        public static UmbrellaCommand CreateScenarioIsRunningCommand(long? scenarioId, UmbrellaCallbackResult result)
            => new UmbrellaCommand { Type = CommandType.TaskDetailUpdateNotice, ScenarioId = scenarioId, MachineId = result?.MachineId, Result = result?.Result ?? default };

        public static UmbrellaCommand ResponseInstantTaskInterimResultsCommand(long? scenarioId, List<UmbrellaCallbackResult> interimResults)
            => new UmbrellaCommand { Type = CommandType.TaskDetailUpdateListNotice, ScenarioId = scenarioId, InterimResults = interimResults };

        public static UmbrellaCommand CreateRemotePanelCommand(List<CloudConnectionResult> results)
            => new UmbrellaCommand { Type = CommandType.CloudConnectionResult, CloudConnectionResults = results };

        public static UmbrellaCommand CreateTaskLogExportScheduledScenarioCommand(List<TaskLogData> taskLogList, string path)
            => new UmbrellaCommand { Type = CommandType.TaskLogListExport, TaskLogList = taskLogList, Path = path };

        public static UmbrellaCommand CreateNotifyWritePossibleCommand(string path, DeviceActionScenarioData.ActionType actionType)
            => new UmbrellaCommand { Type = CommandType.ActionStart, Path = path, ActionType = actionType };

        public static UmbrellaCommand CreateNotifyWriteImpossibleCommand(string path, DeviceActionScenarioData.ActionType actionType)
            => new UmbrellaCommand { Type = CommandType.ActionFinish, Path = path, ActionType = actionType };

        public static UmbrellaCommand CreateNotifyReadPossibleCommand(string path, DeviceActionScenarioData.ActionType actionType)
            => new UmbrellaCommand { Type = CommandType.ActionReadStart, Path = path, ActionType = actionType };

        public static UmbrellaCommand CreateNotifyReadImpossibleCommand(string path, DeviceActionScenarioData.ActionType actionType)
            => new UmbrellaCommand { Type = CommandType.ActionReadFinish, Path = path, ActionType = actionType };

        public static UmbrellaCommand CreateNotifyValidateDeploymentProfileResultCommand(ValidateDeploymentProfileResult result)
            => new UmbrellaCommand { Type = CommandType.ValidateProfile, ValidateDeploymentProfileResult = result };

        public static UmbrellaCommand CreateNotifyFilePathPermissionResultCommand(List<DeviceActionScenarioData.ActionType> errorList)
            => new UmbrellaCommand { Type = CommandType.FilePathPermissionCheck, FilePathPermissionCheckErrorList = errorList };

        public static UmbrellaCommand CreateNotifyIsRemoveOldFlowFromAutoConfigProfileResultCommand(bool isRemoveOldFlow)
            => new UmbrellaCommand { Type = CommandType.IsRemoveOldFlowFromAutoConfigProfile, IsRemoveOldFlow = isRemoveOldFlow };

        /// <summary>
        /// The answer to an Azure request: each request kind has its own answer kind.
        /// </summary>
        public static UmbrellaCommand CreateAzureActionResultCommand(AzureCommandData data, CommandType requestType)
        {
            CommandType type;
            switch (requestType)
            {
                case CommandType.AzureCheckAccess: type = CommandType.AzureBlobAccessCheck; break;
                case CommandType.AzureCheckAccessForUserSetting: type = CommandType.AzureTableAccessCheck; break;
                case CommandType.AzureGetTableSettingsAsync: type = CommandType.GetTableAzureSettings; break;
                case CommandType.AzureUpdateTableSettingsAsync: type = CommandType.CloseSettingWindow; break;
                case CommandType.AzureUpdateTableDeviceDataAsync: type = CommandType.RegisterBradminList; break;
                case CommandType.AzureUpdateTableDeviceProgressAsync: type = CommandType.BradminListProgressSend; break;
                case CommandType.AzureUpdateTableDeviceImageAsync: type = CommandType.GetDeviceImage; break;
                case CommandType.AzureDeleteTableDataBatchAsync: type = CommandType.DeleteAzureTableProfileData; break;
                default: type = requestType; break;
            }

            return new UmbrellaCommand { Type = type, ExtendAzureParam = data };
        }
    }
}
