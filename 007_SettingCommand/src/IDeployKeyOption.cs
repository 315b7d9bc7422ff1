namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Option attributes placed on interface members are picked up by CommandLineParser for every
    /// implementing verb.
    /// </summary>
    public interface IDeployKeyOption
    {
        /// <summary>
        /// Gets password for deploy key file.
        /// </summary>
        [Option("dkeypassword", HelpText = "Specifies the password of the deploy key file.")]
        string DkeyPassword { get; set; }

        /// <summary>
        /// Gets path of deploy key file.
        /// </summary>
        [Option("dkeyfile", HelpText = "Specifies the path to the deploy key file.")]
        string DkeyFilePath { get; set; }
    }
}
