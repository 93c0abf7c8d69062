namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Strings = A.cc02e798c2cf747f9e8ae3f0ddd97c165;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    // Search param
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name="SearchParam")]
    [KnownType(typeof(FtDataType))]
    [KnownType(typeof(Dictionary<string, List<ContextorValue>>))]
    [KnownType(typeof(List<SearchParam>))]
    [KnownType(typeof(SearchOperator))]
    [KnownType(typeof(SearchOccurance))]
    [KnownType(typeof(List<DateTime>))]
    [KnownType(typeof(List<double>))]
    [KnownType(typeof(List<ulong>))]
    [KnownType(typeof(List<decimal>))]
    [KnownType(typeof(List<float>))]
    [KnownType(typeof(List<string>))]
    [KnownType(typeof(NorneniaFtIdxType))]
    [KnownType(typeof(SearchBoxCommon.SfControlSearchRange))]
    [KnownType(typeof(Nornenia.Archive.SearchOperator))]
    [KnownType(typeof(SearchBoxCommon.FTSearchFormControl))]
    [KnownType(typeof(FtWcfError))]
    [KnownType(typeof(List<SearchBoxCommon.FTSearchFormControl>))]
    [KnownType(typeof(Nornenia.Archive.SearchParam))]
    [KnownType(typeof(ContextorValue))]
    [KnownType(typeof(List<ContextorValue>))]
    [KnownType(typeof(FulltextSettings))]
    [KnownType(typeof(Nornenia.DB.DBAccess.FieldType))]
    [KnownType(typeof(NorneniaFTSearchSearchOptions))]
    [KnownType(typeof(SearcherType))]
    [KnownType(typeof(SearcherSearchSuggestion))]
    [KnownType(typeof(List<SearcherSearchSuggestion>))]
    [KnownType(typeof(List<SearcherContextor>))]
    [KnownType(typeof(FTProperty))]
    [KnownType(typeof(SearcherContextorField))]
    [KnownType(typeof(SearcherContextor))]
    [KnownType(typeof(SearcherContextorResult))]
    [KnownType(typeof(List<int>))]
    [KnownType(typeof(List<short>))]
    [KnownType(typeof(List<SearcherContextorField>))]
    [KnownType(typeof(List<uint>))]
    [KnownType(typeof(List<ushort>))]
    [KnownType(typeof(List<long>))]
    [KnownType(typeof(List<SearcherDocument>))]
    [KnownType(typeof(SearcherSearchResult))]
    [KnownType(typeof(SearcherDocument))]
    [KnownType(typeof(List<SearcherContextorResult>))]
    [KnownType(typeof(List<FTProperty>))]
    public class SearchParam : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SearchOccurance OccuranceField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SearchOperator SearchOpField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private object ValuesField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged(Strings.c11e01104d8d497ed4b6ddd18faa20042(42401));
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SearchOccurance Occurance {
            get {
                return this.OccuranceField;
            }
            set {
                if ((this.OccuranceField.Equals(value) != true)) {
                    this.OccuranceField = value;
                    this.RaisePropertyChanged(Strings.c11e01104d8d497ed4b6ddd18faa20042(42989));
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SearchOperator SearchOp {
            get {
                return this.SearchOpField;
            }
            set {
                if ((this.SearchOpField.Equals(value) != true)) {
                    this.SearchOpField = value;
                    this.RaisePropertyChanged(Strings.c11e01104d8d497ed4b6ddd18faa20042(43008));
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object Values {
            get {
                return this.ValuesField;
            }
            set {
                if ((object.ReferenceEquals(this.ValuesField, value) != true)) {
                    this.ValuesField = value;
                    this.RaisePropertyChanged(Strings.c11e01104d8d497ed4b6ddd18faa20042(43025));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
