/*
 * JSON-serializable certificate descriptions, plus a row type for a CSV report of certificate
 * management results. CertificationInfo normalizes its expiry date to UTC on both set and get. The
 * device and file variants add an id or a path. ManageCertResultForCsv either takes its three
 * basic columns directly or copies them from a CertificationInfoToDeploy, turning each set date
 * into local short date and time text.
 */
using System;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.Deploy
{
    [Serializable]
    public class CertificationInfo
    {
        private DateTimeOffset _expireDate;

        [JsonProperty("common_name")] public string CommonName { get; set; }

        [JsonProperty("expire_date")]
        public DateTimeOffset ExpireDate
        {
            get => _expireDate.ToUniversalTime(); // convert expire date to utc
            // Normalizing on set as well means the stored offset is zero: 09:00 at +09:00 is kept
            // as 00:00 at +00:00.
            set => _expireDate = value.ToUniversalTime();
        }

        [JsonProperty("file_password")] public string FilePassword { get; set; } = string.Empty;

        /// <summary>
        /// Starts as true, so a new instance reports a password error until something sets it to
        /// false.
        /// </summary>
        [JsonProperty("password_error")] public bool PasswordError { get; set; } = true;
    }

    [Serializable]
    public class CertificationInfoForDevice : CertificationInfo
    {
        [JsonProperty("id")] public int Id { get; set; }
    }

    [Serializable]
    public class CertificationInfoForFile : CertificationInfo
    {
        public string FilePath { get; set; }
    }

    public class ManageCertResultForCsv
    {
        // ip address
        public string IpAddress { get; set; }

        // node name
        public string NodeName { get; set; }

        // common name
        public string CommonName { get; set; }

        // result
        public string ActionNeeded { get; set; }

        // current expire date
        public string CurrentExpiryDate { get; set; }

        // new expire date
        public string NewExpiryDate { get; set; }

        public ManageCertResultForCsv(string ipAddress, string nodeName, string actionNeeded)
        {
            IpAddress = ipAddress;
            NodeName = nodeName;
            ActionNeeded = actionNeeded;
        }

        public ManageCertResultForCsv(CertificationInfoToDeploy certInfoToDeploy)
        {
            this.IpAddress = certInfoToDeploy.IpAddress;
            this.NodeName = certInfoToDeploy.NodeName;
            this.CommonName = certInfoToDeploy.CommonName;
            this.ActionNeeded = certInfoToDeploy.ActionNeeded;
            // A zero-tick UTC value counts as no date and leaves the column null. A real date is
            // converted to local time and formatted with "g" in the current culture.
            if (certInfoToDeploy.ExpireDate !=
                new DateTimeOffset(new DateTime(0, DateTimeKind.Utc), TimeSpan.Zero))
            {
                var dateTemp = certInfoToDeploy.ExpireDate;
                dateTemp = dateTemp.ToLocalTime();
                this.CurrentExpiryDate = dateTemp.ToString("g");
            }

            if (certInfoToDeploy.NewExpireDate !=
                new DateTimeOffset(new DateTime(0, DateTimeKind.Utc), TimeSpan.Zero))
            {
                var dateTemp = certInfoToDeploy.NewExpireDate;
                dateTemp = dateTemp.ToLocalTime();
                this.NewExpiryDate = dateTemp.ToString("g");
            }
        }
    }
}
