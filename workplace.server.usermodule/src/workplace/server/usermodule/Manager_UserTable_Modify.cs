/*
 * Stores and removes per-user state for the user module: deletion flags on user rows with an audit
 * entry, per-tenant binary user data keyed by user and page ID, and access links in the main
 * database. Each user-data method first calls ResolveTenantConnection to get a connection and the
 * table name for a tenant. It then builds a parameterized command whose SQL comes either from
 * resource strings or from the delete builder. It disposes the connection and command when done.
 * In the delete methods, a null user ID addresses rows whose userId column is NULL rather than any
 * particular user.
 */
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Ixvavik.Auditing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using wpcommon;

namespace workplace.server.usermodule
{
    using WPCommon = workplace.AccessControlCommon;
    public partial class Manager
    {
        /// <summary>
        /// Marks the specified users deleted in the USER table
        /// </summary>
        /// <param name="userIDs"></param>
        public void DeleteUsers(IEnumerable<int> userIDs)
        {
            dataAccess.DeleteUsers(userIDs);
        }

        /// <summary>
        /// Sets the deletion state of a single user
        /// </summary>
        public bool SetUserDeleteState(NorneniaUser currentUser, int? userID, Guid? guid, string userName, UserDeletionState newState)
        {
#pragma warning disable CA2000 // false positive

            // Returns true only when the update affects exactly one row; no matching row or more
            // than one matching row both give false.
            using (NorneniaDBConnection connection = DataAccess.GetConnection())
            using (var cmd = connection.CreateCommand())
#pragma warning restore CA2000 // false positive
            {
                #region setup command

                // sqlParameterName is the column matched in the WHERE clause and parameter is the
                // placeholder name returned by AddParameterIn; parameterValue is reused as the
                // subject of the audit record.
                string sqlParameterName;
                string parameter;
                object parameterValue;
                // The first available key wins: userID over guid, and userName only when both are
                // null, so a caller passing several keys is matched by user ID.
                if (userID.HasValue)
                {
                    sqlParameterName = "ID";
                    parameterValue = userID.Value;
                    parameter = cmd.AddParameterIn(sqlParameterName, DbType.Int32, parameterValue);
                }
                else if (guid.HasValue)
                {
                    sqlParameterName = "GUID";
                    // Format "N" gives the 32 hex digits without hyphens, so the GUID column is
                    // compared against that form, not the hyphenated one.
                    parameterValue = guid.Value.ToString("N");
                    parameter = cmd.AddParameterIn(sqlParameterName, DbType.AnsiString, parameterValue, 128);
                }
                else
                {
                    sqlParameterName = "USERNAME";
                    parameterValue = userName;
                    parameter = cmd.AddParameterIn(sqlParameterName, DbType.String, parameterValue);
                }

                // Placeholders are {0} schema, {1} the DELETED value parameter, {2} the key column
                // name and {3} the key parameter; the DELETED parameter is added inline while
                // formatting.
                cmd.CommandText = string.Format(Properties.Resources.SqlUsersSetDeleted,
                                                wpcommon.ConfigurationFileManager.NorneniaDbSchema,
                                                cmd.AddParameterIn("DELETED", DbType.Int32, (int)newState),
                                                sqlParameterName,
                                                parameter);
                #endregion

                // Moving to Prepared is audited as UserDelete and any other state as
                // UserSetDeleted; both messages append "DELETED=" and the integer value of the new
                // state. currentUser.Id must have a value or .Value throws.
                if (newState == UserDeletionState.Prepared)
                {
                    DBAuditModule.Write(currentUser.Id.Value, AuditSource.AccessControlWeb, Ixvavik.Auditing.Action.UserDelete, parameterValue, AppResources.ResourceStrings.audit_user_delete + Environment.NewLine + "DELETED=" + ((int)newState).ToString(), null);
                }
                else
                {
                    DBAuditModule.Write(currentUser.Id.Value, AuditSource.AccessControlWeb, Ixvavik.Auditing.Action.UserSetDeleted, parameterValue, AppResources.ResourceStrings.audit_user_delete + Environment.NewLine + "DELETED=" + ((int)newState).ToString(), null);
                }

                // The audit entry is written before the update runs, so it is recorded even when
                // the update matches no row and the method returns false.
                int i = cmd.ExecuteNonQuery();

                return i == 1;
            }
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any code that calls it fails to compile.
        /// </summary>
        [Obsolete("only used by obsolete ASPX - remove?", true)]
        public bool UpdateUser(WPCommon.UserGroup user)
        {
            using (NorneniaDBConnection connection = DataAccess.GetConnection())
            using (IDbTransaction tran = connection.BeginTransaction())
            using (var cmd = dataAccess.CmdUpdateUser(connection))
            {
                // The command must join the transaction; otherwise the update would run outside it
                // and Commit would not cover it.
                cmd.Transaction = tran;
                try
                {
                    #region command params
                    cmd.ParametersNornenia[SqlParameter.UserName.UserID].Value = user.userGroupID;
                    cmd.ParametersNornenia[SqlParameter.UserName.Name].Value = user.fullName;
                    cmd.ParametersNornenia[SqlParameter.UserName.Description].Value = user.userGroupDescription;
                    cmd.ParametersNornenia[SqlParameter.UserName.EMail].Value = user.email;
                    #endregion

                    cmd.ExecuteNonQuery();

                    // The audit text comes from the LogResource resource set in the current UI
                    // culture, and the audited user ID is the modified user's own ID.
                    ResourceManager rm = new ResourceManager(GetType().Namespace + ".Properties.LogResource", System.Reflection.Assembly.GetAssembly(GetType()));
                    String logStr = rm.GetString("audit_user_modify", System.Threading.Thread.CurrentThread.CurrentUICulture);
                    DBAuditModule.Write(user.userGroupID, AuditSource.AccessControlWeb, Ixvavik.Auditing.Action.UserModify, user.userGroupID.ToString() ?? "", logStr, null);
                    // Commit comes last, after the audit write; if the update or the audit throws,
                    // the catch logs the error and returns false, and the transaction is disposed
                    // without commit.
                    tran.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    wpcommon.Logger.Log.Error("Nornenia user update failed", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Tenant IDs of 1 or below, including 0 and negatives, map to the main connection and the
        /// tenant-1 table under the main schema. Higher IDs use the schema and connection from that
        /// tenant's GetTenantConfig. The caller disposes the returned connection.
        /// </summary>
        NorneniaDBConnection ResolveTenantConnection(int tenantId, out string tableName)
        {
            if (tenantId <= 1)
            {
                tableName = DataAccess.UserDataBuildTableName(1, ConfigurationFileManager.NorneniaDbSchema);
                return ConfigurationFileManager.NorneniaDbConnection;
            }

            var tenant = GetTenantConfig(tenantId);
            tableName = DataAccess.UserDataBuildTableName(tenantId, tenant.DBScheme);
            return tenant.GetDBConnection();
        }
        public byte[] GetUserPrivateData(int tenantId, int userId, string pageId)
        {
#pragma warning disable CA2000 // false positive
            // Selects the private data of one user and page; the scalar result is converted with
            // null passed as the fallback value.
            using (var conn = ResolveTenantConnection(tenantId, out var tableName))
            {
                var cmd = conn.CreateCommand();
#pragma warning restore CA2000 // false positive
                try
                {
                    cmd.CommandText = string.Format(Properties.Resources.UserData_SelectUserPrivateData, tableName, cmd.AddParameterIn("userId", DbType.Int32, userId), cmd.AddParameterIn("pageId", DbType.AnsiString, pageId));
                    return cmd.ExecuteScalar().ConvertValue<byte[]>(null);
                }
                finally
                {
                    cmd?.Dispose();
                }
            }
        }
        public byte[] GetUserData(int tenantId, int? userId, string pageId)
        {
#pragma warning disable CA2000 // false positive
            using (var conn = ResolveTenantConnection(tenantId, out var tableName))
            {
                var cmd = conn.CreateCommand();
#pragma warning restore CA2000 // false positive
                try
                {
                    // The first format argument is a SQL literal chosen by provider, NULL on
                    // Oracle and 0 otherwise, placed ahead of the table name; userId may be null
                    // and is still bound as an Int32 parameter.
                    cmd.CommandText = string.Format(Properties.Resources.UserData_SelectUserData, cmd.IsOracle ? "NULL" : "0", tableName, cmd.AddParameterIn("userId", DbType.Int32, userId), cmd.AddParameterIn("pageId", DbType.AnsiString, pageId));
                    return cmd.ExecuteScalar().GetValue<byte[]>(null);
                }
                finally
                {
                    cmd?.Dispose();
                }
            }
        }
        public void SetUserData(int tenantId, int? userId, string pageId, byte[] data)
        {
            using (var conn = ResolveTenantConnection(tenantId, out var tableName))
            using (var cmd = conn.CreateCommand())
            {
                var sb = new System.Text.StringBuilder();
                // On Oracle the statements are enclosed between the UserData_Update1 and
                // UserData_Update6 fragments; other providers get the two statements back to back
                // in one command text.
                if (cmd.IsOracle) sb.AppendLine(Properties.Resources.UserData_Update1);

                // The binary parameter size is int.MaxValue, so the declared parameter size does
                // not limit the payload.
                var paramData = cmd.AddParameterIn("data", DbType.Binary, data, int.MaxValue);
                var paramPageId = cmd.AddParameterIn("pageId", DbType.AnsiString, pageId);
                // With a user ID, Update2 and Update3 get table, page and user parameters (Update3
                // also the data); without one, Update4 and Update5 get only table and page
                // (Update5 also the data).
                if (userId != null)
                {
                    var paramUserId = cmd.AddParameterIn("userId", DbType.Int32, userId);
                    sb.AppendFormat(Properties.Resources.UserData_Update2, tableName, paramPageId, paramUserId);
                    sb.AppendFormat(Properties.Resources.UserData_Update3, tableName, paramPageId, paramUserId, paramData);
                }
                else
                {
                    sb.AppendFormat(Properties.Resources.UserData_Update4, tableName, paramPageId);
                    sb.AppendFormat(Properties.Resources.UserData_Update5, tableName, paramPageId, paramData);
                }

                if (cmd.IsOracle) sb.AppendLine(Properties.Resources.UserData_Update6);
                cmd.CommandText = sb.ToString();
                int i = cmd.ExecuteNonQuery();
            }
        }

        public void ClearUserData(int tenantId, int userId)
        {
            using (var conn = ResolveTenantConnection(tenantId, out var tableName))
            using (var cmd = conn.CreateCommand()) // /!\ LEGACY schema issue
            {
                // ClearUserData2 is formatted with the user ID placeholder only; the tenant
                // tableName is not passed to it, although the connection is the tenant's.
                cmd.FormatCommandText(Properties.Resources.ClearUserData2, cmd.AddParameterIn("userId", DbType.Int32, userId));
                cmd.ExecuteNonQuery();
            }
        }

        public void ClearUserData(int tenantId, int? userId, string pageId)
        {
            using (var conn = ResolveTenantConnection(tenantId, out var tableName))
            using (var cmd = conn.CreateDelete(null, tableName))
            {
                // A null userId matches only rows whose userId is NULL, not all users; a null or
                // empty pageId adds no page condition, so every page of that user is deleted.
                if (userId != null)
                    cmd.AddConditionEqual("userId", DbType.Int32, userId);
                else
                    cmd.AddConditionString("userId IS NULL");
                if (!string.IsNullOrEmpty(pageId))
                    cmd.AddConditionEqual("pageId", DbType.AnsiString, pageId);
                cmd.Execute();
            }
        }

        public void ClearUserDataWithPrefix(int tenantId, int? userId, string prefix)
        {
            using (var conn = ResolveTenantConnection(tenantId, out var tableName))
            using (var cmd = conn.CreateDelete(null, tableName))
            {
                if (userId != null)
                    cmd.AddConditionEqual("userId", DbType.Int32, userId);
                else
                    cmd.AddConditionString("userId IS NULL");
                // Example: prefix "cfg." becomes "cfg.%" with size 5, the prefix length plus one
                // for the appended wildcard. A null prefix throws at prefix.Length.
                cmd.AddConditionOther("pageId", "LIKE", DbType.AnsiString, prefix + "%", prefix.Length + 1);
                int i = cmd.Execute();
            }
        }

        /// <summary>
        /// Clears all user data with pageId starting with prefix- for any user in the tenant!
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="prefix"></param>
        public void ClearAnyUserDataWithPrefix(int tenantId, string prefix)
        {
            using (var conn = ResolveTenantConnection(tenantId, out var tableName))
            using (var cmd = conn.CreateDelete(null, tableName))
            {
                // No user condition is added, so matching rows of every user are deleted,
                // including rows with a NULL userId.
                cmd.AddConditionOther("pageId", "LIKE", DbType.AnsiString, prefix + "%", prefix.Length + 1);
                int i = cmd.Execute();
            }
        }

        /// <summary>
        /// Clears the data with the specified key for any user in the tenant
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="key"></param>
        public void ClearAnyUserData(int tenantId, string key)
        {
            using (var conn = ResolveTenantConnection(tenantId, out var tableName))
            using (var cmd = conn.CreateDelete(null, tableName))
            {
                // Exact match on pageId only, so the key is removed for all users of the tenant at
                // once.
                cmd.AddConditionEqual("pageId", DbType.AnsiString, key);
                int i = cmd.Execute();
            }
        }

        /// <summary>
        /// Deletes only the user's LINK rows of type Access; links of other types remain.
        /// </summary>
        public void ClearUserElementLinks(int userId)
        {
            // This works on the main Nornenia database, whatever the tenant.
            using (var conn = ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd = conn.CreateDelete(null, $"{ConfigurationFileManager.NorneniaDbSchemaDot}LINK"))
            {
                if (string.IsNullOrEmpty(userId.ToString()))
                    throw new ApplicationException("ClearUserElementLinks was called with empty USERID- refusing to clear everything");
                cmd.AddConditionEqual("USERID", DbType.Int32, userId);
                cmd.AddConditionEqual("TYPE", DbType.Int32, Nornenia.Archive.API.LinkType.Access);
                var i = cmd.Execute();
            }
        }
    }

}
