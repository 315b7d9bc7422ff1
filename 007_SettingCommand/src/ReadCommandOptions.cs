namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of read subcommand.
    /// </summary>
    [Verb("read", HelpText = "[debug] Sends a confirmation request to the device and then saves the response.")]
    public class ReadCommandOptions : DeviceIdentificationAndFileOption, IDeployKeyOption
    {
        /// <summary>
        /// Gets or sets path to the file to be sent to the device.
        /// </summary>
        [Option("file", HelpText = "Specifies the path to the file to be sent to the device.")]
        public override string FilePath { get; set; }

        /// <summary>
        /// Gets or sets path used for file output destination.
        /// </summary>
        [Option('o', "output", HelpText = "Specifies the path to the retrieved data location.")]
        public string OutputFilePath { get; set; }

        /// <summary>
        /// The option attributes come from IDeployKeyOption.
        /// </summary>
        public string DkeyPassword { get; set; }

        public string DkeyFilePath { get; set; }
    }
}
