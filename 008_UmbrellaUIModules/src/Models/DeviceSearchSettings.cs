/*
 * A serializable tree of device-search settings: general switches and timeout, broadcast
 * addresses, unicast addresses, ranges and node names, agent addresses and port, and discovery
 * schedules. Every property has a private setter, so values come only from constructors or from
 * the data contract serializer. Each class sets the same defaults in two places: its constructor
 * and an OnDeserializing method. The serializer does not run constructors, so the OnDeserializing
 * method supplies defaults for members missing from stored data before stored members overwrite
 * them.
 */
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;

namespace UmbrellaUIModules.Models;

[DataContract]
public class DeviceSearchSettings
{
    [DataMember]
    public DeviceSearchGeneralSettings GeneralSettings { get; private set; }

    [DataMember]
    public DeviceSearchBroadcastSettings BroadcastSettings { get; private set; }

    [DataMember]
    public DeviceSearchUnicastSettings UnicastSettings { get; private set; }

    [DataMember]
    public DeviceSearchAgentSettings AgentSettings { get; private set; }

    [DataMember]
    public DeviceDiscoveryScheduleSettings ScheduleSettings { get; private set; }

    /// <summary>
    /// Runs before the stored members are read. A stored file that lacks a section still gets a
    /// default section instead of null.
    /// </summary>
    [OnDeserializing]
    private void DefaultDeserializing(StreamingContext sc)
    {
        GeneralSettings = new DeviceSearchGeneralSettings();
        BroadcastSettings = new DeviceSearchBroadcastSettings();
        UnicastSettings = new DeviceSearchUnicastSettings();
        AgentSettings = new DeviceSearchAgentSettings();
        ScheduleSettings = new DeviceDiscoveryScheduleSettings();
    }

    /// <summary>
    /// Any section passed as null is replaced by its default, so new DeviceSearchSettings() gives a
    /// fully defaulted tree.
    /// </summary>
    public DeviceSearchSettings(
        DeviceSearchGeneralSettings generalSettings = null,
        DeviceSearchBroadcastSettings broadcastSettings = null,
        DeviceSearchUnicastSettings unicastSettings = null,
        DeviceSearchAgentSettings agentSettings = null,
        DeviceDiscoveryScheduleSettings scheduleSettings = null)
    {
        GeneralSettings = generalSettings ?? new DeviceSearchGeneralSettings();
        BroadcastSettings = broadcastSettings ?? new DeviceSearchBroadcastSettings();
        UnicastSettings = unicastSettings ?? new DeviceSearchUnicastSettings();
        AgentSettings = agentSettings ?? new DeviceSearchAgentSettings();
        ScheduleSettings = scheduleSettings ?? new DeviceDiscoveryScheduleSettings();
    }

    /// <summary>
    /// Default timeout of 3 seconds used by DeviceSearchGeneralSettings.
    /// </summary>
    public static int DeviceSearchDefaultTimeout_sec => 3;

    /// <summary>
    /// Parsed on every access, so each call returns a new IPAddress instance.
    /// </summary>
    public static IPAddress DefaultBroadcatAddress => IPAddress.Parse("255.255.255.255");
}

[DataContract]
public class DeviceSearchGeneralSettings
{
    [DataMember]
    public bool EnableSearchUSBDevice { get; private set; }

    [DataMember]
    public bool EnableSearchNetworkDevice { get; private set; }

    [DataMember]
    public bool EnableSearchNetworkDeviceByBroadcast { get; private set; }

    [DataMember]
    public bool EnableSearchNetworkDeviceByUnicast { get; private set; }

    [DataMember]
    public bool EnableSearchAgentDevice { get; private set; }

    [DataMember]
    public int DeviceSearchTimeout_second { get; private set; }


    /// <summary>
    /// These defaults must match the parameterless constructor below. Otherwise a file without some
    /// of these members would load with different values than a newly made settings object.
    /// </summary>
    [OnDeserializing]
    private void DefaultDeserializing(StreamingContext sc)
    {
        EnableSearchUSBDevice = true;
        EnableSearchNetworkDevice = true;
        EnableSearchNetworkDeviceByBroadcast = true;
        EnableSearchNetworkDeviceByUnicast = false;
        EnableSearchAgentDevice = false;
        DeviceSearchTimeout_second = DeviceSearchSettings.DeviceSearchDefaultTimeout_sec;
    }

    public DeviceSearchGeneralSettings()
    {
        EnableSearchUSBDevice = true;
        EnableSearchNetworkDevice = true;
        EnableSearchNetworkDeviceByBroadcast = true;
        EnableSearchNetworkDeviceByUnicast = false;
        EnableSearchAgentDevice = false;
        DeviceSearchTimeout_second = DeviceSearchSettings.DeviceSearchDefaultTimeout_sec;
    }

