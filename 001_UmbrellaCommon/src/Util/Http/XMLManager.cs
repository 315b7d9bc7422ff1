using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// XML text of the update server's request and response classes (their XmlRoot/XmlElement
    /// names), UTF-8, without the xsi/xsd namespace declarations.
    /// </summary>
    public class XMLManager
    {
        /// <summary>
        /// StringWriter reports UTF-16, which XmlSerializer writes into the XML declaration; this
        /// makes the declaration say utf-8.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => new UTF8Encoding(false);
        }

        public string Serialize<T>(T obj)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = new Utf8StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj, namespaces);
                return writer.ToString();
            }
        }

        public T Deserialize<T>(string xml)
        {
            // A DOCTYPE makes reading fail, reported as the InvalidOperationException
            // UpdateChecker catches.
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
