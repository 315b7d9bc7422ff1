/*
 * Defines the JSON model of a device action request. ActionParameter is the root. It holds
 * nullable task kinds (scheduled, instant, test, auto-configuration) plus device, client and
 * profile id lists. Validate checks raw JSON text against a schema file. InstantTask splits into
 * network, USB and common device actions, each a container whose null members are actions the JSON
 * did not include. Nested static classes of integer constants give sub ids for device and client
 * PC tasks, and the client ids are taken from DeviceActionScenarioData.ClientSubType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.Common.Data.DeviceActionScenario
{
    public class ActionParameter
    {
        /// <summary>
        /// Reads and parses the schema file on every call, then parses the argument and returns
        /// true only when the schema reports no errors. Malformed JSON, or JSON that is not an
        /// object such as "[]", makes JObject.Parse throw instead of returning false. A missing
        /// schema file throws from File.ReadAllText.
        /// </summary>
        public static bool Validate(string actionParameterJsonString)
        {
            // GetDirectoryName can return null, for example for a root path. The ?? turns that
            // into an InvalidOperationException instead of passing null to Path.Combine.
            string schemaText = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) 
                                                               ?? throw new InvalidOperationException(), "action_parameter.schema.json"));
            // Blocking with GetAwaiter().GetResult() makes Validate synchronous and rethrows a
            // parse failure directly rather than wrapped in an AggregateException.
            JsonSchema schema = JsonSchema.FromJsonAsync(schemaText).GetAwaiter().GetResult();

            JObject json = JObject.Parse(actionParameterJsonString);
            // Validate returns the collection of schema errors, so a count of zero is the only
            // passing result.
            return schema.Validate(json).Count == 0;
        }
        
        /// <summary>
        /// Only the task kinds present in the JSON are non-null after deserialization.
        /// </summary>
        [JsonProperty("scheduled_task")] public ScheduledTask ScheduledTask;
        [JsonProperty("instant_task")] public InstantTask InstantTask;
        [JsonProperty("test_task")] public TestTask TestTask;
        [JsonProperty("auto_configuration_task")] public AutoConfigurationTask AutoConfigurationTask;
        [JsonProperty("device_id")] public List<string> DeviceId;
        // the service's (010) client PC tasks and profile runs
        [JsonProperty("client_id")] public List<string> ClientId;
        [JsonProperty("profile_id")] public List<string> ProfileId;

        /// <summary>
        /// The enum values are fixed at 0 and 1 because InstantTask.ClientTaskDisplay stores the
        /// choice as a plain int. Converting between the two depends on these numbers.
        /// </summary>
        public static class TaskInfo
        {
            /// <summary>How a client PC treats a task the cloud sent it (InstantTask.ClientTaskDisplay; 010's AzureTaskType).</summary>
            public enum ClientTaskDisplayType { Display = 0, NotDisplay = 1 }
        }

        /// <summary>This parameter as JSON text (the task log keeps it).</summary>
        public string Serialize<T>() where T : ActionParameter => Umbrella.Common.Util.JsonUtil.Serialize((T)this);
    }
    
    public class InstantTask
    {
        [JsonProperty("device_action_network")] public DeviceActionNetwork DeviceActionNetwork;
        [JsonProperty("device_action_usb")] public DeviceActionUsb DeviceActionUsb;
        [JsonProperty("device_action_common")] public DeviceActionCommon DeviceActionCommon;
        /// <summary>
        /// Separate from SetDevicePassword.DevicePassword inside DeviceActionNetwork; the two keys
        /// are read independently.
        /// </summary>
        [JsonProperty("device_password")] public string DevicePassword;
        /// <summary>How a client PC shows a task the cloud sent it (010's AzureTaskType).</summary>
        [JsonProperty("client_task_display")] public int ClientTaskDisplay;
        [JsonProperty("client_action_common")] public ClientActionCommon ClientActionCommon;
    }
        
    public class DeviceActionNetwork
    {
        [JsonProperty("configure_network_settings")] public ConfigureNetworkSettings ConfigureNetworkSettings;
        [JsonProperty("configure_unconfigured_device")] public ConfigureUnConfiguredDevice ConfigureUnconfiguredDevice;
        [JsonProperty("set_device_password")] public SetDevicePassword SetDevicePassword;
        [JsonProperty("reboot_device")] public RebootDevice RebootDevice;
        [JsonProperty("reset_device")] public ResetDevice ResetDevice;
    }

    /// <summary>
    /// Each value pairs with a Change flag. The flags are bools, so an absent flag key reads as
    /// false whatever its value field holds.
    /// </summary>
    public class ConfigureNetworkSettings
    {
        [JsonProperty("change_ip_address")] public bool ChangeIpAddress;
        [JsonProperty("ip_address")] public string IpAddress;
        [JsonProperty("change_subnet_mask")] public bool ChangeSubnetMask;
        [JsonProperty("subnet_mask")] public string SubnetMask;
        [JsonProperty("change_gateway")] public bool ChangeGateway;
        [JsonProperty("gateway")] public string Gateway;
        [JsonProperty("change_boot_method")] public bool ChangeBootMethod;
        /// <summary>
        /// Nullable here, so a missing or null boot_method gives null. In
        /// ConfigureUnConfiguredDevice the same key is a plain int and defaults to 0.
        /// </summary>
        [JsonProperty("boot_method")] public int? BootMethod;
        [JsonProperty("change_node_name")] public bool ChangeNodeName;
        [JsonProperty("node_name")] public string NodeName;
        [JsonProperty("change_location")] public bool ChangeLocation;
        [JsonProperty("location")] public string Location;
        [JsonProperty("change_contact")] public bool ChangeContact;
        [JsonProperty("contact")] public string Contact;
    }
        
    public class ConfigureUnConfiguredDevice
    {
        [JsonProperty("mac_address")] public string MacAddress;
        [JsonProperty("ip_address")] public string IpAddress;
        [JsonProperty("subnet_mask")] public string SubnetMask;
        [JsonProperty("gateway")] public string Gateway;
        [JsonProperty("boot_method")] public int BootMethod;
        [JsonProperty("device_maker")] public DeviceMaker DeviceMaker;
    }

    public class SetDevicePassword
    {
        [JsonProperty("device_password")] public string DevicePassword;
    }

    public class RebootDevice
    {
        /// <summary>
        /// A plain bool, like ResetDevice.Reset, so an absent key reads as false.
        /// </summary>
        [JsonProperty("reboot")] public bool Reboot;
    }
    
    public class ResetDevice
    {
        [JsonProperty("reset")] public bool Reset;
    }
        
    public class DeviceActionUsb
    {
        [JsonProperty("configure_usb_settings")] public ConfigureUsbSettings ConfigureUsbSettings;
    }
    
    /// <summary>
    /// Holds only location and contact strings, the USB counterpart of the matching
    /// ConfigureNetworkSettings values.
    /// </summary>
    public class ConfigureUsbSettings
    {
        [JsonProperty("location")] public string Location;
        [JsonProperty("contact")] public string Contact;
    }

    /// <summary>
    /// One nullable member per common action. A JSON text normally fills only the actions it
    /// requests.
    /// </summary>
    public class DeviceActionCommon
    {
        [JsonProperty("send")] public Send Send;
        [JsonProperty("retrieve_device_setting_file")] public RetrieveDeviceSettingFile RetrieveDeviceSettingFile;
        [JsonProperty("apply_device_setting_file")] public ApplyDeviceSettingFile ApplyDeviceSettingFile;
        [JsonProperty("auto_check_firmware_update")] public AutoCheckFirmwareUpdate AutoCheckFirmwareUpdate;
        [JsonProperty("manage_solution")] public ManageSolution ManageSolution;
        [JsonProperty("add_device")] public AddDevice AddDevice;
        [JsonProperty("export_discovery_automation_data")] public ExportDiscoveryAutomationData ExportDiscoveryAutomationData;
        [JsonProperty("import_discovery_automation_data")] public ImportDiscoveryAutomationData ImportDiscoveryAutomationData;
        [JsonProperty("export_application_data")] public ExportApplicationData ExportApplicationData;
        [JsonProperty("import_application_data")] public ImportApplicationData ImportApplicationData;
        [JsonProperty("brother_online_registration")] public BrotherOnlineRegistration BrotherOnlineRegistration;
        [JsonProperty("apply_profile")] public ApplyProfile ApplyProfile;
        /// <summary>
        /// Written under the key "Auto_Configuration", which differs in casing from the other
        /// snake_case keys. Readers must use that exact key when writing JSON by hand.
        /// </summary>
        [JsonProperty("Auto_Configuration")] public AutoConfiguration AutoConfiguration;
        [JsonProperty("device_master_settings")] public DeviceMasterSettings DeviceMasterSettings;
        [JsonProperty("manage_certificate")] public ManageCertificate ManageCertificate;
        [JsonProperty("mapply")] public Mapply Mapply;

        /// <summary>Sub ids of a device (Snmp) task; 010 runs 6 as the initial password change.</summary>
        public static class DeviceActionSubtype
        {
            /// <summary>
            /// These are const fields, so their values are copied into calling assemblies at
            /// compile time. Changing a number requires those callers to be rebuilt.
            /// </summary>
            public const int ApplyNetworkConfig = 1, ConfigureIp = 2, ChangeDevicePassword = 3, Reboot = 4, ResetNetworkSettings = 5, SetDevicePassword = 6;
        }

        /// <summary>Sub ids of a client PC task.</summary>
        public static class ClientActionSubType
        {
            /// <summary>
            /// Each value is cast from DeviceActionScenarioData.ClientSubType, so these ids follow
            /// that enum's numbers. For example, UploadSettings equals
            /// (int)ClientSubType.SettingsUploadRegisterNow.
            /// </summary>
            public const int UploadSettings = (int)DeviceActionScenarioData.ClientSubType.SettingsUploadRegisterNow, DiscoverClientDevice = (int)DeviceActionScenarioData.ClientSubType.RequestToDiscover,
                UpdateClientInfo = (int)DeviceActionScenarioData.ClientSubType.UpdateSasKey, ChangeClientSettingLockPassword = (int)DeviceActionScenarioData.ClientSubType.SettingLock;
        }
    }

    public class Send
    {
        /// <summary>
        /// Without a string enum converter, Newtonsoft writes ActionType as its integer value.
        /// </summary>
        [JsonProperty("action_type")] public DeviceActionScenarioData.ActionType ActionType;
        /// <summary>
        /// Three payload slots sit beside ActionType, and which one a reader uses is not decided in
        /// this class.
        /// </summary>
        [JsonProperty("send_file")] public SendFile SendFile;
        [JsonProperty("send_crypt_pjl")] public SendCryptPjl SendCryptPjl;
        [JsonProperty("apply_device_setting_file")] public ApplyDeviceSettingFile ApplyDeviceSettingFile;
    }

    public class SendFile
    {
        [JsonProperty("file")] public string File;
        [JsonProperty("is_firmware_update")] public bool IsFirmwareUpdate;
    }
    
    public class SendCryptPjl
    {
        [JsonProperty("file")] public string File;
        [JsonProperty("solution_provider_id")] public string SolutionProviderId;
    }

    public class RetrieveDeviceSettingFile
    {
        /// <summary>
        /// NeedOutputFile's initializer means a JSON text without need_output_file keeps the value
        /// true.
        /// </summary>
        [JsonProperty("output")] public string Output;
        /// <summary>False when the retrieved settings are kept in RetrieveResults instead of files (010).</summary>
        [JsonProperty("need_output_file")] public bool NeedOutputFile = true;
        /// <summary>
        /// JsonIgnore keeps these raw bytes out of any serialized text. The dictionary stays null
        /// until code assigns it.
        /// </summary>
        [JsonIgnore] public System.Collections.Generic.Dictionary<string, byte[]> RetrieveResults;
        [JsonProperty("is_check_all")] public bool IsCheckAll;
        /// <summary>
        /// A list of DeployData.RetrieveItem; IsCheckAll is a separate flag beside it.
        /// </summary>
        [JsonProperty("backup_items")] public List<DeployData.RetrieveItem> BackupItems;
        [JsonProperty("exclude_device_specific_settings")] public bool ExcludeDeviceSpecificSettings;
    }

    public class ApplyDeviceSettingFile
    {
        [JsonProperty("setting_file")] public string SettingFile;
        [JsonProperty("edpk_password")] public string EdpkPassword;
        /// <summary>The authority level the setting file asks for (read by 010).</summary>
        [JsonProperty("authority_level")] public int AuthorityLevel;
    }

    public class AutoCheckFirmwareUpdate
    {
        [JsonProperty("auto_check")] public bool AutoCheck;
        /// <summary>
        /// A list of path strings that travels with the AutoCheck flag.
        /// </summary>
        [JsonProperty("file_path_list")] public List<string> FilePathList;
    }
}
