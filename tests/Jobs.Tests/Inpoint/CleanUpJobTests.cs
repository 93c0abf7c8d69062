using System;
using System.Linq;
using inPoint.Jobs;
using Nornenia.Archive.Jobs;
using Nornenia.JobManager.Stub;
using Nornenia.Unify.Common.Job;
using Xunit;

namespace Jobs.Tests.Inpoint
{
    public class CleanUpJobTests
    {
        private static int QueueRow(inPoint.Jobs.JobManager inPointJobs, int ageDays, JobStatus status = JobStatus.Finished)
        {
            int id = inPointJobs.AddJob("JobsQueueHandlerJob:RelocationJob", JobStatus.Pending, "nornenia-item://1/2", null);
            inPointJobs.SaveDone(id, true, "done");
            Db.Scalar("UPDATE nornenia.poise_inpoint_jobs SET status=@s, create_date = now() - make_interval(days => @d), finish_date = now() - make_interval(days => @d) WHERE job_id=@id",
                "s", (int)status, "d", ageDays, "id", id);
            return id;
        }

        /// <summary>
        /// CleanUpJob with the settings a user leaves as they are (nothing skipped, DeleteAgeDaysJobs 30), created and
        /// started by the job manager: the recycle bin, reminders and shares are empty; a finished queue-handler job of
        /// the job manager and its inPoint row, and an inPoint row of its own, finished 60 days ago, are deleted (the
        /// manager's job through the job manager; the inPoint row of its own is one that the queue section takes, status
        /// Processing); those finished 5 days ago stay.
        /// </summary>
        [Fact]
        public void DefaultSettingsDeleteOldFinishedJobsFromBothJobTables()
        {
            var inPointJobs = new inPoint.Jobs.JobManager();
            int oldRow = QueueRow(inPointJobs, 60), recentRow = QueueRow(inPointJobs, 5), oldQueueOnlyRow = QueueRow(inPointJobs, 60, JobStatus.Processing);

            using (var host = new JobManagerHost("http://127.0.0.1:18734/JobManager", TimeSpan.Zero, new JobManagerService(Db.Cs)))
            {
                Func<int, int, string> managerJob = (queueId, ageDays) =>
                {
                    var desc = new JobDescription { JobClass = typeof(NotificationJob).AssemblyQualifiedName, JobName = "queue " + queueId };
                    desc.WriteSettingsXML(new JobsQueueHandlerJobSettings { JobsQueueId = queueId });
                    string id = host.Service.CreateJob(desc);
                    Db.Scalar("UPDATE dbo.job_queue SET job_status=3, finish_date = now() - make_interval(days => @d) WHERE job_id=@id", "d", ageDays, "id", id);
                    return id;
                };
                string oldJob = managerJob(oldRow, 60), recentJob = managerJob(recentRow, 5);

                var cleanUp = new JobDescription { JobClass = typeof(CleanUpJob).AssemblyQualifiedName, Active = true };
                cleanUp.WriteSettingsXML(new CleanUpJobSettings { DeleteAgeDaysJobs = 30 });
                string cleanUpId = host.Service.CreateJob(cleanUp);
                Assert.True(host.Service.StartJobAsync(cleanUpId).Wait(TimeSpan.FromSeconds(60)));

                JobDescription done = host.Service.GetJob(cleanUpId);
                Assert.Equal(0, done.CurErrors);
                Assert.DoesNotContain(host.Service.GetLog(cleanUpId), e => e.Title.Contains("Error") || e.Title.Contains("failed"));
                Assert.Null(host.Service.GetJob(oldJob));
                Assert.Null(inPointJobs.FindJob(oldRow));
                Assert.Null(inPointJobs.FindJob(oldQueueOnlyRow));
                Assert.NotNull(host.Service.GetJob(recentJob));
                Assert.NotNull(inPointJobs.FindJob(recentRow));
                host.Service.DeleteJob(recentJob);
                inPointJobs.DeleteJob(recentRow);
            }
        }

        /// <summary>
        /// A reminder whose mail went out and whose target time has passed gets its mail time reset by the reminder section.
        /// </summary>
        [Fact]
        public void SentReminderPastItsTargetIsReset()
        {
            string uri = "nornenia-item://cleanup-reminder/" + Guid.NewGuid().ToString("N");
            Db.Scalar("INSERT INTO dbo.reminders (item_uri, mail_time, expiry_target_time) VALUES (@u, now() - interval '10 days', now() - interval '5 days')", "u", uri);
            try
            {
                var desc = new JobDescription { JobId = "c1", JobName = "cleanup" };
                desc.WriteSettingsXML(new CleanUpJobSettings { SkipRecycleBin = true, SkipShare = true, SkipJobs = true });
                var job = new CleanUpJob { CanContinue = true };
                job.Init(desc, new Recorder());
                job.Run();
                Assert.Null(Db.Scalar("SELECT mail_time FROM dbo.reminders WHERE item_uri=@u", "u", uri));
            }
            finally { Db.Scalar("DELETE FROM dbo.reminders WHERE item_uri=@u", "u", uri); }
        }
    }
}
