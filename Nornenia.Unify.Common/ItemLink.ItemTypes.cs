using Nornenia.Archive.API;

namespace Nornenia.Unify.Common
{
    // NorneniaWCF.ItemLink_GetSourceItemUris/GetTargetItemUris: the kind of
    // item at each end of the link; a side with an EID is a document, otherwise a folder.
    public partial class ItemLink
    {
        public LinkItemType SourceItemType
        {
            get { return string.IsNullOrEmpty(SourceEid) ? LinkItemType.Folder : LinkItemType.Document; }
        }

        public LinkItemType TargetItemType
        {
            get { return string.IsNullOrEmpty(TargetEid) ? LinkItemType.Folder : LinkItemType.Document; }
        }
    }
}
