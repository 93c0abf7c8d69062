// Name bindings for part 013 (C# global using aliases; no first-commit line changes):
// - INorneniaWcfAccess names the security rule types of the repository services without importing
//   their namespace; they are the access-control types that 022 (NorneniaWCF) hands out.
// - VersionCleanUpJob imports both Nornenia.Archive and Nornenia.Unify.Common.Search; the search
//   parameters it builds for the search engine are Nornenia.Unify.Common.Search.SearchParam.
global using SecurityRule = workplace.AccessControlCommon.SecurityRule;
global using SecurityRuleParam = workplace.AccessControlCommon.SecurityRuleParam;
global using SearchParam = Nornenia.Unify.Common.Search.SearchParam;
