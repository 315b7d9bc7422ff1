namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of SetPassword command.
    /// </summary>
    [Verb("setpassword", HelpText = "Sets a password for unconfigured device.")]
    public class SetPasswordCommandOption : DeviceIdentificationAndMultiCommonOptions, IDeployKeyOption
    {
        /// <summary>
        /// Gets or sets new password of the device.
        /// </summary>
        [Option("newpassword", HelpText = "Specifies new password for the device.", SetName = "DeviceIdentification")]
        public string NewPassword { get; set; }

        /// <summary>
        /// The option attributes come from IDeployKeyOption.
        /// </summary>
        public string DkeyPassword { get; set; }

        public string DkeyFilePath { get; set; }

        /// <summary>
        /// make MsetPasswordCommandOption from SetPasswordCommandOption
        /// </summary>
        public static implicit operator MsetPasswordCommandOption(SetPasswordCommandOption option)
        {
            // The base constructor copies the profile and result fields. NewPassword is not
            // carried over.
            var result = new MsetPasswordCommandOption(option);
            return result;
        }

        /// <summary>
        /// Converts SetPasswordCommandOption to MsetPasswordCommandOption.
        /// </summary>
        public MsetPasswordCommandOption ToMsetPasswordCommandOption()
        {
            // Goes through the implicit operator, so each call allocates a new object.
            return (MsetPasswordCommandOption)this;
        }
    }
}
