// Stand-in for the NORNENIA job-manager service (another program that schedules and runs jobs).
// It keeps the jobs, their status, counters and log in memory, creates each job from its
// AssemblyQualifiedName (JobDescription.JobClass, looked up in AppBase when not loaded, and the assemblies
// it needs with it), calls Init once and Run on its schedules or on request, and serves the WCF contract
// IJobManager (see JobManagerHost) as well as IJobManagerForJob for the jobs it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Nornenia.Archive.Jobs;

namespace Nornenia.JobManager.Stub
{
    /// <summary>
    /// Rules kept by the stand-in:
    /// - CreateJob needs a class that implements <see cref="Job"/>; the job starts Idle with zero counters.
    /// - A running job cannot be updated; an update drops the job instance so the next run calls Init anew.
    /// - Run is called with CanContinue set; StopJob clears it. After a run the job is Finished when it called
    ///   SetToFinished or is a OneTime job, Error when Run threw or the job cleared CanContinue itself,
    ///   otherwise Idle (scheduled again).
    /// - Only active Idle jobs are scheduled; SetJobStatus(id, true) gives a Finished/Error job back to the scheduler.
    /// - Error and processed counters only grow: they take the largest value the job reported (LogError, ErrorCount,
    ///   JobDesc.Processed) and are handed to the next Init in JobDescription.CurErrors/Processed.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public partial class JobManagerService : IJobManager, IJobManagerForJob
    {
        private sealed class Entry
        {
            public JobDescription Desc;
            public Job Instance;
            public bool StopRequested;
            public bool FinishedByJob;
            public bool DeleteWhenDone;
            public Task Task = Task.FromResult(false);
            public readonly List<LogEntry> Log = new List<LogEntry>();
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, Entry> jobs = new Dictionary<string, Entry>();
        private int lastId;

        /// <summary>Clock used for LastRun/FinishDate/log dates (tests may set it).</summary>
        public Func<DateTime> Now { get; set; } = () => DateTime.Now;

        #region IJobManager

        public string CreateJob(JobDescription job)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));
            Type type = ResolveJobClass(job.JobClass, job.AppBase);

            JobDescription desc = Clone(job);
            desc.JobId = Interlocked.Increment(ref lastId).ToString();
            if (string.IsNullOrEmpty(desc.JobName))
                desc.JobName = JobInfoAttribute.GetDisplayName(type);
            desc.Status = JobState.Idle;
            desc.CurErrors = 0;
            desc.Processed = 0;
            desc.LastRun = null;
            desc.FinishDate = null;
            if (desc.Schedules == null)
                desc.Schedules = new List<DailySchedule>();

