namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Data contract of the fulltext search service (NorneniaFTSearch), written from its callers in
    // this module and in Nornenia.Unify.WCF (SearchManager).
    /// <summary>
    /// The hits of one page of a fulltext search and the total number of hits.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "Searcher.SearchResult")]
    [Serializable]
    public partial class SearcherSearchResult : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public List<SearcherDocument> Hits { get; set; }

        [DataMember]
        public int TotalCount { get; set; }
    }
}
