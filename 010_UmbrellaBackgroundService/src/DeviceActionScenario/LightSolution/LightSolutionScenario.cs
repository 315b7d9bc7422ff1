/*
 * Drives Light Solution recovery and activation for a batch of devices through a chain of checks
 * that narrows the target set step by step. RecoveryAsync and LsActivateAsync follow the same
 * pattern: each stage records a result for every device it stops, then UpdateTargetDevice or
 * UpdateTargetLsDevice drops every machine id that already has a result, and the flow returns
 * early when none remain. Devices are split into local, edge-client and cloud-connection groups,
 * and each group is checked or activated on its own task through SNMP, the local Light Solution
 * call, or CloudConnectionScenario. The collected results, the per-device function reports and the
 * current target lists live in instance fields that no method clears, so results from an earlier
 * call on the same instance still exclude those machine ids.
 */
using System;
using Umbrella.PF.BusinessLogic.LightSolution;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Umbrella.BackgroundService.DeviceActionScenario.Snmp;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Azure;
using Umbrella.PF.Control.LightSolution;

namespace Umbrella.BackgroundService.DeviceActionScenario.LightSolution
{
    /// <summary>
    /// Light Solution scenario.
    /// </summary>
    public class LightSolutionScenario
    {
        /// <summary>
        /// Passed, together with _applicationVersion, to every LightSolutionMain this class
        /// creates.
        /// </summary>
        private readonly string _applicationName;
        private readonly string _applicationVersion;
        /// <summary>
        /// Per-device function reports; passed by ref to CheckLsSupport and
        /// DownloadCommandIdFromLsServer, so those calls may replace the list, and written to
        /// activate_result.csv at the end of LsActivateAsync.
        /// </summary>
        private List<LsFunctionReport> _lsReports = new List<LsFunctionReport>();
        /// <summary>
        /// Results that end processing for a machine: any MachineId in this list is removed from
        /// the targets by UpdateTargetDevice, whatever its result value. The InstantInitial notices
        /// sent at the start of each flow are not added here, otherwise every device would drop out
        /// at the first check.
        /// </summary>
        private List<UmbrellaCallbackResult> _callbackResultList = new List<UmbrellaCallbackResult>();
        /// <summary>
        /// Guards _callbackResultList and, in ActivateWithCommandIdList, the per-call result list.
        /// </summary>
        private readonly object _callbackResultListLock = new object();
        /// <summary>
        /// Devices as returned by the Light Solution server, with their TempId and CommandIds;
        /// filtered by DeviceId in UpdateTargetLsDevice and turned into a lookup in
        /// LsActivateMainTask.
        /// </summary>
        private List<LsDevice> _targetDevsUsedByLsServer = new List<LsDevice>();
        /// <summary>
        /// DeviceData still being processed; starts as the caller's list, and UpdateTargetDevice
        /// replaces it with a filtered copy rather than removing from it.
        /// </summary>
        private List<DeviceData> _targetDevs = new List<DeviceData>();
        public LightSolutionScenario(string name, string version)
        {
            _applicationName = name;
            _applicationVersion = version;
        }

        /// <summary>
        /// GetActivatedFunctionScenario.
        /// </summary>
        /// <param name="config">Configuration</param>
        /// <param name="devs">DeviceInformation.</param>
        /// <returns>(Execute result, DeviceInformation.)</returns>
        public async Task<(bool, List<DeviceData>)> GetActivatedFunctionScenarioAsync(
            ConfigurationControl config,
            List<DeviceData> devs)
        {
            // Any exception from LightSolutionMain is logged at debug level and turned into
            // (false, devs), with the input list returned as given; nothing is recorded in this
            // instance's result list.
            try
            {
                return await new LightSolutionMain(_applicationName, _applicationVersion).GetActivatedLightSolutionFunction(
                    devs, config);
            }
            catch (Exception e)
            {
                Logger.Debug(LogCategory.ApplicationLog, e.ToString());
                return (false, devs);
            }
        }

