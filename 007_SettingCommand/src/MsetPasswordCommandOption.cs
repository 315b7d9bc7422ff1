/*
 * Defines the msetpassword verb with deploy key options. Its copy constructor is what
 * SetPasswordCommandOption converts through.
 */
namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of msetpassword subcommand.
    /// </summary>
    [Verb("msetpassword", HelpText = "Sets passwords for unconfigured multiple devices.")]
    public class MsetPasswordCommandOption : MultiCommonOption, IDeployKeyOption
    {
        public MsetPasswordCommandOption() { }

        /// <summary>
        /// The base constructor copies the profile, result, log, network and community fields. The
        /// deploy key values are copied here because the base class has none. NewPassword is not
        /// carried over.
        /// </summary>
        public MsetPasswordCommandOption(SetPasswordCommandOption option)
            : base(option)
        {
            this.DkeyFilePath = option.DkeyFilePath;
            this.DkeyPassword = option.DkeyPassword;
        }

        public string DkeyPassword { get; set; }

        public string DkeyFilePath { get; set; }
    }
}
