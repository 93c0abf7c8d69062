/*
 * Reads user-group data for the user module: all groups, groups assigned to a user directly or
 * recursively, groups assigned to another group, and details of one group. Most methods hand the
 * work to the dataAccess object. GetAllNorneniaGroups and GetAssignedGroupsToGroups open their own
 * connection and map the rows themselves, into a DataSet table or into UserGroup objects typed as
 * groups.
 */
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Data;

namespace workplace.server.usermodule
{
    public partial class Manager
    {
        /// <summary>
        /// Returns every USERGROUP row, deleted ones included because no filter is applied, in a
        /// DataSet table named "Groups" with ID, NAME, DESCRIPTION, AUTHMETHOD and DELETED columns.
        /// </summary>
        public DataSet GetAllNorneniaGroups()
        {
            using (var connection = DataAccess.GetConnection())
            using (var cmd = connection.CreateCommand(null, $"SELECT ID, NAME, DESCRIPTION, AUTHMETHOD, DELETED FROM {dataAccess.Schema}.USERGROUP"))
            {
                DataSet data = new DataSet();
                NorneniaDBDataAdapter adapter = new NorneniaDBDataAdapter(cmd);
                adapter.Fill(data, "Groups");
                adapter.SelectCommand.Dispose();
                return data;
            }
        }

        public AccessControlCommon.UserGroupList GetAllGroupsWithDepartment()
        {
            return dataAccess.GetAllGroupsWithDepartment();
        }

        public AccessControlCommon.UserGroupList GetDirectAssignedGroups(int userid)
        {
            return dataAccess.GetDirectAssignedGroups(userid);
        }

        /// <summary>
        /// Get all UserGroups a User is assigned
        /// (including Assigns over other Groups - recursive)
        /// </summary>
        /// <param name="userid">ID of User</param>
        /// <returns>List of Assigned USerGroups</returns>
        public AccessControlCommon.UserGroupList GetAssignedGroups(int userid)
        {
            return dataAccess.GetAssignedGroups(userid);
        }

        public AccessControlCommon.UserGroupList GetAssignedGroupsToGroups(int groupID)
        {
            var groupList = new AccessControlCommon.UserGroupList();

            using (var connection = DataAccess.GetConnection())
            using (var cmd = dataAccess.CmdAssignedGroupsToGroups(connection))
            {
                // The group ID is bound through the parameter named by
                // SqlParameter.Assigns.UserID.
                cmd.ParametersNornenia[SqlParameter.Assigns.UserID].Value = groupID;

                using (var reader = cmd.ExecuteReader())
                {
                    // Column ordinals are resolved once before the loop; the description ordinal
                    // uses the ADUserName constant while the others use UserName constants.
                    var fieldNameOrdinal = reader.GetOrdinal(SqlParameter.UserName.Name);
                    var fieldDescriptionOrdinal = reader.GetOrdinal(SqlParameter.ADUserName.Description);
                    var fieldIDOrdinal = reader.GetOrdinal(SqlParameter.UserName.UserID);
                    var fieldDisplayNameOrdinal = reader.GetOrdinal(SqlParameter.UserName.DisplayName);

                    while (reader.Read())
                    {
                        AccessControlCommon.UserGroup userGroup = new AccessControlCommon.UserGroup();

                        userGroup.userGroupName = reader.ConvertValue(fieldNameOrdinal, "");
                        // The NAME column fills both userGroupName and fullName; null text columns
                        // fall back to empty strings and a null ID to 0.
                        userGroup.fullName = reader.ConvertValue(fieldNameOrdinal, "");
                        userGroup.userGroupDescription = reader.ConvertValue(fieldDescriptionOrdinal, "");
                        userGroup.userGroupID = reader.ConvertValue(fieldIDOrdinal, 0);
                        userGroup.displayName = reader.ConvertValue(fieldDisplayNameOrdinal, "");
                        // DELETED is read by column name as a short and parsed into
                        // UserDeletionState through its string form; Enum.Parse accepts a numeric
                        // string even if it matches no defined member.
                        userGroup.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), reader.ConvertValue<short>(SqlParameter.UserName.Deleted).ToString());
                        userGroup.userType = AccessControlCommon.UserType.Group;

                        groupList.Add(userGroup);
                    }
                    reader.Close();
                }
            }
            return groupList;
        }

        /// <summary>
        /// Gets details of the nornenia group with the given ID
        /// </summary>
        public AccessControlCommon.Nornenia4Group GetGroupInfo(int groupID)
        {
            // Both overloads forward to the five-argument GetGroupInfo with one identifier set and
            // the rest null: the ID here, the GUID in the overload below.
            return GetGroupInfo(groupID, null, null, null, null);
        }

        /// <summary>
        /// Gets details of the nornenia group with the given ID
        /// </summary>
        public AccessControlCommon.Nornenia4Group GetGroupInfo(Guid groupGuid)
        {
            return GetGroupInfo(null, groupGuid, null, null, null);
        }
    }
}
