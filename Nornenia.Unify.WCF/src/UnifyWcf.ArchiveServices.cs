/*
 * Exposes service operations for a job queue tied to archive items, a group-membership check,
 * adding external users and creating item notes. The item-based operations first map the incoming
 * URI to its original form with ItemUriUtil and pass it through CheckItemAccess, so queue rows are
 * stored and looked up under the same URI. JobQueue_GetJob has no URI to start from, so it runs
 * the same checks on the URI stored with the job. Most operations wrap any failure through
 * BuildFaultException. JobQueue_Add also creates and starts a one-time scheduler job for job types
 * carrying the configured prefix.
 */
using Nornenia.API;
using Nornenia.Archive.Jobs;
using Nornenia.Common;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Job;
using Nornenia.WCF;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Security;
using System.Security.Principal;
using inPoint.Common;
using Constants = inPoint.Common.Constants;
using inPoint.Jobs;
using JobManager = inPoint.Jobs.JobManager; using IJobManager = Nornenia.Archive.Jobs.IJobManager; using SecurityManager = workplace.AccessControlModule.SecurityManager;
using System.ServiceModel.Activation;
using Nornenia.Security;
using workplace.AccessControlModule;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region JobsQueue

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int JobQueue_Add(string jobType, string itemUri, byte[] settings)
        {
            try
            {
                Extensions.Debug(log, () => $"JobType={jobType}, ItemUri={itemUri}.");
                // Normalizing before the access check and the insert keeps stored URIs in the same
                // form that JobQueue_FindJob and JobQueue_FindJobLatest use when they query.
                itemUri = new ItemUriUtil(itemUri).OriginalItemUri(Constants.CN_UNIFY_PRODUCT);
                var norneniaUser = norneniaWcf.CurrentNorneniaUser;
                CheckItemAccess(itemUri, norneniaUser);
                
                JobManager jobMgr = new JobManager();
                // The queue row is written as Pending before any scheduler job exists, so it stays
                // in the queue even for job types that get no handler job below.
                int jobId = jobMgr.AddJob(jobType, JobStatus.Pending, itemUri, settings);


                string webAppBase;
                string WebConfigFile;
                // With no WebConfig set, the host's own base directory and configuration file are
                // used. Otherwise the service path is built beside the given config, e.g.
                // WebConfig "C:\site\web.config" yields AppBase "C:\site\wcf/UnifyWcf.svc".
                if (string.IsNullOrEmpty(WebConfig))
                {
                    webAppBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wcf/UnifyWcf.svc");
                    WebConfigFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                }
                else
                {
                    webAppBase = Path.Combine(Path.GetDirectoryName(WebConfig), "wcf/UnifyWcf.svc");
                    WebConfigFile = WebConfig;
                }

                // Only prefixed job types get a dedicated scheduler job. Any other type is just
                // left in the queue table.
                if (jobType.StartsWith(Consts.CN_JOB_TYPE_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                {
                    IJobManager scheduler = NorneniaWCF.GetJobManager();
                    JobDescription jobDescription = new JobDescription
                    {
                        Active = true,
                        JobName = norneniaUser.DownLevelLogonName + " processes all jobs dispatched at " + DateTime.UtcNow.ToString(inPoint.Jobs.Utils.JOB_UNIQUE_ID_DATE_FORMAT),
                        JobType = JobType.OneTime,
                        Product = Nornenia.Archive.Jobs.Product.Custom,
                        Tenant = norneniaUser.TenantId,
                        AppBase = webAppBase,
                        AppConfig = WebConfigFile,
                        JobClass = typeof(JobsQueueHandlerJob).AssemblyQualifiedName,
                        Schedules = new List<DailySchedule> 
                    {       
                        new DailySchedule()
                        {
                            // RecurSeconds of 0 with a whole-day window on all days, together with
                            // JobType.OneTime, describes a single run rather than a repeating
                            // schedule.
                            RecurSeconds = 0, ScheduleDays = Days.All, StartTime = new Time(0, 0), StopTime = new Time(23, 59)
			            }
                    }
                    };
                    // Writes the new queue row id into the settings XML, which is what links the
                    // handler job to the row added above.
                    jobDescription.WriteSettingsXML(new JobsQueueHandlerJobSettings { JobsQueueId = jobId });

                    string proc_jobId = scheduler.CreateJob(jobDescription);
                    Extensions.Debug(log, () => $"Created JobsQueueHandlerJob jobId={proc_jobId}.");

                    // StartJob needs the id that CreateJob returns, so the job must be created
                    // first.
                    scheduler.StartJob(proc_jobId);
                    Extensions.Debug(log, () => $"Job {proc_jobId} started.");
                }
                else
                    Extensions.Debug(log, () => $"Other Job Dispatched, JobType={jobType}.");

                // Returns the queue row id, not the scheduler job id in proc_jobId. Callers poll
                // the queue with this value.
                return jobId;
            }
            catch (Exception ex)
            {
                // If the failure came after normalization, the message shows the normalized URI
                // rather than the caller's input.
                throw BuildFaultException(ex, "Could not add job. JobType=" + jobType + ", ItemUri=" + itemUri, Constants.CN_UNIFY_PRODUCT);
            }
        }

        /// <summary>
        /// Throws rather than returning false, so callers stop at the first failed check. A root
        /// user skips both the module and the folder checks.
        /// </summary>
        private void CheckItemAccess(string ItemUri, NorneniaUser u)
        {
            if (string.IsNullOrEmpty(ItemUri))
                throw new ArgumentException("ItemURI missing!");

            if (norneniaWcf.IsRoot(u))
                return;

            var itemUri = new ItemURI(ItemUri);
            var moduleId = itemUri.ModuleId;
            // The item's module must match the root module of at least one entry in SiteItems. Any
            // matching site satisfies this step.
            var siteItem = SiteItems.FirstOrDefault(x => x.SiteRootUri.ModuleId == moduleId);
            if (siteItem == null)                                                   
                throw new NotAuthorizedException(string.Format("The user {0} does not have access to {1}.", u, ItemUri));

            // Even with a known module, the user still needs Read on the item's folder. That check
            // is delegated to SecurityManager.
            SecurityManager.AuthorizeFolder(u, FolderAcl.Read, itemUri, null);     
        }

        public List<inPointJob> JobQueue_FindJob(string jobType, string itemUri)
        {
            try
            {
                Extensions.Debug(log, () => $"JobType={jobType}, ItemUri={itemUri}.");

                itemUri = new ItemUriUtil(itemUri).OriginalItemUri(Constants.CN_UNIFY_PRODUCT);
                var norneniaUser = norneniaWcf.CurrentNorneniaUser;
                CheckItemAccess(itemUri, norneniaUser);

                JobManager jobMgr = new JobManager();
                // Returns all queue rows for the URI and job type as a list. The count is logged
                // below.
                List<inPointJob> jobs = jobMgr.ListJobsForItemUri(itemUri, jobType);

                Extensions.Debug(log, () => $"There are #{jobs.Count} jobs returned.");

                return jobs;
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, "Could not find job. JobType=" + jobType + ", ItemUri=" + itemUri, Constants.CN_UNIFY_PRODUCT);
            }
        }

        public inPointJob JobQueue_FindJobLatest(string jobType, string itemUri)
        {
            try
            {
                Extensions.Debug(log, () => $"JobType={jobType}, ItemUri={itemUri}.");

                var norneniaUser = norneniaWcf.CurrentNorneniaUser;
                itemUri = new ItemUriUtil(itemUri).OriginalItemUri(Constants.CN_UNIFY_PRODUCT);
                CheckItemAccess(itemUri, norneniaUser);

                JobManager jobMgr = new JobManager();
                // May return null when no job matches. The debug line uses ?. so that case is
                // logged, and the null is passed back to the caller.
                inPointJob job = jobMgr.FindLatestJobForUri(itemUri, jobType);

                Extensions.Debug(log, () => $"Job returned: {job?.ToStringEx()}.");

                return job;
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, "Could not find the latest job. JobType=" + jobType + ", ItemUri=" + itemUri, Constants.CN_UNIFY_PRODUCT);
            }
        }

        public inPointJob JobQueue_GetJob(int jobId)
        {
            try
            {
                Extensions.Debug(log, () => $"JobId={jobId}.");
                var norneniaUser = norneniaWcf.CurrentNorneniaUser;

                JobManager jobMgr = new JobManager();
                // The job is loaded before any authorization because its item URI is only known
                // from the stored row.
                inPointJob job = jobMgr.FindJob(jobId);

                // Repeats CheckItemAccess inline against the job's stored URI, with a message
                // naming the job id. Root users again skip these checks.
                if (!norneniaWcf.IsRoot(norneniaUser))
                {
                    var itemUri = new ItemURI(job.Itemuri);
                    var moduleId = itemUri.ModuleId;
                    var siteItem = SiteItems.FirstOrDefault(x => x.SiteRootUri.ModuleId == moduleId);
                    if (siteItem == null)
                        throw new NotAuthorizedException(string.Format("The user {0} does not have access to the job queue {1}.", norneniaUser, jobId));

                    SecurityManager.AuthorizeFolder(norneniaUser, FolderAcl.Read, itemUri, null);
                }

                Extensions.Debug(log, () => $"JobStatus={job.Status}, Itemuri={job.Itemuri}.");

                return job;
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, $"Could not find the job. JobId={jobId}.", Constants.CN_UNIFY_PRODUCT);
            }
        }
        #endregion JobsQueue


        public bool UserGroup_IsUserInGroup(int userId, int groupId)
        {
            Extensions.Info(log, () => $"UserId={userId}, GroupId={groupId}.");
            // Membership in the world group is answered true without touching the database. Every
            // other group is checked through DataAccess on a connection disposed by the using
            // block.
            bool result = true;
            if (groupId != HierarchyModule.HierarchyModule.NorneniaWorldGroupId)
            {
                using (var db = configuration.DbConnection)
                {
                    result = DataAccess.IsUserInGroup(db, null, userId, groupId);
                }
            }
            Extensions.Info(log, () => $"Returning {result}.");

            return result;
        }

        #region User related

        public UnifyUser User_AddExternal(string itemUri, string email, string name)
        {
            // Runs outside the try block, so a URI rejected by VerifyNoDocumentLink or by
            // normalization is thrown as is, not wrapped by BuildFaultException.
            itemUri = new ItemUriUtil(itemUri).VerifyNoDocumentLink(Constants.CN_UNIFY_PRODUCT)
                                              .OriginalItemUri(Constants.CN_UNIFY_PRODUCT);
			

			log.MyInfo("Adding external user..", Constants.CN_UNIFY_PRODUCT);

            Extensions.Debug(log, () => $"ItemUri={itemUri}, Email={email}, Name={name}.");

            UnifyUser user = null;

			try
			{
				int userId = norneniaWcf.UserAddExternal(itemUri, email , name);
				// Reloads the user by the returned id so the caller receives the full UnifyUser
				// record rather than just the id.
				user = UserGetById_Internal(userId);
			}
			catch (Exception ex)
			{
				throw BuildFaultException(ex, $"Could not add external user.", Constants.CN_UNIFY_PRODUCT);
			}

			log.MyInfo("External user added.", Constants.CN_UNIFY_PRODUCT);

            Extensions.Debug(log, () => $"Returning {user.ToStringEx()}");
            return user;
		}
            

        #endregion User related

        #region Notes

		/// <summary>
		/// error: true makes any compiled call to this member a compile-time error, while it
		/// remains part of the service class.
		/// </summary>
		[Obsolete("Replaced with ItemNotes_Read. Will be removed after 2021.3!", error: true)]
		public ItemNotes ItemNotes_Get(string itemUri)
		{
			return norneniaWcf.ItemGetNotes(new ItemUriUtil(itemUri).OriginalItemURI(Constants.CN_UNIFY_PRODUCT));
		}

		[Obsolete("Replaced with ItemNotes_Save. Will be removed after 2021.3!", error: true)]
		public void ItemNotes_Save(string itemUri, ItemNotes itemNotes)
		{
			ItemURI uri = new ItemUriUtil(itemUri).OriginalItemURI(Constants.CN_UNIFY_PRODUCT);
			bool result = norneniaWcf.ItemSaveNotes(uri, itemNotes);

			// Marks the item with the Note status after saving.
			SetItemStatuses(uri, ItemStatuses.Note, true);
		}
		#endregion Notes

        #region ItemNotes
        public UserNote ItemNotes_Create(string itemUri, UserNote newUserNote)
        {
            log.MyInfo("Adding a new note...", Constants.CN_UNIFY_PRODUCT);
            Extensions.Debug(log, () => $"ItemUri={itemUri}, UserNote={newUserNote}.");

            try
            {
                ItemURI uri = new ItemUriUtil(itemUri).OriginalItemURI(Constants.CN_UNIFY_PRODUCT);
                var norneniaUser = norneniaWcf.CurrentNorneniaUser;
                // created_by is always overwritten with the calling user's id, whatever the client
                // sent.
                newUserNote.created_by = (int)norneniaUser.Id;
                string fullname = string.Empty;
                Tuple<string, string, string> u;
                // The display name is taken from the second element of the FieldLabels tuple keyed
                // by user id. It stays empty when the id is absent.
                if (FieldLabels.TryGetValue(newUserNote.created_by, out u))
                {
                    fullname = u.Item2;
                }

                ItemNotes itemNotes = norneniaWcf.ItemGetNotes(uri);
                bool bInsert = false;

                // No notes container exists yet for the item, so a new one is built for the
                // current user with add and edit allowed, and the insert path is chosen.
                if (itemNotes == null)
                {
                    itemNotes = new ItemNotes();
                    itemNotes.user.user_id = (int)norneniaUser.Id;
                    itemNotes.user.fullname = fullname;
                    itemNotes.user.is_add_allowed = true;
                    itemNotes.user.is_edit_allowed = true;
                    itemNotes.user.is_logged_in = true;
                    bInsert = true;
                }
                // The running total doubles as the new comment id, e.g. a container with
                // total_comment 4 becomes 5 and the note gets comment_id 5.
                itemNotes.total_comment++;
                newUserNote.comment_id = itemNotes.total_comment;
                newUserNote.fullname = fullname;
                // Add places the note under parent_id and returns the note that is sent back to
                // the caller.
                newUserNote = itemNotes.Add(newUserNote.parent_id, newUserNote);

                // Only a first insert sets the Note status on the item. Later notes just update
                // the stored container.
                if (bInsert)
                {
                    bool result = norneniaWcf.ItemInsertNotes(uri, itemNotes);
                    SetItemStatuses(itemUri, ItemStatuses.Note, true);
                }
                else
                {
                    bool result = norneniaWcf.ItemUpdateNotes(uri, itemNotes);
                }
            }
            catch (Exception ex)
            {
                // The message includes the note as received, with its created_by already set if
                // the failure came after that assignment.
                throw BuildFaultException(ex, @"Cannot create the new note. ItemUri=" + itemUri.ToStringEx() + ";UserNote=" + newUserNote.ToStringEx() + ".", Constants.CN_UNIFY_PRODUCT);
            }

            log.MyInfo("New note created.", Constants.CN_UNIFY_PRODUCT);

            Extensions.Debug(log, () => $"Returning {newUserNote}");
            return newUserNote;
        }

        #endregion ItemNotes
    }
}
