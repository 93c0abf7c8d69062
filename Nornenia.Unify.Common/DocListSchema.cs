using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The columns of a list: names (common names) and types in the same order, the primary-key
    /// columns and the element format they come from.
    /// </summary>
    [DataContract]
    public partial class DocListSchema
    {
        [DataMember] public int FormatId { get; set; }
        [DataMember] public List<string> PrimaryKey { get; set; }
        [DataMember] public List<string> PropertyNames { get; set; }
        [DataMember] public List<DocListPropertyType> PropertyTypes { get; set; }
    }
}
