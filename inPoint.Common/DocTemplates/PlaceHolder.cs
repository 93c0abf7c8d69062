using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>A placeholder of a template: the key that stands in the document and the expression of its value.</summary>
    [DataContract]
    public partial class PlaceHolder
    {
        [DataMember] public string Key { get; set; }
        [DataMember] public string Value { get; set; }
    }
}
