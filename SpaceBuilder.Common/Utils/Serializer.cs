using System.IO;
using System.Xml.Serialization;

namespace SpaceBuilder.Utils
{
    /// <summary>
    /// Conversion between objects and XML text through XmlSerializer.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// The object that the XML text describes; default(T) for empty text.
        /// </summary>
        public static T ConvertToObject<T>(System.Xml.Linq.XElement element)
        {
            return element == null ? default(T) : ConvertToObject<T>(element.ToString());
        }

        public static T ConvertToObject<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return default(T);

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
