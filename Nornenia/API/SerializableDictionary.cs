/*
 * Makes a Dictionary writable and readable by XmlSerializer through IXmlSerializable. WriteXml
 * fills the dictionary element with one item per entry, and ReadXml parses exactly that shape
 * back, so both depend on the same element-name constants. The enclosing dictionary element is
 * written by the serializer, not by WriteXml.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// A dictionary that XmlSerializer can write and read (plain Dictionary cannot). Each entry is
    /// written as &lt;item&gt;&lt;key&gt;..&lt;/key&gt;&lt;value&gt;..&lt;/value&gt;&lt;/item&gt;, key and
    /// value each serialized with their own XmlSerializer.
    /// </summary>
    [Serializable]
    [XmlRoot("dictionary")]
    public partial class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string ItemElement = "item";
        private const string KeyElement = "key";
        private const string ValueElement = "value";

        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        /// <summary>
        /// Needed because the base Dictionary implements ISerializable and the class is marked
        /// Serializable, so binary deserialization calls this constructor.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty dictionary element has no end tag, so after stepping past it the method
            // returns before the final ReadEndElement would fail.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
            {
                return;
            }

            reader.MoveToContent();
            // Stops at the dictionary's end tag, and the None check stops it at the end of the
            // input.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                reader.ReadStartElement(ItemElement);

                reader.ReadStartElement(KeyElement);
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement(ValueElement);
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // The indexer is used rather than Add, so a key that appears twice keeps its last
                // value instead of throwing.
                this[key] = value;

                reader.ReadEndElement();
                // Skips whitespace between items so the loop condition sees the next item or the
                // end tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (KeyValuePair<TKey, TValue> entry in this)
            {
                writer.WriteStartElement(ItemElement);

                writer.WriteStartElement(KeyElement);
                keySerializer.Serialize(writer, entry.Key);
                writer.WriteEndElement();

                writer.WriteStartElement(ValueElement);
                valueSerializer.Serialize(writer, entry.Value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
