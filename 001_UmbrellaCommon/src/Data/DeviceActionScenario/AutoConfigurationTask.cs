/*
 * Bundles the steps of an automatic configuration run into one JSON payload. The steps are the
 * current device password, a new password, firmware check, solution activation, custom UI,
 * profile, online registration, and a list of sends. Each step is a nullable sub-object.
 * SendListString mirrors SendList as JSON text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.DeviceActionScenario
{
    public class AutoConfigurationTask
    {
        [JsonIgnore] public string SendListString
        {
            get => JsonUtil.GetStringFromClassList(SendList);
            // Assigning the string replaces SendList entirely; it does not merge into the existing
            // list.
            set => SendList = JsonUtil.GetClassListFromString<Send>(value);
        }
        
        [JsonProperty("current_device_password")] public string CurrentDevicePassword;
        [JsonProperty("set_device_password")] public SetDevicePassword SetDevicePassword;
        [JsonProperty("firmware_update")] public AutoCheckFirmwareUpdate FirmwareUpdate;
        [JsonProperty("activate_light_solution")] public ActivateLightSolution ActivateLightSolution;
        [JsonProperty("deploy_custom_ui")] public DeployCustomUi DeployCustomUi;
        [JsonProperty("apply_profile")] public ApplyProfile ApplyProfile;
        [JsonProperty("brother_online_registration")] public BrotherOnlineRegistration BrotherOnlineRegistration;
        [JsonProperty("send_list")] public List<Send> SendList = new List<Send>();
    }
}
