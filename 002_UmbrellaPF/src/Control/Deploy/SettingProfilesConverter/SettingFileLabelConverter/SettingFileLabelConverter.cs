using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.Deploy.SettingProfilesConverter.SettingFileLabelConverter
{
    /// <summary>
    /// The columns a setting profiles list (CSV) may hold.
    /// </summary>
    public enum CsvLabelType
    {
        /// <summary>
        /// Each member needs an entry in Titles and a property of the same name in
        /// SettingProfilesCsvMapData, because GetLabelTitle and GetMapProperty depend on both.
        /// </summary>
        ModelName,
        SerialNumber,
        ConnectionInterface,
        MACAddressOrVendorID,
        NodeNameOrProductID,
        IPAddress,
        PasswordProtected,
        DevicePassword,
        JsonSchemaVersion,
        SettingFilePath,
        SettingFilePassword,
        IsSettingFileJson,
        ExtraLanNodeName,
        ExtraWLanNodeName,
        ExtraLocation,
        ExtraContact,
    }

    /// <summary>
    /// Header title of each column and the SettingProfilesCsvMapData property it fills.
    /// </summary>
    public static class CsvLabelTypeHelper
    {
        /// <summary>
        /// A member with no entry here makes GetLabelTitle throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<CsvLabelType, string> Titles = new Dictionary<CsvLabelType, string>
        {
            { CsvLabelType.ModelName, "Model Name" },
            { CsvLabelType.SerialNumber, "Serial Number" },
            { CsvLabelType.ConnectionInterface, "Interface (USB/NETWORK_IPV4)" },
            { CsvLabelType.MACAddressOrVendorID, "MAC Address/Vendor ID" },
            { CsvLabelType.NodeNameOrProductID, "Node Name/Product ID" },
            { CsvLabelType.IPAddress, "IP Address" },
            { CsvLabelType.PasswordProtected, "Protected by password" },
            { CsvLabelType.DevicePassword, "Password" },
            { CsvLabelType.JsonSchemaVersion, "Json Schema" },
            { CsvLabelType.SettingFilePath, "File Path" },
            { CsvLabelType.SettingFilePassword, "Package Password" },
            { CsvLabelType.IsSettingFileJson, "Json File" },
            { CsvLabelType.ExtraLanNodeName, "Node Name (Wired LAN)" },
            { CsvLabelType.ExtraWLanNodeName, "Node Name (Wireless LAN)" },
            { CsvLabelType.ExtraLocation, "Location" },
            { CsvLabelType.ExtraContact, "Contact" },
        };

        public static string GetLabelTitle(CsvLabelType label) => Titles[label];

        /// <summary>
        /// The property name is the enum member's name. Renaming a member or a
        /// SettingProfilesCsvMapData property on its own breaks the column mapping.
        /// </summary>
        public static string GetMapProperty(CsvLabelType label) => label.ToString();
    }

    /// <summary>
    /// One CSV row as text, one property per CsvLabelType (same names).
    /// </summary>
    public class SettingProfilesCsvMapData
    {
        /// <summary>
        /// Property names must stay equal to the CsvLabelType member names.
        /// </summary>
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string ConnectionInterface { get; set; }
        public string MACAddressOrVendorID { get; set; }
        public string NodeNameOrProductID { get; set; }
        public string IPAddress { get; set; }
        public string PasswordProtected { get; set; }
        public string DevicePassword { get; set; }
        public string JsonSchemaVersion { get; set; }
        public string SettingFilePath { get; set; }
        public string SettingFilePassword { get; set; }
        public string IsSettingFileJson { get; set; }
        public string ExtraLanNodeName { get; set; }
        public string ExtraWLanNodeName { get; set; }
        public string ExtraLocation { get; set; }
        public string ExtraContact { get; set; }
    }

    /// <summary>
    /// Turns a CSV row into a SettingProfile and back. A relative setting file path is taken from
    /// the list file's folder; USB rows carry vendor and product IDs where network rows carry the
    /// MAC address and node name.
    /// </summary>
    public static class SettingProfilesCsvMapDataHelper
    {
        public static SettingProfile ToSettingProfile(SettingProfilesCsvMapData data, string settingFilePath, Dictionary<DeviceInterface.ConnectionType, string> interfaceTypes)
        {
            // With no match, FirstOrDefault yields a default pair whose Value is null, so the null
            // check maps the row to Unknown. The match ignores case, so "usb" and "USB" are the
            // same.
            var connection = interfaceTypes.FirstOrDefault(e => string.Equals(e.Value, data.ConnectionInterface, StringComparison.OrdinalIgnoreCase));
            var deviceInterface = new DeviceInterface
            {
                Connection = connection.Value == null ? DeviceInterface.ConnectionType.Unknown : connection.Key,
                IPAddress = data.IPAddress,
            };
            if (deviceInterface.Connection == DeviceInterface.ConnectionType.USB)
            {
                // Only decimal integers parse. An empty cell, or a hex form such as "1A", gives 0.
                deviceInterface.VendorID = int.TryParse(data.MACAddressOrVendorID, out var vid) ? vid : 0;
                deviceInterface.ProductID = int.TryParse(data.NodeNameOrProductID, out var pid) ? pid : 0;
            }
            else
            {
                // Every connection other than USB, Unknown included, reads these two cells as the
                // MAC address and node name.
                deviceInterface.MACAddress = data.MACAddressOrVendorID;
                deviceInterface.NodeName = data.NodeNameOrProductID;
            }

            // A missing password becomes an empty string. PasswordProtected accepts "true" or
            // "false" in any case and is null (unknown) otherwise. A schema that isn't an integer
            // becomes JsonSchemaVersionNotChecked, which is written back as an empty cell.
            var device = new DeviceProfile
            {
                ModelName = data.ModelName,
                SerialNumber = data.SerialNumber,
                Interface = deviceInterface,
                DevicePassword = data.DevicePassword ?? string.Empty,
                PasswordProtected = bool.TryParse(data.PasswordProtected, out var isProtected) ? isProtected : (bool?)null,
                JsonSchemaVersion = int.TryParse(data.JsonSchemaVersion, out var version) ? version : DeviceProfile.JsonSchemaVersionNotChecked,
            };

            // With no file path the row has no SettingFileData, and the Extra columns are not read
            // at all.
            SettingFileData file = null;
            if (!string.IsNullOrEmpty(data.SettingFilePath))
            {
                // A relative path is resolved against the list file's folder: list
                // "C:\lists\a.csv" and cell "cfg\x.json" give "C:\lists\cfg\x.json". Without a
                // list path, FileInfo resolves it against the current directory.
                var path = Path.IsPathRooted(data.SettingFilePath) || string.IsNullOrEmpty(settingFilePath)
                    ? data.SettingFilePath
                    : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingFilePath)) ?? string.Empty, data.SettingFilePath);
                var extra = new ExtraSettingProfile
                {
                    LanNodeName = data.ExtraLanNodeName,
                    WlanNodeName = data.ExtraWLanNodeName,
                    Location = data.ExtraLocation,
                    Contact = data.ExtraContact,
                };
                // The test is against null only, so an empty Extra cell still counts as present.
                var hasExtra = extra.LanNodeName != null || extra.WlanNodeName != null || extra.Location != null || extra.Contact != null;
                file = new SettingFileData(new FileInfo(path), hasExtra ? extra : null);
            }

            // SettingPassword is never null; a missing cell becomes an empty string.
            return new SettingProfile
            {
                DeviceInformation = device,
                SettingFileData = file,
                SettingPassword = data.SettingFilePassword ?? string.Empty,
            };
        }

        public static SettingProfilesCsvMapData ToSettingProfilesCsvMapData(SettingProfile profile, string settingFilePath, Dictionary<DeviceInterface.ConnectionType, string> interfaceTypes)
        {
            var device = profile.DeviceInformation;
            var deviceInterface = device?.Interface;
            // False when there is no device or interface, so the MAC and node name branches are
            // taken and yield null.
            var isUsb = deviceInterface?.Connection == DeviceInterface.ConnectionType.USB;
            string interfaceName = null;
            if (deviceInterface != null)
            {
                // A connection type with no title leaves interfaceName null, and ToSettingProfile
                // reads that back as Unknown.
                interfaceTypes.TryGetValue(deviceInterface.Connection, out interfaceName);
            }
            // USB IDs are written in decimal so that int.TryParse reads them back. SettingFilePath
            // is written as a full path, so a round trip doesn't keep a relative path.
            // IsSettingFileJson is "True" only for a ".json" extension, in any case.
            return new SettingProfilesCsvMapData
            {
                ModelName = device?.ModelName,
                SerialNumber = device?.SerialNumber,
                ConnectionInterface = interfaceName,
                MACAddressOrVendorID = isUsb ? deviceInterface.VendorID.ToString() : deviceInterface?.MACAddress,
                NodeNameOrProductID = isUsb ? deviceInterface.ProductID.ToString() : deviceInterface?.NodeName,
                IPAddress = deviceInterface?.IPAddress,
                PasswordProtected = device?.PasswordProtected?.ToString(),
                DevicePassword = device?.DevicePassword,
                JsonSchemaVersion = device == null || device.JsonSchemaVersion == DeviceProfile.JsonSchemaVersionNotChecked ? null : device.JsonSchemaVersion.ToString(),
                SettingFilePath = profile.SettingFileData?.FullName,
                SettingFilePassword = profile.SettingPassword,
                IsSettingFileJson = profile.SettingFileData == null ? null
                    : string.Equals(profile.SettingFileData.Extension, ".json", StringComparison.OrdinalIgnoreCase).ToString(),
            };
        }
    }
}
