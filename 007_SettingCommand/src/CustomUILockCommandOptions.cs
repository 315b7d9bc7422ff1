namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of CuiLock subcommand.
    /// </summary>
    [Verb("cuilock", HelpText = "Turns on Custom UI data write protection.")]
    public class CustomUILockCommandOptions : CustomUILockUnlockCommandOptions
    {
    }
}
