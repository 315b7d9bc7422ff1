/*
 * Round-trips the discovery page's settings through a temporary setting.ini. SaveNew writes the
 * sections with ConfigurationControl.SetFile and then adds the agent keys under [DeviceTarget] if
 * they are missing. Load reads the file back with GetFile. ToPage and FromPage call the page's
 * internal converters by reflection, turning the sections into a DeviceSearchSettings and back.
 * The tests edit that page model, then either save and reload it, or pass the converted result to
 * the address checks the page runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ViewModels;
using Xunit;

namespace UIModules.Tests
{
    /// <summary>
    /// The discovery page edits the [DeviceTarget] section and its IP-range sections of setting.ini.
    /// </summary>
    public class DiscoverySettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own file name
        /// and tests never share an ini.
        /// </summary>
        private readonly string iniPath = Path.Combine(Path.GetTempPath(), "uimodules-" + Guid.NewGuid().ToString("N") + ".ini");

        /// <summary>
        /// File.Delete does not throw when the file was never written, so tests that only convert
        /// in memory still dispose cleanly.
        /// </summary>
        public void Dispose() => File.Delete(iniPath);

        private ConfigurationControl Load()
        {
            var control = new ConfigurationControl();
            // GetFile returns 0 on success; on failure the assertion message carries the last
            // error and the item it concerns.
            Assert.True(control.GetFile(iniPath) == 0, $"{control.FileLastError} {control.FileLastErrorItem}");
            return control;
        }

        /// <summary>
        /// Writes a setting.ini holding the sections; the agent switch and port, which a new file
        /// leaves out, are added as an installed file has them.
        /// </summary>
        private void SaveNew(ConfigurationSectionDeviceTarget target, List<ConfigurationTargetIpRange> ranges)
        {
            // A fresh ConfigurationControl means the file holds only the given sections and
            // defaults.
            Save(new ConfigurationControl(), target, ranges);
            var lines = File.ReadAllLines(iniPath).ToList();
            var agentKeys = new[]
            {
                "target_range.network.solvadex=" + (target.EnableSolvadex ? "yes" : "no"),
                "target_range.network.solvadex.port=" + target.SolvadexPort,
            };
            // The match prefix runs up to and including '=', so "target_range.network.solvadex="
            // does not match the ".port=" line; each key is inserted only when absent, so a key is
            // never doubled. If "[DeviceTarget]" were missing, IndexOf gives -1 and the keys would
            // go to the top.
            lines.InsertRange(lines.IndexOf("[DeviceTarget]") + 1,
                agentKeys.Where(k => !lines.Any(l => l.StartsWith(k.Substring(0, k.IndexOf('=') + 1)))));
            File.WriteAllLines(iniPath, lines);
        }

        /// <summary>
        /// Passing the loaded control rather than a new one lets sections read from the file be
        /// written back with the edited ones; Item1 of SetFile's result is 0 on success.
        /// </summary>
        private void Save(ConfigurationControl control, ConfigurationSectionDeviceTarget target, List<ConfigurationTargetIpRange> ranges)
        {
            control.SectionDeviceTarget = target;
            control.SectionDeviceTargetIpRanges = ranges;
            Assert.Equal(0, control.SetFile(iniPath).Item1);
        }

        private static ConfigurationTargetIpRange Range(string start, string end) => new ConfigurationTargetIpRange { Start = start, End = end };

        // DeviceDiscoveryMethodViewModel builds its list pages with dialog services, whose WPF types
        // Mono cannot load; these tests run the internal converters it calls (through reflection:
        // a friend-assembly check would make Mono read the assembly's WPF ThemeInfo attribute) and
        // the address check of its GetErrors.
        private static DeviceSearchSettings ToPage(ConfigurationSectionDeviceTarget target, List<ConfigurationTargetIpRange> ranges) =>
            (DeviceSearchSettings)Converter("ToDeviceSearchSettingsConverter").Invoke(null, new object[] { target, ranges });

        /// <summary>
        /// Convert is static (invoked with a null target) and gets the original section along with
        /// the page settings; its boxed tuple result is cast back here.
        /// </summary>
        private static (ConfigurationSectionDeviceTarget, List<ConfigurationTargetIpRange>) FromPage(ConfigurationSectionDeviceTarget original, DeviceSearchSettings settings) =>
            ((ConfigurationSectionDeviceTarget, List<ConfigurationTargetIpRange>))Converter("FromDeviceSearchSettingsConverter").Invoke(null, new object[] { original, settings });

        /// <summary>
        /// GetType is called with throwOnError true, so a missing converter type fails with an
        /// exception here instead of returning null.
        /// </summary>
        private static System.Reflection.MethodInfo Converter(string name) =>
            typeof(DeviceSearchSettings).Assembly.GetType("UmbrellaUIModules.ViewModels." + name, true).GetMethod("Convert");

        [Fact]
        public void EditedTargetsAreWrittenBackToTheIniSections()
        {
            // One IP address, one node name and one range, so the page must split UnicastAddresses
            // into addresses and names.
            SaveNew(new ConfigurationSectionDeviceTarget
            {
                EnableUnicast = true,
                BroadcastAddresses = new List<string> { "192.168.1.255" },
                UnicastAddresses = new List<string> { "10.0.0.5", "printer1" },
                SolvadexAddresses = new List<string> { "10.0.0.9" },
                SolvadexPort = 11561,
                TargetNetworkDestinationAddressUseNodename = true,
            }, new List<ConfigurationTargetIpRange> { Range("10.0.1.1", "10.0.1.20") });
            var loaded = Load();

            var shown = ToPage(loaded.SectionDeviceTarget, loaded.SectionDeviceTargetIpRanges);
            Assert.Equal(new[] { IPAddress.Parse("10.0.0.5") }, shown.UnicastSettings.UnicastAddressList);
            // The page shows a range as "start-end".
            Assert.Equal("10.0.1.1-10.0.1.20", shown.UnicastSettings.UnicastAdressRangeList.Single().ToString());
            Assert.Equal(new[] { "printer1" }, shown.UnicastSettings.NodeNameList);

            // The edit clears the IP address list and keeps the range, node names, broadcast and
            // agent settings as shown.
            var edited = new DeviceSearchSettings(
                new DeviceSearchGeneralSettings(true, true, false, true, true, 0),
                shown.BroadcastSettings,
                new DeviceSearchUnicastSettings(new IPAddress[0], shown.UnicastSettings.UnicastAdressRangeList, shown.UnicastSettings.NodeNameList),
                shown.AgentSettings);
            var (target, ranges) = FromPage(loaded.SectionDeviceTarget, edited);
            Save(loaded, target, ranges);
            var saved = Load().SectionDeviceTarget;

            // The four flags are compared as one tuple, so a failure reports all of them together.
            Assert.Equal((false, true, true, true), (saved.EnableBroadcast, saved.EnableUnicast, saved.EnableSolvadex, saved.TargetNetworkDestinationAddressUseNodename));
            Assert.Equal(new[] { "192.168.1.255" }, saved.BroadcastAddresses);
            Assert.Equal(new[] { "printer1" }, saved.UnicastAddresses);
            Assert.Equal(new[] { "10.0.0.9" }, saved.SolvadexAddresses);
            // Ranges live in their own sections, so they are read from a fresh load rather than
            // from SectionDeviceTarget.
            Assert.Equal(("10.0.1.1", "10.0.1.20"), (Load().SectionDeviceTargetIpRanges.Single().Start, Load().SectionDeviceTargetIpRanges.Single().End));
        }

        [Fact]
        public void NetworkSearchOffStoresBothBroadcastAndUnicastOff()
        {
            var edited = new DeviceSearchSettings(new DeviceSearchGeneralSettings(true, false, true, true, false, 0));

            // A default section is enough here because only the two switches are checked.
            var (target, _) = FromPage(new ConfigurationSectionDeviceTarget(), edited);

            Assert.Equal((false, false), (target.EnableBroadcast, target.EnableUnicast));
        }

        [Fact]
        public void ARangeWithEqualEndsFailsTheAddressCheckThePageRuns()
        {
            SaveNew(new ConfigurationSectionDeviceTarget { EnableUnicast = true },
                new List<ConfigurationTargetIpRange> { Range("10.0.0.7", "10.0.0.7") });
            var loaded = Load();
            var shown = ToPage(loaded.SectionDeviceTarget, loaded.SectionDeviceTargetIpRanges);
            var (target, ranges) = FromPage(loaded.SectionDeviceTarget, shown);

            // Addresses and ranges are joined into one list of "start-end" strings, as the page
            // passes them to IpUtil.
            var check = IpUtil.CheckIpv4AddressList(target.UnicastAddresses.Concat(ranges.Select(r => $"{r.Start}-{r.End}")).ToList());

            Assert.Equal(CheckIpv4AddressListResult.OtherError, check.Item1);
        }

        [Fact]
        public void ARangeTheSectionRejectsIsReportedAsARangeError()
        {
            // An IPv6 range cannot be stored as IPv4 ini text, so the view model's count check
            // must report it.
            var range = new UnicastAddressRange(IPAddress.Parse("::1"), IPAddress.Parse("::2"));
            var edited = new DeviceSearchSettings(unicastSettings: new DeviceSearchUnicastSettings(new IPAddress[0], new[] { range }, new string[0]));
            var (target, ranges) = FromPage(new ConfigurationSectionDeviceTarget(), edited);
            // GetUninitializedObject skips the constructor, so the private check runs without
            // building the view model's services.
            var vm = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(DeviceDiscoveryMethodViewModel));
            var check = typeof(DeviceDiscoveryMethodViewModel).GetMethod("IsOverCountOfTargetDevices", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            var result = (Tuple<CheckIpv4AddressListResult, List<string>>)check.Invoke(vm, new object[] { target, ranges });

            Assert.Equal(CheckIpv4AddressListResult.OtherError, result.Item1);
        }

        [Fact]
        public void AnAddressListFileGivesAddressesRangesAndNodeNames()
        {
            var listPath = iniPath + ".txt";
            // A padded address, a range, a host name, an invalid name and an empty line.
            File.WriteAllLines(listPath, new[] { " 10.0.0.5 ", "10.0.0.1-10.0.0.9", "printer-2", "not a host!", "" });
            try
            {
                // Both constructor arguments are null; the file path alone drives OkCommand.
                var vm = new UniCastAddressSettingWindowViewModel(null, null);
                vm.SettingType.Value = UnicastSettingType.File;
                vm.FilePath.Value = listPath;
                vm.OkCommand.Execute();

                // The padded address comes back trimmed, the invalid and empty lines are dropped
                // and file order is kept.
                Assert.Equal(new[] { "10.0.0.5", "10.0.0.1-10.0.0.9", "printer-2" }, vm.Get().Select(s => s.ToString()));
            }
            finally
            {
                File.Delete(listPath);
            }
        }
    }
}
