using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.ImportApplicationData;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.Result;
using Umbrella.Common.ServiceSetting;
using Umbrella.PF.BusinessLogic.ImportApplicationData;
using Umbrella.PF.BusinessLogic.Notification;
using Umbrella.PF.Control.CertJob;
using Umbrella.PF.Control.Deploy;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>Platform jobs on plain input: application data import, PML text values, debug dumps, drum reset history, certificate jobs.</summary>
    [Collection("printer")]
    public class PlatformJobTests
    {
        private static string TempDir()
        {
            // The "N" format gives 32 hex digits without hyphens, one fresh folder per call.
            var dir = Path.Combine(Path.GetTempPath(), "platformjob-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A zip holding setting.ini with the given text.</summary>
        private static string Zip(string dir, string name, string ini)
        {
            var source = Path.Combine(dir, name + "-src");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "setting.ini"), ini);
            var zip = Path.Combine(dir, name + ".zip");
            // CreateFromDirectory leaves out the base folder, so setting.ini sits at the root of
            // the zip.
            ZipFile.CreateFromDirectory(source, zip);
            return zip;
        }

        [Fact]
        public async Task ImportAfterAFailedImport_Succeeds()
        {
            var dir = TempDir();
            var data = Path.Combine(dir, "data");
            Directory.CreateDirectory(data);
            var valid = Path.Combine(dir, "valid.ini");
            // valid.ini is written from a default ConfigurationControl, so the good zip holds
            // settings the import can read.
            ServiceSettingManager.SetSettingData(new ConfigurationControl(), valid);
            var good = Zip(dir, "good", File.ReadAllText(valid));
            // An unterminated section header, so the import must fail on this file.
            var bad = Zip(dir, "bad", "[Broken\n");

            // Both imports use the same data folder, so the second proves a failed import leaves
            // it usable.
            var (first, _) = await new ImportApplicationDataMain().ImportApplicationData(bad, data, CancellationToken.None);
            var (second, message) = await new ImportApplicationDataMain().ImportApplicationData(good, data, CancellationToken.None);

            Assert.Equal(ImportApplicationDataResult.FailedToExtract, first);
            // The returned message is the assertion text, so a failure shows why.
            Assert.True(second == ImportApplicationDataResult.Success, message);
        }

        [Fact]
        public void CharStringValue_ReadsBackAsWritten()
        {
            const string oid = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1.0";
            // "Büro 3" holds a non-ASCII letter, so the round trip tests more than plain ASCII.
            var hex = new DmInfoParam { Command = SettingConverter.CommandType.Set, Oid = oid, TypeName = PjlConversionTableItem.TYPE_CHARSTRING, Value = "Büro 3" }.ToAsciiHex();

            // FromAsciiHex gets the value type from this map, keyed by OID.
            var read = DmInfoParam.FromAsciiHex(hex, new Dictionary<string, string> { { oid, PjlConversionTableItem.TYPE_CHARSTRING } });

            Assert.Equal("Büro 3", read.Value);
        }

        [Fact]
        public void DumpWithRawDataOn_IsWrittenIntoANewFolder()
        {
            var output = Path.Combine(TempDir(), "debug");
            // SettingDebugger is set up statically; the finally calls Setup with null so later
            // tests dump nothing.
            SettingDebugger.Setup(new DebugOption { DumpRawData = true, Output = output }, Umbrella.Common.Data.Log.LogCategory.ToolApp);
            try
            {
                SettingDebugger.Instance.DumpString("result.json", "{}");

                // The dump goes into a new folder under Output, so the search covers all
                // subfolders.
                Assert.Single(Directory.GetFiles(output, "result.json", SearchOption.AllDirectories));
            }
            finally
            {
                SettingDebugger.Setup(null, Umbrella.Common.Data.Log.LogCategory.ToolApp);
            }
        }

        [Fact]
        public void DrumReset_CountsFromTheEarliestMailOfAMachine()
        {
            var config = new ConfigurationControl();
            config.SectionDeviceStatus.AutoResetDrum = true;
            var profile = new ConfigurationSectionDeviceStatusProfile();
            config.SectionDeviceStatusProfile.Add(profile);
            var device = new DeviceData { ModelName = "Brother MFC-STANDIN", Serial = "E00000001", Ip = PrinterFixture.Address, DeviceMaker = DeviceMaker.Brother, DevicePassword = "initpass" };
            // Two entries for the same machine and profile that differ only in recipient and send
            // date.
            NotificationData Mailed(string to, int daysAgo) => new NotificationData(profile.Id, to, device.MachineId)
            {
                DrumStatus = "AppStatus.Ended",
                DrumEndMailSendDate = DateTimeOffset.Now.AddDays(-daysAgo),
            };
            // Mailed 1 and 10 days ago; the 10-day mail is the earliest.
            var history = new List<NotificationData> { Mailed("a@example.com", 1), Mailed("b@example.com", 10) };

            DrumBeltReset.DoDrumBeltReset(history, new List<DeviceData> { device }, config, 0);

            // Every entry of the machine is marked, not only the one with the earliest mail.
            Assert.All(history, x => Assert.True(x.DrumResetSend));
        }

        [Fact]
        public async Task CertJobCancelledBeforeItStarts_EndsAsCancelled()
        {
            var device = new DeviceData { MachineId = "cert-cancel", Ip = PrinterFixture.Address, Serial = "E00000001" };
            using (var cancel = new CancellationTokenSource())
            {
                // The token is cancelled before the job is called.
                cancel.Cancel();

                // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new CertJob().CertJobAsync(null, new[] { new KeyValuePair<DeviceData, string>(device, "request.json") },
                    new ConfigurationControl().SectionSnmp.ConvertToSnmpConfig(), cancel.Token, CertJobType.CreateSelfSignedCert, false, connectionMax: 1));
            }
        }
    }
}
