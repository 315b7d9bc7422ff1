/*
 * Runs a device master settings job over a list of devices in two variants: one that works with
 * the devices locally and one that goes through cloud connection scenarios. Both variants first
 * set aside devices whose SchemaVersion is not positive and report them as Ignored. They can then
 * update firmware, and they pass each device whose firmware outcome allows it on to a settings
 * recovery step that applies the profile's settings file. Progress results are added to shared
 * interim result lists under a lock and written to the named pipe as they arrive. The final list
 * merges the ignored results, the firmware results of devices that have no recovery result, and
 * the recovery results; a device whose firmware update succeeded and whose settings were unchanged
 * is reported as DeviceSettingsSuccess.
 */
using Newtonsoft.Json;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Deploy;
using Umbrella.PF.BusinessLogic.Azure;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.BusinessLogic.LoadFirmware;
using Umbrella.PF.Control.Deploy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.BackgroundService.DeviceActionScenario.AutoProvisioning
{
    /// <summary>
    /// Has no fields, so each call builds its own lists and lock objects and calls share nothing
    /// through the instance.
    /// </summary>
    public class DeviceMasterSettingsScenario
    {
        /// <summary>
        /// Scheduled(Local)
        /// </summary>
        public async Task<List<UmbrellaCallbackResult>> DeviceMasterSettingsAsync(
            List<DeviceData> deviceDataList,
            DeviceMasterSettingsProfile profile,
            string dbPath,
            List<UmbrellaCallbackResult> interimResultList,
            IWebProxy proxy,
            Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config,
            CancellationToken cancelToken,
            NamedPipeServerManager pipe,
            long? scenarioId,
            bool bUseNodeName = true,
            int connectionMax = 1000,
            bool isScheduled = true)
        {
            // The profile values are read once here; bloadFirmware alone decides whether the
            // firmware phase runs or every supported device goes straight to recovery.
            bool bloadFirmware = profile.UpdateToLatestFirmware;
            string masterSettingFilePath = profile.SettingsFile.SettingFile;
            string devicePassword = profile.DevicePassword;
            string edpkPassword = profile.SettingsFile.EdpkPassword;

            List<UmbrellaCallbackResult> loadFirmwareResults = [];

            // Recovery callbacks add to interimResultList under this lock. Because the lock is
            // local, it does not coordinate with the separate lock objects in
            // ExtractSupportedDevice and LoadFirmwareProcessForLocal, which also add to the same
            // list.
            var interimResultListLock = new object();

            // The trigger text is only for the log: isScheduled true gives "Schedule" and false
            // gives "Instant".
            Logger.Debug(LogCategory.AutoProvisioning, "Start device master settings(local) (Profile Name = " + profile.Name + ", Trigger = " + (isScheduled ? "Schedule" : "Instant") + ")");
            {
                // Ignored results for unsupported devices are already in the interim list and on
                // the pipe once this returns; they come back in unJsonDeviceResults only so they
                // can head the final list.
                var (loadFirmwareDeviceList, unJsonDeviceResults) = ExtractSupportedDevice(deviceDataList, interimResultList, pipe, scenarioId, true);

                (loadFirmwareResults, var recoveryDeviceList) = await LoadFirmwareProcessForLocal(
                    bloadFirmware, loadFirmwareDeviceList, dbPath, interimResultList, proxy,
                    config, cancelToken, pipe, scenarioId, devicePassword, bUseNodeName, connectionMax);

                // recoveryDeviceList is the whole supported list when firmware updating is off.
                // Otherwise it holds only the devices whose firmware result was Succeeded,
                // NoNewFirmwareIsAvailable or Ignored.
                Logger.Debug(LogCategory.AutoProvisioning, "Start recovery device settings in device master settings(local)");

                // This method makes no existence, permission or size check before the file goes to
                // RecoveryAsync, unlike the cloud variant, which calls CheckSettingFilesExist
                // first.
                FileInfo settingFile = new FileInfo(masterSettingFilePath);
                
                Logger.Debug(LogCategory.AutoProvisioning, $"Settings file: {masterSettingFilePath}");

                // Device-specific settings are loaded from the application's configured path and
                // handed to RecoveryAsync together with the settings file.
                var deviceSpecificSettings = new Umbrella.PF.BusinessLogic.Deploy.Deploy.DeviceSpecificSettings(AppInfo.DeviceSpecificSettingsFilePath);

                // RecoveryAsync reports each device through the callback while it runs and also
                // returns the full result list that is counted and merged below.
                var recoveryResults = await new PF.BusinessLogic.Deploy.Deploy().RecoveryAsync(
                        callbackResult => {
                            // Each result is rewritten through ModifyResult before it is
                            // published, so interim results and pipe messages already show
                            // DeviceSettingsSuccess for a device whose firmware was updated and
                            // whose settings were unchanged. loadFirmwareResults is fully assigned
                            // before RecoveryAsync starts, so every lookup sees all firmware
                            // results.
                            callbackResult = ModifyResult(loadFirmwareResults, callbackResult);

                            lock (interimResultListLock) { interimResultList.Add(callbackResult); }

                            // With no pipe, nothing is written to it; the interim list is still
                            // updated.
                            pipe?.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, callbackResult).ToJson());
                        }, recoveryDeviceList, devicePassword, settingFile, config, cancelToken, bUseNodeName, edpkPassword, deviceSpecificSettings).ConfigureAwait(false);

                // These counts use the raw recovery results, before the firmware-based rewrite, so
                // a device that ends up reported as modified after a firmware update is still
                // logged under NoChange.
                var noChangeCount = recoveryResults.Count(item => item.Result == CallbackResult.DeviceSettingsAreTheSame/* No Change(local) */);
                var successCount = recoveryResults.Count(item => item.Result == CallbackResult.DeviceSettingsSuccess /* Modified(local) */);
                var failedCount = recoveryResults.Count(item => item.Result == CallbackResult.DeviceSettingsFailed /* FailToModify(local) */);
                var cancelCount = recoveryResults.Count(item => item.Result == CallbackResult.Canceled /* Canceled */);
                // Error is whatever is left over. For example, 10 results with 3 NoChange, 4
                // Modified, 1 FailToModify and 1 Canceled give an Error count of 1.
                var errorCount = recoveryResults.Count() - noChangeCount - successCount - failedCount - cancelCount;

                Logger.Debug(LogCategory.AutoProvisioning, string.Format("Recovery device settings (local) - Result Total: {0}, NoChange: {1}, Modified: {2}, FailToModify: {3}, Error: {4}, Canceled: {5}",
                    recoveryResults.Count(), noChangeCount, successCount, failedCount, errorCount, cancelCount));

                Logger.Debug(LogCategory.AutoProvisioning, "End recovery device settings in device master settings(local)");

                Logger.Debug(LogCategory.AutoProvisioning, "End device master settings(local) (Profile Name = " + profile.Name + ", Trigger = " + (isScheduled ? "Schedule" : "Instant") + ")");

                // Result List: unJsonDeviceResults + loadFirmwareResults(Extract deviceInfoResults) + recoveryResults
                return unJsonDeviceResults
                    .Concat(loadFirmwareResults.Where(x => !recoveryResults.Any(y => y.MachineId == x.MachineId)))
                    .Concat(recoveryResults.Select(recoveryResult =>
                    {
                        // Firmware results stay in the output only for devices with no recovery
                        // result, such as devices filtered out after a failed update, so a
                        // recovered device is not listed twice. SingleOrDefault throws if two
                        // firmware results share a MachineId, and it returns null when firmware
                        // updating was off because the list is then empty.
                        var loadFirmResult = loadFirmwareResults.SingleOrDefault(x => x.MachineId == recoveryResult.MachineId);
                        var result = recoveryResult.Result;
                        // Example: firmware Succeeded and recovery DeviceSettingsAreTheSame give
                        // DeviceSettingsSuccess. Firmware NoNewFirmwareIsAvailable with the same
                        // recovery result keeps DeviceSettingsAreTheSame.
                        if (loadFirmResult != null && loadFirmResult.Result == CallbackResult.Succeeded && recoveryResult.Result == CallbackResult.DeviceSettingsAreTheSame)
                        {
                            result = CallbackResult.DeviceSettingsSuccess;
                        }
                        return new UmbrellaCallbackResult { MachineId = recoveryResult.MachineId, Result = result, };
                    })).ToList();
            }
        }

        /// <summary>
        /// Scheduled(Cloud Connection)
        /// </summary>
        public async Task<List<UmbrellaCallbackResult>> DeviceMasterSettingsAsyncForCloudConnection(
            List<DeviceData> deviceDataList,
            DeviceMasterSettingsProfile profile,
            List<UmbrellaCallbackResult> interimResultList,
            Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config,
            CancellationToken cancelToken,
            NamedPipeServerManager pipe,
            long? scenarioId,
            bool isScheduled = true)
        {
            bool bloadFirmware = profile.UpdateToLatestFirmware;
            string devicePassword = profile.DevicePassword;

            Logger.Debug(LogCategory.AutoProvisioning, "Start device master settings(cloud connection) (Profile Name = " + profile.Name + ", Trigger = " + (isScheduled ? "Schedule" : "Instant") + ")");
            {
                // Passing false changes only the adapter word in the count log to "cloud".
                var (loadFirmwareDeviceList, unJsonDeviceResults) = ExtractSupportedDevice(deviceDataList, interimResultList, pipe, scenarioId, false);
                // With no supported device, the job ends before any scenario is built, and only
                // the Ignored results are returned.
                if (!loadFirmwareDeviceList.Any())
                {
                    Logger.Debug(LogCategory.AutoProvisioning, "End device master settings(cloud connection): Supported Devices are not detected.");
                    return unJsonDeviceResults;
                }

                // All three scenarios target the supported device IDs and carry the profile's
                // device password. The firmware scenario is used next; the retrieve and deploy
                // scenarios are used only if recovery proceeds.
                var (firmUpdateScenario, retrieveScenario, deployScenario) = CreateDeviceActionScenarios(profile, loadFirmwareDeviceList);

                var(loadFirmwareResults, recoveryDeviceList) = await LoadFirmwareProcessForCloudConnectionAsync(
                    bloadFirmware, loadFirmwareDeviceList, config, pipe, firmUpdateScenario, cancelToken);

                // With firmware updating off, recoveryDeviceList equals the non-empty supported
                // list, so this branch is reached only after a firmware phase in which no device
                // got a Succeeded, NoNewFirmwareIsAvailable or Ignored result.
                if (!recoveryDeviceList.Any())
                {
                    Logger.Error(LogCategory.AutoProvisioning, "Error in LoadFirmware:Some devices failed to update firmware.");
                    return unJsonDeviceResults.Concat(loadFirmwareResults).ToList();
                }

                // Returns an empty list when the settings file passes every check; otherwise it
                // returns one result per recovery device, all with the same error code.
                var fileErrorResults = CheckSettingFilesExist(recoveryDeviceList, deployScenario);

                // When a file check fails, those error results take the place of recovery results,
                // and no retrieve or deploy runs. PostProcessing still merges and logs them as
                // errors.
                var recoveryResults = fileErrorResults.Any() ? fileErrorResults : 
                    await RecoveryProcessForCloudConnectionAsync(recoveryDeviceList, config, pipe, retrieveScenario, deployScenario, cancelToken);

                return PostProcessing(loadFirmwareResults, unJsonDeviceResults, recoveryResults, profile.Name, isScheduled);
            }
        }


        /// <summary>
        /// Returns the firmware results together with the devices to pass on to recovery. When
        /// bLoadFirmware is false, the result list is empty and the device list is the input list
        /// unchanged.
        /// </summary>
        private static async Task<(List<UmbrellaCallbackResult>, List<DeviceData>)> LoadFirmwareProcessForLocal(bool bLoadFirmware, List<DeviceData> loadFirmwareDeviceList, string dbPath, 
            List<UmbrellaCallbackResult> interimResultList, IWebProxy proxy, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, 
            CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, string devicePassword, 
            bool bUseNodeName = true, int connectionMax = 1000)
        {
            var interimResultListLock = new object();
            List<UmbrellaCallbackResult> loadFirmwareResults = [];
            // This starts as the whole input list, so with firmware updating off every supported
            // device goes on to recovery.
            var searchDeviceList = loadFirmwareDeviceList;
            

            Logger.Debug(LogCategory.AutoProvisioning, "Update to the latest firmware version: " + (bLoadFirmware ? "On" : "Off"));
            if (bLoadFirmware)
            {
                Logger.Debug(LogCategory.AutoProvisioning, "Start Load Firmware in device master settings(local)");

                loadFirmwareResults = await new Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware().DoFirmwareUpdate(
                        callbackResult => {
                            // Results that allow recovery are not published here; those devices
                            // are published later by the recovery step. At this stage only other
                            // outcomes, such as failures and cancellations, reach the interim list
                            // and the pipe.
                            if (ShouldRunRecovery(callbackResult.Result)) return;

                            lock (interimResultListLock) { interimResultList.Add(callbackResult); }
                            pipe?.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, callbackResult).ToJson());
                        }, loadFirmwareDeviceList, devicePassword, proxy, config.SectionSnmp.ConvertToSnmpConfig(), cancelToken, bUseNodeName, connectionMax).ConfigureAwait(false);

                // The stored firmware update info for these devices at dbPath is refreshed after
                // the update. It is awaited before the counts are logged.
                await Umbrella.BackgroundService.DeviceActionScenario.LoadFirmware.LoadFirmwareScenario.UpdateFirmwareUpdateInfoOnDeviceDataAsync(
                        loadFirmwareDeviceList, dbPath, config, bUseNodeName, connectionMax).ConfigureAwait(false);

                var cancelCount = loadFirmwareResults.Count(item => item.Result == CallbackResult.Canceled/* Canceled */);
                var upToDateCount = loadFirmwareResults.Count(item => item.Result == CallbackResult.NoNewFirmwareIsAvailable /* Update Not Exist */);
                var successCount = loadFirmwareResults.Count(item => item.Result == CallbackResult.Succeeded /* Update Success */);
                // Ignored is not one of the counted outcomes, so Ignored results fall into the
                // Error count here even though ShouldRunRecovery still sends those devices on to
                // recovery.
                var errorCount = loadFirmwareResults.Count - successCount - upToDateCount - cancelCount;

                Logger.Debug(LogCategory.AutoProvisioning, "End Load Firmware in device master settings(local)");
                Logger.Debug(LogCategory.AutoProvisioning, string.Format("Load Firmware(local) - Result Total: {0}, Update Success: {1}, Update Not Exist: {2}, Canceled: {3}, Error: {4}",
                    loadFirmwareResults.Count, successCount, upToDateCount, cancelCount, errorCount));

                // Keeps a device only if it has at least one firmware result that allows recovery;
                // a device with no firmware result at all is dropped. Example: A Succeeded, B
                // NoNewFirmwareIsAvailable and C Canceled leave A and B.
                searchDeviceList = loadFirmwareDeviceList.Where(device => loadFirmwareResults.Any(x => device.MachineId == x.MachineId && ShouldRunRecovery(x.Result))).ToList();
            }
            return (loadFirmwareResults, searchDeviceList);
        }

        /// <summary>
        /// These three outcomes decide both which firmware callbacks are held back from publishing
        /// and which devices go on to recovery.
        /// </summary>
        private static bool ShouldRunRecovery(CallbackResult result) => result is CallbackResult.Succeeded or CallbackResult.NoNewFirmwareIsAvailable or CallbackResult.Ignored;

        /// <summary>
        /// Applies the same rule as the merge at the end of each variant. The returned object is
        /// built with only MachineId and Result set.
        /// </summary>
        private static UmbrellaCallbackResult ModifyResult(List<UmbrellaCallbackResult> loadFirmwareResults, UmbrellaCallbackResult recoveryResult)
        {
            // Throws if more than one firmware result has the recovery result's MachineId. Returns
            // null when that device had no firmware result, and the recovery result then passes
            // through unchanged.
            var loadFirmResult = loadFirmwareResults.SingleOrDefault(x => x.MachineId == recoveryResult.MachineId);
            var result = recoveryResult.Result;
            if (loadFirmResult != null && loadFirmResult.Result == CallbackResult.Succeeded && recoveryResult.Result == CallbackResult.DeviceSettingsAreTheSame)
            {
                result = CallbackResult.DeviceSettingsSuccess;
            }
            return new UmbrellaCallbackResult { MachineId = recoveryResult.MachineId, Result = result, };
        }

        /// <summary>
        /// Load Firmware(Cloud Connection)
        /// </summary>
        public async Task<(List<UmbrellaCallbackResult>, List<DeviceData>)> LoadFirmwareProcessForCloudConnectionAsync(bool bLoadFirmware, List<DeviceData> loadFirmwareDeviceList, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, NamedPipeServerManager pipe, Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData firmUpdateScenario,
             CancellationToken cancelToken)
        {
            // Guards firmUpdateScenario.InterimResults for callbacks made during this call only.
            var interimResultsLock = new object();
            List<UmbrellaCallbackResult> loadFirmwareResults = [];
            var searchDeviceList = loadFirmwareDeviceList;

            Logger.Debug(LogCategory.AutoProvisioning, "Update to the latest firmware version: " + (bLoadFirmware ? "On" : "Off"));
            if (bLoadFirmware)
            {
                Logger.Debug(LogCategory.AutoProvisioning, "Start Load Firmware in device master settings(cloud connection)");

                // Refreshes each device's firmware update info before the devices are split. When
                // isUpdated is true, the refreshed list replaces the input, so both the flag check
                // below and the returned device list use the new data.
                var (isUpdated, updateDeviceList) = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(loadFirmwareDeviceList,
                    config, config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename, config.SectionPreferences.ConnectionMax).ConfigureAwait(false);
                if (isUpdated)
                {
                    loadFirmwareDeviceList = updateDeviceList;
                }

                // A null NewFirmwareIsAvailableFlag counts as false through GetValueOrDefault, so
                // that device is treated as already up to date.
                var firmUpdateDeviceList = loadFirmwareDeviceList.Where(device => device.NewFirmwareIsAvailableFlag.GetValueOrDefault()).ToList();
                // Except uses DeviceData's default equality. This split works because both lists
                // hold the same objects taken from loadFirmwareDeviceList.
                var needNotFirmUpdateDeviceList = loadFirmwareDeviceList.Except(firmUpdateDeviceList).ToList();

                // Only devices that have new firmware run the firmware scenario. Unlike the local
                // variant, every callback is published, including Succeeded ones.
                var firmUpdateResults = await CloudConnectionScenario.DoSingleTaskAsync(callbackResult =>
                {
                    // If firmUpdateScenario is null, nothing is added to its interim results, but
                    // the message is still written to the pipe with a null scenario ID.
                    lock (interimResultsLock) { firmUpdateScenario?.InterimResults.Add(callbackResult); }
                    pipe?.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(firmUpdateScenario?.DeviceActionScenarioId, callbackResult).ToJson());
                }, firmUpdateDeviceList, firmUpdateScenario, config, cancelToken).ConfigureAwait(false);

                // Devices that did not need an update get a NoNewFirmwareIsAvailable result here.
                // These results are never published, but they let the devices pass
                // ShouldRunRecovery below.
                loadFirmwareResults = needNotFirmUpdateDeviceList.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.NoNewFirmwareIsAvailable,
                }).ToList();
                loadFirmwareResults.AddRange(firmUpdateResults);

                var cancelCount = loadFirmwareResults.Count(item => item.Result == CallbackResult.Canceled/* Canceled */);
                var upToDateCount = loadFirmwareResults.Count(item => item.Result == CallbackResult.NoNewFirmwareIsAvailable /* Update Not Exist */);
                var successCount = loadFirmwareResults.Count(item => item.Result == CallbackResult.Succeeded /* Update Success */);
                var errorCount = loadFirmwareResults.Count - successCount - upToDateCount - cancelCount;

                Logger.Debug(LogCategory.AutoProvisioning, "End Load Firmware in device master settings(cloud connection)");
                Logger.Debug(LogCategory.AutoProvisioning, string.Format("Load Firmware(cloud connection) - Result Total: {0}, Update Success: {1}, Update Not Exist: {2}, Canceled: {3}, Error: {4}",
                    loadFirmwareResults.Count, successCount, upToDateCount, cancelCount, errorCount));

                // Filters the refreshed list, not the original one, keeping the devices whose
                // result allows recovery, in the same way as the local variant.
                searchDeviceList = loadFirmwareDeviceList.Where(device => loadFirmwareResults.Any(x => device.MachineId == x.MachineId && ShouldRunRecovery(x.Result))).ToList();
            }
            return (loadFirmwareResults, searchDeviceList);
        }

        /// <summary>
        /// Recovery(Cloud Connection)
        /// </summary>
        public async Task<List<UmbrellaCallbackResult>> RecoveryProcessForCloudConnectionAsync(List<DeviceData> recoveryDeviceList, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, NamedPipeServerManager pipe,
            Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData retrieveScenario, Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData deployScenario, 
            CancellationToken cancelToken)
        {
            // retrieveScenario and deployScenario are used without null checks, so both must be
            // non-null.
            var interimResultsLock = new object();

            // First pulls the current settings from every recovery device.
            // ExtractNeedRecoveryDevice later reads the retrieved data from retrieveScenario's
            // ActionParameter, keyed by MachineId.
            var retrieveResults = await CloudConnectionScenario.DoSingleTaskAsync(umbrellaCallbackResult =>
            {
                lock (interimResultsLock) { retrieveScenario.InterimResults.Add(umbrellaCallbackResult); }
                pipe?.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(retrieveScenario.DeviceActionScenarioId, umbrellaCallbackResult).ToJson());

            }, recoveryDeviceList, retrieveScenario, config, cancelToken);

            List<UmbrellaCallbackResult> recoveryResults = [];
            var retrieveSuccessDeviceList = new List<DeviceData>();
            foreach (var result in retrieveResults)
            {
                // Single throws unless exactly one recovery device has the result's MachineId.
                var device = recoveryDeviceList.Single(dev => dev.MachineId == result.MachineId);

                // A failed retrieval keeps its original result code and becomes that device's
                // recovery result; the device is not compared or deployed.
                if (result.Result == CallbackResult.Succeeded)
                {
                    retrieveSuccessDeviceList.Add(device);
                }
                else
                {
                    Logger.Error(LogCategory.DeviceActionScenario, $"Failed to retrieve file (ModelName:{device.ModelName} Serial Number:{device.Serial})");
                    recoveryResults.Add(result);
                }
            }
            // When no retrieval succeeded, only the failure results are returned.
            if (!retrieveSuccessDeviceList.Any())
            {
                Logger.Error(LogCategory.DeviceActionScenario, "Failed to retrieve file.");
                return recoveryResults;
            }

            // Returns only the devices whose settings differ from the file, an empty list when all
            // match, or null when the file cannot be used.
            var needDeployDeviceList = ExtractNeedRecoveryDevice(retrieveSuccessDeviceList, deployScenario, retrieveScenario);
            // A null list means the settings file could not be read or compared, so every
            // successfully retrieved device is given InvalidSettingFile, added after any retrieval
            // failures.
            if (needDeployDeviceList is null)
            {
                //Invalid Setting File
                recoveryResults.AddRange(retrieveSuccessDeviceList.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.InvalidSettingFile,
                }).ToList());
                return recoveryResults;
            }

            // Only devices whose settings differ receive the settings file.
            var deployResults = await CloudConnectionScenario.DoSingleTaskAsync(umbrellaCallbackResult =>
            {
                lock (interimResultsLock) { deployScenario.InterimResults.Add(umbrellaCallbackResult); }
                pipe?.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(deployScenario.DeviceActionScenarioId, umbrellaCallbackResult).ToJson());

            }, needDeployDeviceList, deployScenario, config, cancelToken);

            foreach (var device in needDeployDeviceList)
            {
                // Single requires exactly one deploy result per deployed device. Succeeded becomes
                // DeviceSettingsSuccess, and any other code passes through unchanged.
                var result = deployResults.Single(res => res.MachineId == device.MachineId).Result;
                recoveryResults.Add(new ()
                {
                    MachineId = device.MachineId,
                    Result = result == CallbackResult.Succeeded ? CallbackResult.DeviceSettingsSuccess : result,
                });
            }

            // Devices that were retrieved but needed no deploy are reported as
            // DeviceSettingsAreTheSame. Example: A and C retrieved and B failed, with only A
            // differing, gives B's failure code, A's deploy outcome and C as unchanged.
            var unsupportedDeviceList = retrieveSuccessDeviceList.Except(needDeployDeviceList).ToList();
            recoveryResults.AddRange(unsupportedDeviceList.Select(device => new UmbrellaCallbackResult()
            {
                MachineId = device.MachineId,
                Result = CallbackResult.DeviceSettingsAreTheSame,
            }));

            return recoveryResults;
        }

        /// <summary>
        /// Builds the firmware, retrieve and deploy scenario records used by the cloud variant.
        /// Each carries its parameters as serialized JSON, which later steps deserialize to read
        /// values back.
        /// </summary>
        private static (DeviceActionScenarioData firmUpdateScenario, DeviceActionScenarioData retrieveScenario, DeviceActionScenarioData deployScenario) CreateDeviceActionScenarios(DeviceMasterSettingsProfile profile, List<DeviceData> deviceDataList)
        {
            var devicePassword = profile.DevicePassword;
            var deviceIds = deviceDataList.Select(device => device.MachineId).ToList();

            // Asks the firmware scenario to check for updates automatically on each target device,
            // using the profile's device password.
            var actionParameterFirmUpdate = new ActionParameter()
            {
                DeviceId = deviceIds,
                InstantTask = new InstantTask()
                {
                    DeviceActionCommon = new DeviceActionCommon()
                    {
                        AutoCheckFirmwareUpdate = new AutoCheckFirmwareUpdate()
                        {
                            AutoCheck = true,
                        },
                    },
                    DevicePassword = devicePassword
                }
            };
            var firmUpdateScenario = new DeviceActionScenarioData()
            {
                ActionTypeMainId = DeviceActionScenarioData.ActionType.Maintenance,
                ActionTypeSubId = 1,
                ActionParameter = JsonUtil.Serialize(actionParameterFirmUpdate)
            };

            // Device-specific settings are excluded and no output file is written. The empty
            // RetrieveResults dictionary is where ExtractNeedRecoveryDevice later looks up each
            // device's retrieved data by MachineId.
            var actionParameterRetrieve = new ActionParameter()
            {
                DeviceId = deviceIds,
                InstantTask = new InstantTask()
                {
                    DeviceActionCommon = new DeviceActionCommon()
                    {
                        RetrieveDeviceSettingFile = new RetrieveDeviceSettingFile()
                        {
                            ExcludeDeviceSpecificSettings = true,
                            NeedOutputFile = false,
                            RetrieveResults = new Dictionary<string, byte[]>()
                        },
                    },
                    DevicePassword = devicePassword
                }
            };
            var retrieveScenario = new DeviceActionScenarioData
            {
                ActionTypeMainId = DeviceActionScenarioData.ActionType.DeploySettingsAndPrintDriver,
                ActionTypeSubId = 2,
                ActionParameter = JsonUtil.Serialize(actionParameterRetrieve),
            };

            // The deploy parameters carry the settings file path and edpk password.
            // CheckSettingFilesExist and ExtractNeedRecoveryDevice read both back by deserializing
            // this JSON.
            var actionParameterDeploy = new ActionParameter()
            {
                DeviceId = deviceIds,
                InstantTask = new InstantTask()
                {
                    DeviceActionCommon = new DeviceActionCommon()
                    {
                        ApplyDeviceSettingFile = new ApplyDeviceSettingFile()
                        {
                            SettingFile = profile.SettingsFile.SettingFile,
                            EdpkPassword = profile.SettingsFile.EdpkPassword,
                        },
                    },
                    DevicePassword = devicePassword
                }
            };
            var deployScenario = new DeviceActionScenarioData
            {
                ActionTypeMainId = DeviceActionScenarioData.ActionType.DeploySettingsAndPrintDriver,
                ActionTypeSubId = 1,
                ActionParameter = JsonUtil.Serialize(actionParameterDeploy),
            };

            return (firmUpdateScenario, retrieveScenario, deployScenario);
        }

        /// <summary>
        /// Sorts devices by SchemaVersion: a device with a value greater than zero is supported,
        /// and any other device gets an Ignored result. Example: versions 2, 0 and 1 give two
        /// supported devices and one Ignored result.
        /// </summary>
        private static (List<DeviceData>, List<UmbrellaCallbackResult>) ExtractSupportedDevice(List<DeviceData> deviceDataList, List<UmbrellaCallbackResult> interimResultList, NamedPipeServerManager pipe, long? scenarioId, bool isLocalDevice)
        {
            var supportedDeviceList = deviceDataList.Where(device => device.SchemaVersion > 0).ToList();

            // Except works here because supportedDeviceList holds the same DeviceData objects as
            // the input list.
            var UnsupportedDeviceResultList = deviceDataList.Except(supportedDeviceList).Select(x => new UmbrellaCallbackResult { MachineId = x.MachineId, Result = CallbackResult.Ignored }).ToList();
            var interimResultListLock = new object();
            // Ignored results are published to the interim list and the pipe at once, before any
            // firmware or recovery work starts.
            UnsupportedDeviceResultList.ForEach(callbackResult =>
            {
                lock (interimResultListLock) { interimResultList.Add(callbackResult); }
                pipe?.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, callbackResult).ToJson());
            });

            string adapter = isLocalDevice ? "local" : "cloud";
            Logger.Debug(LogCategory.AutoProvisioning, $"Total device count({adapter}): {deviceDataList.Count}, Supported device count: {supportedDeviceList.Count}, Unsupported device count: {UnsupportedDeviceResultList.Count}");

            return (supportedDeviceList, UnsupportedDeviceResultList);
        }

        /// <summary>
        /// Checks the settings file and the device-specific settings before any device is touched.
        /// Returns an empty list on success, otherwise one result per device with the same error
        /// code.
        /// </summary>
        private List<UmbrellaCallbackResult> CheckSettingFilesExist(List<DeviceData> recoveryDeviceList, DeviceActionScenarioData deployScenario)
        {
            // The path is read back from the deploy scenario's serialized parameters, not taken
            // from the profile directly.
            var actionParameterDeploy = JsonUtil.Deserialize<ActionParameter>(deployScenario.ActionParameter);
            var settingFilePath = actionParameterDeploy.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.SettingFile;
            var settingFile = new FileInfo(settingFilePath);

            Logger.Debug(LogCategory.AutoProvisioning, "Start recovery device settings in device master settings(cloud connection)");
            Logger.Debug(LogCategory.DeviceActionScenario, $"Settings file: {settingFilePath}");

            var fileState = FileUtil.CheckFileReadPermission(settingFile.FullName);
            switch (fileState)
            {
                // A missing file is logged and gives SpecifiedFileDoesNotExist for every device.
                case FileUtil.FileState.FileNotExist:
                    Logger.Error(LogCategory.DeviceActionScenario, $"Specified file does not exist. Path = {settingFile}");
                    return recoveryDeviceList.Select(device => new UmbrellaCallbackResult()
                    {
                        MachineId = device.MachineId,
                        Result = CallbackResult.SpecifiedFileDoesNotExist,
                    }).ToList();

                // Access denial gives SpecifiedFileCannotBeRead for every device and writes no log
                // entry.
                case FileUtil.FileState.AccessDeny:
                    return recoveryDeviceList.Select(device => new UmbrellaCallbackResult()
                    {
                        MachineId = device.MachineId,
                        Result = CallbackResult.SpecifiedFileCannotBeRead,
                    }).ToList();
            }
            // An empty file is treated as invalid. Any other state not handled above falls through
            // to the device-specific settings check.
            if (fileState == FileUtil.FileState.FileSize0)
            {
                return recoveryDeviceList.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.SpecifiedFileIsInvalid,
                }).ToList();
            }

            var deviceSpecificSettings = new Umbrella.PF.BusinessLogic.Deploy.Deploy.DeviceSpecificSettings(AppInfo.DeviceSpecificSettingsFilePath);
            // An Unknown type from the device-specific settings also stops recovery. Its log text
            // is recorded, and every device is reported as SpecifiedFileCannotBeRead.
            if (deviceSpecificSettings.GetRemoveType() == Umbrella.PF.BusinessLogic.Deploy.Deploy.DeviceSpecificSettings.Type.Unknown)
            {
                Logger.Error(LogCategory.DeviceActionScenario, deviceSpecificSettings.GetLogText());

                return recoveryDeviceList.Select(device => new UmbrellaCallbackResult()
                {
                    MachineId = device.MachineId,
                    Result = CallbackResult.SpecifiedFileCannotBeRead,
                }).ToList();
            }

            //ok
            return [];
        }


        /// <summary>
        /// Compares the settings file with each device's retrieved settings to choose which devices
        /// need a deploy. Returns null for an unsupported extension or for any exception raised
        /// while reading, extracting, parsing or comparing.
        /// </summary>
        private static List<DeviceData> ExtractNeedRecoveryDevice(List<DeviceData> retrieveSuccessDeviceList, DeviceActionScenarioData deployScenario, DeviceActionScenarioData retrieveScenario)
        {
            var actionParameterDeploy = JsonUtil.Deserialize<ActionParameter>(deployScenario.ActionParameter);
            var settingFilePath = actionParameterDeploy.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.SettingFile;

            try
            {
                SettingFileData settingFile;
                // The extension is lower-cased, so ".EDPK" and ".edpk" take the same branch.
                var ext = Path.GetExtension(settingFilePath).ToLower();
                if (ext == ".edpk")
                {
                    // An edpk package is opened with the profile's EdpkPassword. First throws if
                    // the package holds no .json entry, and the catch below turns that into null.
                    var settingFileDataList = FilePackager.ExtractDpkData(File.ReadAllBytes(settingFilePath), new FilePackager.EncryptInfo(FilePackager.Model.Other) { Password = actionParameterDeploy.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.EdpkPassword });
                    settingFile = settingFileDataList.First(d => d.Name.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase));
                }
                else if (ext == ".dpk")
                {
                    // A dpk package is opened without encryption info; as with edpk, its first
                    // .json entry is used.
                    var settingFileDataList = FilePackager.ExtractDpkData(File.ReadAllBytes(settingFilePath), null);
                    settingFile = settingFileDataList.First(d => d.Name.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase));
                }
                else if (ext == ".json")
                {
                    // A plain .json file is used directly as the settings data.
                    settingFile = new SettingFileData(new FileInfo(settingFilePath));
                }
                else
                {
                    Logger.Error(LogCategory.DeviceActionScenario, "Invalid Setting File extension: " + settingFilePath);
                    return null;
                }

                // The file's text is replaced with the output of Deploy.ModifyJsonString before
                // parsing, so the comparison uses that modified content.
                var removedJson = Umbrella.PF.BusinessLogic.Deploy.Deploy.ModifyJsonString(null, true, settingFile);
                settingFile.SetStringData(removedJson);
                var settingsDic = SettingUtils.ParseSettings(settingFile);

                // The variable is reused for the retrieve scenario's parameters, because that is
                // where each device's retrieved data lives.
                actionParameterDeploy = JsonUtil.Deserialize<ActionParameter>(retrieveScenario.ActionParameter);
                var needDeployDeviceList = new List<DeviceData>();
                foreach (var device in retrieveSuccessDeviceList)
                {
                    // A device's retrieved package is opened with the device password. A MachineId
                    // missing from RetrieveResults throws, which makes the whole method return
                    // null and marks every retrieved device as InvalidSettingFile.
                    var settingListFromDevice = FilePackager.ExtractDpkData(actionParameterDeploy.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.RetrieveResults[device.MachineId], new FilePackager.EncryptInfo(FilePackager.Model.Other) { Password = actionParameterDeploy.InstantTask.DevicePassword });
                    var settingFileFromDevice = settingListFromDevice.FirstOrDefault(d => d.Name.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase));
                    var settingsDicFromDevice = SettingUtils.ParseSettings(settingFileFromDevice);
                    var noVerifyPaths = SettingComparator.GetNoVerifyPaths(settingsDic);
                    List<SettingErrorInfo> imageMisMatchList = new List<SettingErrorInfo>();
                    // Uses the paths that are not verified, taken from the file's settings, and
                    // the PJL table loaded with default ConvertOptions.
                    var comparisonResult = SettingComparator.CompareSettings(settingsDic, settingsDicFromDevice, SettingPjlConvertHelper.LoadPjlTable(new Umbrella.PF.Control.Deploy.ConvertOptions()), ref imageMisMatchList, noVerifyPaths);

                    // Any difference means the device is deployed; identical devices are left for
                    // the DeviceSettingsAreTheSame result.
                    if (!comparisonResult.AreIdentical)
                    {
                        Logger.Debug(LogCategory.DeviceActionScenario, "unmatch setting device: Model Name = " + device.ModelName + ", Serial Number = " + device.Serial);
                        needDeployDeviceList.Add(device);
                    }
                }
                return needDeployDeviceList;
            }
            catch
            {
                // Any failure, not just a bad extension, ends the comparison for all devices at
                // once.
                Logger.Error(LogCategory.DeviceActionScenario, "Invalid Setting File Data: " + settingFilePath);
                return null;
            }
        }

        /// <summary>
        /// Logs recovery counts and merges the cloud results in the same way the local variant does
        /// inline.
        /// </summary>
        private static List<UmbrellaCallbackResult> PostProcessing(List<UmbrellaCallbackResult> loadFirmwareResults, List<UmbrellaCallbackResult> unJsonDeviceResults, List<UmbrellaCallbackResult> recoveryResults, string profileName, bool isScheduled)
        {
            var noChangeCount = recoveryResults.Count(item => item.Result == CallbackResult.DeviceSettingsAreTheSame/* No Change */);
            var successCount = recoveryResults.Count(item => item.Result == CallbackResult.DeviceSettingsSuccess /* Modified */);
            var failedCount = recoveryResults.Count(item => item.Result == CallbackResult.DeviceSettingsFailed /* FailToModify */);
            var cancelCount = recoveryResults.Count(item => item.Result == CallbackResult.Canceled /* Canceled */);
            // Error is the remainder. In this variant it also counts retrieve failures,
            // InvalidSettingFile results and file check errors.
            var errorCount = recoveryResults.Count() - noChangeCount - successCount - failedCount - cancelCount;

            Logger.Debug(LogCategory.AutoProvisioning, string.Format("Recovery device settings (Cloud Connection) - Result Total: {0}, NoChange: {1}, Modified: {2}, FailToModify: {3}, Error: {4}, Canceled: {5}",
                recoveryResults.Count(), noChangeCount, successCount, failedCount, errorCount, cancelCount));

            Logger.Debug(LogCategory.AutoProvisioning, "End recovery device settings in device master settings(cloud connection)");
            Logger.Debug(LogCategory.AutoProvisioning, "End device master settings(cloud connection) (Profile Name = " + profileName + ", Trigger = " + (isScheduled ? "Schedule" : "Instant") + ")");

            // Extract deviceInfoResults.
            return unJsonDeviceResults
                .Concat(loadFirmwareResults.Where(x => !recoveryResults.Any(y => y.MachineId == x.MachineId)))
                // Modify the return value of the recovery process.
                .Concat(recoveryResults.Select(recoveryResult =>
                {
                    // A firmware Succeeded result combined with DeviceSettingsAreTheSame becomes
                    // DeviceSettingsSuccess. SingleOrDefault throws if two firmware results share
                    // the MachineId.
                    var loadFirmResult = loadFirmwareResults.SingleOrDefault(x => x.MachineId == recoveryResult.MachineId);
                    var result = recoveryResult.Result;
                    if (loadFirmResult != null && loadFirmResult.Result == CallbackResult.Succeeded && recoveryResult.Result == CallbackResult.DeviceSettingsAreTheSame)
                    {
                        result = CallbackResult.DeviceSettingsSuccess;
                    }
                    return new UmbrellaCallbackResult { MachineId = recoveryResult.MachineId, Result = result, };
                })).ToList();
        }
    }
}
