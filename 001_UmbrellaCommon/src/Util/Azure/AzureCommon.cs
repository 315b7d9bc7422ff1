/*
 * Static helpers that move this program's data into and out of Azure Table and Blob storage for
 * one Azure profile, and that test whether a storage address allows the operations the program
 * needs. Nearly every table write ends in UploadTableAsync. That method builds a TableHelper from
 * the profile's TableUri and the proxy settings, runs an insert-or-merge batch and turns the
 * outcome into a bool. The device, settings, template, progress and image methods only shape
 * BradminTableEntity rows (partition key, row key, serialized payload) before calling it. Reads go
 * through AzureCommonBase.GetTableDataSingleAsync or a whole-partition query, and the blob methods
 * wrap BlobHelper in the same log-and-return-false style. The access checks run a write, read,
 * update and delete sequence against a test row or blob folder, and report the first step that
 * failed as an enum value.
 */
using AzureConnector.Core.Azure.Storage.Blob;
using AzureConnector.Core.Azure.Storage.Table;
using Azure;
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Proxy;
using Logger = Umbrella.Common.Log.Logger;

namespace Umbrella.Common.Util.Azure
{
    /// <summary>
    /// Common class of Azure
    /// </summary>
    public static class AzureCommon
    {
        /// <summary>
        /// Upload table
        /// </summary>
        /// <param name="profile">Azure profile</param>
        /// <param name="proxy">Proxy configuration</param>
        /// <param name="entities">Table entity list</param>
        /// <param name="appId">Request Source</param>
        /// <returns></returns>
        public static async Task<bool> UploadTableAsync(
            ConfigurationSectionAzureProfile profile,
            ConfigurationSectionProxy proxy,
            IEnumerable<BradminTableEntity> entities,
            string appId = "BRAdmin")
        {
            // The try also covers building the Uri and the proxy, so a malformed TableUri ends as
            // a logged false rather than an exception reaching the caller.
            try
            {
                // A null profile or an empty TableUri returns false without logging anything, so
                // the bool alone doesn't tell a caller whether the upload was attempted.
                if (profile == null) return false;
                if (string.IsNullOrEmpty(profile.TableUri)) return false;

                // Create table object
                var reqClient = new TableHelper(new Uri(profile.TableUri), ProxyHelper.CreateWebProxy(proxy), appId);

                // Do upload(Insert or Merge)
                (IEnumerable<Response> results, string error) = await reqClient.InsertOrMergeBatchAsync(entities, CancellationToken.None).ConfigureAwait(false);
                // A null result list means the batch call failed as a whole; the helper's error
                // text is logged with the method names to show where it came from.
                if (results == null)
                {
                    Logger.Error(LogCategory.Azure, $"{nameof(UploadTableAsync)}:{nameof(reqClient.InsertOrMergeBatchAsync)}, {error}");
                    return false;
                }

                // The sequence is materialized once so the null check, the status check and the
                // filtering below enumerate the same results only one time.
                var resultList = results.ToList();
                // One null entry fails the whole upload, even when every other response in the
                // batch came back.
                if (resultList.Any(x => x == null))
                {
                    Logger.Error(LogCategory.Azure, $"Upload table: The results include the null.");
                    return false;
                }
                // Responses other than 204 No Content are only logged at debug level with their
                // reason phrase and don't change the result. For example, statuses 204, 204 and
                // 409 give one debug line and the method still returns true.
                if (resultList.Any(x => x.Status != 204)) resultList.Where(x => x.Status != 204).ToList().ForEach(x => Logger.Debug(LogCategory.Azure, $"Upload table: {x.ReasonPhrase}"));

                Logger.Debug(LogCategory.Azure, $"{nameof(UploadTableAsync)}:{nameof(reqClient.InsertOrMergeBatchAsync)}, Success");
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return false;
            }

            // Reaching here means the batch returned a non-null list with no null entries.
            return true;
        }

        /// <summary>
        /// Update client settings
        /// </summary>
        /// <param name="partitionKey">Partition key</param>
        /// <param name="config">ConfigurationControl</param>
        /// <returns></returns>
        public static async Task<bool> UpdateTableClientAsync(string partitionKey, ConfigurationControl config)
        {
            // A null config or a null profile list throws inside the try, and the method then
            // returns false after logging.
            try
            {
                // Only the first configured Azure profile is used; with no profiles the method
                // returns false without uploading.
                var profile = config.SectionAzureProfile.FirstOrDefault();
                if (profile == null) return false;

                // Edge Client settings
                var edgeClientSettings = new ClientSetting
                {
                    SectionPreference = config.SectionPreferences,
                    SectionSnmp = config.SectionSnmp,
                    SectionProxy = config.SectionProxy,
                    SectionDeviceTarget = config.SectionDeviceTarget,
                    SectionDeviceTargetSchedule = config.SectionDeviceTargetSchedule,
                    ClientVersion = AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath)
                };

                // The row key is the profile's client id, so every call for the same client and
                // partition addresses the same row instead of adding new ones. The settings travel
                // as one JSON string in NotifyParameter.
                var edgeAppSetting = new BradminTableEntity
                {
                    PartitionKey = partitionKey,
                    RowKey = profile.ModeClientId,
                    NotifyParameter = JsonUtil.Serialize(edgeClientSettings),
                    Source = profile.ModeClientName
                };

                // The helper takes a batch, so the single row is wrapped in a list.
                var entities = new List<BradminTableEntity>() { edgeAppSetting };
                // A failed upload makes this method return false.
                if (!await UploadTableAsync(profile, config.SectionProxy, entities, AzureUtil.AppIdEdgeClient).ConfigureAwait(false)) return false;

                // Logged only after UploadTableAsync reported success; its own failures were
                // already logged inside it.
                Logger.Debug(LogCategory.Azure, $"{nameof(UpdateTableClientAsync)}:{nameof(UploadTableAsync)}, Success");
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return false;
            }
            // True only when the upload above returned true and nothing threw.
            return true;
        }

