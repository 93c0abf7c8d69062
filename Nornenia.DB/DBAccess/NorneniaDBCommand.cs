using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// A command on a <see cref="NorneniaDBConnection"/>. The AddParameter* methods add a parameter and return
        /// its marker for the SQL text ('@name', or ':name' on Oracle), so callers write
        /// <c>"... where ID = " + cmd.AddParameterIn("id", DbType.Int32, id)</c> for every engine.
        /// </summary>
        public partial class NorneniaDBCommand : IDbCommand
        {
            private readonly NorneniaDBConnection _connection;
            private readonly DbCommand _command;

            public NorneniaDBCommand(NorneniaDBConnection connection, DbCommand command)
            {
                _connection = connection ?? throw new ArgumentNullException(nameof(connection));
                _command = command ?? throw new ArgumentNullException(nameof(command));
            }

            /// <summary>The connection this command runs on.</summary>
            public NorneniaDBConnection Connection => _connection;

            /// <summary>The provider's own command.</summary>
            public DbCommand DbCommand => _command;

            public DatabaseType TypeOfDb => _connection.TypeOfDb;

            public bool IsOracle => _connection.IsOracle;
            public bool IsMSSQL => _connection.IsMSSQL;

            /// <summary>The parameters by name; a name is found with or without its '@'/':' prefix.</summary>
            public NorneniaParameterCollection ParametersNornenia => new NorneniaParameterCollection(this);

            #region Parameters

            /// <summary>Adds an input parameter of the given type and value and returns its marker.</summary>
            public string AddParameterIn(string name, DbType type, object value)
            {
                return AddParameter(name, type, ParameterDirection.Input, value, 0);
            }

            /// <summary>Adds an input parameter of the given type, value and size and returns its marker.</summary>
            public string AddParameterIn(string name, DbType type, object value, int size)
            {
                return AddParameter(name, type, ParameterDirection.Input, value, size);
            }

            /// <summary>Adds an input parameter whose type follows the value's CLR type and returns its marker.</summary>
            public string AddParameterIn(string name, object value)
            {
                return AddParameterInValue(name, value);
            }

            /// <summary>Adds an input parameter named and typed after a table column, without value yet.</summary>
            public string AddParameterIn(ColumnInfo column)
            {
                return AddParameter(column.Name, column, ParameterDirection.Input);
            }

            /// <summary>Adds an input parameter named and typed after a table column, with its value.</summary>
            public string AddParameterIn(ColumnInfo column, object value)
            {
                return AddParameterIn(column.Name, column, value);
            }

            /// <summary>Adds an input parameter typed after a table column, without value yet (see <see cref="SetParamValue"/>).</summary>
            public string AddParameterIn(string name, ColumnInfo column)
            {
                return AddParameter(name, column, ParameterDirection.Input);
            }

            /// <summary>Adds an input parameter typed after a table column, with its value.</summary>
            public string AddParameterIn(string name, ColumnInfo column, object value)
            {
                string marker = AddParameter(name, column, ParameterDirection.Input);
                SetParamValue(name, value);
                return marker;
            }

            /// <summary>Adds an input parameter whose type follows the value's CLR type and returns its marker.</summary>
            public string AddParameterInValue(string name, object value)
            {
                return AddParameter(name, GetDbType(value), ParameterDirection.Input, value, 0);
            }

            /// <summary>Adds an input parameter of the given type whose value is set later (<see cref="SetParamValue"/>).</summary>
            public string AddParameterInType(string name, DbType type)
            {
                return AddParameter(name, type, ParameterDirection.Input, DBNull.Value, 0);
            }

            public string AddParameterInType(string name, DbType type, int size)
            {
                return AddParameter(name, type, ParameterDirection.Input, DBNull.Value, size);
            }

            /// <summary>Adds an output parameter; read it after execution with <see cref="GetParamValue"/>.</summary>
            public string AddParameterOut(string name, DbType type)
            {
                return AddParameter(name, type, ParameterDirection.Output, DBNull.Value, type == DbType.String || type == DbType.AnsiString ? 4000 : 0);
            }

            public string AddParameterOut(string name, DbType type, int size)
            {
                return AddParameter(name, type, ParameterDirection.Output, DBNull.Value, size);
            }

            /// <summary>
            /// Adds the result-set parameter of a stored procedure. Oracle returns result sets through a REF CURSOR
            /// output parameter; SQL Server and PostgreSQL return them from the call itself, so there no parameter is
            /// added and the marker is empty.
            /// </summary>
            public string AddParameterCursor(string name)
            {
                if (IsOracle)
                    throw new NorneniaDBException("Oracle REF CURSOR parameters need the Oracle provider, which this build does not hold.");
                return string.Empty;
            }

            public string AddParameter(string name, DbType type, ParameterDirection direction, object value)
            {
                return AddParameter(name, type, direction, value, 0);
            }

            public string AddParameter(string name, DbType type, ParameterDirection direction)
            {
                return AddParameter(name, type, direction, DBNull.Value, 0);
            }

            public string AddParameter(string name, ColumnInfo column, ParameterDirection direction)
            {
                if (column == null)
                    throw new ArgumentNullException(nameof(column));
                int size = column.DataLength > 0 && IsSizedType(column.DbType) ? column.DataLength : 0;
                return AddParameter(name, column.DbType, direction, DBNull.Value, size);
            }

            /// <summary>Adds a parameter and returns its marker. A parameter of the same name is replaced.</summary>
            public string AddParameter(string name, DbType type, ParameterDirection direction, object value, int size)
            {
                string bare = CheckParamPrefix(name);
                int existing = _command.Parameters.IndexOf(bare);
                if (existing >= 0)
                    _command.Parameters.RemoveAt(existing);

                DbParameter p = _command.CreateParameter();
                p.ParameterName = bare;
                p.DbType = type == DbType.Object && value != null && value != DBNull.Value ? GetDbType(value) : type;
                p.Direction = direction;
                if (size > 0)
                    p.Size = size;
                p.Value = ToParameterValue(value, type);
                _command.Parameters.Add(p);
                return _autoParamPrefix ? _connection.ParameterMarker(bare) : bare;
            }

            /// <summary>Adds a parameter for a data adapter: its value comes from <paramref name="sourceColumn"/> of the row.</summary>
            public string AddParameterDataAdapter(string name, DbType type, int size, string sourceColumn, ParameterDirection direction)
            {
                string marker = AddParameter(name, type, direction, DBNull.Value, size);
                _command.Parameters[CheckParamPrefix(name)].SourceColumn = sourceColumn;
                return marker;
            }

            /// <summary>Sets the value of a parameter added before; null becomes DBNull.</summary>
            public void SetParamValue(string name, object value)
            {
                DbParameter p = FindParameter(name);
                if (p.DbType == DbType.Object && value != null && value != DBNull.Value)
                    p.DbType = GetDbType(value); // a column whose type was not read: the value decides
                p.Value = ToParameterValue(value, p.DbType);
            }

            /// <summary>Sets the value of the parameter at <paramref name="index"/> (in the order they were added).</summary>
            public void SetParamValue(int index, object value)
            {
                if (index < 0 || index >= _command.Parameters.Count)
                    throw new NorneniaDBException($"The command has no parameter #{index} (it has {_command.Parameters.Count}).");
                DbParameter p = _command.Parameters[index];
                p.Value = ToParameterValue(value, p.DbType);
            }

            /// <summary>The value of a parameter (for output parameters: after execution); DBNull becomes null.</summary>
            public object GetParamValue(string name)
            {
                object value = FindParameter(name).Value;
                return value == DBNull.Value ? null : value;
            }

            /// <summary>Like <see cref="GetParamValue"/>, but a missing or null value gives null instead of failing.</summary>
            public object GetParameterValueEx(string name)
            {
                int idx = _command.Parameters.IndexOf(CheckParamPrefix(name));
                if (idx < 0)
                    return null;
                object value = _command.Parameters[idx].Value;
                return value == DBNull.Value ? null : value;
            }

            internal DbParameter FindParameter(string name)
            {
                int idx = _command.Parameters.IndexOf(CheckParamPrefix(name));
                if (idx < 0)
                    throw new NorneniaDBException($"The command has no parameter '{name}'.");
                return _command.Parameters[idx];
            }

            private static bool IsSizedType(DbType type)
            {
                return type == DbType.String || type == DbType.AnsiString || type == DbType.StringFixedLength
                    || type == DbType.AnsiStringFixedLength || type == DbType.Binary;
            }

            internal static object ToParameterValue(object value, DbType type)
            {
                if (value == null)
                    return DBNull.Value;
                if (value is Enum && type != DbType.String && type != DbType.AnsiString)
                    return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
                if (value is bool b && (type == DbType.Int16 || type == DbType.Int32 || type == DbType.Int64 || type == DbType.Byte || type == DbType.Decimal))
                    return b ? 1 : 0;
                return value;
            }

            #endregion

            /// <summary>Sets the command text to <paramref name="format"/> filled with <paramref name="args"/> (schema prefixes, parameter markers).</summary>
            public string FormatCommandText(string format, params object[] args)
            {
                CommandText = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
                return CommandText;
            }

            #region IDbCommand

            public string CommandText
            {
                get { return _command.CommandText; }
                set { _command.CommandText = TypeOfDb.IsPostgreSql() && value != null ? DoubleDot.Replace(BracketedName.Replace(value, m => m.Groups[1].Success ? m.Groups[1].Value : m.Value), ".") : value; }
            }

            /// <summary>
            /// SQL Server's <c>database..object</c> (the default schema), which the code writes when the schema
            /// setting carries its dot ("nornenia.") and is followed by ".name" (or, with an empty Oracle package
            /// name between, "..name"): on PostgreSQL <c>schema.object</c>.
            /// </summary>
            private static readonly System.Text.RegularExpressions.Regex DoubleDot =
                new System.Text.RegularExpressions.Regex(@"(?<=[A-Za-z0-9_\]""])\.{2,3}(?=[A-Za-z_\[""])");

            /// <summary>
            /// SQL Server's bracketed names (<c>[NAME]</c>, <c>[schema.].[NAME]</c>): on PostgreSQL the plain name.
            /// String literals are matched first and stay as they are.
            /// </summary>
            private static readonly System.Text.RegularExpressions.Regex BracketedName =
                new System.Text.RegularExpressions.Regex(@"'(?:[^']|'')*'|\[([A-Za-z_][A-Za-z0-9_]*\.?)\]");

            public int CommandTimeout
            {
                get { return _command.CommandTimeout; }
                set { _command.CommandTimeout = value; }
            }

            public CommandType CommandType
            {
                get { return _command.CommandType; }
                set { _command.CommandType = value; }
            }

            IDbConnection IDbCommand.Connection
            {
                get { return _connection; }
                set { throw new NotSupportedException("A NorneniaDBCommand stays on the connection that created it."); }
            }

            public IDataParameterCollection Parameters => _command.Parameters;

            public IDbTransaction Transaction
            {
                get { return _command.Transaction; }
                set { _command.Transaction = NorneniaDBConnection.UnwrapTransaction(value); }
            }

            public UpdateRowSource UpdatedRowSource
            {
                get { return _command.UpdatedRowSource; }
                set { _command.UpdatedRowSource = value; }
            }

            public void Cancel() => _command.Cancel();

            public IDbDataParameter CreateParameter() => _command.CreateParameter();

            /// <summary>Called before the command runs (a logging command logs the statement).</summary>
            protected virtual void OnExecuting()
            {
            }

            public int ExecuteNonQuery()
            {
                _connection.EnsureOpen();
                OnExecuting();
                DbConnection second = OpenSecondConnection();
                try
                {
                    return _command.ExecuteNonQuery();
                }
                catch (DbException ex)
                {
                    throw NorneniaDBException.Wrap(ex, this);
                }
                finally
                {
                    ReleaseSecondConnection(second);
                }
            }

            public IDataReader ExecuteReader()
            {
                return ExecuteReader(CommandBehavior.Default);
            }

            public IDataReader ExecuteReader(CommandBehavior behavior)
            {
                _connection.EnsureOpen();
                OnExecuting();
                DbConnection second = OpenSecondConnection();
                try
                {
                    return _command.ExecuteReader(second != null ? behavior | CommandBehavior.CloseConnection : behavior);
                }
                catch (DbException ex)
                {
                    ReleaseSecondConnection(second);
                    throw NorneniaDBException.Wrap(ex, this);
                }
            }

            /// <summary>The first column of the first row: null when there is no row, DBNull when the value is NULL (as ADO.NET).</summary>
            public object ExecuteScalar()
            {
                _connection.EnsureOpen();
                OnExecuting();
                DbConnection second = OpenSecondConnection();
                try
                {
                    return _command.ExecuteScalar();
                }
                catch (DbException ex)
                {
                    throw NorneniaDBException.Wrap(ex, this);
                }
                finally
                {
                    ReleaseSecondConnection(second);
                }
            }

            public void Prepare() => _command.Prepare();

            public void Dispose()
            {
                _command.Dispose();
            }

            #endregion

            public override string ToString() => CommandText;
        }
    }
}
