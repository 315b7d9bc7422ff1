/*
 * Prepares device action scenarios for exchange through Azure tables and blobs, and reads results
 * back. Each scenario is changed by deserializing its JSON ActionParameter, editing it and
 * serializing it back onto the same instance. One table entity is then written per device, and on
 * the reading side those entities are grouped back into one scenario per scenario id, with files
 * fetched from blob storage. GetInstantTaskResultFromAzureAsync polls every profile's table until
 * no device is still processing, a poll limit is reached or cancellation is seen. It then deletes
 * the transactions of every profile that has transaction ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;

namespace Umbrella.PF.BusinessLogic.Azure
{
    /// <summary>
    /// Only static members and no fields, so calls share no state beyond the objects passed in.
    /// </summary>
    public class AzureScenarioUtil
    {
        /// <summary>
        /// Changes the given instance in place and returns it, so callers holding the original
        /// reference see the new device list and status too.
        /// </summary>
        public static DeviceActionScenarioData CreateAzureScenarioCommon(DeviceActionScenarioData scenario, List<string> deviceIds)
        {
            ActionParameter ap = Common.Util.JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);

            // Set each scenario device id to argument
            ap.DeviceId.Clear();
            ap.DeviceId.AddRange(deviceIds);

            // Waiting: the status in which the client's check (CheckScenario) starts a one-time task at once.
            scenario.Status = DeviceActionScenarioData.TaskStatus.Waiting;

            // ActionParameter is kept as JSON text, so edits to ap reach the scenario only through
            // this write-back.
            scenario.ActionParameter = Common.Util.JsonUtil.Serialize(ap);

            return scenario;
        }

        /// <summary>
        /// Puts the activation server's values of this run into a Light Solution scenario, so the
        /// machine that runs it uses them. Changes and returns the same scenario instance.
        /// </summary>
        public static DeviceActionScenarioData AddLsUrlQueryToScenario(DeviceActionScenarioData scenario, LightSolutionCommonData commonData)
        {
            // Only these three fields are set; going through ChangeLsSettings keeps every other
            // field of the parameter as it was.
            return ChangeLsSettings(scenario, ls =>
            {
                ls.ToolVersion = commonData.ToolVersion;
                ls.EnvId = commonData.EnvId;
                ls.Language = commonData.Language;
            });
        }

        /// <summary>
        /// The server's values, and each device's temporary id and command ids, so another machine
        /// activates the devices with the commands this one got.
        /// </summary>
        public static DeviceActionScenarioData AddLsInfoToScenario(DeviceActionScenarioData scenario, List<DeviceData> devices, LightSolutionCommonData commonData)
        {
            // The inner call serializes its changes first; ChangeLsSettings then deserializes that
            // JSON again, so both sets of edits end up in ActionParameter.
            return ChangeLsSettings(AddLsUrlQueryToScenario(scenario, commonData), ls =>
            {
                // ToDictionary throws if two devices share a MachineId, so the device list must
                // hold each machine once.
                ls.TempId = devices.ToDictionary(d => d.MachineId, d => d.LightSolutionTempId);
                ls.CommandIds = devices.ToDictionary(d => d.MachineId, d => d.LightSolutionCommandIdList);
            });
        }

        /// <summary>
        /// Shared edit path: deserialize, let the caller mutate the ActivateLightSolution node,
        /// serialize back. Every object on the path InstantTask.DeviceActionCommon.ManageSolution
        /// must be present in the JSON, or the access throws.
        /// </summary>
        private static DeviceActionScenarioData ChangeLsSettings(DeviceActionScenarioData scenario, Action<ActivateLightSolution> change)
        {
            ActionParameter ap = Common.Util.JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            change(ap.InstantTask.DeviceActionCommon.ManageSolution.ActivateLightSolution);
            scenario.ActionParameter = Common.Util.JsonUtil.Serialize(ap);
            return scenario;
        }

        /// <summary>
        /// Makes one entity per device id, each with a new GUID RowKey, which the reading side uses
        /// as the transaction id. For 3 ids you get 3 entities with the same scenario JSON and
        /// Source but different DeviceId and RowKey; an empty list gives no entities.
        /// </summary>
        public static List<BradminTableEntity> CreateScenarioEntities(DeviceActionScenarioData scenario, ConfigurationSectionAzureMaster master, List<string> deviceIds, string clientId)
        {
            return deviceIds
                .Select(x => new BradminTableEntity()
                {
                    PartitionKey = AzureUtil.PartitionKeyInstanttask,
                    RowKey = Guid.NewGuid().ToString("D"),
                    NotifyParameter = Common.Util.JsonUtil.Serialize(scenario),
                    Source = "master_" + master.ModeMasterId,
                    Progress = AzureUtil.ProgressRequestTemplate,
                    DeviceId = x,
                    ClientId = clientId
                })
                .ToList();
        }

        /// <summary>
        /// Keeps only the file name under a folder named by modeMasterId: "C:\work\a.dat" with "m1"
        /// gives "m1\a.dat" on Windows. A null path becomes "", and the result is just "m1".
        /// </summary>
        public static string MakeAzureFilePath(string localFilePath, string modeMasterId)
        {
            return System.IO.Path.Combine(modeMasterId, System.IO.Path.GetFileName(localFilePath ?? ""));
        }

        /// <summary>
        /// Get all setting instant task results from azure
        /// </summary>
        public static async Task<(List<UmbrellaCallbackResult> resultList, List<ClientApplicationLog> clientLogs)> GetInstantTaskResultFromAzureAsync(List<ConfigurationSectionAzureProfile> profileList, ConfigurationControl config, Dictionary<string, List<string>> allProfileDeviceIds, Dictionary<string, List<string>> allProfileTransIds, CancellationToken cancelToken)
        {
            // Filled by profile queries that run at the same time, which is why every write to it
            // is done under a lock.
            var allProfileResult = new List<(string deviceId,
                                                AzureUtil.AzureResult azureResult,
                                                CallbackResult result,
                                                ClientApplicationLog clientLog)>();
            var resultList = new List<UmbrellaCallbackResult>();
            var clientLogs = new List<ClientApplicationLog>();
            string logString = null;
            // A poll count, not milliseconds: with the 5-second delay below, 100 polls allow about
            // 500 seconds before the timeout.
            int waitTime = 100; // timeout define
            int count = 0;
            while (true)
            {
                // Cleared on each pass, so the result reflects only the latest read of every
                // table.
                allProfileResult.Clear();
                resultList.Clear();
                clientLogs.Clear();

                // Get DeviceId and TransactionId from each profile
                var task = profileList.Select(async p =>
                {
                    // Find DeviceIds for this profile
                    if (allProfileDeviceIds.TryGetValue(p.ProfileId, out var deviceIds) &&
                        allProfileTransIds.TryGetValue(p.ProfileId, out var transIds))
                    {
                        var profileResult = await Azure.GetInstantTaskResultsAsync(p.TableUri, ProxyHelper.CreateWebProxy(config.SectionProxy), deviceIds, transIds)
                            .ConfigureAwait(false);

                        // Continuations may run on pool threads because of ConfigureAwait(false),
                        // so clientLogs is also filled inside this same lock.
                        lock (allProfileResult)
                        {
                            allProfileResult.AddRange(profileResult);

                            // Get Client's Application log from Azure.
                            if (profileResult.Any())
                            {
                                profileResult.ForEach(t =>
                                {
                                    if (t.clientLog.ClientLog != null)
                                    {
                                        clientLogs.Add(t.clientLog);
                                    }
                                });
                            }
                        }
                    }
                });


                // Retry Process.
                await Task.WhenAny(Task.WhenAll(task.ToArray()), Task.Delay(-1))
                    .ConfigureAwait(false);

                // Reached when every profile task has ended. WhenAny with a never-ending delay
                // waits like WhenAll but does not rethrow, so a failed query just leaves that
                // profile without rows for this pass.
                allProfileResult
                    .GroupBy(r => r.deviceId)
                    .ForEach(oneDeviceResults =>
                    {
                        // A device counts as Processing unless one of its rows is finished (Success
                        // or Error). Then the first such row's result is used and waiting rows are
                        // ignored. Devices with no rows get no entry at all.
                        var results = oneDeviceResults
                            .Where(r => r.azureResult == AzureUtil.AzureResult.Success ||
                                        r.azureResult == AzureUtil.AzureResult.Error)
                            .ToList();

                        // Example: rows for device A are Waiting and Success, so A takes the
                        // Success row's result; rows for device B are only Waiting, so B is
                        // Processing.
                        resultList.Add(new UmbrellaCallbackResult()
                        {
                            MachineId = oneDeviceResults.Key,
                            Result = results.Any() ? results.FirstOrDefault().result : CallbackResult.Processing
                        });
                    });

                // If no rows came back at all, resultList is empty and this is false, so the loop
                // ends as Done.
                if (resultList.Any(r => r.Result == CallbackResult.Processing))
                {
                    // Counted only on passes where some device is still processing.
                    count++;
                    if (waitTime == count)
                    {
                        logString = "Timeout: GetInstantTaskResultsAsync, delete:";
                        break;
                    }

                    // Each 5 sec.
                    await Task.Delay(5000);
                }
                else
                {
                    logString = "Done: GetInstantTaskResultsAsync, delete:";
                    break;
                }

                // Checked only after the 5-second delay, and only on passes that did not already
                // end. Devices still processing are reported as Fail.
                if (cancelToken.IsCancellationRequested)
                {
                    // Execute Cancelled!
                    resultList
                        .ForEach(r =>
                        {
                            if (r.Result == CallbackResult.Processing)
                            {
                                r.Result = CallbackResult.Fail;
                            }
                        });

                    logString = "Canceled: GetInstantTaskResultsAsync, delete:";

                    break;
                }
            }

            // Delete Transactions.
            var deleteTask = profileList
                .Select(async p =>
                {
                    // Runs after Done, Timeout and Cancel alike, deleting by transaction id alone
                    // for every profile that has ids.
                    if (allProfileTransIds.TryGetValue(p.ProfileId, out var transIds))
                    {
                        var result = await Azure.DeleteInstantTasksAsync(p.TableUri, ProxyHelper.CreateWebProxy(config.SectionProxy), transIds)
                            .ConfigureAwait(false);

                        // logString holds the prefix chosen by how the loop ended, followed here
                        // by each profile's delete result.
                        Logger.Trace(LogCategory.Azure, $"{logString}{result}");
                    }
                });

            // Same never-ending-delay pattern, so a failed delete is not rethrown to the caller.
            await Task.WhenAny(Task.WhenAll(deleteTask.ToArray()), Task.Delay(-1))
                .ConfigureAwait(false);

            // Both lists hold what the last pass read, with Processing turned into Fail on
            // cancellation.
            return (resultList, clientLogs);
        }

        /// <summary>
        /// Example: SettingFile "D:\x\conf.xml" with "m7" becomes "m7\conf.xml".
        /// CreateScenarioFromAzureEntitiesAsync passes this same field to DownloadFileFromBlob for
        /// DeviceApplication scenarios.
        /// </summary>
        public static DeviceActionScenarioData CreateAzureDeployScenario(DeviceActionScenarioData scenario, string modeMasterId)
        {
            ActionParameter ap = Common.Util.JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);

            // Create Azure blob filepath using modeMasterId
            ap.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.SettingFile =
                MakeAzureFilePath(ap.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.SettingFile, modeMasterId);

            scenario.ActionParameter = Common.Util.JsonUtil.Serialize(ap);

            return scenario;
        }

        /// <summary>
        /// Reverses CreateScenarioEntities. Each entity carries the full scenario JSON, its
        /// DeviceId and its RowKey, and entities with the same scenario id are merged back into one
        /// scenario.
        /// </summary>
        public static async Task<List<DeviceActionScenarioData>> CreateScenarioFromAzureEntitiesAsync(List<BradminTableEntity> entities, string blobUri, IWebProxy proxy)
        {
            var scenarioAndAp = new List<(DeviceActionScenarioData scenario, ActionParameter ap, string deviceId, string transId)>();
            entities.ForEach(x =>
            {
                // Deserialized once per entity, so every entry in a group has its own instances,
                // of which only the first is used below.
                var dasd = Common.Util.JsonUtil.Deserialize<DeviceActionScenarioData>(x.NotifyParameter);
                var ap = Common.Util.JsonUtil.Deserialize<ActionParameter>(dasd.ActionParameter);

                scenarioAndAp.Add((dasd, ap, x.DeviceId, x.RowKey));
            });

            // Download Setting(s) from blob
            var downloadedActionScenarios = await Task.WhenAll(scenarioAndAp
                    .GroupBy(x => x.scenario.DeviceActionScenarioId)
                    .ToList()
                    .Select(async x =>
                    {
                        // The first entry stands for the whole group; the others add only a device
                        // id and a transaction id. Example: scenario S on d1 and d2 gives one
                        // scenario with DeviceId [d1, d2] and AzureTransactionIdList [row1, row2].
                        var dasd = x.First().scenario;
                        var ap = x.First().ap;

                        // Each file field is replaced by what the download returns; other action
                        // types pass through unchanged.
                        switch (dasd.ActionTypeMainId)
                        {
                            case DeviceActionScenarioData.ActionType.Send:
                                {
                                    ap.InstantTask.DeviceActionCommon.Send.SendFile.File =
                                        await Azure.DownloadFileFromBlob(blobUri, proxy, ap.InstantTask.DeviceActionCommon.Send.SendFile.File)
                                            .ConfigureAwait(false);
                                    break;
                                }

                            case DeviceActionScenarioData.ActionType.SendCryptPjl:
                                {
                                    ap.InstantTask.DeviceActionCommon.Send.SendCryptPjl.File =
                                        await Azure.DownloadFileFromBlob(blobUri, proxy, ap.InstantTask.DeviceActionCommon.Send.SendCryptPjl.File)
                                            .ConfigureAwait(false);
                                    break;
                                }

                            case DeviceActionScenarioData.ActionType.DeviceApplication:
                                {
                                    ap.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.SettingFile =
                                        await Azure.DownloadFileFromBlob(blobUri, proxy, ap.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.SettingFile)
                                            .ConfigureAwait(false);
                                    break;
                                }
                        }

                        var devIds = new List<string>();
                        var transactionIds = new List<string>();
                        x.ForEach(y =>
                        {
                            devIds.Add(y.deviceId);
                            transactionIds.Add(y.transId);
                        });

                        ap.DeviceId.Clear();
                        ap.DeviceId.AddRange(devIds);

                        dasd.ActionParameter = Common.Util.JsonUtil.Serialize(ap);
                        dasd.AzureTransactionIdList.Clear();
                        dasd.AzureTransactionIdList.AddRange(transactionIds);
                        // Cleared after grouping, so the returned scenario is tied to its table
                        // rows only by AzureTransactionIdList.
                        dasd.DeviceActionScenarioId = null;

                        return dasd;
                    }))
                .ConfigureAwait(false);

            // One item per distinct scenario id, in the order each id first appears, since GroupBy
            // and Task.WhenAll both keep order.
            return downloadedActionScenarios.ToList();
        }
    }
}
