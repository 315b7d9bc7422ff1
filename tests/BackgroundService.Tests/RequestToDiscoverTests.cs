using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Azure.Data.Tables;
using Azure.Data.Tables.Sas;
using Umbrella.BackgroundService.DeviceActionScenarioClassifier;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.PF.Control.Discovery;
using Umbrella.DataService.DeviceManager;
using UmbrellaPF.Tests;
using Xunit;

namespace BackgroundService.Tests
{
    /// <summary>A request to discover, from the master's service to a client's through an Azure table (Azurite): the master as it classifies it, the client through its polling.</summary>
    [Collection("printer")]
    public class RequestToDiscoverTests : IClassFixture<Azurite>, IClassFixture<PrinterFixture>, IDisposable
    {
        private readonly Azurite _azurite;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bgstest-" + Guid.NewGuid().ToString("N"));

        public RequestToDiscoverTests(Azurite azurite)
        {
            _azurite = azurite;
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        private ConfigurationControl Config(ModeFilter mode, string tableUri, string clientId)
        {
            var config = new ConfigurationControl();
            config.SectionAzureConnect.Mode = mode;
            config.SectionProxy.Mode = ConfigurationSectionProxy.ProxyMode.Manual;
            config.SectionProxy.CheckAndSet(x => x.Server, "127.0.0.1");
            config.SectionProxy.CheckAndSet(x => x.ServerPort, ((System.Net.WebProxy)_azurite.Proxy).Address.Port);
            var profile = new ConfigurationSectionAzureProfile { ProfileId = "p1", TableUri = tableUri, BlobUri = tableUri };
            profile.CheckAndSet(x => x.ModeClientId, clientId);
            config.SectionAzureProfile.Add(profile);
            config.SectionDeviceTarget.EnableUsb = false;
            config.SectionDeviceTarget.EnableBroadcast = false;
            config.SectionDeviceTarget.EnableUnicast = true;
            config.SectionDeviceTarget.UnicastAddresses.Add(PrinterFixture.Address);
            return config;
        }

        [Fact]
        public async Task TheClientDiscoversAndTheMastersResultCarriesItsPrimaryId()
        {
            var table = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var tableUri = $"https://{Azurite.TableHost}/{table}?" + new TableSasBuilder(table, TableSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1))
                .Sign(new TableSharedKeyCredential(Azurite.Account, Azurite.Key));
            await new TableServiceClient(new Uri($"https://{Azurite.TableHost}"), new TableSharedKeyCredential(Azurite.Account, Azurite.Key),
                _azurite.Via(new TableClientOptions())).CreateTableIfNotExistsAsync(table);
            // The client's service uploads its row (its ClientInfoUpload task), and the master's client refresh registers it under a primary id of its own.
            var client = Config(ModeFilter.Client, tableUri, "client-1");
            var masterConfig = Config(ModeFilter.Master, tableUri, "");
            var masterDb = Path.Combine(_dir, "master.db");
            await AzureCommon.UpdateTableAzureSettingsAsync(client.SectionAzureProfile[0], client.SectionProxy);
            Assert.True(await AzureCommon.UpdateTableClientAsync(client));
            var found = await DiscoverAzure.SearchClientFromTable(masterConfig.SectionAzureProfile[0], masterConfig.SectionProxy);
            var registered = ClientData.Generate("client-1", found["client-1"], masterConfig.SectionAzureProfile[0], new List<DeviceData>());

            // 014's client row shows the version in the settings the client uploaded.
            Assert.NotNull(registered.ClientSetting);

            // The request carries the client's primary id, as 001 PlatformAccess.RequestToDiscoverAsync sends it.
            var ap = new ActionParameter { ClientId = new List<string> { registered.ClientPrimaryId }, DeviceId = new List<string>(), InstantTask = new InstantTask { ClientActionCommon = new ClientActionCommon() } };
            var request = new DeviceActionScenarioData { ActionTypeMainId = DeviceActionScenarioData.ActionType.DefaultValueDecision,
                ActionTypeSubId = (int)DeviceActionScenarioData.ClientSubType.RequestToDiscover, ActionParameter = JsonUtil.Serialize(ap),
                ScheduleParameterList = new List<ScheduleParameter> { new ScheduleParameter { Frequency = FrequencyType.OneTime, StartTime = DateTime.Now } } };

            // The master sends the request to the client's row and waits for its answer.
            var master = ScenarioClassifier.ClassifyAndDoScenarioAsync(masterConfig, request, null, null, new List<ClientData> { registered }, ap, masterDb);

            // The client's service takes its rows from the table (PollingAzureTable, beside the settings row the master keeps),
            // its check starts the request at once, and its instant-task worker runs it.
            var clientDb = Path.Combine(_dir, "client.db");
            var service = new Umbrella.BackgroundService.BackgroundService();
            object Field(string name, object value = null)
            {
                var field = service.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (value != null) field.SetValue(service, value);
                return field.GetValue(service);
            }

            var servers = new NamedPipeServerManager(3, (_, __) => { });
            try
            {
                ((System.Timers.Timer)Field("schedule_timer")).Stop();
                Field("_config", client);
                Field("_dataBasePath", clientDb);
                Field("_servers", servers);
                ((System.ComponentModel.BackgroundWorker)Field("backgroundWorkerInstantTask")).RunWorkerAsync();
                for (var i = 0; i < 120 && !master.IsCompleted; i++)
                {
                    await (Task)service.GetType().GetMethod("PollingAzureTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
                    await Task.Delay(500);
                }
            }
            finally
            {
                servers.Close();
            }

            Assert.True(master.IsCompleted, "the client's service never ran the request it took");
            var answer = Assert.Single(await master);
            // The master's task log finds the client by the primary id its result carries (MakeTaskLogClientResults).
            Assert.Equal((registered.ClientPrimaryId, CallbackResult.Success), (answer.ClientId, answer.Result));
            using (var devices = new DeviceManager(clientDb))
            {
                Assert.Contains(devices.GetDeviceList(), d => d.Serial == "E00000001");
            }
        }
    }
}
