// Stand-in for the outside fulltext search service NorneniaFTSearch: its service contract and data
// contracts, with the names, namespaces and SOAP actions that the client of the search box module
// (workplace.searchboxmodule/src/NorneniaFTSearchService) uses, so that client and stand-in exchange
// the same messages. Only the operations that the search-box jobs call are offered (GetFullTextSuggestion,
// GetFullTextDYM, GetFullTextContextor, GetFullTextOntology of NorneniaFormDataAdapter) plus Test and
// GetFTSettings; other operations are answered with an ActionNotSupported fault.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace NorneniaFTSearch.Stub
{
    [ServiceContract(Namespace = "", Name = "NorneniaFTSearch")]
    public interface INorneniaFTSearch
    {
        [OperationContract(Action = "urn:NorneniaFTSearch/Test", ReplyAction = "urn:NorneniaFTSearch/TestResponse")]
        void Test();

        [OperationContract(Action = "urn:NorneniaFTSearch/GetFTSettings", ReplyAction = "urn:NorneniaFTSearch/GetFTSettingsResponse")]
        FulltextSettings GetFTSettings();

        [OperationContract(Action = "urn:NorneniaFTSearch/SearchAsYouType", ReplyAction = "urn:NorneniaFTSearch/SearchAsYouTypeResponse")]
        List<SearcherSearchSuggestion> SearchAsYouType(string prefixText, List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options);

        [OperationContract(Action = "urn:NorneniaFTSearch/DidYouMeanSearch", ReplyAction = "urn:NorneniaFTSearch/DidYouMeanSearchResponse")]
        List<SearcherSearchSuggestion> DidYouMeanSearch(string searchQuery, int userId, NorneniaFTSearchSearchOptions options);

        [OperationContract(Action = "urn:NorneniaFTSearch/OntologySearch", ReplyAction = "urn:NorneniaFTSearch/OntologySearchResponse")]
        List<SearcherSearchSuggestion> OntologySearch(List<string> searchQuerys, List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options);

        [OperationContract(Action = "urn:NorneniaFTSearch/ContextorSearch", ReplyAction = "urn:NorneniaFTSearch/ContextorSearchResponse")]
        List<SearcherContextorResult> ContextorSearch(string searchQuery, List<SearchParam> additionalQuery, List<string> propertyNames, int userId, NorneniaFTSearchSearchOptions options, bool limitResults);
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.Web.Api", Name = "FulltextSettings")]
    public class FulltextSettings
    {
        [DataMember] public bool UseDidYouMean { get; set; }
        [DataMember] public bool UseOntology { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.Web.Api", Name = "NorneniaFTSearch.SearchOptions")]
    public class NorneniaFTSearchSearchOptions : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember] public int HierarchyId { get; set; }
        [DataMember] public bool IncludeDeleted { get; set; }
        [DataMember] public int PageSize { get; set; }
        [DataMember] public bool SearchInMultipleContents { get; set; }
        [DataMember] public SearcherType SearchType { get; set; }
        [DataMember] public string SortFieldName { get; set; }
        [DataMember] public string SortOrder { get; set; }
        [DataMember] public int SummarySize { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name = "SearchParam")]
    [KnownType(typeof(List<string>))]
    [KnownType(typeof(List<int>))]
    [KnownType(typeof(List<long>))]
    [KnownType(typeof(List<double>))]
    [KnownType(typeof(List<DateTime>))]
    public class SearchParam : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public SearchOccurance Occurance { get; set; }
        [DataMember] public SearchOperator SearchOp { get; set; }
        [DataMember] public object Values { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name = "SearchOccurance")]
    public enum SearchOccurance
    {
        [EnumMember] Must = 1,
        [EnumMember] Should = 2,
        [EnumMember] MustNot = 3,
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name = "SearchOperator")]
    public enum SearchOperator
    {
        [EnumMember] Equal = 1,
        [EnumMember] Like = 2,
        [EnumMember] Greater = 3,
        [EnumMember] GreaterOrEqual = 4,
        [EnumMember] Less = 5,
        [EnumMember] LessOrEqual = 6,
        [EnumMember] In = 7,
        [EnumMember] Between = 8,
        [EnumMember] GroupBegin = 100,
        [EnumMember] GroupEnd = 101,
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "SearcherType")]
    public enum SearcherType
    {
        [EnumMember] NotSet = 0,
        [EnumMember] Detail = 1,
        [EnumMember] Combined = 2,
        [EnumMember] BodyOnly = 3,
        [EnumMember] MetaDataOnly = 4,
        [EnumMember] Folder = 5,
        [EnumMember] FolderAndCombined = 6,
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch.API", Name = "FtDataType")]
    public enum FtDataType
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Boolean = 3,
        [EnumMember] DateTime = 6,
        [EnumMember] Double = 8,
        [EnumMember] Int64 = 12,
        [EnumMember] String = 16,
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "Searcher.SearchSuggestion")]
    public class SearcherSearchSuggestion
    {
        [DataMember] public string Text { get; set; }
        [DataMember] public int Count { get; set; }
        [DataMember] public double Score { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "FTProperty")]
    public class FTProperty
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public object Value { get; set; }
        [DataMember] public string AsString { get; set; }
        [DataMember] public FtDataType DataType { get; set; }
        [DataMember] public bool Tokenize { get; set; }
        [DataMember] public bool ExcludeGlobalSearch { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "Searcher.Contextor")]
    public class SearcherContextor
    {
        [DataMember] public int Count { get; set; }
        [DataMember] public FTProperty Property { get; set; }
        [DataMember] public string PropertyStringValue { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.FTSearch", Name = "Searcher.ContextorResult")]
    public class SearcherContextorResult
    {
        [DataMember] public string ContextorName { get; set; }
        [DataMember] public List<SearcherContextor> Result { get; set; }
    }
}
