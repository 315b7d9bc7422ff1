/*
 * Reads the device certificate list through CertificationInfoTask from the printer of the shared
 * "printer" fixture, using its password.
 */
using System.Threading.Tasks;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.CertificationInfo;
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

            // The first error slot is null on success, and the JSON names "entry_max".
            Assert.Null(errors[0]);
            Assert.Contains("\"entry_max\"", json);
        }
    }
}
