/*
 * Builds folder link descriptors that pair a folder with a parent folder and expose the folder,
 * the parent and the link address as deferred getters. A folder target must have no Eid and must
 * not be a link itself. When isLinkNeeded holds and the parent resolves back to this same folder,
 * the result is rebuilt around the linked folder and the parent one hierarchy level up. Any other
 * needed link adds a link entry for the folder to a new URI built from the parent. When no link is
 * needed, the folder itself is returned.
 */
using System;
using Nornenia.Unify.Common;

namespace Nornenia.API
{
    public class FolderLinkUtil : LinkUtil
    {
        readonly Func<ItemURI> _Folder;
        public Func<ItemURI> Folder { get { return _Folder; } }

        FolderLinkUtil(ItemURI folderItemUri, ItemURI parentItemUri, Func<ItemURI> link)
        {
            if (parentItemUri == null) throw new ArgumentNullException(nameof(parentItemUri));
            if (parentItemUri.HasEid || parentItemUri.EidLink != null) logArgError<int>(
                () => { throw new ArgumentException($"A link uri cannot be a parent folder: {parentItemUri}", nameof(parentItemUri)); },
                "Link should be a target");
            _Folder = () => folderItemUri;
            Parent = () => parentItemUri;
            Link = link;
        }

        public static FolderLinkUtil Create(ItemURI parentFolder, ItemURI folder, int linkId = 0)
        {
            if (parentFolder == null) throw new ArgumentNullException(nameof(parentFolder));
            if (folder == null) throw new ArgumentNullException(nameof(folder));
            // This is the opposite of the document rule: a folder target must lack an Eid.
            if (folder.IsLinkItselve || folder.HasEid)
                logArgError<int>(
                    () => { throw new ArgumentException($"A link uri cannot be a parent folder: {folder}", nameof(folder)); },
                    "Link target should be an existing document, the link cannot be created yet!"
                    );

            if (isLinkNeeded(parentFolder, folder))
            {
                var pu = new ItemUriUtil(parentFolder);
                // If the original URI that ItemUriUtil reports for parentFolder equals folder,
                // parentFolder is treated as the existing link to this folder.
                if (pu.OriginalItemURI("Link target should be an existing document, the link cannot be created yet!") == folder)
                {
                    var folderUri = parentFolder.GetLinkedItemUri();
                    var us = new ItemURI(parentFolder);
                    // Drops the last hierarchy level of the copy, leaving the folder's own parent,
                    // with the index taken from the copy itself.
                    us.Hierarchy.Levels.RemoveAt(us.Hierarchy.LevelCount-1);
                    // Link returns parentFolder as given, because it already addresses the folder.
                    return new FolderLinkUtil(folderUri, us, () => parentFolder);
                }
                else
                    return logArgError<FolderLinkUtil>(
                        () => { return new FolderLinkUtil(folder, parentFolder, () => { 
                            var pf = new ItemURI(parentFolder);
                            // Each call of Link adds the entry, using the caller's linkId (0 by
                            // default), to a new ItemURI built from parentFolder.
                            pf.AddLink(linkId, folder);
                            return pf;
                        }); },
                        "Link target should be an existing document, the link cannot be created yet!"
                        );
            }
            // No link is needed here, so Link returns the folder URI itself.
            return new FolderLinkUtil(folder, parentFolder, () => folder);
        }
    }
}
