using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure.Data.Tables;
using Azure.Data.Tables.Sas;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.Common.Util.Deploy;
using Umbrella.PF.BusinessLogic.Deploy;
using Xunit;
using ActionType = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType;

namespace BackgroundService.Tests
{
    /// <summary>The service's jobs as 014 sends them through PlatformAccess; the service must live through each.</summary>
    public partial class ServiceTests
    {
        private const string Serial = "E00000001";

        /// <summary>Polls until the check holds (about a minute), so a job the service drops fails the test.</summary>
        private static async Task<bool> Until(Func<Task<bool>> check, int seconds = 90)
        {
            for (var i = 0; i < seconds * 2; i++)
            {
                if (await check())
                {
                    return true;
                }

                await Task.Delay(500);
            }

            return false;
        }

        /// <summary>The stand-in printer as the service holds it (added when it is not yet).</summary>
        private async Task<string> PrinterIdAsync()
        {
            Assert.True(Connect());
            string id = null;
            // A short look first, so a printer the service already holds is not added again.
            if (!await Until(async () => (id = (await PlatformAccess.Instance.GetDeviceAsync())?.Find(d => d.Serial == Serial)?.MachineId) != null, 1))
            {
                await PlatformAccess.Instance.AddDeviceAsync(new List<string> { UmbrellaPF.Tests.PrinterFixture.Address }, null);
                // The add runs in the service; its device list shows the printer only once the
                // scenario ends.
                Assert.True(await Until(async () => (id = (await PlatformAccess.Instance.GetDeviceAsync())?.Find(d => d.Serial == Serial)?.MachineId) != null));
            }

            return id;
        }

        /// <summary>Changes the service's setting.ini as 014 does: written, then the service told to read it again.</summary>
        private async Task ConfigureAsync(Action<ConfigurationControl> change)
        {
            Assert.True(Connect());
            var path = Path.Combine(_service.DataFolder, "user", "setting.ini");
            var (_, _, config) = ServiceSettingManager.GetSettingData(path);
            change(config);
            ServiceSettingManager.SetSettingData(config, path);
            var read = new TaskCompletionSource<bool>();
            // Set before the update request, so a completion that arrives quickly is not missed.
            // Each assignment replaces the handler of the test before.
            PlatformAccess.Instance.CallbackActionCommand = c =>
            {
                if (c.Type == CommandType.UpdateConfigComplete)
                {
                    read.TrySetResult(true);
                }

                return Task.CompletedTask;
            };
            Assert.True(PlatformAccess.Instance.UpdateConfig(false));
            // Assert.Same holds only when the completion came before the 20 s delay.
            Assert.Same(read.Task, await Task.WhenAny(read.Task, Task.Delay(20000)));
        }

        /// <summary>
        /// A null status matches any status; "== true" turns a missing log list into false.
        /// </summary>
        private static async Task<bool> LoggedAsync(ActionType type, Umbrella.Common.Data.TaskLog.TaskStatus? status = null)
            => (await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync())?.Any(l => l.ActionTypeMainId == type && (status == null || l.Status == status)) == true;

        [Fact]
        public async Task AnOAuthRefreshIntervalOfThirtyDaysIsTakenByTheService()
        {
            // The setting allows 1 to 180 days; 30 days are more milliseconds than an Int32 holds.
            await ConfigureAsync(c => c.SectionEmailServerSettings.OAuthRefreshIntervalDay = 30);
            // 30 days are 2,592,000,000 ms, above Int32.MaxValue (2,147,483,647). The second
            // change sets 3 days back and shows the service still answers after the first.
            await ConfigureAsync(c => c.SectionEmailServerSettings.OAuthRefreshIntervalDay = 3);
        }

