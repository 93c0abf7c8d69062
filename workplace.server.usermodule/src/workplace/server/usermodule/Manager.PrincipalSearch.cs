/*
 * Looks up users in the user table with an SQL query built as text and returns each row as a
 * PrincipalInfo or, for the long column list, as a UserDetails. SearchPrincipals picks one of two
 * select lists, adds optional date, tenant and deletion filters, always filters on display name,
 * and hands each row to the reader that matches the chosen list. ReadPrincipalInfo reads by
 * position and ReadUserDetails by column name, and both use PrincipalInfo.GetPrincipalSource.
 * SetUserDeletedState runs one prepared update per user id and commits once after the loop.
 */
using Nornenia;
using Nornenia.API;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using log4net;
using wpcommon;
using workplace.AccessControlCommon;
using Nornenia.Common;
using System.Data.SqlTypes;
using workplace.server.usermodule.ADSynchronisation;

namespace workplace.server.usermodule
{
    public partial class Manager
    {
        /// <summary>
        /// A null or empty tenantUsedIds or deletions array adds no filter. tenantId and
        /// tenantUsedIds both apply when given, joined with "and", so a tenantId outside the list
        /// gives no rows. With no matching rows the result is an empty list.
        /// </summary>
        private static List<IPrincipalInfo> SearchPrincipals(bool isUetrUsedInAnyView, string nameFilter, bool updateADperiod, int? tenantId = null, int[] tenantUsedIds = null, DateTime? updatedSince = null, UserDeletionState[] deletions = null, Nornenia.DB.DBAccess.NorneniaDBConnection dBConnection = null, IDbTransaction transaction = null)
        {
            List<IPrincipalInfo> principalInfos = new List<IPrincipalInfo>();
            // Replaces a null or empty filter with the value from GetEscapedEmptyNameFilter, so
            // the final "like" condition always has a pattern to bind.
            if (String.IsNullOrEmpty(nameFilter))
            {
                nameFilter = GetEscapedEmptyNameFilter();
            }

            using (var dbContext = ConfigurationFileManager.CreateOrShareConnection(dBConnection, transaction, false))
            {
                StringBuilder sb = new StringBuilder();
                if (isUetrUsedInAnyView)
                {
                    string usedCn = string.Empty;
                    // Appends each custom property name as an extra column, so names A and B give
                    // ",A,B". ReadUserDetails later reads these columns by the same names. With
                    // "?." a null list adds nothing, the same as an empty one.
                    if (customUserProps?.Count > 0)
                        usedCn = "," + String.Join(",", customUserProps.Select(t => t.Name));
                    // The long list wraps display name, GUID and LDAP path in isnull to '' and
                    // aliases each to its own column name, because ReadUserDetails finds every
                    // value by name.
                    sb.Append($" select {DataAccess.TabNorneniaUser.ID},isnull(d.{DataAccess.TabNorneniaUserDisplay.DISPLAY_NAME.Name},'') {DataAccess.TabNorneniaUserDisplay.DISPLAY_NAME.Name}," +
                        $" {DataAccess.TabNorneniaUser.DELETED},{DataAccess.TabNorneniaUser.TENANT_ID}," +
                        $" f.{DataAccess.TabNorneniaUserExternal.FULL_NAME},f.{DataAccess.TabNorneniaUserExternal.EMAIL},f.{DataAccess.TabNorneniaUserExternal.FIRST_NAME},f.{DataAccess.TabNorneniaUserExternal.LAST_NAME},f.{DataAccess.TabNorneniaUserExternal.DESCRIPTION},f.{DataAccess.TabNorneniaUserExternal.EXTERN_ID},f.{DataAccess.TabNorneniaUserExternal.LAST_AD_UPDATE}," +
                        $" isnull(g.{DataAccess.TabNorneniaUserGuid.GUID},'') {DataAccess.TabNorneniaUserGuid.GUID},{DataAccess.TabNorneniaUser.HIDDEN},isnull(f.{DataAccess.TabNorneniaUserExternal.LDAP_PATH},'') {DataAccess.TabNorneniaUserExternal.LDAP_PATH},{DataAccess.TabNorneniaUser.NAME} {usedCn}" +
                        $" from {wpcommon.ConfigurationFileManager.NorneniaDbSchema}.{DataAccess.TabNorneniaUser.TableName} ");

                }
                else
                {
                    // Keeps the order ReadPrincipalInfo reads by position: 0 ID, 1 NAME, 2 NAME
                    // aliased as the display-name column, 3 DELETED, 4 TENANT_ID, 5 HIDDEN, 6
                    // GUID, 7 NAME. Reordering these columns changes what each index returns.
                    sb.Append($" select {DataAccess.TabNorneniaUser.ID},{DataAccess.TabNorneniaUser.NAME},{DataAccess.TabNorneniaUser.NAME} {DataAccess.TabNorneniaUserDisplay.DISPLAY_NAME.Name}," +
                        $" {DataAccess.TabNorneniaUser.DELETED},{DataAccess.TabNorneniaUser.TENANT_ID}," +
                        $" {DataAccess.TabNorneniaUser.HIDDEN},isnull(g.{DataAccess.TabNorneniaUserGuid.GUID},'') {DataAccess.TabNorneniaUserGuid.GUID},{DataAccess.TabNorneniaUser.NAME} from {wpcommon.ConfigurationFileManager.NorneniaDbSchema}.{DataAccess.TabNorneniaUser.TableName} ");
                }
                using (var cmd = dbContext.Connection.CreateCommand(dbContext.Transaction))
                {
                    // Only the bound filter is lower-cased; the display-name column is compared as
                    // stored.
                    nameFilter = nameFilter.ToLower();

                    if (updatedSince != null)
                    {
                        if (updatedSince < (DateTime)SqlDateTime.MinValue) updatedSince = (DateTime)SqlDateTime.MinValue; // limit date to mssql min datetime value
                        if (updatedSince > (DateTime)SqlDateTime.MaxValue) updatedSince = (DateTime)SqlDateTime.MaxValue; // limit date to mssql max datetime value
                        // Every later condition starts with "and", so a "where" is always written,
                        // here or in the else below.
                        sb.Append($" where {DataAccess.TabNorneniaUser.MTIME} > {cmd.AddParameterIn("updatedSince", DbType.DateTime, updatedSince.Value)} ");

                    }
                    else
                        sb.Append(" where 1=1 ");
                    // "?.Any() == true" is false for both null and empty, and either one skips the
                    // tenant list condition.
                    if (tenantUsedIds?.Any() == true)
                        sb.Append(" and d." + DataAccess.TabNorneniaUserDisplay.TENANT_ID + DBUtility.GetListConditionForIN(dbContext.Connection, dbContext.Transaction, tenantUsedIds));
                    if (tenantId != null)
                        sb.Append($" and d.{DataAccess.TabNorneniaUserDisplay.TENANT_ID} = {cmd.AddParameterIn("tenantId", DbType.Int32, tenantId.Value)} ");
                    // Each deletion state goes into the IN list as its int value.
                    if (deletions?.Any() == true)
                        sb.Append("and " + DataAccess.TabNorneniaUser.DELETED + DBUtility.GetListConditionForIN(dbContext.Connection, dbContext.Transaction, deletions.Select(deletion => (int)deletion).ToArray()));
                    // Always written last, so a call with no other filter runs "where 1=1 and" the
                    // display-name "like" condition.
                    sb.AppendFormat(" and d.{0} like {1} ", DataAccess.TabNorneniaUserDisplay.DISPLAY_NAME, cmd.AddParameterIn("namefilter", DbType.String, nameFilter));
                    cmd.CommandText = sb.ToString();
                    using (var dr = cmd.ExecuteReader())
                    {
                        // Adds one list entry per row, in the order the reader returns them.
                        while (dr.Read())
                        {
                            // The flag that chose the column list also chooses the reader, which
                            // keeps name-based and position-based reads matched to their select.
                            if (isUetrUsedInAnyView)
                                principalInfos.Add(ReadUserDetails(dr, updateADperiod));
                            else
                                principalInfos.Add(ReadPrincipalInfo(dr, PrincipalType.User));
                        }
                    }
                }
            }
            return principalInfos;
        }
        /// <summary>
        /// Reads columns by position: 0 id, 2 display name, 3 deleted, 4 tenant, 5 hidden, 6
        /// principal-source text, 7 name. The short select fills all of these positions.
        /// </summary>
        private static PrincipalInfo ReadPrincipalInfo(IDataReader reader, PrincipalType principalType)
        {
            // Position 6 is the GUID column of the short select, set to '' by isnull when there is
            // none.
            var text = DBAccess.GetValue<string>(reader, 6, "");
            var userItem = new PrincipalInfo
            {
                Id = DBAccess.ConvertValue(reader, 0, 0),
                Name = DBAccess.GetValue(reader, 7, ""),
                DisplayName = DBAccess.ConvertValue(reader, 2, ""),
                Deleted = (UserDeletionState)DBAccess.ConvertValue(reader, 3, 0),
                TenantId = DBAccess.ConvertValue(reader, 4, 0),
                Hidden = DBAccess.ConvertValue(reader, 5, false),
                PrincipalType = principalType,
            };
            // Set after construction because GetPrincipalSource needs the Name read above.
            userItem.PrincipalSource = PrincipalInfo.GetPrincipalSource(principalType, text, userItem.Name);
            return userItem;
        }

