/*
 * Reads, updates, inserts and deletes rows of lookup tables whose layout is described by
 * repository metadata fetched from HierarchyModule. Each public data method first loads the
 * repository and rejects any that is not a lookup item, then builds its SQL from the repository's
 * field list, so column names, key column and parameter types all come from that metadata.
 * LookupGetRows assembles a column list, an optional case-insensitive text filter, an optional
 * exact key match (through GetConditionEqual), sorting and paging, and reads rows into
 * dictionaries. The write and delete methods run inside a DBContext that either wraps a caller's
 * connection and transaction or opens its own.
 */
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using log4net;
using Nornenia.Forms;
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using WPCommon;
using wpcommon;
using wpcommon.communication;
using workplace.plugin;
using System.Data.Common;
using Nornenia.Common;

namespace workplace.searchboxmodule
{
    public partial class SearchBoxModule : IModuleProcessing, IModuleModel
    {
        /// <summary>
        /// Returns lookup rows as dictionaries keyed case-insensitively by column name, one entry
        /// per repository field. FilterString narrows rows by substring matches on the
        /// Filter-purpose columns, value narrows them by exact match on SearchInColumns or on "id",
        /// and SearchOptions supplies sorting and paging.
        /// </summary>
        public List<Dictionary<string, object>> LookupGetRows(int repositoryId, string value, LookupOptions lookupOptions)
        {
            // An empty or null FilterString means no text filtering and no "-INDEX" column is
            // added.
            var filtered = !string.IsNullOrEmpty(lookupOptions.FilterString);
        var result = new List<Dictionary<string, object>>();

        var repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, throwIfNotExist: false);

        // Only LookupItem repositories may be read here; any other object type throws before a
        // connection is opened.
        if (repository.repositoryObjectType != HierarchyCommon.RepositoryObjectType.LookupItem)
        {
            throw new ApplicationException(string.Format(Res.BoxView_LookupGetRows_InvalidRepositoryObjectTypeInARepository,
                repositoryId));
        }

        // The order of this list fixes the ordinal positions that the reader loop below relies on,
        // so the extra "-INDEX" column must stay after these columns.
        var selectColumns = repository.repositoryFieldList.Select(repositoryField => repositoryField.ColumnName)
            .ToList();

