/*
 * JSON form of a per-certificate management result for task logs, with the same members as
 * ManageCertResultMessage but no initial values, so unset strings stay null.
 */
using Umbrella.Common.Data.Result;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.TaskLog
{
    public class ManageCertResultInfo
    {

        [JsonProperty("common_name")]
        public string CommonName
        {
            get;
            set;
        }

        [JsonProperty("type")]
        public CertificateType Type
        {
            get;
            set;
        }

        [JsonProperty("current_expiry_date")]
        public string CurrentExpiryDate
        {
            get;
            set;
        }

        [JsonProperty("new_expiry_date")]
        public string NewExpiryDate
        {
            get;
            set;
        }

        /// <summary>
        /// This property and IsModified have no JsonProperty, so Newtonsoft uses their C# names
        /// "Result" and "IsModified" rather than snake_case keys.
        /// </summary>
        public CallbackResult Result
        {
            get;
            set;
        }

        public bool IsModified
        {
            get;
            set;
        }

    }
}
