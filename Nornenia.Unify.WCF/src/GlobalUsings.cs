// Names the files of helper unify3 (UnifyWCF*.cs, UnifyWcf.2-25.cs) use for types under another name.
// DocDesc: the description of an archive document as INorneniaArchive.RetrieveDesc returns it (UnifyWcf.10.cs).
global using DocDesc = Nornenia.Archive.IDocumentDescription;
// cyroRel*: the inPoint exception, fault and status types under their other product name (UnifyWcf.22.cs;
// the tree has cyroRel.* namespaces for inPoint.* in 008 and 011 too).
global using cyroRelException = Nornenia.Unify.Common.inPointException;
global using cyroRelFault = Nornenia.Unify.Common.inPointFault;
global using cyroRelStatus = Nornenia.Unify.Common.inPointStatus;
// NorneniaItemType: the kind of a search hit (SearchResultItem.ItemType, UnifyWcf.9.cs).
global using NorneniaItemType = Nornenia.Unify.Common.Search.ItemType;
// ElementIdWithType: the element id/type pair of ElementManager (UnifyWcf.14.cs names it without its class).
global using ElementIdWithType = Nornenia.Unify.WCF.ElementManager.ElementIdWithType;
// PathHelper: the name helpers of Nornenia.Utils (UnifyWcf.18.cs).
global using PathHelper = Nornenia.Utils.PathHelper;
// Types the files name without importing their namespace (UnifyWcf.4.cs, .7.cs, .13.cs, .17.cs).
global using TenantConfig = workplace.server.usermodule.TenantConfig;
global using FolderResult = Nornenia.API.Result.FolderResult;
global using ItemRow = Nornenia.API.Result.ItemRow;
global using ShareLinkPermissionDataRow = Nornenia.Unify.WCF.DataAccess.ShareLinkPermissionDataRow;
global using EID = Nornenia.Archive.EID;
// IndexAction(Data): the fulltext request kinds of inPoint.Fulltext.API (UnifyWCF.21.cs, ElementFormatManager.cs); the only types of these names.
global using IndexAction = inPoint.Fulltext.API.IndexAction;
global using IndexActionData = inPoint.Fulltext.API.IndexActionData;
