/*
 * Keeps the database's user and group reference tables in step with Active Directory for one
 * tenant. Principals are looked up through AdAccess and written to USERREFERENCE and
 * GROUPREFERENCE, and their memberships go to USERGROUPREF and GROUPGROUPREF at MEMBERLEVEL 1. The
 * import and update paths open a transaction on one lazily opened connection, write the row, then,
 * depending on flags, copy mapped AD properties, save the thumbnail photo as a PNG and rebuild
 * memberships, committing at the end. Many SQL commands are built once, kept in fields and reused
 * by swapping the transaction and parameter values, so all of them stay bound to that one
 * connection. A cached list of the tenant's stored groups turns AD group GUIDs into database ids
 * and is cleared whenever a group row is inserted or rewritten.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using DirectoryEntry = System.DirectoryServices.DirectoryEntry;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using AppResources;
using log4net;
using Nornenia;
using Nornenia.ADSynchronization;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace workplace.server.usermodule.ADSynchronisation
{
    /// <summary>
    /// Synchronisiert einen Benutzer und eine Gruppe mit dem ActiveDirectory in die NORNENIA Datenbank
    /// </summary>
    public class AdSynchronizer : IDisposable
    {
        public const string ImageNameUser = "{0}\\images\\users\\{1}.png";
        /// <summary>
        /// Same template for group pictures. Only the images\groups folder differs, so a group and
        /// a user with the same id never write to the same file.
        /// </summary>
        public const string ImageNameGroup = "{0}\\images\\groups\\{1}.png";

        /// <summary>
        /// Logger for failed picture saves, directory group lookups that fail and users that are
        /// gone from the directory. The stopwatch log below records timings of the import and
        /// update methods.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(AdSynchronizer));
        private static NorneniaStopWatch.SwLog stopwatchLog = new NorneniaStopWatch.SwLog(typeof(AdSynchronizer));

        /// <summary>
        /// Directory access built from the domain list and credentials given to the constructor. It
        /// serves every AD lookup in this class and is disposed together with this object.
        /// </summary>
        private AdAccess _adAccess;

        /// <summary>
        /// The single connection that all cached commands are bound to. It stays null until
        /// GetDbConnection or SetDbConnection sets it, and Dispose closes it even when it was
        /// supplied from outside.
        /// </summary>
        private Nornenia.DB.DBAccess.NorneniaDBConnection _curDB = null;

        /// <summary>
        /// Root folder passed to the constructor; it is used only as {0} in the picture path
        /// templates.
        /// </summary>
        private string groupPath;
        /// <summary>
        /// Groups of this tenant loaded by LoadGroups, used to turn AD group GUIDs into database
        /// ids. Null means stale: ListGroups reloads the list on next use, and
        /// InvalidateCachedGroups sets it back to null after a group row is inserted or rewritten.
        /// </summary>
        private List<CachedPrincipal> _cachedGroups;
        /// <summary>
        /// Schema prefix put directly in front of table names, as in DB_NAME + "USERGROUPREF" or
        /// DB_NAME + "[NORNENIA_USERGROUPREF]". It must therefore already contain any separator the
        /// database expects between schema and table.
        /// </summary>
        private string DB_NAME;
        /// <summary>
        /// Factory that opens a new connection. GetDbConnection calls it once, and it is also
        /// handed to the static table loader and the property mapping lookup.
        /// </summary>
        private Func<NorneniaDBConnection> _connectDB;
        /// <summary>
        /// Tenant written into inserted user and group reference rows and used as the filter in
        /// group lookups, the group cache and tenant-filtered user lookups. It is fixed for the
        /// object's lifetime, which is why cached commands can keep the tenant parameter value they
        /// were built with.
        /// </summary>
        private int _tenantId;

        /// <summary>
        /// Commands from here down are created on first use with that call's transaction and reused
        /// afterwards by assigning the new transaction and new parameter values. They all belong to
        /// _curDB, so the connection must not be swapped while any of them is set.
        /// </summary>
        private NorneniaDBCommandBuilder.Insert cmdInsertUserRef;
        private NorneniaDBCommandBuilder.Insert cmdInsertGroupRef;
        private NorneniaDBCommandBuilder.Update cmdUpdateUserRef;
        private NorneniaDBCommandBuilder.Update cmdUpdateGroupRef;
        private NorneniaDBCommandBuilder.Delete cmdDeleteGroupRef;
        private NorneniaDBCommandBuilder.Delete cmdDeleteHighLevelUserRef;
        private NorneniaDBCommandBuilder.Delete cmdDeleteHighLevelSubGroupUserRef;
        private NorneniaDBCommandBuilder.Update cmdSetUserToDeleted;
        private NorneniaDBCommandBuilder.Insert cmdInsertUserGroupRef;
        private NorneniaDBCommand cmdGroupHighLevelMembershipForUser;
        private NorneniaDBCommandBuilder.Delete cmdDeleteSubGroupRef;
        private NorneniaDBCommandBuilder.Delete cmdDeleteGroupRefHighMemberLevel;
        private NorneniaDBCommandBuilder.Insert cmdInsertGroupGroupRef;
        private NorneniaDBCommand cmdInsertGroupRefHighMemberLevel;
        private NorneniaDBCommand cmdInsertUserGroupRefHighMemberLevelRecursive;
        private NorneniaDBCommand cmdSyncUserGroupsHighMemberLevel;
        private NorneniaDBCommand cmdSubGroupsHighMemberLevel;
        private NorneniaDBCommand cmdUserReferenceGuid;
        private NorneniaDBCommand cmdUserReferenceGuidTenant;
        private NorneniaDBCommand _cmdGroupRefGuid;
        private NorneniaDBCommand cmdGroupReference;

        /// <summary>
        /// Names of groups that every synchronised user is added to in SyncGroupRef, or removed
        /// from when removeFromGroups is set.
        /// </summary>
        private string[] _autoImportUsersToGroup;
        /// <summary>
        /// Database entries resolved from those names, built lazily by GetUsersInAutoImportGroup.
        /// It is reset to null whenever the name list is replaced.
        /// </summary>
        private List<CachedPrincipal> _usersInAutoImportgroup;

        /// <summary>
        /// Table descriptions shared by all instances. Only the first constructor that finds them
        /// null loads them; later instances reuse those objects even when constructed with another
        /// schema.
        /// </summary>
        private static NORNENIA_ADPROPERTYMAPPINGS _tabNorneniaAdpropertymappings = null;
        private static NORNENIA_USERGROUPREF _tabNorneniaUserGroupRef = null;
        public static NORNENIA_ADPROPERTYMAPPINGS TabNorneniaAdpropertymappings
        {
            get { return _tabNorneniaAdpropertymappings; }
        }

        public static NORNENIA_USERGROUPREF TabNorneniaUserGroupref
        {
            get { return _tabNorneniaUserGroupRef; }
        }

        /// <summary>
        /// Sets up AD access and stores the connection factory without keeping a connection open.
        /// GetUserTabInfos runs on every construction. A short-lived connection is opened, and
        /// disposed by the using block, only to build the two static table descriptions the first
        /// time. tenantId defaults to 1.
        /// </summary>
        public AdSynchronizer(Func<NorneniaDBConnection> connectDB, string dbScheme, string rootPath, string[] adList, string user, string pass, int tenantId = 1)
        {
            _adAccess = new AdAccess(adList, user, pass);
            groupPath = rootPath;
            DB_NAME = dbScheme;
            _connectDB = connectDB;
            _tenantId = tenantId;
            DataAccess.GetUserTabInfos(connectDB, dbScheme);
            if (_tabNorneniaAdpropertymappings == null)
            {
                using (NorneniaDBConnection con = connectDB())
                {
                    _tabNorneniaAdpropertymappings = new NORNENIA_ADPROPERTYMAPPINGS(dbScheme + "[NORNENIA_ADPROPERTYMAPPINGS]", con);
                    _tabNorneniaUserGroupRef = new NORNENIA_USERGROUPREF(dbScheme + "[NORNENIA_USERGROUPREF]", con);
                }
            }
        }
        /// <summary>
        /// Null until a connection has been opened by GetDbConnection or supplied through
        /// SetDbConnection.
        /// </summary>
        public NorneniaDBConnection CurrentDBConnection
        {
            get { return _curDB; }
        }

        /// <summary>
        /// Lets a caller supply the connection before any command has been created. It throws once
        /// a connection is held, whether opened by GetDbConnection or set earlier. The given
        /// connection is afterwards owned and disposed by this object.
        /// </summary>
        internal void SetDbConnection(NorneniaDBConnection connection)
        {
            if (_curDB != null)
            {
                throw new ApplicationException("Should never be called if _curDB is set");
            }
            _curDB = connection;
        }

        /// <summary>
        /// Opens the connection through the factory on the first call and returns the same instance
        /// afterwards. All cached commands and transactions in this class therefore share one
        /// connection.
        /// </summary>
        internal NorneniaDBConnection GetDbConnection()
        {
            if (_curDB == null)
            {
                _curDB = _connectDB();
            }
            return _curDB;
        }

        /// <summary>
        /// Replacing the names clears the resolved list, so the next SyncGroupRef looks the new
        /// names up again inside its own transaction.
        /// </summary>
        public string[] AutoImportUsersToGroup
        {
            get
            {
                return _autoImportUsersToGroup;
            }
            set
            {
                _autoImportUsersToGroup = value;
                _usersInAutoImportgroup = null;
            }
        }

        /// <summary>
        /// Returns null when no auto-import names are configured; SyncGroupRef and
        /// ListMemberOfAutoImportGroup treat null as nothing to do. Otherwise each name is resolved
        /// through FindGroupInDB once per assigned list and the result is cached. A name with no
        /// stored group for this tenant throws KeyNotFoundException, which abandons the surrounding
        /// transaction before its commit.
        /// </summary>
        private List<CachedPrincipal> GetUsersInAutoImportGroup(IDbTransaction tran)
        {
            if (_autoImportUsersToGroup == null || _autoImportUsersToGroup.Length == 0)
            {
                return null;
            }

            if (_usersInAutoImportgroup == null)
            {
                _usersInAutoImportgroup = new List<CachedPrincipal>(_autoImportUsersToGroup.Length);
                foreach (string autoGrp in _autoImportUsersToGroup)
                {
                    CachedPrincipal grp = FindGroupInDB(tran, autoGrp);
                    if (grp == null)
                    {
                        throw new KeyNotFoundException(string.Format("Gruppe {0} wurde nicht vorher importiert", autoGrp));
                    }
                    _usersInAutoImportgroup.Add(grp);
                }
            }
            return _usersInAutoImportgroup;
        }

        public AdAccess ActiveDirectoryAccess
        {
            get
            {
                return _adAccess;
            }
        }

        /// <summary>
        /// Builds the statement run by SyncGroupHighLevelMembershipForUser. Its only parameter,
        /// user_Id, fills both placeholders in the text and is set by position 0.
        /// </summary>
        private NorneniaDBCommand PrepareUpdateGroupHighLevelMembershipForUser(IDbTransaction tran)
        {
            NorneniaDBConnection dbc = GetDbConnection();
            NorneniaDBCommand cmdSubGrp2 = dbc.CreateCommand(tran);
            cmdSubGrp2.CommandText = string.Format("(select GROUP_ID FROM {0}USERGROUPREF where USER_ID = {1} and not exists (select GROUP_ID from {0}USERGROUPREF where SUBGROUP_ID = {1} and MEMBERLEVEL = 1))", DB_NAME, cmdSubGrp2.AddParameterInType("user_Id", DbType.Int32));
            return cmdSubGrp2;
        }

        /// <summary>
        /// Insert-select that adds a self row to USERGROUPREF, with GROUP_ID and SUBGROUP_ID both
        /// set to the group and MEMBERLEVEL 1, unless that exact row already exists. Running it
        /// again for the same group therefore adds nothing. The single group_Id parameter fills all
        /// four placeholders.
        /// </summary>
        private NorneniaDBCommand PrepareUpdateUsAdGroupsGroupHighMemberLevel(IDbTransaction tran)
        {
            NorneniaDBConnection dbc = GetDbConnection();
            NorneniaDBCommand cmdSubGrp = dbc.CreateCommand(tran);
            cmdSubGrp.CommandText = string.Format("insert into {0}USERGROUPREF (GROUP_ID,MEMBERLEVEL,SUBGROUP_ID) select {1}, 1, {1} where not exists ( select GROUP_ID from {0}USERGROUPREF where GROUP_ID = {1} and SUBGROUP_ID = {1} and MEMBERLEVEL = 1)", DB_NAME, cmdSubGrp.AddParameterInType("group_Id", DbType.Int32));
            return cmdSubGrp;
        }

        /// <summary>
        /// Query for the SUBGROUP_ID values of a group's MEMBERLEVEL 1 rows in USERGROUPREF. The
        /// SQL Server and Oracle branches set identical text; for any other provider the command is
        /// returned without text.
        /// </summary>
        private NorneniaDBCommand PrepareUpdateUsAdGroupsGroupHighMemberLevelRecursive(IDbTransaction tran)
        {
            NorneniaDBConnection dbc = GetDbConnection();
            NorneniaDBCommand cmdSubGrp = dbc.CreateCommand(tran);
            if (dbc.IsMSSQL)
            {
                cmdSubGrp.CommandText = string.Format("select SUBGROUP_ID from {0}USERGROUPREF where GROUP_ID = {1} and MEMBERLEVEL = 1", DB_NAME, cmdSubGrp.AddParameterInType("group_Id", DbType.Int32));
            }
            else if (dbc.IsOracle)
            {
                cmdSubGrp.CommandText = string.Format("select SUBGROUP_ID from {0}USERGROUPREF where GROUP_ID = {1} and MEMBERLEVEL = 1", DB_NAME, cmdSubGrp.AddParameterInType("group_Id", DbType.Int32));
            }
            return cmdSubGrp;
        }

        /// <summary>
        /// Query for users of a group at MEMBERLEVEL 1, leaving out ids that are not positive. It
        /// returns no rows at all while any MEMBERLEVEL 1 row names the group as its SUBGROUP_ID.
        /// group_Id is parameter 0, and MEMBERLEVEL is a second parameter created with the fixed
        /// value 1. Both provider branches set the same text.
        /// </summary>
        private NorneniaDBCommand PrepareUpdateUserGroupHighMemberLevelRecursive(IDbTransaction tran)
        {
            NorneniaDBConnection dbc = GetDbConnection();
            NorneniaDBCommand cmdSubGrp = dbc.CreateCommand(tran);
            if (dbc.IsMSSQL)
            {
                cmdSubGrp.CommandText = string.Format("select USER_ID FROM {0}USERGROUPREF where GROUP_ID = {1} and USER_ID > 0 and MEMBERLEVEL = {2} and not exists (select GROUP_ID from {0}USERGROUPREF where SUBGROUP_ID = {1} and MEMBERLEVEL = {2})", DB_NAME, cmdSubGrp.AddParameterInType("group_Id", DbType.Int32), cmdSubGrp.AddParameterIn("MEMBERLEVEL", DbType.Int32, 1));
            }
            else if (dbc.IsOracle)
            {
                cmdSubGrp.CommandText = string.Format("select USER_ID FROM {0}USERGROUPREF where GROUP_ID = {1} and USER_ID > 0 and MEMBERLEVEL = {2} and not exists (select GROUP_ID from {0}USERGROUPREF where SUBGROUP_ID = {1} and MEMBERLEVEL = {2})", DB_NAME, cmdSubGrp.AddParameterInType("group_Id", DbType.Int32), cmdSubGrp.AddParameterIn("MEMBERLEVEL", DbType.Int32, 1));
            }
            return cmdSubGrp;
        }

        /// <summary>
        /// Query for the USER_ID of every MEMBERLEVEL 1 row of a group. Ids that are not positive
        /// are filtered out afterwards by the userId &gt; 0 check in
        /// SyncUserGroupsHighMemberLevelRecursive.
        /// </summary>
        private NorneniaDBCommand PrepareSyncUserGroupsHighMemberLevel(IDbTransaction tran)
        {
            NorneniaDBConnection dbc = GetDbConnection();
            NorneniaDBCommand cmd07 = dbc.CreateCommand(tran);
            cmd07.CommandText = string.Format("select USER_ID from {0}USERGROUPREF where GROUP_ID = {1} and MEMBERLEVEL = 1", DB_NAME, cmd07.AddParameterInType("GROUP_ID", DbType.Int32));
            return cmd07;
        }

        /// <summary>
        /// Unlike the cached commands, this one is created per call and disposed by the caller. It
        /// reads every group id stored for a user, at any member level.
        /// </summary>
        private NorneniaDBCommand PrepareSelectGroupsOfUser(NorneniaDBConnection dbc, IDbTransaction tran)
        {
            NorneniaDBCommand cmd4 = dbc.CreateCommand(tran);
            cmd4.CommandText = string.Format("select GROUP_ID FROM {0}USERGROUPREF where USER_ID = {1}", DB_NAME, cmd4.AddParameterInType("user_Id", DbType.Int32));
            return cmd4;
        }

        /// <summary>
        /// Also created per call and disposed by the caller. It reads every SUBGROUP_ID stored in
        /// USERGROUPREF for a group, at any member level.
        /// </summary>
        private NorneniaDBCommand PrepareSelectSubGroupsOfGroup(NorneniaDBConnection dbc, IDbTransaction tran)
        {
            NorneniaDBCommand cmd5 = dbc.CreateCommand(tran);
            cmd5.CommandText = string.Format("select SUBGROUP_ID from {0}USERGROUPREF where GROUP_ID = {1}", DB_NAME, cmd5.AddParameterInType("group_Id", DbType.Int32));
            return cmd5;
        }

        // Gibt den Inhalt eines Benutzerbildes bei Active Directory Server
        public byte[] GetUserAvatar(Guid guid)
        {
            // Reads the thumbnailPhoto attribute directly from the underlying directory entry and
            // returns its raw bytes, or null when the entry has no such attribute. An unknown GUID
            // throws UserNotFoundException instead of returning null.
            UserPrincipal aduser = _adAccess.FindUserByGUID(guid);
            if (aduser == null)
            {
                throw new UserNotFoundException($"User {guid.ToString("B")} nicht gefunden");
            }
            DirectoryEntry de = (DirectoryEntry)aduser.GetUnderlyingObject();
            if (de.Properties.Contains("thumbnailphoto"))
            {
                return de.Properties["thumbnailphoto"].Value as byte[];
            }

            return null;
        }

        /// <summary>
        /// Turns a null result from AdAccess into UserNotFoundException, so callers never receive a
        /// null principal. GetUser and GetGroup below follow the same rule for GUID lookups.
        /// </summary>
        private UserPrincipal FindUserPrincipal(string userName)
        {
            UserPrincipal result = _adAccess.FindUserByName(userName);
            if (result == null)
            {
                throw new UserNotFoundException($"User {userName} nicht gefunden");
            }
            return result;
        }

        public UserPrincipal GetUser(Guid userGuid)
        {
            UserPrincipal result = _adAccess.FindUserByGUID(userGuid);
            if (result == null)
            {
                throw new UserNotFoundException($"User {userGuid} nicht gefunden");
            }
            return result;
        }

        public GroupPrincipal GetGroup(Guid groupGuid)
        {
            GroupPrincipal result = _adAccess.FindGroupByGUID(groupGuid);
            if (result == null)
            {
                throw new GroupNotFoundException($"Group {groupGuid} nicht gefunden");
            }
            return result;
        }

        // importiere A Benutzer aus A.D.
        public int ImportUser(string userName, AdSynchronizeSetting syncSettings)
        {
            // Importing always inserts a new USERREFERENCE row. No check for an existing row is
            // made here; ImportOrUpdateUser performs that check.
            UserPrincipal up = FindUserPrincipal(userName);
            return ImportUserPrincipal(up, syncSettings);
        }

        /// Importiere A Benutzer aus Active Directory
        public int ImportUser(Guid userGuid, AdSynchronizeSetting syncSettings)
        {
            UserPrincipal up = GetUser(userGuid);
            return ImportUserPrincipal(up, syncSettings);
        }

        /// Updatet die allgemeinen Eigenschaften1 des UserPrincipal (importiertes Userobjekt)
        public void UpdateUser(CachedPrincipal cachedPrincipal, AdSynchronizeSetting syncSettings)
        {
            // The stored entry supplies the database id and the GUID used to fetch current AD
            // data. On this path, auto-import group memberships are added rather than removed.
            UserPrincipal up = GetUser(cachedPrincipal.Guid);
            UpdateUserPrincipal(cachedPrincipal, up, syncSettings);
        }

        /// Updatet die allgemeinen Eigenschaften1 des UserPrincipal (importiertes Userobjekt)
        public void UpdateUserRemoveFromGroup(CachedPrincipal cachedPrincipal, AdSynchronizeSetting syncSettings)
        {
            try
            {
                // Passing true makes SyncGroupRef remove the auto-import groups from the rebuilt
                // membership list.
                UserPrincipal up = GetUser(cachedPrincipal.Guid);
                UpdateUserPrincipal(cachedPrincipal, up, syncSettings, true);
            }
            catch(UserNotFoundException)
            {
                // When the user no longer exists in the directory, all its USERGROUPREF rows are
                // deleted and the user row is marked deleted in one new transaction.
                // SetUserToDeleted skips an entry already flagged deleted, but the group rows are
                // removed in either case.
                log.Error($"User {cachedPrincipal.Guid.ToString("B")} not in Ad-Server anymore. Could not update Groups. Delete all Group-membership of: {cachedPrincipal.NorneniaId}.");
                using(IDbTransaction tran = GetDbConnection().BeginTransaction())
                {
                    DeleteGroupRefs(cachedPrincipal.NorneniaId, tran);
                    this.SetUserToDeleted(cachedPrincipal, tran);
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// import AD group to database
        /// </summary>
        /// <param name="groupGuid"></param>
        /// <param name="adSynchronizeSetting"></param>
        /// <returns>PK of GroupReference</returns>
        public int ImportGroup(Guid groupGuid, AdSynchronizeSetting adSynchronizeSetting)
        {
            // Always inserts a new row. Because updateHighGroupMemberShip keeps its default of
            // true, the group's self row in USERGROUPREF is also written when memberships are
            // synchronised.
            GroupPrincipal gp = GetGroup(groupGuid);
            return ImportADGroup(gp, adSynchronizeSetting);
        }

        public void UpdateGroup(int groupId, Guid groupGuid, AdSynchronizeSetting adSynchronizeSetting)
        {
            // Rewrites the row with the given id from the group found by GUID. The default
            // updateHighLevelMembership of true means the self row in USERGROUPREF is also
            // refreshed during membership sync.
            GroupPrincipal gp = GetGroup(groupGuid);
            UpdateGroupPrincipal(groupId, gp, adSynchronizeSetting);
        }

        /// <summary>
        /// Looks a user up by GUID within this tenant. The IgnoreTenant variant below finds the row
        /// of any tenant, so callers can detect a user owned by another tenant.
        /// </summary>
        public CachedPrincipal FindUserInDB(IDbTransaction tran, Guid guid)
        {
            return FindUserInDB(tran, guid, true);
        }

        public CachedPrincipal FindUserInDBIgnoreTenant(IDbTransaction tran, Guid guid)
        {
            return FindUserInDB(tran, guid, false);
        }

        /// <summary>
        /// Each filter mode has its own cached command, because the tenant variant carries a second
        /// parameter. On reuse only parameter 0, the GUID in braced "B" form, is replaced; the
        /// tenant parameter keeps its creation value, which stays correct because _tenantId never
        /// changes. Returns null when no row matches; if several rows match, the first one read is
        /// used.
        /// </summary>
        private CachedPrincipal FindUserInDB(IDbTransaction tran, Guid guid, bool filterTenant)
        {
            NorneniaDBConnection dbc = GetDbConnection();
            NorneniaDBCommand cmd = filterTenant ? cmdUserReferenceGuidTenant : cmdUserReferenceGuid;
            if (cmd == null)
            {
                cmd = dbc.CreateCommand(tran);
                StringBuilder sb = new StringBuilder(
                    $"select USER_ID, USER_NAME, FULL_NAME, LDAPPATH, DOWNLEVEL_LOGON_NAME, DELETED, TENANT_ID from {DB_NAME}USERREFERENCE where GUID = {cmd.AddParameterIn(DataAccess.TabNorneniaUserreference.GUID, guid.ToString("B"))}"
                );
                if(filterTenant)
                {
                    sb.Append($" and TENANT_ID = {cmd.AddParameterIn(DataAccess.TabNorneniaUserreference.TENANT_ID, _tenantId)}");
                }
                cmd.CommandText = sb.ToString();
                if (filterTenant)
                {
                    cmdUserReferenceGuidTenant = cmd;
                }
                else
                {
                    cmdUserReferenceGuid = cmd;
                }
            }
            else
            {
                // The cached command was created with an earlier caller's transaction, so it is
                // rebound to this call's transaction before it runs.
                cmd.Transaction = tran;
                cmd.SetParamValue(0, guid.ToString("B"));
            }

            // FULL_NAME, column 2, is selected but not read. Name comes from USER_NAME, and Guid
            // is taken from the argument rather than the row. Missing values fall back to -1 for
            // the id, empty strings for text, false for Deleted and 0 for the tenant.
            using (IDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    CachedPrincipal result = new CachedPrincipal();
                    result.PType = PrincipalType.User;
                    result.NorneniaId = ConvertValue<int>(reader, 0, -1);
                    result.Name = GetValue<string>(reader, 1, "");
                    result.Guid = guid;
                    result.LdapPath = GetValue<string>(reader, 3, "");
                    result.DownlevelLogonName = GetValue<string>(reader, 4, "");
                    result.Deleted = ConvertValue<bool>(reader, 5, false);
                    result.TenantId = ConvertValue<int>(reader, 6, 0);
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves an auto-import group name within this tenant. As in FindUserInDB, reuse
        /// replaces only parameter 0, the name, and keeps the tenant value from creation. TenantId
        /// is set from _tenantId because the query already filters on it.
        /// </summary>
        private CachedPrincipal FindGroupInDB(IDbTransaction tran, string groupName)
        {
            NorneniaDBConnection dbc = GetDbConnection();
            if (cmdGroupReference == null)
            {
                cmdGroupReference = dbc.CreateCommand(tran);
                cmdGroupReference.CommandText = $"select GROUP_ID, GROUP_NAME, GUID, LDAPPATH from {DB_NAME}GROUPREFERENCE where GROUP_NAME = {cmdGroupReference.AddParameterIn(DataAccess.TabNorneniaGroupref.GROUP_NAME, groupName)} and TENANT_ID = {cmdGroupReference.AddParameterIn(DataAccess.TabNorneniaGroupref.TENANT_ID, _tenantId)}";
            }
            else
            {
                cmdGroupReference.Transaction = tran;
                cmdGroupReference.SetParamValue(0, groupName);
            }
            using (IDataReader reader = cmdGroupReference.ExecuteReader())
            {
                if (reader.Read())
                {
                    CachedPrincipal result = new CachedPrincipal();
                    result.PType = PrincipalType.Group;
                    result.NorneniaId = ConvertValue<int>(reader, 0, -1);
                    result.Name = GetValue<string>(reader, 1, "");
                    // The stored GUID text is converted with Guid.Empty as the fallback value.
                    result.Guid = ConvertValue<Guid>(reader, 2, Guid.Empty);
                    result.LdapPath = GetValue<string>(reader, 3, "");
                    result.TenantId = _tenantId;
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the name lookup, this query has no tenant filter. That lets ImportOrUpdateGroup
        /// see a group stored for another tenant and reject it. Reuse replaces only the GUID
        /// parameter.
        /// </summary>
        private CachedPrincipal FindGroupInDB(IDbTransaction tran, Guid guid)
        {
            NorneniaDBConnection dbc = GetDbConnection();
            if (_cmdGroupRefGuid == null)
            {
                _cmdGroupRefGuid = dbc.CreateCommand(tran);
                _cmdGroupRefGuid.CommandText = $"select GROUP_ID, GROUP_NAME, GUID, LDAPPATH, TENANT_ID from {DB_NAME}GROUPREFERENCE where GUID = {_cmdGroupRefGuid.AddParameterIn(DataAccess.TabNorneniaGroupref.GUID, guid.ToString("B"))}";
            }
            else
            {
                _cmdGroupRefGuid.Transaction = tran;
                _cmdGroupRefGuid.SetParamValue(0, guid.ToString("B"));
            }
            using (IDataReader reader = _cmdGroupRefGuid.ExecuteReader())
            {
                if (reader.Read())
                {
                    CachedPrincipal result = new CachedPrincipal();
                    result.PType = PrincipalType.Group;
                    result.NorneniaId = ConvertValue<int>(reader, 0, -1);
                    result.Name = GetValue<string>(reader, 1, "");
                    result.Guid = guid;
                    result.LdapPath = GetValue<string>(reader, 3, "");
                    result.TenantId = ConvertValue<int>(reader, 4, 0);
                    return result;
                }
            }
            return null;
        }


        /// <summary>
        /// Chooses between insert and update by GUID, and added reports which branch ran. Both
        /// branches pass false for the high-level flag, so the self rows in USERGROUPREF are not
        /// written here; the caller has to run the SyncSubGroups and SyncUserGroups methods
        /// afterwards. The given transaction is used only for the lookup, because insert and update
        /// each open their own. A group of another tenant throws ApplicationException, and a null
        /// group.Guid throws on the cast.
        /// </summary>
        public int ImportOrUpdateGroup(IDbTransaction tran, GroupPrincipal group, AdSynchronizeSetting adSynchronizeSetting, out bool added)
        {
            CachedPrincipal foundInDb = FindGroupInDB(tran, (Guid)group.Guid);
            int result;
            if (foundInDb == null)
            {
                result = ImportADGroup(group, adSynchronizeSetting, false);
                added = true;
            }
            else
            {
                // Why a group beloning to an other tenant???
                if (foundInDb.TenantId != _tenantId)
                {
                    throw new ApplicationException($"Group {foundInDb.Guid.ToString("B")} gehört zu Mandant {foundInDb.TenantId}. Aktueller Mandant ist aber {_tenantId}");
                }
                UpdateGroupPrincipal(foundInDb.NorneniaId, group, adSynchronizeSetting, false);
                result = foundInDb.NorneniaId;
                added = false;
            }
            return result;
        }

        /// <summary>
        /// Same choice for users. The lookup ignores the tenant, so a row belonging to another
        /// tenant is found and rejected with ApplicationException rather than inserted a second
        /// time. An existing user is updated without removing auto-import memberships.
        /// </summary>
        public int ImportOrUpdateUser(IDbTransaction tran, UserPrincipal user, AdSynchronizeSetting adSynchronizeSetting, out bool added)
        {
            CachedPrincipal foundInDb = FindUserInDBIgnoreTenant(tran, (Guid)user.Guid);
            int result;
            if (foundInDb == null)
            {
                result = ImportUserPrincipal(user, adSynchronizeSetting);
                added = true;
            }
            else
            {
                // Why a user beloning to an other tenant???
                if (foundInDb.TenantId != _tenantId)
                {
                    throw new ApplicationException($"User {foundInDb.Guid.ToString("B")} gehört zu Mandant {foundInDb.TenantId}. Aktueller Mandant ist aber {_tenantId}");
                }
                UpdateUserPrincipal(foundInDb, user, adSynchronizeSetting, false);
                result = foundInDb.NorneniaId;
                added = false;
            }
            return result;
        }

        // Liefert der Benutzer noch einen Gültigen Datensatz im AD???
        private int GetUserDeletedStatus(UserPrincipal up, AdSynchronizeSetting syncSettings)
        {
            // Maps the account state to the DELETED column. The result is 1 only when
            // CheckUserLogonStatus is set and Enabled is known and false. Without the flag, or
            // when Enabled has no value, the result is 0; for example, a disabled account imported
            // without the flag is stored as not deleted.
            if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.CheckUserLogonStatus))
            {
                if (up.Enabled.HasValue)
                {
                    if (!up.Enabled.Value)
                    {
                        return 1;
                    }
                    return 0;
                }
            }
            return 0;
        }

        /// importiere A Benutzer aus A.D.
        internal int ImportUserPrincipal(UserPrincipal up, AdSynchronizeSetting syncSettings)
        {
            // Inserts the user and everything that depends on its new id inside one transaction:
            // the USERREFERENCE row, mapped properties, the picture file and group rows. If any
            // database step throws, the transaction is disposed without Commit and no id is
            // returned.
            using (NorneniaStopWatch pw = new NorneniaStopWatch(stopwatchLog, "ImportADUser", syncSettings, up.SamAccountName))
            {
                DataAccess.NORNENIA_USERREFERENCE tab = DataAccess.TabNorneniaUserreference;
                NorneniaDBConnection dbConn = GetDbConnection();
                using (IDbTransaction tran = GetDbConnection().BeginTransaction())
                {
                    // The first call builds the insert with its column list and values; later
                    // calls keep the same statement and only replace values. Both branches must
                    // set the same columns, otherwise a reused insert would carry the previous
                    // user's value in a column that was not reset.
                    if (cmdInsertUserRef == null)
                    {
                        NorneniaDBCommandBuilder.Insert cmd = dbConn.CreateInsert(tran, tab.TableName);
                        cmd.AddValue(tab.USER_NAME, AdAccess.GetUpn(up));
                        cmd.AddValue(tab.FULL_NAME, up.Name);
                        cmd.AddValue(tab.DESCRIPTION, up.Description);
                        cmd.AddValue(tab.USER_EMAIL, up.EmailAddress);
                        cmd.AddValue(tab.LDAPPATH, "LDAP://" + up.DistinguishedName);
                        // Casting the nullable Guid throws InvalidOperationException for a
                        // principal without one. The braced "B" format is the form that every GUID
                        // lookup in this class compares against.
                        cmd.AddValue(tab.GUID, ((Guid)up.Guid).ToString("B"));
                        cmd.AddValue(tab.SID, up.Sid.Value);
                        cmd.AddValue(tab.LAST_ADUPDATE, DateTime.Now);
                        cmd.AddValue(tab.DELETED, GetUserDeletedStatus(up, syncSettings));
                        cmd.AddValue(tab.FIRST_NAME, up.GivenName);
                        cmd.AddValue(tab.LAST_NAME, up.Surname);
                        // The down-level name is stored in lower case, and the ?. operator keeps a
                        // null name null instead of throwing.
                        cmd.AddValue(tab.DOWNLEVEL_LOGON_NAME, AdAccess.GetDownLevelLoginName(up)?.ToLower());
                        cmd.AddValue(tab.TENANT_ID, _tenantId);
                        // Marks USER_ID as the generated key; after Execute, its value is read
                        // back from AutoKeyValue.
                        cmd.SetAutoKeyParameter(tab.USER_ID.Name, tab.USER_ID.DataType, tab.USER_ID.Len1);
                        cmdInsertUserRef = cmd;
                    }
                    else
                    {
                        // Reuse mixes SetParamValue by column name with
                        // ColumnParamExtensions.SetParameter by column info. Either way, each
                        // column set in the first branch gets a fresh value here.
                        cmdInsertUserRef.Transaction = tran;
                        cmdInsertUserRef.SetParamValue(tab.USER_NAME.Name, AdAccess.GetUpn(up));
                        cmdInsertUserRef.SetParamValue(tab.FULL_NAME.Name, up.Name);
                        cmdInsertUserRef.SetParamValue(tab.DESCRIPTION.Name, up.Description);
                        cmdInsertUserRef.SetParamValue(tab.USER_EMAIL.Name, up.EmailAddress);
                        cmdInsertUserRef.SetParamValue(tab.LDAPPATH.Name, "LDAP://" + up.DistinguishedName);
                        cmdInsertUserRef.SetParamValue(tab.GUID.Name, ((Guid)up.Guid).ToString("B"));
                        ColumnParamExtensions.SetParameter(cmdInsertUserRef, tab.SID, up.Sid.Value);
                        cmdInsertUserRef.SetParamValue(tab.LAST_ADUPDATE.Name, DateTime.Now);
                        cmdInsertUserRef.SetParamValue(tab.DELETED.Name, GetUserDeletedStatus(up, syncSettings));
                        cmdInsertUserRef.SetParamValue(tab.FIRST_NAME.Name, up.GivenName);
                        cmdInsertUserRef.SetParamValue(tab.LAST_NAME.Name, up.Surname);
                        ColumnParamExtensions.SetParameter(cmdInsertUserRef, tab.DOWNLEVEL_LOGON_NAME, AdAccess.GetDownLevelLoginName(up)?.ToLower());
                        ColumnParamExtensions.SetParameter(cmdInsertUserRef, tab.TENANT_ID, _tenantId);
                    }
                    cmdInsertUserRef.Execute();
                    // The generated id, with -1 as the fallback passed to ConvertValue. Every
                    // later step in this transaction is keyed on it.
                    int userId = ConvertValue<int>(cmdInsertUserRef.AutoKeyValue, -1);
                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SyncToProperties))
                    {
                        SyncProperties(GetDbConnection(), tran, true, userId, up);
                    }

                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SaveAvatar))
                    {
                        SaveUserImage(true, userId, up);
                    }

                    // Update auch der Gruppenzugehörigkeit
                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.UpdateGroupMembership))
                    {
                        // Uses the cached group list, loaded inside this transaction when it is
                        // first needed. GetGroupsForUser then matches the user's AD groups to
                        // stored ids by GUID.
                        List<CachedPrincipal> cachedPrincipals = ListGroups(GetDbConnection(), tran);

                        List<int> memberOfGroup = GetGroupsForUser(cachedPrincipals, up);

                        // deleteExisting is false because a user inserted a moment ago has no
                        // membership rows yet.
                        SyncGroupRef(false, userId, memberOfGroup, tran, false);
                    }

                    // Commit comes last, so the user row and its membership rows become visible
                    // together.
                    tran.Commit();
                    return userId;
                }
            }
        }

        /// <summary>
        /// imports a pricipal gropu to the database an sets it level to high priority
        /// </summary>
        /// <param name="group">Imported AD group</param>
        /// <param name="syncSettings">Import settings</param>
        /// <param name="updateHighGroupMemberShip">If set to true all sub-group members are synced to this groups member level. Else use caler SyncSubGroupsGroupRefMemberLevelRecursive, SyncUserGroupsHighMemberLevelRecursive</param>
        /// <returns>The group GROUP_ID in this domain.</returns>
        private int ImportADGroup(GroupPrincipal group, AdSynchronizeSetting syncSettings, bool updateHighGroupMemberShip = true)
        {
            // Inserts a group and, with UpdateGroupMembership, one GROUPGROUPREF row for each
            // direct member group that is already stored for this tenant. When
            // updateHighGroupMemberShip is false, the group's self row in USERGROUPREF is left for
            // the caller to write. The work runs in its own transaction, committed at the end.
            using (NorneniaStopWatch pw = new NorneniaStopWatch(stopwatchLog, "ImportADGroup", syncSettings, group.SamAccountName))
            {
                DataAccess.NORNENIA_GROUPREF tab = DataAccess.TabNorneniaGroupref;
                NorneniaDBConnection dbConn = GetDbConnection();
                using (IDbTransaction tran = GetDbConnection().BeginTransaction())
                {
                    if (cmdInsertGroupRef == null)
                    {
                        NorneniaDBCommandBuilder.Insert cmd = dbConn.CreateInsert(tran, tab.TableName);
                        cmd.AddValue(tab.FQDN, AdAccess.GetUpn(group));
                        cmd.AddValue(tab.GROUP_NAME, group.SamAccountName);
                        cmd.AddValue(tab.DISPLAYNAME, ADHelper.DisplayNameOrName(group));
                        cmd.AddValue(tab.GROUP_DESCRIPTION, group.Description);
                        // The e-mail comes from the "mail" attribute with "" as its default.
                        // UpdateGroupPrincipal uses null as the default instead, so a group
                        // without mail is stored with "" on insert and with null after an update.
                        cmd.AddValue(tab.EMAILADDRESS, _adAccess.GetAttribute<string>(group, "mail", ""));
                        cmd.AddValue(tab.LDAPPATH, "LDAP://" + group.DistinguishedName);
                        cmd.AddValue(tab.GUID, ((Guid)group.Guid).ToString("B"));
                        cmd.AddValue(tab.SID, group.Sid.Value);
                        cmd.AddValue(tab.OWN_GROUP, 0);
                        // INTERNAL_ID combines the fixed prefix "Track_Group_" and the UPN with
                        // the tenant through BuildCommonObjectName. The update path builds it the
                        // same way, so the value stays stable across updates.
                        cmd.AddValue(tab.INTERNAL_ID, HierarchyCommon.SiteInfo.BuildCommonObjectName("Track_Group_" + AdAccess.GetUpn(group), _tenantId) );
                        cmd.AddValue(tab.COMPONENT_ID, "Tracking_Default");
                        cmd.AddValue(tab.PREDEFINED, 0);
                        cmd.AddValue(tab.DELETED, 0);
                        cmd.AddValue(tab.OWNER, 0);
                        cmd.AddValue(tab.OWNER_USER_ID, 0);
                        cmd.AddValue(tab.TENANT_ID, _tenantId);
                        cmd.AddValue(tab.DOWNLEVEL_LOGON_NAME, AdAccess.GetDownLevelLoginName(group)?.ToLower());
                        // GROUP_ID is generated by the database and read back through AutoKeyValue
                        // after Execute.
                        cmd.SetAutoKeyParameter(tab.GROUP_ID.Name, tab.GROUP_ID.DataType, tab.GROUP_ID.Len1);
                        cmdInsertGroupRef = cmd;
                    }
                    else
                    {
                        cmdInsertGroupRef.Transaction = tran;
                        ColumnParamExtensions.SetParameter(cmdInsertGroupRef, tab.FQDN, AdAccess.GetUpn(group));
                        cmdInsertGroupRef.SetParamValue(tab.GROUP_NAME.Name, group.SamAccountName);
                        cmdInsertGroupRef.SetParamValue(tab.DISPLAYNAME.Name, ADHelper.DisplayNameOrName(group));
                        cmdInsertGroupRef.SetParamValue(tab.GROUP_DESCRIPTION.Name, group.Description);
                        cmdInsertGroupRef.SetParamValue(tab.EMAILADDRESS.Name, _adAccess.GetAttribute<string>(group, "mail", ""));
                        cmdInsertGroupRef.SetParamValue(tab.LDAPPATH.Name, "LDAP://" + group.DistinguishedName);
                        cmdInsertGroupRef.SetParamValue(tab.GUID.Name, ((Guid)group.Guid).ToString("B"));
                        ColumnParamExtensions.SetParameter(cmdInsertGroupRef, tab.SID, group.Sid.Value);
                        cmdInsertGroupRef.SetParamValue(tab.OWN_GROUP.Name, 0);
                        cmdInsertGroupRef.SetParamValue(tab.INTERNAL_ID.Name, HierarchyCommon.SiteInfo.BuildCommonObjectName("Track_Group_" + AdAccess.GetUpn(group), _tenantId));
                        cmdInsertGroupRef.SetParamValue(tab.COMPONENT_ID.Name, "Tracking_Default");
                        cmdInsertGroupRef.SetParamValue(tab.PREDEFINED.Name, 0);
                        cmdInsertGroupRef.SetParamValue(tab.DELETED.Name, 0);
                        cmdInsertGroupRef.SetParamValue(tab.OWNER.Name, 0);
                        cmdInsertGroupRef.SetParamValue(tab.OWNER_USER_ID.Name, 0);
                        ColumnParamExtensions.SetParameter(cmdInsertGroupRef, tab.TENANT_ID, _tenantId);
                        ColumnParamExtensions.SetParameter(cmdInsertGroupRef, tab.DOWNLEVEL_LOGON_NAME, AdAccess.GetDownLevelLoginName(group)?.ToLower());
                    }
                    cmdInsertGroupRef.Execute();
                    // The new id, or -1 when ConvertValue cannot produce one; the steps below key
                    // on it.
                    int groupId = ConvertValue<int>(cmdInsertGroupRef.AutoKeyValue, -1);

                    // PIM-Fk-Synchronisation und/oder Gruppenzurodnung könnnen nur nach komplettem Import eines Benutzers oder Gruppen ausgeführt werden
                    InvalidateCachedGroups();
                    // The cache was cleared just above, so the ListGroups call below reloads
                    // inside this transaction and includes the new group.
                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SyncToProperties))
                    {
                        SyncProperties(GetDbConnection(), tran, false, groupId, group);
                    }

                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SaveAvatar))
                    {
                        SaveUserImage(false, groupId, group);
                    }

                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.UpdateGroupMembership))
                    {
                        List<CachedPrincipal> cachedPrincipals = ListGroups(GetDbConnection(), tran);
                        // Collects only direct members of the AD group that are groups and are
                        // already stored for this tenant. Member users and unknown groups are
                        // ignored.
                        List<int> highMemberGroupIds = GetHighMemberGroupForGroup(cachedPrincipals, group);
                        // deleteExisting is false because a new group has no GROUPGROUPREF rows
                        // yet.
                        UpdateMemberLevel(false, groupId, highMemberGroupIds, GetDbConnection(), tran, updateHighGroupMemberShip);
                    }
                    tran.Commit();
                    return groupId;
                }
            }
        }

        /// <summary>
        /// Inserts a group described by GroupDetails instead of one read from AD, inside the
        /// caller's transaction; it neither begins nor commits one and writes no memberships.
        /// OWN_GROUP is true when the source is Local, and OWNER is true when an owner user id
        /// other than 0 is given. Returns the generated id, or -1 as the ConvertValue fallback.
        /// </summary>
        public int ImportGroup(GroupDetails group, IDbTransaction transaction)
        {
            using (NorneniaStopWatch pw = new NorneniaStopWatch(stopwatchLog, "ImportADGroup", group.Name))
            {
                DataAccess.NORNENIA_GROUPREF tab = DataAccess.TabNorneniaGroupref;
                NorneniaDBConnection dbConn = GetDbConnection();
                // This shares cmdInsertGroupRef with ImportADGroup, so both build the same
                // parameters. DOWNLEVEL_LOGON_NAME is written as null here.
                if (cmdInsertGroupRef == null)
                {
                    NorneniaDBCommandBuilder.Insert cmd = dbConn.CreateInsert(transaction, tab.TableName);
                    cmd.AddValue(tab.FQDN, group.Name);
                    cmd.AddValue(tab.GROUP_NAME, group.GroupName);
                    cmd.AddValue(tab.DISPLAYNAME, group.DisplayName);
                    cmd.AddValue(tab.GROUP_DESCRIPTION, group.Description);
                    cmd.AddValue(tab.EMAILADDRESS, group.Email);
                    cmd.AddValue(tab.LDAPPATH, group.LdapPath);
                    // A null Guid yields a null GUID column instead of an exception.
                    cmd.AddValue(tab.GUID, group.Guid?.ToString("B"));
                    cmd.AddValue(tab.SID, group.Sid);
                    cmd.AddValue(tab.OWN_GROUP, group.PrincipalSource == PrincipalSource.Local);
                    cmd.AddValue(tab.INTERNAL_ID, HierarchyCommon.SiteInfo.BuildCommonObjectName("Track_Group_" + group.Name, _tenantId));
                    cmd.AddValue(tab.COMPONENT_ID, "Tracking_Default");
                    cmd.AddValue(tab.PREDEFINED, group.Predefined);
                    cmd.AddValue(tab.DELETED, group.Deleted);
                    cmd.AddValue(tab.OWNER, group.OwnerUserId != 0);
                    cmd.AddValue(tab.OWNER_USER_ID, group.OwnerUserId);
                    cmd.AddValue(tab.TENANT_ID, _tenantId);
                    cmd.AddValue(tab.DOWNLEVEL_LOGON_NAME, (string)null);
                    cmd.SetAutoKeyParameter(tab.GROUP_ID.Name, tab.GROUP_ID.DataType, tab.GROUP_ID.Len1);
                    cmdInsertGroupRef = cmd;
                }
                else
                {
                    cmdInsertGroupRef.Transaction = transaction;
                    cmdInsertGroupRef.SetParamValue(tab.FQDN.Name, group.Name);
                    cmdInsertGroupRef.SetParamValue(tab.GROUP_NAME.Name, group.GroupName);
                    cmdInsertGroupRef.SetParamValue(tab.DISPLAYNAME.Name, group.DisplayName);
                    cmdInsertGroupRef.SetParamValue(tab.GROUP_DESCRIPTION.Name, group.Description);
                    cmdInsertGroupRef.SetParamValue(tab.EMAILADDRESS.Name, group.Email);
                    cmdInsertGroupRef.SetParamValue(tab.LDAPPATH.Name, group.LdapPath);
                    cmdInsertGroupRef.SetParamValue(tab.GUID.Name, group.Guid?.ToString("B"));
                    ColumnParamExtensions.SetParameter(cmdInsertGroupRef, tab.SID, group.Sid);
                    cmdInsertGroupRef.SetParamValue(tab.OWN_GROUP.Name, group.PrincipalSource == PrincipalSource.Local);
                    cmdInsertGroupRef.SetParamValue(tab.INTERNAL_ID.Name, HierarchyCommon.SiteInfo.BuildCommonObjectName("Track_Group_" + group.Name, _tenantId));
                    cmdInsertGroupRef.SetParamValue(tab.COMPONENT_ID.Name, "Tracking_Default");
                    cmdInsertGroupRef.SetParamValue(tab.PREDEFINED.Name, group.Predefined);
                    cmdInsertGroupRef.SetParamValue(tab.DELETED.Name, group.Deleted);
                    cmdInsertGroupRef.SetParamValue(tab.OWNER.Name, group.OwnerUserId != 0);
                    cmdInsertGroupRef.SetParamValue(tab.OWNER_USER_ID.Name, group.OwnerUserId);
                    ColumnParamExtensions.SetParameter(cmdInsertGroupRef, tab.TENANT_ID, _tenantId);
                    ColumnParamExtensions.SetParameter(cmdInsertGroupRef, tab.DOWNLEVEL_LOGON_NAME, (string)null);
                }
                cmdInsertGroupRef.Execute();
                int groupId = ConvertValue<int>(cmdInsertGroupRef.AutoKeyValue, -1);

                // PIM-Fk-Synchronisation und/oder Gruppenzurodnung könnnen nur nach komplettem Import eines Benutzers oder Gruppen ausgeführt werden
                InvalidateCachedGroups();
                // The group cache was cleared just above, so a later ListGroups in the same
                // transaction includes this row.
                return groupId;
            }
        }

        /// <summary>
        /// Update all user groups ref table for all parent group for given group.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="transaction"></param>
        /// <param name="deleteHighLevelMembership"></param>
        public void SyncSubGroupsGroupHighMemberLevel(int groupId, IDbTransaction transaction = null, bool deleteHighLevelMembership = false)
        { 
            // Writes only the given group's self row in USERGROUPREF through the insert-select,
            // which skips an identical existing row. With deleteHighLevelMembership, the group's
            // MEMBERLEVEL 1 rows in GROUPGROUPREF are deleted first. The command is rebound to the
            // given transaction, which defaults to null.
            if(deleteHighLevelMembership)
            {
                DeleteGroupHighMembershipRef(groupId, transaction);
            }
            if (cmdInsertGroupRefHighMemberLevel == null)
            {
                cmdInsertGroupRefHighMemberLevel = PrepareUpdateUsAdGroupsGroupHighMemberLevel(transaction);

            }
            else
            {
                cmdInsertGroupRefHighMemberLevel.Transaction = transaction;
            }
            // The single parameter carries the group id into every placeholder of the
            // insert-select.
            cmdInsertGroupRefHighMemberLevel.SetParamValue(0, groupId);
            int i = cmdInsertGroupRefHighMemberLevel.ExecuteNonQuery();
        }

        /// <summary>
        /// Update all user and groups ref table for all sub group for given group.
        /// Make recurion by call  SyncUserGroupsHighMemberLevelRecursive for all sub group.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="transaction"></param>
        /// <param name="deleteHighLevelMembership"></param>
        public void SyncSubGroupsGroupHighMemberLevelRecursive(int groupId, IDbTransaction transaction = null, bool deleteHighLevelMembership = false)
        {

            // Collects the group's MEMBERLEVEL 1 SUBGROUP_ID values plus the group itself, then
            // processes each id: optional deletion of its level-1 rows, the prepared user query,
            // and SyncUserGroupsHighMemberLevelRecursive. Sub-groups found here are not searched
            // for further sub-groups, so the walk goes one level deep. All ids are read before any
            // other command runs, which closes the reader first.
            if (cmdSubGroupsHighMemberLevel == null)
            {
                cmdSubGroupsHighMemberLevel = PrepareUpdateUsAdGroupsGroupHighMemberLevelRecursive(transaction);

            }
            else
            {
                cmdSubGroupsHighMemberLevel.Transaction = transaction;
            }
            cmdSubGroupsHighMemberLevel.SetParamValue(0, groupId);
            List<int> subGrpIds = new List<int>();
            using (IDataReader reader = cmdSubGroupsHighMemberLevel.ExecuteReader())
            {
                while (reader.Read())
                {
                    int subGrpId = ConvertValue<int>(reader, 0, 0);
                    subGrpIds.Add(subGrpId);
                }
            }
            // The group itself is added only when it is not already listed, so its own self row
            // does not make it run twice.
            if(!subGrpIds.Contains(groupId))
            {
                subGrpIds.Add(groupId);
            }
            if (cmdInsertUserGroupRefHighMemberLevelRecursive == null)
            {
                cmdInsertUserGroupRefHighMemberLevelRecursive = PrepareUpdateUserGroupHighMemberLevelRecursive(transaction);

            }
            else
            {
                cmdInsertUserGroupRefHighMemberLevelRecursive.Transaction = transaction;
            }
            foreach (int subGrpId in subGrpIds)
            {
                // With deleteHighLevelMembership, each listed group loses its MEMBERLEVEL 1 rows
                // in GROUPGROUPREF and in USERGROUPREF before the steps below run for it.
                if (deleteHighLevelMembership)
                {
                    DeleteGroupHighMembershipRef(subGrpId, transaction);
                    DeleteHighMembershipSubGroupUserRef(subGrpId, transaction);
                }
                cmdInsertUserGroupRefHighMemberLevelRecursive.SetParamValue(0, subGrpId);
                int i = cmdInsertUserGroupRefHighMemberLevelRecursive.ExecuteNonQuery();
                // Passes false so the rows are not deleted a second time; any requested deletion
                // has already been done above.
                SyncUserGroupsHighMemberLevelRecursive(subGrpId, transaction, false);
            }
        }

        /// <summary>
        /// Update all user table for given user and groups ref table for all sub group for given group.
        /// Make recurion by call Update GroupHighLevelMembershipForUser for all user.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="transaction"></param>
        /// <param name="deleteHighLevelMembership"></param>
        public void SyncUserGroupsHighMemberLevelRecursive(int groupId, IDbTransaction transaction = null, bool deleteHighLevelMembership = false)
        {
            // For every user with a MEMBERLEVEL 1 row in the group, reruns
            // SyncGroupHighLevelMembershipForUser without deletion. User ids are collected first,
            // so the reader is closed before those commands run on the same connection. Ids of 0
            // or less are skipped.
            if (deleteHighLevelMembership)
            {
                DeleteHighMembershipSubGroupUserRef(groupId, transaction);
            }
            if (cmdSyncUserGroupsHighMemberLevel == null)
            {
                cmdSyncUserGroupsHighMemberLevel = PrepareSyncUserGroupsHighMemberLevel(transaction);
            }
            else
            {
                cmdSyncUserGroupsHighMemberLevel.Transaction = transaction;
            }
            cmdSyncUserGroupsHighMemberLevel.SetParamValue(0, groupId);
            List<int> userIds = new List<int>();
            using (IDataReader reader = cmdSyncUserGroupsHighMemberLevel.ExecuteReader())
            {
                while (reader.Read())
                {
                    userIds.Add(ConvertValue<int>(reader, 0, 0));
                }
            }
            foreach (int userId in userIds)
            {
                if (userId > 0)
                {
                    SyncGroupHighLevelMembershipForUser(userId, transaction, false);
                }
            }
        }

        /// <summary>
        /// Asks AD for the GUIDs of deleted users and marks each matching stored user deleted, in
        /// any tenant and without a transaction. A null or empty list does nothing. Unknown GUIDs
        /// and entries already flagged deleted are skipped, and membership rows are left untouched
        /// on this path.
        /// </summary>
        public void UpdateDeletedUsers()
        {
            using (NorneniaStopWatch pw = new NorneniaStopWatch(stopwatchLog, "UpdateDeletedUsers"))
            {
                List<Guid> deletedUsers = ActiveDirectoryAccess.FindDeletedUsersGuid();
                if (deletedUsers != null && deletedUsers.Count > 0)
                {
                    foreach (Guid guid in deletedUsers)
                    {
                        // The lookup ignores the tenant, so users of every tenant are marked.
                        CachedPrincipal cachedPrincipal = FindUserInDBIgnoreTenant(null, guid);
                        if (cachedPrincipal != null)
                        {
                            SetUserToDeleted(cachedPrincipal, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes an existing user in one transaction. The row update runs only with
        /// SynchronizeObject, while properties, picture and memberships follow their own flags.
        /// _curDB is used directly because GetDbConnection has just been called to begin the
        /// transaction, so the field is set.
        /// </summary>
        internal void UpdateUserPrincipal(CachedPrincipal cachedPrincipal, UserPrincipal up, AdSynchronizeSetting syncSettings, bool removeFromGroups = false)
        {
            using (NorneniaStopWatch pw = new NorneniaStopWatch(stopwatchLog, "UpdateUserPrincipal", syncSettings, up.SamAccountName))
            {
                DataAccess.NORNENIA_USERREFERENCE tab = DataAccess.TabNorneniaUserreference;
                string downlevelLogonName;
                // The stored down-level name is kept while the stored name equals the AD
                // SamAccountName; otherwise it is fetched again. For example, stored "abc" with
                // SamAccountName "abc" keeps the stored value, while "abc2" triggers a new lookup.
                // The result is lower-cased either way.
                if (cachedPrincipal.Name == up.SamAccountName)
                {
                    downlevelLogonName = cachedPrincipal.DownlevelLogonName;
                }
                else
                {
                    downlevelLogonName = AdAccess.GetDownLevelLoginName(up);
                }
                downlevelLogonName = downlevelLogonName?.ToLower();
                using (IDbTransaction tran = GetDbConnection().BeginTransaction())
                {
                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SynchronizeObject))
                    {
                        // The WHERE value USER_ID is a parameter too. On reuse it is replaced
                        // together with every SET value, so the cached update targets the current
                        // user.
                        if (cmdUpdateUserRef == null)
                        {
                            cmdUpdateUserRef = _curDB.CreateUpdate(tran, tab.TableName);
                            cmdUpdateUserRef.AddCondition(tab.USER_ID, "=", cachedPrincipal.NorneniaId);
                            cmdUpdateUserRef.AddSet(tab.USER_NAME, AdAccess.GetUpn(up));
                            cmdUpdateUserRef.AddSet(tab.FULL_NAME, up.Name);
                            cmdUpdateUserRef.AddSet(tab.DESCRIPTION, up.Description);
                            cmdUpdateUserRef.AddSet(tab.USER_EMAIL, up.EmailAddress);
                            cmdUpdateUserRef.AddSet(tab.LDAPPATH, "LDAP://" + up.DistinguishedName);
                            cmdUpdateUserRef.AddSet(tab.GUID, ((Guid)up.Guid).ToString("B"));
                            cmdUpdateUserRef.AddSet(tab.SID, up.Sid.Value);
                            cmdUpdateUserRef.AddSet(tab.DOWNLEVEL_LOGON_NAME, downlevelLogonName);
                            cmdUpdateUserRef.AddSet(tab.LAST_ADUPDATE, DateTime.Now);
                            // DELETED is added as a raw SET string whose parameter is created on
                            // this command's underlying DbCommand. The reuse branch sets that
                            // parameter through the column info, like the other columns.
                            cmdUpdateUserRef.AddSetString($"{tab.DELETED.Name} = {cmdUpdateUserRef.GetDbCommand().AddParameterIn(tab.DELETED, GetUserDeletedStatus(up, syncSettings))}");
                            cmdUpdateUserRef.AddSet(tab.FIRST_NAME, up.GivenName);
                            cmdUpdateUserRef.AddSet(tab.LAST_NAME, up.Surname);
                        }
                        else
                        {
                            cmdUpdateUserRef.Transaction = tran;
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.USER_ID, cachedPrincipal.NorneniaId);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.USER_NAME, AdAccess.GetUpn(up));
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.FULL_NAME, up.Name);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.DESCRIPTION, up.Description);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.USER_EMAIL, up.EmailAddress);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.LDAPPATH, "LDAP://" + up.DistinguishedName);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.GUID, ((Guid)up.Guid).ToString("B"));
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.SID, up.Sid.Value);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.LAST_ADUPDATE, DateTime.Now);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.DELETED, GetUserDeletedStatus(up, syncSettings));
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.FIRST_NAME, up.GivenName);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.LAST_NAME, up.Surname);
                            ColumnParamExtensions.SetParameter(cmdUpdateUserRef, tab.DOWNLEVEL_LOGON_NAME, downlevelLogonName);
                        }
                        cmdUpdateUserRef.Execute();
                    }

                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SyncToProperties))
                    {
                        SyncProperties(_curDB, tran, true, cachedPrincipal.NorneniaId, up);
                    }

                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SaveAvatar))
                    {
                        SaveUserImage(true, cachedPrincipal.NorneniaId, up);
                    }

                    // Update auch der Gruppenzugehoerigkeit
                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.UpdateGroupMembership))
                    {
                        // AD groups are matched against the tenant's cached list. Stored
                        // memberships in groups outside that list are merged in below.
                        List<CachedPrincipal> cachedPrincipals = ListGroups(_curDB, tran);
                        
                        List<int> memberOfGroup = GetGroupsForUser(cachedPrincipals, up);

                        // Stored groups of the user that are not synchronised from the directory
                        // are appended to those found in the directory before the old rows are
                        // deleted, so such memberships are kept and no stored id is added twice.
                        using (NorneniaDBCommand cmdGroups = PrepareSelectGroupsOfUser(_curDB, tran))
                        {
                            cmdGroups.SetParamValue(0, cachedPrincipal.NorneniaId);
                            using (IDataReader reader = cmdGroups.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    int storedGroupId = ConvertValue<int>(reader, 0, 0);
                                    if (!memberOfGroup.Contains(storedGroupId) && !cachedPrincipals.Any(c => c.NorneniaId == storedGroupId))
                                    {
                                        memberOfGroup.Add(storedGroupId);
                                    }
                                }
                            }
                        }
                        
                        // deleteExisting is true: all USERGROUPREF rows keyed by this user id are
                        // deleted and the merged list is inserted again. Memberships present
                        // neither in AD nor among the kept extras disappear.
                        SyncGroupRef(true, cachedPrincipal.NorneniaId, memberOfGroup, tran, removeFromGroups);
                    }

                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Refreshes an existing group in one transaction. Only with SynchronizeObject is the row
        /// rewritten and the group cache cleared. With UpdateGroupMembership, the group's
        /// GROUPGROUPREF rows are deleted and rebuilt. When updateHighLevelMembership is false, the
        /// self row in USERGROUPREF is left to the caller.
        /// </summary>
        internal void UpdateGroupPrincipal(int cachedPrincipalNorneniaId, GroupPrincipal up, AdSynchronizeSetting syncSettings, bool updateHighLevelMembership = true)
        {
            using (NorneniaStopWatch pw = new NorneniaStopWatch(stopwatchLog, "UpdateADGroup", syncSettings, up.SamAccountName))
            {
                DataAccess.NORNENIA_GROUPREF tab = DataAccess.TabNorneniaGroupref;
                using (IDbTransaction tran = GetDbConnection().BeginTransaction())
                {
                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SynchronizeObject))
                    {
                        if (cmdUpdateGroupRef == null)
                        {
                            cmdUpdateGroupRef = _curDB.CreateUpdate(tran, tab.TableName);
                            cmdUpdateGroupRef.AddCondition(tab.GROUP_ID, "=", cachedPrincipalNorneniaId);
                            cmdUpdateGroupRef.AddSet(tab.FQDN, AdAccess.GetUpn(up));
                            cmdUpdateGroupRef.AddSet(tab.GROUP_NAME, up.SamAccountName);
                            cmdUpdateGroupRef.AddSet(tab.DISPLAYNAME, ADHelper.DisplayNameOrName(up));
                            cmdUpdateGroupRef.AddSet(tab.GROUP_DESCRIPTION, up.Description);
                            // Uses null as the default for a missing mail attribute.
                            cmdUpdateGroupRef.AddSet(tab.EMAILADDRESS, _adAccess.GetAttribute<string>(up, "mail", null));
                            cmdUpdateGroupRef.AddSet(tab.LDAPPATH, "LDAP://" + up.DistinguishedName);
                            cmdUpdateGroupRef.AddSet(tab.GUID, ((Guid)up.Guid).ToString("B"));
                            cmdUpdateGroupRef.AddSet(tab.OWN_GROUP, 0);
                            cmdUpdateGroupRef.AddSet(tab.INTERNAL_ID, HierarchyCommon.SiteInfo.BuildCommonObjectName("Track_Group_" + AdAccess.GetUpn(up), _tenantId));
                            cmdUpdateGroupRef.AddSet(tab.COMPONENT_ID, "Tracking_Default");
                            cmdUpdateGroupRef.AddSet(tab.PREDEFINED, 0);
                            cmdUpdateGroupRef.AddSet(tab.DELETED, 0);
                            cmdUpdateGroupRef.AddSet(tab.OWNER, 0);
                            cmdUpdateGroupRef.AddSet(tab.OWNER_USER_ID, 0);
                            cmdUpdateGroupRef.AddSet(tab.DOWNLEVEL_LOGON_NAME, AdAccess.GetDownLevelLoginName(up)?.ToLower());
                        }
                        else
                        {
                            cmdUpdateGroupRef.Transaction = tran;
                            // The WHERE GROUP_ID parameter is reset on reuse together with the SET
                            // values, so the cached update targets this group.
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.GROUP_ID, cachedPrincipalNorneniaId);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.FQDN, AdAccess.GetUpn(up));
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.GROUP_NAME, up.SamAccountName);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.DISPLAYNAME, ADHelper.DisplayNameOrName(up));
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.GROUP_DESCRIPTION, up.Description);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.EMAILADDRESS, _adAccess.GetAttribute<string>(up, "mail", null));
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.LDAPPATH, "LDAP://" + up.DistinguishedName);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.GUID, ((Guid)up.Guid).ToString("B"));
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.OWN_GROUP, 0);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.INTERNAL_ID, HierarchyCommon.SiteInfo.BuildCommonObjectName("Track_Group_" + AdAccess.GetUpn(up), _tenantId));
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.COMPONENT_ID, "Tracking_Default");
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.PREDEFINED, 0);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.DELETED, 0);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.OWNER, 0);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.OWNER_USER_ID, 0);
                            ColumnParamExtensions.SetParameter(cmdUpdateGroupRef, tab.DOWNLEVEL_LOGON_NAME, AdAccess.GetDownLevelLoginName(up)?.ToLower());
                        }
                        cmdUpdateGroupRef.Execute();

                        // PIM-Fk-Synchronisation und/oder Gruppenzurodnung könnnen nur nach komplettem Import eines Benutzers oder Gruppen ausgeführt werden
                        InvalidateCachedGroups();
                    }

                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SyncToProperties))
                    {
                        SyncProperties(_curDB, tran, false, cachedPrincipalNorneniaId, up);
                    }

                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.SaveAvatar))
                    {
                        SaveUserImage(false, cachedPrincipalNorneniaId, up);
                    }

                    if (AdSyncSettingExtensions.HasSettingFlag(syncSettings, AdSynchronizeSetting.UpdateGroupMembership))
                    {
                        List<CachedPrincipal> cachedPrincipals = ListGroups(_curDB, tran);
                        // Starts from the stored direct member groups found in AD, then appends
                        // every SUBGROUP_ID already held for this group in USERGROUPREF, with no
                        // check for ids already in the list.
                        List<int> groupIdsThatRequiredHighMembership = GetHighMemberGroupForGroup(cachedPrincipals, up);
                        using (NorneniaDBCommand cmdSubGroups = PrepareSelectSubGroupsOfGroup(_curDB, tran))
                        {
                            cmdSubGroups.SetParamValue(0, cachedPrincipalNorneniaId);
                            using (IDataReader reader = cmdSubGroups.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    groupIdsThatRequiredHighMembership.Add(ConvertValue<int>(reader, 0, 0));
                                }
                            }
                        }
                        // Deletes all GROUPGROUPREF rows of this group and inserts one row per
                        // entry of the combined list, written exactly as it is without removing
                        // repeated ids.
                        UpdateMemberLevel(true, cachedPrincipalNorneniaId, groupIdsThatRequiredHighMembership, _curDB, tran, updateHighLevelMembership);
                    }
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Writes the principal's thumbnailPhoto as a PNG under the user or group template;
        /// principals without the attribute are skipped. An existing file is deleted before the new
        /// one is saved. Any error, such as a missing folder or image data that cannot be read, is
        /// logged and swallowed, so a picture never aborts the import or update around it.
        /// </summary>
        private void SaveUserImage(bool userOrGroup, int norneniaObjectId, Principal up)
        {
            string imageName = "";
            try
            {
                DirectoryEntry de = (DirectoryEntry)up.GetUnderlyingObject();
                if (de.Properties.Contains("thumbnailphoto"))
                {
                    // userOrGroup true selects the user template. Group id 7 under root R gives
                    // R\images\groups\7.png.
                    imageName = string.Format(userOrGroup ? ImageNameUser : ImageNameGroup, groupPath, norneniaObjectId);
                    byte[] img = de.Properties["thumbnailphoto"].Value as byte[];
                    MemoryStream ms = new MemoryStream(img);
                    Image dbImg = Image.FromStream(ms);
                    if (File.Exists(imageName))
                    {
                        File.Delete(imageName);
                    }
                    dbImg.Save(imageName, ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Could not save image of {0} (id {1}) to {2}", up != null ? ADHelper.DisplayNameOrName(up) : null, norneniaObjectId, imageName), ex);
            }
        }

        /// <summary>
        /// gibt alle Id des Users aus der NORNENIA Datenbank an deren Gruppenzugehörigkeit er angehört.
        /// Auch untergruppenzugehörigkeiten.
        /// </summary>
        /// <param name="cachedPrincipals">Alle User, Gruppen im System</param>
        /// <param name="up">AD-User-Object to find Guids</param>
        /// <returns></returns>
        private List<int> GetGroupsForUser(List<CachedPrincipal> cachedPrincipals, UserPrincipal up)
        {
            List<int> foundInDbGrps = new List<int>();
            // DoForAllDomain runs the lambda once per domain context. Ids found in each context
            // are appended without removing repeats.
            _adAccess.DoForAllDomain(adc =>
            {
                List<int> groups = getGroupsForUserGetPrincipalContext(adc, cachedPrincipals, up);
                if (groups != null)
                {
                    foundInDbGrps.AddRange(groups);
                }
            });
            
            return foundInDbGrps;
        }

        /// <summary>
        /// Returns null rather than an empty list when the user is in no stored group, and
        /// GetGroupsForUser checks for that. The groups that Principal.GetGroups returns for the
        /// given context are matched to cached entries by GUID; groups without a GUID never match.
        /// </summary>
        private List<int> getGroupsForUserGetPrincipalContext(PrincipalContext adc, List<CachedPrincipal> cachedPrincipals, UserPrincipal up)
        {
            List<int> returnList = null;
            List<string> grDebug = new List<string>();
            try
            {
                PrincipalSearchResult<Principal> userGroups = up.GetGroups(adc);
                try
                {
                    foreach (Principal p in userGroups)
                    {
                        // Names are collected only for the log messages in the catch below;
                        // "<null>" stands for a group without a SamAccountName.
                        string grp = p.SamAccountName ?? "<null>";
                        grDebug.Add(grp);
                        CachedPrincipal foundInDb = cachedPrincipals.FirstOrDefault(bb => p.Guid.HasValue && bb.Guid == p.Guid.Value);
                        if (foundInDb != null)
                        {
                            if (returnList == null)
                            {
                                returnList = new List<int>();
                            }
                            returnList.Add(foundInDb.NorneniaId);
                        }
                    }
                }
                catch (PrincipalOperationException pex)
                {
                    // A PrincipalOperationException during enumeration logs the groups seen so far
                    // and the ids matched so far, then is rethrown. The outer catch logs it again
                    // at debug level before it leaves this method.
                    string groups = String.Join(", ", grDebug);
                    string foundGroups = String.Join<int>(", ", returnList ?? (new List<int>()));
                    log.Debug("GetGroupsForUserClass User:" + up.SamAccountName + ", Gruppen: " + groups + "\r\n");
                    log.Debug("GetGroupsForUserClass Gruppen-IDs User:" + up.SamAccountName + ", Gruppen: " + foundGroups + "\r\n");
                    log.Error("GetGroupsForUserClass User:" + up.SamAccountName + " failed. Error: " + pex.ToString());
                    throw;
                }
            }
            catch (Exception e)
            {
                log.Debug(e.ToString());
                throw;
            }
            return returnList;
        }

        /// <summary>
        /// gibt alle Id der Gruppe aus der NORNENIA Datenbank an in deren Gruppenzugehörigkeit er angehört.
        /// Auch untergruppenzugehörigkeiten.
        /// </summary>
        /// <param name="cachedPrincipals">Alle User, Gruppen im System</param>
        /// <param name="group">Gruppe zum Importieren</param>
        /// <returns></returns>
        private List<int> GetHighMemberGroupForGroup(List<CachedPrincipal> cachedPrincipals, GroupPrincipal group)
        {
            // Matches the group's AD members against the stored groups of this tenant and returns
            // the matching database ids.
            List<int> groupIdsThatRequiredHighMembership = new List<int>();

            // Groups (high mebership level)
            foreach (Principal p in group.GetMembers())
            {
                // GroupPrincipal.GetMembers without arguments yields direct members only. Member
                // users are skipped, and a group is kept only when a cached entry has the same
                // GUID.
                GroupPrincipal gp = p as GroupPrincipal;
                if (gp != null)
                {
                    CachedPrincipal foundInDb = cachedPrincipals.FirstOrDefault(xz => gp.Guid.HasValue && xz.Guid == gp.Guid.Value);
                    if (foundInDb != null)
                    {
                        groupIdsThatRequiredHighMembership.Add(foundInDb.NorneniaId);
                    }
                }
            }
            return groupIdsThatRequiredHighMembership;
        }

        /// <summary>
        /// Copies AD attributes into extra columns of USERREFERENCE or GROUPREFERENCE through one
        /// UPDATE keyed on the object id. Only mappings whose path matches the principal's DN add a
        /// SET, and the UPDATE runs only when at least one column was found. With no mappings, the
        /// method returns before touching the directory entry.
        /// </summary>
        private void SyncProperties(NorneniaDBConnection dbConn, IDbTransaction tran, bool userNotGroup, int objId, Principal up)
        {
            NorneniaDBTableInfo tab;
            ColumnInfo idColumn;
            PrincipalType propType;
            if (userNotGroup)
            {
                tab = DataAccess.TabNorneniaUserreference;
                idColumn = DataAccess.TabNorneniaUserreference.USER_ID;
                propType = PrincipalType.User;
            }
            else
            {
                tab = DataAccess.TabNorneniaGroupref;
                idColumn = DataAccess.TabNorneniaGroupref.GROUP_ID;
                propType = PrincipalType.Group;
            }
            string upDN = up.DistinguishedName;
            List<CustomPrincipalColumns> cols = AdPropertyMapping.GetAdPropertyColumns(propType, DB_NAME, _connectDB);
            if (cols.Count == 0)
            {
                return;
            }
            bool foundColumn = false;
            bool additionalColumnsReaded = false;
            DirectoryEntry de = (DirectoryEntry)up.GetUnderlyingObject();
            using (NorneniaDBCommandBuilder.Update cmd = dbConn.CreateUpdate(tran, tab.TableName))
            {
                cmd.AddCondition(idColumn, "=", objId);

                foreach (CustomPrincipalColumns cpc in cols)
                {
                    string mappedPath = cpc.LdapPath;
                    if (mappedPath.StartsWith("LDAP://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        mappedPath = mappedPath.Remove(0, "LDAP://".Length);
                    }
                    if (upDN.EndsWith(mappedPath))
                    {
                        // Columns are matched by name without regard to case. When a name is
                        // missing from the known extra columns, the table definition is read again
                        // at most once per call, so columns added after startup are found. A name
                        // that is still unknown after that is skipped.
                        ColumnInfo column = tab.additionalColumns.Find(ti => string.Compare(ti.Name, cpc.Name, true) == 0);
                        if (column == null && !additionalColumnsReaded)
                        {
                            tab.ReadTableDefinition(dbConn, tran);
                            column = tab.additionalColumns.Find(ti => string.Compare(ti.Name, cpc.Name, true) == 0);
                            additionalColumnsReaded = true;
                        }
                        if (column != null)
                        {
                            foundColumn = true;
                            // An attribute that the entry lacks sets the column to DBNull, which
                            // clears any earlier value.
                            object propValue = de.Properties.Contains(cpc.AdPropName)
                                ? de.Properties[cpc.AdPropName].Value
                                : DBNull.Value;
                            cmd.AddSet(column, propValue);
                        }
                    }
                }
                if (foundColumn)
                {
                    // Runs only when at least one SET was added; the affected-row count is not
                    // checked.
                    int updateResult = cmd.Execute();
                }
            }
        }

        /// <summary>
        /// Deletes every USERGROUPREF row whose USER_ID equals groupRefId, at any member level. On
        /// reuse only that parameter is replaced.
        /// </summary>
        private void DeleteGroupRefs(int groupRefId, IDbTransaction tran)
        {
            if (cmdDeleteGroupRef == null)
            {
                cmdDeleteGroupRef = GetDbConnection().CreateDelete(tran, DB_NAME + "[NORNENIA_USERGROUPREF]");
                cmdDeleteGroupRef.AddConditionEqual("USER_ID", DbType.Int32, groupRefId);
            }
            else
            {
                cmdDeleteGroupRef.Transaction = tran;
                cmdDeleteGroupRef.SetParamValue("USER_ID", groupRefId);

            }
            int dr = cmdDeleteGroupRef.Execute();
        }

        /// <summary>
        /// Same delete restricted to MEMBERLEVEL 1. The level condition is fixed at creation, and
        /// only USER_ID changes on reuse.
        /// </summary>
        private void DeleteHighMembershipUserRef(int groupRefId, IDbTransaction tran)
        {
            if (cmdDeleteHighLevelUserRef == null)
            {
                cmdDeleteHighLevelUserRef = GetDbConnection().CreateDelete(tran, DB_NAME + "[NORNENIA_USERGROUPREF]");
                cmdDeleteHighLevelUserRef.AddConditionEqual("USER_ID", DbType.Int32, groupRefId);
                cmdDeleteHighLevelUserRef.AddCondition(TabNorneniaUserGroupref.MEMBERLEVEL, "=", 1);
            }
            else
            {
                cmdDeleteHighLevelUserRef.Transaction = tran;
                cmdDeleteHighLevelUserRef.SetParamValue("USER_ID", groupRefId);

            }
            int dr = cmdDeleteHighLevelUserRef.Execute();
        }

        /// <summary>
        /// Deletes the USERGROUPREF rows of MEMBERLEVEL 1 whose GROUP_ID is the given group. That
        /// covers the users inserted for it at that level and its self row.
        /// </summary>
        private void DeleteHighMembershipSubGroupUserRef(int groupId, IDbTransaction tran)
        {
            if (cmdDeleteHighLevelSubGroupUserRef == null)
            {
                cmdDeleteHighLevelSubGroupUserRef = GetDbConnection().CreateDelete(tran, DB_NAME + "[NORNENIA_USERGROUPREF]");
                cmdDeleteHighLevelSubGroupUserRef.AddConditionEqual("GROUP_ID", DbType.Int32, groupId);
                cmdDeleteHighLevelSubGroupUserRef.AddCondition(TabNorneniaUserGroupref.MEMBERLEVEL, "=", 1);
            }
            else
            {
                cmdDeleteHighLevelSubGroupUserRef.Transaction = tran;
                cmdDeleteHighLevelSubGroupUserRef.SetParamValue("GROUP_ID", groupId);

            }
            cmdDeleteHighLevelSubGroupUserRef.Execute();
        }

        /// <summary>
        /// Deletes all GROUPGROUPREF rows of the group, whatever their level. UpdateMemberLevel
        /// calls it before reinserting.
        /// </summary>
        private void DeleteSubGroupsReferences(int groupId, IDbTransaction tran)
        {
            if (cmdDeleteSubGroupRef == null)
            {
                cmdDeleteSubGroupRef = GetDbConnection().CreateDelete(tran, DB_NAME + "[NORNENIA_GROUPGROUPREF]");
                cmdDeleteSubGroupRef.AddConditionEqual("GROUP_ID", DbType.Int32, groupId);
            }
            else
            {
                cmdDeleteSubGroupRef.Transaction = tran;
                cmdDeleteSubGroupRef.SetParamValue("GROUP_ID", groupId);

            }
            int dr = cmdDeleteSubGroupRef.Execute();
        }

        /// <summary>
        /// Level-1 variant for GROUPGROUPREF, used when high-level membership is rebuilt with
        /// deletion.
        /// </summary>
        private void DeleteGroupHighMembershipRef(int groupId, IDbTransaction tran)
        {
            if (cmdDeleteGroupRefHighMemberLevel == null)
            {
                cmdDeleteGroupRefHighMemberLevel = GetDbConnection().CreateDelete(tran, DB_NAME + "[NORNENIA_GROUPGROUPREF]");
                cmdDeleteGroupRefHighMemberLevel.AddConditionEqual("GROUP_ID", DbType.Int32, groupId);
                // The MEMBERLEVEL column info comes from the USERGROUPREF table but is applied to
                // NORNENIA_GROUPGROUPREF.
                cmdDeleteGroupRefHighMemberLevel.AddCondition(TabNorneniaUserGroupref.MEMBERLEVEL, "=", 1);
            }
            else
            {
                cmdDeleteGroupRefHighMemberLevel.Transaction = tran;
                cmdDeleteGroupRefHighMemberLevel.SetParamValue("GROUP_ID", groupId);

            }
            int dr = cmdDeleteGroupRefHighMemberLevel.Execute();
        }

        /// <summary>
        /// Marks a stored user deleted and frees its names by appending a timestamp. It does
        /// nothing for null or for an entry already flagged deleted. The WHERE clause requires the
        /// GUID and DELETED = 0, so a row that is already deleted stays untouched even when the
        /// cached entry is out of date.
        /// </summary>
        private void SetUserToDeleted(CachedPrincipal cachedPrincipal, IDbTransaction tran)
        {
            if(cachedPrincipal == null || cachedPrincipal.Deleted)
            {
                return;
            }
            if (cmdSetUserToDeleted == null)
            {
                cmdSetUserToDeleted = GetDbConnection().CreateUpdate(tran, DataAccess.TabNorneniaUserreference.TableName);
                cmdSetUserToDeleted.AddSet(DataAccess.TabNorneniaUserreference.USER_NAME, null);
                cmdSetUserToDeleted.AddSet(DataAccess.TabNorneniaUserreference.DOWNLEVEL_LOGON_NAME, null);
                cmdSetUserToDeleted.AddSetString($"DELETED = 1");
                // The GUID condition starts as null and is filled with the real GUID before each
                // execution.
                cmdSetUserToDeleted.AddCondition(DataAccess.TabNorneniaUserreference.GUID, "=", null);
                cmdSetUserToDeleted.AddCondition(DataAccess.TabNorneniaUserreference.DELETED, "=", 0);
            }
            else
            {
                cmdSetUserToDeleted.Transaction = tran;
            }
            // The suffix " DELETED: " plus the time as yyyy-MM-dd_HH:mm:ss and a millisecond part
            // keeps repeated deletions of one name apart. USER_NAME is cut to at most 318
            // characters and DOWNLEVEL_LOGON_NAME to 253: a 400-character result keeps its first
            // 318, while a 30-character one stays whole. A null down-level name becomes just the
            // suffix.
            DateTime now = DateTime.Now;
            String nowStr = now.ToString("yyyy-MM-dd_HH:mm:ss");
            string endStr = nowStr + now.Millisecond.ToString(".fff");
            string sUserName = cachedPrincipal.Name + " DELETED: " + endStr;
            string sDownlevelLogonName = (cachedPrincipal.DownlevelLogonName != null ? cachedPrincipal.DownlevelLogonName : "") + " DELETED: " + endStr;
            
            ColumnParamExtensions.SetParameter(cmdSetUserToDeleted, DataAccess.TabNorneniaUserreference.USER_NAME, sUserName.Substring(0, Math.Min(sUserName.Length, 319 - 1)));
            ColumnParamExtensions.SetParameter(cmdSetUserToDeleted, DataAccess.TabNorneniaUserreference.DOWNLEVEL_LOGON_NAME, sDownlevelLogonName.Substring(0, Math.Min(sDownlevelLogonName.Length, 254 - 1)));
            ColumnParamExtensions.SetParameter(cmdSetUserToDeleted, DataAccess.TabNorneniaUserreference.GUID, cachedPrincipal.Guid.ToString("B"));
            
            cmdSetUserToDeleted.Execute();
        }

        /// <summary>
        /// Inserts one USERGROUPREF row at MEMBERLEVEL 1 for the user id and each group id, after
        /// deleting all existing rows when deleteExisting is set. The auto-import groups are added
        /// to the list when missing, or removed from it when removeFromGroups is set, and the
        /// caller's list is changed in place. The method ends with
        /// SyncGroupHighLevelMembershipForUser for the user.
        /// </summary>
        private void SyncGroupRef(bool deleteExisting, int id1, List<int> groupIdsThatRequiredHighMembership, IDbTransaction tran, bool removeFromGroups = false)
        {
            if (deleteExisting)
            {
                DeleteGroupRefs(id1, tran);
            }

            if (cmdInsertUserGroupRef == null)
            {
                NorneniaDBCommandBuilder.Insert cmd = GetDbConnection().CreateInsert(tran, DB_NAME + "[NORNENIA_USERGROUPREF]");
                cmd.AddValue("USER_ID", DbType.Int32, id1);
                // GROUP_ID starts as a placeholder 0 and is set per row in the loop below.
                // Resetting USER_ID and MEMBERLEVEL on reuse makes the cached insert carry this
                // call's values.
                cmd.AddValue("GROUP_ID", DbType.Int32, 0);
                cmd.AddValue("MEMBERLEVEL", DbType.Int32, 1);
                cmdInsertUserGroupRef = cmd;
            }
            else
            {
                cmdInsertUserGroupRef.Transaction = tran;
                cmdInsertUserGroupRef.SetParamValue("USER_ID", id1);
                cmdInsertUserGroupRef.SetParamValue("GROUP_ID", 0);
                cmdInsertUserGroupRef.SetParamValue("MEMBERLEVEL", 1);
            }
            List<CachedPrincipal> cachedPrincipals = GetUsersInAutoImportGroup(tran);
            if (cachedPrincipals != null)
            {
                if (removeFromGroups)
                {
                    foreach (CachedPrincipal cachedPrincipal in cachedPrincipals)
                    {
                        // Removal takes out every occurrence of each auto-import id. Adding checks
                        // first, so this step never adds an id that is already present.
                        groupIdsThatRequiredHighMembership.RemoveAll(grNornenia => grNornenia == cachedPrincipal.NorneniaId);
                    }
                }
                else
                {
                    foreach (CachedPrincipal cachedPrincipal in cachedPrincipals)
                    {
                        if(!groupIdsThatRequiredHighMembership.Contains(cachedPrincipal.NorneniaId))
                        {
                            groupIdsThatRequiredHighMembership.Add(cachedPrincipal.NorneniaId);
                        }
                    }
                }
            }

            foreach (int groupId in groupIdsThatRequiredHighMembership)
            {
                // Negative ids, such as the -1 fallback of a failed id conversion, are not
                // inserted.
                if (groupId >= 0)
                {
                    cmdInsertUserGroupRef.SetParamValue("GROUP_ID", groupId);
                    int i = cmdInsertUserGroupRef.Execute();
                }
            }
            SyncGroupHighLevelMembershipForUser(id1, tran, false);
        }

        /// <summary>
        /// Runs the prepared per-user statement with the user id as its only parameter. When
        /// deleteHighLevelMembership is set, the user's MEMBERLEVEL 1 rows are deleted first.
        /// SyncGroupRef passes false because it has just rebuilt those rows itself.
        /// </summary>
        public void SyncGroupHighLevelMembershipForUser(int userId, IDbTransaction tran, bool deleteHighLevelMembership = false)
        {
            if(deleteHighLevelMembership)
            {
                DeleteHighMembershipUserRef(userId, tran);
            }
            if (cmdGroupHighLevelMembershipForUser == null)
            {
                cmdGroupHighLevelMembershipForUser = PrepareUpdateGroupHighLevelMembershipForUser(tran);
            }
            else
            {
                cmdGroupHighLevelMembershipForUser.Transaction = tran;
            }
            cmdGroupHighLevelMembershipForUser.SetParamValue(0, userId);
            int i = cmdGroupHighLevelMembershipForUser.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes GROUPGROUPREF rows with GROUP_ID = id1, SUBGROUP_ID = each listed id and
        /// MEMBERLEVEL 1, after deleting all rows of id1 when deleteExisting is set. With
        /// updateHighMembership it then adds id1's self row in USERGROUPREF.
        /// </summary>
        private void UpdateMemberLevel(bool deleteExisting, int id1, IEnumerable<int> groupIdsThatRequiredHighMembership, NorneniaDBConnection dbConn, IDbTransaction tran, bool updateHighMembership = true)
        {
            if (deleteExisting)
            {
                DeleteSubGroupsReferences(id1, tran);
            }

            if (cmdInsertGroupGroupRef == null)
            {
                NorneniaDBCommandBuilder.Insert cmd = dbConn.CreateInsert(tran, DB_NAME + "[NORNENIA_GROUPGROUPREF]");
                cmd.AddValue("GROUP_ID", DbType.Int32, id1);
                cmd.AddValue("SUBGROUP_ID", DbType.Int32, 0);
                cmd.AddValue("MEMBERLEVEL", DbType.Int32, 1);
                cmdInsertGroupGroupRef = cmd;
            }
            else
            {
                cmdInsertGroupGroupRef.Transaction = tran;
                cmdInsertGroupGroupRef.SetParamValue("GROUP_ID", id1);
                cmdInsertGroupGroupRef.SetParamValue("SUBGROUP_ID", 0);
                cmdInsertGroupGroupRef.SetParamValue("MEMBERLEVEL", 1);
            }

            // Speicherung der gefundenen Zuordnungen
            foreach (int subGroupId in groupIdsThatRequiredHighMembership)
            {
                // The check tests id1, not the sub-group id. When id1 is negative nothing is
                // written; otherwise every listed id is written.
                if (id1 >= 0)
                {
                    cmdInsertGroupGroupRef.SetParamValue("SUBGROUP_ID", subGroupId);
                    int i = cmdInsertGroupGroupRef.Execute();
                }
            }
            if (updateHighMembership)
            {
                SyncSubGroupsGroupHighMemberLevel(id1, tran, false);
            }
        }

        private void InvalidateCachedGroups()
        {
            _cachedGroups = null;
        }

        /// <summary>
        /// Returns the cached list, loading it through the given connection and transaction when
        /// the cache is empty. After a group has been inserted in the current transaction,
        /// InvalidateCachedGroups must run first, or the new group will be missing.
        /// </summary>
        private List<CachedPrincipal> ListGroups(NorneniaDBConnection dbConn, IDbTransaction tran)
        {
            if (_cachedGroups == null)
            {
                _cachedGroups = LoadGroups(dbConn, tran);
            }
            return _cachedGroups;
        }

        /// <summary>
        /// Always reads fresh from the database outside any transaction and leaves the cache
        /// untouched.
        /// </summary>
        public List<CachedPrincipal> ListAllGroups()
        {
            NorneniaDBConnection dbConn = GetDbConnection();
            return LoadGroups(dbConn, null);
        }

        /// <summary>
        /// Reads every group of this tenant. Rows whose GUID text does not parse are left out, so
        /// such groups can never be matched to AD principals; Guid.TryParse accepts the braced "B"
        /// form this class stores. LdapPath is not filled.
        /// </summary>
        private List<CachedPrincipal> LoadGroups(NorneniaDBConnection dbConn, IDbTransaction tran)
        {
            List<CachedPrincipal> result = new List<CachedPrincipal>();
            using (NorneniaDBCommand cmd = dbConn.CreateCommand(tran))
            {
                cmd.CommandText = string.Format("select GROUP_ID, GROUP_NAME, DOWNLEVEL_LOGON_NAME, GUID from {0}GROUPREFERENCE where TENANT_ID = {1}", DB_NAME, cmd.AddParameterIn(DataAccess.TabNorneniaGroupref.TENANT_ID, _tenantId));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CachedPrincipal c = new CachedPrincipal();
                        c.PType = PrincipalType.Group;
                        c.NorneniaId = ConvertValue<int>(reader, 0, -1);
                        c.Name = ConvertValue<string>(reader, 1, "");
                        c.DownlevelLogonName = ConvertValue<string>(reader, 2, "");
                        c.TenantId = _tenantId;
                        string sGuid = ConvertValue<string>(reader, 3, "");
                        if (Guid.TryParse(sGuid, out c.Guid))
                        {
                            result.Add(c);
                        }

                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Releases the AD access, the connection and each cached command, setting each field to
        /// null, so a second call does nothing. The factory is kept, so a later GetDbConnection
        /// would open a fresh connection.
        /// </summary>
        public void Dispose()
        {
            if (_adAccess != null)
            {
                _adAccess.Dispose();
                _adAccess = null;
            }
            if (_curDB != null)
            {
                _curDB.Dispose();
                _curDB = null;
            }
            if (cmdInsertUserRef != null)
            {
                ((IDisposable)cmdInsertUserRef).Dispose();
                cmdInsertUserRef = null;
            }
            if (cmdInsertGroupRef != null)
            {
                ((IDisposable)cmdInsertGroupRef).Dispose();
                cmdInsertGroupRef = null;
            }
            if (cmdUpdateUserRef != null)
            {
                ((IDisposable)cmdUpdateUserRef).Dispose();
                cmdUpdateUserRef = null;
            }
            if (cmdUpdateGroupRef != null)
            {
                ((IDisposable)cmdUpdateGroupRef).Dispose();
                cmdUpdateGroupRef = null;
            }
            if (cmdDeleteGroupRef != null)
            {
                ((IDisposable)cmdDeleteGroupRef).Dispose();
                cmdDeleteGroupRef = null;
            }
            if (cmdDeleteHighLevelUserRef != null)
            {
                ((IDisposable)cmdDeleteHighLevelUserRef).Dispose();
                cmdDeleteHighLevelUserRef = null;
            }
            if (cmdDeleteHighLevelSubGroupUserRef != null)
            {
                ((IDisposable)cmdDeleteHighLevelSubGroupUserRef).Dispose();
                cmdDeleteHighLevelSubGroupUserRef = null;
            }
            if (cmdSetUserToDeleted != null)
            {
                ((IDisposable)cmdSetUserToDeleted).Dispose();
                cmdSetUserToDeleted = null;
            }
            if (cmdInsertUserGroupRef != null)
            {
                ((IDisposable)cmdInsertUserGroupRef).Dispose();
                cmdInsertUserGroupRef = null;
            }
            if (cmdGroupHighLevelMembershipForUser != null)
            {
                ((IDisposable)cmdGroupHighLevelMembershipForUser).Dispose();
                cmdGroupHighLevelMembershipForUser = null;
            }
            if (cmdDeleteSubGroupRef != null)
            {
                ((IDisposable)cmdDeleteSubGroupRef).Dispose();
                cmdDeleteSubGroupRef = null;
            }
            if (cmdDeleteGroupRefHighMemberLevel != null)
            {
                ((IDisposable)cmdDeleteGroupRefHighMemberLevel).Dispose();
                cmdDeleteGroupRefHighMemberLevel = null;
            }
            if (cmdInsertGroupGroupRef != null)
            {
                ((IDisposable)cmdInsertGroupGroupRef).Dispose();
                cmdInsertGroupGroupRef = null;
            }
            if (cmdInsertGroupRefHighMemberLevel != null)
            {
                ((IDisposable)cmdInsertGroupRefHighMemberLevel).Dispose();
                cmdInsertGroupRefHighMemberLevel = null;
            }
            if (cmdInsertUserGroupRefHighMemberLevelRecursive != null)
            {
                ((IDisposable)cmdInsertUserGroupRefHighMemberLevelRecursive).Dispose();
                cmdInsertUserGroupRefHighMemberLevelRecursive = null;
            }
            if (cmdSyncUserGroupsHighMemberLevel != null)
            {
                ((IDisposable)cmdSyncUserGroupsHighMemberLevel).Dispose();
                cmdSyncUserGroupsHighMemberLevel = null;
            }
            if (cmdSubGroupsHighMemberLevel != null)
            {
                ((IDisposable)cmdSubGroupsHighMemberLevel).Dispose();
                cmdSubGroupsHighMemberLevel = null;
            }
            if (cmdUserReferenceGuid != null)
            {
                ((IDisposable)cmdUserReferenceGuid).Dispose();
                cmdUserReferenceGuid = null;
            }
            if (cmdUserReferenceGuidTenant != null)
            {
                ((IDisposable)cmdUserReferenceGuidTenant).Dispose();
                cmdUserReferenceGuidTenant = null;
            }
            if (_cmdGroupRefGuid != null)
            {
                ((IDisposable)_cmdGroupRefGuid).Dispose();
                _cmdGroupRefGuid = null;
            }
            if (cmdGroupReference != null)
            {
                ((IDisposable)cmdGroupReference).Dispose();
                cmdGroupReference = null;
            }
        }

        /// <summary>
        /// Lists users stored in the auto-import groups, or null when none are configured. One
        /// command is reused with the group id as parameter 0, so a user in two such groups appears
        /// twice, and rows of every member level are included. Guid.Parse throws when a stored GUID
        /// is empty or malformed.
        /// </summary>
        public List<CachedPrincipal> ListMemberOfAutoImportGroup(NorneniaDBConnection dbConn, IDbTransaction tran)
        {
            List<CachedPrincipal> result = new List<CachedPrincipal>();
            List<CachedPrincipal> tmp = GetUsersInAutoImportGroup(tran);
            if (tmp == null)
            {
                return null;
            }
            using (NorneniaDBCommand cmd = dbConn.CreateCommand(tran))
            {
                // The GROUP_ID parameter is created with 0 and is overwritten for each group in
                // the loop below.
                cmd.CommandText = $"select {DB_NAME}USERGROUPREF.USER_ID, USER_NAME, GUID, LDAPPATH, DOWNLEVEL_LOGON_NAME, DELETED, TENANT_ID from {DB_NAME}USERGROUPREF join {DB_NAME}USERREFERENCE on {DB_NAME}USERGROUPREF.USER_ID={DB_NAME}USERREFERENCE.USER_Id where GROUP_ID={cmd.AddParameterIn(DataAccess.TabNorneniaGroupref.GROUP_ID, 0)}";
                foreach (CachedPrincipal group in tmp)
                {
                    cmd.SetParamValue(0, group.NorneniaId);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CachedPrincipal c = new CachedPrincipal();
                            c.PType = PrincipalType.User;
                            c.NorneniaId = ConvertValue<int>(reader, 0, -1);
                            c.Name = ConvertValue<string>(reader, 1, "");
                            c.Guid = Guid.Parse(ConvertValue<string>(reader, 2, ""));
                            c.LdapPath = ConvertValue<string>(reader, 3, "");
                            c.DownlevelLogonName = GetValue<string>(reader, 4, "");
                            c.Deleted = ConvertValue<bool>(reader, 5, false);
                            c.TenantId = ConvertValue<int>(reader, 6, 0);
                            result.Add(c);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the stored users of the group that has this AD GUID. With recursive false the SQL
        /// ends in " and MEMBERLEVEL = 1"; otherwise rows of every level are returned. The GUID is
        /// passed in braced "B" form, and a principal without a Guid throws on the cast.
        /// </summary>
        public List<CachedPrincipal> ListMembersDB(NorneniaDBConnection dbConn, IDbTransaction tran, GroupPrincipal group, bool recursive)
        {
            List<CachedPrincipal> result = new List<CachedPrincipal>();
            using (NorneniaDBCommand cmd = dbConn.CreateCommand(tran))
            {
                cmd.CommandText = string.Format(
                    "select {0}USERGROUPREF.USER_ID, USER_NAME, GUID, LDAPPATH, DOWNLEVEL_LOGON_NAME, DELETED, TENANT_ID from {0}USERGROUPREF join {0}USERREFERENCE on {0}USERGROUPREF.USER_ID={0}USERREFERENCE.USER_Id "
                    + "where GROUP_ID IN (select GROUP_ID from {0}GROUPREFERENCE where GUID = {2}){1}",
                    DB_NAME,
                    recursive ? "" : " and MEMBERLEVEL = 1",
                    cmd.AddParameterIn(DataAccess.TabNorneniaGroupref.GUID, ((Guid)group.Guid).ToString("B"))
                );
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CachedPrincipal c = new CachedPrincipal();
                        c.PType = PrincipalType.User;
                        c.NorneniaId = ConvertValue<int>(reader, 0, -1);
                        c.Name = ConvertValue<string>(reader, 1, "");
                        c.Guid = Guid.Parse(ConvertValue<string>(reader, 2, ""));
                        c.LdapPath = ConvertValue<string>(reader, 3, "");
                        c.DownlevelLogonName = GetValue<string>(reader, 4, "");
                        c.Deleted = ConvertValue<bool>(reader, 5, false);
                        c.TenantId = ConvertValue<int>(reader, 6, 0);
                        result.Add(c);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Column descriptions of the AD property mapping table. The constructor only forwards the
        /// full table name and the connection to NorneniaDBTableInfo.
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

            public NORNENIA_ADPROPERTYMAPPINGS(string fullName, NorneniaDBConnection dbConn) : base(fullName, dbConn)
            {
            }
        }

        /// <summary>
        /// Column descriptions of the user-group reference table. Its MEMBERLEVEL column supplies
        /// the level condition in the high-level delete helpers.
        /// </summary>
        public class NORNENIA_USERGROUPREF : NorneniaDBTableInfo
        {
            public ColumnInfo USER_ID;
            public ColumnInfo GROUP_ID;
            public ColumnInfo MEMBERLEVEL;

            public NORNENIA_USERGROUPREF(string fullName, NorneniaDBConnection dbConn) : base(fullName, dbConn)
            {
            }
        }

        /// <summary>
        /// Lightweight record of a stored user or group, used for lookups and GUID matching. Guid
        /// is a field, so LoadGroups can pass it directly to Guid.TryParse as an out argument.
        /// </summary>
        public class CachedPrincipal
        {
            public int NorneniaId;
            public System.Guid Guid;
            public string Name;
            public PrincipalType PType;
            public string LdapPath;
            public string DownlevelLogonName;
            public bool Deleted;
            public int TenantId;

            /// <summary>
            /// Produces text such as "User 12: abc (dom\abc) {GUID} tenant 1", with the GUID in
            /// braced form; this is useful in log output.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} {1}: {2} ({3}) {4} tenant {5}", PType, NorneniaId, Name, DownlevelLogonName, Guid.ToString("B"), TenantId);
            }
        }

    }
}
