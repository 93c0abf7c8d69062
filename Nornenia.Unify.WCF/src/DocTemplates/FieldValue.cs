/*
 * Holds one pair of strings, written to and read from XML as the attributes key and value.
 */
using Nornenia.Unify.Common;
using System.Xml.Serialization;

namespace Nornenia.Unify.WCF.DocTemplates
{
    public class FieldValue
    {
        #region Attributes
        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
        #endregion
    }
}
