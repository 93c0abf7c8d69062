/*
 * Exposes service operations that pass lookup, form and user-administration requests to the
 * search-box and user modules, and run SQL statements named by configuration keys. Most operations
 * first read CurrentNorneniaUser, then use its root or tenant-admin status and TenantId to decide
 * whether to refuse the call and which tenant to search. The three SqlExecutePredefined operations
 * share one path: check the statement id, load the text from AppSettings, build the command in
 * SqlExecutePredefined_SetupCommand, then turn DBNull into null. The principal listing operations
 * do their permission checks and then pass to GetUsersGroups, which does no checks of its own.
 */
using inPoint.Common;
using Microsoft.Win32.SafeHandles;
using Nornenia.API;
using Nornenia.Archive.Web;
using NameValue = Nornenia.Archive.Web.NameValue;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using SearchBoxCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Xml.Serialization;
using workplace.searchboxmodule;
using workplace.server.usermodule;

namespace Nornenia.WCF {    
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal {
        #region Generic Lookup Stuff

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<IDictionary<string, string>> GetLookupValues(int lookupRepositoryID, string keyword, string parentKeyword) {
            // Reads the caller once, because the same user object is passed to whichever lookup
            // overload runs.
            NorneniaUser currentNorneniaUser = CurrentNorneniaUser;
            DataTable results;
            // An empty or null parent keyword uses the three-argument search; otherwise the
            // overload that also takes parentKeyword and the fixed argument 50 is called.
            if (string.IsNullOrEmpty(parentKeyword))
                results = workplace.searchboxmodule.SearchBoxModule.GetServices().FindLookupTableRows(currentNorneniaUser, lookupRepositoryID, keyword);
            else
                results = workplace.searchboxmodule.SearchBoxModule.GetServices().FindLookupTableRows(currentNorneniaUser, lookupRepositoryID, keyword, parentKeyword, 50);
            // Sized to the row count up front, since each row yields exactly one dictionary.
            var list = new List<IDictionary<string, string>>(results.Rows.Count);
            foreach (DataRow row in results.Rows) {
                // Each row becomes a column name to text map; values go through ToString, so
                // DBNull cells come out as empty strings rather than null.
                var data = new Dictionary<string, string>();
                foreach (DataColumn column in results.Columns)
                    data.Add(column.ColumnName, row[column].ToString());

                list.Add(data);
            }

            // Returned as an array copy of the list.
            return list.ToArray();
        }

        #endregion

        #region Forms

        public SearchBoxCommon.BasicForm GetForm(int formID) {
            return SearchBoxModule.GetServices().GetForm(formID);
        }

        public int CreateForm(BasicForm form) {
            // The new form is tied to the caller's tenant; the caller cannot pick another tenant
            // through this call.
            return SearchBoxModule.GetServices().CreateForm(form, CurrentNorneniaUser.TenantId);
        }

        public void UpdateForm(BasicForm form) {
            SearchBoxModule.GetServices().UpdateForm(form);
        }

        public void DeleteForm(int formID) {
            SearchBoxModule.GetServices().DeleteForm(formID);
        }

        public List<BasicForm> ListFormsInfo() {
            // Lists only forms of type FormType2.Archive; ListFormsInfoWithXml uses the same
            // filter.
            return SearchBoxModule.GetServices().ListFormsInfo(FormType2.Archive);
        }

        public List<BasicForm> ListFormsInfoWithXml() {
            return SearchBoxModule.GetServices().ListFormsInfoWithXml(FormType2.Archive);
        }

        #endregion

        #region SQL Custom Statements
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public object SqlExecutePredefinedScalar(string statementId, NameValue[] arguments) {
            // Only AppSettings keys beginning with "SqlCustom" can be reached, so other
            // configuration entries can't be read out as statements; the check is case-sensitive.
            if (string.IsNullOrEmpty(statementId) || !statementId.StartsWith("SqlCustom")) {
                throw BuildSoapException("Invalid Request.");
            }

            //check for statement
            string stmt = ConfigurationManager.AppSettings[statementId];

            // A missing or empty setting is reported with the requested id, before any connection
            // is opened.
            if (string.IsNullOrEmpty(stmt)) {
                throw BuildSoapException(string.Format("Statement not found, statementId:{0}", statementId));
            }

            // Errors from here on go through CreateSoapException; the two checks above throw
            // before the try block and so are not wrapped again.
            try {
                // Both the connection and the command are disposed when the using blocks end,
                // including when the query throws.
                using (NorneniaDBConnection con = wpcommon.ConfigurationFileManager.NorneniaDbConnection) {
                    using (NorneniaDBCommand cmd = con.CreateCommand()) {
                        SqlExecutePredefined_SetupCommand(stmt, arguments, cmd);
                        // ExecuteScalar gives the first column of the first row; a database NULL
                        // is sent back as null.
                        return SqlExecutePredefined_GetValue(cmd.ExecuteScalar());
                    }
                }
            } catch (Exception ex) {
                throw CreateSoapException(ex);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int SqlExecutePredefinedNonQuery(string statementId, NameValue[] arguments) {
            if (string.IsNullOrEmpty(statementId) || !statementId.StartsWith("SqlCustom")) {
                throw BuildSoapException("Invalid Request.");
            }

            //check for statement
            string stmt = ConfigurationManager.AppSettings[statementId];

            if (string.IsNullOrEmpty(stmt)) {
                throw BuildSoapException(string.Format("Statement not found, statementId:{0}", statementId));
            }

            try {
                using (NorneniaDBConnection con = wpcommon.ConfigurationFileManager.NorneniaDbConnection) {
                    using (NorneniaDBCommand cmd = con.CreateCommand()) {
                        SqlExecutePredefined_SetupCommand(stmt, arguments, cmd);
                        // Returns the row count reported by ExecuteNonQuery.
                        return cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                throw CreateSoapException(ex);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NorneniaResultTable SqlExecutePredefinedReader(string statementId, NameValue[] arguments) {
            if (string.IsNullOrEmpty(statementId) || !statementId.StartsWith("SqlCustom")) {
                throw BuildSoapException("Invalid Request.");
            }

            //check for statement
            string stmt = ConfigurationManager.AppSettings[statementId];

            if (string.IsNullOrEmpty(stmt)) {
                throw BuildSoapException(string.Format("Statement not found, statementId:{0}", statementId));
            }

            try {
                // The table and its lists are created before the query runs, so a statement that
                // returns no rows still gives empty, non-null lists.
                NorneniaResultTable table = new NorneniaResultTable();
                table.ColumnNames = new List<string>();
                table.Values = new List<object[]>();

                using (NorneniaDBConnection con = wpcommon.ConfigurationFileManager.NorneniaDbConnection) {
                    using (NorneniaDBCommand cmd = con.CreateCommand()) {
                        SqlExecutePredefined_SetupCommand(stmt, arguments, cmd);
                        using (IDataReader rdr = cmd.ExecuteReader()) {
                            // Column names are read from the reader's schema before the first
                            // Read, so they are filled even when the result has no rows.
                            for (int i = 0; i < rdr.FieldCount; i++) {
                                table.ColumnNames.Add(rdr.GetName(i));
                            }

                            while (rdr.Read()) {
                                // A fresh array for each row is needed because GetValues fills the
                                // same buffer it is given, and each row is kept in the list.
                                object[] array = new object[rdr.FieldCount];
                                int nVaLuesCopied = rdr.GetValues(array);
                                // Turns each DBNull in the row into null, in place, using the same
                                // rule as the scalar operation.
                                SqlExecutePredefined_GetValues(ref array);
                                table.Values.Add(array);
                            }
                            rdr.Close();
                        }
                    }
                }
                return table;
            } catch (Exception ex) {
                throw CreateSoapException(ex);
            }
        }

        /// <summary>
        /// Turns the configured statement text into the command text, filling named markers such as
        /// {id} from the arguments.
        /// </summary>
        private void SqlExecutePredefined_SetupCommand(string stmt, NameValue[] arguments, NorneniaDBCommand cmd) {
            // With no arguments string.Format is skipped, so the text is used unchanged and any
            // braces in it stay as written.
            if (arguments != null && arguments.Length > 0) {
                object[] args = new object[arguments.Length];
                for (int i = 0; i < arguments.Length; i++) {
                    //replace each named parameter marker in the statement with its index,
                    //then fill the index with the command parameter
                    stmt = stmt.Replace("{" + arguments[i].Name + "}", "{" + i.ToString() + "}");
                    // Each argument is also added to the command as a parameter; its return value
                    // is what string.Format writes in place of the marker.
                    args[i] = cmd.AddParameterInValue(arguments[i].Name, arguments[i].Value);
                }
                // After the renaming, every brace pair must be an index marker or a doubled brace,
                // or string.Format throws a FormatException. That exception is wrapped by the
                // caller's catch block.
                stmt = string.Format(stmt, args);
            }

            cmd.CommandText = stmt;
        }

        /// <summary>
        /// Maps DBNull.Value to null and returns every other value unchanged, so clients get null
        /// instead of a DBNull instance.
        /// </summary>
        private object SqlExecutePredefined_GetValue(object value) {
            if (value == System.DBNull.Value) {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Rewrites the array slot by slot.
        /// </summary>
        private void SqlExecutePredefined_GetValues(ref object[] values) {
            for (int i = 0; i < values.Length; i++) {
                values[i] = SqlExecutePredefined_GetValue(values[i]);
            }
        }

        #endregion

        #region User Admin
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int UserAdminCreateGroup(string groupName, string description, string emailAddress, List<int> groupIds, List<int> userIds, String componentId, bool createPublic) {
            NorneniaUser currentUser = CurrentNorneniaUser;
            if (createPublic) {
                // Only root may create a public group; anyone may create a private one.
                if (!IsRoot(currentUser)) {
                    throw new NotAuthorizedException("You cannot create a public group.");
                }
            }

            // The owner is 0 only for a public group made by root, which is the only public case
            // that gets past the check above. Example: a non-root user with createPublic false
            // gets their own Id as owner, and Id.Value throws if that Id has no value.
            int ownerUserId = (!createPublic || !IsRoot(currentUser)) ? currentUser.Id.Value : 0;

            var details = new GroupDetails {
                Description = description,
                DisplayName = groupName,
                Email = emailAddress,
                GroupName = groupName,
                PrincipalSource = PrincipalSource.Local,
                PrincipalType = PrincipalType.Group,
                OwnerUserId = ownerUserId,
                TenantId = currentUser.TenantId
            };
            // Computed after the other fields are set, because GetCalculatedFQDN reads from the
            // same details object.
            details.Name = GroupDetails.GetCalculatedFQDN(details);
            // Group creation and member adds are passed in one call, with the caller and
            // componentId passed along.
            return workplace.server.usermodule.UserModule.instance().manager().AddGroupWithMembers(currentUser, details, userIds, groupIds, componentId);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<int> UserAdminSearchGroupByContains(List<int> userIDs) //this needs to return list of group ids
        {
            // Passes the user id list through unchanged.
            return workplace.server.usermodule.UserModule.GetServices().SearchGroupByContains(userIDs);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<UserInfo> UserAdminSearchUsers(string searchPattern) {
            NorneniaUser currentUser = CurrentNorneniaUser;
            bool currentUserIsRoot = IsRoot(currentUser);

            // Root searches across all tenants, shown by a null tenant id; any other caller is
            // limited to their own tenant.
            int? tenantIDSearch = !currentUserIsRoot ? (int?)currentUser.TenantId : null;

            // Custom fields, id filters, change dates and deleted states are all left out of this
            // simple search.
            var users = Manager.SearchUsersDetails(searchPattern, includeCustomFields: false, optionalTenantId: tenantIDSearch, includeIds: null, lastUpdateAfter: null, includeDeleted: null);

            return users.Select(user => UserInfo.FromUserDetails(user)).ToList();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public TenantUserDetails UserAdminListUsers(int tenantId, string searchCriteria = "%") {
            NorneniaUser currentUser = CurrentNorneniaUser;
            bool currentUserIsRoot = IsRoot(currentUser);
            bool currentUserIsPortalAdmin = Manager.IsTenantAdmin(currentUser);

            // Callers must be root or tenant admins.
            if (!currentUserIsRoot) {
                if (!currentUserIsPortalAdmin)
                    throw new NotAuthorizedException("Only root and portal admins can call this operation.");
            }

            // A non-root caller who names a tenant other than 0 must belong to that tenant.
            if (!currentUserIsRoot && tenantId != 0) {
                if (currentUser.TenantId != tenantId) {
                    throw new NotAuthorizedException("Users can only retrieve users from their own tenant (TenantId:" + currentUser.TenantId + ").");
                }
            }
            var users = Manager.SearchUsers(searchCriteria, tenantId);

            // User-to-group references for the same tenant, passed null and true as the other two
            // arguments.
            var refs = this.norneniaDbAccess.Value.GetUserGroupRef(tenantId, null, true);

            var result = new TenantUserDetails {
                Users = (users == null) ? null : users.Select(u => new PrincipalInfo(u)).ToList(),
                References = refs
            };

            return result;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<GroupInfo> UserAdminSearchPublicGroups(string searchPattern) {
            NorneniaUser currentUser = CurrentNorneniaUser;
            bool currentUserIsRoot = IsRoot(currentUser);

            // Root searches tenant 0 and others their own tenant, so the nullable always holds a
            // value and .Value below does not throw.
            int? tenantIDSearch = (!currentUserIsRoot) ? (int?)currentUser.TenantId : 0;

            // Uses the module's SearchGroups_old with no second filter; the result is returned as
            // the module gives it.
            var groups = workplace.server.usermodule.UserModule.instance().manager().SearchGroups_old(searchPattern, null, tenantIDSearch.Value);

            return groups;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public TenantGroupDetails UserAdminListGroups(int tenantId, string searchCriteria = "%", bool includePrivateGroups = false) {
            // Rejected before any permission check, so even root gets this error when asking for
            // private groups.
            if (includePrivateGroups) {
                throw new ArgumentException($"{nameof(includePrivateGroups)} is not supported");
            }

            NorneniaUser currentUser = CurrentNorneniaUser;
            bool currentUserIsRoot = IsRoot(currentUser);
            bool currentUserIsPortalAdmin = Manager.IsTenantAdmin(currentUser);

            // Same permission rules as UserAdminListUsers: root, or a tenant admin.
            if (!currentUserIsRoot && !currentUserIsPortalAdmin) {
                throw new NotAuthorizedException("Only root and portal admins can call this operation");
            }

            if (!currentUserIsRoot && tenantId != 0) {
                if (currentUser.TenantId != tenantId) {
                    throw new NotAuthorizedException($"Users can only retrieve groups from their own tenant (TenantId:{currentUser.TenantId}).");
                }
            }

            var groups = Manager.SearchGroups(searchCriteria, tenantId);

            // Group-to-group references for the tenant, with the same null and true arguments as
            // the user listing.
            var refs = this.norneniaDbAccess.Value.GetGroupGroupRef(tenantId, null, true);

            var result = new TenantGroupDetails {
                Groups = groups.Select(group => new PrincipalInfo(group)).ToList(),
                References = refs
            };

            return result;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        [Obsolete("This method should now be called from inPoint.Core via AdminAPI.Users.FindPrincipals()")]
        public PrincipalSearchResult UserAdminListPrincipals(int tenantId, PrincipalSearchOptions searchOptions) {
            NorneniaUser currentUser = CurrentNorneniaUser;
            bool currentUserIsRoot = IsRoot(currentUser);
            bool currentUserIsPortalAdmin = Manager.IsTenantAdmin(currentUser);

            // Checks the same permissions as the other admin listings before passing the tenant
            // through to GetUsersGroups.
            if (!currentUserIsRoot) {
                if (!currentUserIsPortalAdmin)
                    throw new NotAuthorizedException("Only root and portal admins can call this operation");
            }

            if (!currentUserIsRoot && tenantId != 0) {
                if (currentUser.TenantId != tenantId) {
                    throw new NotAuthorizedException($"Users can only retrieve groups from their own tenant (TenantId:{currentUser.TenantId}).");
                }
            }

            return GetUsersGroups(tenantId, searchOptions);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public PrincipalSearchResult UserListPrincipals(PrincipalSearchOptions searchOptions) {
            // The comparison with true handles the bool? from ?., so null options or false pass.
            // Only admin listings may ask for external info. A null searchOptions still fails
            // later in GetUsersGroups.
            if (true == searchOptions?.IncludeExternalInfo) {
                throw new NotAuthorizedException("Only root and portal admins can call this operation.");
            }

            // The tenant always comes from the caller, so this operation cannot reach other
            // tenants.
            return GetUsersGroups(CurrentNorneniaUser.TenantId, searchOptions);
        }

        /// <summary>
        /// Builds the principal result for a tenant with no permission checks of its own; callers
        /// check first. searchOptions must not be null. Users and groups are filled separately,
        /// each only when its include flag is set, so a part not asked for stays at its default.
        /// </summary>
        public PrincipalSearchResult GetUsersGroups(int tenantId, PrincipalSearchOptions searchOptions) {
            var result = new PrincipalSearchResult();

            if (searchOptions.IncludeUsers) {
                // Each step runs inside a NorneniaStopWatch scope given _log and a label naming
                // the option that enabled it.
                using (new NorneniaStopWatch(_log, $"GetUsersGroups# {nameof(searchOptions)}.{nameof(searchOptions.IncludeUsers)} = {searchOptions.IncludeUsers}")) {
                    // A null result becomes an empty list, so the filtering, FillExternalInfo and
                    // the reference lookup below never get null.
                    result.Users = Manager.SearchUsersDetails(
                        searchOptions.SearchCriteria,
                        searchOptions.IncludeCustomFields,
                        tenantId,
                        searchOptions.IDs,
                        searchOptions.IncludeAfter,
                        searchOptions.DeletedStates)
                        ?? new List<UserDetails>();
                }

                // Applied on top of the search's own id filter; the result keeps the search order,
                // not the order of IDs.
                if (searchOptions.IDs?.Any() == true) {
                    //the order of the users is not necessarily the same order as the search array.
                    result.Users = result.Users.Where(u => searchOptions.IDs.Contains(u.Id)).ToList();
                }

                if (searchOptions.IncludeExternalInfo) {
                    using (new NorneniaStopWatch(_log, $"GetUsersGroups# {nameof(searchOptions)}.{nameof(searchOptions.IncludeExternalInfo)} = {searchOptions.IncludeExternalInfo}")) {
                        // Adds external data to the user objects already in the list.
                        this.FillExternalInfo(result.Users);
                    }
                }

                if (searchOptions.IncludeReferences) {
                    using (new NorneniaStopWatch(_log, $"GetUsersGroups# {nameof(searchOptions)}.{nameof(searchOptions.IncludeReferences)} = {searchOptions.IncludeReferences}")) {
                        // References are looked up only for the users that survived the filtering
                        // above, so turning filters off widens this query too.
                        result.UserReferences = this.norneniaDbAccess.Value.GetUserGroupRef(tenantId, result.Users.Select(u => u.Id).ToArray());
                    }
                }

            }

            if (searchOptions.IncludeGroups) {
                using (new NorneniaStopWatch(_log, $"GetUsersGroups# {nameof(searchOptions)}.{nameof(searchOptions.IncludeGroups)} = {searchOptions.IncludeGroups}")) {
                    // Uses the same criteria, custom fields, ids and deleted states as the user
                    // search, but with no IncludeAfter date.
                    result.Groups = Manager.SearchGroupsDetails(
                        searchOptions.SearchCriteria,
                        searchOptions.IncludeCustomFields,
                        tenantId,
                        searchOptions.IDs,
                        searchOptions.DeletedStates)
                        ?? new List<GroupDetails>();

                    // Same id re-filter as for users, again keeping the search order.
                    if (searchOptions.IDs?.Any() == true) {
                        //the order of the groups is not necessarily the same order as the search array.
                        result.Groups = result.Groups.Where(g => searchOptions.IDs.Contains(g.Id)).ToList();
                    }

                    // Unlike the user part, this reference lookup runs inside the groups stopwatch
                    // scope, so the outer timing includes it.
                    if (searchOptions.IncludeReferences) {
                        using (new NorneniaStopWatch(_log, $"GetUsersGroups# {nameof(searchOptions)}.{nameof(searchOptions.IncludeReferences)} = {searchOptions.IncludeReferences}")) {
                            // Group references cover only the groups kept after filtering.
                            result.GroupReferences = this.norneniaDbAccess.Value.GetGroupGroupRef(tenantId, result.Groups.Select(g => g.Id).ToArray());
                        }
                    }
                }
            }

            // When neither include flag is set, this is an empty, freshly built result.
            return result;
        }

        #endregion
    }

}
