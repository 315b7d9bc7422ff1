using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.BusinessLogic.Contents;
using Umbrella.PF.Protocol.Smtp;
using Xunit;
using Notification = Umbrella.PF.BusinessLogic.Notification.Notification;
using SnmpFunction = Umbrella.PF.BusinessLogic.SnmpFunction.SnmpFunction;

namespace UmbrellaPF.Tests
{
    /// <summary>The status notification job as the service runs it: the stand-in printer's status read, mailed to the SMTP sink.</summary>
    [Collection("printer")]
    public class NotificationTests
    {
        private const string UStatus = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.6.0";

        [Fact]
        public async Task ACoverOpenIsMailedOnceAndItsEndWhenResolved()
        {
            using (var sink = new SmtpSink())
            {
                var config = new ConfigurationControl();
                config.SectionSmtpSettings.CheckAndSet(x => x.ServerName, "127.0.0.1");
                config.SectionSmtpSettings.CheckAndSet(x => x.ServerPort, sink.Port);
                var profile = new ConfigurationSectionDeviceStatusProfile();
                profile.CheckAndSet(x => x.Name, "Office");
                profile.CheckAndSet(x => x.EmailFrom, "pf@example.com");
                profile.CheckAndSet(x => x.EmailTo, new List<string> { "admin@example.com" });
                config.SectionDeviceStatusProfile.Add(profile);
                var device = new DeviceData { ModelName = "Brother MFC-STANDIN", Serial = "E00000001", Ip = PrinterFixture.Address, DeviceMaker = DeviceMaker.Brother };
                device.NotificationProfiles.Add(profile.Id);
                var devices = new List<DeviceData> { device };
                var snmp = new SnmpConfig { ReadCommunity = "public", Timeout = 500, Retransmits = 1 };

                // One service cycle: collect the statuses, then mail them against the given
                // history. The returned history feeds the next cycle, which is how the second run
                // knows the cover open was already mailed.
                async Task<(Umbrella.PF.BusinessLogic.Notification.DeviceStatusMainResult, List<NotificationData>)> Run(List<NotificationData> history)
                {
                    var (collected, statuses) = await Notification.DeviceNotificationScenario(devices, config, CommunicationTarget.Both, false);
                    return await Notification.DeviceNotificationSendMail(devices, history, config, collected, statuses, null);
                }

                // The printer is shared by the "printer" collection. The finally puts uStatus back
                // to 10001 even when an assertion fails, so later tests do not find a cover open.
                try
                {
                    // uStatus 40021 is a cover open (notification group 1).
                    Assert.Equal(0, await SnmpFunction.SetByStringAsync(PrinterFixture.Address, UStatus, "40021", SnmpFunction.SetByStringType.String, snmp));
                    var (open, history) = await Run(new List<NotificationData>());
                    Assert.Equal(AppStatusConst.Error, Assert.Single(history).CoverOpenStatus);
                    // Printer unchanged, history from the first run: the status is already known.
                    var (again, history2) = await Run(history);
                    Assert.Equal(0, await SnmpFunction.SetByStringAsync(PrinterFixture.Address, UStatus, "10001", SnmpFunction.SetByStringType.String, snmp));
                    var (closed, history3) = await Run(history2);

                    Assert.Equal(DeviceStatusScenarioStatus.Success, open.CollectionResult[device.MachineId]);
                    Assert.Equal(SmtpWrapperResult.Success, Assert.Single(open.SmtpResult).Value);
                    Assert.Equal("Error", Assert.Single(open.LogResult).CoverOpenStatus);
                    // The open mail is taken first. The resolved mail can only follow it, because
                    // the cycles run in order.
                    Assert.True(sink.Messages.TryTake(out var mail, 5000));
                    Assert.Equal("<admin@example.com>", mail.To);
                    Assert.Contains("Subject: Cover Open [Error]", mail.Data);
                    Assert.Contains("E00000001", mail.Data);

                    // The same status again is not mailed again.
                    Assert.Empty(again.SmtpResult);

                    // The third cycle sees 10001 against an Error in history, so it logs the open
                    // as resolved and sets the history back to Stable.
                    Assert.True(Assert.Single(closed.LogResult).Resolved);
                    Assert.Equal(AppStatusConst.Stable, Assert.Single(history3).CoverOpenStatus);
                    Assert.True(sink.Messages.TryTake(out var resolved, 5000));
                    Assert.Contains("Subject: Cover Open [Error] Resolved", resolved.Data);
                    // Exactly two mails were sent; the repeated status added none.
                    Assert.Empty(sink.Messages);
                }
                finally
                {
                    await SnmpFunction.SetByStringAsync(PrinterFixture.Address, UStatus, "10001", SnmpFunction.SetByStringType.String, snmp);
                }
            }
        }
    }
}
