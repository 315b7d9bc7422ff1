/*
 * Declares the applyup verb on the shared multi-device options. Its deploy key values have no
 * Option attribute, so the parser leaves them unset.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("applyup", HelpText = "Registers Microsoft Universal Print on the specified devices.")]
    public class ApplyMupCommandOptions : MultiCommonOption, IDeployKeyOption
    {
        public string DkeyPassword { get; set; }
        public string DkeyFilePath { get; set; }
    }
}
