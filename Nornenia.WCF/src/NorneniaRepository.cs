/*
 * Holds the editable settings of one repository as a data contract: identity and owner links,
 * archive duration and versioning, search index state, quotas, conversion options, analysis
 * periodicity and prevention switches. Every setting is a plain serialized auto-property with no
 * validation, so unset values are the type defaults (0, false, null). Clone gives an independent
 * copy and ToString a short id:name label.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// A repository (a document store of a process) as the administration client edits it: identity,
    /// archive settings, quotas, analysis, prevention flags and the conversion options. Rows live in
    /// REPOSITORY_TABLE (schema/320_wcf_processes.sql); the archive side mirrors them in ArchiveRepository.
    /// </summary>
    [DataContract]
    public partial class NorneniaRepository
    {
        /// <summary>Job-object name prefix of a running repository rename (GetProcessNameFromPath strips it).</summary>
        public const string RenameStatusLockObject = "RenameRepository_";
        /// <summary>Prefixes of the archive-mart cache tables that a rename job monitors.</summary>
        public const string RenameStatusLockObject_cachepreffix = "cache_";
        /// <summary>
        /// Further table-name prefixes of the same group as the cache prefix, for data and root
        /// tables.
        /// </summary>
        public const string RenameStatusLockObject_datapreffix = "data_";
        public const string RenameStatusLockObject_rootpreffix = "root_";

        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int TypeNo { get; set; }
        [DataMember] public int ProcessId { get; set; }
        [DataMember] public int UserLinkId { get; set; }
        [DataMember] public int TenantLinkId { get; set; }
        [DataMember] public string ArchivePath { get; set; }
        [DataMember] public string CheckSumForInsert { get; set; }

        /// <summary>
        /// The archive duration values are independent properties; nothing here ties the flag to
        /// the day, hour or month values.
        /// </summary>
        [DataMember] public bool UseActiveTimeArchiveDuration { get; set; }
        [DataMember] public int ArchiveDurationDays { get; set; }
        [DataMember] public int ArchiveDurationHours { get; set; }
        [DataMember] public int UseActiveTimeArchiveMonths { get; set; }
        [DataMember] public int ArchiveMonthIterator { get; set; }
        [DataMember] public int ArchiveMonthOption { get; set; }
        [DataMember] public int GenerateThumbNail { get; set; }
        [DataMember] public bool UseActiveTimeArchive { get; set; }
        [DataMember] public int ArchiveFileStore { get; set; }
        [DataMember] public int ShowNextId { get; set; }
        [DataMember] public int MaxVersions { get; set; }
        [DataMember] public int NewVersionAtCheckin { get; set; }
        [DataMember] public int VersioningFlag { get; set; }
        [DataMember] public int AutoVersioning { get; set; }

        [DataMember] public int SearchIndexFolderId { get; set; }
        [DataMember] public int SearchIndexStatusInsert { get; set; }
        [DataMember] public string SavedChecksumProcessor { get; set; }
        /// <summary>
        /// Nullable, so a missing checksum time travels as null instead of DateTime.MinValue.
        /// </summary>
        [DataMember] public DateTime? SavedChecksumTime { get; set; }

        /// <summary>
        /// Quotas are long, so limits above the int range fit; hard and soft limits are not checked
        /// against each other here.
        /// </summary>
        [DataMember] public long QuotaHardDocuments { get; set; }
        [DataMember] public long QuotaHardFolders { get; set; }
        [DataMember] public long QuotaSoftDocuments { get; set; }
        [DataMember] public long QuotaSoftFolders { get; set; }

        [DataMember] public bool ConvertOriginal { get; set; }
        [DataMember] public int ConvertReposOption { get; set; }
        [DataMember] public int ConvertAutoOption { get; set; }
        [DataMember] public int ConvertRepoIDRolesOption { get; set; }
        [DataMember] public int ConvertRepoIDStatusOption { get; set; }
        [DataMember] public int ConvertRepoIDRulesOption { get; set; }
        [DataMember] public string ConvertFileTypes { get; set; }
        [DataMember] public int PDFConvertMode { get; set; }
        [DataMember] public int BtnConvertShow { get; set; }
        [DataMember] public int DefaultCheckMFO { get; set; }

        [DataMember] public int AnalyzeDocFlag { get; set; }
        /// <summary>
        /// Unlike the minute and day periodicities this is long, so byte counts above about 2.1
        /// billion fit.
        /// </summary>
        [DataMember] public long AnalyzeBytesPeriodicity { get; set; }
        [DataMember] public int AnalyzeMinutesPeriodicity { get; set; }
        [DataMember] public int AnalyzeDaysPeriodicity { get; set; }
        [DataMember] public int AntivirusActivated { get; set; }
        [DataMember] public int Textpages { get; set; }
        [DataMember] public int ShowRepositoryRootFolder { get; set; }

        /// <summary>
        /// The prevention switches are int rather than bool, so the contract accepts any integer;
        /// this class gives no meaning to particular values.
        /// </summary>
        [DataMember] public int PreventWriteOperation { get; set; }
        [DataMember] public int PreventEdit { get; set; }
        [DataMember] public int PreventApprove { get; set; }
        [DataMember] public int PreventDelete { get; set; }
        [DataMember] public int PreventFileExport { get; set; }
        [DataMember] public int PreventMail { get; set; }
        [DataMember] public int PreventPrint { get; set; }
        [DataMember] public int PreventCheckIn { get; set; }
        [DataMember] public int PreventCheckOut { get; set; }
        [DataMember] public int DisableCreateAttachment { get; set; }
        [DataMember] public int PreventRead { get; set; }

        /// <summary>Beta repositories are listed only by GetNorneniaRepositories_V28_Beta.</summary>
        [DataMember] public bool IsBeta { get; set; }

        /// <summary>Version tag that GetNorneniaRepositories(distinctVersion) filters on.</summary>
        [DataMember] public string DistinctVersion { get; set; }

        /// <summary>
        /// Every field is a value type or a string, so the memberwise copy is effectively
        /// independent: changing the clone never changes the source.
        /// </summary>
        public NorneniaRepository Clone()
        {
            return (NorneniaRepository)MemberwiseClone();
        }

        public override string ToString()
        {
            // Example: Id 7 and Name "Invoices" give "7:Invoices"; a null Name gives "7:", because
            // concatenation treats null as empty.
            return Id + ":" + Name;
        }
    }
}
