/*
 * Takes one entry of the inPoint jobs queue, chosen by the JobsQueueId in the job's settings, and
 * hands it to a worker that matches the entry's job type. Init must run before Run: it stores the
 * description and executer, creates the JobManager and reads the queue id. Run loads the queue
 * entry, strips the optional type prefix and calls the relocation, create-from-template or
 * update-after-move handler. These handlers share a static set of workplace modules and an archive
 * connection for the "robot" user that is opened on first use. RelocationJobRequest carries a
 * queue entry and its parsed relocation settings to the relocation worker.
 */
using AutoUnlockJobHost;
using inPoint.Fulltext;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Archive.Jobs;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Job;
using System;
using System.Reflection;
using workplace;
using workplace.server.usermodule;
using wpcommon;

namespace inPoint.Jobs
{
    /// <summary>
    /// Processes a single entry of the inPoint jobs queue.
    /// </summary>
    [JobInfo("inPoint Jobs Queue Handler Job", doc: "management-jobs.html#inpoint-jobs-queue-handler-job")]
    public class JobsQueueHandlerJob : Job
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public JobsQueueHandlerJob()
        {
            // An empty description keeps JobDesc and ErrorCount usable before Init replaces it
            // with the host's description.
            JobDesc = new JobDescription();
        }

        /// <summary>
        /// Static, so every instance of this job uses the same HierarchyMod, UserMod and RootUser.
        /// </summary>
        private static readonly WorkplaceModules m_WpModules = new WorkplaceModules();

        private IJobManagerForJob m_JobExecuter;
        private JobManager m_jobManager;
        private JobDescription m_jobDesc;
        private bool m_CanContinue;
        private int m_JobsQueueId;
        private INorneniaArchive m_archive;
        private PAUser m_user;
        /// <summary>
        /// Queue entries may carry this prefix before their real type; GetRequiredJobType removes
        /// it before the switch in Run.
        /// </summary>
        public const string JobTypePrefix = "JobsQueueHandlerJob:";

        private readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Description of the Job.
        /// </summary>
        public JobDescription JobDesc { get => m_jobDesc; set => m_jobDesc = value; }

        /// <summary>
        /// Job able to process jobs.
        /// </summary>
        public bool CanContinue { get => m_CanContinue; set => m_CanContinue = value; }

        /// <summary>
        /// Error counter.
        /// </summary>
        public int ErrorCount { get { return JobDesc.CurErrors; } set { JobDesc.CurErrors = value; } }

        /// <summary>
        /// The Id of the JobsQueue this Job is about to handle.
        /// </summary>
        public int JobsQueueId { get => m_JobsQueueId; set => m_JobsQueueId = value; }

        /// <summary>
        /// Initialize the Job once. This method is necessary to get an instance
        /// of IJobManagerForJob, which can be used to write messages in the Running Jobs protocol.
        /// </summary>
        /// <param name="desc">The JobDescription.</param>
        /// <param name="jobExecuter">An instance of IJobManagerForJob.</param>
        public void Init(JobDescription desc, IJobManagerForJob jobExecuter)
        {
            this.JobDesc = desc;
            this.m_JobExecuter = jobExecuter;
            this.m_jobManager = new JobManager();

            var settings = desc.ReadSettingsXML<JobsQueueHandlerJobSettings>(true);
            // A missing settings object and a missing id both end up as 0.
            JobsQueueId = settings?.JobsQueueId ?? 0;
            
            // Zero means no queue entry was configured, so Init fails at once rather than letting
            // Run search for entry 0.
            if (JobsQueueId == 0)
            {
                throw new ArgumentException("The Job " + desc.JobName + " (Id: " + desc.JobId + ") has no JobsQueueId set.");
            }
        }

