/*
 * Declares the managecacertificate verb, and through its subclass managedevcertificate, with
 * device access, SNMP, certificate source, expiry and e-mail arguments. It declares its own
 * network and SNMP options with the same names as MultiCommonOption instead of deriving from it.
 * The IsSpecifying helpers turn raw values into the decisions callers need: whether a password, a
 * result file or a period was given, and whether exactly one of list-only mode or an input
 * directory was chosen.
 */
using System.Collections.Generic;
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("managecacertificate", HelpText = "Manage CA certificates of the specified devices.")]
    public class ManageCertificateCommandOptions : LogOption, IPasswordOption, INetworkSettingPathOption, IDeployKeyOption, ICommunityNameGetAndSetOption, ISnmpSettingOption
    {
        [Option("networksettingpath", HelpText = "Specifies the path to an network setting file.")]
        public string? NetworkSettingPath { get; set; }

        /// <summary>
        /// These SNMP options are Hidden, so they parse normally but are left out of the generated
        /// help. All values stay strings, so limits such as 1-999 are not checked here.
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

        /// <summary>
        /// This defaults to an empty string rather than null. It shares the DeployCertificate set
        /// with --inputdir, so the parser will not accept it together with --listonly, which is in
        /// the ListCertificate set.
        /// </summary>
        [Option("devcertpassword", SetName = "DeployCertificate", HelpText = "Specifies the password of the device certificate file.")]
        public string DeviceCertificatePassword { get; set; } = string.Empty;

        /// <summary>
        /// These deploy key values have no Option attribute, so the parser leaves both unset.
        /// </summary>
        public string? DkeyPassword { get; set; }
        public string? DkeyFilePath { get; set; }

        [Option("communitynameget", HelpText = "Specifies the community name of the target device to get (Network-connected devices only).")]
        public string? CommunityNameGet { get; set; }

        [Option("communitynameset", HelpText = "Specifies the community name of the target device to set (Network-connected devices only).")]
        public string? CommunityNameSet { get; set; }

        /// <summary>
        /// Reads ResultFilePath, which is declared further down; any non-empty value counts as
        /// specified.
        /// </summary>
        public bool IsSpecifyingResultFilePath() => string.IsNullOrEmpty(ResultFilePath) == false;

        /// <summary>
        /// This is bound to no option, so it stays false unless code sets it.
        /// </summary>
        public bool UseIpv6 { get; set; }

        [Option("file", HelpText = "Specifies the path to the target device setting file.")]
        public string? FilePath { get; set; }

        [Option("password", HelpText = "Specifies password of the device.")]
        public string? Password { get; set; }

        [Option("csvdelim", HelpText = "Specifies the delimiter of any csv files.")]
        public string? CsvDelimiter { get; set; }

        [Option("result", HelpText = "Specifies the path to result file.")]
        public string? ResultFilePath { get; set; }

        /// <summary>
        /// An empty --password counts the same as no password.
        /// </summary>
        public bool IsSpecifyingPassword() => string.IsNullOrEmpty(Password) == false;

        /// <summary>
        /// ListCertificate is a different set from the DeployCertificate set of --inputdir and
        /// --devcertpassword, so the parser rejects any combination of them.
        /// </summary>
        [Option("listonly", SetName = "ListCertificate", HelpText = "Only list certificates.")]
        public bool ListOnly { get; set; }

        [Option("inputdir", HelpText = "Specifies the path to certificates directory.", SetName = "DeployCertificate")]
        public string? InputDir { get; set; }

        /// <summary>
        /// Zero, the default when the option is omitted, means no period. Because
        /// IsSpecifyingPeriod tests for inequality, a negative value still counts as specified.
        /// </summary>
        [Option("period", HelpText = "Specify the number of days to determine that the certificate is nearing its expiration date.")]
        public int Period { get; set; }

        public bool IsSpecifyingPeriod() => Period != 0;

        [Option("addnewcertificate", HelpText = "Sends all certificates in the specified folder to the device.")]
        public bool AddNewCertificate { get; set; }

        [Option("emailresult", HelpText = "Email the results.")]
        public bool EmailResult { get; set; }

        /// <summary>
        /// This is a sequence, so several space-separated addresses can follow one --emailto.
        /// </summary>
        [Option("emailto", HelpText = "Send to e-mail address.")]
        public IEnumerable<string>? EmailTo { get; set; }

        [Option("emailfrom", HelpText = "Sender's e-mail address.")]
        public string? EmailFrom { get; set; }

        [Option("emailtitle", HelpText = "Email title.")]
        public string? EmailTitle { get; set; }

        /// <summary>
        /// True only when exactly one mode is chosen: --listonly with no directory, or a directory
        /// without --listonly. For example, --inputdir certs alone gives true, while neither
        /// option, or both together, gives false.
        /// </summary>
        public bool IsSpecifyingListOnlyOrInputDir() => (ListOnly == true && string.IsNullOrEmpty(InputDir))
        || (ListOnly == false && string.IsNullOrEmpty(InputDir) == false);
    }
}
