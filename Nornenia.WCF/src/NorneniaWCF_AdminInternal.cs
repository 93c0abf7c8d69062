/*
 * Provides the administrative service operations that delete table-backed repositories, manage
 * hierarchies and access control lists, list tenants and import or refresh directory users. Apart
 * from the directory import, each public operation runs inside a NorneniaStopWatch scope. Each
 * operation reads CurrentNorneniaUser and runs a root or tenant-admin check before it reads or
 * changes data. Several of them log failures and rethrow the same exception. Hierarchy writes end
 * with UpdateHierarchyAndExtendedHierarchyTenants, and writes that need several statements share
 * one transaction on a NorneniaDbConnection, which is committed only after the last statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.Data;
using log4net;
using Nornenia.API;
using Nornenia.Common;
using workplace.AccessControlCommon;
using workplace.AccessControlModule;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Archive.API;
using Nornenia.Archive;
using workplace.server.usermodule;
using HierarchyCommon;
using Nornenia.Unify.Common;
using RepositoryDB;
using wpcommon;
using SecurityManager = workplace.AccessControlModule.SecurityManager;
using Manager = workplace.server.usermodule.Manager;
using DataAccess = RepositoryDB.DataAccess;

namespace Nornenia.WCF
{
    partial class NorneniaWCF
    {
        /// <summary>
        /// Case-insensitive duplicate check over a set of names; the name argument only prefixes
        /// the message. For example, name "Column" with ["Id", "NAME", "name"] throws "Column name
        /// occurs twice: NAME, name", while an empty sequence returns without throwing.
        /// </summary>
        private void Aux_NameOccurTwice(string name, IEnumerable<string> eNames)
        {
            // Groups by OrdinalIgnoreCase and keeps only groups with more than one member. A null
            // sequence makes GroupBy throw ArgumentNullException before any grouping.
            var grp = eNames.GroupBy(x => x, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).ToArray();
            if (grp.Length > 0)
            {
                // Only the first duplicated group is reported. GroupBy yields groups in the order
                // their keys first appear, so this is the earliest name that repeats.
                var g = grp[0];
                throw new Exception(name + " name occurs twice: " + string.Join(", ", g));
            }
        }

        #region Repository

        /// <summary>
        /// Runs in two guarded phases, each with its own log text. The first phase loads the
        /// repository, checks tenant-admin or root rights, requires a Table object type and deletes
        /// the repository record. The second phase runs only when dropTableOrView is set and may
        /// drop the underlying database object.
        /// </summary>
        public void AdminDeleteLookup(int repositoryId, bool dropTableOrView)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminDeleteLookup(repositoryId: {repositoryId}, dropTableOrView: {dropTableOrView})"))
            {
                // Declared outside both try blocks so the second phase can read owner and
                // tableName. If the first phase throws, the exception is rethrown, so the second
                // phase never runs with a null repository.
                Repository repository = null;
                try
                {
                    var user = CurrentNorneniaUser;
                    LogUserInfo(user, $"Deleting repository with id {repositoryId}");

                    // 0) Get Repository information and check access rights
                    repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, true);
                    // The access check comes before the type check and the deletion, so an
                    // unauthorized caller changes nothing.
                    EnsureUserIsTenantAdminOrRoot(user, repository.tenantId, $"Access for deletion of repository with tenant id {repository.tenantId} and with repository id {repositoryId} denied");
                    // Any type other than RepositoryObjectType.Table throws ArgumentException
                    // here, before AdminDeleteRepository is reached.
                    Check_IsTableRepository_OtherwiseThrow(repositoryId, repository.repositoryObjectType);
                    AdminDeleteRepository(repositoryId);
                }
                catch (Exception ex)
                {
                    LOG.Error($"AdminDeleteLookup(repositoryId: {repositoryId}, dropTableOrView: {dropTableOrView})", ex);
                    throw;
                }

                try
                {
                    if (dropTableOrView)
                    {
                        // This query runs after AdminDeleteRepository. The table or view is
                        // dropped only when no repository is found on the same owner and table
                        // name, so an object still used by another repository is kept.
                        var repositoriesForTable = LookupsDbAccessFacade.Value.GetRepositoriesForTable(repository.owner, repository.tableName);
                        if (!repositoriesForTable.Any())
                        {
                            DeleteTableOrView_AndCommit(repository);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error($"DeleteTable(repositoryId: {repositoryId}, dropTableOrView: {dropTableOrView})", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reloads the object's structure from the database and chooses a drop statement by
        /// provider (MSSQL or Oracle) and by kind (view or table). It then runs that statement as a
        /// non-query on a new connection. If neither provider flag is set, or the object is neither
        /// a view nor a table, sql stays empty and nothing is executed.
        /// </summary>
        private void DeleteTableOrView_AndCommit(Repository currentRepository)
        {
            // Overwrites RepTableStructure on the passed repository, so the caller's object holds
            // the freshly read structure afterwards.
            currentRepository.RepTableStructure = DataAccess.GetTableStructure(null, null, currentRepository.owner, currentRepository.tableName);
            // An empty string means no statement was chosen, and the IsNullOrEmpty test below
            // relies on that.
            var sql = string.Empty;

            if (ConfigurationFileManager.IsMSSQL)
            {
                if (currentRepository.RepTableStructure.IsView)
                {
                    sql = currentRepository.RepTableStructure.GetSqlDropViewDDLCommand();
                }
                else if (currentRepository.RepTableStructure.IsTable)
                {
                    sql = currentRepository.RepTableStructure.GetSqlDropTableDDLCommand();
                }
            }
            else if (ConfigurationFileManager.IsOracle)
            {
                if (currentRepository.RepTableStructure.IsView)
                {
                    sql = currentRepository.RepTableStructure.GetOraDropViewDDLCommand();
                }
                else if (currentRepository.RepTableStructure.IsTable)
                {
                    sql = currentRepository.RepTableStructure.GetOraDropTableDDLCommand(true);
                }
            }

            if (!string.IsNullOrEmpty(sql))
            {
                // The DDL text is treated as a composite format string with the owner as argument
                // {0}. Any literal braces in it would have to be escaped.
                sql = string.Format(sql, currentRepository.owner);

                // Connection and command are disposed as soon as the statement has run. The row
                // count in result is not used further.
                using (var norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
                {
                    using (var command = norneniaDb.CreateCommand(null, sql))
                    {
                        var result = command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Checks if object is <see cref="RepositoryObjectType.Table"/>, otherwise throws an <see cref="ArgumentException"/>.
        /// </summary>
        private void Check_IsTableRepository_OtherwiseThrow(int repositoryId, RepositoryObjectType repositoryObjectType)
        {
            // Fixes the expected type to Table for callers that only delete table repositories.
            Check_IsTableRepository_OtherwiseThrow(repositoryId, repositoryObjectType, expected: RepositoryObjectType.Table);
        }

        /// <summary>
        /// Throws an <see cref="InvalidOperationException"/> if the repository is a view.
        /// </summary>
        private void Check_IsView_OtherwiseThrow(Repository repository, string operation)
        {
            // The operation text is placed into the message, so passing "modify" gives "You are
            // not allowed to modify the view, ...".
            if (repository.IsView)
            {
                throw new InvalidOperationException($"You are not allowed to {operation} the view, configuration of repository {repository.repositoryName} (id: {repository.repositoryID})");
            }
        }

        /// <summary>
        /// Checks if two types are equal, otherwise throws an <see cref="ArgumentException"/>.
        /// </summary>
        private void Check_IsTableRepository_OtherwiseThrow(int repositoryId, RepositoryObjectType actual, RepositoryObjectType expected)
        {
            // Plain enum comparison: any mismatch throws ArgumentException named after the
            // repositoryId parameter.
            if (actual != expected)
            {
                throw new ArgumentException($"Repository with {repositoryId} is of type {expected} and cannot be deleted with that method, use {actual} there for deletion!", "repositoryId");
            }
        }
        #endregion

        #region Hierarchy
        /// <summary>
        /// Root-only operation that refreshes the cached structure and tenant data for one
        /// hierarchy through UpdateHierarchyAndExtendedHierarchyTenants.
        /// </summary>
        public void AdminReloadHierarchy(int hierarchyId)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminReloadHierarchy(hierarchyId: {hierarchyId})"))
            {
                try
                {
                    var user = CurrentNorneniaUser;

                    CheckUserIsRoot(user, "Only root is allowed to reload hierarchy structures");
                    UpdateHierarchyAndExtendedHierarchyTenants(hierarchyId);
                }
                catch (Exception ex)
                {
                    LOG.Error($"AdminReloadHierarchy(hierarchyId: {hierarchyId})", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Checks the caller's rights for the target tenant, then requires the document repository
        /// to belong to that same tenant. It resolves the archive, inserts the hierarchy, adds its
        /// first level pointing at the document repository and refreshes hierarchy data. It returns
        /// the new hierarchy id.
        /// </summary>
        public int AdminCreateHierarchy(HierarchyInfo hierarchyInfo)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminCreateHierarchy(hierarchyInfo.hierarchyName: {hierarchyInfo.hierarchyName}, hierarchyInfo.hierarchyType: {hierarchyInfo.hierarchyType}, hierarchyInfo.tenantId: {hierarchyInfo.tenantId})"))
            {
                try
                {
                    var user = CurrentNorneniaUser;
                    EnsureUserIsTenantAdminOrRoot(user, hierarchyInfo.tenantId, "You are not allowed to create a hierarchy for this tenant");

                    var documentRepository = AdminGetAURepository(hierarchyInfo.DocumentRepositoryId);
                    // Tenant mismatch example: repository tenant 3 with hierarchyInfo.tenantId 5
                    // throws ArgumentException, and nothing is written.
                    if (documentRepository.TenantId != hierarchyInfo.tenantId)
                    {
                        throw new ArgumentException($"DocumentRepository {documentRepository.RepositoryId} has tenantId {documentRepository.TenantId} but specified was {hierarchyInfo.tenantId}");
                    }
                    var archive = NorneniaArchiveHelper.ConnectForUser(user);
                    var archiveInfo = Aux_GetArchive(archive, documentRepository); // needed so that right archive is always used

                    int hierarchyId = 0;
                    using (var norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        using (var transaction = norneniaDb.BeginTransaction())
                        {
                            // The hierarchy row is inserted on this connection and transaction,
                            // and the new id is returned for the level created below.
                            hierarchyId = HierarchyModule.HierarchyModule.GetServices().CreateHierarchy(hierarchyInfo, norneniaDb, transaction);
                            // Committed before CreateLevel, which takes no connection or
                            // transaction argument and so runs apart from this transaction.
                            transaction.Commit();

                            // HierarchyInfo alone is not enough, 1 level repository reference necessary.
                            int hierLevelId = HierarchyModule.HierarchyModule.GetServices().CreateLevel(hierarchyId, 0, hierarchyInfo.DocumentRepositoryId, 0);
                        }
                    }

                    // Runs after the using blocks close, so the refresh sees the committed
                    // hierarchy and its level.
                    UpdateHierarchyAndExtendedHierarchyTenants(hierarchyId);
                    return hierarchyId;
                }
                catch (Exception ex)
                {
                    LOG.Error($"AdminCreateHierarchy(hierarchyInfo: {hierarchyInfo})", ex);
                    throw;
                }
            }
        }

        public void AdminModifyHierarchy(int hierarchyId, string hierarchyName, string description, string componentId, int tenantId, bool fulltext, ComponentStatus status)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminModifyHierarchy(hierarchyId: {hierarchyId}, hierarchyName: {hierarchyName}, tenantId: {tenantId})"))
            {
                try
                {
                    var user = CurrentNorneniaUser;
                    // isAdmin records the outcome of the tenant-admin-or-root check and decides
                    // whether the stored tenant must also match below.
                    bool isAdmin = EnsureUserIsTenantAdminOrRoot(user, tenantId, "You are not allowed to modify the hierarchy");

                    var oldHier = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(hierarchyId);
                    // When isAdmin is false, a hierarchy stored under a different tenant than the
                    // tenantId argument is rejected with NotAuthorizedException.
                    if (!isAdmin && oldHier.tenantId != tenantId)
                    {
                        throw new NotAuthorizedException("You are not allowed to modify the hierarchy");
                    }
                    // hierarchyChange and departmentChange are always passed true and
                    // globalSearchAllowed always false. Only name, component, description, tenant,
                    // fulltext flag and status come from the caller.
                    HierarchyModule.HierarchyModule.GetServices().UpdateHierarchy(hierarchyId, hierarchyName, componentId, description, hierarchyChange: true, departmentChange: true, tenantId: tenantId, globalSearchAllowed: false, indexForFulltext: fulltext, status: status);
                    UpdateHierarchyAndExtendedHierarchyTenants(hierarchyId);
                }
                catch (Exception ex)
                {
                    LOG.Error($"AdminModifyHierarchy(hierarchyId: {hierarchyId})", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Picks the authorization rule from the stored tenant. If that tenant is known, a tenant
        /// admin or root may delete. If the lookup fails or finds nothing, only root may delete.
        /// </summary>
        public void AdminDeleteHierarchy(int hierarchyId)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminDeleteHierarchy(hierarchyId: {hierarchyId})"))
            {
                int? tenantId = null;
                try
                {
                    // Errors from this lookup are swallowed by the empty catch, and a null
                    // hierarchy also leaves tenantId null, which selects the root-only path.
                    tenantId = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(hierarchyId)?.tenantId;
                }
                catch
                {
                    // ignore
                }

                try
                {
                    var user = CurrentNorneniaUser;

                    if (tenantId != null)
                    {
                        EnsureUserIsTenantAdminOrRoot(user, tenantId.Value, $"NO authorization to delete hierarchy {hierarchyId}");
                    }
                    else
                    {
                        CheckUserIsRoot(user, $"NO authorization to delete hierarchy {hierarchyId}");
                    }

                    HierarchyModule.HierarchyModule.GetServices().DeleteHierarchy(hierarchyId);
                    // The refresh runs with the same id after deletion so cached hierarchy and
                    // tenant data drop the removed hierarchy.
                    UpdateHierarchyAndExtendedHierarchyTenants(hierarchyId);
                }
                catch (Exception ex)
                {
                    LOG.Error($"AdminDeleteHierarchy(hierarchyId: {hierarchyId})", ex);
                    throw;
                }
            }
        }

        public HierarchyInfo AdminGetHierarchy(int hierarchyId)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminGetHierarchy(hierarchyId: {hierarchyId})"))
            {
                var user = CurrentNorneniaUser;
                // Root only, and there is no try/catch here, so failures reach the caller without
                // being logged by this method.
                EnsureUserIsRoot(user, "You are not authorised to get hierarchies");
                return HierarchyModule.HierarchyModule.GetServices().GetHierarchy(hierarchyId);
            }
        }

        /// <summary>
        /// This does not work anymore because 1) HierarchiesInfo of Objects of type Hierarchy and 2) Only for Root => use <see cref="AdminGetAllHierarchies(int?, int?)"/>
        /// </summary>
        [Obsolete("Replaced by AdminGetAllHierarchies(tenantId?, repositoryId?)", error: true)]
        public List<HierarchyInfo> AdminGetHierarchies(int tenantId)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminGetHierarchies(tenantId: {tenantId})"))
            {
                var user = CurrentNorneniaUser;
                EnsureUserIsRoot(user, "You are not authorised to get hierarchies");
                // Filters the complete hierarchy list in memory by tenant only, with no
                // IsHierarchy test.
                return HierarchyModule.HierarchyModule.GetServices().GetHierarchies().Where(h => h.tenantId == tenantId).ToList();
            }
        }

        /// <summary>
        /// With a tenantId, a tenant admin of that tenant or root may call. Without one, only root
        /// may call and all tenants are returned. Example: tenantId 4 and repositoryId null returns
        /// every entry with IsHierarchy true and tenantId 4.
        /// </summary>
        public List<HierarchyInfo> AdminGetAllHierarchies(int? tenantId = null, int? repositoryId = null)
        {
            // The log label includes tenantId but not repositoryId.
            using (new NorneniaStopWatch(SW_LOG, $"{nameof(AdminGetAllHierarchies)}(tenantId: {tenantId})"))
            {
                var user = CurrentNorneniaUser;
                if (tenantId != null)
                {
                    EnsureUserIsTenantAdminOrRoot(user, tenantId.Value, "You are not authorised to get hierarchies");
                }
                else
                {
                    EnsureUserIsRoot(user, "You are not authorised to get hierarchies");
                }

                LogUserInfo(user, "is getting all hierarchies.");

                // Both filters run in memory over everything GetHierarchies returns. Entries whose
                // IsHierarchy is false are always excluded.
                var hierarchies = HierarchyModule.HierarchyModule.GetServices().GetHierarchies()
                    .Where(h => h.IsHierarchy && (tenantId == null || h.tenantId == tenantId))
                    .Where(h => repositoryId == null || h.DocumentRepositoryId == repositoryId);
                return hierarchies.ToList();
            }
        }

        #endregion

        #region Acl

        public int AdminCreateACL(string aclName, string aclDescription, AclObjectType aclType, string componentId, int tenantId, List<AssignedRights> rights)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminGetACL(aclName: {aclName}, aclType: {aclType}, tenantId: {tenantId})"))
            {
                var user = CurrentNorneniaUser;

                try
                {
                    var currentUser = CurrentNorneniaUser;
                    EnsureUserIsTenantAdminOrRoot(currentUser, tenantId, "You are not allowed to create an acl for this tenant");

                    // rights is passed by ref, so the helper can add to or replace the list before
                    // it is stored. The caller's list may come back changed.
                    SecurityManager.AppendHiddenDocumentRights(ref rights);
                    // The user read at the start of the method is passed to GenerateACL, and the
                    // new ACL's id is returned. A null connection and transaction are passed, so
                    // no transaction from this method is involved.
                    return AccessControlModule.GetServices().GenerateACL(user, aclType, rights, aclName, aclDescription: null, connection: null, transaction: null, tenantId: tenantId);
                }
                catch (Exception ex)
                {
                    LOG.Error($"AdminCreateACL (aclName: {aclName})", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Rewrites an ACL's metadata and its rights in one transaction. If either step throws, the
        /// transaction is left uncommitted and the error is logged and rethrown.
        /// </summary>
        public void AdminModifyACL(int aclId, string aclName, string aclDescription, string componentId, int tenantId, List<AssignedRights> rights)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminGetACL(aclId: {aclId}, aclName: {aclName}, tenantId: {tenantId})"))
            {
                try
                {
                    var currentUser = CurrentNorneniaUser;
                    var svc = AccessControlModule.GetServices();
                    bool isAdmin = EnsureUserIsTenantAdminOrRoot(currentUser, tenantId, "You are not allowed to modify acls of this tenant");

                    SecurityManager.AppendHiddenDocumentRights(ref rights);

                    using (var norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        using (var transaction = norneniaDb.BeginTransaction())
                        {
                            // Only when isAdmin is false does the method require the ACL to exist
                            // and to belong to the given tenant. When isAdmin is true, these
                            // checks are skipped.
                            if (!isAdmin)
                            {
                                var acl = svc.GetAcl(aclId);
                                if (acl == null)
                                {
                                    throw new KeyNotFoundException($"There is no AccessControlList with Id {aclId} in the database");

                                }
                                else if (acl.tenantId != tenantId)
                                {
                                    throw new NotAuthorizedException($"You are not allowed to modify the Acl");
                                }
                            }

                            var user = CurrentNorneniaUser;
                            // user.Id.Value throws InvalidOperationException if the current user
                            // has no id.
                            svc.ModifyAcl(aclId, aclName, aclDescription, componentId, user.Id.Value, tenantId, norneniaDb, transaction);
                            svc.ChangeACLRights(user, aclId, rights, norneniaDb, transaction);
                            // Commit comes only after both ModifyAcl and ChangeACLRights succeed,
                            // so metadata and rights change together or not at all.
                            transaction.Commit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error($"AdminModifyACL (aclId: {aclId})", ex);
                    throw;
                }
            }
        }

        public void AdminDeleteACL(int aclId)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminGetACL(aclId: {aclId})"))
            {
                try
                {
                    var currentUser = CurrentNorneniaUser;
                    // The rights check uses the caller's own tenant, because the request carries
                    // only the ACL id.
                    bool isAdmin = EnsureUserIsTenantAdminOrRoot(currentUser, currentUser.TenantId, "You are not allowed to delete acls");

                    var svc = AccessControlModule.GetServices();

                    // A non-admin may delete only ACLs of their own tenant. If GetAcl returns
                    // null, the tenant comparison is skipped and the call goes on to DeleteAcl.
                    if (!isAdmin)
                    {
                        var acl = svc.GetAcl(aclId);
                        if (acl != null)
                        {
                            if (acl.tenantId != currentUser.TenantId)
                            {
                                throw new NotAuthorizedException("NOT Authorized to delete this ACL");
                            }
                        }
                    }

                    // currentUser.Id.Value throws if the caller has no id. The boolean result is
                    // kept but not acted on.
                    bool deleted = svc.DeleteAcl(aclId, (currentUser.Id.Value));
                }
                catch (Exception ex)
                {
                    LOG.Error($"AdminDeleteACL (aclId: {aclId})", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns one ACL after a tenant check based on the caller's tenant. For a non-admin, an
        /// ACL with TenantId 0 or with the caller's tenant is returned. Example: caller tenant 2
        /// and ACL tenant 5 throws NotAuthorizedException, while ACL tenant 0 passes.
        /// </summary>
        public AccessControlList AdminGetACL(int aclId)
        {
            try
            {
                using (new NorneniaStopWatch(SW_LOG, $"AdminGetACL(aclId: {aclId})"))
                {
                    var currentUser = CurrentNorneniaUser;
                    bool isAdmin = EnsureUserIsTenantAdminOrRoot(currentUser, currentUser.TenantId, "You are not allowed to read acls");
                    // The ACL is loaded before the tenant comparison, and the comparison reads
                    // acl.TenantId directly.
                    var acl = AccessControlModule.GetServices().GetACL(aclId);
                    if (!isAdmin)
                    {
                        if (acl.TenantId != 0)
                        {
                            if (acl.TenantId != currentUser.TenantId)
                            {
                                throw new NotAuthorizedException($"ACL is by the tenant of the requesting user indeed not associated, but acl object is in the organisation of a tenant with id {acl.TenantId}.");
                            }
                        }
                    }
                    return acl;
                }
            }
            catch (Exception ex)
            {
                LOG.Error($"AdminGetACL (aclId: {aclId})", ex);
                throw;
            }
        }

        public List<AccessControlList> AdminGetACLs(int tenantId, AclObjectType aclType)
        {
            using (new NorneniaStopWatch(SW_LOG, $"AdminGetACLs(tenantId: {tenantId}, aclType: {aclType})"))
            {
                var user = CurrentNorneniaUser;

                // Tenant admin of the requested tenant or root may list that tenant's ACLs of the
                // given type.
                EnsureUserIsTenantAdminOrRoot(user, tenantId, $"You are not allowed ot list acls of tenant {tenantId}");
                return AccessControlModule.GetServices().GetACLs(tenantId, aclType);
            }
        }
        #endregion
        #region Usermodule

        public List<Tenant> AdminGetTenants()
        {
            using (new NorneniaStopWatch(SW_LOG))
            {
                var user = CurrentNorneniaUser;
                // The root check uses the CheckUserIsRoot variant. Its boolean result is stored in
                // isRoot.
                bool isRoot = CheckUserIsRoot(user, "Only root is allowed for list tenants on this interface");

                // Null arguments are passed to GetAllTenants, so no connection or transaction from
                // this method is used.
                return UserModule.GetServices().GetAllTenants(null, null);
            }
        }

        /// <summary>
        /// Impersonation is allowed for this operation. It imports a directory user by GUID if no
        /// local record exists, otherwise it updates the existing record. It returns the local id
        /// in both cases.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int AdSyncImportOrUpdateUser(Guid userGuid)
        {
            try
            {
                var user = CurrentNorneniaUser;

                LogUserInfo(user, "is invoking AdSyncImportOrUpdateUser.");

                // The sync object is created for the caller's tenant and disposed when the using
                // block ends.
                using (var adsync = UserModule.instance().manager().CreateAdSync(user.TenantId))
                {
                    // The lookup ignores tenant, so a user already stored under any tenant is
                    // updated rather than imported a second time.
                    var cachedPrincipal = adsync.FindUserInDBIgnoreTenant(null, userGuid);

                    if (null == cachedPrincipal)
                        return adsync.ImportUser(userGuid, AdSynchronizeSetting.ASS_Nothing);

                    adsync.UpdateUser(cachedPrincipal, AdSynchronizeSetting.ASS_Nothing);
                    // Cached user info, keyed by id and downlevel logon name, is cleared after the
                    // update so that later reads load the updated record.
                    Manager.CacheClearUserInfo(cachedPrincipal.NorneniaId, cachedPrincipal.DownlevelLogonName);
                    return cachedPrincipal.NorneniaId;
                }
            }
            catch (Exception e)
            {
                LOG.Exception(e);
                // Unlike the other operations, the error is logged with LOG.Exception and replaced
                // by the fault that CreateFault builds, not rethrown as it is.
                throw CreateFault(e, "Could not import or update ad sync user");
            }
        }

        #endregion
    }
}
