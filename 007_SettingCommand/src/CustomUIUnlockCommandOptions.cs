namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of CuiUnock subcommand.
    /// </summary>
    [Verb("cuiunlock", HelpText = "Turns off Custom UI data write protection.")]
    public class CustomUIUnlockCommandOptions : CustomUILockUnlockCommandOptions
    {
    }
}
