using System;
using inPoint.Jobs;
using Nornenia.Archive.Jobs;
using Nornenia.JobManager.Stub;
using Nornenia.Unify.Common.Job;
using Xunit;

namespace Jobs.Tests.Inpoint
{
    public class CleanUpJobTests
    {
        /// <summary>
        /// A finished queue-handler job of the job manager that points at an inPoint job finished long ago:
        /// the clean-up deletes both, the manager's job through the job manager and the inPoint row.
        /// </summary>
        [Fact]
        public void OldFinishedJobsAreDeletedFromTheManagerAndTheInPointTable()
        {
            var inPointJobs = new inPoint.Jobs.JobManager();
            int queueId = inPointJobs.AddJob("JobsQueueHandlerJob:RelocationJob", JobStatus.Pending, "nornenia-item://1/2", null);
            inPointJobs.SaveDone(queueId, true, "done");
            Db.Scalar("UPDATE nornenia.poise_inpoint_jobs SET finish_date = now() - interval '60 days' WHERE job_id=@id", "id", queueId);

            using (var host = new JobManagerHost("http://127.0.0.1:18734/JobManager", TimeSpan.Zero, new JobManagerService(Db.Cs)))
            {
                var desc = new JobDescription { JobClass = typeof(NotificationJob).AssemblyQualifiedName, JobName = "queue " + queueId };
                desc.WriteSettingsXML(new JobsQueueHandlerJobSettings { JobsQueueId = queueId });
                string managerJobId = host.Service.CreateJob(desc);
                Db.Scalar("UPDATE dbo.job_queue SET job_status=3, finish_date = now() - interval '60 days' WHERE job_id=@id", "id", managerJobId);

                var settings = new JobDescription { JobId = "c1", JobName = "cleanup" };
                settings.WriteSettingsXML(new CleanUpJobSettings { SkipRecycleBin = true, SkipReminder = true, SkipShare = true, DeleteAgeDaysJobs = 30 });
                var log = new Recorder();
                var job = new CleanUpJob { CanContinue = true };
                job.Init(settings, log);

                job.Run();
                Assert.Equal(0, job.ErrorCount);
                Assert.Null(host.Service.GetJob(managerJobId));
                Assert.Null(inPointJobs.FindJob(queueId));
            }
        }
    }
}
