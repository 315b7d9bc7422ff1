/*
 * XML model for the general device-info block, grouping the Common, AddressBook, Fax, DPK,
 * DataPort, Action, PJL and Firmware sections as child elements. XmlSerializer fills each property
 * from the element of that name in one shared schema namespace, and the getter methods return
 * those parsed sections. A section whose element is absent from the device XML stays null, so
 * callers of every getter must handle null.
 */
using System;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrBdiGeneral : BrXmlBase
    {
        /// <summary>
        /// Element names and the namespace must match the device XML exactly. A mismatch leaves the
        /// property null without any error.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Common", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiCommon bdiCommon { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "AddressBook", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiAddressBook bdiAddressBook { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "Fax", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiFax bdiFax { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "DPK", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiDPK bdiDPK { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "DataPort", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiDataPort bdiDataPort { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "Action", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiAction bdiAction { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "PJL", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiPjl bdiPjl { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "Firmware", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiFirmware bdiFirmware { get; set; }

        /// <summary>
        /// The getters add no copying or defaults: they return the same object instances that the
        /// properties hold.
        /// </summary>
        public BrBdiCommon getBdiCommon()
        {
            return bdiCommon;
        }

        public BrBdiAddressBook getBdiAddressBook()
        {
            return bdiAddressBook;
        }

        public BrBdiFax getBdiFax()
        {
            return bdiFax;
        }

        public BrBdiDPK GetBdiDPK()
        {
            return bdiDPK;
        }
        public BrBdiDataPort GetBdiDataPort()
        {
            return bdiDataPort;
        }
        public BrBdiAction GetBdiAction()
        {
            return bdiAction;
        }
        public BrBdiPjl GetBdiPjl()
        {
            return bdiPjl;
        }
        public BrBdiFirmware GetBdiFirmware()
        {
            return bdiFirmware;
        }
    }
}