        /// <summary>
        /// Recovery.
        /// </summary>
        /// <param name="callbackAction">The callback action for scenario progress.</param>
        /// <param name="config">Configuration</param>
        /// <param name="scenario">Device action scenario data.</param>
        /// <param name="devs">DeviceInformation.</param>
        /// <param name="devicePassword">Password for login to the device.</param>
        /// <returns>CallbackResult:</returns>
        public async Task<List<UmbrellaCallbackResult>> RecoveryAsync(
            Action<UmbrellaCallbackResult> callbackAction,
            ConfigurationControl config,
            DeviceActionScenarioData scenario,
            List<DeviceData> devs,
            string devicePassword)
        {
            // commonData is read from config once and reused for both the temp id download and the
            // activation step.
            LightSolutionMain ls = new LightSolutionMain(_applicationName, _applicationVersion);
            LightSolutionCommonData commonData = ls.GetLsCommonData(config);

            // Update callback registry
            devs.ForEach(x => callbackAction?.Invoke(new UmbrellaCallbackResult()
            {
                MachineId = x.MachineId,
                Result = CallbackResult.InstantInitial
            }));

            // The password is written onto the caller's DeviceData objects themselves, so every
            // later stage sees it on the devices.
            foreach (DeviceData d in devs)
            {
                d.DevicePassword = devicePassword;
            }

            // Assigned by reference; the first UpdateTargetDevice call replaces it with a new
            // filtered list.
            _targetDevs = devs;

            // No connection if it's ignored by the loading priority in Light Solution.
            if (config.SectionAzureConnect.Mode != ModeFilter.Master)
            {
                // Only outside Master mode: Azure devices get a CloudLink result and an
                // AzureNotSupport report, and the UpdateTargetDevice below removes them.
                ExcludeAzureDevice(callbackAction);
                if (!UpdateTargetDevice())
                {
                    // Returns the live result list, not a copy; every return in this method hands
                    // back that same instance.
                    return _callbackResultList;
                }
            }

            // Check Light Solution is supported or not
            await LightSolutionMain.ReadLsValuesAsync(_targetDevs, config);
            // After the LS values are read into the targets, the support check records results for
            // unsupported devices; both lists go by ref, so the call can replace them.
            LsDeviceValidation.CheckLsSupport(
                callbackAction,
                _targetDevs,
                ref _callbackResultList,
                ref _lsReports);

            if (!UpdateTargetDevice())
            {
                return _callbackResultList;
            }

            // Checks for runnable executables 
            await LsDeviceValidation.ExecutableCheckForAllLocalNetDeviceTask(callbackAction, config,
                _targetDevs,
                _callbackResultList,
                _lsReports,
                config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename);

            if (!UpdateTargetDevice())
            {
                return _callbackResultList;
            }

            // Checks whether the password given to the device is correct
            await LsPasswordCheckTask(callbackAction, config, devicePassword);

            if (!UpdateTargetDevice())
            {
                return _callbackResultList;
            }

            // The callback forwards each server result to the caller and also records it, so a
            // device rejected here drops out at the next check. The returned LsDevice list becomes
            // the source of TempId and CommandIds for LsActivateMainTask.
            _targetDevsUsedByLsServer = await ls.DownloadTempIdFromLsServer(
                umbrellaCallbackResult =>
                {
                    callbackAction?.Invoke(umbrellaCallbackResult);
                    lock (_callbackResultListLock)
                    {
                        _callbackResultList.Add(umbrellaCallbackResult);
                    }
                },
                config,
                _lsReports,
                LightSolutionMain.ConvertDeviceDataToLsDevice(_targetDevs),
                commonData,
                true);

            // Add failed deviceId to _callbackResult.
            List<string> ids;
            lock (_callbackResultListLock)
            {
                // Ids are copied under the lock so the loop below can test membership without
                // holding it.
                ids = _callbackResultList.Select(x => x.MachineId).ToList();
            };

            _targetDevsUsedByLsServer.ForEach((dev) =>
            {
                // A device that came back with no command ids and has no result yet gets
                // ConnectServerFail; for example device D with an empty CommandIds list and no
                // entry in ids is recorded as failed, while a device the server callback already
                // failed is not recorded twice.
                if (!dev.CommandIds.Any() && !ids.Contains(dev.DeviceId))
                {
                    var tmpResult = new UmbrellaCallbackResult()
                    {
                        MachineId = dev.DeviceId,
                        Result = CallbackResult.ConnectServerFail
                    };
                    callbackAction?.Invoke(tmpResult);
                    lock (_callbackResultListLock)
                    {
                        _callbackResultList.Add(tmpResult);
                    }
                }
            });

            // Drops recorded devices from both target lists; the boolean reflects only the
            // DeviceData targets.
            if (!UpdateTargetLsDevice())
            {
                return _callbackResultList;
            }

            // If there is a device that can be recovered.
            if (_targetDevsUsedByLsServer.Any(lsDev => lsDev?.CommandIds != null && lsDev.CommandIds.Any()))
            {
                // Recovery reuses the activation path with the given scenario; its results,
                // successes included, are appended to the list without being sent through
                // callbackAction.
                List<UmbrellaCallbackResult> lsResult =
                    await LsActivateMainTask(scenario, config, commonData);

                lock (_callbackResultListLock)
                {
                    _callbackResultList.AddRange(lsResult);
                };
            }

            return _callbackResultList;
        }

