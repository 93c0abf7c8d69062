/*
 * Describes a document's archive, archive unit, repository, level and hierarchy by id and, for
 * three of them, by name, plus the list of its column descriptions, all as data-contract members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.API.Result
{
    [DataContract]
    public class DocumentInfo : IResultDescription
    {
        public DocumentInfo()
        {
            // Starts with an empty list so callers can add columns without a null check.
            ColumnInfos = new List<ColumnInfo>();
        }

        [DataMember]
        public short Archive { get; set; }

        [DataMember]
        public short ArchiveUnit { get; set; }

        [DataMember]
        public string ArchiveName { get; set; }

        [DataMember]
        public string ArchiveUnitName { get; set; }

        [DataMember]
        public int RepositoryId { get; set; }

        [DataMember]
        public string RepositoryName { get; set; }

        [DataMember]
        public int LevelId { get; set; }
 
        [DataMember]
        public int HierarchyId { get; set; }

        [DataMember]
        public List<ColumnInfo> ColumnInfos { get; set; }
    }
}
