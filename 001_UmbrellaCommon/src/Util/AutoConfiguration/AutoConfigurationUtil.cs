/*
 * Matches auto-configuration device results and plain device records to ordered target-device
 * filters, classifies callback results, and resets a profile's applied state. Both matching
 * methods walk the filters in list order, and once a filter matches a device, no later filter can
 * match it. Each filter compares one text field, either with a wildcard pattern or by exact
 * ordinal equality, or it delegates to a smart filter looked up by id. Results from
 * auto-configuration are converted to DeviceData before smart filtering and then mapped back by
 * MachineId.
 */
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data;
using Umbrella.Common.Data.ConfigurationControl;
using System;

namespace Umbrella.Common.Util.AutoConfiguration
{
    public class AutoConfigurationUtil
    {
        /// <summary>
        /// Mutates the given profile in place and returns that same instance, so callers holding
        /// the original reference see the reset too.
        /// </summary>
        public static AutoConfigurationProfile ResetAppliedDevices(AutoConfigurationProfile profile)
        {
            profile.AutoConfigurationResultList.ForEach(result =>
            {
                // Clearing both the flag and the completed action list marks every device result
                // as not yet processed, so a later run starts each device from the beginning.
                result.AlreadyApplied = false;
                // A fresh empty list replaces the old one rather than clearing it, so any other
                // reference to the previous list keeps its contents.
                result.CompletedDeviceActionScenario = new List<(Data.DeviceActionScenario.DeviceActionScenarioData.ActionType, int?)>();
            });
            // The profile-level flag is reset after every device result, leaving the whole profile
            // in a not-executed state.
            profile.ExecutedFlag = false;
            return profile;

        }

        /// <summary>
        /// Returns one tuple per filter with a handled type, in filter order, pairing the filter
        /// with the device results it claimed. The entry can hold an empty list, for example when
        /// earlier filters already took every device it would match.
        /// </summary>
        public static List<(TargetDeviceFilter, List<AutoConfigurationDeviceResult>)> GetTargetDeviceFilterAndMatchedDeviceResults(List<TargetDeviceFilter> filterList, List<AutoConfigurationDeviceResult> deviceResults, List<ConfigurationSectionSmartFilter> smartFilters)
        {
            var ret = new List<(TargetDeviceFilter, List<AutoConfigurationDeviceResult>)>();
            // Shared across all filter iterations; it records the MachineIds already claimed so a
            // device is assigned to at most one filter.
            var alreadyMatchedDeviceIdList = new List<string>();
            List<AutoConfigurationDeviceResult> matchedDeviceResultList;
            filterList.ForEach(filter =>
            {
                // Only MAC address filters compare case-insensitively, so "AA:BB" matches "aa:bb",
                // while an IP, model, node or serial filter must match case exactly.
                var ignoreCase = filter.Type == TargetDeviceFilterType.MacAddress;
                var t = deviceResults.Where(x => !alreadyMatchedDeviceIdList.Contains(x.MachineInfo.MachineId));
                switch (filter.Type)
                {
                    case TargetDeviceFilterType.IpAddress:
                        // A filter text containing "*" is treated as a wildcard pattern; any other
                        // text must equal the field exactly under the chosen comparison.
                        matchedDeviceResultList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.NetworkSettings.IpAddress, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.NetworkSettings.IpAddress, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        // Claiming happens right after matching so the next filter's lazy query
                        // sees these ids and skips the devices.
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceResultList.Select(x => x.MachineInfo.MachineId));
                        ret.Add((filter, matchedDeviceResultList.ToList()));
                        break;

                    case TargetDeviceFilterType.MacAddress:
                        matchedDeviceResultList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.NetworkSettings.MacAddress, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.NetworkSettings.MacAddress, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceResultList.Select(x => x.MachineInfo.MachineId));
                        ret.Add((filter, matchedDeviceResultList.ToList()));
                        break;

                    case TargetDeviceFilterType.ModelName:
                        matchedDeviceResultList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.MachineInfo.ModelName, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.MachineInfo.ModelName, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceResultList.Select(x => x.MachineInfo.MachineId));
                        ret.Add((filter, matchedDeviceResultList.ToList()));
                        break;

                    case TargetDeviceFilterType.NodeName:
                        matchedDeviceResultList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.NetworkSettings.NodeName, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.NetworkSettings.NodeName, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceResultList.Select(x => x.MachineInfo.MachineId));
                        ret.Add((filter, matchedDeviceResultList.ToList()));
                        break;

