using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.API;
using System.DirectoryServices.AccountManagement;
using static Nornenia.NorneniaStopWatch;
using System.IO;
using Nornenia;
using Nornenia.DB;
using Nornenia.Common;
using log4net;

using wpcommon;
using System.Text.RegularExpressions;

namespace workplace.server.usermodule
{
    public partial class Manager
    {
        #region Fields

        /// <summary>
        /// Column order matters: the detailed reader reads these columns, with custom columns
        /// appended after FQDN.
        /// </summary>
        public const string groupDetailsSQLFields = "GROUP_ID, DOWNLEVEL_LOGON_NAME, GROUP_DESCRIPTION, LDAPPATH, DISPLAYNAME, EMAILADDRESS, GUID, OWN_GROUP, PREDEFINED, DELETED, OWNER_USER_ID, SID, TENANT_ID, HIDDEN, GROUP_NAME, FQDN";
       
        /// <summary>
        /// Short column set used when only principal info is read. It leaves out description,
        /// email, SID and LDAP path.
        /// </summary>
        public const string groupPrincipalInfoSQLFields = "GROUP_ID, DOWNLEVEL_LOGON_NAME, DISPLAYNAME, DELETED, TENANT_ID, HIDDEN, GUID, FQDN, GROUP_NAME";

        public const string userDetailsSQLFields = "USER_ID, FULL_NAME, USER_EMAIL, FIRST_NAME, LAST_NAME, DESCRIPTION, GUID, DOWNLEVEL_LOGON_NAME,TENANT_ID, DELETED, DISPLAY_NAME, HIDDEN, LDAPPATH, SID, LAST_ADUPDATE, USER_NAME";

        public const string userPrincipalInfoSQLFields = "USER_ID, DOWNLEVEL_LOGON_NAME, DISPLAY_NAME, DELETED, TENANT_ID, HIDDEN, GUID, USER_NAME";
       
        private static readonly log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly SwLog stopWatch = new SwLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        private DataAccess dataAccess;

        private ActiveDirectory activeDirectory;

        private SynchSource synchSource;

        private Dictionary<int, TenantConfig> tenantConfigs;

        /// <summary>
        /// Shared per instance, like the other instance fields. Nothing shown in this file assigns
        /// them.
        /// </summary>
        private DataTable adTable = null;

        private int pendingCount = 0;

        /// <summary>
        /// Static, so the custom group columns are shared by every detailed lookup in the process.
        /// Detailed selects include them once the list is non-empty.
        /// </summary>
        private static List<ADSynchronisation.CustomPrincipalColumns> customGroupProps;

        private static List<ADSynchronisation.CustomPrincipalColumns> customUserProps;

        private static IP_TENANTS tenantLookup = null;

        /// <summary>
        /// Defines a dependency key prefix for checking if data, associated with the root-user-status, has been become invalid, by its query-parameter.
        /// </summary>
        public static ServerCacheDependency CacheDependencyUserIsRoot = ServerCache.AddDependency("^User:[0-9]+\\.IsRoot=.+");

        /// <summary>
        /// Defines a dependency key prefix for checking if data, associated with the name of a user, by its query-parameter.
        /// </summary>
        public static ServerCacheDependency CacheDependencyUserByName = ServerCache.AddDependency("^User.name=.+");

        /// <summary>
        /// Defines a dependency key prefix for checking if data, associated with the id of a user, by its query-parameter.
        /// </summary>
        public static ServerCacheDependency CacheDependencyUserById = ServerCache.AddDependency("^User.ID=[0-9]+");

        #endregion

        public Manager()
        {
        }

        #region Public Methods

        #region single API calls

