using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util.Azure;
using Xunit;

public class AzureCommonFailureTests
{
    [Fact]
    public async Task UploadsToAnUnusableAddressReportFailure()
    {
        // "storage" is no absolute URI, so every call below must report false instead of throwing.
        var profile = new ConfigurationSectionAzureProfile { TableUri = "storage", BlobUri = "storage" };
        var config = new ConfigurationControl();
        config.SectionAzureProfile.Add(profile);

        Assert.False(await AzureCommon.UpdateTableClientAsync(config));
        Assert.False(await AzureCommon.UploadBlobAsync(profile, config.SectionProxy, "logs", "log.txt"));
        Assert.False(await AzureCommonBase.UploadBlobAsync(profile, config.SectionProxy, "logs", "log.txt"));
    }
}
