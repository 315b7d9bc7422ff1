/*
 * Supplies canned data for a demo mode: a fixed list of eight device profiles and a matching list
 * of setting profiles. Both public methods build fresh objects on every call, so callers may
 * change the lists without affecting later calls. The setting list is derived from the device
 * list, pairing each device with a numbered setting file name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Umbrella.Common.Data.Deploy;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    public static class DemoModeService
    {
        /// <summary>
        /// Composite format for setting file names; its single placeholder takes a 1-based index,
        /// giving Setting1.json for the first device.
        /// </summary>
        const string settingFileFormat = "Setting{0}.json";

        public static List<DeviceProfile> GetDummyDeviceProfileList()
        {
            return GetFixedDummyDeviceProfileList();
        }

        public static List<SettingProfile> GetDummySettingProfileList()
        {
            return GetFixedDummySettingProfileList();
        }

        /// <summary>
        /// Builds eight profiles in a fixed order. Six are wired entries with node name, IP address
        /// and MAC address, and two have an unknown connection and leave those fields unset.
        /// </summary>
        private static List<DeviceProfile> GetFixedDummyDeviceProfileList()
        {
            var infs = new List<DeviceProfile>();
            // The same two locals are reassigned for each entry; each Add stores the newly created
            // profile, so later reassignments do not change items already in the list.
            DeviceInterface inf;
            DeviceProfile newProfile;

            inf = new DeviceInterface()
            {
                NodeName = "demo-node-01.example",
                Connection = DeviceInterface.ConnectionType.Wired,
                IPAddress = "10.135.102.75",
                MACAddress = "A1:A1:A1:A1:A1"
            };
            newProfile = new DeviceProfile
            {
                Interface = inf,
                ModelName = "MFC-J6935DW",
                SerialNumber = "SERIALNO01"
            };
            infs.Add(newProfile);

            inf = new DeviceInterface()
            {
                NodeName = "demo-node-02.example",
                Connection = DeviceInterface.ConnectionType.Wired,
                IPAddress = "10.135.150.25",
                MACAddress = "B2:B2:B2:B2:B2"
            };
            newProfile = new DeviceProfile
            {
                Interface = inf,
                ModelName = "MFC-J5330DW",
                SerialNumber = "SERIALNO02"
            };
            infs.Add(newProfile);

            inf = new DeviceInterface()
            {
                NodeName = "demo-node-03.example",
                Connection = DeviceInterface.ConnectionType.Wired,
                IPAddress = "10.135.102.79",
                MACAddress = "C3:C3:C3:C3:C3"
            };
            newProfile = new DeviceProfile
            {
                Interface = inf,
                ModelName = "MFC-J4910CDW",
                SerialNumber = "SERIALNO03"
            };
            infs.Add(newProfile);

            // Fourth entry: only the connection type is set, so node name, IP and MAC stay at
            // their defaults, giving the demo a device without network details.
            inf = new DeviceInterface()
            {
                Connection = DeviceInterface.ConnectionType.Unknown
            };
            newProfile = new DeviceProfile
            {
                Interface = inf,
                ModelName = "MFC-9560CDW",
                SerialNumber = "SERIALNO04"
            };
            infs.Add(newProfile);

            inf = new DeviceInterface()
            {
                NodeName = "demo-node-05.example",
                Connection = DeviceInterface.ConnectionType.Wired,
                IPAddress = "10.135.157.197",
                MACAddress = "D4:D4:D4:D4:D4"
            };
            newProfile = new DeviceProfile
            {
                Interface = inf,
                ModelName = "MFC-8520DN",
                SerialNumber = "SERIALNO05"
            };
            infs.Add(newProfile);

            inf = new DeviceInterface()
            {
                NodeName = "demo-node-06.example",
                Connection = DeviceInterface.ConnectionType.Wired,
                IPAddress = "10.135.102.202",
                MACAddress = "E5:E5:E5:E5:E5"
            };
            newProfile = new DeviceProfile
            {
                Interface = inf,
                ModelName = "MFC-7840W",
                SerialNumber = "SERIALNO06"
            };
            infs.Add(newProfile);

            inf = new DeviceInterface()
            {
                NodeName = "demo-node-07.example",
                Connection = DeviceInterface.ConnectionType.Wired,
                IPAddress = "10.135.45.171",
                MACAddress = "F6:F6:F6:F6:F6"
            };
            newProfile = new DeviceProfile
            {
                Interface = inf,
                ModelName = "MFC-9340DW",
                SerialNumber = "SERIALNO07"
            };
            infs.Add(newProfile);

            // Eighth entry, again with an unknown connection and no network fields.
            inf = new DeviceInterface()
            {
                Connection = DeviceInterface.ConnectionType.Unknown
            };
            newProfile = new DeviceProfile
            {
                Interface = inf,
                ModelName = "MFC-J870N",
                SerialNumber = "SERIALNO08"
            };
            infs.Add(newProfile);
            return infs;
        }

        private static List<SettingProfile> GetFixedDummySettingProfileList()
        {
            // Counter captured by the projection below; the pre-increment makes the first profile
            // use 1.
            int index = 0;
            // ToList runs the projection exactly once, so the counter advances from 1 to 8 in list
            // order, giving Setting1.json to Setting8.json. Each FileInfo is only named from the
            // bare file name, resolved against the current working directory; nothing is read or
            // checked for existence here.
            var settingProfiles = GetFixedDummyDeviceProfileList().Select(e => new SettingProfile
            {
                DeviceInformation = e,
                SettingFileData = new SettingFileData(new FileInfo(string.Format(CultureInfo.InvariantCulture, settingFileFormat, ++index)), extraData: null)
            }).ToList();

            return settingProfiles;
        }
    }
}
