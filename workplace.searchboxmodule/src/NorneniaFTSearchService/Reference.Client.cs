namespace workplace.searchboxmodule.NorneniaFTSearchService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class NorneniaFTSearchClient : System.ServiceModel.ClientBase<NorneniaFTSearchService.NorneniaFTSearch>, NorneniaFTSearchService.NorneniaFTSearch {
        
        public NorneniaFTSearchClient() {
        }
        
        public NorneniaFTSearchClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NorneniaFTSearchClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NorneniaFTSearchClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NorneniaFTSearchClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void Test() {
            base.Channel.Test();
        }
        
        public System.Threading.Tasks.Task TestAsync() {
            return base.Channel.TestAsync();
        }
        
        public FulltextSettings GetFTSettings() {
            return base.Channel.GetFTSettings();
        }
        
        public System.Threading.Tasks.Task<FulltextSettings> GetFTSettingsAsync() {
            return base.Channel.GetFTSettingsAsync();
        }
        
        public void DummyMethodForTypes(Nornenia.Archive.SearchOperator op, Nornenia.Archive.SearchParam param) {
            base.Channel.DummyMethodForTypes(op, param);
        }
        
        public System.Threading.Tasks.Task DummyMethodForTypesAsync(Nornenia.Archive.SearchOperator op, Nornenia.Archive.SearchParam param) {
            return base.Channel.DummyMethodForTypesAsync(op, param);
        }
        
        public System.Collections.Generic.List<SearcherSearchSuggestion> SearchAsYouType(string prefixText, System.Collections.Generic.List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.SearchAsYouType(prefixText, additionalQuery, userId, options);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<SearcherSearchSuggestion>> SearchAsYouTypeAsync(string prefixText, System.Collections.Generic.List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.SearchAsYouTypeAsync(prefixText, additionalQuery, userId, options);
        }
        
        public System.Collections.Generic.List<SearcherSearchSuggestion> SearchAsYouTypeInFields(string prefixText, System.Collections.Generic.List<string> fields, System.Collections.Generic.List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.SearchAsYouTypeInFields(prefixText, fields, additionalQuery, userId, options);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<SearcherSearchSuggestion>> SearchAsYouTypeInFieldsAsync(string prefixText, System.Collections.Generic.List<string> fields, System.Collections.Generic.List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.SearchAsYouTypeInFieldsAsync(prefixText, fields, additionalQuery, userId, options);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchFulltextFSResponse NorneniaFTSearchService.NorneniaFTSearch.SearchFulltextFS(SearchFulltextFSRequest request) {
            return base.Channel.SearchFulltextFS(request);
        }
        
        public SearcherSearchResult SearchFulltextFS(string searchQuery, System.Collections.Generic.List<SearchBoxCommon.FTSearchFormControl> sfControls, System.Collections.Generic.List<SearchParam> contextorQuery, int userId, int pageIndex, NorneniaFTSearchSearchOptions options, out FtWcfError customError) {
            SearchFulltextFSRequest inValue = new SearchFulltextFSRequest();
            inValue.searchQuery = searchQuery;
            inValue.sfControls = sfControls;
            inValue.contextorQuery = contextorQuery;
            inValue.userId = userId;
            inValue.pageIndex = pageIndex;
            inValue.options = options;
            SearchFulltextFSResponse retVal = ((NorneniaFTSearchService.NorneniaFTSearch)(this)).SearchFulltextFS(inValue);
            customError = retVal.customError;
            return retVal.SearchFulltextFSResult;
        }
        
        public System.Threading.Tasks.Task<SearchFulltextFSResponse> SearchFulltextFSAsync(SearchFulltextFSRequest request) {
            return base.Channel.SearchFulltextFSAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchDocumentDifferentVersionResponse NorneniaFTSearchService.NorneniaFTSearch.SearchDocumentDifferentVersion(SearchDocumentDifferentVersionRequest request) {
            return base.Channel.SearchDocumentDifferentVersion(request);
        }
        
        public SearcherSearchResult SearchDocumentDifferentVersion(string unqiueHashToExclude, string versionIndependentHash, int userId, int pageIndex, NorneniaFTSearchSearchOptions options, System.Collections.Generic.List<SearchParam> additionalQuery, out FtWcfError customError) {
            SearchDocumentDifferentVersionRequest inValue = new SearchDocumentDifferentVersionRequest();
            inValue.unqiueHashToExclude = unqiueHashToExclude;
            inValue.versionIndependentHash = versionIndependentHash;
            inValue.userId = userId;
            inValue.pageIndex = pageIndex;
            inValue.options = options;
            inValue.additionalQuery = additionalQuery;
            SearchDocumentDifferentVersionResponse retVal = ((NorneniaFTSearchService.NorneniaFTSearch)(this)).SearchDocumentDifferentVersion(inValue);
            customError = retVal.customError;
            return retVal.SearchDocumentDifferentVersionResult;
        }
        
        public System.Threading.Tasks.Task<SearchDocumentDifferentVersionResponse> SearchDocumentDifferentVersionAsync(SearchDocumentDifferentVersionRequest request) {
            return base.Channel.SearchDocumentDifferentVersionAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchDocumentSameVersionResponse NorneniaFTSearchService.NorneniaFTSearch.SearchDocumentSameVersion(SearchDocumentSameVersionRequest request) {
            return base.Channel.SearchDocumentSameVersion(request);
        }
        
        public SearcherSearchResult SearchDocumentSameVersion(string unqiueHash, string versionIndependentHash, int userId, int pageIndex, NorneniaFTSearchSearchOptions options, System.Collections.Generic.List<SearchParam> additionalQuery, out FtWcfError customError) {
            SearchDocumentSameVersionRequest inValue = new SearchDocumentSameVersionRequest();
            inValue.unqiueHash = unqiueHash;
            inValue.versionIndependentHash = versionIndependentHash;
            inValue.userId = userId;
            inValue.pageIndex = pageIndex;
            inValue.options = options;
            inValue.additionalQuery = additionalQuery;
            SearchDocumentSameVersionResponse retVal = ((NorneniaFTSearchService.NorneniaFTSearch)(this)).SearchDocumentSameVersion(inValue);
            customError = retVal.customError;
            return retVal.SearchDocumentSameVersionResult;
        }
        
        public System.Threading.Tasks.Task<SearchDocumentSameVersionResponse> SearchDocumentSameVersionAsync(SearchDocumentSameVersionRequest request) {
            return base.Channel.SearchDocumentSameVersionAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchFulltextResponse NorneniaFTSearchService.NorneniaFTSearch.SearchFulltext(SearchFulltextRequest request) {
            return base.Channel.SearchFulltext(request);
        }
        
        public SearcherSearchResult SearchFulltext(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, int userId, int pageIndex, NorneniaFTSearchSearchOptions options, out FtWcfError customError) {
            SearchFulltextRequest inValue = new SearchFulltextRequest();
            inValue.searchQuery = searchQuery;
            inValue.additionalQuery = additionalQuery;
            inValue.userId = userId;
            inValue.pageIndex = pageIndex;
            inValue.options = options;
            SearchFulltextResponse retVal = ((NorneniaFTSearchService.NorneniaFTSearch)(this)).SearchFulltext(inValue);
            customError = retVal.customError;
            return retVal.SearchFulltextResult;
        }
        
        public System.Threading.Tasks.Task<SearchFulltextResponse> SearchFulltextAsync(SearchFulltextRequest request) {
            return base.Channel.SearchFulltextAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchFulltextWithOntologyRefineResponse NorneniaFTSearchService.NorneniaFTSearch.SearchFulltextWithOntologyRefine(SearchFulltextWithOntologyRefineRequest request) {
            return base.Channel.SearchFulltextWithOntologyRefine(request);
        }
        
        public SearcherSearchResult SearchFulltextWithOntologyRefine(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, int userId, int pageIndex, NorneniaFTSearchSearchOptions options, out FtWcfError customError) {
            SearchFulltextWithOntologyRefineRequest inValue = new SearchFulltextWithOntologyRefineRequest();
            inValue.searchQuery = searchQuery;
            inValue.additionalQuery = additionalQuery;
            inValue.userId = userId;
            inValue.pageIndex = pageIndex;
            inValue.options = options;
            SearchFulltextWithOntologyRefineResponse retVal = ((NorneniaFTSearchService.NorneniaFTSearch)(this)).SearchFulltextWithOntologyRefine(inValue);
            customError = retVal.customError;
            return retVal.SearchFulltextWithOntologyRefineResult;
        }
        
        public System.Threading.Tasks.Task<SearchFulltextWithOntologyRefineResponse> SearchFulltextWithOntologyRefineAsync(SearchFulltextWithOntologyRefineRequest request) {
            return base.Channel.SearchFulltextWithOntologyRefineAsync(request);
        }
        
        public System.Collections.Generic.List<SearcherSearchSuggestion> DidYouMeanSearch(string searchQuery, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.DidYouMeanSearch(searchQuery, userId, options);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<SearcherSearchSuggestion>> DidYouMeanSearchAsync(string searchQuery, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.DidYouMeanSearchAsync(searchQuery, userId, options);
        }
        
        public System.Collections.Generic.List<SearcherSearchSuggestion> OntologySearch(System.Collections.Generic.List<string> searchQuerys, System.Collections.Generic.List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.OntologySearch(searchQuerys, additionalQuery, userId, options);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<SearcherSearchSuggestion>> OntologySearchAsync(System.Collections.Generic.List<string> searchQuerys, System.Collections.Generic.List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.OntologySearchAsync(searchQuerys, additionalQuery, userId, options);
        }
        
        public System.Collections.Generic.List<ContextorValue> ContextorSearchAnySingle(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, string propertyName, int userId, NorneniaFTSearchSearchOptions options, int maxResults) {
            return base.Channel.ContextorSearchAnySingle(searchQuery, additionalQuery, propertyName, userId, options, maxResults);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<ContextorValue>> ContextorSearchAnySingleAsync(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, string propertyName, int userId, NorneniaFTSearchSearchOptions options, int maxResults) {
            return base.Channel.ContextorSearchAnySingleAsync(searchQuery, additionalQuery, propertyName, userId, options, maxResults);
        }
        
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ContextorValue>> ContextorSearchAny(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, System.Collections.Generic.List<string> propertyNames, int userId, NorneniaFTSearchSearchOptions options, int maxResults) {
            return base.Channel.ContextorSearchAny(searchQuery, additionalQuery, propertyNames, userId, options, maxResults);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ContextorValue>>> ContextorSearchAnyAsync(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, System.Collections.Generic.List<string> propertyNames, int userId, NorneniaFTSearchSearchOptions options, int maxResults) {
            return base.Channel.ContextorSearchAnyAsync(searchQuery, additionalQuery, propertyNames, userId, options, maxResults);
        }
        
        public System.Collections.Generic.List<SearcherContextorResult> ContextorSearch(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, System.Collections.Generic.List<string> propertyNames, int userId, NorneniaFTSearchSearchOptions options, bool limitResults) {
            return base.Channel.ContextorSearch(searchQuery, additionalQuery, propertyNames, userId, options, limitResults);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<SearcherContextorResult>> ContextorSearchAsync(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, System.Collections.Generic.List<string> propertyNames, int userId, NorneniaFTSearchSearchOptions options, bool limitResults) {
            return base.Channel.ContextorSearchAsync(searchQuery, additionalQuery, propertyNames, userId, options, limitResults);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchSimilarDocumentsResponse NorneniaFTSearchService.NorneniaFTSearch.SearchSimilarDocuments(SearchSimilarDocumentsRequest request) {
            return base.Channel.SearchSimilarDocuments(request);
        }
        
        public SearcherSearchResult SearchSimilarDocuments(long internalId, string searchQuery, int userId, int pageIndex, NorneniaFTSearchSearchOptions options, out FtWcfError customError) {
            SearchSimilarDocumentsRequest inValue = new SearchSimilarDocumentsRequest();
            inValue.internalId = internalId;
            inValue.searchQuery = searchQuery;
            inValue.userId = userId;
            inValue.pageIndex = pageIndex;
            inValue.options = options;
            SearchSimilarDocumentsResponse retVal = ((NorneniaFTSearchService.NorneniaFTSearch)(this)).SearchSimilarDocuments(inValue);
            customError = retVal.customError;
            return retVal.SearchSimilarDocumentsResult;
        }
        
        public System.Threading.Tasks.Task<SearchSimilarDocumentsResponse> SearchSimilarDocumentsAsync(SearchSimilarDocumentsRequest request) {
            return base.Channel.SearchSimilarDocumentsAsync(request);
        }
        
        public System.Collections.Generic.List<string> GetContentHitsOfDocument(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, string eid, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.GetContentHitsOfDocument(searchQuery, additionalQuery, eid, userId, options);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetContentHitsOfDocumentAsync(string searchQuery, System.Collections.Generic.List<SearchParam> additionalQuery, string eid, int userId, NorneniaFTSearchSearchOptions options) {
            return base.Channel.GetContentHitsOfDocumentAsync(searchQuery, additionalQuery, eid, userId, options);
        }
        
        public int GetSearchAsYouTypeCount() {
            return base.Channel.GetSearchAsYouTypeCount();
        }
        
        public System.Threading.Tasks.Task<int> GetSearchAsYouTypeCountAsync() {
            return base.Channel.GetSearchAsYouTypeCountAsync();
        }
        
        public void CreateFTSession(int userId, int hierarchyId) {
            base.Channel.CreateFTSession(userId, hierarchyId);
        }
        
        public System.Threading.Tasks.Task CreateFTSessionAsync(int userId, int hierarchyId) {
            return base.Channel.CreateFTSessionAsync(userId, hierarchyId);
        }
        
        public void UpdateFTSession(int userId, bool includeDeleted) {
            base.Channel.UpdateFTSession(userId, includeDeleted);
        }
        
        public System.Threading.Tasks.Task UpdateFTSessionAsync(int userId, bool includeDeleted) {
            return base.Channel.UpdateFTSessionAsync(userId, includeDeleted);
        }
        
        public void CloseSession(int userId) {
            base.Channel.CloseSession(userId);
        }
        
        public System.Threading.Tasks.Task CloseSessionAsync(int userId) {
            return base.Channel.CloseSessionAsync(userId);
        }
        
        public System.Collections.Generic.List<string> GetIndexedFields() {
            return base.Channel.GetIndexedFields();
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetIndexedFieldsAsync() {
            return base.Channel.GetIndexedFieldsAsync();
        }
        
        public System.Collections.Generic.List<string> GetNotTokenizedFields(System.Collections.Generic.List<string> prefixes) {
            return base.Channel.GetNotTokenizedFields(prefixes);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetNotTokenizedFieldsAsync(System.Collections.Generic.List<string> prefixes) {
            return base.Channel.GetNotTokenizedFieldsAsync(prefixes);
        }
        
        public System.Collections.Generic.List<string> GetTokenizedFields(System.Collections.Generic.List<string> prefixes) {
            return base.Channel.GetTokenizedFields(prefixes);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetTokenizedFieldsAsync(System.Collections.Generic.List<string> prefixes) {
            return base.Channel.GetTokenizedFieldsAsync(prefixes);
        }
        
        public System.Collections.Generic.List<SearcherContextorField> GetContextors() {
            return base.Channel.GetContextors();
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<SearcherContextorField>> GetContextorsAsync() {
            return base.Channel.GetContextorsAsync();
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FtDataType", Namespace="http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API")]    
    public enum FtDataType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Boolean = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        String = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Int64 = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DateTime = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Double = 8,
    }
}
