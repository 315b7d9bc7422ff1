using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.SmartFilter;
using Umbrella.Common.Util;
using Xunit;

// The devices 014 picks by their connection: its smart filters' targets, and the local devices its
// delete and update buttons act on (client and cloud-connected devices are reached through Azure).
public class DeviceTargetsFor014Tests
{
    private static readonly List<DeviceData> Devices = new List<DeviceData>
    {
        new DeviceData { Serial = "net", CommunicationType = CommunicationType.Network, ConnectionType = ConnectionType.Network },
        new DeviceData { Serial = "usb", CommunicationType = CommunicationType.Usb, ConnectionType = ConnectionType.Usb },
        new DeviceData { Serial = "client", CommunicationType = CommunicationType.Network, ConnectionType = ConnectionType.EdgeClient },
        new DeviceData { Serial = "cloud", CommunicationType = CommunicationType.Network, ConnectionType = ConnectionType.CloudConnection },
    };

    [Fact]
    public void ClientsOnlySmartFilterSavedAndReadBackKeepsOnlyClientDevices()
    {
        // As the smart filter dialog sets it: Network and USB unchecked, clients checked.
        var filter = new ConfigurationSectionSmartFilter { ConditionsTargetNetwork = false, ConditionsTargetUsb = false, ConditionsTargetClient = true };
        filter.CheckAndSet(f => f.GroupName, "clients");
        var config = new ConfigurationControl();
        config.SectionSmartFilter.Add(filter);
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
        Assert.Equal(0, config.SetFile(path).Item1);

        var reread = new ConfigurationControl();
        reread.GetFileWithErrorCode(path);

        Assert.Equal(new[] { "client" }, SmartFilter.DoSmartFilter(reread.SectionSmartFilter.Single(), Devices).Select(d => d.Serial));
    }

    [Fact]
    public void OnlyNetworkAndUsbDevicesAreLocal()
    {
        Assert.Equal(new[] { "net", "usb" }, Devices.Where(d => d.IsLocalDevice()).Select(d => d.Serial));
    }
}
