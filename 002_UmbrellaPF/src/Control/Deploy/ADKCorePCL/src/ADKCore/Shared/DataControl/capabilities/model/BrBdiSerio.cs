/*
 * XML model for the Copy and ScanAndSend sections of the device capabilities. They are exposed
 * through caps interfaces and exported as one JSON object keyed by those interface types.
 */
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrBdiSerio : BrXmlBase, IBrSerioCapabilities
    {
        /// <summary>
        /// These element names and the schema namespace must match the device XML, otherwise the
        /// property stays null.
        /// </summary>
        [XmlElement(ElementName = "Copy", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiCopy BdiCopy { get; set; }
        [XmlElement(ElementName = "ScanAndSend", Namespace = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords")]
        public BrBdiScanAndSend BdiScanAndSend { get; set; }

        public IBrSerioCopyCaps GetCopy()
        {
            return BdiCopy;
        }

        public IBrSerioScanAndSendCaps GetScanAndSend()
        {
            return BdiScanAndSend;
        }

        public BrJsonObject toJsonObject()
        {
            BrJsonObject json = new BrJsonObject();

            IBrSerioCopyCaps copy = GetCopy();
            IBrSerioScanAndSendCaps scanAndSend = GetScanAndSend();

            json.put(JsonKey(typeof(IBrSerioCopyCaps)), (copy != null)? copy.toJsonObject(): null);
            json.put(JsonKey(typeof(IBrSerioScanAndSendCaps)), (scanAndSend != null) ? scanAndSend.toJsonObject() : null);

            // Absent sections are written as null, and the whole result becomes null when
            // BrJsonObject reports no entries.
            if (json.Length <= 0)
            {
                return null;
            }
             return json;
        }
    }
}
