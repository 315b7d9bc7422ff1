namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of ListActiveFunc subcommand.
    /// </summary>
    [Verb("listactivefunc", HelpText = "Lists the active functions of the specified device.")]
    public class ListActiveFuncCommandOptions : DeviceIdentificationAndMultiCommonOptions
    {
        /// <summary>
        /// Makes MlistActiveFuncCommandOption from ListActiveFuncCommandOptions.
        /// </summary>
        public static implicit operator MlistActiveFuncCommandOption(ListActiveFuncCommandOptions option)
        {
            // Produces a new multi-device option object that carries over the profile, result,
            // log, network and community values.
            var result = new MlistActiveFuncCommandOption(option);
            return result;
        }

        /// <summary>
        /// Converts ListActiveFuncCommandOptions to MlistActiveFuncCommandOption.
        /// </summary>
        public MlistActiveFuncCommandOption ToMlistActiveFuncCommandOption()
        {
            // Goes through the implicit operator, so each call allocates a new object.
            return (MlistActiveFuncCommandOption)this;
        }
    }
}