        [Fact]
        public async Task ACommandWrittenAfterACancelOfAnUnknownTaskIsStillRun()
        {
            Assert.True(Connect());
            var read = new TaskCompletionSource<bool>();
            PlatformAccess.Instance.CallbackActionCommand = c =>
            {
                if (c.Type == CommandType.UpdateConfigComplete)
                {
                    read.TrySetResult(true);
                }

                return Task.CompletedTask;
            };

            // Both commands in one write, so the service reads them as one batch.
            using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", Umbrella.Common.ApplicationCommunication.NamedPipe.NamedPipeConfig.PipeName, System.IO.Pipes.PipeDirection.InOut))
            {
                pipe.Connect(5000);
                // Scenario 987654 was never started. The two JSON texts are joined with no
                // separator and sent as UTF-16; the test passes only if the config update after
                // the cancel still completes.
                var bytes = Encoding.Unicode.GetBytes(new UmbrellaCommand { Type = CommandType.CancelScenario, ScenarioId = 987654 }.ToJson() + UmbrellaCommand.CreateUpdateConfigCommand(false).ToJson());
                pipe.Write(bytes, 0, bytes.Length);
                pipe.Flush();
                Assert.Same(read.Task, await Task.WhenAny(read.Task, Task.Delay(20000)));
            }
        }

