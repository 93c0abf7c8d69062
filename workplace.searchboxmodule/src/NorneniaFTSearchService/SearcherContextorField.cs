namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Data contract of the fulltext search service (NorneniaFTSearch), written from its callers in
    // this module and in Nornenia.Unify.WCF (SearchManager).
    /// <summary>
    /// A field the service offers as contextor.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "Searcher.ContextorField")]
    [Serializable]
    public partial class SearcherContextorField : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public FtDataType DataType { get; set; }
    }
}
