namespace Nornenia.Archive.Jobs
{
    /// <summary>
    /// Run state of a job in the job manager (JOB_QUEUE.JOB_STATUS; CleanUpJob reads 3 as finished).
    /// Named JobState, not JobStatus, because files that use this namespace also use
    /// Nornenia.Unify.Common.Job.JobStatus (the inPoint job queue status).
    /// </summary>
    public enum JobState
    {
        Idle = 0,
        Waiting = 1,
        Running = 2,
        Finished = 3,
        Error = 4,
    }
}
