using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Constants and column names of UnifyWcf's document and element list filters.
    /// </summary>
    public partial class UnifyWcf
    {
        /// <summary>Class name written into the trace lines and passed as caller name to ItemUriUtil.OriginalItemURI.</summary>
        private const string class_name = nameof(UnifyWcf);

        /// <summary>
        /// Prefix of the item URIs under which search results are cached (DocListGetPositionForSelect stores them
        /// under "searchresult..." session ids, DocListGetPageWithLinks reads them back the same way).
        /// </summary>
        private const string cacheRoot = "searchresult";

        /// <summary>
        /// The settings provider of the current user's tenant (SearchManager.CategoryResolver asks
        /// with the NorneniaWCF only).
        /// </summary>
        public static SettingsProvider GetSettingsProvider(Nornenia.WCF.NorneniaWCF norneniaWCF)
        {
            return GetSettingsProvider(norneniaWCF, norneniaWCF.CurrentNorneniaUser.TenantId);
        }

        /// <summary>Columns of the document list filters (names as HierarchyDocument/HierarchyElement.ColumnName give them).</summary>
        private static class Documents
        {
            internal static readonly string IsDocumentCol = HierarchyElement.ColumnName(ElementField.IsDocument);
            internal static readonly string DocTypeIdCol = HierarchyDocument.ColumnName(DocumentField.DocType);
        }

        /// <summary>Columns of the element list filters.</summary>
        private static class Elements
        {
            internal static readonly string ElementIsDeletedCol = HierarchyElement.ColumnName(ElementField.Deleted);
        }
    }
}
