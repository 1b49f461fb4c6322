/*
 * Wraps XmlSerializer to turn an object of any reference type into XML and back, as a string or
 * through a file; HeadlineUpdater uses the file pair to keep version.xml.
 */
using System.IO;
using System.Xml.Serialization;

namespace HeadLine.Updater
{
    public class SerializeUtils
    {
        public static string ObjectToXml<T>(T obj) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T ObjectFromXml<T>(string value) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(value))
            {
                return serializer.Deserialize(reader) as T;
            }
        }

        /// <summary>
        /// Errors while reading are thrown to the caller, and NeedUpdate catches them as a
        /// no-update result.
        /// </summary>
        public static T FromFile<T>(string name) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(name))
            {
                return serializer.Deserialize(reader) as T;
            }
        }

        /// <summary>
        /// A StreamWriter opened on a path replaces any existing file, so the file then holds only
        /// the new XML.
        /// </summary>
        public static void ToFile<T>(string name, T obj) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter writer = new StreamWriter(name))
            {
                serializer.Serialize(writer, obj);
            }
        }

    }
}
