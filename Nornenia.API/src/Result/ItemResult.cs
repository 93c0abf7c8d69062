/*
 * Data contracts for a single item: ItemResult holds the row together with its repository,
 * hierarchy and level identifiers. ColumnInfo describes how one column is shown, through its
 * caption, alignment, format, width, visibility and type. Both classes are also marked
 * Serializable, so they work with binary serialization as well as with data contracts.
 */
namespace Nornenia.API.Result
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    [DebuggerDisplay("RepositoryName={RepositoryName}")]
    public class ItemResult : IItemResult, IResultDescription
    {
        /// <summary>
        /// Only the column list is created here; Item stays null until it is assigned.
        /// </summary>
        public ItemResult()
        {
            ColumnInfos = new List<ColumnInfo>();
        }        

        [DataMember]
        public ItemRow Item { get; set; }
        [DataMember]
        public int RepositoryId { get; set; }
        [DataMember]
        public string RepositoryName { get; set; }
        [DataMember]
        public int HierarchyId { get; set; }
        [DataMember]
        public int LevelId { get; set; }
        [DataMember]
        public List<ColumnInfo> ColumnInfos { get; set; }
    }

    /// <summary>
    /// The same type fills FolderResult.ColumnInfos, so grid columns and single-item columns share
    /// one description.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ColumnInfo
    {
        public ColumnInfo()
        { }

        [DataMember]
        public string ColumnName { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public Alignment Alignment { get; set; }
        [DataMember]
        public string Format { get; set; }
        [DataMember]
        public bool Hidden { get; set; }
        [DataMember]
        public ColumnType ColumnType { get; set; }
        [DataMember]
        public string Width { get; set; }
    }
}
