/*
 * Wraps one Azure Table Storage table, addressed by a URI carrying a SAS query, behind async
 * insert, replace, upsert, query and delete calls. The constructor splits the URI into host, table
 * name and SAS token, builds a service client with an optional proxy, and keeps a client for that
 * one table that every method uses. Most methods catch failures and return them as a message in a
 * tuple or as null, so callers must check those values instead of relying on exceptions.
 */
using AzureConnector.Core.Util;
using Azure;
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace AzureConnector.Core.Azure.Storage.Table
{
    public class TableHelper
    {
        /// <summary>
        /// The service client is kept only to create Table; all entity operations go through Table.
        /// </summary>
        private TableServiceClient TableClient { get; }
        private TableClient Table { get; }

        public TableHelper(Uri uriWithSasKey, IWebProxy proxy, string appId)
        {
            if (uriWithSasKey == null)
                throw new ArgumentNullException(nameof(uriWithSasKey));

            // The table name is the URI path with every slash removed, so ".../MyTable?sv=..."
            // gives "MyTable".
            string tableName = uriWithSasKey.LocalPath.Replace("/", string.Empty);
            string query = uriWithSasKey.Query;
            // The endpoint keeps only the scheme and host, since the table name and SAS token
            // travel separately; appId is added as the client-request-id query value.
            string url = uriWithSasKey.Scheme + "://" + uriWithSasKey.DnsSafeHost + "?client-request-id=" + appId;

            if (string.IsNullOrEmpty(query))
                throw new ArgumentException("The format of the URI could not be determined.");


            // A null result leaves the handler with no explicit proxy, so a proxy equal to the
            // default one is not set on it.
            IWebProxy customProxy = AzureUtil.CreateWebProxy(proxy);   // proxy가 none 또는 defaul proxy일 경우 null 리턴
            HttpClientHandler clientHandler = new HttpClientHandler() { Proxy = customProxy };

            TableClientOptions clientOptions = new TableClientOptions(TableClientOptions.ServiceVersion.V2020_12_06);
            clientOptions.Transport = new global::Azure.Core.Pipeline.HttpClientTransport(clientHandler);
            // The whole query string serves as the SAS credential for every request.
            AzureSasCredential sasCredential = new AzureSasCredential(query);

            TableClient = new TableServiceClient(new Uri(url), sasCredential, clientOptions);
            this.Table = TableClient.GetTableClient(tableName);
        }

        public async Task<(Response results, string exception)> InsertAsync<T>(T entity) where T : ITableEntity, new()         // 단건 입력
        {
            try
            {
                var result = await this.Table.AddEntityAsync<T>(entity).ConfigureAwait(false);
                return (result, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        public async Task<(Response results, string exception)> ReplaceAsync<T>(T entity) where T : ITableEntity, new()        // 기존 Row를 덮어씀
        {
            try
            {
                // ETag.All overwrites the stored row whatever its current version; Update fails
                // when no row with those keys exists.
                var result = await this.Table.UpdateEntityAsync<T>(entity, ETag.All, TableUpdateMode.Replace).ConfigureAwait(false);
                return (result, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        public async Task<(IEnumerable<Response> results, string exception)> InsertOrMergeBatchAsync<T>(IEnumerable<T> entities, CancellationToken cancel) where T : ITableEntity, new()     // 입력, 있으면 Merge
        {
            if (entities == null)
                throw new ArgumentNullException(nameof(entities));
             
            var results = new List<Response>();
            try
            {
                // Entities are sent one at a time in order. On the first failure, the earlier
                // writes stay applied but their responses are dropped and only the message is
                // returned.
                foreach (T entity in entities)
                {
                    var result = await this.Table.UpsertEntityAsync<T>(entity, TableUpdateMode.Merge).ConfigureAwait(false);
                    results.Add(result);
                }
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }

            return (results, string.Empty);
        }

        public async Task<(IEnumerable<Response> results, string exception)> InsertOrReplaceBatchAsync<T>(IEnumerable<T> entities, CancellationToken cancel) where T : ITableEntity, new()  // 입력, 있으면 덮어쓰기
        {
            if (entities == null)
                throw new ArgumentNullException(nameof(entities));

            var results = new List<Response>();
            try
            {

                // Replace mode removes stored properties absent from the entity, unlike Merge
                // above.
                foreach (T entity in entities)
                {
                    var result = await this.Table.UpsertEntityAsync<T>(entity, TableUpdateMode.Replace).ConfigureAwait(false);
                    results.Add(result);
                }
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }

            return (results, string.Empty);
        }

        public async Task<IEnumerable<T>> GetEntityAsync<T>(string partitionKey) where T : class, ITableEntity, new()     // PartitionKey로 조회
        {
            try
            {
                // The lambda filter is turned into a server-side query on PartitionKey, and each
                // result page is added to the list.
                var result = this.Table.QueryAsync<T>(e => e.PartitionKey == partitionKey);

                var list = new List<T>();
                await foreach (var row in result.AsPages().ConfigureAwait(false))
                {
                    list.AddRange(row.Values);
                }
                return list;


            }
            catch (Exception)
            {
                // Any failure gives null, while a partition with no rows gives an empty list.
                return null;
            }
        }

        public async Task<(T result, string exception)> GetSingleEntity<T>(string partitionKey, string rowKey) where T : class, ITableEntity, new()
        {
            try
            {
                // A missing row makes the SDK throw, so it comes back as a null entity with the
                // error message.
                var result = await this.Table.GetEntityAsync<T>(partitionKey, rowKey).ConfigureAwait(false);
                return (result.Value, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        public async Task<(IEnumerable<Response> results, string exception)> Delete<T>(IEnumerable<T> entities) where T : ITableEntity
        {
            try
            {
                // The null check sits inside the try, so null entities yields (null, message) here
                // rather than an exception.
                if (entities == null)
                    throw new ArgumentNullException(nameof(entities));

                var list = new List<Response>();

                foreach (var entity in entities)
                {
                    // ETag.All deletes without checking the row's version.
                    var result = await this.Table.DeleteEntityAsync(entity.PartitionKey, entity.RowKey, ETag.All).ConfigureAwait(false);
                    list.Add(result);
                }

                return (list, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        public async Task<IEnumerable<Response>> DeleteBatchAsync<T>(IEnumerable<T> entities, CancellationToken cancel = default) where T : ITableEntity
        {
            if (entities == null)
                throw new ArgumentNullException(nameof(entities));

            var results = new List<Response>();
            try
            {
                foreach (T entity in entities)
                {
                    var result = await this.Table.DeleteEntityAsync(entity.PartitionKey, entity.RowKey, ETag.All).ConfigureAwait(false);
                    results.Add(result);
                }
            }
            catch (Exception)
            {
                // A failure part way through returns null; entities deleted before it stay
                // deleted.
                return null;
            }

            return results;
        }

        public async Task<IEnumerable<T>> GetEntityAllAsync<T>() where T : class, ITableEntity, new()   // 전체 조회
        {
            var list = new List<T>();

            // Unlike the other methods, this query has no catch, so a failure reaches the caller
            // as an exception.
            var result = this.Table.QueryAsync<T>();

            await foreach (var row in result.ConfigureAwait(false))
            {
                list.Add(row);
            }

            return list;
        }
    }
}
