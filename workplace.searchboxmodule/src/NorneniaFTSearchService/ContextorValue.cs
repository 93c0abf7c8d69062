namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Added: data contract of the fulltext search service (NorneniaFTSearch), written from the
    // callers in this part and in part 014; the generated proxy file for it is not part of the
    // first commit.
    /// <summary>
    /// One value of a contextor field and the number of hits that carry it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name = "ContextorValue")]
    [Serializable]
    public partial class ContextorValue : IExtensibleDataObject
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public object Value { get; set; }

        [DataMember]
        public int Count { get; set; }
    }
}
