/*
 * Moves queued instant tasks between this program and an Azure table, and handles the Blob files
 * those tasks and their clients leave behind. Each row passes through progress states:
 * CreateScenarioFromAzureTableAsync picks up rows in the request state, builds scenarios from them
 * and marks them processing. UpdateInstantTaskResultAsync writes device results into processing
 * rows and marks them done. GetInstantTaskResultAsync and GetInstantTaskResultsAsync poll those
 * rows, and the single-row poll deletes a finished row once it has been read.
 * DeleteInstantTasksAsync and the maintenance methods remove rows, or JSON blobs, by transaction
 * ID or by age.
 */
using AzureConnector.Core.Azure.Storage.Blob;
using AzureConnector.Core.Azure.Storage.Table;
using Microsoft.Azure.Cosmos.Table;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using CallbackResult = Umbrella.Common.Data.Result.CallbackResult;

namespace Umbrella.PF.BusinessLogic.Azure
{
    /// <summary>
    /// Azureとの連携を行うハンドル
    /// </summary>
    public class Azure
    {
        /// <summary>
        /// Subfolder of the system temp path that receives every Blob download made by
        /// DownloadFileFromBlob.
        /// </summary>
        private static readonly string _tempFolder = "bradmin";

        /// <summary>
        /// Azure Tablesから実行待ちタスクのシナリオを生成する
        /// </summary>
        /// <param name="tableUri">AzureのTableのURI</param>
        /// <param name="blobUri">AzureのBlobのURI</param>
        /// <param name="proxy">プロキシ</param>
        /// <param name="deviceIds">デバイスIDのリスト</param>
        /// <param name="clientId">クライアントID</param>
        /// <returns>シナリオデータ</returns>
        public static async Task<List<DeviceActionScenarioData>> CreateScenarioFromAzureTableAsync(string tableUri,
            string blobUri,
            IWebProxy proxy,
            List<string> deviceIds,
            string clientId)
        {
            try
            {
                // Every TableHelper in this class is built with the same third argument, so all
                // methods read and write the same table.
                var table = new TableHelper(new Uri(tableUri), proxy, "BRAdmin");
                // Only rows in the instant-task partition whose progress is still the request
                // state are fetched. Rows already marked processing or done are not picked up
                // again on a later call.
                var entities = await GetEntities(table, deviceIds, AzureUtil.PartitionKeyInstanttask, AzureUtil.ProgressRequestTemplate).ConfigureAwait(false);
                // Rows queued for other client IDs are left untouched, so several clients can
                // share one table.
                var targetEntities = entities.Where(x => x.ClientId == clientId).ToList();

                if (!targetEntities.Any())
                {
                    // Returns before any Blob or table work, so an empty result costs only the one
                    // query.
                    return new List<DeviceActionScenarioData>();
                }

                // Scenarios are built before the rows are marked. A failure here throws into the
                // catch, which returns an empty list and leaves the rows in the request state.
                var scenarioList = await AzureScenarioUtil.CreateScenarioFromAzureEntitiesAsync(targetEntities, blobUri, proxy).ConfigureAwait(false);

                // Marking the rows processing hides them from the request-state query above. It
                // also makes them visible to UpdateInstantTaskResultAsync, which looks only for
                // processing rows.
                targetEntities.ForEach(x => x.Progress = AzureUtil.ProgressProcessingTemplate);

                var (result, errorMessage) = await table.InsertOrMergeBatchAsync(targetEntities, CancellationToken.None);
                if (result == null)
                {
                    Logger.Error(LogCategory.AzureUtil, $"Upload Status template:InsertOrMergeBatchAsync Error, {errorMessage}");
                    // The scenarios are still returned when the batch write fails, even though the
                    // rows remain in the request state in the table.
                    return scenarioList;
                }

                var resultList = result.ToList();

                // Only the first batch result is checked for status 204. A missing or different
                // status is logged and does not change the returned list.
                if (resultList.FirstOrDefault() == null || resultList.FirstOrDefault()?.Status != 204)
                {
                    Logger.Error(LogCategory.AzureUtil, $"Upload Status template: {resultList.FirstOrDefault()}");
                }

                return scenarioList;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.AzureUtil, ex.Message);
                // Any exception, including a malformed tableUri, yields an empty list rather than
                // reaching the caller.
                return new List<DeviceActionScenarioData>();
            }
        }

