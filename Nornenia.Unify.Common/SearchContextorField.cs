using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A contextor (facet) field, and as SearchURI.ContextorFilter the facet value the user clicked:
    /// the index field name, its common (category) name and the clicked term. The Unify service's contextor search
    /// uses FieldName when FieldCommonName is empty.
    /// </summary>
    [DataContract]
    public partial class SearchContextorField
    {
        [DataMember] public string FieldName { get; set; }
        [DataMember] public string FieldCommonName { get; set; }
        [DataMember] public string Term { get; set; }

        public override string ToString()
        {
            return $"FieldName={FieldName}, FieldCommonName={FieldCommonName}, Term={Term}";
        }
    }
}
