using System;
using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// The context of the WCF service's own statements: plain SQL text or a stored procedure with
        /// <see cref="ParameterCol"/> parameters. Owns a new connection to the system database, or wraps the
        /// caller's connection and transaction (<see cref="NorneniaDB.GetConnection(DBContext, IDbTransaction)"/>).
        /// The statements run on whatever database the connection reaches (PostgreSQL through Npgsql here).
        /// </summary>
        public partial class SqlServerDBContext : DBContext
        {
            public SqlServerDBContext()
                : base(CreateDefaultConnection(), null, true)
            {
            }

            public SqlServerDBContext(NorneniaDBConnection connection, IDbTransaction transaction)
                : base(connection, transaction, false)
            {
            }

            private NorneniaDBCommand Prepare(string sql, CommandType commandType, ParameterCol[] parameters)
            {
                if (string.IsNullOrEmpty(sql))
                    throw new ArgumentException("No statement given.", nameof(sql));
                Connection.EnsureOpen();
                NorneniaDBCommand cmd = CreateCommand(sql);
                cmd.CommandType = commandType;
                if (parameters != null)
                {
                    foreach (ParameterCol p in parameters)
                    {
                        if (p != null)
                            cmd.AddParameterInValue(p.Name, p.Value ?? DBNull.Value);
                    }
                }
                return cmd;
            }

            /// <summary>Runs a query; the reader closes its command with it.</summary>
            public IDataReader ExecuteReader(string sql, CommandType commandType = CommandType.Text, params ParameterCol[] parameters)
            {
                NorneniaDBCommand cmd = Prepare(sql, commandType, parameters);
                return cmd.ExecuteReader();
            }

            public int ExecuteNonQuery(string sql, CommandType commandType = CommandType.Text, params ParameterCol[] parameters)
            {
                using (NorneniaDBCommand cmd = Prepare(sql, commandType, parameters))
                    return cmd.ExecuteNonQuery();
            }

            /// <summary>The first column of the first row converted to <typeparamref name="T"/>; default(T) when there is no row or it is NULL.</summary>
            public T ExecuteScalar<T>(string sql, CommandType commandType = CommandType.Text, params ParameterCol[] parameters)
            {
                object value;
                using (NorneniaDBCommand cmd = Prepare(sql, commandType, parameters))
                    value = cmd.ExecuteScalar();
                return ConvertScalar<T>(value);
            }

            internal static T ConvertScalar<T>(object value)
            {
                if (value == null || value is DBNull)
                    return default(T);
                if (value is T typed)
                    return typed;
                Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
