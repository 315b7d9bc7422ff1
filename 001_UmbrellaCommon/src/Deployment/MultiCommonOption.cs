/*
 * Holds the options shared by multi-device verbs and validates them. Verb classes derive from it
 * directly, and single-device option classes convert into it through the copying constructor. Its
 * IsValid requires a result file, then calls the same static profile and delimiter check that
 * DeviceIdentificationAndMultiExceptResultOptions uses.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    public class MultiCommonOption : IMultiCommonOption, IMultiCommonOptionExceptResultFilePath, INeedEulaAgreed, ILogOption, ICommunityNameGetAndSetOption, INetworkSettingPathOption, ISnmpSettingOption
    {
        /// <summary>
        /// The copying constructor removes the implicit default one, so this parameterless
        /// constructor keeps the class constructible without arguments, as the command line parser
        /// needs.
        /// </summary>
        public MultiCommonOption() { }

        /// <summary>
        /// Copies only the shared profile, result, delimiter, log, network, community and SNMP
        /// fields. Subclasses copy their own extra values afterwards, as MsetPasswordCommandOption
        /// does for the deploy key path and password.
        /// </summary>
        public MultiCommonOption(DeviceIdentificationAndMultiCommonOptions option)
        {
            ProfileFilePath = option?.ProfileFilePath;
            ProfilePassword = option?.ProfilePassword;
            ResultFilePath = option.ResultFilePath;
            CsvDelimiter = option.CsvDelimiter;

            LogPath = option.LogPath;
        
            NetworkSettingPath = option.NetworkSettingPath;
            CommunityNameGet = option.CommunityNameGet;
            CommunityNameSet = option.CommunityNameSet;

            SnmpVersion = option?.SnmpVersion;
            Snmpv1v2cPriority = option?.Snmpv1v2cPriority;
            Snmpv3UserName = option?.Snmpv3UserName;
            Snmpv3AuthPassword = option?.Snmpv3AuthPassword;
            Snmpv3PriPassword = option?.Snmpv3PriPassword;
            Snmpv3Hash = option?.Snmpv3Hash;
            Snmpv3PriProtocol = option?.Snmpv3PriProtocol;
            Snmpv3ContextName = option?.Snmpv3ContextName;
            SnmpTimeout = option?.SnmpTimeout;
            SnmpRetryCount = option?.SnmpRetryCount;
        }

        /// <summary>
        /// ProfileFilePath, ProfilePassword, ResultFilePath and CsvDelimiter have no Option
        /// attribute here, so the parser does not fill them on this class.
        /// </summary>
        public string? ProfileFilePath { get; set; }

        public string? ProfilePassword { get; set; }

        public string? ResultFilePath { get; set; }

        public string? CsvDelimiter { get; set; }

        /// <summary>
        /// The log, network, community and SNMP properties carry Option attributes, so every verb
        /// built on this class accepts them directly.
        /// </summary>
        [Option("log", HelpText = "Specifies the path to an output log file.")]
        public string? LogPath { get; set; }

        [Option("networksettingpath", HelpText = "Specifies the path to an network setting file.")]
        public string? NetworkSettingPath { get; set; }

        /// <summary>
        /// The SNMP options are hidden from help and kept as strings; this class checks neither
        /// their values nor their ranges, including the 1-999 limits in the help text.
        /// </summary>
        [Option("snmpversion", HelpText = "Specifies the SNMP version used for the device (v1v2c, v3 or v1v2c+v3).", Hidden = true)]
        public string? SnmpVersion { get; set; }

        [Option("snmpv1v2cpriority", HelpText = "Specifies the SNMP version to send when v1v2c is used (snmpv1 or snmpv2c).", Hidden = true)]
        public string? Snmpv1v2cPriority { get; set; }

        [Option("snmpv3username", HelpText = "Specifies the SNMPv3 user name.", Hidden = true)]
        public string? Snmpv3UserName { get; set; }

        [Option("snmpv3authpassword", HelpText = "Specifies the SNMPv3 authentication password.", Hidden = true)]
        public string? Snmpv3AuthPassword { get; set; }

        [Option("snmpv3pripassword", HelpText = "Specifies the SNMPv3 privacy password.", Hidden = true)]
        public string? Snmpv3PriPassword { get; set; }

        [Option("snmpv3hash", HelpText = "Specifies the SNMPv3 authentication protocol (md5, sha1, sha256 or sha512).", Hidden = true)]
        public string? Snmpv3Hash { get; set; }

        [Option("snmpv3priprotocol", HelpText = "Specifies the SNMPv3 privacy protocol (des, aes-128 or aes-256).", Hidden = true)]
        public string? Snmpv3PriProtocol { get; set; }

        [Option("snmpv3contextname", HelpText = "Specifies the SNMPv3 context name.", Hidden = true)]
        public string? Snmpv3ContextName { get; set; }

        [Option("snmptimeout", HelpText = "Specifies the SNMP timeout in seconds (1-999).", Hidden = true)]
        public string? SnmpTimeout { get; set; }

        [Option("snmpretrycount", HelpText = "Specifies the SNMP retry count (1-999).", Hidden = true)]
        public string? SnmpRetryCount { get; set; }

        [Option("communitynameget", HelpText = "Specifies the community name of the target device to get (Network-connected devices only).")]
        public string? CommunityNameGet { get; set; }

        [Option("communitynameset", HelpText = "Specifies the community name of the target device to set (Network-connected devices only).")]
        public string? CommunityNameSet { get; set; }

        /// <summary>
        /// A missing result file is reported before any profile or delimiter problem, the same
        /// order used on the device identification path.
        /// </summary>
        public (bool result, string message, AppLayerResult appLayerResult) IsValid()
        {
            // mandatory
            if (string.IsNullOrEmpty(ResultFilePath))
            {
                return (false, "You must specify a result file by --result.", AppLayerResult.InvalidParameter);
            }

            // Only the profile path and delimiter are passed on, so ProfilePassword is not
            // validated here.
            return DeviceIdentificationAndMultiExceptResultOptions.IsValid(ProfileFilePath, CsvDelimiter);
        }
    }
}
