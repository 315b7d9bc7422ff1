namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of dkeycreate subcommand.
    /// </summary>
    [Verb("dkeycreate", HelpText = "Creates the deploy key file to deploy settings confidentially.")]
    public class DkeyCreateCommandOptions
    {
        /// <summary>
        /// Gets or sets path of the operating .dkey file.
        /// </summary>
        [Option('o', "output", HelpText = "Specifies the path to the .dkey file to create.")]
        public string OutputFilePath { get; set; }

        /// <summary>
        /// Gets or sets the device password to set in the operating .dkey file.
        /// </summary>
        [Option("devicepassword", HelpText = "Specifies the device password to encode in the deploy key file.")]
        public string DevicePassword { get; set; }

        /// <summary>
        /// Gets or sets the .edpk password to set in the operating .dkey file.
        /// </summary>
        [Option("edpkpassword", HelpText = "Specifies the .edpk file's password to encode in the deploy key file.")]
        public string EdpkPassword { get; set; }

        /// <summary>
        /// Gets or sets the password of the operating .dkey file.
        /// </summary>
        [Option("dkeypassword", HelpText = "Specifies the password of the deploy key file.")]
        public string DkeyPassword { get; set; }
    }
}
