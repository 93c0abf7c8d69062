using Nornenia.Unify.Common.Search;

namespace Nornenia.API
{
    // What NorneniaWCF's WebDAV naming and checksum calls read from an item
    // address; archive-object URIs (ItemURI.ItemUri() of the object form) are read with ItemURI.ParseObjectUri.
    public partial class ItemUriUtil
    {
        private ItemURI ObjectOrItemURI()
        {
            string text = ItemUri();
            return Nornenia.API.ItemURI.IsObjectUriText(text) ? Nornenia.API.ItemURI.ParseObjectUri(text) : ItemURI(nameof(ObjectOrItemURI));
        }

        /// <summary>Document for an address naming a document (an EID or a document id), Folder otherwise.</summary>
        public ItemType Type
        {
            get
            {
                ItemURI uri = ObjectOrItemURI();
                if (uri == null)
                    return ItemType.All;
                if (uri.IsObjectUri)
                    return uri.DocumentId > 0 ? ItemType.Document : ItemType.Folder;
                return uri.HasEid ? ItemType.Document : ItemType.Folder;
            }
        }

        /// <summary>The file name of the addressed item (document name, else the folder path).</summary>
        public string RepositoryName
        {
            get
            {
                ItemURI uri = ObjectOrItemURI();
                if (uri == null)
                    return null;
                if (uri.IsObjectUri)
                    return string.IsNullOrEmpty(uri.DocumentName) ? uri.FolderName : uri.DocumentName;
                return uri.HierarchyPath;
            }
        }

        /// <summary>The version number the address names, or null.</summary>
        public int? Version
        {
            get
            {
                ItemURI uri = ObjectOrItemURI();
                if (uri == null)
                    return null;
                int v = uri.IsObjectUri ? uri.VersionNumber : uri.EidVersion;
                return v > 0 ? v : (int?)null;
            }
        }

        /// <summary>The document id the address names, or null.</summary>
        public int? DocumentId
        {
            get
            {
                ItemURI uri = ObjectOrItemURI();
                if (uri == null)
                    return null;
                if (uri.IsObjectUri)
                    return uri.DocumentId > 0 ? uri.DocumentId : (int?)null;
                return uri.HasEid && int.TryParse(uri.Eid.DocID, out int id) ? id : (int?)null;
            }
        }
    }
}
