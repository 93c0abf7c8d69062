using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.Unify.Common;
using SameBusinessLogicLayer;
using static Nornenia.DB.DBAccess;

namespace Nornenia.WCF
{
    /// <summary>
    /// Members that only the process, repository, user/role and content administration uses:
    /// its business layer (<see cref="bl"/>), database context, log calls, checksum runs, the small helper
    /// classes it names (Util, Re, If, Job, Process ...) and the archive-side lock and folder calls.
    /// </summary>
    public partial class NorneniaWCF
    {
        #region Database and business layer

        /// <summary>
        /// The system database that <c>new DBContext()</c> connects to: wpcommon's Nornenia connection. Set
        /// when the class is first used (before any instance exists).
        /// </summary>
        private static readonly bool _defaultDbConnectionRegistered = RegisterDefaultDbConnection();

        private static bool RegisterDefaultDbConnection()
        {
            if (DBAccess.DefaultConnectionFactory == null)
                DBAccess.DefaultConnectionFactory = () => wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            return true;
        }

        private BusinessLogic _businessLogic;

        /// <summary>The business layer of the administration calls (processes, repositories, roles, content).</summary>
        internal BusinessLogic bl
        {
            get { return _businessLogic ?? (_businessLogic = new BusinessLogic(this)); }
        }

        /// <summary>The caller's database context, when the service works inside one (null: each call opens its own).</summary>
        public DBContext DatabaseConnection { get; set; }

        /// <summary>The caller's transaction on <see cref="DatabaseConnection"/>.</summary>
        public IDbTransaction Transaction { get; set; }

        /// <summary>The context the archive-service calls run on (the caller's, or null for an own connection).</summary>
        private DBContext _sqlsa
        {
            get { return DatabaseConnection; }
        }

        /// <summary>
        /// A repository object that the parameter ids are read from:
        /// <c>ArchiveRepository.Parameters.ConvertShowButtons</c> names the id on this instance.
        /// </summary>
        private static readonly ArchiveRepository ArchiveRepository = new ArchiveRepository();

        #endregion

        #region Log

        private static readonly ILog _adminLog = LogManager.GetLogger("Nornenia.WCF.NorneniaWCF.Administration");

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
                return format;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }

        public void Log(string message)
        {
            _adminLog.Info(message);
        }

        public void Log(Exception ex)
        {
            _adminLog.Error(ex == null ? "(no exception)" : ex.Message, ex);
        }

        public void Debug(string format, params object[] args)
        {
            if (_adminLog.IsDebugEnabled)
                _adminLog.Debug(Format(format, args));
        }

        public void Debug(Exception ex)
        {
            _adminLog.Debug(ex == null ? "(no exception)" : ex.Message, ex);
        }

        /// <summary>A trace line at the given level, with the parameters it concerns.</summary>
        public void Trace(string message, object parameters, LogLevels level)
        {
            string text = parameters == null ? message : message + " " + DescribeParameters(parameters);
            switch (level)
            {
                case LogLevels.WCF_Error:
                    _adminLog.Error(text);
                    break;
                case LogLevels.WCF_Main:
                    _adminLog.Info(text);
                    break;
                default:
                    if (_adminLog.IsDebugEnabled)
                        _adminLog.Debug(text);
                    break;
            }
        }

        private static string DescribeParameters(object parameters)
        {
            if (parameters is System.Collections.IDictionary dict)
            {
                var parts = new List<string>();
                foreach (System.Collections.DictionaryEntry e in dict)
                    parts.Add(e.Key + "=" + e.Value);
                return "[" + string.Join(", ", parts) + "]";
            }
            return Convert.ToString(parameters, CultureInfo.InvariantCulture);
        }

        /// <summary>A warning line (the archive-folder creation reports that a folder could not be made).</summary>
        public void trace(string format, params object[] args)
        {
            _adminLog.Warn(Format(format, args));
        }

        /// <summary>The levels of <see cref="Trace"/>.</summary>
        public enum LogLevels
        {
            WCF_Debug = 0,
            WCF_Main = 1,
            WCF_Error = 2,
        }

