namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of activate subcommand.
    /// </summary>
    [Verb("activate", HelpText = "Activates the solution license on the specified device.")]
    public class ActivateCommandOptions : DeviceIdentificationAndMultiExceptResultOptions, IPasswordOption, IDeployKeyOption
    {
        /// <summary>
        /// Gets or sets password of the device.
        /// </summary>
        [Option("password", HelpText = "Specifies password of the device.")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a license code to activate solution licesnse.
        /// </summary>
        [Option("licensecode", HelpText = "Specifies the license code to activate the solution license.", SetName = "DeviceIdentification")]
        public string LicenseCode { get; set; }

        /// <summary>
        /// Gets or sets path to the result file.
        /// </summary>
        [Option("activateresult", HelpText = "Specifies path to a result file.")]
        public string ActivateResult { get; set; }

        /// <summary>
        /// The option attributes come from IDeployKeyOption.
        /// </summary>
        public string DkeyPassword { get; set; }

        public string DkeyFilePath { get; set; }
    }
}
