/*
 * Reads and changes group membership rows in two reference tables: user-to-group and
 * group-to-group, where level 1 marks a direct membership and higher levels are matched separately
 * from it. Each write method gets a connection from an AdSynchronizer, either one it creates for
 * the tenant or one the caller shares, and opens or joins a transaction. It then reuses one
 * parameterized command per loop, changing only the varying id. The synchronizer's member-level
 * sync runs on that same transaction before the commit, so new rows and the synced levels are
 * committed together. The read methods map reader rows into UserDetails, GroupInfo and UserInfo
 * objects, and the search query adds member lists to each group it finds.
 */
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using workplace.AccessControlCommon;
using workplace.server.usermodule.ADSynchronisation;
using wpcommon;
namespace workplace.server.usermodule
{
    public partial class Manager
    {
        /// <summary>
        /// List all user group members 
        /// </summary>
        /// <param name="groupGuid">Identifier for the NorneniaGroup</param>
        /// <returns>List of user details</returns>
        internal List<UserDetails> GetUsersInGroup(string groupGuid)
        {
            // Stays empty when the group has no rows, so callers get an empty list, never null.
            List<UserDetails> result = new List<UserDetails>();

            // The connection, command and reader are all disposed when reading ends, so the
            // returned objects hold no open database resources.
            using (var con = DataAccess.GetConnection())
            {
                using (var cmd = dataAccess.CmdGetGroupUsers(con))
                {
                    // set user name parameter
                    cmd.ParametersNornenia[DataAccess.ParamGroupGuid].Value = groupGuid;

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            UserDetails userDetail = new UserDetails();
                            // Convert.ToInt32 throws on a DBNull id. ToString on the next fields
                            // turns DBNull into an empty string instead.
                            userDetail.Id = Convert.ToInt32(dr[DataAccess.paramUserID]); 
                            userDetail.Name = dr[DataAccess.paramUserName].ToString();
                            userDetail.FullName = dr[DataAccess.paramFullname].ToString();
                            userDetail.Description = dr[DataAccess.paramDescription].ToString();
                            userDetail.Email = dr[DataAccess.paramEmail].ToString();
                            // DisplayName alone goes through ConvertValue, with an empty string
                            // passed as the fallback.
                            userDetail.DisplayName = DBAccess.ConvertValue<string>(dr, DataAccess.paramDisplayName, "");

                            result.Add(userDetail);
                        }
                    }
                }
            }
            return result;
        }      
        /// <summary>
        /// Sets User and subgroupmemberships of the <paramref name="groupId"/>. All exsisting memberships are deleted only if <paramref name="cleanExistingMembership"/> is true.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="groupId"></param>
        /// <param name="subGroupIds"></param>
        /// <param name="userIds"></param>
        /// <param name="adSynchronizer"></param>
        /// <param name="transaction">optional transation</param>
        /// <param name="cleanExistingMembership">true to delete all user- and sub-groupmemberships of <paramref name="groupId"/> before adding new members.</param>
        public void GroupUpdateMembers(NorneniaUser currentUser, int groupId, List<int> subGroupIds, List<int> userIds, AdSynchronizer adSynchronizer = null, IDbTransaction transaction = null,  bool cleanExistingMembership= false)
        {
            // Exits before any synchronizer or connection is created. If only one list is null,
            // only the other kind of membership is touched. An empty but non-null list still takes
            // part in the cleanup below.
            if (subGroupIds == null && userIds == null)
                return;

            // A synchronizer supplied by the caller is used as is and left open for the caller.
            // One created here for the current user's tenant is disposed in the finally block.
            bool shareAdSync = adSynchronizer != null;
            // currentUser is only read when no synchronizer is passed in.
            AdSynchronizer adSync = shareAdSync ? adSynchronizer : CreateAdSync(currentUser.TenantId);

          
            try
            {
                // Joins the synchronizer's current connection and the optional transaction. The
                // DBContext is disposed when the block ends, and the changes are kept only if
                // Commit is reached.
                using (DBContext con = ConfigurationFileManager.CreateOrShareConnection(adSync.CurrentDBConnection, transaction, true))
                {
                    // All four commands are bound to the same connection and transaction and are
                    // created once. The loops below only swap parameter values.
                    using (NorneniaDBCommand cmdDelUser = dataAccess.CmdRemoveAllUserMembers(con.Connection, con.Transaction),
                        cmdDelGroup = dataAccess.CmdRemoveAllGroupMembers(con.Connection, con.Transaction),
                        cmdAddUsers = dataAccess.CmdAddUserToGroup(con.Connection, con.Transaction),
                        cmdAddGroups = dataAccess.CmdAddGroupToGroup(con.Connection, con.Transaction))
                    {
                        if (!shareAdSync)
                        {
                            // A synchronizer created here is pointed at this connection so that
                            // its later sync sees the uncommitted rows written below.
                            adSync.SetDbConnection(con.Connection);
                        }
                        
                        // The group is checked before anything is deleted. If it is not the
                        // caller's own group, the exception skips every delete, insert and the
                        // commit.
                        UserGroup group = GetGroupInfo(groupId, null, null, con.Connection, con.Transaction);
                        if (!group.ownGroup)
                            throw new ApplicationException($"Group {groupId} not found");

                        // Only the kinds whose list is non-null are cleared. For example, userIds
                        // = [] with subGroupIds = null removes every user member of the group and
                        // keeps all subgroups, and nothing is added afterwards.
                        if (cleanExistingMembership)
                        { // cleanup / drop old membership
                            if(userIds != null)
                            {
                                cmdDelUser.SetParamValue(paramGroupID, groupId);
                                var affected = cmdDelUser.ExecuteNonQuery();
                            }
                            if(subGroupIds != null)
                            {
                                cmdDelGroup.SetParamValue(paramGroupID, groupId);
                                cmdDelGroup.ExecuteNonQuery();
                            }
                            
                        }

                        // add User
                        if (userIds != null)
                        {
                            // The group id is set once. Only the user id changes on each pass, and
                            // each id in the list runs one insert, duplicates included.
                            cmdAddUsers.SetParamValue(paramGroupID, groupId);
                            foreach (int userId in userIds)
                            {
                                cmdAddUsers.SetParamValue(paramUserID, userId);
                                cmdAddUsers.ExecuteNonQuery();
                            }
                        }
                        // add Group
                        if (subGroupIds != null)
                        {
                            // Same pattern as the user loop: the group parameter is fixed and each
                            // subgroup id gets one insert.
                            cmdAddGroups.SetParamValue(paramGroupID, groupId);

                            foreach (int subGroupId in subGroupIds)
                            {
                                cmdAddGroups.SetParamValue(paramSubGroupID, subGroupId);

                                int affected = cmdAddGroups.ExecuteNonQuery();
                            }
                        }

                        // Runs after every row is written and inside the same transaction, so a
                        // failure here also leaves the new memberships uncommitted.
                        adSync.SyncSubGroupsGroupHighMemberLevelRecursive(groupId, con.Transaction, true);
                        con.Commit();
                    }
                }
            }
            finally
            {
                // Only a synchronizer created in this method is disposed, whether the body
                // succeeded or threw.
                if (!shareAdSync)
                {
                    adSync.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds members as normal members who are no member yet and returns the count of added members. 
        /// </summary>
        /// <returns>Sum of added Users and Groups</returns>
        public int UserAdminAddMembers(NorneniaUser currentUser, PrincipalInfo group, List<PrincipalInfo> members)
        {
            // Template values for the insert: the group id is fixed, the user id 0 is replaced per
            // item, and member level 1 makes each new row a direct membership.
            Dictionary<string, object> valuesUsers = new Dictionary<string, object>()
            {
                {  DataAccess.norneniaUserGroupref.GROUP_ID.Name,group.Id},
                {  DataAccess.norneniaUserGroupref.USER_ID.Name,0},
                {  DataAccess.norneniaUserGroupref.MEMBERLEVEL.Name,1}
            };

            // The same template for subgroup rows, with SUBGROUP_ID replaced per item.
            Dictionary<string, object> valuesGroups = new Dictionary<string, object>()
            {
                {  DataAccess.norneniaGroupGroupref.GROUP_ID.Name,group.Id},
                {  DataAccess.norneniaGroupGroupref.SUBGROUP_ID.Name,0},
                {  DataAccess.norneniaGroupGroupref.MEMBERLEVEL.Name,1}
            };

            // The synchronizer, its connection, the transaction and all commands are disposed in
            // reverse order on return or on exception, and the commit is only reached on success.
            using (AdSynchronizer adSync = CreateAdSync(currentUser.TenantId))
            {
                using (var con = adSync.GetDbConnection())
                {
                    using (var trans = con.BeginTransaction())
                    {
                        // Finds an existing direct membership by filtering on user id (set per
                        // item), the group id and member level 1. A row for the same pair at
                        // another level does not match, so it does not block the insert.
                        using (var cmdSelUser = con.CreateSelect(trans, 1, DataAccess.norneniaUserGroupref.GROUP_ID.Name, DataAccess.norneniaUserGroupref.TableName,
                            DataAccess.norneniaUserGroupref.USER_ID.Name, 0,
                            DataAccess.norneniaUserGroupref.GROUP_ID.Name, group.Id,
                            DataAccess.norneniaUserGroupref.MEMBERLEVEL.Name, 1))
                        {
                            // The subgroup lookup works the same way, filtering on subgroup id,
                            // the group id and level 1.
                            using (var cmdSelGroup = con.CreateSelect(trans, 1, DataAccess.norneniaGroupGroupref.GROUP_ID.Name, DataAccess.norneniaGroupGroupref.TableName,
                                DataAccess.norneniaGroupGroupref.SUBGROUP_ID.Name, 0,
                                DataAccess.norneniaGroupGroupref.GROUP_ID.Name, group.Id,
                                DataAccess.norneniaGroupGroupref.MEMBERLEVEL.Name, 1))
                            {
                                using (var cmdInsUser = con.CreateInsert(trans, DataAccess.norneniaUserGroupref.TableName, valuesUsers))
                                {
                                    using (var cmdInsGroup = con.CreateInsert(trans, DataAccess.norneniaGroupGroupref.TableName, valuesGroups))
                                    {
                                        int added = 0;
                                        // Principals that are neither Account nor Group are
                                        // skipped and not counted.
                                        foreach (var item in members)
                                        {
                                            if (item.PrincipalType == PrincipalType.Account)
                                            {
                                                cmdSelUser.SetParamValue(DataAccess.norneniaUserGroupref.USER_ID.Name, item.Id);
                                                object userEntry = cmdSelUser.ExecuteScalar();
                                                // A null or DBNull scalar means no level-1 row
                                                // exists yet, so only then is the insert run.
                                                if (userEntry == null || userEntry == DBNull.Value)
                                                {
                                                    cmdInsUser.SetParamValue(DataAccess.norneniaUserGroupref.USER_ID.Name, item.Id);
                                                    int change = cmdInsUser.Execute();
                                                    // Counts each insert executed; the row count
                                                    // returned by Execute is not used. For example, with
                                                    // user 5 already a direct member, user 7 new and
                                                    // group 9 new, added is 2.
                                                    added++;
                                                }
                                            }
                                            else if (item.PrincipalType == PrincipalType.Group)
                                            {
                                                cmdSelGroup.SetParamValue(DataAccess.norneniaGroupGroupref.SUBGROUP_ID.Name, item.Id);
                                                object groupEntry = cmdSelGroup.ExecuteScalar();
                                                if (groupEntry == null || groupEntry == DBNull.Value)
                                                {
                                                    cmdInsGroup.SetParamValue(DataAccess.norneniaGroupGroupref.SUBGROUP_ID.Name, item.Id);
                                                    cmdInsGroup.Execute();
                                                    added++;
                                                }
                                            }
                                        }

                                        // important: add role memberlevel to members
                                        adSync.SyncSubGroupsGroupHighMemberLevelRecursive(group.Id, trans, true);

                                        // Commits the inserts and the synced levels together. An
                                        // exception earlier leaves the commit unreached.
                                        trans.Commit();
                                        return added;
                                    }
                                }
                            }
                        }
                    }
                }
            }        
        }

        /// <summary>
        /// Removes members and returns removed count
        /// </summary>
        /// <returns></returns>
        public int UserAdminRemoveMembers(NorneniaUser currentUser, PrincipalInfo group, List<PrincipalInfo> members)
        {
            // Used as the WHERE values of the delete: the group id is fixed, the user id is set
            // per item, and level 1 restricts removal to direct memberships. Rows at higher levels
            // are left for the sync.
            Dictionary<string, object> valuesUsers = new Dictionary<string, object>()
            {
                {  DataAccess.norneniaUserGroupref.GROUP_ID.Name,group.Id},
                {  DataAccess.norneniaUserGroupref.USER_ID.Name,0},
                {  DataAccess.norneniaUserGroupref.MEMBERLEVEL.Name,1}
            };

            // The same delete filter for subgroup rows, keyed on SUBGROUP_ID.
            Dictionary<string, object> valuesGroups = new Dictionary<string, object>()
            {
                {  DataAccess.norneniaGroupGroupref.GROUP_ID.Name,group.Id},
                {  DataAccess.norneniaGroupGroupref.SUBGROUP_ID.Name,0},
                {  DataAccess.norneniaGroupGroupref.MEMBERLEVEL.Name,1}
            };


            // The synchronizer, connection, transaction and commands are disposed on return. The
            // deletes persist only if the commit below is reached.
            using (AdSynchronizer adSync = CreateAdSync(currentUser.TenantId))
            {
                using (var con = adSync.GetDbConnection())
                {
                    using (var trans = con.BeginTransaction())
                    {
                        using (var cmdDelUser = con.CreateDelete(trans, DataAccess.norneniaUserGroupref.TableName, valuesUsers))
                        {
                            using (var cmdDelGroup = con.CreateDelete(trans, DataAccess.norneniaGroupGroupref.TableName, valuesGroups))
                            {
                                int deleted = 0;
                                // Principals of any other type are skipped.
                                foreach (var item in members)
                                {
                                    if (item.PrincipalType == PrincipalType.Account)
                                    {
                                        cmdDelUser.SetParamValue(DataAccess.norneniaUserGroupref.USER_ID.Name, item.Id);
                                        // Adds the rows actually deleted. For example, removing
                                        // user 5 (a direct member) and user 6 (not a member) gives
                                        // 1 + 0 = 1.
                                        deleted += cmdDelUser.Execute();
                                    }
                                    else if (item.PrincipalType == PrincipalType.Group)
                                    {
                                        cmdDelGroup.SetParamValue(DataAccess.norneniaGroupGroupref.SUBGROUP_ID.Name, item.Id);
                                        deleted += cmdDelGroup.Execute();
                                    }
                                }
                                // The sync is skipped when no row was removed. The transaction is
                                // still committed.
                                if (deleted > 0)
                                { // some deleted
                                  // important: add role memberlevel to members
                                    adSync.SyncSubGroupsGroupHighMemberLevelRecursive(group.Id, trans, true);
                                }

                                trans.Commit();
                                // Returns the summed row count, which can exceed the item count if
                                // one delete matches several rows.
                                return deleted;
                            }
                        }
                    }
                }
            }
            
        }
        
        /// <summary>
        /// Deletes the user's rows for each listed group, then syncs that user's high-level
        /// memberships and commits, all in one transaction.
        /// </summary>
        public void RemoveUserFromGroups(NorneniaUser currentUser, int userID, UserGroupList groups)
        {
            using (AdSynchronizer adSync = CreateAdSync(currentUser.TenantId))
            {
                using (var con = adSync.GetDbConnection())
                { 
                    using (var trans = con.BeginTransaction())
                    {
                        // No member-level condition is added here, so rows for the user and group
                        // pair are removed at any level.
                        using (var cmd = con.CreateDelete(trans, ConfigurationFileManager.NorneniaDbSchemaDot + paramTableNameUG_NORNENIA_CORE_USER_GROUPREF))
                        {
                            cmd.AddConditionEqual(DataAccess.paramUserID, DbType.Int32, userID);
                            
                            // -1 only creates the parameter. Each loop pass overwrites it with the
                            // group's ID.
                            cmd.AddConditionEqual(DataAccess.paramGroupID, DbType.Int32, -1);
                            // With an empty group list nothing is deleted, but the sync and the
                            // commit still run.
                            foreach (var grp in groups)
                            {
                                cmd.SetParamValue(DataAccess.paramGroupID, grp.ID);
                                int affceted = cmd.Execute();
                            }

                            // The sync runs after all deletes so it works on the final set of
                            // rows.
                            adSync.SyncGroupHighLevelMembershipForUser(userID, trans, true);
                            trans.Commit();
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Uses the caller's connection and transaction and neither commits nor syncs. The caller
        /// must do both.
        /// </summary>
        public void RemoveAllIndirectMemberships(int userId, NorneniaDBConnection con, IDbTransaction tr)
        {
            using (var cmd = con.CreateCommand(tr))
            {
                using (var cmdDel = con.CreateDelete(tr, ConfigurationFileManager.NorneniaDbSchemaDot + paramTableNameUG_NORNENIA_CORE_USER_GROUPREF))
                {
                    cmdDel.AddConditionEqual(paramUserID, DbType.Int32, userId);
                    // The literal carries its own leading AND, so it joins onto the user-id
                    // condition. Only rows above level 1 go; direct level-1 memberships stay.
                    cmdDel.AddConditionString(@" AND MEMBERLEVEL > 1");

                    cmdDel.Execute();
                }
            }
        }

        /// <summary>
        /// Inserts the user into each listed group, then syncs that user's high-level memberships
        /// and commits in one transaction.
        /// </summary>
        public void AddUserToGroups(NorneniaUser currentUser, int userID, UserGroupList groups)
        {
            using (AdSynchronizer adSync = CreateAdSync(currentUser.TenantId))
            {
                using (var con = adSync.GetDbConnection())
                {
                    using (var trans = con.BeginTransaction())
                    {
                        using (var cmd = dataAccess.CmdAddUserToGroup(con, trans))
                        {
                            // The user id is fixed once. Only the group parameter changes per
                            // group, and it is read from userGroupID.
                            cmd.ParametersNornenia[DataAccess.paramUserID].Value = userID;

                            foreach (var grp in groups)
                            {
                                cmd.ParametersNornenia[DataAccess.paramGroupID].Value = grp.userGroupID;
                                int affceted = cmd.ExecuteNonQuery();
                            }

                            // Runs after all inserts so the sync sees every new row. An exception
                            // in any insert skips both the sync and the commit.
                            adSync.SyncGroupHighLevelMembershipForUser(userID, trans, true);

                            trans.Commit();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Calls the confirm-membership stored procedure once per group id on the caller's
        /// connection and transaction. There is no commit or sync here.
        /// </summary>
        public void AddUserToGroups(int userId, IList<int> groupIds, NorneniaDBConnection con, IDbTransaction tr)
        {
            using (var cmd = con.CreateProc(tr, ConfigurationFileManager.NorneniaDbSchemaDot + DataAccess.CallConfirmMembershipGroup))
            {
                cmd.AddParamIn(paramUserID, userId);
                // -1 only creates the parameter; each loop pass sets the real group id.
                cmd.AddParamIn(paramGroupID, -1);
                // The confirmed output parameter is registered, but its value is not read here.
                cmd.AddParamOut(paramConfirmed, DbType.Int32, 0);

                foreach (var groupid in groupIds)
                {
                    cmd.SetParamValue(paramGroupID, groupid);
                    cmd.Execute();
                }
            }
        }

        #region Mapping ReadGroupInfo or ReadUserInfo from record
        /// <summary>
        /// Maps purely by column position, 0 through 9, so the query must select id, name, display
        /// name, description, email, owner, guid, deleted, member level and tenant id in that
        /// order, as the group query in SearchGroups_old does.
        /// </summary>
        private GroupInfo ReadGroupInfo(IDataReader dr)
        {
            GroupInfo gI = new GroupInfo();
            gI.Id = DBAccess.ConvertValue<int>(dr, 0, 0);   // convert IDataReader-Value to the data type of "id"
            gI.Name = DBAccess.ConvertValue<string>(dr, 1, "");    // convert IDataReader-Value to the data type of "name"
            gI.DisplayName = DBAccess.ConvertValue<string>(dr, 2, "");    // convert IDataReader-Value to the data type of "displayname"
            gI.Description = DBAccess.ConvertValue<string>(dr, 3, "");    // convert IDataReader-Value to the data type of "description"
            gI.EMail = DBAccess.ConvertValue<string>(dr, 4, "");    // convert IDataReader-Value to the data type of "email"
            gI.Owner = DBAccess.ConvertValue<int>(dr, 5, 0);    // convert IDataReader-Value to the data type of "owner"
            gI.GroupGuid = DBAccess.ConvertValue<string>(dr, 6, "");    // convert IDataReader-Value to the data type of "groupguid"
            // Enum.ToObject does not check the value, so an integer with no matching
            // UserDeletionState member is still stored as is.
            gI.Deleted = (UserDeletionState)Enum.ToObject(typeof(UserDeletionState), DBAccess.ConvertValue<int>(dr, 7, 0));    // convert IDataReader-Value to the Enum "UserDeletionState"
            // A missing member level falls back to 1, while the other numeric fields fall back to
            // 0.
            gI.MemberLevel = DBAccess.ConvertValue<int>(dr, 8, 1);    // convert IDataReader-Value to the data type of "memberlevel"
            gI.TenantId = DBAccess.ConvertValue<int>(dr, 9, 0);    // convert IDataReader-Value to the data type of "tenantid"
            return gI;
        }

        /// <summary>
        /// The same positional mapping as ReadGroupInfo but with nine columns. There is no owner
        /// column, so the guid sits at 5 and the later fields move up by one.
        /// </summary>
        private UserInfo ReadUserInfo(IDataReader dr)
        {
            UserInfo uI = new UserInfo();
            uI.Id = DBAccess.ConvertValue<int>(dr, 0, 0);   // convert IDataReader-Value to the data type of "id"
            uI.Name = DBAccess.ConvertValue<string>(dr, 1, "");    // convert IDataReader-Value to the data type of "name"
            uI.DisplayName = DBAccess.ConvertValue<string>(dr, 2, "");    // convert IDataReader-Value to the data type of "displayname"
            uI.Description = DBAccess.ConvertValue<string>(dr, 3, "");    // convert IDataReader-Value to the data type of "description"
            uI.EMail = DBAccess.ConvertValue<string>(dr, 4, "");    // convert IDataReader-Value to the data type of "email"
            uI.UserGuid = DBAccess.ConvertValue<string>(dr, 5, "");    // convert IDataReader-Value to the data type of "userguid"
            uI.Deleted = (UserDeletionState)Enum.ToObject(typeof(UserDeletionState), DBAccess.ConvertValue<int>(dr, 6, 0));    // convert IDataReader-Value to the Enum "UserDeletionState"
            uI.MemberLevel = DBAccess.ConvertValue<int>(dr, 7, 1);    // convert IDataReader-Value to the data type of "memberlevel"
            uI.TenantId = DBAccess.ConvertValue<int>(dr, 8, 0);    // convert IDataReader-Value to the data type of "tenantid"
            return uI;
        }
        #endregion

        /// <summary>
        /// Get specific group information
        /// </summary>
        /// <param name="searchcriteria">Criteria to filter groups for.</param>
        /// <param name="optionalOwner">if it is set, the search is limited to groups that are owned by the user</param>
        /// <param name="optionalTenantId">Optional criteria to filter groups for one tenantId</param>
        /// <returns></returns>
        public List<GroupInfo> SearchGroups_old(string searchcriteria, NorneniaUser optionalOwner = null, int optionalTenantId = 0)
        {
            // Each found group carries its own user and subgroup member lists, filled by one query
            // pair per group.
            List<GroupInfo> result = new List<GroupInfo>();

            // An empty or null criterion becomes "*" before it is lowercased.
            if (string.IsNullOrEmpty(searchcriteria)) searchcriteria = "*";

            using (var connection = DataAccess.GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                // 0 when no owner is given. The clause ({0}=g.OWNER OR 0={0}) then becomes true
                // for every row; for example, ownerID 0 gives (0=g.OWNER OR 0=0).
                int ownerID = optionalOwner?.Id.Value ?? 0;
             
                using (var cmdG = connection.CreateCommand(null))
                {
                    using (var cmdUM = connection.CreateCommand(null))
                    {
                        using (var cmdGM = connection.CreateCommand(null))
                        {
                            // Lowercased here because the SQL compares it against LOWER() of each
                            // text column.
                            searchcriteria = searchcriteria.ToLower();

                            // Get group informations

                            // first part of Sql statement
                            if (optionalTenantId != 0)
                            {
                                // Both branches leave the WHERE clause open, ending in AND or
                                // WHERE, so the owner and text filter appended next completes the
                                // statement.
                                sb.AppendFormat("SELECT " +
                                "g.ID, g.Name, g.DisplayName, g.Description, g.EMail, g.Owner, " +
                                "g.GROUPGUID, g.DELETED, g.MemberLevel, g.TenantID " +
                                "FROM  {0}.NORNENIA_CORE_GROUP g " +
                                "WHERE ({1}=g.OWNER OR 0={1}) AND"
                                , ConfigurationFileManager.NorneniaDbSchema, cmdG.AddParameterIn(paramTenantAlias, DbType.Int32, optionalTenantId));
                            }
                            else
                            {
                                sb.AppendFormat("SELECT " +
                                "g.ID, g.Name, g.DisplayName, g.Description, g.EMail, g.Owner, " +
                                "g.GROUPGUID, g.DELETED, g.MemberLevel, g.TenantID " +
                                "FROM  {0}.NORNENIA_CORE_GROUP g " +
                                "WHERE "
                                , ConfigurationFileManager.NorneniaDbSchema);
                            }

                            // second part of Sql statement
                            sb.AppendFormat("({0}=g.OWNER OR 0={0}) AND " +
                            "(INSTR(LOWER(g.Name),{1})>0 OR INSTR(LOWER(g.DisplayName),{1})>0 OR INSTR(LOWER(g.Description),{1})>0 OR INSTR(LOWER(g.Email),{1})>0)",
                            cmdG.AddParameterIn(paramOwnerID, DbType.Int32, ownerID),
                            cmdG.AddParameterIn(paramFilterString, DbType.String, searchcriteria));

                            string lowToHigh = connection.IsMSSQL ? "" : "";

                            // Prepared once with a group-id parameter of 0. The loop below
                            // replaces it by ordinal position for each group.
                            cmdGM.CommandText = $"SELECT {DataAccess.norneniaColNameID},{DataAccess.norneniaColNameName},{DataAccess.norneniaColNameDisplayname} FROM {ConfigurationFileManager.NorneniaDbSchema}.NORNENIA_CORE_USER u WHERE {DataAccess.norneniaColNameID} {lowToHigh} (SELECT SUBGROUP_ID FROM {ConfigurationFileManager.NorneniaDbSchema}.NORNENIA_CORE_GROUPGROUPREF WHERE GROUP_ID={ cmdGM.AddParameterIn(paramGroupID, DbType.Int32, 0) });";

                            // The user-member query is prepared the same way, also with a single
                            // group-id parameter set per group, and its results are ordered by
                            // name.
                            cmdUM.CommandText = $"SELECT {DataAccess.norneniaColNameID},{DataAccess.norneniaColNameName},{DataAccess.norneniaColNameDisplayname} FROM {ConfigurationFileManager.NorneniaDbSchema}.NORNENIA_CORE_USER u " +
                                $"  LEFT OUTER JOIN {ConfigurationFileManager.NorneniaDbSchema}.NORNENIA_CORE_USER_GROUPREF ug ON u.ID=ug.USER_ID " +
                                $" WHERE ug.GROUP_ID={cmdUM.AddParameterIn(paramGroupID, DbType.Int32, 0)} " +
                                $" ORDER BY {DataAccess.norneniaColNameName};";

                            // command text has been prepared
                            cmdG.CommandText = sb.ToString();

                            // Get Groups
                            using (IDataReader dr = cmdG.ExecuteReader())
                            {
                                // All groups are read and the reader is closed before any member
                                // query runs, so only one reader is open on the connection at a
                                // time.
                                while (dr.Read())
                                {
                                    var gr = ReadGroupInfo(dr);
                                    // Empty lists are set first so groups without members still
                                    // return non-null lists.
                                    gr.GroupMembers = new List<GroupInfo>();
                                    gr.UserMembers = new List<UserInfo>();
                                    result.Add(gr);
                                }
                            }

                            // Get additional group informations
                            foreach (GroupInfo gr in result)
                            {
                                // get all indirect assigned user
                                cmdUM.SetParamValue(0, gr.Id);
                                // Runs one query per found group. The reader is closed before the
                                // subgroup query uses the same connection.
                                using (IDataReader dr = cmdUM.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        var usr = ReadUserInfo(dr);
                                        gr.UserMembers.Add(usr);
                                    }
                                }

                                // get all indierect assigned subgroup
                                cmdGM.SetParamValue(0, gr.Id);
                                // Rows are added to the group currently in the loop, so member
                                // lists follow the order of the result list.
                                using (IDataReader dr = cmdGM.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        var grp = ReadGroupInfo(dr);
                                        gr.GroupMembers.Add(grp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Empty when no group matched, never null.
            return result;
        }
    }
}
