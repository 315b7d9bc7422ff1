using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.BusinessLogic.LightSolution;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>The stand-in activation server (stubs/lightsolution/server.py) on 127.0.0.1:18474, which App.config's RootPath names.</summary>
    public sealed class LsServerFixture : IDisposable
    {
        private readonly Process _process;

        public LsServerFixture()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder until the repository holding the stub is found. If
            // none is found, dir becomes null and Path.Combine throws.
            while (dir != null && !File.Exists(Path.Combine(dir, "stubs", "lightsolution", "server.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            _process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "lightsolution", "server.py")}\"") { UseShellExecute = false });
            // Polls the port up to 50 times, 100 ms apart (about 5 s), and returns at the first
            // connection. If none succeeds, the constructor still returns.
            for (var i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 18474))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kill on a process that has already exited throws, hence the check.
            if (!_process.HasExited)
            {
                _process.Kill();
            }
        }
    }

    /// <summary>Light Solution activation of the stand-in printer with license codes, as 007, 010 and 016 call it.</summary>
    [Collection("printer")]
    public class LightSolutionTests : IClassFixture<LsServerFixture>
    {
        private static ConfigurationControl Config()
        {
            var config = new ConfigurationControl();
            // The printer is reached by its IP address rather than its node name.
            config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename = false;
            return config;
        }

        private static DeviceData Printer() => new DeviceData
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
        };

        [Fact]
        public async Task ActivateWithAnUnknownCode_IsALicenseError()
        {
            // A code the server does not know fails the device as LsLicenseError rather than
            // throwing.
            var results = await new LightSolutionMain("Umbrella", "1.0.0.0").DoLightSolutionActivateWithCodeListAsync(null, new List<DeviceData> { Printer() }, new List<string> { "00000000000000000000" }, Config(), null);

            Assert.Equal(CallbackResult.LsLicenseError, results[0].Result);
        }
    }
}
