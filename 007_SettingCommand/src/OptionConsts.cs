/*
 * Collects long option names and help texts for the command-line verbs as compile-time constants,
 * so they can be used as attribute arguments on option classes. Each name is paired with one or
 * more _Help texts. A suffix such as 4Device or 4File marks wording for one particular command.
 * The option classes alongside use the _Help texts but write several long names as literals, so
 * renaming a name constant here does not rename those options.
 */
namespace SettingCommand
{
    /// <summary>
    /// Being internal, the class is limited to this assembly. Every member is a const and is
    /// inlined wherever it is used.
    /// </summary>
    internal class OptionConsts
    {
        /// <summary>
        /// LogOption declares the "log" name as a literal, paired with this help text.
        /// </summary>
        public const string LogPath = "log";
        public const string LogPath_Help = "Specifies the path to an output log file.";
        /// <summary>
        /// One option name carries two meanings, so the help text is chosen per command: a device
        /// password or a file password.
        /// </summary>
        public const string Password = "password";
        public const string Password_Help4Device = "Specifies password of the device.";
        public const string Password_Help4File = "Specifies the password for an encrypted file.";
        public const string NewPassword = "newpassword";
        public const string NewPassword_Help = "Specifies new password for the device.";
        /// <summary>
        /// The ip, mac, node, usb and serial names identify a target device, and
        /// DeviceIdentificationOption places them in one SetName group.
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
        /// Model name has no SetName in DeviceIdentificationOption, so the parser lets it be
        /// combined with the device identifiers.
        /// </summary>
        public const string ModelName = "model";
        public const string ModelName_Help = "Specifies the model name of the target device (USB-connected devices only).";
        /// <summary>
        /// Reading and writing the community name use separate options, both declared on
        /// DeviceIdentificationOption.
        /// </summary>
        public const string CommunityNameGet = "communitynameget";
        public const string CommunityNameGet_Help = "Specifies the community name of the target device to get (Network-connected devices only).";
        public const string CommunityNameSet = "communitynameset";
        public const string CommunityNameSet_Help = "Specifies the community name of the target device to set (Network-connected devices only).";
        public const string NetworkSettingPath = "networksettingpath";
        public const string NetworkSettingPath_Help = "Specifies the path to an network setting file.";
        /// <summary>
        /// The file option has four help texts; ExportProfileCommandOptions and
        /// SendGroupCommandOptions each pick their own.
        /// </summary>
        public const string FilePath = "file";
        public const string FilePath_Help4ExportProfile = "Specifies the path to the export profile settings file.";
        public const string FilePath_Help4Deploy = "Specifies the path to the settings file.";
        public const string FilePath_Help4Send = "Specifies the path to the file to be sent to the device.";
        public const string FilePath_Help4Unpack = "Specifies the path to the settings package file.";
        public const string ForceHttps = "forcehttps";
        public const string ForceHttps_Help = "Uses the network protocol for HTTPS.";
        public const string LegacyConnection = "legacyconnection";
        public const string LegacyConnection_Help = "Establishes the legacy connection to target device (Default: false).";
        /// <summary>
        /// Two similar names: skipvalidate concerns the input file, while skipverify concerns the
        /// check made after settings are applied.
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
        /// <summary>
        /// forcepjl and forcenative each select a conversion mode, and ignorepjlerror concerns
        /// items that cannot be converted to PJL.
        /// </summary>
        public const string Forcepjl = "forcepjl";
        public const string Forcepjl_Help = "Uses the PJL conversion mode (Default: false).";
        public const string ForceNative = "forcenative";
        public const string ForceNative_Help = "Uses the native (JSON/DPK/EDPK) conversion mode (Default: false).";
        public const string IgnorePjlError = "ignorepjlerror";
        public const string IgnorePjlError_Help = "Executes the command even if the settings file contains items that cannot be converted to PJL.";
        /// <summary>
        /// createfileonly and outputdir both concern intermediate files: the first limits the run
        /// to creating them, and the second gives where they are saved.
        /// </summary>
        public const string CreateFileOnly = "createfileonly";
        public const string CreateFileOnly_Help = "Only create intermediate files.";
        public const string OutputDirPath = "outputdir";
        public const string OutputDirPath_Help = "Specifies the path to save intermediate files to.";
        /// <summary>
        /// Profile path and password options. The password help differs between exporting a profile
        /// and reading one.
        /// </summary>
        public const string ProfileFilePath = "profile";
        public const string ProfileFilePath_Help = "Specifies the path to the deployment profile.";
        public const string ProfilePassword = "profilepassword";
        public const string ProfilePassword_Help4exportprofile = "Specifies the password if you want the encrypted deployment profile.";
        public const string ProfilePassword_Help4others = "Specifies the password to the encrypted deployment profile.";
        public const string ResultFilePath = "result";
        public const string ResultFilePath_Help = "Specifies the path to result file.";
        public const string CsvDelimiter = "csvdelim";
        public const string CsvDelimiter_Help = "Specifies the delimiter of any csv files.";
        /// <summary>
        /// This is a char, unlike the other names, because the parser takes a single-character
        /// short name, which lets output be given as -o.
        /// </summary>
        public const char OutputFilePath_ShortName = 'o';
        /// <summary>
        /// The output option has six help texts, one for each command; ExportProfileCommandOptions
        /// uses the export-profile text.
        /// </summary>
        public const string OutputFilePath = "output";
        public const string OutputFilePath_Help4ExportProfile = "Specifies the path to the deployment profile to be exported. The extension will be automatically changed to .csv (or .zip if password specified).";
        public const string OutputFilePath_Help4Retrieve = "Specifies the path to the setting file retrieved from the device.";
        public const string OutputFilePath_Help4Pack = "Specifies the path to the output package file. The extension will be automatically changed to .dpk (or .edpk for encrypted file).";
        public const string OutputFilePath_Help4Read = "Specifies the path to the retrieved data location.";
        public const string OutputFilePath_Help4MergeSchema = "Specifies path to the output file.";
        public const string OutputFilePath_Help4DkeyCreate = "Specifies the path to the .dkey file to create.";
        /// <summary>
        /// licensecode and activateresult both belong to license activation.
        /// </summary>
        public const string LicenseCode = "licensecode";
        public const string LicenseCode_Help = "Specifies the license code to activate the solution license.";
        public const string ActivateResult = "activateresult";
        public const string ActivateResult_Help = "Specifies path to a result file.";
        /// <summary>
        /// packfiles takes several paths separated by spaces rather than a single path.
        /// </summary>
        public const string PackTargetFilePath = "packfiles";
        public const string PackTargetFilePath_Help = "Specifies the list of files you want to put in the package (separated with spaces).";
        public const string UnpackTargetDir = "unpackdir";
        public const string UnpackTargetDir_Help = "Specifies the path to extract the package contents to.";
        /// <summary>
        /// Values written into a deploy key file are a device password and an .edpk password;
        /// dkeypassword protects the key file and dkeyfile gives its path.
        /// </summary>
        public const string DevicePassword = "devicepassword";
        public const string DevicePassword_Help = "Specifies the device password to encode in the deploy key file.";
        public const string EdpkPassword = "edpkpassword";
        public const string EdpkPassword_Help = "Specifies the .edpk file's password to encode in the deploy key file.";
        public const string DkeyPassword = "dkeypassword";
        public const string DkeyPassword_Help = "Specifies the password of the deploy key file.";
        public const string DkeyFile = "dkeyfile";
        public const string DkeyFile_Help = "Specifies the path to the deploy key file.";
        public const string SolutionProviderId = "solutionproviderid";
        public const string SolutionProviderId_Help = "Specifies the solution provider id.";
        public const string CuiLockPassword = "cuilockpassword";
        public const string CuiLockPassword_Help = "Specifies the password to turn on/off the Custom UI data write protection.";
        public const string Agree = "agree";
        public const string Agree_Help = "Accepts the End-user License Agreement automatically.";
        /// <summary>
        /// source, destination and version describe a source file, a destination file and the
        /// destination's version number.
        /// </summary>
        public const string Source = "source";
        public const string Source_Help = "Specifies path to the source file.";
        public const string Destination = "destination";
        public const string Destination_Help = "Specifies path to a destination file.";
        public const string Version = "version";
        public const string Version_Help = "Specifies version number of a destination file.";
        /// <summary>
        /// mainschema takes one path, while subschema takes several paths separated by spaces.
        /// </summary>
        public const string MainSchemaPath = "mainschema";
        public const string MainSchemaPath_Help = "Specifies path to the main schema file.";
        public const string SubSchemaPath = "subschema";
        public const string SubSchemaPath_Help = "Specifies path to the sub schema files (separated with spaces).";
    }
}
