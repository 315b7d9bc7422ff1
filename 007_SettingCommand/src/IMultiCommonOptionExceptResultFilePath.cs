namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// These options belong to the ProfileSpecify set. CommandLineParser rejects mixing them with
    /// options from the DeviceIdentification set, so profile mode and single-device mode are
    /// mutually exclusive. Each implementer validates the combination through IsValid.
    /// </summary>
    public interface IMultiCommonOptionExceptResultFilePath
    {
        /// <summary>
        /// Gets deployment profile file path.
        /// </summary>
        [Option("profile", HelpText = "Specifies the path to the deployment profile.", SetName = "ProfileSpecify")]
        string ProfileFilePath { get; set; }

        /// <summary>
        /// Gets deployment profile password.
        /// </summary>
        [Option("profilepassword", HelpText = "Specifies the password to the encrypted deployment profile.", SetName = "ProfileSpecify")]
        string ProfilePassword { get; set; }

        /// <summary>
        /// Gets csv file delimiter.
        /// </summary>
        [Option("csvdelim", HelpText = "Specifies the delimiter of any csv files.", SetName = "ProfileSpecify")]
        string CsvDelimiter { get; set; }

        (bool isValid, string message, AppLayerResult description) IsValid();
    }
}
