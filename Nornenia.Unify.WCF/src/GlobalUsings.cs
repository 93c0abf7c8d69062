// Names that UnifyWcf uses for types under another name.
// DocDesc: the description of an archive document as INorneniaArchive.RetrieveDesc returns it (GetDocuments).
global using DocDesc = Nornenia.Archive.IDocumentDescription;
// cyroRel*: the inPoint exception, fault and status types under their other product name (ItemStatus_Update;
// inPoint and inPoint.Core.API have cyroRel.* namespaces for inPoint.* too).
global using cyroRelException = Nornenia.Unify.Common.inPointException;
global using cyroRelFault = Nornenia.Unify.Common.inPointFault;
global using cyroRelStatus = Nornenia.Unify.Common.inPointStatus;
// NorneniaItemType: the kind of a search hit (SearchResultItem.ItemType).
global using NorneniaItemType = Nornenia.Unify.Common.Search.ItemType;
// ElementIdWithType: the element id/type pair of ElementManager (UnifyWcf's reminder operations name it without its class).
global using ElementIdWithType = Nornenia.Unify.WCF.ElementManager.ElementIdWithType;
// PathHelper: the name helpers of Nornenia.Utils.
global using PathHelper = Nornenia.Utils.PathHelper;
// Types UnifyWcf names without importing their namespace.
global using TenantConfig = workplace.server.usermodule.TenantConfig;
global using FolderResult = Nornenia.API.Result.FolderResult;
global using ItemRow = Nornenia.API.Result.ItemRow;
global using ShareLinkPermissionDataRow = Nornenia.Unify.WCF.DataAccess.ShareLinkPermissionDataRow;
global using EID = Nornenia.Archive.EID;
// IndexAction(Data): the fulltext request kinds of inPoint.Fulltext.API (UnifyWcf.UpdateFulltextIndex, ElementFormatManager); the only types of these names.
global using IndexAction = inPoint.Fulltext.API.IndexAction;
global using IndexActionData = inPoint.Fulltext.API.IndexActionData;
