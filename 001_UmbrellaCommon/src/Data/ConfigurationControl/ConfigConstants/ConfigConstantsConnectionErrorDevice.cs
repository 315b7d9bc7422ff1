namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Connection error device constant.
    /// </summary>
    public static class ConfigConstantsConnectionErrorDevice
    {
        /// <summary>
        /// Days of connection error
        /// </summary>
        public const string DurationDay = "connection_error_duration_day";

        /// <summary>
        /// Email address: From
        /// </summary>
        public const string EmailFrom = "email.from";

        /// <summary>
        /// Email address: To
        /// </summary>
        public const string EmailTo = "email.to";

        /// <summary>
        /// Email: Subject
        /// </summary>
        public const string EmailSubject = "email.subject";

        /// <summary>
        /// Whether mail is enabled.
        /// </summary>
        public const string OutputEmail = "output.email";

        /// <summary>
        /// Whether file is enabled.
        /// </summary>
        public const string OutputFile = "output.file";

        /// <summary>
        /// File name
        /// </summary>
        public const string FileName = "filename";

        /// <summary>
        /// Folder
        /// </summary>
        public const string Folder = "folder";
    }
}
