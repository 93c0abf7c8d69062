using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>One page of search hits, the number of all hits and the time the search took (ms).</summary>
    [Serializable]
    [DataContract]
    public partial class SearchResult
    {
        [DataMember] public List<SearchResultItem> Items { get; set; } = new List<SearchResultItem>();
        [DataMember] public int TotalCount { get; set; }
        [DataMember] public long TotalTime { get; set; }

        public override string ToString()
        {
            return string.Format("SearchResult {0} of {1} in {2} ms", Items == null ? 0 : Items.Count, TotalCount, TotalTime);
        }
    }
}
