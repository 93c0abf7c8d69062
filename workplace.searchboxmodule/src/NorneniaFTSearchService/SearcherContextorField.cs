namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Added: data contract of the fulltext search service (NorneniaFTSearch), written from the
    // callers in this part and in part 014; the generated proxy file for it is not part of the
    // first commit.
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