        /// <summary>
        /// LS Activate Async
        /// </summary>
        /// <param name="callbackAction">The callback action for scenario progress.</param>
        /// <param name="config">Configuration</param>
        /// <param name="scenario">Device action scenario data.</param>
        /// <param name="deviceDataList">DeviceInformation.</param>
        /// <param name="devicePassword">Password for login to the device.</param>
        /// <param name="settings">The activate settings</param>
        /// <returns>CallbackResult</returns>
        public async Task<List<UmbrellaCallbackResult>> LsActivateAsync(
            Action<UmbrellaCallbackResult> callbackAction,
            ConfigurationControl config,
            DeviceActionScenarioData scenario,
            List<DeviceData> deviceDataList,
            string devicePassword,
            ActivateLightSolution settings)
        {
            LightSolutionMain ls = new LightSolutionMain(_applicationName, _applicationVersion);
            LightSolutionCommonData commonData = ls.GetLsCommonData(config);
            // CreateDateFolder takes this path by ref and may change it; SendResult and the CSV
            // file both use the resulting value.
            string folderPath = settings.Output;

            foreach (DeviceData d in deviceDataList)
            {
                d.DevicePassword = devicePassword;
            }

            // Update callback registry
            deviceDataList.ForEach(x => callbackAction?.Invoke(new UmbrellaCallbackResult()
            {
                MachineId = x.MachineId,
                Result = CallbackResult.InstantInitial
            }));

            // If the output folder cannot be created, every device gets OtherError and the method
            // returns before the try block, so no CSV is written; unlike the later returns, this
            // one hands back a copy of the list.
            if (!DirectoryUtil.CreateDateFolder(ref folderPath))
            {
                Logger.Error(LogCategory.ApplicationLog, "Can not Create folder:" + folderPath);
                deviceDataList.ForEach(x =>
                {
                    var tmpResult = new UmbrellaCallbackResult()
                    {
                        MachineId = x.MachineId,
                        Result = CallbackResult.OtherError
                    };

                    callbackAction?.Invoke(tmpResult);
                    lock (_callbackResultListLock)
                    {
                        _callbackResultList.Add(tmpResult);
                    }
                });
                return _callbackResultList.ToList();
            }

            try
            {
                _targetDevs = deviceDataList;

                // No connection if it's ignored by the loading priority in Light Solution.
                if (config.SectionAzureConnect.Mode != ModeFilter.Master)
                {
                    ExcludeAzureDevice(callbackAction);
                    if (!UpdateTargetDevice())
                    {
                        return _callbackResultList;
                    }
                }

                // Check Light Solution is supported or not
                await LightSolutionMain.ReadLsValuesAsync(_targetDevs, config);
                LsDeviceValidation.CheckLsSupport(
                    callbackAction,
                    _targetDevs,
                    ref _callbackResultList,
                    ref _lsReports);

                if (!UpdateTargetDevice())
                {
                    return _callbackResultList;
                }

                // Checks for runnable executables 
                await LsDeviceValidation.ExecutableCheckForAllLocalNetDeviceTask(callbackAction, config,
                    _targetDevs,
                    _callbackResultList,
                    _lsReports,
                    config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename);

                if (!UpdateTargetDevice())
                {
                    return _callbackResultList;
                }

                // Checks whether the password given to the device is correct
                await LsPasswordCheckTask(callbackAction, config, devicePassword);

                if (!UpdateTargetDevice())
                {
                    return _callbackResultList;
                }

                try
                {
                    // Same temp id download as in RecoveryAsync, but devices without command ids
                    // are not marked failed here, so they stay in both target lists for the
                    // command id download below.
                    _targetDevsUsedByLsServer = await ls.DownloadTempIdFromLsServer(
                        umbrellaCallbackResult =>
                        {
                            callbackAction?.Invoke(umbrellaCallbackResult);
                            lock (_callbackResultListLock)
                            {
                                _callbackResultList.Add(umbrellaCallbackResult);
                            }
                        },
                        config,
                        _lsReports,
                        LightSolutionMain.ConvertDeviceDataToLsDevice(_targetDevs),
                        commonData,
                        true);

                    if (!UpdateTargetLsDevice())
                    {
                        return _callbackResultList;
                    }

                    // If there is a device that can be recovered.
                    if (_targetDevsUsedByLsServer.Any(lsDev => lsDev?.CommandIds != null && lsDev.CommandIds.Any()))
                    {
                        // Recovery runs first when any device already has command ids;
                        // LsRecoveryTask records only failures, so recovered devices stay targets
                        // for the activation below.
                        await LsRecoveryTask(callbackAction, scenario, config, commonData);
                        if (!UpdateTargetLsDevice())
                        {
                            return _callbackResultList;
                        }
                    }

                    // Add failed deviceId to _callbackResult.
                    ls.DownloadCommandIdFromLsServer(
                        umbrellaCallbackResult =>
                        {
                            callbackAction?.Invoke(umbrellaCallbackResult);
                            lock (_callbackResultListLock)
                            {
                                _callbackResultList.Add(umbrellaCallbackResult);
                            }

                        },
                        config,
                        ref _lsReports,
                        _targetDevsUsedByLsServer,
                        settings.LicenseCode,
                        settings.LicenseFile);

                    // Devices given a result by the command id download are removed here before
                    // activation.
                    if (!UpdateTargetLsDevice())
                    {
                        return _callbackResultList;
                    }

                    // LsActivateTask records every activation result, successes included, which
                    // the check below relies on.
                    await LsActivateTask(callbackAction, scenario, config, commonData);

                    bool todo;
                    lock (_callbackResultListLock)
                    {
                        // True when any result in the whole list, from any stage, is Success or
                        // PartialSuccess; for example one PartialSuccess among three failures
                        // still leads to SendResult.
                        todo = _callbackResultList.Any(x =>
                            x.Result == CallbackResult.Success || x.Result == CallbackResult.PartialSuccess);
                    }

                    // Send result only if there is a device that can be activated.
                    if (todo)
                    {
                        // Sends the license code and file together with the created folder path;
                        // skipped when no device succeeded.
                        ls.SendResult(config, settings.LicenseCode, settings.LicenseFile, folderPath);
                    }
                }
                finally
                {
                    // It is necessary to update the device whose processing was completed in the middle.
                    _lsReports =
                        LsFunctionReport
                            .UpdateFunctionReportStatusIfNoReport(_lsReports,
                                _callbackResultList);
                }

                // Reached after the inner finally has updated the report statuses; the outer
                // finally still runs after this return and after each early return inside the
                // outer try.
                return _callbackResultList;
            }
            finally
            {
                // Runs on every exit from the outer try, including early returns and exceptions,
                // so activate_result.csv is written into folderPath with the delimiter from
                // preferences whenever the folder was created.
                string csvDel =
                    CsvUtil.DelimiterToString(
                        config.SectionPreferences
                            .CsvDelimiter);
                CsvUtil.LsFunctionReportToCsv(LsFunctionReport.CopyFunctionReportsToCreateCsv(_lsReports),
                    folderPath + "\\activate_result.csv", csvDel);
            }
        }


