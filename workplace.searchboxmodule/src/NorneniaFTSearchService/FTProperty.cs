namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Data contract of the fulltext search service (NorneniaFTSearch), written from its callers in
    // this module and in Nornenia.Unify.WCF (SearchManager).
    /// <summary>
    /// One property of an indexed document or a contextor: name, value, its text form and index settings.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "FTProperty")]
    [Serializable]
    public partial class FTProperty : IExtensibleDataObject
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
        public object Value { get; set; }

        [DataMember]
        public string AsString { get; set; }

        [DataMember]
        public FtDataType DataType { get; set; }

        [DataMember]
        public bool Tokenize { get; set; }

        [DataMember]
        public bool ExcludeGlobalSearch { get; set; }

        /// <summary>The property name as SearchManager (Nornenia.Unify.WCF) reads it (same value as Name).</summary>
        public string name
        {
            get { return this.Name; }
        }
    }
}
