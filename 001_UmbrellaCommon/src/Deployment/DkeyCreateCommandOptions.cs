/*
 * Declares the dkeycreate verb: the output path plus the device, package and deploy key passwords
 * to encode. It has no base class or interface, so it takes no log, profile or EULA options.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("dkeycreate", HelpText = "Creates the deploy key file to deploy settings confidentially.")]
    public class DkeyCreateCommandOptions
    {
        /// <summary>
        /// Accepts -o as the short form of --output.
        /// </summary>
        [Option('o', "output", HelpText = "Specifies the path to the .dkey file to create.")]
        public string? OutputFilePath { get; set; }

        [Option("devicepassword", HelpText = "Specifies the device password to encode in the deploy key file.")]
        public string? DevicePassword { get; set; }

        [Option("edpkpassword", HelpText = "Specifies the .edpk file's password to encode in the deploy key file.")]
        public string? EdpkPassword { get; set; }

        [Option("dkeypassword", HelpText = "Specifies the password of the deploy key file.")]
        public string? DkeyPassword { get; set; }
    }
}