        /// <summary>
        /// For callers that already hold temp ids and command ids: they are written onto each
        /// device by MachineId, then the private overload activates the devices and returns one
        /// result per machine.
        /// </summary>
        public List<UmbrellaCallbackResult> ActivateWithCommandIdList(
            ConfigurationControl config,
            List<DeviceData> devs,
            List<UmbrellaCallbackResult> callbackResultList,
            Dictionary<string, string> tempId,
            Dictionary<string, List<string>> commandIds,
            string toolVersion,
            string envId,
            string lang)
        {
            // Add "LightSolutionTempId" and "LightSolutionCommandIdList"
            devs.ForEach(x =>
            {
                // A device with no entry in tempId gets string.Empty and one with no entry in
                // commandIds gets a new empty list; any existing values on the device are
                // overwritten either way.
                x.LightSolutionTempId = tempId.TryGetValue(x.MachineId, out var id) ? id : string.Empty;
                x.LightSolutionCommandIdList = commandIds.TryGetValue(x.MachineId, out var cIds) ? cIds : new List<string>();
            });

            // toolVersion, envId and lang are passed on; if any of them is empty the private
            // overload falls back to config.
            return ActivateWithCommandIdList(config, devs, callbackResultList, toolVersion, envId, lang);
        }

        private List<UmbrellaCallbackResult> ActivateWithCommandIdList(
            ConfigurationControl config,
            List<DeviceData> devs,
            List<UmbrellaCallbackResult> callbackResultList,
            string toolVersion = "",
            string envId = "",
            string lang = "")
        {
            LightSolutionMain ls = new LightSolutionMain(_applicationName, _applicationVersion);
            // The given values are used only when toolVersion, lang and envId are all non-empty;
            // the call from LsActivateMainTask passes none of them, so there the common data
            // always comes from config.
            LightSolutionCommonData commonData = string.IsNullOrEmpty(toolVersion) || string.IsNullOrEmpty(lang) || string.IsNullOrEmpty(envId)
                ? ls.GetLsCommonData(config)
                : new LightSolutionCommonData(toolVersion, lang, envId);

            var resultList = new List<UmbrellaCallbackResult>();

            ls.DoLightSolutionActivateWithCommandIdList(
                umbrellaCallbackResult =>
                {
                    // resultList keeps one entry per MachineId: a later callback for a machine
                    // overwrites the Result of its existing entry, so OtherError followed by
                    // Success for machine A leaves a single entry for A with Success.
                    lock (_callbackResultListLock)
                    {
                        if (resultList.Any(x => x.MachineId == umbrellaCallbackResult.MachineId))
                        {
                            resultList.First(x => x.MachineId == umbrellaCallbackResult.MachineId).Result =
                                umbrellaCallbackResult.Result;
                        }
                        else
                        {
                            resultList.Add(umbrellaCallbackResult);
                        }
                    }

                    // callbackResultList receives every callback unfiltered and outside the lock;
                    // from LsActivateMainTask it is a throwaway list, so only resultList reaches
                    // the caller there.
                    callbackResultList.Add(umbrellaCallbackResult);
                },
                LightSolutionMain.ConvertDeviceDataToLsDevice(devs),
                config,
                commonData,
                config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename);

            // Results reach this list only through the callback above, after
            // DoLightSolutionActivateWithCommandIdList returns.
            return resultList;
        }

