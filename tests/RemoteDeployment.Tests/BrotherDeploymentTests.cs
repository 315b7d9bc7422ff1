using System;
using System.IO;
using System.Threading.Tasks;
using Braravik.Brother.RemoteDeployment;
using Braravik.Client.DeploymentManager.Models;
using Braravik.Client.DeploymentManager.ViewModels;
using UmbrellaPF.Tests;
using Xunit;

namespace RemoteDeployment.Tests
{
    /// <summary>
    /// 004's retrieve, edit and apply of the panel's menu entry and shortcut against the stand-in
    /// printer, once through the library and once as 003's CSV batch runs it.
    /// </summary>
    [Collection("printer")]
    public class BrotherDeploymentTests
    {
        /// <summary>
        /// The password the printer in the "printer" collection accepts; "wrong" in the query test
        /// must differ from it.
        /// </summary>
        private const string Password = "initpass";

        /// <summary>Each operation starts from a fresh InitializeAsync, as 003's screen calls it.</summary>
        private static async Task<BrotherLibrary> Library()
        {
            var library = new BrotherLibrary();
            await library.InitializeAsync();
            return library;
        }

        [Fact]
        public async Task QueryInstallUninstallOnOnePrinter()
        {
            // Deregister first so the first check starts from "not installed", whatever an earlier
            // test left. Tests in one xUnit collection never run in parallel, so no other test
            // touches the printer meanwhile.
            await (await Library()).Deregister(PrinterFixture.Address, Password);
            Assert.False(await (await Library()).CheckECCExist(PrinterFixture.Address, Password));

            await (await Library()).Register(PrinterFixture.Address, Password, "https://ecc.example/start", string.Empty);
            Assert.True(await (await Library()).CheckECCExist(PrinterFixture.Address, Password));

            await (await Library()).Deregister(PrinterFixture.Address, Password);
            Assert.False(await (await Library()).CheckECCExist(PrinterFixture.Address, Password));
        }

        [Fact]
        public async Task OneLibraryRunsSeveralOperationsInARow()
        {
            // Unlike the test above, a single InitializeAsync serves every call, so the library
            // must not need a fresh one per operation.
            var library = await Library();
            await library.Register(PrinterFixture.Address, Password, "https://ecc.example/start", string.Empty);
            Assert.True(await library.CheckECCExist(PrinterFixture.Address, Password));
            await library.Deregister(PrinterFixture.Address, Password);
            Assert.False(await library.CheckECCExist(PrinterFixture.Address, Password));
        }

        [Fact]
        public async Task AWrongPasswordFailsTheQuery()
        {
            await Assert.ThrowsAnyAsync<Exception>(async () => await (await Library()).CheckECCExist(PrinterFixture.Address, "wrong"));
        }

        [Fact]
        public async Task CsvBatchQueriesInstallsAndUninstalls()
        {
            await (await Library()).Deregister(PrinterFixture.Address, Password);
            var csv = Path.GetTempFileName();
            // Assert.Single below expects only the first row to load. The second repeats the
            // address with another password, and the third gives a host name instead of an
            // address.
            File.WriteAllText(csv, $"IP,Password\n{PrinterFixture.Address},{Password}\n{PrinterFixture.Address},other\nprinter-1,{Password}\n");
            var batch = new BrothersViewModel();

            batch.ImportFromCsv(csv);
            var device = Assert.Single(batch.BrotherClients);

            await batch.BatchQuery();
            Assert.Equal(Status.NotInstalled, device.QueryStatus);
            await batch.BatchInstall();
            Assert.Equal(Status.Installed, device.InstallStatus);
            await batch.BatchQuery();
            Assert.Equal(Status.Installed, device.QueryStatus);
            // Uninstall sets no status that is checked here; the query after it proves the
            // removal.
            await batch.BatchUninstall();
            await batch.BatchQuery();
            Assert.Equal(Status.NotInstalled, device.QueryStatus);
        }
    }
}
