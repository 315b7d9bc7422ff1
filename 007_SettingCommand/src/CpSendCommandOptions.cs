namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of CpSend subcommand.
    /// </summary>
    [Verb("cpsend", HelpText = "Sends the encrypted file and solution provider id to the specified device.")]
    public class CpSendCommandOptions : SendGroupCommandOptions
    {
        /// <summary>
        /// Gets or sets solution provider id.
        /// </summary>
        [Option("solutionproviderid", HelpText = "Specifies the solution provider id.")]
        public string SolutionProviderId { get; set; }
    }
}
