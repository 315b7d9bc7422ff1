/*
 * Plain data holder for a certificate's status, common name, type and current expiry date as text.
 */
using System;
using Umbrella.Common.Data.Result;

namespace Umbrella.Common.Data.Deploy
{
    public class CertificationData
    {
        public CallbackResult Status { get; set; }
        public string CommonName { get; set; }
        public CertificateType Type { get; set; }
        public string CurrentExpiryDate { get; set; }
    }
}
