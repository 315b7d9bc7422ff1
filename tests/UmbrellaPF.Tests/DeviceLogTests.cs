using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceLog;
using Umbrella.PF.BusinessLogic.DeviceLog;
using Umbrella.PF.Control.DeviceLog;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>The device log job as the service runs it: the stand-in printer's log read over SNMP and written to the profile's CSV file.</summary>
    [Collection("printer")]
    public class DeviceLogTests
    {
        [Fact]
        public async Task TheLogIsReadAndWrittenAndAnUnreadDeviceKeepsItsLastLogMarked()
        {
            // A unique folder per run is deleted in finally, even if an assert fails.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pf-log-" + Guid.NewGuid())).FullName;
            try
            {
                var config = new ConfigurationControl();
                // File output only, with no email, so the export's mail list must come back empty.
                var profile = new ConfigurationSectionDeviceLogProfile { OutputFile = true, OutputEmail = false, Logfilename = "machinelog" };
                profile.CheckAndSet(x => x.LogFolder, folder);
                config.SectionDeviceLogProfile.Add(profile);
                var printer = new DeviceData { ModelName = "Brother MFC-STANDIN", Serial = "E00000001", Ip = PrinterFixture.Address, DeviceMaker = DeviceMaker.Brother };
                // Registered under another serial: the printer at its address is not this device.
                var other = new DeviceData { ModelName = "Brother MFC-STANDIN", Serial = "E99999999", Ip = PrinterFixture.Address, DeviceMaker = DeviceMaker.Brother };
                // The earlier log for the unmatched device records 77 pages, and that count should
                // survive a failed read.
                var previous = new List<DeviceLogData> { new DeviceLogData(other.MachineId, profile.Id, ModelType.Unknown) { SerialNumber = "E99999999", TotalPageCount = 77 } };
                var devices = new List<DeviceData> { printer, other };

                var (result, logs) = await DeviceLogMain.DeviceLogMainScenario(devices, previous, config, profile.Id);
                // The export works on the logs the collection returned, so it must run second.
                var (path, error, mails, _) = await DeviceLogMain.DeviceLogExportScenario(devices, logs, config, profile.Id, null);

                Assert.Equal(DeviceLogScenarioStatus.Success, result.CollectionResult[printer.MachineId]);
                Assert.NotEqual(DeviceLogScenarioStatus.Success, result.CollectionResult[other.MachineId]);
                var read = logs.Single(l => l.MachineId == printer.MachineId);
                Assert.Equal(1234, read.TotalPageCount);
                Assert.Equal("E00000001", read.SerialNumber);
                Assert.False(read.ConnectionError);
                var kept = logs.Single(l => l.MachineId == other.MachineId);
                // The device whose serial does not match is not read: its previous log is kept and
                // marked ConnectionError.
                Assert.True(kept.ConnectionError);
                Assert.Equal(77, kept.TotalPageCount);

                Assert.Equal(DeviceLogOtherError.Success, error);
                Assert.Empty(mails);
                var lines = File.ReadAllLines(path);
                // The path is LogFolder plus Logfilename with ".csv" appended.
                Assert.Equal(Path.Combine(folder, "machinelog.csv"), path);
                // Three lines are expected: the header and one row per device, including the
                // unread one.
                Assert.Equal(3, lines.Length);
                Assert.Contains("page_count", lines[0].Split(','));
                Assert.Contains(lines, l => l.Contains("E00000001") && l.Contains("1234"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
