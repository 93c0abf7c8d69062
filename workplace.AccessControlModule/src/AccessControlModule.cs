/*
 * Manages access control lists (ACLs) for a workplace plugin module. Object-type ids are looked up
 * once per instance and cached, the module publishes itself as a static singleton, and it creates
 * and lists ACL rows through commands built by its DataAccess object. The constructor only creates
 * that DataAccess object, and initialized must run before any database method, because it passes
 * the schema, database type and connection string to it. Instance is set as the last step of
 * initialized, and shutdown clears the instance fields and the singleton again.
 */
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia;
using System;
using System.Data;
using System.Text;
using System.Threading;
using System.Resources;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Xml.Schema;
using System.Collections.Concurrent;
using log4net;
using wpcommon;
using workplace.plugin;

namespace workplace.AccessControlModule
{
    [Serializable]
    [WorkplaceModelPlugin()]
    public partial class AccessControlModule : IModuleModel
    {
        /// <summary>
        /// Shared by all instances and created once in the static constructor; the
        /// PermissionManager below is built on top of this same data access object.
        /// </summary>
        public static readonly PermissionManagerDataAccess PermissionManagerDataAccess;
        public static readonly PermissionManager PermissionManager;
        internal static readonly ILog logger = LogManager.GetLogger(typeof(AccessControlModule));

        /// <summary>
        /// Null means not loaded yet; it is filled lazily by CustomActionListCache and also eagerly
        /// in initialized.
        /// </summary>
        private CustomActionList customActionListCache;
        /// <summary>
        /// These four nullable ids use null to mean "not looked up yet"; each is read from the
        /// database by its description once and then reused for the life of the instance.
        /// </summary>
        private int? folderObjectId;
        private int? documentObjectId;
        private int? repFieldObjectId;
        private int? actionMenuObjectId;

        /// <summary>
        /// Order matters here, because PermissionManager takes the already created
        /// PermissionManagerDataAccess as its constructor argument.
        /// </summary>
        static AccessControlModule()
        {
            PermissionManagerDataAccess = new PermissionManagerDataAccess();
            PermissionManager = new PermissionManager(PermissionManagerDataAccess);
        }
        /// <summary>
        /// On the first read this calls GetCustomActions and stores the result, and later reads
        /// return the stored list.
        /// </summary>
        public CustomActionList CustomActionListCache
        {
            get
            {
                if (customActionListCache == null)
                {
                    customActionListCache = GetCustomActions();
                }
                return customActionListCache;
            }
        }

        /// <summary>
        /// A connection is opened only on the first read, used to look up the object type whose
        /// description is "Folder", and disposed by the using block right after; the id is cached
        /// from then on.
        /// </summary>
        public int FolderObjectId
        {
            get
            {
                if (folderObjectId == null)
                {
                    using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        folderObjectId = _dataaccess.GetObjectTypeIDByDesc(connection, null, "Folder");
                    }
                }
                return (int)folderObjectId;
            }
        }

