namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        public partial class CTE
        {
            /// <summary>
            /// The kind of recursive query a CTE builds, as the CTE constructor reads it. Folder gives the Uri, BreadCrumb and AclIds columns,
            /// Document the Id column, FolderWithTreeView only the level fields.
            /// </summary>
            public enum CTEType
            {
                Folder,
                FolderWithTreeView,
                Document
            }
        }
    }
}
