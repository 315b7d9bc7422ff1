using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UmbrellaPF.Tests;
using Umbrella.BackgroundService.DeviceActionScenario.Discovery;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.DataService.DeviceManager;
using Xunit;

namespace BackgroundService.Tests
{
    /// <summary>The service's add-device (discovery) scenario against the stand-in printer, into a database of their own.</summary>
    [Collection("printer")]
    public class DiscoveryTests : IClassFixture<PrinterFixture>, IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every fact gets its own folder and
        /// database.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bgstest-" + Guid.NewGuid().ToString("N"));
        private readonly string _db;

        public DiscoveryTests()
        {
            Directory.CreateDirectory(_dir);
            _db = Path.Combine(_dir, "umbrella.db");
        }

        public void Dispose()
        {
            // Pooled SQLite connections keep the database file open; clearing them first lets the
            // folder be deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        /// <summary>Searches 127.0.0.1 by unicast only (no broadcast, no USB).</summary>
        private static ConfigurationControl LocalSearch()
        {
            var config = new ConfigurationControl();
            config.SectionDeviceTarget.EnableUsb = false;
            config.SectionDeviceTarget.EnableBroadcast = false;
            config.SectionDeviceTarget.EnableUnicast = true;
            config.SectionDeviceTarget.UnicastAddresses.Add(PrinterFixture.Address);
            return config;
        }

        [Fact]
        public async Task AddingThePrinterAddressStoresThePrinter()
        {
            var added = await AddDevicesScenario.AddDeviceAsync(new List<string> { PrinterFixture.Address }, LocalSearch(), _db, CancellationToken.None, false);

            Assert.Equal(1, added);

            using (var manager = new DeviceManager(_db))
            {
                var device = Assert.Single(manager.GetDeviceList());
                Assert.Equal("Brother MFC-STANDIN", device.ModelName);
                Assert.Equal("E00000001", device.Serial);
                Assert.Equal(PrinterFixture.Address, device.Ip);
            }
        }

        [Fact]
        public async Task AddingAnAddressWhereNoPrinterAnswersAddsNothing()
        {
            var added = await AddDevicesScenario.AddDeviceAsync(new List<string> { "127.0.0.9" }, LocalSearch(), _db, CancellationToken.None, false);

            Assert.Equal(0, added);
            using (var manager = new DeviceManager(_db))
            {
                Assert.Empty(manager.GetDeviceList());
            }
        }
    }
}
