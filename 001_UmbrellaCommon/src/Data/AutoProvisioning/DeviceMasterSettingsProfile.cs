using System.ComponentModel.DataAnnotations.Schema;
using Umbrella.Common.Data.Db;

namespace Umbrella.Common.Data.AutoProvisioning
{
    /// <summary>
    /// A device master settings profile: the settings file applied to the devices assigned to it.
    /// Kept in the DeviceMasterSettingsProfile table.
    /// </summary>
    [Table("DeviceMasterSettingsProfile")]
    public class DeviceMasterSettingsProfile
    {
        /// <summary>
        /// A new instance gets a fresh 32-character hex key (a GUID without hyphens). Loading a
        /// stored row overwrites it.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeTextPrimaryKey)]
        public string ProfileId { get; set; } = System.Guid.NewGuid().ToString().Replace("-", string.Empty);

        // the members the service (010) reads; the nested settings are kept as JSON text
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool Active { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Name { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DevicePassword { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool UpdateToLatestFirmware { get; set; }

        [NotMapped]
        public Umbrella.Common.Data.DeviceActionScenario.ApplyDeviceSettingFile SettingsFile { get; set; } = new Umbrella.Common.Data.DeviceActionScenario.ApplyDeviceSettingFile();
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SettingsFileString
        {
            // This is built from SettingsFile on every read, so the stored text always matches the
            // current object.
            get => Umbrella.Common.Util.JsonUtil.Serialize(SettingsFile);
            // Null or empty text gives a default settings file instead of a failed parse.
            set => SettingsFile = string.IsNullOrEmpty(value) ? new Umbrella.Common.Data.DeviceActionScenario.ApplyDeviceSettingFile() : Umbrella.Common.Util.JsonUtil.Deserialize<Umbrella.Common.Data.DeviceActionScenario.ApplyDeviceSettingFile>(value);
        }

        [NotMapped]
        public Umbrella.Common.Data.DeviceActionScenario.ScheduleParameter ScheduleParameter { get; set; } = new Umbrella.Common.Data.DeviceActionScenario.ScheduleParameter();
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ScheduleParameterString
        {
            // This is the same JSON round trip as SettingsFileString, and empty text likewise
            // gives a default schedule.
            get => Umbrella.Common.Util.JsonUtil.Serialize(ScheduleParameter);
            set => ScheduleParameter = string.IsNullOrEmpty(value) ? new Umbrella.Common.Data.DeviceActionScenario.ScheduleParameter() : Umbrella.Common.Util.JsonUtil.Deserialize<Umbrella.Common.Data.DeviceActionScenario.ScheduleParameter>(value);
        }

        [NotMapped]
        public long? DeviceMasterSettingsId { get; set; }
    }
}
