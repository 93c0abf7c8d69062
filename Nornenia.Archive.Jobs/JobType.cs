namespace Nornenia.Archive.Jobs
{
    /// <summary>How the job manager runs a job.</summary>
    public enum JobType
    {
        /// <summary>Runs on its schedules until stopped or finished.</summary>
        Server = 0,
        /// <summary>Runs once and is then finished.</summary>
        OneTime = 1,
    }
}
