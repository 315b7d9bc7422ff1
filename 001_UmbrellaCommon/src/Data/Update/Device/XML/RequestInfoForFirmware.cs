using System.Collections.Generic;
using System.Xml.Serialization;

namespace Umbrella.Common.Data.Update.Device.XML
{
    /// <summary>
    /// XML request information for firmware update checking service
    /// </summary>
    [XmlRoot(ElementName = "REQUESTINFO")]
    public class RequestInfoForFirmware
    {
        /// <summary>
        /// ToolInformation
        /// </summary>
        [XmlElement(ElementName = "FIRMUPDATETOOLINFO")]
        public FirmUpdateToolInformationForRequest FirmUpdateToolInfo { get; set; }

        /// <summary>
        /// FirmwareInformation
        /// </summary>
        [XmlElement(ElementName = "FIRMUPDATEINFO")]
        public FirmUpdateInformationForRequest FirmUpdateInfo { get; set; }
    }

    /// <summary>
    /// The element name FIRMCATEGORY differs from the property name FirmId; renaming the XmlElement
    /// changes the wire format the service parses.
    /// </summary>
    [XmlRoot(ElementName = "FIRMUPDATETOOLINFO")]
    public class FirmUpdateToolInformationForRequest
    {
        /// <summary>
        /// FirmId
        ///
        /// [XmlElement]: Current A1: CN2642, A3: 0s
        /// </summary>
        [XmlElement(ElementName = "FIRMCATEGORY")]
        public string FirmId { get; set; }

        /// <summary>
        /// Operation Systemm
        /// "WindowsVista"
        /// "Windows7"
        /// "Windows8"
        /// "Windows10"
        /// "MacOSX10.9"
        /// "MacOSX10.10"
        /// "MacOSX10.11"
        /// "MacOSX10.12"
        /// "MacOSX10.13"
        /// "MacOSX10.14"
        /// "MacOSX10.15"
        /// </summary>
        [XmlElement(ElementName = "OS")]
        public string Os { get; set; }

        /// <summary>
        /// Inspect Mode
        /// 0: Configure of request information  1: Server are normal  2:Airport connection are normal
        /// 3: IP address acquisition is normal
        /// </summary>
        [XmlElement(ElementName = "INSPECTMODE")]
        public int InspectMode { get; set; }
    }

    /// <summary>
    /// Defaults below (1, 2, empty, 1) are sent unless a caller overrides them, so a freshly built
    /// request already asks for a response.
    /// </summary>
    [XmlRoot(ElementName = "FIRMUPDATEINFO")]
    public class FirmUpdateInformationForRequest
    {
        /// <summary>
        /// Left null, XmlSerializer omits the MODELINFO element entirely rather than writing an
        /// empty one.
        /// </summary>
        [XmlElement(ElementName = "MODELINFO")]
        public ModelInformationForRequest ModelInfo { get; set; }

        /// <summary>
        /// DriverCount
        ///
        /// [XmlElement]: Current A1: 1
        /// </summary>
        [XmlElement(ElementName = "DRIVERCNT")]
        public int DriverCount { get; set; } = 1;

        /// <summary>
        /// logNumber
        ///
        /// [XmlElement]: Current A1: 2
        /// </summary>
        [XmlElement(ElementName = "LOGNO")]
        public int LogNumber { get; set; } = 2;

        /// <summary>
        /// Error Bit ??? "error bit in bcd format (AIR/HK)"
        ///
        /// [XmlElement]: Current A1 when 0: string.Empty
        /// </summary>
        [XmlElement(ElementName = "ERRBIT")]
        public string ErrorBit { get; set; } = string.Empty;

        /// <summary>
        /// Response Type
        ///
        /// [XmlElement]: Current A1 when 0: 0
        /// have answer: 1    no answer: 0
        /// </summary>
        [XmlElement(ElementName = "NEEDRESPONSE")]
        public int IsNeedResponse { get; set; } = 1;
    }

    /// <summary>
    /// Wraps the firmware list; each item is written as a repeated __FIRMTEMP__ element directly
    /// inside FIRM.
    /// </summary>
    [XmlRoot(ElementName = "FIRM")]
    public class FirmForRequest
    {
        /// <summary>
        /// A null list writes no items; an empty list also writes none, so both look the same on
        /// the wire.
        /// </summary>
        [XmlElement(ElementName = "__FIRMTEMP__")]
        public List<FirmForRequestTemp> Firms { get; set; }
    }

    /// <summary>
    /// The element name must stay exactly "__FIRMTEMP__" because it is part of the serialized
    /// request shape.
    /// </summary>
    [XmlRoot(ElementName = "__FIRMTEMP__")]
    public class FirmForRequestTemp
    {
        [XmlElement(ElementName = "ID")]
        public string Id { get; set; }

        [XmlElement(ElementName = "VERSION")]
        public string Version { get; set; }
    }

    /// <summary>
    /// The tag "SELIALNO" below is spelled as the service expects; correcting the spelling would
    /// change the XML sent.
    /// </summary>
    [XmlRoot(ElementName = "MODELINFO")]
    public class ModelInformationForRequest
    {
        /// <summary>
        /// Serial Number
        ///
        /// [XmlElement]: Current A1=
        /// </summary>
        [XmlElement(ElementName = "SELIALNO")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Value of D4 for AIR and HK, Value of D2 for the rest
        ///
        /// [XmlElement]: Current A1,A3
        /// </summary>
        [XmlElement(ElementName = "NAME")]
        public string Name { get; set; }

        /// <summary>
        /// Specification
        ///
        /// [XmlElement]: Current A1 when 0: string.Empty
        /// </summary>
        [XmlElement(ElementName = "SPEC")]
        public string Spec { get; set; }

        /// <summary>
        /// FirmwareInformation
        /// </summary>
        [XmlElement(ElementName = "FIRMINFO")]
        public FirmInformationForRequest FirmInfo { get; set; }

        /// <summary>
        /// Driver
        /// "BraleNix"
        /// "PRAdmin"
        /// </summary>
        [XmlElement(ElementName = "DRIVER")]
        public string Driver { get; set; } = "BraleNix";
    }

    /// <summary>
    /// Only a single FIRM element is written, and it holds all firmware entries.
    /// </summary>
    [XmlRoot(ElementName = "FIRMINFO")]
    public class FirmInformationForRequest
    {
        [XmlElement(ElementName = "FIRM")]
        public FirmForRequest Firm { get; set; }
    }
}
