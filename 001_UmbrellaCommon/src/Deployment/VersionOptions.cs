/*
 * Declares the version verb, which takes no arguments.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("version", HelpText = "Shows version information.")]
    public class VersionOptions
    {
    }
}
