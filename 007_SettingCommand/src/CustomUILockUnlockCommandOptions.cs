namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Shared base for cuilock and cuiunlock, which take identical options.
    /// </summary>
    public abstract class CustomUILockUnlockCommandOptions : DeviceIdentificationAndMultiCommonOptions, IPasswordOption, IDeployKeyOption
    {
        /// <summary>
        /// Gets or sets password to turn on/off the Custom UI data write protection.
        /// </summary>
        [Option("cuilockpassword", HelpText = "Specifies the password to turn on/off the Custom UI data write protection.", SetName = "DeviceIdentification")]
        public string CuiLockPassword { get; set; }

        /// <summary>
        /// Gets or sets password of the device.
        /// </summary>
        [Option("password", HelpText = "Specifies password of the device.", SetName = "DeviceIdentification")]
        public string Password { get; set; }

        /// <summary>
        /// The option attributes come from IDeployKeyOption.
        /// </summary>
        public string DkeyPassword { get; set; }

        public string DkeyFilePath { get; set; }
    }
}
