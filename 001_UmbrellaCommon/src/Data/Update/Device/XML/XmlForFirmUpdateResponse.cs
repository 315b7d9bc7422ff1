/*
 * XmlSerializer classes for the firmware update lookup response. ResponseInfo holds
 * FirmUpdateInfo, which carries a version check code and one Firm with its id, category, path,
 * download time and extra info, all kept as strings.
 */
using System.Xml.Serialization;

namespace Umbrella.Common.Data.Update.Device.XML
{
    /// <summary>
    /// LabelFirmのアップデート対象取得レスポンス内にある、FirmのXML
    /// </summary>
    [XmlRoot(ElementName = "Firm")]
    public class LabelFirmInfoForResponse
    {
        [XmlElement(ElementName = "ExtraInfo")]
        public string ExtraInfo { get; set; }

        [XmlElement(ElementName = "Category")]
        public string Category { get; set; }
        
        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }

        [XmlElement(ElementName = "Path")]
        public string Path { get; set; }
        
        [XmlElement(ElementName = "DLTime")]
        public string DownloadTime { get; set; }
    }

    /// <summary>
    /// LabelFirmのアップデート対象取得レスポンス内にある、FirmwareUpdateInfoのXML
    /// </summary>
    [XmlRoot(ElementName = "FirmwareUpdateInfo")]
    public class LabelFirmwareUpdateInfoForResponse
    {
        /// <summary>
        /// Raw element text; "2" stays in place when the element is absent.
        /// </summary>
        [XmlElement(ElementName = "VersionCheck")]
        public string VersionCheckString { get; set; } = "2";

        /// <summary>
        /// Get-only, so XmlSerializer skips it. "1" gives (VersionCheckResult)1, while empty or
        /// non-numeric text gives NoData; an integer outside the enum is cast through unchanged.
        /// </summary>
        public VersionCheckResult VersionCheck
        {
            get
            {
                if (!int.TryParse(VersionCheckString, out var result))
                {
                    return VersionCheckResult.NoData;
                }

                return (VersionCheckResult)result;
            }
        }

        [XmlElement(ElementName = "Firm")]
        public LabelFirmInfoForResponse FirmInfoForResponse { get; set; }
    }

    /// <summary>
    /// LabelFirmのアップデート対象取得レスポンスのXML
    /// </summary>
    [XmlRoot(ElementName = "ResponseInfo")]
    public class ResponseInfoForLabelFirmware
    {
        [XmlElement(ElementName = "FirmUpdateInfo")]
        public LabelFirmwareUpdateInfoForResponse FirmUpdateInfo { get; set; }
    }
}
