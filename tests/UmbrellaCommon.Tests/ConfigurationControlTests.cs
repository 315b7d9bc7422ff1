using System.IO;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Xunit;

public class ConfigurationControlTests
{
    /// <summary>
    /// A load counts as read when it returns either of these codes.
    /// </summary>
    private static readonly ConfigurationControlBase.ParseIniFileError[] Read =
        { ConfigurationControlBase.ParseIniFileError.Normal, ConfigurationControlBase.ParseIniFileError.NormalModified };

    private static string WriteIni(string text)
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void SettingIniIsReadAndWrittenBack()
    {
        var path = WriteIni("[SNMP]\nsnmpv1.enable=no\ntimeout=5000\n[Preferences]\nlang=Japanese\n");
        var config = new ConfigurationControl();

        // NormalModified: the load also brought older sections up to date in memory.
        Assert.Contains(config.GetFileWithErrorCode(path).Item1, Read);
        Assert.False(config.SectionSnmp.Snmpv1Enable);
        Assert.Equal(5000, config.SectionSnmp.Timeout);
        Assert.Equal(ConfigurationSectionPreferences.UiLanguage.Japanese, config.SectionPreferences.Lang);

        config.SectionSnmp.Timeout = 7000;
        // Only the timeout changes; the reread checks that the untouched keys survive the write.
        Assert.Equal(0, config.SetFile(path).Item1);

        var reread = new ConfigurationControl();
        Assert.Contains(reread.GetFileWithErrorCode(path).Item1, Read);
        Assert.Equal(7000, reread.SectionSnmp.Timeout);
        Assert.False(reread.SectionSnmp.Snmpv1Enable);
        Assert.Equal(ConfigurationSectionPreferences.UiLanguage.Japanese, reread.SectionPreferences.Lang);
    }

    [Fact]
    public void ValueOutsideItsRangeIsReported()
    {
        // timeout=0 lies outside the accepted range. Item2 names the offending key.
        var path = WriteIni("[SNMP]\nsnmpv1.enable=yes\ntimeout=0\n");
        var config = new ConfigurationControl();

        var result = config.GetFileWithErrorCode(path);

        Assert.Equal(ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition, result.Item1);
        Assert.Contains(result.Item2, i => i.Contains("timeout"));
    }

    [Fact]
    public void ListSectionAfterAnotherSectionIsWrittenBackOnce()
    {
        // The list section appears twice, split by [SNMP]. Writing back must keep each entry once,
        // in file order.
        var path = WriteIni("[DeviceList.Profile]\nid=a\nname=A\n[SNMP]\ntimeout=5000\n[DeviceList.Profile]\nid=b\nname=B\n");
        var config = new ConfigurationControl();
        Assert.Contains(config.GetFileWithErrorCode(path).Item1, Read);
        Assert.Equal(0, config.SetFile(path).Item1);

        var reread = new ConfigurationControl();
        Assert.Contains(reread.GetFileWithErrorCode(path).Item1, Read);
        Assert.Equal(new[] { "a", "b" }, reread.SectionDeviceListProfile.Select(p => p.Id));
    }
}
