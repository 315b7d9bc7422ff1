using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Xunit;
using ActionType = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType;

namespace BackgroundService.Tests
{
    /// <summary>Firmware update, Light Solution activation and auto-configuration sends, through the running service.</summary>
    public partial class ServiceTests
    {
        /// <summary>
        /// Path under the stubs folder, found by climbing from the test binaries to the first
        /// folder that holds stubs/printer/printer.py.
        /// </summary>
        private static string Stub(params string[] path)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "printer", "printer.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }

            return Path.Combine(new[] { dir, "stubs" }.Concat(path).ToArray());
        }

        /// <summary>Starts a stand-in (python3 script and arguments), waiting until the port answers; killed on dispose.</summary>
        private sealed class StandIn : IDisposable
        {
            private readonly Process _process;

            public StandIn(string script, string arguments, string host, int port)
            {
                // The script path is quoted so a folder with spaces stays one argument.
                _process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {arguments}") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
                // Up to 100 connects, 200 ms apart (about 20 seconds); if the port never answers
                // the constructor still returns, and the test fails later.
                for (var i = 0; i < 100; i++)
                {
                    try { using (new TcpClient(host, port)) return; }
                    catch (SocketException) { Thread.Sleep(200); }
                }
            }

            public void Dispose() => _process.Kill();
        }

        /// <summary>A PJL variable as the printer at the address answers it on its raw port.</summary>
        private static string Inquire(string address, string name)
        {
            using (var tcp = new TcpClient(address, 9100))
            {
                var stream = tcp.GetStream();
                // The UEL escape opens and closes the PJL job, as the printer expects on port
                // 9100.
                var job = Encoding.ASCII.GetBytes($"\x1b%-12345X@PJL INQUIRE {name}\r\n\x1b%-12345X");
                stream.Write(job, 0, job.Length);
                var answer = new byte[1024];
                // The reply's first line echoes the INQUIRE and the second carries the value; only
                // one Read is taken, so the answer must arrive within it.
                return Encoding.ASCII.GetString(answer, 0, stream.Read(answer, 0, answer.Length)).Split('\n')[1].Trim();
            }
        }

        /// <summary>
        /// Adds the device at the address, then polls until the list shows its serial and returns
        /// that device's MachineId.
        /// </summary>
        private async Task<string> DeviceIdAsync(string address, string serial)
        {
            await PlatformAccess.Instance.AddDeviceAsync(new List<string> { address }, null);
            string id = null;
            // The assignment inside the predicate keeps the last id seen for the return.
            Assert.True(await Until(async () => (id = (await PlatformAccess.Instance.GetDeviceAsync())?.Find(d => d.Serial == serial)?.MachineId) != null));
            return id;
        }

        private static async Task<List<Umbrella.Common.Data.TaskLog.DeviceResult>> ResultsAsync(ActionType type)
        {
            // Last task log of this type that has an id; null until one exists, so callers poll.
            var log = (await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync())?.LastOrDefault(l => l.ActionTypeMainId == type && l.TaskLogId != null);
            return log == null ? null : (await PlatformAccess.Instance.GetTaskLogAsync(new List<long> { log.TaskLogId.Value })).Single().DeviceResults;
        }

        [Fact]
        public async Task FirmwareUpdateSendsTheFirmwareToEachPrinter()
        {
            // The update server (UpdateServerUrl) offers a newer MAIN firmware; its file names the version it installs.
            var version = "9." + DateTime.Now.ToString("HHmmss");
            using (new StandIn(Stub("printer", "printer.py"), "--host 127.0.0.2", "127.0.0.2", 9100))
            using (var server = new HttpListener())
            {
                // Same address and port the service's URL settings were pointed to in
                // RunningService.
                server.Prefixes.Add("http://127.0.0.1:18473/");
                server.Start();
                _ = Task.Run(() =>
                {
                    while (server.IsListening)
                    {
                        var context = server.GetContext();
                        // Each request gets its own task, so one device's slow download doesn't
                        // hold up the other's version check.
                        Task.Run(() =>
                        {
                            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                            // A .djf path gets the firmware file (PJL header naming MAIN and the
                            // version, then 100000 bytes); otherwise a version check, answered 1
                            // once the posted body already names the version, else an offer
                            // pointing at the file.
                            var file = context.Request.Url.AbsolutePath.EndsWith(".djf");
                            var answer = Encoding.ASCII.GetBytes(file ? $"@PJL FIRMID=\"MAIN\" FIRMVER=\"{version}\"\r\n" + new string('F', 100000)
                                : body.Contains($"<VERSION>{version}</VERSION>") ? "<RESPONSEINFO><FIRMUPDATEINFO><FIRMID>MAIN</FIRMID><VERSIONCHECK>1</VERSIONCHECK></FIRMUPDATEINFO></RESPONSEINFO>"
                                : $"<RESPONSEINFO><FIRMUPDATEINFO><FIRMID>MAIN</FIRMID><LATESTVERSION>{version}</LATESTVERSION><VERSIONCHECK>0</VERSIONCHECK><PATH>http://127.0.0.1:18473/files/MAIN.djf</PATH><DLTIME>1</DLTIME></FIRMUPDATEINFO></RESPONSEINFO>");
                            // The file comes slowly, so the two devices' downloads meet.
                            context.Response.OutputStream.Write(answer, 0, answer.Length / 2);
                            // Only the file pauses between its halves.
                            Thread.Sleep(file ? 1000 : 0);
                            context.Response.OutputStream.Write(answer, answer.Length / 2, answer.Length - answer.Length / 2);
                            context.Response.Close();
                        });
                    }
                });
                var ids = new List<string> { await PrinterIdAsync(), await DeviceIdAsync("127.0.0.2", "E00000002") };

                Assert.NotEqual(-1, await PlatformAccess.Instance.FirmwareUpdateAsync(ids, "initpass"));

                // Each printer reports the firmware it was sent, and each device's result is a success.
                var snmp = new Umbrella.Common.Data.ConfigurationControl.ConfigurationControl().SectionSnmp.ConvertToSnmpConfig();
                foreach (var address in new[] { "127.0.0.1", "127.0.0.2" })
                {
                    // Each address is read over SNMP with the default SNMP section until MAIN
                    // reports the offered version.
                    Assert.True(await Until(async () => (await Umbrella.PF.Control.Snmp.SnmpApplication.GetFirmwareInfoFromDevice(new Umbrella.Common.Data.Update.Device.DeviceInformation(
                        "", "", Umbrella.Common.Data.Device.ModelType.Laser, "", Umbrella.Common.Data.Device.CommunicationType.Network, address, "initpass", new List<Umbrella.Common.Data.Update.Device.Firmware>(),
                        Umbrella.Common.Data.Device.DeviceMaker.Brother), snmp)).Item2.Firmwares.Any(f => f.FirmId == "MAIN" && f.Version == version)), address);
                }

                List<Umbrella.Common.Data.TaskLog.DeviceResult> results = null;
                // Waits for both devices' results, not just for the log.
                Assert.True(await Until(async () => (results = await ResultsAsync(ActionType.FirmwareUpdate))?.Count == 2));
                Assert.All(results, r => Assert.Equal(CallbackResult.Success, r.Result));
                // The second printer stops with this test: the other tests' refreshes don't wait for it.
                await PlatformAccess.Instance.RemoveDeviceAsync(new List<string> { ids[1] });
            }
        }

