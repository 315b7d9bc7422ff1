using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.BusinessLogic.Mail;
using Umbrella.PF.Control.DeviceListExport;
using Umbrella.PF.Protocol.Smtp;
using Xunit;

// The mail jobs of 002 sent to a local SMTP sink: the device list export, and the send with its
// error path when the server refuses the connection.
public class MailTests : IDisposable
{
    private readonly SmtpSink _sink = new SmtpSink();
    /// <summary>
    /// A Guid in the folder name keeps concurrent test instances from writing into the same export
    /// folder.
    /// </summary>
    private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pf-mail-" + Guid.NewGuid())).FullName;

    private ConfigurationSectionSmtpSettings Smtp(int port)
    {
        var smtp = new ConfigurationSectionSmtpSettings();
        // Values are set through CheckAndSet, the setter the settings types provide for these
        // members.
        smtp.CheckAndSet(x => x.ServerName, "127.0.0.1");
        smtp.CheckAndSet(x => x.ServerPort, port);
        return smtp;
    }

    [Fact]
    public async Task DeviceListExport_SavesTheCsvAndMailsItToEachAddress()
    {
        var profile = new ConfigurationSectionDeviceListProfile
        {
            OutputEmail = true,
            OutputFile = true,
            FileName = "devices",
            Folder = _folder,
            EmailFrom = "pf@example.com",
        };
        profile.CheckAndSet(x => x.EmailTo, new List<string> { "admin@example.com" });
        var devices = new List<DeviceData> { new DeviceData { ModelName = "HL-TEST", Serial = "E12345", Ip = "127.0.0.1" } };

        var columns = new ConfigurationSectionDeviceListColumn();
        // Two columns enabled; the CSV must then include the serial, checked below.
        columns.SetColumns(new List<(string, bool)> { ("model_name", true), ("serial_number", true) });

        var result = await new Umbrella.PF.BusinessLogic.DeviceListExport.DeviceListExport().DoDeviceListExport(
            profile, Smtp(_sink.Port), columns, new ConfigurationSectionPreferences(), devices);

        Assert.Equal(DeviceListExportStatus.Success, result.FileSaveResult);
        var csv = File.ReadAllText(Path.Combine(_folder, "devices.csv"));
        Assert.Contains("E12345", csv);
        Assert.Equal(DeviceListExportStatus.Success, result.EmailResult.Item1);
        // The email result carries a per-recipient status dictionary keyed by address.
        Assert.Equal(SmtpWrapperResult.Success, result.EmailResult.Item2["admin@example.com"]);
        Assert.True(_sink.Messages.TryTake(out var mail, 5000));
        // The sink records the recipient as given in the SMTP envelope, inside angle brackets.
        Assert.Equal("<admin@example.com>", mail.To);
        Assert.Contains("Subject: Devices List", mail.Data);
        Assert.Contains("filename=devices.csv", mail.Data);
    }

    [Fact]
    public async Task SendEmail_ReportsSmtpSendFailWhenTheServerRefuses()
    {
        // ClosedPort gives a port nothing listens on, so the connection is refused.
        var config = new SmtpConfig { ServerName = "127.0.0.1", ServerPort = SmtpSink.ClosedPort() };

        var refused = await SendEmail.Send("t", "m", "pf@example.com", "admin@example.com", SmtpWrapper.BrSmtpEncoding.UsAscii, config, timeout: 5);
        // The same config is reused with only the port switched, so the second send differs from
        // the first by the server alone.
        config.ServerPort = _sink.Port;
        var sent = await SendEmail.Send("t", "m", "pf@example.com", "admin@example.com", SmtpWrapper.BrSmtpEncoding.UsAscii, config, timeout: 5);

        Assert.Equal(CallbackResult.SmtpSendFail, refused.Result);
        Assert.NotEqual(CallbackResult.SmtpSendFail, sent.Result);
        // The successful send must reach the sink within 5000 ms.
        Assert.True(_sink.Messages.TryTake(out _, 5000));
    }

    [Fact]
    public async Task DeviceListTestMail_WithSslIgnoringTheCertificate_IsNotSentInClear()
    {
        var smtp = Smtp(_sink.Port);
        // With SSL required, the test passes only if the export fails and the sink receives
        // nothing, so no message goes out unencrypted.
        smtp.Ssl = SmtpSettingSsl.SslIgnoreCertificate;
        var profile = new ConfigurationSectionDeviceListProfile { OutputEmail = true, EmailFrom = "pf@example.com" };

        var result = await new Umbrella.PF.BusinessLogic.DeviceListExport.DeviceListExport().DoDeviceListExportTestEmail(
            profile, smtp, new ConfigurationSectionDeviceListColumn(), new ConfigurationSectionPreferences(), new List<DeviceData>(), "admin@example.com");

        Assert.NotEqual(DeviceListExportStatus.Success, result);
        Assert.Empty(_sink.Messages);
    }

    [Fact]
    public void SmtpTestMail_WithSslIgnoringTheCertificate_IsNotSentInClear()
    {
        var smtp = Smtp(_sink.Port);
        smtp.Ssl = SmtpSettingSsl.SslIgnoreCertificate;

        // The SMTP settings test must report failure and leave the sink empty under the same SSL
        // setting.
        Assert.False(Umbrella.PF.BusinessLogic.Test.SmtpTest.SendEmailTest("t", "pf@example.com", "admin@example.com", smtp));
        Assert.Empty(_sink.Messages);
    }

    public void Dispose()
    {
        // The sink is disposed first, then the export folder is removed with its contents.
        _sink.Dispose();
        Directory.Delete(_folder, true);
    }
}
