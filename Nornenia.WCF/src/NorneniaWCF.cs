/*
 * The NorneniaWCF service class, covering custom actions and repository administration. A static
 * constructor builds, once per process, a per-tenant map from site type to hierarchy id. Each
 * custom-action operation reads the calling user from CurrentNorneniaUser, checks for root or
 * tenant-admin rights where required, and then delegates to AccessControlModule; failures are
 * thrown as the exception that CreateAndLogFault returns. The admin operations require root,
 * create or reload repositories through the hierarchy and repository modules, and then clear the
 * search engine's hierarchy and repository cache so later searches see the change.
 */
using workplace;
using Nornenia;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Forms;
using Nornenia.Unify.Common;
using HierarchyCommon;
using HierarchyModule;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO.Compression;
using System.Xml.Serialization;
using inPoint.Common;
using inPoint.Fulltext.API;
using workplace.AccessControlModule;
using WPCommon;
using wpcommon;
using System.Security.Principal;
using workplace.server.repository;
using System.ServiceModel.Activation;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Nornenia.Conversion.Service.Contract;
using workplace.server.usermodule;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Nornenia.Archive.Jobs;
using static Nornenia.NorneniaStopWatch;
using Nornenia.Common.Admin;
using Nornenia.Common;

namespace Nornenia.WCF
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {

        #region Fields & Ctors
        /// <summary>
        /// Static, so one cache built by CreateFileCache at type initialisation is shared by every
        /// service instance.
        /// </summary>
        public static readonly ChunkingHelper _fileCache = CreateFileCache();

        private readonly Nornenia.API.INameBuilder _nameBuilder = new NameBuilder();

        /// <summary>
        /// Lazy, so the admin database access object is only created when Value is first read.
        /// </summary>
        private readonly Lazy<IAdminDbAccess> _adminDb = new Lazy<IAdminDbAccess>(() => new AdminDbAccess());

        static readonly object _lock = new Object();


        static IJobManager _job_manager;

        internal static int _nLoadGlobals = 0;

        /// <summary>
        /// Set only by the constructor that takes a principal; with the parameterless constructor
        /// it stays null.
        /// </summary>
        private Nornenia.API.NorneniaUser _currentNorneniaUser;

        private static readonly ILog _log = LogManager.GetLogger(typeof(NorneniaWCF));

        private static readonly SwLog _sw = new SwLog(typeof(NorneniaWCF));

        internal static readonly string DefaultBackgroundColor = "gray";

        /// <summary>
        /// Set to true by the static constructor and again by ReloadHierarchy.
        /// </summary>
        private static bool TValidCaches;

        private static bool THierarchyGlobalIdCacheIsValid;

        private static Dictionary<int, List<SiteItem>> _htTenantSiteItems;

        /// <summary>
        /// Tenant id to (site type to hierarchy id), filled by the static constructor; every tenant
        /// present ends up with a Portal entry.
        /// </summary>
        private static Dictionary<int, Dictionary<HierarchySiteType, int>> _htTenantHierarchyId;

        private static Dictionary<int, Dictionary<int, string>> _htTenantHierarchyNames;

        private static int _globalHierarchyId = -1;

        private static int _portalHierarchyId = -1;

        private static NorneniaArchiveAccess _norneniaArchiveAccess;

        #endregion

        /// <summary>
        /// Runs once, before the first use of the type, so this map is built a single time from the
        /// hierarchies the hierarchy module returns at that moment.
        /// </summary>
        static NorneniaWCF()
        {
            HierarchyModule.Services hm = HierarchyModule.HierarchyModule.GetServices();
            var hierarchies = hm.GetAllHierarchies();

            _htTenantHierarchyId = new Dictionary<int, Dictionary<HierarchySiteType, int>>();
            // Id of the last "Portal" hierarchy seen across all tenants; 0 means none was found
            // yet.
            int def_hid = 0;
            foreach (HierarchyInfo hi in hierarchies)
            {
                // Hierarchies whose siteType is None are skipped, so a tenant that has only such
                // hierarchies gets no entry in the map.
                if (hi.siteType != HierarchySiteType.None)
                {
                    if (!_htTenantHierarchyId.ContainsKey(hi.tenantId))
                    {
                        _htTenantHierarchyId[hi.tenantId] = new Dictionary<HierarchySiteType, int>();
                    }

                    // The site type is chosen by hierarchy name, not by hi.siteType; any name
                    // other than the four cases is ignored. The continue statements move on to the
                    // next hierarchy.
                    switch (hi.hierarchyName)
                    {
                        case HierarchyModule.Constants.LOGIN_NAME:
                            _htTenantHierarchyId[hi.tenantId][HierarchySiteType.Login] = hi.hierarchyID;
                            continue;
                        case HierarchyModule.Constants.ROOT_NAME:
                            _htTenantHierarchyId[hi.tenantId][HierarchySiteType.Root] = hi.hierarchyID;
                            continue;
                        case HierarchyModule.Constants.ADMIN_NAME:
                            _htTenantHierarchyId[hi.tenantId][HierarchySiteType.Admin] = hi.hierarchyID;
                            continue;
                        case "Portal":
                            _htTenantHierarchyId[hi.tenantId][HierarchySiteType.Portal] = hi.hierarchyID;
                            // When several tenants have a Portal hierarchy, the one enumerated
                            // last becomes the default used for the other tenants.
                            def_hid = hi.hierarchyID;
                            continue;
                        default: continue;
                    }
                }
            }

            if (def_hid == 0)
            {
                // Fallback default: the first Global hierarchy of tenant 0. The [0] index means
                // this call must return at least one entry.
                def_hid = hm.GetTenantHierarchies(0, HierarchyType.Global)[0].hierarchyID;
            }
            // Fills the gaps: a tenant with only Login=5 and Root=6 gets Portal=def_hid, so a
            // lookup of Portal finds a value for every tenant in the map.
            foreach (var v in _htTenantHierarchyId.Values)
            {
                if (!v.ContainsKey(HierarchySiteType.Portal))
                    v[HierarchySiteType.Portal] = def_hid;
            }
            TValidCaches = true;
            THierarchyGlobalIdCacheIsValid = true;

        }

        /// <summary>
        /// Field initialisers still create the name builder and the lazy admin access, but no
        /// current user is resolved here.
        /// </summary>
        public NorneniaWCF()
        {
        }

        public NorneniaWCF(IPrincipalInfo currentUser)
        {
            _adminDb = new Lazy<IAdminDbAccess>(() => new AdminDbAccess());
            _nameBuilder = new NameBuilder();
            // Resolves the Nornenia user once, from the principal's id, through the user module.
            _currentNorneniaUser = workplace.server.usermodule.UserModule.GetServices().GetNorneniaUser(currentUser.Id);
        }

        #region Actions: CRUD (INorneniaWCFinternal)


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        [Obsolete]
        public CustomActionList GetActions(string pagelet, int userId)
        {
            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                var pagelets = new List<string> { pagelet };
                // The tenant and user come from the calling user, not from the userId parameter;
                // userId appears only in the fault text.
                return AccessControlModule.instance().GetCustomActions(pagelets, currentUser.TenantId, currentUser.Id.Value);
            }
            catch (Exception ex)
            {
                // CreateAndLogFault builds the exception that is thrown; the formatted string
                // carries the call's arguments as context.
                throw CreateAndLogFault(ex, string.Format("pagelet: {0}, userId: {1}", pagelet, userId), "Exception in GetActions");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public CustomActionList GetActionsByDepartment(string pagelet, int tenantId, int userId)
        {
            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                if (IsRoot(currentUser))
                {
                    // A root user may query any tenant. If root asks another tenant with its own
                    // id, userId becomes 0. Example: root with id 7 in tenant 1 asks for tenant 2
                    // with userId 7, so tenant 2 is queried with userId 0.
                    if (tenantId != currentUser.TenantId)
                    {
                        if (userId == currentUser.Id.Value)
                        {
                            userId = 0;
                        }
                    }
                }
                else
                {
                    // A user who is not root is limited to their own tenant; any other tenantId
                    // throws NotAuthorizedException.
                    if (currentUser.TenantId != tenantId)
                    {
                        throw new NotAuthorizedException($"User: {currentUser?.FullName} tried to get actions from another department: OtherId: {tenantId}");
                    }

                    // Tenant admins may ask for any userId in their tenant. Other users may only
                    // pass 0 or their own id.
                    if (!workplace.server.usermodule.Manager.IsTenantAdmin(currentUser))
                    {
                        if (userId != 0 && userId != currentUser.Id.Value)
                        {
                            throw new NotAuthorizedException($"User: {currentUser?.FullName} tried to get actions for another user: OtherId: {userId}");
                        }

                    }
                }

                var servs = AccessControlModule.GetServices();
                var pagelets = new List<string> { pagelet };
                return AccessControlModule.instance().GetCustomActions(pagelets, tenantId, userId);
            }
            catch (Exception ex)
            {
                throw CreateAndLogFault(ex, string.Format("pagelet: {0}, tenantId: {1}, userId: {2}", pagelet, tenantId, userId), "Exception in GetActionsByDepartment");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public CustomActionList GetActionsMultiple(List<string> pagelets, int userId)
        {
            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                // Like GetActions, this uses the caller's tenant and id, so the whole list of
                // pagelets is resolved for the caller only.
                return AccessControlModule.instance().GetCustomActions(pagelets, currentUser.TenantId, currentUser.Id.Value);
            }
            catch (Exception ex)
            {
                throw CreateAndLogFault(ex, string.Format("pagelets: {0}, userId: {1}", pagelets.ToStringEx(), userId), "Exception in GetActionsMultiple");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int ActionCreate(CustomAction customAction)
        {
            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                // The rights check is made against the tenant stored on the action, and it comes
                // before the insert. A null customAction fails here inside the try and is reported
                // through CreateAndLogFault.
                var ok = EnsureUserIsTenantAdminOrRoot(currentUser, customAction.TenantId);
                return AccessControlModule.instance().InsertCustomAction(customAction);
            }
            catch (Exception ex)
            {
                // The ?. operators let this message be built even when customAction is null.
                throw CreateAndLogFault(ex, "pagelet: " + customAction?.Pagelet + ", userId: " + customAction?.UserId + ", Html_id: " + customAction?.Html_id, "Exception in ActionCreate");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ActionUpdate(CustomAction customAction)
        {
            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                var ok = EnsureUserIsTenantAdminOrRoot(currentUser, customAction.TenantId);
                AccessControlModule.instance().UpdateCustomAction(customAction, false);
            }
            catch (Exception ex)
            {
                throw CreateAndLogFault(ex, $"Id: {customAction?.Id}, pagelet: {customAction?.Pagelet}, Html_id: {customAction?.Html_id}", "Exception in ActionUpdate");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ActionDelete(CustomAction customAction)
        {
            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                var ok = EnsureUserIsTenantAdminOrRoot(currentUser, customAction.TenantId);
                int count = AccessControlModule.instance().DeleteCustomAction(customAction);
            }
            catch (Exception ex)
            {
                throw CreateAndLogFault(ex, $"Id: {customAction?.Id}", "Exception in ActionDelete");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ActionDeleteAll(string pagelet, string htmlId, bool includeDefault)
        {
            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                // Deletes across pagelet and htmlId without any tenant argument, so only root may
                // call it.
                EnsureUserIsRoot(currentUser);
                int count = AccessControlModule.instance().DeleteAllCustomAction(pagelet, htmlId, includeDefault);
            }
            catch (Exception ex)
            {
                throw CreateAndLogFault(ex, $"pagelet: {pagelet}, htmlId: {htmlId}, includeDefault: {includeDefault}", "Exception in ActionReset");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ActionReset(string pagelet, int tenantId)
        {
            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                // Resetting is scoped to one tenant, so a tenant admin of that tenant or root is
                // accepted.
                var ok = EnsureUserIsTenantAdminOrRoot(currentUser, tenantId);
                var count = AccessControlModule.instance().ResetCustomAction(pagelet, tenantId);
            }
            catch (Exception ex)
            {
                throw CreateAndLogFault(ex, $"pagelet: {pagelet}, tenantId: {tenantId}", "Exception in ActionReset");
            }
        }

        #endregion

        #region Admin: INorneniaWCFAdmin

        /// <summary>
        /// Returns one (repositoryID, repositoryName) pair per lookup-table repository; no user
        /// check is made here.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> AdminGetLookupTableRepositoriesSummary()
        {
            var repos = HierarchyModule.HierarchyModule.GetServices()
                .GetRepositories(RepositoryObjectType.LookupTable);

            var retVal = new List<KeyValuePair<int, string>>();
            foreach (var repo in repos)
            {
                retVal.Add(new KeyValuePair<int, string>(repo.repositoryID, repo.repositoryName));
            }

            return retVal;
        }

        public void AdminUpdateRepositories(short archiveId, short? archiveUnitId)
        {
            Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
            CheckUserIsRoot(currentUser, "AdminCleanupRepositories");
        }

        /// <summary>
        /// Reloads one repository in the hierarchy module. When reloadDocumentTables is set,
        /// FillTmpAllTabColumns runs for the owner before a second reload with true, so that reload
        /// can see the owner's table columns. The search engine's hierarchy and repository cache is
        /// always cleared at the end.
        /// </summary>
        private void ReloadRepository(int repositoryId, string owner, bool reloadDocumentTables)
        {
            HierarchyModule.HierarchyModule.GetServices().ReloadRepository(repositoryId);
            if (reloadDocumentTables)
            {
                HierarchyModule.HierarchyModule.GetServices().FillTmpAllTabColumns(owner, true);
                HierarchyModule.HierarchyModule.GetServices().ReloadRepository(repositoryId, true);
            }
            var s = workplace.searchenginemodule.SearchEngineModule.GetServices();
            s.ClearHierarchyAndRepositoryFromCache();
        }
        /// <summary>
        /// Reloads one hierarchy, clears the search engine cache, and marks both static cache flags
        /// valid again.
        /// </summary>
        private void ReloadHierarchy(int hierarchyId)
        {
            HierarchyModule.HierarchyModule.GetServices().ReloadHierarchy(hierarchyId);


            var s = workplace.searchenginemodule.SearchEngineModule.GetServices();
            s.ClearHierarchyAndRepositoryFromCache();
            TValidCaches = true;
            THierarchyGlobalIdCacheIsValid = true;
        }

        public void AdminReloadRepository(int repositoryId)
        {
            // A using declaration, so the stopwatch is disposed when the method exits, whether it
            // returns or throws.
            using var sw = new NorneniaStopWatch(_sw, "AdminReloadRepository", repositoryId);

            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                CheckUserIsRoot(currentUser, "AdminReloadRepository");

                // Empty owner and false: only the repository is reloaded, with no table columns
                // refilled.
                ReloadRepository(repositoryId, string.Empty, false);

            }
            catch (Exception ex)
            {
                // Logs and rethrows with plain throw, which keeps the original exception and
                // stack. Unlike the action operations, nothing is converted by CreateAndLogFault.
                _log.Error($"AdminReloadRepository {repositoryId}", ex);
                throw;
            }
        }

        /// <summary>
        /// Looks up the repository's archive among those listed and requires that it belongs to the
        /// repository's tenant. The archive is returned so its Name can be used when the repository
        /// item is created.
        /// </summary>
        private ArchiveInfo EnsureArchiveIdAndArchiveUnitId(INorneniaArchive norneniaArchive, RepositoryWithArchive repository)
        {

            var archives = norneniaArchive.ListArchives(true);

            // The cast to ArchiveInfo? makes FirstOrDefault return null when no id matches.
            // Without it, a missing archive would come back as a default struct instead of
            // reaching the throw below.
            ArchiveInfo? archive = archives.Where(item => item.Id == repository.ArchiveId).Select(item => (ArchiveInfo?)item).FirstOrDefault();

            if (archive is null)
            {
                throw new ArgumentException($"Archive {repository.ArchiveId} does not exist.");
            }

            // Example: archive 4 with TenantId 2 and a repository with TenantId 3 throws here.
            if (archive?.TenantId != repository.TenantId)
            {
                throw new ArgumentException($"Archive {archive?.Id} belongs to another tenant {archive?.TenantId} than repository {repository.TenantId}");
            }

            return archive.Value;
        }

        public int AdminCreateDocumentRepository(DocumentRepository documentRepository)
        {
            using var sw = new NorneniaStopWatch(_sw, "AdminCreateDocumentRepository", documentRepository.ArchiveId, documentRepository.ArchiveUnitId, documentRepository.RepositoryName);

            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                EnsureUserIsRoot(currentUser, "AdminCreateDocumentRepository");
                var pa = NorneniaArchiveHelper.ConnectForUser(currentUser, null);
                var archiveData = EnsureArchiveIdAndArchiveUnitId(pa, documentRepository);

                // Desc is split on '.' and the first two parts are taken. For "A.B", t1 is "A" and
                // t2 is "B"; a Desc without a dot makes the [1] index throw inside the try.
                var tables = pa.GetTableName(documentRepository.ArchiveId, documentRepository.ArchiveUnitId);
                var t1 = tables.Desc.Split(new[] { '.' })[0];
                var t2 = tables.Desc.Split(new[] { '.' })[1];

                // The permission table name is null when no PermStruct is supplied.
                string permStructure = documentRepository.PermStruct?.permTableName;

                // Creates a Document repository bound to the checked archive and the requested
                // archive unit. Its internal id is generated from the home directory and the
                // repository name.
                int tempRepositoryId = workplace.server.repository.RepositoryModule.GetServices().CreateRepositoryItem(archiveData.Name, (int)documentRepository.ArchiveId, documentRepository.RepositoryName, documentRepository.RepositoryDesc,
                    Utilities.GenerateInternalID(GlobalParams.HomeDirectory, documentRepository.RepositoryName), documentRepository.ComponentId, documentRepository.Owner,
                    documentRepository.TableName,
                    RepositoryObjectType.Document, (int)documentRepository.ArchiveUnitId, false, 0, documentRepository.TenantId,
                    documentRepository.SecurityMode, documentRepository.DefaultAclId, permStructure, documentRepository.PermStruct, 0, false);

                // Reloading with document tables for the owner lets the new repository's table
                // columns be picked up before its id is returned.
                ReloadRepository(tempRepositoryId, documentRepository.Owner, true);
                return tempRepositoryId;
            }
            catch (Exception ex)
            {
                _log.Error($"AdminCreateDocumentRepository {documentRepository}", ex);
                throw;
            }
        }

        public int AdminCreateFolderRepository(FolderRepository folderRepository)
        {
            using var sw = new NorneniaStopWatch(_sw, "AdminCreateFolderRepository", folderRepository.Owner, folderRepository.TableName, folderRepository.RepositoryName);

            try
            {
                Nornenia.API.NorneniaUser currentUser = CurrentNorneniaUser;
                EnsureUserIsRoot(currentUser, "AdminCreateDocumentRepository");
                var pa = NorneniaArchiveHelper.ConnectForUser(currentUser, null);
                // Folder repositories do not take an archive from the request: they use the
                // connection's default archive, and archive unit 0 is passed below.
                var archiveName = pa.GetArchiveName(pa.DefaultArchive);

                string permStructure = folderRepository.PermStruct?.permTableName;

                // Same creation call as for documents, but with RepositoryObjectType.Folder and
                // archive unit 0.
                int tempRepositoryId = workplace.server.repository.RepositoryModule.GetServices().CreateRepositoryItem(archiveName, (int)(pa.DefaultArchive), folderRepository.RepositoryName, folderRepository.RepositoryDesc,
                    Utilities.GenerateInternalID(GlobalParams.HomeDirectory, folderRepository.RepositoryName),
                    folderRepository.ComponentId, folderRepository.Owner, folderRepository.TableName, RepositoryObjectType.Folder, 0, false, 0, folderRepository.TenantId,
                    folderRepository.SecurityMode, folderRepository.DefaultAclId, permStructure, folderRepository.PermStruct, 0, false);

                // As with document repositories, the owner's table columns are refilled and the
                // cache is cleared before the new id is returned.
                ReloadRepository(tempRepositoryId, folderRepository.Owner, true);
                return tempRepositoryId;
            }
            catch (Exception ex)
            {
                _log.Error($"AdminCreateFolderRepository {folderRepository}", ex);
                throw;
            }
        }

        #endregion
    }
}
