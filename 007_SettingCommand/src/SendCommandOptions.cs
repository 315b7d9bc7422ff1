/*
 * Declares command-line verbs and option sets for the CommandLine library, with each property
 * filled from its matching long option. The classes build on one another. LogOption adds the log
 * path, DeviceIdentificationOption adds the ways to name a target device,
 * DeviceIdentificationAndFileOption adds a settings file and a password, and the send verb
 * inherits its file option from SendGroupCommandOptions. Help texts come from OptionConsts, while
 * most long names are written as literals.
 */
using CommandLine.Text;
using System.Reflection.Emit;

namespace SettingCommand
{
    /// <summary>
    /// ExportProfileCommandOptions and DeviceIdentificationOption derive from this class, so both
    /// accept the log option.
    /// </summary>
    public class LogOption : ILogOption, INeedEulaAgreed
    {
        #region ILogOption

        [CommandLine.Option("log", HelpText = OptionConsts.LogPath_Help)]
        public string LogPath { get; set; }

        #endregion
    }

    [CommandLine.Verb("exportprofile", HelpText = "Discovers devices and exports the deployment profile.")]
    public class ExportProfileCommandOptions : LogOption, INetworkSettingPathOption
    {
        [CommandLine.Option("file", HelpText = OptionConsts.FilePath_Help4ExportProfile)]
        public string FilePath { get; set; }

        /// <summary>
        /// Takes both the short name o and the long name output, so -o and --output set the same
        /// property.
        /// </summary>
        [CommandLine.Option(OptionConsts.OutputFilePath_ShortName, OptionConsts.OutputFilePath, HelpText = OptionConsts.OutputFilePath_Help4ExportProfile)]
        public string OutputFilePath { get; set; }

        [CommandLine.Option("profilepassword", HelpText = OptionConsts.ProfilePassword_Help4exportprofile)]
        public string ProfilePassword { get; set; }

        #region INetworkSettingPathOption

        [CommandLine.Option("networksettingpath", HelpText = OptionConsts.NetworkSettingPath_Help)]
        public string NetworkSettingPath { get; set; }

        #endregion

        [CommandLine.Option("csvdelim", HelpText = OptionConsts.CsvDelimiter_Help)]
        public string CsvDelimiter { get; set; }
    }

    public class DeviceIdentificationOption : LogOption, ICommunityNameGetAndSetOption, INetworkSettingPathOption
    {
        #region ICommunityNameGetAndSetOption

        /// <summary>
        /// Options sharing the DeviceIdentification SetName form one group for the parser's
        /// mutual-exclusion check. Options outside it, such as model, can be combined with any
        /// group.
        /// </summary>
        [CommandLine.Option("ip", HelpText = OptionConsts.IpAddress_Help, SetName = "DeviceIdentification")]
        public string IpAddress { get; set; }

        [CommandLine.Option("mac", HelpText = OptionConsts.MacAddress_Help, SetName = "DeviceIdentification")]
        public string MacAddress { get; set; }

        [CommandLine.Option("node", HelpText = OptionConsts.NodeName_Help, SetName = "DeviceIdentification")]
        public string NodeName { get; set; }

        [CommandLine.Option("usb", HelpText = OptionConsts.Usb_Help, SetName = "DeviceIdentification")]
        public bool Usb { get; set; }

        [CommandLine.Option("serial", HelpText = OptionConsts.SerialNumber_Help, SetName = "DeviceIdentification")]
        public string SerialNumber { get; set; }

        [CommandLine.Option("model", HelpText = OptionConsts.ModelName_Help)]
        public string ModelName { get; set; }

        [CommandLine.Option("communitynameget", HelpText = OptionConsts.CommunityNameGet_Help)]
        public string CommunityNameGet { get; set; }

        [CommandLine.Option("communitynameset", HelpText = OptionConsts.CommunityNameSet_Help)]
        public string CommunityNameSet { get; set; }

        #endregion

        #region INetworkSettingPathOption

        [CommandLine.Option("networksettingpath", HelpText = OptionConsts.NetworkSettingPath_Help)]
        public string NetworkSettingPath { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// Returns true when any identifier is given or usb is set. For example, a command with
        /// only --model gives true, while a command with none of them gives false.
        /// </summary>
        public bool IsSpecifyingTargetDevice()
        {
            if (!string.IsNullOrEmpty(SerialNumber))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(ModelName))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(IpAddress) || !string.IsNullOrEmpty(MacAddress) || !string.IsNullOrEmpty(NodeName) || !string.IsNullOrEmpty(SerialNumber))
            {
                return true;
            }

            if (Usb)
            {
                return true;
            }

            return false;
        }

        #endregion
    }

    /// <summary>
    /// Being abstract, this class is never built by the parser itself, only its derived classes.
    /// FilePath is virtual and has no Option attribute here, so each subclass declares its own file
    /// option with its own help text.
    /// </summary>
    public abstract class DeviceIdentificationAndFileOption : DeviceIdentificationOption, IPasswordOption
    {
        #region Virtual properties

        public virtual string FilePath { get; set; }

        #endregion

        #region IPasswordOption

        [CommandLine.Option("password", HelpText = OptionConsts.Password_Help4Device)]
        public string Password { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// A null path and an empty path both count as no settings file.
        /// </summary>
        public bool IsSpecifyingSettingFile()
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                return true;
            }

            return false;
        }

        #endregion

    }

    public class SendGroupCommandOptions : DeviceIdentificationAndMultiAndFileOption
    {
        /// <summary>
        /// Overrides FilePath to add the file option with the send help text, placing it in the
        /// DeviceIdentification set alongside the device identifiers.
        /// </summary>
        [CommandLine.Option("file", HelpText = OptionConsts.FilePath_Help4Send, SetName = "DeviceIdentification")]
        public override string FilePath { get; set; }
    }

    /// <summary>
    /// The send verb adds nothing of its own; all its options come from SendGroupCommandOptions and
    /// its base classes.
    /// </summary>
    [CommandLine.Verb("send", HelpText = "[debug] Sends the file to the specified device with no conversion.")]
    public class SendCommandOptions : SendGroupCommandOptions
    {
    }
}
