using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MassDeploymentTool.Models;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.Control.Deploy;
using UmbrellaPF.Tests;
using Xunit;

namespace MassDeploymentTool.Tests
{
    /// <summary>The send-files mode against the stand-in printer.</summary>
    [Collection("printer")]
    public class ModeSendFilesTests
    {
        /// <summary>The mode as the progress window runs it, without the window.</summary>
        private class Mode : ModeSendFiles
        {
            /// <summary>
            /// Progress reports are dropped. Results arrive through the callback given to Send.
            /// </summary>
            public Mode() : base(_ => { })
            {
            }

            public Task Send(System.Action<UmbrellaCallbackResult> callback, params SettingProfile[] profiles) =>
                SendFilesAsync(callback, profiles, CancellationToken.None);
        }

        private static SettingProfile Row(string modelName, string file) => new SettingProfile
        {
            Profile = new DeviceSettingProfile(new DeviceData
            {
                ModelName = modelName,
                CommunicationType = CommunicationType.Network,
                Ip = PrinterFixture.Address,
                Serial = "E00000001",
                DevicePassword = "initpass",
            }, null),
            SettingFileData = new SettingFileData(new FileInfo(file)),
        };

        [Fact]
        public async Task SendFiles_SendsTheRowsFileToEachBrotherDevice()
        {
            var config = new ConfigurationControl();
            config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename = false;
            // Send passes no configuration, so the mode reads the shared one set here.
            ApplicationService.Instance.ConfigurationControl = config;
            // GetTempFileName creates an empty file. Appending .pjl gives a second path, and that
            // path is the one written.
            var file = Path.GetTempFileName() + ".pjl";
            File.WriteAllText(file, "\u001b%-12345X@PJL INFO ID\r\n\u001b%-12345X");
            var results = new ConcurrentQueue<UmbrellaCallbackResult>();

            var brother = Row("Brother MFC-L8900CDW", file);
            // Only this row is marked as taking PJL. The other row has neither this mark nor a
            // matching model name.
            brother.Profile.Device.PhoenixCapability.Pjl = PhoenixCapability.CapabilityStatus.Supported;
            var other = Row("Other Printer", file);

            await new Mode().Send(results.Enqueue, brother, other);

            Assert.Equal(CallbackResult.Success, results.Last(r => r.MachineId == brother.Profile.Device.MachineId).Result);
            // A skipped row produces no callback at all, not a failure result.
            Assert.DoesNotContain(results, r => r.MachineId == other.Profile.Device.MachineId);
        }
    }
}