        /// <summary>Uploads this client's settings under the client partition (the service's form).</summary>
        public static Task<bool> UpdateTableClientAsync(ConfigurationControl config) => UpdateTableClientAsync(AzureUtil.PartitionKeyClient, config);

        /// <summary>Uploads the devices as the rows the master reads its cloud devices from (the registration partition).</summary>
        public static Task<bool> UpdateTableDeviceDataAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<DeviceData> devs)
            => UpdateTableDeviceDataAsync(profile, proxy, AzureUtil.PartitionKeyRegistration, devs);

        /// <summary>
        /// Uploads the devices a discovery, refresh or addition found (registration partition), each
        /// row stamped with the upload time; false when the profile has no table or the upload failed.
        /// </summary>
        public static async Task<bool> UpdateDateAndUploadDevicesAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<DeviceData> devs)
        {
            // The null-conditional also covers a null profile. A null device list returns false,
            // while an empty list goes on to the upload.
            if (string.IsNullOrEmpty(profile?.TableUri) || devs == null) return false;
            // One timestamp is taken before the loop, so every device in the batch gets the same
            // LastUpdateDate.
            var now = DateTimeOffset.Now;
            // The caller's DeviceData objects are changed in place, so they keep the new date
            // after the call, whether or not the upload succeeds.
            devs.ForEach(x => x.LastUpdateDate = now);
            // This goes through the registration-partition overload, which also stamps the
            // edge-client fields before serializing.
            return await UpdateTableDeviceDataAsync(profile, proxy, devs).ConfigureAwait(false);
        }

        /// <summary>Writes the start time of this client's discovery (or refresh) into its progress row.</summary>
        public static Task<bool> UpdateStartTimeAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, bool isRefresh = false)
            => UpdateClientProgressAsync(profile, proxy, p => { if (isRefresh) p.RefreshStartTime = DateTimeOffset.Now; else p.DiscoverStartTime = DateTimeOffset.Now; });

        /// <summary>Writes the end time of this client's discovery (or refresh) into its progress row.</summary>
        public static Task<bool> UpdateEndTimeAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, bool isRefresh = false)
            => UpdateClientProgressAsync(profile, proxy, p => { if (isRefresh) p.RefreshEndTime = DateTimeOffset.Now; else p.DiscoverEndTime = DateTimeOffset.Now; });

        /// <summary>
        /// Shared by UpdateStartTimeAsync and UpdateEndTimeAsync. It reads this client's progress
        /// row, lets the delegate set one time field, serializes the whole progress object again
        /// and uploads it under the same keys.
        /// </summary>
        private static async Task<bool> UpdateClientProgressAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, Action<ClientProgressData> update)
        {
            // Without a table address nothing is read or written.
            if (string.IsNullOrEmpty(profile?.TableUri)) return false;
            try
            {
                // The row keeps the other times: it is read, one time is set, and it is written back.
                var (entity, _) = await AzureCommonBase.GetTableDataSingleAsync(profile.TableUri, proxy, AzureUtil.PartitionKeyClientProgress, profile.ModeClientId, AzureUtil.AppIdEdgeClient).ConfigureAwait(false);
                // When the row is missing, has no Progress text, or deserializes to null, a fresh
                // object is used, so the first write creates the row with only the one time set.
                // The read error is discarded above, so a failed read is handled the same way as a
                // missing row.
                var progress = (entity?.Progress == null ? null : JsonUtil.Deserialize<ClientProgressData>(entity.Progress)) ?? new ClientProgressData();
                // The delegate mutates the object in place; for example, UpdateEndTimeAsync with
                // isRefresh true sets only RefreshEndTime and leaves the discover times as read.
                update(progress);
                // The same partition and row key as the read, so the write replaces the values
                // that were just read.
                var row = new BradminTableEntity { PartitionKey = AzureUtil.PartitionKeyClientProgress, RowKey = profile.ModeClientId, Progress = JsonUtil.Serialize(progress), Source = profile.ModeClientName };
                // The result is the upload's result; upload failures are logged inside
                // UploadTableAsync.
                return await UploadTableAsync(profile, proxy, new List<BradminTableEntity> { row }, AzureUtil.AppIdEdgeClient).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the Azure settings row of the profile's table (settings partition). Gives whether the
        /// read worked, whether the row exists, and the row.
        /// </summary>
        public static async Task<(bool isSucceeded, bool isExist, BradminTableEntity entity)> GetTableAzureSettingAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string appId)
        {
            // A missing profile or TableUri reports a failed read with no row.
            if (string.IsNullOrEmpty(profile?.TableUri)) return (false, false, null);
            // The settings row is addressed by the settings partition and the Azure row key, the
            // same pair UpdateTableAzureSettingsAsync writes with its default partition.
            var (entity, error) = await AzureCommonBase.GetTableDataSingleAsync(profile.TableUri, proxy, AzureUtil.PartitionKeySettings, AzureUtil.RowKeyAzure, appId).ConfigureAwait(false);
            // The read counts as successful when a row came back or when no error text was given.
            // For example, (null, "timeout") gives (false, false, null), (null, "") gives (true,
            // false, null) and (row, any) gives (true, true, row).
            return (entity != null || string.IsNullOrEmpty(error), entity != null, entity);
        }

        /// <summary>Uploads the collected device logs, one row per log, under the log partition keyed by device.</summary>
        public static Task<bool> UpdateTableDeviceLogAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<Data.DeviceLog.DeviceLogData> logs)
            => UploadDeviceRowsAsync(profile, proxy, AzureUtil.PartitionKeyLog, (logs ?? new List<Data.DeviceLog.DeviceLogData>()).Select(x => (x.MachineId, JsonUtil.Serialize(x))));

        /// <summary>Uploads the device status results, one row per device, under the status partition.</summary>
        public static Task<bool> UpdateTableDeviceNotificationAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<Data.Notification.DeviceStatusScenarioResult> results)
            => UploadDeviceRowsAsync(profile, proxy, AzureUtil.PartitionKeyStatus, (results ?? new List<Data.Notification.DeviceStatusScenarioResult>()).Select(x => (x.DeviceId, JsonUtil.Serialize(x))));

        /// <summary>
        /// Shared by the log and status uploads. Each (device id, JSON) pair becomes one row with
        /// the device id as both row key and DeviceId, tagged with this client's name and id.
        /// </summary>
        private static async Task<bool> UploadDeviceRowsAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string partitionKey, IEnumerable<(string deviceId, string json)> rows)
        {
            // A missing table address returns false even when there is nothing to upload.
            if (string.IsNullOrEmpty(profile?.TableUri)) return false;
            // Items with a null or empty device id are dropped before the rows are built.
            var entities = rows.Where(x => !string.IsNullOrEmpty(x.deviceId))
                .Select(x => new BradminTableEntity { PartitionKey = partitionKey, RowKey = x.deviceId, DeviceId = x.deviceId, NotifyParameter = x.json, Source = profile.ModeClientName, ClientId = profile.ModeClientId })
                .ToList();
            // When no rows remain, the method returns true without contacting the table. For
            // example, a null log list becomes an empty sequence and counts as success.
            return !entities.Any() || await UploadTableAsync(profile, proxy, entities, AzureUtil.AppIdEdgeClient).ConfigureAwait(false);
        }

        /// <summary>
        /// Update table of device data from edge client
        /// </summary>
        /// <param name="profile">The azure profile uploaded to the client</param>
        /// <param name="proxy">Proxy section</param>
        /// <param name="partitionKey">Partition key</param>
        /// <param name="devs">The device data list to upload</param>
        /// <returns></returns>
        public static async Task<bool> UpdateTableDeviceDataAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string partitionKey, List<DeviceData> devs)
        {
            // A null device list throws inside the try, and the method then returns false after
            // logging.
            try
            {
                // Checked before the loop because the loop reads the profile's fields.
                if (profile == null) return false;

                // The caller's devices are stamped in place with the edge-client connection type
                // and the profile's client name, client id and profile name, so the serialized
                // JSON carries them and the caller's objects keep them after the call.
                devs.ForEach(x =>
                {
                    x.ConnectionType = ConnectionType.EdgeClient;
                    x.EdgeClientName = profile.ModeClientName;
                    x.EdgeClientId = profile.ModeClientId;
                    x.AzureProfile = profile.ProfileName;
                });

                // The Select is lazy; each device is serialized only when AddRange enumerates it
                // below. The row key is the MachineId, and Source is set to the client partition
                // key constant for every row.
                var uploadTargetsEntities = devs.Select(x => new BradminTableEntity()
                {
                    PartitionKey = partitionKey,
                    RowKey = x.MachineId,
                    NotifyParameter = JsonUtil.Serialize(x),
                    Source = AzureUtil.PartitionKeyClient
                });

                // Copying into a list forces the serialization and gives UploadTableAsync a
                // materialized batch.
                var entities = new List<BradminTableEntity>();
                entities.AddRange(uploadTargetsEntities);
                // Failures are logged and make this method return false.
                return await UploadTableAsync(profile, proxy, entities, AzureUtil.AppIdEdgeClient).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Update table of Azure settings
        /// </summary>
        /// <param name="profile">The azure profile uploaded to the client</param>
        /// <param name="proxy">Proxy section</param>
        /// <param name="partitionKey">Partition key</param>
        /// <returns></returns>
        public static async Task<bool> UpdateTableAzureSettingsAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string partitionKey = null)
        {
            // A null partition falls back to the settings partition, so by default this writes the
            // row that GetTableAzureSettingAsync reads.
            partitionKey = partitionKey ?? AzureUtil.PartitionKeySettings;
            try
            {
                if (profile == null) return false;

                // Only the four interval values of the profile are published, each call stamped
                // with the current local time and offset.
                var azureSettings = new AzureSettings
                {
                    ConnectionLogInterval = profile.ConnectionLogInterval,
                    ClientNetworkInterval = profile.ClientNetworkInterval,
                    ClientUsbInterval = profile.ClientUsbInterval,
                    ConnectionPollingInterval = profile.ConnectionPollingInterval,
                    UpdateDateTime = DateTimeOffset.Now
                };

                // There is a single settings row per partition, fixed by the Azure row key, so
                // each call addresses that row.
                var entity = new BradminTableEntity()
                {
                    PartitionKey = partitionKey,
                    RowKey = AzureUtil.RowKeyAzure,
                    NotifyParameter = JsonUtil.Serialize(azureSettings),
                    Source = string.Empty
                };

                // The batch holds this one settings row.
                var uploadTableEntitys = new List<BradminTableEntity>();
                uploadTableEntitys.Add(entity);
                // UploadTableAsync logs its own failures, so nothing more is logged here on false.
                return await UploadTableAsync(profile, proxy, uploadTableEntitys, AzureUtil.AppIdEdgeClient).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Update all template entities to storage table
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="proxy"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateTableTemplateAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy)
        {
            // Unlike most methods here, a null profile is logged as an error before returning
            // false.
            try
            {
                // Checked up front so the three uploads below never run without a profile.
                if (profile == null)
                {
                    Logger.Error(LogCategory.Azure, "Upload table template failed: profile is null");
                    return false;
                }

                #region ** Registration Table **
                // Three template rows, one each in the registration, log and status partitions,
                // all under the template device id. They are uploaded one at a time in that order,
                // and the first failure stops the sequence, leaving the earlier rows already
                // written.
                var registration = new BradminTableEntity()
                {
                    PartitionKey = AzureUtil.PartitionKeyRegistration,
                    RowKey = AzureUtil.DeviceIdTemplate,
                    NotifyParameter = AzureUtil.GetTemplateRegistration(),
                    Source = AzureUtil.SourceTemplate
                };

                var uploadRegistrationEntity = new List<BradminTableEntity>() { registration };
                if (!await UploadTableAsync(profile, proxy, uploadRegistrationEntity, AzureUtil.AppIdEdgeClient).ConfigureAwait(false))
                {
                    Logger.Error(LogCategory.Azure, "Upload table template failed: registration");
                    return false;
                };
                #endregion

                #region ** Log Table **
                // Second step; it runs only after the registration template was uploaded.
                var log = new BradminTableEntity()
                {
                    PartitionKey = AzureUtil.PartitionKeyLog,
                    RowKey = AzureUtil.DeviceIdTemplate,
                    NotifyParameter = AzureUtil.GetTemplateLog(),
                    Source = AzureUtil.SourceTemplate
                };

                var uploadLogEntity = new List<BradminTableEntity>() { log };
                if (!await UploadTableAsync(profile, proxy, uploadLogEntity, AzureUtil.AppIdEdgeClient).ConfigureAwait(false))
                {
                    Logger.Error(LogCategory.Azure, "Upload table template failed: log");
                    return false;
                };
                #endregion

                #region ** Status Table **
                // The status template has an empty Source and also fills Progress, unlike the
                // other two templates.
                var status = new BradminTableEntity()
                {
                    PartitionKey = AzureUtil.PartitionKeyStatus,
                    RowKey = AzureUtil.DeviceIdTemplate,
                    NotifyParameter = AzureUtil.GetTemplateStatus(),
                    Source = string.Empty,
                    Progress = AzureUtil.ProgressTemplate
                };

                var uploadStatusEntity = new List<BradminTableEntity>() { status };
                if (!await UploadTableAsync(profile, proxy, uploadStatusEntity, AzureUtil.AppIdEdgeClient).ConfigureAwait(false))
                {
                    Logger.Error(LogCategory.Azure, "Upload table template failed: status");
                    return false;
                };
                #endregion

                // Reached only when all three uploads reported success.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Delete table entity
        /// </summary>
        /// <param name="profile">Azure profile</param>
        /// <param name="proxy">Proxy configuration</param>
        /// <param name="entities">Table entity list</param>
        /// <param name="appId">Request source</param>
        /// <returns></returns>
        /// <summary>
        /// Reads the device-log rows the edge clients left in the profile's table (used by
        /// 002). The flag is false when the table could not be read; each row is paired with
        /// true.
        /// </summary>
        public static Task<(bool, List<(bool, BradminTableEntity)>)> GetTableDeviceLogAsync(ConfigurationSectionAzureProfile profile, IWebProxy proxy, string appId)
        {
            // The call passes the caller's app id through unchanged.
            return GetTablePartitionAsync(profile, proxy, AzureUtil.PartitionKeyLog, appId);
        }

        /// <summary>
        /// Reads the device-status rows the edge clients left in the profile's table (used by
        /// 002), as GetTableDeviceLogAsync does for the logs.
        /// </summary>
        public static Task<(bool, List<(bool, BradminTableEntity)>)> GetTableDeviceNotificationAsync(ConfigurationSectionAzureProfile profile, IWebProxy proxy, List<Data.Notification.DeviceStatusScenarioResult> devList)
        {
            // The status partition is read with the edge-client app id; the list argument is not
            // passed on.
            return GetTablePartitionAsync(profile, proxy, AzureUtil.PartitionKeyStatus, AzureUtil.AppIdEdgeClient);
        }

        /// <summary>
        /// Returns every row of one partition, each paired with true. Any failure returns false
        /// with an empty list, so callers can iterate the list without a null check.
        /// </summary>
        private static async Task<(bool, List<(bool, BradminTableEntity)>)> GetTablePartitionAsync(ConfigurationSectionAzureProfile profile, IWebProxy proxy, string partitionKey, string appId)
        {
            // A missing table address counts as a failed read.
            if (string.IsNullOrEmpty(profile?.TableUri)) return (false, new List<(bool, BradminTableEntity)>());

            try
            {
                // The proxy is used as given; it is not built from proxy settings as in the upload
                // path.
                var rows = await new TableHelper(new Uri(profile.TableUri), proxy, appId).GetEntityAsync<BradminTableEntity>(partitionKey).ConfigureAwait(false);
                // TableHelper gives null when the query failed.
                return rows == null ? (false, new List<(bool, BradminTableEntity)>()) : (true, rows.Select(x => (true, x)).ToList());
            }
            catch (Exception ex)
            {
                // An exception, for example from a malformed TableUri, is logged and reported the
                // same way as a failed query.
                Logger.Error(LogCategory.Azure, ex.Message);
                return (false, new List<(bool, BradminTableEntity)>());
            }
        }

        /// <summary>
        /// Unlike the upload methods, this body has no try/catch, so a malformed TableUri or an
        /// exception from the helper propagates to the caller.
        /// </summary>
        public static async Task<bool> DeleteTableAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<BradminTableEntity> entities, string appId = "BRAdmin")
        {
            if (profile == null) return false;
            if (string.IsNullOrEmpty(profile.TableUri)) return false;

            var reqClient = new TableHelper(new Uri(profile.TableUri), ProxyHelper.CreateWebProxy(proxy), appId);
            // The results are materialized so they can be paired with the entities below.
            var results = (await reqClient.DeleteBatchAsync(entities, CancellationToken.None).ConfigureAwait(false)).ToList();

            // Zip pairs entity and result by position and stops at the shorter sequence. For
            // example, three entities and two results check only the first two entities.
            var res = entities.Zip(results, (entity, result) => (entity, result));

            // It stays true unless a paired result has a status other than 204.
            var funcResult = true;
            res.ToList().ForEach(x =>
            {
                // A non-204 status marks the call as failed, but the loop continues, so every
                // entity still gets logged.
                if (x.result.Status != 204)
                {
                    // Entities are identified in the log by DeviceId and RowKey.
                    Logger.Error(LogCategory.Azure, $"delete: {x.entity.DeviceId}, TID: {x.entity.RowKey}");
                    funcResult = false;
                }
                Logger.Debug(LogCategory.Azure, $"delete: {x.entity.DeviceId}, TID: {x.entity.RowKey}");
            });

            return funcResult;
        }

        /// <summary>
        /// Upload blob
        /// </summary>
        /// <param name="profile">Azure profile</param>
        /// <param name="proxy">Proxy configuration</param>
        /// <param name="blobFolder">Destination folder</param>
        /// <param name="localFilePath">local file path of the source</param>
        /// <returns></returns>
        public static async Task<bool> UploadBlobAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobFolder, string localFilePath)
        {
            // The try also covers building the Uri and the proxy from the profile's settings.
            try
            {
                // A missing profile, BlobUri, folder or local path returns false without logging
                // anything.
                if (profile == null) return false;
                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobFolder) || string.IsNullOrEmpty(localFilePath)) return false;

                // Create blob object
                var blobClient = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                (bool result, string error) = await blobClient.UploadFileFromFileAsync(blobFolder, localFilePath).ConfigureAwait(false);
                // A failure reported by the helper returns false. An exception is logged, and
                // the method also returns false.
                if (!result)
                {
                    // The helper's error text is logged with the method names.
                    Logger.Error(LogCategory.Azure, $"{nameof(UploadBlobAsync)}:{nameof(blobClient.UploadFileFromFileAsync)}, {error}");
                    return false;
                }

                // Logged only when the helper reported success.
                Logger.Debug(LogCategory.Azure, $"{nameof(UploadBlobAsync)}:{nameof(blobClient.UploadFileFromFileAsync)}, Success");
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return false;
            }
            // This is reached only after a successful upload.
            return true;
        }

        /// <summary>
        /// Delete blob file
        /// </summary>
        /// <param name="profile">Azure profile</param>
        /// <param name="proxy">Proxy configuration</param>
        /// <param name="blobPath">Full path of Blob</param>
        /// <returns></returns>
        public static async Task<bool> DeleteBlobFileAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobPath)
        {
            // As in the upload, building the client happens inside the try.
            try
            {
                if (profile == null) return false;
                // A missing BlobUri or blob path returns false without contacting storage.
                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobPath)) return false;

                // Create blob object
                var blobClient = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                (bool result, string error) = await blobClient.DeleteBlobFileAsync(blobPath).ConfigureAwait(false);

                // As with upload, an exception is logged and the method returns false.
                if (!result)
                {
                    // The blob path is part of the log line, so failed deletes can be traced per
                    // file.
                    Logger.Error(LogCategory.Azure, $"{nameof(DeleteBlobFileAsync)}:{nameof(blobClient.DeleteBlobFileAsync)} = {blobPath}, {error}");
                    return false;
                }

                // The success line also names the deleted path.
                Logger.Debug(LogCategory.Azure, $"{nameof(DeleteBlobFileAsync)}:{nameof(blobClient.DeleteBlobFileAsync)} = {blobPath}, Success");
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return false;
            }

            // Reached only after the helper reported success.
            return true;
        }

        /// <summary>
        /// Download file from Azure Blob
        /// </summary>
        /// <param name="profile">Azure profile</param>
        /// <param name="proxy">Proxy configuration</param>
        /// <param name="blobPath">Target blob path (Full path).</param>
        /// <param name="destFolder">Destination folder to save.</param>
        /// <returns></returns>
        public static async Task<(bool, string)> DownloadToFileAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobPath, string destFolder)
        {
            // Every failure returns an empty string as the path, never null.
            try
            {
                // A missing profile, BlobUri or blob path stops here; destFolder is passed on to
                // the helper without a check.
                if (profile == null) return (false, string.Empty);
                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobPath)) return (false, string.Empty);

                // Create blob object
                var blobClient = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                // The helper reports where it saved the file, and that path is what the caller
                // gets back.
                var (funcResult, path, error) = await blobClient.DownloadToFileAsync(blobPath, destFolder).ConfigureAwait(false);

                if (!funcResult)
                {
                    // A helper failure is logged with its error text, and the caller gets no path.
                    Logger.Error(LogCategory.Azure, $"{nameof(DownloadToFileAsync)}:{nameof(blobClient.DownloadToFileAsync)}, {error}");
                    return (false, string.Empty);
                }

                Logger.Debug(LogCategory.Azure, $"{nameof(DownloadToFileAsync)}:{nameof(blobClient.DownloadToFileAsync)}, Success, Path:{path}");
                // The path returned is the one the helper produced, not one built here from
                // destFolder.
                return (true, path);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return (false, string.Empty);
            }
        }

        /// <summary>
        /// Probes a table address with a full cycle on a throwaway row in the test partition:
        /// insert, read back, replace, delete. It returns the first failing step with its error
        /// text, or Succeed with an empty string.
        /// </summary>
        public static async Task<(CheckAccessToTableResult, string)> CheckAccessToTable(string uri, ConfigurationSectionProxy proxy)
        {
            try
            {
                // This instance exists only to test the address. Keeping it in its own try lets a
                // construction failure be reported as UriError, while later exceptions become
                // InternalError.
                new TableHelper(new Uri(uri), ProxyHelper.CreateWebProxy(proxy), AzureUtil.AppIdEdgeClient);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, $"[Table check test] Create table failed(Possibly invalid uri): {ex.Message}");
                // The exception message goes back as the error text.
                return (CheckAccessToTableResult.UriError, ex.Message);
            }

            try
            {
                // A fresh helper is built for the steps themselves.
                var table = new TableHelper(new Uri(uri), ProxyHelper.CreateWebProxy(proxy), AzureUtil.AppIdEdgeClient);

                // #1: Add Entity to table
                var connectionCheckEntity = new BradminTableEntity()
                {
                    PartitionKey = AzureUtil.PartitionKeyTest,
                    RowKey = Guid.NewGuid().ToString(), //Use latest guid to avoid duplicate
                    NotifyParameter = AzureUtil.NotifyParameterAdd
                };
                // ConfigureAwait(true) here and in the steps below resumes on the captured
                // context, unlike the ConfigureAwait(false) used by the other methods. A null
                // result means the insert failed.
                var (writeResult, writeResultError) = await table.InsertAsync(connectionCheckEntity).ConfigureAwait(true);
                if (writeResult == null)
                {
                    Logger.Error(LogCategory.Azure, $"[Table check test] Add entity to table failed: {writeResultError}");
                    return (CheckAccessToTableResult.AddError, writeResultError);
                }
                Logger.Inform(LogCategory.Azure, $"[Table check test] Add entity to table succeed.");

                // #2: Read entity from table and change notifyparameter from Add to update
                var (readResult, readResultError) = await table.GetSingleEntity<BradminTableEntity>(connectionCheckEntity.PartitionKey, connectionCheckEntity.RowKey).ConfigureAwait(true);
                // The row is read back by the same partition and row key that were just inserted.
                if (readResult == null)
                {
                    Logger.Error(LogCategory.Azure, $"[Table check test] Read entity from table failed: {readResultError}");
                    return (CheckAccessToTableResult.ReadError, readResultError);
                }
                Logger.Inform(LogCategory.Azure, $"[Table check test] Read entity from table succeed.");

                // #3: Update Entity of table
                readResult.NotifyParameter = "update";
                // The entity that was read back is the one replaced, after its NotifyParameter was
                // changed.
                var (updateResult, updateResultError) = await table.ReplaceAsync(readResult).ConfigureAwait(true);
                if (updateResult == null)
                {
                    Logger.Error(LogCategory.Azure, $"[Table check test] Update entity from table failed: {updateResultError}");
                    return (CheckAccessToTableResult.UpdateError, updateResultError);
                }
                Logger.Inform(LogCategory.Azure, $"[Table check test] Update entity from table succeed.");

                // #4: Delete Entity of table
                var (deleteResult, deleteResultError) = await table.Delete(new List<BradminTableEntity>() { readResult }).ConfigureAwait(true);
                // A failure at the read, update or delete step returns at once, so the test row
                // already inserted stays in the test partition.
                if (deleteResult == null)
                {
                    Logger.Error(LogCategory.Azure, $"[Table check test] Delete entity from table failed: {deleteResultError}");
                    return (CheckAccessToTableResult.DeleteError, deleteResultError);
                }
                Logger.Inform(LogCategory.Azure, $"[Table check test] Delete entity from table succeed.");

                // Succeed comes with an empty error string.
                return (CheckAccessToTableResult.Succeed, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, $"[Table check test] Internal error: {ex.Message}");
                return (CheckAccessToTableResult.InternalError, ex.Message);
            }
        }

        /// <summary>
        /// Probes a blob address by uploading a local file into a GUID folder, uploading it again,
        /// listing the mode folder, downloading the file to a temp folder, deleting that download
        /// and then deleting the listed blobs. The first failing step is returned with its error
        /// text.
        /// </summary>
        public static async Task<(CheckAccessToBlobResult, string)> CheckAccessToBlob(string uri, ConfigurationControl config)
        {
            try
            {
                // Only tests that the client can be built; a null config also fails here and is
                // reported as UriError.
                new BlobHelper(new Uri(uri), ProxyHelper.CreateWebProxy(config.SectionProxy));
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, $"[Blob check test] Create blob failed(Possibly invalid uri): {ex.Message}");
                return (CheckAccessToBlobResult.UriError, ex.Message);
            }

            try
            {
                var blob = new BlobHelper(new Uri(uri), ProxyHelper.CreateWebProxy(config.SectionProxy));
                // Master and client checks use separate subfolders, chosen from the configured
                // mode.
                var modeName = config.SectionAzureConnect.Mode == ModeFilter.Master ? "master" : "client";
                // The random folder name keeps this run's blobs and temp download apart from
                // earlier runs.
                var randDir = Guid.NewGuid().ToString();
                var blobFolderPath = $"temp/checkaccess/{modeName}";
                // The file to upload is Agentoid.dat in the installation folder, or in the current
                // directory when no installation folder is found; it must exist for the first step
                // to pass.
                var localFilePath = System.IO.Path.GetFullPath(AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath) ?? ".") + @"\Agentoid.dat";
                // The download goes to a per-run folder under the system temp path.
                var localTempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bradmin", randDir);

                // #1: Upload random folder/file to blob
                (bool createResult, var createResultError) = await blob.UploadFileFromFileAsync($"{blobFolderPath}/{randDir}", localFilePath).ConfigureAwait(true);
                // The upload goes into the GUID folder; the download step below expects the file
                // there under its own name.
                if (!createResult)
                {
                    Logger.Error(LogCategory.Azure, $"[Blob check test] Upload file to blob failed: {createResultError}");
                    return (CheckAccessToBlobResult.CreateError, createResultError);
                }
                Logger.Inform(LogCategory.Azure, $"[Blob check test] Upload file to blob succeed.");

                // #2: Overwrite files
                var (writeResult, writeResultError) = await blob.UploadFileFromFileAsync($"{blobFolderPath}/{randDir}", localFilePath).ConfigureAwait(true);
                // The same upload is repeated to test overwriting a blob that already exists.
                if (!writeResult)
                {
                    Logger.Error(LogCategory.Azure, $"[Blob check test] Overwrite file in blob failed: {writeResultError}");
                    return (CheckAccessToBlobResult.WriteError, writeResultError);
                }
                Logger.Inform(LogCategory.Azure, $"[Blob check test] Overwrite file in blob succeed.");

                // #3: Get blob list
                (var listResult, var listResultError) = blob.GetBlobFilePathsByRootFolder(blobFolderPath);
                // The listing is synchronous and covers the whole mode folder, not just this run's
                // GUID folder, so the delete step removes every blob listed under it.
                if (listResult == null)
                {
                    Logger.Error(LogCategory.Azure, $"[Blob check test] Get file from blob failed: {listResultError}");
                    return (CheckAccessToBlobResult.ListError, listResultError);
                }
                Logger.Inform(LogCategory.Azure, $"[Blob check test] Get file from blob succeed.");

                // #4: Download blob to temporary file
                var (downloadResult, downloadPath, downloadError) = await blob.DownloadToFileAsync($"{blobFolderPath}/{randDir}/Agentoid.dat", localTempPath).ConfigureAwait(true);
                // The download targets the blob uploaded in the first steps.
                if (!downloadResult)
                {
                    Logger.Error(LogCategory.Azure, $"[Blob check test] Download file from blob failed: {downloadError}");
                    return (CheckAccessToBlobResult.ReadError, downloadError);
                }
                Logger.Inform(LogCategory.Azure, $"[Blob check test] Download file from blob succeed.");

                // #5: Delete downloaded temp file
                if (FileUtil.DeleteFileAndParentFolder(downloadPath) != FileUtil.DeleteFileAndParentFolderResult.Succeed)
                {
                    // The downloaded file and its parent GUID folder are removed. A failure here
                    // is reported as InternalError even though every blob step worked, and the
                    // uploaded blobs are not deleted.
                    Logger.Error(LogCategory.Azure, $"[Blob check test] Delete downloaded temp file failed.");
                    return (CheckAccessToBlobResult.InternalError, "Delete downloaded temp file failed.");
                }

                // #6: Delete blob files
                foreach (var p in listResult)
                {
                    (var deleteResult, var deleteResultError) = await blob.DeleteBlobFileAsync(p).ConfigureAwait(true);
                    // The first failed delete stops the loop, and the remaining listed blobs stay
                    // in storage.
                    if (!deleteResult)
                    {
                        Logger.Error(LogCategory.Azure, $"[Blob check test] Delete file from blob failed: {deleteResultError}");
                        return (CheckAccessToBlobResult.DeleteError, deleteResultError);
                    }
                }
                Logger.Inform(LogCategory.Azure, $"[Blob check test] Delete file from blob succeed.");

                // Reached only after the download was removed and every listed blob was deleted.
                return (CheckAccessToBlobResult.Succeed, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, $"[Blob check test] Internal error: {ex.Message}");
                return (CheckAccessToBlobResult.InternalError, ex.Message);
            }
        }

        /// <summary>
        /// The service's access check for the programs: with the settings (config) the blob folder is
        /// checked, without them the table; the failed step comes back as the programs name it.
        /// </summary>
        public static async Task<(AccessCheckResult, string)> CheckAccess(string uri, ConfigurationSectionProxy proxy, ConfigurationControl config = null)
        {
            // When config is given, only the blob check runs, and it takes its proxy from config,
            // so the proxy argument is not used on this path.
            if (config != null)
            {
                var (blob, blobError) = await CheckAccessToBlob(uri, config).ConfigureAwait(false);
                switch (blob)
                {
                    // Success is returned here, not the OK value of the same enum.
                    case CheckAccessToBlobResult.Succeed: return (AccessCheckResult.Success, blobError);
                    case CheckAccessToBlobResult.CreateError:
                    // A failed first upload and a failed listing both map to NG_Directory.
                    case CheckAccessToBlobResult.ListError: return (AccessCheckResult.NG_Directory, blobError);
                    case CheckAccessToBlobResult.WriteError: return (AccessCheckResult.NG_Upload, blobError);
                    case CheckAccessToBlobResult.ReadError: return (AccessCheckResult.NG_Download, blobError);
                    case CheckAccessToBlobResult.DeleteError: return (AccessCheckResult.NG_Delete, blobError);
                    // UriError and InternalError fall through to Exception.
                    default: return (AccessCheckResult.Exception, blobError);
                }
            }
            // Without config, only the table check runs, with the given proxy.
            var (table, tableError) = await CheckAccessToTable(uri, proxy).ConfigureAwait(false);
            switch (table)
            {
                case CheckAccessToTableResult.Succeed: return (AccessCheckResult.Success, tableError);
                case CheckAccessToTableResult.AddError: return (AccessCheckResult.NG_Add, tableError);
                case CheckAccessToTableResult.ReadError: return (AccessCheckResult.NG_Read, tableError);
                case CheckAccessToTableResult.UpdateError: return (AccessCheckResult.NG_Update, tableError);
                case CheckAccessToTableResult.DeleteError: return (AccessCheckResult.NG_Delete, tableError);
                // UriError and InternalError again map to Exception.
                default: return (AccessCheckResult.Exception, tableError);
            }
        }

        /// <summary>
        /// Uploads the pictures this machine holds of the given models (one row per model, PNG as base64),
        /// for the master to fetch with the devices.
        /// </summary>
        public static Task<bool> UpdateTableDeviceImageAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<string> modelNames)
        {
            // Each model is handled once. Models with no picture (null) are dropped, and each
            // remaining picture goes in base64 into NotifyParameter under the model name as row
            // key.
            var entities = modelNames.Distinct()
                .Select(model => (model, picture: DevicePictureUtil.ConvertDevicePictureToBinary(model)))
                .Where(x => x.picture != null)
                .Select(x => new BradminTableEntity { PartitionKey = AzureUtil.PartitionKeyDeviceImage, RowKey = x.model, NotifyParameter = Convert.ToBase64String(x.picture) })
                .ToList();
            // When no model has a picture, the result is false without contacting the table,
            // unlike UploadDeviceRowsAsync, which reports an empty batch as success.
            return entities.Any() ? UploadTableAsync(profile, proxy, entities, AzureUtil.AppIdEdgeClient) : Task.FromResult(false);
        }

        /// <summary>
        /// Writes the register status into each device's row of its Azure profiles; per device, whether
        /// the write succeeded and the status it now has.
        /// </summary>
        public static async Task<Dictionary<string, (bool IsSuccess, RegisterStatus Status)>> UpdateTableDeviceProgressAsync(List<DeviceData> devs, RegisterStatus status, ConfigurationControl config)
        {
            // Keyed by MachineId; a device listed twice overwrites its earlier entry, so the last
            // one wins.
            var results = new Dictionary<string, (bool IsSuccess, RegisterStatus Status)>();
            foreach (var dev in devs)
            {
                // A device's profiles are those whose id is in its AzureProfiles list or equals
                // its AzureProfile.
                var profiles = config.SectionAzureProfile.Where(p => dev.AzureProfiles.Contains(p.ProfileId) || p.ProfileId == dev.AzureProfile).ToList();
                // The row carries only the status text in Progress, and the same row object is
                // uploaded to each profile.
                var row = new BradminTableEntity { PartitionKey = AzureUtil.PartitionKeyRegistration, RowKey = dev.MachineId, Progress = status.ToString() };
                // With no matching profile, ok starts false, so the device is reported as failed
                // and keeps its current status.
                var ok = profiles.Any();
                foreach (var profile in profiles)
                {
                    // The &= operator evaluates both sides, so every profile is still attempted
                    // after one fails. These uploads use the default app id of UploadTableAsync.
                    ok &= await UploadTableAsync(profile, config.SectionProxy, new[] { row }).ConfigureAwait(false);
                }
                // A device keeps the new status only when every profile accepted it. For example,
                // one success and one failure give (false, dev.RegisterStatus).
                results[dev.MachineId] = (ok, ok ? status : dev.RegisterStatus);
            }
            return results;
        }

        /// <summary>
        /// Result of checking access to a cloud folder, as the programs report it (OK, or the
        /// first step that failed).
        /// </summary>
        public enum AccessCheckResult
        {
            /// <summary>
            /// CheckAccess never returns this value; success is reported as Success.
            /// </summary>
            OK,
            NG_Directory,
            NG_Read,
            NG_Download,
            NG_Add,
            NG_Upload,
            NG_Overwrite,
            NG_Update,
            NG_Delete,
            NG_DownloadPathDoesNotExist,
            Exception,
            // used by 014
            Success
        }

        /// <summary>
        /// Result of checking access to table.
        /// </summary>
        public enum CheckAccessToTableResult
        {
            /// <summary>
            /// Each error value names the step in CheckAccessToTable where the test stopped.
            /// </summary>
            Succeed,
            UriError,
            AddError,
            ReadError,
            UpdateError,
            DeleteError,
            InternalError,
        }

        /// <summary>
        /// Result of checking access to blob.
        /// </summary>
        public enum CheckAccessToBlobResult
        {
            /// <summary>
            /// Each error value names the step in CheckAccessToBlob where the test stopped.
            /// </summary>
            Succeed,
            UriError,
            CreateError,
            WriteError,
            ListError,
            ReadError,
            DeleteError,
            InternalError,
        }
    }
}
