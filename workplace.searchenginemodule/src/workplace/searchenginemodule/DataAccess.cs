using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using wpcommon;

namespace workplace.searchenginemodule
{
    /// <summary>
    /// The search engine's own data access, called as <c>DataAccess.X</c> from the Searcher. Standing in the module's namespace it is found before
    /// the DataAccess classes of the hierarchy, ACL and search box modules that the files' usings bring in.
    /// Only the members that follow from their callers are written here; the readers of folder,
    /// document, WebDav and full-text rows (ReadFDRows, ReadWebDavRows, ReadPosition, FillResultDataSet,
    /// GetItemForHierarchyScope, IsUrlOnDesktop, GetTokenizedProperties, GetAclRuleRestriction,
    /// GetFulltext*Result*) are missing (see README).
    /// </summary>
    public static partial class DataAccess
    {
        private static DateTime _lastCacheClear = DateTime.MinValue;
        private static readonly object CacheSync = new object();

        /// <summary>Binds each collected parameter (name without its @Param/@inParam prefix) with the database type of its field type.</summary>
        public static void AppendParameters(NorneniaDBCommand command, IList<CmdParameterInfo> parameters)
        {
            if (parameters == null)
            {
                return;
            }
            foreach (CmdParameterInfo parameter in parameters)
            {
                command.AddParameterIn(parameter.ParameterName, parameter.FieldType.GetDbType(), parameter.ParameterValue ?? DBNull.Value);
            }
        }

        /// <summary>Number of rows the statement returns: the statement is counted as a sub-query with its parameters bound.</summary>
        public static int GetRowCount(NorneniaUser user, string statement, IList<CmdParameterInfo> parameters)
        {
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (NorneniaDBCommand cmd = con.CreateCommand(null))
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM (" + statement + ") cnt";
                    AppendParameters(cmd, parameters);
                    object count = cmd.ExecuteScalar();
                    return count == null || count == DBNull.Value ? 0 : Convert.ToInt32(count);
                }
            }
        }

        /// <summary>
        /// True when the data-access cache was cleared since the last call: the caller (Searcher.GetResult)
        /// then drops the cached ACL information too. Clearing happens at most once per configured interval
        /// (<see cref="CacheLifetime"/>); a zero interval clears on every call.
        /// </summary>
        public static bool ClearCache()
        {
            lock (CacheSync)
            {
                DateTime now = DateTime.UtcNow;
                if (now - _lastCacheClear < CacheLifetime)
                {
                    return false;
                }
                _lastCacheClear = now;
                return true;
            }
        }

        /// <summary>How long cached ACL information stays valid (10 minutes).</summary>
        public static TimeSpan CacheLifetime = TimeSpan.FromMinutes(10);
    }
}
