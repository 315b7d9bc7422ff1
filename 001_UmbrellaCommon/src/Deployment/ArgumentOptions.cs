/*
 * Declares the command verbs and switches that the CommandLineParser library fills from the
 * command line. Shared switches are built up through inheritance. LogOption adds the log path.
 * DeviceIdentificationOption adds the switches that pick a target device, plus the SNMP and
 * community settings. DeviceIdentificationAndFileOption adds a settings file and a device
 * password. Classes with a Verb attribute are the commands a user types; the other classes only
 * gather switches for their subclasses. A property without an Option attribute is never filled by
 * the parser, so it keeps its default until other code sets it.
 */
using CommandLine;
using CommandLine.Text;

namespace Umbrella.Common.Deployment
{
    /// <summary>
    /// ExportProfileCommandOptions and DeviceIdentificationOption get the --log switch from this
    /// base class.
    /// </summary>
    public class LogOption : ILogOption, INeedEulaAgreed
    {
        /// <summary>
        /// Has only a long name, so it is written as --log; when the switch is left out, LogPath
        /// stays null.
        /// </summary>
        [Option(OptionConsts.LogPath, HelpText = OptionConsts.LogPath_Help)]
        public string LogPath { get; set; }
    }

    /// <summary>
    /// The verb name is the first word on the command line, for example "exportprofile --output
    /// result". This class does not derive from DeviceIdentificationOption, so it declares its own
    /// copies of the network-setting and SNMP switches.
    /// </summary>
    [Verb("exportprofile", HelpText = "Discovers devices and exports the deployment profile.")]
    public class ExportProfileCommandOptions : LogOption, INetworkSettingPathOption, ISnmpSettingOption
    {
        [Option(OptionConsts.FilePath, HelpText = OptionConsts.FilePath_Help4ExportProfile)]
        public string FilePath { get; set; }

        /// <summary>
        /// OutputFilePath_ShortName is a char, so this switch takes both the short form -o and the
        /// long form --output.
        /// </summary>
        [Option(OptionConsts.OutputFilePath_ShortName, OptionConsts.OutputFilePath, HelpText = OptionConsts.OutputFilePath_Help4ExportProfile)]
        public string OutputFilePath { get; set; }

        [Option(OptionConsts.ProfilePassword, HelpText = OptionConsts.ProfilePassword_Help4exportprofile)]
        public string ProfilePassword { get; set; }

        [Option(OptionConsts.NetworkSettingPath, HelpText = OptionConsts.NetworkSettingPath_Help)]
        public string NetworkSettingPath { get; set; }

        /// <summary>
        /// A hidden switch still parses normally but does not appear in the generated help. Each
        /// SNMP value stays a raw string here, so nothing in this class checks its format or the
        /// 1-999 ranges that the help text states.
        /// </summary>
        [Option(OptionConsts.SnmpVersion, HelpText = OptionConsts.SnmpVersion_Help,Hidden=true)]
        public string SnmpVersion { get; set; }

        [Option(OptionConsts.Snmpv1v2cPriority, HelpText = OptionConsts.Snmpv1v2cPriority_Help, Hidden = true)]
        public string Snmpv1v2cPriority { get; set; }

        [Option(OptionConsts.Snmpv3UserName, HelpText = OptionConsts.Snmpv3UserName_Help, Hidden = true)]
        public string Snmpv3UserName { get; set; }

        [Option(OptionConsts.Snmpv3AuthPassword, HelpText = OptionConsts.Snmpv3AuthPassword_Help, Hidden = true)]
        public string Snmpv3AuthPassword { get; set; }

        [Option(OptionConsts.Snmpv3PriPassword, HelpText = OptionConsts.Snmpv3PriPassword_Help, Hidden = true)]
        public string Snmpv3PriPassword { get; set; }

        [Option(OptionConsts.Snmpv3Hash, HelpText = OptionConsts.Snmpv3Hash_Help, Hidden = true)]
        public string Snmpv3Hash { get; set; }

