using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.Data.Tables;
using Azure.Data.Tables.Sas;
using AzureConnector.Core.Azure.Storage.Table;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.PF.BusinessLogic.Azure;
using Xunit;
using PfAzure = Umbrella.PF.BusinessLogic.Azure.Azure;

// The instant-task exchange of 002 through an Azure table served by Azurite: the master's task
// rows, the edge client taking them as scenarios, uploading each device's result, and the master
// reading the results back.
public class AzureTests : IClassFixture<Azurite>
{
    private readonly Azurite _azurite;
    public AzureTests(Azurite azurite) { _azurite = azurite; }

    /// <summary>
    /// Makes a fresh table per test and returns its SAS-signed URI as a string, the form the
    /// PfAzure calls take.
    /// </summary>
    private async Task<string> NewTable()
    {
        var table = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var uri = new Uri($"https://{Azurite.TableHost}/{table}?" +
            new TableSasBuilder(table, TableSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1))
                .Sign(new TableSharedKeyCredential(Azurite.Account, Azurite.Key)));
        await new TableServiceClient(new Uri($"https://{Azurite.TableHost}"), new TableSharedKeyCredential(Azurite.Account, Azurite.Key),
            _azurite.Via(new TableClientOptions())).CreateTableIfNotExistsAsync(table);
        return uri.ToString();
    }

    [Fact]
    public async Task InstantTask_ClientTakesTheRowsAndUploadsEachDevicesResult()
    {
        var tableUri = await NewTable();
        var master = new ConfigurationSectionAzureMaster();
        master.CheckAndSet(x => x.ModeMasterId, "m1");
        var scenario = new DeviceActionScenarioData
        {
            DeviceActionScenarioId = 7,
            ActionTypeMainId = DeviceActionScenarioData.ActionType.DeviceLog,
            ActionParameter = JsonUtil.Serialize(new ActionParameter { DeviceId = new List<string>() }),
        };
        // The RowKeys of these rows are the transaction ids that results are uploaded and read
        // under later.
        var rows = AzureScenarioUtil.CreateScenarioEntities(scenario, master, new List<string> { "dev1", "dev2" }, "client1");
        await new TableHelper(new Uri(tableUri), _azurite.Proxy, "BRAdmin").InsertOrMergeBatchAsync(rows, default);

        var taken = await PfAzure.CreateScenarioFromAzureTableAsync(tableUri, null, _azurite.Proxy, new List<string> { "dev1", "dev2" }, "client1");
        // Must run after the first take: the rows already taken are not handed out again, so this
        // take is empty.
        var again = await PfAzure.CreateScenarioFromAzureTableAsync(tableUri, null, _azurite.Proxy, new List<string> { "dev1", "dev2" }, "client1");
        var transIds = rows.Select(x => x.RowKey).ToList();
        // Read before any upload, so every device's result is expected to be Waiting.
        var waiting = await PfAzure.GetInstantTaskResultsAsync(tableUri, _azurite.Proxy, new List<string> { "dev1", "dev2" }, transIds);

        var uploaded = await PfAzure.UpdateInstantTaskResultAsync(tableUri, _azurite.Proxy, transIds,
            new List<UmbrellaCallbackResult>
            {
                new UmbrellaCallbackResult { MachineId = "dev1", Result = CallbackResult.Success },
                new UmbrellaCallbackResult { MachineId = "dev2", Result = CallbackResult.ConnectionError },
            },
            new ClientApplicationLog { ClientName = "client1", ClientLog = new List<string> { "done" } });
        // ToDictionary throws on a repeated deviceId, so this also requires exactly one result per
        // device.
        var results = (await PfAzure.GetInstantTaskResultsAsync(tableUri, _azurite.Proxy, new List<string> { "dev1", "dev2" }, transIds))
            .ToDictionary(x => x.deviceId);

        var one = Assert.Single(taken);
        Assert.Empty(again);
        // Compared after sorting, since the order of the transaction ids in the scenario is not
        // part of the contract.
        Assert.Equal(transIds.OrderBy(x => x), one.AzureTransactionIdList.OrderBy(x => x));
        // The taken scenario has no DeviceActionScenarioId, even though the master's scenario had
        // 7.
        Assert.Null(one.DeviceActionScenarioId);
        Assert.All(waiting, x => Assert.Equal(AzureUtil.AzureResult.Waiting, x.azureResult));
        Assert.True(uploaded);
        Assert.Equal((AzureUtil.AzureResult.Success, CallbackResult.Success), (results["dev1"].azureResult, results["dev1"].result));
        Assert.Equal(CallbackResult.ConnectionError, results["dev2"].result);
        Assert.Contains(results.Values, x => x.clientLog?.ClientName == "client1");
    }
}
