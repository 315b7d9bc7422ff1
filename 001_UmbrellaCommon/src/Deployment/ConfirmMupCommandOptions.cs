/*
 * Declares the confirmup verb; all of its arguments and validation come from MultiCommonOption.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("confirmup", HelpText = "Confirms Microsoft Universal Print of the specified devices.")]
    public class ConfirmMupCommandOptions : MultiCommonOption
    {
    }
}
