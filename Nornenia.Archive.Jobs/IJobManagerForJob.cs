namespace Nornenia.Archive.Jobs
{
    /// <summary>
    /// What a running job may ask of the job manager that runs it: write entries into the job's
    /// log ("Running Jobs protocol"), finish itself and keep its settings.
    /// </summary>
    public partial interface IJobManagerForJob
    {
        /// <summary>
        /// Writes a log entry for the job and stores its current counters. Used for errors and for
        /// progress/summary messages alike.
        /// </summary>
        /// <param name="jobId">JobDescription.JobId</param>
        /// <param name="errorCount">errors counted so far</param>
        /// <param name="processed">items processed so far</param>
        /// <param name="reference">what the entry is about (an id, a setting), or null</param>
        /// <param name="title">short title</param>
        /// <param name="message">text</param>
        void LogError(string jobId, int errorCount, int processed, string reference, string title, string message);

        /// <summary>Marks the job finished: it is not scheduled again.</summary>
        void SetToFinished(string jobId);

        /// <summary>Marks the job finished and removes it from the manager.</summary>
        void SetToFinishedAnDelete(string jobId);

        /// <summary>The job's current stored settings (serialised XML), read fresh from the manager.</summary>
        byte[] LoadJobSettings(string jobId);

        /// <summary>Stores the job's settings (serialised XML), e.g. progress a job keeps between runs.</summary>
        void SaveJobSettings(string jobId, byte[] settings);
    }
}
