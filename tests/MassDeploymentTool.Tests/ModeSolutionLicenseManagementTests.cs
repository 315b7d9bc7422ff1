using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MassDeploymentTool.Models;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;
using UmbrellaPF.Tests;
using Xunit;

namespace MassDeploymentTool.Tests
{
    /// <summary>The solution licence mode against the stand-in printer and activation server (App.config's RootPath).</summary>
    [Collection("printer")]
    public class ModeSolutionLicenseManagementTests
    {
        /// <summary>The mode as the progress window runs it, without the window.</summary>
        private class Mode : ModeSolutionLicenseManagement
        {
            public Mode() : base(_ => { })
            {
            }

            public Task Activate(Action<UmbrellaCallbackResult> callback, params DeviceData[] devices) =>
                SolutionLicenseManagementAsync(callback, devices.ToList(), ApplicationService.Instance.ConfigurationControl, CancellationToken.None);
        }

        [Fact]
        public async Task ActivateWithCodes_ARefusedCodeIsTheDevicesLicenceError()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the binaries to the folder that holds the stubs. If no parent has
            // them, GetDirectoryName eventually returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "stubs", "lightsolution", "server.py")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // The port is fixed, and Answers polls the same one.
            using (var server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "lightsolution", "server.py")}\" --port 18484") { UseShellExecute = false }))
            {
                try
                {
                    // Up to 50 tries, 100 ms apart, about five seconds. If the server never
                    // answers, the test carries on and fails at activation instead.
                    for (var i = 0; i < 50 && !Answers(); i++)
                    {
                        Thread.Sleep(100);
                    }
                    var config = new ConfigurationControl();
                    config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename = false;
                    ApplicationService.Instance.ConfigurationControl = config;
                    var mode = new Mode();
                    mode.LicenseSelection.Value = ModeSolutionLicenseManagement.LicenseType.LicenseCode;
                    // A blank second entry sits beside the code, and PreExecute must still accept
                    // the list.
                    mode.LicenseCodes.Value = new List<string> { "1111-2222-3333-4444-5555", "" };
                    mode.ResultFolderPath.Value = Path.Combine(Path.GetTempPath(), "slm-" + Guid.NewGuid().ToString("N"));
                    // True with a null message means no check failed.
                    Assert.Equal((true, (string)null), mode.PreExecute(Enumerable.Empty<SettingProfile>()));
                    var results = new ConcurrentQueue<UmbrellaCallbackResult>();

                    await mode.Activate(results.Enqueue, new DeviceData
                    {
                        Ip = PrinterFixture.Address,
                        Serial = "E00000001",
                        ModelName = "MFC-STANDIN",
                        DevicePassword = "initpass",
                        DeviceMaker = DeviceMaker.Brother,
                        CommunicationType = CommunicationType.Network,
                        LightSolutionSupport = true,
                        LsActivationModelName = "MFC-STANDIN",
                        DeviceValidationId = "VIDE00000001",
                    });

                    // The refused code must surface as the device's licence error, not as a
                    // general failure.
                    Assert.Equal(CallbackResult.LsLicenseError, results.Last().Result);
                }
                finally
                {
                    // Killed in finally so that a failed assertion doesn't leave the server
                    // holding the port for the next run.
                    server.Kill();
                }
            }
        }

        private static bool Answers()
        {
            try
            {
                // A completed connection means the server is listening. Only a SocketException
                // counts as not ready; other exceptions propagate.
                using (new TcpClient("127.0.0.1", 18484))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
