using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.BackgroundService.DeviceActionScenario.Discovery;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;
using Umbrella.DataService.AutoProvisioningManager;
using Umbrella.DataService.DiscoveryAutomationManager;
using Umbrella.PF.Control.LightSolution;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;

namespace Umbrella.BackgroundService.AutoConfiguration
{
    /// <summary>
    /// The steps of an auto configuration run (AutoConfigurationExecution) and the profile
    /// migrations done at start and after an import.
    /// </summary>
    public static class AutoConfigurationHelper
    {
        /// <summary>Action types of earlier versions that auto configuration no longer runs.</summary>
        private static readonly ActionType[] OldFlows = { ActionType.Ots, ActionType.FleetMgtImport, ActionType.FleetMgtImportResetSomeDeviceSettings, ActionType.UpdateDevicePeriodically };

        /// <summary>Scenarios after which the device restarts, or whose device data changes.</summary>
        private static readonly ActionType[] RebootingFlows = { ActionType.FirmwareUpdate, ActionType.LightSolution, ActionType.CustomUiDeploy, ActionType.Deploy };
        private static readonly ActionType[] DeviceChangingFlows = { ActionType.Snmp, ActionType.FirmwareUpdate, ActionType.LightSolution, ActionType.CustomUiDeploy, ActionType.Deploy };

        /// <summary>
        /// Discovery automation rules become auto configuration profiles (trigger Discovery) and are removed.
        /// </summary>
        public static void ConvertDiscoveryAutomationDataToAutoConfigurationProfile(string dbPath, ConfigurationControl config)
        {
            using (var discoveryAutomationManager = new DiscoveryAutomationManager(dbPath))
            using (var autoConfigurationManager = new AutoConfigurationManager(dbPath))
            {
                var dataList = discoveryAutomationManager.GetDiscoveryAutomationDataList();
                if (!dataList.Any())
                {
                    return;
                }
                var profiles = dataList.Select(data =>
                {
                    var groups = data.ApplyActions.Where(x => x.ProfileType == ProfileType.StaticGroup).ToList();
                    var others = data.ApplyActions.Except(groups).ToList();
                    var profile = new AutoConfigurationProfile
                    {
                        Name = data.Name,
                        Trigger = TriggerType.Discovery,
                        Active = data.Active && data.CanBecomeActive(config),
                        TargetDeviceFilters = data.TargetDeviceFilters,
                    };
                    profile.DeviceActionScenarioDataList.Add(AutoConfigurationSettingsUtil.CreateApplyProfilesScenarioData(others.Any(), others));
                    profile.DeviceActionScenarioDataList.Add(AutoConfigurationSettingsUtil.CreateAddToGroupsScenarioData(groups.Any(), groups));
                    return profile;
                }).ToList();
                autoConfigurationManager.AddAutoConfigurationProfile(profiles);
                discoveryAutomationManager.RemoveDiscoveryAutomationDataList(dataList.Where(x => x.DiscoveryAutomationId.HasValue).Select(x => x.DiscoveryAutomationId.Value).ToList());
            }
        }

        /// <summary>
        /// Drops the action types auto configuration no longer runs from every profile; true when one was dropped.
        /// </summary>
        public static bool RemoveOldFlowFromAutoConfigProfile(string dbPath)
        {
            using (var autoConfigurationManager = new AutoConfigurationManager(dbPath))
            {
                var changed = autoConfigurationManager.GetAutoConfigurationProfileList()
                    .Where(p => p.DeviceActionScenarioDataList.RemoveAll(s => OldFlows.Contains(s.ActionTypeMainId)) > 0).ToList();
                if (changed.Any())
                {
                    autoConfigurationManager.AddAutoConfigurationProfile(changed);
                }
                return changed.Any();
            }
        }

        public static List<DeviceData> GetTargetDeviceList(AutoConfigurationProfile profile, ConfigurationControl config, List<DeviceData> deviceDataList)
        {
            return AutoConfigurationUtil.GetTargetFilterMatchedDeviceDataList(deviceDataList, profile.TargetDeviceFilters, config.SectionSmartFilter);
        }

