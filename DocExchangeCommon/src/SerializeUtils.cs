/*
 * Converts reference-type objects to and from XML, as strings or files, with XmlSerializer, and to
 * and from JSON strings with DataContractJsonSerializer. Each call builds a new serializer for
 * typeof(T), so reading needs the same T, or one of the same shape, as writing. The XML and JSON
 * forms are not interchangeable.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;

namespace DocExchange.Common
{
    public class SerializeUtils
    {
        public static String ObjectToXml<T>(T obj) where T : class
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringWriter stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, obj);
                // Writing to a StringWriter makes the XML declaration name utf-16.
                return stringWriter.ToString();
            }
        }

        public static T ObjectFromXml<T>(String value) where T : class
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader stringReader = new StringReader(value))
            {
                return xmlSerializer.Deserialize(stringReader) as T;
            }
        }

        public static T ObjectFromXmlFile<T>(string name) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (var sr = new StreamReader(name))
            {
                return serializer.Deserialize(sr) as T;
            }
        }

        public static void ObjectToXmlFile<T>(string name, T obj) where T : class
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            // StreamWriter on a path creates or overwrites the file and writes UTF-8.
            using (StreamWriter stringWriter = new StreamWriter(name))
            {
                xmlSerializer.Serialize(stringWriter, obj);
            }
        }

        public static String ObjectToJson<T>(T obj) where T : class
        {
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream memoryStream = new MemoryStream())
            {
                jsonSerializer.WriteObject(memoryStream, obj);
                // ToArray returns all written bytes whatever the stream position, and the
                // serializer writes UTF-8, matching this decoding.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        public static T ObjectFromJson<T>(String value) where T : class
        {
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
            // The text is encoded back to UTF-8 because the JSON reader works on bytes.
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
            {
                return (T)jsonSerializer.ReadObject(memoryStream);
            }
        }
    }
}
