using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using workplace.server.usermodule.ADSynchronisation;
using wpcommon;

namespace workplace.server.usermodule
{
    /// <summary>
    /// Members of the manager that its other files use: start-up,
    /// the AD synchroniser factory, the tenant configuration cache, the IP_TENANTS table description,
    /// the group details reader and the parameter and column names of its SQL.
    /// </summary>
    public partial class Manager
    {
        #region parameter and table names

        internal const string paramGroupID = "GROUP_ID";
        internal const string paramUserID = "USER_ID";
        internal const string paramSubGroupID = "SUBGROUP_ID";
        internal const string paramConfirmed = "CONFIRMED";
        internal const string paramTenantAlias = "TENANT_ID";
        internal const string paramOwnerID = "OWNER_ID";
        internal const string paramFilterString = "FILTER";
        internal const string paramTableNameUG_NORNENIA_CORE_USER_GROUPREF = "NORNENIA_CORE_USER_GROUPREF";

        /// <summary>
        /// SQL expressions of the group table that the name lookups compare with a lower-cased value.
        /// </summary>
        internal static class Const
        {
            public const string NameToLower = "LOWER(DOWNLEVEL_LOGON_NAME)";
            public const string FqdnToLower = "LOWER(FQDN)";
        }

        /// <summary>Fixed principal names.</summary>
        internal static class NorneniaConstants
        {
            /// <summary>The group whose members are root administrators.</summary>
            public const string RootAdministratorGroup = PrincipalInfo.RootGroup;
        }

        /// <summary>
        /// Parameter and column names of the user and group commands of <see cref="DataAccess"/>.
        /// </summary>
        internal static class SqlParameter
        {
            public static class Assigns
            {
                /// <summary>The id parameter of <see cref="DataAccess.CmdAssignedGroupsToGroups"/>.</summary>
                public const string UserID = "ID";
            }

            public static class UserName
            {
                public const string UserID = "USER_ID";
                public const string Name = "FULL_NAME";
                public const string Description = "DESCRIPTION";
                public const string EMail = "EMAIL";
                public const string DisplayName = "DISPLAYNAME";
                public const string Deleted = "DELETED";
            }

            public static class ADUserName
            {
                public const string Description = "GROUP_DESCRIPTION";
            }
        }

        /// <summary>Description of the tenant table IP_TENANTS.</summary>
        public class IP_TENANTS : NorneniaDBTableInfo
        {
            public ColumnInfo ID = new ColumnInfo("ID", DbType.Int32, "", LenType.Integer, 10, 0, false);
            public ColumnInfo NAME = new ColumnInfo("NAME", DbType.String, "", LenType.Len, 255, 0, false);
            public ColumnInfo INTERNAL_ID = new ColumnInfo("INTERNAL_ID", DbType.AnsiString, "", LenType.Len, 255, 0, true);
            public ColumnInfo COMPONENT_ID = new ColumnInfo("COMPONENT_ID", DbType.AnsiString, "", LenType.Len, 255, 0, true);
            public ColumnInfo PREDEFINED = new ColumnInfo("PREDEFINED", DbType.Int32, "", LenType.Integer, 10, 0, true);
            public ColumnInfo STATUS = new ColumnInfo("STATUS", DbType.Int32, "", LenType.Integer, 10, 0, true);
            public ColumnInfo DEFAULT_ARCHIVE_ID = new ColumnInfo("DEFAULT_ARCHIVE_ID", DbType.Int16, "", LenType.Integer, 5, 0, true);

            public IP_TENANTS(string fullName)
            {
                TableName = fullName;
            }
        }

        /// <summary>The tenant table in the configured schema (created on first use).</summary>
        internal static IP_TENANTS TabIpTenants
        {
            get
            {
                if (tenantLookup == null)
                    tenantLookup = new IP_TENANTS(ConfigurationFileManager.NorneniaDbSchemaDot + "IP_TENANTS");
                return tenantLookup;
            }
        }

        #endregion

        #region start-up

        /// <summary>
        /// Prepares the manager for a workplace manager: the data access layer (which loads the
        /// table descriptions), the directory login and an empty tenant cache.
        /// </summary>
        public void initialized(IWorkplaceManager wpmanager)
        {
            initialized(wpmanager, false);
        }

