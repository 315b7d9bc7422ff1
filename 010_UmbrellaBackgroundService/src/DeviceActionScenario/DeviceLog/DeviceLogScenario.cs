/*
 * Collects device logs for one device log profile, saves them to the device log database, and
 * optionally exports them. Each entry point returns a task status and a record count. The master
 * and test entry points check their inputs and then call DeviceLogMainAsync. That method starts
 * collection from Azure tables (one task per active Azure profile) and from local devices at the
 * same time. It then merges the results per machine, adds error records for Azure devices that got
 * no result, saves everything and runs the export. Client mode collects only local devices, saves
 * them, and sends the records to the first Azure profile's table. ConvertTaskStatus turns the
 * combined result into Success or Fail.
 */
using System;
using Umbrella.Common.Util.OAuth;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.BackgroundService.OAuth;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceLog;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using Umbrella.DataService.DeviceLogManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.PF.BusinessLogic.DeviceLog;
using Umbrella.PF.Control.DeviceLog;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util.Azure;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Util;
using TaskStatus = Umbrella.Common.Data.TaskLog.TaskStatus;

namespace Umbrella.BackgroundService.DeviceActionScenario.DeviceLog
{
    /// <summary>
    /// for Device Log scenario
    /// </summary>
    internal class DeviceLogScenario
    {
        /// <summary>
        /// Device Log master scenario
        /// </summary>
        /// <param name="config">config data</param>
        /// <param name="dbPath">DB path</param>
        /// <param name="profileId">device log profile id</param>
        /// <returns>1:TaskStatus:status of the task 
        /// 2:int:log count</returns>
        public async Task<(TaskStatus, int)> DeviceLogMasterModeAsync(ConfigurationControl config, string dbPath, string profileId, bool isDailyCollection = false)
        {
            // Master mode requires a profile id, unlike client mode.
            if (config == null || string.IsNullOrEmpty(dbPath) || string.IsNullOrEmpty(profileId))
            {
                Logger.Fatal(Umbrella.Common.Data.Log.LogCategory.DeviceLog, $"DeviceLogMasterModeAsync: parameter error:config={config}, dbPath={dbPath}, profileId={profileId}");
                return (TaskStatus.Fail, 0);
            }

            // When isDailyCollection is true, the main scenario skips storing and exporting, so
            // the returned count reflects collected records only.
            return await this.DeviceLogMainAsync(config, dbPath, profileId, isDailyCollection);
        }

