/*
 * Implements the administration operations on the system database: creating, editing, copying and
 * deleting processes and repositories, moving ownership, role membership, building and listing
 * folders, and folder checksums. Methods without a DBContext parameter do their database work in a
 * context opened by WithDb, which commits only when the work returns normally. Methods that take a
 * DBContext run in the caller's transaction, and those of them that write commit it themselves.
 * Rows come back through Rows as case-insensitive dictionaries and are mapped by ReadProcess or
 * ReadRepository. These first fill the object from the stored settings text and then set the
 * column-backed properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.WCF;
using static Nornenia.DB.DBAccess;

namespace SameBusinessLogicLayer
{
    /// <summary>
    /// The business layer of NorneniaWCF's administration calls (the <c>bl</c> of the service): processes, repositories, roles
    /// and ownership on the system database (tables PROCESSES, REPOSITORY_TABLE, FOLDERS, DOCUMENTS,
    /// WCF_ROLES, WCF_USERROLES, schema/320_wcf_processes.sql), and the document calls, which go through the
    /// service's own document operations.
    /// </summary>
    public partial class BusinessLogic
    {
        private readonly NorneniaWCF _wcf;

        public BusinessLogic(NorneniaWCF wcf)
        {
            _wcf = wcf;
        }

        #region Database helpers

        /// <summary>
        /// Opens an own context on the default connection, runs the work and commits. An exception
        /// from the work skips Commit while the using block still disposes the context. An error
        /// returned as a response value, such as a validation message, still reaches Commit.
        /// </summary>
        private static T WithDb<T>(Func<DBContext, T> work)
        {
            using (DBContext db = DBContext.CreateOwnDBContext(CreateDefaultConnection(), true))
            {
                T result = work(db);
                db.Commit();
                return result;
            }
        }

        /// <summary>
        /// pairs alternate parameter name and value, e.g. "id", 5. All rows are read into memory
        /// before returning, so the reader is closed when callers such as RecalculateChecksum run
        /// updates while they go through the result.
        /// </summary>
        private static List<Dictionary<string, object>> Rows(DBContext db, string sql, params object[] pairs)
        {
            var rows = new List<Dictionary<string, object>>();
            using (IDataReader reader = db.Connection.ExecuteSelect(db.Transaction, sql, pairs))
            {
                while (reader.Read())
                {
                    // Column lookup ignores case, and a database NULL becomes a plain null.
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static int Exec(DBContext db, string sql, params object[] pairs)
        {
            return db.Connection.ExecuteNonQuery(db.Transaction, sql, pairs);
        }

        private static object Scalar(DBContext db, string sql, params object[] pairs)
        {
            object v = db.Connection.ExecuteScalar(db.Transaction, sql, pairs);
            // DBNull becomes null so callers can use ?? and null tests for a missing row or a NULL
            // value.
            return v is DBNull ? null : v;
        }

        private static int I(Dictionary<string, object> row, string column)
        {
            // A missing column or null gives 0; invariant culture keeps the conversion independent
            // of the server's locale.
            return row.TryGetValue(column, out object v) && v != null ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
        }

        private static string S(Dictionary<string, object> row, string column)
        {
            // A missing column or null gives null, not an empty string.
            return row.TryGetValue(column, out object v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
        }

        private static object DbValue(object value)
        {
            // Turns a null into DBNull.Value so the parameter is bound as SQL NULL.
            return value ?? DBNull.Value;
        }

        #endregion

        #region Processes

        /// <summary>
        /// ReadProcess takes these columns by name, so their order here does not matter.
        /// </summary>
        private const string ProcessColumns = "id, name, position, tenantlinkid, userlinkid, processguid, refprocessguid, settings";

        /// <summary>
        /// The settings text is applied first, so the column values set afterwards win over any
        /// property of the same name it filled.
        /// </summary>
        private static NorneniaProcess ReadProcess(Dictionary<string, object> row)
        {
            var p = new NorneniaProcess();
            ArchiveSettingsText.Read(p, S(row, "settings"));
            p.Id = I(row, "id");
            p.Name = S(row, "name");
            p.Position = I(row, "position");
            p.TenantLinkId = I(row, "tenantlinkid");
            p.UserLinkId = I(row, "userlinkid");
            p.ProcessGuid = S(row, "processguid");
            p.RefProcessGuid = S(row, "refprocessguid");
            return p;
        }

        private static string ProcessSettings(NorneniaProcess p)
        {
            // The names passed are exactly the properties that ReadProcess takes from columns.
            return ArchiveSettingsText.Write(p, nameof(NorneniaProcess.Id), nameof(NorneniaProcess.Name), nameof(NorneniaProcess.Position),
                nameof(NorneniaProcess.TenantLinkId), nameof(NorneniaProcess.UserLinkId), nameof(NorneniaProcess.ProcessGuid), nameof(NorneniaProcess.RefProcessGuid));
        }

        /// <summary>The process with this id (any owner), or null.</summary>
        public static NorneniaProcess LoadProcess(DBContext db, int processId)
        {
            // No owner filter is applied; no row gives null through FirstOrDefault.
            return Rows(db, "SELECT " + ProcessColumns + " FROM processes WHERE id = @id", "id", processId).Select(ReadProcess).FirstOrDefault();
        }

        /// <summary>The process with this id as a one-element array (empty when there is none).</summary>
        public NorneniaProcess[] Get_Process_V27(DBContext db, int userId, int processId)
        {
            NorneniaProcess p = LoadProcess(db, processId);
            return p == null ? new NorneniaProcess[0] : new[] { p };
        }

        public NorneniaProcess[] Get_Process_V27(int userId, int processId)
        {
            return WithDb(db => Get_Process_V27(db, userId, processId));
        }

        /// <summary>The processes with these ids, in their order (unknown ids are left out).</summary>
        public NorneniaProcess[] Get_Processes_V27(int userId, int[] processIds)
        {
            if (processIds == null || processIds.Length == 0)
                return new NorneniaProcess[0];
            // Each id is a separate query; unknown ids drop out and repeated ids are repeated.
            // Example: [4, 9, 4] with 9 unknown gives [p4, p4].
            return WithDb(db => processIds.Select(id => LoadProcess(db, id)).Where(p => p != null).ToArray());
        }

        /// <summary>The id of the process with this guid (processguid), 0 when there is none.</summary>
        public int GetIntProcessID(string processGuid)
        {
            if (string.IsNullOrEmpty(processGuid))
                return 0;
            // A missing row gives null, which ?? turns into 0 before the conversion.
            return WithDb(db => Convert.ToInt32(Scalar(db, "SELECT id FROM processes WHERE processguid = @guid", "guid", processGuid) ?? 0));
        }

        /// <summary>
        /// Returns the first error text, or null when the process passes. The name test compares
        /// trimmed, lower-cased names within the same tenant and leaves out the process's own id,
        /// so saving an unchanged name passes. Example: "  Orders " clashes with "orders" in tenant
        /// 2 but not with one in tenant 3.
        /// </summary>
        private static string ValidateProcess(DBContext db, NorneniaProcess process, bool checkName)
        {
            if (process == null)
                return "No process given.";
            if (string.IsNullOrWhiteSpace(process.Name))
                return "The process needs a name.";
            if (checkName)
            {
                object other = Scalar(db, "SELECT id FROM processes WHERE lower(name) = lower(@name) AND tenantlinkid = @tenant AND id <> @id",
                    "name", process.Name.Trim(), "tenant", process.TenantLinkId, "id", process.Id);
                if (other != null)
                    return "A process named '" + process.Name.Trim() + "' exists already.";
            }
            return null;
        }

        /// <summary>
        /// Creates the process (name unique in its tenant). <paramref name="entityProcessGuidFlag"/> tells that
        /// the process refers to an entity process (RefProcessGuid set), whose id the caller then looks up.
        /// </summary>
        public NorneniaProcessResponse CreateProcess(NorneniaProcess process, out bool entityProcessGuidFlag)
        {
            // Set before validation, so it is true even when the create then fails.
            entityProcessGuidFlag = process != null && !string.IsNullOrEmpty(process.RefProcessGuid);
            return WithDb(db =>
            {
                string error = ValidateProcess(db, process, true);
                if (error != null)
                    return new NorneniaProcessResponse(new NorneniaErrorsAndLogs(error));
                // The trim and the defaults below go to the clone p, which is what the response
                // returns.
                NorneniaProcess p = process.Clone();
                p.Name = p.Name.Trim();
                // An empty guid gets a new one, and a tenant of 0 or less becomes tenant 1.
                if (string.IsNullOrEmpty(p.ProcessGuid))
                    p.ProcessGuid = Guid.NewGuid().ToString();
                if (p.TenantLinkId <= 0)
                    p.TenantLinkId = 1;
                // RETURNING id gives the new row's id from the INSERT itself, so no second query
                // is needed.
                p.Id = Convert.ToInt32(Scalar(db,
                    "INSERT INTO processes (name, position, tenantlinkid, userlinkid, processguid, refprocessguid, settings) " +
                    "VALUES (@name, @position, @tenant, @user, @guid, @refguid, @settings) RETURNING id",
                    "name", p.Name, "position", p.Position, "tenant", p.TenantLinkId, "user", p.UserLinkId, "guid", p.ProcessGuid,
                    "refguid", DbValue(p.RefProcessGuid), "settings", ProcessSettings(p)));
                return new NorneniaProcessResponse(p);
            });
        }

        /// <summary>Writes the process (with <paramref name="checkName"/> the name must stay unique in its tenant).</summary>
        public NorneniaProcessResponse EditProcess(NorneniaProcess process, bool checkName, out bool entityProcessGuidFlag)
        {
            entityProcessGuidFlag = process != null && !string.IsNullOrEmpty(process.RefProcessGuid);
            return WithDb(db =>
            {
                string error = ValidateProcess(db, process, checkName);
                if (error != null)
                    return new NorneniaProcessResponse(new NorneniaErrorsAndLogs(error));
                // The row must exist; the stored guid is kept, so an edit cannot change it, and a
                // tenant of 0 or less keeps the stored tenant.
                NorneniaProcess stored = LoadProcess(db, process.Id);
                if (stored == null)
                    return new NorneniaProcessResponse(new NorneniaErrorsAndLogs("Process " + process.Id + " does not exist."));
                NorneniaProcess p = process.Clone();
                p.Name = p.Name.Trim();
                p.ProcessGuid = stored.ProcessGuid;
                if (p.TenantLinkId <= 0)
                    p.TenantLinkId = stored.TenantLinkId;
                // processguid is not in the SET list, matching the kept stored guid.
                Exec(db, "UPDATE processes SET name = @name, position = @position, tenantlinkid = @tenant, userlinkid = @user, refprocessguid = @refguid, settings = @settings WHERE id = @id",
                    "name", p.Name, "position", p.Position, "tenant", p.TenantLinkId, "user", p.UserLinkId, "refguid", DbValue(p.RefProcessGuid),
                    "settings", ProcessSettings(p), "id", p.Id);
                return new NorneniaProcessResponse(p);
            });
        }

        /// <summary>Deletes the process; refused while repositories belong to it.</summary>
        public void DeleteProcess(NorneniaProcess process)
        {
            // A null process throws before any context is opened.
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            WithDb(db =>
            {
                // The throw happens inside WithDb, so nothing is committed while repositories
                // still point at the process.
                int repositories = Convert.ToInt32(Scalar(db, "SELECT count(*) FROM repository_table WHERE r_processid = @id", "id", process.Id));
                if (repositories > 0)
                    throw new InvalidOperationException("The process " + process.Id + " still has " + repositories + " repositories; delete them first.");
                Exec(db, "DELETE FROM arc_parameter WHERE objtype = 'P' AND objid = @id", "id", process.Id);
                // Parameters of type 'P' are deleted first; if the process row does not exist the
                // throw that follows skips the commit, so that parameter delete is not kept
                // either.
                if (Exec(db, "DELETE FROM processes WHERE id = @id", "id", process.Id) == 0)
                    throw new InvalidOperationException("Process " + process.Id + " does not exist.");
                // WithDb needs a result, so a dummy 0 is returned.
                return 0;
            });
        }

        /// <summary>
        /// Copies the process of one user to another: a new process with the same settings and parameters,
        /// owned by <paramref name="toUserId"/>, named "&lt;name&gt; (&lt;user&gt;)".
        /// </summary>
        public NorneniaProcess CopyProcessFromTo(int processId, int fromUserId, int toUserId)
        {
            return WithDb(db =>
            {
                NorneniaProcess source = LoadProcess(db, processId);
                if (source == null)
                    throw new InvalidOperationException("Process " + processId + " does not exist.");
                // Ownership is only checked when both fromUserId and the stored owner are
                // positive. Example: a process with owner 0 can be copied from any user.
                if (fromUserId > 0 && source.UserLinkId > 0 && source.UserLinkId != fromUserId)
                    throw new InvalidOperationException("Process " + processId + " does not belong to user " + fromUserId + ".");
                NorneniaProcess copy = source.Clone();
                copy.UserLinkId = toUserId;
                copy.ProcessGuid = Guid.NewGuid().ToString();
                // The suffix is the target user's id, e.g. "Billing (17)" for user 17.
                copy.Name = source.Name + " (" + toUserId + ")";
                copy.Id = Convert.ToInt32(Scalar(db,
                    "INSERT INTO processes (name, position, tenantlinkid, userlinkid, processguid, refprocessguid, settings) " +
                    "VALUES (@name, @position, @tenant, @user, @guid, @refguid, @settings) RETURNING id",
                    "name", copy.Name, "position", copy.Position, "tenant", copy.TenantLinkId, "user", toUserId, "guid", copy.ProcessGuid,
                    "refguid", DbValue(copy.RefProcessGuid), "settings", ProcessSettings(copy)));
                // INSERT ... SELECT copies every 'P' parameter row of the source to the new id in
                // one statement.
                Exec(db, "INSERT INTO arc_parameter (objtype, objid, paramid, value) SELECT objtype, @newid, paramid, value FROM arc_parameter WHERE objtype = 'P' AND objid = @oldid",
                    "newid", copy.Id, "oldid", processId);
                return copy;
            });
        }

        /// <summary>Marks the processes as synchronised with the other components (the time of the last sync).</summary>
        public void SyncCrossComponent(DBContext db, List<NorneniaProcess> processes)
        {
            // A null list updates nothing, but the caller's transaction is still committed; the
            // stamp is local server time.
            foreach (NorneniaProcess p in processes ?? new List<NorneniaProcess>())
                Exec(db, "UPDATE processes SET synced = @now WHERE id = @id", "now", DateTime.Now, "id", p.Id);
            db.Commit();
        }

        /// <summary>Marks the repositories as synchronised with the other components.</summary>
        public void SyncCrossComponent(DBContext db, List<NorneniaRepository> repositories)
        {
            // Same as for processes, on r_synced, keyed by r_id.
            foreach (NorneniaRepository r in repositories ?? new List<NorneniaRepository>())
                Exec(db, "UPDATE repository_table SET r_synced = @now WHERE r_id = @id", "now", DateTime.Now, "id", r.Id);
            db.Commit();
        }

        #endregion

        #region Repositories

        private const string RepositoryColumns = "r_id, r_name, r_description, r_type, r_processid, r_userlinkid, r_tenantlinkid, r_archivepath, r_checksum, r_beta, r_distinctversion, r_settings";

        /// <summary>
        /// Same order as ReadProcess: settings text first, columns after; any non-zero r_beta means
        /// beta.
        /// </summary>
        private static NorneniaRepository ReadRepository(Dictionary<string, object> row)
        {
            var r = new NorneniaRepository();
            ArchiveSettingsText.Read(r, S(row, "r_settings"));
            r.Id = I(row, "r_id");
            r.Name = S(row, "r_name");
            r.Description = S(row, "r_description");
            r.TypeNo = I(row, "r_type");
            r.ProcessId = I(row, "r_processid");
            r.UserLinkId = I(row, "r_userlinkid");
            r.TenantLinkId = I(row, "r_tenantlinkid");
            r.ArchivePath = S(row, "r_archivepath");
            r.CheckSumForInsert = S(row, "r_checksum");
            r.IsBeta = I(row, "r_beta") != 0;
            r.DistinctVersion = S(row, "r_distinctversion");
            return r;
        }

        private static string RepositorySettings(NorneniaRepository r)
        {
            return ArchiveSettingsText.Write(r, nameof(NorneniaRepository.Id), nameof(NorneniaRepository.Name), nameof(NorneniaRepository.Description),
                nameof(NorneniaRepository.TypeNo), nameof(NorneniaRepository.ProcessId), nameof(NorneniaRepository.UserLinkId), nameof(NorneniaRepository.TenantLinkId),
                nameof(NorneniaRepository.ArchivePath), nameof(NorneniaRepository.CheckSumForInsert), nameof(NorneniaRepository.IsBeta), nameof(NorneniaRepository.DistinctVersion));
        }

        private static NorneniaRepository LoadRepository(DBContext db, int id)
        {
            return Rows(db, "SELECT " + RepositoryColumns + " FROM repository_table WHERE r_id = @id", "id", id).Select(ReadRepository).FirstOrDefault();
        }

        private static List<NorneniaRepository> AllRepositories(DBContext db)
        {
            // Ordered by name, with id breaking ties between equal names.
            return Rows(db, "SELECT " + RepositoryColumns + " FROM repository_table ORDER BY r_name, r_id").Select(ReadRepository).ToList();
        }

        /// <summary>The short form of the repositories that are not beta; with a version tag only those tagged with it.</summary>
        public NorneniaRepository28MinimalResponse[] Get_FilteredRepositories(string distinctVersion)
        {
            // Beta repositories are always left out. The version test ignores case, so "v2"
            // matches "V2", and a null or empty tag matches all.
            return WithDb(db => AllRepositories(db)
                .Where(r => !r.IsBeta)
                .Where(r => string.IsNullOrEmpty(distinctVersion) || string.Equals(r.DistinctVersion, distinctVersion, StringComparison.OrdinalIgnoreCase))
                .Select(r => new NorneniaRepository28MinimalResponse(r))
                .ToArray());
        }

        /// <summary>One response per repository; beta repositories only when <paramref name="includeBeta"/>.</summary>
        public NorneniaRepository28Response[] Get_FilteredRepositories_V28(bool includeBeta = false)
        {
            // Without includeBeta only repositories with r_beta 0 are returned.
            return WithDb(db => AllRepositories(db)
                .Where(r => includeBeta || !r.IsBeta)
                .Select(r => new NorneniaRepository28Response(r))
                .ToArray());
        }

        public NorneniaRepository28Response Get_Repository_V28(int id)
        {
            return WithDb(db =>
            {
                NorneniaRepository r = LoadRepository(db, id);
                // A missing repository is answered with an error response carrying "404", not an
                // exception.
                return r == null
                    ? new NorneniaRepository28Response(new NorneniaErrorsAndLogs("Repository " + id + " does not exist.", "404"))
                    : new NorneniaRepository28Response(r);
            });
        }

        /// <summary>
        /// Checks run in order and the first failure is returned. The name must be unique within
        /// the process, ignoring case and the repository's own id. A quota pair is only compared
        /// when both values are positive: soft 100 with hard 50 fails, soft 100 with hard 0 passes.
        /// </summary>
        private static string ValidateRepository(DBContext db, NorneniaRepository repo)
        {
            if (repo == null)
                return "No repository given.";
            if (string.IsNullOrWhiteSpace(repo.Name))
                return "The repository needs a name.";
            if (repo.ProcessId <= 0 || LoadProcess(db, repo.ProcessId) == null)
                return "The repository's process " + repo.ProcessId + " does not exist.";
            object other = Scalar(db, "SELECT r_id FROM repository_table WHERE lower(r_name) = lower(@name) AND r_processid = @process AND r_id <> @id",
                "name", repo.Name.Trim(), "process", repo.ProcessId, "id", repo.Id);
            if (other != null)
                return "A repository named '" + repo.Name.Trim() + "' exists already in process " + repo.ProcessId + ".";
            if (repo.QuotaSoftDocuments > 0 && repo.QuotaHardDocuments > 0 && repo.QuotaSoftDocuments > repo.QuotaHardDocuments)
                return "The soft document quota must not exceed the hard quota.";
            if (repo.QuotaSoftFolders > 0 && repo.QuotaHardFolders > 0 && repo.QuotaSoftFolders > repo.QuotaHardFolders)
                return "The soft folder quota must not exceed the hard quota.";
            return null;
        }

        /// <summary>
        /// Creates the repository in its process (name unique there) with its archive path below the archive
        /// root (<c>\\archive\&lt;name&gt;\</c>) and its root folder.
        /// </summary>
        public NorneniaRepository28Response CreateRepository(NorneniaRepository repo)
        {
            return WithDb(db =>
            {
                string error = ValidateRepository(db, repo);
                if (error != null)
                    return new NorneniaRepository28Response(new NorneniaErrorsAndLogs(error));
                NorneniaRepository r = repo.Clone();
                r.Name = r.Name.Trim();
                // ValidateRepository already proved this process exists, so it is not null here.
                NorneniaProcess process = LoadProcess(db, r.ProcessId);
                if (r.TenantLinkId <= 0)
                    r.TenantLinkId = process.TenantLinkId;
                // An empty path is built from the NorneniaArchive.ArchivePath setting, with
                // \\archive\ as default, and the trimmed name.
                if (string.IsNullOrEmpty(r.ArchivePath))
                    r.ArchivePath = NorneniaWCF.Util.SmartCombine(NorneniaArchive.Setting("NorneniaArchive.ArchivePath", @"\\archive\"), r.Name, "");
                r.Id = Convert.ToInt32(Scalar(db,
                    "INSERT INTO repository_table (r_name, r_description, r_type, r_processid, r_userlinkid, r_tenantlinkid, r_archivepath, r_checksum, r_beta, r_distinctversion, r_settings) " +
                    "VALUES (@name, @description, @type, @process, @user, @tenant, @path, @checksum, @beta, @version, @settings) RETURNING r_id",
                    "name", r.Name, "description", DbValue(r.Description), "type", r.TypeNo, "process", r.ProcessId, "user", r.UserLinkId,
                    "tenant", r.TenantLinkId, "path", r.ArchivePath, "checksum", DbValue(r.CheckSumForInsert), "beta", r.IsBeta ? 1 : 0,
                    "version", DbValue(r.DistinctVersion), "settings", RepositorySettings(r)));
                // Makes sure the repository's root folder, named after it with parent 0, exists,
                // in the same transaction as the insert.
                FolderStore.Ensure(db, r.Name, 0, r.UserLinkId, r.TenantLinkId, r.ProcessId, r.Id);
                return new NorneniaRepository28Response(r);
            });
        }

        /// <summary>
        /// Prepares the conversion of the repository's originals: the file types become a lower-case list of
        /// extensions with a leading dot separated by ';' (".doc;.docx"), and a repository that converts
        /// without a chosen option converts all (option 1).
        /// </summary>
        public void HandleConvertOriginal(DBContext db, NorneniaRepository repo, bool force)
        {
            // Nothing changes when repo is null or it neither converts originals nor is forced.
            if (repo == null || (!repo.ConvertOriginal && !force))
                return;
            repo.ConvertFileTypes = NormalizeFileTypes(repo.ConvertFileTypes);
            // An option of 0 or less becomes 1.
            if (repo.ConvertReposOption <= 0)
                repo.ConvertReposOption = 1;
        }

        internal static string NormalizeFileTypes(string fileTypes)
        {
            if (string.IsNullOrWhiteSpace(fileTypes))
                return string.Empty;
            // Splits on ; , space and |, strips a leading *, lower-cases, drops empty and bare "."
            // entries, adds a missing dot and removes duplicates. Example: "*.DOC, docx;.doc ."
            // gives ".doc;.docx".
            IEnumerable<string> types = fileTypes.Split(new[] { ';', ',', ' ', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Trim().TrimStart('*').ToLowerInvariant())
                .Where(t => t.Length > 0 && t != ".")
                .Select(t => t.StartsWith(".") ? t : "." + t)
                .Distinct();
            return string.Join(";", types);
        }

        /// <summary>Writes the repository; <paramref name="documents"/> and <paramref name="folders"/> count what it holds.</summary>
        public NorneniaRepository28Response EditRepository(DBContext db, NorneniaRepository repo, out long documents, out long folders)
        {
            // Counts are zero when validation or the lookup fails; those paths return without
            // committing.
            documents = 0;
            folders = 0;
            string error = ValidateRepository(db, repo);
            if (error != null)
                return new NorneniaRepository28Response(new NorneniaErrorsAndLogs(error));
            NorneniaRepository stored = LoadRepository(db, repo.Id);
            if (stored == null)
                return new NorneniaRepository28Response(new NorneniaErrorsAndLogs("Repository " + repo.Id + " does not exist.", "404"));
            NorneniaRepository r = repo.Clone();
            r.Name = r.Name.Trim();
            // An empty path or a tenant of 0 or less keeps the stored value.
            if (string.IsNullOrEmpty(r.ArchivePath))
                r.ArchivePath = stored.ArchivePath;
            if (r.TenantLinkId <= 0)
                r.TenantLinkId = stored.TenantLinkId;
            Exec(db, "UPDATE repository_table SET r_name = @name, r_description = @description, r_type = @type, r_processid = @process, r_userlinkid = @user, " +
                     "r_tenantlinkid = @tenant, r_archivepath = @path, r_checksum = @checksum, r_beta = @beta, r_distinctversion = @version, r_settings = @settings WHERE r_id = @id",
                "name", r.Name, "description", DbValue(r.Description), "type", r.TypeNo, "process", r.ProcessId, "user", r.UserLinkId,
                "tenant", r.TenantLinkId, "path", DbValue(r.ArchivePath), "checksum", DbValue(r.CheckSumForInsert), "beta", r.IsBeta ? 1 : 0,
                "version", DbValue(r.DistinctVersion), "settings", RepositorySettings(r), "id", r.Id);
            // Counted after the update in the same transaction; documents are counted through
            // their folders' repositoryid.
            folders = Convert.ToInt64(Scalar(db, "SELECT count(*) FROM folders WHERE repositoryid = @id", "id", r.Id));
            documents = Convert.ToInt64(Scalar(db, "SELECT count(*) FROM documents d JOIN folders f ON f.id = d.folderid WHERE f.repositoryid = @id", "id", r.Id));
            // Commits the caller's transaction, which includes anything the caller did before.
            db.Commit();
            return new NorneniaRepository28Response(r);
        }

        /// <summary>Deletes the repository; refused while it still holds documents.</summary>
        public NorneniaRepository28Response DeleteRepository(NorneniaRepository repo)
        {
            // A null repository gives an error response, not an exception as in DeleteProcess.
            if (repo == null)
                return new NorneniaRepository28Response(new NorneniaErrorsAndLogs("No repository given."));
            return WithDb(db =>
            {
                NorneniaRepository stored = LoadRepository(db, repo.Id);
                if (stored == null)
                    return new NorneniaRepository28Response(new NorneniaErrorsAndLogs("Repository " + repo.Id + " does not exist.", "404"));
                // With documents left the answer carries "409" and nothing is deleted.
                long documents = Convert.ToInt64(Scalar(db, "SELECT count(*) FROM documents d JOIN folders f ON f.id = d.folderid WHERE f.repositoryid = @id", "id", repo.Id));
                if (documents > 0)
                    return new NorneniaRepository28Response(new NorneniaErrorsAndLogs("The repository " + stored.Name + " still holds " + documents + " documents.", "409"));
                // The folders are removed here in both cases of the entity folder setting.
                Exec(db, "DELETE FROM folders WHERE repositoryid = @id", "id", repo.Id);
                // With an entity folder path the archive side deletes the repository's row (ArchiveRepository.Delete,
                // after it wrote the conversion parameters); otherwise the administration removes it here.
                if (string.IsNullOrEmpty(NorneniaWCF.Util.GetSetting("EntityFolderPath")))
                {
                    Exec(db, "DELETE FROM arc_parameter WHERE objtype = 'R' AND objid = @id", "id", repo.Id);
                    Exec(db, "DELETE FROM repository_table WHERE r_id = @id", "id", repo.Id);
                }
                return new NorneniaRepository28Response(stored);
            });
        }

        /// <summary>
        /// True when another repository of the process has exactly the new name (case-sensitive); a rename that
        /// only changes the casing of the repository's own name counts as a clash unless
        /// <paramref name="casingAlteredRenameAllowed"/>.
        /// </summary>
        public bool ExistRepoWithSameExactName(DBContext db, bool casingAlteredRenameAllowed, string oldNameLower, string newNameLower,
            string itemUri, int processId, int tenantId, int userId, string oldRepoName)
        {
            // The own row is the one whose name equals oldRepoName exactly; names are compared
            // lower-cased with newNameLower, which must already be lower case. Example with "Docs"
            // (own) and "Archive": "archive" clashes; "docs" clashes only when
            // casingAlteredRenameAllowed is false, and so does an unchanged name.
            foreach (var row in Rows(db, "SELECT r_id, r_name FROM repository_table WHERE r_processid = @process", "process", processId))
            {
                string name = S(row, "r_name") ?? string.Empty;
                bool own = string.Equals(name, oldRepoName, StringComparison.Ordinal);
                if (!own && string.Equals(name.ToLowerInvariant(), newNameLower, StringComparison.Ordinal))
                    return true;
                if (own && !casingAlteredRenameAllowed && string.Equals(name.ToLowerInvariant(), newNameLower, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        #endregion

        #region Users, roles, ownership

        /// <summary>Gives the user's processes, repositories and folders to another user; returns the number of folders moved.</summary>
        public int TransferOwnershipForUser(DBContext db, int fromUserId, int toUserId, out string msg)
        {
            // The same user on both sides returns 0 without touching the database or committing.
            if (fromUserId == toUserId)
            {
                msg = "source and target user are the same";
                return 0;
            }
            // The three updates run in the caller's transaction and are committed together below.
            int processes = Exec(db, "UPDATE processes SET userlinkid = @to WHERE userlinkid = @from", "to", toUserId, "from", fromUserId);
            int repositories = Exec(db, "UPDATE repository_table SET r_userlinkid = @to WHERE r_userlinkid = @from", "to", toUserId, "from", fromUserId);
            int folders = Exec(db, "UPDATE folders SET userlinkid = @to WHERE userlinkid = @from", "to", toUserId, "from", fromUserId);
            db.Commit();
            // The message is empty when no process or repository changed, even if folders moved;
            // the return value counts folders only.
            msg = (processes > 0 || repositories > 0) ? processes + " processes and " + repositories + " repositories were changed" : string.Empty;
            return folders;
        }

        public void RemoveUserFromRole(DBContext db, int userId, int roleId, out string msg)
        {
            // Commits even when no row was deleted, and reports that case in msg.
            int n = Exec(db, "DELETE FROM wcf_userroles WHERE userid = @user AND roleid = @role", "user", userId, "role", roleId);
            db.Commit();
            msg = n == 0 ? "the user was not in the role" : string.Empty;
        }

        /// <summary>Adds the user to the role; <paramref name="queueAlerts"/> is the number of alert subscriptions the role passes on (none here).</summary>
        public void AddUserToRole(DBContext db, int userId, int roleId, out int queueAlerts, out string msg)
        {
            queueAlerts = 0;
            // An unknown role throws before the insert, so nothing is committed.
            if (Scalar(db, "SELECT id FROM wcf_roles WHERE id = @role", "role", roleId) == null)
                throw new InvalidOperationException("Role " + roleId + " does not exist.");
            // When the insert hits a conflict it affects 0 rows, which the message reports.
            int n = Exec(db, "INSERT INTO wcf_userroles (userid, roleid) VALUES (@user, @role) ON CONFLICT DO NOTHING", "user", userId, "role", roleId);
            db.Commit();
            msg = n == 0 ? "the user was in the role already" : string.Empty;
        }

        #endregion

        #region Folders, listings, checksums

        /// <summary>Creates the folders of the path below the repository's root folder; returns the last folder's id.</summary>
        public int CreateFolderPath(string folderPath, string repositoryName, int repositoryId, int processId, int userId, int tenantId)
        {
            return WithDb(db =>
            {
                // The root folder comes first, then each segment under the previous one. Example:
                // "Contracts\Open/Urgent" ensures Contracts under the root, Open under Contracts
                // and Urgent under Open, and returns Urgent's id; a null or empty path returns the
                // root's id.
                int parent = FolderStore.Ensure(db, repositoryName, 0, userId, tenantId, processId, repositoryId);
                foreach (string part in (folderPath ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                    parent = FolderStore.Ensure(db, part, parent, userId, tenantId, processId, repositoryId);
                return parent;
            });
        }

        /// <summary>
        /// The folders and documents of the listed folders (ids separated by |), or of the folder the URI names
        /// (archive-object URI with a folder id or folder name) or of the repository's root folders.
        /// </summary>
        public static IFileListingElement[] ListFolders(string fromUri, int repositoryId, int processId, string pipeDividedFolderList)
        {
            return WithDb(db =>
            {
                var folderIds = new List<int>();
                // Non-numeric parts are skipped: "3| x |5" gives [3, 5].
                foreach (string part in (pipeDividedFolderList ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(part.Trim(), out int id))
                        folderIds.Add(id);
                }
                // Without listed ids, the URI's folder is used, or else the repository's folders
                // with no parent.
                if (folderIds.Count == 0)
                {
                    ItemURI uri = ItemURI.ParseObjectUri(fromUri);
                    if (uri != null && uri.FolderId > 0)
                        folderIds.Add(uri.FolderId);
                    else
                        folderIds.AddRange(Rows(db, "SELECT id FROM folders WHERE repositoryid = @repo AND parentid IS NULL", "repo", repositoryId).Select(r => I(r, "id")));
                }
                var result = new List<IFileListingElement>();
                // The children of each folder are listed, not the folder itself: sub-folders
                // first, then documents, each sorted by name; a folder id listed twice is listed
                // twice.
                foreach (int folderId in folderIds)
                {
                    foreach (var row in Rows(db, "SELECT id, name FROM folders WHERE parentid = @id ORDER BY name", "id", folderId))
                    {
                        result.Add(new FileListingElement
                        {
                            Name = S(row, "name"),
                            IsFolder = true,
                            ItemUri = new ItemURI(S(row, "name"), 0, 0, processId, repositoryId, 0, "", 0, 0) { FolderId = I(row, "id") }.ItemUri(),
                        });
                    }
                    foreach (var row in Rows(db, "SELECT id, name, versionnumber, size, modified FROM documents WHERE folderid = @id ORDER BY name", "id", folderId))
                    {
                        result.Add(new FileListingElement
                        {
                            Name = S(row, "name"),
                            IsFolder = false,
                            Size = row["size"] == null ? 0 : Convert.ToInt64(row["size"]),
                            Modified = row["modified"] == null ? DateTime.MinValue : Convert.ToDateTime(row["modified"]),
                            ItemUri = new ItemURI("", 0, 0, processId, repositoryId, I(row, "id"), S(row, "name"), I(row, "versionnumber"), 0) { FolderId = folderId }.ItemUri(),
                        });
                    }
                }
                return result.ToArray();
            });
        }

        /// <summary>
        /// The folder checksum: MD5 over the checksums of its documents' latest versions (ordered by document
        /// id), stored on the folder and its sub-folders. <paramref name="fast"/> uses the stored document
        /// checksums only; otherwise a document without one gets the MD5 of its name and version.
        /// </summary>
        internal NorneniaWCF.ChecksumRunResult RecalculateChecksum(string itemUri, bool fast)
        {
            // URIs that are not archive-object URIs are refused before any database work.
            ItemURI uri = ItemURI.ParseObjectUri(itemUri);
            if (uri == null)
                throw new ArgumentException("Checksums are calculated for archive-object URIs (nornenia-object://...), not for " + itemUri, nameof(itemUri));
            return WithDb(db =>
            {
                var result = new NorneniaWCF.ChecksumRunResult();
                var folders = new List<int>();
                // Start folders: the document's folder, else the named folder, else the
                // repository's parentless folders. A missing document gives no folders and a
                // result with zero counts and a null checksum.
                if (uri.DocumentId > 0)
                {
                    object folder = Scalar(db, "SELECT folderid FROM documents WHERE id = @id", "id", uri.DocumentId);
                    if (folder != null)
                        folders.Add(Convert.ToInt32(folder));
                }
                else if (uri.FolderId > 0)
                {
                    folders.Add(uri.FolderId);
                }
                else
                {
                    folders.AddRange(Rows(db, "SELECT id FROM folders WHERE repositoryid = @repo AND parentid IS NULL", "repo", uri.RepositoryId).Select(r => I(r, "id")));
                }
                // Breadth-first walk: a folder's children are queued before its documents are
                // hashed. Each folder's checksum covers only its direct documents, and Checksum
                // ends as that of the last folder dequeued, which for a folder without sub-folders
                // is its own.
                var queue = new Queue<int>(folders);
                string last = null;
                while (queue.Count > 0)
                {
                    int folderId = queue.Dequeue();
                    foreach (var child in Rows(db, "SELECT id FROM folders WHERE parentid = @id", "id", folderId))
                        queue.Enqueue(I(child, "id"));
                    var sums = new StringBuilder();
                    foreach (var doc in Rows(db, "SELECT id, name, versionnumber, checksum FROM documents WHERE folderid = @id ORDER BY id", "id", folderId))
                    {
                        string sum = S(doc, "checksum");
                        // Without fast, a missing checksum becomes the MD5 of "name|version", e.g.
                        // "a.pdf|3", and is stored; with fast it stays empty and only its ';' is
                        // appended.
                        if (string.IsNullOrEmpty(sum) && !fast)
                        {
                            sum = Md5(S(doc, "name") + "|" + I(doc, "versionnumber"));
                            Exec(db, "UPDATE documents SET checksum = @sum WHERE id = @id", "sum", sum, "id", I(doc, "id"));
                        }
                        sums.Append(sum).Append(';');
                        result.ProcessedDocuments++;
                    }
                    // A folder with no documents hashes the empty string.
                    last = Md5(sums.ToString());
                    Exec(db, "UPDATE folders SET checksum = @sum WHERE id = @id", "sum", last, "id", folderId);
                    result.ProcessedFolders++;
                }
                result.Checksum = last;
                return result;
            });
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and returns lower-case hex without dashes, 32 characters; null is
        /// hashed as the empty string.
        /// </summary>
        internal static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty))).Replace("-", "").ToLowerInvariant();
        }

        #endregion
    }
}
