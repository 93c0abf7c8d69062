/*
 * Acts as the workplace's result-box plugin, with three jobs. It caches the latest search result
 * for each session from messages passing down the module chain. It answers tree-browsing and path
 * lookups by sending a SearchContent message upstream and reading the Result from the returned
 * payload. It also reads and writes item notes and a per-user document basket in the Nornenia
 * database. The per-session cache is shared by DownstreamWork and the get/set/clear/logoff
 * methods, and the static currentInstance is set only by the first call to initialized. Each
 * database method opens its own connection and builds SQL from resource fragments around the
 * configured schema prefix. AddItemToDocBasket relies on GenerateNewBasketItemOrder and
 * AreItemsInBasket, and SaveItemNotes uses GetItemNotes to choose between insert and update.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Data;
using System.IO;
using System.Text;
using log4net;
using wpcommon;
using wpcommon.communication;
using Nornenia;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Archive.API;
using workplace.plugin;

namespace workplace.resultbox
{
	/// <summary>
	/// This module has a very simple responsibility. It takes requests for the
	/// result data from the upper layer objects and forwards those requests to
	/// the data layer objects and then forwards the response data back to the
	/// requester. The process for non-data interface communications does not involve
	/// this class.
	/// </summary>
	[workplace.plugin.WorkplaceModelPlugin]
    public class ResultBoxModule : wpcommon.communication.IModuleProcessing, IModuleModel
	{
		/// <summary>
		/// Loads the localized strings used for node captions from the resource set named by
		/// Resource.WORKPLACE_RESULT_BOX, found in the assembly that defines this class.
		/// </summary>
		public ResultBoxModule()
		{
			// setup resources
			resourceManager = new ResourceManager(Resource.WORKPLACE_RESULT_BOX, Assembly.GetAssembly( base.GetType()));
		}

		readonly static ILog log = LogManager.GetLogger(Resource.LOGGERNAME);
		/// <summary>
		/// Holds the first instance passed to initialized; Instance and instance() return it, or
		/// null until initialized has run.
		/// </summary>
		private static ResultBoxModule currentInstance = null;
		/// <summary>
		/// Assigned only on the instance that wins in initialized; later instances keep null here.
		/// </summary>
		private IWorkplaceManager pluginManager = null;

		//stores the latest searchresult. user based - key is sessionID
		private SafeDictionary<string, object> currentResults = new SafeDictionary<string, object>();// key is sessionid

		/// <summary>
		/// Supplies the root node description and the default caption used when a row's caption
		/// cannot be read.
		/// </summary>
		private ResourceManager resourceManager = null;
		

		#region ModuleProcessing
		protected override void UpstreamWork(ref Message m)
		{
		}
		/// <summary>
		/// Caches results travelling down the chain, keyed by the session id inside the result's
		/// search content, so getcurrentresult and getcurrentflatresult can return them later.
		/// </summary>
		protected override void DownstreamWork(ref Message m)
		{
			log.Debug ("DownstreamWork: " + m.Origin);
			// The test compares exact types, so a subclass of Result is not cached. A Result is
			// kept when it comes from the UI toolkit or the expert layer.
			if (m.Payload.GetType() == typeof(Ixvavik.Result))
			{
				if (m.Origin == LayerIDs.UIToolkit || m.Origin == LayerIDs.Expert)
				{
					Ixvavik.Result r = (Ixvavik.Result)m.Payload;
					currentResults[r.searchcontent.sessionID] = r;
				}
			}
			// A FlatResult is kept only when it comes from the UI toolkit. It replaces any Result
			// already cached for the same session, because both kinds share one slot per session.
			if (m.Payload.GetType() == typeof(Ixvavik.FlatResult))
			{
				if (m.Origin == LayerIDs.UIToolkit)
				{
					Ixvavik.FlatResult r = (Ixvavik.FlatResult)m.Payload;
					currentResults[r.SearchContent.sessionID] = r;
				}
			}
		}
		#endregion ModuleProcessing


		#region ModelPluginInterface
		/// <summary>
		/// Drops the session's cached result; a session with nothing cached is left unchanged.
		/// </summary>
		public void logoff(NorneniaUserId norneniaUserId, string sessionId) {
			// remove the currentResult of this user/sessionID
			bool removed = currentResults.Remove(sessionId);
		}

		/// <summary>
		/// The root node has an empty key, so a getkids call made with it returns null because of
		/// the key-length check below.
		/// </summary>
		public UserTreeNode rootnode() {
              // root node of this function
              String rootnodetext = resourceManager.GetString(Resource.WORKPLACE_RESULT_BOX_DESCRIPTION);
              UserTreeNode rootnode = new UserTreeNode(new UserNodeData(Resource.WORKPLACE_RESULT_BOX_ID,rootnodetext,""));
              return rootnode;
		}

		/// <summary>
		/// Builds child tree nodes for a result-box node by requesting the node's path upstream and
		/// turning each row of the returned Kids table into a node.
		/// </summary>
		public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, string descid, string key) {
			log.Debug(string.Format("descid={0}, key={1}", descid, key));
			// Nodes created below carry descid "Results", which is also this module's id, so
			// expanding them comes back to this branch with their stored path as key. Any other
			// descid returns null.
			if (descid == Resource.WORKPLACE_RESULT_BOX_ID  || descid == "Results") {
				// Create a collection that will hold the results. 		
				TreeNode.TreeNodeCollection results = null;
				{
					string keyStr = key;
					// With an empty key, results stays null and null is returned, the same as when
					// the result has no kids level.
					if (keyStr.Length > 0)
					{
						SearchBoxCommon.SearchContent sc = new SearchBoxCommon.SearchContent();
						sc.Path = keyStr;
						// The configuration chooses whether the upstream request asks for the
						// XML-style Result or the flat form.
						ResultContent rc = wpcommon.ConfigurationFileManager.IsXMLResult ? (ResultContent)ResultContent.Result : (ResultContent)ResultContent.Flat;
						Message m = new Message(sessionId, norneniaUserId, id, (object)sc, rc, false);
						base.ProcessUpstream(ref m);
						// The payload is cast to Result whichever content type was requested.
						Ixvavik.Result r = (Ixvavik.Result)m.Payload;
						if (r.HasKidsLevel)
						{
							log.Debug(string.Format("getkids: descid={0}, key={1}", descid, key));
							results = new TreeNode.TreeNodeCollection();
							DataColumn captionColumn;
							string strNodeCaptionPreFix = "";
							HierarchyModule.Services hms = HierarchyModule.HierarchyModule.GetServices();
							// The table's extended properties name the item type; the hierarchy
							// service uses it to find a display format for this user.
							string iid = r.Kids.ExtendedProperties[Resource.IIDCOLUMNNAME].ToString();
							SearchBoxCommon.ResultFormat3 iidFormat = hms.GetResultFormat(norneniaUserId, iid);
							// With a format, the caption column is the one it names, or null when
							// it names none, and its prefix is put before every caption. Without a
							// format, the third column (index 2) is used with no prefix.
							if (iidFormat != null)
							{
								captionColumn = (iidFormat.NodeCaptionColumnname != null ? r.Kids.Columns[iidFormat.NodeCaptionColumnname] : null);
								strNodeCaptionPreFix = iidFormat.NodeCaptionPreFix;
							}
							else
							{
								captionColumn = r.Kids.Columns[2];	// put this as default
							}
							// The URI column gives each node's key, which becomes the path of the
							// next getkids request.
							DataColumn hrefColumn = r.Kids.Columns[Resource.URICOLUMNNAME];
							log.Debug(iidFormat != null ? iidFormat.displayName : iid);
							foreach (DataRow row in r.Kids.Rows)
							{
								// Starts with the localized default so that a row whose caption
								// cell cannot be read still gets a caption; the failure is logged
								// as a warning and the loop continues.
								string theCaption = resourceManager.GetString(Resource.WORKPLACE_RESULT_BOX_CAPTION);	
								try
								{
									theCaption = strNodeCaptionPreFix + row[captionColumn].ToString();	
								}
								catch (Exception e)
								{
									log.Warn ("Node Caption for " + r.Kids.TableName + " could not found from column " + captionColumn + ", use default");
								}
								string thePath = row[hrefColumn].ToString();
								// The node icon comes from the format when there is one, otherwise
								// null.
								results.Add(new UserTreeNode(new UserNodeData("Results", theCaption, thePath, iidFormat != null ? iidFormat.treenodeicon : null)));
							}
						}
					}
				}
				return results;
			}
			return null;
		}

		/// <summary>
		/// Lists the description ids this module answers to, in priority order.
		/// </summary>
		public StringCollection descriptions()
		{
			// this is the collection to return, in order of the importance of the description
			// independent of search position
			StringCollection rc = new StringCollection();

			int i1 = rc.Add("Results");
			int i2 = rc.Add(Resource.EMAILCAPTION);
			int i3 = rc.Add(Resource.WORKPLACE_RESULT_BOX_ID);
			int i4 = rc.Add(Resource.WORKPLACE_RESULT_BOX_CAPTION_ID);

			return rc;
		}

		public Type services()
		{
			// Return the type associated with our Data Access Services.
			return typeof(Services);
		}

		// Called immediately when the module instance is created.
		public void initialized(IWorkplaceManager wpmanager)
		{
			// Locks on the instance, but currentInstance is static, so two different instances
			// calling at once are not serialized against each other by this lock.
			lock(this)
			{
				// Only the first initialized instance is registered; any later call returns early
				// and leaves that instance without a plugin manager.
				if (currentInstance != null)
				{
					log.Debug(Resource.CANTCREATEMORETHANONEINSTANCEOFTHISCLASS);
					//We do allow more than one of these classes to be created. We don't see any 
					// compelling reason not to allow it. So if someone calls this event more than 
					// once we'll just ignore it.  
					return;
				}
				this.pluginManager = wpmanager;
				currentInstance = this;
			}
		}

		// Returns this module's id that needs to be unique.
		public string id {
			// Used as the origin id on upstream messages and as the descid on child nodes, which
			// is why getkids accepts "Results".
			get {
                return "Results";
			}
		}

		// returns the latest search result. we need the sessionID to determine which user wants/has the result
		public Ixvavik.Result getcurrentresult(string sessionId) {
			// The cast must match what is cached for the session: a FlatResult stored there makes
			// this throw. A missing key follows SafeDictionary's indexer behaviour.
			return(Ixvavik.Result)this.currentResults[sessionId];
		}

		public void setcurrenresult(Ixvavik.Result result, string sessionId)
		{
			this.currentResults[sessionId] = result;
		}

		public Ixvavik.FlatResult getcurrentflatresult(string sessionId)
		{
			// The flat counterpart of getcurrentresult. A Result cached for the session fails this
			// cast.
			return(Ixvavik.FlatResult)this.currentResults[sessionId];
		}

		// clear the latest search result. we need the sessionID to determine which user wants/has the result
		public void clearcurrentresult(string sessionId) {
			this.currentResults.Remove(sessionId);
		}

		//Browse a specific path
		public Ixvavik.Result browse(NorneniaUserId norneniaUserId, string sessionId, SearchBoxCommon.SearchContent sc)
		{
			// Sends the caller's search content upstream unchanged and returns whatever Result the
			// upper layers put into the payload.
			Message m = new Message(sessionId, norneniaUserId, this.id, sc);
			base.ProcessUpstream(ref m);
			return (Ixvavik.Result)m.Payload;
		}

		//Browse a specific path
		public Ixvavik.Result getresultbypath(NorneniaUserId norneniaUserid, string sessionId, string sepath, ResultContent resultContent, string orderKidsBy)
		{
			// Same lookup without explicit sort values.
			return this.getresultbypath(norneniaUserid, sessionId, sepath, resultContent, orderKidsBy, null);
		}

		//Browse a specific path
		public Ixvavik.Result getresultbypath(NorneniaUserId norneniaUserid, string sessionId, string sepath, ResultContent resultContent, string orderKidsBy, System.Collections.Generic.Dictionary<int,string> sortValues)
		{
			// An empty path skips the upstream request and returns null.
			if (sepath.Length > 0)
			{
				string sortDirection = "ASC";
				string sortProp = "";
				char[] sep = { '+' };
				if (orderKidsBy != null)
				{
					// orderKidsBy is "property" or "property+direction". For example, "name+DESC"
					// gives sortProp "name" and direction "DESC", and "name" alone keeps "ASC".
					// Only the first two '+'-separated parts are read.
					if (orderKidsBy.Contains("+"))
					{
						sortDirection = orderKidsBy.Split(sep)[1].ToString();
						sortProp = orderKidsBy.Split(sep)[0].ToString();
					} else {
						sortProp = orderKidsBy;
					}
				}
				
				SearchBoxCommon.SearchContent sc = new SearchBoxCommon.SearchContent();
				sc.Path = sepath;
				// A null or empty orderKidsBy sends an empty sort property, meaning no ordering by
				// a kid property is requested.
				if (orderKidsBy == null || orderKidsBy.ToString() == "") {
					sc.orderKidsBy = "";
				} else {
					sc.orderKidsBy = sortProp;
				}

				sc.sortValues = sortValues;
				Message m = new Message(sessionId, norneniaUserid, id, (object)sc, (ResultContent)resultContent, true);
				// Any direction other than exactly "DESC", including "desc", leaves
				// ChangeSortOrder at the value set by the Message constructor.
				if (sortDirection == "DESC")
				{
					m.ChangeSortOrder = false;
				}

				base.ProcessUpstream(ref m);

				return (Ixvavik.Result)m.Payload;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns null when no notes row exists or the stored value is empty; otherwise the stored
		/// bytes are read as UTF-8 JSON.
		/// </summary>
		public ItemNotes GetItemNotes( ItemURI itemUri )
		{
			ItemNotes result = null;
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
				{
					// The SQL is the start fragment, the schema prefix and the end fragment. The
					// value returned by AddParameterIn fills the {0} placeholder, so the item URI
					// is sent as a parameter and not as literal text.
					norneniaCmd.CommandText = String.Format( Resource.NOTES_SELECT_SQL_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.NOTES_SELECT_SQL_END,
						norneniaCmd.AddParameterIn( Resource.NOTES_COL_ITEMURI, System.Data.DbType.AnsiString, itemUri.ToString() ) );
					// ConvertValue falls back to null here, which covers a missing row or a
					// database null.
					byte[] dbValue = Nornenia.DB.DBAccess.ConvertValue<byte[]>( norneniaCmd.ExecuteScalar(), null );
					if ( dbValue != null && dbValue.Length > 0 )
					{
						string dbValueStr = Encoding.UTF8.GetString( dbValue );
						result = ItemNotes.FromJson( dbValueStr );
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Stores the notes as UTF-8 bytes of their JSON, with the current local time as timestamp.
		/// The argument order of the AddParameterIn calls decides which {n} placeholder each value
		/// fills.
		/// </summary>
		public bool InsertItemNotes( ItemURI itemUri, ItemNotes itemNotes )
		{
			bool result = false;
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
				{
					norneniaCmd.CommandText = String.Format( Resource.NOTES_INSERT_SQL_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.NOTES_INSERT_SQL_END,
						norneniaCmd.AddParameterIn( Resource.NOTES_COL_UPDATETIMESTAMP, System.Data.DbType.DateTime, DateTime.Now ),
						norneniaCmd.AddParameterIn( Resource.NOTES_COL_ITEMURI, System.Data.DbType.AnsiString, itemUri.ToString() ),
						norneniaCmd.AddParameterIn( Resource.NOTES_COL_NOTES, System.Data.DbType.Binary, Encoding.UTF8.GetBytes( itemNotes.AsJson() ) ) );
					// True when at least one row was written.
					result = ( norneniaCmd.ExecuteNonQuery() > 0 );
				}
			}
			return result;
		}

		/// <summary>
		/// Its parameters are in a different order from the insert, matching the placeholders in
		/// the update fragments.
		/// </summary>
		public bool UpdateItemNotes( ItemURI itemUri, ItemNotes itemNotes )
		{
			bool result = false;
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
				{
					norneniaCmd.CommandText = String.Format( Resource.NOTES_UPDATE_SQL_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.NOTES_UPDATE_SQL_END,
						norneniaCmd.AddParameterIn( Resource.NOTES_COL_NOTES, System.Data.DbType.Binary, Encoding.UTF8.GetBytes( itemNotes.AsJson() ) ),
						norneniaCmd.AddParameterIn( Resource.NOTES_COL_UPDATETIMESTAMP, System.Data.DbType.DateTime, DateTime.Now ),
						norneniaCmd.AddParameterIn( Resource.NOTES_COL_ITEMURI, System.Data.DbType.AnsiString, itemUri.ToString() ) );
					result = ( norneniaCmd.ExecuteNonQuery() > 0 );
				}
			}
			return result;
		}

		/// <summary>
		/// Decides between insert and update by reading the existing notes first. A stored row with
		/// an empty value reads as absent, so an insert is tried for it.
		/// </summary>
		public bool SaveItemNotes( ItemURI itemUri, ItemNotes itemNotes )
		{
			// query to determine if this record already exists
			bool exists = ( GetItemNotes( itemUri ) != null );
			// if record already exists, update, otherwise, add
			if ( !exists )
				return InsertItemNotes( itemUri, itemNotes );
			else
				return UpdateItemNotes( itemUri, itemNotes );
		}

		/// <summary>
		/// Adds a document to the end of the user's basket and returns false when its EID is
		/// already there.
		/// </summary>
		public bool AddItemToDocBasket(int userID, Nornenia.API.Result.DocumentRow item)
		{
			// Runs before the duplicate check and renumbers the user's existing basket items, so
			// that happens even when false is returned.
			int newBasketItemOrder = GenerateNewBasketItemOrder( userID );
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
                        {
				// An EID whose lookup throws also counts as present, so such an item is never
				// added.
				var eidList = AreItemsInBasket( userID, new List<string>{ item.Eid } );
				if ( eidList.Count > 0 )
                                        return false;
				using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
				{
					// NUM_CHILDREN carries the sort position from GenerateNewBasketItemOrder.
					// Thumbnail and breadcrumb use -1, and rendition and MIME type fall back to
					// database null when those properties are missing.
					string sqlInsert = String.Format( Resource.NOTES_INSERT_SQL_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_INSERT_BY_SP, norneniaCmd.AddParameterIn( "USERID", System.Data.DbType.Int32, userID ),
						norneniaCmd.AddParameterIn( "LINK", System.Data.DbType.String, System.Web.HttpUtility.UrlDecode(item.TextUri) ),
						norneniaCmd.AddParameterIn( "LINK_DISPLAY_NAME", System.Data.DbType.String, item.DocumentName ),
						norneniaCmd.AddParameterIn( "BASKET_ITEM_THUMBNAIL", System.Data.DbType.Int32, (int)-1 ),
						norneniaCmd.AddParameterIn( "TIMESTAMP_ADDED", System.Data.DbType.DateTime, DateTime.Now ),
						norneniaCmd.AddParameterIn( "BASKET_ITEM_BREADCRUMB", System.Data.DbType.Int32, (int)-1 ),
						norneniaCmd.AddParameterIn( "EID", System.Data.DbType.AnsiString, item.Eid ),
						norneniaCmd.AddParameterIn( "STORAGE_PATH", System.Data.DbType.String, item.Properties[Nornenia.API.Property.PATH].Value.ToString() ),
						norneniaCmd.AddParameterIn( "ITEMTYPE", System.Data.DbType.Int32, (int)LinkType.File ),
						norneniaCmd.AddParameterIn( "DB_RENDITIONPATH", System.Data.DbType.Int32, item.Properties.Keys.Contains(Nornenia.API.Property.DB_RENDITION) ? (object)item.Properties[Nornenia.API.Property.DB_RENDITION].Value : System.DBNull.Value ),
						norneniaCmd.AddParameterIn( "MIMETYPE", System.Data.DbType.String, item.Properties.Keys.Contains(Nornenia.API.Property.MIMETYPE) ? (object)item.Properties[Nornenia.API.Property.MIMETYPE].Value : System.DBNull.Value ),
						norneniaCmd.AddParameterIn( "NUM_CHILDREN", System.Data.DbType.Int32, (int)newBasketItemOrder ) );
					norneniaCmd.CommandText = sqlInsert;
					int rows = norneniaCmd.ExecuteNonQuery();
					return ( rows > 0 );
				}
			}
		}

		/// <summary>
		/// Takes three steps on one connection: read a sort value tied to the removed item, delete
		/// the item, then pass that value to the position update for the user's file items.
		/// </summary>
		public void RemoveItemFromDocBasket( int docBasketItemID, int userID )
		{
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				// Stays -1 when the first query yields database null; a value that is not an
				// integer throws ApplicationException before anything is deleted.
				int sortPreviousBasketItemID = -1;
				using( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
				{
					norneniaCmd.CommandText = String.Format( Resource.BASKET_QUERY_RESET_BASKET_SORT_ORDER_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_RESET_BASKET_SORT_ORDER_END,
						norneniaCmd.AddParameterIn( Resource.COL_DOC_BASKET_ITEM_ID, DbType.Int32, docBasketItemID ),
						norneniaCmd.AddParameterIn( Resource.COL_LINK_TYPE, DbType.Int32, LinkType.File ) );
					object objSortPreviousBasketItemID = norneniaCmd.ExecuteScalar();
					if ( objSortPreviousBasketItemID.GetType() != typeof( DBNull ) )
					{
						if ( !int.TryParse( objSortPreviousBasketItemID.ToString(), out sortPreviousBasketItemID ) )
							throw new ApplicationException( Resource.BASKET_ITEM_NUMBER_INVALID );
					}
				}
	
				using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
				{
					norneniaCmd.CommandText = String.Format( Resource.BASKET_DELETE_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_RESET_BASKET_SORT_ORDER_END,
						norneniaCmd.AddParameterIn( Resource.COL_DOC_BASKET_ITEM_ID, DbType.Int32, docBasketItemID ),
						norneniaCmd.AddParameterIn( Resource.COL_LINK_TYPE, DbType.Int32, LinkType.File ) );
					norneniaCmd.ExecuteNonQuery();
				}

				using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand(  ) )
				{
					// Uses the value read in the first step as the new sort value parameter; the
					// row count is not checked.
					norneniaCmd.CommandText = String.Format( Resource.BASKET_QUERY_UPDATE_BASKET_POSITIONS_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_UPDATE_BASKET_POSITIONS_END,
						norneniaCmd.AddParameterIn( Resource.COL_USERID, DbType.Int32, userID ),
						norneniaCmd.AddParameterIn( Resource.COL_LINK_TYPE, DbType.Int32, LinkType.File ),
						norneniaCmd.AddParameterIn( Resource.COL_NEW_SORT_VALUE, DbType.Int32, sortPreviousBasketItemID ) );
					int rows = norneniaCmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Deletes all of the user's basket entries of the file link type with one statement.
		/// </summary>
		public void ClearDocBasket(int userID)
		{
			using( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				using( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand(  ) )
				{
					norneniaCmd.CommandText = String.Format( Resource.BASKET_DELETE_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_DELETE_END,
						norneniaCmd.AddParameterIn( Resource.COL_USERID, DbType.Int32, userID ),
						norneniaCmd.AddParameterIn( Resource.COL_LINK_TYPE, DbType.Int32, LinkType.File ) );
					norneniaCmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// True when the update touched at least one row; userID is not one of the parameters.
		/// </summary>
		public bool UpdateBasketItemBreadcrumb( int userID, int basketItemID, string breadcrumb )
		{
			bool result = false;
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
				{
					norneniaCmd.CommandText = String.Format( Resource.BASKET_QUERY_UPDATE_BASKET_BREADCRUMB_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_UPDATE_BASKET_BREADCRUMB_END,
						norneniaCmd.AddParameterIn( Resource.BASKET_COL_BREADCRUMB, DbType.String, breadcrumb ),
						norneniaCmd.AddParameterIn( Resource.COL_DOC_BASKET_ITEM_ID, DbType.Int32, basketItemID ) );
					if ( norneniaCmd.ExecuteNonQuery() > 0 )
						result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// The link type goes into the SQL as a literal integer format argument, while the user id
		/// is passed as a parameter.
		/// </summary>
		public List<string> GetBasketEIDs( int userID )
		{
			var result = new List<string>();
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
				{
					norneniaCmd.CommandText = String.Format( Resource.BASKET_QUERY_GET_BASKET_ITEMS + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_GET_BASKET_ITEMS_END,
						norneniaCmd.AddParameterIn( Resource.COL_USERID, DbType.Int32, userID ),
						(int)LinkType.File );
					using ( IDataReader reader = norneniaCmd.ExecuteReader() )
					{
						while ( reader.Read() )
							result.Add( reader[Resource.COL_EID].ToString() );
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the subset of eidList already in the user's basket, in input order; an empty
		/// input list returns an empty list without any query.
		/// </summary>
		public List<string> AreItemsInBasket( int userID, List<string> eidList )
		{
			var result = new List<string>();
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				foreach ( var eid in eidList )
				{
					using ( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand() )
					{
						// Here userID and the link type are placed into the text as format
						// arguments, and only the EID is a parameter. Each EID gets its own
						// command on the shared connection.
						string sqlQuery = String.Format( Resource.BASKET_QUERY_COUNT_ITEM_IN_BASKET + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_COUNT_ITEM_IN_BASKET_END,
							userID, norneniaCmd.AddParameterIn( Resource.COL_EID, DbType.AnsiString, eid ), (int)LinkType.File );
						norneniaCmd.CommandText = sqlQuery;
						try
						{
							int numMatchingItems = Convert.ToInt32( norneniaCmd.ExecuteScalar() );
							if ( numMatchingItems > 0 )
                                                		result.Add( eid );
						}
						catch ( Exception ex )	// eid is invalid
						{
							result.Add( eid );
						}
					}
				}
			}
			return result;
		}




		#endregion ModelPluginInterface

		#region Basket Implementation


		/// <summary>
		/// Computes the sort position for a new basket item and renumbers the existing ones in the
		/// same pass.
		/// </summary>
		private int GenerateNewBasketItemOrder( int userID )
		{
			// Stays 1 for a user whose maximum query yields database null; otherwise it becomes
			// the maximum plus one, and a value that is not an integer throws
			// ApplicationException.
			int sortNewItem = 1;
			using ( NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection )
			{
				using( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand(  ) )
				{
					norneniaCmd.CommandText = String.Format( Resource.BASKET_QUERY_GET_MAX_BASKET_ORDER_BY_USERID_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_GET_MAX_BASKET_ORDER_BY_USERID_END,
						norneniaCmd.AddParameterIn( Resource.COL_USERID, DbType.Int32, userID ),
						norneniaCmd.AddParameterIn( Resource.COL_LINK_TYPE, DbType.Int32, LinkType.File ) );
	
					object result = norneniaCmd.ExecuteScalar();
					if ( result != System.DBNull.Value )
					{
						if ( !int.TryParse( result.ToString(), out sortNewItem ) )
							throw new ApplicationException( Resource.BASKET_ORDER_INVALID );
						++sortNewItem;
					}
				}
			
				// Each row returned here is given the next position in turn. For example, with a
				// maximum of 3 and two rows, those rows get 4 and 5 and the method returns 6.
				using( NorneniaDBCommand norneniaCmd = norneniaDb.CreateCommand(  ) )
				{
					norneniaCmd.CommandText = String.Format( Resource.BASKET_QUERY_GET_ITEMS_IN_BASKET_BY_USERID_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_GET_ITEMS_IN_BASKET_BY_USERID_END,
						norneniaCmd.AddParameterIn( Resource.COL_USERID, DbType.Int32, userID ),
						norneniaCmd.AddParameterIn( Resource.COL_LINK_TYPE, DbType.Int32, LinkType.File ) );
					using ( IDataReader reader = norneniaCmd.ExecuteReader() )
					{
						while( reader.Read() )
						{
							int docBasketItemID = Nornenia.DB.DBAccess.ConvertValue<int>( reader, Resource.COL_DOC_BASKET_ITEM_ID );
							using( NorneniaDBCommand norneniaCmd2 = norneniaDb.CreateCommand(  ) )
							{
								// A second command runs on the same connection while the reader
								// from the outer query is still open.
								norneniaCmd2.CommandText = String.Format( Resource.BASKET_QUERY_SET_BASKET_POS_BY_ID_START + ConfigurationFileManager.NorneniaDbSchemaDot + Resource.BASKET_QUERY_SET_BASKET_POS_BY_ID_END,
									norneniaCmd2.AddParameterIn( Resource.COL_NEW_SORT_VALUE, DbType.Int32, sortNewItem ),
									norneniaCmd2.AddParameterIn( Resource.COL_DOC_BASKET_ITEM_ID, DbType.Int32, docBasketItemID ) );
								norneniaCmd2.ExecuteNonQuery();
								++sortNewItem;
							}
						}
					}
				}
			}
			// The value after the last renumbered row, or the starting value when no rows were
			// returned.
			return sortNewItem;
		}
		#endregion Basket Implementation
		#region package code to create modular objects

		/// <summary>
		/// Not implemented; every call throws NotImplementedException, as do CreateZip and
		/// CreatePdf.
		/// </summary>
		public string[] CreateSingle(string userName, string userId, Content[] conts, bool anno)
		{
			// package a single file
			throw new NotImplementedException( Resource.NOT_IMPLEMENTED );
		}

		public string CreateZip(string userName, string userId, Content[] conts, bool anno)
		{
			// package multiple files and compress them
			throw new NotImplementedException( Resource.NOT_IMPLEMENTED );
		}

		public string CreatePdf(string userName, string userId, Content[] conts, bool anno)
		{
			// package multiple files into a pdf
			throw new NotImplementedException( Resource.NOT_IMPLEMENTED );
		}

		/// <summary>
		/// A fresh GUID on each call gives a new subdirectory under the user's part of the mail
		/// temp directory; Create is called before it is returned.
		/// </summary>
		public static DirectoryInfo GetUserGuidTempDirectory(string userName)
		{
			// create temp directory if it doesn't exist
			DirectoryInfo userTempDir = MailTempDirectory.GetSubdirectory( userName, "Temp", Guid.NewGuid().ToString() );
			userTempDir.Create();
			return userTempDir;
		}

		/// <summary>
		/// Built from the system temp path plus the result-box folder name on every read; this
		/// getter does not create the folder.
		/// </summary>
		public static DirectoryInfo MailTempDirectory
		{
			get
			{
				//use the windows temp-dir
				DirectoryInfo tempDirInfo = new DirectoryInfo (Path.GetTempPath());
				return tempDirInfo.GetSubdirectory( Resource.WORKPLACERESULTBOX );
			}
		}

		#endregion package code to create modular objects
		/// <summary>
		/// Returns null until an instance has been initialized.
		/// </summary>
		public static ResultBoxModule instance()
		{
			return ResultBoxModule.Instance;
		}
		public static ResultBoxModule Instance {
			get {
				return currentInstance;
				}
		}
		/// <summary>
		/// Returns a new Services object on each call; none is shared.
		/// </summary>
		public static Services GetServices()
		{
			// create a new Services object to return
			return new Services();
		}

		public void shutdown()
		{
			// No shutdown code, but if any used later, stop all the
			// listener threads, release the intefaces, and release the IDE1.CommunicationsInterfaces.
		}

		/// <summary>
		/// The NodePath overload yields no children for any input.
		/// </summary>
		public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath nodepath) {
			return null;
		}

		/// <summary>
		/// Reports no dependent modules.
		/// </summary>
		public StringCollection dependentmodules()
		{
			return null;
		}
}
}
