/*
 * Defines the applyup verb, adding deploy key password and file options to the common multi-device
 * options.
 */
namespace SettingCommand
{
    using CommandLine;

    [Verb("applyup", HelpText = "Registers Microsoft Universal Print on the specified devices.")]
    public class ApplyMupCommandOptions : MultiCommonOption, IDeployKeyOption
    {
        public string DkeyPassword { get; set; }

        public string DkeyFilePath { get; set; }
    }
}