        /// <summary>The message for a fault, with the hint where to look.</summary>
        internal static string AppendHelpMessage(Exception e)
        {
            Exception b = e.GetBaseException();
            return b.Message + " (" + b.GetType().Name + "; see the server log of the Nornenia WCF service for details)";
        }

        #endregion

        #region Scheduler, checksums

        /// <summary>True when an external scheduler (setting ExternalScheduler = true) runs the folder checksum jobs.</summary>
        internal static bool ExternalSchedulerEnabled()
        {
            return Util.GetSetting("ExternalScheduler", false);
        }

        /// <summary>What a checksum run did.</summary>
        internal sealed class ChecksumRunResult
        {
            public int ProcessedDocuments { get; set; }
            public int ProcessedFolders { get; set; }
            public string Checksum { get; set; }
        }

        /// <summary>
        /// Recalculates the checksum of the documents the URI names (one document, or the documents of a folder):
        /// the MD5 over the documents' content checksums in EID order, stored as the folder's checksum.
        /// </summary>
        internal ChecksumRunResult _RecalculateChecksumV27(string itemUri)
        {
            return bl.RecalculateChecksum(itemUri, false);
        }

        /// <summary>Folder checksum from the stored document checksums only (no content is read).</summary>
        internal void RecalculateFolderChecksumFast(string itemUri)
        {
            bl.RecalculateChecksum(itemUri, true);
        }

        internal RecalculateChecksumReturnValueV31 RecalculateChecksumFolderInternal(string itemUri)
        {
            ChecksumRunResult r = bl.RecalculateChecksum(itemUri, false);
            return new RecalculateChecksumReturnValueV31(r.ProcessedDocuments) { ProcessedFolders = r.ProcessedFolders, Checksum = r.Checksum };
        }

        #endregion

        #region Documents, links, archive access

        /// <summary>Deletes the documents (logically, not purged).</summary>
        internal DocumentDeleteResult DeleteDocumentsByUris(DBContext db, string[] itemUris)
        {
            if (itemUris == null || itemUris.Length == 0)
                return new DocumentDeleteResult { Items = new List<DocumentDeleteResult.BaseItem>() };
            return DocumentDelete(itemUris.ToList(), false);
        }

        /// <summary>The links from the source item, on the context's connection.</summary>
        public List<ItemLink> ItemLink_GetLinksFromSource(DBContext db, string itemUri, ItemLinkType? itemType)
        {
            return ItemLink_GetLinksFromSource(itemUri, db == null ? null : db.Connection, db == null ? null : db.Transaction, itemType);
        }

        /// <summary>True when the archive may be searched with the public user's access (setting UseArchivePublicAccess).</summary>
        internal static bool GetUseArchivePublicAccessFlag(DBContext db)
        {
            return Util.GetSetting("UseArchivePublicAccess", false);
        }

        /// <summary>Receives the archive's exports for this service: logs each exported file.</summary>
        internal sealed class MyNorneniaExport : INorneniaExport
        {
            private readonly NorneniaWCF _owner;

            public MyNorneniaExport(NorneniaWCF owner)
            {
                _owner = owner;
            }

            public void Exported(string itemUri, string filePath)
            {
                _owner.Debug("Exported {0} to {1}", itemUri, filePath);
            }
        }

        /// <summary>Check-in helpers: creating the folders of a repository path.</summary>
        public sealed class CheckIn
        {
            private readonly NorneniaWCF _owner;

            public CheckIn(NorneniaWCF owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Creates the folder path (separated by \ or /) below the repository's root folder, each missing
            /// level once; returns the id of the last folder.
            /// </summary>
            public int CreateFolder(string folderPath, string repositoryName, int repositoryID, int processID, int userID, int tenantID)
            {
                return _owner.bl.CreateFolderPath(folderPath, repositoryName, repositoryID, processID, userID, tenantID);
            }
        }

        #endregion

        #region Helper classes of the administration calls

