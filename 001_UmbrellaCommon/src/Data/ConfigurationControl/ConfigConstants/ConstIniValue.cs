/*
 * Holds the literal string values that configuration INI entries take, grouped by name prefix:
 * on/off flags, device filters, export formats, mail authentication, schedule periods, weekdays,
 * languages, checksum and SNMPv3 options, filter types and SNMP version priority. Each value is
 * const, so it is copied into every assembly that references it at compile time, and a changed
 * value reaches those callers only after they are rebuilt. Some groups share the same text, so a
 * raw value alone does not show which setting it belongs to.
 */
namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    public static class ConstIniValue
    {
        /// <summary>
        /// Flag values are lowercase, so an ordinal comparison will not match "Yes" or "YES".
        /// </summary>
        public const string Yes = "yes";
        public const string No = "no";
        public const string FilterBrotherAll = "brother_all";
        public const string FilterBrotherCompetitorAll = "brother_competitor_all";
        public const string FilterSerial = "serial_number";
        public const string FilterModelname = "model_name";
        public const string FilterIpAddress = "ip_address";
        public const string FilterMacAddress = "mac_address";
        /// <summary>
        /// Export format values are uppercase, unlike most other values in this class.
        /// </summary>
        public const string FormatCsv = "CSV";
        public const string FormatXml = "XML";
        public const string SmtpAuthSmtp = "smtp-auth";
        /// <summary>
        /// SmtpAuthNone, AuthNone and FilterTypeNone all hold "None" with a capital N, but
        /// ChecksumTypeNone holds lowercase "none", so a comparison must use the constant of the
        /// matching group.
        /// </summary>
        public const string SmtpAuthNone = "None";
        public const string AuthSsl = "ssl";
        public const string AuthTls = "tls";
        public const string AuthNone = "None";
        public const string SchedulePeriodDaily = "daily";
        public const string SchedulePeriodWeekly = "weekly";
        public const string SchedulePeriodMonthly = "monthly";
        public const string SchedulePeriodCyclic = "cyclic";
        public const string WeekdayMon = "Mon";
        public const string WeekdayTue = "Tue";
        public const string WeekdayWed = "Wed";
        public const string WeekdayThu = "Thu";
        public const string WeekdayFri = "Fri";
        public const string WeekdaySat = "Sat";
        public const string WeekdaySun = "Sun";
        public const string LangEnglish = "English";
        public const string LangDanish = "Danish";
        public const string LangFrench = "French";
        public const string LangGermany = "Germany";
        public const string LangItalian = "Italian";
        public const string LangSpanish = "Spanish";
        public const string LangPolish = "Polish";
        public const string LangPortuguese = "Portuguese";
        public const string LangBrazilian = "Brazilian";
        public const string LangDutch = "Dutch";
        public const string LangFinnish = "Finnish";
        public const string LangRussian = "Russian";
        public const string LangChineseSimple = "ChineseSimple";
        public const string LangSwedish = "Swedish";
        public const string LangJapanese = "Japanese";
        public const string LangNorwegian = "Norwegian";
        /// <summary>
        /// The checksum values "md5", "sha1" and "sha256" equal the first three SNMPv3 hash values
        /// below; only the SNMPv3 set adds "sha512", and only the checksum set has "none".
        /// </summary>
        public const string ChecksumTypeNone = "none";
        public const string ChecksumTypeMd5 = "md5";
        public const string ChecksumTypeSha1 = "sha1";
        public const string ChecksumTypeSha256 = "sha256";
        public const string Snmpv3HashTypeMd5 = "md5";
        public const string Snmpv3HashTypeSha1 = "sha1";
        public const string Snmpv3HashTypeSha256 = "sha256";
        public const string Snmpv3HashTypeSha512 = "sha512";
        public const string Snmpv3PriProtocolTypeDes = "des";
        public const string Snmpv3PriProtocolTypeAes128 = "aes-128";
        public const string Snmpv3PriProtocolTypeAes256 = "aes-256";
        public const string Snmpv3KeyTypeDefault = "default";
        public const string Snmpv3KeyTypePassword = "password";
        public const string Snmpv3KeyTypeBinaryKey = "binary_key";
        /// <summary>
        /// These filter types use PascalCase values and are separate from the snake_case Filter*
        /// values above, even where both groups cover serial number or model name.
        /// </summary>
        public const string FilterTypeSerial = "Serial";
        public const string FilterTypeModel = "Model";
        public const string FilterTypeNodeName = "NodeName";
        public const string FilterTypeNone = "None";
        public const string TestEmailSubjectDefault = "[BraleNixPro4]Test E-Mail Sending Configuration";
        public const string V1V2PrioritySnmpv1 = "SNMPv1";
        public const string V1V2PrioritySnmpv2c = "SNMPv2c";
    }
}