        [Fact]
        public async Task TableAccessCheckWithTheSettingsPagesProxyIsAnsweredByTheService()
        {
            using (var azurite = new Azurite())
            {
                // "t" and 12 hex digits: 13 letters and digits, starting with a letter, as table
                // names require, and new for every run.
                var table = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
                var tableUri = $"https://{Azurite.TableHost}/{table}?" + new TableSasBuilder(table, TableSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1))
                    .Sign(new TableSharedKeyCredential(Azurite.Account, Azurite.Key));
                // Created with the account key; the service is given only the SAS in tableUri.
                await new TableServiceClient(new Uri($"https://{Azurite.TableHost}"), new TableSharedKeyCredential(Azurite.Account, Azurite.Key),
                    azurite.Via(new TableClientOptions())).CreateTableIfNotExistsAsync(table);
                var answer = new TaskCompletionSource<UmbrellaCommand>();
                PlatformAccess.Instance.CallbackActionCommand = command =>
                {
                    if (command.Type == CommandType.AzureTableAccessCheck)
                    {
                        answer.TrySetResult(command);
                    }

                    return Task.CompletedTask;
                };
                Assert.True(Connect());

                // As 014's CheckUri sends it, with the proxy section of the page's settings.
                var proxy = new ConfigurationSectionProxy { Mode = ConfigurationSectionProxy.ProxyMode.Manual };
                proxy.CheckAndSet(x => x.Server, "127.0.0.1");
                // The fixture's proxy port, so the service can reach the Azurite host only through
                // the proxy set here.
                proxy.CheckAndSet(x => x.ServerPort, ((System.Net.WebProxy)azurite.Proxy).Address.Port);
                Assert.True(PlatformAccess.Instance.CheckAccessToTable(tableUri, proxy));

                Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(60000)));
                // The answer carries a JSON (result, message) pair; only the result is checked.
                Assert.Equal(AzureCommon.AccessCheckResult.Success,
                    JsonUtil.DeserializeStruct<(AzureCommon.AccessCheckResult, string)>((await answer.Task).ExtendAzureParam.ActionParamString).Item1);
            }
        }

        [Fact]
        public async Task TableDeleteSentAsTheClientsTabSendsItAnswersTrueAndTheRowIsGone()
        {
            using (var azurite = new Azurite())
            {
                var table = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
                var tableUri = $"https://{Azurite.TableHost}/{table}?" + new TableSasBuilder(table, TableSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1))
                    .Sign(new TableSharedKeyCredential(Azurite.Account, Azurite.Key));
                var tableClient = new TableClient(new Uri($"https://{Azurite.TableHost}"), table, new TableSharedKeyCredential(Azurite.Account, Azurite.Key),
                    azurite.Via(new TableClientOptions()));
                await tableClient.CreateIfNotExistsAsync();
                // The one row, in the client partition, that the delete below names by row key.
                await tableClient.AddEntityAsync(new TableEntity(AzureUtil.PartitionKeyClient, "client-1"));
                var answer = new TaskCompletionSource<string>();
                PlatformAccess.Instance.CallbackActionCommand = command =>
                {
                    if (command.Type == CommandType.DeleteAzureTableProfileData)
                    {
                        answer.TrySetResult(command.ExtendAzureParam.ActionParamString);
                    }

                    return Task.CompletedTask;
                };
                Assert.True(Connect());

                var proxy = new ConfigurationSectionProxy { Mode = ConfigurationSectionProxy.ProxyMode.Manual };
                proxy.CheckAndSet(x => x.Server, "127.0.0.1");
                proxy.CheckAndSet(x => x.ServerPort, ((System.Net.WebProxy)azurite.Proxy).Address.Port);
                Assert.True(PlatformAccess.Instance.DeleteTableRecordsSamePartitionKey(
                    new ConfigurationSectionAzureProfile { TableUri = tableUri }, proxy, AzureUtil.PartitionKeyClient, new List<string> { "client-1" }));

                Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(60000)));
                // The answer's text is the delete result; Convert.ToBoolean throws on anything but
                // "True" or "False".
                Assert.True(Convert.ToBoolean(await answer.Task));
                // The table held only this row, so empty means it was deleted.
                Assert.Empty(tableClient.Query<TableEntity>());
            }
        }

        [Fact]
        public async Task RefreshSentByAProgramIsRunByTheService()
        {
            // A refresh needs a device the service holds.
            await PrinterIdAsync();
            var finished = new TaskCompletionSource<bool>();
            PlatformAccess.Instance.CallbackActionCommand = c =>
            {
                if (c.Type == CommandType.DataUpdateNotice && c.ActionType == ActionType.Refresh)
                {
                    finished.TrySetResult(true);
                }

                return Task.CompletedTask;
            };

            Assert.NotEqual(-1, await PlatformAccess.Instance.RefreshAsync());

            // Done when the service reports a data update of type Refresh.
            Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(60000)));
        }

        [Fact]
        public async Task DeviceLogTestMailReachesTheMailServer()
        {
            using (var sink = new SmtpSink())
            {
                string profileId = null;
                await ConfigureAsync(config =>
                {
                    config.SectionSmtpSettings.CheckAndSet(x => x.ServerName, "127.0.0.1");
                    // Mail goes to the local sink, which collects what it receives.
                    config.SectionSmtpSettings.CheckAndSet(x => x.ServerPort, sink.Port);
                    // Email output only, so the test mail is the profile's only output.
                    var profile = new ConfigurationSectionDeviceLogProfile { OutputFile = false, OutputEmail = true, EmailFrom = "bgs@example.com" };
                    profile.CheckAndSet(x => x.Name, "log");
                    config.SectionDeviceLogProfile.Add(profile);
                    // ConfigureAsync runs the change before it returns, so profileId is set when
                    // it is used below.
                    profileId = profile.Id;
                });

                // The test mail carries the log of the devices the profile is given to.
                Assert.True(await PlatformAccess.Instance.AddDeviceLogProfileIdAsync(new List<string> { await PrinterIdAsync() }, profileId));
                Assert.NotEqual(-1, await PlatformAccess.Instance.DeviceLogTestAsync(profileId, "admin@example.com"));

                // Waits up to 60 s for a mail to reach the sink.
                Assert.True(sink.Messages.TryTake(out var mail, 60000));
                Assert.Contains("admin@example.com", mail.To);
                Assert.True(await Until(() => LoggedAsync(ActionType.CollectDeviceLog)));
            }
        }

        [Fact]
        public async Task DeviceListTestMailCarriesTheColumnNamesAndThePrinter()
        {
            await PrinterIdAsync();
            using (var sink = new SmtpSink())
            {
                string profileId = null;
                await ConfigureAsync(config =>
                {
                    config.SectionSmtpSettings.CheckAndSet(x => x.ServerName, "127.0.0.1");
                    config.SectionSmtpSettings.CheckAndSet(x => x.ServerPort, sink.Port);
                    var profile = new ConfigurationSectionDeviceListProfile { OutputEmail = true, EmailFrom = "bgs@example.com" };
                    config.SectionDeviceListProfile.Add(profile);
                    profileId = profile.Id;
                });

                Assert.NotEqual(-1, await PlatformAccess.Instance.ExportDeviceListTestAsync(profileId, "admin@example.com"));

                // The attached CSV (base64): the column names of a new setting.ini, then the printer's row, with
                // the text of its status code and its black toner level (the four toner columns end in black).
                Assert.True(sink.Messages.TryTake(out var mail, 60000));
                // Lines are split on '\n' and stripped of '\r', so blank lines come out as empty
                // strings.
                var lines = mail.Data.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
                // The attachment's body starts after the first blank line that follows its
                // "filename=" header line.
                var start = lines.FindIndex(lines.FindIndex(l => l.Contains("filename=")), string.IsNullOrEmpty) + 1;
                // Base64 lines are read up to the next blank line and joined before decoding.
                var csv = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(lines.Skip(start).TakeWhile(l => l.Length > 0)))).Split('\n');
                Assert.StartsWith("Device Status,Model Name,", csv[0]);
                Assert.Contains("IP Address,Serial Number", csv[0]);
                // Rows still end in '\r' after Split('\n'), so they are matched with StartsWith
                // and Contains rather than compared whole.
                Assert.Contains(csv, r => r.StartsWith("Ready,Brother MFC-STANDIN,,,,80,") && r.Contains(UmbrellaPF.Tests.PrinterFixture.Address + "," + Serial));
            }
        }

        [Fact]
        public async Task ApplicationDataExportedIsImportedBack()
        {
            await PrinterIdAsync();
            // Under the service's data folder, where the service writes it.
            var file = Path.Combine(_service.DataFolder, "backup.zip");

            Assert.NotEqual(-1, await PlatformAccess.Instance.ExportApplicationDataAsync(file));
            // The export runs in the service after the request returns, so the file and the log
            // are waited for.
            Assert.True(await Until(() => Task.FromResult(File.Exists(file))));
            Assert.True(await Until(() => LoggedAsync(ActionType.ApplicationExport)));
            // Removed after the export: the import brings it back.
            await PlatformAccess.Instance.RemoveDeviceAsync(new List<string> { await PrinterIdAsync() });
            Assert.DoesNotContain(await PlatformAccess.Instance.GetDeviceAsync(), d => d.Serial == Serial);

            Assert.NotEqual(-1, await PlatformAccess.Instance.ImportApplicationDataAsync(file));
            Assert.True(await Until(() => LoggedAsync(ActionType.ApplicationImport)));
            // "== true" keeps a null device list counting as not yet imported.
            Assert.True(await Until(async () => (await PlatformAccess.Instance.GetDeviceAsync())?.Any(d => d.Serial == Serial) == true));
        }

        [Fact]
        public async Task AutoConfigurationAppliesItsProfilesToThePrinter()
        {
            var id = await PrinterIdAsync();
            string logProfile = null;
            // The log profile is written to setting.ini first, since the apply action below refers
            // to its Id.
            await ConfigureAsync(config =>
            {
                var profile = new ConfigurationSectionDeviceLogProfile();
                profile.CheckAndSet(x => x.Name, "auto");
                config.SectionDeviceLogProfile.Add(profile);
                logProfile = profile.Id;
            });
            var apply = new ActionParameter { AutoConfigurationTask = new AutoConfigurationTask { ApplyProfile = new ApplyProfile() } };
            apply.AutoConfigurationTask.ApplyProfile.ApplyActions.Add(new ApplyAction { ProfileType = ProfileType.LogProfile, ProfileId = logProfile, ProfileName = "auto" });
            var auto = new AutoConfigurationProfile { Name = "auto", Trigger = TriggerType.Manual };
            auto.TargetDeviceFilters.Add(new TargetDeviceFilter { Type = TargetDeviceFilterType.SerialNumber, Filter = Serial });
            auto.DeviceActionScenarioDataList.Add(new DeviceActionScenarioData { ActionTypeMainId = ActionType.ApplyProfile, Active = true, ActionParameter = JsonUtil.Serialize(apply) });
            Assert.True(await PlatformAccess.Instance.AddAutoConfigurationProfileAsync(new List<AutoConfigurationProfile> { auto }));
            // Tells the service to read its auto-configuration profiles again before the run.
            Assert.True(PlatformAccess.Instance.UpdateAutoConfigurationProfile(false));

            Assert.NotEqual(-1, await PlatformAccess.Instance.AutoConfigurationAsync(auto.ProfileId));

            // Done when the printer carries the log profile the auto-configuration applied.
            Assert.True(await Until(async () => (await PlatformAccess.Instance.GetDeviceAsync(new List<string> { id }))?.Single().DeviceLogProfiles.Contains(logProfile) == true));
        }

        [Fact]
        public async Task CertificateManagementRunsTheProfileOnThePrinter()
        {
            var id = await PrinterIdAsync();
            // The profile's device certificate (PEM), made as an administrator would.
            var pem = Path.Combine(_service.DataFolder, "device.pem");
            // Needs openssl on the path. A 30-day certificate with an unencrypted key, named like
            // the printer's certificate below.
            using (var openssl = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("openssl",
                $"req -x509 -newkey rsa:2048 -nodes -keyout \"{pem}.key\" -out \"{pem}\" -days 30 -subj /CN=BRN000001") { UseShellExecute = false, RedirectStandardError = true }))
            {
                openssl.WaitForExit();
            }

            // The printer's certificate of that name, due for renewal.
            var printer = await PlatformAccess.Instance.GetDeviceAsync(new List<string> { id });
            printer[0].DevicePassword = "initpass";
            var request = Path.GetTempFileName();
            // Expires in 5 days, under the profile's DaysRemaining of 10, so the run renews it.
            File.WriteAllText(request, $"{{\"common_name\":\"BRN000001\",\"valid_date\":\"{DateTime.UtcNow.AddDays(5):yyyy-MM-ddTHH:mm:ssZ}\"}}");
            await new Umbrella.PF.Control.CertJob.CertJob().CertJobAsync(null, new[] { new KeyValuePair<DeviceData, string>(printer[0], request) },
                new ConfigurationControl().SectionSnmp.ConvertToSnmpConfig(), CancellationToken.None, Umbrella.Common.Data.Result.CertJobType.CreateSelfSignedCert, false);

            var profile = new ManageCertificateProfile { Name = "certs", DevicePassword = "initpass", DeviceCertificateFile = pem, DaysRemaining = 10 };
            profile.TargetDeviceFilters.Add(new TargetDeviceFilter { Type = TargetDeviceFilterType.SerialNumber, Filter = Serial });
            // Stored straight into the service's database, not through PlatformAccess.
            using (var manager = new Umbrella.DataService.AutoProvisioningManager.ManageCertificateManager(_service.DataBase))
            {
                manager.AddManageCertificateProfile(new List<ManageCertificateProfile> { profile });
            }

            Assert.NotEqual(-1, await PlatformAccess.Instance.ManageCertificateAsync(profile.ProfileId));

            Assert.True(await Until(() => LoggedAsync(ActionType.ManageCertificate, Umbrella.Common.Data.TaskLog.TaskStatus.Completed)));
            // Renewed from the profile's certificate, read back from the printer.
            var certs = (await Umbrella.PF.BusinessLogic.CertificationInfo.ListCertInfoManager.ListCertInfoAsync(new ConfigurationControl(), printer, "initpass", 10)).Single();
            // Over 29 days left only fits the new 30-day certificate; the old one had 5.
            Assert.Contains(certs.CertInfoToDeployList, c => c.CommonName == "BRN000001" && c.ExpireDate > DateTimeOffset.UtcNow.AddDays(29));
        }

        [Fact]
        public async Task SettingsEditedInTheEditorAreAppliedToThePrinter()
        {
            var id = await PrinterIdAsync();
            // The printer's settings, written and read through the web API as the programs' deploy does.
            var printer = (await PlatformAccess.Instance.GetDeviceAsync(new List<string> { id })).Single();
            var deploy = new Deploy();
            var options = new DeployOptions { NoReboot = true, WaitMsec = 100 };
            Task SetLocationAsync(string location) => deploy.DeployAsync(null, new List<DeviceData> { printer }, "initpass",
                new SettingFileData("l.json", Encoding.UTF8.GetBytes("{\"settings\":{\"general\":{\"location\":\"" + location + "\"}}}")),
                new ConfigurationControl(), CancellationToken.None, false, null, options);
            async Task<string> LocationAsync()
            {
                var output = Path.GetTempFileName();
                await deploy.RetrieveAsync(null, new List<DeviceRetrieveProfile> { new DeviceRetrieveProfile(printer,
                    new SettingFileData("q.json", Encoding.UTF8.GetBytes("{\"settings\":{\"general\":{}}}")),
                    new DeviceRetrieveProfile.OutputFileInfo(DeviceRetrieveProfile.OutputFileInfo.DestinationType.FilePath, output)) },
                    new ConfigurationControl(), CancellationToken.None, false, options: options);
                var json = FilePackager.ExtractDpkData(File.ReadAllBytes(output)).Single(f => f.Name.EndsWith(".json")).ReadAllText();
                return (string)Newtonsoft.Json.Linq.JObject.Parse(json).SelectToken("$.settings.general.location");
            }

            // The backup below must hold this location.
            await SetLocationAsync("retrieved");
            Assert.NotEqual(-1, await PlatformAccess.Instance.BackupFileWithEditorAsync(new List<string> { id }, "initpass"));

            // As 011 reads them: gzip-compressed settings of the device.
            EditorDevInfo before = null;
            // Null until the service has retrieved the settings for the editor.
            Assert.True(await Until(async () => (before = await PlatformAccess.Instance.GetFileDataWithEditorAsync()) != null));
            byte[] settings;
            using (var gzip = new GZipStream(new MemoryStream(before.FileData.ToArray()), CompressionMode.Decompress))
            using (var plain = new MemoryStream())
            {
                gzip.CopyTo(plain);
                settings = plain.ToArray();
            }

            Assert.NotEmpty(settings);
            Assert.Equal(id, before.DeviceId);

            // Changed on the printer after the retrieve: the apply puts the retrieved location back.
            await SetLocationAsync("elsewhere");
            // The printer now differs from the retrieved settings, so the last check shows the
            // apply.
            Assert.Equal("elsewhere", await LocationAsync());

            // 011's apply: the settings sent back, then the service told to read its scenarios.
            Assert.True(await PlatformAccess.Instance.SetFileDataWithEditorAsync(before));
            // The apply runs only after the service reads its scenarios again.
            PlatformAccess.Instance.UpdateScenario(false);

            Assert.True(await Until(() => LoggedAsync(ActionType.DeviceMaster, Umbrella.Common.Data.TaskLog.TaskStatus.Completed)));
            Assert.Equal("retrieved", await LocationAsync());
        }

        [Fact]
        public async Task OfTwoPrintersRetrievedForTheEditorOnlyTheOneThatReachedItEndsSuccess()
        {
            using (new StandIn(Stub("printer", "printer.py"), "--host 127.0.0.2", "127.0.0.2", 9100))
            {
                var ids = new List<string> { await PrinterIdAsync(), await DeviceIdAsync("127.0.0.2", "E00000002") };
                Assert.NotEqual(-1, await PlatformAccess.Instance.BackupFileWithEditorAsync(ids, "initpass"));

                List<Umbrella.Common.Data.TaskLog.DeviceResult> results = null;
                // One result for each of the two printers.
                Assert.True(await Until(async () => (results = await ResultsAsync(ActionType.EditAndSendConfigFile))?.Count == 2));
                var before = await PlatformAccess.Instance.GetFileDataWithEditorAsync();
                // The editor holds one printer's settings; only that printer may end in Success.
                Assert.Equal(before.DeviceId, Assert.Single(results, r => r.Result == Umbrella.Common.Data.Result.CallbackResult.Success).MachineInfo.MachineId);
                await PlatformAccess.Instance.RemoveDeviceAsync(new List<string> { ids[1] });
            }
        }

        [Fact]
        public async Task PrintVolumeOfAnAddedPrinterIsReadBack()
        {
            var id = await PrinterIdAsync();

            // A window of one day either side of now, around the added printer's volume.
            var volumes = await PlatformAccess.Instance.GetPrintVolumeListAsync(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));

            Assert.Contains(volumes, v => v.MachineId == id);
        }
    }
}
