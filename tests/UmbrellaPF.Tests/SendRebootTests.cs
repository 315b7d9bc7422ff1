using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.Control.Contents;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>PJL over port 9100 and the reboot of a network device, against the stand-in printer.</summary>
    [Collection("printer")]
    public class SendRebootTests
    {
        /// <summary>
        /// A short timeout and a single retransmit keep an unanswered request from stalling the
        /// test.
        /// </summary>
        private static SnmpConfig Config() => new SnmpConfig { ReadCommunity = "public", SnmpPort = 161, Timeout = 500, Retransmits = 1 };

        private static DeviceData Printer() => new DeviceData
        {
            Ip = PrinterFixture.Address,
            Serial = "E00000001",
            DeviceMaker = DeviceMaker.Brother,
            CommunicationType = CommunicationType.Net,
        };

        [Fact]
        public async Task ReadPjl_AnswersTheInquiryOverPort9100()
        {
            var (result, response) = await new Umbrella.PF.BusinessLogic.Send.Send().ReadPjl(Printer(), PjlSendData.PjlModelInfo, Config(), bUseNodeName: false);

            Assert.Equal(CallbackResult.Success, result);
            // The reply is raw bytes; ASCII is enough to find the echoed inquiry.
            Assert.Contains("@PJL INFO ID", Encoding.ASCII.GetString(response));
        }

        /// <summary>
        /// A wrong password must give AccessViolation, not some other failure.
        /// </summary>
        [Theory]
        [InlineData("initpass", CallbackResult.Success)]
        [InlineData("wrong", CallbackResult.AccessViolation)]
        public async Task Reboot_OverTheWebApiNeedsThePassword(string password, CallbackResult expected)
        {
            var device = Printer();
            device.PhoenixCapability.MibSet = PhoenixCapability.CapabilityStatus.Supported;

            var results = await Umbrella.PF.BusinessLogic.Reboot.Reboot.DeviceRebootAsync(null, new List<DeviceData> { device }, password, Config(), CancellationToken.None, bUseNodeName: false);

            Assert.Equal(expected, results[0].Result);
        }
    }
}
