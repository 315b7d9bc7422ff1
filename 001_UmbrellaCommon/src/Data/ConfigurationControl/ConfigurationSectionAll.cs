/*
 * Declares configuration section classes whose public properties are bound to key names by
 * SectionKey attributes, with property initializers supplying default values. ValidationValue
 * declares an inclusive numeric range, ValidationLength a length range and ValidationRegEx a
 * pattern for a property. The device-status profile also carries JsonProperty names, so the same
 * object maps to JSON keys that differ from its section keys. List properties expose an
 * auto-initialised private backing list through a private setter. Only the threshold section adds
 * logic: it overrides CheckSectionSetting to test that its filter fields agree with each other.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using StreamJsonRpc;

#pragma warning disable CS8618

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Holds the keys of the connection-error device section: a recipient list, a day count, and
    /// switches, names and paths for email and file output.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionConnectionErrorDevice : ConfigurationSectionBase
    {
        
        [SectionKey("email.to")]
        [ValidationRegEx(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z0-9-]+\z")]
        [ValidationLength(5, 255)]
        public List<string> EmailTo
        {
            get => _emailTo;
            // The private setter means code outside the class cannot swap the list, though it can
            // still change the contents of the instance it gets back.
            private set
            {
                _emailTo = value;
            }
        }

        /// <summary>
        /// Initialised to an empty list, so a new instance starts with no recipients rather than
        /// null.
        /// </summary>
        private List<string> _emailTo { get; set; } = new List<string>();

        /// <summary>
        /// The default of 7 lies inside the allowed range of 1 to 100.
        /// </summary>
        [SectionKey("connection_error_duration_day", true)]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ConnectionErrorDurationDay { get; set; } = 7;


        [SectionKey("output.email", true)]
        public bool OutputEmail { get; set; }

        /// <summary>
        /// Uses the same address pattern as EmailTo but a minimum length of 0, and it defaults to
        /// an empty string.
        /// </summary>
        [SectionKey("email.from", true)]
        [ValidationRegEx(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z0-9-]+\z")]
        [ValidationLength(0, 255)]
        public string EmailFrom { get; set; } = string.Empty;

        [SectionKey("email.subject", true)]
        [ValidationLength(0, 255)]
        public string EmailSubject { get; set; } = "Connection Error Devices List";

        [SectionKey("output.file", true)]
        public bool OutputFile { get; set; }

        [SectionKey("filename", true)]
        [ValidationLength(0, 128)]
        public string FileName { get; set; } = "ConnectionErrorDevices";

        [SectionKey("folder", true)]
        [ValidationLength(0, 234)]
        public string Folder { get; set; } = string.Empty;

        public ConfigurationSectionConnectionErrorDevice()
        {

        }
    }

    /// <summary>
    /// Adds no members beyond what it inherits from ConfigurationSectionBase.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionDeviceLog : ConfigurationSectionBase
    {
        public ConfigurationSectionDeviceLog()
        {
        }
    }

    /// <summary>
    /// Holds auto-reset switches, two period values and two duration values, each with its own
    /// range.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionDeviceStatus : ConfigurationSectionBase
    {
        [SectionKey("autoreset.drum")]
        public bool AutoResetDrum { get; set; }

        [SectionKey("autoreset.belt")]
        public bool AutoResetBelt { get; set; }

        /// <summary>
        /// Unlike UsbPeriod, this property has a private setter. Its default of 5 lies in 1..1440,
        /// while UsbPeriod's default of 60 lies in 5..1440.
        /// </summary>
        [SectionKey("period.network", true)]
        [ValidationValue(value_start: 1, value_end: 1440)]
        public int NetworkPeriod { get; private set; } = 5;



        [SectionKey("period.usb", true)]
        [ValidationValue(value_start: 5, value_end: 1440)]
        public int UsbPeriod { get; set; } = 60;

        /// <summary>
        /// The two duration keys accept 0, unlike the period keys, whose lower bounds are 1 and 5.
        /// Both durations default to 3.
        /// </summary>
        [SectionKey("autoreset.drum.duration.day")]
        [ValidationValue(value_start: 0, value_end: 100)]
        public int AutoResetDrumDurationDay { get; set; } = 3;

        [SectionKey("autoreset.belt.duration.day")]
        [ValidationValue(value_start: 0, value_end: 100)]
        public int AutoResetBeltDurationDay { get; set; } = 3;

        public ConfigurationSectionDeviceStatus()
        {

        }
    }

    /// <summary>
    /// Each field here has both a section key and a JSON name, and the two often differ. For
    /// example, email.from maps to email_from and email.subject maps to subject.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionDeviceStatusProfile : ConfigurationSectionBase
    {
        [SectionKey("active", true)]
        [JsonProperty("active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// A new profile gets a fresh GUID with its four hyphens removed, which leaves 32
        /// hexadecimal characters. That fits the 0..255 length range.
        /// </summary>
        [SectionKey("id", true)]
        [ValidationLength(0, 255)]
        [JsonProperty("id")]
        public string Id { get; private set; } = Guid.NewGuid().ToString().Replace("-", string.Empty);



        [SectionKey("name", true)]
        [ValidationLength(0, 255)]
        [JsonProperty("name")]
        public string Name { get; private set; } = string.Empty;

        [SectionKey("email.from", true)]
        [ValidationRegEx(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z0-9-]+\z")]
        [ValidationLength(0, 255)]
        [JsonProperty("email_from")]
        public string EmailFrom { get; private set; } = string.Empty;

        /// <summary>
        /// Uses the same address pattern and empty-list start as EmailTo in the connection-error
        /// section.
        /// </summary>
        [SectionKey("email.to")]
        [ValidationRegEx(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z0-9-]+\z")]
        [ValidationLength(5, 255)]
        [JsonProperty("email_to")]
        public List<string> EmailTo
        {
            get => _emailTo;
            private set
            {
                _emailTo = value;
            }
        }

        private List<string> _emailTo { get; set; } = new List<string>();

        [SectionKey("lang", true)]
        [JsonProperty("lang")]
        public DeviceStatusLanguage Lang { get; set; } = DeviceStatusLanguage.English;

        /// <summary>
        /// The defaults hold %STATUS_TITLE% and %STATUS% as literal text, since this class does no
        /// substitution. The minimum length of 1 puts an empty subject outside the range.
        /// </summary>
        [SectionKey("email.subject", true)]
        [ValidationLength(1, 255)]
        [JsonProperty("subject")]
        public string Subject { get; set; } = "%STATUS_TITLE% [%STATUS%]";

        [SectionKey("email.subject.resolved", true)]
        [ValidationLength(1, 255)]
        [JsonProperty("subject_resolved")]
        public string SubjectResolved { get; set; } = "%STATUS_TITLE% [%STATUS%] Resolved";

        [SectionKey("setting.sendmail.resolved", true)]
        [JsonProperty("setting_send_mail_resolved")]
        public bool SettingSendMailResolved { get; set; } = true;

        /// <summary>
        /// Status flags have differing defaults. For example, toner/ink low and replace drum start
        /// true, while stop drum, belt near end and the later replace flags start false.
        /// </summary>
        [SectionKey("status.tonerink_low", true)]
        [JsonProperty("status_toner_ink_low")]
        public bool StatusTonerInkLow { get; set; } = true;

        [SectionKey("status.stop_drum", true)]
        [JsonProperty("status_stop_drum")]
        public bool StatusStopDrum { get; set; }

        [SectionKey("status.belt_nearend", true)]
        [JsonProperty("status_belt_near_end")]
        public bool StatusBeltNearEnd { get; set; }

        [SectionKey("status.replace_tonerink", true)]
        [JsonProperty("status_replace_toner_ink")]
        public bool StatusReplaceTonerInk { get; set; } = true;

        [SectionKey("status.replace_drum", true)]
        [JsonProperty("status_replace_drum")]
        public bool StatusReplaceDrum { get; set; } = true;



        [SectionKey("status.replace_belt", true)]
        [JsonProperty("status_replace_belt")]
        public bool StatusReplaceBelt { get; set; }

        [SectionKey("status.wastebox_nearend", true)]
        [JsonProperty("status_wastebox_near_end")]
        public bool StatusWasteboxNearEnd { get; set; }

        [SectionKey("status.replace_wastebox", true)]
        [JsonProperty("status_replace_wastebox")]
        public bool StatusreplaceWastebox { get; set; }



        [SectionKey("status.replace_fuser", true)]
        [JsonProperty("status_replace_fuser")]
        public bool StatusReplaceFuser { get; set; }



        [SectionKey("status.replace_laser", true)]
        [JsonProperty("status_replace_laser")]
        public bool StatusReplaceLaser { get; set; }



        [SectionKey("status.replace_pfkit", true)]
        [JsonProperty("status_replace_pfkit")]
        public bool StatusReplacePfkit { get; set; }


        [SectionKey("status.developer_nearend", true)]
        [JsonProperty("status_developer_near_end")]
        public bool StatusDeveloperNearEnd { get; set; }


        [SectionKey("threshold.enable")]
        [JsonProperty("threshold_enable")]
        public bool ThresholdEnable { get; set; }

        /// <summary>
        /// Has a JSON name but no SectionKey attribute, unlike the flag above it. The same holds
        /// for IsOutputSettingSendReplaceDrumByStock.
        /// </summary>
        [JsonProperty("is_output_threshold_enable")]
        public bool IsOutputThresholdEnable { get; set; }
        [SectionKey("setting.send.replace.drum.by.stock")]
        [JsonProperty("setting_send_replace_drum_by_stock")]
        public bool SettingSendReplaceDrumByStock { get; set; }
        [JsonProperty("is_output_setting_send_replace_drum_by_stock")]
        public bool IsOutputSettingSendReplaceDrumByStock { get; set; }


        /// <summary>
        /// The four consumable flags and the error-category flags that follow all default to true.
        /// </summary>
        [SectionKey("status.consumable_warnings_user_repairable", true)]
        [JsonProperty("status_consumable_warnings_user_repairable")]
        public bool StatusConsumableWarningsUserRepairable { get; set; } = true;

        [SectionKey("status.consumable_errors_user_repairable", true)]
        [JsonProperty("status_consumable_errors_user_repairable")]
        public bool StatusConsumableErrorsUserRepairable { get; set; } = true;

        [SectionKey("status.consumable_warnings_requires_service_engineer", true)]
        [JsonProperty("status_consumable_warnings_requires_service_engineer")]
        public bool StatusConsumableWarningsRequiresServiceEngineer { get; set; } = true;

        [SectionKey("status.consumable_errors_requires_service_engineer", true)]
        [JsonProperty("status_consumable_errors_requires_service_engineer")]
        public bool StatusConsumableErrorsRequiresServiceEngineer { get; set; } = true;

        [SectionKey("status.cover_open", true)]
        [JsonProperty("status_cover_open")]
        public bool StatusCoverOpen { get; set; } = true;

        [SectionKey("status.paper_jam", true)]
        [JsonProperty("status_paper_jam")]
        public bool StatusPaperJam { get; set; } = true;

        [SectionKey("status.memory_errors", true)]
        [JsonProperty("status_memory_errors")]
        public bool StatusMemoryErrors { get; set; } = true;



        [SectionKey("status.paper_input_errors", true)]
        [JsonProperty("status_paper_input_errors")]
        public bool StatusPaperInputErrors { get; set; } = true;

        [SectionKey("status.paper_output_errors", true)]
        [JsonProperty("status_paper_output_errors")]
        public bool StatusPaperOutputErrors { get; set; } = true;

        [SectionKey("status.installation_errors", true)]
        [JsonProperty("status_installation_errors")]
        public bool StatusInstallationErrors { get; set; } = true;

        [SectionKey("status.hardware_errors", true)]
        [JsonProperty("status_hardware_errors")]
        public bool StatusHardwareErrors { get; set; } = true;

        [SectionKey("status.misc_errors", true)]
        [JsonProperty("status_misc_errors")]
        public bool StatusMiscErrors { get; set; } = true;

        public ConfigurationSectionDeviceStatusProfile()
        {

        }
    }

    /// <summary>
    /// Holds threshold values together with a filter type and filter strings, and
    /// CheckSectionSetting requires the type and strings to agree.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionDeviceStatusThreshold : ConfigurationSectionBase
    {
        /// <summary>
        /// Each member carries its own name as EnumKeyValInfo text. None comes last, so its
        /// underlying value is 3 and Serial's is 0.
        /// </summary>
        public enum ThresholdFilterType
        {
            [EnumKeyValInfo("Serial")] Serial,
            [EnumKeyValInfo("Model")] Model,
            [EnumKeyValInfo("NodeName")] NodeName,
            [EnumKeyValInfo("None")] None
        }

        [SectionKey("filter_type", true)]
        public ThresholdFilterType FilterType { get; set; } = ThresholdFilterType.None;



        /// <summary>
        /// Starts as an empty list, which matches the default filter type None, so a fresh instance
        /// passes CheckSectionSetting.
        /// </summary>
        [SectionKey("filter_string")]
        [ValidationLength(1, 255)]
        public List<string> FilterString
        {
            get => _filterString;
            private set
            {
                _filterString = value;
            }
        }


        private List<string> _filterString { get; set; } = new List<string>();

        /// <summary>
        /// These integer thresholds have no initializer, so each starts at 0 until a value is set.
        /// All their setters are private.
        /// </summary>
        [SectionKey("threshold.tonerink_low.cyan")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdTonerinkLowCyan { get; private set; }

        [SectionKey("threshold.tonerink_low.magenta")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdTonerinkLowMagenta { get; private set; }

        [SectionKey("threshold.tonerink_low.yellow")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdTonerinkLowYellow { get; private set; }

        [SectionKey("threshold.tonerink_low.black")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdTonerinkLowBlack { get; private set; }

        [SectionKey("threshold.drumunit_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdDrumunitReplace { get; private set; }

        [SectionKey("threshold.drum_replace.black")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdDrumReplaceBlack { get; private set; }

        [SectionKey("threshold.drum_replace.yellow")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdDrumReplaceYellow { get; private set; }

        [SectionKey("threshold.drum_replace.magenta")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdDrumReplaceMagenta { get; private set; }

        [SectionKey("threshold.drum_replace.cyan")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdDrumReplaceCyan { get; private set; }


        [SectionKey("threshold.pfkit1_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdPfKit1Replace { get; private set; }

        [SectionKey("threshold.pfkit2_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdPfKit2Replace { get; private set; }

        [SectionKey("threshold.pfkit3_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdPfKit3Replace { get; private set; }

        [SectionKey("threshold.pfkit4_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdPfKit4Replace { get; private set; }

        [SectionKey("threshold.pfkit5_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdPfKit5Replace { get; private set; }

        [SectionKey("threshold.pfkitMP_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdPfKitMpReplace { get; private set; }


        [SectionKey("threshold.fuser_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdFuserReplace { get; private set; }

        [SectionKey("threshold.laser_replace")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdLaserReplace { get; private set; }

        [SectionKey("threshold.belt_nearend")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdBeltNearEnd { get; private set; }

        [SectionKey("threshold.developer_nearend")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdDeveloperNearEnd { get; private set; }

        [SectionKey("threshold.wastetank_nearend")]
        [ValidationValue(value_start: 1, value_end: 100)]
        public int ThresholdWestTankNearEnd { get; private set; }

        /// <summary>
        /// None must come with no filter strings, and any other type needs at least one. On a
        /// mismatch this method writes a pipe-separated description to errorItem and returns
        /// SyntaxErrorInvalidKeyDefinition; otherwise it leaves errorItem as it was and returns
        /// Normal.
        /// </summary>
        public override ConfigurationControlBase.ParseIniFileError CheckSectionSetting(ref string errorItem)
        {
            if (FilterType == ThresholdFilterType.None && FilterString.Count > 0)
            {
                // Only the first string is reported: with None and ["X1","X2"], errorItem becomes
                // DeviceStatus.Threshold|filter_type=None|filter_string=X1.
                errorItem = "DeviceStatus.Threshold|filter_type=None|filter_string=" + FilterString[0];
                return ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
            }
            else
            {
                if (FilterType != ThresholdFilterType.None && FilterString.Count == 0)
                {
                    string type = FilterType == ThresholdFilterType.Model ? "Model" : "Serial";
                    // With Model and an empty list, errorItem becomes
                    // DeviceStatus.Threshold|filter_type=Model|filter_string not found.
                    errorItem = $"DeviceStatus.Threshold|filter_type={type}|filter_string not found";
                    return ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                }
            }

            return ConfigurationControlBase.ParseIniFileError.Normal;
        }

        public ConfigurationSectionDeviceStatusThreshold()
        {

        }
    }
}
