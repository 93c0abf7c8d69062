/*
 * Models a repository row of repository_table with its numbered parameters, owner coordinates,
 * flags and per-repository database sequences. FromRow first fills the object from the
 * r_archivesettings text through ArchiveSettingsText.Read, then overwrites the column-backed
 * properties, so the columns win over same-named entries in the text. Save goes the other way: it
 * leaves those column-backed names out of the settings text. Parameters and SequenceObjects read
 * the repository id when they are used, so both follow an ID assigned after construction. Flag
 * changes update both the in-memory Flags and the row with bitwise SQL, leaving other bits
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Archive
{
    /// <summary>The parameter ids of a repository (conversion options and buttons).</summary>
    public partial class RepositoryParameters : ArchiveParameterSet
    {
        /// <summary>
        /// Object type "R"; its parameter numbers 101 to 109 are kept apart from the process
        /// numbers 1 to 26.
        /// </summary>
        public RepositoryParameters(Func<int> repositoryId)
            : base("R", repositoryId)
        {
        }

        /// <summary>
        /// Each getter's constant is the key under which that setting is stored in the repository's
        /// parameter set.
        /// </summary>
        public int ConvertingOption => 101;
        public int AutoConvert => 102;
        public int ConvertingRoleId => 103;
        public int ConvertingStatusId => 104;
        public int ConvertingRuleId => 105;
        public int ConvertFileTypes => 106;
        public int PDFConvertMode => 107;
        public int ConvertShowButtons => 108;
        public int DefaultCheckMfo => 109;
    }

    /// <summary>The owner coordinates of a repository's root folder: user, tenant and process.</summary>
    public partial class ArchiveFolderOwner
    {
        /// <summary>
        /// Each part starts as an empty object, so a new owner reports id 0 rather than null.
        /// </summary>
        public ArchiveIdRef User { get; set; } = new ArchiveIdRef();
        public ArchiveIdRef Tenant { get; set; } = new ArchiveIdRef();
        public ArchiveProcess Process { get; set; } = new ArchiveProcess();
    }

    /// <summary>A reference by id (user or tenant).</summary>
    public partial class ArchiveIdRef
    {
        public int ID { get; set; }
    }

    /// <summary>A database sequence that numbers the objects of a repository (e.g. <c>r_objid</c>).</summary>
    public partial class ArchiveSequence
    {
        public ArchiveSequence(string name, int repositoryId)
        {
            Name = name;
            RepositoryId = repositoryId;
        }

        public string Name { get; }

        public int RepositoryId { get; }

        /// <summary>The database name: the sequence name and the repository id, letters, digits and _ only.</summary>
        public string DbName
        {
            get
            {
                // Lower-cases the name, drops every character other than letters, digits and
                // underscore, and appends the repository id; a null name becomes "seq". For
                // example, "R_ObjId" in repository 7 gives "r_objid_7", and "my-seq" gives
                // "myseq_7". Names that differ only in case or in dropped characters therefore map
                // to the same sequence.
                var chars = (Name ?? "seq").ToLowerInvariant().Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray();
                return new string(chars) + "_" + RepositoryId;
            }
        }

        /// <summary>The next number of the sequence (created on first use).</summary>
        public long Next()
        {
            // CREATE SEQUENCE IF NOT EXISTS makes the first call for a repository start the
            // sequence and later calls leave it alone. The nextval runs as a separate statement,
            // and its result is converted to long.
            ArchiveConfigDb.Execute("CREATE SEQUENCE IF NOT EXISTS " + DbName);
            return ArchiveConfigDb.WithConnection(conn => Convert.ToInt64(conn.ExecuteScalar(null, "SELECT nextval('" + DbName + "')")));
        }

        public void Delete()
        {
            // IF EXISTS makes this a no-op when Next was never called, and a later Next recreates
            // the sequence from its start value.
            ArchiveConfigDb.Execute("DROP SEQUENCE IF EXISTS " + DbName);
        }
    }

    /// <summary>The sequences of a repository by name.</summary>
    public partial class ArchiveSequenceCollection
    {
        private readonly ArchiveRepository _repository;

        public ArchiveSequenceCollection(ArchiveRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Builds a new sequence object on every access and copies the repository id read at that
        /// moment; an id changed afterwards does not affect an object already handed out.
        /// </summary>
        public ArchiveSequence this[string name] => new ArchiveSequence(name, _repository.ID);
    }

    /// <summary>
    /// A repository as the archive keeps it (row of REPOSITORY_TABLE): name, path, owner and the archive
    /// settings that the administration mirrors into it (stored as text in r_archivesettings), its
    /// parameters (ARC_PARAMETER) and flags (r_flags).
    /// </summary>
    public partial class ArchiveRepository
    {
        /// <summary>
        /// Bits are combined in r_flags. New members need their own power of two so that the OR in
        /// setRepositoryFlag and the AND NOT in clearRepositoryFlag leave the other bits intact.
        /// </summary>
        [Flags]
        public enum RepositoryFlag
        {
            None = 0,
            /// <summary>The archive-mart cache of the repository must be rebuilt.</summary>
            ArchiveMart_pending = 1,
            /// <summary>A rename is running.</summary>
            Rename_pending = 2,
        }

        public ArchiveRepository()
        {
            // Both helpers read ID when used rather than now, because FromRow assigns ID only
            // after this constructor has run.
            Parameters = new RepositoryParameters(() => ID);
            SequenceObjects = new ArchiveSequenceCollection(this);
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public string Checksum { get; set; }
        public string ArchivePath { get; set; }
        public int ProcessId { get; set; }
        public int UserId { get; set; }
        public int TenantId { get; set; }
        public RepositoryFlag Flags { get; set; }

        /// <summary>
        /// From here on, properties have no column of their own and travel in r_archivesettings.
        /// ArchiveSettingsText takes only public read/write properties of primitive, enum, string,
        /// decimal or DateTime type, nullable forms included, so get-only members such as
        /// Parameters are never stored.
        /// </summary>
        public bool UseArchiveActiveDuration { get; set; }
        public int ArchiveDurationDays { get; set; }
        public int ArchiveDurationHours { get; set; }
        public int UseArchiveActiveMonths { get; set; }
        public int ArchiveMonthIterator { get; set; }
        public int ArchiveMonthOption { get; set; }
        public bool GenerateThumbNails { get; set; }
        public bool UseArchiveActiveTime { get; set; }
        public int ArchiveFileStoreId { get; set; }
        public int Shownextid { get; set; }
        public int MaxVersions { get; set; }
        public int NewVersionAtCheckin { get; set; }
        public int Versioning { get; set; }
        public int AutoVersioning { get; set; }
        public int SearchIndexFolderId { get; set; }
        public int SearchIndexStatus { get; set; }
        public string SavedChecksumProcessor { get; set; }
        /// <summary>
        /// While null, Write omits this line, and reading a text without it leaves the property
        /// null on a fresh object.
        /// </summary>
        public DateTime? SavedChecksumTime { get; set; }
        public long QuotaHardDocuments { get; set; }
        public long QuotaHardFolders { get; set; }
        public long QuotaSoftDocuments { get; set; }
        public long QuotaSoftFolders { get; set; }
        public bool ConvertOriginal { get; set; }
        public int AnalyzeDocFlag { get; set; }
        public long AnalyzeBytesPeriodicity { get; set; }
        public int AnalyzeMinutesPeriodicity { get; set; }
        public int AnalyzeDaysPeriodicity { get; set; }
        public int AntivirusActivated { get; set; }
        public int Textpages { get; set; }
        public bool ShowRepositoryRootFolder { get; set; }
        public bool PreventWriteOperation { get; set; }
        public bool PreventEdit { get; set; }
        public bool PreventApprove { get; set; }
        public bool PreventDelete { get; set; }
        public bool PreventFileExport { get; set; }
        public bool PreventMail { get; set; }
        public bool PreventPrint { get; set; }
        public bool PreventCheckIn { get; set; }
        public bool PreventCheckOut { get; set; }
        public bool DisableCreateAttachment { get; set; }
        public bool PreventRead { get; set; }

        /// <summary>Conversion options and other numbered parameters.</summary>
        public RepositoryParameters Parameters { get; }

        public ArchiveSequenceCollection SequenceObjects { get; }

        /// <summary>Owner of the root folder: the repository's user, tenant and process.</summary>
        public ArchiveFolderOwner RootFolder
        {
            // Built anew on every read, and it queries processes each time. When no row has this
            // ProcessId, the owner gets a placeholder process carrying only the id, so Process is
            // never null here.
            get
            {
                return new ArchiveFolderOwner
                {
                    User = new ArchiveIdRef { ID = UserId },
                    Tenant = new ArchiveIdRef { ID = TenantId },
                    Process = new ArchiveProcessCollection().GetByID(ProcessId.ToString()) ?? new ArchiveProcess { ProcessID = ProcessId },
                };
            }
        }

        /// <summary>The processes the repository belongs to.</summary>
        public ArchiveProcessCollection Processes
        {
            get
            {
                // Copied into a local so the returned collection keeps querying the id as it was
                // when Processes was read, even if ProcessId changes later.
                int processId = ProcessId;
                return new ArchiveProcessCollection(() =>
                    ArchiveConfigDb.Rows("SELECT id, name, position, tenantlinkid, userlinkid FROM processes WHERE id = @id", "id", processId)
                        .Select(ArchiveProcess.FromRow));
            }
        }

        /// <summary>
        /// Shared by every SELECT in this file; FromRow reads exactly these names, so a column
        /// added to the list needs a matching read there.
        /// </summary>
        internal const string Columns = "r_id, r_name, r_description, r_type, r_checksum, r_archivepath, r_processid, r_userlinkid, r_tenantlinkid, r_flags, r_archivesettings";

        internal static ArchiveRepository FromRow(Dictionary<string, object> row)
        {
            var r = new ArchiveRepository();
            // Reads the settings text before the columns, so a column value replaces any entry of
            // the same name in the text. A null or empty text leaves the settings at their
            // defaults.
            ArchiveSettingsText.Read(r, ArchiveConfigDb.Str(row, "r_archivesettings"));
            r.ID = ArchiveConfigDb.Int(row, "r_id");
            r.Name = ArchiveConfigDb.Str(row, "r_name");
            r.Description = ArchiveConfigDb.Str(row, "r_description");
            r.Type = ArchiveConfigDb.Int(row, "r_type");
            r.Checksum = ArchiveConfigDb.Str(row, "r_checksum");
            r.ArchivePath = ArchiveConfigDb.Str(row, "r_archivepath");
            r.ProcessId = ArchiveConfigDb.Int(row, "r_processid");
            r.UserId = ArchiveConfigDb.Int(row, "r_userlinkid");
            r.TenantId = ArchiveConfigDb.Int(row, "r_tenantlinkid");
            // The cast keeps every stored bit, including bits that no named member covers.
            r.Flags = (RepositoryFlag)ArchiveConfigDb.Int(row, "r_flags");
            return r;
        }

        /// <summary>Writes the repository's row (name, description, type, checksum, settings) and its parameters.</summary>
        public void Save()
        {
            // An id of 0 or less means the object was not loaded from a row, so the method throws
            // before any write.
            if (ID <= 0)
                throw new InvalidOperationException("A repository is created by the administration (CreateRepository), not by the archive.");
            // Serializes every settings property except the column-backed names, which are matched
            // case-insensitively.
            string settings = ArchiveSettingsText.Write(this, nameof(ID), nameof(Name), nameof(Description), nameof(Type), nameof(Checksum),
                nameof(ArchivePath), nameof(ProcessId), nameof(UserId), nameof(TenantId), nameof(Flags));
            // A null description or checksum is sent as DBNull, so the column becomes NULL.
            // ArchivePath, ProcessId, UserId, TenantId and Flags are neither updated here nor
            // placed in the settings text.
            ArchiveConfigDb.Execute("UPDATE repository_table SET r_name = @name, r_description = @description, r_type = @type, r_checksum = @checksum, r_archivesettings = @settings WHERE r_id = @id",
                "name", Name, "description", (object)Description ?? DBNull.Value, "type", Type, "checksum", (object)Checksum ?? DBNull.Value, "settings", settings, "id", ID);
            Parameters.Save();
        }

        /// <summary>Removes the repository's row and parameters.</summary>
        public void Delete()
        {
            // Removes the parameters of object type R with this id before the repository row
            // itself.
            ArchiveConfigDb.Execute("DELETE FROM arc_parameter WHERE objtype = 'R' AND objid = @id", "id", ID);
            ArchiveConfigDb.Execute("DELETE FROM repository_table WHERE r_id = @id", "id", ID);
        }

        /// <summary>Sets a flag on the repository (e.g. the archive-mart cache must be rebuilt) for the given owner.</summary>
        public void setRepositoryFlag(RepositoryFlag flag, int userId, int tenantId, int processId)
        {
            // The in-memory flags change unconditionally. The SQL changes the row only when
            // r_processid equals processId, or for any process when processId is 0 or below. OR
            // keeps the other bits, so r_flags 2 with flag 1 becomes 3.
            Flags |= flag;
            ArchiveConfigDb.Execute("UPDATE repository_table SET r_flags = r_flags | @flag WHERE r_id = @id AND (r_processid = @processid OR @processid <= 0)",
                "flag", (int)flag, "id", ID, "processid", processId);
        }

        /// <summary>Clears a flag.</summary>
        public void clearRepositoryFlag(RepositoryFlag flag)
        {
            // AND NOT clears just that bit, both in memory and in the row; 3 with
            // ArchiveMart_pending gives 2, and clearing an unset bit changes nothing.
            Flags &= ~flag;
            ArchiveConfigDb.Execute("UPDATE repository_table SET r_flags = r_flags & ~@flag WHERE r_id = @id", "flag", (int)flag, "id", ID);
        }

        public override string ToString()
        {
            return ID + ":" + Name;
        }
    }

    /// <summary>The repositories of an archive, read from REPOSITORY_TABLE.</summary>
    public partial class ArchiveRepositoryCollection : IEnumerable<ArchiveRepository>
    {
        /// <summary>The repository with this id (as text), or null.</summary>
        public ArchiveRepository GetByID(string id)
        {
            // Null or non-numeric text returns null without a query.
            if (!int.TryParse(id, out int repositoryId))
                return null;
            return ArchiveConfigDb.Rows("SELECT " + ArchiveRepository.Columns + " FROM repository_table WHERE r_id = @id", "id", repositoryId)
                .Select(ArchiveRepository.FromRow).FirstOrDefault();
        }

        /// <summary>The repositories of a process with this name (case-insensitive).</summary>
        public ArchiveRepository[] GetByName(string name, int processId)
        {
            // Both sides are lower-cased in the database, so "Invoices" matches "INVOICES".
            // Returns an empty array when nothing matches, and several entries when a name repeats
            // within the process.
            return ArchiveConfigDb.Rows("SELECT " + ArchiveRepository.Columns + " FROM repository_table WHERE lower(r_name) = lower(@name) AND r_processid = @processid", "name", name, "processid", processId)
                .Select(ArchiveRepository.FromRow).ToArray();
        }

        public IEnumerator<ArchiveRepository> GetEnumerator()
        {
            // Each enumeration runs a fresh query in id order.
            return ArchiveConfigDb.Rows("SELECT " + ArchiveRepository.Columns + " FROM repository_table ORDER BY r_id")
                .Select(ArchiveRepository.FromRow).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
