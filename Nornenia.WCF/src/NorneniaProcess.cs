using System;
using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// A process (a configured business area owning repositories) as the administration client edits it:
    /// its identity, owner and the settings that are mirrored into the archive process parameters.
    /// Rows live in the PROCESSES table (schema/320_wcf_processes.sql).
    /// </summary>
    [DataContract]
    public partial class NorneniaProcess
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int Position { get; set; }
        [DataMember] public int UserLinkId { get; set; }
        [DataMember] public int TenantLinkId { get; set; }
        [DataMember] public string ProcessGuid { get; set; }
        /// <summary>Guid of the entity process this one refers to; the id is looked up with GetIntProcessID.</summary>
        [DataMember] public string RefProcessGuid { get; set; }

        [DataMember] public bool UseArchiving { get; set; }
        [DataMember] public int ArchiveFileStore { get; set; }
        [DataMember] public int ArchiveDefaultFileGroup { get; set; }
        [DataMember] public bool AllowCheckInDocumentsInActivatedTasks { get; set; }
        [DataMember] public bool AllowCheckInDeletingTemporaryFile { get; set; }
        [DataMember] public bool HideConfValues { get; set; }
        [DataMember] public int UseConfiguration { get; set; }
        [DataMember] public bool ShowOnlyLatestDataVersion { get; set; }
        [DataMember] public int FTSMaximumSearchThreads { get; set; }
        [DataMember] public int NoOfSentIn { get; set; }
        [DataMember] public int FTSSearchTimeOut { get; set; }
        [DataMember] public int AllowSearchOnCV { get; set; }
        [DataMember] public int SearchStringMode { get; set; }
        [DataMember] public int NumResultPerPage { get; set; }
        [DataMember] public int ShowOnlyLatestDoc { get; set; }
        [DataMember] public int PreferKeywords { get; set; }
        [DataMember] public int PreferKeywordType { get; set; }
        [DataMember] public bool CompactFolderTreeView { get; set; }
        [DataMember] public bool FolderSecurityOn { get; set; }
        [DataMember] public bool UseActiveTimeArchiveDuration { get; set; }
        [DataMember] public int ArchiveDurationDays { get; set; }
        [DataMember] public int ArchiveDurationHours { get; set; }
        [DataMember] public int UseActiveTimeArchiveMonths { get; set; }
        [DataMember] public int ArchiveMonthOption { get; set; }
        [DataMember] public int ArchiveMonthIterator { get; set; }
        [DataMember] public bool UseActiveTimeArchive { get; set; }

        /// <summary>The id under the name the archive side uses.</summary>
        public int ProcessID => Id;

        public NorneniaProcess Clone()
        {
            return (NorneniaProcess)MemberwiseClone();
        }

        public override string ToString()
        {
            return Id + ":" + Name;
        }
    }
}
