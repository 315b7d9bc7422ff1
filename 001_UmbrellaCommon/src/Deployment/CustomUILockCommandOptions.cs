/*
 * Binds the cuilock verb to the shared lock and unlock options.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("cuilock", HelpText = "Turns on Custom UI data write protection.")]
    public class CustomUILockCommandOptions : CustomUILockUnlockCommandOptions { }
}
