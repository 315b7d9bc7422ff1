/*
 * Declares the single-device setpassword verb and lets it convert into msetpassword options.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("setpassword", HelpText = "Sets a password for unconfigured device.")]
    public class SetPasswordCommandOption : DeviceIdentificationAndMultiCommonOptions, IDeployKeyOption
    {
        /// <summary>
        /// Being in the DeviceIdentification set, this cannot be combined with options from another
        /// named set.
        /// </summary>
        [Option("newpassword", SetName = "DeviceIdentification", HelpText = "Specifies new password for the device.")]
        public string? NewPassword { get; set; }

        public string? DkeyPassword { get; set; }

        public string? DkeyFilePath { get; set; }

        /// <summary>
        /// The conversion carries the shared fields and both deploy key values;
        /// MsetPasswordCommandOption has no NewPassword property to receive the new password.
        /// </summary>
        public static implicit operator MsetPasswordCommandOption(SetPasswordCommandOption option)
        {
            return new MsetPasswordCommandOption(option);
        }

        public MsetPasswordCommandOption ToMsetPasswordCommandOption()
        {
            return (MsetPasswordCommandOption)this;
        }
    }
}