        /// <summary>
        /// Device Log client scenario
        /// </summary>
        /// <param name="config">config data</param>
        /// <param name="dbPath">DB path</param>
        /// <param name="profileId">device log profile id</param>
        /// <returns>1:TaskStatus:status of the task 
        /// 2:int:log count</returns>
        public async Task<(TaskStatus, int)> DeviceLogClientModeAsync(ConfigurationControl config, string dbPath, string profileId)
        {
            Logger.Debug(Umbrella.Common.Data.Log.LogCategory.DeviceLog, "Client Start.");
            // profileId is not checked here and is passed on as given, even if null or empty.
            if (config == null || string.IsNullOrEmpty(dbPath))
            {
                Logger.Fatal(Umbrella.Common.Data.Log.LogCategory.DeviceLog, $"DeviceLogClientModeAsync: parameter error:config={config}, dbPath={dbPath}, profileId={profileId}");
                return (TaskStatus.Fail, 0);
            }

            List<DeviceData> devs;
            using (DeviceManager deviceMng = new DeviceManager(dbPath))
            {
                // Client mode ignores profile membership and takes every device that reports
                // itself as local.
                devs = deviceMng.GetDeviceList().Where(x => x.IsLocalDevice()).ToList();
            }

            // Having no local device is reported as a Warning rather than a Fail.
            if(!devs.Any())
            {
                Logger.Debug(Umbrella.Common.Data.Log.LogCategory.DeviceLog, $"{nameof(this.DeviceLogClientModeAsync)}:  No device.");
                return (TaskStatus.Warning, 0);
            }

            using (var deviceLogMng = new DeviceLogManager(dbPath))
            {
                // The latest stored record for each machine id is passed to the scenario as the
                // previous state.
                var previousDeviceLogDataList = deviceLogMng.GetLatestDeviceLog(devs.Select(dev => { return dev.MachineId; }).ToList());
                (DeviceLogMainResult result, List<DeviceLogData> collectedData) = await DeviceLogMain.DeviceLogMainScenario(devs, previousDeviceLogDataList, config, profileId);

                // A null list means collection failed and nothing is stored. An empty list still
                // goes through ReplaceDeviceLog.
                if (collectedData != null)
                {
                    // One timestamp is shared so that every record from this run has the same
                    // CreateDate.
                    DateTimeOffset nowTime = DateTimeOffset.Now;
                    collectedData.ForEach(data => data.CreateDate = nowTime);
                    deviceLogMng.ReplaceDeviceLog(collectedData);
                }
                else
                {
                    Logger.Inform(Umbrella.Common.Data.Log.LogCategory.DeviceLog, $"Client finished with error.");
                    return (TaskStatus.Fail, 0);
                }

                // Export to Azure table
                ConfigurationSectionAzureProfile configSectionAzureProfile = config.SectionAzureProfile.FirstOrDefault();
                // Only the first configured Azure profile is used, and it must be active with a
                // non-empty table URI.
                if (configSectionAzureProfile != null && devs.Any() && configSectionAzureProfile.Active && !String.IsNullOrEmpty(configSectionAzureProfile.TableUri))
                {
                    //update device information table with device log record count
                    await AzureCommon.UpdateTableDeviceLogAsync(
                        configSectionAzureProfile, config.SectionProxy, collectedData);
                }

                Logger.Debug(Umbrella.Common.Data.Log.LogCategory.DeviceLog, "Client Finish.");
                // collectedData is known to be non-null at this point, so the count is its length.
                return (ConvertTaskStatus(result), collectedData?.Count ?? 0);
            }

        }

