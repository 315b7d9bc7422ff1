using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Umbrella.Common.Data.Db;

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

        public enum ApplicationType
        {
        }

        public enum TaskStatus
        {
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

        [NotMapped]
        public List<ScheduleParameter> ScheduleParameterList { get; set; } = new List<ScheduleParameter>();

        /// <summary>The result parameter JSON.</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Result { get; set; }
    }
}
