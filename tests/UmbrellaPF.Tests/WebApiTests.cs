using System.IO;
using System.Text;
using System.Threading.Tasks;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.pjl;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;
using Xunit;
using AdkEnvironment = Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Environment;

namespace UmbrellaPF.Tests
{
    /// <summary>The web-API layer the deploy engine uses (ADKCorePCL), against the stand-in printer.</summary>
    [Collection("printer")]
    public class WebApiTests
    {
        /// <summary>
        /// Every call through this helper logs in as admin with the given password and the MDT user
        /// agent. Only the password varies between tests.
        /// </summary>
        private static IBrNewPhoenixControl Control(string password)
        {
            var config = new BrSerioControlConfig();
            config.SetNodeName(PrinterFixture.Address);
            config.setUA("MDT");
            config.setUsername("admin");
            config.setPassword(password);
            config.SetSessionLockPolicy(BrSessionLockPolicy.AllFunction);
            return AdkEnvironment.Current.CreateNewPhoenixControl(config);
        }

        [Fact]
        public async Task Capabilities_TellTheSettingPackageFunction()
        {
            // Capabilities are read through a control built from the address and user agent alone,
            // with no username or password.
            var caps = await AdkEnvironment.Current.CreatePhoenixControl(PrinterFixture.Address, "MDT").ExecuteGetMfpCapabilities();

            Assert.True(caps.SupportDPK());
            Assert.True(caps.SupportPjl());
        }

        [Fact]
        public async Task PjlPort_AnswersTheInquiry()
        {
            var answer = new MemoryStream();
            // The PJL port call needs the logged-in control, so it uses the "initpass" password.
            var status = await Control("initpass").ExecutePjlPortAsync(new MemoryStream(PjlSendData.PjlModelInfo), answer);

            Assert.Equal(BrPjlResponseStatusType.Done, status);
            // A PJL INFO ID inquiry is answered with a line echoing "@PJL INFO ID", so matching it
            // shows the reply fits the request.
            Assert.Contains("@PJL INFO ID", Encoding.ASCII.GetString(answer.ToArray()));
        }
    }
}