            lock (sync)
            {
                var entry = new Entry { Desc = desc };
                jobs.Add(desc.JobId, entry);
                Changed(entry);
            }
            return desc.JobId;
        }

        public void UpdateJob(JobDescription job)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));
            ResolveJobClass(job.JobClass, job.AppBase);
            lock (sync)
            {
                Entry e = Get(job.JobId);
                if (e.Desc.Status == JobState.Running)
                    throw new InvalidOperationException(string.Format("Job {0} is running and cannot be changed.", job.JobId));

                JobDescription desc = Clone(job);
                desc.Status = e.Desc.Status;
                desc.CurErrors = e.Desc.CurErrors;
                desc.Processed = e.Desc.Processed;
                desc.LastRun = e.Desc.LastRun;
                desc.FinishDate = e.Desc.FinishDate;
                if (desc.Schedules == null)
                    desc.Schedules = new List<DailySchedule>();
                e.Desc = desc;
                e.Instance = null;
                Changed(e);
            }
        }

        public bool DeleteJob(string jobId)
        {
            lock (sync)
            {
                Entry e;
                if (jobId == null || !jobs.TryGetValue(jobId, out e))
                    return false;
                if (e.Desc.Status == JobState.Running)
                    RequestStop(e);
                jobs.Remove(jobId);
                Removed(jobId);
                return true;
            }
        }

        public JobDescription GetJob(string jobId)
        {
            lock (sync)
            {
                Entry e;
                return jobId != null && jobs.TryGetValue(jobId, out e) ? Clone(e.Desc) : null;
            }
        }

        public List<JobDescription> ListAllJobs(Product product)
        {
            return List(d => d.Product == product);
        }

        public List<JobDescription> ListRunningJobs(Product product)
        {
            return List(d => d.Product == product && d.Status == JobState.Running);
        }

        public void SetJobStatus(string jobId, bool active)
        {
            lock (sync)
            {
                Entry e = Get(jobId);
                e.Desc.Active = active;
                if (active && (e.Desc.Status == JobState.Finished || e.Desc.Status == JobState.Error))
                {
                    e.Desc.Status = JobState.Idle;
                    e.Desc.FinishDate = null;
                }
                Changed(e);
            }
        }

        public void StartJob(string jobId)
        {
            StartJobAsync(jobId);
        }

        public bool StopJob(string jobId)
        {
            lock (sync)
            {
                Entry e = Get(jobId);
                if ((e.Desc.Status != JobState.Running && e.Desc.Status != JobState.Waiting) || e.StopRequested)
                    return false;
                RequestStop(e);
                return true;
            }
        }

        public List<LogEntry> GetLog(string jobId)
        {
            lock (sync)
            {
                return Get(jobId).Log.Select(Clone).ToList();
            }
        }

        public void ClearLog(string jobId)
        {
            lock (sync)
            {
                Get(jobId).Log.Clear();
            }
        }

        #endregion

        #region IJobManagerForJob

        public void LogError(string jobId, int errorCount, int processed, string reference, string title, string message)
        {
            lock (sync)
            {
                Entry e = Find(jobId);
                if (e == null)
                    return; // deleted while running
                e.Log.Add(new LogEntry
                {
                    JobId = jobId,
                    Date = Now(),
                    ErrorCount = errorCount,
                    Processed = processed,
                    Reference = reference,
                    Title = title,
                    Message = message,
                });
                e.Desc.CurErrors = Math.Max(e.Desc.CurErrors, errorCount);
                e.Desc.Processed = Math.Max(e.Desc.Processed, processed);
                Changed(e);
            }
        }

        public void SetToFinished(string jobId)
        {
            lock (sync)
            {
                Entry e = Find(jobId);
                if (e == null)
                    return;
                e.FinishedByJob = true;
                if (e.Desc.Status != JobState.Running)
                    Finish(e);
            }
        }

        public void SetToFinishedAnDelete(string jobId)
        {
            lock (sync)
            {
                Entry e = Find(jobId);
                if (e == null)
                    return;
                e.FinishedByJob = true;
                e.DeleteWhenDone = true;
                if (e.Desc.Status != JobState.Running)
                {
                    jobs.Remove(jobId);
                    Removed(jobId);
                }
            }
        }

        public byte[] LoadJobSettings(string jobId)
        {
            lock (sync)
            {
                return (byte[])Find(jobId)?.Desc.Settings?.Clone();
            }
        }

        public void SaveJobSettings(string jobId, byte[] settings)
        {
            lock (sync)
            {
                Entry e = Find(jobId);
                if (e != null)
                {
                    e.Desc.Settings = (byte[])settings?.Clone();
                    Changed(e);
                }
            }
        }

        #endregion

        #region running

        /// <summary>Starts one run of the job on a worker thread; the task ends with Run's result.</summary>
        public Task<bool> StartJobAsync(string jobId)
        {
            lock (sync)
            {
                Entry e = Get(jobId);
                if (e.Desc.Status == JobState.Running || e.Desc.Status == JobState.Waiting)
                    return Task.FromResult(false);
                e.Desc.Status = JobState.Waiting;
                e.StopRequested = false;
                Changed(e);
                var task = Task.Run(() => RunJob(jobId));
                e.Task = task;
                return task;
            }
        }

        /// <summary>
        /// One run of the job on the calling thread: creates and initialises the job on its first run, calls Run
        /// with CanContinue set, then stores the counters and the new status. False when the job did no work,
        /// is already running or failed.
        /// </summary>
        public bool RunJob(string jobId)
        {
            Entry e;
            JobDescription initDesc = null;
            lock (sync)
            {
                e = Get(jobId);
                if (e.Desc.Status == JobState.Running)
                    return false;
                if (e.Desc.Status != JobState.Waiting)
                    e.StopRequested = false;
                e.Desc.Status = JobState.Running;
                e.FinishedByJob = false;
                e.Desc.LastRun = Now();
                if (e.Instance == null)
                    initDesc = Clone(e.Desc);
                Changed(e);
            }

            bool result = false;
            bool failed = false;
            Job job = e.Instance;
            try
            {
                if (job == null)
                {
                    job = (Job)Activator.CreateInstance(ResolveJobClass(initDesc.JobClass, initDesc.AppBase));
                    job.Init(initDesc, this);
                    lock (sync)
                    {
                        e.Instance = job;
                    }
                }

                lock (sync)
                {
                    job.CanContinue = !e.StopRequested;
                }
                result = job.Run();
            }
            catch (Exception ex)
            {
                failed = true;
                LogError(jobId, e.Desc.CurErrors + 1, e.Desc.Processed, e.Desc.JobClass, "Job failed", ex.ToString());
            }

            lock (sync)
            {
                if (job != null)
                {
                    e.Desc.CurErrors = Math.Max(e.Desc.CurErrors, job.ErrorCount);
                    if (job.JobDesc != null)
                    {
                        e.Desc.CurErrors = Math.Max(e.Desc.CurErrors, job.JobDesc.CurErrors);
                        e.Desc.Processed = Math.Max(e.Desc.Processed, job.JobDesc.Processed);
                    }
                }

                if (e.FinishedByJob || (!failed && e.Desc.JobType == JobType.OneTime))
                    Finish(e);
                else if (failed || (job != null && !job.CanContinue && !e.StopRequested))
                    e.Desc.Status = JobState.Error;
                else
                    e.Desc.Status = JobState.Idle;

                if (e.DeleteWhenDone && Find(jobId) == e)
                {
                    jobs.Remove(jobId);
                    Removed(jobId);
                }
                else if (Find(jobId) == e)
                {
                    Changed(e);
                }
            }
            return result && !failed;
        }

        /// <summary>Waits until the job's last started run has ended (false on timeout).</summary>
        public bool WaitForJob(string jobId, TimeSpan timeout)
        {
            Task task;
            lock (sync)
            {
                Entry e;
                if (!jobs.TryGetValue(jobId, out e))
                    return true;
                task = e.Task;
            }
            return task.Wait(timeout);
        }

        /// <summary>Ids of the jobs due at <paramref name="now"/>: active, Idle, and inside one of their schedules.</summary>
        public List<string> DueJobs(DateTime now)
        {
            lock (sync)
            {
                return jobs.Values.Where(e => e.Desc.Active && e.Desc.Status == JobState.Idle && IsDue(e.Desc, now))
                    .Select(e => e.Desc.JobId).ToList();
            }
        }

        /// <summary>Starts every due job (called by the host's timer).</summary>
        public void StartDueJobs()
        {
            foreach (string id in DueJobs(Now()))
            {
                try
                {
                    StartJobAsync(id);
                }
                catch (KeyNotFoundException)
                {
                    // deleted meanwhile
                }
            }
        }

        /// <summary>
        /// Due inside a schedule's window when it never ran, or (RecurSeconds &gt; 0) its last run lies RecurSeconds
        /// back, or (RecurSeconds = 0, once per window) its last run lies before the window's start.
        /// </summary>
        public static bool IsDue(JobDescription desc, DateTime now)
        {
            foreach (DailySchedule s in desc.Schedules ?? new List<DailySchedule>())
            {
                if (!s.IsInWindow(now))
                    continue;
                if (desc.LastRun == null)
                    return true;
                if (s.RecurSeconds > 0)
                {
                    if ((now - desc.LastRun.Value).TotalSeconds >= s.RecurSeconds)
                        return true;
                }
                else if (desc.LastRun.Value < WindowStart(s, now))
                {
                    return true;
                }
            }
            return false;
        }

        private static DateTime WindowStart(DailySchedule s, DateTime now)
        {
            DateTime start = now.Date + s.StartTime.ToTimeSpan();
            // A window over midnight (stop before start) began the day before when now lies before the start.
            return start > now ? start.AddDays(-1) : start;
        }

        #endregion

        #region helpers

        /// <summary>The AppBase folders of the jobs loaded from there: their other assemblies are looked up there too.</summary>
        private static readonly HashSet<string> AppBases = new HashSet<string>(StringComparer.Ordinal);

        static JobManagerService()
        {
            AppDomain.CurrentDomain.AssemblyResolve += LoadFromAppBases;
        }

        private static Assembly LoadFromAppBases(object sender, ResolveEventArgs e)
        {
            string file = new AssemblyName(e.Name).Name + ".dll";
            lock (AppBases)
                foreach (string path in AppBases.Select(dir => Path.Combine(dir, file)))
                    if (File.Exists(path))
                        return Assembly.LoadFrom(path);
            return null;
        }

        /// <summary>The job class named by an AssemblyQualifiedName, loaded from <paramref name="appBase"/> when not found.</summary>
        public static Type ResolveJobClass(string jobClass, string appBase)
        {
            if (string.IsNullOrWhiteSpace(jobClass))
                throw new ArgumentException("The job has no job class.", nameof(jobClass));

            // The job's assembly may already be loaded from another job's AppBase: its other assemblies are looked up here too.
            if (!string.IsNullOrEmpty(appBase))
                lock (AppBases)
                    AppBases.Add(appBase);
            Type type = Type.GetType(jobClass, false);
            int comma = jobClass.IndexOf(',');
            if (type == null && comma > 0 && !string.IsNullOrEmpty(appBase))
            {
                string assemblyName = new AssemblyName(jobClass.Substring(comma + 1).Trim()).Name;
                string path = Path.Combine(appBase, assemblyName + ".dll");
                if (File.Exists(path))
                    type = Assembly.LoadFrom(path).GetType(jobClass.Substring(0, comma).Trim(), false);
            }
            if (type == null)
                throw new ArgumentException("Job class not found: " + jobClass, nameof(jobClass));
            if (!typeof(Job).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("Not a job class: " + jobClass, nameof(jobClass));
            return type;
        }

        private Entry Get(string jobId)
        {
            Entry e = Find(jobId);
            if (e == null)
                throw new KeyNotFoundException("Unknown job id: " + jobId);
            return e;
        }

        private Entry Find(string jobId)
        {
            Entry e;
            return jobId != null && jobs.TryGetValue(jobId, out e) ? e : null;
        }

        private List<JobDescription> List(Func<JobDescription, bool> filter)
        {
            lock (sync)
            {
                return jobs.Values.Select(e => e.Desc).Where(filter).Select(Clone)
                    .OrderBy(d => int.Parse(d.JobId)).ToList();
            }
        }

        private void RequestStop(Entry e)
        {
            e.StopRequested = true;
            if (e.Instance != null)
                e.Instance.CanContinue = false;
        }

        private void Finish(Entry e)
        {
            e.Desc.Status = JobState.Finished;
            e.Desc.FinishDate = Now();
            Changed(e);
        }

        private static T Clone<T>(T value) where T : class
        {
            if (value == null)
                return null;
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        #endregion
    }
}
