/*
 * Answers repository and field queries for a session's user. Most methods turn the session into a
 * cloned user-details object, get the hierarchies that user can see from AccessMgr, and find the
 * requested id by comparing it to each hierarchy's componentID without regard to case. Repository
 * rows are then read through a new AdminDbAccess. Several public members only forward to private
 * Internal methods. The two field-listing paths check File fields against their archive units
 * before passing the list to HierarchyFieldAccess, and the GSR listing works either from one
 * session or, when no session is given, across every tenant the security provider returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Xml.XPath;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Archive.Config.Client;
using Nornenia.Common.Admin;
using Nornenia.DB;
using Nornenia.Notification;
using Nornenia.Unify.Common;
using WPCommon;
using HierarchyCommon;
using HierarchyModule;
using inPoint;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.Conversion.Service.Contract;
using ServiceModel = System.ServiceModel;
using RetrievalProfile = Nornenia.API.RetrievalProfile;
using Settings = HierarchyModule.Settings;


namespace Nornenia.WCF
{
	public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
	{

		/// <summary>
		/// Builds one GsrRepository from the session tenant, the visible hierarchies and the
		/// component repositories. GetHierarchyRepositories resolves the session and hierarchies a
		/// second time, and it returns null for an unknown gsrRepositoryId; that null is passed on
		/// to ToGsrRepository unchanged.
		/// </summary>
		public GsrRepository GetGsrRepository(string gsrRepositoryId, string sessionId)
		{
			var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
			var accessMgr = new AccessMgr(userInfo);
			List<HierarchyInfo> hiers;
			accessMgr.GetHierarchies(out hiers);

			var componentRepositories = GetHierarchyRepositories(gsrRepositoryId, sessionId);

			return GsrRepository.ToGsrRepository(userInfo.TenantId, gsrRepositoryId, hiers, componentRepositories);
		}

		/// <summary>
		/// Each call builds a new AdminDbAccess; nothing is cached, so a method that calls this
		/// twice works with two separate instances.
		/// </summary>
		private IAdminDbAccess GetDbAccess() => new AdminDbAccess();

		public List<HierarchyInfo> GetHierarchies(string gsrRepositoryId, string sessionId)
		{
            var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
            var accessMgr = new AccessMgr(userInfo);
            List<HierarchyInfo> hiers;
            accessMgr.GetHierarchies(out hiers);

            // If two hierarchies share a componentID that differs only in case, FirstOrDefault
            // takes the first one in the order AccessMgr returned.
            var gsr = hiers.FirstOrDefault(h => string.Equals(h.componentID, gsrRepositoryId, StringComparison.CurrentCultureIgnoreCase));
			// An unknown id gives null, not an empty list. Otherwise the result keeps only
			// document-desk hierarchies whose gsrId equals the matched entry's numeric id; for
			// example, a match with id 7 yields the RES_DOCDESK hierarchies with gsrId 7.
			return gsr == null ? null : hiers.Where(h => h.type == (int)ResType.RES_DOCDESK && h.gsrId == gsr.id).ToList();
		}

		public List<FolderRepository> GetFolderRepositories(string gsrRepositoryId, string sessionId)
		{
			var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
            var accessMgr = new AccessMgr(userInfo);
            List<HierarchyInfo> hiers;
            accessMgr.GetHierarchies(out hiers);

            var gsr = hiers.FirstOrDefault(h => string.Equals(h.componentID, gsrRepositoryId, StringComparison.CurrentCultureIgnoreCase));
            if (gsr == null)
            {
                // Unlike GetHierarchies, an unknown repository id raises NOT_FOUND here instead of
                // returning null.
                throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, $"Repository with id : {gsrRepositoryId} not found.");
            }
            // The query uses the matched hierarchy's numeric id, not the string id passed in, and
            // asks only for Folder-type repositories.
            var repositories = GetDbAccess().GetRepositories(userInfo.TenantId, gsr.id, (int) RepositoryType.Folder);
            return repositories.Select(f => new FolderRepository(f)).ToList();
		}

        public RepositoryDTO GetHierarchyRepository(string hierarchyRepositoryId, string sessionId)
        {
            var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
            var accessMgr = new AccessMgr(userInfo);
            List<HierarchyInfo> hiers;
            accessMgr.GetHierarchies(out hiers);

            var hierarchy = hiers.FirstOrDefault(h => string.Equals(h.componentID, hierarchyRepositoryId, StringComparison.CurrentCultureIgnoreCase));
            if (hierarchy == null)
            {
                throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, $"Hierarchy repository with id : {hierarchyRepositoryId} not found.");
            }

            // A hierarchy the user cannot see raises NOT_FOUND, but a missing Document repository
            // row for a visible hierarchy yields null through the null-conditional call.
            return GetDbAccess().GetRepository(hierarchy.id, (int)RepositoryType.Document, userInfo.TenantId)?.AsRepositoryDTO();
        }

		public List<LookupRepository> GetLookupList(string hierarchyRepositoryId,string sessionId)
		{
			var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
            var accessMgr = new AccessMgr(userInfo);
            List<HierarchyInfo> hiers;
            accessMgr.GetHierarchies(out hiers);

            var hierarchy = hiers.FirstOrDefault(h => string.Equals(h.componentID, hierarchyRepositoryId, StringComparison.CurrentCultureIgnoreCase));
            if (hierarchy == null)
            {
                throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, $"Hierarchy repository with id : {hierarchyRepositoryId} not found.");
            }

            // Candidate lookup repositories come from the parent GSR (hierarchy.gsrId), while the
            // document repository comes from the hierarchy itself;
            // ServiceFunctions.GetLookupRepositories chooses among them.
            var componentRepositories = GetDbAccess().GetRepositories(userInfo.TenantId, hierarchy.gsrId, (int)RepositoryType.Lookup);
            var currentAsignerComponentRepository = GetDbAccess().GetRepository(hierarchy.id, (int)RepositoryType.Document, userInfo.TenantId);

            var tableNames = ServiceFunctions.GetLookupRepositories(currentAsignerComponentRepository, componentRepositories);
            return tableNames.Select(c=>new LookupRepository(c)).ToList();
		}

		public List<ColumnInfo> GetLookupRepositoryFields(string gsrRepositoryId,string sessionId, string repositoryId)
		{
			var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
			// This skips the AccessMgr hierarchy lookup used by the methods around it and queries
			// only by the given ids and the session tenant.
			return GetDbAccess().GetColumnInfo(gsrRepositoryId, repositoryId, userInfo.TenantId).Cast<ColumnInfo>().ToList();
		}

		public List<fieldSchema> GetLookupRepositoryRelations(string sourceRepositoryId, string targetRepositoryId, string sessionId)
		{
			var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
			var accessMgr = new AccessMgr(userInfo);
            List<HierarchyInfo> hiers;
            accessMgr.GetHierarchies(out hiers);
			var gsr = hiers.FirstOrDefault(h => string.Equals(h.componentID, sourceRepositoryId, StringComparison.CurrentCultureIgnoreCase));
			if (gsr == null)
			{
				throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, $"Repository with id : {sourceRepositoryId} not found.");
			}

			// Only the source id is resolved against the visible hierarchies; the target id goes
			// to the query as given. The cast fails with InvalidCastException if the access object
			// does not implement IDbAccessExt.
			var fields = ((IDbAccessExt)GetDbAccess()).GetRepositoryRelationships(userInfo.TenantId, userInfo.UserId, gsr.id, sourceRepositoryId, targetRepositoryId);
			return fields.Cast<fieldSchema>().ToList();
		}

		public List<GsrRepository> GetGsrRepositories(int tenantID, string sessionId) =>
			GetGsrRepositoriesInternal(tenantID, sessionId);

		/// <summary>
		/// Reads through the shared Context.Repository with no session involved.
		/// </summary>
		public List<EntityType> GetEntityTypes(string hierarchyId) => Context.Repository.GetEntityTypes(hierarchyId);

		public void SetEntityType(string eid, EntityType entityType)
		{
			var item = new ItemUri(eid);
			// ItemUri splits the eid into the archive, unit and item ids that SetEntityType takes.
			Context.Repository.SetEntityType(item.ArchiveId, item.UnitId, item.Id, entityType);
		}

		public List<EntityType> GetRepositoryEntities(string repositoryId) =>
			RepositoryProvider.GetRepositoryEntities(repositoryId);

		public List<Nornenia.Common.Admin.RepositoryDTO> GetHierarchyRepositories(string gsrRepositoryId, string sessionId) => 
            GetHierarchyRepositoriesInternal(gsrRepositoryId, sessionId);

		// Get repository fields.

		public List<AbstractRepositoryField> GetRepositoryFields(string sessionId, string repositoryId) =>
			GetRepositoryFieldsInternal(sessionId, repositoryId);

		/// <summary>
		/// Wraps the parent desk in a RetrievalProfile and forwards to the CreateItem overload that
		/// takes one.
		/// </summary>
		public int CreateItem(ComplexDocDesk parentItem, Nornenia.Archive.Item item, string sessionId,
			Dictionary<string, IDescValue> indexFields) =>
			CreateItem(item, new RetrievalProfile(parentItem), sessionId, indexFields);

		public List<AbstractRepositoryField> GetRepositoryFieldsByLookup(string folderRepositoryId, string lookupRepositoryId,
			string sessionId) => GetRepositoryFieldsByLookupInternal(folderRepositoryId, lookupRepositoryId, sessionId);

		/// <summary>
		/// No session or tenant is used here; the third argument is passed as 0.
		/// </summary>
		public List<ColumnInfo> GetRepositoryRelations(string parentRepositoryId, string childRepositoryId, string sessionId) =>
			GetDbAccess().GetRepositoryRelations(parentRepositoryId, childRepositoryId, 0);

        // internals
        private List<GsrRepository> GetGsrRepositoriesInternal(int tenantId, string sessionId)
        {
            var result = new List<GsrRepository>();

            // With a session, the result covers only the hierarchies visible to that user.
            if (!string.IsNullOrWhiteSpace(sessionId))
            {
                var userInfo = SessionHandler.GetUserDetailsClone(sessionId);

                var accessMgr = new AccessMgr(userInfo);
                List<HierarchyInfo> hiers;
                accessMgr.GetHierarchies(out hiers);

                // Rows are read for the session's tenant and then filtered to the requested
                // tenantId. If the two differ, for example session tenant 3 and tenantId 5, the
                // list is empty, but entries are still built from the hierarchies.
                var repositories = GetDbAccess().GetRepositories(userInfo.TenantId)
                     .Where(r => r.tenantId == tenantId)
                     .ToList();

                foreach (var info in hiers.Where(h => h.type == (int) ResType.RES_DOCDESK))
                {
                    // Each entry is stamped with the requested tenantId, not with the session's
                    // tenant.
                    result.Add(GsrRepository.ToGsrRepository(tenantId, info, repositories, hiers));
                }
                return result;
            }

            // The no-session path must set up the security API manager before TenantManager is
            // used below.
            SecurityProviderFactory.Provider.SetupSecurityApiManager(new SimpleServicesContext());

            var response = SecurityProviderFactory.Provider.TenantManager.GetTenants(new InfoValueAction() { Info = (int)TenantInfo.All, Value = null });
            // Of the failed responses, only UNAUTHORIZED is rethrown here; any other failure code
            // continues to the tenant loop.
            if (!response.IsSuccessStatusCode)
            {
                var failedResponse = response as IFailedResponse;

                if (failedResponse?.ErrorCode == POptiAppsErrorCodes.UNAUTHORIZED.GetHashCode())
                {
                    throw new POptiAppsException((POptiAppsErrorCodes)failedResponse.ErrorCode, failedResponse.Text);
                }
            }
            // For each tenant, repositories are read for that tenant, and hierarchies come from
            // that tenant's admin user rather than from a caller.
            foreach (var tenant in response.Data as List<Tenant>)
            {
                var repositories = GetDbAccess().GetRepositories(tenant.ID)
                    .Where(r => r.tenantId == tenant.ID)
                    .ToList();

                // The command service is built from the tenant's customer id and tenant id, and it
                // supplies the admin user whose access decides which hierarchies are listed.
                var service = CommandService.GetComandService(tenant.CustomerId, tenant.ID, new SimpleServicesContext(), new ThreadData());

                var userInfo = service.GetAdminUserInfo();

                var accessMgr = new AccessMgr(userInfo);
                accessMgr.GetHierarchies(out var hiers);

                foreach (var info in hiers.Where(h => h.type == (int)ResType.RES_DOCDESK))
                {
                    result.Add(GsrRepository.ToGsrRepository(tenant.ID, info, repositories, hiers));
                }
            }
            return result;

        }

        private List<Nornenia.Common.Admin.RepositoryDTO> GetHierarchyRepositoriesInternal(string gsrRepositoryId, string sessionId)
        {
            var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
            var accessMgr = new AccessMgr(userInfo);
            accessMgr.GetHierarchies(out var hiers);

            var gsr = hiers.FirstOrDefault(h => string.Equals(h.componentID, gsrRepositoryId, StringComparison.CurrentCultureIgnoreCase));

            // Returns null, not an empty list, when gsrRepositoryId matches no visible hierarchy.
            return gsr == null ? null : GetDbAccess().GetHierarchyRepositories(gsr.id, gsrRepositoryId);
        }

        private List<AbstractRepositoryField> GetRepositoryFieldsInternal(string sessionId, string repositoryId)
        {
            var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
            var userId = userInfo.UserId;
            var fields = GetDbAccess().GetRepositoryFields(userInfo.TenantId, repositoryId).ToList();
           
            Nornenia.Archive.ArchiveMgr archiveMgr = null;
            archiveMgr = new Nornenia.Archive.ArchiveMgr(userInfo);
            foreach (var f in fields)
            {
                // Only File fields are checked; other field types pass through untouched.
                if (f.Type == FieldTypes.File)
                {
                    // Any other field with the same ColumnName, of any type, counts as a
                    // duplicate. The reference check excludes the field itself, so two fields
                    // named Doc, one of them a File, make this throw.
                    if (fields.Any(field => field.ColumnName == f.ColumnName && field != f))
                    {
                        throw new POptiAppsException(POptiAppsErrorCodes.INVALID_ARGUMENT, "GSR Attachment field is defined more than once : " + f.ColumnName);
                    }

                    // A field whose Type is File is cast to FileField, and the cast throws if the
                    // object is of another class.
                    var archive = archiveMgr.GetArchive(((FileField)f).ArchiveID);
                    if (archive == null)
                    {
                        throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, "Archive not found for " + f.ColumnName);
                    } 

                    var unit = archive.FindUnit(((FileField)f).ArchiveUnitID);
                    if (unit == null)
                    {
                        throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, "Archive unit not found for " + f.ColumnName);
                    }

                    // The field's declared format must equal the file format of the archive unit
                    // it points at, or the call is rejected as an invalid argument.
                    if (((FileField)f).Format != unit.FileFormat)
                    {
                        throw new POptiAppsException(POptiAppsErrorCodes.INVALID_ARGUMENT, "GSR Attachment field format does not match unit file format for " + f.ColumnName);
                    }
                }

            }
            // Field checks run before the repository's existence is confirmed, so a bad File field
            // can raise its error even for a repository id that does not exist. The type argument
            // is passed as 0.
            var repoInfo = GetDbAccess().GetRepository(repositoryId, 0, userInfo.TenantId);
            if (repoInfo == null)
            {
                throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, $"Repository with id : {repositoryId} not found.");
            }

            var accessMgr = new AccessMgr(userInfo);
            List<HierarchyInfo> hiers;
            accessMgr.GetHierarchies(out hiers);

            // The repository's hierarchy must be among those visible to the user. A repository
            // that exists but is not visible gets the same NOT_FOUND message as a missing one.
            var category = hiers.FirstOrDefault(h => h.id == repoInfo.hierarchyID);
            if (category == null)
            {
                throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, $"Repository with id : {repositoryId} not found.");
            }

            // The list passed in is the one returned; any return value of GetRestrictedFields is
            // not used.
            HierarchyFieldAccess.GetRestrictedFields(userInfo, categoryID: category.id, userID: userId, fields: fields);
            return fields;
        }

        /// <summary>
        /// Follows the same validation and visibility steps as GetRepositoryFieldsInternal, but the
        /// fields come from the lookup query and the repository and category checks use
        /// folderRepositoryId.
        /// </summary>
        private List<AbstractRepositoryField> GetRepositoryFieldsByLookupInternal(string folderRepositoryId, string lookupRepositoryId, string sessionId)
        {
            var userInfo = SessionHandler.GetUserDetailsClone(sessionId);
            var fields = GetDbAccess().GetRepositoryFieldsByLookup(userInfo.TenantId, folderRepositoryId, lookupRepositoryId).ToList();

            Nornenia.Archive.ArchiveMgr archiveMgr = null;
            archiveMgr = new Nornenia.Archive.ArchiveMgr(userInfo);
            foreach (var f in fields)
            {
                if (f.Type == FieldTypes.File)
                {
                    // The duplicate check spans all fields in the lookup result, not only File
                    // fields.
                    if (fields.Any(field => field.ColumnName == f.ColumnName && field != f))
                    {
                        throw new POptiAppsException(POptiAppsErrorCodes.INVALID_ARGUMENT, "GSR Attachment field is defined more than once : " + f.ColumnName);
                    }

                    var archive = archiveMgr.GetArchive(((FileField)f).ArchiveID);
                    if (archive == null)
                    {
                        throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, "Archive not found for " + f.ColumnName);
                    }

                    var unit = archive.FindUnit(((FileField)f).ArchiveUnitID);
                    if (unit == null)
                    {
                        throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, "Archive unit not found for " + f.ColumnName);
                    }

                    if (((FileField)f).Format != unit.FileFormat)
                    {
                        throw new POptiAppsException(POptiAppsErrorCodes.INVALID_ARGUMENT, "GSR Attachment field format does not match unit file format for " + f.ColumnName);
                    }
                }

            }
            // As in the other field path, the File field checks above run before this existence
            // check.
            var repoInfo = GetDbAccess().GetRepository(folderRepositoryId, 0, userInfo.TenantId);
            if (repoInfo == null)
            {
                throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, $"Repository with id : {folderRepositoryId} not found.");
            }

            var accessMgr = new AccessMgr(userInfo);
            List<HierarchyInfo> hiers;
            accessMgr.GetHierarchies(out hiers);

            var category = hiers.FirstOrDefault(h => h.id == repoInfo.hierarchyID);
            if (category == null)
            {
                throw new POptiAppsException(POptiAppsErrorCodes.NOT_FOUND, $"Repository with id : {folderRepositoryId} not found.");
            }

            // As above, the caller receives the same list instance that was handed to
            // GetRestrictedFields.
            HierarchyFieldAccess.GetRestrictedFields(userInfo, categoryID: category.id, userID: userInfo.UserId, fields: fields);
            return fields;
        }
    }
}
