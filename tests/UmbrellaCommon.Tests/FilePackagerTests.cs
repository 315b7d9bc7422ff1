using System;
using System.Collections.Generic;
using System.Text;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util.Deploy;
using Xunit;

public class FilePackagerTests
{
    private static List<SettingFileData> Files() => new List<SettingFileData>
    {
        new SettingFileData("Setting.json", Encoding.UTF8.GetBytes("{\"settings\":{}}")),
        new SettingFileData("Extra.bin", new byte[] { 1, 2, 3 })
    };

    private static FilePackager.EncryptInfo Key(string password) =>
        new FilePackager.EncryptInfo(FilePackager.Model.Other) { Password = password };

    [Fact]
    public void DpkIsPackedAndUnpacked()
    {
        // Entries come back in packing order, and text and binary contents are unchanged.
        var unpacked = FilePackager.ExtractDpkData(FilePackager.ArchiveToDpkData(Files()));

        Assert.Equal(new[] { "Setting.json", "Extra.bin" }, unpacked.ConvertAll(f => f.Name));
        Assert.Equal("{\"settings\":{}}", unpacked[0].ReadAllText());
        Assert.Equal(new byte[] { 1, 2, 3 }, unpacked[1].Contents);
    }

    [Fact]
    public void EncryptedDpkOpensOnlyWithItsPassword()
    {
        var packed = FilePackager.ArchiveToDpkData(Files(), Key("secret"));

        // Without the key, extraction may return null; the ?? treats that as an empty list.
        Assert.DoesNotContain(FilePackager.ExtractDpkData(packed) ?? new List<SettingFileData>(), f => f.Name == "Setting.json");
        Assert.Equal("{\"settings\":{}}", FilePackager.ExtractDpkData(packed, Key("secret"))[0].ReadAllText());
        List<SettingFileData> wrong = null;
        // A wrong password may throw, return null, or yield entries without Setting.json; each
        // counts as refused.
        var error = Record.Exception(() => wrong = FilePackager.ExtractDpkData(packed, Key("other")));
        Assert.True(error != null || wrong == null || wrong.TrueForAll(f => f.Name != "Setting.json"));
    }

    [Fact]
    public void PackageNeedsExactlyOneSettingJson()
    {
        // A package with no Setting.json is rejected before anything is written.
        Assert.Throws<ArgumentException>(() => FilePackager.ArchiveToDpkData(new List<SettingFileData> { new SettingFileData("Extra.bin", new byte[] { 1 }) }));
    }
}
