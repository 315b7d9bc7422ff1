/*
 * Per-certificate outcome of a certificate management action; strings start empty and Result
 * starts as InternalError until a caller sets the real outcome.
 */
using System;

namespace Umbrella.Common.Data.Result
{
    [Serializable]
    public class ManageCertResultMessage
    {
        public string CommonName { get; set; } = string.Empty;

        public CertificateType Type { get; set; }

        public string CurrentExpiryDate { get; set; } = string.Empty;

        public string NewExpiryDate { get; set; } = string.Empty;

        public CallbackResult Result { get; set; } = CallbackResult.InternalError;

        public bool IsModified { get; set; }
    }
}
