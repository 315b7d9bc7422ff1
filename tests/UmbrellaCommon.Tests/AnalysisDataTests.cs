using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Util;
using Xunit;

public class AnalysisDataTests
{
    [Fact]
    public async Task UserFolderIsZippedWithoutItsTempFolderAndAnUnwritablePathFails()
    {
        var name = "analysis-test-" + Guid.NewGuid().ToString("N") + ".txt";
        var marker = Path.Combine(AppInfo.UserFolder, name);
        var tempMarker = Path.Combine(AppInfo.TempFolder, "temp-" + name);
        var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
        File.WriteAllText(marker, "log");
        File.WriteAllText(tempMarker, "temp");
        try
        {
            var (result, _) = await AnalysisData.SaveAnalysisDataToPro4Async(zip);

            Assert.Equal(AnalysisData.AnalysisDataResult.Success, result);
            using (var archive = ZipFile.OpenRead(zip))
            {
                var entries = archive.Entries.Select(e => e.FullName).ToList();
                Assert.Contains(name, entries);
                Assert.DoesNotContain(entries, e => e.EndsWith("temp-" + name));
            }

            var (failed, message) = await AnalysisData.SaveAnalysisDataToPro4Async(Path.Combine(zip + ".missing", "a.zip"));
            Assert.Equal(AnalysisData.AnalysisDataResult.Failed, failed);
            Assert.False(string.IsNullOrEmpty(message));
        }
        finally
        {
            File.Delete(marker);
            File.Delete(tempMarker);
            File.Delete(zip);
        }
    }
}
