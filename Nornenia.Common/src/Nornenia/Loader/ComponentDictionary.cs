/*
 * Dictionary of components keyed by integer ID that writes and reads itself as XML through
 * XmlSerializer. WriteXml serializes each value on its own and copies only its root element into
 * the output. ReadXml does the reverse: it turns each child element of the wrapper into a T and
 * adds it under its IComponent ID. Reading therefore relies on T being castable to IComponent.
 */
namespace Nornenia.Loader
{
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Nornenia.API.Loader;

    /// <summary>
    /// The component dictionary.
    /// </summary>
    /// <typeparam name="T">
    /// Generic type.
    /// </typeparam>
    public abstract partial class ComponentDictionary<T> : Dictionary<int, T>, IXmlSerializable
    {
        #region Constructors and Destructors

        protected ComponentDictionary()
        {
        }

        #endregion

        #region Implemented Interfaces

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return new XmlSchema();
        }

        public void ReadXml(XmlReader reader)
        {
            XmlDocument doc = new XmlDocument();
            XmlReader subtreeReader = reader.ReadSubtree();
            doc.Load(subtreeReader);

            // ReadSubtree leaves the outer reader on the end tag, or on the element itself when it is
            // empty; stepping past it lets the caller's serializer continue with the next sibling.
            if (reader.NodeType == XmlNodeType.EndElement
                || (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement))
            {
                if (reader.EOF == false)
                {
                    reader.Read();
                }
            }

            // Each child is turned into bytes and deserialized alone. Add throws on a second child
            // whose ID is already present, and a T that is not an IComponent fails the cast.
            foreach (XmlNode childNode in doc.FirstChild.ChildNodes)
            {
                var ms = new System.IO.MemoryStream();
                // UTF-8 encoding keeps every character of the XML, matching the serializer's default.
                byte[] data = new System.Text.UTF8Encoding(false).GetBytes(childNode.OuterXml);
                ms.Write(data, 0, data.GetLength(0));
                ms.Position = 0;
                T comp = Deserialize(ms);
                this.Add(((IComponent)comp).ID, comp);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<int, T> items in this)
            {
                using (var ns = Serialize(items.Value))
                {
                    // Serialize returns the stream positioned at its end, so it is rewound before
                    // loading.
                    ns.Position = 0;
                    var doc = new XmlDocument();
                    doc.Load(ns);
                    var xpathnav = doc.CreateNavigator();
                    // The first child of the serialized document is the XML declaration, and
                    // moving to the next sibling lands on the root element. This way no second
                    // declaration is written into the caller's XML.
                    xpathnav.MoveToFirstChild();
                    xpathnav.MoveToNext();
                    writer.WriteNode(xpathnav, false);
                }
            }
        }

        #endregion

        #endregion

        #region Public Methods and Operators

        public static T Deserialize(System.IO.Stream xml)
        {
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            return (T)xs.Deserialize(xml);
        }

        /// <summary>
        /// Writes to a new, randomly named file in the temp folder and returns the still open
        /// stream positioned at its end; the caller must dispose it.
        /// </summary>
        public static System.IO.FileStream Serialize(T result)
        {
            var ns = new System.IO.FileStream(
                System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName() + "component",
                System.IO.FileMode.Create,
                System.IO.FileAccess.ReadWrite);

            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            xs.Serialize(ns, result);
            return ns;
        }

        #endregion
    }
}
