namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Added: data contract of the fulltext search service (NorneniaFTSearch), written from the
    // callers in this part and in part 014; the generated proxy file for it is not part of the
    // first commit.
    /// <summary>
    /// The contextor values found for one contextor field.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "Searcher.ContextorResult")]
    [Serializable]
    public partial class SearcherContextorResult : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public string ContextorName { get; set; }

        [DataMember]
        public List<SearcherContextor> Result { get; set; }
    }
}
