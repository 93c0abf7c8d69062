using System.Collections.Generic;
using System.ServiceModel;

namespace Nornenia.Archive.Jobs
{
    /// <summary>
    /// Service contract of the job manager (another program, reached at JobManagerUrl), as NorneniaWCF's
    /// Jobs*/AdSync* operations and CleanUpJob use it. Ids are the manager's string job ids.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.nornenia.com/Archive/Jobs", Name = "IJobManager")]
    public partial interface IJobManager
    {
        /// <summary>Stores a new job and returns its id.</summary>
        [OperationContract]
        string CreateJob(JobDescription job);

        /// <summary>Replaces the stored description of job.JobId.</summary>
        [OperationContract]
        void UpdateJob(JobDescription job);

        [OperationContract]
        bool DeleteJob(string jobId);

        [OperationContract]
        JobDescription GetJob(string jobId);

        [OperationContract]
        List<JobDescription> ListAllJobs(Product product);

        [OperationContract]
        List<JobDescription> ListRunningJobs(Product product);

        /// <summary>Activates or deactivates the job (JobDescription.Active).</summary>
        [OperationContract]
        void SetJobStatus(string jobId, bool active);

        /// <summary>Starts a run now.</summary>
        [OperationContract]
        void StartJob(string jobId);

        /// <summary>Stops a running job; true when its state changed.</summary>
        [OperationContract]
        bool StopJob(string jobId);

        [OperationContract]
        List<LogEntry> GetLog(string jobId);

        [OperationContract]
        void ClearLog(string jobId);
    }
}
