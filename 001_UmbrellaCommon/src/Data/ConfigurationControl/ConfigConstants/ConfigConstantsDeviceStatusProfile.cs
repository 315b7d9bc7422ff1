namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Device Status profile constant.
    /// </summary>
    public static class ConfigConstantsDeviceStatusProfile
    {
        /************ Profile info Section ***********/

        /// <summary>
        /// Profile ID
        /// </summary>
        public const string Id = "id";

        /// <summary>
        /// Profile name. It is using for shortcut only.
        /// </summary>
        public const string Name = "name";

        /*********** E-mail Section ************/

        /// <summary>
        /// From
        /// </summary>
        public const string EmailFrom = "email.from";

        /// <summary>
        /// To
        /// </summary>
        public const string EmailTo = "email.to";

        /// <summary>
        /// Email message language
        /// </summary>
        public const string Lang = "lang";

        /// <summary>
        /// Subject (Send)
        /// </summary>
        public const string EmailSubject = "email.subject";

        /// <summary>
        /// Subject (Resolved)
        /// </summary>
        public const string EmailSubjectResolved = "email.subject.resolved";

        /*********** Status Section ************/

        /// <summary>
        /// Toner/Ink level was getting low.
        /// </summary>
        public const string StatusTonerInkLow = "status.tonerink_low";

        /// <summary>
        /// Replace a toner/Ink
        /// </summary>
        public const string StatusReplaceTonerInk = "status.replace_tonerink";

        /// <summary>
        /// Replace a Drum
        /// </summary>
        public const string StatusReplaceDrum = "status.replace_drum";

        /// <summary>
        /// User repairable warnings
        /// </summary>
        public const string StatusConsumableWarningsUserRepairable = "status.consumable_warnings_user_repairable";

        /// <summary>
        /// User repairable errors
        /// </summary>
        public const string StatusConsumableErrorsUserRepairable = "status.consumable_errors_user_repairable";

        /// <summary>
        /// Call for servicing
        /// </summary>
        public const string StatusConsumableWarningsRequiresServiceEngineer = "status.consumable_warnings_requires_service_engineer";

        /// <summary>
        /// Call for servicing
        /// </summary>
        public const string StatusConsumableErrorsRequiresServiceEngineer = "status.consumable_errors_requires_service_engineer";

        /// <summary>
        /// Cover open
        /// </summary>
        public const string StatusCoverOpen = "status.cover_open";

        /// <summary>
        /// Paper jam
        /// </summary>
        public const string StatusPaperJam = "status.paper_jam";

        /// <summary>
        /// Memory errors
        /// </summary>
        public const string StatusMemoryErrors = "status.memory_errors";

        /// <summary>
        /// Paper input errors
        /// </summary>
        public const string StatusPaperInputErrors = "status.paper_input_errors";

        /// <summary>
        /// Paper output error
        /// </summary>
        public const string StatusPaperOutputErrors = "status.paper_output_errors";

        /// <summary>
        /// Installation errors
        /// </summary>
        public const string StatusInstallationErrors = "status.installation_errors";

        /// <summary>
        /// Hardware errors
        /// </summary>
        public const string StatusHardwareErrors = "status.hardware_errors";

        /// <summary>
        /// Other errors
        /// </summary>
        public const string StatusMiscErrors = "status.misc_errors";

        /// <summary>
        /// Drum is running to the end of life.
        /// </summary>
        public const string StatusStopDrum = "status.stop_drum";

        /// <summary>
        /// Belt is running to the end of life.
        /// </summary>
        public const string StatusBeltNearend = "status.belt_nearend";

        /// <summary>
        /// Replace belt
        /// </summary>
        public const string StatusReplaceBelt = "status.replace_belt";

        /// <summary>
        /// WasteBox is near end.
        /// </summary>
        public const string StatusWasteboxNearend = "status.wastebox_nearend";

        /// <summary>
        /// Replace wastebox
        /// </summary>
        public const string StatusReplaceWastebox = "status.replace_wastebox";

        /// <summary>
        /// Replace fuser
        /// </summary>
        public const string StatusReplaceFuser = "status.replace_fuser";

        /*********** Advanced ************/

        /// <summary>
        /// Replace laser scanner unit.
        /// </summary>
        public const string StatusReplaceLaser = "status.replace_laser";

        /// <summary>
        /// Repace PF kit
        /// </summary>
        public const string StatusReplacePfkit = "status.replace_pfkit";

        /// <summary>
        /// Developer is near end.
        /// </summary>
        public const string StatusDeveloperNearend = "status.developer_nearend";

        /************* Send Message Section **********/

        /// <summary>
        /// Send E-Mail with resolved message
        /// </summary>
        public const string SettingSendMailResolved = "setting.sendmail.resolved";

        /// <summary>
        /// Threshold
        /// </summary>
        public const string ThresholdEnable = "threshold.enable";

        /// <summary>
        /// Send Replace Drum By Stock Setting
        /// </summary>
        public const string SettingSendReplaceDrumByStock = "setting.send.replace.drum.by.stock";

        /// <summary>
        /// Active.
        /// </summary>
        public const string Active = "active";
    }
}