        [Option(OptionConsts.Snmpv3PriProtocol, HelpText = OptionConsts.Snmpv3PriProtocol_Help, Hidden = true)]
        public string Snmpv3PriProtocol { get; set; }

        [Option(OptionConsts.Snmpv3ContextName, HelpText = OptionConsts.Snmpv3ContextName_Help, Hidden = true)]
        public string Snmpv3ContextName { get; set; }

        [Option(OptionConsts.SnmpTimeout, HelpText = OptionConsts.SnmpTimeout_Help, Hidden = true)]
        public string SnmpTimeout { get; set; }

        [Option(OptionConsts.SnmpRetryCount, HelpText = OptionConsts.SnmpRetryCount_Help, Hidden = true)]
        public string SnmpRetryCount { get; set; }

        /// <summary>
        /// CsvDelims turns names such as "comma" or "tab" into the delimiter character. When this
        /// option is null, that conversion falls back to the current culture's list separator.
        /// </summary>
        [Option(OptionConsts.CsvDelimiter, HelpText = OptionConsts.CsvDelimiter_Help)]
        public string CsvDelimiter { get; set; }
    }

    /// <summary>
    /// Command option requires network settings
    /// </summary>
    public class DeviceIdentificationOption : LogOption,  ICommunityNameGetAndSetOption,  INetworkSettingPathOption, ISnmpSettingOption
    {
        /// <summary>
        /// All five identification switches share the DeviceIdentification set, so they can be
        /// combined with one another. The parser rejects a command line that mixes them with a
        /// switch from a different set.
        /// </summary>
        [Option(OptionConsts.IpAddress, HelpText = OptionConsts.IpAddress_Help, SetName = "DeviceIdentification")]
        public string IpAddress { get; set; }

        [Option(OptionConsts.MacAddress, HelpText = OptionConsts.MacAddress_Help, SetName = "DeviceIdentification")]
        public string MacAddress { get; set; }

        [Option(OptionConsts.NodeName, HelpText = OptionConsts.NodeName_Help, SetName = "DeviceIdentification")]
        public string NodeName { get; set; }

        /// <summary>
        /// Usb is virtual so that verb classes can declare the switch again with other attribute
        /// settings, as GetDevCertInfoCommandOptions and ExportDevCertCommandOptions do.
        /// </summary>
        [Option(OptionConsts.Usb, HelpText = OptionConsts.Usb_Help, SetName = "DeviceIdentification")
        ]
        public virtual bool Usb { get; set; }

