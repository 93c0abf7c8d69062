/*
 * RepositoryModule plugs the repository into the workplace manager as a module. It offers one
 * workspace description and a localized root node. On initialization it creates a
 * RepositoryDB.DataAccess and passes it the manager's schema, database type and connection string.
 * The instance that finishes initialization is kept in a static field, which Instance and
 * instance() return. The import, lookup and DDL methods cast each incoming component to the
 * concrete type they expect and forward it, with the caller's connection and transaction, to that
 * data access object, so initialized must run first; shutdown clears all of this state again.
 */
using System.Collections.Specialized;
using System.Resources;
using System.Reflection;
using log4net;
using Nornenia.API;
using System.Data;
using Nornenia.API.Loader;
using HierarchyCommon;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using Nornenia.Archive.API;

namespace workplace.server.repository {
	[Serializable]
	public class Exceptions {
		}

	//
	// RepositoryModule
	//
	public class RepositoryModule : IModuleModel {
		private static readonly ILog log = LogManager.GetLogger("repository");
		/// <summary>
		/// Static and shared by every RepositoryModule; it is set only at the end of initialized
		/// and reset to null by shutdown.
		/// </summary>
		private static RepositoryModule current;
		IWorkplaceManager wpmanager;
		/// <summary>
		/// Null until initialized runs; every forwarding method below dereferences it.
		/// </summary>
		RepositoryDB.IRepositoryDataAccess2 repository;

		///////////////
		//
		// Methods from Workplace Manager
		//
		//////////////

		//
		// Return a list of workingspace names
		//
		public StringCollection descriptions() {
			StringCollection s = new StringCollection();
			int  cnt = s.Add("Repository");
			return s;
                }

		//
		// Return the root node
		//
		public UserTreeNode rootnode() {
			// The resource base name is built from the namespace, so it becomes
			// "workplace.server.repository.localization.RepositoryModule.Text", looked up in this
			// class's own assembly.
			ResourceManager resmgr = new ResourceManager(GetType().Namespace + ".localization.RepositoryModule.Text", Assembly.GetAssembly(GetType()));
			string s = resmgr.GetString("ID_REPOSITORY");

			UserTreeNode root = new UserTreeNode(new UserNodeData(
				"Repository", s, ""));

			// Marked as fetched at creation; getkids in this class returns null for any path or
			// key anyway.
			root.data.fetched = true;
			return root;
			}


		//
		// Called from Workplace Manager after module initialization
		//
		public void initialized(IWorkplaceManager wpmanager) {
			// Locking on this object serializes initialized calls made on the same instance.
			lock(this) {

				// Once some module is current, a repeat initialization goes ahead only when the
				// manager's runtime type name is exactly "workplace.server.WorkplaceManager"; any
				// other manager returns early and changes nothing.
				if (current != null) {
					if (wpmanager.GetType().ToString() != "workplace.server.WorkplaceManager") {
						log.Debug("Repository module initiated by ");
						return;
						}
				}

				this.wpmanager = wpmanager;

				repository = new RepositoryDB.DataAccess();

				// With a null manager the data access object is still created and current is still
				// set, but the object receives no schema or connection settings.
				if (wpmanager != null) {
					repository.initialized(wpmanager.dbschema(), wpmanager.dbtype(), wpmanager.dbconnectionstring());
					}
				// Assigned last, so IsRepositoryModuleInitialized reports true only after the data
				// access object exists.
				current = this;
				}
			}

		/// <summary>
		/// Returns a fresh Services object on each call; services() returns the same type for the
		/// manager.
		/// </summary>
		public static Services GetServices() { return new Services(); }



		   public bool IsRepositoryModuleInitialized() {
			return current != null;
			}


		public Type services() { return typeof(Services); }
		/// <summary>
		/// After this, Instance returns null and any forwarding call on this object meets a null
		/// data access field.
		/// </summary>
		public void shutdown() { wpmanager = null; repository = null; current = null; }
		public string id { get { return "RepositoryModule"; } }
		public static RepositoryModule instance() { return Instance; }
		public static RepositoryModule Instance { get { return current; } }