        [Fact]
        public async Task LightSolutionActivationEndsInTheLicenceError()
        {
            var id = await PrinterIdAsync();
            // This server takes port 18473, the same one the firmware test's listener uses; tests
            // in one class don't run at once.
            using (new StandIn(Stub("lightsolution", "server.py"), "--port 18473", "127.0.0.1", 18473))
            {
                // The folder lies under the data folder, so Dispose removes it.
                Assert.NotEqual(-1, await PlatformAccess.Instance.ActivateLightSolutionAsync(new List<string> { id }, "initpass", new List<string> { "00000000000000000000" },
                    Path.Combine(_service.DataFolder, "ls")));

                // The device is read for its activation values, asked of the server, and refused there.
                List<Umbrella.Common.Data.TaskLog.DeviceResult> results = null;
                Assert.True(await Until(async () => (results = await ResultsAsync(ActionType.LightSolution))?.Any() == true));
                Assert.Equal(CallbackResult.LsLicenseError, Assert.Single(results).Result);
            }
        }

        [Fact]
        public async Task AutoConfigurationSendStepIsAppliedOnThePrinter()
        {
            await PrinterIdAsync();
            // Next's upper bound is exclusive: 10 to 98, so a value left by an earlier run is
            // unlikely to match.
            var copies = new Random().Next(10, 99).ToString();
            var file = Path.Combine(_service.DataFolder, "copies.pjl");
            // Same UEL framing as in Inquire.
            File.WriteAllText(file, $"\x1b%-12345X@PJL SET COPIES={copies}\r\n\x1b%-12345X");
            var send = new ActionParameter { AutoConfigurationTask = new AutoConfigurationTask() };
            send.AutoConfigurationTask.SendList.Add(new Send { ActionType = ActionType.SendFile, SendFile = new SendFile { File = file } });
            var auto = new AutoConfigurationProfile { Name = "send", Trigger = TriggerType.Manual };
            // The serial-number filter limits the profile to the device whose serial is Serial.
            auto.TargetDeviceFilters.Add(new Umbrella.Common.Data.DiscoveryAutomation.TargetDeviceFilter { Type = Umbrella.Common.Data.DiscoveryAutomation.TargetDeviceFilterType.SerialNumber, Filter = Serial });
            // The device password, from the profile's "keep the password" step (sub id 7).
            auto.DeviceActionScenarioDataList.Add(new DeviceActionScenarioData { ActionTypeMainId = ActionType.Snmp, ActionTypeSubId = 7, Active = true,
                ActionParameter = JsonUtil.Serialize(new ActionParameter { AutoConfigurationTask = new AutoConfigurationTask { CurrentDevicePassword = "initpass" } }) });
            auto.DeviceActionScenarioDataList.Add(new DeviceActionScenarioData { ActionTypeMainId = ActionType.Send, Active = true, ActionParameter = JsonUtil.Serialize(send) });
            Assert.True(await PlatformAccess.Instance.AddAutoConfigurationProfileAsync(new List<AutoConfigurationProfile> { auto }));
            Assert.True(PlatformAccess.Instance.UpdateAutoConfigurationProfile(false));

            Assert.NotEqual(-1, await PlatformAccess.Instance.AutoConfigurationAsync(auto.ProfileId));

            // Each attempt opens a new raw connection and asks again.
            Assert.True(await Until(() => Task.FromResult(Inquire(UmbrellaPF.Tests.PrinterFixture.Address, "COPIES") == copies)));
        }
    }
}
