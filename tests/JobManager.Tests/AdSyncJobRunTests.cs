/*
 * Tests the AD synchronisation job end to end in two ways. A WCF client talking to a locally
 * hosted job manager covers creation, status, scheduling and log handling. An in-process
 * JobManagerService, writing into PostgreSQL, covers the sync itself. AdSync wraps job settings
 * into a JobDescription, Sync builds those settings for one run, and Sql runs any statement with
 * the shared @dir and @v parameters. Rows takes a snapshot of the test directory's rows, Expected
 * describes the first eight of them, and Clean deletes them, so the sync tests call Clean before
 * and after and compare snapshots between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Nornenia.API;
using Nornenia.Archive.Jobs;
using Nornenia.JobManager.Stub;
using Npgsql;
using workplace.server.usermodule.ADSynchronisation;
using Xunit;

namespace JobManager.Tests
{
    /// <summary>
    /// The user module's AdSyncJob created, started and listed through the job manager's WCF contract over HTTP, and run by the
    /// stand-in against slapd (stubs/AccountManagement/setup-slapd.sh, settings in App.config) into the user-module
    /// tables (schema/285_adsync.sql).
    /// </summary>
    public class AdSyncJobRunTests
    {
        /// <summary>
        /// JobName is left unset here; the create test shows the service fills it in. AppBase
        /// points at the test output folder, so the job class can be loaded from there.
        /// </summary>
        private static JobDescription AdSync(int tenant, AdSyncJobSettings settings)
        {
            var desc = new JobDescription
            {
                JobClass = typeof(AdSyncJob).AssemblyQualifiedName,
                AppBase = AppDomain.CurrentDomain.BaseDirectory,
                Tenant = tenant,
                Active = true,
            };
            desc.WriteSettingsXML(settings);
            return desc;
        }

        /// <summary>
        /// Polls until the status is neither Running nor Waiting, so Idle, Error and Finished all
        /// end the wait.
        /// </summary>
        private static JobDescription WaitUntilIdle(IJobManager client, string id)
        {
            // 200 polls 50 ms apart give the job about ten seconds before TimeoutException is
            // thrown.
            for (int i = 0; i < 200; i++)
            {
                JobDescription d = client.GetJob(id);
                if (d.Status != JobState.Running && d.Status != JobState.Waiting)
                    return d;
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        [Fact]
        public void AJobThatRefusesItsConfigurationEndsInErrorWithItsLogUntilReactivated()
        {
            // Derives the port from the tick count so that repeated runs tend to pick different
            // ports. With TickCount 123456789 the remainder is 16789, so the port is 36789. A
            // negative TickCount gives a negative remainder, so ports range from 1 to 39999.
            string url = "http://127.0.0.1:" + (20000 + Environment.TickCount % 20000) + "/JobManager";
            using (var host = new JobManagerHost(url, TimeSpan.Zero))
            using (ChannelFactory<IJobManager> factory = Nornenia.Archive.Jobs.JobManager.CreateChannelFactory(url))
            {
                IJobManager client = factory.CreateChannel();
                // Tenant 0 with empty settings leaves TenantGroup null, which is the configuration
                // the job refuses.
                string id = client.CreateJob(AdSync(0, new AdSyncJobSettings()));

                JobDescription created = client.GetJob(id);
                Assert.Equal("inPoint AD-Synchronisation Job", created.JobName);
                Assert.Equal(JobState.Idle, created.Status);

                client.StartJob(id);
                JobDescription done = WaitUntilIdle(client, id);

                // AdSyncJob cleared CanContinue on "Tenant is 0, but TenantGroup is not set": not scheduled again.
                Assert.Equal(JobState.Error, done.Status);
                Assert.NotNull(done.LastRun);
                // DueJobs is asked directly on the host's service object, not through the channel,
                // to check the scheduler's view at the current time.
                Assert.Empty(host.Service.DueJobs(DateTime.Now));
                LogEntry entry = Assert.Single(client.GetLog(id));
                Assert.Equal("Error on reading configuration", entry.Title);
                Assert.Contains("TenantGroup is not set", entry.Message);
                Assert.Empty(client.ListRunningJobs(Product.schema_nornenia));
                Assert.Equal(id, client.ListAllJobs(Product.schema_nornenia).Single().JobId);

                // Passing true reactivates the job: it goes from Error back to Idle, but the log
                // entry stays until ClearLog.
                client.SetJobStatus(id, true);
                Assert.Equal(JobState.Idle, client.GetJob(id).Status);
                client.ClearLog(id);
                Assert.Empty(client.GetLog(id));
                // After deletion GetJob returns null rather than throwing.
                Assert.True(client.DeleteJob(id));
                Assert.Null(client.GetJob(id));
                // A job that was created but never started cannot be stopped, so StopJob returns
                // false.
                Assert.False(client.StopJob(client.CreateJob(AdSync(1, null))));
            }
        }

        private const string Cs = "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia;Enlist=false";
        private const string Groups = "(SELECT group_id FROM nornenia.nornenia_groupref WHERE ldappath LIKE @dir)";

        /// <summary>A run-once sync of users, groups (ImportGroups) and memberships, nested members included (Recursive).</summary>
        private static AdSyncJobSettings Sync(string group, string tenantGroup)
        {
            // The three sync flags are combined bitwise into one value.
            return new AdSyncJobSettings
            {
                SyncSetting = AdSynchronizeSetting.SynchronizeObject | AdSynchronizeSetting.SyncToProperties | AdSynchronizeSetting.UpdateGroupMembership,
                RunOnce = true,
                Recursive = true,
                ImportGroups = true,
                SyncGroupsMembersName = group == null ? null : new[] { group },
                TenantGroup = tenantGroup,
            };
        }

        /// <summary>
        /// Opens a new connection per call and returns each row as its fields joined with '|'.
        /// Statements that return no rows give an empty list. A group row of ("adsubgroup", "AD Sub
        /// Group", "nornenia\adsubgroup", 1) becomes "adsubgroup|AD Sub
        /// Group|nornenia\adsubgroup|1". A DBNull field becomes an empty string, because
        /// DBNull.ToString returns "".
        /// </summary>
        private static List<string> Sql(string sql, object v = null)
        {
            var rows = new List<string>();
            using (var con = new NpgsqlConnection(Cs))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                con.Open();
                // The LIKE pattern matches any LDAP path ending in ",dc=nornenia,dc=test", which
                // limits every query and delete to the test directory's entries.
                cmd.Parameters.AddWithValue("dir", "%,dc=nornenia,dc=test");
                // Calls without a value still bind @v, as DBNull.
                cmd.Parameters.AddWithValue("v", v ?? DBNull.Value);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i])));
            }
            return rows;
        }

        /// <summary>
        /// The rows of the directory's (dc=nornenia,dc=test) users and groups: users, groups, memberships, the group in
        /// its group (the second run also adds each group's own row and one with SUBGROUP_ID 0 to NORNENIA_GROUPGROUPREF:
        /// it reads back the SUBGROUP_ID of all the group's USERGROUPREF rows), the number of membership rows, the ids.
        /// </summary>
        private static List<string> Rows()
        {
            // The order of the concatenated queries fixes the order of the snapshot. The first
            // eight entries line up with Expected. The last two are comma-joined user and group id
            // lists, which only the whole-snapshot comparisons use to show that a later run kept
            // the same ids.
            return Sql("SELECT user_name, full_name, user_email, downlevel_logon_name, tenant_id, deleted FROM nornenia.nornenia_userreference WHERE ldappath LIKE @dir ORDER BY 1")
                .Concat(Sql("SELECT group_name, displayname, downlevel_logon_name, tenant_id FROM nornenia.nornenia_groupref WHERE ldappath LIKE @dir ORDER BY 1"))
                .Concat(Sql("SELECT g.group_name, u.user_name FROM nornenia.nornenia_usergroupref m JOIN nornenia.nornenia_groupref g ON g.group_id = m.group_id " +
                    "JOIN nornenia.nornenia_userreference u ON u.user_id = m.user_id WHERE u.ldappath LIKE @dir ORDER BY 1"))
                .Concat(Sql("SELECT g.group_name, s.group_name FROM nornenia.nornenia_groupgroupref r JOIN nornenia.nornenia_groupref g ON g.group_id = r.group_id " +
                    "JOIN nornenia.nornenia_groupref s ON s.group_id = r.subgroup_id AND s.group_id <> r.group_id WHERE g.ldappath LIKE @dir"))
                .Concat(Sql("SELECT count(*) FROM nornenia.nornenia_usergroupref WHERE group_id IN " + Groups))
                .Concat(Sql("SELECT string_agg(user_id::text, ',' ORDER BY user_id) FROM nornenia.nornenia_userreference WHERE ldappath LIKE @dir"))
                .Concat(Sql("SELECT string_agg(group_id::text, ',' ORDER BY group_id) FROM nornenia.nornenia_groupref WHERE ldappath LIKE @dir"))
                .ToList();
        }

        /// <summary>
        /// Removes the link tables first, then groups and users, so no membership or nesting row is
        /// left pointing at a removed id.
        /// </summary>
        private static void Clean()
        {
            // Memberships are deleted from both sides: those of the test groups, and those of the
            // test users in any group.
            Sql("DELETE FROM nornenia.nornenia_usergroupref WHERE group_id IN " + Groups +
                " OR user_id IN (SELECT user_id FROM nornenia.nornenia_userreference WHERE ldappath LIKE @dir)");
            Sql("DELETE FROM nornenia.nornenia_groupgroupref WHERE group_id IN " + Groups);
            Sql("DELETE FROM nornenia.nornenia_groupref WHERE ldappath LIKE @dir");
            Sql("DELETE FROM nornenia.nornenia_userreference WHERE ldappath LIKE @dir");
        }

        /// <summary>
        /// The tenant appears in every user and group row. The trailing 0 on user rows is the
        /// deleted column.
        /// </summary>
        private static string[] Expected(int tenant)
        {
            return new[]
            {
                "adsync1@nornenia.test|AD Sync One|adsync1@nornenia.test|nornenia\\adsync1|" + tenant + "|0",
                "adsync2@nornenia.test|AD Sync Two|adsync2@nornenia.test|nornenia\\adsync2|" + tenant + "|0",
                "adsubgroup|AD Sub Group|nornenia\\adsubgroup|" + tenant,
                "adsyncgroup|AD Sync Group|nornenia\\adsyncgroup|" + tenant,
                "adsubgroup|adsync2@nornenia.test",
                "adsyncgroup|adsync1@nornenia.test",
                "adsyncgroup|adsubgroup",
                "4", // the two memberships and each group's own row
            };
        }

        [Fact]
        public void OneTenantsSyncWritesTheDirectorysUsersGroupsAndMembershipsAndASecondRunChangesNothing()
        {
            Clean();
            var service = new JobManagerService(Cs);
            string id = service.CreateJob(AdSync(1, Sync(@"nornenia\adsyncgroup", null)));
            try
            {
                // Wait returns false after 60 seconds without completion, so a hanging run fails
                // the assert instead of blocking the test.
                Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(60)));
                JobDescription d = service.GetJob(id);
                Assert.Equal(JobState.Finished, d.Status);
                Assert.Equal(0, d.CurErrors);
                Assert.StartsWith("User:adsyncgroup updated:0 imported:2 ", Assert.Single(service.GetLog(id)).Message);
                // The queue row stores the job state as its integer value. The job id is bound
                // through @v.
                Assert.Equal(new[] { ((int)JobState.Finished).ToString() }, Sql("SELECT job_status FROM dbo.job_queue WHERE job_id = @v", id));
                List<string> rows = Rows();
                // Take(8) leaves out the id lists, which differ on every fresh import.
                Assert.Equal(Expected(1), rows.Take(8));

                // The users and groups are found again by their GUIDs and updated; the memberships are written again,
                // which NORNENIA_USERGROUPREF's key ignores.
                Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(JobState.Finished, service.GetJob(id).Status);
                // The second run's entry is the last one in the log. Both users are now updated
                // and none are imported.
                Assert.StartsWith("User:adsyncgroup updated:2 imported:0", service.GetLog(id).Last().Message);
                // The whole snapshot, id lists included, must match, so the second run neither
                // duplicated nor recreated rows.
                Assert.Equal(rows, Rows());
            }
            finally
            {
                service.DeleteJob(id);
                Clean();
            }
        }

        [Fact]
        public void TheAllTenantsModeSyncsEachTenantsGroupNamedByTheTemplateIntoThatTenant()
        {
            const int tenant = 1717;
            Clean();
            // The tenant's name equals the directory group's name, so the template
            // nornenia\%TENANT_NAME% resolves to nornenia\adsyncgroup. ON CONFLICT lets a row left
            // by an earlier run stand.
            Sql("INSERT INTO nornenia.ip_tenants (id, name) VALUES (@v, 'adsyncgroup') ON CONFLICT DO NOTHING", tenant);
            var service = new JobManagerService();
            // Tenant 0 with a TenantGroup template selects the all-tenants mode; no group list is
            // given.
            string id = service.CreateJob(AdSync(0, Sync(null, @"nornenia\%TENANT_NAME%")));
            try
            {
                Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(JobState.Finished, service.GetJob(id).Status);
                // Other tenants of the table (other tests') have no such group: "Unable to find configured Groups".
                Assert.Contains(service.GetLog(id), e => e.Message.StartsWith("User:adsyncgroup updated:0 imported:2"));
                // The rows must carry tenant 1717, the tenant whose name matched the group.
                Assert.Equal(Expected(tenant), Rows().Take(8));
            }
            finally
            {
                Clean();
                // The tenant row is removed only after Clean, once the synced rows that carry its
                // id are gone.
                Sql("DELETE FROM nornenia.ip_tenants WHERE id = @v", tenant);
            }
        }

        [Fact]
        public void AMembershipThatTheDirectoryNoLongerHoldsIsRemovedByTheNextRun()
        {
            Clean();
            var service = new JobManagerService();
            string id = service.CreateJob(AdSync(1, Sync(@"nornenia\adsyncgroup", null)));
            try
            {
                Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(60)));
                List<string> rows = Rows();
                // adsync1 left adsubgroup in the directory (it never was a member there).
                Sql("INSERT INTO nornenia.nornenia_usergroupref (group_id, user_id, memberlevel) SELECT g.group_id, u.user_id, 1 " +
                    "FROM nornenia.nornenia_groupref g, nornenia.nornenia_userreference u WHERE g.group_name = 'adsubgroup' AND g.ldappath LIKE @dir " +
                    "AND u.user_name = 'adsync1@nornenia.test'");
                // Confirms the extra row is visible before the second run.
                Assert.NotEqual(rows, Rows());

                Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(60)));
                // Equality including the id lists shows that the run removed just that row and
                // recreated nothing.
                Assert.Equal(rows, Rows());
            }
            finally
            {
                service.DeleteJob(id);
                Clean();
            }
        }

        [Fact]
        public void InTheAllTenantsModeATenantWithoutItsGroupDoesNotFinishTheJob()
        {
            const int tenant = 1718;
            // No directory group has this tenant's name, so the template finds nothing for it.
            Sql("INSERT INTO nornenia.ip_tenants (id, name) VALUES (@v, 'nosuchadgroup') ON CONFLICT DO NOTHING", tenant);
            var service = new JobManagerService();
            AdSyncJobSettings settings = Sync(null, @"nornenia\%TENANT_NAME%");
            // With RunOnce off, a completed run returns the job to Idle rather than Finished,
            // which is what the final assert checks.
            settings.RunOnce = false;
            string id = service.CreateJob(AdSync(0, settings));
            try
            {
                Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(60)));
                Assert.Contains(service.GetLog(id), e => e.Title == "Unable to find configured Groups");
                Assert.Equal(JobState.Idle, service.GetJob(id).Status);
            }
            finally
            {
                service.DeleteJob(id);
                Sql("DELETE FROM nornenia.ip_tenants WHERE id = @v", tenant);
            }
        }

        [Fact]
        public void AClassThatIsNoJobIsRefused()
        {
            var service = new JobManagerService();
            // AdSyncJobSettings is a type that loads but is not a job. The second case names a
            // type that cannot be resolved at all. Both are refused with ArgumentException.
            var desc = new JobDescription { JobClass = typeof(AdSyncJobSettings).AssemblyQualifiedName };
            Assert.Throws<ArgumentException>(() => service.CreateJob(desc));
            desc.JobClass = "No.Such.Job, NoSuchAssembly";
            Assert.Throws<ArgumentException>(() => service.CreateJob(desc));
        }
    }
}