        public void initialized(IWorkplaceManager wpmanager, bool executedFromWeb)
        {
            if (dataAccess == null)
                dataAccess = new DataAccess();
            if (activeDirectory == null)
                activeDirectory = new ActiveDirectory(this);
            lock (tenantConfigsLock)
            {
                if (tenantConfigs == null)
                    tenantConfigs = new Dictionary<int, TenantConfig>();
            }
        }

        #endregion

        #region AD synchroniser

        /// <summary>
        /// A synchroniser for the tenant over the configured system database, directory list and
        /// directory account. The caller disposes it.
        /// </summary>
        internal AdSynchronizer CreateAdSync(int? tenantId)
        {
            return new AdSynchronizer(() => ConfigurationFileManager.NorneniaDbConnection, ConfigurationFileManager.NorneniaDbSchema,
                AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileManager.LdapDomainList, ConfigurationFileManager.LdapUser,
                ConfigurationFileManager.LdapPassword, tenantId ?? 1);
        }

        #endregion

        #region tenant configurations

        private readonly object tenantConfigsLock = new object();

        /// <summary>
        /// The configuration of a tenant, read once from IP_TENANTS and then kept. Tenants live in
        /// the system database: its connection, type and schema. Throws
        /// <see cref="TenantNotFoundException"/> for an unknown tenant.
        /// </summary>
        public TenantConfig GetTenantConfig(int tenantId)
        {
            lock (tenantConfigsLock)
            {
                if (tenantConfigs == null)
                    tenantConfigs = new Dictionary<int, TenantConfig>();
                if (tenantConfigs.TryGetValue(tenantId, out TenantConfig config))
                    return config;
            }

            var tenant = GetOrFindTenant(true, tenantId);
            var result = new TenantConfig
            {
                Id = tenant.Id,
                Name = tenant.Name,
                DefaultArchiveId = tenant.DefaultArchiveId,
                DBScheme = ConfigurationFileManager.NorneniaDbSchemaDot,
                dbType = ConfigurationFileManager.NorneniaDbType,
                connectionString = ConfigurationFileManager.NorneniaDbConnectionstring
            };
            lock (tenantConfigsLock)
            {
                tenantConfigs[tenantId] = result;
            }
            return result;
        }

        /// <summary>Drops a cached tenant configuration (after the tenant changed or was deleted).</summary>
        internal void RemoveTenantConfig(int tenantId)
        {
            lock (tenantConfigsLock)
            {
                tenantConfigs?.Remove(tenantId);
            }
        }

        #endregion


        #region groups

