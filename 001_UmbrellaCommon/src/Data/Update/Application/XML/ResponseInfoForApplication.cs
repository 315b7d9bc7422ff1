using System.Xml.Serialization;

namespace Umbrella.Common.Data.Update.Application.XML
{
    /// <summary>
    /// UpdateInfo of application; Responses information from update check service
    ///
    /// [XmlRoot]: Current A1, A3: "RESPONSE INFO" (space)  "ResponseInfo"(no space) is correct.
    /// </summary>
    [XmlRoot(ElementName = "ResponseInfo")]
    public class ResponseInfoForApplication
    {
        /// <summary>
        /// Application update information
        /// </summary>
        [XmlElement(ElementName = "UpdateInfo")]
        public UpdateInfo UpdateInfo { get; set; }
    }

    /// <summary>
    /// XML element matching is case-sensitive, so "UpdateInfo" must match the response exactly or
    /// the property stays null.
    /// </summary>
    [XmlRoot(ElementName = "UpdateInfo")]
    public class UpdateInfo
    {
        /// <summary>
        /// AppId
        /// </summary>
        [XmlElement(ElementName = "AppId")]
        public string AppId { get; set; }

        /// <summary>
        /// Version number
        /// </summary>
        [XmlElement(ElementName = "LatestVersion")]
        public string LatestVersion { get; set; }

        /// <summary>
        /// VersionCheck
        ///
        /// [XmlElement]: Current A1 when 0: 2
        /// </summary>
        [XmlElement(ElementName = "VersionCheck")]
        public string VersionCheckString { get; set; } = "2";

        /// <summary>
        /// VersionCheck
        /// </summary>
        public VersionCheckResult VersionCheck
        {
            // Computed on every read and never serialized, since it has no setter.
            get
            {
                int versionCheckValue;
                // Numeric text is cast to the enum without a range check; unparsable or null text
                // gives NoData, and an absent element keeps "2".
                return int.TryParse(VersionCheckString, out versionCheckValue) ? (VersionCheckResult)versionCheckValue : VersionCheckResult.NoData;
            }
        }

        /// <summary>
        /// download URL
        /// </summary>
        [XmlElement(ElementName = "Path")]
        public string Path { get; set; }

        /// <summary>
        /// Download time of application
        /// </summary>
        [XmlElement(ElementName = "DlTime")]
        public int DlTime { get; set; }
    }
}
