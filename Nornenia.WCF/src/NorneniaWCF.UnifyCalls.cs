namespace Nornenia.WCF
{
    // Calls of UnifyWcf: the archive name, shares, folder rights and documents by item uri.
    public partial class NorneniaWCF
    {
        /// <summary>Name of the archive entry (NorneniaConfigSection archives) the Unify service works on; the configs name it SYSTEM.</summary>
        public const string ARCHIVE_NAME = "SYSTEM";

        /// <summary>
        /// The short item uri that the share (desktop link) with the given id shows, or null when no share has that id.
        /// </summary>
        public string HierarchyGetShare(int shareId)
        {
            return HierarchyModule.HierarchyModule.Instance.FindShareName(shareId);
        }
    
        /// <summary>The folder-right check without field values (UnifyWcf: site roots and settings).</summary>
        public bool IsItemOperationAllowed(string user, Nornenia.Security.FolderRights right, string itemUri)
        {
            return IsItemOperationAllowed(user, right, itemUri, null);
        }
    
        /// <summary>A document by its item uri (the uri carries the EID), with its content information.</summary>
        public NorneniaDocument DocumentRetrieve(string itemTextUri)
        {
            return DocumentRetrieve(itemTextUri, string.Empty, true);
        }
    }
}
