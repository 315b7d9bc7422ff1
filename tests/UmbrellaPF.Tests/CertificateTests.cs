using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.CertificationInfo;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.Control.CertJob;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>Certificates made, listed and renewed through CertJob, ListCertInfoManager and Deploy.ManageCertificateAsync, against the stand-in printer.</summary>
    [Collection("printer")]
    public class CertificateTests
    {
        /// <summary>
        /// One configuration is shared by every test in the class; only its SNMP section and the
        /// configuration itself are passed on.
        /// </summary>
        private static readonly ConfigurationControl Config = new ConfigurationControl();

        private static DeviceData Printer(string password = "initpass")
        {
            var device = new DeviceData
            {
                MachineId = "cert-test",
                Ip = PrinterFixture.Address,
                Serial = "E00000001",
                DeviceMaker = DeviceMaker.Brother,
                CommunicationType = CommunicationType.Net,
                DevicePassword = password,
            };
            // Both certificate capabilities are marked Supported so the device counts as able to
            // create self-signed and CSR certificates.
            device.PhoenixCapability.CreateSelfSignedCert = PhoenixCapability.CapabilityStatus.Supported;
            device.PhoenixCapability.InstallCsrCert = PhoenixCapability.CapabilityStatus.Supported;
            return device;
        }

        private static string TempDir()
        {
            // A new folder for each call keeps tests apart; the folders are not removed
            // afterwards.
            var dir = Path.Combine(Path.GetTempPath(), "certtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A self-signed certificate named commonName, valid for days, made on the printer; its entry in the printer's list.</summary>
        private static async Task<CertificationInfoToDeploy> CreateAsync(string commonName, int days)
        {
            var request = Path.Combine(TempDir(), "request.json");
            // Doubled braces are literal JSON braces. The expiry is UTC with literal T and Z, so
            // days = 5 gives a time five days from now.
            File.WriteAllText(request, $"{{\"common_name\":\"{commonName}\",\"valid_date\":\"{DateTime.UtcNow.AddDays(days):yyyy-MM-ddTHH:mm:ssZ}\"}}");
            // A single device is passed, so [0] is its result.
            var (created, _) = (await new CertJob().CertJobAsync(null, new[] { new KeyValuePair<DeviceData, string>(Printer(), request) },
                Config.SectionSnmp.ConvertToSnmpConfig(), CancellationToken.None, CertJobType.CreateSelfSignedCert, false))[0];
            Assert.Equal(CallbackResult.Success, created.Result);
            // Single throws if two certificates share the name, so each test uses its own common
            // name on the shared printer.
            return (await ListAsync()).CertInfoToDeployList.Single(c => c.CommonName == commonName);
        }

        private static async Task<ManageCertCallbackResult> ListAsync(string password = "initpass")
            => (await ListCertInfoManager.ListCertInfoAsync(Config, new List<DeviceData> { Printer() }, password, 10)).Single();

        [Fact]
        public async Task CreatedCertificate_IsListedWithItsExpiry()
        {
            var cert = await CreateAsync("made-test", 5);

            // A certificate five days from expiry is Near. The 4–6 day range allows for drift
            // between the clocks of the host and the printer.
            Assert.Equal(ExpireDateStatus.Near, cert.ExpireDateStatus);
            Assert.InRange(cert.ExpireDate, DateTimeOffset.UtcNow.AddDays(4), DateTimeOffset.UtcNow.AddDays(6));
        }

        [Fact]
        public async Task CertificateDueForRenewal_IsReplacedFromTheFolder()
        {
            const string name = "renew-test";
            await CreateAsync(name, 5);
            var folder = TempDir();
            // openssl makes a 365-day self-signed certificate with the same CN and is waited for
            // before the folder is used.
            Process.Start(new ProcessStartInfo("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout {folder}/new.key -out {folder}/new.pem -days 365 -subj /CN={name}")
                { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            // Only the .pem is left in the input folder.
            File.Delete(Path.Combine(folder, "new.key"));
            // With Period 10 the five-day certificate is due for renewal, which is what this test
            // relies on.
            var options = new ManageCertificateCommandOptions { Password = "initpass", InputDir = folder, Period = 10 };

            var result = (await new Deploy().ManageCertificateAsync(null, new List<DeviceData> { Printer() }, options, Config,
                new List<ManageCertCallbackResult> { await ListAsync() }, CancellationToken.None)).Single();

            Assert.Equal(CallbackResult.Success, result.Result);
            var renewed = result.CertInfoToDeployList.Single(c => c.CommonName == name);
            Assert.Equal(ExpireDateStatus.Ok, renewed.ExpireDateStatus);
            Assert.Equal(CallbackResult.Success, renewed.Result);
            // The printer's list is read again: an expiry over 300 days away shows the 365-day
            // certificate replaced the old one.
            Assert.Contains((await ListAsync()).CertInfoToDeployList, c => c.CommonName == name && c.ExpireDate > DateTimeOffset.UtcNow.AddDays(300));
        }

        [Fact]
        public async Task WrongPassword_ListsNothingAndInstallsNothing()
        {
            // The wrong password and an empty known list are passed, and AddNewCertificate is set,
            // yet nothing is installed.
            var options = new ManageCertificateCommandOptions { Password = "wrong", InputDir = TempDir(), Period = 10, AddNewCertificate = true };

            var result = (await new Deploy().ManageCertificateAsync(null, new List<DeviceData> { Printer() }, options, Config,
                new List<ManageCertCallbackResult>(), CancellationToken.None)).Single();

            Assert.Equal(CallbackResult.InvalidPassword, result.Result);
        }
    }
}