        /// <summary>
        /// Updates devices that can be in Light Solution with the result of Light Solution.
        /// </summary>
        /// <param name="deviceDatas">The devices.</param>
        /// <param name="lsDevices">The Light Solution Devices.</param>
        /// <returns>Devices that can be in Light Solution.</returns>
        private List<DeviceData> UpdateTargetDeviceDataWithLsDevice(List<DeviceData> deviceDatas,
            Dictionary<string, LsDevice> lsDevices)
        {
            // Keeps a device only when the lookup has an entry for its MachineId with at least one
            // command id, and as a side effect copies that entry's TempId and a new list of its
            // CommandIds onto the DeviceData. Example: devices A and B, lookup has A with [c1, c2]
            // and B with none; the result is [A], with A carrying c1 and c2, and B left unchanged.
            return deviceDatas
                .Where(x =>
                {
                    if (!lsDevices.TryGetValue(x.MachineId, out var lsDev))
                    {
                        return false;
                    }

                    if (lsDev?.CommandIds == null || !lsDev.CommandIds.Any())
                    {
                        return false;
                    }

                    x.LightSolutionTempId = lsDev.TempId;
                    // The command ids replace the existing list. This method runs for both
                    // recovery and activation in the same flow.
                    x.LightSolutionCommandIdList = lsDev.CommandIds.ToList();

                    return true;
                })
                .ToList();
        }
        /// <summary>
        /// Builds a one-off management scenario for the given machine ids that carries the password
        /// to check; the action parameter is stored as JSON, and the scenario's own
        /// CancellationTokenSource supplies the token LsPasswordCheckTask passes to each cloud
        /// call.
        /// </summary>
        private static DeviceActionScenarioData CreatePasswordCheckScenario(List<string> deviceId,
            string nowPassword)
        {
            ScheduleParameter scheduleParameter = new ScheduleParameter
            {
                Frequency = FrequencyType.InstantTask,
                Day = 1,
                Week = DayOfWeek.Saturday,
                StartTime = DateTime.Now
            };

            ActionParameter actionParameter = new ActionParameter
            {
                DeviceId = deviceId,
                InstantTask = new InstantTask
                {
                    DevicePassword = nowPassword
                },
            };

            return new DeviceActionScenarioData
            {
                ActionTypeMainId = DeviceActionScenarioData.ActionType.Management,
                ActionTypeSubId = 5,
                ScheduleParameterList = new List<ScheduleParameter> { scheduleParameter },
                ActionParameter = JsonUtil.Serialize(actionParameter),
                CancellationTokenSource = new System.Threading.CancellationTokenSource()
            };
        }
        /// <summary>
        /// Each Azure device gets a CloudLink result, sent and recorded, plus a report marked
        /// AzureNotSupport; the caller's next UpdateTargetDevice then removes it from the targets.
        /// </summary>
        private void ExcludeAzureDevice(Action<UmbrellaCallbackResult> callbackAction)
        {
            _targetDevs.ForEach((device) =>
            {
                // The azure connection device is excluded.
                if (DeviceDataHelper.IsAzureDevice(device))
                {
                    var tmpResult = new UmbrellaCallbackResult
                    {
                        MachineId = device.MachineId,
                        Result = CallbackResult.CloudLink,
                    };
                    var tmpReport = new LsFunctionReport
                    {
                        DeviceId = device.MachineId,
                        ModelName = device.ModelName,
                        Serial = device.Serial,
                        Ip = device.Ip,
                        LsSupport = LsSupport.AzureNotSupport,
                    };

                    callbackAction?.Invoke(tmpResult);
                    lock (_callbackResultListLock)
                    {
                        _callbackResultList.Add(tmpResult);
                    }
                    _lsReports.Add(tmpReport);
                }
            });
        }

