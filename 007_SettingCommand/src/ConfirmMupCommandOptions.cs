/*
 * Defines the confirmup verb, which takes only the common multi-device options.
 */
namespace SettingCommand
{
    using CommandLine;

    [Verb("confirmup", HelpText = "Confirms Microsoft Universal Print of the specified devices.")]
    public class ConfirmMupCommandOptions : MultiCommonOption
    {
    }
}
