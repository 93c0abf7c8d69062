using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One page of a document or element list: the list's item URI (a string, or a parsed URI
    /// in-process), filters, sort order, page size and the index of the first row wanted.
    /// </summary>
    [DataContract]
    public partial class DocListPageRequest
    {
        [DataMember] public object Uri { get; set; }
        [DataMember] public List<DocListFilter> Filter { get; set; }
        [DataMember] public List<DocListSort> Sort { get; set; }
        [DataMember] public int PageSize { get; set; }
        [DataMember] public int RequestedIndex { get; set; }
    }
}
