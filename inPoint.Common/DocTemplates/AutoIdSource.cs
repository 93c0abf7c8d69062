using System.Runtime.Serialization;
using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// Where an automatic number (auto id) for a new document comes from: a number extra field of a
    /// hierarchy element, which is counted up each time a document is created from a template.
    /// </summary>
    [DataContract]
    public partial class AutoIdSource
    {
        /// <summary>Item URI of the element that holds the counter.</summary>
        [DataMember] public string HierarchyElementItemUri { get; set; }
        /// <summary>The number extra field that holds the counter.</summary>
        [DataMember] public ElementField NumberExtraField { get; set; }
    }
}
