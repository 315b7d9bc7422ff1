using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel.DataAnnotations.Schema;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Result;

namespace Umbrella.Common.Data.DeviceActionScenario
{
    /// <summary>
    /// A device action scenario: what to do (action type and its parameter JSON), when (the
    /// schedule parameters) and what came of it. Kept in the DeviceActionScenario table.
    /// </summary>
    [Table("DeviceActionScenario")]
    public class DeviceActionScenarioData
    {
        public enum ActionType
        {
            Other,
            Discover,
            Refresh,
            DeviceLog,
            Notification,
            ExportDeviceList,
            Snmp,
            SendFile,
            FirmwareUpdate,
            Deploy,
            CustomUiDeploy,
            LightSolution,
            ApplyProfile,
            AddToGroup,
            DiscoveryAutomation,
            ExportApplicationData,
            BrotherOnlineRegistration,
            AutoConfiguration,
            ContinuousDiscovery
        }

        /// <summary>The program that made a scenario (kept in the task log's ApplicationId).</summary>
        public enum ApplicationType
        {
            Umbrella,
            Gui,
            Main,
            Background,
            BackGroundUnattend,
            AutoProvisioning
        }

        /// <summary>
        /// Where a scenario stands. Names the callers use for the same state share its value
        /// (Wait/Waiting, Cancel/Canceled, Done/Finish, InProcess/InProgress), so a state set
        /// under one name is found under the other.
        /// </summary>
        public enum TaskStatus
        {
            Created,
            TaskStatusReady,
            Waiting,
            Wait = Waiting,
            Queueing,
            Standby,
            Started,
            Running,
            InProgress,
            InProcess = InProgress,
            Processing,
            ExecutingScenario,
            Execute,
            Executed,
            DoNotDo,
            Completed,
            Finish,
            Done = Finish,
            ScenarioHasBeenFinished,
            TaskReceiveCompleted,
            Error,
            Canceled,
            Cancel = Canceled,
            Stopped,
            Deleted
        }

        public enum DeployActionSubType
        {
        }

        public enum DeviceLogActionSubType
        {
        }

        public enum NotificationActionSubType
        {
        }

        public enum SendFileActionSubType
        {
        }

        public enum FirmwareUpdateActionSubType
        {
        }

        public enum SnmpActionSubType
        {
        }

        public enum ExportDeviceListActionSubType
        {
        }

        public enum CustomUiDeployActionSubType
        {
        }

        public enum DiscoveryAutomationActionSubType
        {
        }

        public enum LightSolutionActionSubType
        {
        }

        public enum OtherActionSubType
        {
        }

        public enum RefreshActionSubType
        {
        }

        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        public long DeviceActionScenarioId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public ActionType ActionTypeMainId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int ActionTypeSubId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool Active { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ActionParameter { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus Status { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public ApplicationType ApplicationId { get; set; }

        /// <summary>When the scenario last started running.</summary>
        [NotMapped]
        public DateTimeOffset StartedDate { get; set; }

        /// <summary>Per-device results of the run in progress, handed to the programs that ask.</summary>
        [NotMapped]
        public List<UmbrellaCallbackResult> InterimResults { get; set; } = new List<UmbrellaCallbackResult>();

        /// <summary>Cancels the run in progress; null while the scenario is not running.</summary>
        [NotMapped]
        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>The instant-task rows of the Azure table a scenario taken from there answers.</summary>
        [NotMapped]
        public List<string> AzureTransactionIdList { get; set; } = new List<string>();

        [NotMapped]
        public List<ScheduleParameter> ScheduleParameterList { get; set; } = new List<ScheduleParameter>();

        /// <summary>The result parameter JSON.</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Result { get; set; }
    }
}