        /// <summary>
        /// 指定したBlobからシナリオに格納されている書き込み用データのファイルをダウンロードする。
        /// </summary>
        /// <param name="blobUri">AzureのBlobのURI</param>
        /// <param name="proxy">プロキシサーバ情報</param>
        /// <param name="blobPath">Blob上でのファイルの場所。</param>
        /// <returns>ダウンロードしたファイルのローカルパス</returns>
        public static async Task<string> DownloadFileFromBlob(string blobUri, IWebProxy proxy, string blobPath)
        {
            if (string.IsNullOrEmpty(blobPath))
            {
                // An empty or null blobPath means the scenario has no file to write, and the
                // caller gets an empty string instead of a path.
                return string.Empty;
            }

            var blob = new BlobHelper(new Uri(blobUri), proxy);
            // A new GUID is used as the file name on each call, so parallel downloads under the
            // temp folder never overwrite each other.
            var (result, localPath, errorMessage) = await blob.DownloadToFileAsync(blobPath, System.IO.Path.Combine(System.IO.Path.GetTempPath(), _tempFolder, Guid.NewGuid().ToString()));
            if (!result)
            {
                Logger.Error(LogCategory.AzureUtil, $"GetInstantTaskAndBlobFileAsync:DownloadToFileAsync, {errorMessage}");
                // On failure the caller receives an empty string, the same value as for a missing
                // blobPath, so it cannot tell the two apart.
                return string.Empty;
            }

            return localPath;
        }

        /// <summary>
        /// AzureTablesから指定期待値を取得する
        /// </summary>
        /// <param name="table"> AzureTablesの操作オブジェクト</param>
        /// <param name="deviceIds"> 機器IDのリスト </param>
        /// <param name="partitionKey"> PartitonKey </param>
        /// <param name="progress"> 進捗状態 </param>
        /// <returns>BradminTableEntityのリスト</returns>
        public static async Task<List<BradminTableEntity>> GetEntities(TableHelper table,
            List<string> deviceIds,
            string partitionKey,
            string progress)
        {
            // Filters first by progress, then by device ID. deviceIds is a List, so each Contains
            // check scans the list.
            return (await table.GetEntityAsync<BradminTableEntity>(partitionKey)).Where(x => x.Progress == progress).ToList()
                .Where(x => deviceIds.Contains(x.DeviceId)).ToList();
        }

