/*
 * Holds the arguments shared by cuilock and cuiunlock. The class is abstract, so subclasses supply
 * the verb.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    public abstract class CustomUILockUnlockCommandOptions : DeviceIdentificationAndMultiCommonOptions, IPasswordOption, IDeployKeyOption
    {
        /// <summary>
        /// This and --password are in the DeviceIdentification set, so the parser lets them be used
        /// together but not with options from another named set.
        /// </summary>
        [Option("cuilockpassword", SetName = "DeviceIdentification", HelpText = "Specifies the password to turn on/off the Custom UI data write protection.")]
        public string? CuiLockPassword { get; set; }

        [Option("password", HelpText = "Specifies password of the device.", SetName = "DeviceIdentification")]
        public string? Password { get; set; }

        public string? DkeyPassword { get; set; }

        public string? DkeyFilePath { get; set; }
    }
}
