using System;
using System.Threading.Tasks;
using Azure.Data.Tables;
using Azure.Data.Tables.Sas;
using AzureConnector.Core.Azure.Storage.Table;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.PF.Control.Discovery;
using Xunit;

// The master's refresh of the Azure devices from the status rows of a table served by Azurite.
public class AzureRefreshTests : IClassFixture<Azurite>
{
    private readonly Azurite _azurite;
    public AzureRefreshTests(Azurite azurite) { _azurite = azurite; }

    [Fact]
    public async Task ARefreshedClientRowIsAnAzureClientDeviceAsInTheSearch()
    {
        // Each run gets its own table, so rows left by other tests or earlier runs never reach the
        // refresh. The leading "t" makes the name start with a letter, as table names must.
        var table = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
        // The table URI carries a table SAS valid for one hour, so TableHelper and the refresh
        // need no account key.
        var tableUri = new Uri($"https://{Azurite.TableHost}/{table}?" +
            new TableSasBuilder(table, TableSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1))
                .Sign(new TableSharedKeyCredential(Azurite.Account, Azurite.Key)));
        // Creating a table is a service-level call that a table-scoped SAS cannot make, so it uses
        // the shared key.
        await new TableServiceClient(new Uri($"https://{Azurite.TableHost}"), new TableSharedKeyCredential(Azurite.Account, Azurite.Key),
            _azurite.Via(new TableClientOptions())).CreateTableIfNotExistsAsync(table);
        // An edge client uploads the device as its own DeviceData, found on its network.
        var device = new DeviceData { ModelName = "Brother MFC-STANDIN", Serial = "E00000001", Ip = "192.168.0.10", ConnectionType = ConnectionType.Network };
        // The row is keyed by the device's MachineId in the status partition, and its Source marks
        // it as an edge-client upload.
        var row = new BradminTableEntity { PartitionKey = AzureUtil.PartitionKeyStatus, RowKey = device.MachineId, Source = "client", NotifyParameter = JsonUtil.Serialize(device) };
        await new TableHelper(tableUri, _azurite.Proxy, "BRAdmin").InsertOrMergeBatchAsync(new[] { row }, default);

        var refreshed = await new DiscoverAzure().RefreshDeviceFromTable(new ConfigurationSectionAzureProfile { TableUri = tableUri.ToString() }, _azurite.Proxy);

        // The one status row yields exactly one device, and it comes back as AzureClient even
        // though it was uploaded as Network.
        Assert.Equal(0, refreshed.Item1);
        Assert.Equal(ConnectionType.AzureClient, Assert.Single(refreshed.Item2).ConnectionType);
    }
}