        private string GetRequiredJobType(inPointJob inPointJob)
        {
            // For example "JobsQueueHandlerJob:UpdateAfterMoveJob" becomes "UpdateAfterMoveJob",
            // while a type without the prefix is returned unchanged.
            if (inPointJob.Jobtype.StartsWith(JobTypePrefix))
            {
                return inPointJob.Jobtype.Substring(JobTypePrefix.Length);
            }
            else
            {
                return inPointJob.Jobtype;
            }
        }

        private string EXCEPTION_BUILDING_MESSAGE => "The Job " + JobDesc.JobName + " (Id: " + JobDesc.JobId + ") ended with an exception: ";

        /// <summary>
        /// Looks up the robot user and opens the archive once, then returns the cached connection
        /// on every later access by this instance.
        /// </summary>
        private INorneniaArchive Archive
        {
            get
            {
                if(m_user == null)
                {
                    m_user = NorneniaArchiveConnect.FindUserByName("robot");
                }
                if(m_archive == null)
                {
                    m_archive = NorneniaArchiveConnect.GetNorneniaArchive(m_user, null);
                }
                return m_archive;
            }
        }

        /// <summary>
        /// Running the Job.
        /// </summary>
        /// <returns>Indicates whether the job has more work to do.</returns>
        public bool Run()
        {
            // ErrorCount writes through to JobDesc.CurErrors, so each run starts that counter at
            // zero.
            ErrorCount = 0;

            inPointJob inPointJob = m_jobManager.FindJob(JobsQueueId);
            // A missing queue entry is logged and the job is marked finished but not deleted, and
            // Run returns true.
            if (inPointJob == null)
            {
                ErrorCount = 1;
                m_Logger.Error(String.Format("The JobsQueue for the Job {0} is {1}.", EXCEPTION_BUILDING_MESSAGE, JobsQueueId));
                m_JobExecuter.LogError(JobDesc.JobId, ErrorCount, JobDesc.Processed, JobsQueueId.ToString(),
                                       "JobsQueue not found", string.Format("There is no JobsQueue with the Id {0}.", JobsQueueId));
                m_JobExecuter.SetToFinished(JobDesc.JobId);
                return true;
            }

            // Archive is only evaluated inside a matching case, so an unknown type never opens an
            // archive connection.
            switch (GetRequiredJobType(inPointJob))
            {
                case RelocationJobSetting.ID:
                    ProcessRelocationJob(Archive, inPointJob);
                    break;
                case CreateFromTemplateJob.ID:
                    ProcessCreateFromTemplateJob(Archive, inPointJob);
                    break;
                case UpdateAfterMoveJob.ID:
                    ProcessUpdateAfterMoveJob(Archive, inPointJob);
                    break;
                // An unsupported type is only logged; the code below can still finish and delete
                // the job.
                default:
                    ErrorCount = 1;
                    m_JobExecuter.LogError(JobDesc.JobId, ErrorCount, JobDesc.Processed, JobsQueueId.ToString(),
                         "Unsupported Job Type", "Unsupported Job Type: " + GetRequiredJobType(inPointJob));
                    break;
            }

            // CanContinue is set from outside; only when it is true is the job marked finished and
            // deleted, otherwise it stays in place.
            if (CanContinue)
            {
                m_JobExecuter.SetToFinishedAnDelete(JobDesc.JobId);
            }

            return true;
        }

        private void ProcessRelocationJob(INorneniaArchive archive, inPointJob inPointJob)
        {
            // A new worker for each call, given this job's description and executer so its
            // messages appear in this job's protocol.
            var relocationJobWorker = new RelocationJobWorker();
            relocationJobWorker.Init(JobDesc, m_JobExecuter);

            // Copies the queue row into a request; the stored integer status is cast to JobStatus.
            var job = new RelocationJobRequest
            {
                JobId = inPointJob.JobId,
                ItemUri = new ItemURI(inPointJob.Itemuri),
                Resume = inPointJob.Resume,
                Status = (JobStatus)inPointJob.JobStatus
            };
            // Copies the current flag value; later changes to this job's CanContinue do not reach
            // the worker.
            relocationJobWorker.CanContinue = CanContinue;

            job.LoadSettings(inPointJob.Settings);

            relocationJobWorker.RelocateDocuments(m_WpModules.HierarchyMod, archive, job);
        }