        /// <summary>
        /// Reads the long select by column name. DELETED defaults to a short 0 and LAST_AD_UPDATE
        /// to DateTime.MinValue when a value is missing. Custom properties are copied only when
        /// updateADperiod is true and the source is ADSync or ADSyncSidHistory.
        /// </summary>
        private static UserDetails ReadUserDetails(IDataReader reader, bool updateADperiod)
        {
            var text = DBAccess.GetValue<string>(reader, DataAccess.TabNorneniaUserGuid.GUID.Name, "");
            var  userItem = new UserDetails
            {
                Id = DBAccess.ConvertValue(reader, DataAccess.TabNorneniaUser.ID.Name, 0),
                Name = DBAccess.GetValue(reader, DataAccess.TabNorneniaUser.NAME.Name, ""),
                FullName = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserExternal.FULL_NAME.Name, ""),
                Email = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserExternal.EMAIL.Name, ""),
                FirstName = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserExternal.FIRST_NAME.Name, ""),
                LastName = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserExternal.LAST_NAME.Name, ""),
                Description = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserExternal.DESCRIPTION.Name, ""),
                TenantId = DBAccess.ConvertValue(reader, DataAccess.TabNorneniaUser.TENANT_ID.Name, 0),
                Deleted = (UserDeletionState)DBAccess.ConvertValue(reader, DataAccess.TabNorneniaUser.DELETED.Name, (short)0),
                DisplayName = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserDisplay.DISPLAY_NAME.Name),
                Hidden = DBAccess.ConvertValue(reader, DataAccess.TabNorneniaUser.HIDDEN.Name, false),
                LdapPath = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserExternal.LDAP_PATH.Name),
                Sid = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserExternal.EXTERN_ID.Name),
                LastAdUpdate = DBAccess.GetValue(reader, DataAccess.TabNorneniaUserExternal.LAST_AD_UPDATE.Name, DateTime.MinValue),
                PrincipalType = PrincipalType.User
            };
            // The query turns a missing GUID into '', so empty text leaves Guid unset. Text that
            // is not a valid GUID makes new Guid throw FormatException.
            if (!String.IsNullOrEmpty(text))
            {
                userItem.Guid = new Guid(text);
            }
            userItem.PrincipalSource = PrincipalInfo.GetPrincipalSource(userItem.PrincipalType, text, userItem.Name);
           
            // Only logged: a user with no first or last name is still returned.
            if (string.IsNullOrEmpty(userItem.FirstName) || string.IsNullOrEmpty(userItem.LastName))
                log.Info($"User item {userItem.Name} ({userItem.Id}) has no first or lastname.");

            if (updateADperiod)
                if ((userItem.PrincipalSource == PrincipalSource.ADSync || userItem.PrincipalSource == PrincipalSource.ADSyncSidHistory))
                {
                    // Reads one column per custom property, and that column exists in the row only
                    // because the long select appended these names.
                    foreach (var item in customUserProps)
                    {
                        // Maps DBNull to null so the NameValueEx value is a plain null.
                        var value = reader[item.Name];
                        if (value == DBNull.Value)
                            value = null;
                        var extra = new NameValueEx
                        {
                            Name = item.AdPropName,
                            DbType = item.DataType,
                            Value = value,
                        };
                        // Picks which size fields to copy. Len puts Len1 into DataLength;
                        // Precision puts Len1 into DataPrecision; PrecisionScale also puts Len2
                        // into DataScale, so Len1 10 and Len2 2 give precision 10 and scale 2. Any
                        // other kind leaves the size fields unset.
                        switch (item.LenType)
                        {
                            case LenType.Len:
                                extra.DataLength = item.Len1;
                                break;
                            case LenType.Precision:
                                extra.DataPrecision = item.Len1;
                                break;
                            case LenType.PrecisionScale:
                                extra.DataPrecision = item.Len1;
                                extra.DataScale = item.Len2;
                                break;
                            default:
                                break;
                        }
                        userItem.CustomProperties.Add(extra);
                    }
                }
            return userItem;
        }
        /// <summary>
        /// Writes DELETED = !enable on the user-reference rows of each id: the default false marks
        /// them deleted, and true clears the mark. The update is built once and run again for each
        /// id.
        /// </summary>
        private void SetUserDeletedState(List<int> userIds, bool enable = false, NorneniaDBConnection dBConnection = null, IDbTransaction transaction = null)
        {
            using (var dbContext = ConfigurationFileManager.CreateOrShareConnection(dBConnection, transaction, true))
            {
                using (var queryBuilder = dbContext.Connection.CreateUpdate(dbContext.Transaction,DataAccess.TabNorneniaUserreference.TableName))
                {
                    queryBuilder.AddSet(DataAccess.TabNorneniaUserreference.DELETED, !enable);
                    // -1 is only the first value of the USER_ID parameter; each loop pass replaces
                    // it through SetParamValue before Execute.
                    queryBuilder.AddConditionEqual(DataAccess.TabNorneniaUserreference.USER_ID.Name, -1);
                    foreach (var userId in userIds)
                    {
                        // Loads each user to check Hidden. A hidden user throws before its own
                        // update, and the commit below is then not reached for any id of the call.
                        var principal = GetUserDetailsById(userId, null, null);
                        if (principal.Hidden)
                        {
                            throw new InvalidOperationException($"The user {principal.DisplayName} is hidden and is therefore not supposed to be deleted.");
                        }
                        queryBuilder.SetParamValue(DataAccess.TabNorneniaUserreference.USER_ID.Name, userId);
                        queryBuilder.Execute();
                        // Writes one audit entry per user, right after that user's update runs.
                        Ixvavik.Auditing.DBAuditModule.Write(userId, Ixvavik.Auditing.AuditSource.UserModule, Ixvavik.Auditing.Action.Delete, userId, AppResources.ResourceStrings.audit_group_delete, null);
                    }
                    // A single commit after the loop, so the updates for all ids are committed
                    // together.
                    dbContext.Commit();
                }
            }
        }
    }
}
