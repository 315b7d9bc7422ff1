/*
 * Pairs a client name with its log lines; both start as null.
 */
using System.Collections.Generic;

namespace Umbrella.Common.Data.Azure
{
    public class ClientApplicationLog
    {
        public string ClientName { get; set; }
        public List<string> ClientLog { get; set; }
    }
}
