using System.Collections.Generic;
using System.IO;
using Umbrella.Common.Util;
using Xunit;

// What 014's dashboard reads from 001: the client PCs that need the master's version, and the
// export of the certificates that need updating.
public class DashboardDataFor014Tests
{
    /// <summary>
    /// Versions compare by number, so 1.10 is newer than 1.2. An empty client version needs an
    /// update, and an unreadable master version never asks for one.
    /// </summary>
    [Theory]
    [InlineData("1.2.0.0", "1.1.9.0", true)]
    [InlineData("1.2.0.0", "1.2.0.0", false)]
    [InlineData("1.2.0.0", "1.10.0.0", false)]
    [InlineData("1.2.0.0", "", true)]
    [InlineData("not a version", "1.0.0.0", false)]
    public void ClientNeedsUpdateOnlyWhenOlderThanTheMaster(string master, string client, bool expected)
    {
        Assert.Equal(expected, AppInfo.IsNeedUpdateClient(master, client));
    }

    [Fact]
    public void RequiringUpdateListIsWrittenWithItsHeaderAndTheGivenDelimiter()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
        var rows = new List<DetailsData>
        {
            new DetailsData { Status = "Error", ModelName = "M1", NodeName = "N1", IpAddress = "127.0.0.1", SerialNumber = "S1", Type = "CA", CommonName = "a;b", CurrentExpiryDate = "2026/01/01" }
        };

        // A field holding the delimiter is quoted, as "a;b" shows in the expected row.
        var (result, message) = CsvUtil.RequiringUpdateListToCsv(rows, path, ";");

        Assert.True(result, message);
        var lines = File.ReadAllLines(path);
        Assert.Equal("Status;Model Name;Node Name;IP Address;Serial Number;Type;Common Name;Current Expiry Date", lines[0]);
        Assert.Equal("Error;M1;N1;127.0.0.1;S1;CA;\"a;b\";2026/01/01", lines[1]);
        // A path under a file cannot be created, so the export reports false instead of throwing.
        Assert.False(CsvUtil.RequiringUpdateListToCsv(rows, Path.Combine(path, "missing", "x.csv")).Item1);
    }
}
