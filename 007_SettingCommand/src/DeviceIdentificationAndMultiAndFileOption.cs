/*
 * Adds a settings file path, a device password and deploy key options to the multi-device options
 * that require a result file.
 */
namespace SettingCommand
{
    using CommandLine;

    public abstract class DeviceIdentificationAndMultiAndFileOption : DeviceIdentificationAndMultiCommonOptions, IPasswordOption, IDeployKeyOption
    {
        /// <summary>
        /// Virtual so each verb can override it with its own option attribute and set name, as
        /// ApplyCommandOptions does.
        /// </summary>
        public virtual string FilePath { get; set; }

        /// <summary>
        /// Gets or sets password of the device.
        /// </summary>
        [Option("password", HelpText = "Specifies password of the device.", SetName = "DeviceIdentification")]
        public string Password { get; set; }

        public string DkeyPassword { get; set; }

        public string DkeyFilePath { get; set; }

        /// <summary>
        /// True only when FilePath is neither null nor empty.
        /// </summary>
        public bool IsSpecifyingSettingFile()
        {
            return !string.IsNullOrEmpty(this.FilePath);
        }
    }
}
