/*
 * Holds the request ID, filters, sort order, page size and page number for a paged list query as a
 * data contract. It also renders that request as text through a looked-up format string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    [DataContract]
    public class PurgeJob_ListRequest
    {
        [DataMember]
        public string RequestId { get; set; }

        [DataMember]
        public List<DocListFilter> Filter { get; set; }

        [DataMember]
        public List<DocListSort> Sort { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public int PageNumber { get; set; }

        public override string ToString()
        {
            // The format placeholders receive the request ID, page number, page size, filters and
            // sorts, in that order. Both lists are joined with the same looked-up separator.
            return string.Format(ResourceStrings.StringLookup.GetString(63736),
                RequestId,
                PageNumber,
                PageSize,
                Filter.ToStringJoin(ResourceStrings.StringLookup.GetString(15238)),
                Sort.ToStringJoin(ResourceStrings.StringLookup.GetString(15238)));
        }
    }
}
