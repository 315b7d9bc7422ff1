/*
 * Declares the multi-device mlistactivefunc verb; its copying constructor lets listactivefunc
 * options convert into it.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("mlistactivefunc", HelpText = "Lists the active functions of the specified devices.")]
    public class MlistActiveFuncCommandOption : MultiCommonOption
    {
        /// <summary>
        /// Declaring the copying constructor removes the implicit default one, so this
        /// parameterless constructor keeps the class constructible without arguments.
        /// </summary>
        public MlistActiveFuncCommandOption() { }

        public MlistActiveFuncCommandOption(ListActiveFuncCommandOptions option) : base(option) { }
    }
}
