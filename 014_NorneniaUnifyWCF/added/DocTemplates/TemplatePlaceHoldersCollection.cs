using System;
using System.Xml.Serialization;

namespace Nornenia.Unify.WCF.DocTemplates
{
    /// <summary>The placeholder list of an old-style template (Template.PlaceHoldersCollection).</summary>
    [Obsolete("Only used by old style templates")]
    public partial class TemplatePlaceHoldersCollection
    {
        [XmlElement("PlaceHolder")] public inPoint.Common.DocTemplates.PlaceHolder[] PlaceHolders { get; set; }
    }
}
