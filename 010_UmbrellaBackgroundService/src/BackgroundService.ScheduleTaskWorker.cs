/*
 * Runs a background worker loop that takes scheduled tasks off a blocking queue one at a time and
 * runs the matching notification, device log, refresh, client discovery or device list export
 * scenario. Each queue item is a task kind plus a text parameter; some cases use the parameter to
 * pick a stored scenario, others pick the scenario that is in Processing status. Most cases write
 * a task log entry and stamp a last-update time in the platform data record shared by the loop.
 * The finally block of each case clears `_scheduleTaskProcessing`, and refresh cases also clear
 * their busy flags there. Refresh and discovery cases also send a scenario-finished command
 * through `_servers` once the work is done.
 */
using System;
using Umbrella.Common.Util.OAuth;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.PF.BusinessLogic.Contents;
using Umbrella.BackgroundService.DeviceActionScenario.DeviceListExport;
using Umbrella.PF.Control.DeviceListExport;
using Umbrella.DataService.DeviceManager;
using Umbrella.PF.BusinessLogic.Notification;
using Umbrella.BackgroundService.DeviceActionScenario.DeviceLog;
using Umbrella.BackgroundService.DeviceActionScenario.Discovery;
using Umbrella.BackgroundService.DeviceActionScenario.Notification;
using Umbrella.BackgroundService.OAuth;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.PF.Control.ConnectionErrorDevice;
using Umbrella.Common.Data.Device;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        #region Schedule Task

        /// <summary>
        /// Runs for the life of the queue: the foreach only ends once the queue is marked complete,
        /// or when an exception escapes a case and reaches the outer catch, which stops all further
        /// scheduled work.
        /// </summary>
        private async void backgroundWorkerScheduleTask_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // One platform data manager is opened for the whole loop and disposed only when
                // the loop ends, so every case reads and writes platform data through this same
                // instance.
                using var pfMng = new PlatformDataManager(_dataBasePath);
                // Blocks until an item is queued, so items run strictly in order, one at a time;
                // each await finishes before the next item is taken.
                foreach (var (task, parameter) in _scheduleTaskQueue.GetConsumingEnumerable())
                {
                    // The dequeued item is discarded, not put back, so a task that arrives during
                    // an import never runs unless it is queued again.
                    if (_importProcessing) continue;  // Normal processing does not enter processing during configuration import processing

                    // Each known case has its own try/catch/finally, so a failing task is logged
                    // and the loop goes on to the next item; the finally always resets
                    // `_scheduleTaskProcessing` whatever the outcome.
                    switch (task)
                    {
                        case ScheduleTask.NetworkNotification:
                            try
                            {
                                _scheduleTaskProcessing = true;

                                // The start time is taken before the scenario runs, so the task
                                // log covers the whole notification pass.
                                var taskStartTime = DateTimeOffset.Now;
                                var scenario = new NotificationScenario();

                                (DeviceStatusMainResult result, List<DeviceData> updateDevices) = await scenario.NotificationMasterAsync(_config, CommunicationTarget.Network, _dataBasePath);

                                // The result and the devices the scenario changed are handed on so
                                // the task log records what this network pass did.
                                NotificationResultAddTaskLog(_config, CommunicationTarget.Network, result, updateDevices, taskStartTime);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.BackgroundService, $"NetworkNotification Error {ex}");
                            }
                            finally
                            {
                                _scheduleTaskProcessing = false;
                            }
                            break;
                        case ScheduleTask.UsbNotification:
                            try
                            {
                                _scheduleTaskProcessing = true;

                                var taskStartTime = DateTimeOffset.Now;
                                var scenario = new NotificationScenario();

                                (DeviceStatusMainResult result, List<DeviceData> updateDevices) = await scenario.NotificationMasterAsync(_config, CommunicationTarget.Usb, _dataBasePath);

                                // This passes CommunicationTarget.Usb to the task log, the
                                // same target the scenario above was run with.
                                NotificationResultAddTaskLog(_config, CommunicationTarget.Usb, result, updateDevices, taskStartTime);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.BackgroundService, $"UsbNotification Error {ex}");
                            }
                            finally
                            {
                                _scheduleTaskProcessing = false;
                            }
                            break;
                        case ScheduleTask.DeviceLog:
                            try
                            {
                                // Matching is a substring test on the raw JSON text of
                                // ActionParameter, and the first DeviceLog scenario whose text
                                // contains the queued parameter wins.
                                var devLogScenario = _scenarioList.FirstOrDefault(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.DeviceLog && x.ActionParameter.Contains(parameter));
                                if (devLogScenario == null)
                                {
                                    // With no matching scenario the item is skipped; continue
                                    // leaves the try, so the finally still runs and the flag stays
                                    // false.
                                    continue;
                                }

                                _scheduleTaskProcessing = true;

                                var taskStartTime = DateTimeOffset.Now;
                                var scenario = new DeviceLogScenario();

                                // The profile id is read from the scenario's stored JSON and then
                                // looked up among the configured device log profiles, whose
                                // DailyCollection setting is passed to the run.
                                var actionParameter = JsonUtil.Deserialize<ActionParameter>(devLogScenario.ActionParameter);
                                var profileId = actionParameter.ScheduledTask.DeviceLog.DeviceLogProfile;
                                var profile = _config.SectionDeviceLogProfile.FirstOrDefault(x => x.Id == profileId);

                                (TaskStatus resultStatus, int processedCount) = await scenario.DeviceLogMasterModeAsync(_config, _dataBasePath, profileId, profile.DailyCollection);

                                // The existing record is read and written back, so only
                                // DeviceLogLastUpdate changes and the other stored timestamps are
                                // kept.
                                var platformData = pfMng.GetPlatformData() ?? new PlatformData(); // If there is no data, null can be returned, so in that case new
                                platformData.DeviceLogLastUpdate = DateTimeOffset.Now;
                                pfMng.AddPlatformData(platformData);

                                // The task log entry links the profile, the start time, the
                                // processed count and the returned status to this scenario's id.
                                TaskDeInit(DeviceActionScenarioData.ActionType.DeviceLog, 1, DeviceActionScenarioData.ApplicationType.Background, profile.Name, profileId, taskStartTime, processedCount,
                                    resultStatus, devLogScenario!.DeviceActionScenarioId);

                                // Return the status to waiting so that the scheduled task runs again
                                devLogScenario.Status = DeviceActionScenarioData.TaskStatus.Waiting;
                                // The scenario goes back to Waiting and is saved, so the next
                                // scheduled run can pick it up again.
                                using (var actionMng = new DeviceActionScenarioManager(_dataBasePath))
                                {
                                    actionMng.UpdateDeviceActionScenario(devLogScenario);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.BackgroundService, $"DeviceLog Error {ex}");
                            }
                            finally
                            {
                                _scheduleTaskProcessing = false;
                            }
                            break;
                        case ScheduleTask.NetworkRefresh:
                            try
                            {
                                _scheduleTaskProcessing = true;
                                // Refreshes all stored devices over the network, then runs the
                                // connection error check on the refreshed list with OAuth data
                                // loaded for mail sending.
                                var scenario = new RefreshScenario();
                                var ping = new Umbrella.PF.BusinessLogic.ConnectionErrorDevice.ConnectionErrorDevice();
				using (var devMng = new DeviceManager(_dataBasePath))
                                {
					var devices = devMng.GetDeviceList();

					// A default token is passed, so this refresh cannot be cancelled from outside.
					var processDeviceList = await scenario.RefreshScenarioAsync(_config, devices, _dataBasePath, default, CommunicationTarget.Network);

					// StartedTime is stamped after the refresh returns, and the same value is
					// stored as NetworkRefreshLastUpdate.
					var taskLogData = new TaskLogData
					{
						ActionTypeMainId = (DeviceActionScenarioData.ActionType)CyclicSendBFirstLogSpan,
						ApplicationId = DeviceActionScenarioData.ApplicationType.Background,
						StartedTime = DateTimeOffset.Now,
						TaskType = TaskType.DeviceRefresh
					};

					var platformData = pfMng.GetPlatformData() ?? new PlatformData(); // If there is no data, null can be returned, so in that case new
					platformData.NetworkRefreshLastUpdate = taskLogData.StartedTime;
					pfMng.AddPlatformData(platformData);

					// OAuth data and a client id matching its authentication type are loaded from
					// the database to build the helper that the connection error check receives.
					var oAuthData = OAuthService.GetOAuthData(_dataBasePath);
					var clientId = Umbrella.BackgroundService.OAuth.OAuthService.GetClientId(oAuthData.AuthenticationType);

					var util = new OAuthUtil(oAuthData, _config.SectionProxy, clientId, "http://localhost:55850/");

					// Tokens are refreshed only when connection error mail is on, the mail server
					// uses OAuth, and at least one device in the error list over
					// ConnectionErrorDurationDay still has SendConnectionError false; otherwise
					// the helper is used as built.
					if (_config.SectionConnectionErrorDevice.OutputEmail && _config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
					{
						//Set device list to send BCC
						var deviceList = Umbrella.PF.Control.ConnectionErrorDevice.ConnectionErrorDevice.CreateConnectionErrorDeviceList(_config.SectionConnectionErrorDevice.ConnectionErrorDurationDay, processDeviceList);

						if (deviceList.Count > 0)
						{
							if (deviceList.Any(device => !device.SendConnectionError))
							{
								util = await OAuthService.RefreshTokensAsync(_dataBasePath, util).ConfigureAwait(false);
							}
						}
					}

					(ConnectionErrorDeviceResult connectionErrorDeviceResult, _, List<DeviceData> updateConnectionErrorDeviceList) = await ping.DoConnectionErrorDevice(_config, processDeviceList, util)
					                                                                                                                                             .ConfigureAwait(false);
					// A Canceled or SystemError result skips both the task log and the device
					// update, but the scenario-finished command below is still sent.
					if (connectionErrorDeviceResult.Result != Common.Data.Result.CallbackResult.Canceled && connectionErrorDeviceResult.Result != Common.Data.Result.CallbackResult.SystemError)
					{
						TaskDeInit(taskLogData, connectionErrorDeviceResult, updateConnectionErrorDeviceList);

						// The refreshed devices are saved together with this list of property
						// names passed to UpdateDevice.
						devMng.UpdateDevice(processDeviceList, new List<string> { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId", "ManageCertificateProfileId" });
					}
                                }
                                // Reached after the device manager is disposed; an exception
                                // anywhere above jumps to the catch, so no finished command is
                                // sent in that case.
                                _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand().ToJson());
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.BackgroundService, $"NetworkRefresh Error {ex}");
                            }
                            finally
                            {
                                _scheduleTaskProcessing = false;
                                // Cleared in finally so a failed refresh does not leave the
                                // refresh marked busy.
                                _isRefreshBusy = false;
                            }
                            break;
                        // Same steps as the network refresh, but over USB and stamping
                        // UsbRefreshLastUpdate instead.
                        case ScheduleTask.UsbRefresh:
                            try
                            {
                                _scheduleTaskProcessing = true;
                                var scenario = new RefreshScenario();
                                var ping = new Umbrella.PF.BusinessLogic.ConnectionErrorDevice.ConnectionErrorDevice();
                                using (var devMng = new DeviceManager(_dataBasePath))
                                {
                                    var devices = devMng.GetDeviceList();

                                    var processDeviceList = await scenario.RefreshScenarioAsync(_config, devices, _dataBasePath, default, CommunicationTarget.Usb);

                                    var taskLogData = new TaskLogData
                                    {
                                        ActionTypeMainId = (DeviceActionScenarioData.ActionType)CyclicSendBFirstLogSpan,
                                        ApplicationId = DeviceActionScenarioData.ApplicationType.Background,
                                        StartedTime = DateTimeOffset.Now,
                                        TaskType = TaskType.DeviceRefresh
                                    };

                                    var platformData = pfMng.GetPlatformData() ?? new PlatformData(); // If there is no data, null can be returned, so in that case new
                                    platformData.UsbRefreshLastUpdate = taskLogData.StartedTime;
                                    pfMng.AddPlatformData(platformData);

                                    var oAuthData = OAuthService.GetOAuthData(_dataBasePath);
                                    var clientId = Umbrella.BackgroundService.OAuth.OAuthService.GetClientId(oAuthData.AuthenticationType);

                                    var util = new OAuthUtil(oAuthData, _config.SectionProxy, clientId, "http://localhost:55850/");

                                    if (_config.SectionConnectionErrorDevice.OutputEmail && _config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
                                    {
                                        //Set device list to send BCC
                                        var deviceList = Umbrella.PF.Control.ConnectionErrorDevice.ConnectionErrorDevice.CreateConnectionErrorDeviceList(_config.SectionConnectionErrorDevice.ConnectionErrorDurationDay, processDeviceList);

                                        if (deviceList.Count > 0)
                                        {
                                            if (deviceList.Any(device => !device.SendConnectionError))
                                            {
                                                util = await OAuthService.RefreshTokensAsync(_dataBasePath, util).ConfigureAwait(false);
                                            }
                                        }
                                    }

                                    (ConnectionErrorDeviceResult connectionErrorDeviceResult, _, List<DeviceData> updateConnectionErrorDeviceList) = await ping.DoConnectionErrorDevice(_config, processDeviceList, util)
                                                                                                                                                                                 .ConfigureAwait(false);

                                    if (connectionErrorDeviceResult.Result != Common.Data.Result.CallbackResult.Canceled && connectionErrorDeviceResult.Result != Common.Data.Result.CallbackResult.SystemError)
                                    {
                                        TaskDeInit(taskLogData, connectionErrorDeviceResult, updateConnectionErrorDeviceList);

                                        devMng.UpdateDevice(processDeviceList, new List<string> { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId", "ManageCertificateProfileId" });
                                    }
                                }
                                _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand().ToJson());
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.BackgroundService, $"UsbRefresh Error {ex}");
                            }
                            finally
                            {
                                _scheduleTaskProcessing = false;
                                _isRefreshBusy = false;
                            }
                            break;
                        case ScheduleTask.AllRefresh:
                            try
                            {
                                // Runs only for an AllRefresh scenario already in Processing
                                // status; if none is found the item is consumed without doing
                                // anything, and the finally still clears the busy flag.
                                var devLogScenario = _scenarioList.FirstOrDefault(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.AllRefresh
                                                                                       && x.Status == DeviceActionScenarioData.TaskStatus.Processing);

                                if (devLogScenario != null)
                                {
                                    _scheduleTaskProcessing = true;
                                    var scenario = new RefreshScenario();
                                    using (var devMng = new DeviceManager(_dataBasePath))
                                    {
                                        var devices = devMng.GetDeviceList();
                                        // Sub id 2 with parameters narrows the refresh to listed
                                        // machines; for example ids M1 and M3 against devices M1,
                                        // M2, M3 leave M1 and M3, while a null or empty list keeps
                                        // all devices.
                                        if (devLogScenario.ActionTypeSubId == 2 && !string.IsNullOrEmpty(devLogScenario.ActionParameter))
                                        {
                                            var ids = JsonUtil.Deserialize<ActionParameter>(devLogScenario.ActionParameter).DeviceId;
                                            if (ids != null && ids.Any())
                                            {
                                                 devices = devices.Where(x => ids.Contains(x.MachineId)).ToList();
                                            }
                                        }
                                        // Uses the scenario's own cancellation token and both
                                        // communication targets; the refreshed list is not used
                                        // afterwards, and no task log is written for this case.
                                        await scenario.RefreshScenarioAsync(_config, devices, _dataBasePath, devLogScenario.CancellationTokenSource.Token, CommunicationTarget.Both);
                                    }
                                    // The scenario is marked Finish once the awaited refresh
                                    // returns without throwing.
                                    UpdateTaskStatusOfDeviceActionScenarioData(devLogScenario, DeviceActionScenarioData.TaskStatus.Finish);

                                    var platformData = pfMng.GetPlatformData() ?? new PlatformData(); // If there is no data, null can be returned, so in that case new
                                    // The chained assignment gives the USB and network timestamps
                                    // the same value.
                                    platformData.UsbRefreshLastUpdate = platformData.NetworkRefreshLastUpdate = DateTimeOffset.Now;
                                    pfMng.AddPlatformData(platformData);

                                    // Unlike the single-target refreshes, the finished command
                                    // here carries the scenario id and action type.
                                    _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(devLogScenario.DeviceActionScenarioId, devLogScenario.ActionTypeMainId).ToJson());
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.BackgroundService, $"AllRefresh Error {ex}");
                            }
                            finally
                            {
                                _scheduleTaskProcessing = false;
                                _isRefreshBusy = false;
                            }
                            break;
                        case ScheduleTask.ClientRefresh:
                            try
                            {
                                // Picks the first DiscoverClient scenario in Processing status;
                                // with none, nothing runs and only the flags are reset.
                                var devLogScenario = _scenarioList.FirstOrDefault(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.DiscoverClient
                                                                                       && x.Status == DeviceActionScenarioData.TaskStatus.Processing);

                                if (devLogScenario != null)
                                {
                                    _scheduleTaskProcessing = true;
                                    // Discovery runs only when the parameters hold at least one
                                    // profile id; an empty or missing list still falls through to
                                    // Finish and the finished command.
                                    if (!string.IsNullOrEmpty(devLogScenario.ActionParameter))
                                    {
                                        var profileIDs = JsonUtil.Deserialize<ActionParameter>(devLogScenario.ActionParameter).ProfileId;
                                        if (profileIDs != null && profileIDs.Any())
                                        {
                                            await DiscoveryScenario.DiscoverClientAsync(_config, _dataBasePath, profileIDs);
                                        }
                                    }

                                    UpdateTaskStatusOfDeviceActionScenarioData(devLogScenario, DeviceActionScenarioData.TaskStatus.Finish);
                                    _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(devLogScenario.DeviceActionScenarioId, devLogScenario.ActionTypeMainId).ToJson());
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.BackgroundService, $"ClientRefresh Error {ex}");
                            }
                            finally
                            {
                                _scheduleTaskProcessing = false;
                                _isClientRefreshBusy = false;
                            }
                            break;
                        case ScheduleTask.ExportDeviceList:
                            try
                            {
                                // Taken before the scenario lookup and device read, so the logged
                                // start covers the whole export.
                                var taskStartTime = DateTimeOffset.Now;
                                // As with device logs, the scenario is found by substring match of
                                // the queued parameter in its JSON text.
                                var devLogScenario = _scenarioList.FirstOrDefault(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.DeviceListExport && x.ActionParameter.Contains(parameter));
                                if (devLogScenario != null)
                                {
                                    _scheduleTaskProcessing = true;
                                    var actionParameter = JsonUtil.Deserialize<ActionParameter>(devLogScenario.ActionParameter);
                                    var profileId = actionParameter.ScheduledTask.ExportDeviceList.ExportDeviceListProfile;
                                    var devListExportProfile = _config.SectionDeviceListProfile.FirstOrDefault(x => x.Id == profileId);

                                    List<DeviceData> devs = null;
                                    // The device list is read and the manager closed before the
                                    // export starts, so the export works on this snapshot.
                                    using (var devMng = new DeviceManager(_dataBasePath))
                                    {
                                        devs = devMng.GetDeviceList();
                                    }

                                    var scenario = new DeviceListExportScenario();
                                    // A missing or inactive profile ends the case with no export,
                                    // task log or timestamp.
                                    if (devListExportProfile != null)
                                    {
                                        if (devListExportProfile.Active)
                                        {
                                            DeviceListExportResult result = await scenario.DeviceListExportAsync(devListExportProfile, _config, devs, _dataBasePath)
                                                                                          .ConfigureAwait(false);

                                            // When both mail and file saving fail, break leaves
                                            // the switch right away, skipping the task log and
                                            // timestamp; the finally still runs.
                                            if (result.EmailResult.Item1 == DeviceListExportStatus.Error && result.FileSaveResult == DeviceListExportStatus.Error)
                                            {
                                                break;
                                            }

                                            TaskStatus status;

                                            // Complete needs at least one side Completed with the
                                            // other Completed or Error; for example mail Completed
                                            // with file Error gives Complete, while any
                                            // combination not listed here gives Fail.
                                            if (result.EmailResult.Item1 == DeviceListExportStatus.Completed && result.FileSaveResult == DeviceListExportStatus.Error ||
                                                result.EmailResult.Item1 == DeviceListExportStatus.Error && result.FileSaveResult == DeviceListExportStatus.Completed ||
                                                result.EmailResult.Item1 == DeviceListExportStatus.Completed && result.FileSaveResult == DeviceListExportStatus.Completed)
                                            {
                                                status = TaskStatus.Complete;
                                            }
                                            else
                                            {
                                                status = TaskStatus.Fail;
                                            }

                                            // The logged count is the total number of devices
                                            // read, not a count of exported rows.
                                            TaskDeInit(DeviceActionScenarioData.ActionType.DeviceListExport, DeviceActionScenarioData.ApplicationType.Background, devListExportProfile.Name, devListExportProfile.Id, taskStartTime,
                                                devs.Count, status, devLogScenario.DeviceActionScenarioId);

                                            var platformData = pfMng.GetPlatformData() ?? new PlatformData(); // If there is no data, null can be returned, so in that case new
                                            platformData.DeviceListExportLastUpdate = DateTimeOffset.Now;
                                            pfMng.AddPlatformData(platformData);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.BackgroundService, $"ExportDeviceList Error {ex}");
                            }
                            finally
                            {
                                _scheduleTaskProcessing = false;
                            }
                            break;
                        default:
                            // This throw is outside every per-case try, so an unknown task kind
                            // reaches the outer catch and ends the loop.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, not the stack trace the per-case handlers
                // include.
                Logger.Error(LogCategory.BackgroundService, "Schedule Task Error " + ex.Message);
            }
        }
        #endregion

    }
}
