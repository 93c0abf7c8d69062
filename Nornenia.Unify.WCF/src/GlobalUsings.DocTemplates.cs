// Request types of NorneniaWCF.DocTemplate_CreateOrGet (022, namespace Nornenia.WCF) under the names
// Nornenia.Unify.WCF.2.cs uses without importing Nornenia.WCF (helper s3tmpl).
global using DocTemplateCreateOrGetRequestFull = Nornenia.WCF.DocTemplateCreateOrGetRequestFull;
global using ProcessType = Nornenia.WCF.ProcessType;
