using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// Builds INSERT, UPDATE and DELETE commands from column/value pairs and conditions, and SELECT commands from
        /// SQL with named arguments. Every value travels as a parameter named after its column, so
        /// <see cref="Base.SetParamValue"/> can change it between two <see cref="Base.Execute"/> calls.
        /// </summary>
        public static partial class NorneniaDBCommandBuilder
        {
            /// <summary>
            /// A command on <paramref name="sql"/> with one input parameter per entry of <paramref name="args"/> (typed after its value).
            /// Text without a blank is taken as the name of a stored procedure.
            /// </summary>
            public static NorneniaDBCommand SelectCommand(NorneniaDBConnection con, IDbTransaction trans, string sql, IDictionary<string, object> args)
            {
                if (con == null)
                    throw new ArgumentNullException(nameof(con));
                NorneniaDBCommand cmd = con.CreateCommand(trans, sql);
                if (!string.IsNullOrEmpty(sql) && sql.Trim().IndexOfAny(new[] { ' ', '\t', '\r', '\n', '(' }) < 0)
                    cmd.CommandType = CommandType.StoredProcedure;
                if (args != null)
                {
                    List<string> conditions = new List<string>();
                    foreach (KeyValuePair<string, object> arg in args)
                    {
                        string marker = cmd.AddParameterInValue(arg.Key, arg.Value);
                        if (cmd.CommandType == CommandType.Text && IsWhereArgument(sql, arg.Key, marker))
                            conditions.Add(WhereCondition(arg.Key, arg.Value, marker));
                    }
                    if (conditions.Count > 0)
                        cmd.CommandText = AppendConditions(sql, conditions);
                }
                return cmd;
            }

            /// <summary>Turns a column name (maybe quoted or qualified) into a parameter name.</summary>
            internal static string ParamNameFor(string column)
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in CheckParamPrefix(column))
                {
                    if (char.IsLetterOrDigit(c) || c == '_')
                        sb.Append(c);
                    else if (c == '.')
                        sb.Clear(); // keep the part after the qualifier
                }
                return sb.Length == 0 ? "p" : sb.ToString();
            }

            /// <summary>The common part of the builders: table, command and WHERE conditions.</summary>
            public abstract partial class Base : IDisposable
            {
                protected readonly NorneniaDBCommand Command;
                protected readonly List<string> Conditions = new List<string>();

                protected Base(NorneniaDBConnection con, IDbTransaction trans, string tableName)
                {
                    if (con == null)
                        throw new ArgumentNullException(nameof(con));
                    TableName = TableOfStatement(tableName);
                    Command = con.CreateCommand(trans);
                }

                /// <summary>The table the command works on.</summary>
                public string TableName { get; }

                /// <summary>The command that runs the statement (the statement text is set on <see cref="Execute"/>).</summary>
                public NorneniaDBCommand GetDbCommand() => Command;

                public NorneniaDBConnection Connection => Command.Connection;

                public IDbTransaction Transaction
                {
                    get { return Command.Transaction; }
                    set { Command.Transaction = value; }
                }

                /// <summary>Adds a parameter named after <paramref name="column"/> (a second use of a name gets a suffix) and returns its marker.</summary>
                protected string NewParameter(string column, DbType type, object value, int size = 0)
                {
                    string name = ParamNameFor(column);
                    string unique = name;
                    for (int i = 1; Command.ParametersNornenia.Contains(unique); i++)
                        unique = name + "_" + i;
                    return Command.AddParameter(unique, type, ParameterDirection.Input, value, size);
                }

                /// <summary>Sets the value of the parameter of a column (or of any parameter by its name).</summary>
                public void SetParamValue(string name, object value)
                {
                    if (Command.ParametersNornenia.Contains(name))
                        Command.SetParamValue(name, value);
                    else
                        Command.SetParamValue(ParamNameFor(name), value);
                }

                public void SetParamValue(ColumnInfo column, object value)
                {
                    SetParamValue(column.Name, value);
                }

                public object GetParamValue(string name) => Command.GetParamValue(name);

                /// <summary>Adds the condition <c>column = value</c>; a null value gives <c>column IS NULL</c>.</summary>
                public void AddConditionEqual(string column, DbType type, object value)
                {
                    AddCondition(column, "=", type, value);
                }

                public void AddConditionEqual(string column, DbType type, object value, int size)
                {
                    if (value == null || value == DBNull.Value)
                        Conditions.Add(column + " IS NULL");
                    else
                        Conditions.Add(column + " = " + NewParameter(column, type, value, size));
                }

                public void AddConditionEqual(string column, object value)
                {
                    AddCondition(column, "=", GetDbType(value), value);
                }

                public void AddConditionEqual(ColumnInfo column, object value)
                {
                    AddCondition(column.Name, "=", column.DbType, value);
                }

                public void AddCondition(ColumnInfo column, string op, object value)
                {
                    AddCondition(column.Name, op, column.DbType, value);
                }

                /// <summary>
                /// Adds a condition whose operator is given as an enum value named after the comparison (EqualTo, NotEqualTo,
                /// GreaterThan, GreaterThanOrEqualTo, LessThan, LessThanOrEqualTo, Like), such as a criteria operator.
                /// </summary>
                public void AddCondition(ColumnInfo column, Enum op, object value)
                {
                    AddCondition(column.Name, SqlOperator(op), column.DbType, value);
                }

                internal static string SqlOperator(Enum op)
                {
                    switch (op.ToString())
                    {
                        case "EqualTo": case "Equal": case "Equals": return "=";
                        case "NotEqualTo": case "NotEqual": return "<>";
                        case "GreaterThan": return ">";
                        case "GreaterThanOrEqualTo": case "GreaterOrEqual": return ">=";
                        case "LessThan": return "<";
                        case "LessThanOrEqualTo": case "LessOrEqual": return "<=";
                        case "Like": return "LIKE";
                        default: throw new ArgumentException($"No SQL comparison is known for the operator '{op}'.", nameof(op));
                    }
                }

                public void AddCondition(string column, string op, object value)
                {
                    AddCondition(column, op, GetDbType(value), value);
                }

                public void AddCondition(string column, string op, DbType type, object value)
                {
                    if (value == null || value == DBNull.Value)
                    {
                        if (op.Trim() == "=")
                        {
                            Conditions.Add(column + " IS NULL");
                            return;
                        }
                        if (op.Trim() == "<>" || op.Trim() == "!=")
                        {
                            Conditions.Add(column + " IS NOT NULL");
                            return;
                        }
                    }
                    Conditions.Add(column + " " + op.Trim() + " " + NewParameter(column, type, value));
                }

                /// <summary>Adds the condition <c>column op value</c> with a sized parameter (e.g. LIKE on a varchar column).</summary>
                public void AddConditionOther(string column, string op, DbType type, object value, int size)
                {
                    Conditions.Add(column + " " + op.Trim() + " " + NewParameter(column, type, value, size));
                }

                /// <summary>Same as <see cref="AddConditionString"/>.</summary>
                public void AddConditionsRaw(string condition)
                {
                    AddConditionString(condition);
                }

                /// <summary>Adds a condition written as SQL; a leading AND or WHERE and a trailing AND are dropped.</summary>
                public void AddConditionString(string condition)
                {
                    string c = (condition ?? "").Trim();
                    if (c.StartsWith("AND ", StringComparison.OrdinalIgnoreCase))
                        c = c.Substring(4).Trim();
                    if (c.Equals("WHERE", StringComparison.OrdinalIgnoreCase) || c.StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase))
                        c = c.Substring(5).Trim();
                    if (c.EndsWith(" AND", StringComparison.OrdinalIgnoreCase))
                        c = c.Substring(0, c.Length - 4).Trim();
                    if (c.Length == 0)
                        return;
                    Conditions.Add("(" + c + ")");
                }

                protected string WhereClause => Conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", Conditions);

                /// <summary>The statement text for the current values and conditions.</summary>
                public abstract string BuildCommandText();

                /// <summary>The command with the statement text for the current values, for callers that extend the text.</summary>
                public NorneniaDBCommand CreateCommand()
                {
                    Command.CommandText = BuildCommandText();
                    return Command;
                }

                /// <summary>Builds the statement text and prepares the command on the server, for many executions.</summary>
                public void Prepare()
                {
                    Command.CommandText = BuildCommandText();
                    Command.Prepare();
                }

                /// <summary>Runs the statement and returns the number of rows it touched.</summary>
                public virtual int Execute()
                {
                    Command.CommandText = BuildCommandText();
                    return Command.ExecuteNonQuery();
                }

                public override string ToString() => BuildCommandText();

                public void Dispose()
                {
                    Command.Dispose();
                }
            }

            /// <summary>An INSERT of one row; <see cref="SetAutoKeyParameter"/> reads back the generated key into <see cref="AutoKeyValue"/>.</summary>
            public partial class Insert : Base
            {
                private readonly List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();
                private string _autoKeyColumn;

                public Insert(NorneniaDBConnection con, IDbTransaction trans, string tableName)
                    : base(con, trans, tableName)
                {
                }

                public Insert(NorneniaDBConnection con, IDbTransaction trans, string tableName, IDictionary<string, object> values)
                    : base(con, trans, tableName)
                {
                    if (values != null)
                        foreach (KeyValuePair<string, object> v in values)
                            AddValue(v.Key, v.Value);
                }

                public Insert AddValue(string column, DbType type, object value)
                {
                    string marker = NewParameter(column, type, value);
                    _values.Add(new KeyValuePair<string, string>(column, marker));
                    return this;
                }

                public Insert AddValue(string column, DbType type, object value, int size)
                {
                    string marker = NewParameter(column, type, value, size);
                    _values.Add(new KeyValuePair<string, string>(column, marker));
                    return this;
                }

                public Insert AddValue(string column, object value)
                {
                    return AddValue(column, GetDbType(value), value);
                }

                public Insert AddValue(ColumnInfo column, object value)
                {
                    return AddValue(column.Name, column.DbType, value);
                }

                /// <summary>Names the key column that the database fills; its value is in <see cref="AutoKeyValue"/> after <see cref="Execute"/>.</summary>
                public void SetAutoKeyParameter(string column, DbType type, int size)
                {
                    _autoKeyColumn = column;
                    AutoKeyType = type;
                }

                public DbType AutoKeyType { get; private set; }

                /// <summary>The key generated by the last <see cref="Execute"/>, or null.</summary>
                public object AutoKeyValue { get; private set; }

                public override string BuildCommandText()
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO ").Append(TableName)
                      .Append(" (").Append(string.Join(", ", _values.Select(v => v.Key))).Append(") VALUES (")
                      .Append(string.Join(", ", _values.Select(v => v.Value))).Append(")");
                    if (_autoKeyColumn != null)
                    {
                        if (Command.Connection.IsMSSQL)
                            sb.Append("; SELECT SCOPE_IDENTITY()");
                        else
                            sb.Append(" RETURNING ").Append(_autoKeyColumn);
                    }
                    return sb.ToString();
                }

                public override int Execute()
                {
                    if (_autoKeyColumn == null)
                        return base.Execute();
                    Command.CommandText = BuildCommandText();
                    object key = Command.ExecuteScalar();
                    AutoKeyValue = key == null ? null : ConvertTo(key, AutoKeyType);
                    return key == null ? 0 : 1;
                }

                private static object ConvertTo(object value, DbType type)
                {
                    switch (type)
                    {
                        case DbType.Int16: return Convert.ToInt16(value);
                        case DbType.Int32: return Convert.ToInt32(value);
                        case DbType.Int64: return Convert.ToInt64(value);
                        case DbType.Decimal: return Convert.ToDecimal(value);
                        default: return value;
                    }
                }
            }

            /// <summary>An UPDATE of the rows that match the conditions.</summary>
            public partial class Update : Base
            {
                private readonly List<string> _sets = new List<string>();

                public Update(NorneniaDBConnection con, IDbTransaction trans, string tableName)
                    : base(con, trans, tableName)
                {
                }

                /// <summary>An UPDATE setting <paramref name="values"/> on the rows whose columns equal <paramref name="conditions"/>.</summary>
                public Update(NorneniaDBConnection con, IDbTransaction trans, string tableName, IDictionary<string, object> values, IDictionary<string, object> conditions)
                    : base(con, trans, tableName)
                {
                    if (values != null)
                        foreach (KeyValuePair<string, object> v in values)
                            AddSet(v.Key, v.Value);
                    if (conditions != null)
                        foreach (KeyValuePair<string, object> c in conditions)
                            AddConditionEqual(c.Key, c.Value);
                }

                public Update AddSet(string column, DbType type, object value)
                {
                    _sets.Add(column + " = " + NewParameter(column, type, value));
                    return this;
                }

                public Update AddSet(string column, DbType type, object value, int size)
                {
                    _sets.Add(column + " = " + NewParameter(column, type, value, size));
                    return this;
                }

                public Update AddSet(string column, object value)
                {
                    return AddSet(column, GetDbType(value), value);
                }

                public Update AddSet(ColumnInfo column, object value)
                {
                    return AddSet(column.Name, column.DbType, value);
                }

                /// <summary>Adds the condition <c>column = value</c> and returns the update, for chained calls.</summary>
                public new Update AddConditionEqual(string column, object value)
                {
                    base.AddConditionEqual(column, value);
                    return this;
                }

                /// <summary>Adds an assignment written as SQL, e.g. <c>"COUNTER = COUNTER + 1"</c>.</summary>
                public void AddSetString(string assignment)
                {
                    _sets.Add(assignment);
                }

                public bool HasSets => _sets.Count > 0;

                public override string BuildCommandText()
                {
                    if (_sets.Count == 0)
                        throw new NorneniaDBException($"UPDATE of {TableName} without any column to set.");
                    return "UPDATE " + TableName + " SET " + string.Join(", ", _sets) + WhereClause;
                }
            }

            /// <summary>
            /// A stored procedure call. Arguments given at creation become input parameters typed after their values;
            /// output parameters are read with <see cref="Base.GetParamValue"/> after execution.
            /// </summary>
            public partial class StoredProcedure : Base
            {
                public StoredProcedure(NorneniaDBConnection con, IDbTransaction trans, string procedureName, IDictionary<string, object> args)
                    : base(con, trans, procedureName)
                {
                    Command.CommandType = CommandType.StoredProcedure;
                    if (args != null)
                        foreach (KeyValuePair<string, object> a in args)
                            Command.AddParameterInValue(a.Key, a.Value);
                }

                public string AddParamIn(string name, DbType type, object value) => Command.AddParameterIn(name, type, value);

                public string AddParamIn(string name, DbType type, object value, int size) => Command.AddParameterIn(name, type, value, size);

                public string AddParamIn(string name, object value) => Command.AddParameterInValue(name, value);

                public string AddParamOut(string name, DbType type, int size) => Command.AddParameterOut(name, type, size);

                public string AddParamOut(string name, DbType type, int size, int scale) => Command.AddParamOut(name, type, size, scale);

                public string AddParam(string name, DbType type, ParameterDirection direction) => Command.AddParameter(name, type, direction);

                public string AddParam(string name, DbType type, ParameterDirection direction, int size) => Command.AddParameter(name, type, direction, DBNull.Value, size);

                public string AddParamCursor(string name) => Command.AddParameterCursor(name);

                public override string BuildCommandText() => TableName;

                public IDataReader ExecuteReader()
                {
                    Command.CommandText = BuildCommandText();
                    return Command.ExecuteReader();
                }

                public object ExecuteScalar()
                {
                    Command.CommandText = BuildCommandText();
                    return Command.ExecuteScalar();
                }
            }

            /// <summary>A DELETE of the rows that match the conditions.</summary>
            public partial class Delete : Base
            {
                public Delete(NorneniaDBConnection con, IDbTransaction trans, string tableName)
                    : base(con, trans, tableName)
                {
                }

                /// <summary>A DELETE of the rows whose columns equal the given values.</summary>
                public Delete(NorneniaDBConnection con, IDbTransaction trans, string tableName, IDictionary<string, object> criteria)
                    : base(con, trans, tableName)
                {
                    if (criteria != null)
                        foreach (KeyValuePair<string, object> c in criteria)
                            AddConditionEqual(c.Key, c.Value);
                }

                public override string BuildCommandText()
                {
                    return "DELETE FROM " + TableName + WhereClause;
                }
            }
        }
    }
}
