using Nornenia.DB;
using wpcommon;
using static Nornenia.DB.DBAccess;

namespace workplace
{
    public static partial class Utilities
    {
        /// <summary>
        /// Whether the table (optionally
        /// qualified by its owner) has the column, asked of the configured Nornenia database (Searcher caches it per table and column).
        /// </summary>
        public static bool CheckTableColumn(string tableName, string columnName)
        {
            using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
            {
                return connection.CheckTableColumn(null, tableName, columnName);
            }
        }
    }
}