		public RepositoryDB.IRepositoryDataAccess2 rpaccess2() { return repository; }

		public void ImportArchive(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null,
			LoaderImportArguments loaderImportArguments = null
			) {
			// A component of any other type makes this cast throw InvalidCastException before the
			// database is touched; the other import methods cast the same way.
			NorneniaArchiveComponent archive = (NorneniaArchiveComponent) component;
			repository.ImportArchive(con, trans, schema, archive, loaderImportArguments);
			}

		public void ImportArchiveUnit(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null,
			LoaderImportArguments loaderImportArguments = null
			) {
			NorneniaArchiveUnitComponent archiveUnit = (NorneniaArchiveUnitComponent) component;
			repository.ImportArchiveUnit(con, trans, schema, archiveUnit, loaderImportArguments);
			}

		public void ImportRepository(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null,
			LoaderImportArguments loaderImportArguments = null) {

			Repository repOld        = (Repository) component;
			repository.ImportRepositoryItem(con, trans, schema, repOld, loaderImportArguments);
			}

		public void ImportRepositoryField(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null,
			LoaderImportArguments loaderImportArguments = null) {

			// Unlike the item import above, the loader arguments are not passed on for a field
			// import.
			RepositoryField fieldOld = (RepositoryField) component;
			repository.ImportRepositoryField(con, trans, schema, fieldOld);
			}

		public void RemoveOldRepositoryFields(DBConnectionLogger con, IDbTransaction trans, string schema, string componentID) {
			repository.RemoveOldRepositoryFields(con, trans, schema, componentID);
			}

		public int RunRepositoryDDL(DBConnectionLogger con, IDbTransaction trans, string schema, string repTableName, string owner, string repositoryDDL, bool rollbackDDL) {
			return repository.RunRepositoryDDL(con, trans, schema, repTableName, owner, repositoryDDL, rollbackDDL);
		}

		public int ExecuteDDLCommand(DBConnectionLogger con, IDbTransaction trans, string commandText) {
			return repository.ExecuteDDLCommand(con, trans, commandText);
			}

		/// <summary>
		/// The lookup-content queries take a NorneniaDBConnection, while the imports and DDL calls
		/// take a DBConnectionLogger.
		/// </summary>
		public LookUpContents GetLookUpTableContentList(NorneniaDBConnection con, IDbTransaction trans, string schema, Repository rep) {
			return repository.GetLookUpTableContentList(con, trans, schema, rep);
		       }

		public void ImportLookUpTableContents(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null,
			LoaderImportArguments loaderImportArguments = null
			) {
			LookUpContents rptable = (LookUpContents) component;
			repository.ImportLookUpTableContents(con, trans, schema, rptable);
		}

		public int GetLookUpTableContentCount(NorneniaDBConnection con, IDbTransaction trans, string schema, string tableName) {
			return repository.GetLookUpTableContentCount(con, trans, schema, tableName);
			}

		public void ImportLookUpTableContent(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null,
			LoaderImportArguments loaderImportArguments = null
			) {
			LookUpContent rp = (LookUpContent) component;
			repository.ImportLookUpTableContent(con, trans, schema, rp);
			}

		public bool ExistsTable(NorneniaDBConnection con, IDbTransaction trans, string schema, string owner, string tableName) {
			return repository.ExistsTable(con, trans, schema, owner, tableName);
		}

		/// <summary>
		/// The module supplies no child nodes, no dependent modules and no per-session logoff work;
		/// these members return null or do nothing.
		/// </summary>
		public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath nodepath) { return null; }
		public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, string descid, string key) { return null; }

		public StringCollection dependentmodules() { return null; }
		public void logoff(NorneniaUserId norneniaUserId, string sessionId) { }

		}
}
