namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Shared base for the multi-device verbs. It holds the profile and result settings as plain
    /// properties, and their command-line options come from the attributes on the interfaces it
    /// implements.
    /// </summary>
    public class MultiCommonOption : IMultiCommonOption, INeedEulaAgreed, ILogOption, ICommunityNameGetAndSetOption, INetworkSettingPathOption
    {
        public MultiCommonOption() { }

        /// <summary>
        /// ProfileFilePath and ProfilePassword use null-conditional access, but the later lines do
        /// not. Passing null therefore throws a NullReferenceException on ResultFilePath instead of
        /// yielding empty options.
        /// </summary>
        public MultiCommonOption(DeviceIdentificationAndMultiCommonOptions option)
        {
            this.ProfileFilePath = option?.ProfileFilePath;
            this.ProfilePassword = option?.ProfilePassword;
            this.ResultFilePath = option.ResultFilePath;
            this.CsvDelimiter = option.CsvDelimiter;
            this.LogPath = option.LogPath;
            this.NetworkSettingPath = option.NetworkSettingPath;
            this.CommunityNameGet = option.CommunityNameGet;
            this.CommunityNameSet = option.CommunityNameSet;
        }

        public string ProfileFilePath { get; set; }

        public string ProfilePassword { get; set; }

        public string ResultFilePath { get; set; }

        public string CsvDelimiter { get; set; }

        /// <summary>
        /// Gets or sets the path to the output log file.
        /// </summary>
        [Option("log", HelpText = "Specifies the path to an output log file.")]
        public string LogPath { get; set; }

        /// <summary>
        /// Gets or sets the path to the network setting file.
        /// </summary>
        [Option("networksettingpath", HelpText = "Specifies the path to an network setting file.")]
        public string NetworkSettingPath { get; set; }

        /// <summary>
        /// Gets or sets a community name of getting from the target device. (Network-connected devices only)
        /// </summary>
        [Option("communitynameget", HelpText = "Specifies the community name of the target device to get (Network-connected devices only).")]
        public string CommunityNameGet { get; set; }

        /// <summary>
        /// Gets or sets a community name of setting to the target device. (Network-connected devices only)
        /// </summary>
        [Option("communitynameset", HelpText = "Specifies the community name of the target device to set (Network-connected devices only).")]
        public string CommunityNameSet { get; set; }

        /// <summary>
        /// The result file is checked first, so a missing --result is reported even when the
        /// profile is also missing or invalid.
        /// </summary>
        public (bool isValid, string message, AppLayerResult description) IsValid()
        {
            if (string.IsNullOrEmpty(this.ResultFilePath))
            {
                return (false, "You must specify a result file by --result.", AppLayerResult.InvalidParameter);
            }

            // The shared static check is reused so that single-device and multi-device verbs apply
            // the same profile and delimiter rules.
            return DeviceIdentificationAndMultiExceptResultOptions.IsValid(this.ProfileFilePath, this.CsvDelimiter);
        }
    }
}
