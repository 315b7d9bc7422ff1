/*
 * Newtonsoft.Json data classes for device action scenario parameters, each field bound to the
 * snake_case key in its JsonProperty attribute. The parameters cover profile deployment,
 * certificate management, MIB reads by OID and client-side actions. ClientActionCommon nests three
 * of the other classes, so its JSON holds one sub-object per key.
 */
using Newtonsoft.Json;

namespace Umbrella.Common.Data.DeviceActionScenario
{
    public class Mapply
    {
        [JsonProperty("deployment_profile_path")]
        public string DeploymentProfilePath;

        [JsonProperty("zip_password")]
        public string ZipPassword;

        [JsonProperty("mapply_profiles")]
        public string MapplyProfiles;

    }

    public class ManageCertificate
    {
        [JsonProperty("manage_certificate_profile")]
        public string ManageCertificateProfile;

        /// <summary>
        /// The C# name differs from the JSON key, so renaming the field is harmless but changing
        /// the attribute string changes the JSON format.
        /// </summary>
        [JsonProperty("manage_certificate_entity")]
        public string ManageCertificateProfileEntity;
    }

    public class CloudConnectionMibGet
    {
        [JsonProperty("oids")]
        public System.Collections.Generic.List<string> Oids;
    }

    public class ClientActionCommon
    {
        /// <summary>
        /// A key missing from the JSON leaves the matching field null after deserialization, so
        /// each of these may be null.
        /// </summary>
        [JsonProperty("update_saskey")]
        public UpdateSasKey UpdateSasKey;

        [JsonProperty("client_setting")]
        public SettingsUpLoad SettingsUpLoad;

        [JsonProperty("change_settinglock_password")]
        public ChangeSettingLockPassword ChangeSettingLockPassword;
    }

    public class UpdateSasKey
    {
        [JsonProperty("blob_url")]
        public string BlobUrl;

        [JsonProperty("table_url")]
        public string TableUrl;
    }

    public class SettingsUpLoad
    {
        [JsonProperty("settings_string")]
        public string SettingsString;
    }

    public class ChangeSettingLockPassword
    {
        [JsonProperty("current_settinglock_password")]
        public string CurrentSettingLockPassword;

        [JsonProperty("new_settinglock_password")]
        public string NewSettingLockPassword;
    }
}
