using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Azure.Data.Tables;
using Azure.Data.Tables.Sas;
using Umbrella.BackgroundService.DeviceActionScenarioClassifier;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceManager;
using UmbrellaPF.Tests;
using Xunit;

namespace BackgroundService.Tests
{
    /// <summary>A request to discover, from the master's service to a client's through an Azure table (Azurite), as each service classifies it.</summary>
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
        public async Task TheClientDiscoversAndAnswersTheMasterByItsClientId()
        {
            var table = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var tableUri = $"https://{Azurite.TableHost}/{table}?" + new TableSasBuilder(table, TableSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1))
                .Sign(new TableSharedKeyCredential(Azurite.Account, Azurite.Key));
            await new TableServiceClient(new Uri($"https://{Azurite.TableHost}"), new TableSharedKeyCredential(Azurite.Account, Azurite.Key),
                _azurite.Via(new TableClientOptions())).CreateTableIfNotExistsAsync(table);
            // As 001 PlatformAccess.RequestToDiscoverAsync sends it.
            var ap = new ActionParameter { ClientId = new List<string> { "client-1" }, DeviceId = new List<string>(), InstantTask = new InstantTask { ClientActionCommon = new ClientActionCommon() } };
            var request = new DeviceActionScenarioData { ActionTypeMainId = DeviceActionScenarioData.ActionType.DefaultValueDecision,
                ActionTypeSubId = (int)DeviceActionScenarioData.ClientSubType.RequestToDiscover, ActionParameter = JsonUtil.Serialize(ap) };

            // The master sends the request to the client's row and waits for its answer.
            var master = ScenarioClassifier.ClassifyAndDoScenarioAsync(Config(ModeFilter.Master, tableUri, ""), request, null, null,
                new List<ClientData> { new ClientData { ClientId = "client-1", ProfileId = "p1" } }, ap, Path.Combine(_dir, "master.db"));

            // The client takes its rows as its polling does, and runs the request.
            var client = Config(ModeFilter.Client, tableUri, "client-1");
            List<DeviceActionScenarioData> taken = null;
            for (var i = 0; i < 60 && taken?.Any() != true; i++)
            {
                await Task.Delay(500);
                taken = await Umbrella.PF.BusinessLogic.Azure.Azure.CreateScenarioFromAzureTableAsync(tableUri, tableUri, _azurite.Proxy, new List<string> { "client-1" }, "client-1");
            }

            var clientDb = Path.Combine(_dir, "client.db");
            await ScenarioClassifier.ClassifyAndDoScenarioAsync(client, Assert.Single(taken), null, null, new List<ClientData>(), JsonUtil.Deserialize<ActionParameter>(taken[0].ActionParameter), clientDb);

            var answer = Assert.Single(await master);
            Assert.Equal(("client-1", CallbackResult.Success), (answer.ClientId, answer.Result));
            using (var devices = new DeviceManager(clientDb))
            {
                Assert.Contains(devices.GetDeviceList(), d => d.Serial == "E00000001");
            }
        }
    }
}
