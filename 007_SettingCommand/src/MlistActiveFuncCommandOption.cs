/*
 * Defines the mlistactivefunc verb. Its second constructor builds it from single-device
 * listactivefunc options by copying their common multi-device fields.
 */
namespace SettingCommand
{
    using CommandLine;

    [Verb("mlistactivefunc", HelpText = "Lists the active functions of the specified devices.")]
    public class MlistActiveFuncCommandOption : MultiCommonOption
    {
        public MlistActiveFuncCommandOption() { }

        public MlistActiveFuncCommandOption(ListActiveFuncCommandOptions option)
            : base(option)
        {
        }
    }
}