        /// <summary>
        /// Checks the password on the remaining targets in up to three parallel groups and records
        /// only failures, so devices that pass stay targets while any other result ends their
        /// processing.
        /// </summary>
        private async Task LsPasswordCheckTask(
            Action<UmbrellaCallbackResult> callbackAction,
            ConfigurationControl config,
            string password)
        {
            // Guards InterimResults of the shared password scenario, which the cloud-connection
            // callback appends to.
            var interimResultsLock = new object();

            Logger.Debug(LogCategory.ApplicationLog, "Password check task started.");

            // Password check through multiple communication paths.
            var passwordCheckScenario = CreatePasswordCheckScenario(
                _targetDevs.Select(x => x.MachineId).ToList(),
                password);

            // Local and edge-client devices are checked only over LAN, cloud-connection devices
            // over any communication type; a target that fits none of the three filters is not
            // checked and stays a target.
            var localDeviceList = _targetDevs
                .Where(x => DeviceDataHelper.IsLocalDevice(x) && x.CommunicationType == CommunicationType.Lan)
                .ToList();

            var edgeClientDeviceList = _targetDevs
                .Where(x => DeviceDataHelper.IsClientDevice(x) && x.CommunicationType == CommunicationType.Lan)
                .ToList();

            var cloudConnectionDeviceList = _targetDevs
                .Where(x => DeviceDataHelper.IsCloudConnectionDevice(x))
                .ToList();

            var passwordTasks = new List<Task<List<UmbrellaCallbackResult>>>();

            if (localDeviceList.Any())
            {
                // Local LAN devices are checked through SNMP, with InstantTaskMax from preferences
                // passed as the last argument.
                passwordTasks.Add(Task.Run(async () => await SnmpFunctionScenario.CheckDevicePasswordAsync(
                    localDeviceList,
                    password,
                    config,
                    config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                    config.SectionPreferences.InstantTaskMax)));
            }

            if (edgeClientDeviceList.Any())
            {
                // Edge-client devices go through the cloud connection path with the password
                // scenario and no progress callback.
                passwordTasks.Add(Task.Run(async () => await CloudConnectionScenario.DoSingleTaskAsync(
                    null,
                    edgeClientDeviceList,
                    passwordCheckScenario,
                    config,
                    passwordCheckScenario.CancellationTokenSource.Token)));
            }

            if (cloudConnectionDeviceList.Any())
            {
                passwordTasks.Add(Task.Run(async () =>
                {
                    List<UmbrellaCallbackResult> result = new List<UmbrellaCallbackResult>();

                    // Interim results from cloud-connection devices are collected into the
                    // scenario's InterimResults under the local lock; the final list comes from
                    // the returned value.
                    var n = new Action<UmbrellaCallbackResult>(umbrellaCallbackResult =>
                    {
                        lock (interimResultsLock)
                            passwordCheckScenario.InterimResults.Add(umbrellaCallbackResult);
                    });

                    var done = await CloudConnectionScenario.DoSingleTaskAsync(n,
                        cloudConnectionDeviceList,
                        passwordCheckScenario,
                        config,
                        passwordCheckScenario.CancellationTokenSource.Token);
                    result.AddRange(done);

                    return result;
                }));
            }

            // WhenAll rethrows if any group's task fails; once it returns, awaiting each task
            // below just reads its finished result.
            await Task.WhenAll(passwordTasks.ToArray());

            var passwordResults = new List<UmbrellaCallbackResult>();

            foreach (var task in passwordTasks)
            {
                // Union also drops entries that compare equal under the result type's default
                // equality.
                passwordResults = passwordResults.Union(await task).ToList();
            }

            // Only non-Success results are sent and recorded; a recorded result ends the device's
            // processing at the next UpdateTargetDevice, and the matching report, if there is one,
            // gets the converted status.
            passwordResults.Where(x => x.Result != CallbackResult.Success).ForEach(
                (result) =>
                {
                    callbackAction?.Invoke(result);
                    lock (_callbackResultListLock)
                    {
                        _callbackResultList.Add(result);
                    }

                    var tmpLSReport = _lsReports.FirstOrDefault(x => x.DeviceId == result.MachineId);
                    if (tmpLSReport != null)
                    {
                        tmpLSReport.Status = LsFunctionReport.ConvertCallbackResultToLsFunctionReportConst(result.Result);
                    }
                });

            Logger.Debug(LogCategory.ApplicationLog, "Password check task ended.");
        }
        /// <summary>
        /// Runs the shared activation path and handles its failures the same way as the password
        /// check: non-Success results are sent, recorded and written into the matching report,
        /// while Success results are not recorded, so those devices go on to activation.
        /// </summary>
        private async Task LsRecoveryTask(
            Action<UmbrellaCallbackResult> callbackAction,
            DeviceActionScenarioData scenario,
            ConfigurationControl config,
            LightSolutionCommonData commonData)
        {
            Logger.Debug(LogCategory.ApplicationLog, "Recovery task started.");
            List<UmbrellaCallbackResult> recoveryResults = await LsActivateMainTask(scenario, config, commonData);

            // Send callback and call back out to return information
            recoveryResults.Where(x => x.Result != CallbackResult.Success)
                .ForEach(result =>
                {
                    callbackAction?.Invoke(result);
                    lock (_callbackResultListLock)
                    {
                        _callbackResultList.Add(result);
                    }

                    var tmpLSReport = _lsReports.FirstOrDefault(x => x.DeviceId == result.MachineId);
                    if (tmpLSReport != null)
                    {
                        tmpLSReport.Status = LsFunctionReport.ConvertCallbackResultToLsFunctionReportConst(result.Result);
                    }
                });
            Logger.Debug(LogCategory.ApplicationLog, "Recovery task ended.");
        }
        /// <summary>
        /// Unlike recovery, every activation result is sent and recorded, after the reports have
        /// been updated from the raw results.
        /// </summary>
        private async Task LsActivateTask(
            Action<UmbrellaCallbackResult> callbackAction,
            DeviceActionScenarioData scenario,
            ConfigurationControl config,
            LightSolutionCommonData commonData)
        {
            Logger.Debug(LogCategory.ApplicationLog, "Activate task started.");
            List<UmbrellaCallbackResult> activateResults = await LsActivateMainTask(scenario, config, commonData);

            // Update activation status
            _lsReports = LsFunctionReport.UpdateFunctionReportStatus(_lsReports, activateResults);

            // Send callback and call back out to return information
            activateResults.ForEach(result =>
            {
                var tmpReport = _lsReports.FirstOrDefault(x => x.DeviceId == result.MachineId);
                // A Success is downgraded to PartialSuccess when the device's report has any
                // function whose ActivateStatus is not "Complete"; for example one Complete and
                // one other status give PartialSuccess, while a report with no function entries
                // leaves Success.
                if (tmpReport != null && result.Result == CallbackResult.Success)
                {
                    if (tmpReport.FunctionReports.Select(funcRep => funcRep.ActivateStatus)
                        .Any(status => status != "Complete"))
                    {
                        result.Result = CallbackResult.PartialSuccess;
                    }
                }

                callbackAction?.Invoke(result);
                lock (_callbackResultListLock)
                {
                    _callbackResultList.Add(result);
                }
            });
            Logger.Debug(LogCategory.ApplicationLog, "Activate task ended.");
        }
        /// <summary>
        /// Activates the remaining targets in up to three parallel groups, using the command ids
        /// held in _targetDevsUsedByLsServer, and returns the combined results without recording
        /// them; each caller decides which of them to keep.
        /// </summary>
        private async Task<List<UmbrellaCallbackResult>> LsActivateMainTask(
            DeviceActionScenarioData scenario,
            ConfigurationControl config,
            LightSolutionCommonData commonData)
        {
            var interimResultsLock = new object();
            List<UmbrellaCallbackResult> result = new List<UmbrellaCallbackResult>();
            var activateTasks = new List<Task<List<UmbrellaCallbackResult>>>();
            var targetLsDevDic = new Dictionary<string, LsDevice>();
            // Lookup by DeviceId for UpdateTargetDeviceDataWithLsDevice; a duplicate DeviceId
            // makes Dictionary.Add throw.
            _targetDevsUsedByLsServer.ForEach(x => targetLsDevDic.Add(x.DeviceId, x));

            // Unlike the password check, these groups are not limited to LAN; each group keeps
            // only devices with command ids, which are copied onto their DeviceData.
            var localDeviceList = _targetDevs
                .Where(x => DeviceDataHelper.IsLocalDevice(x)).ToList();
            localDeviceList = UpdateTargetDeviceDataWithLsDevice(localDeviceList, targetLsDevDic);

            var edgeClientDeviceList = _targetDevs
                .Where(x => DeviceDataHelper.IsClientDevice(x)).ToList();
            edgeClientDeviceList = UpdateTargetDeviceDataWithLsDevice(edgeClientDeviceList, targetLsDevDic);

            var cloudConnectionDeviceList = _targetDevs
                .Where(x => DeviceDataHelper.IsCloudConnectionDevice(x)).ToList();

            cloudConnectionDeviceList =
                UpdateTargetDeviceDataWithLsDevice(cloudConnectionDeviceList, targetLsDevDic);

            if (localDeviceList.Any())
            {
                List<UmbrellaCallbackResult> localCallback = new List<UmbrellaCallbackResult>();
                // Local devices are activated directly; the local callback list is discarded and
                // the per-machine resultList is what this task returns.
                activateTasks.Add(Task.Run(() => ActivateWithCommandIdList(config, localDeviceList, localCallback)));
            }

            if (edgeClientDeviceList.Any())
            {
                // The scenario passed in goes through DeepCopyUtil before AddLsInfoToScenario adds
                // the LS data for the edge-client devices.
                DeviceActionScenarioData clientScenario =
                    AzureScenarioUtil.AddLsInfoToScenario(
                        (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario), edgeClientDeviceList,
                        commonData);
                activateTasks.Add(Task.Run(async () =>
                {
                    var tmpCallback = await CloudConnectionScenario.DoSingleTaskAsync(
                        null,
                        edgeClientDeviceList,
                        clientScenario,
                        config,
                        clientScenario.CancellationTokenSource.Token);
                    return tmpCallback;
                }));
            }

            if (cloudConnectionDeviceList.Any())
            {
                // Cloud-connection devices get their own copy with the LS URL query added from
                // commonData, and report interim results into that copy's InterimResults.
                DeviceActionScenarioData cloudConnectionScenario =
                    AzureScenarioUtil.AddLsUrlQueryToScenario(
                        (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario), commonData);

                activateTasks.Add(Task.Run(async () =>
                {
                    List<UmbrellaCallbackResult> cResult = new List<UmbrellaCallbackResult>();

                    var n = new Action<UmbrellaCallbackResult>(umbrellaCallbackResult =>
                    {
                        lock (interimResultsLock)
                            cloudConnectionScenario.InterimResults.Add(umbrellaCallbackResult);
                    });

                    var done = await CloudConnectionScenario.DoSingleTaskAsync(n,
                        cloudConnectionDeviceList,
                        cloudConnectionScenario,
                        config,
                        cloudConnectionScenario.CancellationTokenSource.Token);
                    cResult.AddRange(done);

                    return cResult;
                }));
            }

            // WhenAll rethrows if any group's task fails; after it, the loop only collects the
            // finished results and merges them with Union.
            await Task.WhenAll(activateTasks.ToArray());

            foreach (var task in activateTasks)
            {
                result = result.Union(await task).ToList();
            }

            return result;
        }