        /// <summary>
        /// Groups whose logon name, display name or group name contains the search text (ignoring
        /// case; an empty text matches all), optionally of one tenant. Only active groups are found,
        /// plus those in the <paramref name="includeDeleted"/> states; the ids in
        /// <paramref name="includeIds"/> are found whatever their name. Detailed results are
        /// <see cref="GroupDetails"/> (with the custom properties when asked), the others
        /// <see cref="PrincipalInfo"/>.
        /// </summary>
        private static List<IPrincipalInfo> SearchGroups(bool detailed, string searchcriteria, bool includeCustomFields, int? optionalTenantId,
            int[] includeIds, UserDeletionState[] includeDeleted, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            var result = new List<IPrincipalInfo>();
            bool withCustom = detailed && includeCustomFields && (customGroupProps?.Count ?? 0) > 0;
            using (var dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            using (var select = dbContext.Connection.CreateCommand(dbContext.Transaction))
            {
                var sb = new System.Text.StringBuilder("select ");
                sb.Append(detailed ? groupDetailsSQLFields : groupPrincipalInfoSQLFields);
                if (withCustom)
                    sb.Append(", " + string.Join(", ", customGroupProps.ConvertAll(c => c.InternalName)));
                sb.Append(" from " + ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_GROUPREF where ");

                var pattern = "%" + (searchcriteria ?? string.Empty).ToLowerInvariant() + "%";
                string pName = select.AddParameterIn("search", DbType.String, pattern);
                sb.Append("(LOWER(DOWNLEVEL_LOGON_NAME) like " + pName + " or LOWER(DISPLAYNAME) like " + pName + " or LOWER(GROUP_NAME) like " + pName);
                if (includeIds != null)
                {
                    int i = 0;
                    foreach (int id in includeIds)
                        sb.Append(" or GROUP_ID = " + select.AddParameterIn("inc" + (i++), DbType.Int32, id));
                }
                sb.Append(")");

                sb.Append(" and (DELETED = " + select.AddParameterIn("active", DbType.Int32, (int)UserDeletionState.Active));
                if (includeDeleted != null)
                {
                    int i = 0;
                    foreach (var state in includeDeleted)
                        sb.Append(" or DELETED = " + select.AddParameterIn("del" + (i++), DbType.Int32, (int)state));
                }
                sb.Append(")");

                if (optionalTenantId.HasValue)
                    sb.Append(" and TENANT_ID = " + select.AddParameterIn("tenant", DbType.Int32, optionalTenantId.Value));
                sb.Append(" order by DISPLAYNAME");

                select.CommandText = sb.ToString();
                using (var reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (detailed)
                            result.Add(CreateGroupDetailsFromReader(reader, withCustom));
                        else
                            result.Add(ReadPrincipalInfo(reader, PrincipalType.Group));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Marks the groups deleted (<paramref name="enable"/> false) or active again (true), in one
        /// transaction that commits after every group. Predefined and hidden groups are refused.
        /// </summary>
        private void DeleteGroups(List<int> groupIds, bool enable, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            using (var dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            using (var update = dbContext.Connection.CreateUpdate(dbContext.Transaction, ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_GROUPREF"))
            {
                update.AddSet("DELETED", DbType.Int32, enable ? (int)UserDeletionState.Active : (int)UserDeletionState.Deleted);
                update.AddConditionEqual("GROUP_ID", -1);
                foreach (var groupId in groupIds)
                {
                    var group = FindGroupDetailsById(groupId, dbContext.Connection, dbContext.Transaction);
                    if (group == null)
                        throw new GroupNotFoundException("Group (id " + groupId + ") cannot be found.");
                    if (group.Predefined || group.Hidden)
                        throw new InvalidOperationException("The group " + group.DisplayName + " is predefined or hidden and is therefore not supposed to be deleted.");
                    update.SetParamValue("GROUP_ID", groupId);
                    update.Execute();
                    Ixvavik.Auditing.DBAuditModule.Write(groupId, Ixvavik.Auditing.AuditSource.Group, Ixvavik.Auditing.Action.Delete, groupId, enable ? "undelete" : "delete", null);
                }
                dbContext.Commit();
            }
        }

        #endregion

        #region readers

        /// <summary>
        /// The LIKE pattern that matches every name ("%").
        /// </summary>
        private static string GetEscapedEmptyNameFilter()
        {
            return "%";
        }

        /// <summary>
        /// Reads a group row selected with <see cref="groupDetailsSQLFields"/> (by position), followed
        /// by one column per custom group property when <paramref name="withCustomProperties"/> is set.
        /// </summary>
        private static GroupDetails CreateGroupDetailsFromReader(IDataReader reader, bool withCustomProperties)
        {
            var guidText = DBAccess.GetValue<string>(reader, 6, "");
            var group = new GroupDetails
            {
                Id = DBAccess.ConvertValue(reader, 0, 0),
                Description = DBAccess.GetValue(reader, 2, ""),
                LdapPath = DBAccess.GetValue(reader, 3, ""),
                DisplayName = DBAccess.GetValue(reader, 4, ""),
                Email = DBAccess.GetValue(reader, 5, ""),
                Predefined = DBAccess.ConvertValue(reader, 8, 0) == 1,
                Deleted = (UserDeletionState)DBAccess.ConvertValue(reader, 9, 0),
                OwnerUserId = DBAccess.ConvertValue(reader, 10, 0),
                Sid = DBAccess.GetValue(reader, 11, ""),
                TenantId = DBAccess.ConvertValue(reader, 12, 0),
                Hidden = DBAccess.ConvertValue(reader, 13, false),
                GroupName = DBAccess.GetValue(reader, 14, ""),
                Name = DBAccess.GetValue(reader, 15, ""),
            };
            if (Guid.TryParse(guidText, out Guid guid))
                group.Guid = guid;
            group.PrincipalSource = PrincipalInfo.GetPrincipalSource(PrincipalType.Group, guidText, group.Name);

            if (withCustomProperties && customGroupProps != null)
            {
                int ordinal = 16;
                foreach (var prop in customGroupProps)
                {
                    object value = ordinal < reader.FieldCount ? reader.GetValue(ordinal) : null;
                    group.CustomProperties.Add(new NameValueEx
                    {
                        Name = prop.AdPropName,
                        DbType = prop.DataType,
                        Value = value == DBNull.Value ? null : value,
                    });
                    ordinal++;
                }
            }
            return group;
        }

        #endregion
    }
}
