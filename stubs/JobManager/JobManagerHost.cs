// Stand-in for the NORNENIA job-manager service host: serves JobManagerService over WCF at the JobManagerUrl
// (binding chosen by Nornenia.Archive.Jobs.JobManager.CreateBinding; BasicHttpBinding for http:// under Mono)
// and starts due jobs on a timer.
using System;
using System.ServiceModel;
using System.Threading;
using Nornenia.Archive.Jobs;

namespace Nornenia.JobManager.Stub
{
    public partial class JobManagerHost : IDisposable
    {
        private readonly ServiceHost host;
        private readonly Timer timer;

        /// <param name="url">address clients use, e.g. http://127.0.0.1:8733/JobManager</param>
        /// <param name="tick">how often due jobs are looked for; zero or less: only on request</param>
        public JobManagerHost(string url, TimeSpan tick, JobManagerService service = null)
        {
            Service = service ?? new JobManagerService();
            var address = new Uri(url);
            host = new ServiceHost(Service, address);
            host.AddServiceEndpoint(typeof(IJobManager), Nornenia.Archive.Jobs.JobManager.CreateBinding(address), "");
            host.Open();
            if (tick > TimeSpan.Zero)
                timer = new Timer(_ => Service.StartDueJobs(), null, tick, tick);
        }

        public JobManagerService Service { get; }

        public void Dispose()
        {
            timer?.Dispose();
            if (host.State == CommunicationState.Opened)
                host.Close();
            else
                host.Abort();
        }
    }
}
