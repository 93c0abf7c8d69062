using System;
using System.Xml.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The field list of an old-style template (Template.FieldsCollection).</summary>
    [Obsolete("Only used by old style templates")]
    public partial class TemplateFieldsCollection
    {
        /// <summary>Names of the template's fields.</summary>
        [XmlElement("Field")] public string[] Fields { get; set; }
    }
}