        /// <summary>
        /// Find a group entry by ID
        /// </summary>
        /// <param name="groupId">The unique id of the group to be searches.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the (custom) group or null, if it has not been found.</returns>
        public static IPrincipalInfo FindGroupById(int groupId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // First argument false selects the short principal columns. Second argument false
            // returns null instead of throwing when no row matches.
            return FindPrincipal(false, false, groupId, null, null, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its FQDN
        /// </summary>
        /// <param name="groupFQDN">The FQDN of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the (custom) group or null, if it has not been found.</returns>
        public static IPrincipalInfo FindGroupByFQDN(string groupFQDN, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // groupId is passed as 0 so that the FQDN branch is chosen. A null FQDN here throws
            // when it is lower-cased.
            return FindPrincipal(false, false, 0, groupFQDN, null, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its guid (primary key within Active Directory)
        /// </summary>
        /// <param name="guid">The unique guid of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the (custom) group or null, if it has not been found.</returns>
        public static IPrincipalInfo FindGroupByGuid(Guid guid, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, false, 0, null, guid, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its email address (within Nornenia)
        /// </summary>
        /// <param name="groupEmail">The unique email of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the (custom) group or null, if it has not been found.</returns>
        public static IPrincipalInfo FindGroupByEmail(string groupEmail, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, false, 0, null, null, groupEmail, connection, transaction);
        }


        /// <summary>
        /// Find a group entry by ID
        /// </summary>
        /// <param name="groupId">The unique id of the group to be searches.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or an exception, if it cannot be found.</returns>
        public static IPrincipalInfo GetGroupById(int groupId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // mustExist is true here, so a missing group raises GroupNotFoundException instead of
            // returning null.
            return FindPrincipal(false, true, groupId, null, null, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its FQDN
        /// </summary>
        /// <param name="groupFQDN">The FQDN of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or an exception, if it cannot be found.</returns>
        public static IPrincipalInfo GetGroupByFQDN(string groupFQDN, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, true, 0, groupFQDN, null, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its guid (primary key within Active Directory)
        /// </summary>
        /// <param name="guid">The unique guid of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or an exception, if it cannot be found.</returns>
        public static IPrincipalInfo GetGroupByGuid(Guid guid, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, true, 0, null, guid, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its email address (within Nornenia)
        /// </summary>
        /// <param name="groupEmail">The unique email of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or an exception, if it cannot be found.</returns>
        public static IPrincipalInfo GetGroupByEmail(string groupEmail, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, true, 0, null, null, groupEmail, connection, transaction);
        }


        /// <summary>
        /// Find a group by search-criteria
        /// </summary>
        /// <param name="searchcriteria">The search-criteria used to find the group.</param>
        /// <param name="optionalTenantId">Optional tenant id.</param>
        /// <returns>Returns a list of groups found, otherwise null.</returns>
        public static List<IPrincipalInfo> SearchGroups(string searchcriteria, int? optionalTenantId = null)
        {
            // Runs the non-detailed search without custom fields, id filters or deleted states, on
            // a new connection.
            return SearchGroups(false, searchcriteria, false, optionalTenantId, null, null, null, null);
        }

        //detailed

        /// <summary>
        /// Find a group entry by ID
        /// </summary>
        /// <param name="groupId">The unique id of the group to be searches.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or null, if it cannot be found.</returns>
        public static GroupDetails FindGroupDetailsById(int groupId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // detailed is true, so the result is built by CreateGroupDetailsFromReader, which is
            // what makes the cast to GroupDetails valid.
            return (GroupDetails)FindPrincipal(true, false, groupId, null, null, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its FQDN
        /// </summary>
        /// <param name="groupFQDN">The FQDN of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or null, if it cannot be found.</returns>
        public static GroupDetails FindGroupDetailsByFQDN(string groupFQDN, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (GroupDetails)FindPrincipal(true, false, 0, groupFQDN, null, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its guid (primary key within Active Directory)
        /// </summary>
        /// <param name="guid">The unique guid of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or null, if it cannot be found.</returns>
        public static GroupDetails FindGroupDetailsByGuid(Guid guid, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (GroupDetails)FindPrincipal(true, false, 0, null, guid, null, connection, transaction);
        }
        
        /// <summary>
        /// Find a group entry by its email address (within Nornenia)
        /// </summary>
        /// <param name="groupEmail">The unique email of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or null, if it cannot be found.</returns>
        public static GroupDetails FindGroupDetailsByEmail(string groupEmail, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (GroupDetails)FindPrincipal(true, false, 0, null, null, groupEmail, connection, transaction);
        }



        /// <summary>
        /// Find a group entry by ID
        /// </summary>
        /// <param name="groupId">The unique id of the group to be searches.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or an exception, if it cannot be found.</returns>
        public static GroupDetails GetGroupDetailsById(int groupId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (GroupDetails)FindPrincipal(true, true, groupId, null, null, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its FQDN
        /// </summary>
        /// <param name="groupFQDN">The FQDN of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or an exception, if it cannot be found.</returns>
        public static GroupDetails GetGroupDetailsByFQDN(string groupFQDN, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (GroupDetails)FindPrincipal(true, true, 0, groupFQDN, null, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its guid (primary key within Active Directory)
        /// </summary>
        /// <param name="guid">The unique guid of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or an exception, if it cannot be found.</returns>
        public static GroupDetails GetGroupDetailsByGuid(Guid guid, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (GroupDetails)FindPrincipal(true, true, 0, null, guid, null, connection, transaction);
        }

        /// <summary>
        /// Find a group entry by its email address (within Nornenia)
        /// </summary>
        /// <param name="groupEmail">The unique email of the group to be searched.</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        /// <returns>Returns the group or an exception, if it cannot be found.</returns>
        public static GroupDetails GetGroupDetailsByEmail(string groupEmail, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (GroupDetails)FindPrincipal(true, true, 0, null, null, groupEmail, connection, transaction);
        }

        /// <summary>
        /// Find a group by search-criteria
        /// </summary>
        /// <param name="searchcriteria">The search-criteria used to find the group.</param>
        /// <param name="includeCustomFields">True, if the custom fields should be included.</param>
        /// <param name="optionalTenantId">Optional tenant id.</param>
        /// <param name="includeIds">Optional parameters to include specific group ids.</param>
        /// <param name="includeDeleted">Optional parameter to include deleted groups until they are syncronized.</param>
        /// <returns>Returns a list of GroupDetails found, otherwise null.</returns>
        public static List<GroupDetails> SearchGroupsDetails(string searchcriteria, bool includeCustomFields, int? optionalTenantId = null,
                                                      int[] includeIds = null, UserDeletionState[] includeDeleted = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            var groups = SearchGroups(true, searchcriteria, includeCustomFields, optionalTenantId, includeIds, includeDeleted, connection, transaction);
            // A null result from the search is passed on as null, not as an empty list.
            if (groups == null)
                return null;
            // Each entry is cast to GroupDetails. This relies on the detailed search (first
            // argument true) returning only GroupDetails instances, or the cast throws.
            return groups.Select(g => (GroupDetails)g).ToList();
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Update a group with just the group details
        /// </summary>
        /// <param name="groupDetails">The updated group with all GroupDetails.</param>
        /// <param name="connection">Optional existing database connection to reuse.</param>
        /// <param name="transaction">Optional existing transaction to reuse.</param>
        /// <returns>Returns true, if the update was successfull, otherwise false.</returns>
        public bool UpdateGroup(GroupDetails groupDetails, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            using (var dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            {
                using (var update = dbContext.Connection.CreateUpdate(dbContext.Transaction, DataAccess.TabNorneniaGroupref.TableName))
                {
                    // The stored row is loaded first, so an unknown id throws
                    // GroupNotFoundException before anything is written. The old Deleted value is
                    // also needed later to decide whether a delete or undelete is audited.
                    var oldGroup = GetGroupDetailsById(groupDetails.Id);

                    // The read-only check uses the stored flags, not the incoming ones, so a
                    // caller cannot unlock a predefined or hidden group by clearing those flags in
                    // groupDetails.
                    if (oldGroup.Predefined || oldGroup.Hidden)
                        throw new InvalidOperationException("Groups of " + oldGroup.DisplayName + " cannot be overridden, since they are read from active directory and are in sync.");

                    update.AddConditionEqual(DataAccess.TabNorneniaGroupref.GROUP_ID.Name, groupDetails.Id);

                    // FQDN is recalculated only for groups whose source is NORNENIA and that are
                    // neither predefined nor hidden. For every other group the stored FQDN stays
                    // as it is.
                    if (groupDetails.PrincipalSource == PrincipalSource.NORNENIA)
                        if(!groupDetails.Predefined && !groupDetails.Hidden)
                            update.AddSet(DataAccess.TabNorneniaGroupref.FQDN, GroupDetails.GetCalculatedFQDN(groupDetails));

                    update.AddSet(DataAccess.TabNorneniaGroupref.DISPLAYNAME, groupDetails.DisplayName);
                    update.AddSet(DataAccess.TabNorneniaGroupref.DOWNLEVEL_LOGON_NAME, groupDetails.Name);
                    update.AddSet(DataAccess.TabNorneniaGroupref.EMAILADDRESS, groupDetails.Email);
                    update.AddSet(DataAccess.TabNorneniaGroupref.GROUP_DESCRIPTION, groupDetails.Description);
                    update.AddSet(DataAccess.TabNorneniaGroupref.GROUP_NAME, groupDetails.GroupName);
                    update.AddSet(DataAccess.TabNorneniaGroupref.OWNER_USER_ID, groupDetails.OwnerUserId);
                    // OWN_GROUP is derived from the guid instead of being taken from the caller: a
                    // group without a guid counts as an own group.
                    update.AddSet(DataAccess.TabNorneniaGroupref.OWN_GROUP, groupDetails.Guid == null);
                    update.AddSet(DataAccess.TabNorneniaGroupref.TENANT_ID, groupDetails.TenantId);
                    update.AddSet(DataAccess.TabNorneniaGroupref.DELETED, groupDetails.Deleted);
                    update.AddSet(DataAccess.TabNorneniaGroupref.PREDEFINED, groupDetails.Predefined);
                    update.AddSet(DataAccess.TabNorneniaGroupref.LDAPPATH, groupDetails.LdapPath);
                    // A null guid is written as null, which matches OWN_GROUP being set to true
                    // above.
                    update.AddSet(DataAccess.TabNorneniaGroupref.GUID, groupDetails.Guid?.ToString());

                    var result = update.Execute();
                    // Auditing only happens when at least one row was updated. A zero row count
                    // writes no audit entries but still commits and returns false.
                    if (result > 0)
                    {
                        // A change of the deletion state is audited separately from the general
                        // property change. The message carries the new state as its integer value.
                        if (oldGroup.Deleted != groupDetails.Deleted)
                        {
                            var msg = AppResources.ResourceStrings.audit_group_delete + " " + ((int)groupDetails.Deleted);
                            // Returning to Active is audited as an undelete. Any other new state
                            // is audited as a delete.
                            if (groupDetails.Deleted == UserDeletionState.Active)
                                Ixvavik.Auditing.DBAuditModule.Write(groupDetails.Id, Ixvavik.Auditing.AuditSource.NORNENIAServer, Ixvavik.Auditing.Action.UnDeleted, groupDetails.Id, msg, null);
                            else
                                Ixvavik.Auditing.DBAuditModule.Write(groupDetails.Id, Ixvavik.Auditing.AuditSource.NORNENIAServer, Ixvavik.Auditing.Action.Deleted, groupDetails.Id, msg, null);
                        }
                        Ixvavik.Auditing.DBAuditModule.Write(groupDetails.Id, Ixvavik.Auditing.AuditSource.GroupManagment, Ixvavik.Auditing.Action.AuditPropertiesChanged, groupDetails.Id, AppResources.ResourceStrings.audit_group_write, null);
                    }

                    // Commit is reached only if nothing above threw. When the connection or
                    // transaction is shared with the caller, how the commit is handled depends on
                    // CreateOrShareConnection.
                    dbContext.Commit();

                    return result > 0;
                }
            }
        }

        #endregion

        /// <summary>
        /// Deletes a list of groups
        /// </summary>
        /// <param name="groupIds">A list of group ids to be deleted</param>
        /// <param name="connection">Optional database connection to reuse.</param>
        /// <param name="transaction">Optional transation for this method call.</param>
        public void DeleteGroups(List<int> groupIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null) =>
            
            DeleteGroups(groupIds, false, connection, transaction);

        #endregion

        #region Private Authentication(LOGIN) Methods

        /// <summary>
        /// Find a group by FQDN or email or group-id
        /// </summary>
        /// <param name="detailed">True, if the detailed group informatiion are required.</param>
        /// <param name="mustExist">True, if the group definitely exists, otherwise an exception is thrown. False, returns null.</param>
        /// <param name="groupId">Optional group id.</param>
        /// <param name="groupFQDN">Optional group fqdn.</param>
        /// <param name="guid">Optional group guid.</param>
        /// <param name="groupEmail">Optional group email address.</param>
        /// <param name="connection">Optional existing database connection to reuse.</param>
        /// <param name="transaction">Optional existing transaction to reuse.</param>
        /// <returns>Returns a principal info for the group or throws an exception</returns>
        /// <exception cref="GroupNotFoundException">If the group cannot be found according to search parameters, this exception will be thrown </exception>
        private static IPrincipalInfo FindPrincipal(bool detailed, bool mustExist, int groupId = 0, string groupFQDN = null, Guid? guid = null, string groupEmail = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            IPrincipalInfo userInfo = null;
            // A backslash in the FQDN argument marks it as a DOMAIN\name logon name, so it is
            // matched against the lower-cased name column instead of the FQDN column, and it takes
            // priority over guid, email and id.
            var isNameSearch = groupFQDN?.Contains("\\") == true;

            using (var dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                using (var select = dbContext.Connection.CreateCommand(dbContext.Transaction))
                {
                    var sb = new StringBuilder();

                    if (detailed)
                    {
                        var customFields = string.Empty;
                        // With no custom properties registered, customFields stays empty and the
                        // select holds only the fixed detail columns.
                        if ((customGroupProps?.Count ?? 0) > 0)
                            customFields = ", " + String.Join(", ", customGroupProps.Select((o) => o.InternalName));

                        // Custom group columns are appended after the fixed detail fields, so the
                        // reader sees the fixed columns first in the order of
                        // groupDetailsSQLFields, followed by one column per custom property.
                        sb.Append("select " + groupDetailsSQLFields + customFields + " from " + wpcommon.ConfigurationFileManager.NorneniaDbSchema + DataAccess.TabNorneniaGroupref.TableName + " with (nolock) where ");
                    }
                    else
                    {
                        sb.Append("select " + groupPrincipalInfoSQLFields + " from " + wpcommon.ConfigurationFileManager.NorneniaDbSchema + DataAccess.TabNorneniaGroupref.TableName + " with (nolock) where ");
                    }

                    if (isNameSearch)
                    {
                        //always select lower groupname
                        sb.Append(Const.NameToLower  + " = " + select.AddParameterIn("@GroupFQDN", DbType.String, groupFQDN.ToLower(), 255));
                    }
                    else
                    {
                        // Only one criterion is used, checked in this order: guid, then email,
                        // then FQDN when the id is 0, then id. With groupId 0 and no other
                        // criterion, groupFQDN must not be null, or the ToLower call throws.
                        if (guid != null)
                            sb.Append(DataAccess.TabNorneniaGroupref.GUID + " = " + select.AddParameterIn("@guid", DbType.AnsiString, guid.ToString(), 128));
                        else if (groupEmail != null)
                            sb.Append(DataAccess.TabNorneniaGroupref.EMAILADDRESS + " = " + select.AddParameterIn("@mail", DbType.AnsiString, groupEmail.ToLower(), 500));
                        else if (groupId == 0)
                            sb.Append(Const.FqdnToLower + " = " + select.AddParameterInValue("@groupFQDN", groupFQDN.ToLower()));
                        else
                            sb.Append(DataAccess.TabNorneniaGroupref.GROUP_ID + " = " + select.AddParameterIn("@id", DbType.Int32, groupId));
                    }

                    select.CommandText = sb.ToString();
                    using (var reader = select.ExecuteReader())
                    {
                        // Only the first row is read. If the criterion matches more than one row,
                        // the rest are ignored and no error is raised.
                        if (reader.Read())
                        {
                            if (detailed)
                                userInfo = CreateGroupDetailsFromReader(reader, true);
                            else
                                userInfo = ReadPrincipalInfo(reader, PrincipalType.Group);
                        }
                        else
                        {
                            // Without mustExist, a missing group returns null rather than
                            // throwing. The Find* wrappers rely on this, and the Get* wrappers
                            // pass true to get the exception.
                            if (mustExist)
                            {
                                // The label and value follow the same precedence as the where
                                // clause, so the message names the criterion that was actually
                                // queried. For example, groupId 42 with no other input gives
                                // "Group (id 42) cannot be found."
                                var line = isNameSearch ? groupFQDN : guid != null ? guid.ToString() : groupEmail != null ? groupEmail : groupId == 0 ? groupFQDN : groupId.ToString();
                                var label = isNameSearch ? "name" : guid != null ? "guid" : groupEmail != null ? "email" : groupId == 0 ? "fqdn" : "id";
                                throw new GroupNotFoundException(string.Format("Group ({0} {1}) cannot be found.", label, line));
                            }
                        }
                    }
                }
            }

            return userInfo;
        }

        #endregion Private Authentication(LOGIN) Methods
    }
}
