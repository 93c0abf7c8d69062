/*
 * Wraps one provider connection, SQL Server through SqlClient or PostgreSQL through Npgsql, behind
 * IDbConnection and adds the engine type that the rest of the DB layer reads. Every command is
 * made by CreateCommand(IDbTransaction, string), which opens the connection, attaches a
 * transaction and applies the stored timeout before wrapping the provider command.
 * BeginTransaction stores the transaction it starts, and commands created later without an
 * explicit transaction join it until the Transaction getter sees that it has finished.
 * NorneniaDBDataAdapter reads TypeOfDb to pick its provider adapter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// A connection to one Nornenia database. It knows its engine (<see cref="TypeOfDb"/>), opens itself on first
        /// use, and hands out <see cref="NorneniaDBCommand"/>s whose parameter markers suit that engine.
        /// SQL Server runs through System.Data.SqlClient, PostgreSQL through Npgsql; other engines refuse.
        /// </summary>
        public partial class NorneniaDBConnection : IDbConnection
        {
            /// <summary>
            /// The provider connection that the IDbConnection members, EnsureOpen and CreateCommand
            /// all work on; it is never replaced after construction.
            /// </summary>
            private readonly DbConnection _connection;
            /// <summary>
            /// -1 means no timeout is set: CreateCommand copies only values of 0 or more onto a
            /// command, so new commands keep the provider's own default until CommandTimeout or
            /// EnsureCommandTimeout sets one.
            /// </summary>
            private int _commandTimeout = -1;

            public NorneniaDBConnection(string connectionString, DatabaseType dbType)
            {
                // TypeOfDb is set first. CreateProviderConnection throws NorneniaDBException for a
                // type whose provider is neither SqlClient nor Npgsql, so no object is built for
                // such engines.
                TypeOfDb = dbType;
                _connection = CreateProviderConnection(connectionString, dbType);
            }

            /// <summary>A connection whose <see cref="ConnectionString"/> is set afterwards.</summary>
            public NorneniaDBConnection(DatabaseType dbType)
                : this((string)null, dbType)
            {
            }

            /// <summary>Wraps an already created provider connection.</summary>
            public NorneniaDBConnection(DbConnection connection, DatabaseType dbType)
            {
                TypeOfDb = dbType;
                // dbType is taken as given and is not compared with the connection's real class;
                // it alone decides the parameter markers and which provider adapter
                // NorneniaDBDataAdapter builds.
                _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            }

            /// <summary>The engine of this connection.</summary>
            public DatabaseType TypeOfDb { get; }

            /// <summary>The provider of this connection.</summary>
            public DbProviderType ProviderType => GetProviderType(TypeOfDb);

            /// <summary>The provider's own connection.</summary>
            public DbConnection DbConnection => _connection;

            /// <summary>The connection itself, for callers that hold a context and its connection alike.</summary>
            public NorneniaDBConnection Connection => this;

            /// <summary>The transaction begun last on this connection and not yet finished, or null.</summary>
            public IDbTransaction Transaction
            {
                get
                {
                    // Dropping the reference here keeps CreateCommand from attaching a transaction
                    // that can no longer be used.
                    if (_transaction != null && _transaction.Connection == null)
                        _transaction = null; // committed or rolled back
                    return _transaction;
                }
            }

            /// <summary>
            /// Set only by BeginTransaction and cleared only by the Transaction getter and Dispose.
            /// A second BeginTransaction replaces the first, so only the newest transaction is
            /// attached to commands by default.
            /// </summary>
            private DbTransaction _transaction;

            /// <summary>Command timeout in seconds given to every new command; a negative value keeps the provider's default.</summary>
            public int CommandTimeout
            {
                get { return _commandTimeout; }
                set { _commandTimeout = value; }
            }

            public bool IsOracle => TypeOfDb.IsOracle();
            public bool IsMSSQL => TypeOfDb.IsMSSQL();
            public bool IsPostgreSql => TypeOfDb.IsPostgreSql();

            internal static DbConnection CreateProviderConnection(string connectionString, DatabaseType dbType)
            {
                // The connection string may be null here when the one-argument constructor is
                // used; it must then be set through ConnectionString before the connection is
                // opened.
                switch (GetProviderType(dbType))
                {
                    case DbProviderType.SqlClient:
                        return new System.Data.SqlClient.SqlConnection(connectionString);
                    case DbProviderType.Npgsql:
                        return new Npgsql.NpgsqlConnection(connectionString);
                    default:
                        throw new NorneniaDBException($"Database type '{dbType}' is not supported: this build connects to SQL Server (System.Data.SqlClient) and PostgreSQL (Npgsql) only.");
                }
            }

            /// <summary>Opens the connection unless it is open already.</summary>
            public void EnsureOpen()
            {
                // A broken connection must be closed before Open will accept it; after Close its
                // state is Closed, so the next check reopens it. Open, Connecting, Executing and
                // Fetching are left as they are.
                if (_connection.State == ConnectionState.Broken)
                    _connection.Close();
                if (_connection.State == ConnectionState.Closed)
                    _connection.Open();
            }

            /// <summary>Raises the timeout of the commands created from now on to at least <paramref name="seconds"/>; a longer one is kept.</summary>
            public void EnsureCommandTimeout(int seconds)
            {
                // This only ever raises the value: from -1, EnsureCommandTimeout(30) sets 30, and
                // a later EnsureCommandTimeout(10) leaves 30. Commands created before the call
                // keep their old timeout.
                if (seconds > _commandTimeout)
                    _commandTimeout = seconds;
            }

            #region Commands

            public NorneniaDBCommand CreateCommand()
            {
                return CreateCommand((IDbTransaction)null, null);
            }

            public NorneniaDBCommand CreateCommand(IDbTransaction trans)
            {
                return CreateCommand(trans, null);
            }

            /// <summary>Same as <see cref="CreateCommand(IDbTransaction)"/> (for callers that name the argument 'transaction').</summary>
            public NorneniaDBCommand CreateCommand(DbTransaction transaction)
            {
                return CreateCommand((IDbTransaction)transaction, null);
            }

            public NorneniaDBCommand CreateCommand(IDbTransaction trans, string commandText)
            {
                // The connection is opened before the command exists, so callers can execute
                // without calling Open; a broken connection is reopened here too.
                EnsureOpen();
                DbCommand cmd = _connection.CreateCommand();
                // An explicit transaction wins. Otherwise the Transaction getter both checks the
                // pending one and clears it if it has finished, so a command joins only a live
                // transaction.
                if (trans != null)
                    cmd.Transaction = UnwrapTransaction(trans);
                else if (Transaction != null)
                    cmd.Transaction = _transaction; // SqlClient refuses commands outside the pending transaction
                // 0 is copied too, and providers read it as no time limit; only negative values
                // leave the provider default.
                if (_commandTimeout >= 0)
                    cmd.CommandTimeout = _commandTimeout;
                NorneniaDBCommand result = new NorneniaDBCommand(this, cmd);
                if (commandText != null)
                    result.CommandText = commandText;
                return result;
            }

            internal static DbTransaction UnwrapTransaction(IDbTransaction trans)
            {
                // Three cases: a NorneniaDBTransaction yields its provider transaction, a provider
                // DbTransaction is used as it is, and any other IDbTransaction throws
                // ArgumentException. Null passes through as null.
                if (trans is NorneniaDBTransaction wrapped)
                    return wrapped.DbTransaction;
                DbTransaction dbTrans = trans as DbTransaction;
                if (dbTrans == null && trans != null)
                    throw new ArgumentException("The transaction was not begun by a NorneniaDBConnection.", nameof(trans));
                return dbTrans;
            }

            /// <summary>The text that stands for the parameter in SQL: '@name' (SQL Server, PostgreSQL) or ':name' (Oracle).</summary>
            public string ParameterMarker(string name)
            {
                // Oracle gets ':' and every other engine '@'; the name first passes through
                // CheckParamPrefix.
                return (IsOracle ? ":" : "@") + CheckParamPrefix(name);
            }

            #endregion


            #region Command builders

            /// <summary>
            /// The builders receive this connection and the transaction as given; nothing is opened
            /// or unwrapped here.
            /// </summary>
            public NorneniaDBCommandBuilder.Insert CreateInsert(IDbTransaction trans, string tableName)
            {
                return new NorneniaDBCommandBuilder.Insert(this, trans, tableName);
            }

            public NorneniaDBCommandBuilder.Insert CreateInsert(IDbTransaction trans, string tableName, IDictionary<string, object> values)
            {
                return new NorneniaDBCommandBuilder.Insert(this, trans, tableName, values);
            }

            public NorneniaDBCommandBuilder.Update CreateUpdate(IDbTransaction trans, string tableName)
            {
                return new NorneniaDBCommandBuilder.Update(this, trans, tableName);
            }

            public NorneniaDBCommandBuilder.Update CreateUpdate(IDbTransaction trans, string tableName, IDictionary<string, object> values, IDictionary<string, object> conditions)
            {
                return new NorneniaDBCommandBuilder.Update(this, trans, tableName, values, conditions);
            }

            public NorneniaDBCommandBuilder.Delete CreateDelete(IDbTransaction trans, string tableName)
            {
                return new NorneniaDBCommandBuilder.Delete(this, trans, tableName);
            }

            public NorneniaDBCommandBuilder.Delete CreateDelete(IDbTransaction trans, string tableName, IDictionary<string, object> criteria)
            {
                return new NorneniaDBCommandBuilder.Delete(this, trans, tableName, criteria);
            }

            #endregion

            #region IDbConnection

            public string ConnectionString
            {
                get { return _connection.ConnectionString; }
                set { _connection.ConnectionString = value; }
            }

            public int ConnectionTimeout => _connection.ConnectionTimeout;

            public string Database => _connection.Database;

            public ConnectionState State => _connection.State;

            public IDbTransaction BeginTransaction()
            {
                return BeginTransaction(IsolationLevel.ReadCommitted);
            }

            public IDbTransaction BeginTransaction(IsolationLevel il)
            {
                // The connection is opened first because providers start transactions only on an
                // open connection. The provider transaction is returned unwrapped and is also
                // stored, so later commands without an explicit transaction join it.
                EnsureOpen();
                _transaction = _connection.BeginTransaction(il);
                return _transaction;
            }

            public void ChangeDatabase(string databaseName)
            {
                _connection.ChangeDatabase(databaseName);
            }

            public void Open()
            {
                // Unlike the providers' Open, calling this on a connection that is already open
                // does nothing instead of throwing.
                EnsureOpen();
            }

            public void Close()
            {
                _connection.Close();
            }

            IDbCommand IDbConnection.CreateCommand()
            {
                return CreateCommand();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The pending transaction is only forgotten here; this method does not commit,
                    // roll back or dispose it.
                    _transaction = null;
                    _connection.Dispose();
                }
            }

            #endregion

            public override string ToString()
            {
                return $"{TypeOfDb}: {_connection.DataSource}/{_connection.Database}";
            }
        }
    }
}
