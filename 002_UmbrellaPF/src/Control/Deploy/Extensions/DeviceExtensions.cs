/*
 * Converts between the shared DeviceData record and this module's DeviceProfile in both
 * directions. The communication type picks which address fields are copied: vendor and product ids
 * for USB, IP, node name and MAC for network. Unset values use sentinels on one side and nulls or
 * defaults on the other: -1 versus a null schema version, 0 for an unparsable id, false for an
 * unknown password lock. HasRtc and the DeviceInterface flags are not read or set by either
 * method.
 */
using System.Globalization;
using Umbrella.Common.Data.Device;

namespace Umbrella.PF.Control.Deploy.Extensions;

public static class DeviceExtensions
{
    public static DeviceProfile ToDeviceProfile(this DeviceData device)
    {
        DeviceInterface deviceInterface = new DeviceInterface();
        // A CommunicationType not listed leaves Connection at the enum's zero value, USB.
        switch (device.CommunicationType)
        {
            case CommunicationType.Usb:
                deviceInterface.Connection = DeviceInterface.ConnectionType.USB;
                // A null or non-numeric id becomes 0, e.g. "abc" gives VendorID 0.
                deviceInterface.VendorID = int.TryParse(device.VendorId, out int vid) ? vid : 0;
                deviceInterface.ProductID = int.TryParse(device.ProductId, out int pid) ? pid : 0;
                break;
            case CommunicationType.Network:
                // Network data always maps to IPv4; no path here produces IPv6.
                deviceInterface.Connection = DeviceInterface.ConnectionType.Network_IPv4;
                deviceInterface.IPAddress = device.Ip;
                deviceInterface.NodeName = device.NodeName;
                deviceInterface.MACAddress = device.MacAddress;
                break;
            case CommunicationType.Detect:
                deviceInterface.Connection = DeviceInterface.ConnectionType.Unknown;
                break;
        }

        DeviceProfile profile = new DeviceProfile
        {
            ModelName = device.ModelName,
            SerialNumber = device.Serial
        };
        // Only the one named maker value gets a manufacturer string; every other maker gets an
        // empty string, which ToDeviceData maps back to Others.
        profile.Manufacturer = device.DeviceMaker == DeviceMaker.CompanyBrother ? @"Brother" : string.Empty;
        profile.ModelType = device.ModelType;
        profile.Location = device.Location;
        profile.FirmwareInformation = device.MainFirmwareVersion;
        profile.Interface = deviceInterface;
        profile.DevicePassword = device.DevicePassword;
        profile.JsonSchemaVersion =
            device.SchemaVersion.HasValue ? device.SchemaVersion.GetValueOrDefault() : DeviceProfile.JsonSchemaVersionNotChecked;
        profile.PasswordProtected = device.IsPasswordLock;

        return profile;
    }
    
    public static DeviceData ToDeviceData(this DeviceProfile profile)
    {
        // A null PasswordProtected becomes false; the maker is decided by a case-sensitive
        // substring test, so a null or differently spelled Manufacturer becomes Others; the -1
        // marker becomes a null SchemaVersion.
        var device = new DeviceData
        {
            ModelName = profile.ModelName,
            Serial = profile.SerialNumber,
            ModelType = profile.ModelType,
            Location = profile.Location,
            IsPasswordLock = profile.PasswordProtected ?? false,
            DevicePassword = profile.DevicePassword,
            DeviceMaker =
                profile.Manufacturer != null && profile.Manufacturer.Contains("Brother")
                    ? DeviceMaker.CompanyBrother
                    : DeviceMaker.Others,
            SchemaVersion =
                profile.JsonSchemaVersion == DeviceProfile.JsonSchemaVersionNotChecked
                    ? (int?)null
                    : profile.JsonSchemaVersion,
            MainFirmwareVersion = profile.FirmwareInformation
        };

        // A null Interface or any connection other than USB and IPv4 (IPv6, Bluetooth, Unknown,
        // Netbios) becomes Detect with no address fields; the IP, Wired and NativeStateMonitor
        // aliases equal IPv4 and take the network case.
        switch (profile.Interface?.Connection)
        {
            case DeviceInterface.ConnectionType.USB:
                device.CommunicationType = CommunicationType.Usb;
                // Written with the invariant culture, so an id that failed to parse earlier comes
                // back as "0".
                device.VendorId = profile.Interface.VendorID.ToString(CultureInfo.InvariantCulture);
                device.ProductId = profile.Interface.ProductID.ToString(CultureInfo.InvariantCulture);
                break;
            case DeviceInterface.ConnectionType.Network_IPv4:
                device.CommunicationType = CommunicationType.Network;
                device.Ip = profile.Interface.IPAddress;
                device.NodeName = profile.Interface.NodeName;
                device.MacAddress = profile.Interface.MACAddress;
                break;
            default:
                device.CommunicationType = CommunicationType.Detect;
                break;
        }

        return device;
    }
}
