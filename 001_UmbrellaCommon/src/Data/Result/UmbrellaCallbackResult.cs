using System.Collections.Generic;

namespace Umbrella.Common.Data.Result
{
    /// <summary>
    /// Pairs a machine identifier with the outcome of a callback for that machine.
    /// </summary>
    public class UmbrellaCallbackResult
    {
        public string MachineId { get; set; }

        public CallbackResult Result { get; set; }

        /// <summary>The per-certificate outcomes of a certificate management job.</summary>
        public List<ManageCertResultMessage> ManageCertResultMessage { get; set; } = new List<ManageCertResultMessage>();
    }
}
