/*
 * Holds the long switch names and help texts that the option classes use in their Option
 * attributes. Attribute arguments must be compile-time constants, which is why these values are
 * const rather than static readonly. Each pair is a name, which is the exact text after "--" on
 * the command line, and a matching _Help string shown in the generated help. Renaming a name
 * constant changes the switch users must type. Because const values are built into each assembly
 * that compiles against them, other assemblies must be rebuilt to see a change.
 */
namespace Umbrella.Common.Deployment
{
    public class OptionConsts
    {
        /// <summary>
        /// Used by LogOption as --log.
        /// </summary>
        public const string LogPath = "log";
        public const string LogPath_Help = "Specifies the path to an output log file.";
        /// <summary>
        /// One switch name is shared by two help texts: the device-password text is the one the
        /// option classes shown attach to --password.
        /// </summary>
        public const string Password = "password";
        public const string Password_Help4Device = "Specifies password of the device.";
        public const string Password_Help4File = "Specifies the password for an encrypted file.";
        public const string NewPassword = "newpassword";
        public const string NewPassword_Help = "Specifies new password for the device.";
        /// <summary>
        /// These five names form the DeviceIdentification set in the option classes. The help texts
        /// restrict ip, mac and node to network-connected devices.
        /// </summary>
        public const string IpAddress = "ip";
        public const string IpAddress_Help = "Specifies the IP address of the target device (Network-connected devices only).";
        public const string MacAddress = "mac";
        public const string MacAddress_Help = "Specifies the MAC address of the target device (Network-connected devices only).";
        public const string NodeName = "node";
        public const string NodeName_Help = "Specifies the node name of the target device (Network-connected devices only).";
        public const string Usb = "usb";
        public const string Usb_Help = "Uses the USB connection.";
        public const string SerialNumber = "serial";
        public const string SerialNumber_Help = "Specifies the serial number of the target device.";
        /// <summary>
        /// Model has no set name in DeviceIdentificationOption; its help text restricts it to
        /// USB-connected devices.
        /// </summary>
        public const string ModelName = "model";
        public const string ModelName_Help = "Specifies the model name of the target device (USB-connected devices only).";
        /// <summary>
        /// Community names are passed as plain strings through DeviceIdentificationOption.
        /// </summary>
        public const string CommunityNameGet = "communitynameget";
        public const string CommunityNameGet_Help = "Specifies the community name of the target device to get (Network-connected devices only).";
        public const string CommunityNameSet = "communitynameset";
        public const string CommunityNameSet_Help = "Specifies the community name of the target device to set (Network-connected devices only).";
        public const string NetworkSettingPath = "networksettingpath";
        public const string NetworkSettingPath_Help = "Specifies the path to an network setting file.";
        /// <summary>
        /// All SNMP switches are declared with Hidden = true in the option classes. The ranges and
        /// value lists in these help texts are text only, and nothing in this class enforces them.
        /// </summary>
        public const string SnmpVersion = "snmpversion";
        public const string SnmpVersion_Help = "Specifies the SNMP version used for the device (v1v2c, v3 or v1v2c+v3).";
        public const string Snmpv1v2cPriority = "snmpv1v2cpriority";
        public const string Snmpv1v2cPriority_Help = "Specifies the SNMP version to send when v1v2c is used (snmpv1 or snmpv2c).";
        public const string Snmpv3UserName = "snmpv3username";
        public const string Snmpv3UserName_Help = "Specifies the SNMPv3 user name.";
        public const string Snmpv3AuthPassword = "snmpv3authpassword";
        public const string Snmpv3AuthPassword_Help = "Specifies the SNMPv3 authentication password.";
        public const string Snmpv3PriPassword = "snmpv3pripassword";
        public const string Snmpv3PriPassword_Help = "Specifies the SNMPv3 privacy password.";
        public const string Snmpv3Hash = "snmpv3hash";
        public const string Snmpv3Hash_Help = "Specifies the SNMPv3 authentication protocol (md5, sha1, sha256 or sha512).";
        public const string Snmpv3PriProtocol = "snmpv3priprotocol";
        public const string Snmpv3PriProtocol_Help = "Specifies the SNMPv3 privacy protocol (des, aes-128 or aes-256).";
        public const string Snmpv3ContextName = "snmpv3contextname";
        public const string Snmpv3ContextName_Help = "Specifies the SNMPv3 context name.";
        public const string SnmpTimeout = "snmptimeout";
        public const string SnmpTimeout_Help = "Specifies the SNMP timeout in seconds (1-999).";
        public const string SnmpRetryCount = "snmpretrycount";
        public const string SnmpRetryCount_Help = "Specifies the SNMP retry count (1-999).";
        /// <summary>
        /// Several verbs share the single --file switch; each picks the help text that fits its
        /// meaning of the file.
        /// </summary>
        public const string FilePath = "file";
        public const string FilePath_Help4ExportProfile = "Specifies the path to the export profile settings file.";
        public const string FilePath_Help4Deploy = "Specifies the path to the settings file.";
        public const string FilePath_Help4Send = "Specifies the path to the file to be sent to the device.";
        public const string FilePath_Help4Unpack = "Specifies the path to the settings package file.";
        public const string FilePath_Help4TargetDeviceSettingFile = "Specifies the path to the target device setting file.";
        /// <summary>
        /// Declared as a bool on DeploySubOptions and ApplyCommandOptions, so --forcehttps takes no
        /// value.
        /// </summary>
        public const string ForceHttps = "forcehttps";
        public const string ForceHttps_Help = "Uses the network protocol for HTTPS.";
        /// <summary>
        /// The skip switches, schema and conversion table paths below are used by the apply verb.
        /// </summary>
        public const string SkipValidate = "skipvalidate";
        public const string SkipValidate_Help = "Skip validation of input file";
        public const string SkipVerify = "skipverify";
        public const string SkipVerify_Help = "Skip verification after applying settings";
        public const string SchemaPath = "schema";
        public const string SchemaPath_Help = "Specifies the path to a schema file.";
        public const string PjlTablePath = "pjltable";
        public const string PjlTablePath_Help = "Specifies the path to an external PJL conversion table file.";
        public const string EnumTablePath = "enumtable";
        public const string EnumTablePath_Help = "Specifies the path to an external Enum conversion table file.";
        public const string IgnorePjlError = "ignorepjlerror";
        public const string IgnorePjlError_Help = "Executes the command even if the settings file contains items that cannot be converted to PJL.";
        /// <summary>
        /// CreateFileOnly and the OutputDirPath help belong to apply's ProfileSpecify set. The
        /// second OutputDirPath help text serves exportdevcert.
        /// </summary>
        public const string CreateFileOnly = "createfileonly";
        public const string CreateFileOnly_Help = "Only create intermediate files.";
        public const string OutputDirPath = "outputdir";
        public const string OutputDirPath_Help = "Specifies the path to save intermediate files to.";
        public const string OutputDirPath_Help4ExportDevCert = "Specifies the path to save exported certificate files to.";
        /// <summary>
        /// The help text promises that all entries are exported when this switch is left out. The
        /// option class itself keeps the value as a raw string.
        /// </summary>
        public const string EntryIdx = "entryidx";
        public const string EntryIdx_Help = "Specifies the certificate entry indices to export (comma-separated). When omitted, exports all registered entries.";
        /// <summary>
        /// A bool switch on apply; DeploySubOptions holds the same property without attaching this
        /// name.
        /// </summary>
        public const string NoReboot = "noreboot";
        public const string NoReboot_Help = "Skip reboot after applying settings.";
        /// <summary>
        /// The profile and profilepassword switches refer to a deployment profile.
        /// ExportProfileCommandOptions uses the exportprofile help, which describes the password as
        /// optional and as the trigger for encryption.
        /// </summary>
        public const string ProfileFilePath = "profile";
        public const string ProfileFilePath_Help = "Specifies the path to the deployment profile.";
        public const string ProfilePassword = "profilepassword";
        public const string ProfilePassword_Help4exportprofile = "Specifies the password if you want the encrypted deployment profile.";
        public const string ProfilePassword_Help4others = "Specifies the password to the encrypted deployment profile.";
        /// <summary>
        /// A switch name and help text for a result file path.
        /// </summary>
        public const string ResultFilePath = "result";
        public const string ResultFilePath_Help = "Specifies the path to result file.";
        /// <summary>
        /// Its value is expected to be a delimiter name, such as comma, tab or semicolon; the help
        /// text does not list these names.
        /// </summary>
        public const string CsvDelimiter = "csvdelim";
        public const string CsvDelimiter_Help = "Specifies the delimiter of any csv files.";
        /// <summary>
        /// A char, not a string, so the option classes pass it as the short-name argument and get
        /// -o next to --output.
        /// </summary>
        public const char OutputFilePath_ShortName = 'o';
        public const string OutputFilePath = "output";
        /// <summary>
        /// The extension changes described in these help texts are promises to the user. No code in
        /// the option classes shown renames files.
        /// </summary>
        public const string OutputFilePath_Help4ExportProfile = "Specifies the path to the deployment profile to be exported. The extension will be automatically changed to .csv (or .zip if password specified).";
        public const string OutputFilePath_Help4Retrieve = "Specifies the path to the setting file retrieved from the device.";
        public const string OutputFilePath_Help4Pack = "Specifies the path to the output package file. The extension will be automatically changed to .dpk (or .edpk for encrypted file).";
        public const string OutputFilePath_Help4Read = "Specifies the path to the retrieved data location.";
        public const string OutputFilePath_Help4MergeSchema = "Specifies path to the output file.";
        public const string OutputFilePath_Help4DkeyCreate = "Specifies the path to the .dkey file to create.";
        /// <summary>
        /// A switch name and help text for activating a solution license with a license code.
        /// </summary>
        public const string LicenseCode = "licensecode";
        public const string LicenseCode_Help = "Specifies the license code to activate the solution license.";
        public const string ActivateResult = "activateresult";
        public const string ActivateResult_Help = "Specifies path to a result file.";
        /// <summary>
        /// The help texts say packfiles takes a list of files separated by spaces, and unpackdir a
        /// target folder.
        /// </summary>
        public const string PackTargetFilePath = "packfiles";
        public const string PackTargetFilePath_Help = "Specifies the list of files you want to put in the package (separated with spaces).";
        public const string UnpackTargetDir = "unpackdir";
        public const string UnpackTargetDir_Help = "Specifies the path to extract the package contents to.";
        /// <summary>
        /// These three switch names cover values that go into or unlock a deploy key file.
        /// </summary>
        public const string DevicePassword = "devicepassword";
        public const string DevicePassword_Help = "Specifies the device password to encode in the deploy key file.";
        public const string EdpkPassword = "edpkpassword";
        public const string EdpkPassword_Help = "Specifies the .edpk file's password to encode in the deploy key file.";
        /// <summary>
        /// The option classes shown keep DkeyPassword and DkeyFilePath as plain properties without
        /// attaching these names.
        /// </summary>
        public const string DkeyPassword = "dkeypassword";
        public const string DkeyPassword_Help = "Specifies the password of the deploy key file.";
        public const string DkeyFile = "dkeyfile";
        public const string DkeyFile_Help = "Specifies the path to the deploy key file.";
        /// <summary>
        /// Switch names and help texts for a solution provider id and for the password that turns
        /// Custom UI write protection on or off.
        /// </summary>
        public const string SolutionProviderId = "solutionproviderid";
        public const string SolutionProviderId_Help = "Specifies the solution provider id.";
        public const string CuiLockPassword = "cuilockpassword";
        public const string CuiLockPassword_Help = "Specifies the password to turn on/off the Custom UI data write protection.";
        /// <summary>
        /// Its help text says the switch accepts the End-user License Agreement automatically.
        /// </summary>
        public const string Agree = "agree";
        public const string Agree_Help = "Accepts the End-user License Agreement automatically.";
        /// <summary>
        /// The help texts call these the source path, the destination path and a revision number
        /// for the destination file.
        /// </summary>
        public const string Source = "source";
        public const string Source_Help = "Specifies path to the source file.";
        public const string Destination = "destination";
        public const string Destination_Help = "Specifies path to a destination file.";
        public const string Revision = "revision";
        public const string Revision_Help = "Specifies revision number of a destination file.";
        /// <summary>
        /// The help text says subschema takes several paths separated by spaces, in the same style
        /// as packfiles.
        /// </summary>
        public const string MainSchemaPath = "mainschema";
        public const string MainSchemaPath_Help = "Specifies path to the main schema file.";
        public const string SubSchemaPath = "subschema";
        public const string SubSchemaPath_Help = "Specifies path to the sub schema files (separated with spaces).";
        /// <summary>
        /// Switch names and help texts for listing certificates only and for the folder that holds
        /// them.
        /// </summary>
        public const string ListOnly = "listonly";
        public const string ListOnly_Help = "Only list certificates.";
        public const string InputDir = "inputdir";
        public const string InputDir_Help = "Specifies the path to certificates directory.";
        /// <summary>
        /// The help text describes this as a number of days used to judge that a certificate is
        /// close to expiring.
        /// </summary>
        public const string Period = "period";
        public const string Period_Help = "Specify the number of days to determine that the certificate is nearing its expiration date.";
        /// <summary>
        /// The help texts describe emailresult as turning on the result email; emailfrom, emailto
        /// and emailtitle set its sender, recipient and title.
        /// </summary>
        public const string EmailResult = "emailresult";
        public const string EmailResult_Help = "Email the results.";
        public const string EmailFrom = "emailfrom";
        public const string EmailFrom_Help = "Sender's e-mail address.";
        public const string EmailTo = "emailto";
        public const string EmailTo_Help = "Send to e-mail address.";
        public const string EmailTitle = "emailtitle";
        public const string EmailTitle_Help = "Email title.";
        /// <summary>
        /// addnewcertificate sends every certificate in the given folder; devcertpassword opens a
        /// device certificate file.
        /// </summary>
        public const string AddNewCertificate = "addnewcertificate";
        public const string AddNewCertificate_Help = "Sends all certificates in the specified folder to the device.";
        public const string DevCertPassword = "devcertpassword";
        public const string DevCertPassword_Help = "Specifies the password of the device certificate file.";
        /// <summary>
        /// Note that the switch name is "provider", not "oauthprovider".
        /// </summary>
        public const string OAuthProvider = "provider";
        public const string OAuthProvider_Help = "Specifies the provider of OAuth token.";
        /// <summary>
        /// Its help text ties this switch to the Retrieve command.
        /// </summary>
        public const string RemoveDeviceSpecificSettings = "removedevicespecificsettings";
        public const string RemoveDeviceSpecificSettings_Help = "Removes device specific settings with Retrieve command.";
    }
}
