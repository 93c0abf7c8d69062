using System;
using System.Xml.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The placeholder list of an old-style template (Template.PlaceHoldersCollection).</summary>
    [Obsolete("Only used by old style templates")]
    public partial class TemplatePlaceHoldersCollection
    {
        [XmlElement("PlaceHolder")] public PlaceHolder[] PlaceHolders { get; set; }
    }
}
