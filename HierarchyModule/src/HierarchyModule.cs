/*
 * Works as a workplace model plugin that holds module-wide state and offers document template
 * maintenance plus hierarchy queries. Template create, update and delete each open a connection
 * and a transaction, convert between the public template type and the data access entry, and then
 * adjust the Inactive item-status flag of the item that a template path points to. They report
 * what happened as combined DocTemplateChanges flags and commit only after every write. The
 * initialized overloads fill the static state (dataAccess, moduleInstance, isInitialized) that
 * Instance and the template data access depend on, and shutdown clears it. The hierarchy queries
 * filter the manager's loaded hierarchies by type and tenant, with tenant 0 acting as a wildcard.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Xml.Serialization;
using HierarchyCommon;
using log4net;
using workplace;
using wpcommon;
using Nornenia.API;
using workplace.TreeNode;
using workplace.plugin;
using Archive = SearchBoxCommon.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Archive.Common;
using Nornenia.Unify.Common;
using inPoint.Common.DocTemplates;
using System.Data;
using Nornenia.Unify.CommonItemURI;

namespace HierarchyModule
{
	[Serializable]
	[WorkplaceModelPlugin]
	public partial class HierarchyModule : MarshalByRefObject, IModuleModel
	{
		/// <summary>
		/// Static and shared by every instance; it is replaced on each full initialization and
		/// nulled by shutdown. Template methods fall back to it unless a test data access was
		/// injected.
		/// </summary>
		private static DataAccess dataAccess;

		/// <summary>
		/// These three seams are set only by CreateForTest; while they are null, the properties
		/// below fall back to the static data access, the configured connection and
		/// conn.BeginTransaction.
		/// </summary>
		private IDocTemplatesDataAccess _docTemplatesDataAccessForTest;
		private NorneniaDBConnection _norneniaDbConnectionForTest;
		private Func<Nornenia.DB.DBAccess.NorneniaDBConnection, IDbTransaction> _beginTransactionForTest;
		/// <summary>
		/// Set during initialized to the instance being initialized, but Instance exposes it only
		/// after isInitialized becomes true.
		/// </summary>
		internal static HierarchyModule moduleInstance;
		internal static EventWaitHandle initializationWaitHandle;
		/// <summary>
		/// Created lazily by the SharesCache property and initialized only when hierarchies are
		/// loaded.
		/// </summary>
		private SharesCache sharesCache;

		IWorkplaceManager _wpmanager;
		[XmlArrayItem(typeof(Archive))]
		private HierarchyManager hierarchyManager;

		private static int? optionalTenantId;
		private static int? folderObjectTypeIdCache;

		/// <summary>
		/// Overwritten at the start of every initialized call, even a call that is then skipped as
		/// a repeat.
		/// </summary>
		public static ModuleInitializedBy initializedBy;

		public const string DocDeletedColumnName = "DOCDELETED";
		public const string DeletedColumnName = "DELETED";
		public const string ItemStatusColumnName = "ITEM_STATUS";

		public HierarchyModule()
		{
		}

		public static int DefaultAclAllDeniedAclId = -2;

		/// <summary>
		/// Set as the last step of a full initialization and cleared by shutdown; it gates Instance
		/// and the repeat-initialization check.
		/// </summary>
		private static bool isInitialized = false;
		private static readonly ILog log = LogManager.GetLogger(typeof(HierarchyModule));
		private static readonly Nornenia.NorneniaStopWatch.SwLog stopWatchLog = new Nornenia.NorneniaStopWatch.SwLog(typeof(HierarchyModule));

		public static object locker = new object();

		/// <summary>
		/// The insert and the flag change share one transaction, so an exception before Commit
		/// leaves the new template uncommitted. The result is Created, plus UpdatedDefault when the
		/// path's item was newly marked Inactive.
		/// </summary>
		public inPoint.Common.DocTemplates.DocTemplateInfoFull DocTemplate_Create(int tenantId, inPoint.Common.DocTemplates.DocTemplate newEntry)
		{
			using (NorneniaDBConnection conn = NorneniaDbConnection)
			using (IDbTransaction dbTrn = BeginDocTemplateTransaction(conn))
			{
				// A new entry usually has an empty Id, which ToDataEntry turns into a null Id.
				var createdEntry = ToDocTemplate(_docTemplatesDataAccess.DocTemplate_Create(ToDataEntry(tenantId, newEntry), conn, dbTrn));
				var changes = DocTemplateChanges.Created;
				// Path infos other than an item URI make this return false, so only Created is
				// reported.
				if (SetItemDeletedFlagForPathInfo(conn, dbTrn, createdEntry.GetTemplatePathInfo(log, false), true))
					changes |= DocTemplateChanges.UpdatedDefault;
				dbTrn.Commit();

				return inPoint.Common.DocTemplates.DocTemplateInfoFull.Create(changes, createdEntry);
			}
		}

		/// <summary>
		/// Passes the filters straight to the data access without a transaction and maps each
		/// returned entry to the public type.
		/// </summary>
		public IEnumerable<inPoint.Common.DocTemplates.DocTemplate> DocTemplate_Find(int tenantId, bool? isDefault, long[] ids, string templatePath)
		{
			using (NorneniaDBConnection conn = NorneniaDbConnection)
			{
				return _docTemplatesDataAccess.DocTemplate_Find(tenantId, isDefault, ids, templatePath, conn, null)
					.Select(dto => ToDocTemplate(dto));
			}
		}

		public inPoint.Common.DocTemplates.DocTemplateInfoFull DocTemplate_Update(int tenantId, inPoint.Common.DocTemplates.DocTemplate existingEntry)
		{
			using (NorneniaDBConnection conn = NorneniaDbConnection)
			using (IDbTransaction dbTrn = BeginDocTemplateTransaction(conn))
			{
				DataAccess.DocTemplateEntry dto = ToDataEntry(tenantId, existingEntry);
				// Reads the stored row before updating so that a change of TemplatePath can be
				// detected; a null Id is read as id 0.
				var oldEntry = ToDocTemplate(_docTemplatesDataAccess.DocTemplate_Read(dto.TenantId, dto.Id.GetValueOrDefault(), conn, dbTrn));
				var updatedEntry = ToDocTemplate(_docTemplatesDataAccess.DocTemplate_Update(dto, conn, dbTrn));
				// When the update returns no row, nothing is committed and a not-found result is
				// returned.
				if (updatedEntry != null)
				{
					var changes = DocTemplateChanges.Updated;

					if (SetItemDeletedFlagForPathInfo(conn, dbTrn, updatedEntry.GetTemplatePathInfo(log, false), true))
						changes |= DocTemplateChanges.UpdatedDefault;

					// When the path moved, the old item stays Inactive only if another template
					// still points at it. Example: a template moves from item A to item B and no
					// other template uses A, so A's Inactive flag is cleared and UpdatedDefault is
					// reported.
					if (oldEntry.TemplatePath != updatedEntry.TemplatePath)
						if (SetItemStatusForTemplatePath(conn, dbTrn, tenantId, oldEntry.GetTemplatePathInfo(log, false)))
							changes |= DocTemplateChanges.UpdatedDefault;

					dbTrn.Commit();
					return inPoint.Common.DocTemplates.DocTemplateInfoFull.Create(changes, updatedEntry);
				}
				return inPoint.Common.DocTemplates.DocTemplateInfoFull.Create(DocTemplateChanges.TemplateToUpdateNotFoundInDatabase, null);
			}
		}

		/// <summary>
		/// Deletes the template and then recomputes the Inactive flag of the item its path referred
		/// to, all in one transaction.
		/// </summary>
		public DocTemplateChanges DocTemplate_Delete(int tenantId, long id)
		{
			using (NorneniaDBConnection conn = NorneniaDbConnection)
			using (IDbTransaction dbTrn = BeginDocTemplateTransaction(conn))
			{
				var template = ToDocTemplate(_docTemplatesDataAccess.DocTemplate_Read(tenantId, id, conn, dbTrn));
				// Returns before Commit, so nothing is written for a missing template.
				if (template == null)
					return DocTemplateChanges.TemplateToUpdateNotFoundInDatabase;

				var deleted = _docTemplatesDataAccess.DocTemplate_Delete(tenantId, id, conn, dbTrn);

				var templatePathItemUri = template.GetTemplatePathInfo(log, false) as inPoint.Common.DocTemplates.DocTemplate.TemplatePathItemUri;
				var itemUri = templatePathItemUri == null ? null : templatePathItemUri.ItemURI;
				// A path that is not an item URI has no item flag to maintain, so plain Deleted is
				// returned.
				if (itemUri == null)
				{
					dbTrn.Commit();
					return DocTemplateChanges.Deleted;
				}

				var changes = DocTemplateChanges.Deleted;
				// The lookup runs after the delete, so the item stays Inactive only if another
				// template of the tenant still uses that path. A false result, which includes the
				// case where the flag was already in the wanted state, is reported as
				// DefaultWasSetToNull.
				if (SetItemStatusForTemplatePath(conn, dbTrn, tenantId, template.GetTemplatePathInfo(log, false)))
					changes |= DocTemplateChanges.UpdatedDefault;
				else
					changes |= DocTemplateChanges.DefaultWasSetToNull;

				dbTrn.Commit();
				return changes;
			}
		}

		/// <summary>
		/// A null template gives null path info and false. Commit happens only when the flag
		/// actually changed; otherwise the transaction is disposed uncommitted.
		/// </summary>
		public bool DocTemplate_SetItemStatus(inPoint.Common.DocTemplates.DocTemplate template)
		{
			using (NorneniaDBConnection conn = NorneniaDbConnection)
			using (IDbTransaction dbTrn = BeginDocTemplateTransaction(conn))
			{
				if (SetItemDeletedFlagForPathInfo(conn, dbTrn, template?.GetTemplatePathInfo(log, false), true))
				{
					dbTrn.Commit();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The wanted Inactive state is whether any template of the tenant still has this item URI,
		/// cast to string, as its TemplatePath.
		/// </summary>
		private bool SetItemStatusForTemplatePath(NorneniaDBConnection conn, IDbTransaction dbTrn, int tenantId, inPoint.Common.DocTemplates.DocTemplate.ITemplatePathInfo templatePathInfo)
		{
			var templatePathItemUri = templatePathInfo as inPoint.Common.DocTemplates.DocTemplate.TemplatePathItemUri;
			if (templatePathItemUri != null)
			{
				var entryExists = _docTemplatesDataAccess.DocTemplate_Find(tenantId, null, null, (string)templatePathItemUri.ItemURI, conn, dbTrn).Any();
				return SetItemDeletedFlagForPathInfo(conn, dbTrn, templatePathInfo, entryExists);
			}
			return false;
		}

		/// <returns>True if entry was updated.</returns>
		private bool SetItemDeletedFlagForPathInfo(NorneniaDBConnection conn, IDbTransaction dbTrn, inPoint.Common.DocTemplates.DocTemplate.ITemplatePathInfo templatePathInfo, bool setInactive)
		{
			// Only an item URI path names an item whose status can be flagged; every other path
			// kind yields false.
			var templatePathItemUri = templatePathInfo as inPoint.Common.DocTemplates.DocTemplate.TemplatePathItemUri;
			if (templatePathItemUri != null)
			{
				return SetItemDeletedFlag(conn, dbTrn, templatePathItemUri.ItemURI, setInactive);
			}
			return false;
		}

		/// <returns>True if entry was updated.</returns>
		private bool SetItemDeletedFlag(NorneniaDBConnection conn, IDbTransaction dbTrn, global::Nornenia.API.ItemURI itemUri, bool setInactive)
		{
			// Because EidCount is 1, the check demands an item URI with an eid; a null or eid-less
			// URI throws NotImplementedException.
			const int EidCount = 1;
			if (itemUri == null || itemUri.HasEid != (EidCount == 1))
				throw new NotImplementedException($"Expected to have {EidCount} eid in {itemUri}");

			Nornenia.Unify.Common.ItemStatuses itemStatus = _docTemplatesDataAccess.ItemStatus_Get(conn, dbTrn, itemUri.HierarchyID, itemUri.Eid.DocID);
			// Each of the two checks skips the write when the flag is already in the requested
			// state. Example: setInactive true and a status that already has Inactive gives false,
			// so the caller reports no change.
			if (setInactive && itemStatus.HasFlag(ItemStatuses.Inactive))
				return false;
			if (!setInactive && !itemStatus.HasFlag(ItemStatuses.Inactive))
				return false;
			// The affected-row count is not inspected; true is returned once the change has been
			// issued.
			int changes = _docTemplatesDataAccess.ItemStatus_Change(conn, dbTrn, itemUri.HierarchyID, itemUri.Eid.DocID, ItemStatuses.Inactive, setInactive);
			return true;
		}

		/// <summary>
		/// Null maps to null. A null or empty Id means a new row; any other Id goes through
		/// Int64.Parse, which throws on text that is not numeric or does not fit a long.
		/// </summary>
		private static DataAccess.DocTemplateEntry ToDataEntry(int tenantId, inPoint.Common.DocTemplates.DocTemplate publicEntry)
		{
			if (publicEntry != null)
			{
				return new DataAccess.DocTemplateEntry
				{
					Id = string.IsNullOrEmpty(publicEntry.Id) ? (long?)null : Int64.Parse(publicEntry.Id),
					TenantId = tenantId,
					Name = publicEntry.Name,
					Description = publicEntry.Description,
					Icon = publicEntry.Icon,
					IsDefault = publicEntry.IsDefault,
					TemplatePath = publicEntry.TemplatePath,
					DocumentName = publicEntry.DocumentName,
				};
			}
			return null;
		}

		/// <summary>
		/// A null Id formats as an empty string, which ToDataEntry turns back into a null Id.
		/// </summary>
		private static inPoint.Common.DocTemplates.DocTemplate ToDocTemplate(DataAccess.DocTemplateEntry dtoEntry)
		{
			if (dtoEntry != null)
			{
				return new inPoint.Common.DocTemplates.DocTemplate
				{
					Id = String.Format("{0}", dtoEntry.Id),
					Name = dtoEntry.Name,
					Description = dtoEntry.Description,
					Icon = dtoEntry.Icon,
					IsDefault = dtoEntry.IsDefault,
					TemplatePath = dtoEntry.TemplatePath,
					DocumentName = dtoEntry.DocumentName,
				};
			}
			return null;
		}

		/// <summary>
		/// Prefers the injected test data access over the static one set by initialized.
		/// </summary>
		private IDocTemplatesDataAccess _docTemplatesDataAccess
		{
			get { return _docTemplatesDataAccessForTest ?? dataAccess; }
		}

		/// <summary>
		/// Callers wrap the returned connection in using and dispose it themselves.
		/// </summary>
		private NorneniaDBConnection NorneniaDbConnection
		{
			get { return _norneniaDbConnectionForTest ?? ConfigurationFileManager.NorneniaDbConnection; }
		}

		private IDbTransaction BeginDocTemplateTransaction(NorneniaDBConnection conn)
		{
			return _beginTransactionForTest == null ? conn.BeginTransaction() : _beginTransactionForTest(conn);
		}

		/// <summary>
		/// Builds an instance without running initialized, so template methods run against the
		/// supplied data access, connection and transaction factory.
		/// </summary>
		public static HierarchyModule CreateForTest(IDocTemplatesDataAccess docTemplatesDataAccessForTest,
			NorneniaDBConnection norneniaDbConnectionForTest, Func<NorneniaDBConnection, IDbTransaction> beginTransactionForTest)
		{
			return new HierarchyModule
			{
				_docTemplatesDataAccessForTest = docTemplatesDataAccessForTest,
				_norneniaDbConnectionForTest = norneniaDbConnectionForTest,
				_beginTransactionForTest = beginTransactionForTest,
			};
		}

		/// <summary>
		/// Returning null gives this remoted object an unlimited lease, so the remoting lifetime
		/// service does not expire it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// The root node is flagged as already fetched, and getkids always returns an empty
		/// collection.
		/// </summary>
		public UserTreeNode rootnode()
		{
			ResourceManager resourceManager = new ResourceManager("RESOURCE_BASE_NAME", Assembly.GetAssembly(this.GetType()));
			string caption = resourceManager.GetString("ROOT_NODE_CAPTION");
			UserTreeNode node = new UserTreeNode(new UserNodeData("MODULE_NAME", caption, ""));
			node.data.fetched = true;
			return node;
		}

		public TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath np)
		{
			TreeNodeCollection kids = new TreeNodeCollection();
			return kids;
		}

		public string id
		{
			get { return "MODULE_ID"; }
		}

		public StringCollection descriptions()
		{
			StringCollection result = new StringCollection();
			result.Add("MODULE_NAME");
			result.Add("MODULE_ID");
			return result;
		}

		public Type services()
		{
			return typeof(Services);
		}

		/// <summary>
		/// Null until a full initialization finishes and again after shutdown.
		/// </summary>
		public static HierarchyModule Instance
		{
			get
			{
				if (!isInitialized)
					return null;
				return moduleInstance;
			}
		}

		/// <summary>
		/// The first access creates the cache; later accesses return the same object.
		/// </summary>
		public SharesCache SharesCache
		{
			get
			{
				if (sharesCache == null)
					sharesCache = new SharesCache();
				return sharesCache;
			}
		}

		public static Services GetServices()
		{
			return new Services();
		}

		/// <summary>
		/// Counts the rows of DOCHIERARCHY in the configured schema and reports true when there are
		/// none.
		/// </summary>
		private bool IsSchemaEmpty()
		{
			using (NorneniaDBConnection norneniaDBConnection = ConfigurationFileManager.NorneniaDbConnection)
			using (NorneniaDBCommand command = norneniaDBConnection.CreateCommand(null, $"SELECT count(*) FROM {ConfigurationFileManager.NorneniaDbSchema}.DOCHIERARCHY"))
			{
				var i = Convert.ToInt32(command.ExecuteScalar());
				return (i == 0);
			}
		}

		/// <summary>
		/// Maps the host's runtime type name to a host kind. Both mailbox types map to
		/// MailboxSynchronizationJob, and any unlisted type falls back to IIS.
		/// </summary>
		internal static ModuleInitializedBy GetModuleInitializedBy(IWorkplaceManager wpmanager)
		{
			switch (wpmanager.GetType().FullName)
			{
				case "IIS_WORKPLACE_MANAGER_TYPE":
					return ModuleInitializedBy.IIS;
				case "PAMLOADER_WORKPLACE_MANAGER_TYPE":
					return ModuleInitializedBy.NorneniaLoader;
				case "MAILBOX_SYNCHRONIZATION_WORKPLACE_MANAGER_TYPE":
					return ModuleInitializedBy.MailboxSynchronizationJob;
				case "MAILBOX_SYNCHRONIZATION_JOB_WORKPLACE_MANAGER_TYPE":
					return ModuleInitializedBy.MailboxSynchronizationJob;
				default:
					return ModuleInitializedBy.IIS;
			}
		}

		public void initialized(IWorkplaceManager wpmanager, bool loadHierarchies)
		{
			ModuleInitializedBy moduleInitializedBy = GetModuleInitializedBy(wpmanager);
			initialized(wpmanager, moduleInitializedBy, loadHierarchies);
		}

		/// <summary>
		/// Unlike the overload with a flag, this one always loads hierarchies.
		/// </summary>
		public void initialized(IWorkplaceManager wpmanager)
		{
			ModuleInitializedBy moduleInitializedBy = GetModuleInitializedBy(wpmanager);
			initialized(wpmanager, moduleInitializedBy, true);
		}

		/// <summary>
		/// Order matters here: the data access must exist before the hierarchy manager is
		/// initialized, and isInitialized is set last so that Instance stays null while loading.
		/// Example: a second call from IIS only logs a warning, while a second call from
		/// NorneniaLoader rebuilds the data access and the hierarchy manager.
		/// </summary>
		public void initialized(IWorkplaceManager wpmanager, ModuleInitializedBy moduleInitializedBy, bool loadHierarchies = true)
		{
			using (new Nornenia.NorneniaStopWatch(stopWatchLog, string.Format("INITIALIZED {0}", moduleInitializedBy)))
			{
				initializedBy = moduleInitializedBy;
				// A second initialization is skipped, except from NorneniaLoader, which may run it
				// again to reload the data.
				if (isInitialized && initializedBy != ModuleInitializedBy.NorneniaLoader)
				{
					wpcommon.Logger.Log.Warn("ALREADY_INITIALIZED");
					return;
				}
				ArchiveCache.Initialize();
				_wpmanager = wpmanager;
				string dbSchema = wpmanager.dbschema();
				string systemArchive = ConfigurationFileManager.SystemArchive;
				Nornenia.DB.DatabaseType dbType = ConfigurationFileManager.NorneniaDbType;
				dataAccess = new DataAccess(new Nornenia.API.NameBuilder());
				// The mailbox synchronization host skips the column fill that every other host
				// performs.
				if (initializedBy != ModuleInitializedBy.MailboxSynchronizationJob)
					dataAccess.FillTmpAllTabColumns(ConfigurationFileManager.NorneniaDbSchema, string.Empty, string.Empty, null, null, false);
				moduleInstance = this;
				dataAccess.initialized(dbSchema, _wpmanager.dbtype(), wpmanager.dbconnectionstring());
				hierarchyManager = new HierarchyManager();
				hierarchyManager.initialized(_wpmanager);
				// NorneniaLoader may skip loading the hierarchies and shares; every other host always
				// loads them.
				if (initializedBy != ModuleInitializedBy.NorneniaLoader || loadHierarchies)
				{
					hierarchyManager.LoadHierarchyManager();
					this.SharesCache.Initialize();
				}
				isInitialized = true;
			}
		}

		/// <summary>
		/// Clears only the static state and the manager reference; hierarchyManager and sharesCache
		/// stay on the instance.
		/// </summary>
		public void shutdown()
		{
			_wpmanager = null;
			dataAccess = null;
			moduleInstance = null;
			isInitialized = false;
		}

		/// <summary>
		/// Failures are logged twice, once with the exception and once with this object, and then
		/// rethrown.
		/// </summary>
		public void ReloadHierarchy(int hierarchyID)
		{
			try
			{
				hierarchyManager.ReloadHierarchy(hierarchyID);
			}
			catch (Exception exc)
			{
				log.Error("The security settings at server " + exc.ToString());
				log.Error("The security settings at server " + this.ToString());
				throw;
			}
		}

		/// <summary>
		/// Refreshes the repository field info before refilling the hierarchies. Failures are
		/// logged as warnings and swallowed, so the caller cannot tell that the reload failed.
		/// </summary>
		public void ReloadAllHierarchies()
		{
			try
			{
				// reload all hierarchies
				hierarchyManager.DataAccess.FillTmpRepositoryFieldInfo(0, true);
				hierarchyManager.FillHierarchies();
			}
			catch (Exception exc)
			{
				log.Warn("The security settings at server " + exc.ToString());
				log.Warn("The security settings at server " + this.ToString());
			}
		}

		/// <summary>
		/// Opens an anonymous archive connection on each call.
		/// </summary>
		public static Nornenia.Archive.INorneniaArchive ConnectPaa()
		{
			return NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
		}

		/// <summary>
		/// Returns the four list and repository-structure types from memory for all tenants.
		/// </summary>
		internal HierarchyCommon.HierarchyInfoList GetStandardHierarchyInfos()
		{
			HierarchyCommon.HierarchyInfoList hil = new HierarchyCommon.HierarchyInfoList();
			foreach (KeyValuePair<int, Hierarchy> kvp in hierarchyManager.Hierarchies)
			{
				Hierarchy hierarchy = kvp.Value;
				if ((hierarchy.HierarchyType == HierarchyType.List) ||
					(hierarchy.HierarchyType == HierarchyType.RepStructConfigurableDoc) ||
					(hierarchy.HierarchyType == HierarchyType.RepStructConfigurableFld) ||
					(hierarchy.HierarchyType == HierarchyType.RepStructUnconfigurableDoc))
				{
					HierarchyCommon.HierarchyInfo hi = hierarchy.GetHierarchyInfo();
					hil.Add(hi);
				}
			}
			return hil;
		}

		/// <summary>
		/// Tenant 0 sees every hierarchy, and a hierarchy with TenantId 0 is visible to every
		/// tenant. Example: tenantId 5 gets the hierarchies of tenants 5 and 0 only.
		/// </summary>
		internal HierarchyCommon.HierarchyInfoList GetHierarchyInfosForTenant(int tenantId)
		{
			HierarchyCommon.HierarchyInfoList hil = new HierarchyCommon.HierarchyInfoList();
			foreach (KeyValuePair<int, Hierarchy> kvp in hierarchyManager.Hierarchies)
			{
				Hierarchy hierarchy = kvp.Value;
				if ((tenantId != 0) &&
					(tenantId != hierarchy.TenantId) && hierarchy.TenantId != 0)
					continue;
				if ((hierarchy.HierarchyType == HierarchyType.List) ||
					(hierarchy.HierarchyType == HierarchyType.RepStructConfigurableDoc) ||
					(hierarchy.HierarchyType == HierarchyType.RepStructConfigurableFld) ||
					(hierarchy.HierarchyType == HierarchyType.RepStructUnconfigurableDoc))
				{
					HierarchyCommon.HierarchyInfo hi = hierarchy.GetHierarchyInfo();
					hil.Add(hi);
				}
			}
			return hil;
		}

		/// <summary>
		/// Filters the loaded hierarchies by type alone, across all tenants.
		/// </summary>
		public HierarchyInfoList GetHierarchies(HierarchyType hierarchyType)
		{
			HierarchyInfoList hil = new HierarchyInfoList();
			foreach (KeyValuePair<int, Hierarchy> kvp in hierarchyManager.Hierarchies)
			{
				Hierarchy hierarchy = kvp.Value;
				if (hierarchy.HierarchyType == hierarchyType)
				{
					HierarchyInfo hi = hierarchy.GetHierarchyInfo();
					hil.Add(hi);
				}
			}
			return hil;
		}

		/// <summary>
		/// Queries the database instead of the loaded hierarchies, so the result can include
		/// changes not yet reloaded.
		/// </summary>
		public HierarchyInfoList GetTenantHierarchiesFromDB(int tenantId, HierarchyType hierarchyType)
		{
			return hierarchyManager.DataAccess.GetHierarchies(false, tenantId, hierarchyType, null);
		}

		/// <summary>
		/// Uses the same tenant rule as GetHierarchyInfosForTenant but for a single hierarchy type.
		/// </summary>
		public HierarchyInfoList GetTenantHierarchies(int tenantId, HierarchyType hierarchyType)
		{
			HierarchyInfoList hil = new HierarchyInfoList();
			foreach (KeyValuePair<int, Hierarchy> kvp in hierarchyManager.Hierarchies)
			{
				Hierarchy hierarchy = kvp.Value;
				if (hierarchy.HierarchyType == hierarchyType)
				{
					if ((tenantId == 0) ||
						(tenantId == hierarchy.TenantId) ||
						(hierarchy.TenantId == 0))
					{
						HierarchyInfo hi = hierarchy.GetHierarchyInfo();
						hil.Add(hi);
					}
				}
			}
			return hil;
		}
	}
}
