namespace inPoint.Jobs
{
    /// <summary>Helpers of the jobs queue (UnifyWcf.JobQueue_Add).</summary>
    public static class Utils
    {
        /// <summary>Date format that makes a job name unique: the UTC dispatch time down to milliseconds.</summary>
        public const string JOB_UNIQUE_ID_DATE_FORMAT = "yyyyMMddHHmmssfff";
    }
}
