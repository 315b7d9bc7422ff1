using CommandLine;

namespace Umbrella.Common.Deployment
{
    /// <summary>
    /// Common option for settings Options.
    /// Separated from DeviceIdentificationAndMultiCommonOptions because of preventing influence on other classes that don't use the setting file. 
    /// </summary>
    public abstract class DeviceIdentificationAndMultiAndFileOption : DeviceIdentificationAndMultiCommonOptions, IPasswordOption, IDeployKeyOption
    {
        /// <summary>
        /// In the DeviceIdentification set, so it cannot be combined with options from a different
        /// set.
        /// </summary>
        [Option("password", SetName = "DeviceIdentification", HelpText = "Specifies password of the device.")]
        public string? Password { get; set; }

        /// <summary>
        /// Virtual with no Option attribute; a subclass declares the option name and help text when
        /// it overrides it.
        /// </summary>
        public virtual string? FilePath { get; set; }

        public string? DkeyPassword { get; set; }

        public string? DkeyFilePath { get; set; }

        public bool IsSpecifyingSettingFile() => string.IsNullOrEmpty(FilePath) == false;
    }
}
