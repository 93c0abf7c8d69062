using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// A fulltext search: the text, the conditions (<see cref="Parameters"/>), where to look (scope, current
    /// item uri, site type), which items by deleted state, sorting and the page (0-based) to return.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class SearchQuery
    {
        [DataMember] public string SearchText { get; set; }
        /// <summary>True when <see cref="SearchText"/> is query syntax rather than plain words.</summary>
        [DataMember] public bool AdvancedSearchText { get; set; }
        [DataMember] public SearchScope Scope { get; set; }
        [DataMember] public string CurrentItemUri { get; set; }
        [DataMember] public HierarchySiteType SiteType { get; set; }
        [DataMember] public DeletedStatus DelStatus { get; set; }
        /// <summary>Also return items that are not browsable (hidden, system items).</summary>
        [DataMember] public bool NonBrowsable { get; set; }
        [DataMember] public int Page { get; set; }
        [DataMember] public int PageSize { get; set; } = 100;
        [DataMember] public List<SearchParam> Parameters { get; set; } = new List<SearchParam>();
        [DataMember] public List<SearchSort> Sorting { get; set; } = new List<SearchSort>();

        /// <summary>Adds a condition (null is ignored).</summary>
        public void AddSearchParam(SearchParam param)
        {
            if (param == null)
                return;
            if (Parameters == null)
                Parameters = new List<SearchParam>();
            Parameters.Add(param);
        }

        public override string ToString()
        {
            return string.Format("SearchQuery Text: {0}, Scope: {1}, CurrentItemUri: {2}, DelStatus: {3}, Page: {4}/{5}, Parameters: {6}",
                SearchText, Scope, CurrentItemUri, DelStatus, Page, PageSize, Parameters == null ? 0 : Parameters.Count);
        }
    }
}
