using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Archive.Exceptions;
using Nornenia.Unify.Common;
using static Nornenia.NorneniaStopWatch;

namespace Nornenia.WCF
{
    /// <summary>
    /// Members of NorneniaWCF that the partial files use under several names: the loggers and stop-watch logs (each file names its own),
    /// the id counters of the DTOs, the cached group ids and archive access, and the common
    /// fault and root checks.
    /// </summary>
    public partial class NorneniaWCF
    {
        #region Loggers

        /// <summary>XML namespace of the service contract; the SOAP fault details use it too.</summary>
        public const string Wcf_namespace = "http://www.vendor.example/webservices/NORNENIA-STORAGE/";

        // The class's log4net logger (_log), under the names the files use (properties, so the
        // order in which the partial files' static fields are set does not matter).
        private static ILog log => _log;
        private static ILog LOG => _log;
        private static ILog mLog => _log;

        // One stop-watch log for the class (see NorneniaStopWatch), again under each file's name.
        private static SwLog sw => _sw;
        private static SwLog SW_LOG => _sw;
        private static SwLog swLog => _sw;
        private static SwLog mSwLog => _sw;
        private static SwLog stopWatchLog => _sw;
        private static SwLog StopWatch => _sw;

        #endregion

        #region DTO ids and caches

        /// <summary>
        /// Running ids of the DTO trees (folder, item, column and property DTOs): each new DTO takes
        /// the next number, so the ids within one answer are unique.
        /// </summary>
        public static int nextID;
        public static int idIncrementer;
        private static int nextFolderID;

        /// <summary>The job manager channel of GetJobManager, created on first use.</summary>
        private static Nornenia.Archive.Jobs.IJobManager _jobManager;

        /// <summary>Ids of the groups "Administratoren" and "Jedermann", looked up on first use (-1 = not yet).</summary>
        private static int _rootGroupId = -1;
        private static int _norneniaWorldId = -1;

        /// <summary>The server's archive access (property NorneniaArchive), connected on first use.</summary>
        private static NorneniaArchiveAccess mArchive;

        /// <summary>The user given to the constructor (NorneniaWCF(IPrincipalInfo)); null means: the caller of the WCF operation.</summary>
        private NorneniaUser mCurrentNorneniaUser => _currentNorneniaUser;

        #endregion

        #region Checks and faults

        /// <summary>Root check that throws <see cref="NotAuthorizedException"/> with the given text when the user is not root; true otherwise.</summary>
        public bool CheckUserIsRoot(NorneniaUser currentUser, string messageIfNot)
        {
            EnsureUserIsRoot(currentUser, messageIfNot);
            return true;
        }

        /// <summary>EnsureUserIsRoot with the default message.</summary>
        public void EnsureUserIsRoot(NorneniaUser currentUser)
        {
            EnsureUserIsRoot(currentUser, null);
        }

        /// <summary>EnsureUserIsTenantAdminOrRoot with the default message.</summary>
        public bool EnsureUserIsTenantAdminOrRoot(NorneniaUser currentUser, int tenantId)
        {
            return EnsureUserIsTenantAdminOrRoot(currentUser, tenantId, null);
        }

        /// <summary>Root or tenant admin (EnsureUserHasRights); throws NotAuthorizedException otherwise.</summary>
        public void EnsureUserIsAdmin(NorneniaUser currentUser, string messageIfNot)
        {
            EnsureUserHasRights(currentUser, messageIfNot);
        }

        /// <summary>Tenant admin of the user's own tenant, or root; true for root (see the three-argument form).</summary>
        public bool EnsureUserIsTenantAdminOrRoot(NorneniaUser currentUser, string messageIfNot)
        {
            return EnsureUserIsTenantAdminOrRoot(currentUser, currentUser.TenantId, messageIfNot);
        }

        /// <summary>
        /// Root or tenant admin, without throwing; the text is for the caller's own denial
        /// (JobManagerAndCheckTenant falls back to a per-job tenant check).
        /// </summary>
        public bool UserIsAdminOrTenantAdmin(NorneniaUser user, string messageIfNot)
        {
            return IsRoot(user) || IsTenantAdmin(user);
        }

        /// <summary>Root or tenant admin; throws NotAuthorizedException with the text otherwise.</summary>
        public void AuthorizeAdmin(NorneniaUser user, string messageIfNot)
        {
            EnsureUserHasRights(user, messageIfNot);
        }

        /// <summary>The user of the given login name (user cache of the user module).</summary>
        public NorneniaUser GetNorneniaUser(string userName)
        {
            return GetUserByNameWithCache(userName);
        }

        /// <summary>The admin database access of this instance (created on first use).</summary>
        private Lazy<IAdminDbAccess> CurrentAdminDbAccess => _adminDb;

        /// <summary>
        /// A repository was created, changed or deleted: reload it in the hierarchy module (and,
        /// with reloadAllTabColumns, the column cache of its owner), as ReloadRepository does.
        /// </summary>
        private void _RepositoryChanged(int repositoryId, string owner, bool reloadAllTabColumns)
        {
            ReloadRepository(repositoryId, owner, reloadAllTabColumns);
        }

        /// <summary>
        /// The exception to throw for ex from an operation: a fault exception stays as it is,
        /// anything else becomes the inPointFault of CreateFault.
        /// </summary>
        public static Exception FaultWrap(Exception ex, [CallerMemberName] string methodName = "")
        {
            if (ex is FaultException)
            {
                return ex;
            }
            return CreateFault(ex, methodName);
        }

        #endregion
    }
}
