/*
 * Runs discovery, refresh, SNMP get and set, and the reboot checks against the printer that
 * PrinterFixture runs on 127.0.0.1. The "printer" collection gives every test the same fixture,
 * and xUnit runs tests in one collection one after another, so sets never race. Config builds SNMP
 * settings with a short timeout and one retransmit, so unanswered requests end quickly.
 * LocalSearch limits discovery to a unicast search of the fixture address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.BusinessLogic.Discovery;
using Umbrella.PF.BusinessLogic.Contents;
using Umbrella.PF.Protocol.Snmp;
using Xunit;
using SnmpFunction = Umbrella.PF.BusinessLogic.SnmpFunction.SnmpFunction;

namespace UmbrellaPF.Tests
{
    /// <summary>SNMP search, reads and sets against the stand-in printer, through 002's own classes.</summary>
    [Collection("printer")]
    public class SnmpTests
    {
        private const string Location = "1.3.6.1.2.1.1.6.0";

        /// <summary>
        /// The port can be changed so a test can target a port where nothing answers; the community
        /// can be changed so a test can send one the printer refuses.
        /// </summary>
        private static SnmpConfig Config(string readCommunity = "public", int port = 161) =>
            new SnmpConfig { ReadCommunity = readCommunity, SnmpPort = port, Timeout = 500, Retransmits = 1 };

        /// <summary>Settings that search 127.0.0.1 by unicast only (no broadcast, no USB).</summary>
        private static ConfigurationControl LocalSearch()
        {
            var config = new ConfigurationControl();
            // USB and broadcast are off, so the only device found can be the one at the fixture
            // address.
            config.SectionDeviceTarget.EnableUsb = false;
            config.SectionDeviceTarget.EnableBroadcast = false;
            config.SectionDeviceTarget.EnableUnicast = true;
            config.SectionDeviceTarget.UnicastAddresses.Add(PrinterFixture.Address);
            return config;
        }

        [Fact]
        public async Task UnicastSearchFindsThePrinterWithModelSerialAndStatus()
        {
            // As the service (010) searches: the local search of the configured unicast addresses.
            var devices = await new Discovery().DiscoverLocalDevice(LocalSearch(), CancellationToken.None);

            // Assert.Single both checks there is exactly one device and returns it.
            var device = Assert.Single(devices);
            Assert.Equal("Brother MFC-STANDIN", device.ModelName);
            Assert.Equal("E00000001", device.Serial);
            Assert.Equal("Ready", device.PanelString);
            Assert.Equal("00:80:77:00:00:01", device.MacAddress, ignoreCase: true);
            Assert.Equal(PrinterFixture.Address, device.Ip);
        }

        [Fact]
        public async Task RefreshBringsAKnownPrinterBackOnline()
        {
            // As the service (010) refreshes its device list: the stored copy is offline with an old status.
            var config = LocalSearch();
            var known = Assert.Single(await new Discovery().DiscoverLocalDevice(config, CancellationToken.None));
            // Marking the device offline with an old status means the assertions below pass only
            // if refresh replaced both values.
            known.Connected = false;
            known.PanelString = "Offline";

            var devices = await new Refresh().RefreshLocalDevices(config, new List<DeviceData> { known }, CancellationToken.None, CommunicationTarget.Network);

            var device = Assert.Single(devices);
            Assert.True(device.Connected);
            Assert.Equal("Ready", device.PanelString);
        }

        [Fact]
        public async Task SetValueIsReadBack()
        {
            // A random suffix keeps a value left by an earlier run from passing the read-back
            // check.
            var value = "Room " + Guid.NewGuid().ToString("N").Substring(0, 6);

            var set = await SnmpFunction.SetByStringAsync(PrinterFixture.Address, Location, value, SnmpFunction.SetByStringType.String, Config());
            var (get, read) = await SnmpFunction.GetByStringAsync(PrinterFixture.Address, Location, Config());

            // Both calls return 0 on success.
            Assert.Equal(0, set);
            Assert.Equal(0, get);
            Assert.Equal(value, read);
        }

        [Fact]
        public async Task SetOfAReadOnlyObjectIsRefused()
        {
            // This object is read-only on the fixture printer and holds its serial.
            var serial = "1.3.6.1.2.1.43.5.1.1.17.1";

            var set = await SnmpFunction.SetByStringAsync(PrinterFixture.Address, serial, "X", SnmpFunction.SetByStringType.String, Config());
            var (_, read) = await SnmpFunction.GetByStringAsync(PrinterFixture.Address, serial, Config());

            Assert.NotEqual(0, set);
            // The read-back shows the refused set left the serial unchanged.
            Assert.Equal("E00000001", read);
        }

        [Fact]
        public async Task SetOneByOneJudgesEachValueByItsOwnReply()
        {
            var serial = "1.3.6.1.2.1.43.5.1.1.17.1";
            // The first value is writable and the second is read-only, so only the second should
            // fail.
            var oids = new List<OidData>
            {
                new OidData { Oid = Location, Syntax = SnmpClient.SnmpSyntax.OString, Ostring = "Room 1" },
                new OidData { Oid = serial, Syntax = SnmpClient.SnmpSyntax.OString, Ostring = "X" },
            };

            using (var client = new Umbrella.PF.Control.Snmp.SnmpManagerWrapper(Config()))
            {
                // A non-zero code comes from the refused item, and items keep the input order, so
                // items[1] is the serial.
                var (code, items) = await client.SetOneByOne(PrinterFixture.Address, oids);

                Assert.NotEqual(0, code);
                Assert.Equal(serial, items[1].Oid);
            }
        }

        [Fact]
        public async Task UnansweredRequestsGiveTheTimeoutResult()
        {
            // Nothing listens on port 9: the device does not answer.
            var (silent, silentValue) = await SnmpFunction.GetByStringAsync(PrinterFixture.Address, Location, Config(port: 9));
            // A wrong community name is refused: the printer drops the request, as agents do.
            var (refused, refusedValue) = await SnmpFunction.GetByStringAsync(PrinterFixture.Address, Location, Config("wrong"));

            // No answer on port 9 and a dropped request with a wrong community both give -1 and a
            // null value.
            Assert.Equal(-1, silent);
            Assert.Null(silentValue);
            Assert.Equal(-1, refused);
            Assert.Null(refusedValue);
        }

        [Fact]
        public async Task RebootChecksPassForTheIdlePrinterAndCatchAnotherSerial()
        {
            // The checks Reboot makes before it resets a network device.
            var busy = await Umbrella.PF.Control.Snmp.SnmpFunction.IsDeviceBusyAsync(PrinterFixture.Address, Config());
            // Serial match is true only for the fixture's serial and false for any other.
            var (match, _) = await Umbrella.PF.Control.Snmp.SnmpFunction.IsDeviceSerialMatchAsync(PrinterFixture.Address, "E00000001", Config());
            var (otherMatch, _) = await Umbrella.PF.Control.Snmp.SnmpFunction.IsDeviceSerialMatchAsync(PrinterFixture.Address, "E99999999", Config());

            Assert.Equal(CallbackResult.Success, busy);
            Assert.True(match);
            Assert.False(otherMatch);
        }
    }
}
