using System.Collections.Generic;
using System.Xml.Serialization;

namespace Umbrella.Common.Data.Update.Application.XML
{
    /// <summary>
    /// rt_server_getDownload.cgi information;Requests information for the firmware update check service
    ///
    /// though it already had the same method name "RequestInformation", it wasn't in the namespace "Umbrella.Common.Data.Update.Firmware.XML".
    /// so we renamed the method.
    /// </summary>
    [XmlRoot(ElementName = "RequestInfo")]
    public class RequestInfoForApplication
    {
        /// <summary>
        /// Written as the first child of RequestInfo because XmlSerializer keeps declaration order;
        /// moving properties reorders the XML.
        /// </summary>
        [XmlElement(ElementName = "AppDownloaderSetting")]
        public AppDownloaderSettingForRequest AppDownloaderSetting { get; set; }

        /// <summary>
        /// Drivercount
        ///
        /// [XmlElement]: Current A1: 1
        /// </summary>
        [XmlElement(ElementName = "DriverCount")]
        public int DriverCount { get; set; } = 1;

        /// <summary>
        /// Log number
        ///
        /// [XmlElement]: Current A1: 2
        /// </summary>
        [XmlElement(ElementName = "LogNo")]
        public int LogNumber { get; set; } = 2;

        /// <summary>
        /// Response
        /// havingResponse: 1    no having:0
        ///
        /// [XmlElement]: Current A1 when 0: 0
        /// </summary>
        [XmlElement(ElementName = "NeedResponse")]
        public int NeedResponse { get; set; } = 1;

        /// <summary>
        /// This ModelInformationForRequest is the one in this namespace, not the same-named
        /// firmware class, and the element names differ in casing.
        /// </summary>
        [XmlElement(ElementName = "ModelInfo")]
        public ModelInformationForRequest ModelInfo { get; set; }
    }

    /// <summary>
    /// [header]： About information of SOAP Header. It is done with XMLSerializerHeaderElement.
    /// </summary>
    [XmlRoot(ElementName = "AppDownloaderSetting")]
    public class AppDownloaderSettingForRequest
    {
        /// <summary>
        /// AppId
        ///
        /// [XmlElement]: Current A1: CN1295 (Android)
        /// </summary>
        [XmlElement(ElementName = "AppId")]
        public string AppId { get; set; }

        /// <summary>
        /// MasterSetting
        ///  0:Don't use to set up master  1:Send the information about request  2:Send the server's state
        ///
        /// [XmlElement]: Current A1: 0
        /// </summary>
        [XmlElement(ElementName = "InspectMode")]
        public int InspectMode { get; set; }
    }

    /// <summary>
    /// [body]： About application chech information
    /// </summary>
    [XmlRoot(ElementName = "ModelInfo")]
    public class ModelInformationForRequest
    {
        /// <summary>
        /// Serial Number
        ///
        /// [XmlElement]: Current A1: Serial Number
        /// </summary>
        [XmlElement(ElementName = "SerialNo")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Value of D2 for Android
        ///
        /// [XmlElement]: Current A1: Model Name or empty (when the device is in upgrade process)
        /// </summary>
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Spec,if you have ap,thisHexA
        ///
        /// [XmlElement]: Current A1 when 0:empty
        /// </summary>
        [XmlElement(ElementName = "Spec")]
        public string Spec { get; set; }

        /// <summary>
        /// Updater
        ///
        /// [XmlElement]: Current A1: Updater
        /// Note Firmware call this "BraleNix"
        /// </summary>
        [XmlElement(ElementName = "Driver")]
        public string Driver { get; set; } = "Updater";

        /// <summary>
        /// Each entry is written as a repeated AppInfo element directly under ModelInfo; a null
        /// list writes none.
        /// </summary>
        [XmlElement(ElementName = "AppInfo")]
        public List<AppInfoForRequest> AppInfo { get; set; }
    }

    /// <summary>
    /// [MODEL-AppInfo]： About application version
    /// </summary>
    [XmlRoot(ElementName = "AppInfo")]
    public class AppInfoForRequest
    {
        /// <summary>
        /// Element names here are case-sensitive and must match the service's PascalCase tags.
        /// </summary>
        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }

        /// <summary>
        /// Version
        ///
        /// [XmlElement]: Current A1, A3: Device's app version or "000.000.000"
        /// updating version is "000.000.000".
        /// </summary>
        [XmlElement(ElementName = "Version")]
        public string Version { get; set; }
    }
}
