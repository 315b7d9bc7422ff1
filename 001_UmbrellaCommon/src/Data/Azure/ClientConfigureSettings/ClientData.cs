/*
 * Represents one client's stored settings row for a single Azure profile. The row carries the raw
 * setting JSON, a last-update time persisted as invariant-culture text, and a comma-joined list of
 * machine ids. Generate builds a row from the client's reported info and fills the machine ids
 * from the devices that belong to that client and profile. ClientSetting decodes the stored JSON
 * on demand instead of caching it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.Azure.ClientConfigureSettings
{
    [Table("Client")]
    public class ClientData
    {
        [Db(DbAttribute.DbAttributeType.DbTypeTextPrimaryKey)]
        public string ClientPrimaryId { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileId { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileName { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientId { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientName { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientSettingString { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LastUpdateDateString
        {
            get { return LastUpdateDateTime.ToString(CultureInfo.InvariantCulture); }
            // Null or unparseable text becomes DateTimeOffset.MinValue. Because the written form
            // keeps only whole seconds, sub-second precision does not survive a save and load.
            set { LastUpdateDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset date) ? date : DateTimeOffset.MinValue; }
        }

        [NotMapped]
        public DateTimeOffset LastUpdateDateTime { get; set; }

        [NotMapped]
        public List<string> MachineIdList = new List<string>();

        private string _machineIdsString = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MachineIdsString
        {
            get
            {
                // Each read rejoins the current list and refreshes the backing field, so edits to
                // MachineIdList show up without re-assigning. A null list is stored as an empty
                // string.
                return _machineIdsString = MachineIdList == null ? string.Empty : string.Join(",", MachineIdList);
            }
            set
            {
                _machineIdsString = value;
                // Splitting drops empty pieces, so "a,,b," becomes [a, b] and an empty string
                // gives an empty list. Duplicate ids are kept as they are.
                MachineIdList = (_machineIdsString != null) ? _machineIdsString.Split(',').Where(item => !string.IsNullOrEmpty(item)).ToList() : new List<string>();
            }
        }

        [NotMapped]
        [JsonIgnore]
        public ClientSetting ClientSetting
        {
            get
            {
                // The JSON is deserialized again on every access, so changes made to the returned
                // object are not written back to ClientSettingString.
                return JsonUtil.Deserialize<ClientSetting>(ClientSettingString);
            }
        }

        public static ClientData Generate(string clientId, (string SettingString, string ClientName, DateTimeOffset ClientDate) clientInfo, ConfigurationSectionAzureProfile profile, List<DeviceData> azureDeviceList)
        {
            var clientSetting =
                        new ClientData
                        {
                            ClientPrimaryId = DeviceDataUtil.MakeMachineId(clientId, profile.ProfileId),
                            ProfileId = profile.ProfileId,
                            ProfileName = profile.ProfileName,
                            ClientId = clientId,
                            ClientName = clientInfo.ClientName,
                            ClientSettingString = clientInfo.SettingString,
                            LastUpdateDateTime = clientInfo.ClientDate
                        };

            // Only devices whose AzureProfiles contain this profile and whose ClientId matches are
            // considered, and the executability check then filters them further. ToList is needed
            // because ForEach is a List method. Both azureDeviceList and profile must be non-null.
            azureDeviceList.Where(d => d.AzureProfiles.Contains(profile.ProfileId) && d.ClientId == clientId)
                .ToList()
                .ForEach(dev =>
                {
                    if (DeviceDataHelper.IsExecutableDevice(dev, true))
                    {
                        clientSetting.MachineIdList.Add(dev.MachineId);
                    }
                });

            return clientSetting;
        }
    }
}
