using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Discovery;
using Umbrella.PF.Control.Notification;
using Umbrella.PF.Control.Snmp;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>Device status as the notification and discovery jobs work it out, and SNMP reads of the stand-in printer.</summary>
    [Collection("printer")]
    public class StatusAndWalkTests
    {
        private static SnmpConfig Config() => new SnmpConfig { ReadCommunity = "public", Timeout = 500, Retransmits = 1 };

        [Fact]
        public void ALowDeveloperIsNearEndNotEnded()
        {
            var threshold = new ConfigurationSectionDeviceStatusThreshold();
            // A remaining 10 is below the near-end threshold of 20, so Stable becomes NearEnded.
            // It does not become Ended.
            threshold.CheckAndSet(x => x.ThresholdDeveloperNearEnd, 20);
            var raw = new Dictionary<string, string> { { "developer_devicestatus", "AppStatus.Stable" }, { "developer_remain", "10" } };

            var status = new StatusThreshold(new List<ConfigurationSectionDeviceStatusThreshold> { threshold }).ConvertDeviceStatus("E00000001", "MFC", "node", raw);

            Assert.Equal("AppStatus.NearEnded", status["developer_devicestatus"]);
        }

        [Fact]
        public void AnAzureReportWithoutGroupIdTakesTheGroupFromTheStatusCode()
        {
            // uStatus 40021 is a cover open (notification group 1).
            var oids = new Dictionary<string, string> { { MibUtil.ConvertMibId2Oid(MibUtil.MibId.status_code), "40021" } };

            // The data has no group id, so the group comes from the status code alone.
            var result = NotificationAzure.ParseNotificationData(oids, "dev1", CharsetRfc3808.Utf8);

            Assert.Equal("AppStatus.Error", result.Response["cover_open_appstatus"]);
        }

        [Fact]
        public void AClientDeviceStaysOnlineWhileItsClientIsRefreshing()
        {
            var now = DateTimeOffset.Now;
            // The device's last update is as old as the last refresh end; only the refresh started
            // two minutes ago can keep it online.
            var device = new DeviceData { ConnectionType = ConnectionType.AzureClient, Connected = true, LastUpdateDate = now.AddHours(-3).DateTime };
            // The last refresh ended three hours ago; a new one started two minutes ago.
            var progress = new ClientProgressData { RefreshEndTime = now.AddHours(-3), RefreshStartTime = now.AddMinutes(-2) };
            var settings = new AzureSettings { ClientNetworkInterval = 15, ClientUsbInterval = 15 };

            Assert.True(AzureConnectionError.IsOnlineDevice(device, settings, now, progress, new BradminTableEntity(), new List<DeviceData>()));
        }

        [Fact]
        public async Task FirmwareUpdateCheckUsesTheIpOfADeviceWithoutNodeName()
        {
            // NodeName is unset, so the check must reach the printer by Ip.
            var device = new DeviceData { ModelName = "Brother MFC-STANDIN", Serial = "E00000001", Ip = PrinterFixture.Address };

            Assert.Equal(CallbackResult.Success, await SnmpFunction.IsFirmwareUpdatePossibleAsync(device, Config()));
        }

        [Fact]
        public async Task AnSnmpV1WalkReadsTheSubtreeAndAFailedSendReturnsItsError()
        {
            var config = Config();
            // SNMPv1 only, with v3 turned off.
            config.Snmpv1Enable = true;
            config.Snmpv3Enable = false;
            using (var snmp = new SnmpManagerWrapperWithCancel(config, CancellationToken.None))
            using (var plain = new SnmpManagerWrapper(config))
            {
                var walk = await snmp.GetTreeData(PrinterFixture.Address, "1.3.6.1.2.1.1");
                // The .invalid top-level domain never resolves, so the send fails before any
                // request goes out.
                var failed = await snmp.Get("nosuchprinter.invalid", "1.3.6.1.2.1.1.1.0");
                var plainFailed = await plain.Get("nosuchprinter.invalid", "1.3.6.1.2.1.1.1.0");

                // The walk must return objects beneath the given subtree, such as sysObjectID.
                Assert.Contains(walk.Item2, x => x.Oid == "1.3.6.1.2.1.1.2.0");
                // -2: SendError, as the name does not resolve.
                Assert.Equal(-2, failed.Item1);
                Assert.Null(failed.Item2);
                // The plain wrapper gives the same -2 and null as the cancellable one.
                Assert.Equal(-2, plainFailed.Item1);
                Assert.Null(plainFailed.Item2);
            }
        }
    }
}
