namespace workplace.searchboxmodule.NorneniaFTSearchService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name="NorneniaFtIdxType")]
    [System.FlagsAttribute()]
    public enum NorneniaFtIdxType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotSet = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        COMBINED = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MD = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BODY = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LEVEL = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NORNENIA_SYS_INFO = 100,
        
        // File-system and mail-system hits, as SearchManager (Nornenia.Unify.WCF) reads them.
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IDX_FILE_SYSTEM = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IDX_MAIL_SYSTEM = 32,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name="SearchOccurance")]
    public enum SearchOccurance {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Must = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Should = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MustNot = 3,
        
        // Upper-case names of the same values, used by SearchManager (Nornenia.Unify.WCF).
        MUST = Must,
        SHOULD = Should,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name="SearchOperator")]
    public enum SearchOperator {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Equal = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Like = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Greater = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GreaterOrEqual = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Less = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LessOrEqual = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        In = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Between = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GroupBegin = 100,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GroupEnd = 101,
        
        // Other names of the same operators, used by SearchManager (Nornenia.Unify.WCF).
        EQUAL = Equal,
        SearchOpStart = GroupBegin,
        SearchOpEnd = GroupEnd,
        OpenParanthesis = GroupBegin,
        CloseParanthesis = GroupEnd,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name="SearcherType")]
    public enum SearcherType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotSet = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Detail = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Combined = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BodyOnly = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MetaDataOnly = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Folder = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FolderAndCombined = 6,
        
        // Names used by SearchManager (Nornenia.Unify.WCF): the service knows no searcher of these
        // names, so they stand for the searchers that do the same work. AllWords (the plain search
        // over all words of an item) is the combined body and metadata searcher; Contextor (the
        // facet value count of ContextorSearch) is the service's default, as this module's
        // NorneniaFormDataAdapter sends it for ContextorSearch.
        AllWords = Combined,
        Contextor = NotSet,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="NorneniaFTSearchService.NorneniaFTSearch")]
    public interface NorneniaFTSearch {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/Test", ReplyAction="urn:NorneniaFTSearch/TestResponse")]
        void Test();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/Test", ReplyAction="urn:NorneniaFTSearch/TestResponse")]
        System.Threading.Tasks.Task TestAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetFTSettings", ReplyAction="urn:NorneniaFTSearch/GetFTSettingsResponse")]
        workplace.searchboxmodule.NorneniaFTSearchService.FulltextSettings GetFTSettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetFTSettings", ReplyAction="urn:NorneniaFTSearch/GetFTSettingsResponse")]
        System.Threading.Tasks.Task<workplace.searchboxmodule.NorneniaFTSearchService.FulltextSettings> GetFTSettingsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/DummyMethodForTypes", ReplyAction="urn:NorneniaFTSearch/DummyMethodForTypesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.FtDataType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearchParam))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearchOperator))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearchOccurance))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<decimal>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<double>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<string>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.ContextorValue>>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<float>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFtIdxType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(global::SearchBoxCommon.FTSearchFormControl))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<global::SearchBoxCommon.FTSearchFormControl>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(global::SearchBoxCommon.SfControlSearchRange))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Nornenia.DB.DBAccess.FieldType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Nornenia.Archive.SearchOperator))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.ContextorValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.ContextorValue>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.FulltextSettings))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<ulong>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearcherType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextor>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextorResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<System.DateTime>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextor))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextorField))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.FTProperty))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<int>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<short>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<long>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<uint>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<ushort>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextorField>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextorResult>))]
        void DummyMethodForTypes(Nornenia.Archive.SearchOperator op, Nornenia.Archive.SearchParam param);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/DummyMethodForTypes", ReplyAction="urn:NorneniaFTSearch/DummyMethodForTypesResponse")]
        System.Threading.Tasks.Task DummyMethodForTypesAsync(Nornenia.Archive.SearchOperator op, Nornenia.Archive.SearchParam param);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchAsYouType", ReplyAction="urn:NorneniaFTSearch/SearchAsYouTypeResponse")]
        System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion> SearchAsYouType(string prefixText, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchAsYouType", ReplyAction="urn:NorneniaFTSearch/SearchAsYouTypeResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion>> SearchAsYouTypeAsync(string prefixText, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchAsYouTypeInFields", ReplyAction="urn:NorneniaFTSearch/SearchAsYouTypeInFieldsResponse")]
        System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion> SearchAsYouTypeInFields(string prefixText, System.Collections.Generic.List<string> fields, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchAsYouTypeInFields", ReplyAction="urn:NorneniaFTSearch/SearchAsYouTypeInFieldsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion>> SearchAsYouTypeInFieldsAsync(string prefixText, System.Collections.Generic.List<string> fields, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchFulltextFS", ReplyAction="urn:NorneniaFTSearch/SearchFulltextFSResponse")]
        workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextFSResponse SearchFulltextFS(workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextFSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchFulltextFS", ReplyAction="urn:NorneniaFTSearch/SearchFulltextFSResponse")]
        System.Threading.Tasks.Task<workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextFSResponse> SearchFulltextFSAsync(workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextFSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchDocumentDifferentVersion", ReplyAction="urn:NorneniaFTSearch/SearchDocumentDifferentVersionResponse")]
        workplace.searchboxmodule.NorneniaFTSearchService.SearchDocumentDifferentVersionResponse SearchDocumentDifferentVersion(workplace.searchboxmodule.NorneniaFTSearchService.SearchDocumentDifferentVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchDocumentDifferentVersion", ReplyAction="urn:NorneniaFTSearch/SearchDocumentDifferentVersionResponse")]
        System.Threading.Tasks.Task<workplace.searchboxmodule.NorneniaFTSearchService.SearchDocumentDifferentVersionResponse> SearchDocumentDifferentVersionAsync(workplace.searchboxmodule.NorneniaFTSearchService.SearchDocumentDifferentVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchDocumentSameVersion", ReplyAction="urn:NorneniaFTSearch/SearchDocumentSameVersionResponse")]
        workplace.searchboxmodule.NorneniaFTSearchService.SearchDocumentSameVersionResponse SearchDocumentSameVersion(workplace.searchboxmodule.NorneniaFTSearchService.SearchDocumentSameVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchDocumentSameVersion", ReplyAction="urn:NorneniaFTSearch/SearchDocumentSameVersionResponse")]
        System.Threading.Tasks.Task<workplace.searchboxmodule.NorneniaFTSearchService.SearchDocumentSameVersionResponse> SearchDocumentSameVersionAsync(workplace.searchboxmodule.NorneniaFTSearchService.SearchDocumentSameVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchFulltext", ReplyAction="urn:NorneniaFTSearch/SearchFulltextResponse")]
        workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextResponse SearchFulltext(workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchFulltext", ReplyAction="urn:NorneniaFTSearch/SearchFulltextResponse")]
        System.Threading.Tasks.Task<workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextResponse> SearchFulltextAsync(workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchFulltextWithOntologyRefine", ReplyAction="urn:NorneniaFTSearch/SearchFulltextWithOntologyRefineResponse")]
        workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextWithOntologyRefineResponse SearchFulltextWithOntologyRefine(workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextWithOntologyRefineRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchFulltextWithOntologyRefine", ReplyAction="urn:NorneniaFTSearch/SearchFulltextWithOntologyRefineResponse")]
        System.Threading.Tasks.Task<workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextWithOntologyRefineResponse> SearchFulltextWithOntologyRefineAsync(workplace.searchboxmodule.NorneniaFTSearchService.SearchFulltextWithOntologyRefineRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/DidYouMeanSearch", ReplyAction="urn:NorneniaFTSearch/DidYouMeanSearchResponse")]
        System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion> DidYouMeanSearch(string searchQuery, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/DidYouMeanSearch", ReplyAction="urn:NorneniaFTSearch/DidYouMeanSearchResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion>> DidYouMeanSearchAsync(string searchQuery, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/OntologySearch", ReplyAction="urn:NorneniaFTSearch/OntologySearchResponse")]
        System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion> OntologySearch(System.Collections.Generic.List<string> searchQuerys, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/OntologySearch", ReplyAction="urn:NorneniaFTSearch/OntologySearchResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchSuggestion>> OntologySearchAsync(System.Collections.Generic.List<string> searchQuerys, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/ContextorSearchAnySingle", ReplyAction="urn:NorneniaFTSearch/ContextorSearchAnySingleResponse")]
        System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.ContextorValue> ContextorSearchAnySingle(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, string propertyName, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options, int maxResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/ContextorSearchAnySingle", ReplyAction="urn:NorneniaFTSearch/ContextorSearchAnySingleResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.ContextorValue>> ContextorSearchAnySingleAsync(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, string propertyName, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options, int maxResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/ContextorSearchAny", ReplyAction="urn:NorneniaFTSearch/ContextorSearchAnyResponse")]
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.ContextorValue>> ContextorSearchAny(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, System.Collections.Generic.List<string> propertyNames, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options, int maxResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/ContextorSearchAny", ReplyAction="urn:NorneniaFTSearch/ContextorSearchAnyResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.ContextorValue>>> ContextorSearchAnyAsync(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, System.Collections.Generic.List<string> propertyNames, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options, int maxResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/ContextorSearch", ReplyAction="urn:NorneniaFTSearch/ContextorSearchResponse")]
        System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextorResult> ContextorSearch(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, System.Collections.Generic.List<string> propertyNames, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options, bool limitResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/ContextorSearch", ReplyAction="urn:NorneniaFTSearch/ContextorSearchResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextorResult>> ContextorSearchAsync(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, System.Collections.Generic.List<string> propertyNames, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options, bool limitResults);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchSimilarDocuments", ReplyAction="urn:NorneniaFTSearch/SearchSimilarDocumentsResponse")]
        workplace.searchboxmodule.NorneniaFTSearchService.SearchSimilarDocumentsResponse SearchSimilarDocuments(workplace.searchboxmodule.NorneniaFTSearchService.SearchSimilarDocumentsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/SearchSimilarDocuments", ReplyAction="urn:NorneniaFTSearch/SearchSimilarDocumentsResponse")]
        System.Threading.Tasks.Task<workplace.searchboxmodule.NorneniaFTSearchService.SearchSimilarDocumentsResponse> SearchSimilarDocumentsAsync(workplace.searchboxmodule.NorneniaFTSearchService.SearchSimilarDocumentsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetContentHitsOfDocument", ReplyAction="urn:NorneniaFTSearch/GetContentHitsOfDocumentResponse")]
        System.Collections.Generic.List<string> GetContentHitsOfDocument(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, string eid, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetContentHitsOfDocument", ReplyAction="urn:NorneniaFTSearch/GetContentHitsOfDocumentResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetContentHitsOfDocumentAsync(string searchQuery, System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> additionalQuery, string eid, int userId, workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchSearchOptions options);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetSearchAsYouTypeCount", ReplyAction="urn:NorneniaFTSearch/GetSearchAsYouTypeCountResponse")]
        int GetSearchAsYouTypeCount();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetSearchAsYouTypeCount", ReplyAction="urn:NorneniaFTSearch/GetSearchAsYouTypeCountResponse")]
        System.Threading.Tasks.Task<int> GetSearchAsYouTypeCountAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/CreateFTSession", ReplyAction="urn:NorneniaFTSearch/CreateFTSessionResponse")]
        void CreateFTSession(int userId, int hierarchyId);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/CreateFTSession", ReplyAction="urn:NorneniaFTSearch/CreateFTSessionResponse")]
        System.Threading.Tasks.Task CreateFTSessionAsync(int userId, int hierarchyId);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/UpdateFTSession", ReplyAction="urn:NorneniaFTSearch/UpdateFTSessionResponse")]
        void UpdateFTSession(int userId, bool includeDeleted);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/UpdateFTSession", ReplyAction="urn:NorneniaFTSearch/UpdateFTSessionResponse")]
        System.Threading.Tasks.Task UpdateFTSessionAsync(int userId, bool includeDeleted);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/CloseSession", ReplyAction="urn:NorneniaFTSearch/CloseSessionResponse")]
        void CloseSession(int userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/CloseSession", ReplyAction="urn:NorneniaFTSearch/CloseSessionResponse")]
        System.Threading.Tasks.Task CloseSessionAsync(int userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetIndexedFields", ReplyAction="urn:NorneniaFTSearch/GetIndexedFieldsResponse")]
        System.Collections.Generic.List<string> GetIndexedFields();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetIndexedFields", ReplyAction="urn:NorneniaFTSearch/GetIndexedFieldsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetIndexedFieldsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetNotTokenizedFields", ReplyAction="urn:NorneniaFTSearch/GetNotTokenizedFieldsResponse")]
        System.Collections.Generic.List<string> GetNotTokenizedFields(System.Collections.Generic.List<string> prefixes);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetNotTokenizedFields", ReplyAction="urn:NorneniaFTSearch/GetNotTokenizedFieldsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetNotTokenizedFieldsAsync(System.Collections.Generic.List<string> prefixes);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetTokenizedFields", ReplyAction="urn:NorneniaFTSearch/GetTokenizedFieldsResponse")]
        System.Collections.Generic.List<string> GetTokenizedFields(System.Collections.Generic.List<string> prefixes);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetTokenizedFields", ReplyAction="urn:NorneniaFTSearch/GetTokenizedFieldsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetTokenizedFieldsAsync(System.Collections.Generic.List<string> prefixes);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetContextors", ReplyAction="urn:NorneniaFTSearch/GetContextorsResponse")]
        System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextorField> GetContextors();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:NorneniaFTSearch/GetContextors", ReplyAction="urn:NorneniaFTSearch/GetContextorsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<workplace.searchboxmodule.NorneniaFTSearchService.SearcherContextorField>> GetContextorsAsync();
    }
}
