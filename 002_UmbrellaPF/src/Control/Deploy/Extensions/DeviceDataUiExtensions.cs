using System.Collections.Generic;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Deploy.SettingProfilesConverter.SettingFileLabelConverter;

namespace Umbrella.PF.Control.Deploy.Extensions
{
    /// <summary>
    /// DeviceDataUi extension methods
    /// </summary>
    public static class DeviceDataUiExtensions
    {
        /// <summary>
        /// A row of a device list export as a setting profile: a network device with no setting
        /// file, device password or checked schema version, as a profiles list row leaves them.
        /// </summary>
        public static SettingProfile ToSettingProfile(this DeviceDataUi deviceDataUi)
        {
            var data = new SettingProfilesCsvMapData
            {
                ModelName = deviceDataUi.ModelName,
                SerialNumber = deviceDataUi.SerialNumber,
                ConnectionInterface = nameof(DeviceInterface.ConnectionType.Network_IPv4),
                MACAddressOrVendorID = deviceDataUi.MacAddress,
                NodeNameOrProductID = deviceDataUi.NodeName,
                IPAddress = deviceDataUi.IpAddress,
            };
            return SettingProfilesCsvMapDataHelper.ToSettingProfile(data, null,
                new Dictionary<DeviceInterface.ConnectionType, string> { { DeviceInterface.ConnectionType.Network_IPv4, data.ConnectionInterface } });
        }
    }
}
