namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// The time range values.
    /// </summary>
    public enum TimeRange
    {
        /// <summary>
        /// Last 30 days
        /// </summary>
        [EnumKeyValInfo("last30days")]
        Last30days,

        /// <summary>
        /// Last 14 days
        /// </summary>
        [EnumKeyValInfo("last14days")]
        Last14days,

        /// <summary>
        /// Last 7 days
        /// </summary>
        [EnumKeyValInfo("last7days")]
        Last7days,

        /// <summary>
        /// Custom
        /// </summary>
        [EnumKeyValInfo("custom")]
        Custom,
        // used by 014
    }

    /// <summary>
    /// Log format
    /// </summary>
    public enum DeviceLogFormat
    {
        /// <summary>
        /// CSV
        /// </summary>
        [EnumKeyValInfo("CSV")]
        Csv,

        /// <summary>
        /// XML
        /// </summary>
        [EnumKeyValInfo("XML")]
        Xml,
    }

    /// <summary>
    /// Checksum
    /// </summary>
    public enum ChecksumType
    {
        /// <summary>
        /// None
        /// </summary>
        [EnumKeyValInfo("none")]
        None,

        /// <summary>
        /// Md5
        /// </summary>
        [EnumKeyValInfo("md5")]
        Md5,

        /// <summary>
        /// Sha1
        /// </summary>
        [EnumKeyValInfo("sha1")]
        Sha1,

        /// <summary>
        /// Sha256
        /// </summary>
        [EnumKeyValInfo("sha256")]
        Sha256,
    }

    /// <summary>
    /// Period
    /// </summary>
    public enum SchedulePeriod
    {
        /// <summary>
        /// Daily
        /// </summary>
        [EnumKeyValInfo("daily")]
        Daily = 1,

        /// <summary>
        /// Weekly
        /// </summary>
        [EnumKeyValInfo("weekly")]
        Weekly,

        /// <summary>
        /// Monthly
        /// </summary>
        [EnumKeyValInfo("monthly")]
        Monthly,

        /// <summary>
        /// Cyclic
        /// </summary>
        [EnumKeyValInfo("cyclic")]
        Cyclic,

        // 010 (the service)
        // used by 014
    }

    /// <summary>
    /// Week Day
    /// </summary>
    public enum Weekday
    {
        /// <summary>
        /// UnInitialized
        /// </summary>
        UnInitialized = -1,

        /// <summary>
        /// Sun
        /// </summary>
        [EnumKeyValInfo("Sun")]
        Sun = 1,

        /// <summary>
        /// Mon
        /// </summary>
        [EnumKeyValInfo("Mon")]
        Mon,

        /// <summary>
        /// Tue
        /// </summary>
        [EnumKeyValInfo("Tue")]
        Tue,

        /// <summary>
        /// Wed
        /// </summary>
        [EnumKeyValInfo("Wed")]
        Wed,

        /// <summary>
        /// Thu
        /// </summary>
        [EnumKeyValInfo("Thu")]
        Thu,

        /// <summary>
        /// Fri
        /// </summary>
        [EnumKeyValInfo("Fri")]
        Fri,

        /// <summary>
        /// Sat
        /// </summary>
        [EnumKeyValInfo("Sat")]
        Sat,
        // used by 014
    }

    /// <summary>
    /// Device status language
    /// </summary>
    public enum DeviceStatusLanguage
    {
        /// <summary>
        /// Danish
        /// </summary>
        [EnumKeyValInfo("Danish")]
        Danish,

        /// <summary>
        /// Dutch
        /// </summary>
        [EnumKeyValInfo("Dutch")]
        Dutch,

        /// <summary>
        /// English
        /// </summary>
        [EnumKeyValInfo("English")]
        English,

        /// <summary>
        /// Finnish
        /// </summary>
        [EnumKeyValInfo("Finnish")]
        Finnish,

        /// <summary>
        /// French
        /// </summary>
        [EnumKeyValInfo("French")]
        French,

        /// <summary>
        /// Germany
        /// </summary>
        [EnumKeyValInfo("Germany")]
        Germany,

        /// <summary>
        /// Italian
        /// </summary>
        [EnumKeyValInfo("Italian")]
        Italian,

        /// <summary>
        /// Japanese
        /// </summary>
        [EnumKeyValInfo("Japanese")]
        Japanese,

        /// <summary>
        /// Norwegian
        /// </summary>
        [EnumKeyValInfo("Norwegian")]
        Norwegian,

        /// <summary>
        /// Polish
        /// </summary>
        [EnumKeyValInfo("Polish")]
        Polish,

        /// <summary>
        /// Portuguese
        /// </summary>
        [EnumKeyValInfo("Portuguese")]
        Portuguese,

        /// <summary>
        /// Brazilian
        /// </summary>
        [EnumKeyValInfo("Brazilian")]
        Brazilian,

        /// <summary>
        /// Russian
        /// </summary>
        [EnumKeyValInfo("Russian")]
        Russian,

        /// <summary>
        /// ChineseSimple
        /// </summary>
        [EnumKeyValInfo("ChineseSimple")]
        ChineseSimple,

        /// <summary>
        /// Spanish
        /// </summary>
        [EnumKeyValInfo("Spanish")]
        Spanish,

        /// <summary>
        /// Swedish
        /// </summary>
        [EnumKeyValInfo("Swedish")]
        Swedish,

        /// <summary>
        /// Slovenian
        /// </summary>
        [EnumKeyValInfo("Slovenian")]
        Slovenian,
    }

    /// <summary>
    /// Mode Filter
    /// </summary>
    public enum ModeFilter
    {
        /// <summary>
        /// None
        /// </summary>
        [EnumKeyValInfo("none")]
        None = 0,

        /// <summary>
        /// Master
        /// </summary>
        [EnumKeyValInfo("master")]
        Master,

        /// <summary>
        /// Client
        /// </summary>
        [EnumKeyValInfo("client")]
        Client,

        // the master reads its devices from the cloud tables (002 Discovery/Refresh)
        // the installer (012): this PC uses the Azure connection as a client (its table row)

        // 010 (the service): its names for the modes above; AllOn is no mode setting.ini can set
        AllOn = 3,
        // used by 014
        Cloud1018 = 4,
        Discarding,
    }

    /// <summary>
    /// Target filter.
    /// </summary>
    public enum TargetFilter
    {
        /// <summary>
        /// All devices of the maker
        /// </summary>
        [EnumKeyValInfo("brother_all")]
        BrotherAll = 0,

        /// <summary>
        /// All devices of the maker and competitors
        /// </summary>
        [EnumKeyValInfo("brother_competitor_all")]
        BrotherCompetitorAll,

        /// <summary>
        /// Filter: Serial number
        /// </summary>
        [EnumKeyValInfo("serial_number")]
        SerialNumber,

        /// <summary>
        /// Filter: Model Name
        /// </summary>
        [EnumKeyValInfo("model_name")]
        ModelName,

        /// <summary>
        /// Filter: IP address
        /// </summary>
        [EnumKeyValInfo("ip_address")]
        IpAddress,

        /// <summary>
        /// Filter: MAC address
        /// </summary>
        [EnumKeyValInfo("mac_address")]
        MacAddress,
    }

    /// <summary>
    /// SMTP setting authentication.
    /// </summary>
    public enum SmtpSettingAuth
    {
        /// <summary>
        /// OFF
        /// </summary>
        [EnumKeyValInfo("None")]
        None = 0,

        /// <summary>
        /// SMTP-AUTH
        /// </summary>
        [EnumKeyValInfo("smtp-auth")]
        SmtpAuth,
        // used by 014
    }

    /// <summary>
    /// SMTP setting SSL.
    /// </summary>
    public enum SmtpSettingSsl
    {
        /// <summary>
        /// OFF
        /// </summary>
        [EnumKeyValInfo("None")]
        None = 0,

        /// <summary>
        /// SSL
        /// </summary>
        [EnumKeyValInfo("ssl")]
        Ssl,

        /// <summary>
        /// TLS
        /// </summary>
        [EnumKeyValInfo("tls")]
        Tls,

        /// <summary>
        /// SSL without checking the server certificate
        /// </summary>
        [EnumKeyValInfo("sslIgnoreCertificate")]
        SslIgnoreCertificate,
        // used by 014
    }
}
