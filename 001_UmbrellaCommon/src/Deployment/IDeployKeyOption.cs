/*
 * Declares deploy key file path and password options, which the CommandLine library binds to
 * --dkeyfile and --dkeypassword.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    public interface IDeployKeyOption
    {
        [Option("dkeypassword", HelpText = "Specifies the password of the deploy key file.")]
        string DkeyPassword { get; set; }

        [Option("dkeyfile", HelpText = "Specifies the path to the deploy key file.")]
        string DkeyFilePath { get; set; }
    }
}
