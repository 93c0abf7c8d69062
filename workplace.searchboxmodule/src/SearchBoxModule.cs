/*
 * Serves a tree of search forms to the workplace and runs searches by sending a message down the
 * module chain. rootnode supplies the tree root, and getkids turns each of three category ids into
 * a user type and lists that category's forms from the database as child nodes. Form lists and
 * saved or recent queries are read through the configured connection or the DataAccess helper,
 * while updates and imports are passed straight to DataAccess. initialized must run before
 * anything that uses DataAccess, because it supplies the database type and connection string and
 * publishes the static instance; shutdown clears both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Resources;
using System.Reflection;

using wpcommon;
using wpcommon.communication;

using log4net;

using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia; using static Nornenia.NorneniaStopWatch;

using System.Text;

using workplace.plugin;
using HierarchyCommon;
using HierarchyModule;
using SearchBoxCommon;
using System.Runtime.CompilerServices;


namespace workplace.searchboxmodule
{
	#region WorkplaceModule

	[Serializable]
	[WorkplaceModelPlugin]
	public partial class SearchBoxModule : wpcommon.communication.IModuleProcessing, IModuleModel
	{
		#region Static members

		private static readonly ILog log = LogManager.GetLogger("Nornenia.SearchBoxModule");
		public static readonly SwLog swLog = new SwLog("Nornenia.SearchBoxModule");

		/// <summary>
		/// Process-wide instance returned by Instance and instance(). It is null until initialized
		/// succeeds and null again after shutdown.
		/// </summary>
		static private SearchBoxModule _instance;

		#endregion

		/// <summary>
		/// Manager passed to initialized; its database type and connection string configure
		/// _dataaccess.
		/// </summary>
		private IWorkplaceManager _wpmanager;
		private DataAccess _dataaccess;
		private StringCollection _readOnlyDocColumns;
		/// <summary>
		/// System archive read in initialized; Search writes it onto every form it runs, replacing
		/// the form's own archive.
		/// </summary>
		private string _defaultarchive;

		/// <summary>
		/// Creates DataAccess without connection settings, which arrive only in initialized. The
		/// read-only column list is filled from 18 resource entries in the order shown.
		/// </summary>
		public SearchBoxModule()
        {
			this._dataaccess = new DataAccess();

			this._readOnlyDocColumns = new StringCollection();
			this._readOnlyDocColumns.Add(Properties.Resources.String1);
			this._readOnlyDocColumns.Add(Properties.Resources.String2);
			this._readOnlyDocColumns.Add(Properties.Resources.String16);
			this._readOnlyDocColumns.Add(Properties.Resources.String17);
			this._readOnlyDocColumns.Add(Properties.Resources.String18);
			this._readOnlyDocColumns.Add(Properties.Resources.String6);
			this._readOnlyDocColumns.Add(Properties.Resources.String7);
			this._readOnlyDocColumns.Add(Properties.Resources.String19);
			this._readOnlyDocColumns.Add(Properties.Resources.String20);
			this._readOnlyDocColumns.Add(Properties.Resources.String21);
			this._readOnlyDocColumns.Add(Properties.Resources.String22);
			this._readOnlyDocColumns.Add(Properties.Resources.String23);
			this._readOnlyDocColumns.Add(Properties.Resources.String13);
			this._readOnlyDocColumns.Add(Properties.Resources.String14);
			this._readOnlyDocColumns.Add(Properties.Resources.String15);
			this._readOnlyDocColumns.Add(Properties.Resources.String24);
			this._readOnlyDocColumns.Add(Properties.Resources.String25);
			this._readOnlyDocColumns.Add(Properties.Resources.String26);

		}

		#region For Processing
		/// <summary>
		/// No per-message work is done in either direction; both overrides leave the message
		/// untouched.
		/// </summary>
		protected override void DownstreamWork(ref Message m)
		{
		}

		protected override void UpstreamWork(ref Message m)
		{
		}

        #endregion
		#region For Model
		/// <summary>
		/// The caption comes from a resource set whose base name is this type's namespace plus a
		/// resource suffix, loaded from this module's assembly. The node id is the root id that
		/// getkids checks for.
		/// </summary>
		public UserTreeNode rootnode()
		{
			try
			{
				ResourceManager rm = new ResourceManager(GetType().Namespace + Properties.Resources.String56, Assembly.GetAssembly(GetType()));
				string defaultModuleCaption = rm.GetString(Properties.Resources.String57);
				UserTreeNode n = new UserTreeNode(
				   new UserNodeData(Properties.Resources.String58,	// id
							defaultModuleCaption,	/* default text, from resource */
							"")
				   );
				return n;
			}
			catch (Exception ex)
			{
				// Any failure, such as a missing resource set, is logged with its cause and
				// rethrown as RootNodeException, which does not carry the original exception.
				Logger.Log.Error(Properties.Resources.String59, ex);
				throw new RootNodeException();
			}
		}

		/// <summary>
		/// Children of the root node; the collection returned here is created empty and nothing is
		/// added to it in this body.
		/// </summary>
		private TreeNode.TreeNodeCollection rootNodes(NorneniaUserId norneniaUserId)
		{
			TreeNode.TreeNodeCollection nodes = new TreeNode.TreeNodeCollection();

			// Get services
			workplace.AccessControlModule.Services services = workplace.AccessControlModule.AccessControlModule.GetServices();

			return nodes;
		}

		/// <summary>
		/// Resolves children from the last description id in the path: the root id goes to
		/// rootNodes, and anything else must be one of the three category ids. Otherwise
		/// getUsertypeFromDescid throws InvalidParentDescException before any node is built.
		/// </summary>
		public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath np)
		{
			string parent_desc = np.lastdescid();
			if (parent_desc == Properties.Resources.String58)
			{
				return rootNodes(norneniaUserId);
			}

			string usertype = getUsertypeFromDescid(parent_desc);

			TreeNode.TreeNodeCollection nodes = new TreeNode.TreeNodeCollection();

			// getUsertypeFromDescid returns only for these three ids, so this test holds whenever
			// control reaches it.
			if (parent_desc == Properties.Resources.String60 ||
				parent_desc == Properties.Resources.String61 ||
				parent_desc == Properties.Resources.String62)
			{
				SearchFormList searchForms = this.GetSearchFormsList(norneniaUserId, parent_desc);

				foreach (SearchForm sf in searchForms)
				{
					// The resource template is formatted with the archive as {0} and the form id
					// as {1}; a form with archive A and id 12 yields the template with A and 12
					// filled in.
					string url = Properties.Resources.String63;
					url = String.Format(url, sf.Archive, sf.ID.ToString());

					// Wir geben den Usertyp als description weiter nach oben, damit wir im SearchBoxClient wissen unter welchem Punkt, welche Abfragen angezeigt werden sollen.
					nodes.Add(new UserTreeNode(new UserNodeData(usertype, sf.Name, url)));
				}
				Logger.Log.Debug(Properties.Resources.String64 + nodes.Count.ToString() + Properties.Resources.String65);
			}

			return nodes;
		}

		/// <summary>
		/// Two-step mapping: category id to user type string, then string to FormType2. An unknown
		/// id throws InvalidParentDescException before the database is touched.
		/// </summary>
		public SearchFormList GetSearchFormsList(NorneniaUserId norneniaUserId, string descid)
		{
			String formtype = getUsertypeFromDescid(descid);

			return GetSearchFormsList(norneniaUserId, SearchForm.GetFormTypeFromString(formtype));
		}

		/// <summary>
		/// Uses a connection from ConfigurationFileManager rather than DataAccess. Only the schema
		/// and the placeholder names returned by AddParameterIn are formatted into the SQL text as
		/// {0} to {3}; the user id, the form type string (ANSI, length 50) and the world group id
		/// travel as parameters.
		/// </summary>
		public List<SearchFormInfo> GetSearchFormsInternal(NorneniaUserId norneniaUserId, FormType2 formType)
		{
			List<SearchFormInfo> list = new List<SearchFormInfo>();

			using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (NorneniaDBCommand cmd = con.CreateCommand(null))
				{
					string query = Properties.Resources.String66;

					query = String.Format(query
						, ConfigurationFileManager.NorneniaDbSchema
						, cmd.AddParameterIn(Properties.Resources.String55, DbType.Int32, norneniaUserId.Value)
						, cmd.AddParameterIn(Properties.Resources.String12, DbType.AnsiString, SearchForm.GetStringFormType(formType), 50)
						, cmd.AddParameterIn(Properties.Resources.String67, DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId));

					cmd.CommandText = query;
					using (IDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							// One SearchFormInfo per row, in reader order; no de-duplication
							// happens here, unlike GetSearchFormsList.
							list.Add(new SearchFormInfo(
								ConvertValue<int>(reader, Properties.Resources.String42),	// id
								ConvertValue<string>(reader, Properties.Resources.String3),		// name
								ConvertValue<string>(reader, Properties.Resources.String4),		// description
								ConvertValue<int>(reader, Properties.Resources.String68)		// hierarchy id
							));
						}
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Same pattern as GetSearchFormsInternal, but the form type is fixed to Storage and no
		/// group parameter is bound.
		/// </summary>
		public List<SearchFormInfo> GetSavedQueries(NorneniaUserId norneniaUserId)
		{
			List<SearchFormInfo> list = new List<SearchFormInfo>();

			using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (NorneniaDBCommand cmd = con.CreateCommand(null))
				{
					string query = Properties.Resources.String69;

					query = String.Format(query
						, ConfigurationFileManager.NorneniaDbSchema
						, cmd.AddParameterIn(Properties.Resources.String55, DbType.Int32, norneniaUserId.Value)
						, cmd.AddParameterIn(Properties.Resources.String12, DbType.AnsiString, SearchForm.GetStringFormType(FormType2.Storage), 50));

					cmd.CommandText = query;
					using (IDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							list.Add(new SearchFormInfo(
								ConvertValue<int>(reader, Properties.Resources.String42),	// id
								ConvertValue<string>(reader, Properties.Resources.String3),		// name
								ConvertValue<string>(reader, Properties.Resources.String4),		// description
								ConvertValue<int>(reader, Properties.Resources.String68)		// hierarchy id
							));
						}
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Same pattern with the form type fixed to RecentQueries.
		/// </summary>
		public List<SearchFormInfo> GetRecentQueries(NorneniaUserId norneniaUserId)
		{
			List<SearchFormInfo> list = new List<SearchFormInfo>();

			using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (NorneniaDBCommand cmd = con.CreateCommand(null))
				{
					string query = Properties.Resources.String70;

					query = String.Format(query
						, ConfigurationFileManager.NorneniaDbSchema
						, cmd.AddParameterIn(Properties.Resources.String55, DbType.Int32, norneniaUserId.Value)
						, cmd.AddParameterIn(Properties.Resources.String12, DbType.AnsiString, SearchForm.GetStringFormType(FormType2.RecentQueries), 50));

					cmd.CommandText = query;
					using (IDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							list.Add(new SearchFormInfo(
								ConvertValue<int>(reader, Properties.Resources.String42),	// id
								ConvertValue<string>(reader, Properties.Resources.String3),		// name
								ConvertValue<string>(reader, Properties.Resources.String4),		// description
								ConvertValue<int>(reader, Properties.Resources.String68)		// hierarchy id
							));
						}
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Reads full SearchForm objects through DataAccess, so it depends on initialized. After
		/// shutdown _dataaccess is null and this call throws NullReferenceException.
		/// </summary>
		public SearchFormList GetSearchFormsList(NorneniaUserId norneniaUserId, FormType2 formType)
		{
			SearchFormList sflist = new SearchFormList();

			using (NorneniaDBConnection con = this._dataaccess.NorneniaConnect())
			{
				Logger.Log.Info(Properties.Resources.String71);

				// RecentQueries gets one clause resource and every other type gets another; the
				// chosen clause is handed to whichever command builder the switch picks.
				string publishedClause = "";
				if (formType == FormType2.RecentQueries) publishedClause = Properties.Resources.String72;
				else publishedClause = Properties.Resources.String3;

				using (NorneniaDBCommand cmd = con.CreateCommand(null))
				{
					// Each builder creates the command text and its named parameters, and the
					// values are then set by name. Published binds user and world group,
					// HiddenPublished adds the form type, and every other type binds user and form
					// type.
					switch (formType)
					{
						case FormType2.Published:
							this._dataaccess.CmdGetPublicSearchForms(cmd, publishedClause);
							cmd.SetParamValue(Properties.Resources.String55, norneniaUserId.Value);
							cmd.SetParamValue(Properties.Resources.String45, HierarchyModule.HierarchyModule.NorneniaWorldGroupId);
							break;

						case FormType2.HiddenPublished:
							this._dataaccess.CmdGetHiddenPublicSearchForms(cmd, publishedClause);
							cmd.SetParamValue(Properties.Resources.String55, norneniaUserId.Value);
							cmd.SetParamValue(Properties.Resources.String45, HierarchyModule.HierarchyModule.NorneniaWorldGroupId);
							cmd.SetParamValue(Properties.Resources.String12, SearchForm.GetStringFormType(formType));
							break;

						default:
							this._dataaccess.CmdGetSearchFormList(cmd, publishedClause);
							cmd.SetParamValue(Properties.Resources.String55, norneniaUserId.Value);
							cmd.SetParamValue(Properties.Resources.String12, SearchForm.GetStringFormType(formType));
							break;
					}

					// Search ids already taken, so the first row for an id wins. Rows with ids 5,
					// 7, 5 give forms 5 and 7; the lookup is linear, so cost grows with the square
					// of the row count.
					ArrayList linkIDs = new ArrayList();

					using (IDataReader reader = cmd.ExecuteReader())
					{
						// Ordinals are resolved once before the loop. A missing column makes
						// GetOrdinal throw outside the per-row try, which fails the whole call.
						int searchIDcolumn = reader.GetOrdinal(Properties.Resources.String42);
						int userColumn = reader.GetOrdinal(Properties.Resources.String43);
						int nameColumn = reader.GetOrdinal(Properties.Resources.String3);
						int archiveColumn = reader.GetOrdinal(Properties.Resources.String44);
						int hierarchyIDColumn = reader.GetOrdinal(Properties.Resources.String68);
						int typeColumn = reader.GetOrdinal(Properties.Resources.String12);
						int descriptionColumn = reader.GetOrdinal(Properties.Resources.String4);
						int publishidColumn = reader.GetOrdinal(Properties.Resources.String5);
						int displayFirstDocColumn = reader.GetOrdinal(Properties.Resources.String47);
						int searchControlsColumn = reader.GetOrdinal(Properties.Resources.String11);
						int resultModeTypeColumn = reader.GetOrdinal(Properties.Resources.String48);
						int guidColumn = reader.GetOrdinal(Properties.Resources.String46);

						while (reader.Read())
						{
							// A row that fails conversion is logged and skipped without stopping
							// the list. If it fails after its id is recorded, later rows with that
							// id are skipped as well.
							try
							{
								int searchID = ConvertValue<int>(reader, searchIDcolumn, 0);
								if (linkIDs.Contains(searchID)) continue;

								Logger.Log.Info(Properties.Resources.String73 + searchID);

								linkIDs.Add(searchID);

								SearchForm sfNew = new SearchForm();

								sfNew.ID = searchID;
								sfNew.User = ConvertValue<string>(reader, userColumn, "");
								sfNew.Name = ConvertValue<string>(reader, nameColumn, "");
								sfNew.Archive = ConvertValue<string>(reader, archiveColumn, "");
								sfNew.HierarchyID = ConvertValue<int>(reader, hierarchyIDColumn, 0);
								string dbtype = ConvertValue<string>(reader, typeColumn, "");
								sfNew.Description = ConvertValue<string>(reader, descriptionColumn, "");
								sfNew.Published = ConvertValue<bool>(reader, publishidColumn, false);
								sfNew.DisplayFirstDoc = ConvertValue<bool>(reader, displayFirstDocColumn, false);
								sfNew.FormType = SearchForm.GetFormTypeFromString(dbtype);

								// Only stored and recent queries carry serialized search controls;
								// other forms keep whatever SearchForm sets by default.
								if (sfNew.FormType == SearchBoxCommon.FormType2.Storage || sfNew.FormType == SearchBoxCommon.FormType2.RecentQueries)
								{
									string controls = ConvertValue<string>(reader, searchControlsColumn, "");
									sfNew.searchControls = SearchFormControls.deserialize(controls);
								}
								// A null column reads as 0, which is then cast to ResultModeType.
								sfNew.ResultModeType = (ResultModeType)ConvertValue<int>(reader, resultModeTypeColumn, 0);
								sfNew.GUID = ConvertValue<int>(reader, guidColumn, 0);

								Logger.Log.Info(Properties.Resources.String74 + sfNew.Name);

								sflist.Add(sfNew);
							}
							catch (Exception e)
							{
								Logger.Log.Error(Properties.Resources.String75, e);
							}
						}
					}
				}
			}

			return sflist;
		}

		/// <summary>
		/// With a null connection, opens the configured one for the call and disposes it
		/// afterwards, passing no transaction even if trans was given. A caller-supplied connection
		/// is used with trans and is not disposed here.
		/// </summary>
		public SearchFormList GetAllSearchForms(NorneniaDBConnection con, IDbTransaction trans, string schema)
		{
			if (con == null)
				using (con = ConfigurationFileManager.NorneniaDbConnection)
					return this._dataaccess.GetAllSearchForms(con, null, schema);
			else
				return this._dataaccess.GetAllSearchForms(con, trans, schema);
		}

		public void ImportSearchForm(NorneniaDBConnection con,
			IDbTransaction trans, String schema, Nornenia.API.Loader.IComponent component, LoaderImportArguments loaderImportArguments = null)
		{
			// Throws InvalidCastException if the component is not a SearchForm.
			SearchForm sf = (SearchForm)component;
			this._dataaccess.ImportSearchForm(con, trans, schema, sf);
		}
		#endregion
		#region For Assigned queries
		public void ImportUserFormAssignment(NorneniaDBConnection con, IDbTransaction trans, string schema,
							Nornenia.API.Loader.IComponent component, NorneniaUser currentUser = null, LoaderImportArguments loaderImportArguments = null)
		{
			// The cast still throws InvalidCastException when the component is not a
			// UserFormAssignment.
			UserFormAssignment userformassignment = (UserFormAssignment)component;
			// Nothing to do
		}

		public UserFormAssignments GetFormsAssignmentsToGroups()
		{
			return this._dataaccess.GetFormsAssignmentsToGroups();
		}
		#endregion
		/// <summary>
		/// Maps each category id to its user type: String60 to String8, String61 to String9,
		/// String62 to String10. Null or any other id throws InvalidParentDescException.
		/// </summary>
		private string getUsertypeFromDescid(String parentDescId)
		{
			if (parentDescId != null)
			{
				if (parentDescId == Properties.Resources.String60)
					return Properties.Resources.String8;
				if (parentDescId == Properties.Resources.String61)
					return Properties.Resources.String9;
				if (parentDescId == Properties.Resources.String62)
					return Properties.Resources.String10;
			}

			throw new InvalidParentDescException();
		}
		#region Interface IModuleModel
		/// <summary>
		/// Module id; Search also uses it as the sender id of the message it sends.
		/// </summary>
		public String id
		{
			get { return Properties.Resources.String76; }
		}

		/// <summary>
		/// The root id, then each category id followed by its user type, which are the same pairs
		/// getUsertypeFromDescid maps.
		/// </summary>
		public StringCollection descriptions()
		{
			StringCollection dd = new StringCollection();

			dd.Add(Properties.Resources.String58);
			dd.Add(Properties.Resources.String60);
			dd.Add(Properties.Resources.String8);
			dd.Add(Properties.Resources.String61);
			dd.Add(Properties.Resources.String9);
			dd.Add(Properties.Resources.String62);
			dd.Add(Properties.Resources.String10);

			return dd;
		}

		public Type services()
		{
			return typeof(Services);
		}

		#endregion

		public static SearchBoxModule instance()
		{
			return Instance;
		}

		public static SearchBoxModule Instance
		{
			get { return SearchBoxModule._instance; }
		}

		/// <summary>
		/// Returns a new Services object on each call; nothing is cached.
		/// </summary>
		public static Services GetServices()
		{
			return new Services();
		}

		/// <summary>
		/// The first call always registers. Once an instance exists, only a manager whose runtime
		/// type name is HierarchyModule.HierarchyModule may re-initialize; any other is logged and
		/// ignored. The lock is taken on this object, not on the static field.
		/// </summary>
		public void initialized(IWorkplaceManager wpmanager)
		{
			lock (this)
			{
				if (null != _instance)
				{
					if (wpmanager.GetType().ToString() != "HierarchyModule.HierarchyModule")
					{
						Logger.Log.Warn(Properties.Resources.String77);
						return;
					}
				}
				this._wpmanager = wpmanager;
				this._defaultarchive = ConfigurationFileManager.SystemArchive;

				_dataaccess.initialized(this._wpmanager.dbtype(), this._wpmanager.dbconnectionstring());
				// Published last, so Instance never exposes a module whose DataAccess has not been
				// configured.
				_instance = this;
			}
		}

		/// <summary>
		/// Unlike initialized, runs without the lock and clears the static instance regardless of
		/// which object registered it.
		/// </summary>
		public void shutdown()
		{
			this._wpmanager = null;
			this._dataaccess = null;
			_instance = null;
		}

		/// <summary>
		/// Builds the hierarchy path from the form's hierarchy id, replaces the caller's form
		/// archive with the default archive, and sends the content downstream. Any failure,
		/// including a null form, is logged and rethrown as SearchFailedException.
		/// </summary>
		public void Search(NorneniaUserId norneniaUserId, string sessionId, SearchForm sf, Nornenia.API.ResultModeType rtype, Dictionary<int, string> sortValues)
		{
			try
			{
				ItemURI uri = new ItemURI();
				uri.HierarchyID = sf.HierarchyID;
				string path = uri.Url;

				sf.Archive = this._defaultarchive;

				SearchContent content = new SearchContent();
				content.searchForm = sf;
				content.Path = path;
				content.sessionID = sessionId;
				content.resultMode = rtype;
				content.sortValues = sortValues;

				Message m = new Message(sessionId, norneniaUserId, this.id, content);
				this.ProcessDownstream(ref m);
			}
			catch (Exception e)
			{
				Logger.Log.Error(Properties.Resources.String78, e);
				throw new SearchFailedException();
			}
		}

		/// <summary>
		/// Passes every field straight to DataAccess; no validation is done here.
		/// </summary>
		public void UpdateSearchForm(int sfID, string sfName, string sfDescription, bool showFirstDoc, bool enableEditingPK, int guid, FormType2 formType)
		{
			this._dataaccess.UpdateSearchForm(sfID, sfName, sfDescription, showFirstDoc, enableEditingPK, guid, formType);
		}

		/// <summary>
		/// Passed straight to DataAccess; like the other DataAccess calls, it throws
		/// NullReferenceException after shutdown.
		/// </summary>
		public void UpdateRecentQuery(SearchForm sf)
		{
			this._dataaccess.UpdateRecentQuery(sf);
		}
	}
	#endregion
}
