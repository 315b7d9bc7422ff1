/*
 * Declares the msetpassword verb. Converting from setpassword options first copies the shared
 * fields through the base constructor, then copies the two deploy key values, which the base class
 * does not know about.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("msetpassword", HelpText = "Sets passwords for unconfigured multiple devices.")]
    public class MsetPasswordCommandOption : MultiCommonOption, IDeployKeyOption
    {
        public MsetPasswordCommandOption() { }

        public MsetPasswordCommandOption(SetPasswordCommandOption option) : base(option)
        {
            DkeyFilePath = option.DkeyFilePath;
            DkeyPassword = option.DkeyPassword;
        }

        public string? DkeyPassword { get; set; }

        public string? DkeyFilePath { get; set; }
    }
}
