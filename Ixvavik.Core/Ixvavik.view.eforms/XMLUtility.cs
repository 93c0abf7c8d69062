using System;
using System.Xml;

namespace Ixvavik.view.eforms
{
    /// <summary>
    /// Small helpers for building the e-form stylesheets (see XSLManager).
    /// </summary>
    public static partial class XMLUtility
    {
        /// <summary>
        /// Sets attribute <paramref name="name"/> (no namespace) of <paramref name="node"/> to
        /// <paramref name="value"/>; an attribute of that name already there is replaced. Returns the
        /// attribute. A node that cannot have attributes throws ArgumentException.
        /// </summary>
        public static XmlAttribute AddAttribute(XmlNode node, string name, string value)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (node.Attributes == null)
                throw new ArgumentException("Node " + node.Name + " cannot have attributes.", nameof(node));

            XmlDocument document = node as XmlDocument ?? node.OwnerDocument;
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value;
            node.Attributes.Append(attribute);
            return attribute;
        }
    }
}
