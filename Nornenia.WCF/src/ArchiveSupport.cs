using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace Nornenia.WCF
{
    /// <summary>A lock kind of the archive's object locks: the object group and what the lock is for.</summary>
    public partial class LockType
    {
        /// <summary>Group: a repository.</summary>
        public const int GROUP_REPO = 2;
        /// <summary>Kind: a messaging lock (others are told about it instead of being refused).</summary>
        public const int LOCK_MESSAGING = 4;

        public LockType(int group, int kind)
        {
            Group = group;
            Kind = kind;
        }

        public int Group { get; }

        public int Kind { get; }

        public override string ToString()
        {
            return Group + "/" + Kind;
        }
    }

    /// <summary>What <see cref="ArchiveService.LockObject"/> returns.</summary>
    public static partial class LockReturnCode
    {
        public const int Locked = 0;
        /// <summary>Another holder has the object locked; its message is returned.</summary>
        public const int ObjectHasLockMessage = 2;
        public const int Error = -1;
    }

    /// <summary>Setting keys.</summary>
    public static partial class PropertyKeys
    {
        public static partial class UseDatabase
        {
            /// <summary>Setting: the archive-mart cache tables are kept (repository renames must refresh them).</summary>
            public const string EnableArchiveMartCacheKey = "UseDatabase.EnableArchiveMartCache";
        }
    }

    /// <summary>The archive-mart cache: which cache tables belong to which process.</summary>
    public static partial class ArchiveMartCache
    {
        private static readonly Lazy<string[,]> _tables = new Lazy<string[,]>(LoadTables);

        /// <summary>
        /// Pairs of (cache table object name, process id) whose changes a rename job watches; read once from
        /// ARCHIVEMART_TABLES (schema/320_wcf_processes.sql).
        /// </summary>
        public static string[,] TABLES_TO_MONITOR => _tables.Value;

        private static string[,] LoadTables()
        {
            var rows = new List<string[]>();
            using (var db = new SqlServerDBContext())
            using (IDataReader reader = db.ExecuteReader("SELECT table_name, processid FROM archivemart_tables ORDER BY table_name"))
            {
                while (reader.Read())
                    rows.Add(new[] { reader.GetString(0), Convert.ToString(reader.GetValue(1)) });
            }
            var result = new string[rows.Count, 2];
            for (int i = 0; i < rows.Count; i++)
            {
                result[i, 0] = rows[i][0];
                result[i, 1] = rows[i][1];
            }
            return result;
        }
    }

    /// <summary>The form definition of a process (the XML of its data form).</summary>
    public partial class FormDefinitionInfo
    {
        public string ProcessName { get; set; }
        public string FormDefinitionXml { get; set; }
    }

    public static partial class FormDefinitionHelper
    {
        /// <summary>The form definition stored for the process (FORM_DEFINITIONS), or null.</summary>
        public static FormDefinitionInfo GetFormDefinition(string processName)
        {
            if (string.IsNullOrEmpty(processName))
                return null;
            using (var db = new SqlServerDBContext())
            {
                string xml = db.ExecuteScalar<string>("SELECT definition_xml FROM form_definitions WHERE lower(process_name) = lower(@name)",
                    CommandType.Text, new ParameterCol("name", processName));
                return xml == null ? null : new FormDefinitionInfo { ProcessName = processName, FormDefinitionXml = xml };
            }
        }
    }

    /// <summary>A suspension phase of the full-text jobs.</summary>
    public sealed partial class SuspendPhaseState
    {
        private readonly object _lock = new object();

        /// <summary>True once all jobs stopped after a suspension.</summary>
        public bool Stopped { get; private set; }

        public DateTime? StoppedAt { get; private set; }

        public void Stop()
        {
            lock (_lock)
            {
                Stopped = true;
                StoppedAt = DateTime.Now;
            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                Stopped = false;
                StoppedAt = null;
            }
        }
    }

    /// <summary>The full-text connection held back during a job suspension.</summary>
    public static partial class FullTextReservedConnection
    {
        public static SuspendPhaseState SuspendPhase { get; } = new SuspendPhaseState();
    }

    /// <summary>A document version of the archive index (DOCUMENTS): id, name, version and folder.</summary>
    public partial class ArchiveDocument
    {
        /// <summary>A document the checksum synchronisation already knows: id, version and checksum.</summary>
        public sealed class KnownDocRow
        {
            public int DocumentId { get; set; }
            public int VersionNumber { get; set; }
            public string Checksum { get; set; }
        }

        public int DocumentId { get; set; }
        public string DocumentName { get; set; }
        public int VersionNumber { get; set; }
        public int FolderId { get; set; }
        public string FolderName { get; set; }
        public string Checksum { get; set; }
    }

    /// <summary>
    /// Queries on the archive index of a user and tenant (tables FOLDERS and DOCUMENTS): the versions of a
    /// document, and the path change of a repository rename.
    /// </summary>
    public partial class ArchiveQuery : IDisposable
    {
        private DBContext _own;

        public ArchiveQuery(int userId, int tenantId, bool public_user_lock_override_flag = false)
        {
            UserId = userId;
            TenantId = tenantId;
            PublicUserLockOverride = public_user_lock_override_flag;
        }

        public int UserId { get; }
        public int TenantId { get; }
        public bool PublicUserLockOverride { get; }

        /// <summary>The context to run on; without one the query opens its own connection.</summary>
        public DBContext DatabaseConnection { get; set; }

        private DBContext Db
        {
            get
            {
                if (DatabaseConnection != null)
                    return DatabaseConnection;
                return _own ?? (_own = new DBContext());
            }
        }

        /// <summary>All versions of the document with this name (or id as text) in the tenant.</summary>
        public IEnumerable<ArchiveDocument> GetDocumentIDs(string document)
        {
            var result = new List<ArchiveDocument>();
            int.TryParse(document, out int id);
            using (IDataReader reader = Db.Connection.ExecuteSelect(Db.Transaction,
                "SELECT d.id, d.name, d.versionnumber, d.folderid, f.name, d.checksum FROM documents d JOIN folders f ON f.id = d.folderid " +
                "WHERE (lower(d.name) = lower(@name) OR d.id = @id) AND (f.tenantlinkid = @tenantid OR @public = 1)",
                "name", document ?? string.Empty, "id", id, "tenantid", TenantId, "public", PublicUserLockOverride ? 1 : 0))
            {
                while (reader.Read())
                {
                    result.Add(new ArchiveDocument
                    {
                        DocumentId = Convert.ToInt32(reader.GetValue(0)),
                        DocumentName = reader.IsDBNull(1) ? null : reader.GetString(1),
                        VersionNumber = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2)),
                        FolderId = reader.IsDBNull(3) ? 0 : Convert.ToInt32(reader.GetValue(3)),
                        FolderName = reader.IsDBNull(4) ? null : reader.GetString(4),
                        Checksum = reader.IsDBNull(5) ? null : reader.GetString(5),
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// After a repository rename: the repository's folder paths that start with the old archive path get
        /// the new one, and the root folder the new name.
        /// </summary>
        public int ChangeCasingForRepository(string oldRepoName, string newRepoName, string newArchivePath)
        {
            int changed = Db.Connection.ExecuteNonQuery(Db.Transaction,
                "UPDATE folders SET name = @newname WHERE lower(name) = lower(@oldname) AND parentid IS NULL AND (tenantlinkid = @tenantid OR @public = 1)",
                "newname", newRepoName, "oldname", oldRepoName, "tenantid", TenantId, "public", PublicUserLockOverride ? 1 : 0);
            changed += Db.Connection.ExecuteNonQuery(Db.Transaction,
                "UPDATE repository_table SET r_archivepath = @path WHERE lower(r_name) IN (lower(@oldname), lower(@newname)) AND (r_tenantlinkid = @tenantid OR @public = 1)",
                "path", newArchivePath, "oldname", oldRepoName, "newname", newRepoName, "tenantid", TenantId, "public", PublicUserLockOverride ? 1 : 0);
            return changed;
        }

        public void Dispose()
        {
            if (_own != null)
            {
                _own.Commit();
                _own.Dispose();
                _own = null;
            }
        }
    }

    /// <summary>
    /// The archive's object locks (OBJECT_LOCKS), folder creation and field changes, run on the caller's
    /// context or an own connection.
    /// </summary>
    public static partial class ArchiveService
    {
        /// <summary>Setting ArchiveService.CasingAlteredRenameAllowed: a rename that only changes the casing is allowed.</summary>
        public static bool CasingAlteredRenameAllowedBool => NorneniaWCF.Util.GetSetting("ArchiveService.CasingAlteredRenameAllowed", true);

        private static T Run<T>(DBContext db, Func<DBContext, T> work)
        {
            if (db != null)
                return work(db);
            using (var own = new DBContext())
            {
                T result = work(own);
                own.Commit();
                return result;
            }
        }

        /// <summary>
        /// Locks the object for the user: 0 when the lock was taken (or the user holds it already),
        /// <see cref="LockReturnCode.ObjectHasLockMessage"/> with the holder's message when someone else holds it.
        /// </summary>
        public static int LockObject(DBContext db, int userId, int tenantId, int processId, int objectId, out string response, LockType lockType, string message)
        {
            string holder = null;
            int code = Run(db, ctx =>
            {
                using (IDataReader reader = ctx.Connection.ExecuteSelect(ctx.Transaction,
                    "SELECT userid, message FROM object_locks WHERE objectid = @objectid AND lockgroup = @lockgroup",
                    "objectid", objectId, "lockgroup", lockType.Group))
                {
                    if (reader.Read())
                    {
                        int lockedBy = Convert.ToInt32(reader.GetValue(0));
                        if (lockedBy != userId)
                        {
                            holder = reader.IsDBNull(1) ? ("locked by user " + lockedBy) : reader.GetString(1);
                            return LockReturnCode.ObjectHasLockMessage;
                        }
                        return LockReturnCode.Locked;
                    }
                }
                ctx.Connection.ExecuteNonQuery(ctx.Transaction,
                    "INSERT INTO object_locks (objectid, lockgroup, lockkind, userid, tenantid, processid, message, lockedat) VALUES (@objectid, @lockgroup, @lockkind, @userid, @tenantid, @processid, @message, @lockedat)",
                    "objectid", objectId, "lockgroup", lockType.Group, "lockkind", lockType.Kind, "userid", userId, "tenantid", tenantId,
                    "processid", processId, "message", (object)message ?? DBNull.Value, "lockedat", DateTime.Now);
                return LockReturnCode.Locked;
            });
            response = holder ?? string.Empty;
            return code;
        }

        /// <summary>Releases the object's lock of this group.</summary>
        public static void UnlockObject(DBContext db, int userId, int tenantId, int processId, int objectId, LockType lockType)
        {
            Run(db, ctx => ctx.Connection.ExecuteNonQuery(ctx.Transaction,
                "DELETE FROM object_locks WHERE objectid = @objectid AND lockgroup = @lockgroup", "objectid", objectId, "lockgroup", lockType.Group));
        }

        /// <summary>
        /// Creates the folder the object URI names below the parent folder (0: a root folder), unless it exists;
        /// <paramref name="error"/> is true when it could not be created.
        /// </summary>
        public static int CreateFolderV31(DBContext db, string folderUri, int parentFolderId, out bool error)
        {
            ItemURI uri = ItemURI.ParseObjectUri(folderUri);
            if (uri == null || string.IsNullOrEmpty(uri.FolderName))
            {
                error = true;
                return 0;
            }
            try
            {
                int id = Run(db, ctx => FolderStore.Ensure(ctx, uri.FolderName, parentFolderId, uri.UserId, uri.TenantId, uri.ProcessId, uri.RepositoryId));
                error = id <= 0;
                return id;
            }
            catch (Exception)
            {
                error = true;
                return 0;
            }
        }

        /// <summary>
        /// Changes one field of a table's row: for "RepositoryTable" the repository's column (only when it
        /// still has the old value).
        /// </summary>
        public static int SetFieldValue(DBContext db, int userId, int tenantId, int processId, string table, string column, string id, string newValue, string oldValue)
        {
            if (!string.Equals(table, "RepositoryTable", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Only RepositoryTable fields can be set.", nameof(table));
            if (!string.Equals(column, WPCommon.RepositoryField.RepositoryName.ColumnName, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unknown repository column " + column + ".", nameof(column));
            int repositoryId = int.Parse(id);
            return Run(db, ctx => ctx.Connection.ExecuteNonQuery(ctx.Transaction,
                "UPDATE repository_table SET r_name = @newvalue WHERE r_id = @id AND lower(r_name) = lower(@oldvalue)",
                "newvalue", newValue, "id", repositoryId, "oldvalue", oldValue ?? newValue));
        }
    }

    /// <summary>The FOLDERS table: repository folder trees.</summary>
    internal static class FolderStore
    {
        /// <summary>The id of the folder with this name under the parent, created when missing.</summary>
        internal static int Ensure(DBContext ctx, string name, int parentId, int userId, int tenantId, int processId, int repositoryId)
        {
            object found = ctx.Connection.ExecuteScalar(ctx.Transaction,
                "SELECT id FROM folders WHERE lower(name) = lower(@name) AND COALESCE(parentid, 0) = @parentid AND processid = @processid",
                "name", name, "parentid", parentId, "processid", processId);
            if (found != null && !(found is DBNull))
                return Convert.ToInt32(found);
            object created = ctx.Connection.ExecuteScalar(ctx.Transaction,
                "INSERT INTO folders (name, parentid, userlinkid, tenantlinkid, processid, repositoryid) VALUES (@name, NULLIF(@parentid, 0), @userid, @tenantid, @processid, NULLIF(@repositoryid, 0)) RETURNING id",
                "name", name, "parentid", Math.Max(parentId, 0), "userid", userId, "tenantid", tenantId,
                "processid", processId, "repositoryid", Math.Max(repositoryId, 0));
            return Convert.ToInt32(created);
        }
    }
}

namespace WPCommon
{
    /// <summary>Columns of the repository table that ArchiveService.SetFieldValue changes.</summary>
    internal static partial class RepositoryField
    {
        internal static class RepositoryName
        {
            public const string ColumnName = "r_name";
        }
    }
}

namespace Nornenia.API
{
    /// <summary>State of the checksum synchronisation.</summary>
    internal static partial class SynchronizeChecksums
    {
        internal static partial class SynchronizeChecksumFolder
        {
            /// <summary>The documents whose checksums the current run already knows, by document id.</summary>
            public static ConcurrentDictionary<int, Nornenia.WCF.ArchiveDocument.KnownDocRow> knownCacheDocIDs =
                new ConcurrentDictionary<int, Nornenia.WCF.ArchiveDocument.KnownDocRow>();
        }
    }
}
