/*
 * XmlSerializer classes for a firmware update lookup request. RequestInfoForLabelFirmware is the
 * root and holds the tool info and the update info; the update info holds one Model, which holds
 * one Firm. Each element's name comes from the XmlElement on the parent property, and XmlRoot
 * applies only when a class is serialized as the root. Properties with initializers send fixed
 * values unless a caller overrides them.
 */
using System.Xml.Serialization;

namespace Umbrella.Common.Data.Update.Device.XML
{
    /// <summary>
    /// LabelFirmのアップデート対象取得リクエスト内にある、FirmUpdateToolInfoのXML
    /// </summary>
    [XmlRoot(ElementName = "FirmUpdateToolInfo")]
    public class LabelFirmUpdateToolInfoForRequest
    {
        /// <summary>
        /// Stays 0 unless a caller sets it.
        /// </summary>
        [XmlElement(ElementName = "InspectMode")]
        public int InspectMode { get; set; }

        /// <summary>
        /// The property is named FirmId but is written as the FirmCategory element.
        /// </summary>
        [XmlElement(ElementName = "FirmCategory")]
        public string FirmId { get; set; } = "ES_CLOUD";

        [XmlElement(ElementName = "OS")]
        public string Os { get; set; } = "WIN";

        [XmlElement(ElementName = "Area")]
        public string Area { get; set; } = "ALL";
    }

    /// <summary>
    /// LabelFirmのアップデート対象取得リクエスト内にある、FirmのXML
    /// </summary>
    [XmlRoot(ElementName = "Firm")]
    public class LabelFirmInfoForRequest
    {
        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }

        [XmlElement(ElementName = "Version")]
        public string Version { get; set; }

        [XmlElement(ElementName = "Category")]
        public string Category { get; set; } = "FIRM";
    }

    /// <summary>
    /// LabelFirmのアップデート対象取得リクエスト内にある、ModelのXML
    /// </summary>
    [XmlRoot(ElementName = "Model")]
    public class LabelModelInfoForRequest
    {
        [XmlElement(ElementName = "SerialNo")]
        public string SerialNumber { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Spec")]
        public string Spec { get; set; }

        [XmlElement(ElementName = "Firm")]
        public LabelFirmInfoForRequest FirmInfo { get; set; }

        /// <summary>
        /// Fixed Driver element value, sent unless replaced.
        /// </summary>
        [XmlElement(ElementName = "Driver")]
        public string Driver { get; set; } = "BraleNix";
    }

    /// <summary>
    /// 複数は想定しない
    /// </summary>
    [XmlRoot(ElementName = "FirmUpdateInfo")]
    public class LabelFirmUpdateInfoForRequest
    {
        /// <summary>
        /// A single property, so the request holds at most one Model element; a null ModelInfo is
        /// left out of the output.
        /// </summary>
        [XmlElement(ElementName = "Model")]
        public LabelModelInfoForRequest ModelInfo { get; set; }

        [XmlElement(ElementName = "DriverCnt")]
        public int DriverCount { get; set; } = 1;

        // ユーザー情報を使う機能を使わないならば2（tool designに聞いた限りでは2を推奨）
        [XmlElement(ElementName = "LogNo")]
        public int LogNumber { get; set; } = 2;

        /// <summary>
        /// Written as the integer 1 or 0, not as an XML boolean.
        /// </summary>
        [XmlElement(ElementName = "NeedResponse")]
        public int IsNeedResponse { get; set; } = 1;
    }

    /// <summary>
    /// LabelFirmのアップデート対象リクエストのXML
    /// </summary>
    [XmlRoot(ElementName = "RequestInfo")]
    public class RequestInfoForLabelFirmware
    {
        [XmlElement(ElementName = "FirmUpdateToolInfo")]
        public LabelFirmUpdateToolInfoForRequest FirmUpdateToolInfo { get; set; }

        [XmlElement(ElementName = "FirmUpdateInfo")]
        public LabelFirmUpdateInfoForRequest FirmUpdateInfo { get; set; }
    }
}
