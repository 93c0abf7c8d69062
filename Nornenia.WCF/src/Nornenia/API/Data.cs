using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace Nornenia.API
{
    /// <summary>
    /// The data objects of the administration side that NorneniaWCF names as <c>Data.X</c> (and
    /// <c>Nornenia.API.Data.RepositoryModule.Repository</c>): users, the archive's trace parameters, the
    /// scheduler's job locks and the repository look-up by name.
    /// </summary>
    internal static partial class Data
    {
        /// <summary>Users of the system database.</summary>
        public static partial class NorneniaUser
        {
            /// <summary>All users (own connection).</summary>
            public static List<Nornenia.API.NorneniaUser> GetAllUsers()
            {
                using (var db = new DBContext())
                    return Nornenia.API.NorneniaUser.GetAllUsers(db);
            }
        }

        /// <summary>What the archive's trace lines carry.</summary>
        public static partial class NorneniaArchive
        {
            /// <summary>The archive settings the trace names (paths of the default archive).</summary>
            public static IDictionary<string, string> Parameters
            {
                get
                {
                    var p = new Dictionary<string, string>();
                    foreach (string key in new[] { "NorneniaArchive.ArchivePath", "NorneniaArchive.TemporaryFilePath", "NorneniaArchive.MailPath", "NorneniaArchive.ZipPath", "ExternalScheduler" })
                        p[key] = System.Configuration.ConfigurationManager.AppSettings[key];
                    return p;
                }
            }
        }

        public static partial class Scheduler
        {
            public static partial class Jobs
            {
                /// <summary>
                /// The lock a scheduler job holds on a named object while it runs: the object name, the thread and
                /// machine that hold it and the job id. Its text form is the lock id.
                /// </summary>
                public partial class JobLockBase
                {
                    public JobLockBase(string name, int threadId, string machineName, string jobId)
                    {
                        Name = name;
                        ThreadId = threadId;
                        MachineName = machineName;
                        JobId = jobId;
                    }

                    public string Name { get; }
                    public int ThreadId { get; }
                    public string MachineName { get; }
                    public string JobId { get; }

                    public override string ToString()
                    {
                        return Name + "|" + MachineName + "|" + ThreadId + "|" + JobId;
                    }
                }
            }
        }

        public static partial class RepositoryModule
        {
            /// <summary>A repository of a process found by name (REPOSITORY_TABLE).</summary>
            public partial class Repository
            {
                public int Id { get; set; }
                public string Name { get; set; }
                public int TenantId { get; set; }
                public int ProcessId { get; set; }

                /// <summary>
                /// The repository with this name (case-insensitive) in the process; null when there is none.
                /// Only the process is compared: a repository belongs to one process, whose tenant owns it.
                /// </summary>
                public static Repository Get(string name, int tenantId, int processId)
                {
                    if (string.IsNullOrEmpty(name))
                        return null;
                    using (var db = new SqlServerDBContext())
                    using (IDataReader reader = db.ExecuteReader(
                        "SELECT r_id, r_name, r_tenantlinkid, r_processid FROM repository_table WHERE lower(r_name) = lower(@name) AND r_processid = @processid",
                        CommandType.Text, new ParameterCol("name", name), new ParameterCol("processid", processId)))
                    {
                        if (!reader.Read())
                            return null;
                        return new Repository
                        {
                            Id = Convert.ToInt32(reader.GetValue(0)),
                            Name = reader.GetString(1),
                            TenantId = reader.IsDBNull(2) ? tenantId : Convert.ToInt32(reader.GetValue(2)),
                            ProcessId = Convert.ToInt32(reader.GetValue(3)),
                        };
                    }
                }
            }
        }
    }
}
