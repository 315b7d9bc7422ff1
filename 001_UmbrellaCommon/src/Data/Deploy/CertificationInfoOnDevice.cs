/*
 * Turns a device's JSON certificate report (entry_num, entry_max, cert_info) into one deploy entry
 * per certificate, each tagged with the device's IP and node name. ConvertToCertInfoToDeployList
 * fills either ExpireDate or NewExpireDate, depending on deployCert. It then calls
 * CheckExpireDateStatus, which uses a zero-tick UTC value as "unset" to choose the date to check.
 * That date is compared with the current UTC time to set a status and an action message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Umbrella.Common.Data.Device;

namespace Umbrella.Common.Data.Deploy
{
    public class CertificationInfoOnDevice
    {
        public DeviceData DeviceData { get; set; }

        [JsonProperty("entry_num")]
        public int EntryNum { get; set; }

        [JsonProperty("entry_max")]
        public int EntryMax { get; set; }

        [JsonProperty("cert_info")]
        public List<CertificationInfoForDevice> CertInfoForDeviceList { get; set; }

        public static List<CertificationInfoToDeploy> ConvertToCertInfoToDeployList(CertificationInfoOnDevice certInfoOnDevice, int period, bool deployCert)
        {
            // A null list is replaced by an empty one and stored back on the input, so a device
            // without cert_info gives an empty result instead of throwing.
            return (certInfoOnDevice.CertInfoForDeviceList ?? (certInfoOnDevice.CertInfoForDeviceList = new List<CertificationInfoForDevice>())).Select(certInfoForDevice =>
            {
                var ipAddress = certInfoOnDevice.DeviceData.Ip;
                CertificationInfoToDeploy certInfoToDeploy = new CertificationInfoToDeploy()
                {
                    IpAddress = ipAddress,
                    NodeName = certInfoOnDevice.DeviceData.NodeName,
                    CommonName = certInfoForDevice.CommonName,
                    Id = certInfoForDevice.Id,

                };
                if (!deployCert)
                {
                    // Update Expire Date
                    certInfoToDeploy.ExpireDate = certInfoForDevice.ExpireDate;
                    // Zero ticks in UTC marks NewExpireDate as unset, so CheckExpireDateStatus
                    // falls back to ExpireDate.
                    certInfoToDeploy.NewExpireDate = new DateTimeOffset(new DateTime(0, DateTimeKind.Utc), TimeSpan.Zero);
                }
                else
                {
                    // Deploy Cert
                    certInfoToDeploy.NewExpireDate = certInfoForDevice.ExpireDate;
                }
                // With deployCert true, an Expired or Near entry is told to save the new
                // certificate; otherwise it is told to update.
                certInfoToDeploy.CheckExpireDateStatus(period, deployCert);
                return certInfoToDeploy;
            }).ToList();
        }
    }

    [Serializable()]
    public class CertificationInfoToDeploy : CertificationInfoForDevice
    {
        private DateTimeOffset _newExpireDate;

        /// <summary>
        /// Sets status and message in place and returns the same instance for chaining.
        /// </summary>
        public CertificationInfoToDeploy CheckExpireDateStatus(int period, bool deployCert)
        {
            var minDateTimeOffset = new DateTimeOffset(new DateTime(0, DateTimeKind.Utc), TimeSpan.Zero);
            // Uses NewExpireDate unless it equals the zero-tick value set above, in which case it
            // uses ExpireDate.
            var expireDate = this.NewExpireDate == minDateTimeOffset ? this.ExpireDate : this.NewExpireDate;
            var now = DateTimeOffset.Now.ToUniversalTime();
            if (now >= expireDate)
            {
                this.ExpireDateStatus = ExpireDateStatus.Expired;
                this.ActionNeeded = deployCert ? "Save the new certificate in the specified folder." : "Need to update certificate.";
            }
            else if (now >= expireDate - new TimeSpan(period, 0, 0, 0))
            {
                // Reached when now is within period days of expiry. For example, with expiry at
                // day 100 and period 30, days 70 to 99 give Near and day 100 onward gives Expired.
                this.ExpireDateStatus = ExpireDateStatus.Near;
                this.ActionNeeded = deployCert ? "Save the new certificate in the specified folder." : "Need to update certificate.";
            }
            else
            {
                this.ExpireDateStatus = ExpireDateStatus.Ok;
                this.ActionNeeded = "No action needed.";
            }
            return this;
        }

        public string IpAddress { get; set; }
        public string NodeName { get; set; }
        public DateTimeOffset NewExpireDate
        {
            get
            {
                // Kept in UTC on both get and set, so the comparison with the zero-tick value and
                // with now does not depend on the value's offset.
                return this._newExpireDate.ToUniversalTime();
            }
            set
            {
                this._newExpireDate = value.ToUniversalTime();
            }
        }
        public string ActionNeeded { get; set; }
        public ExpireDateStatus ExpireDateStatus { get; set; }
        public string WillUpdateBy { get; set; }
        /// <summary>
        /// Stays InternalError until a caller assigns a result.
        /// </summary>
        public Data.Result.CallbackResult Result { get; set; } = Data.Result.CallbackResult.InternalError;
    }

}
