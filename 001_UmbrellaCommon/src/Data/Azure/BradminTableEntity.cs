using System;
using Azure;
using Azure.Data.Tables;

namespace Umbrella.Common.Data.Azure
{
    /// <summary>
    /// One row of the Azure tables the programs and the edge clients exchange: the partition names
    /// the kind of row (registration, log, status, instanttask, settings, ...), the row key the
    /// device or task.
    /// </summary>
    public class BradminTableEntity : ITableEntity
    {
        public string PartitionKey { get; set; }

        public string RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }

        public ETag ETag { get; set; }

        public string NotifyParameter { get; set; }

        public string NotifyParameter1 { get; set; }

        public string NotifyParameter2 { get; set; }

        public string ExtendedParameter { get; set; }

        public string Progress { get; set; }

        public string Source { get; set; }

        public string Log { get; set; }

        public string DeviceId { get; set; }

        public string ClientId { get; set; }
    }
}