        private void ProcessCreateFromTemplateJob(INorneniaArchive archive, inPointJob inPointJob)
        {
            // Finished or paused entries are skipped without an error, so Run may still delete
            // them.
            if(inPointJob.JobStatus == (int)JobStatus.Finished || inPointJob.JobStatus == (int)JobStatus.Paused)
            {
                return;
            }
            var createFromTemplateJob = new CreateFromTemplateWorker(new CommunicationHelper(), m_JobExecuter, JobDesc, m_jobManager, inPointJob);
            try
            {
                // The worker is set up in this order (settings, WCF client from the AppDomain's
                // configuration file, user impersonation) before ProcessJob runs on the queue
                // entry's item URI.
                createFromTemplateJob.InitializeSettings(inPointJob.Settings);
                string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                createFromTemplateJob.InitializeNorneniaWCF(configFile);
                createFromTemplateJob.SetupImpersonateUser(inPointJob.Itemuri);
                // RunSync blocks this thread until the asynchronous ProcessJob has completed.
                bool result = AsyncHelpers.RunSync(() => createFromTemplateJob.ProcessJob(inPointJob.Itemuri));
            }
            finally
            {
                // Disposes the worker even when one of the setup steps or ProcessJob throws.
                if (createFromTemplateJob != null)
                    createFromTemplateJob.Dispose();
            }
        }

        private void ProcessUpdateAfterMoveJob(INorneniaArchive archive, inPointJob inPointJob)
        {
            // The old URI comes from the entry's XML settings and the new URI from the entry's
            // item URI.
            var relocJobSettings = SerializationHelper.ReadSettingsXML<UpdateAfterMoveJob>(inPointJob.Settings, null);
            var oldItemUri = new ItemURI(relocJobSettings.ItemUriOld);
            var newItemUri = new ItemURI(inPointJob.Itemuri);
            // The tenant named in the job description decides which default archive database is
            // opened.
            TenantConfig tenant = m_WpModules.UserMod.manager().GetTenantConfig(JobDesc.Tenant);
            using (var dbCtx = ConfigurationFileManager.CreateDbConnection(tenant.DefaultArchiveId, true))
            using (var dbCtxWp = ConfigurationFileManager.CreateDefaultConnection(tenant.DefaultArchiveId, dbCtx.Connection, dbCtx.Transaction))
            {
                m_WpModules.HierarchyMod.UpdateAfterMove(m_WpModules.RootUser, tenant, oldItemUri, newItemUri, dbCtxWp, dbCtxWp);
                dbCtxWp.Commit();
                dbCtx.Commit();
            }
        }
    }

    /// <summary>
    /// Settings shape for update-after-move entries; ID is the job type value matched in Run.
    /// </summary>
    public class UpdateAfterMoveJob
    {
        public const string ID = @"UpdateAfterMoveJob";

        /// <summary>
        /// Read from an XML attribute named ItemUriOld.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemUriOld;
    }
}

namespace AutoUnlockJobHost
{
    /// <summary>
    /// Holds one queue entry's id, status, item URI, resume data and relocation settings for
    /// RelocationJobWorker.
    /// </summary>
    internal class RelocationJobRequest
    {
        public int JobId;
        public JobStatus Status;
        public ItemURI ItemUri;
        public string Resume;
        public RelocationJobSetting Settings;

        public void LoadSettings(byte[] settings)
        {
            // A null or empty settings array yields the default relocation settings without
            // calling the deserializer.
            if (settings == null || settings.Length == 0)
            {
                Settings = RelocationJobSetting.CreateDefault();
                return;
            }
            // CreateDefault is passed as the fallback the helper can use when the XML yields no
            // settings.
            Settings = SerializationHelper.ReadSettingsXML<RelocationJobSetting>(settings, RelocationJobSetting.CreateDefault);
        }
    }
}
