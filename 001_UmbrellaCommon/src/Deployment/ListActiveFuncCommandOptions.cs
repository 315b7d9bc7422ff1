/*
 * Declares the single-device listactivefunc verb and lets it convert into the multi-device
 * mlistactivefunc options.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("listactivefunc", HelpText = "Lists the active functions of the specified device.")]
    public class ListActiveFuncCommandOptions : DeviceIdentificationAndMultiCommonOptions
    {
        /// <summary>
        /// The conversion copies the shared profile, result, log, network and SNMP fields through
        /// the MultiCommonOption constructor. ToMlistActiveFuncCommandOption is just this cast.
        /// </summary>
        public static implicit operator MlistActiveFuncCommandOption(ListActiveFuncCommandOptions option)
        {
            return new MlistActiveFuncCommandOption(option);
        }

        public MlistActiveFuncCommandOption ToMlistActiveFuncCommandOption()
        {
            return (MlistActiveFuncCommandOption)this;
        }
    }
}
