/*
 * Defines the JSON option classes for device action scenario tasks: solution management, scheduled
 * jobs, adding devices, test mails, data import and export, and profile application.
 * Newtonsoft.Json writes each field under the key in its JsonProperty attribute. The two discovery
 * automation classes have no attributes, so their fields use the C# names. Containers such as
 * ManageSolution, ScheduledTask and TestTask hold one sub-object per option, and a key missing
 * from the JSON leaves that sub-object null. DeviceMasterSettings.CanExecute is the only logic,
 * and ApplyProfile keeps its action list both as objects and as JSON text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.DeviceActionScenario
{
    /// <summary>
    /// Any of the three sub-objects may be null when its key is absent, so each one is checked
    /// before use.
    /// </summary>
    public class ManageSolution
    {
        [JsonProperty("activate_light_solution")] public ActivateLightSolution ActivateLightSolution;
        [JsonProperty("deploy_custom_ui")] public DeployCustomUi DeployCustomUi;
        [JsonProperty("write_lock_custom_ui")] public WriteLockCustomUi WriteLockCustomUi;
    }

    public class ActivateLightSolution
    {
        [JsonProperty("license_file")] public string LicenseFile;
        /// <summary>
        /// A list, so several license codes can travel in one request, unlike the single
        /// LicenseFile path.
        /// </summary>
        [JsonProperty("license_code")] public List<string> LicenseCode;
        [JsonProperty("output")] public string Output;
        /// <summary>
        /// Set by the master for devices of another machine: the activation server's values of
        /// the master's run, and each device's temporary id and command ids.
        /// </summary>
        [JsonProperty("tool_version")] public string ToolVersion;
        [JsonProperty("env_id")] public string EnvId;
        [JsonProperty("language")] public string Language;
        [JsonProperty("temp_id")] public Dictionary<string, string> TempId;
        [JsonProperty("command_ids")] public Dictionary<string, List<string>> CommandIds;
    }

    public class DeployCustomUi
    {
        [JsonProperty("custom_ui_file")] public string CustomUiFile;
        /// <summary>
        /// The key write_lock_password also appears in WriteLockCustomUi; the two classes hold it
        /// separately.
        /// </summary>
        [JsonProperty("write_lock_password")] public string WriteLockPassword;
    }

    public class WriteLockCustomUi
    {
        /// <summary>
        /// A non-nullable bool, so a JSON text without write_lock reads as false.
        /// </summary>
        [JsonProperty("write_lock")] public bool WriteLock;
        [JsonProperty("write_lock_password")] public string WriteLockPassword;
    }

    public class ExportDiscoveryAutomationData
    {
        /// <summary>
        /// No JsonProperty here, so the JSON keys are the C# names "DiscoveryAutomationIdList" and
        /// "ZipFileFullPathName" rather than snake_case keys.
        /// </summary>
        public List<string> DiscoveryAutomationIdList;
        public string ZipFileFullPathName;
    }

    public class ImportDiscoveryAutomationData
    {
        public string ZipFileFullPathName;
    }

    public class ScheduledTask
    {
        /// <summary>
        /// Written under the capitalized key "Active". On reading, Newtonsoft also accepts other
        /// casings when no exact match exists.
        /// </summary>
        [JsonProperty("Active")] public bool Active;
        [JsonProperty("device_log")] public DeviceLog DeviceLog;
        [JsonProperty("notification")] public Notification Notification;
        [JsonProperty("export_device_list")] public ExportDeviceList ExportDeviceList;
    }

    public class DeviceLog
    {
        [JsonProperty("device_log_profile")] public string DeviceLogProfile;
    }

    public class Notification
    {
        [JsonProperty("notification_profile")] public string NotificationProfile;
    }

    public class ExportDeviceList
    {
        /// <summary>
        /// Output and the profile name are separate strings, and nothing here ties them together.
        /// </summary>
        [JsonProperty("output")] public string Output;
        [JsonProperty("export_device_list_profile")] public string ExportDeviceListProfile;
    }

    public class AutoConfiguration
    {
        [JsonProperty("auto_configuration_profile")] public string AutoConfigurationProfile;
    }

    public class DeviceMasterSettings
    {
        [JsonProperty("device_master_settings_profile")] public string DeviceMasterSettingsProfile;
        /// <summary>The profile itself, sent with a task a client PC runs for the cloud (010).</summary>
        [JsonProperty("device_master_settings_entity")] public string DeviceMasterSettingsEntity;

        /// <summary>
        /// The enum values are 0 and 1. CanExecute ignores authorityLevel and isInstantTask; only
        /// device.ConnectionType decides. For example, an EdgeClient device yields
        /// CommunicationTaskRequired and a device of any other type yields DirectExecution.
        /// </summary>
        public enum ExecutionClassification { DirectExecution, CommunicationTaskRequired }

        /// <summary>
        /// Where a device master settings run for a device happens: devices reached through the
        /// cloud (an edge client's or cloud connection) need a communication task to their PC;
        /// the others are set from here.
        /// </summary>
        public static ExecutionClassification CanExecute(Umbrella.Common.Data.Device.DeviceData device, int authorityLevel, bool isInstantTask)
            => device.ConnectionType == Umbrella.Common.Data.Device.ConnectionType.EdgeClient || device.ConnectionType == Umbrella.Common.Data.Device.ConnectionType.CloudConnection
                ? ExecutionClassification.CommunicationTaskRequired
                : ExecutionClassification.DirectExecution;
    }

    public class AddDevice
    {
        /// <summary>
        /// A list of entries as strings, while AddressInfo is one string.
        /// </summary>
        [JsonProperty("add_device_list")] public List<string> AddDeviceList;
        [JsonProperty("address_info")] public string AddressInfo;
        /// <summary>
        /// Both flags default to false when their keys are absent.
        /// </summary>
        [JsonProperty("add_usb")] public bool AddUsb;
        [JsonProperty("add_azure")] public bool AddAzure;
    }

    public class TestTask
    {
        /// <summary>
        /// Same pattern as ScheduledTask: one nullable sub-object per test, each with an email
        /// target and a profile name.
        /// </summary>
        [JsonProperty("export_device_list_test")] public ExportDeviceListTest ExportDeviceListTest;
        [JsonProperty("device_log_test")] public DeviceLogTest DeviceLogTest;
        [JsonProperty("device_notification_test")] public DeviceNotificationTest DeviceNotificationTest;
    }

    public class ExportDeviceListTest
    {
        [JsonProperty("email_to")] public string EmailTo;
        [JsonProperty("export_device_list_profile")] public string ExportDeviceListProfile;
    }

    public class ExportApplicationData
    {
        /// <summary>
        /// A single path string, mirrored by ImportPath in ImportApplicationData.
        /// </summary>
        [JsonProperty("export_path")] public string ExportPath;
    }

    public class ImportApplicationData
    {
        [JsonProperty("import_path")] public string ImportPath;
    }

    public class DeviceLogTest
    {
        [JsonProperty("email_to")] public string EmailTo;
        [JsonProperty("device_log_profile")] public string DeviceLogProfile;
    }

    public class DeviceNotificationTest
    {
        [JsonProperty("email_to")] public string EmailTo;
        [JsonProperty("device_notification_profile")] public string DeviceNotificationProfile;
    }

    public class ApplyProfile
    {
        /// <summary>
        /// The getter serializes the current list through JsonUtil on every read. The setter
        /// replaces the whole list with a newly parsed one. JsonIgnore keeps this text out of the
        /// JSON so the actions are written only once, under apply_actions.
        /// </summary>
        [JsonIgnore] public string ApplyActionsString
        {
            get => JsonUtil.GetStringFromClassList(ApplyActions);
            set => ApplyActions = JsonUtil.GetClassListFromString<ApplyAction>(value);
        }

        /// <summary>
        /// Starts as an empty list, so a new ApplyProfile serializes apply_actions as an empty
        /// array. Under Newtonsoft's default object creation handling, deserialized items are added
        /// to this existing list.
        /// </summary>
        [JsonProperty("apply_actions")] public List<ApplyAction> ApplyActions = new List<ApplyAction>();
    }
}
