/*
 * Describes one certificate management profile as a table row. Scalar settings map straight to
 * columns. The lists and the schedule live in NotMapped members and reach the database through
 * JsonIgnore string properties, which serialize them to JSON when read and rebuild them when
 * assigned. Loading a row therefore replaces each list through its string setter, and saving reads
 * the current lists back out. JSON output carries the objects themselves and skips the string
 * twins, so each value appears once.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.AutoProvisioning
{
    [Table("ManageCertificateProfile")]
    public class ManageCertificateProfile
    {
        /// <summary>
        /// The default is a new GUID with its hyphens stripped, giving 32 hex characters, so each
        /// new instance has its own id until a stored value overwrites it.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileId { get; set; } = System.Guid.NewGuid().ToString().Replace("-", string.Empty);

        /// <summary>The service's (010) name for ProfileId.</summary>
        [NotMapped]
        public string Id => ProfileId;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Name { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool Active { get; set; } = true;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DevicePassword { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CaCertificateFile { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceCertificateFile { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceCertificatePassword { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool ListOnly { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [JsonIgnore]
        public string CertificateFilePaths
        {
            get
            {
                // This is serialized fresh on every read, so the column always matches the list's
                // current contents.
                return JsonUtil.Serialize(CertificateFilePathList);
            }

            set
            {
                // This replaces the whole list, so items added before loading are discarded.
                CertificateFilePathList = JsonUtil.Deserialize<List<string>>(value);
            }
        }

        [NotMapped]
        public List<string> CertificateFilePathList { get; set; } = new List<string>();

        [NotMapped]
        public ScheduleParameter ScheduleParameter = new ScheduleParameter();

        /// <summary>The devices the profile manages, stored as JSON text like an auto configuration profile's.</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [JsonIgnore]
        public string TargetDeviceFiltersString
        {
            get { return JsonUtil.GetStringFromClassList(TargetDeviceFilters); }
            // The filters use the same round trip as the other list columns: the list is written
            // out as JSON text and rebuilt from it on load.
            set { TargetDeviceFilters = JsonUtil.GetClassListFromString<DiscoveryAutomation.TargetDeviceFilter>(value); }
        }

        [NotMapped]
        public List<DiscoveryAutomation.TargetDeviceFilter> TargetDeviceFilters = new List<DiscoveryAutomation.TargetDeviceFilter>();

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [JsonIgnore]
        public string ScheduleParameterString
        {
            get
            {
                return JsonUtil.Serialize(ScheduleParameter);
            }

            set
            {
                // A new ScheduleParameter object is assigned here, so any reference taken earlier
                // to the old object no longer follows the profile.
                ScheduleParameter = JsonUtil.Deserialize<ScheduleParameter>(value);
            }
        }

        /// <summary>
        /// This nullable integer primary key stays null until assigned, and in JSON it is named
        /// manage_certificate_id.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        [JsonProperty(PropertyName = "manage_certificate_id")]
        public long? ManageCertificateId { get; set; }

        [NotMapped]
        public List<CertificationInfoForFile> CertificationInfoForFiles = new List<CertificationInfoForFile>();

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [JsonIgnore]
        public string CertificationInfoForFilesString
        {
            get
            {
                return JsonUtil.GetStringFromClassList(CertificationInfoForFiles);
            }

            set
            {
                CertificationInfoForFiles = JsonUtil.GetClassListFromString<CertificationInfoForFile>(value);
            }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int DaysRemaining { get; set; }

        [NotMapped]
        public List<UmbrellaCallbackResult> ResultList = new List<UmbrellaCallbackResult>();

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [JsonIgnore]
        public string ResultListString
        {
            get
            {
                return JsonUtil.GetStringFromClassList(ResultList);
            }

            set
            {
                // The stored callback results are rebuilt from the column text on load, so
                // ResultList reflects the row rather than anything added before.
                ResultList = JsonUtil.GetClassListFromString<UmbrellaCallbackResult>(value);
            }
        }
    }
}
