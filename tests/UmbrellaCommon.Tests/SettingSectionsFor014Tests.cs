using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Xunit;

// The setting.ini members the 014 settings pages write: they go through the file as the service reads it.
public class SettingSectionsFor014Tests
{
    private static readonly ConfigurationControlBase.ParseIniFileError[] Read =
        { ConfigurationControlBase.ParseIniFileError.Normal, ConfigurationControlBase.ParseIniFileError.NormalModified };

    /// <summary>
    /// The file exists before SetFile writes to it. A fresh control rereads it, so nothing carries
    /// over in memory.
    /// </summary>
    private static ConfigurationControl WriteAndReread(ConfigurationControl config, string iniText)
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
        File.WriteAllText(path, iniText);
        Assert.Equal(0, config.SetFile(path).Item1);
        var reread = new ConfigurationControl();
        Assert.Contains(reread.GetFileWithErrorCode(path).Item1, Read);
        return reread;
    }

    [Fact]
    public void SmartFilterDialogTargetsAndClientConditionAreStoredAndFilter()
    {
        var filter = new ConfigurationSectionSmartFilter();
        filter.CheckAndSet(p => p.GroupName, "clients");
        filter.ConditionsTargetNetwork = true;
        filter.ConditionsTargetUsb = false;
        filter.CheckAndSet(p => p.FilterClient, new List<string> { "PC-1" });
        var config = new ConfigurationControl();
        config.SectionSmartFilter.Add(filter);

        // The file holds only [SNMP]; the smart filter comes back only if SetFile wrote it.
        var stored = WriteAndReread(config, "[SNMP]\nsnmpv1.enable=yes\n").SectionSmartFilter.Single();

        // Network on and USB off are stored as TargetFilter.Network.
        Assert.Equal(ConfigurationSectionSmartFilter.TargetFilter.Network, stored.ConditionsTargetFilter);
        Assert.True(stored.ConditionsTargetNetwork);
        Assert.False(stored.ConditionsTargetUsb);
        Assert.Equal(new[] { "PC-1" }, stored.FilterClient);
        var devices = new List<DeviceData>
        {
            new DeviceData { CommunicationType = CommunicationType.Network, EdgeClientName = "PC-1", Serial = "A" },
            new DeviceData { CommunicationType = CommunicationType.Network, EdgeClientName = "PC-2", Serial = "B" },
            new DeviceData { CommunicationType = CommunicationType.Usb, EdgeClientName = "PC-1", Serial = "C" },
        };
        // Only A passes: B sits on another client and C is connected by USB.
        Assert.Equal(new[] { "A" }, Umbrella.Common.SmartFilter.SmartFilter.DoSmartFilter(stored, devices).Select(d => d.Serial));
    }

    [Fact]
    public void ImportedSettingGetsTheMissingDbMaintenanceKeysAndKeepsItsOwn()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
        File.WriteAllText(path, "[DBMaintenance]\nmaintenance.interval=10\n");
        var config = new ConfigurationControl();
        Assert.Contains(config.GetFileWithErrorCode(path).Item1, Read);
        // The imported file sets only maintenance.interval.
        Assert.False(config.SectionDbMaintenance.IsKeyExists("task_log.max.number"));

        // The first call adds the missing keys and returns true. The second finds nothing to add
        // and returns false.
        Assert.True(config.ModifySectionDbMaintenance());
        Assert.False(config.ModifySectionDbMaintenance());

        var reread = WriteAndReread(config, File.ReadAllText(path));
        Assert.Equal(10, reread.SectionDbMaintenance.MaintenanceInterval);
        Assert.True(reread.SectionDbMaintenance.IsKeyExists("task_log.max.number"));
        // The added key takes 200 while maintenance.interval keeps the file's 10.
        Assert.Equal(200, reread.SectionDbMaintenance.TaskLogMaxNumber);
    }
}
