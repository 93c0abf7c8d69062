/*
 * Administrative service operations on repositories: reading, listing, modifying and deleting
 * them, and reporting which repositories use an archive unit or a table's security mode. Most
 * public methods time themselves with a NorneniaStopWatch, read CurrentNorneniaUser, run one or
 * more Ensure* role checks, and then query the HierarchyModule services and map the results to
 * DTOs. Modification writes the repository and its permission rule in one database transaction and
 * raises _RepositoryChanged afterwards. Deletion goes through RepositoryModule and notifies only
 * when the delete reports success. AdminListGSRs reuses the document, folder and hierarchy
 * listings to build a distinct list of owner names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using HierarchyCommon;

using Nornenia.API;
using Nornenia.API.Loader;
using Nornenia.Archive.Common;
using Nornenia.Archive.Config.Client;
using Nornenia.Common.Admin;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

using workplace.AccessControlCommon;
using workplace.server.repository;

namespace Nornenia.WCF
{
	public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
	{
		/// <summary>
		/// Only the name, description, component id, default ACL and status are overwritten. Owner,
		/// table names and the stored tenant stay as loaded, and the permission rule below is built
		/// from them. The tenantId argument is used only for the first role check.
		/// </summary>
		public void AdminModifyRepository(int repositoryId, string repositoryName, string repositoryDesc, string componentId, int tenantId, int defaultAclId, ComponentStatus status)
		{
			using (new NorneniaStopWatch(StopWatch, "AdminModifyRepository", repositoryId, repositoryName, tenantId))
			{
				try
				{
					var norneniaUser = CurrentNorneniaUser;
					bool success = EnsureUserIsTenantAdminOrRoot(norneniaUser, tenantId, "You don't have access to the repository Info for tenant: ");

					//Get Info about repository
					var repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, true);

					// A second check runs against the tenant stored on the loaded repository, not
					// the caller-supplied tenantId.
					success = EnsureUserIsTenantAdminOrRoot(norneniaUser, repository.tenantId, string.Format("Access denied while modifying repository {0}.", repositoryId));

					//Fill Missing fields
					repository.repositoryName = repositoryName;
					repository.description = repositoryDesc;

					repository.ComponentID = componentId;
					repository.defaultACLID = defaultAclId;
					repository.Status = status;

					//Save to the database
					using (var DBAccessLogger = wpcommon.ConfigurationFileManager.DefaultArchiveDbConnectionLogger)
					{
						// The repository update and the permission import share this transaction.
						// Commit is reached only when both calls and the script log succeed.
						using (var transaction = DBAccessLogger.BeginTransaction())
						{
							using (var scriptLogger = DBAccessLogger.Factory.BeginScript(ScriptType.RepositoryRegister))
							{
								try
								{
									// The update targets the Nornenia schema named in the
									// configuration and reuses the logger's connection and the
									// open transaction.
									var retRepositoryId = RepositoryModule.GetServices().UpdateRepository(
											DBAccessLogger,
											transaction,
											wpcommon.ConfigurationFileManager.NorneniaDbSchema,
											repository);

									//Import Permission Rules
									var rulePermission = new RulePermission
									{
										AclID = repository.defaultACLID,
										Owner = repository.owner,
										PermTableName = repository.permissionTableName,
										TableName = repository.tableName
									};

									// The rule is built after the fields were assigned, so it
									// carries the new defaultACLID together with the repository's
									// owner and tables.
									workplace.AccessControlModule.AccessControlModule.GetServices().ImportRulePermission(DBAccessLogger, transaction, rulePermission);

									//Log
									scriptLogger.CommitScript(string.Format("Register {0} - Success", repositoryId));

									transaction.Commit();
								}
								catch (Exception ex)
								{
									// The full exception text is recorded on the script before
									// rethrowing. Commit is skipped because the exception leaves
									// the block first.
									scriptLogger.SetAsFailed(ex.ToString());
									throw;
								}
							}
						}
					}
					//Trigger event
					_RepositoryChanged(repositoryId, repository.owner, false);
				}
				catch(Exception ex)
				{
					// Failures from the role checks, the lookup and the database block are logged
					// once here with the repository id. They are then rethrown with "throw;",
					// which keeps the stack trace.
					_log.Error(string.Format("Failed in AdminModifyRepository (repositoryId={0})", repositoryId), ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Requires the general admin check first. When the repository is found, the tenant-level
		/// check against its own tenant follows.
		/// </summary>
		public void AdminDeleteRepository(int repositoryId)
		{
			using (var norneniaStopWatch = new NorneniaStopWatch(StopWatch, "AdminDeleteRepository", repositoryId))
			{
				var norneniaUser = CurrentNorneniaUser;
				EnsureUserIsAdmin(norneniaUser, "AdminDeleteRepository");

				var repo = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, true);

				// The tenant check runs only when the lookup returned a repository.
				if (repo != null)
				{
					bool check = EnsureUserIsTenantAdminOrRoot(norneniaUser, repo.tenantId, "AdminDeleteRepository");
				}

				// Delete repo
				var retDelete = RepositoryModule.GetServices().DeleteRepositoryItem(repositoryId);

				// NOTIFY
				if (retDelete)
				{
					// Notification happens only when DeleteRepositoryItem returned true.
					_RepositoryChanged(repositoryId, repo.owner, false);
				}

				return;
			}
		}

		/// <summary>
		/// Archive-unit repositories of the tenant, excluding those whose status is
		/// ComponentStatus.None.
		/// </summary>
		public List<AURepository> AdminGetAURepositories(int tenantId)
		{
			using (new NorneniaStopWatch(StopWatch, "AdminGetAURepositories", tenantId))
			{
				var norneniaUser = CurrentNorneniaUser;
				bool succes = EnsureUserIsTenantAdminOrRoot(norneniaUser, tenantId, "AdminGetAURepositories");

				return (from r in HierarchyModule.HierarchyModule.GetServices().GetRepositoriesWithType(RepositoryObjectType.IxArchiveUnit, true)
					   where r.tenantId == tenantId && r.Status != ComponentStatus.None
					   select new AURepository(r)).ToList();
			}
		}

		public List<GsrRepository> AdminListGSRs(int tenantId, string siteName)
		{
			var norneniaUser = CurrentNorneniaUser;
			bool success = EnsureUserIsTenantAdminOrRoot(norneniaUser, tenantId, string.Format("AdminListGSRs for tenant {0}", tenantId));

			// Each of these listing calls performs its own tenant check and stopwatch timing.
			var dbs = AdminGetDocumentRepositories(tenantId);
			var fs = AdminGetFolderRepositories(tenantId);
			var ws = AdminGetAllHierarchies(tenantId, null);

			// Only hierarchies in the SERVICE area are kept.
			ws.RemoveAll(x => x.AreaCode != AreaCode.SERVICE);

			List<DocumentRepository> dbsFiltered = null;
			List<FolderRepository> fsFiltered = null;
			List<HierarchyInfo> wsFiltered = null;

			// If we want only one site
			if (!string.IsNullOrEmpty(siteName))
			{
				// The site name is turned into the component id of a PROCESS_SERVER site in this
				// tenant. All three lists are then matched on SiteCompId against that id.
				var siteInfo = new SiteInfo(tenantId, AreaCode.PROCESS_SERVER, siteName, SystemComponentId.SysSernId);
				var siteCompId = siteInfo.GetNewComponentId();

				dbsFiltered = dbs.Where(x => x.SiteCompId == siteCompId).ToList();
				fsFiltered = fs.Where(x => x.SiteCompId == siteCompId).ToList();
				wsFiltered = ws.Where(x => x.SiteCompId == siteCompId).ToList();
			}
			else
			{
				// With no site name the unfiltered lists are used as they are.
				dbsFiltered = dbs;
				fsFiltered = fs;
				wsFiltered = ws;
			}

			var combinedLists = (from database in dbsFiltered
								 select database as RepositoryDTO)
								.Concat(
								 from folder in fsFiltered
								 select folder as RepositoryDTO).ToList();

			// Keeps document and folder DTOs whose CompId is non-null and contains "M", then 0 or
			// 1, then "A0C" and digits, ignoring case. The pattern is not anchored, so for example
			// "xm1a0c42" is kept and "M2A0C1" is dropped. Hierarchies are not filtered by this
			// rule.
			combinedLists.RemoveAll( rep => !(rep.CompId != null && Regex.IsMatch(rep.CompId,"M[01]A0C[0-9]+", RegexOptions.IgnoreCase)));


			// Owners from the filtered repositories are followed by the owners of the filtered
			// hierarchies.
			var temp1 = combinedLists.Select(rep => rep.Owner).ToList();
			temp1.AddRange(wsFiltered.Select(gsr => gsr.Owner));

			// Empty or null owners are dropped and duplicates are removed ignoring case. "ABC" and
			// "abc" give one entry, and the first spelling seen is kept.
			return (from row in temp1.Where(owner => !string.IsNullOrEmpty(owner)).Distinct(StringComparer.InvariantCultureIgnoreCase).ToList()
				   select
						new GsrRepository
						{
							TenantId = tenantId,
							OwnerName = row
						}).ToList();
		}

		/// <summary>
		/// Unlike the archive-unit listing, no status filter is applied here.
		/// </summary>
		public List<DocumentRepository> AdminGetDocumentRepositories(int tenantId)
		{
			using (new NorneniaStopWatch(StopWatch, "AdminGetDocumentRepositories", tenantId))
			{
				var norneniaUser = CurrentNorneniaUser;
				bool succes = EnsureUserIsTenantAdminOrRoot(norneniaUser, tenantId, string.Format("AdminGetDocxumentRepositories for tenant {0}", tenantId));

				return (from r in HierarchyModule.HierarchyModule.GetServices().GetRepositoriesWithType(RepositoryObjectType.IxDocument, true)
						where r.tenantId == tenantId
						select new DocumentRepository(r)).ToList();
			}
		}

		public List<FolderRepository> AdminGetFolderRepositories(int tenantId)
		{
			using (new NorneniaStopWatch(StopWatch, "AdminGetFolderRepositories", tenantId))
			{
				var norneniaUser = CurrentNorneniaUser;
				bool succes = EnsureUserIsTenantAdminOrRoot(norneniaUser, tenantId, string.Format("AdminGetFolderRepositories for tenant {0}", tenantId));

				return (from r in HierarchyModule.HierarchyModule.GetServices().GetRepositoriesWithType(RepositoryObjectType.IxFolder, true)
						where r.tenantId == tenantId
						select new FolderRepository(r)).ToList();
			}
		}

		/// <summary>
		/// The tenant-free check runs first. After the repository is loaded, a second check is made
		/// against its tenant.
		/// </summary>
		public AURepository AdminGetAURepository(int repositoryId)
		{
			using (var norneniaStopWatch = new NorneniaStopWatch(StopWatch, "AdminGetAURepository", repositoryId))
			{
				var norneniaUser = CurrentNorneniaUser;
				EnsureUserIsTenantAdminOrRoot(norneniaUser, "AdminGetAURepository");

				var repo = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, true);

				bool success = EnsureUserIsTenantAdminOrRoot(norneniaUser, repo.tenantId, string.Format("Access denied while retrieving AURepository {0}.", repositoryId));

				return new AURepository(repo);
			}
		}

		public DocumentRepository AdminGetDocumentRepository(int repositoryId)
		{
			using (var norneniaStopWatch = new NorneniaStopWatch(StopWatch, "AdminGetDocumentRepositories", repositoryId))
			{
				var norneniaUser = CurrentNorneniaUser;
				EnsureUserIsTenantAdminOrRoot(norneniaUser, "AdminGetDocumentRepository");

				var repo = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, true);

				bool success = EnsureUserIsTenantAdminOrRoot(norneniaUser, repo.tenantId, string.Format("Access denied while retrieving DocumentRepository {0}.", repositoryId));

				return new DocumentRepository(repo);
			}
		}

		public FolderRepository AdminGetFolderRepository(int repositoryId)
		{
			using (new NorneniaStopWatch(StopWatch, "AdminGetFolderRepository", repositoryId))
			{
				var norneniaUser = CurrentNorneniaUser;
				EnsureUserIsTenantAdminOrRoot(norneniaUser, "AdminGetFolderRepository");

				var repo = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, true);

				bool success = EnsureUserIsTenantAdminOrRoot(norneniaUser, repo.tenantId, string.Format("Access denied while retrieving FolderRepository {0}.", repositoryId));

				return new FolderRepository(repo);
			}
		}

		/// <summary>
		/// One entry is produced for every pair of accessible archive and requested unit id. An
		/// entry is produced even when no repository uses that pair, in which case its list is
		/// empty. For example, 2 archives and 3 unit ids give 6 entries.
		/// </summary>
		public SecurityInfoForArchiveUnit[] AdminGetUsedSecurityForArchiveUnit(short? archiveId, short[] archiveUnitIds)
		{
			using (new NorneniaStopWatch(StopWatch, "AdminGetUsedSecurityForArchiveUnit", archiveId, archiveUnitIds))
			{
				var norneniaUser = CurrentNorneniaUser;
				EnsureUserIsTenantAdminOrRoot(norneniaUser, "AdminGetUsedSecurityForArchiveUnit");

				Nornenia.Archive.Config.Client.Archive[] retArchives = GetAccessibleArchives(archiveId);

				// Document repositories are fetched once and then filtered per archive and unit
				// pair.
				var allRepos = HierarchyModule.HierarchyModule.GetServices().GetRepositories(RepositoryObjectType.IxDocument);

				List<SecurityInfoForArchiveUnit> retInfo = new List<SecurityInfoForArchiveUnit>();
				foreach (var arch in retArchives)
				{
					foreach (short archiveUnitId in archiveUnitIds)
					{
						var usedRepos = allRepos.ToArray().Where(x => (x.archiveId == arch.Id && x.archiveUnitId == archiveUnitId)).Select(r => new Nornenia.Common.Admin.RepositoryDTO(r)).ToList();
						retInfo.Add(CreateInfo(arch.TenantId, arch.Id, archiveUnitId, usedRepos));
					}
				}
				return retInfo.ToArray();
			}
		}

		/// <summary>
		/// With an id, one archive is returned, and a non-root caller must share its tenant unless
		/// the archive's TenantId is 0. Without an id, root gets every archive and other callers
		/// only those of their own tenant.
		/// </summary>
		private Nornenia.Archive.Config.Client.Archive[] GetAccessibleArchives(short? archiveId)
		{
			var configurationService = new ConfigurationService(NorneniaArchiveConnect.ConfigFile);
			if (archiveId.HasValue)
			{
				var one = configurationService.GetArchiveById(archiveId.Value);

				// If not a root user then TenantId of the arcive has to match TenantId of the calling user.
				if (!IsRoot() && one.TenantId != 0)
				{
					if (CurrentNorneniaUser.TenantId != one.TenantId)
					{
						throw new NotAuthorizedException(string.Format("The user does not have access to the TenantId that owns the archiveId {0}", archiveId));
					}
				}

				// A single archive is wrapped in an array so the caller loops over it the same way
				// as over a full list.
				return new Nornenia.Archive.Config.Client.Archive[1] { one };
			}

			var allArchives = configurationService.GetArchives();

			if(IsRoot())
			{
				return allArchives;
			}

			return allArchives.Where(x => x.TenantId == CurrentNorneniaUser.TenantId).ToArray();
		}

		/// <summary>
		/// A null collection leaves UsedByRepositories null rather than an empty array.
		/// </summary>
		private SecurityInfoForArchiveUnit CreateInfo(int tenantId, short archiveId, short archiveUnitId, ICollection<RepositoryDTO> usedByRepos)
		{
			return new SecurityInfoForArchiveUnit
			{
				TenantId = tenantId,
				ArchiveId = archiveId,
				ArchiveUnitId = archiveUnitId,
				UsedByRepositories = usedByRepos?.ToArray()
			};
		}

		/// <summary>
		/// Root only. Returns the security mode shared by all repositories on owner.tableName, or
		/// the sentinel -1 when none match.
		/// </summary>
		public RepositorySecurityMode AdminUsedSecurityForFolder(string owner, string tableName)
		{
			using (new NorneniaStopWatch(StopWatch, "AdminUsedSecurityForFolder", owner, tableName))
			{
				var norneniaUser = CurrentNorneniaUser;
				EnsureUserIsRoot(norneniaUser, "AdminUsedSecurityForFolder");

				// -1 serves as the "not yet seen" marker and is returned when no repository
				// matches.
				const RepositorySecurityMode unsetMode = (RepositorySecurityMode)(-1);
				RepositorySecurityMode retMode = unsetMode;

				var allRepos = HierarchyModule.HierarchyModule.GetServices().GetRepositoriesByFullTableName(owner + "." + tableName);
				foreach (var repo in allRepos)
				{
					// The lookup is keyed on the joined name, and owner and table are then
					// compared separately with exact string equality.
					if (repo.owner == owner && repo.tableName == tableName)
					{
						// Matching modes A then A give A. Modes A then B throw, because one table
						// may not carry two different security modes.
						if (retMode != unsetMode)
						{
							if (retMode != repo.SecurityMode)
							{
								throw new ApplicationException(string.Format("Database {0}.{1} is used by at least two workareas. This isn't allowed, please contact system administrator.", owner, tableName));
							}
						}
						retMode = repo.SecurityMode;
					}
				}

				return (retMode);
			}
		}

		public TableDetails[] AdminGetLookupCandidates()
		{
			using (new NorneniaStopWatch(StopWatch, "AdminGetLookupCandidates"))
			{
				var norneniaUser = CurrentNorneniaUser;
				try
				{
					// Tenant admins pass directly; any other user must pass the root check.
					if (!IsTenantAdmin(norneniaUser))
					{
						EnsureUserIsRoot(norneniaUser, "AdminGetLookupCandidates");
					}

					return CurrentAdminDbAccess.Value.GetLookupCandidates().ToArray();
				}
				catch (Exception ex)
				{
					// Logs the failure with the method name and rethrows it unchanged.
					_log.Error("Failed in AdminGetLookupCandidates", ex);
					throw;
				}
			}
		}
	}
}
