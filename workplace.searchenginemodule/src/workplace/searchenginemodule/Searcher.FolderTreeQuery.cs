/*
 * Builds the SQL text pieces for a recursive folder-tree search and appends them to a caller's
 * StringBuilder. The pieces are a temp-table statement that collects ordered rows and copies the
 * first batch, and the column lists for a common table expression's header, anchor and recursive
 * member. It also builds the anchor FROM clauses. Every method reads shared state: cteType, the
 * DocFields, NonRecursiveFields and RecursiveFields lists, RecursiveLevel, NonRecursiveLevel and
 * ItemURI. Keys are bound through AddParameterIn on the passed NorneniaDBCommand, so the SQL is
 * only complete when run on that same command. ConfigurationFileManager.IsMSSQL and IsOracle
 * choose the dialect.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

using Nornenia;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.API;

using HierarchyModule;
using HierarchyCommon;
using Nornenia.Unify.Common;
using wpcommon;



namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        public partial class FolderTreeQuery
        {
            /// <summary>
            /// Picks one of six templates from two choices: whether the URI has one level and, if
            /// so, whether its hierarchy is a document site. The database flags then pick the
            /// dialect. If neither IsMSSQL nor IsOracle is set, nothing is appended and no
            /// parameter is added to the command.
            /// </summary>
            public void AppendTempTableSQL(NorneniaDBCommand cmdGetItemsRec, StringBuilder sb)
            {
                // A single-level URI joins the document table with the recursive level. A deeper
                // URI instead filters the description table by the item's own key.
                if (ItemURI.GetLevelCount() == 1)
                { 
                    // The hierarchy record is looked up by the URI's HierarchyID only to read
                    // siteType, which decides whether the non-recursive level joins the filter.
                    HierarchyInfo hInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(ItemURI.HierarchyID);
                    if (hInfo.siteType == HierarchySiteType.Document)
                    {
                        if (ConfigurationFileManager.IsMSSQL)
                        {
                            // The {7} slot receives whatever AddParameterIn returns, so the item
                            // key reaches the SQL as a command parameter, not as text. The key is
                            // read from the first URI segment and parsed with Convert.ToInt32,
                            // which throws FormatException on non-numeric text.
                            sb.Append(string.Format(
@"SELECT * INTO #searchTempRows FROM (SELECT {0}, {1} FROM {2}
INNER JOIN {3}  ON 
    {3}.{4} 
    = {2}.{5} WHERE {6} = {7}) t1 OPTION (MAXRECURSION {8}); SELECT * INTO #firstBatch FROM #searchTempRows WHERE RowNumber BETWEEN 0 AND {9}; DROP TABLE #searchTempRows; ",
                                GetOrderByClause("Document"),
                                DocLevel.Repository.fullDescTableName,
                                DocLevel.Repository.fullTableName,
                                RecursiveLevel.Repository.fullTableName,
                                RecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                NonRecursiveLevel.Repository.fullTableName,
                                NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                cmdGetItemsRec.AddParameterIn(NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                DbType.Int32,
                                Convert.ToInt32(new ItemURI(ItemURI.GetUri(1)).FirstPrimaryKeyAsString)),
                                MaxRetries,
                                PacketSize,
                                ConfigurationFileManager.NorneniaDbSchemaDot
                                ));
                        }
                        else if (ConfigurationFileManager.IsOracle)
                        {
                            // Placeholders map as in the MSSQL branch above: MaxRetries fills
                            // MAXRECURSION ({8}) and PacketSize ({9}) is the upper RowNumber bound
                            // for #firstBatch. For example, a PacketSize of 50 keeps rows numbered
                            // 0 through 50.
                            sb.Append(string.Format(
@"SELECT * INTO #searchTempRows FROM (SELECT {0}, {1} FROM {2}
INNER JOIN {3}  ON 
    {3}.{4} 
    = {2}.{5} WHERE {6} = {7}) t1 OPTION (MAXRECURSION {8}); SELECT * INTO #firstBatch FROM #searchTempRows WHERE RowNumber BETWEEN 0 AND {9}; DROP TABLE #searchTempRows; ",
                                GetOrderByClause("Document"),
                                DocLevel.Repository.fullDescTableName,
                                DocLevel.Repository.fullTableName,
                                RecursiveLevel.Repository.fullTableName,
                                RecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                NonRecursiveLevel.Repository.fullTableName,
                                NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                cmdGetItemsRec.AddParameterIn(NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                DbType.Int32,
                                Convert.ToInt32(new ItemURI(ItemURI.GetUri(1)).FirstPrimaryKeyAsString)),
                                MaxRetries,
                                PacketSize,
                                ConfigurationFileManager.NorneniaDbSchemaDot
                                ));
                        }
                    }
                    else
                    {
                        // Argument positions here: {0} order-by text, {1} description table, {2}
                        // document table, {3} recursive table, {4} its key column, {5} the bound
                        // key parameter, {6} MaxRetries as MAXRECURSION and {7} PacketSize as the
                        // first-batch bound.
                        if (ConfigurationFileManager.IsMSSQL)
                        {
                            // Outside document sites the filter is built only from the recursive
                            // level, so this template has two placeholders fewer than the
                            // document-site branch.
                            sb.Append(string.Format(
@"SELECT * INTO #searchTempRows FROM (SELECT {0} FROM {1}
INNER JOIN {2} ON 
{2}.{3} = {1}.{4}
WHERE {3}.{4} = {5}) t1 OPTION (MAXRECURSION {6}); SELECT * INTO #firstBatch FROM #searchTempRows WHERE RowNumber BETWEEN 0 AND {7}; DROP TABLE #searchTempRows; ",
                                GetOrderByClause("Document"),
                                DocLevel.Repository.fullDescTableName,
                                DocLevel.Repository.fullTableName,
                                RecursiveLevel.Repository.fullTableName,
                                RecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                cmdGetItemsRec.AddParameterIn(RecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                DbType.Int32,
                                Convert.ToInt32(new ItemURI(ItemURI.GetUri(1)).FirstPrimaryKeyAsString)),
                                MaxRetries,
                                PacketSize,
                                ConfigurationFileManager.NorneniaDbSchemaDot
                                ));
                        }
                        else if (ConfigurationFileManager.IsOracle)
                        {
                            // Same argument layout as the MSSQL non-document template just above.
                            // The key is read from the first URI segment, so a non-numeric key
                            // throws FormatException before anything is appended.
                            sb.Append(string.Format(
@"SELECT * INTO #searchTempRows FROM (SELECT {0} FROM {1}
INNER JOIN {2} ON 
{2}.{3} = {1}.{4}
WHERE {3}.{4} = {5}) t1 OPTION (MAXRECURSION {6}); SELECT * INTO #firstBatch FROM #searchTempRows WHERE RowNumber BETWEEN 0 AND {7}; DROP TABLE #searchTempRows; ",
                                GetOrderByClause("Document"),
                                DocLevel.Repository.fullDescTableName,
                                DocLevel.Repository.fullTableName,
                                RecursiveLevel.Repository.fullTableName,
                                RecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                cmdGetItemsRec.AddParameterIn(RecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                                DbType.Int32,
                                Convert.ToInt32(new ItemURI(ItemURI.GetUri(1)).FirstPrimaryKeyAsString)),
                                MaxRetries,
                                PacketSize,
                                ConfigurationFileManager.NorneniaDbSchemaDot
                                ));
                        }
                    }
                }
                else
                {
                    // Unlike the single-level branches, the key comes straight from
                    // ItemURI.FirstPrimaryKeyAsString rather than from a new ItemURI built on
                    // GetUri(1). MaxRetries fills {4} and PacketSize fills {5}.
                    if (ConfigurationFileManager.IsMSSQL)
                    {
                        // For deeper URIs the item's own key, added to the command as a
                        // parameter, filters the recursive level's key column after the literal
                        // 'd' prefix.
                        sb.Append(string.Format(
@"SELECT * INTO #searchTempRows FROM (SELECT {0} FROM {1} 
WHERE {2} = (SELECT {2} FROM {1} WHERE {2} = 'd' + {3} ORDER BY {2})) t1 OPTION (MAXRECURSION {4}); 
SELECT * INTO #firstBatch FROM #searchTempRows WHERE RowNumber BETWEEN 0 AND {5}; DROP TABLE #searchTempRows; ",
                            GetOrderByClause("Document"),
                            DocLevel.Repository.fullDescTableName,
                            RecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                            cmdGetItemsRec.AddParameterIn(RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, Convert.ToInt32(ItemURI.FirstPrimaryKeyAsString)),
                            MaxRetries,
                            PacketSize,
                            ConfigurationFileManager.NorneniaDbSchemaDot
                            ));
                    }
                    else if (ConfigurationFileManager.IsOracle)
                    {
                        // This template takes one more slot than the MSSQL deeper-URI one, because
                        // the document table is placed after the description table. As a result,
                        // the key column moves to {3}, the parameter to {4}, MaxRetries to {5} and
                        // PacketSize to {6}.
                        sb.Append(string.Format(
@"SELECT * INTO #searchTempRows FROM (SELECT {0}, {1}  FROM {2} 
WHERE {3} = (SELECT {3} FROM {2} WHERE {3} = 'd' + {4} ORDER BY {3})) t1 OPTION (MAXRECURSION {5}); 
SELECT * INTO #firstBatch FROM #searchTempRows WHERE RowNumber BETWEEN 0 AND {6}; DROP TABLE #searchTempRows; ",
                            GetOrderByClause("Document"),
                            DocLevel.Repository.fullDescTableName,
                            DocLevel.Repository.fullTableName,
                            RecursiveLevel.Repository.FirstPrimaryKey.ColumnName,
                            cmdGetItemsRec.AddParameterIn(RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, Convert.ToInt32(ItemURI.FirstPrimaryKeyAsString)),
                            MaxRetries,
                            PacketSize,
                            ConfigurationFileManager.NorneniaDbSchemaDot
                            ));
                    }
                }
            }

            /// <summary>
            /// Returns only the second half of the temp-table step. It assumes #searchTempRows
            /// already exists, and it refers to a firstBatch1Size parameter that this method does
            /// not add to any command.
            /// </summary>
            public string GetTempTableSQL()
            {
                if (ConfigurationFileManager.IsMSSQL)
                {
                    // SQL Server named parameters use the @ prefix.
                    return string.Format(@"select * INTO #firstBatch FROM #searchTempRows WHERE RowNumber BETWEEN 0 AND @firstBatch1Size; DROP TABLE #searchTempRows; ",ConfigurationFileManager.NorneniaDbSchemaDot);
                }
                else
                {
                    // Every provider other than MSSQL falls into this branch and gets the colon
                    // parameter prefix, unlike AppendTempTableSQL, which emits nothing for an
                    // unknown provider.
                    return string.Format(@"select * INTO #firstBatch FROM #searchTempRows WHERE RowNumber BETWEEN 0 AND :firstBatch1Size; DROP TABLE #searchTempRows; ", ConfigurationFileManager.NorneniaDbSchemaDot);
                }

            }

            /// <summary>
            /// Opens the CTE column list with "(" and leaves it unclosed. Columns come in a fixed
            /// group order: the folder key or document fields, then non-recursive fields, then
            /// recursive fields. The anchor and recursive-member builders below emit the same group
            /// order, since CTE columns line up by position.
            /// </summary>
            public void AppendCTEFieldsSQL(StringBuilder sb)
            {
                sb.Append("(");
                if (cteType == CTEType.Folder)
                {
                    // First() throws InvalidOperationException when RecursiveFields is empty, so a
                    // folder CTE needs at least one recursive field.
                    SQLFieldInfo first = RecursiveFields.First();
                    // The folder key column is named from the level id in brackets. For example,
                    // LevelId 3 gives "[d3], ".
                    sb.Append(string.Format("[d{0}], ", first.LevelId));
                }
                else if (cteType == CTEType.Document)
                {
                    foreach (SQLFieldInfo field in DocFields)
                    {
                        field.AppendCTEField(sb, ", ");
                    }
                }

                // The non-recursive and recursive fields are appended with each field's own
                // default separator, whereas document fields pass ", " explicitly.
                foreach (SQLFieldInfo field in NonRecursiveFields)
                {
                    field.AppendCTEField(sb);
                }
                foreach (SQLFieldInfo field in RecursiveFields)
                {
                    field.AppendCTEField(sb);
                }
            }

            /// <summary>
            /// Builds the anchor member's select list in the same group order as
            /// AppendCTEFieldsSQL, also starting with an unclosed "(".
            /// </summary>
            public void AppendAnchorFieldsSQL(StringBuilder sb)
            {
                sb.Append("(");
                // For a folder CTE, the anchor row gets the key column plus two status columns
                // filled with the constants 1 and 2. It uses SQL Server's alias = expression form,
                // so for LevelId 3 it emits "[d3 EarliestVisibleStatus] = 1".
                if (cteType == CTEType.Folder)
                {
                    SQLFieldInfo first = RecursiveFields.First();
                    sb.Append(string.Format("[d{0}], ", first.LevelId));
                    sb.Append(string.Format("[d{0} EarliestVisibleStatus] = 1, ", first.LevelId));
                    sb.Append(string.Format("[d{0} LatestVisibleStatus] = 2, ", first.LevelId));
                }
                else if (cteType == CTEType.Document)
                {
                    foreach (SQLFieldInfo field in DocFields)
                    {
                        // The document fields use the four-argument AppendLevelField overload with
                        // ", " as separator, false and a null final argument, while the other
                        // groups use the default overload.
                        field.AppendLevelField(sb, ", ", false, null);
                    }
                }

                foreach (SQLFieldInfo field in NonRecursiveFields)
                {
                    field.AppendLevelField(sb);
                }
                foreach (SQLFieldInfo field in RecursiveFields)
                {
                    field.AppendLevelField(sb);
                }
            }

            /// <summary>
            /// Emits only the non-recursive fields, with no opening parenthesis, for callers that
            /// need those columns on their own.
            /// </summary>
            public void AppendNonRecFieldsSQL(StringBuilder sb)
            {
                foreach (SQLFieldInfo field in NonRecursiveFields)
                {
                    field.AppendLevelField(sb);
                }
            }

            /// <summary>
            /// Oracle form of the anchor list, using double-quoted identifiers with the alias after
            /// the expression instead of the alias = expression form. The folder branch takes its
            /// id from RecursiveLevel.LevelID, so it does not call First() on RecursiveFields.
            /// </summary>
            public void AppendFieldsOra(StringBuilder sb)
            {
                sb.Append("(");
                if (cteType == CTEType.Folder)
                {
                    // The key column is quoted and re-aliased under its own name. For LevelID 3
                    // this gives "d3" d3, .
                    sb.Append(string.Format(@"""d{0}"" d{0}, ", RecursiveLevel.LevelID));
                    // The status aliases embed NamedItemURI.TextConnector between the level column
                    // name and the status word, and they carry the same constants 1 and 2 as the
                    // MSSQL anchor.
                    sb.Append(string.Format(@"1 ""d{0} {1} EarliestVisibleStatus"", ", RecursiveLevel.LevelID, SearchBoxCommon.NamedItemURI.TextConnector));
                    sb.Append(string.Format(@"2 ""d{0} {1} LatestVisibleStatus"", ", RecursiveLevel.LevelID, SearchBoxCommon.NamedItemURI.TextConnector));
                }
                else if (cteType == CTEType.Document)
                {
                    foreach (SQLFieldInfo field in DocFields)
                    {
                        // The document fields receive the recursive level's name, or an empty
                        // string when LevelName is null, along with the fixed alias argument
                        // "DocFieldAlias".
                        field.AppendLevelField(sb, RecursiveLevel.LevelName ?? "", ", ", false, "DocFieldAlias");
                    }
                }
                foreach (SQLFieldInfo field in NonRecursiveFields)
                {
                    field.AppendLevelField(sb);
                }
                foreach (SQLFieldInfo field in RecursiveFields)
                {
                    field.AppendLevelField(sb);
                }
            }

            /// <summary>
            /// Builds the recursive member's select list in the same group order as the CTE header
            /// and the anchor list, starting with an unclosed "(".
            /// </summary>
            public void AppendRecursiveFieldsSQL(StringBuilder sb)
            {
                sb.Append("(");
                if (cteType == CTEType.Folder)
                {
                    // The folder branch emits three bare values: the level id, the TextConnector
                    // text, then the level id again. These sit in the positions of the anchor's
                    // key and two status columns.
                    SQLFieldInfo first = RecursiveFields.First();
                    sb.Append(string.Format("{0}, ", first.LevelId));
                    sb.Append(string.Format("{0}, ", SearchBoxCommon.NamedItemURI.TextConnector, first.LevelId));
                    sb.Append(string.Format("{0}, ", first.LevelId));
                }
                else if (cteType == CTEType.Document)
                {
                    foreach (SQLFieldInfo field in DocFields)
                    {
                        // A document field whose column is exactly "#Name" is written as the
                        // literal CAST(0 as BIT) followed by ", #Name". Every other document field
                        // goes through AppendLevelField with an empty prefix and true.
                        if (field.ColumnName == "#Name")
                        {
                            sb.Append(@"CAST(0 as BIT) ");
                            sb.Append(", " + field.ColumnName);
                        }
                        else
                        {
                            field.AppendLevelField(sb, "", true);
                        }
                    }
                }

                foreach (SQLFieldInfo field in NonRecursiveFields)
                {
                    // Non-recursive columns go through AppendFieldAsNull here, whereas the anchor
                    // list used AppendLevelField, so the recursive member differs from the anchor
                    // only in this group.
                    field.AppendFieldAsNull(sb);
                }
                foreach (SQLFieldInfo field in RecursiveFields)
                {
                    // Recursive fields are written the same way as in the anchor list.
                    field.AppendLevelField(sb);
                }
            }

            /// <summary>
            /// Writes the anchor's FROM target, the recursive level's table and alias, followed by
            /// a WHERE clause whose values are all bound as parameters on cmdGetItemsRec.
            /// </summary>
            public void AppendAnchorFolderFromClause(NorneniaDBCommand cmdGetItemsRec, StringBuilder sb)
            {
                sb.Append(RecursiveLevel.FullTableName);
                sb.Append(" " + RecursiveLevel.LevelName);
                // The key is parsed before any branch runs, so a non-numeric
                // FirstPrimaryKeyAsString throws FormatException even for a root URI whose branch
                // never uses intPKID.
                Int32 intPKID = Convert.ToInt32(ItemURI.FirstPrimaryKeyAsString);
                if (ConfigurationFileManager.IsMSSQL)
                {
                    // When a non-recursive level exists, SQL Server joins it with LEFT OUTER JOIN
                    // on its first key matching the recursive level's #RecordID.
                    if (NonRecursiveLevel != null)
                    {
                        sb.Append(LEFT_OUTER_JOIN);
                        sb.Append(NonRecursiveLevel.FullTableName);
                        sb.Append(" " + NonRecursiveLevel.LevelName);
                        sb.Append(" ON " + NonRecursiveLevel.LevelName + "." + NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName + "=" + RecursiveLevel.LevelName + ".#RecordID");
                        sb.Append(" WHERE ");

                        // A root URI matches #RecordID against a parameter of 0. Here the
                        // parameter is named after the recursive level's key column instead of
                        // RootRecID.
                        if (ItemURI.IsRoot)
                        {
                            sb.Append(RecursiveLevel.LevelName + ".#RecordID = " + cmdGetItemsRec.AddParameterIn(RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, 0));
                        }
                        else
                        {
                            // A non-root URI needs two conditions: the non-recursive key equals
                            // the parsed item key and #RecordID equals 0. For a key of "42", the
                            // two parameters hold 42 and 0.
                            sb.Append(NonRecursiveLevel.LevelName + "." + NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName + " = " + cmdGetItemsRec.AddParameterIn(NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, intPKID) + " AND " + RecursiveLevel.LevelName + ".#RecordID = " + cmdGetItemsRec.AddParameterIn("RootRecID", DbType.Int32, 0));
                        }
                    }
                    else
                    {
                        sb.Append(" WHERE ");
                        if (ItemURI.IsRoot)
                        {
                            // Without a non-recursive level, the root is matched on the #RecordID
                            // column with a parameter value of 0.
                            sb.Append(string.Format("{0}.{1} = {2}", RecursiveLevel.LevelName, "#RecordID", cmdGetItemsRec.AddParameterIn("RootRecID", DbType.Int32, 0)));
                        }
                        else
                        {
                            // Without a non-recursive level, a non-root item is matched on the
                            // recursive level's own first key column with the parsed value.
                            sb.Append(string.Format("{0}.{1} = {2}"
                                , RecursiveLevel.LevelName
                                , RecursiveLevel.Repository.FirstPrimaryKey.ColumnName
                                , cmdGetItemsRec.AddParameterIn(RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, intPKID)));
                        }
                    }
                }
                else
                {
                    // The non-MSSQL branch never adds the non-recursive join, even when
                    // NonRecursiveLevel is set, and it covers every provider other than MSSQL.
                    if (ItemURI.IsRoot)
                    {
                        // #RecordID is double-quoted because an Oracle identifier that begins with
                        // # must be quoted.
                        sb.Append(" WHERE " + RecursiveLevel.LevelName + ".\"#RecordID\" = " + cmdGetItemsRec.AddParameterIn("RootRecID", DbType.Int32, 0));
                    }
                    else
                    {
                        sb.Append(" WHERE " + RecursiveLevel.LevelName + "." + RecursiveLevel.Repository.FirstPrimaryKey.ColumnName + " = " + cmdGetItemsRec.AddParameterIn(RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, intPKID));
                    }
                }
            }

            /// <summary>
            /// Builds the anchor FROM clause for document CTEs. The row source and the level tables
            /// are joined in a different order for each dialect. If neither IsMSSQL nor IsOracle is
            /// set, nothing is appended.
            /// </summary>
            public void AppendAnchorDocFromClause(StringBuilder sb)
            {
                if (ConfigurationFileManager.IsMSSQL)
                {
                    // SQL Server starts from the NORNENIA_HierarchyMigration and
                    // EXECUTE_REPLACEMENT text and then joins the recursive level on its first key
                    // matching that source's #RecordID.
                    sb.Append(" NORNENIA_HierarchyMigration " + ConfigurationFileManager.NorneniaDbSchemaDot + "EXECUTE_REPLACEMENT ");
                    sb.Append(INNER_JOIN);
                    sb.Append(RecursiveLevel.FullTableName);
                    sb.Append(" " + RecursiveLevel.LevelName);
                    sb.Append(
                            string.Format(" ON {0}.{1} = {2}.#RecordID"
                            , RecursiveLevel.LevelName
                            , RecursiveLevel.Repository.FirstPrimaryKey.ColumnName
                            , ConfigurationFileManager.NorneniaDbSchemaDot + "EXECUTE_REPLACEMENT"
                            ));

                    // The optional non-recursive level is joined with an inner join, on its first
                    // key matching the recursive level's #ID. Rows without a match are therefore
                    // dropped, unlike in the folder clause's left join.
                    if (NonRecursiveLevel != null)
                    {
                        sb.Append(INNER_JOIN);
                        sb.Append(NonRecursiveLevel.FullTableName);
                        sb.Append(" " + NonRecursiveLevel.LevelName);
                        // Only placeholders {0} to {2} appear in this format string.
                        sb.Append(string.Format(" ON {0}.{2} = {1}.#ID"
                            , NonRecursiveLevel.LevelName
                            , RecursiveLevel.LevelName
                            , NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName
                            , "ANameTable"
                                ));
                    }
                }
                else if (ConfigurationFileManager.IsOracle)
                {
                    // Oracle begins with the recursive level and the optional non-recursive level.
                    // The row source is joined last under the alias ANCHOR.
                    sb.Append(RecursiveLevel.FullTableName);
                    sb.Append(" " + RecursiveLevel.LevelName);

                    if (NonRecursiveLevel != null)
                    {
                        sb.Append(INNER_JOIN);
                        sb.Append(NonRecursiveLevel.FullTableName);
                        sb.Append(" " + NonRecursiveLevel.LevelName);
                        sb.Append(string.Format(" ON {0}.{2} = {1}.\"#ID\""
                            , NonRecursiveLevel.LevelName
                            , RecursiveLevel.LevelName
                            , NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName
                            , "ANameTable"
                                ));
                    }
                    sb.Append(INNER_JOIN);
                    sb.Append(" NORNENIA_HierarchyMigration " + ConfigurationFileManager.NorneniaDbSchemaDot + "EXECUTE_REPLACEMENT ANCHOR");
                    // The join column is the quoted level id. For LevelID 3 the clause reads ON
                    // ANCHOR."d3"= followed by the recursive alias and its first key column.
                    sb.Append(" ON ANCHOR.\"d" + RecursiveLevel.LevelID);
                    sb.Append("\"=");
                    sb.Append(RecursiveLevel.LevelName);
                    sb.Append("." + RecursiveLevel.Repository.FirstPrimaryKey.ColumnName + " ");
                }
            }
        }
    }
}
