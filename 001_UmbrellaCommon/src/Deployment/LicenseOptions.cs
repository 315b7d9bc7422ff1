/*
 * Declares the license verb, which takes no arguments.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("license", HelpText = "Shows license information.")]
    public class LicenseOptions
    {
    }
}
