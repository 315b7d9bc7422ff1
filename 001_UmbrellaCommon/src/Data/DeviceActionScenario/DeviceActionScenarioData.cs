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
    [Serializable]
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
            DiscoverAutomationData = DiscoveryAutomation,
            ExportApplicationData,
            BrotherOnlineRegistration,
            AutoConfiguration,
            ContinuousDiscovery,

            // used by 002 (Azure instant tasks)
            Send,
            SendCryptPjl,
            DeviceApplication,

            // the end of a discovery, as the installer (012) reads DeviceDiscoveryProgressUpdate
            Completed,
            // used by 010 (the service): its own jobs, then the other names it gives the jobs above
            ClientRefresh, ClientAllDiscovery, ClientReset, ClientSettingManagement, AddDeviceRemote,
            ImportApplicationData, BackupRestore, NotificationTest, DeviceLogManagement, DeviceMaster, DeviceListCsvUpload, DeviceList,
            OutputListManagement, UnrefreshedDevice, NoticeService, InstantConfiguration, DeploymentSettingsManagement,
            FactoryResetAndWriteBackup, RetrieveDeviceSettings, DeviceMasterSettings,
            ManageCertificate, DeviceCertificateReference, AutoConfigureExclusionDevice, DefaultValueDecision,
            PJLCommand, Mapply, Execute_Command, StandardSetting, CommonButtonPressActivate, DeviceCommand, Dsr,
            Ots, FleetMgtImport, FleetMgtImportResetSomeDeviceSettings, UpdateDevicePeriodically, Printer, ConfigSupport,
            LivingWithDevice, AttributionPreset, AutoUpdateConfigurationFileScenario, AutoUpdateDeviceSettingScenario,
            ExecuteAutoConfigAutomationInstantTask, ChangeIpMode, CyclicSendB, DeploySettingsAndPrintDriver,
            DeviceIPAddressConfirmation, Maintenance,
            // the sub id (ActionTypeSubId, as ToInt()) of a certificate management run by hand; scheduled runs carry 1
            MngCertificateManual,
            Unknown = Other,
            // the client refresh the programs ask for is the client discovery the service runs
            DiscoverClient = ClientRefresh,
            Discovery = Discover, ActionTypeMainIdScan = Discover,
            AllRefresh = Refresh, DeviceDataRefresh = Refresh, DeviceStatusRefresh = Refresh,
            Log = DeviceLog, ActionTypeMainIdBack = DeviceLog, DeviceLogExport = DeviceLog, DeviceLogCollection = DeviceLog,
            GenerateDeviceLog = DeviceLog, CollectDeviceLog = DeviceLog,
            ActionTypeMainIdDStatus = Notification, DeviceStatus = Notification, NotifyDeviceStatus = Notification,
            SendDeviceNotification = Notification, NotificationSetting = Notification,
            Export = ExportDeviceList, ActionTypeMainIdDeviceList = ExportDeviceList, DeviceListExport = ExportDeviceList,
            DeviceListManagement = ExportDeviceList,
            FileTransfer = SendFile,
            Firmware = FirmwareUpdate, FirmwareDownload = FirmwareUpdate, ScenarioLoadFirmware = FirmwareUpdate, Download = FirmwareUpdate,
            DeviceSetting = Deploy, ApplyDeviceSetting = Deploy, ApplyDeviceSettingFile = Deploy, DeviceSettingsCommand = Deploy,
            DeviceSettingManagement = Deploy,
            DeployCustomUi = CustomUiDeploy,
            ManageSolution = LightSolution, Management = LightSolution,
            OnlineRegistration = BrotherOnlineRegistration,
            // the service's instant worker runs ProductRegistration as the add-device job (DoAddDeviceAsync, which reads AddDeviceRemote)
            ProductRegistration = AddDeviceRemote,
            AutoConfigure = AutoConfiguration, ApplyConfig = AutoConfiguration,
            BackUpDeviceSettings = RetrieveDeviceSettings,
            DeviceMasterSettingsData = DeviceMasterSettings, DeviceMasterSettingManagement = DeviceMasterSettings,
            CertificateManagement = ManageCertificate,
            DeviceStatusExport = Notification, DeviceMasterSettingExportOrImport = DeviceMasterSettings,
            // used by 014
            ActionFirmwareUpdate = 1000,
            ActivateLightSolution,
            AddDevicesTargetedGroupTask,
            AddSolutionsActivateTask,
            ApplyAutoConfigurationProfileTask,
            ApplyAzureClientSettings,
            ApplyServerCustomUiFile,
            ApplySettingFileRequest,
            AssignBsc,
            AutoProvisionCheckSetting,
            AzureCommandRequest,
            AzureCommandResponse,
            BackupApplicationData,
            BackupSettings,
            ChangeClientList,
            ChangeDeviceList,
            ChangeLogSettings,
            ClientInstantTaskRefresh,
            ClientInstantTaskSettingBackup,
            ClientInstantTaskSettingRestore,
            ClientResultMassUpdate,
            CloudConnection,
            ConnectionErrorList,
            CustomUI,
            CustomUiFileTask,
            DMSApply,
            DeleteDeviceRequest,
            DeleteDeviceResponse,
            DeviceActionScenarioResult,
            DeviceActivityResult,
            DeviceDataListExport,
            DeviceErrorListExport,
            DeviceListError,
            DeviceMasterSettingsRequest,
            DeviceMasterSettingsResponse,
            DevicePasswordChange,
            EditAndSendConfigFile,
            Embedded,
            ErrorDeviceListClear,
            ExportSystemLog,
            FirmwareUpdateRequest,
            Install,
            LogClear,
            LogExportResult,
            LoggerProfile,
            ManageCertificateRequest,
            ManageCertificateResponse,
            MangeSolutionWriteLock,
            MassUpdateCertificate,
            MasterSetting,
            OperateAzureDevice,
            OperationSameDeviceActionAAD,
            OperationSameDeviceActionBitLocker,
            OperationSameDeviceActionEventLog,
            OperationSameDeviceActionHardwareInfo,
            OperationSameDeviceActionNetworkInfo,
            OperationSameDeviceActionSCCM,
            OperationSameDeviceActionTpmDirect,
            RebootDeviceRequest,
            Register,
            RegisterClientDeviceMasterSettings,
            RemotePanelLock,
            ResponseApplyEditedSettings,
            ResponseApplyFirmware,
            ResponseApplyIcuSettings,
            ResponseApplySettingFile,
            ResponseApplySettings,
            ResponseAutoConfiguration,
            ResponseBackupSettings,
            ResponseDeviceError,
            ResponseDeviceList,
            ResponseRefresh,
            ResponseRemotePanel,
            ResponseSendFile,
            ResponseSendFileWithEditor,
            ResponseSetAccessKey,
            ResponseTest,
            Retrieve,
            SendCustomFile,
            SendCustomUiFile,
            SendDeviceList,
            SendFileAndSolution,
            SendFileRequest,
            SendFileWithEditor,
            SendTestMailListResponse,
            SetDeviceListSettingToDevice,
            SetPassword,
            Settings,
            SettingsUpload,
            SnmpAction,
            SnmpV3,
            Solution,
            SolutionRedistribution,
            SpecifyAddressDiscovery,
            StoreFileTask,
            TaskLog,
            TaskLogExport,
            TaskLogListCsv,
            UpdateTask,
            WopActivationCode,
            ApplyProfiles = ApplyProfile,
            // 014's names for the application data backup and restore (010's types)
            ApplicationExport = ExportApplicationData, ExportApplicationSettings = ExportApplicationData,
            ApplicationImport = ImportApplicationData, ImportApplicationSettings = ImportApplicationData,
            FirmWareUpdate = FirmwareUpdate,
            // 002's names in the task-log export
            AutoCheckFirmwareUpdate = FirmwareUpdate, PasswordSnmp = Snmp, RemoteInterlockTask = DeviceMasterSettings, SendCommand = SendCryptPjl,
            // 014's names for the device password, firmware, solution, custom UI, send and profile steps of an auto configuration (010's types), and its log
            DevicePassword = Snmp, UpdateFirmware = FirmwareUpdate, ActivateApp = LightSolution, SendUiFile = CustomUiDeploy,
            WebcontentsTransfer = Send, TransferWebcontentsSuite = SendFile, SendProfile = ApplyProfile, AutoProvisioning = AutoConfiguration,
            // 014's names for the service's task types (as PlatformAccess makes them), read by its task pages
            ConfigureDevice = Snmp, MaintenanceFirmware = Deploy, SendFiles = SendFile, RetrieveFirmware = FirmwareUpdate, MangeSolutionLightSolution = LightSolution, MangeSolution = CustomUiDeploy, MangeSolutionBrotherOnlineRegistration = BrotherOnlineRegistration, RemotePanel = CommonButtonPressActivate,
            AutoProvisioning_ConfigurationFilesImport_Bradas = 3000,
            // a client PC's power-on task (014's instant task list matches its results by client id)
            PowerOn,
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
            // the service queues a scenario for its worker as InProcess, and the worker runs it in Standby
            InProcess = Standby,
            Started,
            Running,
            // the service marks a scenario Running and its workers look for it as Processing or ExecutingScenario
            Processing = Running,
            ExecutingScenario = Running,
            InProgress,
            Execute,
            DoNotDo,
            Completed,
            Finish,
            // a one-time scenario that has ended, under each name the service gives it
            Done = Finish,
            Executed = Finish,
            ScenarioHasBeenFinished = Finish,
            TaskReceiveCompleted,
            Error,
            Canceled,
            Cancel = Canceled,
            Stopped,
            Deleted,
            enable = TaskStatusReady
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
        // used by 014
        UpdateFirmware,
        UpdateFirmwareForce
        }

        public enum SnmpActionSubType
        {
        // used by 014
        AccessPassword,
        ChangeAdminPassword,
        ChangeSetting,
        DevicePassword,
        Reboot,
        Reset,
        SetDeviceUnconfigured,
        // used by 002 (task log list)
        SetTwoSnmpParameter,
        SetDisableSnmpVersion1,
        SetSnmpGetCommunityString,
        SetSnmpSetCommunityString
        }

        /// <summary>Sub ids of a device setting task: the file it applies</summary>
        public enum ApplyDeviceSettingType
        {
            DeviceSettingFile = 1,
            MaintenanceFile = 3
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

        /// <summary>Sub ids of the DiscoverAutomationData scenarios.</summary>
        public static class ActionTypeSubDiscoverAutomationData
        {
            public const int ExportDiscoveryDeviceEntry = 1;
            public const int ImportDiscoveryDeviceEntry = 2;
        }

        public enum LightSolutionActionSubType
        {
        // used by 014
        FromFile,
        FromServer
        }

        public enum OtherActionSubType
        {
        }

        public enum RefreshActionSubType
        {
        }

        // 010 (the service): the sub ids (ActionTypeSubId) of its jobs, and what a stored scenario asks for
        public static class ActionTypeSubLogManagement { public const int LogTest = 1; }
        public static class ActionTypeSubNotificationManagement { public const int Test = 1; }
        public static class ActionTypeSubNotificationSetting { public const int NetworkSetting = 1, UsbSetting = 2; }
        public static class ActionTypeSubDeviceListManage { public const int Test = 1, ConfigureUnconfiguredDevices = 2; }
        public static class ActionTypeSubOutputListManagement { public const int ExportTest = 1; }
        public enum ActionOption { Run = 1, Cancel = 2 }
        /// <summary>Sub ids of a device setting scenario (Deploy), as 010 reads them: apply a file, retrieve (backup), apply a deployment profile.</summary>
        public enum MaintenanceFirmwareActionSubType { ApplyDeviceSetting = 1, Backup = 2, ClientConfig = 3 }
        public enum FileActionSubType { Send = 1, SendNoConfigured = 3 }
        /// <summary>Sub ids of the client PC tasks a master sends.</summary>
        public enum ClientSubType { SettingsUploadRegisterNow = 1, RequestToDiscover, UpdateSasKey, SettingLock }
        public enum TaskTriggerType { Scheduled = 0, InstantTask = 1 }
        public enum DownloadSubActionType { DownloadOnly = 1, DownloadAndInstall, EraseDownloadAndInstall }
        public enum DsrSubActionType { DownloadForMobile = 1, DownloadForMobileAndPrint }
        public enum DeviceCommandSubActionType { ConnectSettingChange = 1 }

        /// <summary>The sub id of a send-file scenario, from the kind of file it sends (firmware or other).</summary>
        public static int ConvertSendFilePathToActionTypeSubId(string filePath)
            => string.Equals(System.IO.Path.GetExtension(filePath), ".djf", StringComparison.OrdinalIgnoreCase) ? 2 : 1;

        /// <summary>Jobs of the client PC, which share the instant task status.</summary>
        public static bool IsClientTask(ActionType actionType)
            => actionType == ActionType.ClientRefresh || actionType == ActionType.ClientAllDiscovery || actionType == ActionType.ClientReset
               || actionType == ActionType.ClientSettingManagement || actionType == ActionType.DiscoverClient || actionType == ActionType.DefaultValueDecision;

        /// <summary>Jobs without a task status of their own (the scheduled kinds have one each).</summary>
        public static bool IsInstantTask(ActionType actionType)
            => actionType != ActionType.DeviceLog && actionType != ActionType.Notification && actionType != ActionType.ExportDeviceList
               && actionType != ActionType.AutoConfiguration && actionType != ActionType.DeviceMasterSettings && actionType != ActionType.ManageCertificate;

        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        public long? DeviceActionScenarioId { get; set; }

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
        [field: NonSerialized]
        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>The instant-task rows of the Azure table a scenario taken from there answers.</summary>
        [NotMapped]
        public List<string> AzureTransactionIdList { get; set; } = new List<string>();

        [NotMapped]
        public List<ScheduleParameter> ScheduleParameterList { get; set; } = new List<ScheduleParameter>();

        /// <summary>
        /// JSON text column backing ScheduleParameterList, as a profile keeps its schedule, so a
        /// scenario read back from the database still has its schedule.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [Newtonsoft.Json.JsonIgnore]
        public string ScheduleParameterListString
        {
            get { return Util.JsonUtil.GetStringFromClassList(ScheduleParameterList); }
            set { ScheduleParameterList = Util.JsonUtil.GetClassListFromString<ScheduleParameter>(value) ?? new List<ScheduleParameter>(); }
        }

        /// <summary>The result parameter JSON.</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Result { get; set; }

        /// <summary>Why the scenario ended in error (010 sets it with the Error status).</summary>
        [NotMapped]
        public string ResultMessage { get; set; }
    }

    /// <summary>Sub ids of a Register data update notice (UmbrellaCommand.ActionSubType): DeviceList is the one that changes the device list.</summary>
    public enum SubActionType
    {
        DeviceList = 1
    }
}
