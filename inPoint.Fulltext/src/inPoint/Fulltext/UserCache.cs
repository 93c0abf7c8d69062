/*
 * Holds two read-mostly caches filled from database tables. TreeFolderVisibilityCache loads
 * enabled document-visibility settings into a list that each Fill replaces as a whole, and answers
 * lookups by hierarchy and site. Its GetForFormat queries the database on every call and does not
 * use that list. UserDisplayNameCache loads the user reference table once, in its constructor,
 * into three dictionaries keyed by lowercased full user name, by short logon name plus tenant, and
 * by user id. Its lookups resolve names or ids with fixed fallbacks and never touch the database
 * again.
 */
namespace inPoint.Fulltext
{
    using Nornenia.DB;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using Nornenia.Unify.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class TreeFolderVisibilityCache
    {
        /// <summary>
        /// Swapped for a new list by Fill rather than modified, so a reader iterating the old list
        /// during a reload still sees a complete snapshot.
        /// </summary>
        private List<Setting> settingsList = new List<Setting>();

        public class Setting
        {
            public int HierarchyId;

            public int SiteId;

            public int Visibility;
        }

        /// <summary>
        /// Linear search where the first match wins. Returns null when no row matched, which also
        /// covers a stored visibility of 0, because Fill drops such rows.
        /// </summary>
        public int? GetVisibility(int hierarchyId, int siteId)
        {
            foreach (Setting setting in settingsList)
            {
                if (setting.SiteId == siteId && setting.HierarchyId == hierarchyId)
                {
                    return setting.Visibility;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens its own connection, fills without a transaction and disposes the connection
        /// afterwards.
        /// </summary>
        public void Fill(string dbConnectionString, DatabaseType dbType, string dbScheme)
        {
            using (NorneniaDBConnection dbConn = DBAccess.ConnectNorneniaDB(dbConnectionString, dbType))
            {
                Fill(dbConn, null, dbScheme);
            }
        }

        public void Fill(NorneniaDBConnection dbConn, IDbTransaction dbTran, string dbScheme)
        {
            var newList = new List<Setting>();
            using (var dbcmd = dbConn.CreateCommand(dbTran))
            {
                // The name, level and enabled values are bound as parameters, and each
                // AddParameterIn result fills a placeholder in the SQL text. The scheme name is
                // inserted into the text directly.
                dbcmd.CommandText = string.Format("select HLEVEL,HIERARCHY_ID,SITE_ID, VALUE from {0}.IP_SETTINGS " +
                    "where NAME = {1} AND HLEVEL <= {2} AND ENABLED = {3}",
                    dbScheme,
                    dbcmd.AddParameterIn("NAME", DbType.String, SettingsName.PublishModeDocumentVisible.ToString(), 100),
                    dbcmd.AddParameterIn("HLEVEL", DbType.Int32, (int)SettingsLevel.HierarchyDocumentManagement),
                    dbcmd.AddParameterIn("ENABLED", DbType.Boolean, 1));
                using (var reader = dbcmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var level = (SettingsLevel)DBAccess.ConvertValue<int>(reader, 0, 0);
                        int hierarchyId = DBAccess.ConvertValue<int>(reader, 1, 0);
                        int siteId = DBAccess.ConvertValue<int>(reader, 2, 0);
                        int visibility = DBAccess.ConvertValue<int>(reader, 3, 0);

                        // The query admits every level up to the hierarchy level, but only rows at
                        // the format or hierarchy level are kept; rows at any other level are read
                        // and skipped.
                        if (level == SettingsLevel.FormatDocumentManagement || level == SettingsLevel.HierarchyDocumentManagement)
                        {
                            // Zero visibility is not stored, so GetVisibility answers null for it,
                            // just as for a missing setting.
                            if (visibility != 0)
                            {
                                newList.Add(new Setting()
                                {
                                    HierarchyId = hierarchyId,
                                    SiteId = siteId,
                                    Visibility = visibility
                                });
                            }
                        }
                    }
                }
            }

            // Assigned only after the reader finishes, so an exception while reading leaves the
            // previous list in place.
            settingsList = newList;
        }

        /// <summary>
        /// Goes to the database on every call and leaves settingsList untouched. A value of 0 is
        /// reported as null, as GetVisibility does.
        /// </summary>
        public int? GetForFormat(int formatId, string dbConnectionString, DatabaseType dbType, string dbScheme)
        {
            using (NorneniaDBConnection dbConn = DBAccess.ConnectNorneniaDB(dbConnectionString, dbType))
            {
                using (var dbcmd = dbConn.CreateCommand(null))
                {
                    dbcmd.CommandText = string.Format(
                        "select VALUE from {0}.IP_SETTINGS " +
                        "where NAME = {1} AND FORMAT_ID = {2} AND ENABLED = {3}",
                        dbScheme,
                        dbcmd.AddParameterIn("NAME", DbType.String, SettingsName.PublishModeDocumentVisible, 100),
                        dbcmd.AddParameterIn("FORMAT_ID", DbType.Int32, formatId),
                        dbcmd.AddParameterIn("ENABLED", DbType.Boolean, 1));

                    int i = DBAccess.ConvertValue<int>(dbcmd.ExecuteScalar(), 0);
                    if (i == 0)
                    {
                        return null;
                    }
                    return i;
                }
            }
        }
    }

    public class UserDisplayNameCache
    {
        private string _dbConnectionString;
        private string _dbScheme;
        private DatabaseType _dbType;

        private class UserInfo
        {
            public string DisplayName;

            public int UserId;
        }

        /// <summary>
        /// Keyed by the lowercased USER_NAME column.
        /// </summary>
        private Dictionary<string, UserInfo> userNameFQDNToInfo;

        /// <summary>
        /// Keyed by the part of DOWNLEVEL_LOGON_NAME after the last backslash, lowercased, plus "|"
        /// and the tenant id. For example, "DOM\JSmith" in tenant 5 becomes "jsmith|5".
        /// </summary>
        private Dictionary<string, UserInfo> userNameWeakToInfo;

        /// <summary>
        /// Maps each user id to the display name chosen while loading, which is already replaced by
        /// the user name when it was empty.
        /// </summary>
        private Dictionary<int, string> userIdToDisplayName;

        public UserDisplayNameCache(string dbConnectionString, string dbScheme, DatabaseType dbType)
        {
            _dbConnectionString = dbConnectionString;
            _dbScheme = dbScheme;
            _dbType = dbType;

            // Loaded once here; the class has no other way to reload, so later database changes
            // are not seen.
            ReadUserDisplayNameInfos();
        }

        /// <summary>
        /// A name containing "@" is looked up only in the full-name dictionary. Any other name
        /// tries its own tenant and then tenant 0. For example, "JSmith" with tenant 3 tries
        /// "jsmith|3", then "jsmith|0". If nothing matches, the given name is returned unchanged.
        /// </summary>
        public string GetDisplayNameForUserName(string userName, int tenantId)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return "inPoint";
            }

            UserInfo userInfo;
            if (userName.Contains("@"))
            {
                // Search user without tenant id
                if (userNameFQDNToInfo.TryGetValue(userName.ToLowerInvariant(), out userInfo))
                {
                    return userInfo.DisplayName;
                }
            }
            else
            {
                // Search user with tenant id
                if (userNameWeakToInfo.TryGetValue(userName.ToLowerInvariant() + "|" + tenantId.ToString(), out userInfo))
                {
                    return userInfo.DisplayName;
                }

                // Search user with default tenant id
                if (userNameWeakToInfo.TryGetValue(userName.ToLowerInvariant() + "|" + 0.ToString(), out userInfo))
                {
                    return userInfo.DisplayName;
                }
            }

            // Fallback
            return userName;
        }

        /// <summary>
        /// Returns the userId for the given userName
        /// </summary>
        /// <param name="userName">Name or FQDN of user</param>
        /// <param name="tenantId">Tenant context</param>
        /// <returns>userId or 1, if not found</returns>
        public int GetUserIdForUserName(string userName, int tenantId)
        {
            // Uses the same lookup order as GetDisplayNameForUserName, but returns 1 for both an
            // empty name and an unmatched one.
            if (string.IsNullOrEmpty(userName))
            {
                return 1;
            }

            UserInfo userInfo;
            if (userName.Contains("@"))
            {
                // Search user without tenant id
                if (userNameFQDNToInfo.TryGetValue(userName.ToLowerInvariant(), out userInfo))
                {
                    return userInfo.UserId;
                }
            }
            else
            {
                // Search user with tenant id
                if (userNameWeakToInfo.TryGetValue(userName.ToLowerInvariant() + "|" + tenantId.ToString(), out userInfo))
                {
                    return userInfo.UserId;
                }

                // Search user with default tenant id
                if (userNameWeakToInfo.TryGetValue(userName.ToLowerInvariant() + "|" + 0.ToString(), out userInfo))
                {
                    return userInfo.UserId;
                }
            }

            // Fallback
            return 1;
        }

        public string GetDisplayNameForUserId(int userId)
        {
            // Id 0 and unknown ids both return the same fixed string, unlike the name lookup,
            // which falls back to its input.
            if (userId == 0)
            {
                return "inPoint";
            }

            string displayName;
            if (userIdToDisplayName.TryGetValue(userId, out displayName))
            {
                return displayName;
            }

            // Fallback
            return "inPoint";
        }

        /// <summary>
        /// Fills local dictionaries and assigns all three fields together only after the whole
        /// table has been read.
        /// </summary>
        private void ReadUserDisplayNameInfos()
        {
            var resultFQDN = new Dictionary<string, UserInfo>();
            var resultWeak = new Dictionary<string, UserInfo>();
            var resultUserName = new Dictionary<int, string>();
            using (NorneniaDBConnection dbConn = DBAccess.ConnectNorneniaDB(_dbConnectionString, _dbType))
            {
                using (var reader = dbConn.ExecuteSelect(null, String.Format("SELECT USER_ID,USER_NAME,DOWNLEVEL_LOGON_NAME,DISPLAY_NAME,TENANT_ID from {0}.{1}", _dbScheme, "NORNENIA_USERREFERENCE")))
                {
                    while (reader.Read())
                    {
                        int userId = DBAccess.ReadNumeric(reader, 0, 0);
                        // Lowercased so that keys match the lowercased input used by the lookups.
                        string userName = reader.GetString(1).ToLowerInvariant();
                        string downlevelLogonName = DBAccess.GetValue<string>(reader, 2, null);
                        string displayName = DBAccess.GetValue<string>(reader, 3, null);
                        int tenantId = DBAccess.ReadNumeric(reader, 4, 0);
                        // An empty display name falls back to the lowercased user name, so every
                        // entry has a non-empty display name.
                        if (string.IsNullOrEmpty(displayName))
                        {
                            displayName = userName;
                        }

                        var userInfo = new UserInfo()
                        {
                            DisplayName = displayName,
                            UserId = userId
                        };
                        // Indexer assignment means a later row with the same key overwrites an
                        // earlier one instead of throwing. The same holds for the other two
                        // dictionaries.
                        resultFQDN[userName] = userInfo;
                        if (downlevelLogonName != null)
                        {
                            // Split on backslash and take the last part. A name without a
                            // backslash is used whole, so "jsmith" in tenant 0 becomes "jsmith|0".
                            resultWeak[downlevelLogonName.Split(new char[] { '\\' }).Last().ToLowerInvariant() + "|" + tenantId.ToString()] = userInfo;
                        }

                        resultUserName[userId] = displayName;
                    }
                }
            }
            this.userNameFQDNToInfo = resultFQDN;
            this.userNameWeakToInfo = resultWeak;
            this.userIdToDisplayName = resultUserName;
        }
    }
}
