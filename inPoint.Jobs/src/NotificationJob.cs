/*
 * Sends due notification deliveries for every interval known to the notification factory. Init
 * copies the error and processed counters from the job description, renames the logger and
 * stopwatch after the job, reads the notification settings, starts the factory and initializes a
 * user module. Run checks the SMTP server and sender, calls DoDeliveryForIntervals, and works out
 * this run's deliveries and errors by comparing the counters before and after. The counters are
 * handed to the factory by reference and written back to JobDesc when a run completes without an
 * exception.
 */
using inPoint.Common;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Archive.Jobs;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using Ixvavik.Notification;
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using workplace;
using workplace.server.usermodule;
using wpcommon;

namespace inPoint.Jobs
{
    [JobInfo("inPoint Notification Job", doc: "management-jobs.html#inpoint-notification-job")]
    public class NotificationJob : Job
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NotificationJob()
        {
        }

        private UserModule m_usermodule;
        /// <summary>
        /// Static instances are shared by every NotificationJob; m_SimpWpMan is used to initialize
        /// the user module in Init.
        /// </summary>
        private static WorkplaceModules m_WpModules = new WorkplaceModules();
        private static SimpleWorkplaceManager m_SimpWpMan = new SimpleWorkplaceManager();

        private const string ID = "inPoint.Jobs.NotificationJob";
        private IJobManagerForJob m_JobExecuter;
        private JobDescription m_jobDesc;
        private bool m_CanContinue;
        private int m_errorCnt;
        private int m_processed;

        /// <summary>
        /// Replaced in Init by a logger named after the job.
        /// </summary>
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private SwLog stopwatch = new SwLog(typeof(NotificationJob).FullName);
        private NotificationJobSettings m_jobSettings = new NotificationJobSettings();

        /// <summary>
        /// Description of the Job.
        /// </summary>
        public JobDescription JobDesc { get => m_jobDesc; private set => m_jobDesc = value; }

        /// <summary>
        /// Job able to process jobs.
        /// </summary>
        public bool CanContinue { get => m_CanContinue; set => m_CanContinue = value; }

        /// <summary>
        /// Error counter.
        /// </summary>
        public int ErrorCount { get => m_errorCnt; set => m_errorCnt = value; }

        /// <summary>
        /// Counter for processed objects.
        /// </summary>
        public int Processed { get => m_processed; set => m_processed = value; }

        /// <summary>
        /// Initialize the Job once. This method is necessary to get an instance
        /// of IJobManagerForJob, which can be used to write messages in the Running Jobs protocol.
        /// </summary>
        /// <param name="desc">The JobDescription.</param>
        /// <param name="jobExecuter">An instance of IJobManagerForJob.</param>
        public void Init(JobDescription desc, IJobManagerForJob jobExecuter)
        {
            JobDesc = desc;
            this.m_JobExecuter = jobExecuter;
            // The counters resume from the values saved in the description, so they add up across
            // runs.
            this.m_errorCnt = desc.CurErrors;
            this.m_processed = desc.Processed;

            // For a job named Daily the logger is "inPoint.Jobs.NotificationJob.Daily".
            m_Logger = log4net.LogManager.GetLogger("inPoint.Jobs.NotificationJob" + "." + desc.JobName);
            stopwatch = new SwLog("inPoint.Jobs.NotificationJob" + "." + desc.JobName);

            // Without job settings (null) the NotificationSettings section of the configuration file is read.
            m_jobSettings = desc.ReadSettingsXML<NotificationJobSettings>(true);
            // The instance is not kept; Run reads SMTPServer and SMTPSender through static members
            // of this class.
            var m_NotifConfigManager = new NotificationConfigurationManager(m_jobSettings);
            try
            {
                // A failed start is only logged, and Init carries on.
                Ixvavik.Notification.Factory.Start();
            }
            catch(Exception ex)
            {
                m_Logger.Error("Could not start NotificationFactory.", ex);
            }

            m_Logger.Debug("Start NotificationJob.");

            m_usermodule = new UserModule();
            m_usermodule.initialized(m_SimpWpMan, false);
        }

        private string GetSubString(string ds, int maxlen)
        {
            // Null is returned as is; ("abcdef", 3) gives "abc", and shorter strings are returned
            // unchanged.
            if (ds == null) return ds;
            if (ds.Length > maxlen)
                return ds.Substring(0, maxlen);

            return ds;
        }

