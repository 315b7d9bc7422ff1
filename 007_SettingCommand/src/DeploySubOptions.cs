namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// The base option class that allows users to use multiple apply subcommands.
    /// </summary>
    public class DeploySubOptions : DeviceIdentificationAndFileOption, IDeploySubOptions
    {
        /// <summary>
        /// Gets or sets the setting file path.
        /// </summary>
        [Option("file", HelpText = "Specifies the path to the settings file.")]
        public override string FilePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether forcing https is required when application data transfer.
        /// </summary>
        [Option("forcehttps", HelpText = "Uses the network protocol for HTTPS.")]
        public bool ForceHttps { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether you should establish the connection from the pre-Win10 host to the target device.
        /// </summary>
        [Option("legacyconnection", HelpText = "Establishes the legacy connection to target device (Default: false).")]
        public bool LegacyConnection { get; set; }
    }
}