        [Option(OptionConsts.SerialNumber, HelpText = OptionConsts.SerialNumber_Help, SetName = "DeviceIdentification")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// ModelName has no SetName, so it can appear together with switches from any set.
        /// </summary>
        [Option(OptionConsts.ModelName, HelpText = OptionConsts.ModelName_Help)]
        public string ModelName { get; set; }

        [Option(OptionConsts.CommunityNameGet, HelpText = OptionConsts.CommunityNameGet_Help)]
        public string CommunityNameGet { get; set; }

        [Option(OptionConsts.CommunityNameSet, HelpText = OptionConsts.CommunityNameSet_Help)]
        public string CommunityNameSet { get; set; }

        [Option(OptionConsts.NetworkSettingPath, HelpText = OptionConsts.NetworkSettingPath_Help)]
        public string NetworkSettingPath { get; set; }

        [Option(OptionConsts.SnmpVersion, HelpText = OptionConsts.SnmpVersion_Help, Hidden = true)]
        public string SnmpVersion { get; set; }

        [Option(OptionConsts.Snmpv1v2cPriority, HelpText = OptionConsts.Snmpv1v2cPriority_Help, Hidden = true)]
        public string Snmpv1v2cPriority { get; set; }

        [Option(OptionConsts.Snmpv3UserName, HelpText = OptionConsts.Snmpv3UserName_Help, Hidden = true)]
        public string Snmpv3UserName { get; set; }

        [Option(OptionConsts.Snmpv3AuthPassword, HelpText = OptionConsts.Snmpv3AuthPassword_Help, Hidden = true)]
        public string Snmpv3AuthPassword { get; set; }

        [Option(OptionConsts.Snmpv3PriPassword, HelpText = OptionConsts.Snmpv3PriPassword_Help, Hidden = true)]
        public string Snmpv3PriPassword { get; set; }

        [Option(OptionConsts.Snmpv3Hash, HelpText = OptionConsts.Snmpv3Hash_Help, Hidden = true)]
        public string Snmpv3Hash { get; set; }

        [Option(OptionConsts.Snmpv3PriProtocol, HelpText = OptionConsts.Snmpv3PriProtocol_Help, Hidden = true)]
        public string Snmpv3PriProtocol { get; set; }

        [Option(OptionConsts.Snmpv3ContextName, HelpText = OptionConsts.Snmpv3ContextName_Help, Hidden = true)]
        public string Snmpv3ContextName { get; set; }

        [Option(OptionConsts.SnmpTimeout, HelpText = OptionConsts.SnmpTimeout_Help, Hidden = true)]
        public string SnmpTimeout { get; set; }

        [Option(OptionConsts.SnmpRetryCount, HelpText = OptionConsts.SnmpRetryCount_Help, Hidden = true)]
        public string SnmpRetryCount { get; set; }

        /// <summary>
        /// Has no Option attribute, so the parser never sets it; it stays false unless other code
        /// assigns it.
        /// </summary>
        public bool UseIpv6 { get; set; }

        /// <summary>
        /// Returns true as soon as any targeting value is present. A non-empty serial number or
        /// model name returns true at the first check, a non-empty IP, MAC or node name at the
        /// second, and --usb at the third. For example, "--model X" alone gives true, and no
        /// targeting switches give false. Community names and the network setting path do not count
        /// as targeting a device.
        /// </summary>
        public bool IsSpecifyingTargetDevice()
        {
            if (!string.IsNullOrEmpty(SerialNumber) || !string.IsNullOrEmpty(ModelName))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(IpAddress) || !string.IsNullOrEmpty(MacAddress) || !string.IsNullOrEmpty(NodeName) || !string.IsNullOrEmpty(SerialNumber))
            {
                return true; //specified by network information
            }

            if (Usb)
            {
                return true; //specified to USB connection
            }
            return false;
        }
    }

    /// <summary>
    /// FilePath has no Option attribute here; each subclass overrides it to attach its own help
    /// text and set name.
    /// </summary>
    public abstract class DeviceIdentificationAndFileOption : DeviceIdentificationOption, IPasswordOption
    {
        public virtual string FilePath { get; set; }

        [Option(OptionConsts.Password, HelpText = OptionConsts.Password_Help4Device)]
        public string Password { get; set; }

