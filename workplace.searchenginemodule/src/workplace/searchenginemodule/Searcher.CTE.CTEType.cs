namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        public partial class CTE
        {
            /// <summary>
            /// Added (no first-commit file holds it): the kind of recursive query a CTE builds, as the
            /// constructor in Searcher.17.cs reads it. Folder gives the Uri, BreadCrumb and AclIds columns,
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