        /// <summary>
        /// Starts a run: results of devices no longer registered are dropped.
        /// </summary>
        public static void PrepareProfile(AutoConfigurationProfile profile, List<DeviceData> deviceDataList)
        {
            profile.StartDateTime = DateTimeOffset.Now;
            profile.ExecutedFlag = true;
            profile.AutoConfigurationResultList.RemoveAll(r => !deviceDataList.Any(d => d.MachineId == r.UmbrellaCallbackResult.MachineId));
        }

        public static void ExcludeAlreadyAppliedAndIgnoredDevices(AutoConfigurationProfile profile, List<DeviceData> targetDevList)
        {
            var excluded = profile.AutoConfigurationResultList.Where(x => x.AlreadyApplied || x.Ignore).Select(x => x.UmbrellaCallbackResult.MachineId).ToList();
            targetDevList.RemoveAll(d => excluded.Contains(d.MachineId));
        }

        /// <summary>
        /// (current password, password after the run) from the profile's device password task; with no
        /// new password the current one stays in use.
        /// </summary>
        public static (string currentPassword, string newPassword) GetDevicePasswordFromProfile(AutoConfigurationProfile profile)
        {
            var task = profile.DeviceActionScenarioDataList.Where(x => x.Active && x.ActionTypeMainId == ActionType.Snmp)
                .Select(x => JsonUtil.Deserialize<ActionParameter>(x.ActionParameter)?.AutoConfigurationTask).FirstOrDefault(x => x != null);
            var newPassword = task?.SetDevicePassword?.DevicePassword;
            return (task?.CurrentDevicePassword, string.IsNullOrEmpty(newPassword) ? task?.CurrentDevicePassword : newPassword);
        }

        /// <summary>
        /// The "no password change" task: every target device counts as done for it.
        /// </summary>
        public static void SetSuccessToAutoConfigurationDevicePasswordResult(AutoConfigurationProfile profile, List<DeviceData> targetDevices)
        {
            var scenario = new DeviceActionScenarioData { ActionTypeMainId = ActionType.Snmp, ActionTypeSubId = 7 };
            UpdateAutoConfigurationResults(scenario, profile.AutoConfigurationResultList,
                targetDevices.Select(d => new UmbrellaCallbackResult { MachineId = d.MachineId, Result = CallbackResult.Success }).ToList());
        }

        /// <summary>
        /// A device that has done this scenario before keeps its result and is not applied again; a device
        /// that lost its connection is not tried and gets a connection error.
        /// </summary>
        public static void SelectSkippedDevices((ActionType actionType, DeviceActionScenarioData scenario) target, DeviceData dev, AutoConfigurationProfile profile,
            List<UmbrellaCallbackResult> ret, List<DeviceData> alreadyAppliedDevList, List<DeviceData> connectionErrorDevList)
        {
            var result = profile.AutoConfigurationResultList.FirstOrDefault(x => x.UmbrellaCallbackResult.MachineId == dev.MachineId);
            if (result != null && result.CompletedDeviceActionScenario.Contains((target.scenario.ActionTypeMainId, target.scenario.ActionTypeSubId)))
            {
                alreadyAppliedDevList.Add(dev);
                ret.Add(new UmbrellaCallbackResult { MachineId = dev.MachineId, Result = CallbackResult.Success });
            }
            else if (!dev.Connected)
            {
                connectionErrorDevList.Add(dev);
                ret.Add(new UmbrellaCallbackResult { MachineId = dev.MachineId, Result = CallbackResult.ConnectionError });
            }
        }

