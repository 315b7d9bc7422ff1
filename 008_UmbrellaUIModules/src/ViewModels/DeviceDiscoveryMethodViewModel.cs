/*
 * Edits the device discovery part of a configuration section. The constructor turns the section
 * and its unicast IP ranges into a DeviceSearchSettings model through
 * ToDeviceSearchSettingsConverter. It spreads the general flags over reactive properties and hands
 * the broadcast, unicast and agent parts to child view models. GetSettings reverses that path: it
 * gathers the current property values and each child's GetSettings, then writes them onto the
 * section kept from construction with FromDeviceSearchSettingsConverter. GetErrors and
 * CheckSettins validate that rebuilt output, so they reflect edits not yet saved.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Umbrella.Common;
using Umbrella.Common.Data;
using Umbrella.Common.Util;
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules;
using UmbrellaUIModules.Models;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Concurrency;

namespace UmbrellaUIModules.ViewModels;

public class DeviceDiscoveryMethodViewModel : ViewModel, ISettingErrorCheck
{
    /// <summary>
    /// The section goes through DeepCopyTo before conversion, and GetSettings later builds from
    /// that stored result, so fields the converters never assign come back as they were at
    /// construction. snmpTimeout_seconds and usePublicPath are only passed on to the agent and
    /// unicast child view models.
    /// </summary>
    public DeviceDiscoveryMethodViewModel(
        ConfigurationSectionDeviceTarget sectionDeviceTarget,
        List<ConfigurationTargetIpRange> sectionDeviceTargetIpRanges,
        bool isEnabledDeviceDiscoverySettings = true,
        int snmpTimeout_seconds = 3,
        bool usePublicPath = false)
    {
        OriginalSectionDeviceTarget = sectionDeviceTarget.DeepCopyTo();
        IsEnabledDeviceDiscoverySettings = new ReactiveProperty<bool>(isEnabledDeviceDiscoverySettings, ReactivePropertyMode.Default);
        var source = ToDeviceSearchSettingsConverter.Convert(sectionDeviceTarget, sectionDeviceTargetIpRanges);
        var generalSettings = source.GeneralSettings;
        EnableSerachUSBDevice = new ReactiveProperty<bool>(generalSettings.EnableSearchUSBDevice, ReactivePropertyMode.Default);
        EnableSearchNetworkDeviceByBroadcast = new ReactiveProperty<bool>(generalSettings.EnableSearchNetworkDeviceByBroadcast, ReactivePropertyMode.Default);
        EnableSearchNetworkDeviceByUnicast = new ReactiveProperty<bool>(generalSettings.EnableSearchNetworkDeviceByUnicast, ReactivePropertyMode.Default);
        EnableSearchAgentDevice = new ReactiveProperty<bool>(generalSettings.EnableSearchAgentDevice, ReactivePropertyMode.Default);
        // ToDeviceSearchSettingsConverter always supplies 0 for this value, so it starts at 0.
        // FromDeviceSearchSettingsConverter assigns no timeout, so it does not reach the section
        // GetSettings returns.
        DeviceSearchTimeout = new ReactiveProperty<int>(generalSettings.DeviceSearchTimeout_second, ReactivePropertyMode.Default);
        // Each child receives the same ReactiveProperty instance as its enable flag, not its
        // current value, so it sees later changes made through this view model.
        DeviceSearchBroadcastSettingVM = new DeviceSearchBroadcastSettingViewModel(source.BroadcastSettings, EnableSearchNetworkDeviceByBroadcast);
        DeviceSearchUnicastSettingVM = new DeviceSearchUnicastSettingViewModel(source.UnicastSettings, EnableSearchNetworkDeviceByUnicast, usePublicPath: usePublicPath);
        DeviceSearchAgentSettingVM = new DeviceSearchAgentSettingViewModel(source.AgentSettings, EnableSearchAgentDevice, snmpTimeout_seconds);
    }

    /// <summary>
    /// Starting point passed to the converter on every GetSettings call; this class never replaces
    /// it after construction.
    /// </summary>
    private ConfigurationSectionDeviceTarget OriginalSectionDeviceTarget { get; }

    public DeviceSearchUnicastSettingViewModel DeviceSearchUnicastSettingVM { get; }
    public DeviceSearchBroadcastSettingViewModel DeviceSearchBroadcastSettingVM { get; }
    public DeviceSearchAgentSettingViewModel DeviceSearchAgentSettingVM { get; }

    public ReactiveProperty<bool> IsEnabledDeviceDiscoverySettings { get; }
    public ReactiveProperty<bool> EnableSerachUSBDevice { get; }
    public ReactiveProperty<bool> EnableSearchNetworkDeviceByBroadcast { get; }
    public ReactiveProperty<bool> EnableSearchNetworkDeviceByUnicast { get; }
    public ReactiveProperty<bool> EnableSearchAgentDevice { get; }
    public ReactiveProperty<int> DeviceSearchTimeout { get; }

    /// <summary>
    /// Each call passes OriginalSectionDeviceTarget, not an earlier result, to the converter,
    /// together with a DeviceSearchSettings rebuilt from the current values.
    /// </summary>
    public (ConfigurationSectionDeviceTarget, List<ConfigurationTargetIpRange>) GetSettings()
    {
        var deviceSearchSettings = GetSettingsDeviceSearchSettings();
        return FromDeviceSearchSettingsConverter.Convert(OriginalSectionDeviceTarget, deviceSearchSettings);
    }

    private DeviceSearchSettings GetSettingsDeviceSearchSettings()
    {
        return new DeviceSearchSettings(
            new DeviceSearchGeneralSettings(
                EnableSerachUSBDevice.Value,
                EnableSearchNetworkDeviceByBroadcast.Value || EnableSearchNetworkDeviceByUnicast.Value,
                EnableSearchNetworkDeviceByBroadcast.Value,
                EnableSearchNetworkDeviceByUnicast.Value,
                EnableSearchAgentDevice.Value,
                DeviceSearchTimeout.Value),
            DeviceSearchBroadcastSettingVM.GetSettings(),
            DeviceSearchUnicastSettingVM.GetSettings(),
            DeviceSearchAgentSettingVM.GetSettings());
    }

    /// <summary>
    /// Drops the category and tab name from each GetErrors entry, keeping only the error type and
    /// message.
    /// </summary>
    public IEnumerable<(SettingErrorErrorType errorType, string? message)> CheckSettins()
    {
        return GetErrors().Select(e => (e.Item1, e.Item4));
    }

    public IEnumerable<(SettingErrorErrorType errorType, string? settingCategory, string? tabName, string? message)> GetErrors()
    {
        // Validation runs on the converted output, so a range that CheckAndSet rejected is already
        // null at this point.
        var (deviceTarget, deviceTargetIpRanges) = GetSettings();

        var errors = new List<(SettingErrorErrorType, string, string, string)>();
        // Address limits are checked only while unicast discovery is on; with it off the list
        // stays empty even if addresses remain. At most one error is added.
        if (deviceTarget.EnableUnicast)
        {
            var checkResult = IsOverCountOfTargetDevices(deviceTarget, deviceTargetIpRanges);
            if (checkResult.Item1 == CheckIpv4AddressListResult.OverSpecifiedDeviceMaxCountError)
            {
                errors.Add((
                SettingErrorErrorType.Error,
                Properties.Resources.SEARCH_SETTINGS_DISCOVERY,
                Properties.Resources.SEARCH_SETTINGS_IP_UNICAST,
                Properties.Resources.MESSAGE_ERROR_DEVICE_TOOMANY));
            }
            else if(checkResult.Item1 == CheckIpv4AddressListResult.OtherError)
            {
                errors.Add((
                SettingErrorErrorType.Error,
                Properties.Resources.SEARCH_SETTINGS_DISCOVERY,
                Properties.Resources.SEARCH_SETTINGS_IP_UNICAST,
                Properties.Resources.MESSAGE_ERROR_IP_RANGE));
            }
        }

        return errors;
    }

    private Tuple<CheckIpv4AddressListResult, List<string>> IsOverCountOfTargetDevices(
    ConfigurationSectionDeviceTarget sectionDeviceTarget,
        List<ConfigurationTargetIpRange> sectionDeviceTargetIpRanges)
    {
        // Single addresses, node names and the string form of each range are checked together, so
        // the limit applies to their combined total. A range the section rejected is null and
        // reads as "-", which fails the check as a bad range.
        var ipAddressInputDeviceIps = sectionDeviceTarget.UnicastAddresses.Concat(
            sectionDeviceTargetIpRanges
                .Select(r => $"{r?.Start}-{r?.End}")
                .ToList())
            .ToList();
        // Item1 of the returned tuple holds the check outcome and Item2 a string list whose length
        // is compared with the device limit below.
        var ipAddressListCheckResult = IpUtil.CheckIpv4AddressList(ipAddressInputDeviceIps, true);
        // When Item2 is longer than the limit, the result becomes OverSpecifiedDeviceMaxCountError
        // whatever Item1 held, so GetErrors shows the too-many message instead of the range
        // message. Otherwise the utility's tuple is returned unchanged.
        if (ipAddressListCheckResult.Item2.Count > IpUtil.SpecifiedDeviceMaxCount)
        {
            return new Tuple<CheckIpv4AddressListResult, List<string>>(CheckIpv4AddressListResult.OverSpecifiedDeviceMaxCountError, ipAddressListCheckResult.Item2);
        }
        return ipAddressListCheckResult;
    }
}

/// <summary>
/// Writes DeviceSearchSettings back into configuration form; the unicast ranges come back as a
/// separate list beside the section.
/// </summary>
internal static class FromDeviceSearchSettingsConverter
{
    public static (ConfigurationSectionDeviceTarget, List<ConfigurationTargetIpRange>) Convert(
        ConfigurationSectionDeviceTarget original, DeviceSearchSettings settings)
    {
        // Properties not assigned below keep whatever the DeepCopyTo result of original holds.
        var sectionDeviceTarget = original.DeepCopyTo();
        sectionDeviceTarget.EnableUsb = settings.GeneralSettings.EnableSearchUSBDevice;
        // When the combined network flag is off, both network methods are forced off even if their
        // own flags are set.
        if (settings.GeneralSettings.EnableSearchNetworkDevice)
        {
            sectionDeviceTarget.EnableBroadcast = settings.GeneralSettings.EnableSearchNetworkDeviceByBroadcast;
            sectionDeviceTarget.EnableUnicast = settings.GeneralSettings.EnableSearchNetworkDeviceByUnicast;
        }
        else
        {
            sectionDeviceTarget.EnableBroadcast = false;
            sectionDeviceTarget.EnableUnicast = false;
        }
        sectionDeviceTarget.EnableSolvadex = settings.GeneralSettings.EnableSearchAgentDevice;

        // The CheckAndSet results for these address lists are not inspected, unlike the range
        // conversion, which turns a rejection into null.
        sectionDeviceTarget.CheckAndSet(c => c.BroadcastAddresses, settings.BroadcastSettings.BroadcastAddressList.ToTargetAddressList());
        // Unicast and agent lists are stored with IP addresses first and node names after them, so
        // a stored list that interleaved the two comes back grouped.
        sectionDeviceTarget.CheckAndSet(c => c.UnicastAddresses, settings.UnicastSettings.UnicastAddressList.ToTargetAddressList(settings.UnicastSettings.NodeNameList));
        // Each range maps to one entry, keeping count and order; a rejected range becomes null
        // rather than being dropped.
        var sectionDeviceTargetIpRanges = settings.UnicastSettings.UnicastAdressRangeList
            .Select(r => r.ToConfigurationTargetIpRange())
            .ToList();
        sectionDeviceTarget.CheckAndSet(c => c.SolvadexAddresses, settings.AgentSettings.IPAddressList.ToTargetAddressList(settings.AgentSettings.NodeNameList));
        sectionDeviceTarget.CheckAndSet(c => c.SolvadexPort, settings.AgentSettings.AgentServerPort);

        return (sectionDeviceTarget, sectionDeviceTargetIpRanges);
    }

    /// <summary>
    /// Start is tried first and End only if Start was accepted; a rejection of either gives null.
    /// </summary>
    private static ConfigurationTargetIpRange ToConfigurationTargetIpRange(this UnicastAddressRange range)
    {
        var cRange = new ConfigurationTargetIpRange();
        if (cRange.CheckAndSet(c => c.Start, range.StartAddress.ToString()) == CheckAndSetResult.Success)
        {
            if (cRange.CheckAndSet(c => c.End, range.EndAddress.ToString()) == CheckAndSetResult.Success)
            {
                return cRange;
            }
        }
        return null;
    }

    private static List<string> ToTargetAddressList(this IEnumerable<IPAddress> addresses)
    {
        return addresses.Select(b => b.ToString()).ToList();
    }

    private static List<string> ToTargetAddressList(this IEnumerable<IPAddress> addresses, IEnumerable<string> nodeNames)
    {
        return addresses.ToTargetAddressList().Concat(nodeNames)
            .ToList();
    }
}

/// <summary>
/// Loads a configuration section and its ranges into DeviceSearchSettings, treating a null section
/// or list as empty.
/// </summary>
internal static class ToDeviceSearchSettingsConverter
{
    public static DeviceSearchSettings Convert(
        ConfigurationSectionDeviceTarget sectionDeviceTarget,
        List<ConfigurationTargetIpRange> sectionDeviceTargetIpRanges)
    {
        return new DeviceSearchSettings(
            ConvertToGeneralSettings(sectionDeviceTarget),
            ConvertToBroadcastSettings(sectionDeviceTarget),
            ConvertToUnicastSettings(sectionDeviceTarget, sectionDeviceTargetIpRanges),
            ConvertToAgentSettings(sectionDeviceTarget));
    }

    /// <summary>
    /// Passes 0 as the timeout. The network flag is broadcast OR unicast, so both off gives false
    /// and either on gives true.
    /// </summary>
    private static DeviceSearchGeneralSettings ConvertToGeneralSettings(ConfigurationSectionDeviceTarget sectionDeviceTarget)
    {
        return new DeviceSearchGeneralSettings(
            sectionDeviceTarget.EnableUsb,
            sectionDeviceTarget.EnableBroadcast || sectionDeviceTarget.EnableUnicast,
            sectionDeviceTarget.EnableBroadcast,
            sectionDeviceTarget.EnableUnicast,
            sectionDeviceTarget.EnableSolvadex,
            0
            );
    }

    private static DeviceSearchBroadcastSettings ConvertToBroadcastSettings(ConfigurationSectionDeviceTarget sectionDeviceTarget)
    {
        // A null section or a null address list yields an empty list.
        var broadcastAddressList = sectionDeviceTarget?.BroadcastAddresses?
            .ToIPAddressList() ?? new List<IPAddress>();
        return new DeviceSearchBroadcastSettings(
            broadcastAddressList);
    }

    private static DeviceSearchUnicastSettings ConvertToUnicastSettings(
        ConfigurationSectionDeviceTarget sectionDeviceTarget,
        List<ConfigurationTargetIpRange> sectionDeviceTargetIpRanges)
    {
        // UnicastAddresses feeds both lists. Entries that ToIPAddress parses become addresses and
        // every other entry becomes a node name, so each entry lands in exactly one list.
        var unicastAddressList = sectionDeviceTarget?.UnicastAddresses?
            .ToIPAddressList() ?? new List<IPAddress>();
        var nodeNameList = sectionDeviceTarget?.UnicastAddresses?
            .ToNodeNameList() ?? new List<string>();
        // A null range list gives an empty list; otherwise each range's Start and End strings go
        // through ToIPAddress in order.
        var unicastAdressRangeList = sectionDeviceTargetIpRanges?
            .Select(r => new UnicastAddressRange(r.Start.ToIPAddress(), r.End.ToIPAddress())).ToList()
            ?? new List<UnicastAddressRange>();
        return new DeviceSearchUnicastSettings(
            unicastAddressList,
            unicastAdressRangeList,
            nodeNameList);
    }

    private static DeviceSearchAgentSettings ConvertToAgentSettings(ConfigurationSectionDeviceTarget sectionDeviceTarget)
    {
        var ipAddressList = sectionDeviceTarget?.SolvadexAddresses?
            .ToIPAddressList() ?? new List<IPAddress>();
        var nodeNameList = sectionDeviceTarget?.SolvadexAddresses?
            .ToNodeNameList() ?? new List<string>();

        return new DeviceSearchAgentSettings(
            ipAddressList,
            nodeNameList,
            sectionDeviceTarget?.SolvadexPort);
    }

    /// <summary>
    /// Each string is parsed twice, once to filter and once to convert. Strings that do not parse
    /// are dropped here and kept by ToNodeNameList.
    /// </summary>
    private static List<IPAddress> ToIPAddressList(this List<string> targetList)
    {
        return targetList.Where(a => a.ToIPAddress() != null)
            .Select(a => a.ToIPAddress())
            .ToList();
    }

    /// <summary>
    /// Complement of ToIPAddressList over the same input: a list holding one parsable address and
    /// one host name gives one entry to each.
    /// </summary>
    private static List<string> ToNodeNameList(this List<string> targetList)
    {
        return targetList.Where(a => a.ToIPAddress() == null)
            .ToList();
    }
}