    /// <summary>
    /// Takes all six values as given; the timeout is not range-checked here.
    /// </summary>
    public DeviceSearchGeneralSettings(
        bool enableSearchUSBDevice,
        bool enableSearchNetworkDevice,
        bool enableSearchNetworkDeviceByBroadcast,
        bool enableSearchNetworkDeviceByUnicast,
        bool enableSearchAgentDevice,
        int deviceSearchTimeout_second)
    {
        EnableSearchUSBDevice = enableSearchUSBDevice;
        EnableSearchNetworkDevice = enableSearchNetworkDevice;
        EnableSearchNetworkDeviceByBroadcast = enableSearchNetworkDeviceByBroadcast;
        EnableSearchNetworkDeviceByUnicast = enableSearchNetworkDeviceByUnicast;
        EnableSearchAgentDevice = enableSearchAgentDevice;
        DeviceSearchTimeout_second = deviceSearchTimeout_second;
    }
}

[DataContract]
public class DeviceSearchBroadcastSettings
{
    [DataMember]
    public IEnumerable<IPAddress> BroadcastAddressList { get; private set; }

    [OnDeserializing]
    private void DefaultDeserializing(StreamingContext sc)
    {
        // When the stored data has no broadcast list, the list defaults to the single address
        // DefaultBroadcatAddress.
        BroadcastAddressList = new IPAddress[] { DeviceSearchSettings.DefaultBroadcatAddress };
    }

    public DeviceSearchBroadcastSettings(IEnumerable<IPAddress> broadcastAddressList = null)
    {
        // A list passed in is stored by reference as given; only null falls back to the default.
        BroadcastAddressList = broadcastAddressList ?? new IPAddress[] { DeviceSearchSettings.DefaultBroadcatAddress };
    }
}

[DataContract]
public class DeviceSearchUnicastSettings
{
    [DataMember]
    public IEnumerable<IPAddress> UnicastAddressList { get; private set; }

    [DataMember]
    public IEnumerable<UnicastAddressRange> UnicastAdressRangeList { get; private set; }

    [DataMember]
    public IEnumerable<string> NodeNameList { get; private set; }

    /// <summary>
    /// All three unicast lists default to empty, so unicast search has no targets until some are
    /// added.
    /// </summary>
    [OnDeserializing]
    private void DefaultDeserializing(StreamingContext sc)
    {
        UnicastAddressList = new List<IPAddress>();
        UnicastAdressRangeList = new List<UnicastAddressRange>();
        NodeNameList = new List<string>();
    }

    public DeviceSearchUnicastSettings(
        IEnumerable<IPAddress> unicastAddressList = null,
        IEnumerable<UnicastAddressRange> unicastAdressRangeList = null,
        IEnumerable<string> nodenameList = null
    )
    {
        UnicastAddressList = unicastAddressList ?? new List<IPAddress>();
        UnicastAdressRangeList = unicastAdressRangeList ?? new List<UnicastAddressRange>();
        NodeNameList = nodenameList ?? new List<string>();
    }
}

[DataContract]
public class DeviceSearchAgentSettings
{
    [DataMember]
    public IEnumerable<IPAddress> IPAddressList { get; private set; }

    [DataMember]
    public IEnumerable<string> NodeNameList { get; private set; }

    [DataMember]
    public int AgentServerPort { get; private set; }


    [DataMember]
    public int AgentServerPortMin { get; private set; }

    [DataMember]
    public int AgentServerPortMax { get; private set; }


    /// <summary>
    /// Defaults mirror the constructor: the address list holds DefaultBroadcatAddress, the node
    /// names are empty, and the port is 11561. The port limits are 1 and 65535.
    /// </summary>
    [OnDeserializing]
    private void DefaultDeserializing(StreamingContext sc)
    {
        IPAddressList = new IPAddress[] { DeviceSearchSettings.DefaultBroadcatAddress };
        NodeNameList = new List<string>();
        AgentServerPort = 11561;
        AgentServerPortMin = 1;
        AgentServerPortMax = 65535;
    }

    /// <summary>
    /// Only the addresses, node names and port can be supplied. AgentServerPortMin and
    /// AgentServerPortMax are always 1 and 65535, whatever is passed.
    /// </summary>
    public DeviceSearchAgentSettings(
        IEnumerable<IPAddress> addressList = null,
        IEnumerable<string> nodenameList = null,
        int? port = null)
    {
        IPAddressList = addressList ?? new IPAddress[] { DeviceSearchSettings.DefaultBroadcatAddress };
        NodeNameList = nodenameList ?? new List<string>();
        AgentServerPort = port ?? 11561;
        AgentServerPortMin = 1;
        AgentServerPortMax = 65535;
    }
}

/// <summary>
/// スケジュールに関する設定の概要説明
/// </summary>
[DataContract]
public class DeviceDiscoveryScheduleSettings
{
    /// <summary>
    /// スケジュールリストを取得
    /// </summary>
    [DataMember]
    public IEnumerable<Schedule> ScheduleList { get; private set; }

    /// <summary>
    /// Defaults to false in both the constructor and deserialization.
    /// </summary>
    [DataMember]
    public bool IsStartup { get; private set; }

    [OnDeserializing]
    private void DefaultDeserializing(StreamingContext sc)
    {
        ScheduleList = new List<Schedule>();
        IsStartup = false;
    }


    /// <summary>
    /// Null arguments give an empty schedule list and IsStartup false.
    /// </summary>
    public DeviceDiscoveryScheduleSettings(
        IEnumerable<Schedule> scheduleList = null,
        bool? isStartup = null)
    {
        ScheduleList = scheduleList ?? new List<Schedule>();
        IsStartup = isStartup ?? false;
    }
}
