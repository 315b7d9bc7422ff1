/*
 * Applies configured profiles (static groups, device log profiles, notification profiles and, in
 * the auto-configuration path, device master settings profiles) to sets of devices, and reports
 * callback results per machine. Execute first narrows the device database to the devices that
 * match the automation's target filters, through FilteredDevices. ExecuteApplyProfile instead
 * takes a device list as given. Both open a DeviceManager for the run, send each ApplyAction by
 * ProfileType to a helper, and merge the per-action results so each MachineId appears once. The
 * plain helpers report only the devices they changed and return null when there is nothing to do,
 * while the AutoConfig helpers also report devices that already hold the profile, as Success, and
 * give every device an error result when the profile is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Log;
using Umbrella.Common.SmartFilter;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.AutoProvisioningManager;

namespace Umbrella.BackgroundService.DiscoveryAutomation
{
    /// <summary>
    /// Holds no fields. Static group changes go into the ConfigurationControl passed in and are
    /// then saved to configPath, while the other profile types are stored through DeviceManager.
    /// </summary>
    public static class DiscoveryAutomation
    {
        /// <summary>
        /// Run Profile Applied.
        /// </summary>
        /// <param name="automation">DiscoveryAutomationData</param>
        /// <param name="config">ConfigurationControl</param>
        /// <param name="configPath">Path of configuration.ini.</param>
        /// <param name="dbPath">Database path.</param>
        /// <param name="password">DiscoveryAutomationData password.</param>
        public static (List<UmbrellaCallbackResult> umbrellaCallbackResultList, bool IsBackup) Execute(DiscoveryAutomationData automation, ConfigurationControl config, string configPath, string dbPath, string password = null)
        {
            // Declared outside the using block so the collected results are still available after
            // the DeviceManager is disposed. The merge below needs only these in-memory lists.
            Dictionary<ApplyAction, List<UmbrellaCallbackResult>> results = null;

            // The manager is disposed when this block ends, so every helper that takes it must run
            // inside the block.
            using (var deviceManager = new DeviceManager(dbPath, password))
            {
                // Only devices that match at least one target filter take part. With no filters,
                // or no matches, each helper gets an empty list and returns null, and the run
                // reports no results.
                var filteredDevices = FilteredDevices(deviceManager.GetDeviceList(), automation.TargetDeviceFilters, config.SectionSmartFilter);

                results = new Dictionary<ApplyAction, List<UmbrellaCallbackResult>>();

                // Actions are handled in list order. Any ProfileType not covered by the cases
                // below leaves deviceResults null and adds nothing.
                foreach (var item in automation.ApplyActions)
                {
                    List<UmbrellaCallbackResult> deviceResults = null;

                    switch (item.ProfileType)
                    {
                        case ProfileType.StaticGroup:
                            deviceResults = AddDeviceToStaticGroup(filteredDevices, item, config, configPath);
                            break;

                        case ProfileType.LogProfile:
                            deviceResults = AddDeviceLogProfileToDevice(deviceManager, filteredDevices, item, config.SectionDeviceLogProfile);
                            break;

                        case ProfileType.NotificationProfile:
                            deviceResults = AddNotificationProfileToDevice(deviceManager, filteredDevices, item, config.SectionDeviceStatusProfile);
                            break;
                    }

                    // Null means nothing was applied for this action: the profile is missing, no
                    // device is new, or every new device is APIPA. Dictionary.Add throws if the
                    // same action key is added twice.
                    if (deviceResults != null)
                    {
                        results.Add(item, deviceResults);
                    }
                }
            }

            // True only when a StaticGroup action returned at least one Success entry. Actions
            // that returned null are absent from results, so a missing or unchanged group counts
            // as false. Read before the merge below, which overwrites these result objects.
            bool hasApplyStaticGroup = results.Where(x => x.Key.ProfileType == ProfileType.StaticGroup)
                                              .Any(x => x.Value.Any(callbackResult => callbackResult.Result == CallbackResult.Success));

            // Receives the first result object seen for each MachineId. Later results for that
            // machine change that object in place instead of adding a new entry.
            var mergedResults = new List<UmbrellaCallbackResult>();

            foreach (var multiResult in results)
            {
                foreach (var deviceResult in multiResult.Value)
                {
                    // Results for one machine from different actions collapse into one. A stored
                    // non-Success result is kept, while a stored Success takes the later action's
                    // result. Example: if StaticGroup gives Success and LogProfile gives
                    // ErrorFailedToApply for machine A, A ends as ErrorFailedToApply. In the
                    // reverse order A also stays ErrorFailedToApply.
                    if (mergedResults.Count(x => x.MachineId == deviceResult.MachineId) > 0)
                    {
                        var already = mergedResults.First(x => x.MachineId == deviceResult.MachineId);
                        already.Result = already.Result != CallbackResult.Success ? already.Result : deviceResult.Result;
                    }
                    else
                    {
                        mergedResults.Add(deviceResult);
                    }
                }
            }

            // The second item reports whether any static group gained a device in this run. It is
            // separate from the per-machine outcomes.
            return (mergedResults, hasApplyStaticGroup);
        }

        /// <summary>
        /// Execute Apply Profile.
        /// </summary>
        /// <param name="applyActions">List of apply actinos.</param>
        /// <param name="deviceDateList">All device list.</param>
        /// <param name="config">Configuration settings object.</param>
        /// <param name="configPath">Path of configuration.ini file.</param>
        /// <param name="dbPath">Database path.</param>
        /// <param name="password">DiscoveryAutomationData password.</param>
        public static List<UmbrellaCallbackResult> ExecuteApplyProfile(List<ApplyAction> applyActions, List<DeviceData> deviceDateList, ConfigurationControl config, string configPath, string dbPath, string password = null)
        {
            Dictionary<ApplyAction, List<UmbrellaCallbackResult>> results = null;

            // One DeviceManager serves every action. The devices come from the caller unfiltered,
            // so every device in deviceDateList is a target for every action.
            using (var deviceManager = new DeviceManager(dbPath, password))
            {
                results = new Dictionary<ApplyAction, List<UmbrellaCallbackResult>>();

                foreach (var item in applyActions)
                {
                    List<UmbrellaCallbackResult> deviceResults = null;

                    // Dispatches to the AutoConfig helpers. These report devices already holding
                    // the profile as well as new ones, so a list normally covers most of
                    // deviceDateList.
                    switch (item.ProfileType)
                    {
                        case ProfileType.StaticGroup:
                            deviceResults = AutoConfigAddDeviceToStaticGroup(deviceDateList, item, config, configPath);
                            break;

                        case ProfileType.LogProfile:
                            deviceResults = AutoConfigAddDeviceLogProfileToDevice(deviceManager, deviceDateList, item, config.SectionDeviceLogProfile);
                            break;

                        case ProfileType.NotificationProfile:
                            deviceResults = AutoConfigAddNotificationProfileToDevice(deviceManager, deviceDateList, item, config.SectionDeviceStatusProfile);
                            break;
                        case ProfileType.DeviceSettingSaver:
                            // A settings manager is opened for each DeviceSettingSaver action and
                            // disposed as soon as that action finishes, inside the DeviceManager's
                            // lifetime.
                            using (var deviceMasterManager = new DeviceMasterSettingsManager(dbPath, password))
                            {
                                deviceResults = AutoConfigAddDeviceSettingSaverProfileToDevice(deviceManager, deviceMasterManager, deviceDateList, item);
                            }
                            break;
                    }

                    // Null comes only from the static group helper when every new device is APIPA,
                    // or from a ProfileType no case handles. That action then adds no results,
                    // even for devices already in the group.
                    if (deviceResults != null)
                    {
                        results.Add(item, deviceResults);
                    }
                }
            }

            var mergedResults = new List<UmbrellaCallbackResult>();

            foreach (var multiResult in results)
            {
                foreach (var deviceResult in multiResult.Value)
                {
                    if (mergedResults.Count(x => x.MachineId == deviceResult.MachineId) > 0)
                    {
                        var already = mergedResults.First(x => x.MachineId == deviceResult.MachineId);
                        // Same merge rule as in Execute. Example: StaticGroup Success followed by
                        // NotificationProfile ErrorNotificationProfileNot leaves the machine at
                        // ErrorNotificationProfileNot.
                        already.Result = already.Result != CallbackResult.Success ? already.Result : deviceResult.Result;
                    }
                    else
                    {
                        mergedResults.Add(deviceResult);
                    }
                }
            }

            // Only the merged list is returned, with no static group flag.
            return mergedResults;
        }

        /// <summary>
        /// Filtered Device.
        /// </summary>
        /// <param name="devices">All device list.</param>
        /// <param name="filters">DiscoveryAutomationData filters.</param>
        /// <param name="smartFilters">Configuration setting smart filters.</param>
        public static List<DeviceData> FilteredDevices(List<DeviceData> devices, IEnumerable<TargetDeviceFilter> filters, List<ConfigurationSectionSmartFilter> smartFilters)
        {
            // Starts empty, so a device is included only if it matches some filter. An empty
            // filters collection yields an empty list.
            var filteredDevices = new List<DeviceData>();

            // Smart filter
            filters.Where(x => x.Type == TargetDeviceFilterType.SmartFilter).ToList().ForEach(x =>
            {
                // For this filter type, Filter holds the Id of a configured smart filter, matched
                // against smartFilters.
                var smartFilter = smartFilters.FirstOrDefault(filter => filter.Id == x.Filter);
                if (smartFilter == null)
                {
                    Logger.Warn(LogCategory.Run, $"Smart filter (ID: {x.Filter}, Name: {x.SmartFilterName}) is not found.");
                    // Returns from this lambda only, so the remaining smart filters still run.
                    return;
                }
                // Union keeps earlier entries first and drops repeats, as DeviceData equality
                // decides, so a device matched by two smart filters appears once.
                filteredDevices = filteredDevices.Union(SmartFilter.DoSmartFilter(smartFilter, devices, true)).ToList();
            });

            // Other filters
            filteredDevices = filteredDevices.Union(
                devices.Where(device => filters.Any(filter =>
                {
                    // Each non-smart filter names one DeviceData field to compare. A device passes
                    // when any one filter matches it, so the filters combine as OR.
                    var targetValue = string.Empty;
                    switch (filter.Type)
                    {
                        case TargetDeviceFilterType.Product:
                            targetValue = device.ModelName;
                            break;

                        case TargetDeviceFilterType.IpAddress:
                            targetValue = device.Ip;
                            break;

                        case TargetDeviceFilterType.NodeName:
                            targetValue = device.NodeName;
                            break;

                        case TargetDeviceFilterType.SerialNumber:
                            targetValue = device.Serial;
                            break;

                        case TargetDeviceFilterType.MacAddress:
                            targetValue = device.MacAddress;
                            break;

                        // SmartFilter entries, handled above, and any other type never match here.
                        default:
                            return false;
                    }

                    // Only MAC addresses are compared without regard to case. Product, IP address,
                    // node name and serial must match case exactly under the current culture.
                    var ignoreCase = filter.Type == TargetDeviceFilterType.MacAddress;
                    // A '*' anywhere in the text switches to wildcard matching, and Filter must
                    // not be null here. Example: a NodeName filter of "PRN*" goes to
                    // IsMatchWithWildcard, while "PRN01" needs an exact match.
                    if (filter.Filter.Contains("*"))
                    {
                        return StringUtil.IsMatchWithWildcard(targetValue, filter.Filter, ignoreCase);
                    }
                    // Filter is non-null by this point, so a device whose compared field is null
                    // never matches.
                    return string.Equals(targetValue, filter.Filter,
                        ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
                }))).ToList();

            // Smart filter matches come first, then the other matches in the order of devices.
            return filteredDevices;
        }

        /// <summary>
        /// Add device to static group.
        /// </summary>
        /// <param name="devices">Device list.</param>
        /// <param name="action">Apply action.</param>
        /// <param name="config">Configuration settings object.</param>
        /// <param name="configPath">Path of configuration.ini file.</param>
        private static List<UmbrellaCallbackResult> AddDeviceToStaticGroup(List<DeviceData> devices, ApplyAction action, ConfigurationControl config, string configPath)
        {
            // Searches only top-level static groups. The AutoConfig variant also searches the
            // sub-levels.
            var profile = config.SectionStaticGroup.FirstOrDefault(x => x.Id == action.ProfileId);

            // If the group is missing, the method warns and returns null, so Execute records
            // nothing for this action.
            if (profile == null)
            {
                Logger.Warn(LogCategory.Run, $"Static group (ID: {action.ProfileId}, Name: {action.ProfileName}) is not found.");
                return null;
            }

            // Devices already listed in the group are dropped and produce no result entry at all.
            var newDevices = devices.Where(device => !profile.DeviceId.Contains(device.MachineId)).ToList();
            if (!newDevices.Any())
            {
                return null;
            }

            // Devices flagged APIPA are not added, and a null ApipaFlag counts as not APIPA. The
            // list holds MachineIds. Example: three new devices flagged true, null and false give
            // two ids.
            var newIpList = newDevices.Where(device => !device.ApipaFlag.GetValueOrDefault())
                                      .Select(device => device.MachineId)
                                      .ToList();

            // Every new device is APIPA, so nothing is changed or saved.
            if (!newIpList.Any())
            {
                return null;
            }

            // The new ids are appended to the group's DeviceId list, which CheckAndSet then takes
            // as the new value.
            List<string> deviceIdsInStaticGroup = profile.DeviceId;
            newIpList.ForEach(newMachineId => { deviceIdsInStaticGroup.Add(newMachineId); });

            // Check and Set
            if (profile.CheckAndSet(x => x.DeviceId, deviceIdsInStaticGroup) != 0)
            {
                // A non-zero CheckAndSet result means the value was not set. The ini file is not
                // written, and each new id is reported as ErrorFailedToApply.
                Logger.Error(LogCategory.Run, $"Applying to static group  (ID: {action.ProfileId}, Name: {action.ProfileName}) is failed.");
                return newIpList.Select(newMachineId => new UmbrellaCallbackResult()
                {
                    MachineId = newMachineId,
                    Result = CallbackResult.ErrorFailedToApply
                }).ToList();
            }

            // The whole configuration is written to configPath. An Item1 of 0 means success, and
            // any other code turns every new id's result into ErrorFailedToApply.
            var setResult = config.SetFile(configPath).Item1;

            if (setResult != 0)
            {
                Logger.Error(LogCategory.Run, $"Saving ini file is failed.");
            }

            var resultValue = setResult == 0 ? CallbackResult.Success : CallbackResult.ErrorFailedToApply;

            // Only the added ids get entries, all with the same result, because the group is saved
            // in one write.
            return newIpList.Select(newMachineId => new UmbrellaCallbackResult()
            {
                MachineId = newMachineId,
                Result = resultValue
            }).ToList();
        }

        /// <summary>
        /// Auto configuration for Add device to static group with different calback result.
        /// </summary>
        /// <param name="devices">Device list.</param>
        /// <param name="action">Apply action.</param>
        /// <param name="config">Configuration settings object.</param>
        /// <param name="configPath">Path of configuration.ini file.</param>
        private static List<UmbrellaCallbackResult> AutoConfigAddDeviceToStaticGroup(List<DeviceData> devices, ApplyAction action, ConfigurationControl config, string configPath)
        {
            // Devices are split into those already in the group, reported as Success, and new
            // ones, which go through the same add-and-save steps as AddDeviceToStaticGroup.
            List<DeviceData> alreadyAppliedDevList = new List<DeviceData>();
            List<DeviceData> newDevices = new List<DeviceData>();

            List<ConfigurationSectionStaticGroup> staticGroupList = new List<ConfigurationSectionStaticGroup>();
            // Groups from all three levels are searched together. The first group with a matching
            // Id wins, starting with the top level.
            staticGroupList.AddRange(config.SectionStaticGroup.ToList());
            staticGroupList.AddRange(config.SectionStaticGroupSub.ToList());
            staticGroupList.AddRange(config.SectionStaticGroupSubSub.ToList());

            var profile = staticGroupList.FirstOrDefault(x => x.Id == action.ProfileId);


            // Unlike the plain variant, a missing group yields ErrorStaticGroupNot for every
            // device instead of null.
            if (profile == null)
            {
                Logger.Warn(LogCategory.Run, $"Static group (ID: {action.ProfileId}, Name: {action.ProfileName}) is not found.");
                return devices.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.ErrorStaticGroupNot
                }).ToList();
            }

            devices.ForEach(device =>
            {
                if (profile.DeviceId.Contains(device.MachineId))
                {
                    alreadyAppliedDevList.Add(device);
                }
                else
                {
                    newDevices.Add(device);
                }
            });

            // Every device is already in the group, so nothing is written and all are reported as
            // Success.
            if (!newDevices.Any())
            {
                return devices.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.Success
                }).ToList();
            }

            var newIpList = newDevices.Where(device => !device.ApipaFlag.GetValueOrDefault())
                                     .Select(device => device.MachineId)
                                     .ToList();

            // All new devices are APIPA, so null is returned. ExecuteApplyProfile then drops this
            // action, and even devices already in the group get no entry from it.
            if (!newIpList.Any())
            {
                return null;
            }

            List<string> deviceIdsInStaticGroup = profile.DeviceId;
            newIpList.ForEach(newMachineId => { deviceIdsInStaticGroup.Add(newMachineId); });

            // Check and Set
            if (profile.CheckAndSet(x => x.DeviceId, deviceIdsInStaticGroup) != 0)
            {
                // On this failure only the new ids are returned, and devices already in the group
                // are left out of the list.
                Logger.Error(LogCategory.Run, $"Applying to static group  (ID: {action.ProfileId}, Name: {action.ProfileName}) is failed.");
                return newIpList.Select(newMachineId => new UmbrellaCallbackResult()
                {
                    MachineId = newMachineId,
                    Result = CallbackResult.ErrorFailedToApply
                }).ToList();
            }

            var setResult = config.SetFile(configPath).Item1;

            if (setResult != 0)
            {
                Logger.Error(LogCategory.Run, $"Saving ini file is failed.");
            }

            var resultValue = setResult == 0 ? CallbackResult.Success : CallbackResult.ErrorFailedToApply;

            // New ids come first with the save result, then devices already in the group with
            // Success. New APIPA devices appear in neither part. Example: A (in group), B (new)
            // and C (new, APIPA) give B with the save result, then A with Success.
            var results = newIpList.Select(newMachineId => new UmbrellaCallbackResult()
            {
                MachineId = newMachineId,
                Result = resultValue
            }).ToList();

            results.AddRange(alreadyAppliedDevList.Select(dev => new UmbrellaCallbackResult()
            {
                MachineId = dev.MachineId,
                Result = CallbackResult.Success
            }).ToList());

            return results;
        }

        /// <summary>
        /// Add device log profile to device.
        /// </summary>
        /// <param name="deviceManager">DeviceManager object.</param>
        /// <param name="devices">Device list.</param>
        /// <param name="action">Apply action.</param>
        /// <param name="profiles">Device log profile list.</param>
        private static List<UmbrellaCallbackResult> AddDeviceLogProfileToDevice(DeviceManager deviceManager, List<DeviceData> devices, ApplyAction action, List<ConfigurationSectionDeviceLogProfile> profiles)
        {
            // Only checks that the profile exists in configuration. The assignment itself is
            // stored through DeviceManager, not in the ini file.
            if (profiles.FirstOrDefault(x => x.Id == action.ProfileId) == null)
            {
                Logger.Warn(LogCategory.Run, $"Device log profile (ID: {action.ProfileId}, Name: {action.ProfileName}) is not found.");
                return null;
            }

            // Devices whose DeviceLogProfiles already contain the id are skipped and get no entry.
            // If none are left, the method returns null.
            var newDevices = devices.Where(device => !device.DeviceLogProfiles.Contains(action.ProfileId)).ToList();
            if (!newDevices.Any())
            {
                return null;
            }

            // One call assigns the profile to all new machines, so a single true or false decides
            // the result for every one of them.
            var result = deviceManager.AddDeviceLogProfile(newDevices.Select(x => x.MachineId).ToList(), action.ProfileId);

            if (!result)
            {
                Logger.Error(LogCategory.Run, $"Applying device log is failed.");
            }

            // That one outcome is copied to every new device's entry below.
            var resultValue = result ? CallbackResult.Success : CallbackResult.ErrorFailedToApply;

            return newDevices.Select(newDevice => new UmbrellaCallbackResult()
            {
                MachineId = newDevice.MachineId,
                Result = resultValue
            }).ToList();
        }

        /// <summary>
        /// Auto configuration for Add device log profile to device with different callback result.
        /// </summary>
        /// <param name="deviceManager">DeviceManager object.</param>
        /// <param name="devices">Device list.</param>
        /// <param name="action">Apply action.</param>
        /// <param name="profiles">Device log profile list.</param>
        private static List<UmbrellaCallbackResult> AutoConfigAddDeviceLogProfileToDevice(DeviceManager deviceManager, List<DeviceData> devices, ApplyAction action, List<ConfigurationSectionDeviceLogProfile> profiles)
        {
            List<DeviceData> alreadyAppliedDevList = new List<DeviceData>();
            List<DeviceData> newDevices = new List<DeviceData>();

            // A missing profile gives every device ErrorLoginProfileNot rather than null.
            if (profiles.FirstOrDefault(x => x.Id == action.ProfileId) == null)
            {
                Logger.Warn(LogCategory.Run, $"Device log profile (ID: {action.ProfileId}, Name: {action.ProfileName}) is not found.");
                return devices.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.ErrorLoginProfileNot
                }).ToList();
            }

            // Devices that already carry the profile are reported as Success without another call.
            // No APIPA check is made here.
            devices.ForEach(device =>
            {
                if (device.DeviceLogProfiles.Contains(action.ProfileId))
                {
                    alreadyAppliedDevList.Add(device);
                }
                else
                {
                    newDevices.Add(device);
                }
            });

            // Every device already has the profile, so DeviceManager is not called and all are
            // Success.
            if (!newDevices.Any())
            {
                return devices.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.Success
                }).ToList();
            }

            // Reached only when at least one device needs the profile.
            var result = deviceManager.AddDeviceLogProfile(newDevices.Select(x => x.MachineId).ToList(), action.ProfileId);

            if (!result)
            {
                Logger.Error(LogCategory.Run, $"Applying device log is failed.");
            }

            var resultValue = result ? CallbackResult.Success : CallbackResult.ErrorFailedToApply;

            var results = newDevices.Select(newDevice => new UmbrellaCallbackResult()
            {
                MachineId = newDevice.MachineId,
                Result = resultValue
            }).ToList();

            // Devices that already had the profile follow the new ones, so the list covers every
            // input device once.
            results.AddRange(alreadyAppliedDevList.Select(dev => new UmbrellaCallbackResult()
            {
                MachineId = dev.MachineId,
                Result = CallbackResult.Success
            }).ToList());

            return results;
        }

        /// <summary>
        /// Add notification profile to device.
        /// </summary>
        /// <param name="deviceManager">DeviceManager object.</param>
        /// <param name="devices">Device list.</param>
        /// <param name="action">Apply action.</param>
        /// <param name="profiles">Notification profile list.</param>
        private static List<UmbrellaCallbackResult> AddNotificationProfileToDevice(DeviceManager deviceManager, List<DeviceData> devices, ApplyAction action, List<ConfigurationSectionDeviceStatusProfile> profiles)
        {
            // Same flow as the log profile helper, but checked against NotificationProfiles and
            // stored with AddNotificationProfile.
            if (profiles.FirstOrDefault(x => x.Id == action.ProfileId) == null)
            {
                Logger.Warn(LogCategory.Run, $"Notification profile (ID: {action.ProfileId}, Name: {action.ProfileName}) is not found.");
                return null;
            }

            // Devices already holding the notification profile get no entry. If none are left, the
            // method returns null.
            var newDevices = devices.Where(device => !device.NotificationProfiles.Contains(action.ProfileId)).ToList();
            if (!newDevices.Any())
            {
                return null;
            }

            // One batch call decides the result for all new devices together.
            var result = deviceManager.AddNotificationProfile(newDevices.Select(x => x.MachineId).ToList(), action.ProfileId);

            if (!result)
            {
                Logger.Error(LogCategory.Run, $"Applying notification is failed.");
            }

            var resultValue = result ? CallbackResult.Success : CallbackResult.ErrorFailedToApply;

            return newDevices.Select(newDevice => new UmbrellaCallbackResult()
            {
                MachineId = newDevice.MachineId,
                Result = resultValue
            }).ToList();
        }

        /// <summary>
        /// Auto Configuration for Add notification profile to device with different callback result.
        /// </summary>
        /// <param name="deviceManager">DeviceManager object.</param>
        /// <param name="devices">Device list.</param>
        /// <param name="action">Apply action.</param>
        /// <param name="profiles">Notification profile list.</param>
        private static List<UmbrellaCallbackResult> AutoConfigAddNotificationProfileToDevice(DeviceManager deviceManager, List<DeviceData> devices, ApplyAction action, List<ConfigurationSectionDeviceStatusProfile> profiles)
        {
            List<DeviceData> alreadyAppliedDevList = new List<DeviceData>();
            List<DeviceData> newDevices = new List<DeviceData>();
            // A missing profile gives every device ErrorNotificationProfileNot rather than null.
            if (profiles.FirstOrDefault(x => x.Id == action.ProfileId) == null)
            {
                Logger.Warn(LogCategory.Run, $"Notification profile (ID: {action.ProfileId}, Name: {action.ProfileName}) is not found.");
                return devices.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.ErrorNotificationProfileNot
                }).ToList();
            }

            // Devices are split by whether NotificationProfiles already contains the id. Those
            // that do are reported as Success without a call.
            devices.ForEach(device =>
            {
                if (device.NotificationProfiles.Contains(action.ProfileId))
                {
                    alreadyAppliedDevList.Add(device);
                }
                else
                {
                    newDevices.Add(device);
                }
            });

            // All devices already carry the profile, so nothing is written and all are Success.
            if (!newDevices.Any())
            {
                return devices.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.Success
                }).ToList();
            }

            // Only the new devices are sent, in one call whose bool sets all their results.
            var result = deviceManager.AddNotificationProfile(newDevices.Select(x => x.MachineId).ToList(), action.ProfileId);

            if (!result)
            {
                Logger.Error(LogCategory.Run, $"Applying notification is failed.");
            }

            var resultValue = result ? CallbackResult.Success : CallbackResult.ErrorFailedToApply;

            var results = newDevices.Select(newDevice => new UmbrellaCallbackResult()
            {
                MachineId = newDevice.MachineId,
                Result = resultValue
            }).ToList();

            // New devices come first, then those that already had the profile with Success, one
            // entry per input device.
            results.AddRange(alreadyAppliedDevList.Select(dev => new UmbrellaCallbackResult()
            {
                MachineId = dev.MachineId,
                Result = CallbackResult.Success
            }).ToList());

            return results;
        }

        /// <summary>
        /// Auto Configuration for AddDeviceSettingSaverProfileToDevice with different callback result.
        /// </summary>
        /// <param name="deviceManager">DeviceManager object.</param>
        /// <param name="deviceMasterSettingsManager">DeviceMasterSettingsManager object.</param>
        /// <param name="devices">Device list.</param>
        /// <param name="action">Apply action.</param>
        private static List<UmbrellaCallbackResult> AutoConfigAddDeviceSettingSaverProfileToDevice(DeviceManager deviceManager, DeviceMasterSettingsManager deviceMasterSettingsManager, List<DeviceData> devices, ApplyAction action)
        {
            // Unlike the other helpers, profiles come from the database through
            // deviceMasterSettingsManager, not from the configuration object.
            List<DeviceData> alreadyAppliedDevList = new List<DeviceData>();
            List<DeviceData> newDevices = new List<DeviceData>();
            List<DeviceMasterSettingsProfile> deviceMasterSettingsProfileList = deviceMasterSettingsManager.GetDeviceMasterSettingsProfileList();
            // Matched on ProfileId. The first profile with that id is used.
            var profile = deviceMasterSettingsProfileList.FirstOrDefault(x => x.ProfileId == action.ProfileId);

            // If no profile matches, every device is reported with ErrorNotificationProfileNot.
            if (profile == null)
            {
                Logger.Warn(LogCategory.Run, $"Notification profile (ID: {action.ProfileId}, Name: {action.ProfileName}) is not found.");
                return devices.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.ErrorNotificationProfileNot
                }).ToList();
            }

            devices.ForEach(device =>
            {
                // A device holds a single master settings profile id, so it counts as applied only
                // when that id equals this profile's. A device on another profile is passed on as
                // new.
                if (device.DeviceMasterSettingsProfileId == profile.ProfileId)
                {
                    alreadyAppliedDevList.Add(device);
                }
                else
                {
                    newDevices.Add(device);
                }
            });

            // Every device already uses this profile, so nothing is written and all are Success.
            if (!newDevices.Any())
            {
                return devices.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.Success
                }).ToList();
            }

            // One call for all new machines. Its bool sets one result for all of them.
            var result = deviceManager.SetDeviceMasterSettingsProfile(newDevices.Select(x => x.MachineId).ToList(), action.ProfileId);

            var resultValue = result ? CallbackResult.Success : CallbackResult.ErrorFailedToApply;

            var results = newDevices.Select(newDevice => new UmbrellaCallbackResult()
            {
                MachineId = newDevice.MachineId,
                Result = resultValue
            }).ToList();

            // Devices already on the profile are appended with Success after the new ones.
            results.AddRange(alreadyAppliedDevList.Select(dev => new UmbrellaCallbackResult()
            {
                MachineId = dev.MachineId,
                Result = CallbackResult.Success
            }).ToList());

            // Never returns null, so ExecuteApplyProfile always records this action.
            return results;
        }
    }
}
