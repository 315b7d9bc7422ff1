using System;

namespace Umbrella.Common.Data.Azure
{
    /// <summary>
    /// The timing settings kept in the fixed "azure" row of the settings table (seconds).
    /// </summary>
    public class AzureSettings
    {
        public int ConnectionLogInterval { get; set; }
        public int ClientNetworkInterval { get; set; }
        public int ClientUsbInterval { get; set; }
        public int ConnectionPollingInterval { get; set; }
        /// <summary>When these settings were last written to the table.</summary>
        public DateTimeOffset UpdateDateTime { get; set; }
    }
}