        /// <summary>
        /// テーブルの実行結果を書き込む、
        /// </summary>
        /// <param name="tableUri">AzureのTableのURI</param>
        /// <param name="proxy">プロキシ</param>
        /// <param name="transactionIds">トランザクションIDのリスト</param>
        /// <param name="results">結果リスト</param>
        /// <param name="clientLog">クライアントログ</param>
        /// <returns>true:書き込み実行 false:対象なしまたは失敗</returns>
        public static async Task<bool> UpdateInstantTaskResultAsync(string tableUri, IWebProxy proxy, List<string> transactionIds, List<UmbrellaCallbackResult> results, ClientApplicationLog clientLog)
        {
            try
            {
                var table = new TableHelper(new Uri(tableUri), proxy, "BRAdmin");
                // Only rows already marked processing by CreateScenarioFromAzureTableAsync are
                // candidates for a result.
                var entities = (await table.GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyInstanttask)).Where(x => x.Progress == AzureUtil.ProgressProcessingTemplate).ToList();
                // Rows are matched by RowKey, which this class treats as the transaction ID
                // throughout.
                var targetEntities = entities.Where(x => transactionIds.Contains(x.RowKey)).ToList();
                if (!targetEntities.Any())
                {
                    Logger.Warn(LogCategory.AzureUtil, "UpdateInstantTaskResultAsync: targetEntities = 0");
                    // A false result here means no matching processing row was found, which is
                    // distinct from a write failure only in the log.
                    return false;
                }

                targetEntities.ForEach(x =>
                {
                    // The first result whose MachineId equals the row's DeviceId is used. A row
                    // without a matching result keeps the processing state, but it is still
                    // written back by the batch below.
                    var result = results.FirstOrDefault(y => y.MachineId == x.DeviceId);
                    if (result != null)
                    {
                        // The serialized result is what GetInstantTaskResultsAsync later parses
                        // back with int.TryParse.
                        x.NotifyParameter = JsonUtil.Serialize(result.Result);
                        x.Progress = AzureUtil.ProgressDoneTemplate;
                    }
                });

                if (clientLog != null)
                {
                    // The client log is attached to the first matched row only, so one log is
                    // stored per call however many devices are updated.
                    var entity = targetEntities.FirstOrDefault();
                    if (entity != null)
                    {
                        entity.Log = JsonUtil.Serialize(clientLog);
                    }
                }

                var (result1, errorMessage) = await table.InsertOrMergeBatchAsync(targetEntities, CancellationToken.None);
                if (result1 == null)
                {
                    Logger.Error(LogCategory.AzureUtil, $"UpdateInstantTaskResultAsync:InsertOrMergeBatchAsync Error, {errorMessage}");
                    // Only a null batch result counts as failure. A non-204 first status is logged
                    // below but still returns true.
                    return false;
                }

                var resultList = result1.ToList();

                if (resultList.FirstOrDefault() == null || resultList.FirstOrDefault()?.Status != 204)
                {
                    Logger.Error(LogCategory.AzureUtil, $"UpdateInstantTaskResultAsync: {resultList.FirstOrDefault()}");
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.AzureUtil, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// AzureTableから即時タスクの実行結果を返す
        /// </summary>
        /// <param name="tableUri">AzureのTableのURI</param>
        /// <param name="proxy">プロキシ</param>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="transactionId">トランザクションID</param>
        /// <returns>処理結果</returns>
        public static async Task<AzureUtil.AzureResult> GetInstantTaskResultAsync(string tableUri, IWebProxy proxy, string deviceId, string transactionId)
        {
            try
            {
                if (string.IsNullOrEmpty(tableUri))
                {
                    // A null or empty URI is reported as an error instead of letting the Uri
                    // constructor throw.
                    return AzureUtil.AzureResult.Error;
                }
                Uri url;
                try
                {
                    url = new Uri(tableUri);
                }
                catch
                {
                    // A malformed URI is reported as an error, just as an empty one is.
                    return AzureUtil.AzureResult.Error;
                }

                var table = new TableHelper(url, proxy, "BRAdmin");

                var (entity, errorMessage) = await table.GetSingleEntity<BradminTableEntity>(AzureUtil.PartitionKeyInstanttask, transactionId);
                // When no row with this transaction ID exists, this block is skipped and the
                // method reports Success. A row already deleted by an earlier poll therefore also
                // reads as finished.
                if (entity?.RowKey == transactionId)
                {
                    if (entity?.Progress == AzureUtil.ProgressRequestTemplate || entity?.Progress == AzureUtil.ProgressProcessingTemplate)
                    {
                        Logger.Debug(LogCategory.AzureUtil, $"wait: {deviceId}, TID: {transactionId}");
                        // The row stays in place while it is requested or processing, so the
                        // caller can poll again.
                        return AzureUtil.AzureResult.Waiting;
                    }

                    // Any other progress value, including done, counts as finished. The row is
                    // deleted so each result is consumed once.
                    var (result, errorM) = await table.Delete(new List<BradminTableEntity> { entity });
                    var resultList = result.ToList();
                    if (resultList.FirstOrDefault() == null || resultList.FirstOrDefault()?.Status != 204)
                    {
                        Logger.Error(LogCategory.AzureUtil, $"delete: {resultList.FirstOrDefault()}");
                        // When the delete is not confirmed with status 204, Error is returned even
                        // though the task itself finished.
                        return AzureUtil.AzureResult.Error;
                    }

                    Logger.Debug(LogCategory.AzureUtil, $"delete: {deviceId}, TID: {transactionId}");
                }

                Logger.Debug(LogCategory.AzureUtil, $"end: {deviceId}, TID: {transactionId}");

                return AzureUtil.AzureResult.Success;
            }
            catch (Exception ex)
            {
                // All exceptions map to Error without being logged.
                return AzureUtil.AzureResult.Error;
            }
        }

        /// <summary>
        /// AzureTableから即時タスクの実行結果を返す
        /// </summary>
        /// <param name="tableUri">AzureのTableのURI</param>
        /// <param name="proxy">プロキシ</param>
        /// <param name="deviceIds">デバイスID配列</param>
        /// <param name="transactionIds">トランザクションIDの配列</param>
        /// <returns>Tuple<デバイスID, 処理結果, 実行結果, azureログ></returns>
        public static async Task<List<(string deviceId, AzureUtil.AzureResult azureResult, CallbackResult result, ClientApplicationLog clientLog)>> GetInstantTaskResultsAsync(string tableUri, IWebProxy proxy, List<string> deviceIds, List<string> transactionIds)
        {
            if (string.IsNullOrEmpty(tableUri))
            {
                // With no table URI, every requested device is reported as Error with
                // NoResponseError and an empty log.
                return deviceIds.Select(x => (x, AzureUtil.AzureResult.Error, CallbackResult.NoResponseError, new ClientApplicationLog())).ToList();
            }

            var results = new Dictionary<string, (AzureUtil.AzureResult, CallbackResult, ClientApplicationLog)>();

            try
            {
                var table = new TableHelper(new Uri(tableUri), proxy, "BRAdmin");

                var entities = await table.GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyInstanttask);
                var existEntities = entities.ToList().Where(x => transactionIds.Contains(x.RowKey)).ToList();

                // Every transaction ID must have a row. If one is missing, or the list holds a
                // duplicate ID, all devices get Error instead of a partial answer.
                if (existEntities.Count != transactionIds.Count)
                {
                    Logger.Trace(LogCategory.AzureUtil, "existEntities.Count != transactionIds.Count");
                    // The failure result is built from deviceIds, not from the rows found, so
                    // every requested device appears in it.
                    return deviceIds.Select(x => (x, AzureUtil.AzureResult.Error, CallbackResult.NoResponseError, new ClientApplicationLog())).ToList();
                }

                foreach (var entity in existEntities)
                {
                    if (entity == null)
                    {
                        continue;
                    }

                    if (entity.Progress == AzureUtil.ProgressRequestTemplate || entity.Progress == AzureUtil.ProgressProcessingTemplate)
                    {
                        // A row still requested or processing is reported as Waiting with Success
                        // as a placeholder callback result.
                        Logger.Debug(LogCategory.AzureUtil, $"wait: {entity.DeviceId}, TID: {entity.RowKey}, Progress{entity.Progress}");
                        results.Add(entity.DeviceId, (AzureUtil.AzureResult.Waiting, CallbackResult.Success, new ClientApplicationLog()));
                        continue;
                    }

                    if (entity.Progress == AzureUtil.ProgressDoneTemplate)
                    {
                        // NotifyParameter is parsed as an integer CallbackResult. For example "0"
                        // is cast to the enum value 0, while unparsable text gives
                        // NoResponseError. A second row with the same DeviceId makes Add throw,
                        // and the catch then reports Error for every device.
                        results.Add(entity.DeviceId, int.TryParse(entity.NotifyParameter, out var result) ? (AzureUtil.AzureResult.Success, (CallbackResult)result, JsonUtil.Deserialize<ClientApplicationLog>(entity.Log)) : (AzureUtil.AzureResult.Success, CallbackResult.NoResponseError, JsonUtil.Deserialize<ClientApplicationLog>(entity.Log)));
                        continue;
                    }

                    // A row in any other progress state is only logged and is left out of the
                    // returned list.
                    Logger.Error(LogCategory.AzureUtil, $"wait: {entity.DeviceId}, TID: {entity.RowKey}, Progress{entity.Progress}");
                }

                // Only devices whose rows were waiting or done appear in the result. Unlike the
                // single-row poll, no rows are deleted here.
                return results.Select(x => (x.Key, x.Value.Item1, x.Value.Item2, x.Value.Item3 )).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.AzureUtil, ex.Message);
                return deviceIds.Select(x => (x, AzureUtil.AzureResult.Error, CallbackResult.NoResponseError, new ClientApplicationLog())).ToList();
            }
        }