        /// <summary>
        /// Device Log main scenario
        /// </summary>
        /// <param name="config">config data</param>
        /// <param name="dbPath">DB path</param>
        /// <param name="logProfileId">device log profile id</param>
        /// <returns>1:TaskStatus:status of the task 
        /// 2:int:log count</returns>
        private async Task<(TaskStatus, int)> DeviceLogMainAsync(ConfigurationControl config, string dbPath, string logProfileId, bool isDailyCollection = false, string testEmailTo = null)
        {
            Logger.Inform(Umbrella.Common.Data.Log.LogCategory.DeviceLog, "Start.");

            // Store tasks to get device log
            List<Task<(DeviceLogMainResult, List<DeviceLogData>)>> tasks = new List<Task<(DeviceLogMainResult, List<DeviceLogData>)>>();

            List<DeviceData> devs;
            using (DeviceManager deviceMng = new DeviceManager(dbPath))
            {
                // Master mode selects devices by membership in the given profile, whether they are
                // local or in Azure.
                devs = deviceMng.GetDeviceList().Where(x => x.DeviceLogProfiles.Contains(logProfileId)).ToList();
            }

            // The manager is created outside a using block; the finally clause disposes it on both
            // a normal return and an exception.
            DeviceLogManager deviceLogMng = new DeviceLogManager(dbPath);

            try
            {
                // When no device matches, previous data stays null and is passed on that way to
                // the connection-error step below.
                var previousDeviceLogDataList = devs.Any() ? deviceLogMng.GetLatestDeviceLog(devs.Select(dev => { return dev.MachineId; }).ToList()) : null;
                List<DeviceData> azureDev = devs.Where(y => y.IsAzureDevice()).ToList();

                // Azure
                if (azureDev.Any() && config.SectionAzureConnect.Mode == ModeFilter.Master)
                {
                    // Each active Azure profile with at least one matching device adds one task. A
                    // device listed in two profiles is queried twice, and the merge by MachineId
                    // below reduces it to one record.
                    config.SectionAzureProfile.Where(p => p.Active).ForEach(p =>
                    {
                        // Devices are matched to an Azure profile by its ProfileId.
                        var target = azureDev.Where(d => d.AzureProfiles.Contains(p.ProfileId)).ToList();
                        if (target.Any())
                        {
                            tasks.Add(DeviceLogAzure.GetDeviceLogFromTable(p,
                                                                           target,
                                                                           logProfileId,
                                                                           ProxyHelper.CreateWebProxy(config.SectionProxy)));
                        }
                    });
                }

                // Local
                List<DeviceData> localDev = devs.Where(x => x.IsLocalDevice()).ToList();
                if (localDev.Any())
                {
                    // All local devices go into a single collection task, unlike the per-profile
                    // Azure tasks.
                    tasks.Add(DeviceLogMain.DeviceLogMainScenario(localDev, previousDeviceLogDataList, config, logProfileId));
                }

                // Wait for completion
                await Task.WhenAny(new[] { Task.WhenAll(tasks.ToArray()), Task.Delay(Timeout.Infinite) });

                // The wait above cannot end through Task.Delay(Timeout.Infinite), so every task
                // has finished here. An exception from a failed task is not thrown by that wait;
                // it is thrown by the await in the loop below.
                List<DeviceLogData> deviceLogDataResult = new List<DeviceLogData>();
                // This accumulates collection statuses, the other-error value and, later, the
                // export results.
                DeviceLogMainResult result = new DeviceLogMainResult();

                // Process result
                foreach (var task in tasks)
                {
                    // The task has already completed, so this await only unpacks its tuple or
                    // rethrows its exception.
                    var(tempResult, dataList) = await task;

                    // Combine deviceLogDataResult, don't overwrite success data
                    deviceLogDataResult = deviceLogDataResult.Union(dataList ?? new List<DeviceLogData>()).GroupBy(dld => dld.MachineId)
                        .Select((l) => { return l.ToList().OrderByDescending(m => m.AzureTimeStamp).FirstOrDefault(); }).ToList();
                    // The merge keeps one record per MachineId, the one with the latest
                    // AzureTimeStamp. For example, an Azure record stamped 10:05 beats a local one
                    // stamped 10:00. Clearing dataList afterwards does not affect the merged list,
                    // which holds its own references.
                    dataList?.Clear();

                    // Combine collection result
                    Dictionary<string, DeviceLogScenarioStatus> tempCollectionResult = result.CollectionResult.Concat(tempResult.CollectionResult)
                        .GroupBy(c => c.Key).ToDictionary(c => c.Key, c => c.FirstOrDefault().Value);
                    // When two tasks report the same machine, the status from the earlier task in
                    // the list is kept.
                    result.CollectionResult = tempCollectionResult;

                    // If some collect error occurred, overwrite it
                    if (tempResult.OtherResult != DeviceLogOtherError.Undefined)
                    {
                        // Undefined means no error, so the last task that reports an actual error
                        // sets OtherResult.
                        result.OtherResult = tempResult.OtherResult;
                    }
                }

                // Add no data devices to the result
                // IP-connection error devices will be included in the result too via DeviceLogAzure.GetDeviceLogFromTable()
                Dictionary<string, DeviceLogScenarioStatus> azureCollectionErrResult = new Dictionary<string, DeviceLogScenarioStatus>();
                // Any Azure device that no task reported on is marked Err. The second dictionary
                // collects only these newly marked devices.
                azureDev.ForEach(d =>
                {
                    if(!result.CollectionResult.ContainsKey(d.MachineId))
                    {
                        result.CollectionResult.Add(d.MachineId, DeviceLogScenarioStatus.Err);
                        azureCollectionErrResult.Add(d.MachineId, DeviceLogScenarioStatus.Err);
                    }
                });
                // Error records are built only for the devices marked just above and are added to
                // the merged list without the per-machine deduplication.
                deviceLogDataResult.AddRange(DeviceLogMain.GetConnectionErrorDeviceLog(azureCollectionErrResult, previousDeviceLogDataList, azureDev, logProfileId));

                // update selectedMachneId to store Device logs
                if (deviceLogDataResult.Any() && !isDailyCollection)
                {
                    DateTimeOffset nowTime = DateTimeOffset.Now;
                    deviceLogDataResult.ForEach(data => data.CreateDate = nowTime);
                    deviceLogMng.ReplaceDeviceLog(deviceLogDataResult);
                    // OAuth data is read from the database before the export, whether or not email
                    // output uses OAuth.
                    OAuthData oAuthData = OAuthService.GetOAuthData(dbPath);
                    var clientId = OAuthService.GetClientId(oAuthData.AuthenticationType);
                    OAuthUtil oAuthUtil = new OAuthUtil(oAuthData, config.SectionProxy, clientId, "http://localhost:55850/");

                    // Refresh tokens when export is enabled and authenticaion mode = oAuth
                    ConfigurationSectionDeviceLogProfile dlProfile = config.SectionDeviceLogProfile.FirstOrDefault(x => x.Id == logProfileId);
                    // Tokens are refreshed only when the profile outputs email and the email
                    // server uses OAuth. If no profile matches the id, the helper is used
                    // unrefreshed.
                    if (dlProfile != null && dlProfile.OutputEmail
                        && config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
                    {
                        // The refreshed helper replaces the original and is the one passed to the
                        // export.
                        oAuthUtil = await OAuthService.RefreshTokensAsync(dbPath, oAuthUtil).ConfigureAwait(false);
                    }

                    // Export data
                    var exportResult = await DeviceLogMain.DeviceLogExportScenario(
                        devs, deviceLogDataResult, config, logProfileId, oAuthUtil, testEmailTo).ConfigureAwait(false);
                    // The export outcome overwrites any collection error recorded in OtherResult
                    // above.
                    result.OtherResult = exportResult.Item2;
                    result.SmtpResult = exportResult.Item3;
                    result.OauthResult = exportResult.Item4;
                }

                Logger.Inform(Umbrella.Common.Data.Log.LogCategory.DeviceLog, "Finish.");
                // The count includes the connection-error records added for unreachable Azure
                // devices.
                return (ConvertTaskStatus(result), deviceLogDataResult.Count);
            }
            finally
            {
                // deviceLogMng is assigned before the try block, so this check never fails.
                if (deviceLogMng != null)
                {
                    deviceLogMng.Dispose();
                }
            }
        }

        /// <summary>
        /// Device log test
        /// </summary>
        /// <param name="config">config data</param>
        /// <param name="dbPath">DB path</param>
        /// <param name="profileId">device log profile id</param>
        /// <returns>1:TaskStatus:status of the task 
        /// 2:int:log count</returns>
        public async Task<(TaskStatus, int)> DeviceLogTestAsync(ConfigurationControl config, string dbPath, string profileId, string emailTo)
        {
            // The test run additionally requires a recipient address.
            if (config == null || string.IsNullOrEmpty(dbPath) || string.IsNullOrEmpty(profileId) || string.IsNullOrEmpty(emailTo))
            {
                Logger.Fatal(Umbrella.Common.Data.Log.LogCategory.DeviceLog, $"DeviceLogTestAsync: parameter error:config={config}, dbPath={dbPath}, profileName={profileId}");
                return (TaskStatus.Fail, 0);
            }

            // The recipient is passed as testEmailTo, and daily mode is off, so storing and
            // exporting run whenever data exists.
            return await this.DeviceLogMainAsync(config, dbPath, profileId, isDailyCollection: false, emailTo);
        }

        private TaskStatus ConvertTaskStatus(DeviceLogMainResult result)
        {
            // Either an email-sending error or another error in the combined result makes the
            // whole task Fail. Otherwise it is Success.
            if (result.ContainSendEmailError() || result.ContainOtherError())
            {
                Logger.Warn(Umbrella.Common.Data.Log.LogCategory.DeviceLog, "some error happened.");
                return TaskStatus.Fail;
            }
            else
            {
                Logger.Inform(Umbrella.Common.Data.Log.LogCategory.DeviceLog, "complete successfully.");
                return TaskStatus.Success;
            }
        }
    }
}
