/*
 * Extension methods that convert between objects and XML text with an XmlSerializer built for the
 * compile-time type T.
 */
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;
using ZalbeTix.Classes;
using ZalbeTix.Properties;
using System.Security.Permissions;


namespace ZalbeTix
{
    static partial class Funcions
    {
        /// <summary>
        /// Returns object, so callers must cast the result to T. Malformed XML, or a root element
        /// that does not match T, makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static object DeserializeObject<T>(this string toDeserialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringReader textReader = new StringReader(toDeserialize);
            return xmlSerializer.Deserialize(textReader);
        }

        public static string SerializeObject<T>(this T toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringWriter textWriter = new StringWriter();

            xmlSerializer.Serialize(textWriter, toSerialize);
            return textWriter.ToString();
        }
    }
}
