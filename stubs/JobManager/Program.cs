// Stand-in for the NORNENIA job-manager service program: mono Nornenia.JobManager.Stub.exe [url] [tick-seconds] [connection-string]
using System;
using System.Threading;

namespace Nornenia.JobManager.Stub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8733/JobManager";
            int tick = args.Length > 1 ? int.Parse(args[1]) : 30;
            string connectionString = args.Length > 2 ? args[2] : null;
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (new JobManagerHost(url, TimeSpan.FromSeconds(tick), new JobManagerService(connectionString)))
            {
                Console.WriteLine("Job manager stand-in listening at {0} (due jobs every {1}s). Ctrl+C stops.", url, tick);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
