/*
 * Serves admin operations on the Nornenia database. Lookup candidates, valid column types and
 * user/group references go to a backend for the database vendor, which the constructor picks once.
 * Column reads, column adds and drops, and repository lookups each open a new connection from the
 * configuration. The column methods name a table as owner and name joined by a dot. The backend
 * chosen at construction is the only state kept between calls.
 */
using log4net;
using Nornenia.API;
using Nornenia.Common.Admin;
using Nornenia.DB;
using System.Collections.Generic;
using System.Data;

namespace Nornenia.WCF
{
    public partial class AdminDbAccess : IAdminDbAccess
    {
        #region Private Members
        /// <summary>
        /// Set only in the constructor, which throws if it stays null, so every delegating method
        /// can use it without a check.
        /// </summary>
        private IAdminDbAccessBackend _backend;
        #endregion

        #region Public Functions
        public AdminDbAccess()
        {
            // The two flags are checked separately, so if both were true the Oracle backend,
            // assigned second, would be kept.
            if (wpcommon.ConfigurationFileManager.IsMSSQL)
                _backend = new DTO.Admin.AdminDbAccessSqlServer();
            if (wpcommon.ConfigurationFileManager.IsOracle)
                _backend = new DTO.Admin.AdminDbAccessOracle();

            if (_backend == null)
            {
                throw new System.InvalidOperationException("Admin backend could not be loaded! Only Microsoft SQL Server and Oracle are supported at this time");
            }
        }

        public List<TableDetails> GetLookupCandidates()
        {
            return _backend.GetLookupCandidates();
        }

        public List<ColumnInfo> GetTableColumns(string tableOwner, string tableName)
        {
            // Blank or whitespace-only names throw ArgumentNullException, which derives from
            // ArgumentException and so would become an invalid-parameter fault in
            // ToFaultException.
            if (string.IsNullOrWhiteSpace(tableOwner))
                throw new System.ArgumentNullException(nameof(tableOwner));

            if (string.IsNullOrWhiteSpace(tableName))
                throw new System.ArgumentNullException(nameof(tableName));

            using (var norneniaDB = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                // Owner "dbo" and table "Orders" give the qualified name "dbo.Orders".
                return norneniaDB.ReadTableColums(null, tableOwner + "." + tableName);
            }
        }

        public void AddTableColumns(string tableOwner, string tableName, ColumnInfo[] columnsToAdd)
        {
            // A null or empty column list returns before the name checks, so blank names raise no
            // error in that case.
            if (columnsToAdd == null || columnsToAdd.Length == 0)
                return;

            if (string.IsNullOrWhiteSpace(tableOwner))
                throw new System.ArgumentNullException(nameof(tableOwner));

            if (string.IsNullOrWhiteSpace(tableName))
                throw new System.ArgumentNullException(nameof(tableName));

            using (var norneniaDB = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                // Columns are added one call at a time and this method opens no transaction, so if
                // one fails, the columns added before it stay.
                foreach (var column in columnsToAdd)
                {
                    norneniaDB.AddTableColum(null, tableOwner + "." + tableName, column, column.DefaultValue);
                }
            }
        }

        public void DropTableColumns(string tableOwner, string tableName, string[] columnsToDrop)
        {
            // As in AddTableColumns, nothing to drop means an early return before names are
            // validated.
            if (columnsToDrop == null || columnsToDrop.Length == 0)
                return;

            if (string.IsNullOrWhiteSpace(tableOwner))
                throw new System.ArgumentNullException(nameof(tableOwner));

            if (string.IsNullOrWhiteSpace(tableName))
                throw new System.ArgumentNullException(nameof(tableName));

            using (var norneniaDB = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                foreach (var column in columnsToDrop)
                {
                    norneniaDB.RemoveTableColumn(null, tableOwner + "." + tableName, column);
                }
            }
        }

        public List<ColumnInfo> ListValidColumnTypes()
        {
            return _backend.ListValidColumnTypes();
        }

        public List<int> GetRepositoriesForTable(string owner, string tableName)
        {
            using (var norneniaDB = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd = norneniaDB.CreateCommand(null))
            {
                // The schema comes from configuration and goes straight into the SQL text, while
                // owner and table name are bound as parameters; AddParameterIn returns the
                // placeholder text to embed.
                var sc = wpcommon.ConfigurationFileManager.NorneniaDbSchema;
                string pOwner = cmd.AddParameterIn("owner", DbType.String, owner);
                string pTableName = cmd.AddParameterIn("tableName", DbType.String, tableName);
                cmd.CommandText = $"SELECT Id FROM {sc}.Repository RepositoryTable WHERE RepositoryTable.Owner = {pOwner} AND RepositoryTable.Name = {pTableName}";

                // Stays empty when no Repository row matches, so callers get an empty list rather
                // than null.
                List<int> result = new List<int>();

                using(var reader = cmd.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        // Each row's first column, Id, is converted to int.
                        result.Add(DBAccess.ConvertValue<int>(reader, 0, 0));
                    }
                }

                return result;
            }
        }

        public List<UserGroupRef> GetUserGroupRef(int tenantId, int[] ids, bool onlyPublicGroups)
        {
            return _backend.GetUserGroupRef(tenantId, ids, onlyPublicGroups);
        }

        public List<GroupGroupRef> GetGroupGroupRef(int tenantId, int[] ids, bool onlyPublicGroups)
        {
            return _backend.GetGroupGroupRef(tenantId, ids, onlyPublicGroups);
        }
        #endregion
    }
}
