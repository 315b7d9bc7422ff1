using System.Threading.Tasks;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.CertificationInfo;
using Umbrella.PF.Control.Deploy;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>The printer's web API ("phoenix") through 002's own classes, against the stand-in printer.</summary>
    [Collection("printer")]
    public class PhoenixTests
    {
        private const string Password = "initpass";

        [Fact]
        public async Task CertificateList_IsReadWithTheDevicePassword()
        {
            var (json, errors) = await CertificationInfoTask.GetCertInfoAsync(PrinterFixture.Address, Password, CertificateType.DevCert);

            Assert.Null(errors[0]);
            Assert.Contains("\"entry_max\"", json);
        }

        [Theory]
        [InlineData(PrinterFixture.Address, "wrong", SettingErrorInfo.ErrorType.InvalidPassword)]
        // 127.0.0.2 reaches this machine, where nothing listens on it: the device does not answer.
        [InlineData("127.0.0.2", Password, SettingErrorInfo.ErrorType.TargetNotFound)]
        public async Task CertificateList_ReportsWrongPasswordAndUnreachableDevice(string address, string password, SettingErrorInfo.ErrorType expected)
        {
            var (_, errors) = await CertificationInfoTask.GetCertInfoAsync(address, password, CertificateType.DevCert);

            Assert.Equal(expected, errors[0].Type);
        }
    }
}
