namespace Nornenia.Archive.Jobs
{
    /// <summary>
    /// A job class run by the job manager. The manager creates the class named in
    /// <see cref="JobDescription.JobClass"/>, calls <see cref="Init"/> once and then <see cref="Run"/>
    /// on every scheduled turn while <see cref="CanContinue"/> stays true.
    /// The job classes declare these members as plain public members, so this is an interface.
    /// </summary>
    public partial interface Job
    {
        /// <summary>The description the job was initialised with.</summary>
        JobDescription JobDesc { get; }

        /// <summary>Set by the manager before a run and cleared to stop the job; jobs check it between work items
        /// and clear it themselves when they must not run again.</summary>
        bool CanContinue { get; set; }

        /// <summary>Errors counted so far; starts from <see cref="JobDescription.CurErrors"/>.</summary>
        int ErrorCount { get; set; }

        /// <summary>Hands the job its description and the manager through which it logs and finishes.</summary>
        void Init(JobDescription desc, IJobManagerForJob jobExecuter);

        /// <summary>One run; true when work was done.</summary>
        bool Run();
    }
}