        /// <summary>
        /// Ids of the applied devices that did not come back on the network after a scenario that restarts them.
        /// </summary>
        public static async Task<List<string>> GetRebootFailedDeviceIdsAsync(DeviceActionScenarioData scenario, List<DeviceData> appliedDevs, SnmpConfig snmpConfig, bool useNodeName, int connectionMax)
        {
            if (!RebootingFlows.Contains(scenario.ActionTypeMainId) || !appliedDevs.Any())
            {
                return new List<string>();
            }
            var waiting = appliedDevs.Where(d => d.CommunicationType != CommunicationType.USB).Take(Math.Max(connectionMax, 1)).ToList();
            var notBack = await LsNetworkUtil.WaitBootDeviceForNet(waiting, snmpConfig, useNodeName).ConfigureAwait(false);
            return notBack?.Select(d => d.MachineId).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Only the devices this scenario did not fail on go on to the next one.
        /// </summary>
        public static void UpdateTargetDevices(DeviceActionScenarioData scenario, List<DeviceData> targetDevList, List<UmbrellaCallbackResult> ret)
        {
            var failed = ret.Where(r => AutoConfigurationUtil.IsError(r.Result)).Select(r => r.MachineId).ToList();
            targetDevList.RemoveAll(d => failed.Contains(d.MachineId));
        }

        /// <summary>
        /// After a scenario that changes the devices, their data is read again (and clients told) before the next one.
        /// </summary>
        public static async Task<List<DeviceData>> RefreshDeviceDataIfNeedAsync(DeviceActionScenarioData scenario, ConfigurationControl config, List<DeviceData> devList, NamedPipeServerManager servers, string dbPath)
        {
            if (!DeviceChangingFlows.Contains(scenario.ActionTypeMainId) || !devList.Any())
            {
                return devList;
            }
            var refreshed = await new RefreshScenario().RefreshScenarioAsync(config, devList, dbPath).ConfigureAwait(false);
            servers?.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand().ToJson());
            return refreshed ?? devList;
        }

        /// <summary>
        /// Each device's result entry takes the scenario's result: a completed scenario is noted as done, a
        /// failed one as an incomplete setting.
        /// </summary>
        public static void UpdateAutoConfigurationResults(DeviceActionScenarioData scenario, List<AutoConfigurationResult> resultList, List<UmbrellaCallbackResult> ret)
        {
            foreach (var r in ret)
            {
                var result = resultList.FirstOrDefault(x => x.UmbrellaCallbackResult.MachineId == r.MachineId);
                if (result == null)
                {
                    result = new AutoConfigurationResult();
                    resultList.Add(result);
                }
                result.UmbrellaCallbackResult = r;
                result.LastExecutedDeviceActionScenario = (scenario.ActionTypeMainId, scenario.ActionTypeSubId);
                result.EndTime = DateTimeOffset.Now;
                var done = (scenario.ActionTypeMainId, scenario.ActionTypeSubId);
                if (AutoConfigurationUtil.IsComplete(r.Result))
                {
                    if (!result.CompletedDeviceActionScenario.Contains(done)) result.CompletedDeviceActionScenario.Add(done);
                }
                else if (AutoConfigurationUtil.IsError(r.Result) && !result.IncompleteSettingList.Contains(scenario.ActionTypeMainId))
                {
                    result.IncompleteSettingList.Add(scenario.ActionTypeMainId);
                }
            }
        }

        /// <summary>
        /// Devices still targeted after every scenario of an action type have that whole action done.
        /// </summary>
        public static void UpdateCompletedDeviceActionScenario(ActionType actionType, List<AutoConfigurationResult> resultList, List<DeviceData> targetDevList)
        {
            foreach (var result in resultList.Where(x => targetDevList.Any(d => d.MachineId == x.UmbrellaCallbackResult.MachineId)))
            {
                if (!result.CompletedDeviceActionScenario.Contains((actionType, null))) result.CompletedDeviceActionScenario.Add((actionType, null));
                result.IncompleteSettingList.Remove(actionType);
            }
        }

        /// <summary>
        /// Devices that came through every scenario are applied; the counts of the run are kept on the profile.
        /// </summary>
        public static AutoConfigurationProfile UpdateProfile(AutoConfigurationProfile profile, List<string> appliedDeviceIdList, List<string> pendingDeviceIdList)
        {
            var ran = profile.AutoConfigurationResultList.Where(x => appliedDeviceIdList.Contains(x.UmbrellaCallbackResult.MachineId)).ToList();
            ran.ForEach(x => x.AlreadyApplied = pendingDeviceIdList.Contains(x.UmbrellaCallbackResult.MachineId) && !AutoConfigurationUtil.IsError(x.UmbrellaCallbackResult.Result));
            profile.AppliedDeviceNum = appliedDeviceIdList.Count;
            profile.FailedDeviceNum = ran.Count(x => AutoConfigurationUtil.IsError(x.UmbrellaCallbackResult.Result));
            profile.ExecutedFlag = true;
            return profile;
        }
    }
}
