/*
 * Implements the myDesk workplace module: it supplies a tree root with four fixed child nodes, and
 * keeps link records of several link types (desk, subscription and others) in the PAMRECENTDOCS
 * table. It also reads archive data such as stamps, document versions and user properties, and
 * lists a document's form properties filtered by read rights. It creates repository and level
 * tables and views through database procedures. initialized must run first, because it builds the
 * DataAccess object that many link queries use, optionally starts the automatic undo-checkout
 * service, and publishes the object as the static Instance. Link methods either open their own
 * connection or share a caller's connection and transaction, which lets AddElementLink and
 * UserRemoveSubscription change links and item statuses in one transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Resources;
using System.Text;

using Nornenia.API;

using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;

using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

using workplace;
using workplace.plugin;
using workplace.AccessControlModule;
using workplace.searchboxmodule;

using log4net;

using HierCommon = HierarchyCommon;
using inPoint.Common;

using Nornenia.Unify.Common;

namespace workplace.server.docdeskmodule
{
    [WorkplaceModelPlugin]
    public partial class DocDeskModule : IModuleModel
    {
        #region Fields

        /// <summary>
        /// Shared log4net logger, used for the initialization message, the user-property debug line
        /// and the DDL errors; the link and property methods write through wpcommon.Logger.Log
        /// instead.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("Workplace,Server,DocDeskModule");

        /// <summary>
        /// Manager handed over in initialized; its schema, database type and connection string are
        /// what configure _dataAccess.
        /// </summary>
        private IWorkplaceManager _workplaceManager;
        /// <summary>
        /// Static singleton slot, assigned at the end of initialized and returned by Instance and
        /// instance(). Once it is non-null, later initialized calls return at once, so only the
        /// first object to run initialized gets its fields configured.
        /// </summary>
        private static DocDeskModule _docDeskModule;
        /// <summary>
        /// Created in initialized; DocumentExists, ChangeElementLinkType, AddElementLink,
        /// UserRemoveSubscription, RemoveElementLink and GetElementLinks all read it, so they need
        /// initialized to have completed on this object.
        /// </summary>
        private DataAccess _dataAccess;

        //Werden die nicht committeten Checkouts ausgecheckt
        private bool m_UseAutomaticUndoCheckOut = false;
        /// <summary>
        /// Created and started only when the configuration flag is true; shutdown checks the same
        /// flag before calling Stop, so the flag and this field have to stay in step.
        /// </summary>
        private Ixvavik.AutomaticUndoCheckOutSV m_AutomaticUndoCheckOutSV;

        #endregion

        #region public interface
	    
        /// <summary>
        /// Returns the three descids Repository, Description and User; getkids also creates Group
        /// and History nodes, which this list does not contain.
        /// </summary>
        public StringCollection descriptions() {
            StringCollection retsc = new StringCollection();
            //descriptions are used in event service until we add events selector to level
            int id = retsc.Add("myDesk~Repository");
            id = retsc.Add("myDesk~Description");
            id = retsc.Add("myDesk~User");
		
            return retsc;
        }
	
        /// <summary>
        /// Builds the module's top node with descid myDesk~Repository, which is exactly the key
        /// getkids tests before it returns the four child nodes; the caption is the DESK_NAME
        /// resource string.
        /// </summary>
        public UserTreeNode rootnode() {
	
            ResourceManager rm;
            // The base name has to match the embedded Strings resources in the assembly that
            // contains this type; if that resource set is missing, GetString throws
            // MissingManifestResourceException rather than returning null.
            rm = rm = new ResourceManager("DocDeskModule.Resources.Strings", System.Reflection.Assembly.GetAssembly(GetType()));
          
            string name = rm.GetString("DESK_NAME");
		
            UserTreeNode n = new UserTreeNode(new UserNodeData("myDesk~Repository", name, ""));
		
            n.data.fetched = true;                   //no extra data to load
            return n;
        }
	
        /// <summary>
        /// Answers child requests from the tree: only a path whose last descid is the repository
        /// node gets children, and any other path returns null, meaning no children.
        /// </summary>
        public TreeNode.TreeNodeCollection  getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath np) {

             ResourceManager rm =null;

            try 
            {
                string localization_location = "DocDeskModule.Resources.Strings";
                rm = new ResourceManager(localization_location, System.Reflection.Assembly.GetAssembly(GetType()));
                string test = rm.GetString("DESK_DESCR");
                } catch (Exception ex) { string a = ex.Message; }
          

            //policy. As we want to support multiple instances of a module type we have to use at least one extra node per instance
            //that also has the advantage that we can add some own logic to the module
		
            //this is the root of our instance nodes
            if (np.lastdescid() == "myDesk~Repository") {
                // The collection keeps the nodes in the order User, Group, Description, History;
                // each caption is looked up in the same resource manager that the probe above
                // created.
                TreeNode.TreeNodeCollection  kids = new TreeNode.TreeNodeCollection ();
			
                // Marked fetched like the root in rootnode, so no extra data is loaded for these
                // leaf nodes; each descid starts with the module id myDesk.
                UserTreeNode n = new UserTreeNode(new UserNodeData("myDesk~User", rm.GetString("DESK_USER"), ""));
                n.data.fetched = true;
                kids.Add(n);

                n = new UserTreeNode(new UserNodeData("myDesk~Group", rm.GetString("DESK_GROUP"), ""));
                n.data.fetched = true;
                Int32 user = kids.Add(n);
                
                n = new UserTreeNode(new UserNodeData("myDesk~Description", rm.GetString("DESK_DESCR"), ""));
                n.data.fetched = true;
                kids.Add(n);

                n = new UserTreeNode(new UserNodeData("myDesk~History", rm.GetString("DESK_HIST"), ""));
                n.data.fetched = true;
                Int32 group = kids.Add(n);
                return kids;
            }

            return null;                //no children
        }

        /// <summary>
        /// One-time setup: the first call configures data access from the manager's settings, reads
        /// the undo-checkout flag, starts the service if it is enabled, and only then publishes
        /// this object as the singleton.
        /// </summary>
        public void initialized(IWorkplaceManager wpmanager) {

            lock (this) {
                // A non-null singleton means setup already ran on some object; returning here
                // leaves this object's _dataAccess and flag unset, so callers should work through
                // Instance.
                if (DocDeskModule._docDeskModule != null) {
                  
                    return;
                }
                Logger.Info("DocDeskModule @ initialized");

                this._workplaceManager = wpmanager;

                _dataAccess = new DataAccess();
                // DataAccess is set up before the singleton is published, since code that reaches
                // the module through Instance expects _dataAccess to be ready.
                _dataAccess.initialized(wpmanager.dbschema(), wpmanager.dbtype(), wpmanager.dbconnectionstring());

                // The setting is looked up in the configuration section named after the service
                // type's full name, under the key AutomaticUndoCheckOut, with null as the default.
                String value = wpcommon.ConfigurationFileManager.GetSectionSetting(typeof(Ixvavik.AutomaticUndoCheckOutSV).FullName, "AutomaticUndoCheckOut", null);
                if (!String.IsNullOrEmpty(value))
                {
                    // Case-insensitive comparison: "true", "True" or "TRUE" enable the service,
                    // any other non-empty text turns it off, and an empty or missing value keeps
                    // the default false.
                    m_UseAutomaticUndoCheckOut = (String.Compare(value, "true", true) == 0);
                }

                if (m_UseAutomaticUndoCheckOut)
                {
                    m_AutomaticUndoCheckOutSV = new Ixvavik.AutomaticUndoCheckOutSV();
                    m_AutomaticUndoCheckOutSV.Start();
                }

                // Assigned last, so Instance stays null until data access and the optional service
                // are fully set up.
                DocDeskModule._docDeskModule = this;
            }
        }

        /// <summary>
        /// Returns the Type of the services class, not an instance; GetServices creates instances
        /// of that same type on demand.
        /// </summary>
        public Type services() {
            return (typeof(global::workplace.server.docdeskmodule.Services));
        }

        /// <summary>
        /// Stops the service only when initialized enabled it; when the flag is false,
        /// m_AutomaticUndoCheckOutSV was never created and is not touched.
        /// </summary>
        public void shutdown() {
            if (m_UseAutomaticUndoCheckOut)
            {
                m_AutomaticUndoCheckOutSV.Stop();
            }
        }

        /// <summary>
        /// Fixed module id; it matches the myDesk prefix of every descid built by rootnode, getkids
        /// and descriptions.
        /// </summary>
        public string id {
            get { return "myDesk"; } // do we have multiple instances of the module in one hierarchies that needs a special unique ID?
        }

        /// <summary>
        /// Both accessors return the static field set by initialized, so they yield null until some
        /// object has finished initialized.
        /// </summary>
        public static DocDeskModule instance() { return DocDeskModule.Instance; }
        public static DocDeskModule Instance { get { return _docDeskModule; } }


        #endregion


        /// <summary>
        /// Delegates to DataAccess for the pool list of the given user; this requires initialized
        /// to have set _dataAccess.
        /// </summary>
        internal PoolCollection GetPoolCollection(NorneniaUserId in_UserId)
        {
            return _dataAccess.GetPoolsForUser(in_UserId);
        }
        

        /// <summary>
        /// Exposes the module's shared DataAccess so other code can run the same queries; it
        /// returns null before initialized.
        /// </summary>
        public DataAccess DataAccess()
        {
            return _dataAccess;
        }

        /// <summary>
        /// Creates a new Services object on each call; nothing is cached.
        /// </summary>
        public static Services GetServices() {
            return (new Services());
        }

        #region archiveSpecial
        /// <summary>
        /// Connects anonymously, turns the archive and unit names into their short IDs, and returns
        /// the stamps available to everyone; the cast throws InvalidCastException if the archive
        /// returns another collection type.
        /// </summary>
        public List<Stamp> availablestamps(string archive, string archiveunit) {
            INorneniaArchive pa = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
            short id1;
            short id2;
            pa.GetArchiveAndUnitID(archive, archiveunit, out id1, out id2);
            return ((List<Stamp>)pa.AvailableStampsForAll(id1, id2));

        }

        /// <summary>
        /// Same name-to-ID resolution as availablestamps, but the connection is opened as the named
        /// user, so AvailableStampsForUser works in that user's context.
        /// </summary>
        public List<Stamp> availablestamps4user(string userName, string archive, string archiveunit) {
            INorneniaArchive pa = NorneniaArchiveConnect.GetNorneniaArchive(NorneniaArchiveConnect.GetUserByName(userName), null);
            short id1;
            short id2;
            pa.GetArchiveAndUnitID(archive, archiveunit, out id1, out id2);
            return ((List<Stamp>)pa.AvailableStampsForUser(id1, id2));
        }
        #endregion

        /// <summary>
        /// Returns the hierarchy module's services; HierarchyModuleServices further down returns
        /// the same object.
        /// </summary>
        private global::HierarchyModule.Services HierarchyModule()
        {
            return global::HierarchyModule.HierarchyModule.GetServices();
            
        }

        #region document existing

        /// <summary>
        /// Loads the document description for the URI over an anonymous connection and copies its
        /// user properties into a Hashtable keyed by property name, leaving out the system names
        /// listed below.
        /// </summary>
        internal Hashtable GetUserProperties(string uri) {
            INorneniaArchive pa = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
            IDocumentDescription docdesc = pa.RetrieveDesc(new EID(uri));
            Logger.Debug("[DocDeskModule] GetUserprops @ derived DocDesc for uri=" + uri + " docdesc=");
            Hashtable rethash = new Hashtable();
            // Names excluded from the result; StringCollection.IndexOf compares with Equals, so
            // the match is exact and case-sensitive, and "archive" would not be excluded.
            StringCollection excludedProps = new StringCollection();
                excludedProps.Add("Archive");
                int a1 = excludedProps.Add("NorneniaStatus");
                int a2 = excludedProps.Add("NorneniaForm");
                int a3 = excludedProps.Add("NorneniaFormOver");
                a1 = excludedProps.Add("WORM");
                int a4 = excludedProps.Add("NorneniaComposite");
                int a5 = excludedProps.Add("NorneniaCompSequ");
                a1 = excludedProps.Add("Container");
                a5 = excludedProps.Add("WebDavURI");
                int a6 = excludedProps.Add("WorkflowID");
                int a7 = excludedProps.Add("WorkflowRaiser");
                int a8 = excludedProps.Add("WorkflowPos");
                int packagetype = excludedProps.Add("NorneniaPackageType");
            // The loop walks UserProps keys, but the result key is each property's Name, so two
            // entries with the same Name end up as one, and the value seen later wins.
            foreach (string pn in docdesc.UserProps.Keys) {
                String sName = docdesc.UserProps[pn].Name;
                if (excludedProps.IndexOf(sName) == -1) {

                    {
                        rethash[sName] = docdesc.UserProps[pn].Value;
                    }

                }
            }
            return rethash;
        }

        internal List<IDocumentDescription> GetAllDocumentDescriptions() {
            return _dataAccess.GetDocumentDescriptions();
        }

        /// <summary>
        /// Connects to the archive as the user, sets that user in the access control context on a
        /// new connection, and binds that connection to the document's archive before the version
        /// list is read.
        /// </summary>
        internal IList<IDocument> GetDocumentVersions(NorneniaUser user, string itemUri, bool AllVersions = false) {
            INorneniaArchive pa = wpcommon.NorneniaArchiveHelper.ConnectForUser(user, null);
            using (NorneniaDBConnection connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                // The user context and the archive calls share this one connection, which the
                // using block disposes after the list has been built.
                workplace.AccessControlModule.AccessControlModule.Instance.SetCurrentUserContext(user, connection, null);
                // Parses the item URI to get the document's EID; its Archive part selects the
                // archive that the connection is bound to.
                EID eid = new ItemURI(itemUri).Eid;

                pa.SetDbConnection(eid.Archive, connection, null);

                // With AllVersions true, the list comes from VersionListDesc and each element is
                // cast with as, so any element that is not an IDocument becomes a null entry;
                // otherwise VersionListAll's list is returned directly.
                if (AllVersions)
                {
                    return pa.VersionListDesc(eid).Select(d => d as IDocument).ToList();
                }
                else
                {
                    return pa.VersionListAll(eid);
                }
            }
        }
        #endregion

        
        #region recentdocs
        /// <summary>
        /// Reports whether PAMRECENTDOCS still holds a row with LINKITEMTYPE 1 whose NAME equals
        /// the given EID, and logs a warning when it does.
        /// </summary>
        internal bool DocumentExists(string in_sEID)
        {
            bool bLinkUsed = false;
            using (NorneniaDBConnection connection = _dataAccess.DBConn)
            {
                using (NorneniaDBCommand command = connection.CreateCommand(null))
                {
                    // The SQL text depends on the database type: SQL Server uses TOP 1 and
                    // bracketed names, while Oracle uses ROWNUM <= 1 and double-quoted names.
                    if (_dataAccess.TypeOfDb == DatabaseType.SqlServer)
                    {
                        // The schema is concatenated first, then String.Format puts the parameter
                        // placeholder that AddParameterIn returns at {0}, so the EID itself goes
                        // in as a bound parameter.
                        command.CommandText = String.Format("SELECT TOP 1 [ID] FROM [" + _dataAccess.Schema + "].[PAMRECENTDOCS] WHERE [LINKITEMTYPE] = 1 AND [NAME] = {0}", command.AddParameterIn("p_Name", DbType.String, in_sEID));
                    }
                    else if (_dataAccess.TypeOfDb.IsOracle())
                    {
                        command.CommandText = String.Format("SELECT \"ID\" FROM " + _dataAccess.Schema + ".\"PAMRECENTDOCS\" WHERE \"LINKITEMTYPE\" = 1 AND \"NAME\" = {0} AND ROWNUM <= 1", command.AddParameterIn("p_Name", DbType.String, in_sEID));
                    }
                    object retVal = command.ExecuteScalar();
                    // ExecuteScalar returns null when no row exists and DBNull when the ID is
                    // null; both mean the link is not in use.
                    if (retVal != null && retVal != DBNull.Value)
                    {
                        wpcommon.Logger.Log.Warn("Der Dokumentenlink mit der ID '" + in_sEID + "' wird noch als Link verwendet.");
                        bLinkUsed = true;
                    }
                }
            }

            return bLinkUsed;
        }


        /// <summary>
        /// Obsolete with error set to true, so any call site fails to compile; the body only
        /// forwards to DataAccess. The same holds for the two methods below.
        /// </summary>
        [Obsolete("This method was replaced with DocumentIsNameUnique! Will be removed after 2020.2!", true)]
        public string DocumentIsNameUniqueForCreate(string textUri, string newDocName, NorneniaDBConnection connection, IDbTransaction transaction)
        {            
            return _dataAccess.DocumentIsNameUnique_Obsolete(textUri, newDocName, true, connection, transaction);
        }
        [Obsolete("This method was replaced! Will be removed after 2020.2!", true)]
        public string DocumentIsNameUniqueForUpdate(string textUri, string docName, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            return _dataAccess.DocumentIsNameUnique_Obsolete(textUri, docName, false, connection, transaction);
        }
        [Obsolete("This method was replaced! Will be removed after 2020.4!", true)]
        public NameUnique DocumentIsNameUnique(string textUri, string webDavName, int maxLength, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            return _dataAccess.DocumentIsNameUnique(textUri, webDavName, maxLength, connection, transaction);            
        }
        /// <summary>
        /// Forwards to DataAccess using the caller's DB context and archive connection.
        /// </summary>
        public ItemURI FindDocumentByName(DBContext dbCtx, INorneniaArchive norneniaArchive, ItemURI itemUri, string webDavName)
        {
            return _dataAccess.FindDocumentByName(dbCtx, norneniaArchive, itemUri, webDavName);
        }

        /// <summary>
        /// Hierarchy services used by GetDocumentProperties to resolve levels, repositories and
        /// readable fields.
        /// </summary>
        private global::HierarchyModule.Services HierarchyModuleServices()
        {
            return global::HierarchyModule.HierarchyModule.GetServices();

        }
        /// <summary>
        /// Search box services used by GetDocumentProperties to get the form fields of a
        /// repository.
        /// </summary>
        private workplace.searchboxmodule.Services SearchBoxServices()
        {
            return workplace.searchboxmodule.SearchBoxModule.GetServices();
        }

        #endregion

        #region ElementLink

        #region GetElementLink

        /// <summary>
        /// Selects links from PAMRECENTDOCS that have not expired as of today. It then applies
        /// optional filters for user, desk membership, item type and link type, and maps each row
        /// to an ElementLink.
        /// </summary>
        public List<ElementLink> GetElementLinks(NorneniaUserId norneniaUserId, LinkItemType type, ShareDirection direction, LinkType linkType = LinkType.None,
                                                 NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // The DBContext is disposed when the using block ends; the command below is created on
            // its connection with the caller's transaction.
            using (DBContext dbCtx = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                List<ElementLink> elementLinks = new List<ElementLink>();

                using (NorneniaDBCommand command = dbCtx.Connection.CreateCommand(transaction))
                {
                    StringBuilder strBuilder = new StringBuilder();
                    // AppendFormat returns the same StringBuilder, so whereBuilder and strBuilder
                    // are one object and every later filter is appended to the same query.
                    // ExpirationDate is compared with today's date at midnight, so links that
                    // expire today are still returned.
                    StringBuilder whereBuilder = strBuilder.AppendFormat(@"SELECT ID, CreatorID, StartDate, ExpirationDate, Name, Url, LinkItemType, LinkType, AclID, DeskUserID, DeskGroupID, CreatedOn
FROM {0}.PAMRECENTDOCS
WHERE ExpirationDate >= {1}", _dataAccess.Schema, command.AddParameterIn("p_ExpirationDateNow", DbType.Date, DateTime.Now.Date));

                    // A user ID of -1 turns off all user filtering; for every link type except
                    // Desk, the filter is on CreatorID.
                    if (norneniaUserId.Value != -1)
                    {
                        if (linkType != LinkType.Desk)
                        {
                            whereBuilder.AppendFormat(" AND ( CreatorID = {0} )", command.AddParameterIn("p_OwnerUserID", DbType.Int32, norneniaUserId.Value));
                        }
                    }
                    // Desk links match when DeskUserID is the user, one of the user's groups, or
                    // the user's role. For example, user 42 in groups 7 and 9 with role 3 matches
                    // DeskUserID 42, 7, 9 or 3; the user ID is bound twice under two parameter
                    // names.
                    if (norneniaUserId.Value != -1 && linkType == LinkType.Desk)
                    {
                        StringBuilder strDeskdUSers = whereBuilder.AppendFormat(@" AND (DeskUserID = {0} OR DeskUserID IN (SELECT GROUP_ID FROM {1}.PAMGROUPMEMBERS WHERE USER_ID = {2}) OR DeskUserID = (SELECT ROLE_ID FROM {1}.PAMUSERS WHERE USER_ID = {2})) ", command.AddParameterIn("p_DeskUserID", DbType.Int32, norneniaUserId.Value), _dataAccess.Schema, command.AddParameterIn("p_OwnerUserID", DbType.Int32, norneniaUserId.Value));
                    }
                    // LinkItemType.None means any item type; otherwise the enum's integer value
                    // has to match.
                    if (type != LinkItemType.None)
                    {
                        StringBuilder strLinkItemType = whereBuilder.AppendFormat(" AND LinkItemType = {0}", command.AddParameterIn("p_LinkItemType", DbType.Int32, (int)type));
                    }
                    // LinkType.None means any link type; for Desk this adds the type filter on top
                    // of the desk-membership condition.
                    if (linkType != LinkType.None)
                    {
                        whereBuilder.AppendFormat(" AND LinkType = {0}", command.AddParameterIn("p_LinkType", DbType.Int32, (int)linkType));
                    }
                    command.CommandText = strBuilder.ToString();
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // Columns are read by position in the SELECT order. The fallback values
                        // passed to ConvertValue are 0 for ID and CreatorID and -1 for the other
                        // integer columns.
                        while (reader.Read())
                        {
                            ElementLink elementLink = new ElementLink();  
                            elementLink.ID = reader.ConvertValue<int>(0, 0);
                            elementLink.CreatorID = reader.ConvertValue<int>(1, 0);
                            elementLink.Start = reader.ConvertValue<DateTime>(2);
                            elementLink.Expiration = reader.ConvertValue<DateTime>(3);
                            elementLink.Name = reader.ConvertValue<string>(4);
                            elementLink.Url = reader.ConvertValue<string>(5);
                            // A fallback -1 is still cast to the enum, even though the enum may
                            // have no member with that value.
                            elementLink.LinkItemType = (LinkItemType)reader.ConvertValue<int>(6,-1);
                            elementLink.LinkType = (LinkType)reader.ConvertValue<int>(7,-1);

                            elementLink.AclID = reader.ConvertValue<int>(8,-1);
                            elementLink.DeskUserID = reader.ConvertValue<int>(9, -1);
                            elementLink.DeskGroupID = reader.ConvertValue<int>(10, -1);
                            elementLink.CreatedOn = reader.ConvertValue<DateTime>(11);

                            elementLinks.Add(elementLink);
                        }
                    }
                    return elementLinks;
                }
            }
        }

        /// <summary>
        /// Sets the link's type and resets CREATEDON to now for one ID. It returns true as soon as
        /// the statement runs without throwing, whatever the row count, and an exception goes to
        /// the caller.
        /// </summary>
        public bool ChangeElementLinkType(int linkId, LinkType newLinkType)
        {
            bool bResult = false;

            using (NorneniaDBConnection connection = _dataAccess.DBConn)
            {
                NorneniaDBCommand command = connection.CreateCommand(null);
                try
                {
                    command.CommandText = "UPDATE " + _dataAccess.Schema + "PAMRECENTDOCS SET LINKTYPE = @p_LinkType, CREATEDON = @p_CreatedOn WHERE ID = @p_ID";
                    string linkTypeParm = command.AddParameterIn("p_LinkType", System.Data.DbType.Int32, newLinkType);
                    string createdOnParm = command.AddParameterIn("p_CreatedOn", System.Data.DbType.DateTime, DateTime.Now);
                    string linkIdParm = command.AddParameterIn("p_ID", System.Data.DbType.Int32, linkId);

                    int executionResult = command.ExecuteNonQuery();
                    bResult = true;
                }
                finally
                {
                    // The command is not in a using block, so it is disposed here in finally; the
                    // connection's using block disposes the connection after that.
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return bResult;
        }
        #endregion

        #region Add, Remove ElementLink & Subscription

        /// <summary>
        /// Works out what the target is (document, hierarchy level, search form or workflow) from
        /// the URI, then inserts the link through the AddRecentDoc procedure in one transaction;
        /// for subscriptions, the item's Subscribed status is set in that same transaction.
        /// </summary>
        public bool AddElementLink(NorneniaUserId userid, string itemUriOrLink, string name, LinkType linkType, int deskUserId = -1, int deskGroupId = -1)
        {
            LinkItemType linkItemType = LinkItemType.None;

            try
            {
                string strUri = itemUriOrLink;
                // For Unify links, only the part before the first '§' is parsed, so "abc§x" is
                // classified as "abc", while the URL column still stores the full original text.
                if (linkType == LinkType.Unify)
                {
                    if (itemUriOrLink.Contains("§"))
                    {
                        // Doc-Link erkennen und auf reine Eid reduzieren
                        strUri = itemUriOrLink.Split('§')[0];
                    }
                }
                // The as cast gives null for a result that is not an ItemURI, which leaves the
                // type at None. The checks run in order, so a URI with an EID counts as a document
                // even if it also has a hierarchy ID.
                ItemURI itemUri = ItemURI.NewUriType(strUri) as ItemURI;
                if (itemUri != null)
                {
                    if (itemUri.HasEid)
                    {
                        linkItemType = LinkItemType.Document;
                    }
                    else if (itemUri.HierarchyID > 0)
                    {
                        linkItemType = LinkItemType.HierarchyLevel;
                    }
                    else if (itemUri.IsSearchForm)
                    {
                        linkItemType = LinkItemType.SearchForm;
                    }
                    else if (itemUri.IsWorkflow)
                    {
                        linkItemType = LinkItemType.Workflow;
                    }
                }
            }
            catch (ArgumentException)
            {
            }

            bool retVal = false;
            // Everything after classification runs in one transaction; if anything throws, the
            // error is logged, Commit is never reached, and false is returned.
            using (NorneniaDBConnection connection = _dataAccess.DBConn)
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    using (NorneniaDBCommand command = connection.CreateCommand(transaction))
                    {
                        // The schema string is used as a prefix exactly as it is configured, in
                        // front of the package and procedure name.
                        command.CommandText = _dataAccess.Schema + "nornenia_desktop.AddRecentDoc";
                        command.CommandType = System.Data.CommandType.StoredProcedure;

                        string ownerUserID = command.AddParameterIn("p_CreatorID", System.Data.DbType.Int32, userid.Value);
                        //create as a db null parameter type for a nullable field
                        if (deskUserId == -1)
                        {
                            string deskUserIDParm = command.AddParameterIn("p_DeskUserID", System.Data.DbType.Int32, DBNull.Value);
                        }
                        else
                        {
                            string deskUserIDParm = command.AddParameterIn("p_DeskUserID", System.Data.DbType.Int32, deskUserId);
                        }
                        //create as a db null parameter type for a nullable field
                        if (deskGroupId == -1)
                        {
                            command.AddParameterIn("p_DeskGroupID", System.Data.DbType.Int32, DBNull.Value);
                        }
                        else
                        {
                            command.AddParameterIn("p_DeskGroupID", System.Data.DbType.Int32, deskGroupId);
                        }
                        command.AddParameterIn("p_Url", System.Data.DbType.String, itemUriOrLink);
                        command.AddParameterIn("p_Name", System.Data.DbType.String, name); // display as caption
                        string linkItemTypeID = command.AddParameterIn("p_LinkItemType", System.Data.DbType.Int32, linkItemType);
                        string startDate = command.AddParameterIn("p_StartDate", System.Data.DbType.DateTime, DateTime.Now);
                        // New links get an expiration far in the future, so GetElementLinks'
                        // filter on ExpirationDate >= today keeps returning them.
                        string expirationDate = command.AddParameterIn("p_ExpirationDate", System.Data.DbType.DateTime, Utilities.FarFuture());
                        string aclID = command.AddParameterIn("p_AclID", System.Data.DbType.Int32, -1);
                        string linkTypeID = command.AddParameterIn("p_LinkType", System.Data.DbType.Int32, (int)linkType);

                        command.AddParameterIn("p_MainParams", System.Data.DbType.String, DBNull.Value);
                        string ownerUserDisplay = command.AddParameterIn("p_CreatorDisplayName", System.Data.DbType.String, DBNull.Value);

                        command.AddParameterIn("p_ElementLinkID", System.Data.DbType.Int32, DBNull.Value);
                        command.AddParameterIn("p_AclOwnerUserID", System.Data.DbType.Int32, DBNull.Value);
                        string aclOwnerUserDisplay = command.AddParameterIn("p_AclOwnerUserDisplayName", System.Data.DbType.String, DBNull.Value);        
                        string createdOn = command.AddParameterIn("p_CreatedOn", System.Data.DbType.DateTime, DateTime.Now);
                        // The configured maximum number of recent links per type is handed to the
                        // procedure along with the new row's values.
                        string maxLinksPerType = command.AddParameterIn("p_MaxLinksPerType", System.Data.DbType.Int32, wpcommon.ConfigurationFileManager.MaxRecentLinks);

                        string linkID = command.AddParameterOut("p_LinkID", DbType.Int32);

                        string resultVal = command.AddParameterOut("p_Result", DbType.Int32);
                        try
                        {
                            int ret = command.ExecuteNonQuery();

                            // The status update uses the same connection and transaction and runs
                            // before Commit, so if it fails the link insert is not committed
                            // either.
                            if (linkType == LinkType.Subscription)
                            {
                                global::HierarchyModule.HierarchyModule.Instance.ItemStatus_SetItemStatus(connection, transaction, new ItemURI(itemUriOrLink), ItemStatuses.Subscribed, true);
                            }
                            transaction.Commit();
                            retVal = true;
                        }
                        catch (Exception ex)
                        {
                            wpcommon.Logger.Log.Error(ex);
                        }
                    }
                }
            }
            
            return retVal;
        }

        /// <summary>
        /// Für ein gespeichertes Abo (RECENTDOCS) den Subscription-Status entfernen 
        /// </summary>
        /// <param name="linkid"></param>
        /// <returns></returns>
        public bool UserRemoveSubscription(int linkid)
        {
            // Loads the link first to keep its URL, then deletes it. Only when exactly one row was
            // removed does it check whether other subscriptions for the URL remain, and if none
            // remain it clears the Subscribed status, all in one transaction.
            using (NorneniaDBConnection connection = _dataAccess.DBConn)
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    using (NorneniaDBCommand command = connection.CreateCommand(transaction))
                    {

                        ElementLink link = FindElementLink(linkid, connection, transaction);

                        // An unknown ID returns false at once, without deleting anything or
                        // committing.
                        if (link == null)
                        {
                            return false;
                        }

                        command.CommandText = "DELETE FROM " + _dataAccess.Schema + "PAMRECENTDOCS WHERE ID = " + linkid;
                        string linkIDParm = command.AddParameterIn("p_ID", System.Data.DbType.Int32, linkid);
                        // Exactly one deleted row counts as removed; if no row was deleted, the
                        // status is left unchanged but the transaction is still committed.
                        bool ret = command.ExecuteNonQuery() == 1;
                        //if entry from Docsubscription table was removed
                        if (ret)
                        {
                            // Passing the open connection and transaction lets this check see the
                            // delete made earlier in the same transaction.
                            bool existsAnySubscription = ExistsAnySubscription(link.Url, connection, transaction);
                            if (!existsAnySubscription)
                            {
                                // Bin das letzte Abo → Subscription-Itemstatus wieder entfernen
                                global::HierarchyModule.HierarchyModule.Instance.ItemStatus_SetItemStatus(connection, transaction, new ItemURI(link.Url), ItemStatuses.Subscribed, false);
                            }
                        }
                        transaction.Commit();

                        return ret;
                    }
                }
            } 
        }

        /// <summary>
        /// Es wird geprüft, ob es überhaupt noch einen Eintrag in der NorneniaRECENTDOCS Tabelle zum gegebenen itemUriOrLink und linktype "Subscription" gibt
        /// </summary>
        /// <param name="itemUriOrLink"></param>
        /// <returns></returns>
        public bool ExistsAnySubscription(string itemUriOrLink, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            // Looks for one ID in PAMRECENTDOCS where URL equals the given text and LINKTYPE is 5;
            // any non-null ID means at least one such row still exists.
            using (DBContext dbCtx = wpcommon.ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand command = dbCtx.Connection.CreateSelect(dbTran,1,"ID",
                    _dataAccess.Schema + "PAMRECENTDOCS","URL",itemUriOrLink,"LINKTYPE", 5))
                {
                    Object oLinkID = command.ExecuteScalar();
                    if (oLinkID != null && oLinkID != DBNull.Value)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes the link with this ID and returns true only when exactly one row was removed;
        /// unlike UserRemoveSubscription, it does not change any item status.
        /// </summary>
        public bool RemoveElementLink(NorneniaUserId norneniaUserId, int linkid)
        {
            using (NorneniaDBConnection connection = _dataAccess.DBConn)
            {
                NorneniaDBCommand command = connection.CreateCommand(null);
                try
                {
                    command.CommandText = "DELETE FROM " + _dataAccess.Schema + "PAMRECENTDOCS WHERE ID = " + linkid;
                    string linkIDParm = command.AddParameterIn("p_ID", System.Data.DbType.Int32, linkid);
                    return command.ExecuteNonQuery() == 1;
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every link of the given type that the user created; the schema comes from the
        /// configuration's dotted schema string, so no dot is added before the table name.
        /// </summary>
        public void DeleteAllElementLink(NorneniaUserId norneniaUserId, LinkType linkType)
        {
            using (NorneniaDBConnection connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                NorneniaDBCommand command = connection.CreateCommand(null);
                try
                {
                    command.CommandText = string.Format(@"DELETE FROM {0}PAMRECENTDOCS WHERE LINKTYPE = {1} AND CREATORID = {2}",
                            wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, command.AddParameterIn("p_LinkType", System.Data.DbType.Int32, (int)linkType),
                            command.AddParameterIn("p_CreatorID", System.Data.DbType.Int32, norneniaUserId.Value));

                    int nTempMsg = command.ExecuteNonQuery();
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }


            }
        }

                       
      
        //remove all entries for userid on URL
        public bool DeleteAllElementLink(int norneniaUserId, string itemUri, LinkType linkType)
        {
            // Same delete, narrowed to one URL; it returns true when at least one row went away,
            // so two matching rows give 2 > 0 and true.
            using (NorneniaDBConnection connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                NorneniaDBCommand command = connection.CreateCommand(null);
                try
                {
                    command.CommandText = string.Format("DELETE FROM {0}PAMRECENTDOCS WHERE LINKTYPE = {1} AND CREATORID = {2} AND URL = {3}",
                            wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot,
                            command.AddParameterIn("p_LinkType", System.Data.DbType.Int32, (int)linkType),
                            command.AddParameterIn("p_CreatorID", System.Data.DbType.Int32, norneniaUserId),
                            command.AddParameterIn("p_Url", System.Data.DbType.String, itemUri));

                    int nTempMsg = command.ExecuteNonQuery();

                    return nTempMsg > 0;
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one link by ID with the same column order and fallbacks as GetElementLinks, and
        /// returns null when no row matches. It runs inside the caller's transaction when one is
        /// passed, which is how UserRemoveSubscription reads the link before deleting it.
        /// </summary>
        public ElementLink FindElementLink(int linkId, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext dbCtx = wpcommon.ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand command = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
                {
                    // FormatCommandText puts the configured schema at {0} and the ID parameter
                    // placeholder at {1}.
                    command.FormatCommandText(@"SELECT ID, CreatorID, StartDate, ExpirationDate, Name, Url, LinkItemType, LinkType, AclID, DeskUserID, DeskGroupID, CreatedOn
                                FROM {0}.PAMRECENTDOCS
                                WHERE ID = {1}", wpcommon.ConfigurationFileManager.NorneniaDbSchema, command.AddParameterIn("p_ID", DbType.Int32, linkId));

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            ElementLink elementLink = new ElementLink();
                            elementLink.ID = reader.ConvertValue<int>(0, 0);
                            elementLink.CreatorID = reader.ConvertValue<int>(1, 0);
                            elementLink.Start = reader.ConvertValue<DateTime>(2);
                            elementLink.Expiration = reader.ConvertValue<DateTime>(3);
                            elementLink.Name = reader.ConvertValue<string>(4);
                            elementLink.Url = reader.ConvertValue<string>(5);
                            elementLink.LinkItemType = (LinkItemType)reader.ConvertValue<int>(6, -1);
                            elementLink.LinkType = (LinkType)reader.ConvertValue<int>(7, -1);

                            elementLink.AclID = reader.ConvertValue<int>(8, -1);
                            elementLink.DeskUserID = reader.ConvertValue<int>(9, -1);
                            elementLink.DeskGroupID = reader.ConvertValue<int>(10, -1);
                            elementLink.CreatedOn = reader.ConvertValue<DateTime>(11);

                            return elementLink;
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the first row whose NAME matches, optionally narrowed to one link type. The
        /// query has no ORDER BY, so when several rows match, the database decides which one comes
        /// first.
        /// </summary>
        public ElementLink FindElementLinkByName(string linkName, LinkType linkType=LinkType.None, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext dbCtx = wpcommon.ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand command = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
                {
                    // The name parameter is declared with size 260. The LINKTYPE condition is
                    // appended only when a type is given; otherwise {2} becomes empty text.
                    command.FormatCommandText(@"SELECT ID, CreatorID, StartDate, ExpirationDate, Name, Url, LinkItemType, LinkType, AclID, DeskUserID, DeskGroupID, CreatedOn
                                 FROM {0}.PAMRECENTDOCS
                                 WHERE NAME = {1} {2}",wpcommon.ConfigurationFileManager.NorneniaDbSchema, 
                                 command.AddParameterIn("p_Name",DbType.String,linkName, 260),
                                 (linkType != LinkType.None) ? "AND LINKTYPE = " + command.AddParameterIn("p_LinkType", DbType.Int32, linkType) : "");
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            ElementLink elementLink = new ElementLink();
                            elementLink.ID = reader.ConvertValue<int>(0, 0);
                            elementLink.CreatorID = reader.ConvertValue<int>(1, 0);
                            elementLink.Start = reader.ConvertValue<DateTime>(2);
                            elementLink.Expiration = reader.ConvertValue<DateTime>(3);
                            elementLink.Name = reader.ConvertValue<string>(4);
                            elementLink.Url = reader.ConvertValue<string>(5);
                            elementLink.LinkItemType = (LinkItemType)reader.ConvertValue<int>(6, -1);
                            elementLink.LinkType = (LinkType)reader.ConvertValue<int>(7, -1);

                            elementLink.AclID = reader.ConvertValue<int>(8, -1);
                            elementLink.DeskUserID = reader.ConvertValue<int>(9, -1);
                            elementLink.DeskGroupID = reader.ConvertValue<int>(10, -1);
                            elementLink.CreatedOn = reader.ConvertValue<DateTime>(11);

                            return elementLink;
                        }
                    }
                    return null;
                }
            }
        }

        #endregion

        #endregion
        /// <summary>
        /// Same as GetDocumentProperties with onlyReadableProperties set to true, so only fields
        /// the user may read are returned.
        /// </summary>
        public List<wpcommon.DocProperty> GetReadableProperties(NorneniaUserId norneniaUserId, int repositoryID, string uri, bool useHierarchyResultFormat, string language)
        {
            return GetDocumentProperties(norneniaUserId, repositoryID, uri, useHierarchyResultFormat, language, true);            
        }

        /// <summary>
        /// Picks the repository and its form fields, taking them from the URI's hierarchy level
        /// when a URI is given. It then lists the search form controls whose column is among those
        /// fields, or, when there is no form, the result format columns, each optionally limited to
        /// readable fields.
        /// </summary>
        public List<wpcommon.DocProperty> GetDocumentProperties(NorneniaUserId norneniaUserId, int repositoryID, string uri, bool useHierarchyResultFormat, string language, bool onlyReadableProperties)
        {
            List<wpcommon.DocProperty> retVal = new List<wpcommon.DocProperty>();
            List<string> formFields = null;
            int? levelID = null;
            int hierarchyID = 0;
            SearchBoxCommon.ResultFormat3 resultFormat = null;
            SearchBoxCommon.SearchForm form;

            // With a URI, the level's document level overrides repositoryID. Any failure in this
            // block is logged and leaves formFields null, so no form control can match later.
            if (!string.IsNullOrEmpty(uri))
            {
                try
                {
                    ItemURI tempItemUri = new ItemURI(uri);
                    global::HierarchyModule.HierarchyLevel level = HierarchyModuleServices().GetHierarchyLevel(tempItemUri.HierarchyID, tempItemUri.LevelID);
                    // levelID gets a value here, so the HasValue check below is true whenever this
                    // line completes.
                    levelID = level.DocumentLevel.LevelID;
                    hierarchyID = level.DocumentLevel.HierarchyID;
                    repositoryID = level.DocumentLevel.RepositoryID;
                    // useHierarchyResultFormat selects the level's own result format; otherwise
                    // the repository's result format is used.
                    if (useHierarchyResultFormat)
                    {
                        if (levelID.HasValue)
                        {
                            resultFormat = level.DocumentLevel.ResultFormat;
                        }
                    }
                    else
                    {
                        resultFormat = HierarchyModuleServices().GetRepository(repositoryID, false).resultFormat;
                    }
                    if (level.DocumentLevel != null)
                    {
                        formFields = SearchBoxServices().GetRepositoryFormFields(repositoryID, level.DocumentLevel.HierarchyID, levelID.Value, SearchBoxCommon.FormType2.Document);
                    }
                }
                catch (Exception)
                {
                    wpcommon.Logger.Log.Error("GetDocumentProperties: no document for uri=" + uri);
                }
            }
            else
            {
                // Without a URI, the form fields come from repositoryID alone, with no hierarchy
                // or level.
                formFields = SearchBoxServices().GetRepositoryFormFields(repositoryID, SearchBoxCommon.FormType2.Document);
            }
            // The search form is fetched for the final repositoryID, which a URI may have replaced
            // above.
            form = SearchBoxModule.Instance.GetSearchForm(norneniaUserId, repositoryID, "", SearchBoxCommon.FormType2.Document);
            // The repository fields this user may read; each candidate column is checked against
            // this list by repository field ID.
            HierCommon.RepositoryFieldList readableRepositoryFields = HierarchyModuleServices().GetRepositoryFields4User(repositoryID, norneniaUserId, Nornenia.Security.ReposistoryFieldAcl.Read);

            if (form != null)
            {
                foreach (SearchBoxCommon.SearchFormControl3 searchFormControl in form.searchControls.searchFormControls)
                {
                    if (formFields != null && formFields.Contains(searchFormControl.columnName))
                    {
                        // Read permission holds when the control's repository field ID appears
                        // among the readable fields.
                        bool hasRepoFieldReadPermission = readableRepositoryFields.FirstOrDefault(s => s.RepositoryFieldID == searchFormControl.repositoryFieldID) != null;                        
                        // The condition comes down to this: include the column if no filtering was
                        // asked for, or if the field is readable. The caption is the column name
                        // and the value is null.
                        if (!onlyReadableProperties || (onlyReadableProperties && hasRepoFieldReadPermission))
                        {
                            string dataField =  searchFormControl.columnName;
                            string columnCaption = dataField;
                            retVal.Add(new wpcommon.DocProperty(dataField, null, columnCaption));
                        }
                    }
                }
            }
            // This fallback runs only when there is no form at all and nothing was added; a form
            // that exists but matches no field gives an empty result.
            if (retVal.Count == 0 && form == null && resultFormat != null)
            {
                // no form, but result format config for of item => use this
                foreach (SearchBoxCommon.ItemColumn3 itemColumn in resultFormat.ItemColumns)
                {
                    bool hasRepoFieldReadPermission = readableRepositoryFields.FirstOrDefault(s => s.RepositoryFieldID == itemColumn.RepositoryFieldID) != null;                        
                    if (!onlyReadableProperties || (onlyReadableProperties && hasRepoFieldReadPermission))
                    {
                        string dataField = itemColumn.DataField;
                        string columnCaption = dataField;
                        retVal.Add(new wpcommon.DocProperty(dataField, null, columnCaption));
                    }
                }
            }
            return retVal;
        }

        #region health folders
        /// <summary>
        /// Looks up the repository, creates its table or view through CreateTable, registers an Id
        /// field and reloads the repository. CreateTable reports problems by return value, so the
        /// insert and reload also run after AlreadyExists or Failed, and only an exception forces
        /// Failed.
        /// </summary>
        internal TableDDLResult CreateRepositoryTable(int repositoryId, HierCommon.RepositoryObjectType tableType, 
            bool ownJob = false, string schema = "")
        {
            TableDDLResult retVal = TableDDLResult.Failed;

            try
            {
                global::HierarchyModule.Services hservice = global::HierarchyModule.HierarchyModule.GetServices();
                HierCommon.Repository repository = hservice.GetRepository(repositoryId, false);
                retVal = CreateTable(repository.owner, repository.tableName, tableType, ownJob, schema);
                int newField = workplace.server.repository.RepositoryModule.GetServices().
                    InsertRepositoryField(repository.ID, "Id", false);
                hservice.ReloadRepository(repository.ID);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                retVal = TableDDLResult.Failed;
            }
            return retVal;
        }

        /// <summary>
        /// Checks whether the table already has the key column and, if it does not, runs the DDL
        /// for the configured database. It returns AlreadyExists, Succeed, or Failed on any
        /// exception.
        /// </summary>
        internal TableDDLResult CreateTable(string owner, string tableName, 
            HierCommon.RepositoryObjectType tableType, bool ownJob = false, string schema = "")
        {
            try
            {
                string view = "";
                // Folder tables are keyed by Id and all other types by Path; this column is both
                // the existence check and the id field passed to the procedures.
                if (tableType == HierCommon.RepositoryObjectType.Folder) { view = "Id"; } else { view = "Path"; }
                if (String.IsNullOrEmpty(tableName) == true) { throw new Exception("No tablename defined for AddView"); }
                // The view name is at most 29 characters: the first 26 of the table name plus _vw.
                // For example, Docs becomes Docs_vw, and a 30-character name keeps 26 characters.
                string name = tableName.Substring(0, Math.Min(26, tableName.Length)) + "_vw"; 

                using (NorneniaDBConnection connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                {
                    //check if view exists
                    if (connection.CheckTableColumn(null, owner + "." + tableName, view))
                    {
                        return TableDDLResult.AlreadyExists;
                    }
                    //create view
                    using (NorneniaDBCommand command = connection.CreateCommand(null))
                    {
                        string sqlScript = string.Empty;
                        if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.SqlServer)
                        {
                            // With ownJob, sp_createHierarchyDataTable is called with named
                            // arguments that include the schema; otherwise sp_createHierarchyView
                            // gets the owner, the table and the key column.
                            if (ownJob)
                            {
                                sqlScript = string.Format(@"sp_createHierarchyDataTable @tableOwner = N'{0}', @tableName = N'{1}', @idfield = N'{2}', @schemaName = '{3}'", owner, tableName, view, schema);
                            }
                            else
                            {
                                sqlScript = string.Format(@"sp_createHierarchyView {0}, {1}, '{2}'", owner, tableName, view);
                            }
                            command.CommandText = sqlScript;
                            command.ExecuteNonQuery();

                            if (!ownJob)
                            {
                                // The arguments are {0} view name, {1} owner, {2} table, {3} key
                                // column, and only {1}, {0} and {3} are used. For example, owner
                                // dbo, table Docs and a folder give sp_createHierarchyView dbo,
                                // N'Docs_vw', 'Id'.
                                sqlScript = string.Format(@"sp_createHierarchyView {1}, N'{0}', '{3}'", name, owner, tableName, view);
                                command.CommandText = sqlScript;
                                int executescript = command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // Other databases create the view directly: it selects the key column
                            // plus two constant zero columns, Token and Token2, with every name
                            // double-quoted.
                            sqlScript = string.Format(@"create view ""{0}"".""{3}"" as select ""{2}"", 0 as ""Token"",0 as ""Token2"" from ""{0}"".""{1}""", owner, tableName, view, name);
                            command.CommandText = sqlScript;
                            int executescript = command.ExecuteNonQuery();

                            // The same second procedure call as in the SQL Server branch, run only
                            // when ownJob is false.
                            if (!ownJob)
                            {
                                sqlScript = string.Format(@"sp_createHierarchyView {1}, N'{0}', '{3}'", name, owner, tableName, view);
                                command.CommandText = sqlScript;
                                int executescript2 = command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error creating view:" + e.ToString());
                return TableDDLResult.Failed;
            }

            return TableDDLResult.Succeed;
        }


        /// <summary>
        /// Resolves the level and its repository and creates the level table, passing a foreign key
        /// only for levels below the first. It then registers the Id field and reloads the
        /// repository; an exception gives Failed.
        /// </summary>
        internal TableDDLResult CreateHierarchyLevelTable(int parentHierarchyId, int levelId, 
            bool ownJob = false, string schema = "")
        {
            TableDDLResult retVal = TableDDLResult.Failed;
            try
            {
                global::HierarchyModule.Services hservice = global::HierarchyModule.HierarchyModule.GetServices();
                global::HierarchyModule.HierarchyLevel level = hservice.GetHierarchyLevel(parentHierarchyId, levelId);
                HierCommon.Repository repository = hservice.GetRepository(level.RepositoryID, false);
                // Level 1 gets an empty foreign key, which makes CreateLevelTable build the view
                // without a parent column; a level 2 with ForeignKey Folder ends up with FolderId.
                string foreignKey = (level.Level > 1) ? level.ForeignKey : "";
                retVal = CreateLevelTable(repository.owner, repository.tableName,
                foreignKey, level.ResultFormat.NodeCaptionColumnname, ownJob, schema);

                int newField = workplace.server.repository.RepositoryModule.GetServices().
                    InsertRepositoryField(level.RepositoryID, FolderFields.Id.ToString(), false);

                hservice.ReloadRepository(level.RepositoryID);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                retVal = TableDDLResult.Failed;
            }
            return retVal;
        }


        /// <summary>
        /// Returns AlreadyExists when the table already has an Id column. Otherwise it creates the
        /// data table and, unless ownJob, adds the hierarchy relation with the caption field and
        /// creates the mandant view; both database branches send the same procedure calls.
        /// </summary>
        internal TableDDLResult CreateLevelTable(string owner, string tableName,
            string foreignKey, string captionfield, bool ownJob = false, string schema = "")
        {
            try
            {
                using (NorneniaDBConnection connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                {
                    //checken ob Tabelle im DB Schema fehlt

                    if (connection.CheckTableColumn(null, owner + "." + tableName, FolderFields.Id.ToString()))
                    {
                        return TableDDLResult.AlreadyExists;
                    }

                    using (NorneniaDBCommand command = connection.CreateCommand(null))
                    {
                        string sqlScript = string.Empty;
                        if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.SqlServer)
                        {
                            if (ownJob)
                            {
                                sqlScript = string.Format(@"sp_createHierarchyDataTable @tableOwner = N'{0}', @tableName = N'{1}', @idfield = N'{2}', @schemaName = '{3}'", owner, tableName, FolderFields.Id.ToString(), schema);
                            }
                            else
                            {
                                sqlScript = string.Format(@"sp_createHierarchyDataTable N'{0}', N'{1}', N'{2}'", owner, tableName, FolderFields.Id.ToString());
                            }
                            command.CommandText = sqlScript;
                            command.ExecuteNonQuery();

                            if (!ownJob)
                            {
                                // The arguments are {0} owner, {1} table, {2} Id, {3} dotted
                                // schema and {4} caption field, so the third argument is the
                                // schema-qualified key; a dotted schema wp. gives wp.Id.
                                sqlScript = string.Format(@"sp_addHierarchyDataRel N'{0}', N'{1}', N'{3}{2}', N'{4}'", owner, tableName, FolderFields.Id.ToString(), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, captionfield);
                                command.CommandText = sqlScript;
                                int executescript = command.ExecuteNonQuery();

                                if (String.IsNullOrEmpty(foreignKey))
                                {
                                    // The first name is owner plus _vw. The second is V_ plus the
                                    // table name, cut to 30 characters; since tableName.Length + 2
                                    // is its full length, Docs gives V_Docs and a 40-character
                                    // table keeps its first 30 characters.
                                    sqlScript = string.Format(@"sp_createMandantView N'{0}_vw',N'{1}', N'{2}',{3}", owner, tableName, ("V_" + tableName).Substring(0, Math.Min(30, tableName.Length + 2)), FolderFields.Id.ToString());
                                }
                                else
                                {
                                    // With a foreign key, the parent column is the key plus Id, so
                                    // Folder becomes FolderId, passed before the Id column.
                                    sqlScript = string.Format(@"sp_createMandantView N'{0}_vw',N'{1}', N'{2}',N'{3}','{4}'", owner, tableName, ("V_" + tableName).Substring(0, Math.Min(30, tableName.Length + 2)), foreignKey + "Id", FolderFields.Id.ToString());
                                }
                                command.CommandText = sqlScript;
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // The branch for other databases sends the same sequence of procedure
                            // calls as the SQL Server branch above.
                            if (ownJob)
                            {
                                sqlScript = string.Format(@"sp_createHierarchyDataTable @tableOwner = N'{0}', @tableName = N'{1}', @idfield = N'{2}', @schemaName = '{3}'", owner, tableName, FolderFields.Id.ToString(), schema);
                            }
                            else
                            {
                                sqlScript = string.Format(@"sp_createHierarchyDataTable N'{0}', N'{1}', N'{2}'", owner, tableName, FolderFields.Id.ToString());
                            }
                            command.CommandText = sqlScript;
                            int creator = command.ExecuteNonQuery();
                            
                            if (!ownJob)
                            {
                                sqlScript = string.Format(@"sp_addHierarchyDataRel N'{0}', N'{1}', N'{3}{2}', N'{4}'", owner, tableName, FolderFields.Id.ToString(), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, captionfield);
                                command.CommandText = sqlScript;
                                command.ExecuteNonQuery();

                                if (String.IsNullOrEmpty(foreignKey))
                                {
                                    sqlScript = string.Format(@"sp_createMandantView N'{0}_vw',N'{1}', N'{2}',{3}", owner, tableName, ("V_" + tableName).Substring(0, Math.Min(30, tableName.Length + 2)), FolderFields.Id.ToString());
                                }
                                else
                                {
                                    sqlScript = string.Format(@"sp_createMandantView N'{0}_vw',N'{1}', N'{2}',N'{3}','{4}'", owner, tableName, ("V_" + tableName).Substring(0, Math.Min(30, tableName.Length + 2)), foreignKey + "Id", FolderFields.Id.ToString());
                                }
                                command.CommandText = sqlScript;
                                int executescript = command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            

            }
            catch (Exception e)
            {
                Logger.Error("Error creating table:" + e.ToString());
                return TableDDLResult.Failed;
            }

            return TableDDLResult.Succeed;
        }
        #endregion

        #region TreeNode service

        /// <summary>
        /// The key-based overload always returns null, so children are only produced by the
        /// NodePath overload.
        /// </summary>
        public TreeNode.TreeNodeCollection  getkids(NorneniaUserId norneniaUserId, string sessionId, string descid, string key)
        {
            return null;
        }

        public StringCollection dependentmodules() {
            return null;                // we will need the Hierarchy module for this module to function; but we are not dependent (only related to)
                                        // because HierarchyModule is not dependent on us.
        }

        #endregion

        #region Login

        /// <summary>
        /// The module keeps no per-session state in its fields, so logoff has nothing to release.
        /// </summary>
        public void logoff(NorneniaUserId norneniaUserId, string sessionId) {
        }

        #endregion

    }
}
