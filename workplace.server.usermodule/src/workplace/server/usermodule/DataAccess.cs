/*
 * Gives the user module its database layer for users, groups, group nesting, tenants and group
 * modules. Nested descriptor classes name the tables and their columns, and a static loader builds
 * one shared set of them, prefixed with the schema, the first time a DataAccess is constructed.
 * The read methods open a connection through ConfigurationFileManager, dispose it when done, and
 * map rows into UserGroup, GroupMember or DataTable results. The methods that return a command
 * only build its SQL and parameters on a connection the caller supplies, and leave values,
 * execution and disposal to that caller. The tenant and group import methods run inside the
 * caller's transaction and look a record up first by internal id and then by name, before they
 * insert it, update it or throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Nornenia.API;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Ixvavik.Auditing;
using workplace.AccessControlCommon;
using wpcommon;
using AppResources;


namespace workplace.server.usermodule
{
    /// <summary>
    /// Handles all database access responsibilities for the User Module
    /// </summary>
    public partial class DataAccess
    {
        #region Database Table Values

        #region Table NORNENIA_GROUPREF

        /// <summary>
        /// Descriptor for the group table. LoadUserTabInfos builds the shared instance from the
        /// schema-prefixed name and the context connection, and that is the only constructor this
        /// class has. The instance is reached through TabNorneniaGroupref.
        /// </summary>
        public class NORNENIA_GROUPREF : NorneniaDBTableInfo
        {
            public ColumnInfo GROUP_ID;
            public ColumnInfo FQDN;
            public ColumnInfo GROUP_NAME;
            public ColumnInfo GROUP_DESCRIPTION;
            public ColumnInfo LDAPPATH;
            public ColumnInfo DISPLAYNAME;
            public ColumnInfo EMAILADDRESS;
            public ColumnInfo GUID;
            public ColumnInfo OWN_GROUP;
            public ColumnInfo INTERNAL_ID;
            public ColumnInfo COMPONENT_ID;
            public ColumnInfo PREDEFINED;
            public ColumnInfo DELETED;
            public ColumnInfo OWNER;
            public ColumnInfo OWNER_USER_ID;
            public ColumnInfo SID;
            public ColumnInfo TENANT_ID;
            public ColumnInfo DOWNLEVEL_LOGON_NAME;

            public NORNENIA_GROUPREF(string fullName, NorneniaDBConnection dbConn)
                : base(fullName, dbConn)
            { }
        }

        #endregion

        #region Table NORNENIA_USERREFERENCE

        /// <summary>
        /// Descriptor for the user table, exposed through TabNorneniaUserreference. Queries below
        /// also read or write columns of this table that have no field here, such as FQDN,
        /// DEPARTMENT and DEPARTMENT_FQDN, so the field list does not map the whole table.
        /// </summary>
        public class NORNENIA_USERREFERENCE : NorneniaDBTableInfo
        {
            public ColumnInfo USER_ID;
            public ColumnInfo USER_NAME;
            public ColumnInfo FULL_NAME;
            public ColumnInfo DESCRIPTION;
            public ColumnInfo USER_EMAIL;
            public ColumnInfo LDAPPATH;
            public ColumnInfo GUID;
            public ColumnInfo LAST_ADUPDATE;
            public ColumnInfo DISPLAY_NAME;
            public ColumnInfo LANGUAGE;
            public ColumnInfo USER_SETTINGS;
            public ColumnInfo DELETED;
            public ColumnInfo FIRST_NAME;
            public ColumnInfo LAST_NAME;
            public ColumnInfo DOWNLEVEL_LOGON_NAME;
            public ColumnInfo SID;
            public ColumnInfo TENANT_ID;


            public NORNENIA_USERREFERENCE(string fullName, NorneniaDBConnection dbConn)
                : base(fullName, dbConn)
            { }
        }

        #endregion

        #region Table NORNENIA_USERGROUPREF

        /// <summary>
        /// Descriptor for user-to-group membership, one row per USER_ID and GROUP_ID pair with a
        /// MEMBERLEVEL. AssignUserToGroup inserts level 1 rows, and the hierarchy queries elsewhere
        /// read level 0 as the direct case.
        /// </summary>
        public class NORNENIA_USERGROUPREF : NorneniaDBTableInfo
        {
            /// <summary>
            /// These descriptors are created eagerly, while NORNENIA_GROUPREF and NORNENIA_USERREFERENCE only
            /// get their columns through the base constructor that takes a connection.
            /// </summary>
            public ColumnInfo GROUP_ID = new ColumnInfo("GROUP_ID", DbType.Int32, "ItemId_AA40B6B8_FB18_4c72_8034_D4DFB1E49E03", LenType.Integer, 10, 0, false);
            public ColumnInfo USER_ID = new ColumnInfo("USER_ID", DbType.Int32, "ItemId_5177A3E1_AA13_4f50_ADC8_418B0DABEA50", LenType.Integer, 10, 0, false);
            public ColumnInfo MEMBERLEVEL = new ColumnInfo("MEMBERLEVEL", DbType.Int32, "ItemId_F327795B_99C5_487c_9E95_F88B701EACB2", LenType.Integer, 10, 0, false);
            public NORNENIA_USERGROUPREF(string fullName, NorneniaDBConnection dbConn)
                : base(fullName, dbConn)
            { }


            /// <summary>
            /// Only sets TableName and takes no connection. C# runs field initialisers before every
            /// constructor body, so the three column descriptors above exist on instances made this
            /// way too.
            /// </summary>
            public NORNENIA_USERGROUPREF(string fullName)
            {
                this.TableName = fullName;
            }
        }

        #endregion

        #region Table NORNENIA_GROUPGROUPREF
        /// <summary>
        /// Descriptor for group nesting: each row pairs a GROUP_ID with a SUBGROUP_ID and carries a
        /// MEMBERLEVEL. The delete command in InitGroupGroupRef and the duplicate check in
        /// ImportGroupMember both identify a row by the GROUP_ID and SUBGROUP_ID pair.
        /// </summary>
        public class NORNENIA_GROUPGROUPREF : NorneniaDBTableInfo
        {
            public ColumnInfo GROUP_ID = new ColumnInfo("GROUP_ID", DbType.Int32, "ItemId_681B0A45_CBB2_479f_B239_B4CF4A97F5DE", LenType.Integer, 10, 0, false);
            public ColumnInfo SUBGROUP_ID = new ColumnInfo("SUBGROUP_ID", DbType.Int32, "ItemId_F000554D_78EF_4629_A0F3_9259E9E3CDD0", LenType.Integer, 10, 0, false);
            public ColumnInfo MEMBERLEVEL = new ColumnInfo("MEMBERLEVEL", DbType.Int32, "ItemId_C46C9453_6C6D_4ebd_9DF5_45BE94228DA9", LenType.Integer, 10, 0, false);

            public NORNENIA_GROUPGROUPREF(string fullName, NorneniaDBConnection dbConn)
                : base(fullName, dbConn)
            { }

            public NORNENIA_GROUPGROUPREF(string fullName)
            {
                this.TableName = fullName;
            }
        }

        #endregion

        #region Table IP_USERLOGIN
        /// <summary>
        /// Descriptor for the login table, whose rows carry a USER_ID. Its USER_ID passes the same
        /// ItemId string as NORNENIA_USERGROUPREF.USER_ID, while every other column passes an empty
        /// string in that position. LoadUserTabInfos builds it through the name-only constructor,
        /// like the two membership tables.
        /// </summary>
        public class IP_USERLOGIN : NorneniaDBTableInfo
        {
            public ColumnInfo USER_ID = new ColumnInfo("USER_ID", DbType.Int32, "ItemId_5177A3E1_AA13_4f50_ADC8_418B0DABEA50", LenType.Integer, 10, 0, false);
            public ColumnInfo EMAIL_CONFIRMED = new ColumnInfo("EMAIL_CONFIRMED", DbType.Byte, "", LenType.Integer, 3, 0, false);
            public ColumnInfo LOCKOUT_ENABLED = new ColumnInfo("LOCKOUT_ENABLED", DbType.Byte, "", LenType.Integer, 3, 0, false);
            public ColumnInfo LOCKOUT_END = new ColumnInfo("LOCKOUT_END", DbType.DateTime, "", LenType.DateTime, 23, 3, true);
            public ColumnInfo PASSWORD_HASH = new ColumnInfo("PASSWORD_HASH", DbType.AnsiString, "", LenType.AnsiString, 2000, 0, true);
            public ColumnInfo SECURITY_STAMP = new ColumnInfo("SECURITY_STAMP", DbType.AnsiString, "", LenType.AnsiString, 2000, 0, true);
            public ColumnInfo TWOFACTOR_ENABLED = new ColumnInfo("TWOFACTOR_ENABLED", DbType.Byte, "", LenType.Integer, 3, 0, false);
            public ColumnInfo ACCESSFAILED_COUNT = new ColumnInfo("ACCESSFAILED_COUNT", DbType.Int32, "", LenType.Integer, 10, 0, false);
            public ColumnInfo LOGIN_TOKEN = new ColumnInfo("LOGIN_TOKEN", DbType.AnsiString, "", LenType.AnsiString, 2000, 0, true);
            public ColumnInfo CREATED_BY = new ColumnInfo("CREATED_BY", DbType.Int32, "", LenType.Integer, 10, 0, false);
            public ColumnInfo CREATED = new ColumnInfo("CREATED", DbType.DateTime, "", LenType.DateTime, 23, 3, false);
            public ColumnInfo MFA_RECOVERY_CODES = new ColumnInfo("MFA_RECOVERY_CODES", DbType.AnsiString, "", LenType.DateTime, 400, 0, true);
            public ColumnInfo MFA_KEY = new ColumnInfo("MFA_KEY", DbType.AnsiString, "", LenType.DateTime, 200, 0, true);
            public IP_USERLOGIN(string fullName, NorneniaDBConnection dbConn)
                : base(fullName, dbConn)
            { }

            public IP_USERLOGIN(string fullName)
            {
                this.TableName = fullName;
            }
        }

        #endregion


        /// <summary>
        /// Descriptor for the property mapping table that GetAllAdProperties reads.
        /// LoadUserTabInfos does not create an instance, so any code that needs one has to build it
        /// with a name and a connection.
        /// </summary>
        public class NORNENIA_ADPROPERTYMAPPINGS : NorneniaDBTableInfo
        {
            public ColumnInfo MAPID;
            public ColumnInfo MAP_TO;
            public ColumnInfo MAPPED_COLUMN_NAME;
            public ColumnInfo LDAPPATH;
            public ColumnInfo AD_PROPERTY_NAME;
            public ColumnInfo AD_PROPERTY_TYPE;
            public ColumnInfo AD_PROPERTY_ERRORMSG;

            public NORNENIA_ADPROPERTYMAPPINGS(string fullName, NorneniaDBConnection dbConn)
                : base(fullName, dbConn)
            { }

        }

        #endregion

        #region Constructor

        /// <summary>
        /// Static, so all DataAccess instances share it. It is null until LoadUserTabInfos runs,
        /// and GetUserTabInfos tests only this field to decide whether all five descriptors still
        /// have to be loaded.
        /// </summary>
        static NORNENIA_GROUPREF groupref = null; //instance reference of class NORNENIA_GROUPREF
        static NORNENIA_USERREFERENCE userref = null; //instance reference of class NORNENIA_USERREFERENCE
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);//instance reference of class log4net.ILog to enable logging

        #region Table references

        /// <summary>
        /// Returns null until the first DataAccess is constructed or GetUserTabInfos has run.
        /// </summary>
        public static NORNENIA_GROUPREF TabNorneniaGroupref
        {
            get { return groupref; }
        }

        public static NORNENIA_USERREFERENCE TabNorneniaUserreference
        {
            get { return userref; }
        }


        /// <summary>
        /// Public static fields, assigned again by each run of LoadUserTabInfos and writable from
        /// outside the class. They are null before the first load.
        /// </summary>
        public static NORNENIA_USERGROUPREF norneniaUserGroupref = null;
        public static NORNENIA_GROUPGROUPREF norneniaGroupGroupref = null;
        public static IP_USERLOGIN ipUserlogin = null;

        #endregion

        /// <summary>
        /// Reads the configured schema on every access and is concatenated in front of table names
        /// with no separator added. For example, a schema of "dbo." gives
        /// "dbo.NORNENIA_USERREFERENCE", so the configured value must carry its own trailing dot,
        /// or be empty.
        /// </summary>
        public string Schema
        {
            get { return ConfigurationFileManager.NorneniaDbSchema; }
        }

        /// <summary>
        /// Returns whatever ConfigurationFileManager.NorneniaDbConnection yields. Each caller in
        /// this class wraps the result in using or disposes it in finally.
        /// </summary>
        internal static NorneniaDBConnection GetConnection()
        {
            return ConfigurationFileManager.NorneniaDbConnection;
        }

        public DatabaseType TypeOfDB
        {
            get { return ConfigurationFileManager.NorneniaDbType; }
        }

        /// <summary>
        /// Loads the descriptors at most once per process, as long as groupref stays set. With a
        /// factory, a connection is opened only around the load and the given schema is used.
        /// Without one, LoadUserTabInfos falls back to configuration for both. Once groupref is
        /// set, a later call with a different schema or factory changes nothing.
        /// </summary>
        public static void GetUserTabInfos(Func<NorneniaDBConnection> connectDB = null, string dbScheme = null)
        {
            if (groupref == null)
            {
                if (connectDB != null)
                {
                    using (NorneniaDBConnection dbConn = connectDB())
                    {
                        LoadUserTabInfos(dbConn, dbScheme);
                    }
                }
                else
                    LoadUserTabInfos(null, null);
            }
        }

        /// <summary>
        /// Builds all five shared descriptors under one schema prefix. The caller's connection, or
        /// null, goes to CreateOrShareConnection. Only GROUPREF and USERREFERENCE receive
        /// context.Connection; the other three get just their names. The context is disposed when
        /// the block ends.
        /// </summary>
        private static void LoadUserTabInfos(NorneniaDBConnection dbConn = null, string dbScheme = null)
        {
            // A given dbScheme takes precedence. A null one, as passed from the no-factory branch
            // of GetUserTabInfos, falls back to NorneniaDbSchema.
            var kschema = dbScheme ?? ConfigurationFileManager.NorneniaDbSchema;
            using (DBContext context = ConfigurationFileManager.CreateOrShareConnection(dbConn))
            {
                // groupref is assigned first, so GetUserTabInfos treats the load as done from this
                // line on, even before the remaining four fields are set.
                groupref = new NORNENIA_GROUPREF(kschema + "NORNENIA_GROUPREF", context.Connection);
                userref = new NORNENIA_USERREFERENCE(kschema + "NORNENIA_USERREFERENCE", context.Connection);
                norneniaUserGroupref = new NORNENIA_USERGROUPREF(kschema + "NORNENIA_USERGROUPREF");
                norneniaGroupGroupref = new NORNENIA_GROUPGROUPREF(kschema + "NORNENIA_GROUPGROUPREF");
                ipUserlogin = new IP_USERLOGIN(kschema + "IP_USERLOGIN");
            }
        }

        /// <summary>
        /// Every new instance makes sure the shared descriptors exist. After the first load this is
        /// only the null test in GetUserTabInfos.
        /// </summary>
        public DataAccess()
        {
            GetUserTabInfos();
        }

        #endregion

        /// <summary>
        /// Looks up USER_ID by the directory GUID stored in ObjectGUID. The Guid is sent in "D"
        /// form, which is 32 hex digits in five dash-separated groups with no braces, as an
        /// AnsiString parameter of size 128. The scalar result is converted with -1 passed as the
        /// fallback, the same value userId starts with.
        /// </summary>
        public int FindUserIdByGUID(Guid guid)
        {
            int userId = -1;
            using (NorneniaDBConnection dbConn = GetConnection())
            {
                NorneniaDBCommand cmd = dbConn.CreateCommand();

                try
                {
                    // Only the schema is concatenated into the SQL text. The GUID goes in as the
                    // @OBJECTGUID parameter.
                    cmd.CommandText = string.Format(@"select USER_ID from " + Schema + @"NORNENIA_USERREFERENCE where ObjectGUID=@OBJECTGUID");
                    string pObjectGuid = cmd.AddParameterIn("@OBJECTGUID", DbType.AnsiString, guid.ToString("D"), 128);

                    return userId = DBAccess.ConvertValue<int>(cmd.ExecuteScalar(), -1);
                }
                finally
                {
                    // The command is disposed in finally even when ExecuteScalar throws, and the
                    // outer using then disposes the connection.
                    if (cmd != null)
                        cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds an adapter over NORNENIA_GROUPGROUPREF for batch updates. Inserts go through the
        /// stored procedure, and its LAST_INSERT_ID output is written back into the DataRow because
        /// UpdatedRowSource is OutputParameters. Deletes match on the group and subgroup pair. No
        /// update command is set, so modified rows cannot be saved through this adapter.
        /// </summary>
        public NorneniaDBDataAdapter InitGroupGroupRef(NorneniaDBConnection _connection, IDbTransaction tx)
        {
            // Holds the SELECT over the whole table and becomes the adapter's select command, so
            // Fill loads every group-to-group row. insertCmd, created next, is the command the
            // adapter actually uses for inserts.
            NorneniaDBCommand insertCommand = _connection.CreateCommand(tx, @"select * from " + Schema + @"NORNENIA_GROUPGROUPREF");
            NorneniaDBCommand insertCmd = _connection.CreateCommand(tx);
            NorneniaDBCommand updateCmd = _connection.CreateCommand(tx);
            NorneniaDBCommand deleteCmd = _connection.CreateCommand(tx);

            NorneniaDBDataAdapter adapter = new NorneniaDBDataAdapter(insertCommand);

            insertCmd.CommandType = CommandType.StoredProcedure;
            insertCmd.CommandText = Schema + @"NORNENIA_GROUPGROUPREF_INSERT";

            // Each parameter is tied to a DataRow column through its source column name. During
            // Update the adapter fills @Group_ID, @SUBGROUP_ID and @MEMBERLEVEL from the GROUP_ID,
            // SUBGROUP_ID and MEMBERLEVEL of every added row.
            string pInGroup_id = insertCmd.AddParameterDataAdapter("@Group_ID", DbType.Int32, 0, "GROUP_ID", ParameterDirection.Input);
            string pInSubGroup = insertCmd.AddParameterDataAdapter("@SUBGROUP_ID", DbType.Int32, 0, "SUBGROUP_ID", ParameterDirection.Input);

            string pInMemberLevel = insertCmd.AddParameterDataAdapter("@MEMBERLEVEL", DbType.Int32, 0, "MEMBERLEVEL", ParameterDirection.Input);

            string pOut = insertCmd.AddParameterDataAdapter("@LAST_INSERT_ID", DbType.Int32, 0, "LAST_INSERT_ID", ParameterDirection.Output);
            insertCmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

            adapter.InsertCommand = insertCmd;

            deleteCmd.CommandType = CommandType.Text;
            // Deletes only the single nesting row identified by both ids, because one group can
            // contain many subgroups. The two parameters take their values from the deleted row's
            // GROUP_ID and subgroup_id columns.
            deleteCmd.CommandText = @"delete from " + Schema + @"NORNENIA_GROUPGROUPREF where group_id=@GROUP_ID AND subgroup_id=@subgroup_id";

            string gid = deleteCmd.AddParameterDataAdapter("@GROUP_ID", DbType.Int32, 0, "GROUP_ID", ParameterDirection.Input);
            string sgid = deleteCmd.AddParameterDataAdapter("@subgroup_id", DbType.Int32, 0, "subgroup_id", ParameterDirection.Input);
            adapter.DeleteCommand = deleteCmd;

            return adapter;
        }

        /// <summary>
        /// Marks users as deleted rather than removing them. One UPDATE that sets DELETED = 1 with
        /// a USER_ID condition is built once and run again for each id, and an audit entry is
        /// written after each update. Commit runs only after the loop, so an exception from any
        /// update or audit call skips Commit. An empty sequence commits a transaction that changed
        /// nothing.
        /// </summary>
        public void DeleteUsers(IEnumerable<int> userIDs)
        {
            using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction dbTran = dbConn.BeginTransaction())
                {
                    using (NorneniaDBCommandBuilder.Update updateCmd = dbConn.CreateUpdate(dbTran, DBAccess.BuildObjectName(ConfigurationFileManager.NorneniaDbSchema, "NORNENIA_USERREFERENCE")))
                    {
                        updateCmd.AddSet("DELETED", 1);
                        updateCmd.AddConditionEqual("USER_ID", -1);
                        foreach (var item in userIDs)
                        {
                            // The USER_ID condition value is replaced before every Execute, so the
                            // same prepared update serves all ids.
                            updateCmd.SetParamValue("USER_ID", item);
                            updateCmd.Execute();
                            // The audit entry is written before Commit, inside the loop, so it is
                            // written even when a later id in the sequence makes the method throw.
                            DBAuditModule.Write(item, AuditSource.Admin, Ixvavik.Auditing.Action.Deleted, item,
                                ResourceStrings.audit_user_delete);
                        }
                        dbTran.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Lists the groups a user belongs to directly. Hierarchy view rows for the user at
        /// MEMBERLEVEL 0 are joined to the group table on group_id. Unlike GetAssignedGroups,
        /// groups are not filtered on DELETED and Deleted is not set. A user with no rows yields an
        /// empty list.
        /// </summary>
        public UserGroupList GetDirectAssignedGroups(int userid)
        {
            UserGroupList userGroupList = new UserGroupList();

            using (NorneniaDBConnection dbConn = GetConnection())
            {
                using (NorneniaDBCommand cmd = dbConn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    // OwnGroup is the constant 0, and email and departmentAdmin come back as the
                    // text 'NULL', not SQL NULL. The loop below does not read email or
                    // departmentAdmin.
                    cmd.CommandText = "Select Nornenia_groupref.group_name as groupName, "
                        + "Nornenia_groupref.group_description  as Description, "
                        + "Nornenia_grouphierarchv.group_id As groupId , 0" +
                        " as OwnGroup,  Nornenia_grouphierarchv.LDAPPATH as ldapPath, Nornenia_groupref.predefined, Nornenia_groupref.displayName as displayName, Nornenia_groupref.tenant_id, " +
                        "'NULL' as email, " +
                        "'NULL' as departmentAdmin " +
                        "from " + Schema + "Nornenia_grouphierarchv, " + Schema + "Nornenia_groupref " +
                        "where Nornenia_grouphierarchv.USER_ID =@ID and Nornenia_grouphierarchv.MEMBERLEVEL=0 " +
                        "and Nornenia_groupref.group_id = Nornenia_grouphierarchv.group_id ";

                    cmd.AddParameterIn("@ID", DbType.Int32, userid);

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            UserGroup user = new UserGroup();
                            user.userGroupName = DBAccess.ConvertValue<string>(reader, "groupName", "");
                            // fullName is copied from the group name, not from displayName as in
                            // GetAllGroupsWithDepartment.
                            user.fullName = user.userGroupName;
                            user.userGroupDescription = DBAccess.ConvertValue<string>(reader, "Description", "");
                            user.userGroupID = DBAccess.ConvertValue<int>(reader, "groupId", 0);
                            user.ownGroup = DBAccess.ConvertValue<bool>(reader, "OwnGroup", false);
                            user.predefined = DBAccess.ConvertValue<bool>(reader, "predefined", false);
                            user.ldapPath = DBAccess.ConvertValue<string>(reader, "ldapPath", "");
                            user.userType = UserType.Group;
                            user.displayName = DBAccess.ConvertValue<string>(reader, "displayName", "");
                            user.tenantId = DBAccess.ConvertValue<int>(reader, "tenant_id", 0);

                            userGroupList.Add(user);
                        }
                    }
                }
            }
            return userGroupList;
        }

        /// <summary>
        /// Lists every group the hierarchy view holds for the user, at any MEMBERLEVEL, and leaves
        /// out groups whose DELETED is not 0. ldapPath is selected but not copied into the result,
        /// unlike in GetDirectAssignedGroups.
        /// </summary>
        public UserGroupList GetAssignedGroups(int userid)
        {
            UserGroupList userGroupList = new UserGroupList();

            using (NorneniaDBConnection dbConn = GetConnection())
            {
                using (NorneniaDBCommand cmd = dbConn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    cmd.CommandText = @"Select Nornenia_groupref.group_name as groupName, "
                        + "Nornenia_groupref.group_description  as Description, "
                        + "Nornenia_grouphierarchv.group_id As groupId , 0" +
                        " as OwnGroup,  Nornenia_grouphierarchv.LDAPPATH as ldapPath, Nornenia_groupref.predefined, Nornenia_groupref.displayName as displayName, Nornenia_groupref.DELETED, Nornenia_groupref.tenant_id from " +
                        "" + Schema + "Nornenia_grouphierarchv, " + Schema + "Nornenia_groupref where " +
                        "Nornenia_grouphierarchv.USER_ID =@ID and Nornenia_groupref.DELETED=0 " +
                        "and Nornenia_groupref.group_id = Nornenia_grouphierarchv.group_id";


                    cmd.AddParameterIn("@ID", DbType.Int32, userid);

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            UserGroup user = new UserGroup();
                            user.userGroupName = DBAccess.ConvertValue<string>(reader, "groupName", "");
                            user.fullName = user.userGroupName;
                            user.userGroupDescription = DBAccess.ConvertValue<string>(reader, "Description", "");
                            user.userGroupID = DBAccess.ConvertValue<int>(reader, "groupId", 0);
                            user.ownGroup = DBAccess.ConvertValue<bool>(reader, "OwnGroup", false);
                            user.predefined = DBAccess.ConvertValue<bool>(reader, "predefined", false);
                            user.userType = UserType.Group;
                            user.displayName = DBAccess.ConvertValue<string>(reader, "displayName", "");
                            // DELETED is read as a short, turned into its decimal text and given
                            // to Enum.Parse, which accepts numeric strings. For example, 0 becomes
                            // "0" and then the UserDeletionState value 0. A number with no named
                            // member still parses to that numeric value.
                            user.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), DBAccess.ConvertValue<short>(reader, "DELETED").ToString());
                            user.tenantId = DBAccess.ConvertValue<int>(reader, "tenant_id", 0);

                            userGroupList.Add(user);
                        }
                    }
                }
            }
            return userGroupList;
        }

        /// <summary>
        /// Loads every group with DELETED = 0, then runs one module query per group to fill its
        /// Modules list. The second pass starts only after the first reader is disposed, so the
        /// same connection never has two readers open. For n groups this makes n + 1 round trips.
        /// </summary>
        public UserGroupList GetAllGroupsWithDepartment()
        {
            using (var dbConn = GetConnection())
            {
                var userGroupList = new UserGroupList();

                using (var cmd = dbConn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // displayName is also selected under the alias fullName, but the loop fills
                    // fullName from the displayName column directly.
                    cmd.CommandText = "Select Nornenia_groupref.*, Nornenia_groupref.displayName as fullName from " + Schema + "Nornenia_groupref where NORNENIA_groupref.deleted = 0";

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var user = new UserGroup();
                            user.Fqdn = DBAccess.ConvertValue<string>(reader, "FQDN", "");
                            user.userGroupName = DBAccess.ConvertValue<string>(reader, "GROUP_NAME", "");
                            user.fullName = DBAccess.ConvertValue<string>(reader, "displayName", "");
                            user.userGroupDescription = DBAccess.ConvertValue<string>(reader, "GROUP_DESCRIPTION", "");
                            user.userGroupID = DBAccess.ConvertValue<int>(reader, "Group_ID", 0);
                            user.guid = DBAccess.ConvertValue<string>(reader, "ObjectGUID", "");
                            user.predefined = DBAccess.ConvertValue<bool>(reader, "predefined", false);
                            user.ldapPath = DBAccess.ConvertValue<string>(reader, "ldapPath", "");
                            user.email = DBAccess.ConvertValue<string>(reader, "EmailAddress", "");

                            user.ownGroup = DBAccess.ConvertValue<bool>(reader, "Own_Group", false);
                            user.ComponentID = DBAccess.ConvertValue<string>(reader, "COMPONENT_ID", "");
                            user.InternalID = DBAccess.ConvertValue<string>(reader, "INTERNAL_ID", "");
                            user.departmentAdmin = DBAccess.ConvertValue<bool>(reader, "departmentAdmin", false);
                            user.tenantId = DBAccess.ConvertValue<int>(reader, "tenant_id", 0);

                            user.displayName = DBAccess.ConvertValue<string>(reader, "displayName", "");
                            user.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), DBAccess.ConvertValue<short>(reader, "DELETED").ToString());
                            user.userType = UserType.Group;
                            userGroupList.Add(user);
                        }
                    }
                }

                foreach (var userGroup in userGroupList)
                {
                    using (var cmd = dbConn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        // AddParameterIn binds the group id and returns the placeholder that
                        // string.Format puts into the text, the same pattern the other queries
                        // use. The WHERE clause therefore compares group_id with a parameter, not
                        // a literal.
                        cmd.CommandText = string.Format("Select MODULE_NAME from {0}NORNENIA_GROUPMODULEREF where group_id = {1}", Schema, cmd.AddParameterIn("@TENANTGROUPID", DbType.Int32, userGroup.ID));

                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Column 0 is MODULE_NAME, read with "" passed as the default.
                                userGroup.Modules.Add(DBAccess.GetValue<string>(reader, 0, ""));
                            }
                        }
                    }
                }

                return userGroupList;
            }
        }

        /// <summary>
        /// Fills a DataSet through an adapter and returns its first table, which Fill names
        /// NORNENIA_ADPROPERTYMAPPING. Fill copies the rows into memory, so the returned DataTable
        /// stays usable after the finally block disposes the connection. r receives the number of
        /// rows Fill added and is not used further.
        /// </summary>
        public DataTable GetAllAdProperties()
        {
            NorneniaDBConnection dbConn = GetConnection();
            try
            {
                using (NorneniaDBCommand cmd = dbConn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    cmd.CommandText = "SELECT mapid, map_to, mapped_column_name, ldapPath, AD_PROPERTY_NAME, AD_PROPERTY_TYPE, AD_PROPERTY_ERRORMSG " + @"from " + Schema + @"NORNENIA_ADPROPERTYMAPPINGS";

                    NorneniaDBDataAdapter adapt = cmd.CreateDataAdapter();

                    System.Data.DataSet ds = new DataSet();
                    int r = adapt.Fill(ds, "NORNENIA_ADPROPERTYMAPPING");

                    return ds.Tables[0];
                }
            }
            finally
            {
                if (dbConn != null)
                    dbConn.Dispose();
            }
        }


        /// <summary>
        /// Like every Cmd method below, this builds the command without executing it. The caller
        /// sets the parameter value, runs the command and disposes it. This one returns every group
        /// row with the given id, deleted or not, and takes part in the caller's transaction.
        /// </summary>
        public NorneniaDBCommand CmdGetGroupInfo(NorneniaDBConnection _connection, IDbTransaction trans)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand(trans);
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select * from " + Schema + "NORNENIA_GROUPREF where Group_id = @GROUP_IDENTIFIER";
            cmd.AddParameterInType("GROUP_IDENTIFIER", DbType.Int32);
            return cmd;

        }

        /// <summary>
        /// The GUID parameter is an AnsiString of size 128, as in FindUserIdByGUID, so callers pass
        /// the GUID as text in the same form it is stored.
        /// </summary>
        public NorneniaDBCommand CmdGetGroupInfoByGUID(NorneniaDBConnection _connection, IDbTransaction trans)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand(trans);
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select * from " + Schema + "NORNENIA_GROUPREF where (OBJECTGUID = @OBJECTGUID)";
            string OBJECTGUID_parameter = cmd.AddParameterInType("OBJECTGUID", DbType.AnsiString, 128);
            return cmd;

        }

        /// <summary>
        /// Created without a transaction, unlike the GroupInfo commands. All four parameters have
        /// to be set before execution. FULL_NAME and DESCRIPTION are Unicode String parameters,
        /// while DEPARTMENT_FQDN is an AnsiString.
        /// </summary>
        public NorneniaDBCommand CmdUpdateUser(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "update " + Schema + "NORNENIA_USERREFERENCE SET FULL_NAME = @FULL_NAME, DESCRIPTION = @DESCRIPTION, DEPARTMENT_FQDN = @DEPARTMENT_FQDN where user_id =@USER_ID";
            string USER_ID3 = cmd.AddParameterInType("USER_ID", DbType.Int32);
            cmd.AddParameterInType("FULL_NAME", DbType.String);
            string DESCRIPTION1_3 = cmd.AddParameterInType("DESCRIPTION", DbType.String);
            string DEPARTMENT_FQDN_3 = cmd.AddParameterInType("DEPARTMENT_FQDN", DbType.AnsiString);

            return cmd;

        }

        /// <summary>
        /// The parameter called DESCRIPTION feeds the GROUP_DESCRIPTION column. FQDN, LDAPPATH,
        /// DISPLAYNAME and the tenant stay as they are; only name, description, email and component
        /// id change.
        /// </summary>
        public NorneniaDBCommand CmdUpdateGroup(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "update " + Schema + "NORNENIA_GROUPREF SET GROUP_NAME = @GROUP_NAME, GROUP_DESCRIPTION = @DESCRIPTION, EMAILADDRESS = @EMAILADDRESS, COMPONENT_ID = @COMPONENT_ID WHERE GROUP_ID =@GROUP_ID";
            string GROUP_ID1 = cmd.AddParameterInType("GROUP_ID", DbType.Int32);
            string GROUP_NAME1 = cmd.AddParameterInType("GROUP_NAME", DbType.String);
            string DESCRIPTION1 = cmd.AddParameterInType("DESCRIPTION", DbType.String);
            string EMAILADDRESS = cmd.AddParameterInType("EMAILADDRESS", DbType.AnsiString);
            cmd.AddParameterInType("COMPONENT_ID", DbType.AnsiString);

            return cmd;


        }

        /// <summary>
        /// Removes every user membership of the group. The schema comes from
        /// ConfigurationFileManager.NorneniaDbSchema directly, which is the same setting the Schema
        /// property returns.
        /// </summary>
        public NorneniaDBCommand CmdRemoveAllUserMembers(NorneniaDBConnection _connection, IDbTransaction transaction)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand(transaction);
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "DELETE FROM " + ConfigurationFileManager.NorneniaDbSchema + "NORNENIA_USERGROUPREF WHERE GROUP_ID = @GROUP_ID";

            string GROUP_ID = cmd.AddParameterInType("GROUP_ID", DbType.Int32);
            return cmd;

        }

        public NorneniaDBCommand CmdRemoveAllGroupMembers(NorneniaDBConnection _connection, IDbTransaction transaction)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand(transaction);
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "DELETE FROM " + ConfigurationFileManager.NorneniaDbSchema + "NORNENIA_GROUPGROUPREF WHERE GROUP_ID = @GROUP_ID";

            string GROUP_ID = cmd.AddParameterInType("GROUP_ID", DbType.Int32);
            return cmd;
        }

        /// <summary>
        /// Calls the delete procedure with both ids and reads back LAST_INSERT_ID as an output. It
        /// is created without a transaction.
        /// </summary>
        public NorneniaDBCommand CmdRemoveGroupFromGroup(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.CommandText = Schema + "NORNENIA_GROUPGROUPREF_DELETE";

            string GROUP_ID = cmd.AddParameterInType("GROUP_ID", DbType.Int32);
            string SUBGROUP_ID = cmd.AddParameterInType("SUBGROUP_ID", DbType.Int32);
            string LAST_INSERT_ID = cmd.AddParameterOut("LAST_INSERT_ID", DbType.Int32);

            return cmd;
        }

        /// <summary>
        /// The transaction is optional; the null default is passed on to CreateCommand as it is.
        /// The USER_ID and GROUP_ID inputs are added in that order, followed by the Int32 output.
        /// </summary>
        public NorneniaDBCommand CmdAddUserToGroup(NorneniaDBConnection _connection, IDbTransaction transaction = null)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand(transaction);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.CommandText = Schema + "NORNENIA_USERGROUPREF_INSERT";

            string USER_ID = cmd.AddParameterInType("USER_ID", DbType.Int32);
            cmd.AddParameterInType("GROUP_ID", DbType.Int32);
            string LAST_INSERT_ID = cmd.AddParameterOut("LAST_INSERT_ID", DbType.Int32);

            return cmd;

        }

        /// <summary>
        /// Same procedure as the insert command in InitGroupGroupRef, but for a single call. The
        /// caller sets GROUP_ID and SUBGROUP_ID directly, and no MEMBERLEVEL parameter is added.
        /// </summary>
        public NorneniaDBCommand CmdAddGroupToGroup(NorneniaDBConnection _connection, IDbTransaction transaction = null)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand(transaction);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.CommandText = Schema + "NORNENIA_GROUPGROUPREF_INSERT";

            cmd.AddParameterInType("GROUP_ID", DbType.Int32);
            string SUBGROUP_ID = cmd.AddParameterInType("SUBGROUP_ID", DbType.Int32);
            string LAST_INSERT_ID = cmd.AddParameterOut("LAST_INSERT_ID", DbType.Int32);

            return cmd;

        }

        public NorneniaDBCommand CmdAssignedGroupsToGroups(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select G.group_name , G.group_description, " +
                              "Nornenia_grouphierarchv.group_id , 1 as OwnGroup , Nornenia_grouphierarchv.LDAPPATH as ldapPath, " +
                              "G.predefined, G.displayName as displayName " +
                              "from " + Schema + "Nornenia_groupref G, " + Schema + "Nornenia_grouphierarchv " +
                              "where Nornenia_grouphierarchv.GROUP_ID = @ID and  Nornenia_grouphierarchv.MEMBERLEVEL = 0 and  " +
                              "G.group_id = Nornenia_grouphierarchv.SUBGROUP_ID";

            string paramID = cmd.AddParameterInType("ID", DbType.Int32);
            return cmd;

        }

        public NorneniaDBCommand CmdGetGroupMembers(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select Nornenia_groupgroupref.*,U.tenant_id from " + Schema + "Nornenia_groupref U ," + Schema + "Nornenia_grouphierarchv, Nornenia_groupgroupref where " +
                              "Nornenia_grouphierarchv.group_id =@GROUP_ID and U.group_id = Nornenia_groupgroupref.SUBGROUP_ID and " +
                              "Nornenia_grouphierarchv.Subgroup_id = Nornenia_groupgroupref.SUBGROUP_ID and Nornenia_grouphierarchv.MEMBERLEVEL=0 " +
                              "Union Select Nornenia_groupgroupref.*,G.tenant_id from Nornenia_groupref G,  " + Schema + "Nornenia_grouphierarchv, " + Schema + "Nornenia_userref, Nornenia_groupgroupref  where " +
                              "Nornenia_grouphierarchv.GROUP_ID = @GROUP_ID and G.GROUP_id = Nornenia_groupgroupref.SUBGROUP_ID and " +
                              "Nornenia_grouphierarchv.Subgroup_id = Nornenia_groupgroupref.SUBGROUP_ID and Nornenia_grouphierarchv.MEMBERLEVEL=0";


            cmd.AddParameterInType("GROUP_ID", DbType.Int32);
            return cmd;

        }

        public NorneniaDBCommand CmdGetAllGroupMembers(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select Nornenia_groupgroupref.* , U.tenant_id from " + Schema + "Nornenia_groupref U ," + Schema + "Nornenia_grouphierarchv, Nornenia_groupgroupref where " +
                              "Nornenia_grouphierarchv.group_id =@ID and U.group_id = Nornenia_groupgroupref.SUBGROUP_ID and " +
                              "Nornenia_grouphierarchv.Subgroup_id = Nornenia_groupgroupref.SUBGROUP_ID and Nornenia_grouphierarchv.MEMBERLEVEL=0 " +
                              "Union Select Nornenia_groupgroupref.*,G.tenant_id from Nornenia_groupref G,  " + Schema + "Nornenia_grouphierarchv, " + Schema + "Nornenia_userref, Nornenia_groupgroupref  where " +
                              "Nornenia_grouphierarchv.GROUP_ID = @ID and G.GROUP_id = Nornenia_groupgroupref.SUBGROUP_ID and " +
                              "Nornenia_grouphierarchv.Subgroup_id = Nornenia_groupgroupref.SUBGROUP_ID and Nornenia_grouphierarchv.MEMBERLEVEL=0 " +
                              "Union Select Nornenia_groupgroupref.*, 0 as tenantid from Nornenia_groupgroupref " +
                              "Where Nornenia_groupgroupref.Group_id = @ID and Nornenia_groupgroupref.SUBGROUP_ID not in (Select Nornenia_groupref.group_id from Nornenia_groupref) and Nornenia_groupgroupref.SUBGROUP_ID not in " +
                              "(Select Nornenia_grouphierarchv.subgroup_id from Nornenia_grouphierarchv where " +
                              "Nornenia_grouphierarchv.group_id =@ID and Nornenia_grouphierarchv.memberlevel = 0) and " +
                              "Nornenia_groupgroupref.SUBGROUP_ID not in " +
                              "(Select Nornenia_userref.user_id from Nornenia_userref)";


            cmd.AddParameterInType("ID", DbType.Int32);
            return cmd;

        }

        public NorneniaDBCommand GetAllGroupUserMembers(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select distinct(cast(* as nvarchar(max))) from (Select Nornenia_userref.* from " + Schema + "Nornenia_grouphierarchv, " + Schema + "Nornenia_userref where Nornenia_userref.USER_id IN (Nornenia_grouphierarchv.USER_id) and " +
                              "Nornenia_grouphierarchv.GROUP_id=@ID) Temp";

            cmd.AddParameterInType("ID", DbType.Int32);
            return cmd;

        }

        /// <summary>
        /// Builds a user and group search that depends on the SearchUserType flags. Both branches
        /// return the same twelve columns (count, id, sorter, field1 to field8, id2) so they can be
        /// joined with UNION. field3 is 'User' or 'Group', and field7 is 0 for users and 1 for
        /// groups. Each count column is a subquery over name matches in the tenant, without the
        /// DELETED and scope filters that the returned rows have.
        /// </summary>
        public NorneniaDBCommand CmdListUsersGroups(NorneniaDBConnection connection, SearchUserType type, int ownerId, int tenantId)
        {
            NorneniaDBCommand cmd = connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            var searchUsers = type.HasFlag(SearchUserType.User);
            var searchTenantGroups = type.HasFlag(SearchUserType.TenantGroup);
            var searchMyGroups = type.HasFlag(SearchUserType.MyGroup);
            var searchDelegatedGroups = type.HasFlag(SearchUserType.DelegatedGroup);

            var cmdTextBuilder = new StringBuilder("");
            // The tenant parameter is created first. Its placeholder is formatted into both count
            // subqueries and the user filter, and the group scope text below names @TENANT
            // directly.
            var tenantIdParam = cmd.AddParameterIn("@TENANT", DbType.Int32, tenantId);
            if (searchUsers)
            {
                cmdTextBuilder.Append(string.Format(@"Select (Select count(*) from {0}Nornenia_userref where (full_name like @SEARCH) and tenant_id={1}) as count, user_id as id, user_id as sorter, full_name as field1, user_name as field2,'User' as field3, '' as field4, '' as field6, '' As field5,user_id AS id2,0 as field7, 0 as field8 " +
                    "from {0}Nornenia_userref where (full_name like @SEARCH) and DELETED=0 and tenant_id={1} ", Schema, tenantIdParam));
            }

            // Appends the group branch if any group flag is set. With no flags at all, the builder
            // holds only the single space appended at the end.
            if (searchTenantGroups || searchMyGroups || searchDelegatedGroups)
            {
                if (searchUsers)
                {
                    cmdTextBuilder.Append(" Union ");
                }

                cmdTextBuilder.AppendFormat(@"Select (Select count(*) from {0}Nornenia_groupref where (group_name like @SEARCH) and tenant_id={1}) as count," +
                                      "Nornenia_groupref.group_id as id," +
                                      "LDAPPATH as sorter, " +
                                      "Group_Name as field1, " +
                                      "Group_Name as field2, " +
                                      "'Group' as field3," +
                                      "ldapPath as field4," +
                                      "OBJECTGUID as field6," +
                                      "DOWNLEVEL_LOGON_NAME as field5,group_id  as id2,1 as field7,0 as field8  " +
                                      "from {0}Nornenia_groupref where (group_name like @SEARCH) and DELETED=0 and ", Schema, tenantIdParam);

                cmdTextBuilder.Append("(");
                bool scopeOr = false;
                // & on two bools gives the same result as && here, since both values are already
                // computed. With TenantGroup and DelegatedGroup both set, the scope is tenant OR
                // delegated, in one parenthesis.
                if (searchTenantGroups & searchDelegatedGroups)
                {
                    cmdTextBuilder.Append("((Nornenia_groupref.TENANT_ID = @TENANT) OR (group_id in (Select group_id from NORNENIA_USERPERMISSION where access_CONTROLTYPE = 0)))");
                    scopeOr = true;
                }
                else
                {
                    // scopeOr records whether a condition has already been written inside the
                    // opening parenthesis, so that MyGroup knows whether it needs a leading OR.
                    // When only MyGroup is set, scopeOr goes back to false and the scope is just
                    // the owner condition.
                    scopeOr = true;
                    if (searchDelegatedGroups)
                        cmdTextBuilder.Append("(group_id in (Select group_id from NORNENIA_USERPERMISSION where access_CONTROLTYPE = 0))");
                    else if (searchTenantGroups)
                        cmdTextBuilder.Append("(Nornenia_groupref.TENANT_ID = @TENANT)");
                    else
                        scopeOr = false;
                }

                // Example with TenantGroup and MyGroup set: the text becomes
                // "((Nornenia_groupref.TENANT_ID = @TENANT) OR (group_id in (Select user_group
                // from nornenia_user_group where user_id =<owner placeholder>)) )". The @OWNER
                // parameter exists only when MyGroup is requested.
                if (searchMyGroups)
                {
                    if (scopeOr)
                        cmdTextBuilder.Append(" OR ");
                    cmdTextBuilder.AppendFormat(
                        @"(group_id in (Select user_group from nornenia_user_group where user_id ={0})) ",
                        cmd.AddParameterIn("@OWNER", DbType.Int32, ownerId));
                }
                cmdTextBuilder.Append(")");
            }

            // AppendFormat with the format " " only appends a space. Its other effect is to add
            // @SEARCH, a String parameter of size 255 with a null value, which the caller has to
            // set before execution. LIKE uses the value as given, so any wildcards must already be
            // in it.
            cmdTextBuilder.AppendFormat(" ", cmd.AddParameterIn("@SEARCH", DbType.String, null, 255));
            // Wraps the text in the command's paging form. field1 is passed as the sort column and
            // count as the count column, together with the arguments 1 and 20.
            cmd.SetCommandTextWithPaging("field1", "count", cmdTextBuilder.ToString(), 1, 20);

            return cmd;
        }

        /// <summary>
        /// Returns every user with deleted = 0, sorted by full name. The command has no parameters.
        /// </summary>
        public NorneniaDBCommand CmdGetAllNorneniaUsers(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select * from " + Schema + "Nornenia_userref where deleted = 0 Order by Nornenia_userref.Full_name";
            return cmd;
        }

        public NorneniaDBCommand CmdMakeGroupInactive(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "update " + Schema + "NORNENIA_GROUPREF set DELETED = 1 where NORNENIA_GROUPREF.GROUP_ID IN (SELECT SubGroupID FROM (SELECT GROUP_ID, /*dbtext-mssql /CONCAT(Group_id,'')/ dbtext-mysql /convert(Group_id,char(10))/ as SubGroupID from " + Schema + "NORNENIA_GROUPGROUPREF union  SELECT GROUP_ID, /*dbtext-MSSQL /CONCAT(USER_ID,'')/ dbtext-MYSQL /CONVERT(USER_ID, CHAR(10))/  as SubGroupID From " + Schema + "NORNENIA_USERGROUPREF) AS GROUPMEMBERS where GROUP_ID = @GROUP_ID)";
            string GROUP_IDENTIFIER = cmd.AddParameterInType("GROUP_ID", DbType.Int32);

            return cmd;
        }

        /// <summary>
        /// Exact match on GROUP_NAME, with deleted groups included. Whether the match ignores case
        /// depends on the database collation.
        /// </summary>
        public NorneniaDBCommand CmdGetGroupInfoByName(NorneniaDBConnection _connection, IDbTransaction trans)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand(trans);
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select * from " + Schema + "NORNENIA_GROUPREF where (GROUP_NAME = @GROUP_NAME)";
            string GROUP_NAME_parameter = cmd.AddParameterInType("GROUP_NAME", DbType.String);

            return cmd;
        }

        public NorneniaDBCommand CmdGetDepartmentForHierarchy(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            // The outer INNER JOIN with the hierarchy view returns a group once for each matching
            // view row, because the query has no DISTINCT.
            cmd.CommandText = "Select Nornenia_groupref.GROUP_NAME as HierarchyGroupName, Nornenia_groupref.DISPLAYNAME from " + Schema + "Nornenia_groupref INNER JOIN " + Schema + "Nornenia_grouphierarchv on Nornenia_groupref.GROUP_ID = Nornenia_grouphierarchv.GROUP_ID where " +
                              "INTERNAL_ID = 'Department' AND DELETED = 0 AND ((GROUP_NAME IN (SELECT DEPARTMENTS FROM ( " +
                              "(Select FQDN as DEPARTMENTS From Nornenia_groupref INNER JOIN Nornenia_grouphierarchv on Nornenia_groupref.GROUP_ID = Nornenia_grouphierarchv.GROUP_ID where Nornenia_grouphierarchv.USER_ID = @USER_ID and INTERNAL_ID = 'Department') " +
                              "UNION " +
                              "(Select DEPARTMENT as DEPARTMENTS From NORNENIA_USERREFERENCE where USER_ID = @USER_ID) " +
                              "UNION " +
                              "(/*dbtext-mssql Select Substring(DEPARTMENT_FQDN,14,Length(DEPARTMENT_FQDN) - 13) as DEPARTMENTS From NORNENIA_USERREFERENCE where USER_ID = @USER_ID *//*dbtext-mysql Select substr(DEPARTMENT_FQDN,14,Length(DEPARTMENT_FQDN) - 13) as DEPARTMENTS From NORNENIA_USERREFERENCE where USER_ID = @USER_ID union Select substr(DEPARTMENT_FQDN,15,Length(DEPARTMENT_FQDN) - 14)  as DEPARTMENTS From NORNENIA_USERREFERENCE where USER_ID = @USER_ID*/)" +
                              "))";

            string USER_ID = cmd.AddParameterInType("@USER_ID", DbType.Int32);

            return cmd;
        }

        public NorneniaDBCommand CmdGetDepartmentForRepItem(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select Nornenia_groupref.GROUP_NAME as HierarchyGroupName, Nornenia_groupref.DISPLAYNAME from " + Schema + "Nornenia_groupref INNER JOIN " + Schema + "Nornenia_groupgroupref on Nornenia_groupref.GROUP_ID = Nornenia_groupgroupref.GROUP_ID where " +
                              "INTERNAL_ID = 'Department' AND DELETED = 0 AND ((GROUP_NAME IN (SELECT DEPARTMENTS FROM ( " +
                              "(Select FQDN as DEPARTMENTS From Nornenia_groupref INNER JOIN Nornenia_groupgroupref on Nornenia_groupref.GROUP_ID = Nornenia_groupgroupref.GROUP_ID where Nornenia_groupgroupref.SUBGROUP_ID = @REP_ITEM and INTERNAL_ID = 'Department')" +
                              "UNION (Select LDAPPATH as DEPARTMENTS From NORNENIA_GRPREPITEMREF inner join NORNENIA_GROUPREF on NORNENIA_GRPREPITEMREF.GROUP_ID = NORNENIA_GROUPREF.GROUP_ID Where REP_OBJ_ITEM = @REP_ITEM and NORNENIA_GROUPREF.INTERNAL_ID = 'Department')" +
                              "UNION" +
                              "(SELECT /*MSSQL SUBSTRING(NORNENIA_GROUPREF.LDAPPATH, len(NORNENIA_GROUPREF.LDAPPATH) - (len(NORNENIA_GROUPREF.LDAPPATH) - 3) + 1, len(NORNENIA_GROUPREF.LDAPPATH) - 3)*/ /*MYSQL SUBSTRING(NORNENIA_GROUPREF.LDAPPATH, Length(NORNENIA_GROUPREF.LDAPPATH) - (Length(NORNENIA_GROUPREF.LDAPPATH) - 3) + 1, Length(NORNENIA_GROUPREF.LDAPPATH) - 3)*/  AS DEPARTMENTS FROM NORNENIA_GRPREPITEMREF INNER JOIN NORNENIA_GROUPREF ON NORNENIA_GRPREPITEMREF.GROUP_ID = NORNENIA_GROUPREF.GROUP_ID INNER JOIN NORNENIA_REPOSITORYOBJECTREF ON NORNENIA_GRPREPITEMREF.REP_OBJ_ID = NORNENIA_REPOSITORYOBJECTREF.REP_OBJ_ID WHERE NORNENIA_GRPREPITEMREF.REP_OBJ_ITEM = @REP_ITEM AND NORNENIA_GRPREPITEMREF.MEMBERLEVEL = 0 AND NORNENIA_GROUPREF.INTERNAL_ID = 'Department' AND NORNENIA_GROUPREF.DELETED = 0 AND NORNENIA_REPOSITORYOBJECTREF.DELETED = 0)" +
                              "UNION" +
                              "(SELECT /*MSSQL SUBSTRING(NORNENIA_GROUPREF.LDAPPATH, len(NORNENIA_GROUPREF.LDAPPATH) - (len(NORNENIA_GROUPREF.LDAPPATH) - 3) + 1, len(NORNENIA_GROUPREF.LDAPPATH) - 3)*/ /*MYSQL SUBSTRING(NORNENIA_GROUPREF.LDAPPATH, Length(NORNENIA_GROUPREF.LDAPPATH) - (Length(NORNENIA_GROUPREF.LDAPPATH) - 3) + 1, Length(NORNENIA_GROUPREF.LDAPPATH) - 3)*/ AS DEPARTMENTS FROM NORNENIA_GRPREPITEMREF INNER JOIN NORNENIA_GROUPREF ON NORNENIA_GRPREPITEMREF.GROUP_ID = NORNENIA_GROUPREF.GROUP_ID INNER JOIN NORNENIA_REPOSITORYITEMREF ON NORNENIA_GRPREPITEMREF.REP_OBJ_ITEM = NORNENIA_REPOSITORYITEMREF.REP_OBJ_ITEM WHERE NORNENIA_GRPREPITEMREF.REP_OBJ_ITEM = @REP_ITEM AND NORNENIA_GRPREPITEMREF.MEMBERLEVEL = 0 AND NORNENIA_GROUPREF.INTERNAL_ID = 'Department' AND NORNENIA_GROUPREF.DELETED = 0 AND NORNENIA_REPOSITORYITEMREF.DELETED = 0)" +
                              ") DEP))";

            string REP_BJ_ITEM = cmd.AddParameterInType("@REP_ITEM", DbType.Int32);

            return cmd;
        }

        public NorneniaDBCommand CmdGetGroupUsers(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();

            cmd.CommandText = "SELECT NORNENIA_USERREFERENCE.* FROM " + Schema + "NORNENIA_USERREFERENCE " +
                              "INNER JOIN " + Schema + "NORNENIA_USERGROUPREF ON NORNENIA_USERREFERENCE.USER_ID = NORNENIA_USERGROUPREF.USER_ID  " +
                              "INNER JOIN " + Schema + "NORNENIA_GROUPREF ON Nornenia_groupref.GROUP_ID = NORNENIA_USERGROUPREF.GROUP_ID Where NORNENIA_GROUPREF.GROUP_NAME = @GROUPNAME and NORNENIA_GROUPREF.DELETED=0 and NORNENIA_USERREFERENCE.DELETED=0 " +
                              "UNION " +
                              "SELECT NORNENIA_USERREFERENCE.* FROM NORNENIA_GROUPREF " +
                              "INNER JOIN NORNENIA_GROUPGROUPREF ON NORNENIA_GROUPREF.GROUP_ID = NORNENIA_GROUPGROUPREF.SUBGROUP_ID " +
                              "INNER JOIN NORNENIA_USERGROUPREF ON NORNENIA_GROUPGROUPREF.SUBGROUP_ID = NORNENIA_USERGROUPREF.GROUP_ID " +
                              "INNER JOIN NORNENIA_USERREFERENCE ON NORNENIA_USERGROUPREF.USER_ID = NORNENIA_USERREFERENCE.USER_ID WHERE NORNENIA_GROUPREF.GROUP_NAME = @GROUPNAME AND NORNENIA_GROUPREF.DELETED=0 and NORNENIA_USERREFERENCE.DELETED=0";
            string GROUP_NAME = cmd.AddParameterInType("@GROUPNAME", DbType.String);
            return cmd;
        }

        /// <summary>
        /// Returns group rows of the three tenant kinds, deleted ones included.
        /// </summary>
        public NorneniaDBCommand CmdGetAllTenants(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select * from " + Schema + "NORNENIA_GROUPREF where INTERNAL_ID IN ('Tenant','TenantAdminGroup','TenantOperatorGroup')";
            return cmd;
        }

        /// <summary>
        /// Counts the non-deleted Department groups of one tenant and returns the number in a
        /// column named COUNT.
        /// </summary>
        public NorneniaDBCommand CmdGetDepartment(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select Count(*) AS COUNT from " + Schema + "NORNENIA_GROUPREF where DELETED = 0 AND INTERNAL_ID = 'Department' AND TENANT_ID = @TENANT_ID";

            string TENANT_ID = cmd.AddParameterInType("@TENANT_ID", DbType.Int32);
            return cmd;
        }

        /// <summary>
        /// The delete procedure takes only a TENANT_ID and returns LAST_INSERT_ID as an output.
        /// </summary>
        public NorneniaDBCommand CmdDeleteDepartment(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.CommandText = Schema + "NORNENIA_GROUPREF_DELETE";

            string TENANT_ID = cmd.AddParameterInType("TENANT_ID", DbType.Int32);
            string LAST_INSERT_ID = cmd.AddParameterOut("LAST_INSERT_ID", DbType.Int32);

            return cmd;
        }

        public DBCommandLogger CmdCreateTenant(DBConnectionLogger _connection)
        {
            DBCommandLogger cmd = _connection.CreateCommandLogger();
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.CommandText = Schema + "PIT_INITIALIZE_TENANT";

            string @TENANTNAME = cmd.AddParameterInType("@TENANTNAME", DbType.String);
            string @COMPONENT_ID = cmd.AddParameterInType("COMPONENT_ID", DbType.AnsiString, 50);
            cmd.AddParameterInType("INTERNAL_ID", DbType.AnsiString, 50);
            cmd.AddParameterOut("@TENANT_ID", System.Data.DbType.Int32);
            string @LAST_INSERT_ID = cmd.AddParameterOut("@LAST_INSERT_ID", System.Data.DbType.Int32);

            cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

            return cmd;
        }

        /// <summary>
        /// Delete user data from the user data table.
        /// </summary>
        /// <param name="dbConn">Database connection</param>
        /// <param name="dbTran">Database transaction</param>
        /// <param name="tenantId">Identifier of tenant.</param>
        /// <param name="dbScheme">Database schema.</param>
        /// <param name="pageId">Identifier of page.</param>
        public static NorneniaDBCommand CmdDeleteUserData(NorneniaDBConnection dbConn, IDbTransaction dbTran, int tenantId, string dbScheme, string pageId = null)
        {
            // Picks the per-tenant table, as described at UserDataBuildTableName.
            string tableName = UserDataBuildTableName(tenantId, dbScheme);

            NorneniaDBCommand delCmd = dbConn.CreateCommand(dbTran);

            // Only the table name is formatted into the text; pageId is bound as @UD_PAGE_ID. With
            // the default null pageId the condition is PAGE_ID = NULL, which is never true in SQL,
            // so no rows are deleted.
            delCmd.CommandText =
                string.Format(@"DELETE FROM {0} WHERE PAGE_ID=@UD_PAGE_ID",
                    tableName,
                    delCmd.AddParameterIn("@UD_PAGE_ID", DbType.AnsiString, pageId, 255));

            return delCmd;
        }

        /// <summary>
        /// Build the sql string to get the user data of the extra attributes.
        /// </summary>
        /// <param name="itemURI">Uri of the item.</param>
        public static string UserDataForExtraAttribute(ItemURI itemURI)
        {
            // Without an Eid, the query returns every element row of the instance. With one, it
            // narrows the rows to that ELEM_ID. The values are written into the SQL text rather
            // than bound as parameters.
            if (itemURI.HasEid)
            {
                return string.Format(@"SELECT NODE_ID, ELEM_VALUE, ELEM_VALUE_DISPLAY FROM AET_EXTRA WHERE HIERARCHY_ID = {0} AND INSTANCE_ID = {1} AND ELEM_ID = {2}",
                    itemURI.HierarchyID, itemURI.FirstPrimaryKeyAsString, itemURI.Eid.PathFormat());
            }

            return string.Format(@"SELECT NODE_ID, ELEM_VALUE, ELEM_VALUE_DISPLAY FROM AET_EXTRA WHERE HIERARCHY_ID = {0} AND INSTANCE_ID = {1}",
                itemURI.HierarchyID, itemURI.FirstPrimaryKeyAsString);
        }

        /// <summary>
        /// Build the schema extension with the tenant id.
        /// </summary>
        /// <param name="tenantId">Identifier of the tenant.</param>
        /// <param name="dbScheme">Database schema.</param>
        public static string UserDataBuildTableName(int tenantId, string dbScheme)
        {
            // Tenant ids of 1 or less share the base table. Any other id gets a suffix, so schema
            // "dbo." and tenant 7 give dbo.USERDATA_7.
            if (tenantId <= 1)
            {
                return dbScheme + "USERDATA";
            }

            return string.Format("{0}USERDATA_{1}", dbScheme, tenantId);
        }

        /// <summary>
        /// Inserts a tenant row and writes the generated TENANT_ID back into tenant.Id. The return
        /// value is the number of affected rows, not the new id.
        /// </summary>
        private int InsertTenant(DBConnectionLogger con, System.Data.IDbTransaction trans, string schema,
            Tenant tenant)
        {
            using (var norneniaDbCommandLogger = con.CreateInsertLogger(trans, string.Format(@"{0}NORNENIA_TENANTREF", schema)))
            {
                norneniaDbCommandLogger.AddValue("TENANT_NAME", DbType.String, tenant.Name);
                norneniaDbCommandLogger.AddValue("INTERNAL_ID", DbType.AnsiString, tenant.InternalID);
                norneniaDbCommandLogger.AddValue("COMPONENT_ID", DbType.AnsiString, tenant.ComponentID);

                norneniaDbCommandLogger.SetAutoKeyParameter("TENANT_ID", System.Data.DbType.Int32, 0);
                var affected = norneniaDbCommandLogger.Execute();
                var newTenantId = Convert.ToInt32(norneniaDbCommandLogger.AutoKeyValue);
                tenant.Id = newTenantId;
                return affected;
            }
        }

        /// <summary>
        /// Overwrites the name, INTERNAL_ID and COMPONENT_ID of the row with tenant.Id. It returns
        /// the number of affected rows, which is 0 when no row has that id. PREDEFINED is not
        /// written here.
        /// </summary>
        private int UpdateTenant(DBConnectionLogger con, System.Data.IDbTransaction trans, string schema,
            Tenant tenant)
        {
            using (var norneniaDbCommandLogger = con.CreateUpdateLogger(trans, string.Format(@"{0}NORNENIA_TENANTREF", schema)))
            {
                norneniaDbCommandLogger.AddSet("TENANT_NAME", DbType.String, tenant.Name);
                norneniaDbCommandLogger.AddSet("INTERNAL_ID", DbType.AnsiString, tenant.InternalID);
                norneniaDbCommandLogger.AddSet("COMPONENT_ID", DbType.AnsiString, tenant.ComponentID);
                norneniaDbCommandLogger.AddConditionEqual("TENANT_ID", System.Data.DbType.Int32, tenant.Id);

                return norneniaDbCommandLogger.Execute();
            }
        }

        /// <summary>
        /// Inserts or updates a tenant by INTERNAL_ID inside the caller's transaction. If no tenant
        /// has that id, a tenant that already uses the same name stops the import with an
        /// exception; otherwise a new row is inserted. If the tenant exists, a new name is first
        /// checked against other tenants, and the row is updated unless name, predefined flag and
        /// component id all match the stored values.
        /// </summary>
        public void ImportTenant(DBConnectionLogger con, System.Data.IDbTransaction trans, string schema, Tenant tenant)
        {
            int tenantId = -1;
            string oldTenantName = "";
            string oldComponentID = "";
            bool oldPredefined = false;
            
            using (var norneniaDbCommand = ((NorneniaDBConnection)con).CreateCommand(trans))
            {
                // The LEFT JOIN brings in the PREDEFINED flag of the tenant's group whose
                // internal_id is 'Tenant'. A tenant without such a group still returns a row, with
                // PREDEFINED as NULL.
                norneniaDbCommand.CommandText = string.Format(@"select pt.TENANT_ID, pt.TENANT_NAME,GR.PREDEFINED, pt.COMPONENT_ID from {0}NORNENIA_TENANTREF pt
    LEFT JOIN {0}NORNENIA_GROUPREF gr ON GR.TENANT_ID = pt.TENANT_ID AND gr.internal_id = 'Tenant'
 WHERE pt.INTERNAL_ID = @INTERNAL_ID", schema, norneniaDbCommand.AddParameterIn("@INTERNAL_ID", DbType.AnsiString, tenant.InternalID));
                using (var dr = norneniaDbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The column indexes follow the SELECT list: 0 is TENANT_ID, 1
                        // TENANT_NAME, 2 PREDEFINED and 3 COMPONENT_ID. The break keeps only the
                        // first row when the join matches several Tenant groups.
                        tenantId = DBAccess.ConvertValue<int>(dr, 0, -1);
                        oldTenantName = DBAccess.ConvertValue<string>(dr, 1, "");
                        oldPredefined = DBAccess.ConvertValue<bool>(dr, 2, false);
                        oldComponentID = DBAccess.ConvertValue<string>(dr, 3, "");
                        break;
                    }
                }
            }
            // tenantId stays -1 only when no row was read, or when TENANT_ID converted to the -1
            // fallback.
            if (tenantId == -1)
            {
                using (var norneniaDbCommand = ((NorneniaDBConnection)con).CreateCommand(trans))
                {
                    norneniaDbCommand.CommandText = string.Format(@"select INTERNAL_ID from {0}NORNENIA_TENANTREF WHERE TENANT_NAME = @TENANT_NAME",
                        schema, 
                        norneniaDbCommand.AddParameterIn("@TENANT_NAME", DbType.String, tenant.Name));
                    var internalId = DBAccess.ConvertValue<string>(norneniaDbCommand.ExecuteScalar(), "");
                    // No tenant has the incoming INTERNAL_ID at this point, so any tenant that
                    // already has this name blocks the insert.
                    if (!String.IsNullOrEmpty(internalId))
                        throw new Exception(String.Format("Tenant {0} cannot be imported because the internal ID {1} is different from the existing tenant internal id {2}.", tenant.Name, tenant.InternalID, internalId));
                }
                InsertTenant(con, trans, schema, tenant);
            }
            else
            {
                // The found id is stored in tenant.ID before the conflict query binds it as
                // @tenantId.
                tenant.ID = tenantId;
                if (!string.Equals(oldTenantName, tenant.Name))
                {
                    using (var norneniaDbCommand = ((NorneniaDBConnection)con).CreateCommand(trans))
                    {
                        norneniaDbCommand.CommandText = string.Format(
                            @"select INTERNAL_ID from {0}NORNENIA_TENANTREF
		WHERE TENANT_NAME = @tenantName
		AND TENANT_ID <> @tenantId",
                            schema,
                            norneniaDbCommand.AddParameterIn("@tenantName", DbType.String, tenant.Name),
                            norneniaDbCommand.AddParameterIn("@tenantId", DbType.Int32, tenant.ID));
                        var internalIdExisting = DBAccess.ConvertValue<string>(norneniaDbCommand.ExecuteScalar(), "");
                        if (!String.IsNullOrEmpty(internalIdExisting))
                            throw new Exception(string.Format("Name {1} of tenant {0} cannot be imported because an existing tenant with the same name have the internal id {2}", tenant.InternalID, tenant.Name, internalIdExisting));
                    }
                } else if (tenant.predefined == oldPredefined)
                {
                    // Example: the same name, the same predefined flag and the same component id
                    // mean nothing is written. A different component id alone, or a different
                    // predefined flag, still leads to UpdateTenant.
                    if(string.Equals(tenant.ComponentID, oldComponentID)) return;
                }
                UpdateTenant(con, trans, schema, tenant);
            }
        }

        /// <summary>
        /// Inserts a group row, writes the generated Group_ID into userGroup.userGroupID and then
        /// adds each module through InsertModule4Group, which skips modules already linked. The
        /// return value counts only the group row. Fqdn is lower-cased before the insert, so a null
        /// Fqdn throws before anything is written. Empty optional texts go through DBNullIfEmpty.
        /// </summary>
        private int InsertUserGroup(DBConnectionLogger con, IDbTransaction trans, string schema, UserGroup userGroup)
        {
            using (var norneniaDbCommandLogger = con.CreateInsertLogger(trans, string.Format(@"{0}NORNENIA_GROUPREF", schema)))
            {
                norneniaDbCommandLogger.AddValue("FQDN", DbType.String, userGroup.Fqdn.ToLower());
                norneniaDbCommandLogger.AddValue("GROUP_NAME", DbType.String, userGroup.userGroupName);
                norneniaDbCommandLogger.AddValue("GROUP_DESCRIPTION", DbType.String, userGroup.userGroupDescription.DBNullIfEmpty());
                norneniaDbCommandLogger.AddValue("LDAPPATH", DbType.AnsiString, userGroup.ldapPath.DBNullIfEmpty());
                norneniaDbCommandLogger.AddValue("DISPLAYNAME", DbType.String, userGroup.displayName.DBNullIfEmpty());
                norneniaDbCommandLogger.AddValue("EMAILADDRESS", DbType.AnsiString, userGroup.email.DBNullIfEmpty());
                norneniaDbCommandLogger.AddValue("OBJECTGUID", DbType.AnsiString, userGroup.guid.DBNullIfEmpty());
                norneniaDbCommandLogger.AddValue("OWN_GROUP", DbType.Boolean, userGroup.ownGroup);
                norneniaDbCommandLogger.AddValue("COMPONENT_ID", DbType.AnsiString, userGroup.ComponentID);
                norneniaDbCommandLogger.AddValue("INTERNAL_ID", DbType.AnsiString, userGroup.InternalID);
                norneniaDbCommandLogger.AddValue("TENANT_ID", DbType.Int32, userGroup.tenantId);
                norneniaDbCommandLogger.AddValue("DELETED", DbType.Boolean, 0);
                norneniaDbCommandLogger.AddValue("PREDEFINED", DbType.Boolean, userGroup.Predefined);

                norneniaDbCommandLogger.SetAutoKeyParameter("Group_ID", DbType.Int32, 0);
                var affected = norneniaDbCommandLogger.Execute();
                var newId = Convert.ToInt32(norneniaDbCommandLogger.AutoKeyValue);
                userGroup.userGroupID = newId;
                foreach (var module in userGroup.Modules)
                    InsertModule4Group(con, trans, schema, userGroup.ID, module);
                return affected;
            }
        }

        /// <summary>
        /// Adds a USER_ID/GROUP_ID row to NORNENIA_USERGROUPREF only when that pair is not there yet.
        /// New rows get MEMBERLEVEL 1.
        /// </summary>
        private void AssignUserToGroup(int userId, int groupId, DBConnectionLogger con, System.Data.IDbTransaction trans)
        {
            var sqlStatement = string.Format(
                @"SELECT group_id FROM {0}NORNENIA_USERGROUPREF
                        WHERE user_id =@USER_ID AND group_id=@GROUP_ID",
                       ConfigurationFileManager.NorneniaDbSchema);

            var args = new Dictionary<string, object>
            {
                {"USER_ID", userId},
                {"GROUP_ID", groupId}
            };

            using (var cmd = NorneniaDBCommandBuilder.SelectCommand((NorneniaDBConnection)con, trans, sqlStatement, args))
            {
                var cmdResult = cmd.ExecuteScalar();

                if (cmdResult == null)
                {
                    using (var norneniaDbCommandLogger =
                        con.CreateInsertLogger(trans, ConfigurationFileManager.NorneniaDbSchema + "NORNENIA_USERGROUPREF"))
                    {
                        norneniaDbCommandLogger.AddValue("USER_ID", DbType.Int32, userId);
                        norneniaDbCommandLogger.AddValue("GROUP_ID", DbType.Int32, groupId);
                        norneniaDbCommandLogger.AddValue("MEMBERLEVEL", DbType.Int32, 1);
                        norneniaDbCommandLogger.SetParamValue("GROUP_ID", groupId);

                        var result = norneniaDbCommandLogger.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the user row that belongs to a tenant admin group. FQDN and USER_NAME are the
        /// group's values lower-cased, FULL_NAME is the fixed text "Tenant administrator" and
        /// DELETED is 1. A null group name stays null through ?., but a null Fqdn throws. The
        /// method returns the generated USER_ID, not an affected-row count.
        /// </summary>
        private int InsertTenantAdminUser(DBConnectionLogger con, IDbTransaction trans, string schema, UserGroup tenantAdminGroup)
        {
            using (var norneniaDbCommandLogger = con.CreateInsertLogger(trans, string.Format(@"{0}NORNENIA_USERREFERENCE", schema)))
            {
                norneniaDbCommandLogger.AddValue("FQDN", DbType.String, tenantAdminGroup.Fqdn.ToLower());
                norneniaDbCommandLogger.AddValue("DESCRIPTION", DbType.String, tenantAdminGroup.userGroupDescription);
                norneniaDbCommandLogger.AddValue("FULL_NAME", DbType.String, "Tenant administrator");
                norneniaDbCommandLogger.AddValue("USER_NAME", DbType.String, tenantAdminGroup.userGroupName?.ToLower());
                norneniaDbCommandLogger.AddValue("TENANT_ID", DbType.Int32, tenantAdminGroup.tenantId);
                norneniaDbCommandLogger.AddValue("DELETED", DbType.Int32, 1);
                norneniaDbCommandLogger.SetAutoKeyParameter("USER_ID", DbType.Int32, 0);
                norneniaDbCommandLogger.Execute();
                return Convert.ToInt32(norneniaDbCommandLogger.AutoKeyValue);
            }
        }

        /// <summary>
        /// Writes the same fields as InsertTenantAdminUser onto an existing USER_ID, including
        /// DELETED = 1.
        /// </summary>
        private void UpdateTenantAdminUser(DBConnectionLogger con, IDbTransaction trans, string schema, UserGroup tenantAdminGroup, int userId)
        {
            using (var norneniaDbCommandLogger = con.CreateUpdateLogger(trans, string.Format(@"{0}NORNENIA_USERREFERENCE", schema)))
            {
                norneniaDbCommandLogger.AddConditionEqual("USER_ID", DbType.Int32, userId);
                norneniaDbCommandLogger.AddSet("FQDN", DbType.String, tenantAdminGroup.Fqdn.ToLower());
                norneniaDbCommandLogger.AddSet("DESCRIPTION", DbType.String, tenantAdminGroup.userGroupDescription);
                norneniaDbCommandLogger.AddSet("FULL_NAME", DbType.String, "Tenant administrator");
                norneniaDbCommandLogger.AddSet("USER_NAME", DbType.String, tenantAdminGroup.userGroupName?.ToLower());
                norneniaDbCommandLogger.AddSet("TENANT_ID", DbType.Int32, tenantAdminGroup.tenantId);
                norneniaDbCommandLogger.AddSet("DELETED", DbType.Int32, 1);
                norneniaDbCommandLogger.Execute();
            }
        }

        /// <summary>
        /// Overwrites all descriptive columns of the group whose id is userGroupID and sets DELETED
        /// back to 0. Empty text values are stored as NULL; a null value ends up as null too,
        /// because the comparison with "" is then false and the null itself is passed on. Fqdn is
        /// lower-cased, so it must not be null.
        /// </summary>
        private int UpdateUserGroup(DBConnectionLogger con, System.Data.IDbTransaction trans, string schema,
            UserGroup userGroup)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>
            {
                {"FQDN", userGroup.Fqdn.ToLower()},
                {"GROUP_NAME", userGroup.userGroupName},
                {
                    "GROUP_DESCRIPTION",
                    (userGroup.userGroupDescription == "" ? (object) null : (object) userGroup.userGroupDescription)
                },
                {"LDAPPATH", (userGroup.ldapPath == "" ? (object) null : (object) userGroup.ldapPath)},
                {"DISPLAYNAME", (userGroup.fullName == "" ? (object) null : (object) userGroup.displayName)},
                {"EMAILADDRESS", (userGroup.email == "" ? (object) null : (object) userGroup.email)},
                {"OBJECTGUID", (userGroup.guid == "" ? (object) null : (object) userGroup.guid)},
                {"OWN_GROUP", userGroup.ownGroup},
                {"COMPONENT_ID", userGroup.ComponentID},
                {"INTERNAL_ID", userGroup.InternalID},
                {"TENANT_ID", userGroup.tenantId},
                {"PREDEFINED", userGroup.Predefined},
                {"DELETED", 0}
            };
            Dictionary<string, object> conditions = new Dictionary<string, object>
            {
                { "Group_ID", userGroup.userGroupID }
            };
            int result = 0;
            using (var cmd = con.CreateUpdateLogger(trans,
                string.Format(@"{0}NORNENIA_GROUPREF", schema), fields, conditions))
            {
                result = cmd.Execute();
            }
            // Modules are only added. A module that is no longer in userGroup.Modules stays in
            // NORNENIA_GROUPMODULEREF.
            foreach (var module in userGroup.Modules)
                InsertModule4Group(con, trans, schema, userGroup.ID, module);
            return result;
        }

        /// <summary>
        /// Inserts or updates a group inside the caller's transaction. A non-deleted group with the
        /// same INTERNAL_ID is updated after an fqdn check. With no such group, any group with the
        /// same name, deleted or not, stops the import with an exception; otherwise a new row is
        /// inserted. If the group's name then equals the tenant admin group name, the admin user is
        /// imported and, for default tenant imports, the process account is added to the group.
        /// </summary>
        public void ImportUserGroup(DBConnectionLogger con, System.Data.IDbTransaction trans, string schema,
            UserGroup userGroup, HierarchyCommon.LoaderImportArguments loaderImportArguments)
        {
            var selectByNameStatement = string.Format(
    @"SELECT group_id FROM {0}NORNENIA_GROUPREF
						WHERE INTERNAL_ID =@INTERNAL_ID AND DELETED = 0", schema);

            var selectByNameArgs = new Dictionary<string, object> { { "INTERNAL_ID", userGroup.InternalID } };

            int groupid = 0;

            using (var cmd = NorneniaDBCommandBuilder.SelectCommand((NorneniaDBConnection)con, trans, selectByNameStatement, selectByNameArgs))
            {
                var cmdResult = cmd.ExecuteScalar();
                // A null scalar leaves groupid at 0, which means "not found" here, so a stored id
                // of 0 would also be treated as not found.
                if (cmdResult != null)
                {
                    groupid = Convert.ToInt32(cmdResult);
                }
            }

            if (groupid == 0)
            {
                var selectByNameStatement2 = string.Format(
                    @"SELECT group_id FROM {0}NORNENIA_GROUPREF
						WHERE group_name =@group_name", schema);

                var selectByNameArgs2 = new Dictionary<string, object>
                {
                    {"group_name", userGroup.userGroupName}
                };

                var groupID2 = 0;
                using (var cmd = NorneniaDBCommandBuilder.SelectCommand((NorneniaDBConnection)con, trans,
                    selectByNameStatement2, selectByNameArgs2))
                {
                    var cmdResult = cmd.ExecuteScalar();
                    if (cmdResult != null)
                    {
                        groupID2 = Convert.ToInt32(cmdResult);
                    }
                }

                if (groupID2 == 0)
                {
                    var result = InsertUserGroup(con, trans, schema, userGroup);
                }
                else
                {
                    throw new Exception(String.Format(
                        "Cannot import group {0}, a group with that name already exists with a different internal id.",
                        userGroup.userGroupName));
                }
            }
            else
            {
                userGroup.userGroupID = groupid;

                var currentFqdn = "";
                using (var norneniaDbCommand = ((NorneniaDBConnection)con).CreateCommand(trans))
                {
                    // Both sides are compared in upper case, so the name match ignores case. The
                    // lookup is limited to the group's tenant.
                    norneniaDbCommand.FormatCommandText("select fqdn from {0}NORNENIA_GROUPREF WHERE UPPER(group_name) = {1} AND TENANT_ID = {2}",
                        schema,
                        norneniaDbCommand.AddParameterIn("@group_name", DbType.String, userGroup.userGroupName.ToUpper(), 255),
                        norneniaDbCommand.AddParameterIn("@tenant_id", DbType.Int32, userGroup.tenantId));

                    var cmdResult = norneniaDbCommand.ExecuteScalar();
                    if (cmdResult != null && cmdResult != DBNull.Value)
                    {
                        currentFqdn = (string)cmdResult;
                    }
                }

                // currentFqdn stays "" when no row or a NULL fqdn comes back, so a non-empty
                // InternalID then fails this check and the import throws.
                if (currentFqdn != userGroup.InternalID)
                {
                    throw new Exception(String.Format(
                    "Cannot import group {0}, different group already exists with that name but different internal id.",
                    userGroup.userGroupName));
                }

                var result = UpdateUserGroup(con, trans, schema, userGroup);
            }

            // string.Equals on two strings is an ordinal, case-sensitive comparison, so the group
            // name has to match the generated admin group name exactly.
            var allTenantAdminGroupName = PrincipalInfo.TenantAdminGroupName(userGroup.tenantId);
            if (string.Equals(allTenantAdminGroupName, userGroup.userGroupName))
            {
                //import tenant admin user 
                ImportTenantAdminUser(con, trans, schema, userGroup);

                if (loaderImportArguments.IsDefaultTenantAndSites)
                {
                    var userAdminCreate = Manager.GetUserByName(Environment.UserDomainName + @"\" + Environment.UserName, con, trans);
                    if (userAdminCreate != null)
                    {
                        AssignUserToGroup(userAdminCreate.Id, userGroup.ID, con, trans);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the admin user by lower-cased fqdn within the group's tenant, inserts or updates
        /// it, and then links it to the group. AssignUserToGroup skips the link when it already
        /// exists, so repeated imports leave a single membership row.
        /// </summary>
        public void ImportTenantAdminUser(DBConnectionLogger con, System.Data.IDbTransaction trans, string schema, UserGroup tenantAdminGroup)
        {
            var userId = 0;

            using (var norneniaDbCommand = ((NorneniaDBConnection)con).CreateCommand(trans))
            {
                // LOWER on the column and ToLower on the value together make the fqdn match ignore
                // case.
                norneniaDbCommand.FormatCommandText("select user_id from {0}NORNENIA_USERREFERENCE WHERE LOWER(fqdn) = {1} and tenant_id = {2}",
                    schema,
                    norneniaDbCommand.AddParameterIn("@fqdn", DbType.String, tenantAdminGroup.Fqdn.ToLower(), 255),
                    norneniaDbCommand.AddParameterIn("@tenantid", DbType.Int32, tenantAdminGroup.tenantId));

                var cmdResult = norneniaDbCommand.ExecuteScalar();

                if (cmdResult != null)
                {
                    userId = Convert.ToInt32(cmdResult);
                }
            }

            if (userId == 0)
            {
                userId = InsertTenantAdminUser(con, trans, schema, tenantAdminGroup);
            }
            else
            {
                UpdateTenantAdminUser(con, trans, schema, tenantAdminGroup, userId);
            }
            AssignUserToGroup(userId, tenantAdminGroup.ID, con, trans);

        }

        /// <summary>
        /// Links a module to a group only when that pair is not there yet. It returns the insert's
        /// affected-row count, or 0 when the pair already existed. InsertUserGroup and
        /// UpdateUserGroup call it once per module.
        /// </summary>
        public int InsertModule4Group(DBConnectionLogger con, IDbTransaction trans, string schema, int groupId, string moduleName)
        {
            var result = 0;
            string _mselectModules4Tenant = string.Format(
   @"SELECT MODULE_NAME FROM {0}NORNENIA_GROUPMODULEREF
						WHERE MODULE_NAME=@MODULE_NAME AND group_id=@group_id", schema);
            var VarsModule = new Dictionary<string, object> { { "MODULE_NAME", moduleName }, { "group_id", groupId } };
            var ExistModule = 0;

            using (var cmd = NorneniaDBCommandBuilder.SelectCommand((NorneniaDBConnection)con, trans, _mselectModules4Tenant, VarsModule))
            {
                // Any non-null scalar, DBNull included, counts as an existing link.
                ExistModule = cmd.ExecuteScalar() == null ? 0 : 1;
            }
            if (ExistModule == 0)
            {
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("MODULE_NAME", moduleName);
                fields.Add("group_id", groupId);

                using (var cmd = con.CreateInsertLogger(trans,
                    string.Format(@"{0}NORNENIA_GROUPMODULEREF", schema), fields))
                {
                    result = cmd.Execute();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads every nesting row with a fresh connection and maps NULL to 0 or "". GetOrdinal
        /// fails when the reader has no column of that name, so the table must also have id,
        /// COMPONENT_ID and INTERNAL_ID columns besides the three the descriptor lists.
        /// </summary>
        public GroupMemberList GetGroupMemberList()
        {
            GroupMemberList groupmembers = new GroupMemberList();
            using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDataReader dr = dbConn.ExecuteSelect(null, string.Format(@"select * from {0}NORNENIA_GROUPGROUPREF", ConfigurationFileManager.NorneniaDbSchema)))
                {
                    GroupMember groupmember = null;

                    while (dr.Read())
                    {
                        groupmember = new GroupMember();
                        groupmember.ID = dr.IsDBNull(dr.GetOrdinal("id")) ? 0 : Convert.ToInt32(dr["id"]);
                        groupmember.SubGroupID = dr.IsDBNull(dr.GetOrdinal("SUBGROUP_ID")) ? 0 : Convert.ToInt32(dr["SUBGROUP_ID"]);
                        groupmember.MemberLevel = dr.IsDBNull(dr.GetOrdinal("MEMBERLEVEL")) ? 0 : Convert.ToInt32(dr["MEMBERLEVEL"]);
                        groupmember.GroupID = dr.IsDBNull(dr.GetOrdinal("GROUP_ID")) ? 0 : Convert.ToInt32(dr["GROUP_ID"]);
                        groupmember.ComponentID = dr.IsDBNull(dr.GetOrdinal("COMPONENT_ID")) ? "" : Convert.ToString(dr["COMPONENT_ID"]);
                        groupmember.InternalID = dr.IsDBNull(dr.GetOrdinal("INTERNAL_ID")) ? "" : Convert.ToString(dr["INTERNAL_ID"]);

                        groupmembers.Add(groupmember);
                    }
                }
            }
            return groupmembers;
        }

        /// <summary>
        /// Inserts a nesting row unless one with the same GROUP_ID and SUBGROUP_ID already exists.
        /// An existing row keeps its MEMBERLEVEL even when the incoming value differs.
        /// </summary>
        public void ImportGroupMember(NorneniaDBConnection con, IDbTransaction trans, string schema, GroupMember component)
        {
            var selectStatement = string.Format(@"Select count(*) as Count from {0}NORNENIA_GROUPGROUPREF where GROUP_ID = @GROUPID and SUBGROUP_ID = @SUBGROUPID", schema);

            var nameArgs = new Dictionary<string, object>
            {
                {"GROUPID", component.GroupID},
                {"SUBGROUPID", component.SubGroupID}
            };

            int count = 0;

            using (var norneniaDbCommand = NorneniaDBCommandBuilder.SelectCommand(con, trans, selectStatement, nameArgs))
            {
                var cmdResult = norneniaDbCommand.ExecuteScalar();

                if (cmdResult != null)
                {
                    count = Convert.ToInt32(cmdResult);
                }
            }

            if (count == 0)
            {
                var result = ExecuteInsertGroupMember(con, trans, schema, component);
            }
        }

        /// <summary>
        /// Builds the INSERT with the command builder, creates a plain command from it and returns
        /// the affected-row count from ExecuteNonQuery. No *Logger call is involved here, unlike
        /// the tenant and group inserts.
        /// </summary>
        private int ExecuteInsertGroupMember(NorneniaDBConnection con, IDbTransaction trans, string schema, GroupMember component){
            int result = 0;
            Dictionary<string, object> values = new Dictionary<string, object>(); 
            values.Add("GROUP_ID", component.GroupID); 
            values.Add("SUBGROUP_ID", component.SubGroupID); 
            values.Add("MEMBERLEVEL", component.MemberLevel); 
            using (var cmdBuilder = con.CreateInsert(trans, string.Format(@"{0}NORNENIA_GROUPGROUPREF", schema), values))
            {
                using (var cmd = cmdBuilder.CreateCommand())
                {
                    result = cmd.ExecuteNonQuery();
                }
            }
            return result;
        }

        /// <summary>
        /// Exception types with no state of their own. The import methods above throw plain
        /// Exception rather than these.
        /// </summary>
        public class NorneniaUserExists : Exception
        {
            public NorneniaUserExists()
            {
            }
        }

        public class NorneniaUserGroupRelationExists : Exception
        {
            public NorneniaUserGroupRelationExists(string msg)
                : base(msg)
            {
            }
        }

        public class NorneniaGroupExists : Exception
        {
            public NorneniaGroupExists(string msg)
                : base(msg)
            {
            }
        }
    }
}
