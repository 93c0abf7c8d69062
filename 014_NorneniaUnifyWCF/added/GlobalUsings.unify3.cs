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
