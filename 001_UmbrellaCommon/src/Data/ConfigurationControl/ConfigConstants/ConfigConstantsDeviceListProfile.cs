namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Device List profile constant.
    /// </summary>
    public static class ConfigConstantsDeviceListProfile
    {
        /// <summary>
        /// Active
        /// </summary>
        public const string Active = "active";

        /// <summary>
        /// Profile ID
        /// </summary>
        public const string Id = "id";

        /// <summary>
        /// Profile name
        /// </summary>
        public const string Name = "name";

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
