namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represent command line argument of deploy setting extract subcommand.
    /// </summary>
    [Verb("unpack", HelpText = "Unpacks the packaged settings file to the specified target directory.")]
    public class UnpackCommandOptions : LogOption, IPasswordOption
    {
        /// <summary>
        /// Gets or sets receipt package file path.
        /// </summary>
        [Option("file", HelpText = "Specifies the path to the settings package file.")]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets command line argument of deploy setting extract subcommand.
        /// </summary>
        [Option("unpackdir", HelpText = "Specifies the path to extract the package contents to.")]
        public string UnpackTargetDir { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [Option("password", HelpText = "Specifies the password for an encrypted file.")]
        public string Password { get; set; }
    }
}
