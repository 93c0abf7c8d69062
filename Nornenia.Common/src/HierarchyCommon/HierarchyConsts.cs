namespace HierarchyCommon
{
    /// <summary>Column names shared by all hierarchy level tables.</summary>
    public static partial class HierarchyConsts
    {
        /// <summary>The document id column of document and description tables (joined as L&lt;id&gt;.DOCID).</summary>
        public const string DOC_ID_COLUMN = "DOCID";
    }
}
