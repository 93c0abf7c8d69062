using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>A computed value (document name), and the auto id source after the computation.</summary>
    [DataContract]
    public partial class ReplaceDocumentNameResponse
    {
        [DataMember] public string Value { get; set; }
        [DataMember] public AutoIdSource AutoIdSource { get; set; }
    }
}
