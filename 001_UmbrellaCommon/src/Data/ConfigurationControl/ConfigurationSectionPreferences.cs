using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionPreferences
    /// </summary>
    /// <seealso cref="ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionPreferences : ConfigurationSectionBase
    {
        ///     Enum UiLanguage
        public enum UiLanguage
        {
            /// <summary>
            ///     The danish
            /// </summary>
            [EnumKeyValInfo("Danish")] Danish,

            /// <summary>
            ///     The dutch
            /// </summary>
            [EnumKeyValInfo("Dutch")] Dutch,

            /// <summary>
            ///     The english
            /// </summary>
            [EnumKeyValInfo("English")] English,

            /// <summary>
            ///     The finnish
            /// </summary>
            [EnumKeyValInfo("Finnish")] Finnish,

            /// <summary>
            ///     The french
            /// </summary>
            [EnumKeyValInfo("French")] French,

            /// <summary>
            ///     The germany
            /// </summary>
            [EnumKeyValInfo("Germany")] Germany,

            /// <summary>
            ///     The italian
            /// </summary>
            [EnumKeyValInfo("Italian")] Italian,

            /// <summary>
            ///     The japanese
            /// </summary>
            [EnumKeyValInfo("Japanese")] Japanese,

            /// <summary>
            ///     The norwegian
            /// </summary>
            [EnumKeyValInfo("Norwegian")] Norwegian,

            /// <summary>
            ///     The polish
            /// </summary>
            [EnumKeyValInfo("Polish")] Polish,

            /// <summary>
            ///     The portuguese
            /// </summary>
            [EnumKeyValInfo("Portuguese")] Portuguese,

            /// <summary>
            ///     The brazilian
            /// </summary>
            [EnumKeyValInfo("Brazilian")] Brazilian,

            /// <summary>
            ///     The russian
            /// </summary>
            [EnumKeyValInfo("Russian")] Russian,

            /// <summary>
            ///     The chinese simple
            /// </summary>
            [EnumKeyValInfo("ChineseSimple")] ChineseSimple,

            /// <summary>
            ///     The spanish
            /// </summary>
            [EnumKeyValInfo("Spanish")] Spanish,

            /// <summary>
            ///     The swedish
            /// </summary>
            [EnumKeyValInfo("Swedish")] Swedish,
            // used by 014
            VIETNAMESE,
            日本語,
            // used by 010 (the service)
            Unspecified = -1,
        }

        /// <summary>
        ///     CSV delimiter of the exported files; the order is that of the delimiter list on the settings screen.
        /// </summary>
        public enum Delimiter
        {
            [EnumKeyValInfo("colon")] Colon,
            [EnumKeyValInfo("comma")] Comma,
            [EnumKeyValInfo("equal")] Equal,
            [EnumKeyValInfo("semicolon")] Semicolon,
            [EnumKeyValInfo("space")] Space,
            [EnumKeyValInfo("tab")] Tab
        }

        /// <summary>
        ///     Gets or sets the CSV delimiter.
        /// </summary>
        [SectionKey("csv_delimiter", true)]
        public Delimiter CsvDelimiter { get; set; } = Delimiter.Comma;

        /// <summary>
        ///     Gets or sets the lang.
        /// </summary>
        /// <value>The lang.</value>
        [SectionKey("lang", true)]
        public UiLanguage Lang { get; set; } = UiLanguage.English;

        /// <summary>
        ///     Gets or sets a value indicating whether [status refresh enable].
        /// </summary>
        /// <value><c>true</c> if [status refresh enable]; otherwise, <c>false</c>.</value>
        [SectionKey("status_refresh.enable", true)]
        public bool StatusRefreshEnable { get; set; } = true;

        /// <summary>
        ///     Gets or sets the status refresh network interval.
        /// </summary>
        /// <value>The status refresh network interval.</value>
        [SectionKey("status_refresh.network.interval", true)]
        [ValidationValue(1, 3600)]
        public int StatusRefreshNetworkInterval { get; set; } = 5;

        /// <summary>
        ///     Gets or sets the status refresh usb interval.
        /// </summary>
        /// <value>The status refresh usb interval.</value>
        [SectionKey("status_refresh.usb.interval", true)]
        [ValidationValue(5, 3600)]
        public int StatusRefreshUsbInterval { get; set; } = 60;

        /// <summary>
        ///     Gets or sets a value indicating whether [discovery on startup enable].
        /// </summary>
        /// <value><c>true</c> if [discovery on startup enable]; otherwise, <c>false</c>.</value>
        [SectionKey("discovery_on_startup.enable", true)]
        public bool DiscoveryOnStartupEnable { get; set; } = true;

        /// <summary>
        ///     Gets or sets the dateformat.
        /// </summary>
        /// <value>The dateformat.</value>
        [SectionKey("dateformat", true)]
        [DateFormat]
        [ValidationLength(0, 50)]
        public string DateFormat { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the connection maximum.
        /// </summary>
        /// <value>The connection maximum.</value>
        [SectionKey("connection.max", true)]
        [ValidationValue(1, 100000)]
        public int ConnectionMax { get; set; } = 1000;

        /// <summary>
        ///     Gets or sets how many devices one instant task works on at once.
        /// </summary>
        [SectionKey("instanttask.max", true)]
        [ValidationValue(1, 1000)]
        public int InstantTaskMax { get; set; } = 20;
    }
}
