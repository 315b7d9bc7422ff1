namespace SettingCommand
{
    using CommandLine;

    using Umbrella.Common.Data.Devices;
    using Umbrella.Common.Util.FilePackager;
    using Umbrella.PF.Util;
    using Umbrella.PF.Util.Deploy;

    /// <summary>
    /// Converts a settings file to another format version. Version is an int, so it defaults to 0
    /// when --version is omitted.
    /// </summary>
    [Verb("convertsetting", HelpText = "If you fail to apply the configuration file, the firmware version of the printer and the version of the setting file may not be compatible. " +
                                       "In that case, you can use this command to convert the setting file to the new version.")]
    public class ConvertSettingOptions : INeedEulaAgreed
    {
        /// <summary>
        /// Gets or sets source.
        /// </summary>
        [Option("source", HelpText = "Specifies path to the source file.")]
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets destination.
        /// </summary>
        [Option("destination", HelpText = "Specifies path to a destination file.")]
        public string Destination { get; set; }

        /// <summary>
        /// Gets or sets version number of destination.
        /// </summary>
        [Option("version", HelpText = "Specifies version number of a destination file.")]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [Option("password", HelpText = "Specifies the password for an encrypted file.")]
        public string Password { get; set; }
    }
}
