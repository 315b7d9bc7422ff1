/*
 * Turns an object into XML text with DataContractSerializer and back again. Serialize picks the
 * data contract from the object's runtime type, while Deserialize picks it from T.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace MassDeploymentTool.Models
{
    public static class SerializeHelper
    {
        public static string Serialize(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var dataContractSerializer = new DataContractSerializer(value.GetType());
            var settings = new XmlWriterSettings();
            var stringWriter = new StringWriter();
            var xmlWriter = XmlWriter.Create(stringWriter, settings);

            dataContractSerializer.WriteObject(xmlWriter, value);
            // Closing flushes buffered output into the StringWriter; reading the string before
            // this could miss the end of the document.
            xmlWriter.Close();

            return stringWriter.ToString();
        }

        public static T Deserialize<T>(string data)
            where T : class
        {
            using (var xmlReader = XmlReader.Create(new StringReader(data)))
            {
                var serializer = new DataContractSerializer(typeof(T));
                return (T)serializer.ReadObject(xmlReader);
            }
        }
    }
}
