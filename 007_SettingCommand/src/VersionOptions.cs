namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents version verb text.
    /// </summary>
    [Verb("version", HelpText = "Shows version information.")]
    public class VersionOptions
    {
    }
}
