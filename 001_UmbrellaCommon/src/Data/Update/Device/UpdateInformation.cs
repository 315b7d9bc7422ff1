namespace Umbrella.Common.Data.Update.Device
{
    /// <summary>
    /// UpdateInformation
    /// </summary>
    public class UpdateInformation
    {
        /// <summary>
        /// Check result of downloadable firmware (when running outside the device)
        /// </summary>
        public UpdateCheckResultType Result { get; }

        /// <summary>
        /// Download URL
        /// </summary>
        public string URL { get; }

        /// <summary>
        /// Latest version available
        /// </summary>
        public string NewVersion { get; }

        /// <summary>
        /// Required time for downloading update firmwares
        /// </summary>
        /// <remarks>
        /// "downloadTime" is a hard-coded item, with no guarantee of the required time.
        /// For now, we've implemented this with the minimum effort because it isn't used by BraleNix.
        /// (It may be used in the future.)
        /// </remarks>
        public string DownloadTime { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateInformation()
            : this(string.Empty, string.Empty, string.Empty, UpdateCheckResultType.UpdateDoesnotExist)
        {
        }

        /// <summary>
        /// Any call with a URL marks the result as UpdateExists; the parameterless constructor is
        /// the only way to get UpdateDoesnotExist.
        /// </summary>
        public UpdateInformation(string url, string newVersion, string downloadTime)
            : this(url, newVersion, downloadTime, UpdateCheckResultType.UpdateExists)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private UpdateInformation(string url, string newVersion, string downloadTime, UpdateCheckResultType type)
        {
            // The private constructor keeps Result consistent with the data, e.g. new
            // UpdateInformation() gives empty strings with UpdateDoesnotExist.
            URL = url;
            NewVersion = newVersion;
            DownloadTime = downloadTime;
            Result = type;
        }
    }
}
