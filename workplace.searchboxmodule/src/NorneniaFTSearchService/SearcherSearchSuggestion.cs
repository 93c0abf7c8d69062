namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Data contract of the fulltext search service (NorneniaFTSearch), written from its callers in
    // this module and in Nornenia.Unify.WCF (SearchManager).
    /// <summary>
    /// A suggested search text (search-as-you-type, did-you-mean, ontology) with its hit count and score.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "Searcher.SearchSuggestion")]
    [Serializable]
    public partial class SearcherSearchSuggestion : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public double Score { get; set; }
    }
}