        /// <summary>Settings, strings and the small database reads of the administration calls.</summary>
        public static class Util
        {
            /// <summary>How the lock server acts on the last repository rename (1: public tenant fixed, 99: own user's lock).</summary>
            public static int ActOnLockServer { get; set; }

            public static bool IsNullOrEmpty(string s)
            {
                return string.IsNullOrEmpty(s);
            }

            /// <summary>An application setting; empty when not set.</summary>
            public static string GetSetting(string name)
            {
                return ConfigurationManager.AppSettings[name] ?? string.Empty;
            }

            /// <summary>A boolean application setting (true/false/1/0); the default when not set or not readable.</summary>
            public static bool GetSetting(string name, bool defaultValue)
            {
                string v = ConfigurationManager.AppSettings[name];
                if (string.IsNullOrWhiteSpace(v))
                    return defaultValue;
                v = v.Trim();
                if (bool.TryParse(v, out bool b))
                    return b;
                if (int.TryParse(v, out int i))
                    return i != 0;
                return defaultValue;
            }

            /// <summary>The first column of the first row as text (null when there is none).</summary>
            public static string GetFirstStringFromDataReader(DBContext db, string sql)
            {
                using (IDataReader reader = db.Connection.ExecuteSelect(db.Transaction, sql))
                {
                    if (reader.Read() && !reader.IsDBNull(0))
                        return Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture);
                }
                return null;
            }

            /// <summary>Server, database and user information for GetVersionInformation.</summary>
            public static NorneniaInformation GetNorneniaInformation(DBContext db, int userId)
            {
                var info = new NorneniaInformation
                {
                    ServerVersion = typeof(NorneniaWCF).Assembly.GetName().Version.ToString(),
                    MachineName = Environment.MachineName,
                    UserId = userId,
                };
                try
                {
                    info.DatabaseVersion = GetFirstStringFromDataReader(db, "select patchversion from versiontable");
                }
                catch (Exception)
                {
                    info.DatabaseVersion = null;
                }
                List<NorneniaUser> users = NorneniaUser.GetAllUsers(db);
                NorneniaUser user = users.FirstOrDefault(u => u.UserID == userId);
                if (user != null)
                {
                    info.UserName = user.Name;
                    info.TenantId = user.TenantId;
                }
                return info;
            }

            /// <summary>
            /// Joins path parts with single backslashes (the archive paths are UNC-like, <c>\\archive\repo\</c>);
            /// a leading \\ of the first part stays, an empty last part gives a trailing backslash.
            /// </summary>
            public static string SmartCombine(params string[] parts)
            {
                if (parts == null || parts.Length == 0)
                    return string.Empty;
                var sb = new StringBuilder();
                for (int i = 0; i < parts.Length; i++)
                {
                    string p = (parts[i] ?? string.Empty).Replace('/', '\\');
                    if (i == 0)
                    {
                        sb.Append(p.TrimEnd('\\'));
                        continue;
                    }
                    sb.Append('\\').Append(p.Trim('\\'));
                }
                if (parts.Length == 1 && (parts[0] ?? "").EndsWith("\\"))
                    sb.Append('\\');
                return sb.ToString();
            }

            /// <summary>A name usable in a URL path: trimmed, characters other than letters, digits, space, '-', '_' and '.' removed.</summary>
            public static string FixURLName(string name)
            {
                if (name == null)
                    return string.Empty;
                var sb = new StringBuilder(name.Length);
                foreach (char c in name.Trim())
                {
                    if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_' || c == '.')
                        sb.Append(c);
                }
                return sb.ToString().Trim();
            }

            /// <summary>The state of the running job object with this name ("" when none runs).</summary>
            public static string ExistsJobObject(string name)
            {
                return Job.GetObjectState(name);
            }
        }

        /// <summary>Regular-expression helpers.</summary>
        public static class Re
        {
            private static readonly Regex Tags = new Regex("<[^>]*>", RegexOptions.Compiled);
            private static readonly Regex Unsafe = new Regex("[<>\"]", RegexOptions.Compiled);

