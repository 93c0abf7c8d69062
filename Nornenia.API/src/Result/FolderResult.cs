/*
 * Data contract for a folder listing: its item rows, per-column display metadata, grouping and
 * sort columns, and paging flags, plus the archive and repository settings of the document level.
 * The constructor creates the four collection properties as empty lists. A freshly built result
 * therefore serializes with empty collections rather than null, and callers can add rows or
 * columns without null checks.
 */
namespace Nornenia.API.Result
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using Nornenia.API.Result;

    [DataContract]
    [DebuggerDisplay("Count={FolderItems.Count}, ItemTextUri={ItemTextUri}")]
    public class FolderResult:
        IResultDescription,
        IResultGridDescription
    {
        /// <summary>
        /// The setters can still replace any of these lists, including with null.
        /// </summary>
        public FolderResult()
        {
            FolderItems = new List<ItemRow>();
            GroupColumns = new List<GroupColumn>();
            SortColumns = new List<SortColumn>();
            ColumnInfos = new List<ColumnInfo>();
        }

        [DataMember]
        public string ItemTextUri { get; set; }
        [DataMember]
        public int LevelId { get; set; }
        [DataMember]
        public int HierarchyId { get; set; }
        [DataMember]
        public bool HasDocumentLevel { get; set; }
        [DataMember]
        public short DocumentLevelArchive { get; set; }
        [DataMember]
        public string DocumentLevelArchiveName { get; set; }
        [DataMember]
        public short DocumentLevelArchiveUnit { get; set; }
        [DataMember]
        public string DocumentLevelArchiveUnitName { get; set; }
        [DataMember]
        public int DocumentLevelRepositoryId { get; set; }
        [DataMember]
        public string TreeNodeColumnName { get; set; }
        [DataMember]
        public List<ItemRow> FolderItems { get; set; }
        [DataMember]
        public int RepositoryId { get; set; }
        [DataMember]
        public string RepositoryName { get; set; }
        [DataMember]
        public List<ColumnInfo> ColumnInfos { get; set; }
        /// <summary>
        /// It keeps its DataMember attribute, so it is still serialized. Any compiled use of it
        /// raises an obsolete warning.
        /// </summary>
        [DataMember]
        [System.Obsolete]
        public long TotalRowCount { get; set; }
        [DataMember]
        public int PageCount { get; set; }
        [DataMember]
        public bool MoreDataAvailable { get; set; }
        [DataMember]
        public List<GroupColumn> GroupColumns { get; set; }
        [DataMember]
        public List<SortColumn> SortColumns { get; set; }
        [DataMember]
        public double SearchTime { get; set; }
    }
}
