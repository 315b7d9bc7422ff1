/*
 * Holds one persisted notification log record for a device: who was notified, which device it was,
 * page and replacement counters, and a text status for each consumable and error category. Each
 * status property stores whatever is assigned in a private field that starts as "AppStatus.Init",
 * and its getter passes the field through ToLogFormat. Null, initial and stable states therefore
 * read back as empty text, and any other state loses its "AppStatus." prefix. The timestamp lives
 * in Data, which is not mapped, and is stored and loaded as invariant-culture text through
 * DateString.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using Umbrella.Common.Data.Db;

namespace Umbrella.Common.Data.Notification
{
    /// <summary>
    /// The Table attribute maps the class to the "NotificationLog" table, and each Db attribute
    /// declares the storage type of its property's column.
    /// </summary>
    [Table("NotificationLog")]
    public class NotificationLog
    {
        /// <summary>
        /// The attribute declares this column as an auto-increment primary key, and the nullable
        /// type lets a record built in code have no key value at all.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKeyAutoIncrement)]
        public long? NotificationLogId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string NotificationDataId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileName { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string EmailAddress { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Error { get; set; }

        /// <summary>
        /// Plain bool with no backing field, so a new record starts with Resolved false.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool Resolved { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ModelName { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SerialNumber { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string IpAddress { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string NodeName { get; set; }

        /// <summary>
        /// Nullable, so a count that was never set stays distinct from a real zero.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPageCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PanelString { get; set; }

        /// <summary>
        /// Reading does not return the value that was assigned. Assigning "AppStatus.Warning" reads
        /// back "Warning", and assigning "AppStatus.Stable" reads back "". Anything that reads this
        /// property and writes it back stores the formatted form.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TonerInkBkStatus
        {
            get { return ToLogFormat(_tonerInkBkStatus); }
            // The setter stores the raw value without checking it. A null assignment is kept and
            // reads back as empty text.
            set { _tonerInkBkStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TonerInkCStatus
        {
            get { return ToLogFormat(_tonerInkCStatus); }
            set { _tonerInkCStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TonerInkMStatus
        {
            get { return ToLogFormat(_tonerInkMStatus); }
            set { _tonerInkMStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TonerInkYStatus
        {
            get { return ToLogFormat(_tonerInkYStatus); }
            set { _tonerInkYStatus = value; }
        }

        /// <summary>
        /// The replace and stock counters are nullable ints read and written as is, with no
        /// formatting like the status strings get.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TonerInkBkReplaceCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TonerInkCReplaceCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TonerInkMReplaceCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TonerInkYReplaceCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? WasteBoxReplaceCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumBkStockCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumCStockCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumMStockCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumYStockCount { get; set; }

        /// <summary>
        /// DrumStatus is separate from the four per-colour drum statuses below. All five use the
        /// same raw-store, formatted-read pattern.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumStatus
        {
            get { return ToLogFormat(_drumStatus); }
            set { _drumStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumBkStatus
        {
            get { return ToLogFormat(_drumBkStatus); }
            set { _drumBkStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumCStatus
        {
            get { return ToLogFormat(_drumCStatus); }
            set { _drumCStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumMStatus
        {
            get { return ToLogFormat(_drumMStatus); }
            set { _drumMStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumYStatus
        {
            get { return ToLogFormat(_drumYStatus); }
            set { _drumYStatus = value; }
        }

        /// <summary>
        /// The four consumable warning and error statuses follow the same pattern, so their stable
        /// or initial states also read back as empty text.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableWarningUserRepairableStatus
        {
            get { return ToLogFormat(_consumableWarningUserRepairableStatus); }
            set { _consumableWarningUserRepairableStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableErrorUserRepairableStatus
        {
            get { return ToLogFormat(_consumableErrorUserRepairableStatus); }
            set { _consumableErrorUserRepairableStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableWarningRequiresServiceEngineerStatus
        {
            get { return ToLogFormat(_consumableWarningRequiresServiceEngineerStatus); }
            set { _consumableWarningRequiresServiceEngineerStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableErrorRequiresServiceEngineerStatus
        {
            get { return ToLogFormat(_consumableErrorRequiresServiceEngineerStatus); }
            set { _consumableErrorRequiresServiceEngineerStatus = value; }
        }

        /// <summary>
        /// From here on, every error-category and part status property formats on read and stores
        /// on write in the same way.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CoverOpenStatus
        {
            get { return ToLogFormat(_coverOpenStatus); }
            set { _coverOpenStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperJamsStatus
        {
            get { return ToLogFormat(_paperJamsStatus); }
            set { _paperJamsStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MemoryErrorsStatus
        {
            get { return ToLogFormat(_memoryErrorsStatus); }
            set { _memoryErrorsStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperInputErrorsStatus
        {
            get { return ToLogFormat(_paperInputErrorsStatus); }
            set { _paperInputErrorsStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperOutputErrorsStatus
        {
            get { return ToLogFormat(_paperOutputErrorsStatus); }
            set { _paperOutputErrorsStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InstallationErrorsStatus
        {
            get { return ToLogFormat(_installationErrorsStatus); }
            set { _installationErrorsStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string HardwareMechanicalErrorsStatus
        {
            get { return ToLogFormat(_hardwareMechanicalErrorsStatus); }
            set { _hardwareMechanicalErrorsStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MiscellaneousErrorsStatus
        {
            get { return ToLogFormat(_miscellaneousErrorsStatus); }
            set { _miscellaneousErrorsStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string BeltStatus
        {
            get { return ToLogFormat(_beltStatus); }
            set { _beltStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string WasteBoxStatus
        {
            get { return ToLogFormat(_wasteBoxStatus); }
            set { _wasteBoxStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string FuserStatus
        {
            get { return ToLogFormat(_fuserStatus); }
            set { _fuserStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LaserStatus
        {
            get { return ToLogFormat(_laserStatus); }
            set { _laserStatus = value; }
        }

        /// <summary>
        /// Each numbered Pfkit status and the Pfkitmp status has its own backing field and formats
        /// independently of the others.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Pfkit1Status
        {
            get { return ToLogFormat(_pfkit1Status); }
            set { _pfkit1Status = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Pfkit2Status
        {
            get { return ToLogFormat(_pfkit2Status); }
            set { _pfkit2Status = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Pfkit3Status
        {
            get { return ToLogFormat(_pfkit3Status); }
            set { _pfkit3Status = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Pfkit4Status
        {
            get { return ToLogFormat(_pfkit4Status); }
            set { _pfkit4Status = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Pfkit5Status
        {
            get { return ToLogFormat(_pfkit5Status); }
            set { _pfkit5Status = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfkitmpStatus
        {
            get { return ToLogFormat(_pfkitmpStatus); }
            set { _pfkitmpStatus = value; }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeveloperStatus
        {
            get { return ToLogFormat(_developerStatus); }
            set { _developerStatus = value; }
        }

        /// <summary>
        /// The reset-send flags are plain bools that default to false. They are not tied to the
        /// matching status strings by anything in this class.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool DrumResetSend { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool DrumBkResetSend { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool DrumCResetSend { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool DrumMResetSend { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool DrumYResetSend { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool BeltResetSend { get; set; }

        /// <summary>
        /// Stored as plain text, so unlike the status strings it is not passed through ToLogFormat.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string BrMaintenanceInfo1 { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string NotificationGroupId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string StatusCode { get; set; }

        /// <summary>
        /// NotMapped keeps this value out of column mapping, so it reaches storage only through
        /// DateString. An unset record holds the default DateTimeOffset, which equals
        /// DateTimeOffset.MinValue.
        /// </summary>
        [NotMapped]
        public DateTimeOffset Data { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DateString
        {
            // Formatting with the invariant culture includes the offset and writes whole seconds
            // only, so fractional seconds are lost when the value is stored and loaded again.
            get { return Data.ToString(CultureInfo.InvariantCulture); }
            set
            {
                // This local only receives the out value from TryParse.
                DateTimeOffset dt;
                // Parsing with the invariant culture matches the getter's format, so stored text
                // loads back with its offset. Null, empty or malformed text does not throw; Data
                // becomes DateTimeOffset.MinValue, which cannot be told apart from a record whose
                // date was never set.
                Data = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None,
                    out dt)
                    ? dt
                    : DateTimeOffset.MinValue;
            }
        }

        /// <summary>
        /// Every status field starts at "AppStatus.Init", which ToLogFormat turns into empty text.
        /// A new record therefore reads empty for every status until a real state is assigned.
        /// </summary>
        private string _tonerInkBkStatus = "AppStatus.Init";
        private string _tonerInkCStatus = "AppStatus.Init";
        private string _tonerInkMStatus = "AppStatus.Init";
        private string _tonerInkYStatus = "AppStatus.Init";
        private string _drumStatus = "AppStatus.Init";
        private string _drumBkStatus = "AppStatus.Init";
        private string _drumCStatus = "AppStatus.Init";
        private string _drumMStatus = "AppStatus.Init";
        private string _drumYStatus = "AppStatus.Init";
        private string _consumableWarningUserRepairableStatus = "AppStatus.Init";
        private string _consumableErrorUserRepairableStatus = "AppStatus.Init";
        private string _consumableWarningRequiresServiceEngineerStatus = "AppStatus.Init";
        private string _consumableErrorRequiresServiceEngineerStatus = "AppStatus.Init";
        private string _coverOpenStatus = "AppStatus.Init";
        private string _paperJamsStatus = "AppStatus.Init";
        private string _memoryErrorsStatus = "AppStatus.Init";
        private string _paperInputErrorsStatus = "AppStatus.Init";
        private string _paperOutputErrorsStatus = "AppStatus.Init";
        private string _installationErrorsStatus = "AppStatus.Init";
        private string _hardwareMechanicalErrorsStatus = "AppStatus.Init";
        private string _miscellaneousErrorsStatus = "AppStatus.Init";
        private string _beltStatus = "AppStatus.Init";
        private string _wasteBoxStatus = "AppStatus.Init";
        private string _fuserStatus = "AppStatus.Init";
        private string _laserStatus = "AppStatus.Init";
        private string _pfkit1Status = "AppStatus.Init";
        private string _pfkit2Status = "AppStatus.Init";
        private string _pfkit3Status = "AppStatus.Init";
        private string _pfkit4Status = "AppStatus.Init";
        private string _pfkit5Status = "AppStatus.Init";
        private string _pfkitmpStatus = "AppStatus.Init";
        private string _developerStatus = "AppStatus.Init";

        /// <summary>
        /// Used by every status getter. It maps null and the initial and stable markers to empty
        /// text and strips the "AppStatus." prefix from everything else.
        /// </summary>
        private static string ToLogFormat(string value)
        {
            // These comparisons are ordinal and case-sensitive, so "appstatus.stable" is not
            // blanked and reads back as "appstatus.stable", unchanged, because Replace is
            // case-sensitive too.
            if (value == null || value == "AppStatus.Init" || value == "AppStatus.Stable")
            {
                return string.Empty;
            }

            // Replace removes every occurrence of "AppStatus." anywhere in the string, not only at
            // the start. "AppStatus.Error" becomes "Error", and a value that never had the prefix,
            // such as "Error", passes through unchanged.
            return value.Replace("AppStatus.", string.Empty);
        }
    }
}
