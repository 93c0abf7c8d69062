namespace workplace.searchboxmodule.NorneniaFTSearchService {
    using System.Runtime.Serialization;
    using System;

    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.Web.Api", Name="NorneniaFTSearch.SearchOptions")]
    [System.SerializableAttribute()]
    public class NorneniaFTSearchSearchOptions : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int HierarchyIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IncludeDeletedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PageSizeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SearchInMultipleContentsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private workplace.searchboxmodule.NorneniaFTSearchService.SearcherType SearchTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SortFieldNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SortOrderField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SummarySizeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int HierarchyId {
            get {
                return this.HierarchyIdField;
            }
            set {
                if ((Equals(this.HierarchyIdField, value) != true)) {
                    this.HierarchyIdField = value;
                    this.RaisePropertyChanged("HierarchyId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeDeleted {
            get {
                return this.IncludeDeletedField;
            }
            set {
                if ((Equals(this.IncludeDeletedField, value) != true)) {
                    this.IncludeDeletedField = value;
                    this.RaisePropertyChanged("IncludeDeleted");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PageSize {
            get {
                return this.PageSizeField;
            }
            set {
                if ((Equals(this.PageSizeField, value) != true)) {
                    this.PageSizeField = value;
                    this.RaisePropertyChanged("PageSize");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SearchInMultipleContents {
            get {
                return this.SearchInMultipleContentsField;
            }
            set {
                if ((Equals(this.SearchInMultipleContentsField, value) != true)) {
                    this.SearchInMultipleContentsField = value;
                    this.RaisePropertyChanged("SearchInMultipleContents");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public workplace.searchboxmodule.NorneniaFTSearchService.SearcherType SearchType {
            get {
                return this.SearchTypeField;
            }
            set {
                if ((Equals(this.SearchTypeField, value) != true)) {
                    this.SearchTypeField = value;
                    this.RaisePropertyChanged("SearchType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SortFieldName {
            get {
                return this.SortFieldNameField;
            }
            set {
                if ((object.ReferenceEquals(this.SortFieldNameField, value) != true)) {
                    this.SortFieldNameField = value;
                    this.RaisePropertyChanged("SortFieldName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SortOrder {
            get {
                return this.SortOrderField;
            }
            set {
                if ((object.ReferenceEquals(this.SortOrderField, value) != true)) {
                    this.SortOrderField = value;
                    this.RaisePropertyChanged("SortOrder");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SummarySize {
            get {
                return this.SummarySizeField;
            }
            set {
                if ((Equals(this.SummarySizeField, value) != true)) {
                    this.SummarySizeField = value;
                    this.RaisePropertyChanged("SummarySize");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.Web.Api", Name="FtWcfError")]
    [System.SerializableAttribute()]
    public class FtWcfError : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorType {
            get {
                return this.ErrorTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorTypeField, value) != true)) {
                    this.ErrorTypeField = value;
                    this.RaisePropertyChanged("ErrorType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageField, value) != true)) {
                    this.MessageField = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchFulltextFS", WrapperNamespace="")]
    public class SearchFulltextFSRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string searchQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Collections.Generic.List<SearchBoxCommon.FTSearchFormControl> sfControls;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> contextorQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public int userId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public int pageIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=5)]
        public workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options;
        
        public SearchFulltextFSRequest() {
        }
        
        public SearchFulltextFSRequest(string searchQuery, System.Collections.Generic.List<SearchBoxCommon.FTSearchFormControl> sfControls, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> contextorQuery, int userId, int pageIndex, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options) {
            this.searchQuery = searchQuery;
            this.sfControls = sfControls;
            this.contextorQuery = contextorQuery;
            this.userId = userId;
            this.pageIndex = pageIndex;
            this.options = options;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchFulltextFSResponse", WrapperNamespace="")]
    public class SearchFulltextFSResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchFulltextFSResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError;
        
        public SearchFulltextFSResponse() {
        }
        
        public SearchFulltextFSResponse(workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchFulltextFSResult, workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError) {
            this.SearchFulltextFSResult = SearchFulltextFSResult;
            this.customError = customError;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchDocumentDifferentVersion", WrapperNamespace="")]
    public class SearchDocumentDifferentVersionRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string unqiueHashToExclude;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string versionIndependentHash;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public int userId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public int pageIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=5)]
        public System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery;
        
        public SearchDocumentDifferentVersionRequest() {
        }
        
        public SearchDocumentDifferentVersionRequest(string unqiueHashToExclude, string versionIndependentHash, int userId, int pageIndex, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery) {
            this.unqiueHashToExclude = unqiueHashToExclude;
            this.versionIndependentHash = versionIndependentHash;
            this.userId = userId;
            this.pageIndex = pageIndex;
            this.options = options;
            this.additionalQuery = additionalQuery;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchDocumentDifferentVersionResponse", WrapperNamespace="")]
    public class SearchDocumentDifferentVersionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchDocumentDifferentVersionResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError;
        
        public SearchDocumentDifferentVersionResponse() {
        }
        
        public SearchDocumentDifferentVersionResponse(workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchDocumentDifferentVersionResult, workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError) {
            this.SearchDocumentDifferentVersionResult = SearchDocumentDifferentVersionResult;
            this.customError = customError;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchDocumentSameVersion", WrapperNamespace="")]
    public class SearchDocumentSameVersionRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string unqiueHash;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string versionIndependentHash;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public int userId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public int pageIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=5)]
        public System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery;
        
        public SearchDocumentSameVersionRequest() {
        }
        
        public SearchDocumentSameVersionRequest(string unqiueHash, string versionIndependentHash, int userId, int pageIndex, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery) {
            this.unqiueHash = unqiueHash;
            this.versionIndependentHash = versionIndependentHash;
            this.userId = userId;
            this.pageIndex = pageIndex;
            this.options = options;
            this.additionalQuery = additionalQuery;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchDocumentSameVersionResponse", WrapperNamespace="")]
    public class SearchDocumentSameVersionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchDocumentSameVersionResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError;
        
        public SearchDocumentSameVersionResponse() {
        }
        
        public SearchDocumentSameVersionResponse(workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchDocumentSameVersionResult, workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError) {
            this.SearchDocumentSameVersionResult = SearchDocumentSameVersionResult;
            this.customError = customError;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchFulltext", WrapperNamespace="")]
    public class SearchFulltextRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string searchQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public int userId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public int pageIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options;
        
        public SearchFulltextRequest() {
        }
        
        public SearchFulltextRequest(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, int userId, int pageIndex, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options) {
            this.searchQuery = searchQuery;
            this.additionalQuery = additionalQuery;
            this.userId = userId;
            this.pageIndex = pageIndex;
            this.options = options;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchFulltextResponse", WrapperNamespace="")]
    public class SearchFulltextResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchFulltextResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError;
        
        public SearchFulltextResponse() {
        }
        
        public SearchFulltextResponse(workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchFulltextResult, workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError) {
            this.SearchFulltextResult = SearchFulltextResult;
            this.customError = customError;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchFulltextWithOntologyRefine", WrapperNamespace="")]
    public class SearchFulltextWithOntologyRefineRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string searchQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public int userId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public int pageIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options;
        
        public SearchFulltextWithOntologyRefineRequest() {
        }
        
        public SearchFulltextWithOntologyRefineRequest(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, int userId, int pageIndex, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options) {
            this.searchQuery = searchQuery;
            this.additionalQuery = additionalQuery;
            this.userId = userId;
            this.pageIndex = pageIndex;
            this.options = options;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchFulltextWithOntologyRefineResponse", WrapperNamespace="")]
    public class SearchFulltextWithOntologyRefineResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchFulltextWithOntologyRefineResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError;
        
        public SearchFulltextWithOntologyRefineResponse() {
        }
        
        public SearchFulltextWithOntologyRefineResponse(workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchFulltextWithOntologyRefineResult, workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError) {
            this.SearchFulltextWithOntologyRefineResult = SearchFulltextWithOntologyRefineResult;
            this.customError = customError;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchSimilarDocuments", WrapperNamespace="")]
    public class SearchSimilarDocumentsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public long internalId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string searchQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public int userId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public int pageIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options;
        
        public SearchSimilarDocumentsRequest() {
        }
        
        public SearchSimilarDocumentsRequest(long internalId, string searchQuery, int userId, int pageIndex, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options) {
            this.internalId = internalId;
            this.searchQuery = searchQuery;
            this.userId = userId;
            this.pageIndex = pageIndex;
            this.options = options;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="SearchSimilarDocumentsResponse", WrapperNamespace="")]
    public class SearchSimilarDocumentsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchSimilarDocumentsResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError;
        
        public SearchSimilarDocumentsResponse() {
        }
        
        public SearchSimilarDocumentsResponse(workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult SearchSimilarDocumentsResult, workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError customError) {
            this.SearchSimilarDocumentsResult = SearchSimilarDocumentsResult;
            this.customError = customError;
        }
    }
}
