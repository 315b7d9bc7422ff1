/*
 * Adds a solution provider id argument under the cpsend verb to the options it inherits from
 * SendGroupCommandOptions.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("cpsend", HelpText = "Sends the encrypted file and solution provider id to the specified device.")]
    public class CpSendCommandOptions : SendGroupCommandOptions
    {
        [Option("solutionproviderid", HelpText = "Specifies the solution provider id.")]
        public string? SolutionProviderId { get; set; }
    }
}
