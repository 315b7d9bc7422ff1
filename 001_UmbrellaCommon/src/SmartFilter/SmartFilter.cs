/*
 * Narrows a device list in two stages: it first picks devices by target kind and connection type,
 * then, if any filter values are configured, keeps only devices whose fields match them.
 * DoSmartFilter drives the flow, GetConditionInfoList turns the configured filter lists into
 * ConditionInfo entries, and FilterDevice tests one entry against the devices, with the entries'
 * results joined by intersection for AND or union for OR.
 */
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using static Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionSmartFilter;
using TargetFilter = Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionSmartFilter.TargetFilter;
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.Common.SmartFilter
{
    public static class SmartFilter
    {
        /// <summary>
        /// Client and cloud-connected devices skip the connection-type switch and are appended
        /// after it, so the switch never removes them; when no filter values exist, this
        /// target-filtered list is returned as is.
        /// </summary>
        public static List<DeviceData> DoSmartFilter(ConfigurationSectionSmartFilter condition, List<DeviceData> deviceList, bool ignoreCase = true)
        {
            // Client and cloud-connected devices are targets by their own flags, the other devices
            // by the connection type below.
            var azureDevices = deviceList.Where(n => n.IsClientDevice() ? condition.ConditionsTargetClient : n.IsCloudConnectionDevice() && condition.ConditionsTargetCloudConnection).ToList();
            // Local devices are kept only when local targets are enabled; otherwise this list
            // becomes empty and only the devices gathered above can survive.
            deviceList = deviceList.Where(n => condition.ConditionsTargetLocal && n.IsLocalDevice()).ToList();
            // Filter by Connection Type.
            switch (condition.ConditionsTargetFilter)
            {
                case TargetFilter.USB:
                    deviceList = deviceList.Where(n => n.CommunicationType == CommunicationType.Usb).ToList();
                    break;
                case TargetFilter.Network:
                    deviceList = deviceList.Where(n => n.CommunicationType == CommunicationType.Network).ToList();
                    break;
                // All still drops devices whose connection type is Unknown, and any TargetFilter
                // value without a case leaves the local list unchanged.
                case TargetFilter.All:
                    deviceList = deviceList.Where(n => n.CommunicationType != CommunicationType.Unknown).ToList();
                    break;
            }
            deviceList.AddRange(azureDevices);
            
            var conditionInfoList = GetConditionInfoList(condition);
            if (conditionInfoList.Count == 0) return deviceList;
            List<DeviceData> filterDevices = new List<DeviceData>();
            conditionInfoList.ForEach(n =>
            {
                // ConditionInfo keeps reference equality and each entry is a distinct object, so
                // only the first entry seeds the result.
                if (conditionInfoList.IndexOf(n) == 0)
                {
                    filterDevices = FilterDevice(deviceList, n, ignoreCase);
                    return;
                }
                filterDevices = n.IsAnd ? filterDevices.Intersect(FilterDevice(deviceList, n, ignoreCase)).ToList() : filterDevices.Union(FilterDevice(deviceList, n, ignoreCase)).ToList();
            });
            return filterDevices;
        }

        /// <summary>
        /// Keeps a device when any of the entry's values matches the field chosen by ConditionName,
        /// so values within one entry are ORed; an empty FilterContent matches nothing.
        /// </summary>
        public static List<DeviceData> FilterDevice(IEnumerable<DeviceData> devicesList, ConditionInfo conditionInfo, bool ignoreCase)
        {
            return devicesList.Where(n =>
            {
                return conditionInfo.FilterContent.Any(condition =>
                {
                    string targetStr;
                    switch (conditionInfo.ConditionName)
                    {
                        case ConditionName.ModelName:
                            targetStr = n.ModelName;
                            break;
                        case ConditionName.IpAddress:
                            targetStr = n.Ip;
                            break;
                        case ConditionName.MacAddress:
                            targetStr = n.MacAddress;
                            break;
                        case ConditionName.NodeName:
                            targetStr = n.NodeName;
                            break;
                        case ConditionName.SerialNumber:
                            targetStr = n.Serial;
                            break;
                        case ConditionName.Contact:
                            targetStr = n.Contact;
                            break;
                        case ConditionName.Location:
                            targetStr = n.Location;
                            break;
                        case ConditionName.Client:
                            targetStr = n.EdgeClientName;
                            break;
                        default:
                            return false;
                    }

                    // A value containing * is matched as a wildcard; any other value must equal
                    // the whole field, case-insensitively under the invariant culture by default
                    // or ordinally when ignoreCase is false.
                    if (condition.Contains("*")) return targetStr.IsMatchWithWildcard(condition, ignoreCase);
                    return string.Equals(targetStr, condition, ignoreCase ? System.StringComparison.InvariantCultureIgnoreCase : System.StringComparison.Ordinal);
                });
            }).ToList();
        }

        /// <summary>
        /// Adds one entry per non-empty filter list in a fixed order (model, IP, node, serial, MAC,
        /// contact, location, client), which decides the entry that seeds the result.
        /// </summary>
        public static List<ConditionInfo> GetConditionInfoList(ConfigurationSectionSmartFilter condition)
        {
            var list = new List<ConditionInfo>();
            bool isAnd = condition.ConditionsConditionType == ConditionType.AND;
            if (condition.FilterModelName.Any()) list.Add(new ConditionInfo(ConditionName.ModelName, condition.FilterModelName, isAnd));
            if (condition.FilterIpAddr.Any()) list.Add(new ConditionInfo(ConditionName.IpAddress, condition.FilterIpAddr, isAnd));
            if (condition.FilterNodeName.Any()) list.Add(new ConditionInfo(ConditionName.NodeName, condition.FilterNodeName, isAnd));
            if (condition.FilterSerial.Any()) list.Add(new ConditionInfo(ConditionName.SerialNumber, condition.FilterSerial, isAnd));
            if (condition.FilterMacAddr.Any()) list.Add(new ConditionInfo(ConditionName.MacAddress, condition.FilterMacAddr, isAnd));
            if (condition.FilterContact.Any()) list.Add(new ConditionInfo(ConditionName.Contact, condition.FilterContact, isAnd));
            if (condition.FilterLocation.Any()) list.Add(new ConditionInfo(ConditionName.Location, condition.FilterLocation, isAnd));
            if (condition.FilterClient.Any()) list.Add(new ConditionInfo(ConditionName.Client, condition.FilterClient, isAnd));
            return list;
        }
    }

    /// <summary>
    /// Holds one filter field, its accepted values and the shared AND/OR flag; the constructor
    /// stores the caller's list itself, not a copy.
    /// </summary>
    public class ConditionInfo
    {
        public ConditionName ConditionName { get; set; }
        public List<string> FilterContent { get; set; }
        public bool IsAnd { get; set; }

        public ConditionInfo(ConditionName conditionName, List<string> filterContent, bool isAnd)
        {
            ConditionName = conditionName;
            FilterContent = filterContent;
            IsAnd = isAnd;
        }
    }
}
