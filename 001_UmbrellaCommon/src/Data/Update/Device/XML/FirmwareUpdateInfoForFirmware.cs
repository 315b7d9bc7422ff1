using System.Xml.Serialization;

namespace Umbrella.Common.Data.Update.Device.XML
{
    /// <summary>
    /// Repcose of POST FIRMUPDATEINFO("FIRMUPDATEINFO" POST Response)
    /// </summary>
    [XmlRoot(ElementName = "FIRMUPDATEINFO")]
    public class FirmwareUpdateInfoForFirmware
    {
        /// <summary>
        /// Current firmware version of device
        /// </summary>
        [XmlElement(ElementName = "MEMORYVERSION")]
        public string MemoryVersion { get; set; }

        /// <summary>
        /// FirmId
        /// </summary>
        [XmlElement(ElementName = "FIRMID")]
        public string FirmId { get; set; }

        /// <summary>
        /// Version number ("Ver.1.0.0")
        /// </summary>
        [XmlElement(ElementName = "LATESTVERSION")]
        public string LatestVersion { get; set; }

        /// <summary>
        /// Version check
        ///  1 -> update
        ///  2 -> Not updated because there is no update (latest)
        /// </summary>
        [XmlElement(ElementName = "VERSIONCHECK")]
        public string VersionCheckString { get; set; } = "2";

        /// <summary>
        /// VersionCheck
        /// </summary>
        public VersionCheckResult VersionCheck
        {
            // Derived from VersionCheckString each time it is read; it is not serialized because
            // it has no setter.
            get
            {
                int versionCheckValue;
                // Any numeric text is cast without a range check, so "7" yields an undefined enum
                // value; non-numeric or null text gives NoData, and a missing element keeps the
                // default "2".
                return int.TryParse(VersionCheckString, out versionCheckValue) ? (VersionCheckResult)versionCheckValue : VersionCheckResult.NoData;
            }
        }

        /// <summary>
        /// download URL
        /// </summary>
        [XmlElement(ElementName = "PATH")]
        public string Path { get; set; }

        /// <summary>
        /// Download time of firmware
        /// </summary>
        [XmlElement(ElementName = "DLTIME")]
        public string DownloadTime { get; set; }
    }

    /// <summary>
    /// Outer RESPONSEINFO wrapper that the response is deserialized into; FirmUpdateInfo is null
    /// when the element is absent.
    /// </summary>
    [XmlRoot(ElementName = "RESPONSEINFO")]
    public class ResponseInfoForFirmware
    {
        /// <summary>
        /// Matching is by element name, so a response that renames this tag leaves the property
        /// null.
        /// </summary>
        [XmlElement(ElementName = "FIRMUPDATEINFO")]
        public FirmwareUpdateInfoForFirmware FirmUpdateInfo { get; set; }
    }
}
