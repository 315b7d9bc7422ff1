using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionDeviceLogProfile
    /// </summary>
    [Serializable]
    public class ConfigurationSectionDeviceLogProfile : ConfigurationSectionBase
    {

        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="ConfigurationSectionDeviceLogProfile" /> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        [SectionKey("active", true)]
        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; } = true;

        /// <summary>
        ///     Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [SectionKey("id", true)]
        [ValidationLength(0, 255)]
        [JsonProperty(PropertyName = "id")]
        public string Id { get; private set; } = Guid.NewGuid().ToString().Replace("-", string.Empty);

        /// <summary>
        ///     Gets the name.
        /// </summary>
        /// <value>The name.</value>
        [SectionKey("name", true)]
        [ValidationLength(0, 255)]
        [JsonProperty(PropertyName = "name")]
        public string Name { get; private set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the logitem status.
        /// </summary>
        /// <value>The logitem status.</value>
        [JsonProperty(PropertyName = "logitem_status")]
        [SectionKey("logitem.status", true)]
        public bool LogitemStatus { get; set; } = true;

        /// <summary>
        ///     Gets or sets the logitem consumable meter.
        /// </summary>
        /// <value>The logitem consumable meter.</value>
        [SectionKey("logitem.consumable_meter", true)]
        [JsonProperty(PropertyName = "logitem_consumable_meter")]
        public bool LogitemConsumableMeter { get; set; } = true;

        /// <summary>
        ///     Gets or sets the logitem consumable replace.
        /// </summary>
        /// <value>The logitem consumable replace.</value>
        [JsonProperty(PropertyName = "logitem_consumable_replace")]
        [SectionKey("logitem.consumable_replace", true)]
        public bool LogitemConsumableReplace { get; set; } = true;

        /// <summary>
        ///     Gets or sets the logitem jam count.
        /// </summary>
        /// <value>The logitem jam count.</value>
        [SectionKey("logitem.jam_count", true)]
        [JsonProperty(PropertyName = "logitem_jam_count")]
        public bool LogitemJamCount { get; set; } = true;

        /// <summary>
        ///     Gets or sets the logitem error histories.
        /// </summary>
        /// <value>The logitem error histories.</value>
        [SectionKey("logitem.error_histories", true)]
        [JsonProperty(PropertyName = "logitem_error_histories")]
        public bool LogitemErrorHistories { get; set; } = true;

        /// <summary>
        ///     Gets or sets a value indicating whether [logitem ink toner remaining life].
        /// </summary>
        /// <value><c>true</c> if [logitem ink toner remaining life]; otherwise, <c>false</c>.</value>
        [SectionKey("logitem.ink_toner_remaining_life")]
        [JsonProperty(PropertyName = "logitem_ink_toner_remaining_life")]
        public bool LogItemInkTonerRemainingLife { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [logitem coverage].
        /// </summary>
        /// <value><c>true</c> if [logitem coverage]; otherwise, <c>false</c>.</value>
        [SectionKey("logitem.coverage")]
        [JsonProperty(PropertyName = "log_item_coverage")]
        public bool LogItemCoverage { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [output email].
        /// </summary>
        /// <value><c>true</c> if [output email]; otherwise, <c>false</c>.</value>
        [SectionKey("output.email", true)]
        [JsonProperty(PropertyName = "output_email")]
        public bool OutputEmail { get; set; } = true;

        /// <summary>
        ///     Gets or sets a value indicating whether [output file].
        /// </summary>
        /// <value><c>true</c> if [output file]; otherwise, <c>false</c>.</value>
        [SectionKey("output.file", true)]
        [JsonProperty(PropertyName = "output_file")]
        public bool OutputFile { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [daily collection].
        /// </summary>
        /// <value><c>true</c> if [daily collection]; otherwise, <c>false</c>.</value>
        [SectionKey("daily_collection")]
        [JsonProperty(PropertyName = "daily_collection")]
        public bool DailyCollection { get; set; }

        /// <summary>
        ///     Gets the email to.
        /// </summary>
        /// <value>The email to.</value>
        [SectionKey("email.to")]
        [ValidationRegEx(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z0-9-]+\z")]
        [ValidationLength(5, 255)]
        [JsonProperty(PropertyName = "email_to")]
        public List<string> EmailTo
        {
            // EmailTo in this class works the same way as in the device-list profile. It reads the
            // private _emailTo list, which starts empty, and each address must match the e-mail
            // pattern and be 5 to 255 characters long. In JSON the list is named "email_to", while
            // the ini key is "email.to".
            get => _emailTo;
            // The private setter means that a replacement list can come only from inside this
            // class or from reflection during loading. Callers should change the existing list in
            // place. If null is stored here, the getter returns null rather than an empty list.
            private set => _emailTo = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [disable connection error device].
        /// </summary>
        /// <value><c>true</c> if [disable connection error device]; otherwise, <c>false</c>.</value>
        [SectionKey("disable_connection_error_device", true)]
        [JsonProperty(PropertyName = "disable_connection_error_device")]
        public bool DisableConnectionErrorDevice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [connection error device without logitem].
        /// </summary>
        /// <value><c>true</c> if [connection error device without logitem]; otherwise, <c>false</c>.</value>
        [SectionKey("connection_error_device_without_logitem", true)]
        [JsonProperty(PropertyName = "connection_error_device_without_logitem")]
        public bool ConnectionErrorDeviceWithoutLogitem { get; set; }

        /// <summary>
        ///     Gets or sets the logformat.
        /// </summary>
        /// <value>The logformat.</value>
        [SectionKey("logformat", true)]
        [JsonProperty(PropertyName = "log_format")]
        public DeviceLogFormat LogFormat { get; set; }

        /// <summary>
        ///     Gets or sets the dateformat.
        /// </summary>
        /// <value>The dateformat.</value>
        [SectionKey("dateformat", true)]
        [DateFormat]
        [ValidationLength(1, 50)]
        [JsonProperty(PropertyName = "date_format")]
        public string DateFormat { get; set; } = "ddd MMM dd HH:mm:ss yyyy";

        /// <summary>
        ///     Gets or sets the email from.
        /// </summary>
        /// <value>The email from.</value>
        [SectionKey("email.from", true)]
        [ValidationRegEx(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z0-9-]+\z")]
        [ValidationLength(0, 255)]
        [JsonProperty(PropertyName = "email_from")]
        public string EmailFrom { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the email subject.
        /// </summary>
        /// <value>The email subject.</value>
        [SectionKey("email.subject", true)]
        [ValidationRegEx(@"^[\x20-\x7E\s]+$")]
        [ValidationLength(0, 255)]
        [JsonProperty(PropertyName = "email_subject")]
        public string EmailSubject { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the checksum.
        /// </summary>
        /// <value>The checksum.</value>
        [SectionKey("checksum")]
        [JsonProperty(PropertyName = "checksum")]
        public ChecksumType Checksum { get; set; }

        /// <summary>
        ///     Gets or sets the logfilename.
        /// </summary>
        /// <value>The logfilename.</value>
        [SectionKey("logfilename", true)]
        [ValidationRegEx(@"^(?!.*[\\/:*?""<>|])(?=^[\x20-\x7E\s]+$)")]
        [ValidationLength(0, 128)]
        [JsonProperty(PropertyName = "logfilename")]
        public string Logfilename { get; set; } = "machinelog";

        /// <summary>
        ///     Gets the log folder.
        /// </summary>
        /// <value>The log folder.</value>
        [SectionKey("device_log_file_folder", true)]
        [ValidationLength(0, 234)]
        [JsonProperty(PropertyName = "log_folder")]
        public string LogFolder { get; private set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the email to.
        /// </summary>
        /// <value>The email to.</value>
        private List<string> _emailTo { get; set; } = new List<string>();

        /// <summary>
        ///     Gets or sets the section device log schedule.
        /// </summary>
        /// <value>The section device log schedule.</value>
        [SubSectionName("DeviceLog.Profile.Schedule", false)]
        [JsonProperty(PropertyName = "section_device_log_schedule")]
        public List<ConfigurationSchedule> SectionDeviceLogSchedule { get; set; } =
            new List<ConfigurationSchedule>();

        /// <summary>
        /// The IsOutput flags have no SectionKey, so they are never read from or written to the ini
        /// file and exist only in JSON. They sit alongside LogItemInkTonerRemainingLife,
        /// LogItemCoverage and Checksum, which are also not required keys, but nothing in this
        /// class sets the flags or ties them to those values.
        /// </summary>
        [JsonProperty(PropertyName = "is_output_logitem_ink_toner_remaining_life")]
        public bool IsOutputLogItemInkTonerRemainingLife { get; set; }

        /// <summary>
        /// This flag is carried only in JSON, as "is_output_log_item_coverage". Its JSON name
        /// differs from the "log_item_coverage" name used by LogItemCoverage, so renaming either
        /// property changes the serialized contract.
        /// </summary>
        [JsonProperty(PropertyName = "is_output_log_item_coverage")]
        public bool IsOutputLogItemCoverage { get; set; }

        /// <summary>
        /// This flag is also carried only in JSON, and only this class's own code assigns nothing
        /// to it. Its value has no fixed relationship to Checksum, and any link between the two
        /// must be kept by whichever code fills in the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "is_output_checksum")]
        public bool IsOutputChecksum { get; set; }
    }
}
