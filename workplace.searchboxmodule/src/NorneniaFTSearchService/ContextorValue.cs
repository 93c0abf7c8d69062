namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Data contract of the fulltext search service (NorneniaFTSearch), written from its callers in
    // this module and in Nornenia.Unify.WCF (SearchManager).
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
