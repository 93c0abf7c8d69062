using System;
using inPoint.Jobs;
using Nornenia.Archive.Jobs;
using Nornenia.JobManager.Stub;
using Xunit;

namespace Jobs.Tests.Inpoint
{
    public class JobsQueueHandlerJobTests
    {
        /// <summary>
        /// A queue entry of a type the handler does not know, run by the job-manager stand-in: the job logs it and
        /// has the manager finish and delete it; the queue row is left as it was. (Relocation, create-from-template and update-after-move
        /// entries stop before any change: see README "Jobs".)
        /// </summary>
        [Fact]
        public void AnUnsupportedQueueEntryIsLoggedAndTheManagerDeletesTheJob()
        {
            var inPointJobs = new inPoint.Jobs.JobManager();
            int queueId = inPointJobs.AddJob("JobsQueueHandlerJob:NoSuchJob", Nornenia.Unify.Common.Job.JobStatus.Pending, "nornenia-item://hierarchy=1", null);
            var service = new JobManagerService();
            var desc = new JobDescription { JobClass = typeof(JobsQueueHandlerJob).AssemblyQualifiedName, JobName = "queue " + queueId, Active = true };
            desc.WriteSettingsXML(new JobsQueueHandlerJobSettings { JobsQueueId = queueId });
            string id = service.CreateJob(desc);

            Assert.True(service.StartJobAsync(id).Wait(TimeSpan.FromSeconds(60)));
            Assert.Null(service.GetJob(id));
            Assert.Equal((int)Nornenia.Unify.Common.Job.JobStatus.Pending, inPointJobs.FindJob(queueId).JobStatus);
            inPointJobs.DeleteJob(queueId);
        }
    }
}
