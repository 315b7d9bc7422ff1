/*
 * Holds one notification record per profile, email address and machine, stored as a row of the
 * Notification table through the Db attribute on each property. The primary key NotificationDataId
 * has no setter; it is computed from ProfileId, EmailAddress and MachineId with
 * DeviceDataUtil.MakeMachineId, so those three values must be set before the key is read. Status
 * properties are plain strings that start as the literal "AppStatus.Init", and DrumCount reads
 * five of them to decide how many drum units a record describes. Each last-mail date is kept
 * twice: as a DateTimeOffset that is not mapped and as a text twin carrying a Db attribute, which
 * formats and parses the date with the invariant culture.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.Notification
{
    /// <summary>
    /// Column types come from the Db attribute on each property. Each DateTimeOffset is marked
    /// NotMapped, so only its string twin is marked as a column. The computed NotificationDataId
    /// and DrumCount also carry Db attributes even though they have only getters, so a stored row
    /// can never be assigned back into them.
    /// </summary>
    [Table("Notification")]
    public class NotificationData
    {
        /// <summary>
        /// Leaves ProfileId, EmailAddress and MachineId null, so NotificationDataId takes its
        /// empty-input branch until they are set. Property initializers run for both constructors,
        /// so every status string still starts at "AppStatus.Init". Every date starts at
        /// default(DateTimeOffset), which equals DateTimeOffset.MinValue.
        /// </summary>
        public NotificationData() { }
        /// <summary>
        /// Sets only the three key inputs. Every other member keeps its initializer or default
        /// value, so the nullable counts stay null and the reset flags stay false.
        /// </summary>
        public NotificationData(
            string profile,
            string email,
            string machineId
            )
        {
            // When all three arguments are non-empty, NotificationDataId takes its normal branch
            // as soon as the constructor returns.
            ProfileId = profile;
            EmailAddress = email;
            MachineId = machineId;
        }

        /// <summary>
        /// The key is recomputed on every read and has no backing field. Editing ProfileId,
        /// EmailAddress or MachineId after construction therefore changes the key the record
        /// reports, so change those inputs with the key in mind.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeTextPrimaryKey)]
        public string NotificationDataId
        {
            get
            {
                // All three inputs must be non-empty. ProfileId and EmailAddress are joined with
                // no separator to form the first argument, and MachineId is the second; e.g. "p1"
                // and "x@y" give the first argument "p1x@y".
                if (!string.IsNullOrEmpty(ProfileId) && !string.IsNullOrEmpty(EmailAddress) && !string.IsNullOrEmpty(MachineId))
                    return DeviceDataUtil.MakeMachineId(ProfileId + EmailAddress, MachineId);
                // If any of the three is null or empty, both arguments become empty strings. Every
                // such record is then keyed by the same MakeMachineId call, whatever partial
                // values it holds.
                return DeviceDataUtil.MakeMachineId(string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// ProfileId, EmailAddress and MachineId are the only inputs to NotificationDataId. An
        /// empty value in any one of them switches the key to the empty-input fallback.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string EmailAddress { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MachineId { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ModelName { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SerialNumber { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string IpAddress { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string NodeName { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Location { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Contact { get; set; }

        /// <summary>
        /// Nullable, so a reading that was never supplied stays null and is kept apart from a real
        /// count of zero.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPageCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PanelString { get; set; }

        /// <summary>
        /// Like TotalPageCount, the replace counts here and the drum stock counts below are
        /// nullable. Neither constructor sets them, so they stay null until a caller assigns them.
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
        /// Every status string starts at the literal "AppStatus.Init". DrumCount treats this
        /// literal, like null or empty, as "not reported", so changing the literal here without
        /// changing the comparisons in DrumCount would break that test.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TonerInkBkStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TonerInkCStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TonerInkMStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TonerInkYStatus { get; set; } = "AppStatus.Init";
        /// <summary>
        /// DrumStatus describes a single drum, while the DrumBk, DrumC, DrumM and DrumY statuses
        /// that follow describe one drum per colour. DrumCount tells these two layouts apart by
        /// which of the five have moved away from "AppStatus.Init".
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumBkStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumCStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumMStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumYStatus { get; set; } = "AppStatus.Init";
        /// <summary>
        /// The remaining status strings share the same initial literal. Nothing in this class reads
        /// them, so they hold whatever callers store.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableWarningUserRepairableStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableErrorUserRepairableStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableWarningRequiresServiceEngineerStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableErrorRequiresServiceEngineerStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CoverOpenStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperJamsStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MemoryErrorsStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperInputErrorsStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperOutputErrorsStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InstallationErrorsStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string HardwareMechanicalErrorsStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MiscellaneousErrorsStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string BeltStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string WasteBoxStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string FuserStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LaserStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit1Status { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit2Status { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit3Status { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit4Status { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit5Status { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKitMpStatus { get; set; } = "AppStatus.Init";
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeveloperStatus { get; set; } = "AppStatus.Init";

        /// <summary>
        /// Not mapped, so this value is persisted only through InkTonerLowBkMailSendDateString.
        /// When unset it equals DateTimeOffset.MinValue, which is also what a failed parse
        /// produces, so "never set" and "stored text unreadable" read back the same.
        /// </summary>
        [NotMapped]
        public DateTimeOffset InkTonerLowBkMailSendDate { get; set; }
        /// <summary>
        /// Text twin of the date above, with no backing field of its own. Both its getter and its
        /// setter go straight through to InkTonerLowBkMailSendDate.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InkTonerLowBkMailSendDateString
        {
            // Formats with the invariant culture, so the text does not depend on the machine's
            // locale. The invariant form holds month/day/year, the time to the second and the
            // offset, so fractions of a second are lost on a round trip. An unset date is written
            // as the text of MinValue.
            get => InkTonerLowBkMailSendDate.ToString(CultureInfo.InvariantCulture);

            // Parses with the same invariant culture the getter uses, so the getter's output reads
            // back. Null, empty or unparseable text does not throw but yields
            // DateTimeOffset.MinValue. With DateTimeStyles.None an offset present in the text is
            // kept; when the text has no offset, TryParse assumes the local one.
            set => InkTonerLowBkMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        /// <summary>
        /// This pair converts exactly as the black pair does. Each colour's column round-trips on
        /// its own, so unreadable text in one column resets only that colour's date to MinValue.
        /// </summary>
        [NotMapped]
        public DateTimeOffset InkTonerLowCMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InkTonerLowCMailSendDateString
        {
            get => InkTonerLowCMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => InkTonerLowCMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset InkTonerLowMMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InkTonerLowMMailSendDateString
        {
            get => InkTonerLowMMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => InkTonerLowMMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset InkTonerLowYMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InkTonerLowYMailSendDateString
        {
            get => InkTonerLowYMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => InkTonerLowYMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        /// <summary>
        /// The empty-toner pairs repeat the low-toner pattern: a NotMapped DateTimeOffset plus a
        /// text twin with the same invariant format and MinValue fallback. A change to the
        /// conversion belongs in every pair if the stored text is to stay uniform.
        /// </summary>
        [NotMapped]
        public DateTimeOffset InkTonerEmptyBkMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InkTonerEmptyBkMailSendDateString
        {
            get => InkTonerEmptyBkMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => InkTonerEmptyBkMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset InkTonerEmptyCMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InkTonerEmptyCMailSendDateString
        {
            get => InkTonerEmptyCMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => InkTonerEmptyCMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset InkTonerEmptyMMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InkTonerEmptyMMailSendDateString
        {
            get => InkTonerEmptyMMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => InkTonerEmptyMMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset InkTonerEmptyYMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InkTonerEmptyYMailSendDateString
        {
            get => InkTonerEmptyYMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => InkTonerEmptyYMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Drum end dates exist both for the single DrumStatus layout and for each colour, matching
        /// the two layouts DrumCount distinguishes. Each pair converts the same way as the toner
        /// pairs.
        /// </summary>
        [NotMapped]
        public DateTimeOffset DrumEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumEndMailSendDateString
        {
            get => DrumEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DrumEndBkMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumEndBkMailSendDateString
        {
            get => DrumEndBkMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumEndBkMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DrumEndCMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumEndCMailSendDateString
        {
            get => DrumEndCMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumEndCMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DrumEndMMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumEndMMailSendDateString
        {
            get => DrumEndMMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumEndMMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DrumEndYMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumEndYMailSendDateString
        {
            get => DrumEndYMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumEndYMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        /// <summary>
        /// Drum stop dates follow the same single-plus-per-colour split as the drum end dates
        /// above, with identical string conversion.
        /// </summary>
        [NotMapped]
        public DateTimeOffset DrumStopMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumStopMailSendDateString
        {
            get => DrumStopMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumStopMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DrumStopBkMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumStopBkMailSendDateString
        {
            get => DrumStopBkMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumStopBkMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DrumStopCMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumStopCMailSendDateString
        {
            get => DrumStopCMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumStopCMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DrumStopMMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumStopMMailSendDateString
        {
            get => DrumStopMMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumStopMMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DrumStopYMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DrumStopYMailSendDateString
        {
            get => DrumStopYMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DrumStopYMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// These four dates share their names with the four consumable status strings. The class
        /// itself never links a date to its status, so any code that updates one has to keep the
        /// other in step.
        /// </summary>
        [NotMapped]
        public DateTimeOffset ConsumableWarningUserRepairableMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableWarningUserRepairableMailSendDateString
        {
            get => ConsumableWarningUserRepairableMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => ConsumableWarningUserRepairableMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ConsumableErrorUserRepairableMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableErrorUserRepairableMailSendDateString
        {
            get => ConsumableErrorUserRepairableMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => ConsumableErrorUserRepairableMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ConsumableWarningRequiresServiceEngineerMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableWarningRequiresServiceEngineerMailSendDateString
        {
            get => ConsumableWarningRequiresServiceEngineerMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => ConsumableWarningRequiresServiceEngineerMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ConsumableErrorRequiresServiceEngineerMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ConsumableErrorRequiresServiceEngineerMailSendDateString
        {
            get => ConsumableErrorRequiresServiceEngineerMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => ConsumableErrorRequiresServiceEngineerMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        /// <summary>
        /// The cover, paper, memory, installation, hardware and miscellaneous dates below pair with
        /// status strings of the same names. They convert to text like every other date here.
        /// </summary>
        [NotMapped]
        public DateTimeOffset CoverOpenMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CoverOpenMailSendDateString
        {
            get => CoverOpenMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => CoverOpenMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset PaperJamsMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperJamsMailSendDateString
        {
            get => PaperJamsMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PaperJamsMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset MemoryErrorsMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MemoryErrorsMailSendDateString
        {
            get => MemoryErrorsMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => MemoryErrorsMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset PaperInputErrorsMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperInputErrorsMailSendDateString
        {
            get => PaperInputErrorsMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PaperInputErrorsMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset PaperOutputErrorsMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PaperOutputErrorsMailSendDateString
        {
            get => PaperOutputErrorsMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PaperOutputErrorsMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset InstallationErrorsMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InstallationErrorsMailSendDateString
        {
            get => InstallationErrorsMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => InstallationErrorsMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset HardwareMechanicalErrorsMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string HardwareMechanicalErrorsMailSendDateString
        {
            get => HardwareMechanicalErrorsMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => HardwareMechanicalErrorsMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset MiscellaneousErrorsMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MiscellaneousErrorsMailSendDateString
        {
            get => MiscellaneousErrorsMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => MiscellaneousErrorsMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Belt and waste box each keep separate near-end and end dates, while fuser, laser and the
        /// paper feed kits below keep only an end date.
        /// </summary>
        [NotMapped]
        public DateTimeOffset BeltNearEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string BeltNearEndMailSendDateString
        {
            get => BeltNearEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => BeltNearEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset BeltEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string BeltEndMailSendDateString
        {
            get => BeltEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => BeltEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset WasteBoxNearEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string WasteBoxNearEndMailSendDateString
        {
            get => WasteBoxNearEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => WasteBoxNearEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset WasteBoxEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string WasteBoxEndMailSendDateString
        {
            get => WasteBoxEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => WasteBoxEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset FuserEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string FuserEndMailSendDateString
        {
            get => FuserEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => FuserEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset LaserEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LaserEndMailSendDateString
        {
            get => LaserEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => LaserEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        /// <summary>
        /// One end date for each numbered feed kit and one for the Mp kit, matching the PfKit1–5
        /// and PfKitMp status strings. The conversion is the same as above.
        /// </summary>
        [NotMapped]
        public DateTimeOffset PfKit1EndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit1EndMailSendDateString
        {
            get => PfKit1EndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PfKit1EndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset PfKit2EndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit2EndMailSendDateString
        {
            get => PfKit2EndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PfKit2EndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset PfKit3EndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit3EndMailSendDateString
        {
            get => PfKit3EndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PfKit3EndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset PfKit4EndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit4EndMailSendDateString
        {
            get => PfKit4EndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PfKit4EndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset PfKit5EndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKit5EndMailSendDateString
        {
            get => PfKit5EndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PfKit5EndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset PfKitMpEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PfKitMpEndMailSendDateString
        {
            get => PfKitMpEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => PfKitMpEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }
        /// <summary>
        /// Developer keeps only a near-end date, with no end date, unlike belt and waste box.
        /// </summary>
        [NotMapped]
        public DateTimeOffset DeveloperNearEndMailSendDate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeveloperNearEndMailSendDateString
        {
            get => DeveloperNearEndMailSendDate.ToString(CultureInfo.InvariantCulture);

            set => DeveloperNearEndMailSendDate =
                DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                    ? data
                    : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Recomputed from the drum status strings on every read, with no setter. A status counts
        /// as reported only when it is not null, not empty and not "AppStatus.Init".
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int DrumCount
        {
            get
            {
                // Four-colour layout: DrumStatus is unreported and all of DrumBk, DrumC, DrumM and
                // DrumY are reported. For example, DrumStatus left at "AppStatus.Init" while all
                // four colour statuses hold other text returns 4.
                if ((DrumStatus == "AppStatus.Init" || string.IsNullOrEmpty(DrumStatus))
                    && DrumBkStatus != "AppStatus.Init" && !string.IsNullOrEmpty(DrumBkStatus)
                    && DrumCStatus != "AppStatus.Init" && !string.IsNullOrEmpty(DrumCStatus)
                    && DrumMStatus != "AppStatus.Init" && !string.IsNullOrEmpty(DrumMStatus)
                    && DrumYStatus != "AppStatus.Init" && !string.IsNullOrEmpty(DrumYStatus))
                    return 4;

                // Single-drum layout: DrumStatus is reported and all four colour statuses are
                // unreported. For example, DrumStatus set while every colour status is still null
                // or at its initial literal returns 1.
                if (DrumStatus != "AppStatus.Init" && !string.IsNullOrEmpty(DrumStatus)
                    && (DrumBkStatus == "AppStatus.Init" || string.IsNullOrEmpty(DrumBkStatus))
                    && (DrumCStatus == "AppStatus.Init" || string.IsNullOrEmpty(DrumCStatus))
                    && (DrumMStatus == "AppStatus.Init" || string.IsNullOrEmpty(DrumMStatus))
                    && (DrumYStatus == "AppStatus.Init" || string.IsNullOrEmpty(DrumYStatus)))
                    return 1;

                // Every mixed case lands here and gives 0: all five unreported, all five reported,
                // or only some colours reported (say DrumBk set but DrumC still at
                // "AppStatus.Init").
                return 0;
            }
        }

        /// <summary>
        /// The reset flags mirror the drum layout, with one flag for the single drum and one per
        /// colour. They default to false, and nothing in this class changes them.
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

        /// <summary>
        /// Belt has a single reset flag, with no per-colour split, matching its single BeltStatus
        /// string.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool BeltResetSend { get; set; }
    }
}