                    case TargetDeviceFilterType.SerialNumber:
                        matchedDeviceResultList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.MachineInfo.SerialNo, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.MachineInfo.SerialNo, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceResultList.Select(x => x.MachineInfo.MachineId));
                        ret.Add((filter, matchedDeviceResultList.ToList()));
                        break;

                    case TargetDeviceFilterType.SmartFilterID:
                       
                         // The filter text holds a smart filter id; if no smart filter has that
                         // id, FirstOrDefault yields null and that null is passed on.
                         var smartFilter = smartFilters.FirstOrDefault(sFilter => sFilter.Id == filter.Filter);
                         // Only unclaimed results are converted and offered to the smart filter,
                         // which works on DeviceData rather than on auto-configuration results.
                         List<DeviceData> matchDeviceDataList = Umbrella.Common.SmartFilter.SmartFilter.DoSmartFilter(smartFilter, Convert(t.ToList()), true);
                         // The smart filter's DeviceData output is mapped back to the original
                         // result objects by MachineId, so the returned tuples hold the caller's
                         // own instances.
                         matchedDeviceResultList = deviceResults.Where(x => matchDeviceDataList.Select(dev => dev.MachineId).Contains(x.MachineInfo.MachineId)).ToList();
                         alreadyMatchedDeviceIdList.AddRange(matchedDeviceResultList.Select(x => x.MachineInfo.MachineId));
                        ret.Add((filter, matchedDeviceResultList));
                        break;
                }
                
            });
            // Filter types outside the switch add no tuple, so the returned list can be shorter
            // than the filter list.
            return ret;
        }

        /// <summary>
        /// True for five outcomes: Success, FirmwareIsUpToDate, NewFirmwareUpdateAvailable,
        /// Registered and NotSupported. Each of these is also in the non-error set below, so a
        /// complete result is never an error.
        /// </summary>
        public static bool IsComplete(CallbackResult result)
        {
            return result == CallbackResult.Success || result == CallbackResult.FirmwareIsUpToDate
            || result == CallbackResult.NewFirmwareUpdateAvailable || result == CallbackResult.Registered || result == CallbackResult.NotSupported;

        }

        /// <summary>
        /// Returns true for any value outside the twelve listed values, including values added to
        /// the enum later. Start, Waiting and Initializing are neither errors nor complete, so they
        /// count as still in progress.
        /// </summary>
        public static bool IsError(CallbackResult result)
        {
            return !(result == CallbackResult.Success || result == CallbackResult.NewFirmwareUpdateAvailable
                            || result == CallbackResult.FirmwareIsUpToDate || result == CallbackResult.Start
                            || result == CallbackResult.Waiting || result == CallbackResult.FunctionOff
                            || result == CallbackResult.PasswordAlreadyChanged || result == CallbackResult.Registered
                            || result == CallbackResult.Initializing || result == CallbackResult.RecoveryModified
                            || result == CallbackResult.RecoveryNoChange || result == CallbackResult.NotSupported);

        }

        /// <summary>
        /// Copies nine identifying and network fields from each result into a new DeviceData,
        /// leaving all other DeviceData members at their defaults. The result feeds the smart
        /// filter in the result-based matcher.
        /// </summary>
        private static List <DeviceData> Convert(List<AutoConfigurationDeviceResult> deviceResultList)
        {
            var devList = new List<DeviceData>();
            deviceResultList.ForEach(devResult =>
            {
                var device = new DeviceData()
                {
                    ModelName = devResult.MachineInfo.ModelName,
                    Serial = devResult.MachineInfo.SerialNo,
                    Location = devResult.MachineInfo.Location,
                    Contact = devResult.MachineInfo.Contact,
                    MachineId = devResult.MachineInfo.MachineId,
                    NodeName = devResult.NetworkSettings.NodeName,
                    Ip = devResult.NetworkSettings.IpAddress,
                    CommunicationType = devResult.MachineInfo.CommunicationType,
                    MacAddress = devResult.NetworkSettings.MacAddress
                };
                devList.Add(device);
            });
            return devList;
        }

        /// <summary>
        /// Works like the result-based matcher but on DeviceData, and returns a single flat list in
        /// filter order instead of per-filter groups. A device claimed by an earlier filter is not
        /// added again by a later one.
        /// </summary>
        public static List<DeviceData> GetTargetFilterMatchedDeviceDataList(List<DeviceData> deviceDataList, List<TargetDeviceFilter> filterList, List<ConfigurationSectionSmartFilter> smartFilters)
        {
            var ret = new List<DeviceData>();
            var alreadyMatchedDeviceIdList = new List<string>();
            List<DeviceData> matchedDeviceDataList;
            filterList.ForEach(filter =>
            {
                // As in the result-based matcher, only MAC address comparisons ignore case.
                var ignoreCase = filter.Type == TargetDeviceFilterType.MacAddress;
                // The lazy query reads the claimed id list when each case materializes it, so the
                // devices already taken by earlier filters are excluded.
                var t = deviceDataList.Where(x => !alreadyMatchedDeviceIdList.Contains(x.MachineId));
                switch (filter.Type)
                {
                    case TargetDeviceFilterType.IpAddress:
                        // The IP, MAC, model, node and serial cases differ only in which
                        // DeviceData field they test: a "*" selects the wildcard match, and
                        // otherwise an exact ordinal comparison is used.
                        matchedDeviceDataList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.Ip, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.Ip, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceDataList.Select(x => x.MachineId));
                        ret.AddRange(matchedDeviceDataList);
                        break;

                    case TargetDeviceFilterType.MacAddress:
                        matchedDeviceDataList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.MacAddress, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.MacAddress, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceDataList.Select(x => x.MachineId));
                        ret.AddRange(matchedDeviceDataList);
                        break;

                    case TargetDeviceFilterType.ModelName:
                        matchedDeviceDataList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.ModelName, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.ModelName, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceDataList.Select(x => x.MachineId));
                        ret.AddRange(matchedDeviceDataList);
                        break;

                    case TargetDeviceFilterType.NodeName:
                        matchedDeviceDataList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.NodeName, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.NodeName, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceDataList.Select(x => x.MachineId));
                        ret.AddRange(matchedDeviceDataList);
                        break;

                    case TargetDeviceFilterType.SerialNumber:
                        matchedDeviceDataList = filter.Filter.Contains("*") ? t.Where(x => StringUtil.IsMatchWithWildcard(x.Serial, filter.Filter, ignoreCase)).ToList() : t.Where(x => string.Equals(x.Serial, filter.Filter, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).ToList();
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceDataList.Select(x => x.MachineId));
                        ret.AddRange(matchedDeviceDataList);
                        break;

                    case TargetDeviceFilterType.SmartFilterID:
                        // Looks up the smart filter whose id equals the filter text, which gives
                        // null when no id matches.
                        var smartFilter = smartFilters.FirstOrDefault(sFilter => sFilter.Id == filter.Filter);
                        // No conversion is needed here because the input is already DeviceData;
                        // only the unclaimed devices are offered to the smart filter.
                        matchedDeviceDataList = Umbrella.Common.SmartFilter.SmartFilter.DoSmartFilter(smartFilter, t.ToList(), true);
                        alreadyMatchedDeviceIdList.AddRange(matchedDeviceDataList.Select(x => x.MachineId));
                        ret.AddRange(matchedDeviceDataList);
                        break;
                }

            });
            // Devices that no filter matched are absent, and an empty filter list yields an empty
            // result.
            return ret;
        }
    }
}
