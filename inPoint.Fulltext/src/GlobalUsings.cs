// Name bindings of this project (C# global using aliases):
// - ItemURI lives in Nornenia.API; some files of this project name it with only the
//   Nornenia.Unify.CommonItemURI using.
// - NameValue: the index items hold Nornenia.API.NameValue (see IndexItem); the files that import
//   both Nornenia.API and Nornenia.Unify.CommonItemURI (the IndexerWorker files) say so with a file alias.
//   Searcher imports only Nornenia.Unify.CommonItemURI, so its free-text rows are that NameValue, as
//   UnifyWcf reads them (SearchFreeText, GetNameValue).
// - FieldType: the only use in this project is NEST's sort type (FieldSort.UnmappedType).
// - DbAccess: the code's spelling of the static database helper class Nornenia.DB.DBAccess.
global using ItemURI = Nornenia.API.ItemURI;
global using FieldType = Nest.FieldType;
global using DbAccess = Nornenia.DB.DBAccess;
// - IndexAction, SearchParam, SearchOperator, SourceFilter: NEST, Nornenia.Archive and
//   System.Diagnostics hold types of the same names; this project means its own fulltext action, the
//   Unify search parameters and NEST's source filter.
// - NorneniaStopWatch: the timing class Nornenia.NorneniaStopWatch, whose nested SwLog the files
//   reach through "using static Nornenia.NorneniaStopWatch;".
// - PathHelper: Nornenia.Utils.PathHelper (NEST holds an internal class of that name).
global using IndexAction = inPoint.Fulltext.API.IndexAction;
global using SearchParam = Nornenia.Unify.Common.Search.SearchParam;
global using SearchOperator = Nornenia.Unify.Common.Search.SearchOperator;
global using SourceFilter = Nest.SourceFilter;
global using NorneniaStopWatch = Nornenia.NorneniaStopWatch;
global using PathHelper = Nornenia.Utils.PathHelper;
