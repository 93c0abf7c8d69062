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
        public void ARunOnceJobThatCannotReachTheDirectoryIsFinishedInTheJobTable()
        {
            const string cs = "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";
            var service = new JobManagerService(cs);
            string id = service.CreateJob(AdSync(1, new AdSyncJobSettings { RunOnce = true, SyncGroupsMembersName = new[] { "DMS_Users" } }));

            service.RunJob(id);

            foreach (var l in service.GetLog(id)) Console.WriteLine("LOG " + l.Title + " | " + l.Message);
            // No directory here: the tenant's sync fails and is logged, then RunOnce finishes the job.
            Assert.Equal(JobState.Finished, service.GetJob(id).Status);
            Assert.Contains(service.GetLog(id), l => l.Title == "Error permanent on updateAD" || l.Title == "Unable to find configured Groups");
            Assert.Empty(service.DueJobs(DateTime.Now));
            using (var con = new Npgsql.NpgsqlConnection(cs))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                // CleanUpJob's query for finished jobs of the manager
                cmd.CommandText = "SELECT j.JOB_ID FROM nornenia.DBO.JOB_QUEUE j WHERE (j.JOB_STATUS = 3) AND (j.FINISH_DATE < @limit) AND j.JOB_ID = @id";
                cmd.Parameters.AddWithValue("limit", DateTime.Now.AddMinutes(1));
                cmd.Parameters.AddWithValue("id", id);
                Assert.Equal(id, cmd.ExecuteScalar());
            }
            Assert.True(service.DeleteJob(id));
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
