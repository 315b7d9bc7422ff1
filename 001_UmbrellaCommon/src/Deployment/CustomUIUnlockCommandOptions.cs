/*
 * Binds the cuiunlock verb to the same options as cuilock.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("cuiunlock", HelpText = "Turns off Custom UI data write protection.")]
    public class CustomUIUnlockCommandOptions : CustomUILockUnlockCommandOptions { }
}
