/*
 * Runs one auto-configuration profile against a set of devices. ExecuteAsync picks the target
 * devices and builds scenarios grouped by action type, and ExecuteDeviceActionScenarioListAsync
 * runs them in order. After each scenario the target list is narrowed by its results, and the
 * device data is refreshed. Both methods share and reassign the _profile and _targetDevList
 * fields, so the list the loop sees always reflects the scenarios before it. The finished profile
 * is then updated with the ids of the devices targeted at the start and of those still in the
 * target list.
 */
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.BackgroundService.AutoConfiguration;
using Umbrella.BackgroundService.AutoConfiguration.ScenarioCreator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Umbrella.BackgroundService.AutoConfiguration
{
    /// <summary>
    /// Holds the profile and the working target list as mutable state across the awaits of one run.
    /// ExecuteAsync replaces _targetDevList at its start.
    /// </summary>
    public class AutoConfigurationExecution
    {
        private readonly string _dbPath;
        private readonly ConfigurationControl _config;
        /// <summary>
        /// Not readonly, because ExecuteAsync replaces it with the profile returned from scenario
        /// execution.
        /// </summary>
        private AutoConfigurationProfile _profile;
        /// <summary>
        /// Working set of devices still to be configured. Each scenario's results can shrink or
        /// refresh it, and once it is empty no further scenarios run.
        /// </summary>
        private List<DeviceData> _targetDevList = new List<DeviceData>();

        public AutoConfigurationExecution(AutoConfigurationProfile profile, ConfigurationControl config, string dbPath)
        {
            _profile = profile;
            _config = config;
            _dbPath = dbPath;
        }

        /// <summary>
        /// Returns the profile after PrepareProfile with no further changes when no target device
        /// remains. Otherwise it runs every scenario and returns the result of UpdateProfile.
        /// </summary>
        public async Task<AutoConfigurationProfile> ExecuteAsync(List<DeviceData> deviceDataList, NamedPipeServerManager servers)
        {
            Logger.Inform(LogCategory.Data, $"Start AutoConfiguration (Profile Name = {_profile.Name}, Trigger = {_profile.Trigger})");
            Logger.Debug(LogCategory.Data, "Start AutoConfiguration (Profile Id = " + _profile.ProfileId + ")");

            // Prepare relevant data for AutoConfiguration
            _targetDevList = AutoConfigurationHelper.GetTargetDeviceList(_profile, _config, deviceDataList);
            // Receives the full device list rather than only the selected targets.
            AutoConfigurationHelper.PrepareProfile(_profile, deviceDataList);
            AutoConfigurationHelper.ExcludeAlreadyAppliedAndIgnoredDevices(_profile, _targetDevList);

            // This early return skips scenario creation, UpdateProfile and the end log lines.
            if (!_targetDevList.Any())
            {
                return _profile;
            }

            // Create initial target device list
            var initialTargetDevList = (List<DeviceData>)DeepCopyUtil.DeepCopy(_targetDevList);

            // Get device id password
            (string deviceUId, string devicePassword) = AutoConfigurationHelper.GetDevicePasswordFromProfile(_profile);

            // Create scenario list
            var scenarioTypeList = AutoConfigurationScenarioListCreator.CreateScenarioList(_profile, _targetDevList, deviceUId, devicePassword);

            // Execute scenario list
            _profile = await ExecuteDeviceActionScenarioListAsync(scenarioTypeList, servers);

            // Update AutoConfiguration result list
            var appliedDeviceIdList = initialTargetDevList.Select(x => x.MachineId).ToList();
            // _targetDevList has been reassigned during execution by this point, which is why the
            // starting set was deep-copied before running. The pending list therefore holds only
            // devices still targeted after the last scenario.
            var pendingDeviceIdList = _targetDevList.Select(x => x.MachineId).ToList();
            Logger.Inform(LogCategory.Data, $"End AutoConfiguration (Profile Name = {_profile.Name}, Trigger = {_profile.Trigger})");
            Logger.Debug(LogCategory.Data, "End AutoConfiguration (Profile Id = " + _profile.ProfileId + ")");
            return AutoConfigurationHelper.UpdateProfile(_profile, appliedDeviceIdList, pendingDeviceIdList);
        }

        /// <summary>
        /// The outer loop walks action types and the inner loop walks each type's scenarios. After
        /// a type's scenarios finish, its completion is recorded against the current target list.
        /// An early return when the list empties skips that completion update for the current and
        /// all later action types.
        /// </summary>
        private async Task<AutoConfigurationProfile> ExecuteDeviceActionScenarioListAsync(List<(DeviceActionScenarioData.ActionType actionType, List<DeviceActionScenarioData> scenarioList)> scenarioTypeList, NamedPipeServerManager servers)
        {
            foreach (var actionTypeScenario in scenarioTypeList)
            {
                foreach (var scenario in actionTypeScenario.scenarioList)
                {
                    // Inactive scenarios are skipped before any logging, result handling or the
                    // delay below.
                    if (!scenario.Active)
                    {
                        continue;
                    }

                    // Checked per scenario, since an earlier scenario's results can remove every
                    // device from the target list.
                    if (!_targetDevList.Any())
                    {
                        return _profile;
                    }

                    Logger.Debug(LogCategory.Data, $"Start {actionTypeScenario.actionType}(ActualActionTypeMainId = {scenario.ActionTypeMainId}, ActualActionTypeSubId = {scenario.ActionTypeSubId})");

                    // Correct the devices to actually do this scenario. If the device does not have to be applied, also set the result value here.
                    var alreadyAppliedDevList = new List<DeviceData>();
                    // These two lists and ret are filled by SelectSkippedDevices below. Devices
                    // placed in them get their result recorded without the scenario being run on
                    // them.
                    var connectionErrorDevList = new List<DeviceData>();
                    var ret = new List<UmbrellaCallbackResult>();
                    // Runs for every current target, so ret already holds the skipped devices'
                    // results before the scenario executes.
                    _targetDevList.ForEach(dev => AutoConfigurationHelper.SelectSkippedDevices((actionTypeScenario.actionType, scenario), dev, _profile, ret, alreadyAppliedDevList, connectionErrorDevList));

                    // Devices to actually apply
                    var targetDevsExceptForAlreadyApplied = _targetDevList.Except(alreadyAppliedDevList).Except(connectionErrorDevList).ToList();

                    // Set device id to ex-tokenlist
                    AutoConfigurationScenarioListCreator.SetDeviceIdAndCancelTokenList(scenario, targetDevsExceptForAlreadyApplied.ToList());

                    // Check if there is a file with problems in this scenario
                    var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                    // If ActionParameter deserializes to null, the null-conditional chain gives
                    // null file paths, and the checks below leave fileCheck at Safe.
                    var instantTask = actionParameter?.InstantTask?.DeviceActionCommon;
                    // Safe by default, so action types not listed below, or scenarios without a
                    // file path, go straight to execution.
                    var fileCheck = FileUtil.FileState.Safe;
                    // DeployCustomUi reads its file from the ManageSolution branch of the
                    // parameters, and SendFile reads it from the Send branch.
                    switch (scenario.ActionTypeMainId)
                    {
                        case DeviceActionScenarioData.ActionType.ManageSolution:
                            var licFilePath = instantTask?.ManageSolution?.ActivateLightSolution?.LicenseFile;
                            if (!string.IsNullOrEmpty(licFilePath))
                            {
                                fileCheck = FileUtil.CheckFileReadPermission(licFilePath);
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.Send:
                            if (!string.IsNullOrEmpty(instantTask?.Send?.SendCryptPjl?.File))
                            {
                                fileCheck = FileUtil.CheckFileReadPermission(instantTask?.Send?.SendCryptPjl?.File);
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.ApplyDeviceSettingFile:
                            if (!string.IsNullOrEmpty(instantTask?.ApplyDeviceSettingFile?.SettingFile))
                            {
                                fileCheck = FileUtil.CheckFileReadPermission(instantTask?.ApplyDeviceSettingFile?.SettingFile);
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.SendFile:
                            if (!string.IsNullOrEmpty(instantTask?.Send?.SendFile?.File))
                            {
                                fileCheck = FileUtil.CheckFileReadPermission(instantTask?.Send?.SendFile?.File);
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.DeployCustomUi:
                            if (!string.IsNullOrEmpty(instantTask?.ManageSolution?.DeployCustomUi?.CustomUiFile))
                            {
                                fileCheck = FileUtil.CheckFileReadPermission(instantTask?.ManageSolution?.DeployCustomUi?.CustomUiFile);
                            }
                            break;
                    }

                    // A FileState value not covered here adds no result for the target devices and
                    // runs nothing.
                    switch (fileCheck)
                    {
                        case FileUtil.FileState.Safe:
                            // Only devices neither already applied nor in connection error are
                            // executed. Their results are appended after the skipped devices'
                            // results.
                            ret.AddRange(await DeviceActionScenarioClassifier.ScenarioClassifier.ClassifyAndDoScenarioAsync(_config, scenario, servers, targetDevsExceptForAlreadyApplied, null, actionParameter, _dbPath));

                            // If the last reboot of the relevant device fails, return a result of automatic setting failure
                            var retDic = ret.ToDictionary(x => x.MachineId, x => x.Result);
                            // ret must hold at most one result per MachineId, because ToDictionary
                            // throws on a duplicate key. Only devices whose result is Success are
                            // passed on for the reboot check.
                            var applidedDevs = targetDevsExceptForAlreadyApplied.Where(x => retDic.TryGetValue(x.MachineId, out var result) && result == CallbackResult.Success).ToList();
                            // Reboot failures are looked up only for successfully applied devices,
                            // using the SNMP, nodename and connection-limit settings from the
                            // configuration.
                            var rebootFailedDevIds = await AutoConfigurationHelper.GetRebootFailedDeviceIdsAsync(scenario, applidedDevs, _config.SectionSnmp.ConvertToSnmpConfig(), _config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename, _config.SectionPreferences.ConnectionMax);
                            if (rebootFailedDevIds.Any())
                            {
                                ret.ForEach(x =>
                                {
                                    // Replaces a Success result with RebootFailedWithSetting for
                                    // each device id returned by the reboot check. Results for
                                    // other devices stay unchanged.
                                    if (rebootFailedDevIds.Contains(x.MachineId))
                                    {
                                        // In order to distinguish it from the reboot failure of the periodic reboot feature, it was changed to the result of reboot failure of automatic device setting.
                                        x.Result = CallbackResult.RebootFailedWithSetting;
                                    }
                                });
                            }
                            break;
                        // Every executable device gets the same file failure result, and no device
                        // is contacted. The same holds for the Disable and DenyAccessByAcl cases
                        // below.
                        case FileUtil.FileState.FileNotFound:
                            foreach (var devData in targetDevsExceptForAlreadyApplied)
                            {
                                ret.Add(new UmbrellaCallbackResult { MachineId = devData.MachineId, Result = CallbackResult.Fail_FileNotFound });
                            }
                            break;
                        case FileUtil.FileState.Disable:
                            foreach (var devData in targetDevsExceptForAlreadyApplied)
                            {
                                ret.Add(new UmbrellaCallbackResult { MachineId = devData.MachineId, Result = CallbackResult.Fail_FileDisabled });
                            }
                            break;
                        case FileUtil.FileState.DenyAccessByAcl:
                            foreach (var devData in targetDevsExceptForAlreadyApplied)
                            {
                                ret.Add(new UmbrellaCallbackResult { MachineId = devData.MachineId, Result = CallbackResult.Fail_FileAclNotAccept });
                            }
                            break;
                    }

                    // Update device to be executed in the next action from the result of the current scenario
                    AutoConfigurationHelper.UpdateTargetDevices(scenario, _targetDevList, ret);

                    // Refresh target device information only when next is necessary
                    var devListForExcludingDevicesThatHaveBeenAlreadyApplied = _targetDevList.Except(alreadyAppliedDevList).ToList();
                    // Already applied devices are excluded from the refresh and appended again
                    // afterwards unchanged. For example, three targets with one already applied
                    // means only two are passed here, and the new list is the refreshed two
                    // followed by that one.
                    var refreshDevs = await AutoConfigurationHelper.RefreshDeviceDataIfNeedAsync(scenario, _config, devListForExcludingDevicesThatHaveBeenAlreadyApplied, servers, _dbPath);
                    _targetDevList = refreshDevs.Concat(alreadyAppliedDevList).ToList();

                    // Update exection result for overall profile
                    AutoConfigurationHelper.UpdateAutoConfigurationResults(scenario, _profile.AutoConfigurationResultList, ret);
                    Logger.Debug(LogCategory.Data, $"End {actionTypeScenario.actionType}(ActualActionTypeMainId = {scenario.ActionTypeMainId}, ActualActionTypeSubId = {scenario.ActionTypeSubId})");

                    // A fixed five-second pause follows every scenario that reached this point,
                    // including the last one of a run.
                    await Task.Delay(5000);
                }

                // Update overall execution result for each action type(Check if all scenarios of the action type have been executed)
                AutoConfigurationHelper.UpdateCompletedDeviceActionScenario(actionTypeScenario.actionType, _profile.AutoConfigurationResultList, _targetDevList);
            }

            // Reached only when every action type completed without the target list emptying
            // mid-loop.
            return _profile;
        }
    }
}
