using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using Xunit;

namespace MassDeploymentTool.Tests
{
    /// <summary>
    /// The password mode on two stand-in printers of their own (127.0.0.148 and .149, started here),
    /// run in the progress window's view model as Execute hands it over, without the window.
    /// </summary>
    public class PasswordModeProgressTests : IDisposable
    {
        private static readonly string[] Addresses = { "127.0.0.148", "127.0.0.149" };
        private readonly Process[] _printers;

        private class Mode : ModePasswordSettings
        {
            public Mode() : base(_ => { })
            {
            }

            /// <summary>
            /// Only each profile's DeviceData is passed on to the mode.
            /// </summary>
            public Task Run(Action<UmbrellaCallbackResult> callback, SettingProfile[] profiles, ConfigurationControl config, CancellationToken token) =>
                PasswordSettingsAsync(callback, profiles.Select(p => p.Profile.Device), config, token);
        }

        public PasswordModeProgressTests()
        {
            // LogManager names the log after the entry assembly, which a started program has and the
            // test domain lacks: an empty program is run in it first (WPF's 016 cannot be run here).
            if (Assembly.GetEntryAssembly() == null)
            {
                var name = "entry-" + Guid.NewGuid().ToString("N");
                var entry = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, Path.GetTempPath());
                var program = entry.DefineDynamicModule(name, name + ".exe").DefineType("Program");
                var main = program.DefineMethod("Main", MethodAttributes.Static | MethodAttributes.Public);
                main.GetILGenerator().Emit(OpCodes.Ret);
                program.CreateType();
                entry.SetEntryPoint(main);
                entry.Save(name + ".exe");
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Path.GetTempPath(), name + ".exe"));
            }

            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "printer", "printer.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            // Printers of this test only: another one answering there would have its password changed.
            Assert.DoesNotContain(Addresses, a => { try { using (new TcpClient(a, 9100)) return true; } catch (SocketException) { return false; } });
            // One process per address, each given its own --host.
            _printers = Addresses.Select(a => Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "printer", "printer.py")}\" --host {a}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            })).ToArray();
            foreach (var address in Addresses)
            {
                // Port 9100 is bound last.
                for (var i = 0; i < 50; i++)
                {
                    // Up to 50 tries, 200 ms apart, about ten seconds per address. On timeout the
                    // constructor carries on without failing.
                    try { using (new TcpClient(address, 9100)) break; }
                    catch (SocketException) { Thread.Sleep(200); }
                }
            }
        }

        public void Dispose()
        {
            // Exited processes are skipped because Kill throws on them.
            foreach (var printer in _printers.Where(p => !p.HasExited))
            {
                printer.Kill();
            }
        }

        private static SettingProfile Row(string address, string knownPassword)
        {
            var device = new DeviceData
            {
                ModelName = "Brother MFC-STANDIN",
                DeviceMaker = DeviceMaker.Brother,
                CommunicationType = CommunicationType.Network,
                Ip = address,
                Serial = "E" + address.Split('.').Last().PadLeft(8, '0'),
                DevicePassword = knownPassword,
            };
            device.PhoenixCapability.MibSet = PhoenixCapability.CapabilityStatus.Supported;
            return new SettingProfile { DeviceInformation = device.ToDeviceProfile(), Profile = new DeviceSettingProfile(device, null, null) };
        }

        /// <summary>Whether the printer's web API lets "admin" in with this password.</summary>
        private static bool Accepts(string address, string password)
        {
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + password)));
                // Only a 401 counts as a refusal. Any other status is taken as a successful login.
                return http.GetAsync($"http://{address}/phoenix/device_info").Result.StatusCode != HttpStatusCode.Unauthorized;
            }
        }

        [Fact]
        public async Task PasswordMode_ChangesEachDeviceWithItsOwnLogin_AndTheWindowCountsTwoOfTwo()
        {
            var config = new ConfigurationControl();
            config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename = false;
            ApplicationService.Instance.ConfigurationControl = config;
            // One row has the printer's real password and the other a wrong one, so the two
            // results must differ.
            var right = Row(Addresses[0], "initpass");
            var wrong = Row(Addresses[1], "wrongpass");
            var mode = new Mode();
            mode.NewPassword.Value = mode.NewPasswordConfirmed.Value = "Abcdefg1!";
            Assert.True(mode.PreExecute(new[] { right, wrong }).Item1);
            // The log is started before the window runs because the newest log file with this
            // prefix is read afterwards.
            LogManager.Instance.StartAppLog(mode.ModeName, mode.LogFileNamePrefix);
            Task work = null;
            var window = new ApplyProgressWindowViewModel(new[] { right, wrong }, false, null,
                (callback, token) => work = mode.Run(callback, new[] { right, wrong }, config, token), _ => { }, mode.ModeName, ProgressMessages.ForSend);

            window.ViewLoadedCommand.Execute();
            // Waits up to ten seconds for the window to start the work, since awaiting a null task
            // would throw.
            Assert.True(SpinWait.SpinUntil(() => work != null, 10000));
            await work;

            // The failed row also counts as completed, so progress reaches 100 with two of two.
            Assert.Equal((2, 2, 100, true), (window.CurrentCompletedCount.Value, window.TotalApplyCount.Value, window.TotalProgress.Value, window.IsAllCompleted.Value));
            Assert.Equal(new CallbackResult?[] { CallbackResult.Success, CallbackResult.AccessViolation }, window.ApplySettingProfileCollection.Select(r => r.ResultDescription.Value));
            // The session log names each result as first declared (not RESULT_SUCCESS).
            Assert.Contains("( Success )", File.ReadAllText(Directory.GetFiles(LogManager.Instance.OutputDirectoryPath, mode.LogFileNamePrefix + "_*.log").Max()));
            // The new password now works and the old one no longer does.
            Assert.Equal((true, false), (Accepts(Addresses[0], "Abcdefg1!"), Accepts(Addresses[0], "initpass")));
            // The wrong login left the second printer's password unchanged.
            Assert.Equal((true, false), (Accepts(Addresses[1], "initpass"), Accepts(Addresses[1], "Abcdefg1!")));
        }
    }
}