        /// <summary>
        /// Running the Job.
        /// </summary>
        /// <returns>Indicates whether the job has done work in this run.</returns>
        public bool Run()
        {
            bool more = false;

            try
            {
                
                Stopwatch sw1 = Stopwatch.StartNew();

                // Without an SMTP server or sender the job logs an error, marks itself finished,
                // clears CanContinue and returns true.
                if (string.IsNullOrWhiteSpace(NotificationConfigurationManager.SMTPServer) || string.IsNullOrWhiteSpace(NotificationConfigurationManager.SMTPSender))
                {
                    this.m_JobExecuter.LogError(this.JobDesc.JobId, 1, 0, null, "Not configured", "No SMTP Server or Sender is configured!");
                    this.m_JobExecuter.SetToFinished(this.JobDesc.JobId);
                    CanContinue = false;
                    return true;
                }

                // Snapshots of the counters, used below to count only this run's work.
                int cntdel = this.m_processed;
                int cnterr = this.ErrorCount;

                // After CanContinue was cleared no delivery happens in this run, but the flag is
                // set to true again below, so the next run delivers.
                if( CanContinue)
                {
                    // try to find deliveries for these intervals.
                    DoDeliveryForIntervals();
                }

                int processed = this.m_processed - cntdel;
                int errors = this.ErrorCount- cnterr;
                CanContinue = true;

                // For example 3 deliveries and 1 error give 4, so Run reports that work was done.
                more = (processed + errors) > 0;

                sw1.Stop();

                var elapsed = sw1.Elapsed;
                var seconds = (int)elapsed.TotalSeconds;

                // Formats minutes:seconds without padding, so 125 seconds prints as "2:5".
                var smessage = string.Format("{0} deliveries made ({1} errors), processing time was {2}:{3}", processed, errors, seconds / 60 + "", seconds % 60 + "");
                if (more)
                {
                    m_Logger.Debug(smessage);
                    this.m_JobExecuter.LogError(this.JobDesc.JobId, this.ErrorCount, this.m_processed, null, "Jobs processed", smessage);
                }

                // Saved only on this path; after an exception the incremented error count is not
                // written to JobDesc.
                JobDesc.CurErrors = this.m_errorCnt;
                JobDesc.Processed = this.m_processed;
            }
            catch (Exception ex)
            {
                // The failure counts as one error, and Run returns whatever more held when the
                // exception occurred.
                this.m_errorCnt++;
                string hint = string.Format("The Job {0} ended with an exception: {1}", JobDesc.JobId, ex.Message);
                this.m_JobExecuter.LogError(this.JobDesc.JobId, this.m_errorCnt, this.m_processed, "Job", "abort", hint);
            }

            return more;
        }

        private void DoDeliveryForIntervals()
        {
            try
            {
                m_Logger.Info("Cleaning up NotificationFactory.");
                // A failed clean-up is logged and the deliveries still go ahead.
                Ixvavik.Notification.Factory.CleanUp();
                m_Logger.Info("NotificationFactory cleaned up.");
            }
            catch (Exception ex)
            {
                m_Logger.Error("Cleaning up NotificationFactory failed.", ex);
                m_Logger.Warn(ex.ToString());
            }

            foreach (IntervalDB it in Ixvavik.Notification.Factory.GetIntervals())
            {
                // The interval with Id -1 is delivered on every pass; all others only when their
                // next delivery time has passed and CanContinue is true.
                if (it.Id != -1)
                {
                    if (it.NextDelivery >= DateTime.Now || !CanContinue)
                        continue;
                }

                try
                {
                    if (it.Id != -1)
                    {
                        // The next time is advanced before delivering, so it is already changed if
                        // Deliver throws.
                        it.NextDelivery = Ixvavik.Notification.IntervalManager.CalculateNextDelivery(it);
                    }
                    m_Logger.DebugFormat("Processing interval '{0}'", it.Name);
                    // The factory updates the job's processed and error counters directly through
                    // these references.
                    Ixvavik.Notification.Factory.Deliver(it, ref this.m_processed, ref this.m_errorCnt);
                }
                catch (Exception ex)
                {
                    string smessage = JobDesc.JobName + ", DoDeliveryForIntervals -> Deliver of Interval " + it.Name + " ended with an exception: " + ex.Message;
                    m_Logger.Error(smessage);
                    // A failing interval counts as one error and the loop moves on to the next
                    // interval.
                    this.m_errorCnt++;
                    m_JobExecuter.LogError(this.JobDesc.JobId, this.ErrorCount, this.m_processed, null, "Exception", ex.Message);
                }

            }
            // CanContinue can be cleared from outside while the loop runs; this logs that
            // intervals were skipped.
            if (!CanContinue)
                m_Logger.InfoFormat("Notification Job interrupted !");
        }
    }
}