        using (var connection = ConfigurationFileManager.NorneniaDbConnection)
        {
            var cmd = connection.CreateCommand(null);
            try
            {
                // Column names are quoted by the command, so the select list follows the
                // database's identifier quoting.
                var selectColumnsString = String.Join(", ",
                    selectColumns.Select(columnName => cmd.QuoteName(columnName)));
                var sqlSelect = selectColumnsString;

                // This copy keeps only the column list and later gains just the "-INDEX" alias; it
                // is the first argument passed to SetCommandTextWithPaging.
                var sqlSelectCountItems = sqlSelect;

                //---
                // filter string from the repositoryField FILTER attribute setting

                var filterCmd = new StringBuilder();
                StringBuilder filterWhereCmd = null;

                if (filtered)
                {
                    // filterFieldList contains all filter fields that the web
                    // interface want to search in
                    var filterFieldList = repository.repositoryFieldList.Where(repositoryField =>
                            repositoryField.columnFunctionPurpose == HierarchyCommon.ColumnFunctionPurpose.Filter)
                        .Select(repositoryField => repositoryField.ColumnName).ToList();


                    // concatenate them
                    var sb = new StringBuilder("(");
                    // oracle
                    if (ConfigurationFileManager.IsOracle)
                    {
                        // On Oracle the whole concatenation is wrapped in one more LOWER( … ),
                        // closed after the loop, only when at least one Filter column exists.
                        if (filterFieldList.Count > 0) sb.Append("LOWER(");
                    }


                    var count = 0;
                    foreach (var filterColumnName in filterFieldList)
                    {
                        // Columns after the first are joined with the database-specific string
                        // concatenation operator.
                        if (count > 0) sb.Append(DBUtility.StringConcatenator);

                        // mssql
                        if (ConfigurationFileManager.IsMSSQL)
                        {
                            // ISNULL turns a null column into an empty string so a single null
                            // column does not make the whole concatenated text null.
                            sb.Append("ISNULL(LOWER(" + cmd.QuoteName(filterColumnName) + "),'')");
                        }
                        else if (ConfigurationFileManager.IsOracle)
                        {
                            // oracle
                            sb.Append("ISNULL(LOWER(" + cmd.QuoteName(filterColumnName) + "),'')");
                        }

                        count++;
                    }

                    // oracle
                    if (ConfigurationFileManager.IsOracle && filterFieldList.Count > 0)
                    {
                        sb.Append(")");
                    }

                    //---
                    // build query from the user-provided filter

                    if (sb != null)
                    {
                        // Closes the "(" that sb was created with. The concatenated filter
                        // expression is appended after the last select column and a comma, so
                        // sqlSelect ends up as the column list followed by this
                        // expression, named "-INDEX".
                        sb.Append(")");

                        // For example, with Filter columns A and B on MSSQL the select becomes the
                        // column list followed by ",
                        // (ISNULL(LOWER(A),'')<concat>ISNULL(LOWER(B),'')) AS "-INDEX"", with A
                        // and B quoted.
                        sqlSelect += ", " + sb.ToString() + " AS \"-INDEX\"";
                        sqlSelectCountItems += ", \"-INDEX\"";
                    }

                    // The filter text is split on every character of the wildcard mask and empty
                    // pieces are dropped, so each remaining piece must occur somewhere in the
                    // concatenated text.
                    var filters = lookupOptions.FilterString.Split(AppConstants.WildcardMask.ToCharArray(),
                        StringSplitOptions.RemoveEmptyEntries);

                    int ii = 0;
                    foreach (var filter in filters)
                    {
                        // The counter numbers the parameters id1, id2, … so each piece gets its
                        // own parameter name.
                        ii++;

                        if (filterWhereCmd == null)
                        {
                            filterWhereCmd = new StringBuilder("(");
                        }
                        else
                        {
                            filterWhereCmd.Append(" AND ");
                        }

                        // Each piece is matched against the same lowercased concatenated
                        // expression; two pieces give two LIKE conditions joined by AND.
                        filterWhereCmd.Append(sb.ToString() + " LIKE ");

                        // mssql
                        if (ConfigurationFileManager.IsMSSQL)
                        {
                            // On MSSQL only the parameter is lowercased and then surrounded by
                            // '%', giving a contains match.
                            filterWhereCmd.Append(" '%' + LOWER(");
                            filterWhereCmd.Append(cmd.AddParameterIn("id" + ii.ToString(), DbType.String,
                                filter, filter.Length));
                            filterWhereCmd.Append(") + '%' ");
                        }
                        else if (ConfigurationFileManager.IsOracle)
                        {
                            // oracle
                            filterWhereCmd.Append("LOWER('%' || ");
                            // On Oracle the '%' wrappers are concatenated first and the whole
                            // pattern is lowercased.
                            filterWhereCmd.Append(cmd.AddParameterIn("id" + ii.ToString(), DbType.String,
                                filter, filter.Length));
                            filterWhereCmd.Append(" || '%') ");
                        }
                    }

                    // If every piece was empty after splitting, the builder stays null and no
                    // filter condition is added, although the "-INDEX" column is still selected.
                    if (filterWhereCmd != null) filterWhereCmd.Append(")");
                }

                //---
                // where conditions from the values list

                var sbWhereCmd = new StringBuilder();

                // A null value skips the key condition entirely; an empty string still produces an
                // equality condition.
                if (value != null)
                {
                    sbWhereCmd.Append("(");

                    // Ha vannak SearchInColumns-ok, akkor kizárólag csak azokon keresünk.
                    if ((lookupOptions.SearchInColumns?.Count ?? 0) > 0)
                    {
                        // With several SearchInColumns the OR-ed equalities get their own
                        // parentheses inside the outer group.
                        if (lookupOptions.SearchInColumns.Count > 1) sbWhereCmd.Append("(");

                        for (int ipos = 0; ipos < lookupOptions.SearchInColumns.Count; ipos++)
                        {
                            var fieldName = lookupOptions.SearchInColumns[ipos];

                            if (ipos > 0) sbWhereCmd.Append(" OR ");

                            // Each listed column is matched against the same value, so a row is
                            // returned when any of them equals it.
                            sbWhereCmd.Append(GetConditionEqual(repository, fieldName, value, cmd));
                        }

                        if (lookupOptions.SearchInColumns.Count > 1) sbWhereCmd.Append(")");
                    }
                    else
                    {
                        // Without SearchInColumns the value is matched against the repository
                        // field named "id".
                        sbWhereCmd.Append(GetConditionEqual(repository, "id", value, cmd));
                    }

                    sbWhereCmd.Append(")");
                }

                //---
                // order results

                filterCmd.AppendFormat(@"{0} FROM {1} {2}{3} {4}", sqlSelect, repository.fullTableName,
                    sbWhereCmd.Length > 0 || filterWhereCmd != null ? "WHERE " : "", sbWhereCmd,
                    ConfigurationFileManager.IsMSSQL ? "" : string.Empty);

                // The text filter group comes after the FROM clause and any key condition, joined
                // to it with AND.
                if (filterWhereCmd != null)
                {
                    // The filter group is appended after the FROM clause and any key condition
                    // built above, joined to it with AND.
                    if (sbWhereCmd.Length > 0) filterCmd.Append(" AND ");
                    filterCmd.AppendFormat(filterWhereCmd.ToString());
                }


                //---
                // query pagination

                var isPaging = lookupOptions != null && lookupOptions.SearchOptions.PageSize >= 0;
                // Without paging these defaults (no ordering, rows 0 to -1) are passed to
                // SetCommandTextWithPaging.
                var orderBy = "";
                var fromRow = 0;
                var toRow = -1;

                var isSorting = lookupOptions?.SearchOptions.SortedColumns != null &&
                                lookupOptions.SearchOptions.SortedColumns.Count > 0;

                if (isPaging)
                {
                    // A page size of 0 falls back to the configured lookup limit; a negative size
                    // disables paging.
                    var limit = lookupOptions.SearchOptions.PageSize > 0
                        ? lookupOptions.SearchOptions.PageSize
                        : ConfigurationFileManager.LookupLimit;
                    // For example Page 3 with PageSize 20 gives fromRow 41 and toRow 61.
                    fromRow = ((lookupOptions.SearchOptions.Page - 1) * limit) + 1;
                    toRow = fromRow + limit;
                }

                // The key column is the ordering used when paging without an explicit sort.
                var orderByColumn = AppConstants.KeyColumnName;

                if (isSorting)
                {
                    // order by sql server view => row_number() over = column user clickes into grid
                    orderBy = String.Join(", ",
                        lookupOptions.SearchOptions.SortedColumns.Select(sortOption =>
                        {
                            // Sorted column names are matched case-insensitively against
                            // repository fields; an unknown column throws instead of reaching the
                            // SQL.
                            var sortField = repository.repositoryFieldList.FirstOrDefault(repositoryField =>
                                repositoryField.ColumnName.Equals(sortOption.ColumnName, StringComparison.OrdinalIgnoreCase));

                            if (sortField == null)
                            {
                                throw new ApplicationException(string.Format(Res.BoxView_LookupGetCollections_RepositoryFieldNotFound,
                                    repository.repositoryID, sortOption.ColumnName));
                            }

                            // Each sort term is the field's quoted column name followed by "desc"
                            // for Descending and "asc" for every other direction.
                            return cmd.QuoteName(sortField.ColumnName) + " " + (sortOption.SortDirection == System.ComponentModel.ListSortDirection.Descending
                                       ? "desc"
                                       : "asc");
                        }));
                }
                else if (isPaging)
                {
                    // Paging without a requested sort orders by the key column name, unquoted.
                    orderBy = orderByColumn + " ";
                }

                // The column list with its alias, the ordering, the FROM/WHERE text and the row
                // range are combined here into the final command text.
                cmd.SetCommandTextWithPaging(sqlSelectCountItems, orderBy,
                    filterCmd.ToString(),
                    fromRow, toRow);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Keys are compared case-insensitively so callers can look up columns
                        // regardless of case.
                        var resultRow = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                        for (int ii = 0; ii < selectColumns.Count; ii++)
                        {
                            // name
                            var columnName = selectColumns[ii];

                            // Values are read by ordinal, which works because the select list
                            // starts with the columns of selectColumns in the same order.
                            resultRow.Add(columnName, DBAccess.GetValue<object>(reader, ii));
                        }

                        result.Add(resultRow);
                    }
                }
            }
            finally
            {
                // The command is disposed here, before the using block closes the connection.
                if (cmd != null) cmd.Dispose();
            }
        }

        return result;
        }

        /// <summary>
        /// Builds "column = parameter" for one repository field, adding an input parameter typed
        /// and sized from that field's metadata. The field is found through the field list's name
        /// indexer, and a missing field throws.
        /// </summary>
        public string GetConditionEqual(HierarchyCommon.Repository repository, string columnName, string value,
        NorneniaDBCommand cmd)
        {
            HierarchyCommon.RepositoryField repositoryField = repository.repositoryFieldList[columnName];
            if (repositoryField == null)
            {
                throw new ApplicationException(string.Format(Res.BoxView_LookupGetCollections_RepositoryFieldNotFound,
                    repository.repositoryID, columnName));
            }
            else
            {
                // The parameter is named after the column, and the value is passed as the string
                // received.
                return cmd.QuoteName(repositoryField.ColumnName) + " = " + cmd.AddParameterIn(repositoryField.ColumnName,
                    repositoryField.DbType, value, repositoryField.DataLength);
            }
        }

        /// <summary>
        /// Writes one lookup row from a dictionary of column values and returns whether it was
        /// committed. A positive seqId updates the row whose key equals seqId; zero or a negative
        /// seqId inserts a new row.
        /// </summary>
        public bool LookupUpdateRow(String itemUriText, int repositoryId, int seqId, Dictionary<string, object> values,
        NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // Despite the name, a true value here selects the update branch below.
            var isInsertMode = seqId > 0;

        var repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, throwIfNotExist: false);

        if (repository.repositoryObjectType != HierarchyCommon.RepositoryObjectType.LookupItem)
        {
            throw new ApplicationException(string.Format(Res.BoxView_LookupGetRows_InvalidRepositoryObjectTypeInARepository,
                repositoryId));
        }

        // The key column is found case-insensitively; a repository without it throws before any
        // database work.
        var keyRepositoryField = repository.repositoryFieldList.FirstOrDefault(repositoryField =>
            repositoryField.ColumnName.Equals(AppConstants.KeyColumnName, StringComparison.OrdinalIgnoreCase));

        if (keyRepositoryField == null)
        {
            throw new ApplicationException(string.Format(Res.BoxView_LookupGetRows_InvalidRepositoryAKeyField,
                repositoryId));
        }

        var internalConnection = connection != null;

        // A supplied connection is wrapped together with the given transaction; otherwise the
        // context opens its own configured connection.
        using (var context = internalConnection == true
            ? DBContext.CreateExternalDBContext(connection, transaction)
            : DBContext.CreateOwnDBContext(ConfigurationFileManager.NorneniaDbConnection, true))
        {
            if (isInsertMode)
            {
                using (var cmd = context.Connection.CreateUpdate(context.Transaction, repository.fullTableName))
                {
                    // The key column is always skipped, and dictionary entries whose column is not
                    // a repository field are ignored.
                    foreach (var columnName in values.Keys)
                    {
                        if (!columnName.Equals(AppConstants.KeyColumnName, StringComparison.OrdinalIgnoreCase))
                        {
                            var value = values[columnName];

                            // ugyanaz a tervezési ötlet, mint a WebService - Web RepositoryGetRow
                            var repositoryField = repository.repositoryFieldList.FirstOrDefault(repositoryFieldI =>
                                repositoryFieldI.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));

                            if (repositoryField != null)
                            {
                                if ((repositoryField.DbType == DbType.AnsiString ||
                                     repositoryField.DbType == DbType.AnsiStringFixedLength ||
                                     repositoryField.DbType == DbType.String ||
                                     repositoryField.DbType == DbType.StringFixedLength))
                                {
                                    cmd.AddSet(columnName, repositoryField.DbType,
                                        value);
                                }
                                else
                                {
                                    cmd.AddSet(columnName, repositoryField.DbType, value);
                                }
                            }
                        }
                    }

                    // The update is limited to the row whose key equals seqId, passed as Int32.
                    cmd.AddConditionEqual(keyRepositoryField.ColumnName, DbType.Int32, seqId);

                    var result = cmd.Execute();

                    // The context is committed and true returned only when at least one row was
                    // updated; otherwise the method falls through to return false without
                    // committing.
                    if (result > 0)
                    {
                        context.Commit();
                        return true;
                    }
                }
            }
            else
            {
                // Insert branch: the same filtering of key and unknown columns applies, with
                // values added instead of SET clauses.
                using (var cmd = context.Connection.CreateInsert(context.Transaction, repository.fullTableName))
                {
                    foreach (var columnName in values.Keys)
                    {
                        if (!columnName.Equals(AppConstants.KeyColumnName, StringComparison.OrdinalIgnoreCase))
                        {
                            var value = values[columnName];

                            // ugyanaz a tervezési ötlet, mint a WebService - Web RepositoryGetRow
                            var repositoryField = repository.repositoryFieldList.FirstOrDefault(repositoryFieldI =>
                                repositoryFieldI.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));

                            if (repositoryField != null)
                            {
                                if ((repositoryField.DbType == DbType.AnsiString ||
                                     repositoryField.DbType == DbType.AnsiStringFixedLength ||
                                     repositoryField.DbType == DbType.String ||
                                     repositoryField.DbType == DbType.StringFixedLength))
                                {
                                    cmd.AddValue(columnName, repositoryField.DbType, value);
                                }
                                else
                                {
                                    cmd.AddValue(columnName, repositoryField.DbType, value);
                                }
                            }
                        }
                    }

                    cmd.SetAutoKeyParameter(keyRepositoryField.ColumnName, keyRepositoryField.DbType, 10);

                    var result = cmd.Execute();

                    // get auto key value
                    var seqIdGenerated = Convert.ToInt32(cmd.AutoKeyValue);

                    // The insert branch commits and returns true whenever Execute completes
                    // without throwing.
                    context.Commit();
                    return true;
                }
            }
        }

        // Reached only when an update affected no rows.
        return false;
        }

        /// <summary>
        /// Deletes the lookup rows whose key is in seqIds and returns true only if at least one row
        /// was deleted and committed; connection handling matches LookupUpdateRow.
        /// </summary>
        public bool LookupDeleteRows(String itemUriText, int repositoryId, List<int> seqIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            var repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, throwIfNotExist: false);

        if (repository.repositoryObjectType != HierarchyCommon.RepositoryObjectType.LookupItem)
        {
            throw new ApplicationException(string.Format(Res.BoxView_LookupGetRows_InvalidRepositoryObjectTypeInARepository,
                repositoryId));
        }

        var keyRepositoryField = repository.repositoryFieldList.FirstOrDefault(repositoryField =>
            repositoryField.ColumnName.Equals(AppConstants.KeyColumnName, StringComparison.OrdinalIgnoreCase));

        if (keyRepositoryField == null)
        {
            throw new ApplicationException(string.Format(Res.BoxView_LookupGetRows_InvalidRepositoryAKeyField,
                repositoryId));
        }

        var internalConnection = connection != null;

        using (var context = internalConnection == true
            ? DBContext.CreateExternalDBContext(connection, transaction)
            : DBContext.CreateOwnDBContext(ConfigurationFileManager.NorneniaDbConnection, true))
        {
            using (var cmd = context.Connection.CreateDelete(context.Transaction, repository.fullTableName))
            {
                // The condition is the key column name, unquoted, followed by an IN list built by
                // DBUtility from the ids.
                cmd.AddConditionString(String.Format(@"{0} IN ({1})", keyRepositoryField.ColumnName,
                    DBUtility.GetListConditionForIN(context.Connection, context.Transaction, seqIds.ToArray())));

                var result = cmd.Execute();

                // When nothing was deleted no commit is made and false is returned.
                if (result > 0)
                {
                    context.Commit();
                    return true;
                }
            }
        }

        return false;
        }

        /// <summary>
        /// Returns null for any arguments.
        /// </summary>
        public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, string descid, string key)
        {
            // dummy
            return null;
        }

        /// <summary>
        /// Returns null; no module names are reported.
        /// </summary>
        public StringCollection dependentmodules()
        {
            // dummy
            return null;
        }

        /// <summary>
        /// Does nothing for any user or session.
        /// </summary>
        public void logoff(NorneniaUserId norneniaUserId, string sessionId)
        {
            
        }
    }
}
