using System;
using System.Xml.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// An old-style (plug-in file) document template as read from the template XML
    /// (read by DocTemplates.Load; converted by DocTemplates.Service.Service.ConvertOldTemplate). Only the members the caller reads.
    /// </summary>
    [Obsolete("Only used by old style templates")]
    [XmlType("Template")]
    public partial class Template
    {
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public bool isDefault { get; set; }
        [XmlAttribute] public string templatePath { get; set; }
        [XmlAttribute] public string icon { get; set; }
        [XmlAttribute] public string description { get; set; }
        [XmlAttribute] public string documentName { get; set; }

        [XmlElement("Fields")] public TemplateFieldsCollection FieldsCollection { get; set; }
        [XmlElement("PlaceHolders")] public TemplatePlaceHoldersCollection PlaceHoldersCollection { get; set; }
    }
}
