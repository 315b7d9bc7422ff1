/*
 * Runs the service's background jobs: importing application data, running auto-configuration
 * profiles, refreshing firmware update info, database and Azure maintenance, sending usage and
 * task logs, polling an Azure table for new instant tasks, and handling the schedule and OAuth
 * refresh timers. Most jobs open short-lived managers on _dataBasePath, do their work, and report
 * results through TaskInit/TaskDeInit, NotifyUpdateConfig or _servers. Within these methods,
 * _scenarioList is cleared or reassigned only while _scenarioListLock is held, and CheckScenario
 * also runs under that lock. Import sets _importProcessing for its whole run and waits for running
 * tasks first, while Azure polling uses _isClientPollingBusy to skip overlapping runs.
 */
using System;
using Umbrella.Common.Util.OAuth;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;
using System.ServiceProcess;

using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Data.TaskLog;

using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;

using Umbrella.BackgroundService.AutoConfiguration;
using Umbrella.BackgroundService.OAuth;
using Umbrella.DataService.AutoProvisioningManager;
using Umbrella.DataService.BFirstManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.TaskLogManager;

using Umbrella.BackgroundService.DeviceActionScenario.ImportApplicationData;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using Umbrella.BackgroundService.DeviceActionScenario.Azure;
using Umbrella.BackgroundService.DeviceActionScenario.DbMaintenance;

