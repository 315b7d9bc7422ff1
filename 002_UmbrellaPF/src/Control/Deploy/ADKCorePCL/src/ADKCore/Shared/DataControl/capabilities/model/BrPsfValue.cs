/*
 * A typed PSF value element that reads and writes itself as XML, keeping the xsi type attribute in
 * xsiType and the element text in text.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;


namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrPsfValue: BrXmlBase, IXmlSerializable
    {
        private const String TYPE_ATTRIBUTE_NAME = "type";

        public String xsiType { get; set; }
        public String text { get; set; }

        /// <summary>
        /// The text is parsed only when the type is exactly "xs:integer". For example, text "12"
        /// gives 12, while text "abc" or type "xs:string" gives defaultValue.
        /// </summary>
        public int getInt(int defaultValue)
        {
            if ((text == null) || (xsiType == null)) { return defaultValue; }
            if (!xsiType.Equals("xs:integer", StringComparison.Ordinal)) { return defaultValue; }

            int result;
            if (Int32.TryParse(text, out result))
            {
                return result;
            }

            return defaultValue;
        }

        public string GetString(string defaultValue)
        {
            return text ?? defaultValue;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The attribute must be read first, because ReadElementContentAsString consumes the
            // whole element and moves the reader past it.
            xsiType = reader[TYPE_ATTRIBUTE_NAME, W3_XSI];
            text = reader.ReadElementContentAsString();
        }

        public void WriteXml(XmlWriter writer)
        {
            // The attribute is written before the text, as XmlWriter requires attributes before
            // content.
            writer.WriteAttributeString(TYPE_ATTRIBUTE_NAME, W3_XSI, xsiType);
            writer.WriteString(text);
        }
    }
}
