using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Util;
using Xunit;

namespace BackgroundService.Tests
{
    /// <summary>
    /// The service as it runs here (mono-service, the README's start), with the registry values the
    /// setup step leaves pointed at a data folder of its own; the earlier values are put back after.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        /// <summary>
        /// _saved is index-aligned with Names; the constructor reads _saved[2] as the Uuid, so the
        /// order matters.
        /// </summary>
        private static readonly string[] Names = { "Installation Folder", "Data Folder", "Customer Registry Uuid" };
        private readonly object[] _saved = new object[Names.Length];
        /// <summary>
        /// mono-service writes its process id to this file; Stop reads it back.
        /// </summary>
        private readonly string _lock = Path.Combine(Path.GetTempPath(), "bgstest-" + Guid.NewGuid().ToString("N") + ".lock");

        public RunningService()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "bgstest-" + Guid.NewGuid().ToString("N"));
            // The database folder exists before start, since DataBase points into it.
            Directory.CreateDirectory(Path.Combine(DataFolder, "user", "database"));
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // The servers the service posts to (Light Solution activation, update and schema checks, sign-in) are on this machine.
            var config = ConfigurationManager.OpenExeConfiguration(Path.Combine(bin, "BackgroundService.exe"));
            foreach (var name in new[] { "RootPath", "UpdateServerUrl", "UpdateSchemaBaseUrl", "OAuthLoginUrl", "GraphUrl" })
            {
                // Removed first so each key holds only the local address.
                config.AppSettings.Settings.Remove(name);
                config.AppSettings.Settings.Add(name, "http://127.0.0.1:18473/");
            }

            // Saved before Start so the service reads these values.
            config.Save();
            using (var key = Registry.LocalMachine.CreateSubKey(AppInfo.Pro4RegistrySubPath))
            {
                for (var i = 0; i < Names.Length; i++)
                {
                    _saved[i] = key.GetValue(Names[i]);
                }

                key.SetValue("Installation Folder", bin);
                key.SetValue("Data Folder", DataFolder);
                // An existing Uuid is kept; a new one only when none is set.
                key.SetValue("Customer Registry Uuid", _saved[2] ?? Guid.NewGuid().ToString());
            }

            Start();
        }

        public void Start()
        {
            // The call returns once the launcher exits; Connect's retries wait for the service
            // itself.
            var start = new ProcessStartInfo("mono-service", $"-d:\"{DataFolder}\" -l:\"{_lock}\" \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackgroundService.exe")}\"") { UseShellExecute = false };
            // Mono then ignores case and separator differences in paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process.Start(start).WaitForExit();
        }

        public string DataFolder { get; }

        public string DataBase => Path.Combine(DataFolder, "user", "database", AppInfo.DbFileName);

        /// <summary>Stops the service as the README does; the data folder stays.</summary>
        public void Stop()
        {
            // The shared client is released before the service goes.
            PlatformAccess.Instance.Dispose();
            if (File.Exists(_lock))
            {
                // As the README stops it: kill (SIGTERM) has mono-service run OnStop.
                var pid = int.Parse(File.ReadAllText(_lock).Trim());
                using (var kill = Process.Start(new ProcessStartInfo("kill", pid.ToString()) { UseShellExecute = false }))
                {
                    kill.WaitForExit();
                }

                // mono-service removes its lock file when the service has stopped.
                for (var i = 0; i < 100 && File.Exists(_lock); i++)
                {
                    Thread.Sleep(200);
                }

                // A lock still there after the wait is removed as well.
                File.Delete(_lock);

                // The host can hang unloading the service's domain after OnStop (a pipe thread in a native wait).
                try
                {
                    // GetProcessById throws ArgumentException when the host has already exited;
                    // the empty catch covers that.
                    using (var host = Process.GetProcessById(pid))
                    {
                        if (!host.WaitForExit(5000))
                        {
                            host.Kill();
                        }
                    }
                }
                catch (ArgumentException)
                {
                }
            }
        }

        public void Dispose()
        {
            Stop();
            // A value that was absent before is deleted again; false keeps a missing value from
            // throwing.
            using (var key = Registry.LocalMachine.CreateSubKey(AppInfo.Pro4RegistrySubPath))
            {
                for (var i = 0; i < Names.Length; i++)
                {
                    if (_saved[i] == null)
                    {
                        key.DeleteValue(Names[i], false);
                    }
                    else
                    {
                        key.SetValue(Names[i], _saved[i]);
                    }
                }
            }

            // Deleted only after Stop, as the service works inside this folder.
            Directory.Delete(DataFolder, true);
        }
    }

    [Collection("printer")]
    public partial class ServiceTests : IClassFixture<RunningService>, IClassFixture<UmbrellaPF.Tests.PrinterFixture>
    {
        private readonly RunningService _service;

        public ServiceTests(RunningService service)
        {
            _service = service;
        }

        /// <summary>
        /// Up to 30 tries, 500 ms apart (about 15 seconds), for the service to accept the client.
        /// </summary>
        private bool Connect()
        {
            for (var i = 0; i < 30; i++)
            {
                if (PlatformAccess.Instance.Connect(_service.DataBase, null, true))
                {
                    return true;
                }

                Thread.Sleep(500);
            }

            return false;
        }

        [Fact]
        public async Task UpdateConfigIsAnsweredByTheService()
        {
            var answer = new TaskCompletionSource<UmbrellaCommand>();
            // Set before Connect, so an answer sent right away isn't missed; TrySetResult keeps a
            // repeated completion from throwing.
            PlatformAccess.Instance.CallbackActionCommand = command =>
            {
                if (command.Type == CommandType.UpdateConfigComplete)
                {
                    answer.TrySetResult(command);
                }

                return Task.CompletedTask;
            };
            Assert.True(Connect());

            Assert.True(PlatformAccess.Instance.UpdateConfig(false));

            // The answer must win against a 20-second delay.
            Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(20000)));
            Assert.True(File.Exists(Path.Combine(_service.DataFolder, "user", "setting.ini")));
        }
    
        [Fact]
        public async Task AddDeviceScenarioSentByAProgramIsRunByTheService()
        {
            Assert.True(Connect());

            await PlatformAccess.Instance.AddDeviceAsync(new System.Collections.Generic.List<string> { UmbrellaPF.Tests.PrinterFixture.Address }, null);

            // The scenario is stored with its schedule, read back by the service and run.
            for (var i = 0; i < 120; i++)
            {
                var devices = await PlatformAccess.Instance.GetDeviceAsync();
                if (devices != null && devices.Exists(d => d.Serial == "E00000001"))
                {
                    return;
                }

                await Task.Delay(500);
            }

            Assert.Fail("the service did not run the add-device scenario");
        }

        [Fact]
        public async Task NetworkSettingsTaskSentByAProgramChangesThePrinter()
        {
            Assert.True(Connect());
            await PlatformAccess.Instance.AddDeviceAsync(new System.Collections.Generic.List<string> { UmbrellaPF.Tests.PrinterFixture.Address }, null);
            string id = null;
            for (var i = 0; i < 120 && id == null; i++)
            {
                await Task.Delay(500);
                id = (await PlatformAccess.Instance.GetDeviceAsync())?.Find(d => d.Serial == "E00000001")?.MachineId;
            }

            Assert.NotNull(id);
            var location = "Room " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Location is the only setting flagged true.
            Assert.NotEqual(-1, await PlatformAccess.Instance.SnmpAsync(new System.Collections.Generic.List<string> { id }, false, null, false, null, false, null, false, 0,
                false, null, true, location, false, null, "initpass"));

            // The worker runs the Snmp scenario and reads the device again afterwards.
            for (var i = 0; i < 120; i++)
            {
                if ((await PlatformAccess.Instance.GetDeviceAsync(new System.Collections.Generic.List<string> { id }))?.Find(d => d.MachineId == id)?.Location == location)
                {
                    return;
                }

                await Task.Delay(500);
            }

            Assert.Fail("the service did not run the network settings task");
        }
    }
}
