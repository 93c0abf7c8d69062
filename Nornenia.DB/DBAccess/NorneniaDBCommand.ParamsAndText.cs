using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        public partial class NorneniaDBCommand
        {
            private bool _autoParamPrefix = true;

            /// <summary>
            /// True (the default): the AddParameter* methods return the engine's marker ('@name' or ':name').
            /// False: the SQL text carries its own markers, the methods return the bare name.
            /// </summary>
            public bool AutoParamPrefix
            {
                get { return _autoParamPrefix; }
                set { _autoParamPrefix = value; }
            }

            /// <summary>Oracle's fetch size for LONG columns; other engines read the whole value and ignore it.</summary>
            public int InitialLONGFetchSize { get; set; }

            public string AddParamIn(string name, DbType type, object value) => AddParameterIn(name, type, value);

            public string AddParamIn(string name, DbType type, object value, int size) => AddParameterIn(name, type, value, size);

            public string AddParamIn(string name, object value) => AddParameterInValue(name, value);

            public string AddParamOut(string name, DbType type, int size) => AddParameterOut(name, type, size);

            /// <summary>An output parameter with size (text) or precision and scale (numbers); 0 keeps the provider's default.</summary>
            public string AddParamOut(string name, DbType type, int size, int scale)
            {
                string marker = AddParameterOut(name, type, size);
                if (scale > 0)
                    FindParameter(name).Scale = (byte)scale;
                return marker;
            }

            public string AddParam(string name, DbType type, ParameterDirection direction, int size) => AddParameter(name, type, direction, DBNull.Value, size);

            public string AddParamCursor(string name) => AddParameterCursor(name);

            public void SetParameter(string name, object value) => SetParamValue(name, value);

            /// <summary>
            /// The value of a parameter as text (invariant culture); null when it is null or DBNull. Callers
            /// read procedure outputs with it (a table name, or a number through Convert.ToInt32).
            /// </summary>
            public string GetParameterValue(string name)
            {
                object value = GetParamValue(name);
                return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }

            /// <summary>Runs the command and returns the number of rows it touched.</summary>
            public int Execute() => ExecuteNonQuery();

            /// <summary>
            /// Like <see cref="ExecuteReader()"/>, but a missing table or view (SQL Server 208, PostgreSQL 42P01) gives an
            /// empty result instead of an error.
            /// </summary>
            public IDataReader ExecuteReaderIgnoreNoObject()
            {
                try
                {
                    return ExecuteReader();
                }
                catch (NorneniaDBException ex) when (ex.ErrorCode == 208 || ex.SqlState == "42P01")
                {
                    return new DataTable().CreateDataReader();
                }
            }

            /// <summary>
            /// An identifier written so the engine takes it as it is: [name] on SQL Server; on PostgreSQL a plain name stays
            /// unquoted (so it folds to lower case like the schema's names), other names get double quotes.
            /// </summary>
            public string QuoteName(string name)
            {
                if (string.IsNullOrEmpty(name))
                    return name;
                if (IsMSSQL)
                    return "[" + name.Trim('[', ']').Replace("]", "]]") + "]";
                if (Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
                    return name;
                return "\"" + name.Trim('"').Replace("\"", "\"\"") + "\"";
            }

            /// <summary>
            /// Sets the command text to rows <paramref name="rowStart"/>..<paramref name="rowEnd"/> (1-based) of
            /// <c>SELECT columns &lt;fromClause&gt; ORDER BY sort</c>. <paramref name="fromClause"/> is either the
            /// part from FROM on, or a whole SELECT.
            /// </summary>
            public void SetCommandTextWithPaging(string columns, string sort, string fromClause, int rowStart, int rowEnd)
            {
                string inner = fromClause.Trim();
                string numbered = inner.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)
                    ? "SELECT q_.*, ROW_NUMBER() OVER (ORDER BY " + sort + ") AS ROWNUM_ FROM (" + inner + ") q_"
                    : "SELECT " + columns + ", ROW_NUMBER() OVER (ORDER BY " + sort + ") AS ROWNUM_ " + inner;
                string start = AddParameterIn("rowStart_", DbType.Int32, rowStart);
                string end = AddParameterIn("rowEnd_", DbType.Int32, rowEnd);
                CommandText = "SELECT * FROM (" + numbered + ") p_ WHERE ROWNUM_ BETWEEN " + start + " AND " + end + " ORDER BY ROWNUM_";
            }

            /// <summary>
            /// The SELECT of the rows of <paramref name="table"/> that match <paramref name="startCondition"/> and all rows
            /// below them (child rows point to their parent through <paramref name="parentColumn"/>): CONNECT BY on Oracle,
            /// a recursive WITH elsewhere. With <paramref name="excludeStart"/> the starting rows are left out; the other
            /// arguments are not used.
            /// </summary>
            public string BuildRecursiveCommandText(string table, string startCondition, string idColumn, string parentColumn,
                bool excludeStart, string extraColumns, string extraCondition, string parentParameter)
            {
                if (IsOracle)
                {
                    return "SELECT * FROM " + table + " START WITH " + startCondition + " CONNECT BY PRIOR " + idColumn + " = " + parentColumn
                        + (excludeStart ? " AND LEVEL > 1" : string.Empty);
                }
                string recursive = IsMSSQL ? "WITH" : "WITH RECURSIVE";
                return recursive + " tree_ AS (SELECT A.*, 0 AS LEVEL_ FROM " + table + " A WHERE " + startCondition
                    + " UNION ALL SELECT C.*, tree_.LEVEL_ + 1 FROM " + table + " C JOIN tree_ ON C." + parentColumn + " = tree_." + idColumn + ")"
                    + " SELECT * FROM tree_" + (excludeStart ? " WHERE LEVEL_ > 0" : string.Empty);
            }
        }
    }
}
