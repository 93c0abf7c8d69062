namespace inPoint.Jobs
{
    /// <summary>Names of the jobs queue as the Unify service dispatches it (UnifyWcf.JobQueue_Add).</summary>
    public static class Consts
    {
        /// <summary>Job types with this prefix are run by a one-time JobsQueueHandlerJob started right away.</summary>
        public const string CN_JOB_TYPE_PREFIX = JobsQueueHandlerJob.JobTypePrefix;
    }
}
