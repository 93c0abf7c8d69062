/*
 * Saves a job's resume state while running, then its final outcome.
 */
namespace inPoint.Jobs
{
    public interface IJobManager
    {
        void SaveResume(int jobId, string resume, string jobMessage = "In Progress");
        void SaveDone(int jobId, bool success, string jobMessage);
    }
}