// Model

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// Replaces the application data with an imported file, then migrates data and rebuilds the
        /// scenario list. _importProcessing stays true from the first line until the finally block,
        /// including every early return and exception.
        /// </summary>
        async Task DoImportApplicationDataAsync(DeviceActionScenarioData scenario)
        {
            _importProcessing = true;
            try
            {
                // wait for other processing has completed
                // ※ no processing should be included in this function.
                int c;
                // Polls for running tasks up to ImportWaitCount times, sleeping ImportWaitSpan
                // after each busy check. Only the first check passes true. For example, with
                // ImportWaitCount 3, a free state on the second check breaks with c = 1. Three
                // busy checks leave c = 3 and end the import.
                for (c = 0; c < ImportWaitCount; c++)
                {
                    if (!CheckIfExistProcessingTask(c == 0))
                    {
                        break;
                    }
                    Thread.Sleep(ImportWaitSpan);
                }
                // c can only equal ImportWaitCount when no break happened. The method returns
                // before TaskInit, so no task log is written for this attempt.
                if (c == ImportWaitCount)
                {
                    Logger.Error(LogCategory.Service, "ImportApplicationData:Can not stop previous tasks.");
                    return;
                }

                var taskLog = TaskInit(scenario);

                // Reads the import path through the nested action parameter. If the deserialized
                // object or any level of it is null, the exception goes to the catch below and
                // TaskDeInit is skipped.
                string filePath = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter).InstantTask.DeviceActionCommon.ImportApplicationData.ImportPath;

                var importApplicationDataSenario = new ImportApplicationDataScenario();

                var rslt = await importApplicationDataSenario.ImportApplicationDataAsync(filePath, scenario.CancellationTokenSource.Token);

                // The migrations and scenario reload run only on CallbackResult.Ok. TaskDeInit
                // below receives every result, including failures and cancellations.
                if (rslt == CallbackResult.Ok)
                {
                    // AutoProvisioning data migration (need to migrate data after import of 2.0)
                    (_, _, Common.Data.ConfigurationControl.ConfigurationControl config) = Common.ServiceSetting.ServiceSettingManager.GetSettingData(AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"));
                    AutoConfigurationHelper.ConvertDiscoveryAutomationDataToAutoConfigurationProfile(_dataBasePath, config);

                    // TaskLog data migration (need to migrate data only after 2.0)
                    using (var taskLogManager = new TaskLogManager(_dataBasePath))
                    {
                        taskLogManager.MigrateSomeDetailToTaskLogData();
                    }

                    // The imported database holds its own scenarios: the list is read from it afresh, so a
                    // scenario added later is not taken for one of the replaced list with the same id.
                    lock (_scenarioListLock)
                    {
                        _scenarioList.Clear();
                        // The rebuild happens inside the same lock as Clear, so other code that
                        // takes _scenarioListLock never sees the emptied list.
                        SetScheduleDataAndMore();
                    }
                }

                TaskDeInit(taskLog, scenario, rslt);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Service, string.Format("ImportApplicationData:exception occured:{0}", ex));
            }
            finally
            {
                _importProcessing = false;
            }
        }

        /// <summary>
        /// Runs auto-configuration in one of two modes. With a scenario, it runs the single profile
        /// named in its action parameter. With null, it runs every active profile whose trigger is
        /// Manual. Both paths store the result, refresh device data and finish the task log. If a
        /// configuration file was updated, both paths also reload scheduled-task and
        /// device-master-settings scenarios.
        /// </summary>
        async Task DoAutoConfigurationAsync(DeviceActionScenarioData scenario)
        {
            using (var autoConfigurationManager = new AutoConfigurationManager(_dataBasePath))
            {
                // The device list is read once. That same snapshot is passed to execution, device
                // refresh and TaskDeInit.
                var deviceDataList = new List<DeviceData>();
                using (var deviceManager = new DeviceManager(_dataBasePath))
                    deviceDataList = deviceManager.GetDeviceList();

                if (scenario != null)
                {
                    var arg = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                    var profileId = arg.InstantTask.DeviceActionCommon.AutoConfiguration.AutoConfigurationProfile;
                    var profile = _autoConfigurationProfileList.FirstOrDefault(x => x.ProfileId == profileId);
                    // Subtype Default runs only for an active profile, while ManualTask runs even
                    // when the profile is inactive. Any other subtype, or an unknown profile id,
                    // does nothing.
                    if (profile != null && ((scenario.ActionTypeSubId == (int)SubType.AutoConfiguration.Default && profile.Active) || scenario.ActionTypeSubId == (int)SubType.AutoConfiguration.ManualTask))
                    {
                        // Machines whose earlier results were already applied or ignored are
                        // collected before execution. Their callback results are then left out of
                        // the device-refresh notification.
                        var excludeUpdateDevList = profile.AutoConfigurationResultList.Where(x => x.AlreadyApplied || x.Ignore).Select(x => x.UmbrellaCallbackResult.MachineId).ToList();

                        var autoConfigurationExecution = new AutoConfigurationExecution(profile, _config, _dataBasePath);
                        var result = await autoConfigurationExecution.ExecuteAsync(deviceDataList, _servers);
                        autoConfigurationManager.AddAutoConfigurationProfile(new List<AutoConfigurationProfile> { result });
                        var umbrellaCallbackResult = result.AutoConfigurationResultList.Select(x => x.UmbrellaCallbackResult).ToList();
                        umbrellaCallbackResult = (from u in umbrellaCallbackResult
                                                  where !excludeUpdateDevList.Contains(u.MachineId)
                                                  select u).ToList();

                        using (var deviceManager = new DeviceManager(_dataBasePath))
                            await AutoConfigurationNotifyDeviceDataRefreshAsync(umbrellaCallbackResult, deviceDataList, deviceManager);

                        TaskDeInit(scenario, profile, deviceDataList);

                        // If any result completed a configuration-file update, the scheduled-task
                        // and device-master-settings scenarios are re-derived under the scenario
                        // lock.
                        if (profile.AutoConfigurationResultList.Any(x => x.CompletedDeviceActionScenario.Select(item => item.Item1).Contains(DeviceActionScenarioData.ActionType.AutoUpdateConfigurationFileScenario)))
                        {
                            lock (_scenarioListLock)
                            {
                                using (var deviceActionScenarioManager = new Umbrella.DataService.DeviceActionScenarioManager.DeviceActionScenarioManager(_dataBasePath))
                                    _scenarioList = UpdateScheduledTaskScenario(deviceActionScenarioManager, _scenarioList, _config);

                                _scenarioList = UpdateDeviceMasterSettingsScenario(_scenarioList, _deviceMasterSettingsProfileList);
                            }
                        }
                    }
                }
                else
                {
                    // Trigger-Manual profiles are run one after another, each awaited before the
                    // next one starts. Inactive ones are skipped at the top of the loop.
                    var profiles = _autoConfigurationProfileList.Where(x => x.Trigger == TriggerType.Manual);
                    foreach (var profile in profiles)
                    {
                        if (!profile.Active) continue;
                        var excludeUpdateDevList = profile.AutoConfigurationResultList.Where(x => x.AlreadyApplied || x.Ignore).Select(x => x.UmbrellaCallbackResult.MachineId).ToList();

                        // This path has no scenario to pass to TaskInit, so it builds its own log
                        // record. The start time is stamped before execution begins.
                        var taskLog = new TaskLogData
                        {
                            StartedTime = DateTimeOffset.Now,
                            ActionTypeMainId = DeviceActionScenarioData.ActionType.ExecuteAutoConfigAutomationInstantTask
                        };

                        var autoConfigurationExecution = new AutoConfigurationExecution(profile, _config, _dataBasePath);
                        var result = await autoConfigurationExecution.ExecuteAsync(deviceDataList, _servers);
                        autoConfigurationManager.AddAutoConfigurationProfile(new List<AutoConfigurationProfile> { result });

                        // Update UI device List after applying the configuration 
                        if (profile.AutoConfigurationResultList.Any(x => x.CompletedDeviceActionScenario.Select(item => item.Item1).Contains(DeviceActionScenarioData.ActionType.AutoUpdateDeviceSettingScenario)))
                            NotifyUpdateConfig(-1);

                        var umbrellaCallbackResult = result.AutoConfigurationResultList.Select(x => x.UmbrellaCallbackResult).ToList();
                        umbrellaCallbackResult = (from u in umbrellaCallbackResult
                                                  where !excludeUpdateDevList.Contains(u.MachineId)
                                                  select u).ToList();

                        using (var deviceManager = new DeviceManager(_dataBasePath))
                            await AutoConfigurationNotifyDeviceDataRefreshAsync(umbrellaCallbackResult, deviceDataList, deviceManager);

                        // This TaskDeInit overload takes the hand-built task log instead of a
                        // scenario.
                        TaskDeInit(profile, deviceDataList, taskLog);

                        if (profile.AutoConfigurationResultList.Any(x => x.CompletedDeviceActionScenario.Select(item => item.Item1).Contains(DeviceActionScenarioData.ActionType.AutoUpdateConfigurationFileScenario)))
                        {
                            lock (_scenarioListLock)
                            {
                                using (var deviceActionScenarioManager = new Umbrella.DataService.DeviceActionScenarioManager.DeviceActionScenarioManager(_dataBasePath))
                                    _scenarioList = UpdateScheduledTaskScenario(deviceActionScenarioManager, _scenarioList, _config);

                                _scenarioList = UpdateDeviceMasterSettingsScenario(_scenarioList, _deviceMasterSettingsProfileList);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes firmware-update info for all stored devices. It then tells connected clients,
        /// through _servers, that the firmware scenario finished. ConfigureAwait(false) lets the
        /// notification run on a thread-pool thread.
        /// </summary>
        async Task DoFirmwareUpdateCheck()
        {
            var deviceDataList = new List<DeviceData>();
            using (var deviceManager = new DeviceManager(_dataBasePath))
                deviceDataList = deviceManager.GetDeviceList();

            // Passes the node-name addressing flag and the connection limit from the
            // configuration, with the device list and database path.
            await DeviceActionScenario.LoadFirmware.LoadFirmwareScenario.UpdateFirmwareUpdateInfoOnDeviceDataAsync(deviceDataList, _dataBasePath, _config, _config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename, _config.SectionPreferences.ConnectionMax).ConfigureAwait(false);
            _servers.Write(Common.ApplicationCommunication.Command.UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, DeviceActionScenarioData.ActionType.ScenarioLoadFirmware, null).ToJson());
        }

        async Task DoDbMaintenance()
        {
            // Passes the configured DB maintenance section and the database path to the
            // print-volume and task-log maintenance scenario.
            await DbMaintenanceScenario.MaintenancePrintVolumeAndTaskLogAsync(_config.SectionDbMaintenance, _dataBasePath);
        }

        async Task DoAzureInstantTaskMaintenance()
        {
            // Delegates instant-task maintenance to the Azure scenario, using the current
            // configuration.
            await AzureMaintenanceScenario.MaintenanceInstantTaskAsync(_config);
        }

        async Task DoCyclicSendBFirstLog()
        {
            // Usage data is sent before task log data, and each call is
            // awaited in turn.
            await BFirstSendScenario.SendUsageApplicationDataToBFirstAsync(_dataBasePath);

            // CyclicSendBFirstLogSpan is passed along with the database path for the task-log
            // send.
            await BFirstSendScenario.SendTaskLogDataToBFirstAsync(_dataBasePath, CyclicSendBFirstLogSpan);
        }

        /// <summary>
        /// Fetches new instant tasks from the Azure table and stores them as scenarios. It also
        /// applies any changed client settings found in the table. The stored and in-memory lists
        /// are then merged, and the scenarios are checked.
        /// </summary>
        private async Task PollingAzureTable()
        {
            // This guard returns before the try block, so the finally below cannot clear a flag
            // that another run set.
            if (_isClientPollingBusy)
                return;

            try
            {
                _isClientPollingBusy = true;
                Logger.Debug(LogCategory.Service, "azure_polling Start");

                // Only the first profile with a client id is used. Polling stops if that profile
                // is inactive, if the connect mode is None, or if either URI is empty.
                var profile = _config.SectionAzureProfile.FirstOrDefault(p => !string.IsNullOrEmpty(p.ModeClientId));
                if (profile == null || !profile.Active
                    || _config.SectionAzureConnect.Mode == Common.Data.ConfigurationControl.ModeFilter.None)
                    return; 
                if (string.IsNullOrEmpty(profile.TableUri) || string.IsNullOrEmpty(profile.BlobUri))
                    return;

                var (isSasTokenExpired, isBralenixFound, tableEntity) = await AzureCommon.GetTableAzureSettingAsync(profile, _config.SectionProxy, "BraleNix");
                // Polling continues only when the first flag returned is true and the BraleNix
                // entry was found. Both early returns still reach the finally.
                if (!isSasTokenExpired)
                    return;
                if (!isBralenixFound)
                    return;

                // Note: This whole PollingAzureTable runs in a Task, so creating and destroying DbContext is not a problem.
                var bralenixSettingsInTableString = tableEntity.NotifyParameter;

                var bralenixSettingsInTable = JsonUtil.Deserialize<AzureSettings>(bralenixSettingsInTableString);
                // Settings change only when the table JSON deserializes and
                // UpdateSettingIfModified reports a change. The new intervals are then copied into
                // preferences, saved to the user setting file, and broadcast with
                // NotifyUpdateConfig.
                if (bralenixSettingsInTable != null && AzureSettingsUtil.UpdateSettingIfModified(profile, bralenixSettingsInTable))
                {
                    // After BraleNix massSetting, the Data were replaced by the Service.
                    _config.SectionPreferences.StatusRefreshNetworkInterval = profile.ClientNetworkInterval;
                    _config.SectionPreferences.StatusRefreshUsbInterval = profile.ClientUsbInterval;
                    
                    Common.ServiceSetting.ServiceSettingManager.SetSettingData(_config, AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"));
                    NotifyUpdateConfig(-1);
                    Logger.Inform(LogCategory.UserRequest, "PollingAzureTable(): Azure setting updated automatically succeed.");
                }

                List<DeviceData> deviceDataList;
                // Only local devices are queried. Their machine ids, plus the profile's client id,
                // form the list of targets requested from the table.
                using (var deviceManager = new DeviceManager(_dataBasePath))
                    deviceDataList = deviceManager.GetDeviceList().Where(x => x.IsLocalDevice()).ToList();

                List<DeviceActionScenarioData> scenarioList = await Umbrella.PF.BusinessLogic.Azure.Azure.CreateScenarioFromAzureTableAsync(profile.TableUri, profile.BlobUri, ProxyHelper.CreateWebProxy(_config.SectionProxy), deviceDataList.Select(x => x.MachineId).Append(profile.ModeClientId).ToList(), profile.ModeClientId);
                                                     
                Logger.Debug(LogCategory.UserRequest, string.Format("Get {0} instant task(s) from azure table", scenarioList.Count));
                if (!scenarioList.Any()) return;

                using (var deviceActionScenarioManager = new Umbrella.DataService.DeviceActionScenarioManager.DeviceActionScenarioManager(_dataBasePath))
                {
                    // A zero return is logged, but processing continues and reads back the stored
                    // list either way.
                    if (deviceActionScenarioManager.AddDeviceActionScenario(scenarioList) == 0)
                    {
                        Logger.Debug(LogCategory.UserRequest, "AddDeviceActionScenario Failed.");
                    }
                    var newList = deviceActionScenarioManager.GetDeviceActionScenario();
                    // Sorts by id and keeps the last scenarioList.Count entries as the newly added
                    // ones. For example, 10 stored and 3 fetched skips 7 and keeps ids 8 to 10.
                    // The objects are the same ones held in newList.
                    var added = newList.OrderBy(n => n.DeviceActionScenarioId).Skip(newList.Count - scenarioList.Count).ToList();
                    newList.ForEach(scenario =>
                    {
                        // Scenarios read back from the database lack runtime state. Those already
                        // in memory keep their Status and CancellationTokenSource, so running
                        // tasks are not restarted or lost.
                        var s = _scenarioList?.FirstOrDefault(x => x.DeviceActionScenarioId == scenario.DeviceActionScenarioId);
                        if (s != null)
                        {
                            scenario.Status = s.Status;
                            scenario.CancellationTokenSource = s.CancellationTokenSource;
                        }
                        else
                        {
                            // A task added now keeps the Azure rows it answers (stored in the order they came).
                            var index = added.IndexOf(scenario);
                            // The i-th newly added scenario takes the transaction ids of the i-th
                            // fetched scenario. A stored scenario outside that window gets an
                            // empty list.
                            scenario.AzureTransactionIdList.AddRange(index < 0 ? new List<string>() : scenarioList[index].AzureTransactionIdList);
                            Logger.Debug(LogCategory.UserRequest, $"AddDeviceActionScenario Succeed. ScenarioId:{scenario.DeviceActionScenarioId}, MainId:{scenario.ActionTypeMainId}, SubId:{scenario.ActionTypeSubId}");
                        }
                    });

                    lock (_scenarioListLock)
                    {
                        // The list is swapped and checked in one locked step, so the timer's
                        // CheckScenario never sees a half-merged list.
                        _scenarioList = newList;
                        CheckScenario(false);
                    }
                }
            }

            catch (Exception exp)
            {
                // Only the message is logged. The finally block still clears the busy flag, so the
                // next poll can run.
                Logger.Error(LogCategory.Service, "azure_polling Error " + exp.Message);
            }
            finally
            {
                _isClientPollingBusy = false;
                Logger.Debug(LogCategory.Service, "azure_polling End");
            }

        }

        /// <summary>
        /// On each schedule tick, scenarios are checked under the scenario lock, then cyclic
        /// non-scenario tasks run outside it. The empty catch keeps any exception from leaving the
        /// timer handler.
        /// </summary>
        private void schedule_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                lock (_scenarioListLock)
                    CheckScenario();
                CheckCyclicNonScenarioTask();
            }
            catch { }
        }

        /// <summary>
        /// Refreshes e-mail OAuth tokens on each tick when the server uses OAuth authentication.
        /// Being async void, it relies on its own catch to keep exceptions inside the handler.
        /// </summary>
        private async void oauth_refresh_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if ((_config.SectionEmailServerSettings.AuthenticationMethod == Common.Data.ConfigurationControl.EmailServerAuthenticationMethod.OAuth))
                {
                    var oauthData = OAuthService.GetOAuthData(_dataBasePath);
                    var clientId = OAuthService.GetClientId(oauthData.AuthenticationType);
                    var oauthParams = new OAuthUtil(oauthData, _config.SectionProxy, clientId, "http://localhost:55850/");
                    // The refreshed parameters replace the old ones, and their data is checked
                    // below for validity and expiry.
                    oauthParams = await OAuthService.RefreshTokensAsync(_dataBasePath, oauthParams).ConfigureAwait(false);
                    oauthData = oauthParams.OAuthData;

                    // An invalid or expired token after refresh is logged as an error, and the
                    // success message is skipped.
                    if ((!oauthData.IsValid) || (oauthData.IsExpired))
                    {
                        Logger.Error(LogCategory.Service, "OAuth refresh timer : Error (OAuthData is invalid or expired)");
                        return;
                    }

                    Logger.Inform(LogCategory.Service, "OAuth refresh timer : Success");
                }
            }
            catch(Exception ex)
            {
                Logger.Error(LogCategory.Service, "OAuth refresh timer : Error " + ex.Message);
            }
        }
    }
}
