// Name bindings of this project (C# global using aliases):
// - INorneniaWcfAccess names the security rule types of the repository services without importing
//   their namespace; they are the access-control types that NorneniaWCF hands out.
// - VersionCleanUpJob imports both Nornenia.Archive and Nornenia.Unify.Common.Search; the search
//   parameters it builds for the search engine are Nornenia.Unify.Common.Search.SearchParam.
global using SecurityRule = workplace.AccessControlCommon.SecurityRule;
global using SecurityRuleParam = workplace.AccessControlCommon.SecurityRuleParam;
global using SearchParam = Nornenia.Unify.Common.Search.SearchParam;
// - VersionCleanUpJob also names the search operators of those parameters (both namespaces have a
//   SearchOperator) and builds item URIs without importing Nornenia.API. The fulltext searcher's rows are
//   Nornenia.Unify.CommonItemURI.NameValue, the NameValue its own using names.
global using SearchOperator = Nornenia.Unify.Common.Search.SearchOperator;
global using ItemURI = Nornenia.API.ItemURI;
