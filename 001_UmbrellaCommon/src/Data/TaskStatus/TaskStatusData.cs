using Umbrella.Common.Data.Db;

namespace Umbrella.Common.Data.TaskStatus
{
    /// <summary>
    /// Holds a single row: TaskStatusId always returns 1 and ignores writes, so every save targets
    /// the same primary key.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("TaskStatus")]
    public class TaskStatusData
    {
        /// <summary>
        /// TaskIdField
        /// </summary>
        private const int Id = 1;

        /// <summary>
        /// TaskId - Fix PrimaryKey:1
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        public long TaskStatusId { get => Id; set {} }

        /// <summary>
        /// Task status of InstantTask
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus InstantTaskStatus { get; set; }

        /// <summary>
        /// Task status of DeviceLog
        /// 
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus DeviceLogStatus { get; set; }

        /// <summary>
        /// Task status of DeviceStatus
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus DeviceStatusStatus { get; set; }

        /// <summary>
        /// Task status of DeviceMasterSettings
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus DeviceMasterSettingsStatus { get; set; }

        /// <summary>
        /// Task status of DeviceList
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus DeviceListStatus { get; set; }

        /// <summary>
        /// Task status of DiscoverAutomation
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus DiscoveryAutomationStatus { get; set; }

        /// <summary>
        /// Task status of AutoConfiguration
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus AutoConfigurationStatus { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus ManageCertificateStatus { get; set; }

        /// <summary>
        /// TaskStatus
        /// </summary>
        public enum TaskStatus
        {
            /// <summary>
            /// kind of Null
            /// </summary>
            None = 0,
            /// <summary>
            /// kind of Start
            /// </summary>
            New,
            /// <summary>
            /// kind of Normal ending
            /// </summary>
            Finished,
            /// <summary>
            /// kind of error end
            /// </summary>
            Error,
        // used by 010 (the service)
            Idle = None, Standby = None, TaskStatusWaiting = New, Started = New, Running = New, InProgress = New, TaskStatusExecuting = New,
            Completed = Finished, Success = Finished, Fail = Error, Failed = Error, Failure = Error

        }

        /// <summary>
        /// TaskType
        /// </summary>
        public enum TaskType
        {
            /// <summary>
            /// kind of InstantTask
            /// </summary>
            InstantTask = 0,

            /// <summary>
            /// kind of Device Log
            /// </summary>
            DeviceLog,

            /// <summary>
            /// kind of Device Status
            /// </summary>
            DeviceStatus,

            /// <summary>
            /// kind of Device List
            /// </summary>
            DeviceList,

            /// <summary>
            /// kind of AutoConfiguration
            /// </summary>
            AutoConfiguration,

            /// <summary>
            /// kind of Device Master Settings
            /// </summary>
            DeviceMasterSettings,

            ManageCertificate,
            // used by 014
            AdministratorImportedList,
            Autoconfiguration,
            SendDeviceList,
            SendDeviceLog
        }
    }
}
