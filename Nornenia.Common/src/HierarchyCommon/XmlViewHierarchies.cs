/*
 * Serializes hierarchy records to and from XML. Each XmlViewHierarchy is handled one at a time by
 * XmlSerializer through its static helpers. XmlViewHierarchies is a dictionary keyed by schemaID
 * with custom IXmlSerializable code. ReadXml loads the whole element into an XmlDocument and
 * deserializes each child element into a record, and WriteXml serializes each record to text and
 * copies a node of it into the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace HierarchyCommon
{
	[Serializable]
	public struct XmlViewHierarchy
	{
		public int archiveUnitID;
		public string mappingTable;
		public int schemaID;
		public int hierarchyID;
		public string hierarchyName;

		public static XmlViewHierarchy deserialize(string xml)
		{
			StringReader sr = new StringReader(xml);
			// A new XmlSerializer is built on every call; the string must hold one
			// XmlViewHierarchy element.
			XmlSerializer xs = new XmlSerializer(typeof (XmlViewHierarchy));
			return (XmlViewHierarchy) xs.Deserialize(sr);
		}

		public static string serialize(XmlViewHierarchy result)
		{
			StringWriter sw = new StringWriter();
			XmlSerializer xs = new XmlSerializer(typeof (XmlViewHierarchy));
			xs.Serialize(sw, result);
			sw.Close();

			return sw.ToString();
		}
	}

	[Serializable]
	public class XmlViewHierarchies : Dictionary<int, XmlViewHierarchy>, IXmlSerializable
	{
		#region ISerializable Members

		/// <summary>
		/// For serializable interface.
		/// </summary>
		/// <param name="info">Needed to serialize.</param>
		/// <param name="context">Needed to serialize.</param>
		public XmlViewHierarchies(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>
		/// Creates an empty collection.
		/// </summary>
		public XmlViewHierarchies()
		{
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return (new XmlSchema());
		}

		public void ReadXml(XmlReader reader)
		{
            var document = new XmlDocument();
            // ReadSubtree consumes the current element and its descendants. Afterwards the outer
            // reader rests on that element's end tag, or on the element itself if it was empty, so
            // it is advanced past it to leave the caller on the next node.
            var reader1 = reader.ReadSubtree();
            document.Load(reader1);
            if (reader.NodeType == XmlNodeType.EndElement
                || (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement))
            {
                if (!reader.EOF)
                    reader.Read();
            }
            // The key is schemaID, not hierarchyID, and Add throws ArgumentException when two
            // children share a schemaID.
            foreach (XmlNode childNode in document.FirstChild.ChildNodes)
            {
                XmlViewHierarchy record = XmlViewHierarchy.deserialize(childNode.OuterXml);
                this.Add(record.schemaID, record);
            }
		}

	    public void WriteXml(XmlWriter writer)
		{
			foreach (KeyValuePair<int, XmlViewHierarchy> pair in this)
			{
                // The text comes from a StringWriter, so it is parsed back into an XmlDocument to
                // get a navigator over the serialized record.
                string xmlText = XmlViewHierarchy.serialize(pair.Value);
                var doc = new XmlDocument();
                doc.LoadXml(xmlText);
                var navigator = doc.CreateNavigator();
                bool hasChildren = navigator.MoveToFirstChild();
                navigator.MoveToNext(); //this actually moves to the target node                                   
                // Passing false copies no schema default attributes.
                writer.WriteNode(navigator, false); 
			}
		}

		#endregion
	}
}
