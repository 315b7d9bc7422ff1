/*
 * Defines the arguments of the activate verb, which the CommandLine parser fills from the command
 * line. Profile handling and IsValid come from the base class.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("activate", HelpText = "Activates the solution license on the specified device.")]
    public class ActivateCommandOptions : DeviceIdentificationAndMultiExceptResultOptions, IPasswordOption, IDeployKeyOption
    {
        [Option("password", HelpText = "Specifies password of the device.")]
        public string? Password { get; set; }

        [Option("licensecode", SetName = "DeviceIdentification", HelpText = "Specifies the license code to activate the solution license.")]
        public string? LicenseCode { get; set; }

        [Option("activateresult", HelpText = "Specifies path to a result file.")]
        public string? ActivateResult { get; set; }

        /// <summary>
        /// This has no Option attribute, so the parser never sets it, and the same goes for
        /// DkeyFilePath.
        /// </summary>
        public string? DkeyPassword { get; set; }

        public string? DkeyFilePath { get; set; }
    }
}
