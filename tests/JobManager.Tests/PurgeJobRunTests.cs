using System;
using Jobs.Tests.Inpoint;
using inPoint.Jobs.Purge;
using Nornenia.Archive.Jobs;
using Nornenia.JobManager.Stub;
using Xunit;

namespace JobManager.Tests
{
    /// <summary>PurgeJob of inPoint.Jobs run by the job-manager stand-in on a purge request of its own tenant.</summary>
    public class PurgeJobRunTests
    {
        /// <summary>
        /// The job lists the enabled tenant, takes its cancelled (Supercede) request for this machine and starts
        /// the workplace modules to write the audit (the CSV/zip document). The hierarchy module's start calls the
        /// repository procedure, whose name is not given for PostgreSQL (see README "Module start"): the job logs
        /// it and the request stays cancelled, not superseded; no audit document is written.
        /// </summary>
        [Fact]
        public void ACancelledRequestIsTakenByTheJobUntilTheModulesStart()
        {
            const int tenant = 31;
            Db.Scalar("INSERT INTO nornenia.ip_tenants (id, name, status, default_archive_id) VALUES (@t, 'purge tenant', 1, 1) ON CONFLICT DO NOTHING", "t", tenant);
            Db.Scalar("DELETE FROM nornenia.ip_purge_request WHERE tenant_id=@t", "t", tenant);
            string pid = Guid.NewGuid().ToString("N");
            Db.Scalar("INSERT INTO nornenia.ip_purge_request (tenant_id, pid, name, creation_date, audit_location, status) VALUES (@t, @p, 'cancelled', now(), 'nornenia-item://1/1', 7)", "t", tenant, "p", pid);

            var service = new JobManagerService();
            var desc = new JobDescription { JobClass = typeof(PurgeJob).AssemblyQualifiedName, Tenant = tenant, Active = true };
            string id = service.CreateJob(desc);
            Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(60)));

            var log = service.GetLog(id);
            Assert.Equal(Environment.MachineName, Db.Scalar("SELECT machine FROM nornenia.ip_purge_request WHERE pid=@p", "p", pid));
            Assert.NotNull(Db.Scalar("SELECT start_date FROM nornenia.ip_purge_request WHERE pid=@p", "p", pid));
            Assert.Equal(7, Db.Scalar("SELECT status FROM nornenia.ip_purge_request WHERE pid=@p", "p", pid));
            LogEntry entry = Assert.Single(log);
            Assert.Equal("Purge job error", entry.Title);
            Assert.Contains("Exception when verifying purge request cancelled " + pid, entry.Message);
            Assert.Contains("\":=\"", entry.Message);
            Db.Scalar("DELETE FROM nornenia.ip_purge_request WHERE pid=@p", "p", pid);
        }
    }
}
