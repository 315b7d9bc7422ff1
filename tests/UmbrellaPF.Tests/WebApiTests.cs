using System.IO;
using System.IO.Compression;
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

        private static BrDPKSettingData Json(string json)
        {
            return new BrDPKSettingData { SettingType = BrDPKSettingType.JSON, SettingData = new MemoryStream(Encoding.UTF8.GetBytes(json)) };
        }

        [Fact]
        public async Task Capabilities_TellTheSettingPackageFunction()
        {
            var caps = await AdkEnvironment.Current.CreatePhoenixControl(PrinterFixture.Address, "MDT").ExecuteGetMfpCapabilities();

            Assert.True(caps.SupportDPK());
            Assert.True(caps.SupportPjl());
        }

        [Fact]
        public async Task AppliedSetting_IsDoneAndReadsBackChanged_UntilTheSessionCloses()
        {
            var control = Control("initpass");
            var session = await control.CreateSessionControl();

            await control.ExecuteApplySetting(session, Json("{\"settings\":{\"web.test.value\":\"changed\"}}"));
            var status = await control.ExecuteGetStatus(session);
            var retrieved = new MemoryStream();
            var type = await control.ExecuteRetrieveSetting(session, Json("{\"settings\":{\"web.test.value\":\"\"}}"), retrieved);
            ((BrNewSessionControl)session).Dispose();
            var closed = await Assert.ThrowsAsync<BrPhoenixIOException>(() => control.ExecuteGetStatus(session));

            Assert.Equal(BrDPKStatusType.Done, status.Status);
            Assert.Equal(0, status.Code);
            Assert.Equal(BrDPKSettingType.DPK, type);
            Assert.Equal(BrSerioIOException.ErrorType.Forbidden, closed.getErrorType());
            retrieved.Position = 0;
            using (var zip = new ZipArchive(retrieved))
            using (var reader = new StreamReader(zip.Entries[0].Open()))
            {
                Assert.Contains("\"web.test.value\": \"changed\"", reader.ReadToEnd());
            }
        }

        [Fact]
        public async Task WrongPassword_IsUnauthorized()
        {
            var ex = await Assert.ThrowsAsync<BrPhoenixIOException>(() => Control("wrong").CreateSessionControl());

            Assert.Equal(BrSerioIOException.ErrorType.Unauthorized, ex.getErrorType());
        }

        [Fact]
        public async Task PjlPort_AnswersTheInquiry()
        {
            var answer = new MemoryStream();
            var status = await Control("initpass").ExecutePjlPortAsync(new MemoryStream(PjlSendData.PjlModelInfo), answer);

            Assert.Equal(BrPjlResponseStatusType.Done, status);
            Assert.Contains("@PJL INFO ID", Encoding.ASCII.GetString(answer.ToArray()));
        }
    }
}
