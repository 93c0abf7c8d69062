/*
 * Adds one-call helpers to the connection. Most of them build a command, or a builder from
 * NorneniaDBCommandBuilder, bind parameters read from flat object arrays in strides of two or
 * three, run it and dispose of it in a using. ExecuteSelect, CreateSelect and CreateProc instead
 * hand the command or builder to the caller, who then owns it. The schema helpers query
 * INFORMATION_SCHEMA with case-insensitive name tests and issue ALTER TABLE with defaults written
 * as literals, and GetListConditionForIN writes IN lists as literal text. Engine-specific SQL
 * depends on IsMSSQL, IsOracle, IsPostgreSql and TypeOfDb.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        public partial class NorneniaDBConnection
        {
            #region One-statement helpers

            /// <summary>
            /// A command on <paramref name="sql"/> with the parameters given as name/value pairs
            /// (<c>"name1", value1, "name2", value2, ...</c>); the SQL refers to them by their markers.
            /// </summary>
            private NorneniaDBCommand CreateCommandWithPairs(IDbTransaction trans, string sql, object[] nameValuePairs)
            {
                // A null array means no parameters. An odd length is rejected before any command
                // is created, so a missing value can never shift later names onto the wrong
                // values.
                if (nameValuePairs != null && nameValuePairs.Length % 2 != 0)
                    throw new ArgumentException("Parameters are given as name/value pairs.", nameof(nameValuePairs));
                NorneniaDBCommand cmd = CreateCommand(trans, sql);
                // Even slots hold names, read with Convert.ToString, and odd slots hold their
                // values. For example, ("id", 5, "name", "x") binds id to 5 and name to "x".
                for (int i = 0; nameValuePairs != null && i < nameValuePairs.Length; i += 2)
                    cmd.AddParameterInValue(Convert.ToString(nameValuePairs[i]), nameValuePairs[i + 1]);
                return cmd;
            }

            /// <summary>Runs a query; the reader closes the command with it.</summary>
            public IDataReader ExecuteSelect(IDbTransaction trans, string sql, params object[] nameValuePairs)
            {
                // The command is not disposed here, unlike in ExecuteScalar and ExecuteNonQuery;
                // it stays with the returned reader, which the caller must dispose.
                NorneniaDBCommand cmd = CreateCommandWithPairs(trans, sql, nameValuePairs);
                return cmd.ExecuteReader();
            }

            /// <summary>The first column of the first row: null when there is no row, DBNull when the value is NULL.</summary>
            public object ExecuteScalar(IDbTransaction trans, string sql, params object[] nameValuePairs)
            {
                // The using block disposes of the command as soon as the scalar has been read.
                using (NorneniaDBCommand cmd = CreateCommandWithPairs(trans, sql, nameValuePairs))
                    return cmd.ExecuteScalar();
            }

            /// <summary>
            /// Runs a statement whose parameters are name/value pairs and returns the count from
            /// ExecuteNonQuery; the command is disposed afterwards.
            /// </summary>
            public int ExecuteNonQuery(IDbTransaction trans, string sql, params object[] nameValuePairs)
            {
                using (NorneniaDBCommand cmd = CreateCommandWithPairs(trans, sql, nameValuePairs))
                    return cmd.ExecuteNonQuery();
            }

            /// <summary>Like <see cref="ExecuteScalar(IDbTransaction, string, object[])"/>, with typed parameters given as name/DbType/value triples.</summary>
            public object ExecuteTypedScalar(IDbTransaction trans, string sql, params object[] nameTypeValueTriples)
            {
                // Triples are checked the same way as pairs: a length not divisible by three
                // throws, and a null array binds nothing.
                if (nameTypeValueTriples != null && nameTypeValueTriples.Length % 3 != 0)
                    throw new ArgumentException("Parameters are given as name/DbType/value triples.", nameof(nameTypeValueTriples));
                using (NorneniaDBCommand cmd = CreateCommand(trans, sql))
                {
                    // Slot i is the name and slot i + 2 the value; slot i + 1 must be a boxed
                    // DbType, or the cast throws. Example: ("id", DbType.Int32, 5).
                    for (int i = 0; nameTypeValueTriples != null && i < nameTypeValueTriples.Length; i += 3)
                        cmd.AddParameterIn(Convert.ToString(nameTypeValueTriples[i]), (DbType)nameTypeValueTriples[i + 1], nameTypeValueTriples[i + 2]);
                    return cmd.ExecuteScalar();
                }
            }

            /// <summary>Inserts one row into <c>schema.table</c> from column/value pairs; returns the number of rows inserted.</summary>
            public int ExecuteInsert(IDbTransaction trans, string schema, string table, params object[] columnValuePairs)
            {
                // Unlike the other helpers, an empty or null array is rejected as well, since the
                // builder would otherwise list no columns at all.
                if (columnValuePairs == null || columnValuePairs.Length == 0 || columnValuePairs.Length % 2 != 0)
                    throw new ArgumentException("Values are given as column/value pairs.", nameof(columnValuePairs));
                // The builder owns the command, so disposing of it frees the command too. No auto
                // key is set, so Execute returns the ExecuteNonQuery count.
                using (NorneniaDBCommandBuilder.Insert insert = CreateInsert(trans, BuildObjectName(schema, table)))
                {
                    // Each value is typed by GetDbType after its value. A column given twice gets
                    // a second parameter with a suffix, for example ID and then ID_1.
                    for (int i = 0; i < columnValuePairs.Length; i += 2)
                        insert.AddValue(Convert.ToString(columnValuePairs[i]), columnValuePairs[i + 1]);
                    return insert.Execute();
                }
            }

            /// <summary>Deletes the rows of <paramref name="table"/> whose <paramref name="column"/> equals <paramref name="value"/>.</summary>
            public int ExecuteTypedDelete(IDbTransaction trans, NorneniaDBTableInfo table, ColumnInfo column, object value)
            {
                // The builder's constructor runs the name through TableOfStatement, so a statement
                // head such as "DELETE FROM s.T" also yields s.T.
                using (NorneniaDBCommandBuilder.Delete delete = CreateDelete(trans, table.TableName))
                {
                    // A null or DBNull value becomes column IS NULL with no parameter, so the rows
                    // where the column is NULL are deleted.
                    delete.AddConditionEqual(column, value);
                    // This is the only condition, so every row that matches it is deleted; the
                    // result is the number of affected rows.
                    return delete.Execute();
                }
            }

            /// <summary>
            /// <c>SELECT column FROM table WHERE c1 = v1 AND ...</c> with the conditions as column/value pairs;
            /// <paramref name="maxRows"/> above 0 limits the rows (TOP on SQL Server, LIMIT elsewhere), -1 does not.
            /// </summary>
            public NorneniaDBCommand CreateSelect(IDbTransaction trans, int maxRows, string column, string table, params object[] conditionPairs)
            {
                if (conditionPairs != null && conditionPairs.Length % 2 != 0)
                    throw new ArgumentException("Conditions are given as column/value pairs.", nameof(conditionPairs));
                // The caller owns the returned command; it is not disposed here.
                NorneniaDBCommand cmd = CreateCommand(trans);
                List<string> conditions = new List<string>();
                // Each parameter name gets the pair index as a suffix, so the same column twice
                // stays distinct: pairs ("t.ID", 5, "ID", 6) give ID_0 and ID_1. A null value uses
                // up an index but adds no parameter.
                for (int i = 0; conditionPairs != null && i < conditionPairs.Length; i += 2)
                {
                    string col = Convert.ToString(conditionPairs[i]);
                    object value = conditionPairs[i + 1];
                    if (value == null || value == DBNull.Value)
                        conditions.Add(col + " IS NULL");
                    else
                        conditions.Add(col + " = " + cmd.AddParameterInValue(NorneniaDBCommandBuilder.ParamNameFor(col) + "_" + (i / 2), value));
                }
                // All conditions are joined with AND; with no pairs the select has no WHERE.
                string where = conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : string.Empty;
                // Only a positive maxRows limits the rows; 0 or -1 reads all of them. Example:
                // maxRows 10 on Oracle with no conditions gives SELECT c FROM t WHERE ROWNUM <=
                // 10, and with conditions the ROWNUM test is joined by AND. Engines other than SQL
                // Server and Oracle get LIMIT at the end.
                if (maxRows > 0 && IsMSSQL)
                    cmd.CommandText = "SELECT TOP " + maxRows + " " + column + " FROM " + table + where;
                else if (maxRows > 0 && IsOracle)
                    cmd.CommandText = "SELECT " + column + " FROM " + table + where + (where.Length > 0 ? " AND" : " WHERE") + " ROWNUM <= " + maxRows;
                else
                    cmd.CommandText = "SELECT " + column + " FROM " + table + where + (maxRows > 0 ? " LIMIT " + maxRows : string.Empty);
                return cmd;
            }

            #endregion

            #region Schema

            /// <summary>
            /// Counts matching rows of one INFORMATION_SCHEMA view, named by view (TABLES, VIEWS or
            /// COLUMNS); a non-null column adds a COLUMN_NAME test.
            /// </summary>
            private bool ObjectExists(IDbTransaction trans, string objectName, string view, string column)
            {
                SplitObjectName(objectName, out string schema, out string name);
                using (NorneniaDBCommand cmd = CreateCommand(trans))
                {
                    // Both sides go through UPPER, so the match ignores case. Brackets and double
                    // quotes are trimmed from the ends of each name, so [Orders] and "Orders" both
                    // match Orders.
                    string sql = "SELECT COUNT(*) FROM INFORMATION_SCHEMA." + view + " WHERE UPPER(TABLE_NAME) = UPPER("
                        + cmd.AddParameterIn("obj_name", DbType.String, name.Trim('[', ']', '"')) + ")";
                    // Without a schema the TABLE_SCHEMA test is left out, so a name in any schema
                    // counts.
                    if (!string.IsNullOrEmpty(schema))
                        sql += " AND UPPER(TABLE_SCHEMA) = UPPER(" + cmd.AddParameterIn("obj_schema", DbType.String, schema.Trim('[', ']', '"')) + ")";
                    if (column != null)
                        sql += " AND UPPER(COLUMN_NAME) = UPPER(" + cmd.AddParameterIn("obj_column", DbType.String, column.Trim('[', ']', '"')) + ")";
                    cmd.CommandText = sql;
                    // Convert.ToInt32 accepts whatever numeric type the provider returns for
                    // COUNT(*), and any count above zero means the object exists.
                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            }

            /// <summary>True when the table (or view) <c>schema.name</c> exists.</summary>
            public bool TableExists(string tableName, IDbTransaction trans) => ObjectExists(trans, tableName, "TABLES", null);

            /// <summary>
            /// Combines schema and table through BuildObjectName and checks the result like the
            /// single-name overload; the transaction defaults to null.
            /// </summary>
            public bool TableExists(string schema, string tableName, IDbTransaction trans = null) => TableExists(BuildObjectName(schema, tableName), trans);

            /// <summary>True when the view <c>schema.name</c> exists.</summary>
            public bool ViewExists(string viewName, IDbTransaction trans) => ObjectExists(trans, viewName, "VIEWS", null);

            public bool ViewExists(string schema, string viewName, IDbTransaction tran) => ViewExists(BuildObjectName(schema, viewName), tran);

            /// <summary>True when the table or view <paramref name="tableName"/> has the column <paramref name="columnName"/>.</summary>
            public bool CheckTableColumn(IDbTransaction trans, string tableName, string columnName) => ObjectExists(trans, tableName, "COLUMNS", columnName);

            /// <summary>The columns of a table or view, in their order, with type and sizes.</summary>
            public List<ColumnInfo> ReadTableColums(IDbTransaction trans, string tableName)
            {
                SplitObjectName(tableName, out string schema, out string name);
                List<ColumnInfo> result = new List<ColumnInfo>();
                using (NorneniaDBCommand cmd = CreateCommand(trans))
                {
                    // Reads one row per column in ORDINAL_POSITION order, with the same
                    // case-insensitive, quote-trimming name tests as ObjectExists.
                    string sql = "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE UPPER(TABLE_NAME) = UPPER("
                        + cmd.AddParameterIn("obj_name", DbType.String, name.Trim('[', ']', '"')) + ")";
                    if (!string.IsNullOrEmpty(schema))
                        sql += " AND UPPER(TABLE_SCHEMA) = UPPER(" + cmd.AddParameterIn("obj_schema", DbType.String, schema.Trim('[', ']', '"')) + ")";
                    cmd.CommandText = sql + " ORDER BY ORDINAL_POSITION";
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // DATA_TYPE is mapped both to a FieldType and to a DbType for
                            // TypeOfDb, and is also kept as text. A NULL CHARACTER_MAXIMUM_LENGTH
                            // reads as the default 0.
                            string type = reader.ConvertValue<string>(1);
                            int charLength = reader.ConvertValue<int>(2, 0);
                            FieldType fieldType = GetColumnDataType(TypeOfDb, type);
                            // Any non-zero character length, including a negative one, makes the
                            // column sized (Len1). Otherwise Numeric and Decimal get Len2 and the
                            // rest Len0. Examples: varchar(50) gives Len1 with size 50, and
                            // decimal(10,2) gives Len2 with size 10 and scale 2.
                            LenType lenType = charLength != 0 ? LenType.Len1
                                : (fieldType == FieldType.Numeric || fieldType == FieldType.Decimal ? LenType.Len2 : LenType.Len0);
                            // The size argument is the character length for Len1 and
                            // NUMERIC_PRECISION otherwise, so even a Len0 integer column carries
                            // its precision. IS_NULLABLE counts as nullable only when it reads
                            // YES, in any case.
                            result.Add(new ColumnInfo(reader.ConvertValue<string>(0), GetColumnDbType(TypeOfDb, type), type, lenType,
                                lenType == LenType.Len1 ? charLength : reader.ConvertValue<int>(3, 0), reader.ConvertValue<int>(4, 0),
                                string.Equals(reader.ConvertValue<string>(5), "YES", StringComparison.OrdinalIgnoreCase)));
                        }
                    }
                }
                return result;
            }

            /// <summary>The column types that a user may give new columns on this engine (name and default size).</summary>
            public List<ColumnInfo> ListValidColumnTypes()
            {
                List<ColumnInfo> result = new List<ColumnInfo>();
                // The fixed list of generic types is mapped to the engine's type names in this
                // order.
                foreach (FieldType type in new[] { FieldType.VARCHAR, FieldType.NVARCHAR, FieldType.CHAR, FieldType.NCHAR, FieldType.TEXT, FieldType.NTEXT,
                    FieldType.Integer, FieldType.Long, FieldType.Short, FieldType.Decimal, FieldType.Float, FieldType.Bit,
                    FieldType.Date, FieldType.DateTime, FieldType.UNIQUEIDENTIFIER })
                {
                    string name = GetColumnDataType(TypeOfDb, type);
                    // Several generic types can map to the same engine name; only the first is
                    // kept, so each name appears once.
                    if (result.Any(c => c.Type == name))
                        continue;
                    // Character types default to size 255 and Decimal to precision 18 with scale
                    // 2; the others have no size. Every entry is nullable and uses the type name
                    // as its column name.
                    bool sized = type == FieldType.VARCHAR || type == FieldType.NVARCHAR || type == FieldType.CHAR || type == FieldType.NCHAR;
                    bool precise = type == FieldType.Decimal;
                    result.Add(new ColumnInfo(name, GetDbType(type), name, sized ? LenType.Len1 : (precise ? LenType.Len2 : LenType.Len0),
                        sized ? 255 : (precise ? 18 : 0), precise ? 2 : 0, true));
                }
                return result;
            }

            /// <summary>ALTER TABLE ... ADD a column of the given type; a default value is written as a literal.</summary>
            public void AddTableColum(IDbTransaction trans, string tableName, ColumnInfo column, object defaultValue)
            {
                // PostgreSQL gets ADD COLUMN and the other engines plain ADD; the table and column
                // names go into the text as given.
                string sql = "ALTER TABLE " + tableName + " ADD " + (IsPostgreSql ? "COLUMN " : string.Empty) + column.Name + " " + column.TypeDefinition;
                // A null or DBNull default adds no DEFAULT clause.
                if (defaultValue != null && defaultValue != DBNull.Value)
                    sql += " DEFAULT " + SqlLiteral(defaultValue);
                sql += column.Nullable ? " NULL" : " NOT NULL";
                // No pairs are passed, so the statement runs without parameters.
                ExecuteNonQuery(trans, sql);
            }

            /// <summary>ALTER TABLE ... DROP COLUMN.</summary>
            public void RemoveTableColumn(IDbTransaction trans, string tableName, string columnName)
            {
                ExecuteNonQuery(trans, "ALTER TABLE " + tableName + " DROP COLUMN " + columnName);
            }

            /// <summary>
            /// The cases are tried in order; DateTime is IFormattable, so its case must stay above
            /// the IFormattable one to keep its quoted form.
            /// </summary>
            private static string SqlLiteral(object value)
            {
                switch (value)
                {
                    // Quotes inside strings are doubled, so it's becomes 'it''s'.
                    case string s: return "'" + s.Replace("'", "''") + "'";
                    case bool b: return b ? "1" : "0";
                    // Dates are written to the second in the invariant culture; fractions of a
                    // second are dropped.
                    case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
                    // Numbers use the invariant culture, so 1.5 stays 1.5 rather than 1,5 under
                    // other cultures.
                    case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                    default: return "'" + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''") + "'";
                }
            }

            #endregion

            #region Lists

            /// <summary>
            /// The inside of an IN (...) list for <paramref name="ids"/>, written as literals: numbers as they are, strings
            /// quoted with their quotes doubled. An empty list gives NULL (which matches nothing).
            /// </summary>
            public string GetListConditionForIN<T>(IDbTransaction trans, string schema, T[] ids, DbType type)
            {
                // Returning NULL keeps the caller's IN (...) valid SQL, since empty parentheses
                // would not parse.
                if (ids == null || ids.Length == 0)
                    return "NULL";
                // Text form is chosen by T or by the DbType. For example, {"a", "b'c"} gives 'a',
                // 'b''c'.
                if (typeof(T) == typeof(string) || type == DbType.String || type == DbType.AnsiString)
                    return string.Join(", ", ids.Select(id => "'" + Convert.ToString(id, System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''") + "'"));
                // Other ids pass through Convert.ToDecimal and back to invariant text, so {3, 7}
                // gives 3, 7. An id that is not a number throws in the conversion.
                return string.Join(", ", ids.Select(id => Convert.ToString(Convert.ToDecimal(id, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture)));
            }

            /// <summary>Oracle passes long id lists as an array type of the schema; that needs the Oracle provider.</summary>
            public string OracleMakeArrayParameter<T>(IDbTransaction trans, string schema, DbType type, T[] ids)
            {
                // On other engines this returns the same literal list as GetListConditionForIN; on
                // Oracle it always throws.
                if (!IsOracle)
                    return GetListConditionForIN(trans, schema, ids, type);
                throw new NorneniaDBException("Oracle array parameters need the Oracle provider, which this build does not hold.");
            }

            #endregion

            /// <summary>A number column as int (see <see cref="DBAccess.ReadNumeric(IDataRecord, int)"/>).</summary>
            public static int ReadNumeric(IDataRecord record, int index) => DBAccess.ReadNumeric(record, index);

            /// <summary>The DbType for values of a CLR type.</summary>
            public static DbType DBTypeFromType(Type type) => GetDbType(type);

            #region Stored procedures

            /// <summary>
            /// Returns a stored-procedure builder with no arguments. The caller adds parameters and
            /// disposes of it, which also disposes of its command.
            /// </summary>
            public NorneniaDBCommandBuilder.StoredProcedure CreateProc(IDbTransaction trans, string procedureName)
            {
                return new NorneniaDBCommandBuilder.StoredProcedure(this, trans, procedureName, null);
            }

            /// <summary>
            /// Each entry of args becomes an input parameter typed after its value. The name passes
            /// through TableOfStatement, which keeps a plain procedure name.
            /// </summary>
            public NorneniaDBCommandBuilder.StoredProcedure CreateProc(IDbTransaction trans, string procedureName, IDictionary<string, object> args)
            {
                return new NorneniaDBCommandBuilder.StoredProcedure(this, trans, procedureName, args);
            }

            #endregion
        }
    }
}
