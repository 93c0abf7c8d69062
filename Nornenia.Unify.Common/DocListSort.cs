using System.ComponentModel;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A sort key of a list page: property (common name) and direction.</summary>
    [DataContract]
    public partial class DocListSort
    {
        [DataMember] public string PropertyName { get; set; }
        [DataMember] public ListSortDirection Direction { get; set; }
    }
}
