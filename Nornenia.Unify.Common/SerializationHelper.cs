using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// JSON and XML (de)serialization of settings and queue records. JSON honours the
    /// DataContract/DataMember attributes of the types (through Newtonsoft.Json); the binary JSON
    /// form is UTF-16 text. Null or empty input reads as null (or the given default).
    /// </summary>
    public static partial class SerializationHelper
    {
        private static JsonSerializerSettings Settings(bool skipNullValues)
        {
            return new JsonSerializerSettings
            {
                NullValueHandling = skipNullValues ? NullValueHandling.Ignore : NullValueHandling.Include,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            };
        }

        public static string ToJSON<T>(T value, bool skipNullValues = false)
        {
            return JsonConvert.SerializeObject(value, typeof(T), Settings(skipNullValues));
        }

        public static T FromJSON<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default(T);
            return JsonConvert.DeserializeObject<T>(json, Settings(false));
        }

        /// <summary>
        /// The JSON text as UTF-16 (little endian, no byte order mark); null stays null.
        /// </summary>
        public static byte[] ToUtf16JSON<T>(T value, bool skipNullValues = false)
        {
            if (value == null)
                return null;
            return Encoding.Unicode.GetBytes(ToJSON(value, skipNullValues));
        }

        /// <summary>
        /// Reads what <see cref="ToUtf16JSON{T}"/> wrote; a leading byte order mark is skipped.
        /// </summary>
        public static T FromUtf16JSON<T>(byte[] data)
        {
            if (data == null || data.Length == 0)
                return default(T);
            string json = Encoding.Unicode.GetString(data).TrimStart('\uFEFF');
            return FromJSON<T>(json);
        }

        public static string ToSettingsXML<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Settings stored as XML text. Null or empty text gives <paramref name="createDefault"/>()
        /// (or default(T) without it); text that is not valid for T throws InvalidOperationException.
        /// </summary>
        public static T ReadSettingsXML<T>(string xml, Func<T> createDefault)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return createDefault != null ? createDefault() : default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            using (XmlReader xmlReader = XmlReader.Create(reader))
            {
                return (T)serializer.Deserialize(xmlReader);
            }
        }

        /// <summary>
        /// Settings stored as XML bytes (the encoding is taken from the byte order mark or the XML
        /// declaration). Empty data gives <paramref name="createDefault"/>().
        /// </summary>
        public static T ReadSettingsXML<T>(byte[] xml, Func<T> createDefault)
        {
            if (xml == null || xml.Length == 0)
                return createDefault != null ? createDefault() : default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream(xml))
            {
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
