namespace inPoint.Info
{
    /// <summary>
    /// Names of the inPoint job queue table: "&lt;TableNamePrefix&gt;_&lt;CoJob&gt;" = POISE_INPOINT_JOBS, the table
    /// CleanUpJob also reads as DBO.poise_inpoint_jobs.
    /// </summary>
    public static partial class UcJobsInfo
    {
        public const string TableNamePrefix = "POISE_INPOINT";
        public const string CoJob = "JOBS";
    }
}