        /// <summary>
        /// Update the status of _targetDevice
        /// Device processed in the middle is excluded from target of processing.
        /// </summary>
        /// <returns>True if target Device exists.</returns>
        private bool UpdateTargetDevice()
        {
            // Ids are snapshotted under the lock and any result value counts. Example: targets A,
            // B, C and results for B and D leave A and C, and the method returns true; with
            // results for all three it returns false.
            List<string> machineIds;
            lock (_callbackResultListLock)
            {
                machineIds = _callbackResultList.Select(y => y.MachineId).ToList();
            }

            _targetDevs = _targetDevs.Where(x => !machineIds.Contains(x.MachineId)).ToList();
            return _targetDevs.Any();
        }

        /// <summary>
        /// Update the status of _targetDevicesUsedByLsServer.
        /// Device processed in the middle is excluded from target of processing.
        /// </summary>
        /// <returns>True if target Device exists.</returns>
        private bool UpdateTargetLsDevice()
        {
            // Filters the server-side list by DeviceId, then the DeviceData list by MachineId; the
            // returned flag comes only from UpdateTargetDevice, so it stays true while any
            // DeviceData target remains, even if no LsDevice does.
            List<string> machineIds;
            lock (_callbackResultListLock)
            {
                machineIds = _callbackResultList.Select(y => y.MachineId).ToList();
            }

            _targetDevsUsedByLsServer = _targetDevsUsedByLsServer.Where(x => !machineIds.Contains(x.DeviceId)).ToList();
            return UpdateTargetDevice();
        }
    }
}
