using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Nornenia.API;
using Nornenia.Archive.Jobs;
using Nornenia.JobManager.Stub;
using workplace.server.usermodule.ADSynchronisation;
using Xunit;

namespace JobManager.Tests
{
    /// <summary>028's AdSyncJob created, started and listed through the job manager's WCF contract over HTTP.</summary>
    public class AdSyncJobRunTests
    {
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

        private static JobDescription WaitUntilIdle(IJobManager client, string id)
        {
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
            string url = "http://127.0.0.1:" + (20000 + Environment.TickCount % 20000) + "/JobManager";
            using (var host = new JobManagerHost(url, TimeSpan.Zero))
            using (ChannelFactory<IJobManager> factory = Nornenia.Archive.Jobs.JobManager.CreateChannelFactory(url))
            {
                IJobManager client = factory.CreateChannel();
                string id = client.CreateJob(AdSync(0, new AdSyncJobSettings()));

                JobDescription created = client.GetJob(id);
                Assert.Equal("inPoint AD-Synchronisation Job", created.JobName);
                Assert.Equal(JobState.Idle, created.Status);

                client.StartJob(id);
                JobDescription done = WaitUntilIdle(client, id);

                // AdSyncJob cleared CanContinue on "Tenant is 0, but TenantGroup is not set": not scheduled again.
                Assert.Equal(JobState.Error, done.Status);
                Assert.NotNull(done.LastRun);
                Assert.Empty(host.Service.DueJobs(DateTime.Now));
                LogEntry entry = Assert.Single(client.GetLog(id));
                Assert.Equal("Error on reading configuration", entry.Title);
                Assert.Contains("TenantGroup is not set", entry.Message);
                Assert.Empty(client.ListRunningJobs(Product.schema_nornenia));
                Assert.Equal(id, client.ListAllJobs(Product.schema_nornenia).Single().JobId);

                client.SetJobStatus(id, true);
                Assert.Equal(JobState.Idle, client.GetJob(id).Status);
                client.ClearLog(id);
                Assert.Empty(client.GetLog(id));
                Assert.True(client.DeleteJob(id));
                Assert.Null(client.GetJob(id));
                Assert.False(client.StopJob(client.CreateJob(AdSync(1, null))));
            }
        }

        [Fact]
        public void ARunIsRecordedInTheJobTableThatCleanUpJobReads()
        {
            const string cs = "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia;Enlist=false";
            var service = new JobManagerService(cs);
            string id = service.CreateJob(AdSync(1, new AdSyncJobSettings { RunOnce = true, SyncGroupsMembersName = new[] { "DMS_Users" } }));

            Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(30)));

            // Mono has no System.DirectoryServices.AccountManagement: AdSyncJob logs "Error on intializing Tenant"
            // and stays scheduled (Idle); where the directory answers, RunOnce finishes it (Finished).
            JobDescription d = service.GetJob(id);
            Assert.NotEmpty(service.GetLog(id));
            Assert.Contains(d.Status, new[] { JobState.Idle, JobState.Finished });
            using (var con = new Npgsql.NpgsqlConnection(cs))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "SELECT j.JOB_STATUS FROM nornenia.DBO.JOB_QUEUE j WHERE j.JOB_ID = @id AND j.LAST_RUN IS NOT NULL";
                cmd.Parameters.AddWithValue("id", id);
                Assert.Equal((int)d.Status, cmd.ExecuteScalar());
                Assert.True(service.DeleteJob(id));
                Assert.Null(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void AClassThatIsNoJobIsRefused()
        {
            var service = new JobManagerService();
            var desc = new JobDescription { JobClass = typeof(AdSyncJobSettings).AssemblyQualifiedName };
            Assert.Throws<ArgumentException>(() => service.CreateJob(desc));
            desc.JobClass = "No.Such.Job, NoSuchAssembly";
            Assert.Throws<ArgumentException>(() => service.CreateJob(desc));
        }
    }
}
