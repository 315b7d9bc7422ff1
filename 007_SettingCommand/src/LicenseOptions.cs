namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents license verb text.
    /// </summary>
    [Verb("license", HelpText = "Shows license information.")]
    public class LicenseOptions
    {
    }
}