        /// <summary>
        /// AzureTablesから指定した即時タスクを削除する
        /// </summary>
        /// <param name="tableUri">AzureのTableのURI</param>
        /// <param name="proxy">プロキシ</param>
        /// <param name="transactionIds">トランザクションIDのリスト</param>
        /// <returns>true:削除成功 false:失敗</returns>
        public static async Task<bool> DeleteInstantTasksAsync(string tableUri, IWebProxy proxy,
            List<string> transactionIds)
        {
            try
            {
                var url = new Uri(tableUri);
                var table = new TableHelper(url, proxy, "BRAdmin");
                var entities = (await table.GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyInstanttask));
                var existEntities = entities.ToList().Where(x => transactionIds.Contains(x.RowKey)).ToList();

                // A missing row is only traced. The rows that were found are still deleted.
                if (existEntities.Count != transactionIds.Count)
                {
                    Logger.Trace(LogCategory.AzureUtil, "existEntities.Count != transactionIds.Count");
                }

                // The result is true only when the delete of every found row is confirmed.
                return await DeleteTableAsync(table, existEntities);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.AzureUtil, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Azure Tablesから指定エンティティを削除する
        /// </summary>
        /// <param name="table">Azure Tables操作ハンドル</param>
        /// <param name="entityList">対象エンティティリスト</param>
        /// <returns>true:全件削除成功 false:失敗あり</returns>

        private static async Task<bool> DeleteTableAsync(TableHelper table, List<BradminTableEntity> entityList)
        {
            // Deletes all rows in one batch call. The returned results are assumed to be in the
            // same order as entityList.
            var resultList = (await table.DeleteBatchAsync(entityList)).ToList();
            // Zip pairs entities and results by position and stops at the shorter list. A result
            // missing at the end is therefore never checked.
            var combine = entityList.Zip(resultList, (entity, result) => (entity, result));
            var funcResult = true;
            // Every failure is logged, and the loop continues through the remaining rows instead
            // of stopping at the first one.
            combine.ForEach(x =>
            {
                if (x.result.Status != 204)
                {
                    Logger.Error(LogCategory.AzureUtil, "delete: " + x.entity.DeviceId + ", TID: " + x.entity.RowKey);
                    funcResult = false;
                }

                // The debug line is written for every row, including those already logged as
                // failed.
                Logger.Debug(LogCategory.AzureUtil, "delete: " + x.entity.DeviceId + ", TID: " + x.entity.RowKey);
            });

            return funcResult;
        }

        /// <summary>
        /// 定期メンテナンス : Azure Table　のインスタントタスクの削除を行う
        /// </summary>
        /// <param name="tableUri">AzureのTableのURI</param>
        /// <param name="proxy">プロキシ</param>
        /// <param name="validDays">有効期限</param>
        /// <returns>処理結果</returns>
        public static Task<AzureUtil.AzureResult> MaintenanceTaskInstantTaskAsync(string tableUri, IWebProxy proxy, uint validDays = 3)
            => MaintenanceTaskInstantTaskAsync(tableUri, proxy, TimeSpan.FromDays(validDays));

        /// <summary>
        /// 定期メンテナンス : the profile's instant tasks older than validPeriodHour hours are deleted.
        /// </summary>
        public static Task<AzureUtil.AzureResult> MaintenanceTaskInstantTaskAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, int validPeriodHour)
            => MaintenanceTaskInstantTaskAsync(profile.TableUri, ProxyHelper.CreateWebProxy(proxy), TimeSpan.FromHours(validPeriodHour));

