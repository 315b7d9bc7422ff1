/*
 * Wraps one Cosmos DB collection as blocking calls that store and look up CosmosDbDocumentModel
 * records by their Key and DocumentType. The constructor builds one DocumentClient and the
 * collection URI, and every insert, query and delete reuses them. DeleteByKeyAndType first finds a
 * match through FindByKeyAndType and then deletes it by id. Dispose releases the shared client.
 */
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AzureConnector.Core.Azure.Storage.Cosmos
{
    public class CosmosDbHelper : IDisposable
    {
        private readonly DocumentClient _client;
        private readonly Uri _collectionUrl;
        private readonly string _databaseId;
        private readonly string _collectionId;

        /// <summary>
        /// Makes Dispose idempotent, so the client is disposed only once, whether from Dispose or
        /// the finalizer.
        /// </summary>
        private bool _disposedValue;

        public CosmosDbHelper(Uri endpointUrl, string primaryKey, string databaseId, string collectionId)
        {
            _client = new DocumentClient(endpointUrl, primaryKey);
            _collectionUrl = UriFactory.CreateDocumentCollectionUri(databaseId, collectionId);
            _databaseId = databaseId;
            _collectionId = collectionId;
        }

        public void Insert(CosmosDbDocumentModel model)
        {
            // Wait blocks until the create finishes; a service error surfaces wrapped in an
            // AggregateException.
            _client.CreateDocumentAsync(_collectionUrl, model).Wait();
        }

        public List<CosmosDbDocumentModel> FindByKeyAndType(string key, DocumentType type)
        {
            // Matching documents may be in any partition, so the query may fan out across all of
            // them.
            FeedOptions options = new FeedOptions
            {
                EnableCrossPartitionQuery = true
            };

            IQueryable<CosmosDbDocumentModel> results = _client.CreateDocumentQuery<CosmosDbDocumentModel>(_collectionUrl, options)
                .Where(r => r.Key == key && r.DocumentType == type);

            // ToList runs the translated query and reads every page of results; no match gives an
            // empty list.
            return results.ToList();
        }

        public bool ExistsByKeyAndType(string key, DocumentType type)
        {
            FeedOptions options = new FeedOptions
            {
                EnableCrossPartitionQuery = true
            };

            // Any stops at the first match instead of loading the whole result set.
            return _client.CreateDocumentQuery<CosmosDbDocumentModel>(_collectionUrl, options)
                .Where(r => r.Key == key &&  r.DocumentType == type)
                .Any();
        }

        public void DeleteByKeyAndType(string key, DocumentType type)
        {
            // Only the first match is deleted; other documents with the same Key and DocumentType
            // remain.
            CosmosDbDocumentModel result = FindByKeyAndType(key, type).FirstOrDefault();

            if (null == result)
                return;

            // The document's Key is sent as the partition key value, together with its id in the
            // document URI.
            RequestOptions options = new RequestOptions { PartitionKey = new PartitionKey(key) };
            _client.DeleteDocumentAsync(UriFactory.CreateDocumentUri(_databaseId, _collectionId, result.Id), options).Wait();
        }

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _client?.Dispose();
                _disposedValue = true;
            }
        }

        ~CosmosDbHelper()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
