/*
 * Reads groups and their members from the Nornenia database, updates a group's properties with an
 * audit entry, creates a group with its memberships in one transaction, and finds the groups that
 * hold given users. GetGroupInfo picks one of three lookup commands by which key is given and maps
 * the row into a Nornenia4Group. When the synch source is AD, it also copies extra columns into
 * adProperties, using the mapping rows in adTable. The member readers map each row of a group's
 * member query into UserGroup or UserDetails objects, using empty strings or zero for NULL
 * columns. GetGroupInfo can take a connection and transaction from the caller, and
 * AddGroupWithMembers uses the connection of the AD synchronisation object it creates.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Data;
using System.Text;
using System.Threading;

using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Ixvavik.Auditing;

using workplace.AccessControlCommon;
using workplace.server.usermodule.ADSynchronisation;
using wpcommon;

using Logger = wpcommon.Logger;
using Action = Ixvavik.Auditing.Action;
using System.Linq;
using System.Resources;
using System.Reflection;

namespace workplace.server.usermodule
{
    public partial class Manager
    {
       

        /// <summary>
        /// Gets the group info for a group by ID, GUID or name.
        /// </summary>
        /// <param name="groupID">The group ID to search for.</param>
        /// <param name="groupGuid">The group GUID to search for, used when no ID is given.</param>
        /// <param name="groupName">The group name to search for, used when neither ID nor GUID is given.</param>
        public Nornenia4Group GetGroupInfo(int? groupID, Guid? groupGuid, string groupName, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // Stays null when no row matches. If the query returns several rows, each overwrites
            // it, so the last row read wins.
            Nornenia4Group result = null;
            // dbContext provides the connection and transaction every command below runs on; the
            // optional caller connection and transaction are passed into it.
            using (var dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                NorneniaDBCommand command = null;
                string filterName;
                object filterValue;
                // Only one key is used, in the order ID, then GUID, then name. For example, an ID
                // and a name given together search by ID alone and the name is ignored. When all
                // three are null, the name branch runs with a null value.
                if (groupID.HasValue)
                {
                    filterName = "GP_ID";
                    filterValue = groupID.Value;
                    command = dataAccess.CmdGetGroupInfo(dbContext.Connection, dbContext.Transaction);
                }
                else if (groupGuid.HasValue)
                {
                    filterName = "GP_GUID";
                    // Format "D" writes the GUID as 32 hex digits in five hyphen-separated groups
                    // without braces, which is the text sent as the GP_GUID parameter.
                    filterValue = groupGuid.Value.ToString("D");
                    command = dataAccess.CmdGetGroupInfoByGUID(dbContext.Connection, dbContext.Transaction);
                }
                else
                {
                    filterName = "GP_NAME";
                    filterValue = groupName;
                    command = dataAccess.CmdGetGroupInfoByName(dbContext.Connection, dbContext.Transaction);
                }

                using (command)
                {
                    // filterName must be the parameter name of the command chosen in the same
                    // branch, so each branch sets both together.
                    command.SetParamValue(filterName, filterValue);
                    using (IDataReader drGroup = command.ExecuteReader())
                    {
                        while (drGroup.Read())
                        {
                            // Each row builds a fresh object and marks it as an internal user,
                            // whatever the row holds.
                            result = new workplace.AccessControlCommon.Nornenia4Group();
                            result.userType = UserType.norneniaInternalUser;
                            result.userGroupID = ConvertValue<int>(drGroup, "GP_ID", 0);
                            result.userGroupName = ConvertValue<string>(drGroup, "GP_NAME", "");
                            result.userGroupDescription = ConvertValue<string>(drGroup, "GP_DESCRIPTION", "");
                            result.email = ConvertValue<string>(drGroup, "GP_EMAIL", "");
                            result.OwnerUserID = ConvertValue<int>(drGroup, "TE_ID", 0);
                            result.ldapPath = ConvertValue<string>(drGroup, "GP_LDAPPATH", "");
                            result.guid = ConvertValue<string>(drGroup, "GP_GUID", "");
                            result.ownGroup = ConvertValue<bool>(drGroup, "GP_OWNGROUP", false);
                            result.Predefined = ConvertValue<bool>(drGroup, "GP_PREDEFINED", false);
                            result.ComponentID = ConvertValue<string>(drGroup, "GP_COMPONENTID", "");
                            result.InternalID = ConvertValue<string>(drGroup, "GP_INTERNALID", "");
                            result.displayName = ConvertValue<string>(drGroup, "GP_DISPLAYNAME", "");
                            result.tenantId = ConvertValue<int>(drGroup, "TEN_ID", 0);
                            // The SMALLINT deletion flag is turned into text and parsed back by
                            // Enum.Parse into UserDeletionState. A number with no named member
                            // still parses and yields an unnamed enum value.
                            result.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), ConvertValue<Int16>(drGroup, "CUS_DELETED").ToString());
                            // Any exception while mapping AD properties is caught, logged and
                            // skipped. The group is still returned, with whatever adProperties
                            // were added before the error.
                            try
                            {
                                if (synchSource == SynchSource.ad)
                                {
                                    // The LDAP path is cut at its last slash. The part up to and
                                    // including the slash is kept, and from the rest everything up
                                    // to and including the first comma is dropped. For example,
                                    // P/CN=Ops,DC=a,DC=b gives P/ plus DC=a,DC=b, that is
                                    // P/DC=a,DC=b. With no slash or no comma, the search returns
                                    // -1, the +1 turns it into 0, and the whole string is kept at
                                    // that step.
                                    string topOu = result.ldapPath.Substring(0, result.ldapPath.LastIndexOf('/') + 1);
                                    string dc = result.ldapPath.Substring(result.ldapPath.LastIndexOf('/') + 1);
                                    dc = dc.Substring(dc.IndexOf(',') + 1);
                                    string domain = topOu + dc;
                                    // Single quotes are doubled so the path stays a valid string
                                    // literal in the DataTable filter expression. Mapping rows for
                                    // this domain and rows marked 'Entire Directory' both apply.
                                    DataRow[] rows = adTable.Select("LdapPath='" + domain.Replace("'", "''") + "' OR LdapPath='Entire Directory'");
                                    foreach (DataRow row in rows)
                                    {
                                        // Each mapping row names a reader column in nornenia_col
                                        // and the adProperties key in mappingProperty. A row whose
                                        // nornenia_col is NULL adds nothing.
                                        string rsc_ID = null, dcProperty = null;
                                        object value = row["nornenia_col"];
                                        if (value != null && value != DBNull.Value)
                                        {
                                            rsc_ID = value.ToString();
                                        }

                                        value = row["mappingProperty"];
                                        if (value != null && value != DBNull.Value)
                                        {
                                            dcProperty = value.ToString();
                                        }

                                        if (rsc_ID != null)
                                        {
                                            int index = drGroup.GetOrdinal(rsc_ID);
                                            if (index >= 0)
                                            {
                                                // A NULL column value is stored as an empty string,
                                                // so a mapped property is still added to
                                                // adProperties when the group has no value for it.
                                                string propertyValue = drGroup.IsDBNull(drGroup.GetOrdinal(rsc_ID)) ? "" : drGroup[rsc_ID].ToString();
                                                result.adProperties.Add(dcProperty, propertyValue);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                log.ErrorFormat("Could not LDAP for group <{0}>", result.fullName);
                                log.Error(ex);
                                // Ignore this error and just continue.
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks a group up by name alone, with no caller connection or transaction. Returns null
        /// when no group has that name.
        /// </summary>
        public Nornenia4Group GetGroupInfo(string groupName)
        {
            return GetGroupInfo(null, null, groupName, null);
        }

        /// <summary>
        /// Returns one UserGroup per row of the group's member query, putting user fields into
        /// group-named properties. The login name goes into userGroupName, US_FULLNAME into both
        /// fullName and userGroupDescription, and the user id into userGroupID. A group with no
        /// rows gives an empty list, never null.
        /// </summary>
        public UserGroupList GetAllGroupMembers(int groupID)
        {
            UserGroupList result = new UserGroupList();

            using (NorneniaDBConnection dbCon = DataAccess.GetConnection())
            {
                using (NorneniaDBCommand dbComm = dataAccess.CmdGetAllGroupMembers(dbCon))  // get all users what belongs to seleted group
                {
                    dbComm.ParametersNornenia["GP_ID"].Value = groupID;

                    using (IDataReader dbReader = dbComm.ExecuteReader())
                    {
                        while (dbReader.Read())
                        {
                            UserGroup userInGroup = new UserGroup();

                            userInGroup.userGroupName = dbReader.IsDBNull(dbReader.GetOrdinal("US_LOGINNAME")) ? "" : dbReader["US_LOGINNAME"].ToString();
                            userInGroup.fullName = dbReader.IsDBNull(dbReader.GetOrdinal("US_FULLNAME")) ? "" : dbReader["US_FULLNAME"].ToString();
                            userInGroup.userGroupDescription = dbReader.IsDBNull(dbReader.GetOrdinal("US_FULLNAME")) ? "" : dbReader["US_FULLNAME"].ToString();
                            userInGroup.userGroupID = dbReader.IsDBNull(dbReader.GetOrdinal("US_ID")) ? 0 : Convert.ToInt32(dbReader["US_ID"]);
                            userInGroup.InternalID = dbReader.IsDBNull(dbReader.GetOrdinal("GP_INTERNALID")) ? "" : dbReader["GP_INTERNALID"].ToString();
                            userInGroup.ComponentID = dbReader.IsDBNull(dbReader.GetOrdinal("GP_COMPONENTID")) ? "" : dbReader["GP_COMPONENTID"].ToString();
                            userInGroup.email = dbReader.IsDBNull(dbReader.GetOrdinal("US_EMAIL")) ? "" : dbReader["US_EMAIL"].ToString();
                            userInGroup.displayName = ConvertValue<string>(dbReader, "GP_DISPLAYNAME", "");
                            // 1 is passed as the fallback member level for a NULL column, while
                            // the other numeric fields fall back to 0.
                            userInGroup.MemberLevel = ConvertValue<int>(dbReader, "MB_MEMBERLEVEL", 1);
                            userInGroup.tenantId = ConvertValue<int>(dbReader, "TEN_ID", 0);
                            userInGroup.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), ConvertValue<Int16>(dbReader, "CUS_DELETED").ToString());

                            // GP_PREDEFINED decides the user type: only 1 marks an internal user,
                            // and 0, NULL or any other number gives ldapUser.
                            int userType = dbReader.IsDBNull(dbReader.GetOrdinal("GP_PREDEFINED")) ? 0 : Convert.ToInt32(dbReader["GP_PREDEFINED"]);

                            if (userType == 1)/*if is Nornenia internal user*/
                            {
                                userInGroup.userType = UserType.norneniaInternalUser;
                            }
                            else
                            {
                                userInGroup.userType = UserType.ldapUser;
                            }

                            result.Add(userInGroup);
                        }
                        dbReader.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns one UserDetails per row of its own member query, with id, login name, full name,
        /// display name and email. NULL columns fall back to empty strings or 0, and no rows gives
        /// an empty list.
        /// </summary>
        public List<UserDetails> GetAllGroupUserMembers(int groupID)
        {
            List<UserDetails> result = new List<UserDetails>();
            // The connection and command share one using block, so both are disposed after the
            // reader and after the list is filled.
            using (NorneniaDBConnection dbCon = DataAccess.GetConnection())
            using (NorneniaDBCommand dbComm = dataAccess.GetAllGroupUserMembers(dbCon))
            {
                dbComm.ParametersNornenia["GP_ID"].Value = groupID;
                using (IDataReader dbReader = dbComm.ExecuteReader())
                {
                    while (dbReader.Read())
                    {
                        string name = ConvertValue<string>(dbReader, "US_LOGINNAME", "");
                        string fullName = ConvertValue<string>(dbReader, "US_FULLNAME", "");
                        string ssoAccount = ConvertValue<string>(dbReader, "US_SSOACCOUNT", "");
                        string displayName = ConvertValue<string>(dbReader, "GP_DISPLAYNAME", "");
                        string email = ConvertValue<string>(dbReader, "US_EMAIL", "");
                        int id = ConvertValue<int>(dbReader, "US_ID", 0);

                        UserDetails userInGroup = new UserDetails()
                        {
                            Id = id,
                            FullName = fullName,
                            DisplayName = displayName,
                            Email = email,
                            Name = name,
                        };

                        result.Add(userInGroup);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the GroupMembers from a given group.
        /// </summary>
        /// <param name="groupID">The group ID to get members for.</param>
        /// <returns>A list of group members for group-id</returns>
        public UserGroupList GetGroupMembers(int groupID)
        {
            // Maps each member user into a UserGroup in the same way as GetAllGroupMembers, but
            // through CmdGetGroupMembers and without reading a member level. Returns an empty list
            // when there are no rows.
            UserGroupList result = new UserGroupList();

            using (NorneniaDBConnection dbCon = DataAccess.GetConnection())
            {
                using (NorneniaDBCommand dbCommGroupUsers = dataAccess.CmdGetGroupMembers(dbCon))
                {
                    dbCommGroupUsers.ParametersNornenia["GP_ID"].Value = groupID;

                    using (IDataReader drGroup = dbCommGroupUsers.ExecuteReader())
                    {
                        while (drGroup.Read())
                        {
                            workplace.AccessControlCommon.UserGroup group = new workplace.AccessControlCommon.UserGroup();
                            group.userGroupName = drGroup.IsDBNull(drGroup.GetOrdinal("US_LOGINNAME")) ? "" : drGroup["US_LOGINNAME"].ToString();
                            //sset groupname to login name so the grit that holds all searched and shows groupname. whould show login name instead of emty
                            group.fullName = drGroup.IsDBNull(drGroup.GetOrdinal("US_FULLNAME")) ? "" : drGroup["US_FULLNAME"].ToString();
                            group.userGroupDescription = drGroup.IsDBNull(drGroup.GetOrdinal("US_FULLNAME")) ? "" : drGroup["US_FULLNAME"].ToString();
                            group.userGroupID = drGroup.IsDBNull(drGroup.GetOrdinal("US_ID")) ? 0 : Convert.ToInt32(drGroup["US_ID"]);
                            group.InternalID = drGroup.IsDBNull(drGroup.GetOrdinal("GP_INTERNALID")) ? "" : drGroup["GP_INTERNALID"].ToString();
                            group.ComponentID = drGroup.IsDBNull(drGroup.GetOrdinal("GP_COMPONENTID")) ? "" : drGroup["GP_COMPONENTID"].ToString();
                            group.email = drGroup.IsDBNull(drGroup.GetOrdinal("US_EMAIL")) ? "" : drGroup["US_EMAIL"].ToString();
                            group.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), ConvertValue<Int16>(drGroup, "CUS_DELETED").ToString());
                            group.displayName = ConvertValue<string>(drGroup, "GP_DISPLAYNAME", "");
                            group.tenantId = ConvertValue<int>(drGroup, "TEN_ID", 0);
                            // Same rule as in GetAllGroupMembers: only a GP_PREDEFINED of 1 yields
                            // norneniaInternalUser, and NULL counts as 0.
                            int userType = drGroup.IsDBNull(drGroup.GetOrdinal("GP_PREDEFINED")) ? 0 : Convert.ToInt32(drGroup["GP_PREDEFINED"]);
                            
                            if (userType == 1)/*if is Nornenia internal user*/
                            {
                                group.userType = UserType.norneniaInternalUser;
                            }
                            else
                            {
                                group.userType = UserType.ldapUser;
                            }

                            result.Add(group);
                        }
                        drGroup.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Updates an existing group.
        /// </summary>
        /// <param name="group">The group to update</param>
        [Obsolete("only used by obsolete ASPX - remove?", true)]
        public bool UpdateGroup(workplace.AccessControlCommon.UserGroup group)
        {
            // The Obsolete attribute has error set to true, so any call to this method fails to
            // compile. The body writes name, description, email and component ID for the group's
            // GP_ID, then adds an audit entry. It returns true on success, or logs the exception
            // and returns false.
            using (NorneniaDBConnection dbCon = DataAccess.GetConnection())
            {
                try
                {
                    using (NorneniaDBCommand dbCommUpdGroup = dataAccess.CmdUpdateGroup(dbCon))
                    {
                        dbCommUpdGroup.ParametersNornenia["GP_ID"].Value = group.userGroupID;

                        // A null or empty name is sent as DBNull rather than as an empty string.
                        if (group.userGroupName != null && group.userGroupName != "")
                        {
                            dbCommUpdGroup.ParametersNornenia["GP_NAME"].Value = group.userGroupName;
                        }
                        else
                        {
                            dbCommUpdGroup.ParametersNornenia["GP_NAME"].Value = DBNull.Value;
                        }

                        if (group.userGroupDescription == null || group.userGroupDescription == "")
                        {
                            dbCommUpdGroup.ParametersNornenia["GP_DESCRIPTION"].Value = group.userGroupDescription;
                        }
                        else
                        {
                            dbCommUpdGroup.ParametersNornenia["GP_DESCRIPTION"].Value = group.userGroupDescription;
                        }

                        if (group.email == null || group.email == "")
                        {
                            dbCommUpdGroup.ParametersNornenia["GP_EMAIL"].Value = group.email;
                        }
                        else
                        {
                            dbCommUpdGroup.ParametersNornenia["GP_EMAIL"].Value = group.email;
                        }

                        if (group.ComponentID == null || group.ComponentID == "")
                        {
                            dbCommUpdGroup.ParametersNornenia["GP_COMPONENTID"].Value = group.ComponentID;
                        }
                        else
                        {
                            dbCommUpdGroup.ParametersNornenia["GP_COMPONENTID"].Value = group.ComponentID;
                        }

                        // The transaction begins only after every parameter is set, and it is
                        // attached to the command before the command runs. Commit is reached only
                        // if both the update and the audit write succeed; otherwise the catch
                        // returns false without committing.
                        IDbTransaction dbTransaction = dbCon.BeginTransaction();
                        dbCommUpdGroup.Transaction = dbTransaction;
                        dbCommUpdGroup.ExecuteNonQuery();
                        // The audit text comes from the Messages resources in this class's
                        // namespace and assembly, looked up for the current thread's UI culture.
                        ResourceManager messages = new ResourceManager(this.GetType().Namespace + ".Messages", Assembly.GetAssembly(this.GetType()));
                        String culturalEntrySettingsUpdated = messages.GetString("cultural_entry_settings_updated", System.Threading.Thread.CurrentThread.CurrentUICulture);
                        // The group id is passed both as the audited object and, in text form, as
                        // the changed entry.
                        DBAuditModule.Write(group.userGroupID, AuditSource.Group, Action.ChangeProperties, group.userGroupID.ToString(), culturalEntrySettingsUpdated);
                        dbTransaction.Commit();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("Failed to update group", ex);
                    return false;
                }
            }
        }




        /// <summary>
        /// Adds a new group along with users and groups that belongs to it, within one transaction.
        /// </summary>
        public int AddGroupWithMembers(NorneniaUser currentUser, GroupDetails group, List<int> userIds = null, List<int> groupIds = null, string componentId = null)
        {
            // Receives the id that ImportGroup gives the new group, which is then used to attach
            // the members and is returned.
            int result = -1;
            // The AD synchronisation object is created for the current user's tenant and supplies
            // the connection. The import and the member update therefore run on the same
            // connection and transaction.
            using (var adSync = CreateAdSync(currentUser.TenantId))
            {
                using (var dbCon = adSync.GetDbConnection())
                using (var transaction = dbCon.BeginTransaction())
                {
                    result = adSync.ImportGroup(group, transaction);
                    // Group ids go before user ids, in the order GroupUpdateMembers takes them. An
                    // exception here or in ImportGroup skips Commit and propagates to the caller,
                    // so the new group is never committed without its members.
                    GroupUpdateMembers(currentUser, result, groupIds, userIds, adSync, transaction, false);
                    transaction.Commit();
                }
            }
            return result;
        }
        /// <summary>
        /// This function will return a list of group ids that has the supplied user ids in it
        /// </summary>
        public List<int> SearchGroupByContains(List<int> userIds)
        {
            // Stays null when no group matches, so callers get null rather than an empty list.
            List<int> returnList = null;
            StringBuilder query = new StringBuilder();
          
            using (var connection = ConfigurationFileManager.NorneniaDbConnection)
            using (var command = connection.CreateCommand())
            {
                StringBuilder or = new StringBuilder();
                // Adds one equality test per user id, joined with OR, so a group matches when it
                // holds any of the ids, not all of them. For ids 3 and 7 the condition reads
                // schema.dbo.pamuserusergroup.US_ID = 3 OR schema.dbo.pamuserusergroup.US_ID = 7,
                // with schema taken from NorneniaDbSchema. userIds must hold at least one id,
                // because the WHERE clause is built only from these tests.
                foreach (int userId in userIds)
                {
                    string separator = (or.Length == 0 ? "" : " OR ");
                    or.AppendFormat("{0}{1}.dbo.pamuserusergroup.US_ID = {2}", separator, ConfigurationFileManager.NorneniaDbSchema, userId);
                }
                // DISTINCT lists each group once, even when it holds several of the given users.
                query.AppendFormat("SELECT DISTINCT {0}.dbo.pamuserusergroup.GP_ID FROM {0}.dbo.pamuserusergroup WHERE {1}", ConfigurationFileManager.NorneniaDbSchema, or);
                command.CommandText = query.ToString();
                using (IDataReader dbReader = command.ExecuteReader())
                {
                    // The column ordinal is looked up once before the rows are read and is reused
                    // for each row.
                    int ordinal = dbReader.GetOrdinal("GP_ID");
                    while (dbReader.Read())
                    {
                        if (returnList == null)
                        {
                            returnList = new List<int>();
                        }
                        // 0 is passed as the fallback for a NULL GP_ID.
                        returnList.Add(ConvertValue(dbReader, ordinal, 0));
                    }
                }
            }
            return returnList;
        }
    }
}