        /// <summary>
        /// Same lazy, cached lookup as FolderObjectId, with the description "Document".
        /// </summary>
        public int DocumentObjectId
        {
            get
            {
                if (documentObjectId == null)
                {
                    using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        documentObjectId = _dataaccess.GetObjectTypeIDByDesc(connection, null, "Document");
                    }
                }
                return (int)documentObjectId;
            }
        }

        /// <summary>
        /// Same lazy, cached lookup as FolderObjectId, with the description "RepField".
        /// </summary>
        public int RepFieldObjectId
        {
            get
            {
                if (repFieldObjectId == null)
                {
                    using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        repFieldObjectId = _dataaccess.GetObjectTypeIDByDesc(connection, null, "RepField");
                    }
                }
                return (int)repFieldObjectId;
            }
        }

        /// <summary>
        /// Same lazy, cached lookup as FolderObjectId, with the description "ActionMenu".
        /// </summary>
        public int ActionMenuObjectId
        {
            get
            {
                if (actionMenuObjectId == null)
                {
                    using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        actionMenuObjectId = _dataaccess.GetObjectTypeIDByDesc(connection, null, "ActionMenu");
                    }
                }
                return (int)actionMenuObjectId;
            }
        }


        /// <summary>
        /// Only creates the DataAccess object; no query can run through it until initialized has
        /// given it the schema and connection settings.
        /// </summary>
        public AccessControlModule()
        {
            this._dataaccess = new DataAccess();
        }

        /// <summary>
        /// The display text comes from the "Metadata-String" resource embedded in this type's
        /// assembly, using the key CASCADE_ACCESS_RIGHTS; the node is marked as fetched, and
        /// getkids returns an empty collection in any case.
        /// </summary>
        public UserTreeNode rootnode()
        {
            ResourceManager resourceManager = new ResourceManager(this.GetType().Namespace + ".Metadata-String", System.Reflection.Assembly.GetAssembly(this.GetType()));
            string rpname = resourceManager.GetString("CASCADE_ACCESS_RIGHTS");
            UserTreeNode n = new workplace.UserTreeNode(new UserNodeData("AccessControlModule", rpname, $""));
            n.data.fetched = true;
            return n;
        }

        /// <summary>
        /// Returns an empty collection for every user, session and path, so this module's tree node
        /// has no children.
        /// </summary>
        public TreeNode.TreeNodeCollection getkids(Nornenia.API.NorneniaUserId norneniaUserId, string sessionId, NodePath nodepath)
        {
            return new TreeNode.TreeNodeCollection();
        }

        public string id
        {
            get { return "AccessControlModule.2020"; }
        }

        /// <summary>
        /// Returns two entries: the bare module name, and the name followed by "$#" and a
        /// description text.
        /// </summary>
        public StringCollection descriptions()
        {
            StringCollection desc = new StringCollection();
            desc.Add("AccessControlModule");
            int pos =desc.Add("AccessControlModule$#AccessControlModule Implementierung");

            return desc;
        }

        public Type services()
        {
            return typeof(workplace.AccessControlModule.Services);
        }

        /// <summary>
        /// Null before the first successful initialized call and again after shutdown; Instance and
        /// instance() just return this field.
        /// </summary>
        static private AccessControlModule propthis;
        static public AccessControlModule instance()
        {
            return AccessControlModule.Instance;
        }
        static public AccessControlModule Instance
        {
            get { return AccessControlModule.propthis; }
        }

        /// <summary>
        /// Creates a new Services object on each call; nothing is cached.
        /// </summary>
        public static Services GetServices()
        {
            return new Services();
        }

        private IWorkplaceManager _wpmanager;
        private DataAccess _dataaccess;
        /// <summary>
        /// Read from configuration once, during initialized.
        /// </summary>
        private int _userListPageSize;
        /// <summary>
        /// Created empty on every initialized call and set to null by shutdown.
        /// </summary>
        private ConcurrentDictionary<int, string> preprocessedIdsCache;

        /// <summary>
        /// Overload that always asks for the ACL sync thread to be started.
        /// </summary>
        public void initialized(IWorkplaceManager wpmanager)
        {
            initialized(wpmanager, true);
        }

        public void initialized(IWorkplaceManager wpmanager, bool startUserSync)
        {
            // Locking on the instance makes concurrent initialized calls on the same object run
            // one after another.
            lock (this)
            {
                // Once a module has been published, only a manager whose runtime type name is
                // exactly "workplace.ServerManager" may initialize again; any other manager is
                // logged and ignored, so its settings never reach this instance.
                if (propthis != null)
                {
                    if (wpmanager.GetType().ToString() != "workplace.ServerManager")
                    {
                        logger.Warn(GetType().Name + ".initialized called a second time for something that is not a ServerManager. Ignoring.");
                        return;
                    }
                }

                // The custom actions are reloaded here even if the lazy property has already
                // loaded them.
                this.customActionListCache = this.GetCustomActions();

                this._wpmanager = wpmanager;

                wpcommon.Logger.Log.Debug("Initializing AccessControl dao");

                {
                    String schemaname = ConfigurationFileManager.NorneniaDbSchema;

                    // This step must come before any ACL query, since every command below is built
                    // by _dataaccess.
                    _dataaccess.initialized(schemaname, _wpmanager.dbtype(), _wpmanager.dbconnectionstring());
                }

                _userListPageSize = ConfigurationFileManager.UserListRowCount;

                preprocessedIdsCache = new ConcurrentDictionary<int, string>();

                // The sync thread runs SynchronizeAcls only when startUserSync is true and the
                // manager is not a ServerManager; initialized does not wait for it.
                if (startUserSync)
                {
                    if (wpmanager.GetType().ToString() != "workplace.ServerManager") // no executed on the server
                    {
                        Thread syncthread = new Thread(SynchronizeAcls);
                        syncthread.Start();
                    }
                }

                // Published last, so an exception in any earlier step leaves the static instance
                // as it was.
                propthis = this;
            }
        }

        /// <summary>
        /// Calls Utilities.CreateUserSettings with null and 0.
        /// </summary>
        public void SynchronizePools()
        {
            Utilities.CreateUserSettings(null, 0);
        }

        /// <summary>
        /// After this call _dataaccess is null, so the database methods of this instance can no
        /// longer be used.
        /// </summary>
        public void shutdown()
        {
            this.preprocessedIdsCache = null;
            this._wpmanager = null;
            this._dataaccess = null;
            AccessControlModule.propthis = null;
        }

        #region ACL Table
 
        /// <summary>
        /// Fixed negative constants that serve as special ACL ids.
        /// </summary>
        public static int DefaultAclIdInheritedFromParent
        {
            get { return -1;}
        }

        public static int DefaultFieldAclId
        {
            get { return -5; }
        }
          
        /// <summary>
        /// Runs the find-system-ACL command inside the caller's connection and transaction, and
        /// returns true whenever ExecuteScalar gives anything other than null; DBNull.Value is not
        /// null, so it also counts as found.
        /// </summary>
        public bool ExistsSystemACL(int tenantId, string aclName, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            bool retVal = false;

            //checks if the system contains an acl with additional criteria
            using (NorneniaDBCommand cmd = _dataaccess.CmdFindSystemAcl( connection))
            {
                cmd.Transaction = transaction;
                // An empty name is sent as DBNull.Value rather than as ""; CreateACL uses the same
                // rule for name, description and type.
                if (aclName != "")
                    cmd.SetParamValue("ParamAclName", aclName);
                else
                    cmd.SetParamValue("ParamAclName", System.DBNull.Value);

                cmd.SetParamValue("ParamTenantId", tenantId);

                if (cmd.ExecuteScalar() != null)
                    {
                        retVal = true;
                    }
                
            }

            return retVal;
        }

        /// <summary>
        /// Short overload: not private, creator 0 (which records user 1), DateTime.MinValue, an
        /// empty component id, and its own connection.
        /// </summary>
        public int CreateACL(string aclName, string aclDesc, workplace.AccessControlCommon.AclType aclType,
            int objModuleId, int tenantId, bool useForSharing, bool autogenerated)
        {
            return CreateACL(aclName, aclDesc, aclType,
                objModuleId, tenantId, useForSharing, autogenerated, false, 0, DateTime.MinValue, "");
        }

        public int CreateACL(string aclName, string aclDesc, workplace.AccessControlCommon.AclType aclType,
            int objModuleId, int tenantId, bool useForSharing, bool autogenerated,
            bool isPrivate, int createdOrModifiedBy, DateTime createdOrModifiedAt, string componentId,
            NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            int aclId = 0;

            // When the caller passes a connection, the context joins that connection and
            // transaction; otherwise it opens its own from configuration.
            bool externalConnection = (connection != null);

            using (DBContext dbctx = externalConnection ? DBContext.CreateExternalDBContext(connection, transaction) : DBContext.CreateOwnDBContext(ConfigurationFileManager.NorneniaDbConnection, true))
            {
                // The duplicate check and the insert use the same connection and transaction.
                if (!ExistsSystemACL(tenantId, aclName, dbctx.Connection, dbctx.Transaction))
                {
                    using (NorneniaDBCommand cmd = _dataaccess.CmdCreateAcl(dbctx.Connection))
                    {
                        cmd.Transaction = dbctx.Transaction;

                        if (aclName != "")
                            cmd.SetParamValue("ParamAclName", aclName);
                        else
                            cmd.SetParamValue("ParamAclName", System.DBNull.Value);

                        if (aclDesc != "")
                            cmd.SetParamValue("ParamAclDesc", aclDesc);
                        else
                            cmd.SetParamValue("ParamAclDesc", System.DBNull.Value);

                        cmd.SetParamValue("ParamObjModuleId", objModuleId);

                        // The enum is turned into its string form, and an empty string is stored
                        // as DBNull.
                        if (workplace.AccessControlCommon.ACL.GetStringAclType(aclType) != "")
                            cmd.SetParamValue("ParamAclType", workplace.AccessControlCommon.ACL.GetStringAclType(aclType));
                        else
                            cmd.SetParamValue("ParamAclType", System.DBNull.Value);

                        cmd.SetParamValue("ParamUseForSharing", useForSharing);

						if (autogenerated)
							cmd.SetParamValue("ParamAutoGenerated", 1);
						else
							cmd.SetParamValue("ParamAutoGenerated", 0);

						if (isPrivate)
                            cmd.SetParamValue("ParamPrivate", 1);
                        else
                            cmd.SetParamValue("ParamPrivate", 0);
                        // if createdBy = 0, acl was created on this server -> insert default record (user id 1)
                        if (createdOrModifiedBy == 0)
                        {
                            cmd.SetParamValue("ParamCreatedBy", 1);
                            cmd.SetParamValue("ParamLastModifiedBy", 1);
                        }
                        // acl was created on other server -> insert record with user id from other server
                        else
                        {
                            cmd.SetParamValue("ParamCreatedBy", createdOrModifiedBy);
                            cmd.SetParamValue("ParamLastModifiedBy", createdOrModifiedBy);
                        }
                        cmd.SetParamValue("ParamCreatedAt", DateTime.UtcNow);
                        cmd.SetParamValue("ParamLastModifiedAt", DateTime.UtcNow);
                        cmd.SetParamValue("ParamAutoGenerated", autogenerated);
                        // The internal id is generated from "Acl" and "ACL Name " + aclName; for
                        // example, the name "Sales" gives the input "ACL Name Sales".
                        cmd.SetParamValue("ParamInternalID", Utilities.GenerateInternalID("Acl", "ACL Name " + aclName));
                        cmd.SetParamValue("ParamComponentID", componentId);
                        cmd.SetParamValue("ParamTenantId", tenantId);

                        // The command reports its status through output parameters:
                        // ParamReturnedID values of -1 and -2 become ApplicationExceptions, and
                        // any other value leads on to reading the new id from ParamAclId.
                        int result = cmd.ExecuteNonQuery();

                        int returncode = Convert.ToInt32(cmd.GetParameterValueEx("ParamReturnedID"));
                        if ( returncode == -1)
                        {
                            throw new System.ApplicationException("ACL " + aclName + " already exists");
                        }
                        else if (returncode == -2)
                        {
                            throw new System.ApplicationException("Can not copy a user with "
                                                   + "the same name as the administrator user");
                        }

                        aclId = Convert.ToInt32(cmd.GetParameterValueEx("ParamAclId"));

                        // Commit is reached only after both output parameters have been read, so
                        // either exception above skips it.
                        dbctx.Commit();
                    } 
                }
                else
                    throw new Exception("system acl exists already, duplicate name");
            }
            // Every path that gets here has set aclId from ParamAclId; all other paths throw.
            return aclId;        
        }

        public workplace.AccessControlCommon.ACLList GetAcls4ObjectType(int objectTypeId, int tenantId,
            bool sharingAclsOnly, bool privateList, bool autogenerated)
        {
            workplace.AccessControlCommon.ACLList aclList = new
                workplace.AccessControlCommon.ACLList();
            // Uses the connection exposed by _dataaccess, whereas GetAcls4Dialog opens one from
            // configuration.
            using ( NorneniaDBConnection connection = _dataaccess.Connection )
            {
                using ( NorneniaDBCommand cmd =
                    _dataaccess.CmdGetAclList(connection) ) 
				{
					{
                        cmd.SetParamValue("ParamObjTypeId", objectTypeId);
                        cmd.SetParamValue("ParamTenantId", tenantId);
                        cmd.SetParamValue("ParamPrivate", privateList);
                        cmd.SetParamValue("ParamAutoGenerated", autogenerated);
                        cmd.SetParamValue("ParamUseForSharing", sharingAclsOnly);

						using (IDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								workplace.AccessControlCommon.ACL acl = new
									workplace.AccessControlCommon.ACL();

								acl.aclId = !reader.IsDBNull(reader.GetOrdinal("ACL_ID")) ? Convert.ToInt32(reader["ACL_ID"]) : 0;
								acl.aclName = !reader.IsDBNull(reader.GetOrdinal("ACL_NAME")) ? reader["ACL_NAME"].ToString() : "";
								acl.aclDescription = !reader.IsDBNull(reader.GetOrdinal("ACL_DESCRIPTION")) ? reader["ACL_DESCRIPTION"].ToString() : "";
#pragma warning disable 618
								acl.aclType = workplace.AccessControlCommon.AclType.ACL_TYPE_NORMAL;
#pragma warning restore 618
								acl.objTypeOrModuleId = !reader.IsDBNull(reader.GetOrdinal("OBJ_MODULE_ID")) ? Convert.ToInt32(reader["OBJ_MODULE_ID"]) : 0;
								acl.objTypeOrModuleDescription = !reader.IsDBNull(reader.GetOrdinal("OBJ_MODULE_DESC")) ? reader["OBJ_MODULE_DESC"].ToString() : "";
								acl.isAutogenerated = Convert.ToBoolean(reader["AUTO_GENERATED"]);
								if (Convert.ToBoolean(reader["PRIVATE"]))
								{
									acl.isPrivate = true;
								}
								else
								{
									acl.isPrivate = false;
								}
								// A NULL in USE_FOR_SHARING counts as false.
								if (reader.IsDBNull(reader.GetOrdinal("USE_FOR_SHARING")))
								{
									acl.useForSharing = false;
								}
								else if (Convert.ToBoolean(reader["USE_FOR_SHARING"])) 
								{
									acl.useForSharing = true;
								}
								else
								{
									acl.useForSharing = false;
								}
								// A NULL creator maps to user 1, the same id CreateACL writes when
								// createdOrModifiedBy is 0.
								acl.createdBy = reader.IsDBNull(reader.GetOrdinal("NORNENIA_CREATED_BY")) ? 1 : Convert.ToInt32(reader["NORNENIA_CREATED_BY"]);
								acl.createdAt = reader.IsDBNull(reader.GetOrdinal("NORNENIA_CREATED_AT")) ? DateTime.MinValue : Convert.ToDateTime(reader["NORNENIA_CREATED_AT"]);
								DateTime createdAtParsed = DateTime.SpecifyKind(acl.createdAt, DateTimeKind.Utc);
								acl.lastModifiedBy = reader.IsDBNull(reader.GetOrdinal("NORNENIA_LAST_MODIFIED_BY")) ? 1 : Convert.ToInt32(reader["NORNENIA_LAST_MODIFIED_BY"]);
								acl.lastModifiedAt = reader.IsDBNull(reader.GetOrdinal("NORNENIA_LAST_MODIFIED_AT")) ? DateTime.MinValue : Convert.ToDateTime(reader["NORNENIA_LAST_MODIFIED_AT"]);
								DateTime lastModifiedAtParsed = DateTime.SpecifyKind(acl.lastModifiedAt, DateTimeKind.Utc);
								acl.InternalID = reader.IsDBNull(reader.GetOrdinal("NORNENIA_INTERNAL_ID")) ? "" : Convert.ToString(reader["NORNENIA_INTERNAL_ID"]);
								acl.ComponentID = reader.IsDBNull(reader.GetOrdinal("NORNENIA_COMPONENT_ID")) ? "" : Convert.ToString(reader["NORNENIA_COMPONENT_ID"]);
								acl.predefined = !reader.IsDBNull(reader.GetOrdinal("NORNENIA_PREDEFINED")) && Convert.ToBoolean(reader["NORNENIA_PREDEFINED"]);
								aclList.Add(acl);
							}
						}
                    }
                } 
            }
            return aclList;
        }

        /// <summary>
        /// All filters, including prefixText, are given to CmdGetAclList4Dialog when the command is
        /// built, so no parameters are set here; the row mapping matches GetAcls4ObjectType field
        /// for field.
        /// </summary>
        public workplace.AccessControlCommon.ACLList GetAcls4Dialog(int objectTypeId, int departmentid, bool privateList, bool predefined, string prefixText)
        {
            workplace.AccessControlCommon.ACLList aclList = new
                workplace.AccessControlCommon.ACLList();
            using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (NorneniaDBCommand cmd =
                    _dataaccess.CmdGetAclList4Dialog(connection, objectTypeId, departmentid, privateList, predefined, prefixText))
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            {
                                workplace.AccessControlCommon.ACL acl = new
                                    workplace.AccessControlCommon.ACL();

                                acl.aclId = !reader.IsDBNull(reader.GetOrdinal("ACL_ID")) ? Convert.ToInt32(reader["ACL_ID"]) : 0;
                                acl.aclName = !reader.IsDBNull(reader.GetOrdinal("ACL_NAME")) ? reader["ACL_NAME"].ToString() : "";
                                acl.aclDescription = !reader.IsDBNull(reader.GetOrdinal("ACL_DESCRIPTION")) ? reader["ACL_DESCRIPTION"].ToString() : "";
#pragma warning disable 618
                                acl.aclType = workplace.AccessControlCommon.AclType.ACL_TYPE_NORMAL;
#pragma warning restore 618
                                acl.objTypeOrModuleId = !reader.IsDBNull(reader.GetOrdinal("OBJ_MODULE_ID")) ? Convert.ToInt32(reader["OBJ_MODULE_ID"]) : 0;
                                acl.objTypeOrModuleDescription = !reader.IsDBNull(reader.GetOrdinal("OBJ_MODULE_DESC")) ? reader["OBJ_MODULE_DESC"].ToString() : "";
                                acl.isAutogenerated = Convert.ToBoolean(reader["AUTO_GENERATED"]);
                                if (Convert.ToBoolean(reader["PRIVATE"]))
                                {
                                    acl.isPrivate = true;
                                }
                                else
                                {
                                    acl.isPrivate = false;
                                }
                                if (reader.IsDBNull(reader.GetOrdinal("USE_FOR_SHARING")))
                                {
                                    acl.useForSharing = false;
                                }
                                else if (Convert.ToBoolean(reader["USE_FOR_SHARING"]))
                                {
                                    acl.useForSharing = true;
                                }
                                else
                                {
                                    acl.useForSharing = false;
                                }
                                acl.createdBy = reader.IsDBNull(reader.GetOrdinal("NORNENIA_CREATED_BY")) ? 1 : Convert.ToInt32(reader["NORNENIA_CREATED_BY"]);
                                acl.createdAt = reader.IsDBNull(reader.GetOrdinal("NORNENIA_CREATED_AT")) ? DateTime.MinValue : Convert.ToDateTime(reader["NORNENIA_CREATED_AT"]);
                                DateTime createdAtParsed = DateTime.SpecifyKind(acl.createdAt, DateTimeKind.Utc);
                                acl.lastModifiedBy = reader.IsDBNull(reader.GetOrdinal("NORNENIA_LAST_MODIFIED_BY")) ? 1 : Convert.ToInt32(reader["NORNENIA_LAST_MODIFIED_BY"]);
                                acl.lastModifiedAt = reader.IsDBNull(reader.GetOrdinal("NORNENIA_LAST_MODIFIED_AT")) ? DateTime.MinValue : Convert.ToDateTime(reader["NORNENIA_LAST_MODIFIED_AT"]);
                                DateTime lastModifiedAtParsed = DateTime.SpecifyKind(acl.lastModifiedAt, DateTimeKind.Utc);
                                acl.InternalID = reader.IsDBNull(reader.GetOrdinal("NORNENIA_INTERNAL_ID")) ? "" : Convert.ToString(reader["NORNENIA_INTERNAL_ID"]);
                                acl.ComponentID = reader.IsDBNull(reader.GetOrdinal("NORNENIA_COMPONENT_ID")) ? "" : Convert.ToString(reader["NORNENIA_COMPONENT_ID"]);
                                acl.predefined = !reader.IsDBNull(reader.GetOrdinal("NORNENIA_PREDEFINED")) && Convert.ToBoolean(reader["NORNENIA_PREDEFINED"]);
                                aclList.Add(acl);
                            }
                    }
                }
            }
            return aclList;
        }

        /// <summary>
        /// Turns the enum into an id with GetObjectTypeId and delegates; departmentid is passed on
        /// as the tenant id.
        /// </summary>
        public workplace.AccessControlCommon.ACLList GetAcls4ObjectType(workplace.AccessControlCommon.AclObjectType objecttype, int departmentid, bool sharingAclsOnly, bool privateList, bool autogenerated)
        {
            int objtypeid = GetObjectTypeId(objecttype);
            return GetAcls4ObjectType(objtypeid, departmentid, sharingAclsOnly, privateList, autogenerated);
        }

        public workplace.AccessControlCommon.ACLList GetACLs4Sharing(workplace.AccessControlCommon.AclObjectType objecttype, int departmentid)
        {
            int objtypeid = GetObjectTypeId(objecttype);
            return GetAcls4ObjectType(objtypeid, departmentid, true, true, false);
        }

        #endregion
    }
}