        /// <summary>
        /// 定期メンテナンス : the JSON files of the profile's blob container (the monitoring and log
        /// data the clients leave there) older than validPeriodHour hours are deleted.
        /// </summary>
        public static async Task<AzureUtil.AzureResult> MaintenanceBlobFileAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, int validPeriodHour)
        {
            // A relative or unparsable Blob URI is reported as an error before any request is
            // made.
            if (!Uri.TryCreate(profile.BlobUri, UriKind.Absolute, out var url))
            {
                return AzureUtil.AzureResult.Error;
            }

            var blob = new BlobHelper(url, ProxyHelper.CreateWebProxy(proxy));
            // The current time is read once, so every blob is compared against the same instant.
            var date = DateTimeOffset.Now;
            var result = AzureUtil.AzureResult.Success;
            // The name match ignores case, so ".JSON" blobs are included too. For example, with
            // validPeriodHour 24, a blob last modified 30 hours ago is deleted and one modified 20
            // hours ago is kept.
            foreach (var (name, lastModified) in blob.GetAllBlockBlobLastModifiedInContainer()
                .Where(x => x.name.EndsWith(".json", StringComparison.OrdinalIgnoreCase) && date - x.lastModified > TimeSpan.FromHours(validPeriodHour)))
            {
                var (success, errorMessage) = await blob.DeleteBlobFileAsync(name).ConfigureAwait(false);
                if (!success)
                {
                    Logger.Error(LogCategory.AzureUtil, $"MaintenanceBlobFileAsync: delete error {name} {errorMessage}");
                    // A failed delete sets the overall result to Error but does not stop the loop,
                    // so the other old blobs are still removed.
                    result = AzureUtil.AzureResult.Error;
                }
            }

            return result;
        }

        /// <summary>
        /// Shared by both public instant-task maintenance overloads, which differ only in how they
        /// turn their arguments into a URI, a proxy and a period.
        /// </summary>
        private static async Task<AzureUtil.AzureResult> MaintenanceTaskInstantTaskAsync(string tableUri, IWebProxy proxy, TimeSpan validPeriod)
        {
            if (string.IsNullOrEmpty(tableUri))
            {
                return AzureUtil.AzureResult.Error;
            }
            Uri url;
            try
            {
                url = new Uri(tableUri);
            }
            catch
            {
                // URI problems are turned into Error, but exceptions from the table query and
                // delete below are not caught here.
                return AzureUtil.AzureResult.Error;
            }

            var table = new TableHelper(url, proxy, "BRAdmin");
            var entities = await table.GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyInstanttask);
            var date = DateTimeOffset.Now;
            // Timestamp is the server's last-modified time, and rows of every progress value are
            // compared. For example, with 3 days a row last changed 3.5 days ago is deleted,
            // while one changed exactly 72 hours ago is kept.
            var existEntities = entities.Where(x => date - x.Timestamp > validPeriod).ToList();
            if (!existEntities.Any())
            {
                // With nothing old enough, Success is returned without a delete call.
                return AzureUtil.AzureResult.Success;
            }

            var (result, errorMessage) = await table.Delete(existEntities);
            // A failure is either a missing result or any status other than 204.
            var resultList = result.ToList().Where(r => r == null || r.Status != 204).ToList();
            // The method returns on the first failure found, so only that one is logged even when
            // several deletes failed.
            foreach (var r in resultList)
            {
                Logger.Error(LogCategory.AzureUtil, $"MaintenanceTaskInstantTaskAsync: delete error {r}");
                return AzureUtil.AzureResult.Error;
            }

            return AzureUtil.AzureResult.Success;
        }
    }
}
