/*
 * Holds one hierarchy's identity, tenant, archive and unit ids and the names of its four tables,
 * set through public properties, with no logic of its own.
 */
namespace inPoint.Fulltext
{
    /// <summary>The tables and archive of one hierarchy (row of IP_HIERARCHY).</summary>
    public partial class HierarchyTableInfo
    {
        public int HierarchyId { get; set; }
        public string HierarchyName { get; set; }
        public HierarchyType HType { get; set; }
        public int TenantId { get; set; }
        public short ArchiveId { get; set; }
        public short ArchiveUnitId { get; set; }
        /// <summary>
        /// Table names are kept as plain strings; nothing here checks or builds them.
        /// </summary>
        public string FolderTable { get; set; }
        public string DocumentTable { get; set; }
        public string LinkTable { get; set; }
        public string MailBoxTable { get; set; }
    }
}
