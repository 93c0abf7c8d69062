/*
 * Exercises the inPoint job table on the test database. A job is added as pending, given a resume,
 * marked done with a failure and then deleted. Each step is checked through JobManager.FindJob,
 * and two of them also by direct SQL on nornenia.poise_inpoint_jobs.
 */
using inPoint.Jobs;
using Nornenia.Unify.Common.Job;
using Xunit;

namespace Jobs.Tests.Inpoint
{
    /// <summary>The inPoint job table (inPoint.Jobs.JobManager over nornenia.poise_inpoint_jobs).</summary>
    public class JobTableTests
    {
        [Fact]
        public void ResumeKeepsTheJobInProgressAndDoneClearsItAndStampsTheFinish()
        {
            var jobs = new JobManager();
            int id = jobs.AddJob("JobsQueueHandlerJob:CreateFromTemplateJob", JobStatus.Pending, "nornenia-item://1/2", new byte[0]);

            // Saving a resume moves the job to InProgress with the message "In Progress". The
            // settings column reads as null afterwards, even though the job was added with an
            // empty byte array.
            jobs.SaveResume(id, "{\"Progress\":40}");
            inPointJob j = jobs.FindJob(id);
            Assert.Equal((int)JobStatus.InProgress, j.JobStatus);
            Assert.Equal("In Progress", j.JobMsg);
            Assert.Equal("{\"Progress\":40}", j.Resume);
            Assert.Null(Db.Scalar("SELECT settings FROM nornenia.poise_inpoint_jobs WHERE job_id=@id", "id", id));

            // SaveDone with false gives status Error, clears the resume text and writes a finish
            // date.
            jobs.SaveDone(id, false, "failed");
            j = jobs.FindJob(id);
            Assert.Equal((int)JobStatus.Error, j.JobStatus);
            Assert.Null(j.Resume);
            Assert.NotNull(Db.Scalar("SELECT finish_date FROM nornenia.poise_inpoint_jobs WHERE job_id=@id", "id", id));

            jobs.DeleteJob(id);
            Assert.Null(jobs.FindJob(id));
        }
    }
}