            /// <summary>The text without HTML tags, entities decoded and remaining markup characters removed.</summary>
            public static string RemoveHtmlChars(string text)
            {
                if (string.IsNullOrEmpty(text))
                    return text;
                string s = Tags.Replace(text, string.Empty);
                s = System.Net.WebUtility.HtmlDecode(s);
                return Unsafe.Replace(s, string.Empty);
            }
        }

        /// <summary>Choice between two computed values.</summary>
        public static class If
        {
            public static T Get<T>(bool condition, Func<T> whenTrue, Func<T> whenFalse)
            {
                return condition ? whenTrue() : whenFalse();
            }
        }

        /// <summary>The item kinds the checksum calls tell apart (values of Nornenia.Unify.Common.Search.ItemType).</summary>
        public static class ItemType
        {
            public const Nornenia.Unify.Common.Search.ItemType Document = Nornenia.Unify.Common.Search.ItemType.Document;
            public const Nornenia.Unify.Common.Search.ItemType Folder = Nornenia.Unify.Common.Search.ItemType.Folder;
        }

        /// <summary>Processes by id (for the form definition of a data document).</summary>
        public static class Process
        {
            public static NorneniaProcess Get(int processId)
            {
                return NorneniaProcess.Load(processId);
            }
        }

        /// <summary>JSON text of call arguments for the log.</summary>
        public static class A
        {
            public static string JsonIndent(object value)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented);
            }
        }

        /// <summary>The documents and folders below a URI.</summary>
        public static class ArchiveSearch
        {
            /// <summary>
            /// The entries of the folders named in <paramref name="pipeDividedFolderList"/> (folder ids separated
            /// by |; empty: the folder of <paramref name="fromURI"/>) of the repository, and how many there are.
            /// </summary>
            public static Tuple<IFileListingElement[], long> GetDocumentOrFolderItemList(string fromURI, int repositoryId,
                int processId, int userId, int tenantId, string pipeDividedFolderList)
            {
                IFileListingElement[] items = BusinessLogic.ListFolders(fromURI, repositoryId, processId, pipeDividedFolderList);
                return Tuple.Create(items, (long)items.Length);
            }
        }

        /// <summary>The in-process jobs of the service (delete orders) and the suspension of all jobs of a tenant.</summary>
        public static class Job
        {
            private static readonly ConcurrentDictionary<string, JobBase> _jobs = new ConcurrentDictionary<string, JobBase>();
            private static readonly ConcurrentDictionary<int, bool> _suspended = new ConcurrentDictionary<int, bool>();
            private static readonly ConcurrentDictionary<string, string> _objects = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            internal static void Register(JobBase job)
            {
                _jobs[job.JobID] = job;
            }

            /// <summary>
            /// Runs the registered job synchronously under its lock; returns what the job counts as done (e.g. the
            /// deleted documents). A tenant whose jobs are suspended gets a fault.
            /// </summary>
            public static int Run(string jobId, string lockId)
            {
                if (!_jobs.TryGetValue(jobId, out JobBase job))
                    throw new InvalidOperationException("Job " + jobId + " is not known.");
                if (job.LockID != lockId)
                    throw new InvalidOperationException("Job " + jobId + " is not held by lock " + lockId + ".");
                if (_suspended.ContainsKey(job.TenantId))
                    throw new FaultException(new FaultReason("The jobs of tenant " + job.TenantId + " are suspended."), new FaultCode("JobsSuspended"));
                _objects[job.Name] = "running";
                try
                {
                    return job.Execute();
                }
                finally
                {
                    string ignored;
                    _objects.TryRemove(job.Name, out ignored);
                    JobBase removed;
                    _jobs.TryRemove(jobId, out removed);
                }
            }

            /// <summary>How many jobs are running.</summary>
            public static int HowManyActiveJob(DBContext db)
            {
                return _jobs.Values.Count(j => j.Running);
            }

            /// <summary>True while any job runs.</summary>
            public static bool HowManyActiveJobCount()
            {
                return _jobs.Values.Any(j => j.Running);
            }

            /// <summary>Suspends the tenant's jobs: new runs are refused until <see cref="Resume"/>. Returns 0.</summary>
            public static int Suspend(int tenantId)
            {
                _suspended[tenantId] = true;
                return 0;
            }

            public static void Resume(int tenantId)
            {
                bool ignored;
                _suspended.TryRemove(tenantId, out ignored);
            }

            public static bool IsSuspended(int tenantId)
            {
                return _suspended.ContainsKey(tenantId);
            }

            /// <summary>The state of the job object with this name: "running", or "" when none runs.</summary>
            internal static string GetObjectState(string name)
            {
                return name != null && _objects.TryGetValue(name, out string state) ? state : string.Empty;
            }

            internal static void SetObjectState(string name, string state)
            {
                if (string.IsNullOrEmpty(state))
                {
                    string ignored;
                    _objects.TryRemove(name, out ignored);
                }
                else
                {
                    _objects[name] = state;
                }
            }
        }

        /// <summary>A job of <see cref="Job"/>: id, lock and what it runs.</summary>
        public abstract class JobBase
        {
            protected JobBase(string name, int tenantId)
            {
                Name = name;
                TenantId = tenantId;
                JobID = Guid.NewGuid().ToString("N");
                LockID = new Nornenia.API.Data.Scheduler.Jobs.JobLockBase(name, Thread.CurrentThread.ManagedThreadId, Environment.MachineName, JobID).ToString();
            }

            public string Name { get; }
            public int TenantId { get; }
            public string JobID { get; }
            public string LockID { get; }
            public bool Running { get; protected set; }

            internal abstract int Execute();
        }

        /// <summary>The work of a job: gets its argument and gives back its result.</summary>
        public interface IJobWorker<TResult, TArg>
        {
            TResult Execute(DBContext db, UserInfoV33 userInfo, TArg argument);

            /// <summary>What the run counts as done.</summary>
            int Count(TResult result);
        }

        /// <summary>A job on <typeparamref name="TArg"/> with result <typeparamref name="TResult"/>.</summary>
        public sealed class Job<TResult, TArg> : JobBase
        {
            private readonly DBContext _db;
            private readonly UserInfoV33 _userInfo;
            private IJobWorker<TResult, TArg> _worker;
            private TArg _argument;

            public Job(DBContext db, UserInfoV33 userInfo)
                : base(typeof(TResult).Name, userInfo == null ? 0 : userInfo.TenantId)
            {
                _db = db;
                _userInfo = userInfo;
            }

            public TResult Result { get; private set; }

            /// <summary>Sets the worker and its argument and registers the job (the name keeps the callers' spelling).</summary>
            public void Initalize(IJobWorker<TResult, TArg> worker, TArg argument)
            {
                _worker = worker ?? throw new ArgumentNullException(nameof(worker));
                _argument = argument;
                Job.Register(this);
            }

            internal override int Execute()
            {
                Running = true;
                try
                {
                    Result = _worker.Execute(_db, _userInfo, _argument);
                    return _worker.Count(Result);
                }
                finally
                {
                    Running = false;
                    if (_db != null)
                        _db.Dispose();
                }
            }
        }

        #endregion
    }

    /// <summary>A fault with a message and a code (and optionally the HTTP status for REST clients).</summary>
    public class FaultExcep : FaultException
    {
        public FaultExcep(string message, string code)
            : base(new FaultReason(message), new FaultCode(string.IsNullOrEmpty(code) ? "0" : code))
        {
        }

        public FaultExcep(string message, string code, string httpStatus)
            : this(message, code)
        {
            HttpStatus = httpStatus;
        }

        public string HttpStatus { get; }
    }

    /// <summary>Helpers of the administration calls on strings.</summary>
    public static partial class AdminStringExtensions
    {
        /// <summary>True for null or empty text.</summary>
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// The tenant an item URI belongs to: from an archive-object URI its tenant; for other URIs the system
        /// tenant (1).
        /// </summary>
        public static int GetTenantId(this string itemUri)
        {
            ItemURI uri = ItemURI.ParseObjectUri(itemUri);
            return uri != null && uri.TenantId > 0 ? uri.TenantId : 1;
        }
    }
}
