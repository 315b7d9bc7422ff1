using Umbrella.Common.Data.Device;

namespace Umbrella.Common.Data.Update.Application
{
    /// <summary>
    /// CheckUpdateParams
    /// </summary>
    public class ApplicationsInformation
    {
        /// <summary>
        /// The model name of a product
        /// </summary>
        public string ModelName { get; }

        /// <summary>
        /// 言語
        /// </summary>
        public string Language { get; }

        /// <summary>
        /// 更新対象のアプリケーションバージョン
        /// </summary>
        public string ApplicationID { get; }

        /// <summary>
        /// バージョン
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationsInformation(string modelName, string language, string applicationId, string version)
        {
            // All four values are stored as given and cannot change afterwards; no null or format
            // checks are done.
            ModelName = modelName;
            Language = language;
            ApplicationID = applicationId;
            Version = version;
        }
    }
}
