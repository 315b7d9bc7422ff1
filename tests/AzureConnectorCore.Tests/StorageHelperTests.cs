using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using Azure.Data.Tables.Sas;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using AzureConnector.Core.Azure.Storage.Blob;
using AzureConnector.Core.Azure.Storage.Table;
using Xunit;

/// <summary>
/// Runs BlobHelper and TableHelper against the Azurite emulator, reached through the fixture's
/// proxy on the hosts Azurite names.
/// </summary>
public class StorageHelperTests : IClassFixture<Azurite>
{
    private readonly Azurite _azurite;
    public StorageHelperTests(Azurite azurite) { _azurite = azurite; }

    public class TaskEntity : ITableEntity
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }
        public string Progress { get; set; }
    }

    // The URI 001/002 read from their settings: table name as the path, SAS token as the query.
    private Uri TableUri(string table) =>
        new Uri($"https://{Azurite.TableHost}/{table}?" +
            new TableSasBuilder(table, TableSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1))
                .Sign(new TableSharedKeyCredential(Azurite.Account, Azurite.Key)));

    [Fact]
    public async Task BlobUploadedFromStreamIsReadBack()
    {
        const string container = "settings";
        // The container is made with the account key, because the helper gets only a container
        // SAS, and a container SAS cannot create its own container.
        await new BlobContainerClient(new Uri($"https://{Azurite.BlobHost}/{container}"),
            new StorageSharedKeyCredential(Azurite.Account, Azurite.Key), _azurite.Via(new BlobClientOptions())).CreateIfNotExistsAsync();
        var sas = new BlobSasBuilder(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1)) { BlobContainerName = container }
            .ToSasQueryParameters(new StorageSharedKeyCredential(Azurite.Account, Azurite.Key));
        var blob = new BlobHelper(new Uri($"https://{Azurite.BlobHost}/{container}?{sas}"), _azurite.Proxy);

        var (uploaded, uploadError) = await blob.UploadFromStreamAsync("device1", "setting.json", new MemoryStream(Encoding.UTF8.GetBytes("{\"a\":1}")));
        Assert.True(uploaded, uploadError);

        // Read back by folder and file name joined with a slash, as the upload stored it.
        var (read, ms, readError) = await blob.DownloadToStreamAsync("device1/setting.json");
        Assert.True(read, readError);
        Assert.Equal("{\"a\":1}", Encoding.UTF8.GetString(ms.ToArray()));
    }

    [Fact]
    public async Task DeletingABlobLeavesBlobsThatOnlyBeginWithItsName()
    {
        const string container = "settings";
        await new BlobContainerClient(new Uri($"https://{Azurite.BlobHost}/{container}"),
            new StorageSharedKeyCredential(Azurite.Account, Azurite.Key), _azurite.Via(new BlobClientOptions())).CreateIfNotExistsAsync();
        var sas = new BlobSasBuilder(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1)) { BlobContainerName = container }
            .ToSasQueryParameters(new StorageSharedKeyCredential(Azurite.Account, Azurite.Key));
        var blob = new BlobHelper(new Uri($"https://{Azurite.BlobHost}/{container}?{sas}"), _azurite.Proxy);
        Assert.True((await blob.UploadFromStreamAsync("device2", "setting.json", new MemoryStream(new byte[] { 1 }))).success);
        // Shares the prefix of the blob about to be deleted, so a delete by prefix would remove it
        // too.
        Assert.True((await blob.UploadFromStreamAsync("device2", "setting.json.bak", new MemoryStream(new byte[] { 2 }))).success);

        var (deleted, deleteError) = await blob.DeleteBlobFileAsync("device2/setting.json");
        Assert.True(deleted, deleteError);

        Assert.True((await blob.DownloadToStreamAsync("device2/setting.json.bak")).success);
        // The deleted blob itself no longer downloads.
        Assert.False((await blob.DownloadToStreamAsync("device2/setting.json")).success);
    }

    [Fact]
    public async Task TableEntityIsInsertedQueriedAndDeleted()
    {
        const string tableName = "instanttask";
        // Made with the account key; the helper only holds a SAS scoped to this table.
        await new TableClient(new Uri($"https://{Azurite.TableHost}"), tableName, new TableSharedKeyCredential(Azurite.Account, Azurite.Key),
            _azurite.Via(new TableClientOptions())).CreateIfNotExistsAsync();
        var table = new TableHelper(TableUri(tableName), _azurite.Proxy, "BRAdmin");
        var entity = new TaskEntity { PartitionKey = "InstantTask", RowKey = Guid.NewGuid().ToString(), Progress = "Request" };

        var (inserted, insertError) = await table.InsertAsync(entity);
        Assert.True(inserted != null, insertError);

        // The fixture is shared, so the partition may hold rows from other runs; the new Guid row
        // key picks this one.
        var found = (await table.GetEntityAsync<TaskEntity>("InstantTask")).Single(e => e.RowKey == entity.RowKey);
        Assert.Equal("Request", found.Progress);

        var (deleted, deleteError) = await table.Delete(new[] { found });
        // 204 (No Content) is the storage service's answer to a successful delete.
        Assert.Equal(204, deleted.Single().Status);
        Assert.DoesNotContain(await table.GetEntityAsync<TaskEntity>("InstantTask"), e => e.RowKey == entity.RowKey);
    }

    [Fact]
    public async Task MissingTableIsReportedNotThrown()
    {
        // The table is never created: the helper must give the error in its result and null from
        // the query rather than throw.
        var table = new TableHelper(TableUri("nosuchtable"), _azurite.Proxy, "BRAdmin");

        var (inserted, insertError) = await table.InsertAsync(new TaskEntity { PartitionKey = "p", RowKey = "r" });
        Assert.Null(inserted);
        Assert.Contains("TableNotFound", insertError);
        Assert.Null(await table.GetEntityAsync<TaskEntity>("p"));
    }
}
