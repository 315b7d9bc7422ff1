namespace SettingCommand
{
    using CommandLine;

    using Umbrella.Common.Data.Devices;
    using Umbrella.Common.Util;
    using Umbrella.PF.Core;
    using Umbrella.PF.Util.Deploy;

    /// <summary>
    /// Represents command line arguments of get subcommand.
    /// </summary>
    [Verb("retrieve", HelpText = "Retrieves the settings of the specified device.")]
    public class RetrieveCommandOptions : DeploySubOptions
    {
        /// <summary>
        /// Gets or sets path of the file this application was written to after retrieve settings.
        /// </summary>
        [Option('o', "output", HelpText = "Specifies the path to the setting file retrieved from the device.")]
        public string OutputFilePath { get; set; }
    }
}
