/*
 * Wraps table and blob storage calls in static methods that catch exceptions and turn failures
 * into null, false or an error string. Each method checks its inputs and builds a new TableHelper
 * or BlobHelper from a URI and a web proxy. It then makes one storage call and logs the outcome
 * through Logger under the Azure category. Several operations come in pairs: the overload taking a
 * ConfigurationSectionProxy converts it with ProxyHelper.CreateWebProxy and forwards to the
 * IWebProxy overload. The encrypt and decrypt variants pass four text properties of each
 * BradminTableEntity through AzureUtil, together with the table URI, partition key and row key,
 * and rewrite those properties on the caller's own objects. The class has no fields, so no state
 * is kept between calls.
 */
using Azure;
using AzureConnector.Core.Azure.Storage.Blob;
using AzureConnector.Core.Azure.Storage.Table;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.Common.Util.Azure
{
    /// <summary>
    /// Azure,Storgeアクセスの共通処理
    /// </summary>
    public static class AzureCommonBase
    {
        #region Table

        #region 検索

        /// <summary>
        /// Tableに対して照会処理を行って結果を取得する（単一）
        /// </summary>
        /// <param name="tableUri">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="partitionKey">パーティションキー</param>
        /// <param name="rowKey">行キー</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>取得結果（取得に失敗したとき等はnull）,Error</returns>
        public static async Task<(BradminTableEntity data, string error)> GetTableDataSingleAsync(string tableUri, ConfigurationSectionProxy proxy, string partitionKey, string rowKey, string appId = "BRAdmin")
        {
            // Converts the proxy section and delegates. The conversion runs outside the delegate's
            // try block, so an exception raised by ProxyHelper.CreateWebProxy is not caught by
            // this class.
            return await GetTableDataSingleAsync(tableUri, ProxyHelper.CreateWebProxy(proxy), partitionKey, rowKey, appId).ConfigureAwait(false);
        }

        /// <summary>
        /// Tableに対して照会処理を行って結果を取得する（単一）
        /// </summary>
        /// <param name="tableUri">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="partitionKey">パーティションキー</param>
        /// <param name="rowKey">行キー</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>取得結果（取得に失敗したとき等はnull）,Error</returns>
        public static async Task<(BradminTableEntity data, string error)> GetTableDataSingleAsync(string tableUri, IWebProxy proxy, string partitionKey, string rowKey, string appId = "BRAdmin")
        {
            // Every failure path returns a null entity paired with a non-empty error text: "No
            // table url", the helper's own error, or "Internal error". Callers can therefore test
            // either half of the tuple.
            try
            {
                // Checked up front so that a missing URI gets its own message, instead of reaching
                // new Uri and ending in the generic catch block.
                if (string.IsNullOrEmpty(tableUri))
                {
                    Logger.Error(LogCategory.Azure, "GetTableDataSingleAsync: No table url, Failed");
                    return (null, "No table url");
                }

                (BradminTableEntity data, string error) ret = await new TableHelper(new Uri(tableUri), proxy, appId)
                    .GetSingleEntity<BradminTableEntity>(partitionKey, rowKey).ConfigureAwait(false);

                // A non-empty error discards whatever entity the helper returned, so data is
                // non-null only when error is empty.
                if (string.IsNullOrEmpty(ret.error) == false)
                {
                    Logger.Error(LogCategory.Azure, $"GetTableDataSingleAsync: failed.({ret.error})");

                    return (null, ret.error);
                }

                // On success the helper's tuple is passed through unchanged, including whatever
                // empty or null error value it carried.
                return ret;
            }
            catch (Exception exc)
            {
                // Only the exception message is logged. The caller gets the fixed text "Internal
                // error" rather than the message itself.
                Logger.Error(LogCategory.Azure, exc.Message);
                return (null, "Internal error");
            }
        }

        /// <summary>
        /// Tableに対して照会処理を行って結果を取得する（全件）
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="partitionKey">パーティションキー</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>取得結果（取得に失敗したとき等はnull）</returns>
        public static async Task<List<BradminTableEntity>> GetTableDataAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string partitionKey, string appId = "BRAdmin")
        {
            return await GetTableDataAsync(profile, ProxyHelper.CreateWebProxy(proxy), partitionKey, appId).ConfigureAwait(false);
        }

        /// <summary>
        /// Tableに対して照会処理を行って結果を取得する（全件）
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="partitionKey">パーティションキー</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>取得結果（取得に失敗したとき等はnull）</returns>
        public static async Task<List<BradminTableEntity>> GetTableDataAsync(ConfigurationSectionAzureProfile profile, IWebProxy proxy, string partitionKey, string appId = "BRAdmin")
        {
            // Every failure ends in null: a missing URI, a null result from the helper, or an
            // exception (a null profile throws on the next line and is caught below). Callers
            // cannot tell these cases apart. An empty list means the helper returned an empty
            // sequence.
            try
            {
                if (string.IsNullOrEmpty(profile.TableUri))
                {
                    Logger.Error(LogCategory.Azure, "GetTableDataAsync: No table url, Failed");
                    return null;
                }

                var data = await new TableHelper(new Uri(profile.TableUri), proxy, appId)
                    .GetEntityAsync<BradminTableEntity>(partitionKey).ConfigureAwait(false);

                if (data == null)
                {
                    Logger.Error(LogCategory.Azure, "GetTableDataAsync: failed.");
                    return null;
                }

                // Materialising the sequence inside the try block means that any exception raised
                // while enumerating the helper's result is also caught and turned into null.
                return data.ToList();
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Tableに対して照会処理を行って結果を取得する（全件）
        /// 暗号化されているデータは復号化して返す
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="partitionKey">パーティションキー</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>取得結果（取得に失敗したとき等はnull）</returns>
        public static async Task<(bool result, List<(bool result, BradminTableEntity entity)> entitiesResult)> GetTableDataWithDecryptAsync(ConfigurationSectionAzureProfile profile, IWebProxy proxy, string partitionKey, string appId = "BRAdmin")
        {
            // The outer flag is false only for a missing URI, a null query result or an exception.
            // In those cases the list is null. Decryption failures of single entities are reported
            // through the per-entity flags instead, and the outer flag stays true.
            try
            {
                if (string.IsNullOrEmpty(profile.TableUri))
                {
                    Logger.Error(LogCategory.Azure, "GetTableDataWithDecryptAsync: No table url, Failed");
                    return (false, null);
                }

                var data = await new TableHelper(new Uri(profile.TableUri), proxy, appId)
                    .GetEntityAsync<BradminTableEntity>(partitionKey).ConfigureAwait(false);

                if (data == null)
                {
                    Logger.Error(LogCategory.Azure, "GetTableDataWithDecryptAsync: failed.");
                    return (false, null);
                }

                // Each entity read appears exactly once in this list: as (false, entity) at its
                // first field that fails to decrypt, or as (true, entity) once all of its
                // non-empty fields have been decrypted.
                var ret = new List<(bool result, BradminTableEntity entity)>();
                foreach (var entity in data.ToList())
                {
                    // The four fields are handled in a fixed order: NotifyParameter,
                    // NotifyParameter1, NotifyParameter2, ExtendedParameter. Empty or null fields
                    // are skipped and left as they are. The table URI, partition key and row key
                    // passed here are the same three context values that
                    // UploadTableWithEncryptAsync passes to EncryptTableData.
                    if(string.IsNullOrEmpty(entity.NotifyParameter) == false)
                    {
                        // 復号化
                        var result = AzureUtil.DecryptTableData(entity.NotifyParameter, profile.TableUri, entity.PartitionKey, entity.RowKey);
                        // On failure the entity is recorded as false and the loop moves to the
                        // next entity. Fields earlier in the order already hold decrypted text;
                        // this field and later ones keep their stored values.
                        if (result.result == false)
                        {
                            ret.Add((false, entity));
                            continue;
                        }
                        else
                        {
                            // The decrypted value replaces the property on the entity object
                            // itself, so the returned entities carry the decrypted values in place
                            // of the stored ones.
                            entity.NotifyParameter = result.decryptToBase64Char;
                        }

                    }
                    // Same step as above for the second field. It is reached only if the first
                    // field was empty or decrypted.
                    if (string.IsNullOrEmpty(entity.NotifyParameter1) == false)
                    {
                        // 復号化
                        var result = AzureUtil.DecryptTableData(entity.NotifyParameter1, profile.TableUri, entity.PartitionKey, entity.RowKey);
                        if (result.result == false)
                        {
                            ret.Add((false, entity));
                            continue;
                        }
                        else
                        {
                            entity.NotifyParameter1 = result.decryptToBase64Char;
                        }

                    }
                    // Third field. It is reached only when both earlier fields were empty or
                    // decrypted.
                    if (string.IsNullOrEmpty(entity.NotifyParameter2) == false)
                    {
                        // 復号化
                        var result = AzureUtil.DecryptTableData(entity.NotifyParameter2, profile.TableUri, entity.PartitionKey, entity.RowKey);
                        if (result.result == false)
                        {
                            ret.Add((false, entity));
                            continue;
                        }
                        else
                        {
                            entity.NotifyParameter2 = result.decryptToBase64Char;
                        }

                    }
                    // Last field. Its success is what lets the entity reach the true entry below.
                    if (string.IsNullOrEmpty(entity.ExtendedParameter) == false)
                    {
                        // 復号化
                        var result = AzureUtil.DecryptTableData(entity.ExtendedParameter, profile.TableUri, entity.PartitionKey, entity.RowKey);
                        if (result.result == false)
                        {
                            ret.Add((false, entity));
                            continue;
                        }
                        else
                        {
                            entity.ExtendedParameter = result.decryptToBase64Char;
                        }

                    }

                    // Reached only when every non-empty field decrypted. An entity with all four
                    // fields empty is also reported as true, unchanged.
                    ret.Add((true, entity));
                }

                // True even if some or all entities failed to decrypt, so callers must check each
                // entry's flag, not just the outer result.
                return (true, ret);
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return (false, null);
            }
        }
        #endregion 検索

        #region アップロード
        /// <summary>
        /// アップロード
        /// パーティションキーよりBatch用インスタンス作成とアップロード処理
        /// </summary>
        /// <param name="profile">Profile情報</param>
        /// <param name="proxy">プロキシ</param>
        /// <param name="entities">テーブル情報</param>
        /// <param name="appId">appId</param>
        /// <returns>処理結果</returns>
        public static async Task<bool> UploadTableAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, IEnumerable<BradminTableEntity> entities, string appId = "BRAdmin")
        {
            // Entities are sent exactly as given, with no encryption; compare
            // UploadTableWithEncryptAsync. A null profile or an empty table URI returns false
            // without logging anything.
            try
            {
                // テーブルタイプの判定
                if (profile == null)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(profile.TableUri))
                {
                    return false;
                }

                (IEnumerable<Response> responses, string error) = await new TableHelper(
                    new Uri(profile.TableUri), ProxyHelper.CreateWebProxy(proxy), appId)
                    .InsertOrMergeBatchAsync(
                    entities, CancellationToken.None)
                    .ConfigureAwait(false);

                // A null response sequence is how the helper signals that the batch call failed.
                // Its error text is logged and the method returns false.
                if (responses == null)
                {
                    Logger.Error(LogCategory.Azure, "UploadTableAsync:InsertOrMergeBatchAsync, " + error);
                    return false;
                }
                // Listed once, so the null check, the status check and the filter below do not
                // enumerate the helper's result again.
                var results = responses.ToList();

                // falseチェック
                if (results.Any(x => x == null))
                {
                    Logger.Error(LogCategory.Azure, "Upload table: The results include the null.");
                    return false;
                }
                // 204 No Content is the status this method expects for each upserted entity. Other
                // statuses are written only to the debug log with their reason phrase, and the
                // method still returns true.
                if (results.Any(x => x.Status != (int)System.Net.HttpStatusCode.NoContent))
                {
                    results.Where(x => x.Status != (int)System.Net.HttpStatusCode.NoContent)
                        .ToList()
                        .ForEach(x => Logger.Debug(LogCategory.Azure, "Upload table: " + x.ReasonPhrase));
                }
                Logger.Debug(LogCategory.Azure, "UploadTableAsync:InsertOrMergeBatchAsync, Success");
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return false;
            }
            // Reached after the success log. Any result that did not return early in the try block
            // counts as success.
            return true;
        }

        /// <summary>
        /// Tableに対して送信データを暗号化してアップロードを行う
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="entities">登録情報</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>（成功、失敗）、アップロード結果、処理結果リスト</returns>
        public static async Task<(bool result, List<Response> responses, List<(bool result, BradminTableEntity entity)> uploadResult)> UploadTableWithEncryptAsync(ConfigurationSectionAzureProfile profile, IWebProxy proxy, List<BradminTableEntity> entities, string appId = "BRAdmin")
        {
            // Created before the try block so that the early returns for a null profile or an
            // empty URI hand back this same, still empty, list.
            var uploadResult = new List<(bool result, BradminTableEntity entity)>();
            try
            {
                // テーブルタイプの判定
                if (profile == null)
                {
                    return (false,new List<Response>(), uploadResult);
                }
                if (string.IsNullOrEmpty(profile.TableUri))
                {
                    return (false, new List<Response>(), uploadResult);
                }

                // Holds only the entities whose non-empty fields all encrypted. Only these are
                // sent. Entities that fail are reported as false in uploadResult and are not
                // uploaded.
                var targetEntities = new List<BradminTableEntity>();

                // データ内部暗号化
                entities.ForEach(ent =>
                {
                    // The caller's entity objects are changed in place: after this call their
                    // fields hold the encrypted text. Fields are processed in the same order as in
                    // the decrypt path.
                    if (string.IsNullOrEmpty(ent.NotifyParameter) == false)
                    {
                        var ret = AzureUtil.EncryptTableData(ent.NotifyParameter, profile.TableUri, ent.PartitionKey, ent.RowKey);
                        if (ret.result == false)
                        {
                            uploadResult.Add((false, ent));
                            // Inside the ForEach lambda, return moves on to the next entity, like
                            // continue in a loop. Example: if NotifyParameter encrypts but
                            // NotifyParameter1 fails, the entity keeps an encrypted
                            // NotifyParameter and a plain NotifyParameter1. It is added once as
                            // (false, ent) and is never sent.
                            return;
                        }
                        else
                        {
                            ent.NotifyParameter = ret.encryptToBase64Char;
                        }
                    }
                    // Second field. It is reached only when the first was empty or encrypted.
                    if (string.IsNullOrEmpty(ent.NotifyParameter1) == false)
                    {
                        var ret = AzureUtil.EncryptTableData(ent.NotifyParameter1, profile.TableUri, ent.PartitionKey, ent.RowKey);
                        if (ret.result == false)
                        {
                            uploadResult.Add((false, ent));
                            return;
                        }
                        else
                        {
                            ent.NotifyParameter1 = ret.encryptToBase64Char;
                        }
                    }
                    // Third field, under the same rule: any failure so far has already ended work
                    // on this entity.
                    if (string.IsNullOrEmpty(ent.NotifyParameter2) == false)
                    {
                        var ret = AzureUtil.EncryptTableData(ent.NotifyParameter2, profile.TableUri, ent.PartitionKey, ent.RowKey);
                        if (ret.result == false)
                        {
                            uploadResult.Add((false, ent));
                            return;
                        }
                        else
                        {
                            ent.NotifyParameter2 = ret.encryptToBase64Char;
                        }
                    }
                    // Last field. Passing it is what adds the entity to the list to be sent.
                    if (string.IsNullOrEmpty(ent.ExtendedParameter) == false)
                    {
                        var ret = AzureUtil.EncryptTableData(ent.ExtendedParameter, profile.TableUri, ent.PartitionKey, ent.RowKey);
                        if (ret.result == false)
                        {
                            uploadResult.Add((false, ent));
                            return;
                        }
                        else
                        {
                            ent.ExtendedParameter = ret.encryptToBase64Char;
                        }
                    }
                    // Reached only when every non-empty field encrypted, or when all four were
                    // empty.
                    targetEntities.Add(ent);
                });

                // 登録対象が無い場合は終了
                if (targetEntities.Any() == false)
                {
                    // An empty input, or one where every entity failed to encrypt, skips the
                    // storage call. The outer flag is still true, and uploadResult holds only
                    // false entries, or nothing.
                    return (true, new List<Response>(), uploadResult);
                }

                (IEnumerable<Response> responses, string error) = await new TableHelper(
                    new Uri(profile.TableUri), proxy, appId)
                    .InsertOrMergeBatchAsync(targetEntities, CancellationToken.None)
                    .ConfigureAwait(false);

                // When the batch call fails, a new empty list is returned, so the encryption
                // failures collected above are not passed back to the caller.
                if (responses == null)
                {
                    Logger.Error(LogCategory.Azure, "UploadTableAsync:InsertOrMergeBatchAsync, " + error);
                    return (false, new List<Response>(), new List<(bool result, BradminTableEntity entity)>());
                }
                var results = responses.ToList();

                // Every sent entity is marked true as soon as the batch returns a non-null result,
                // before any status is checked. So true means the entity was sent, not that it
                // came back with 204. Failures are added first, so the order can differ from the
                // input. Example: inputs A, B, C with B failing to encrypt give (false,B),
                // (true,A), (true,C).
                targetEntities.ForEach(ent =>
                {
                    uploadResult.Add((true, ent));
                });

                // falseチェック
                if (results.Any(x => x == null))
                {
                    Logger.Error(LogCategory.Azure, "Upload table: The results include the null.");
                    // A null entry among the responses also discards the per-entity results
                    // gathered so far.
                    return (false, new List<Response>(), new List<(bool result, BradminTableEntity entity)>());
                }
                if (results.Any(x => x.Status != (int)System.Net.HttpStatusCode.NoContent))
                {
                    results.Where(x => x.Status != (int)System.Net.HttpStatusCode.NoContent)
                        .ToList()
                        .ForEach(x => Logger.Debug(LogCategory.Azure, "Upload table: " + x.ReasonPhrase));
                }
                // The log text says "Encrypt failed" when any entity was reported false, even
                // though the batch itself went through.
                Logger.Debug(LogCategory.Azure, "UploadTableAsync:InsertOrMergeBatchAsync, " + (uploadResult.All(x => x.result == true) ? "Success" : "Encrypt failed"));
                // Returns the raw responses, including any with a status other than 204, together
                // with the per-entity outcomes.
                return (true, results, uploadResult);
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                // An exception, including one thrown from inside the encryption lambda, discards
                // the per-entity results in the same way as the other failure paths.
                return (false, new List<Response>(), new List<(bool result, BradminTableEntity entity)>());
            }
        }

        /// <summary>
        /// Tableに対して送信データを暗号化してアップロードを行う
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="entities">登録情報</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>（成功、失敗）、アップロード結果、処理結果リスト</returns>
        public static async Task<(bool result, List<Response> responses, List<(bool result, BradminTableEntity entity)> uploadResult)> UploadTableWithEncryptAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<BradminTableEntity> entities, string appId = "BRAdmin")
        {
            // Converts the proxy section with ProxyHelper.CreateWebProxy and forwards to the
            // IWebProxy overload above. The conversion happens before that overload's try block.
            return await UploadTableWithEncryptAsync(profile, ProxyHelper.CreateWebProxy(proxy), entities, appId).ConfigureAwait(false);
        }
        #endregion アップロード

        #region 更新
        /// <summary>
        /// Tableに対して指定されたキーで指定されたプロパティのみを更新する
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="recordList">(partition,rowKey,保存データList(column,(value,encrypt))</param>
        /// <returns>成否</returns>
        public static async Task<bool> UpdateTableSpecifiedPropertiesAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<(string partitionKey, string rowKey, Dictionary<string, (string valueStr, bool encrypt)> columns)> recordList)
        {
            // Builds one generic TableEntity per record that carries only the listed columns as
            // string values. The entities go through the same insert-or-merge batch call as the
            // uploads, under the fixed application ID "BRAdmin" because this method takes no
            // appId.
            try
            {
                var entities = new List<global::Azure.Data.Tables.TableEntity>();
                recordList.ForEach(r =>
                {
                    var entity = new global::Azure.Data.Tables.TableEntity(r.partitionKey, r.rowKey);
                    foreach (var col in r.columns)
                    {
                        var valueStr = col.Value.valueStr;
                        // Encryption runs only when a column is flagged and its value is not null.
                        // A null value is written as null without encryption.
                        if(col.Value.encrypt && valueStr != null)
                        {
                            var ret = AzureUtil.EncryptTableData(valueStr, profile.TableUri, r.partitionKey, r.rowKey);
                            if (ret.result == false)
                            {
                                // A column that fails to encrypt is left out of the entity, and no
                                // failure is recorded for it. The record is still sent with its
                                // other columns, and the method can still return true.
                                continue;
                            }
                            else
                            {
                                valueStr = ret.encryptToBase64Char;
                            }
                        }
                        // Values are stored through the string indexer, so every column written
                        // here is a string property, whether or not it was encrypted.
                        entity[col.Key] = valueStr;
                    }
                    entities.Add(entity);
                });

                (IEnumerable<Response> responses, string error) = await new TableHelper(
                    new Uri(profile.TableUri), ProxyHelper.CreateWebProxy(proxy), "BRAdmin")
                    .InsertOrMergeBatchAsync(
                    entities, CancellationToken.None)
                    .ConfigureAwait(false);

                // A null response sequence means the batch call failed. The helper's error text is
                // logged and false is returned.
                if (responses == null)
                {
                    Logger.Error(LogCategory.Azure, "UpdateTableSpecifiedPropertiesAsync:InsertOrMergeBatchAsync, " + error);
                    return false;
                }
                var results = responses.ToList();

                // falseチェック
                if (results.Any(x => x == null))
                {
                    Logger.Error(LogCategory.Azure, "UpdateTableSpecifiedPropertiesAsync: The results include the null.");
                    return false;
                }
                // As in the upload methods, statuses other than 204 are only written to the debug
                // log and do not change the result.
                if (results.Any(x => x.Status != (int)System.Net.HttpStatusCode.NoContent))
                {
                    results.Where(x => x.Status != (int)System.Net.HttpStatusCode.NoContent)
                        .ToList()
                        .ForEach(x => Logger.Debug(LogCategory.Azure, "UpdateTableSpecifiedPropertiesAsync: " + x.ReasonPhrase));
                }
                Logger.Debug(LogCategory.Azure, "UpdateTableSpecifiedPropertiesAsync:InsertOrMergeBatchAsync, Success");
                return true;
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return false;
            }
        }

        #endregion

        #region 削除
        /// <summary>
        /// Tableに対して削除処理を行う
        /// </summary>
        /// <param name="tableUri">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="keyPairs">パーティションキーと行キーのリスト</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>削除結果,erroレメッセージ</returns>
        public static async Task<(IEnumerable<Response> response, string error)> DeleteTableDataAsync(string tableUri, ConfigurationSectionProxy proxy, List<(string partitionKey, string rowKey)> keyPairs, string appId = "BRAdmin")
        {
            // Deletes by key only: each key pair becomes a stub BradminTableEntity that carries
            // just the partition key, the row key and the shared ETag from AzureUtil.ETagValue.
            // Nothing is read before the delete.
            try
            {
                if (string.IsNullOrEmpty(tableUri))
                {
                    Logger.Error(LogCategory.Azure, "DeleteTableDataAsync: No table url, Failed");
                    return (null, "No table url");
                }

                // One helper instance serves the whole key list. An empty URI has already been
                // rejected above, so new Uri only sees a non-empty value.
                TableHelper tableHelper = new TableHelper(new Uri(tableUri), ProxyHelper.CreateWebProxy(proxy), appId);
                List<BradminTableEntity> entities = new List<BradminTableEntity>();

                keyPairs.ForEach(pair =>
                {
                    BradminTableEntity entity = new BradminTableEntity()
                    {
                        PartitionKey = pair.partitionKey,
                        RowKey = pair.rowKey,
                        ETag = new ETag(AzureUtil.ETagValue),
                    };
                    entities.Add(entity);
                });

                // 削除
                var ret = await tableHelper.Delete(entities).ConfigureAwait(false);
                // Failure is signalled by a non-empty exception text from the helper. Either way,
                // the helper's tuple is returned unchanged, so the caller gets the same results
                // and exception text that were logged.
                if (string.IsNullOrEmpty(ret.exception) == false)
                {
                    Logger.Error(LogCategory.Azure, $"DeleteTableDataAsync: failed.({ret.exception})");
                }
                else
                {
                    // On success, ret.results is enumerated here for the count and then returned,
                    // so the caller enumerates it again.
                    Logger.Debug(LogCategory.Azure, $"DeleteTableDataAsync: succeed. Count:{ret.results.Count()}");
                }
                return ret;
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                // Matches the single-entity getter: a null result with the fixed text "Internal
                // error".
                return (null, "Internal error");
            }
        }

        /// <summary>
        /// Tableに対して削除処理を行う
        /// </summary>
        /// <param name="tableUri">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="keyPairs">パーティションキーと行キーのリスト</param>
        /// <param name="appId">アプリケーションID</param>
        /// <returns>削除結果</returns>
        public static async Task<IEnumerable<Response>> DeleteTableDataBatchAsync(string tableUri, ConfigurationSectionProxy proxy, List<(string partitionKey, string rowKey)> keyPairs, string appId = "BRAdmin")
        {
            // Builds the same key-only stubs as DeleteTableDataAsync but sends them through the
            // helper's batch delete. A null result covers a missing URI, a failed batch and an
            // exception alike.
            try
            {
                if (string.IsNullOrEmpty(tableUri))
                {
                    Logger.Error(LogCategory.Azure, "DeleteTableDataBatchAsync: No table url, Failed");
                    return null;
                }

                TableHelper tableHelper = new TableHelper(new Uri(tableUri), ProxyHelper.CreateWebProxy(proxy), appId);
                List<BradminTableEntity> entities = new List<BradminTableEntity>();

                keyPairs.ForEach(pair =>
                {
                    BradminTableEntity entity = new BradminTableEntity()
                    {
                        PartitionKey = pair.partitionKey,
                        RowKey = pair.rowKey,
                        ETag = new ETag(AzureUtil.ETagValue),
                    };
                    entities.Add(entity);
                });

                // 削除
                var responses = await tableHelper.DeleteBatchAsync(entities, CancellationToken.None).ConfigureAwait(false);

                // A null result from the helper is logged as a failure and returned as it is. A
                // non-null result is logged as success without checking the status of each
                // response.
                if (responses == null)
                {
                    Logger.Error(LogCategory.Azure, "DeleteTableDataBatchAsync: failed.");
                }
                else
                {
                    Logger.Debug(LogCategory.Azure, "DeleteTableDataBatchAsync: succeed.");
                }

                return responses;
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return null;
            }
        }
        #endregion 削除

        #endregion

        #region Blob

        #region UploadBlob

        /// <summary>
        /// Blobに対してファイルアップロードを行う
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="blobFolder">アップロードフォルダパス</param>
        /// <param name="localFilePath">アップロードファイルパス</param>
        /// <param name="fileDataBytes">アップロードデータ（固定インスタンスを渡されても破棄しない）</param>
        /// <returns>処理結果（true:成功 false:失敗)</returns>
        public static async Task<bool> UploadBlobAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobFolder, string localFilePath, List<byte> fileDataBytes = null)
        {
            // Uploads from memory when fileDataBytes is given and from the local file otherwise. A
            // null profile, an empty blob URI, an empty folder or an empty file path all return
            // false without logging.
            try
            {
                if (profile == null)
                {
                    return false;
                }

                // localFilePath is required in both branches. When bytes are given it is passed as
                // the name argument of the stream upload instead of being read from disk.
                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobFolder) || string.IsNullOrEmpty(localFilePath))
                {
                    return false;
                }

                BlobHelper blobHelper = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                // アップロード
                if (fileDataBytes != null)
                {
                    // ToArray copies the list into a new array, so the caller's list is left as it
                    // was. The MemoryStream made here is not disposed in this method.
                    var resultTuple = await blobHelper.UploadFromStreamAsync(blobFolder, localFilePath, new MemoryStream(fileDataBytes.ToArray())).ConfigureAwait(false);
                    if (resultTuple.success == false)
                    {
                        Logger.Error(LogCategory.Azure, "UploadBlobAsync:UploadFromStreamAsync, " + resultTuple.errorMessage);
                        return false;
                    }
                }
                else
                {
                    var resultTuple = await blobHelper.UploadFileFromFileAsync(blobFolder, localFilePath).ConfigureAwait(false);
                    if (resultTuple.success == false)
                    {
                        Logger.Error(LogCategory.Azure, "UploadBlobAsync:UploadFileFromFileAsync, " + resultTuple.errorMessage);
                        return false;
                    }
                }
                // The success log names UploadFileFromFileAsync even when the stream branch ran.
                Logger.Debug(LogCategory.Azure, "UploadBlobAsync:UploadFileFromFileAsync, Success:" + blobFolder + ", " + localFilePath);
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blobに対してファイルアップロードを行う
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="blobFolder">アップロードフォルダパス</param>
        /// <param name="fileName">アップファイル名</param>
        /// <param name="stream">アップロードストリーム（Disposeされる）</param>
        /// <returns>処理結果</returns>
        public static async Task<bool> UploadBlobStreamAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobFolder, string fileName, Stream stream)
        {
            // Unlike UploadBlobAsync, each rejected input is logged before returning false.
            try
            {
                if (profile == null)
                {
                    Logger.Error(LogCategory.Azure, "UploadBlobStreamAsync, profile is null.");
                    return false;
                }
                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobFolder) || string.IsNullOrEmpty(fileName))
                {
                    Logger.Error(LogCategory.Azure, "UploadBlobStreamAsync, empty blob uri or empty blob folder or empty filename.");
                    return false;
                }

                BlobHelper blobHelper = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                // アップロード
                var resultTuple = await blobHelper.UploadFromStreamAsync(blobFolder, fileName, stream).ConfigureAwait(false);
                // The helper reports failure through its success flag and error message. The
                // message is logged and false is returned.
                if (resultTuple.success == false)
                {
                    Logger.Error(LogCategory.Azure, "UploadBlobStreamAsync, " + resultTuple.errorMessage);
                    return false;
                }

                Logger.Debug(LogCategory.Azure, "UploadBlobStreamAsync, Success:" + blobFolder + ", " + fileName);
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return false;
            }
            return true;
        }

        #endregion UploadBlob

        #region DeleteBlob

        /// <summary>
        /// Blobに対してファイル削除を行う
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="blobPath">blobのフォルダパス＋ファイル名</param>
        /// <returns>処理結果（true:成功 false:失敗)</returns>
        public static async Task<bool> DeleteBlobFileAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobPath)
        {
            // A null profile, an empty blob URI or an empty blob path returns false without
            // logging. The path is passed to the helper as given.
            try
            {
                if (profile == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobPath))
                {
                    return false;
                }

                BlobHelper blobHelper = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                // 削除
                var resultTuple = await blobHelper.DeleteBlobFileAsync(blobPath).ConfigureAwait(false);
                // A failed delete is logged with the blob path and the helper's error message
                // before false is returned.
                if (resultTuple.success == false)
                {
                    Logger.Error(LogCategory.Azure, "DeleteBlobFileAsync = " + blobPath + ", " + resultTuple.errorMessage);
                    return false;
                }
                Logger.Debug(LogCategory.Azure, "DeleteBlobFileAsync = " + blobPath + ", Success");
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Specified Blobパスからすべてのファイルを削除する
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="blobFolderPath">削除するフォルダパス</param>
        /// <returns>処理結果（true:成功 false:失敗)</returns>
        public static async Task<bool> DeleteAllFilesInSpecifiedPathAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobFolderPath)
        {
            // Deletes every file the helper finds under the folder path, not a single blob. Input
            // checks are logged, as in UploadBlobStreamAsync.
            try
            {
                if (profile == null)
                {
                    Logger.Error(LogCategory.Azure, "DeleteAllFilesInSpecifiedPathAsync, profile is null.");
                    return false;
                }

                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobFolderPath))
                {
                    Logger.Error(LogCategory.Azure, "DeleteAllFilesInSpecifiedPathAsync, empty blob uri or empty blob folder.");
                    return false;
                }

                BlobHelper blobHelper = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                // 削除
                var (result, error, deleteFileOrFolderNameList) = await blobHelper.DeleteAllFilesInSpecifiedPathAsync(blobFolderPath).ConfigureAwait(false);
                // On failure, one error line is logged for each name the helper returned, each
                // with the same error text. If the helper returned no names, only false is
                // returned.
                if (result == false)
                {
                    deleteFileOrFolderNameList.ForEach(f =>
                    {
                        Logger.Error(LogCategory.Azure, "DeleteAllFilesInSpecifiedPathAsync = " + f + ", " + error);
                    });
                    return false;
                }

                Logger.Debug(LogCategory.Azure, "DeleteAllFilesInSpecifiedPathAsync = " + blobFolderPath + ", Success");
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return false;
            }
            return true;
        }
        #endregion DeleteBlob

        #region DownloadBlob

        /// <summary>
        /// Blobに対してファイルダウンロードを行う
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="blobPath">blobのフォルダパス＋ファイル名</param>
        /// <param name="destFolder">出力先のフォルダ</param>
        /// <returns>処理結果（true:成功 false:失敗),ダウンロードしたファイルのパス</returns>
        public static async Task<(bool result, string path)> DownloadToFileAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobPath, string destFolder)
        {
            // Every failure returns false with an empty path, never null. destFolder is not
            // checked here and is passed to the helper unchanged.
            try
            {
                if (profile == null)
                {
                    return (false, string.Empty);
                }

                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobPath))
                {
                    return (false, string.Empty);
                }

                BlobHelper blobHelper = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                // ダウンロード
                var (result, downloadPath, error) = await blobHelper.DownloadToFileAsync(blobPath, destFolder).ConfigureAwait(false);
                // The path returned on success is the one the helper reports, not one built here
                // from destFolder and blobPath.
                if (result == false)
                {
                    Logger.Error(LogCategory.Azure, "DownloadToFileAsync:DownloadToFileAsync, " + error);
                    return (false, string.Empty);
                }
                Logger.Debug(LogCategory.Azure, "DownloadToFileAsync:DownloadToFileAsync, Success, Path:" + downloadPath);
                return (true, downloadPath);
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return (false, string.Empty);
            }
        }

        /// <summary>
        /// Blobからダウンロードを行い、内容をMemoryStreamとして返す
        /// </summary>
        /// <param name="profile">Azure情報</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="blobPath">blobのフォルダパス＋ファイル名</param>
        /// <returns>処理結果</returns>
        public static async Task<(bool result, MemoryStream stream)> DownloadToStreamAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string blobPath)
        {
            // On success the returned MemoryStream comes from the helper and this method does not
            // dispose it, so its lifetime is left to the caller. Every failure returns a null
            // stream.
            try
            {
                if (profile == null)
                {
                    return (false, null);
                }

                if (string.IsNullOrEmpty(profile.BlobUri) || string.IsNullOrEmpty(blobPath))
                {
                    return (false, null);
                }

                BlobHelper blobHelper = new BlobHelper(new Uri(profile.BlobUri), ProxyHelper.CreateWebProxy(proxy));

                // ダウンロード
                var result = await blobHelper.DownloadToStreamAsync(blobPath).ConfigureAwait(false);
                if (result.success == false)
                {
                    // The log texts reuse the DownloadToFileAsync wording, so log lines from the
                    // two download methods cannot be told apart.
                    Logger.Error(LogCategory.Azure, "DownloadToFileAsync:DownloadToFileAsync, " + result.errorMessage);
                    return (false, null);
                }
                Logger.Debug(LogCategory.Azure, "DownloadToFileAsync:DownloadToFileAsync, Success");
                return (true, result.ms);
            }
            catch (Exception exc)
            {
                Logger.Error(LogCategory.Azure, exc.Message);
                return (false, null);
            }
        }
        #endregion DownloadBlob
        #endregion Blob
    }
}
