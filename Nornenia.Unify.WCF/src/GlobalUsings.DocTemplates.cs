// Request types of NorneniaWCF.DocTemplate_CreateOrGet (namespace Nornenia.WCF) under the names
// UnifyWcf.DocTemplate_CreateOrGet uses without importing Nornenia.WCF.
global using DocTemplateCreateOrGetRequestFull = Nornenia.WCF.DocTemplateCreateOrGetRequestFull;
global using ProcessType = Nornenia.WCF.ProcessType;
