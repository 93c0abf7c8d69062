namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Data contract of the fulltext search service (NorneniaFTSearch), written from its callers in
    // this module and in Nornenia.Unify.WCF (SearchManager).
    /// <summary>
    /// One hit of a fulltext search.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "Searcher.Document")]
    [Serializable]
    public partial class SearcherDocument : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public string Uri { get; set; }

        [DataMember]
        public string Eid { get; set; }

        [DataMember]
        public NorneniaFtIdxType IndexType { get; set; }

        [DataMember]
        public string Breadcrumb { get; set; }

        [DataMember]
        public string Highlight { get; set; }

        [DataMember]
        public List<FTProperty> Fields { get; set; }

        [DataMember]
        public List<FTProperty> DocProps { get; set; }
    }
}
