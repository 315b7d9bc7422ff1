using System.Collections.Generic;

namespace Umbrella.Common.Data.Result
{
    /// <summary>
    /// Pairs a machine identifier with the outcome of a callback for that machine.
    /// </summary>
    [System.Serializable]
    public class UmbrellaCallbackResult
    {
        public string MachineId { get; set; }

        public CallbackResult Result { get; set; }

        /// <summary>The client PC the result came from (010's client tasks).</summary>
        public string ClientId { get; set; }

        /// <summary>Results that end a task with a warning rather than an error.</summary>
        public static bool IsAttention(CallbackResult result)
            => result == CallbackResult.ManageCertificateAttention || result == CallbackResult.ManageCertificateSummaryAttention
               || result == CallbackResult.LsPartiallyComplete || result == CallbackResult.PartialSuccess;

        /// <summary>The per-certificate outcomes of a certificate management job.</summary>
        public List<ManageCertResultMessage> ManageCertResultMessage { get; set; } = new List<ManageCertResultMessage>();
    }
}
