/*
 * Describes a stored Cosmos DB document: an id, a lookup key, a Data-or-Command type tag, and an
 * untyped payload.
 */
namespace AzureConnector.Core.Azure.Storage.Cosmos
{
    public class CosmosDbDocumentModel
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public DocumentType DocumentType { get; set; }
        public object Data { get; set; }
    }

    public enum DocumentType
    {
        Data,
        Command
    }
}