        /// <summary>
        /// An empty string counts the same as null, so "--file" with an empty value gives false.
        /// </summary>
        public bool IsSpecifyingSettingFile()
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                return true; //specified setting file
            }
            return false;
        }
    }

    /// <summary>
    /// Send command option requires network settings
    /// </summary>
    public class SendGroupCommandOptions : DeviceIdentificationAndMultiAndFileOption
    {
        /// <summary>
        /// Placing --file in the DeviceIdentification set lets it be combined with --ip, --usb and
        /// the other targeting switches.
        /// </summary>
        [Option(OptionConsts.FilePath, HelpText = OptionConsts.FilePath_Help4Send, SetName = "DeviceIdentification")]
        public override string FilePath { get; set; }
    }

    /// <summary>
    /// The body is empty: every switch comes from SendGroupCommandOptions and its bases.
    /// </summary>
    [Verb("send", HelpText = "Sends the file to the specified device with no conversion.")]
    public class SendCommandOptions : SendGroupCommandOptions
    {
    }

    /// <summary>
    /// File path is optional
    /// </summary>
    public class CertJobGroupCommandOptions : DeviceIdentificationAndMultiAndFileOption
    {
        /// <summary>
        /// With no SetName, --file can be given together with switches from any set.
        /// </summary>
        [Option(OptionConsts.FilePath, HelpText = OptionConsts.FilePath_Help4Send)]
        public override string FilePath { get; set; }
    }

    /// <summary>
    /// The three certificate verbs declare identical switches and differ only in their verb name.
    /// </summary>
    [Verb("createcsr", HelpText = "Creates the CSR to the specified device.")]
    public class CreateCsrCommandOptions : CertJobGroupCommandOptions
    {
    }

    [Verb("installcsrcert", HelpText = "Install the certificate by CSR to the specified device.")]
    public class InstallCsrCertCommandOptions : CertJobGroupCommandOptions
    {
    }

    [Verb("createselfsignedcert", HelpText = "Create the self-signed certificate to the specified device.")]
    public class CreateSelfSignedCertCommandOptions : CertJobGroupCommandOptions
    {
    }

    /// <summary>
    /// Get command option requires multi common options
    /// </summary>
    public class GetEmptyCertIdsGroupCommandOptions : DeviceIdentificationAndMultiCommonOptions, IPasswordOption, IDeployKeyOption
    {
        // Device specification
        [Option(OptionConsts.Password, HelpText = OptionConsts.Password_Help4Device)]
        public string Password { get; set; }

        /// <summary>
        /// These two properties are not parser options. They satisfy IDeployKeyOption and stay null
        /// unless other code assigns them.
        /// </summary>
        public string DkeyPassword { get; set; }
        public string DkeyFilePath { get; set; }
    }

    [Verb("getemptycacertids", HelpText = "Get empty CA certificate IDs.")]
    public class GetEmptyCaCertIdsCommandOptions : GetEmptyCertIdsGroupCommandOptions
    {
    }

    [Verb("getemptydevcertids", HelpText = "Get empty device certificate IDs.")]
    public class GetEmptyDevCertIdsCommandOptions : GetEmptyCertIdsGroupCommandOptions
    {
    }

    [Verb("getdevcertinfo", HelpText = "Get device certificate information from the specified devices.")]
    public class GetDevCertInfoCommandOptions : DeviceIdentificationAndMultiCommonOptions, IPasswordOption, IDeployKeyOption
    {
        // Device specification
        [Option(OptionConsts.Password, HelpText = OptionConsts.Password_Help4Device)]
        public string Password { get; set; }

        // Output
        [Option(OptionConsts.OutputFilePath_ShortName, OptionConsts.OutputFilePath, HelpText = "Specifies the path to the output JSON file.")]
        public string OutputFilePath { get; set; }

        public string DkeyPassword { get; set; }
        public string DkeyFilePath { get; set; }

        /// <summary>
        /// Declares --usb again with Hidden = true, so the switch is left out of this verb's help.
        /// </summary>
        [Option(OptionConsts.Usb, HelpText = OptionConsts.Usb_Help, SetName = "DeviceIdentification", Hidden = true)]
        public override bool Usb { get; set; }
    }

    [Verb("exportdevcert", HelpText = "Exports device certificates (without private key) from the specified devices.")]
    public class ExportDevCertCommandOptions : DeviceIdentificationAndMultiCommonOptions, IPasswordOption, IDeployKeyOption
    {
        [Option(OptionConsts.Password, HelpText = OptionConsts.Password_Help4Device)]
        public string Password { get; set; }

        [Option(OptionConsts.OutputDirPath, HelpText = OptionConsts.OutputDirPath_Help4ExportDevCert)]
        public string OutputDirPath { get; set; }

        /// <summary>
        /// Kept as the raw comma-separated text; nothing in this class splits or checks it.
        /// </summary>
        [Option(OptionConsts.EntryIdx, HelpText = OptionConsts.EntryIdx_Help)]
        public string EntryIdx { get; set; }

        public string DkeyPassword { get; set; }
        public string DkeyFilePath { get; set; }

        [Option(OptionConsts.Usb, HelpText = OptionConsts.Usb_Help, SetName = "DeviceIdentification", Hidden = true)]
        public override bool Usb { get; set; }
    }

    [Verb("devicereboot", HelpText = "Reboots the specified device.")]
    public class DeviceRebootCommandOptions : DeviceIdentificationAndMultiCommonOptions, IPasswordOption, IDeployKeyOption
    {
        // Device specification
        [Option(OptionConsts.Password, HelpText = OptionConsts.Password_Help4Device)]
        public string Password { get; set; }

        public string DkeyPassword { get; set; }
        public string DkeyFilePath { get; set; }
    }

    /// <summary>
    /// Deploy option requires network settings
    /// </summary>
    public class DeploySubOptions : DeviceIdentificationAndFileOption, IDeploySubOptions
    {
        /// <summary>
        /// This class is not a verb. Its --file has no SetName, unlike the send and apply versions.
        /// </summary>
        [Option(OptionConsts.FilePath, HelpText = OptionConsts.FilePath_Help4Deploy)]
        public override string FilePath { get; set; }

        [Option(OptionConsts.ForceHttps, HelpText = OptionConsts.ForceHttps_Help)]
        public bool ForceHttps { get; set; }

        /// <summary>
        /// Has no Option attribute, so the parser never sets it here; ApplyCommandOptions, by
        /// contrast, exposes --noreboot as a switch.
        /// </summary>
        public bool NoReboot { get; set; }
    }

    [Verb("apply", HelpText = "Configures the settings of the specified device.")]
    public class ApplyCommandOptions : DeviceIdentificationAndMultiAndFileOption, IApplyCommonOption, IDeploySubOptions
    {
        /// <summary>
        /// SkipValidate shares the DeviceIdentification set, so --skipvalidate cannot be combined
        /// with --createfileonly or --outputdir.
        /// </summary>
        [Option(OptionConsts.SkipValidate, HelpText = OptionConsts.SkipValidate_Help, SetName = "DeviceIdentification")]
        public bool SkipValidate { get; set; }

        [Option(OptionConsts.SkipVerify, HelpText = OptionConsts.SkipVerify_Help)]
        public bool SkipVerify { get; set; }

        [Option(OptionConsts.SchemaPath, HelpText = OptionConsts.SchemaPath_Help)]
        public string SchemaPath { get; set; }

        [Option(OptionConsts.PjlTablePath, HelpText = OptionConsts.PjlTablePath_Help)]
        public string PjlTablePath { get; set; }

        [Option(OptionConsts.EnumTablePath, HelpText = OptionConsts.EnumTablePath_Help)]
        public string EnumTablePath { get; set; }

        [Option(OptionConsts.IgnorePjlError, HelpText = OptionConsts.IgnorePjlError_Help)]
        public bool IgnorePjlError { get; set; }

        [Option(OptionConsts.ForceHttps, HelpText = OptionConsts.ForceHttps_Help)]
        public bool ForceHttps { get; set; }

        // Deploy related
        [Option(OptionConsts.FilePath, HelpText = OptionConsts.FilePath_Help4Deploy, SetName = "DeviceIdentification")]
        public override string FilePath { get; set; }

        [Option(OptionConsts.CreateFileOnly, HelpText = OptionConsts.CreateFileOnly_Help, SetName = "ProfileSpecify")]
        public bool CreateFileOnly { get; set; }

        [Option(OptionConsts.OutputDirPath, HelpText = OptionConsts.OutputDirPath_Help, SetName = "ProfileSpecify")]
        public string OutputDirPath { get; set; }

        [Option(OptionConsts.NoReboot, HelpText = OptionConsts.NoReboot_Help)]
        public bool NoReboot { get; set; }

        /// <summary>
        /// Builds a new MapplyCommandOptions through its constructor, which takes this
        /// ApplyCommandOptions object.
        /// </summary>
        public static implicit operator MapplyCommandOptions(ApplyCommandOptions option)
        {
            return new MapplyCommandOptions(option);
        }

        /// <summary>
        /// Returning this goes through the implicit operator above, so each call builds a new
        /// MapplyCommandOptions object.
        /// </summary>
        public MapplyCommandOptions ToMapplyCommandOptions()
        {
            return this;
        }
    }
}
