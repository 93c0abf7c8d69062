using System;
using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// A connection with its transaction for one unit of work. An own context owns its connection: disposing it
        /// rolls back what was not committed and closes the connection. An external context wraps the caller's
        /// connection and transaction and leaves both alone.
        /// </summary>
        public partial class DBContext : IDisposable
        {
            private readonly bool _ownsConnection;

            protected DBContext(NorneniaDBConnection connection, IDbTransaction transaction, bool ownsConnection)
            {
                Connection = connection ?? throw new ArgumentNullException(nameof(connection));
                Transaction = transaction;
                _ownsConnection = ownsConnection;
            }

            /// <summary>A context owning <paramref name="connection"/>; with <paramref name="isolateSessionVariables"/> its work runs in a transaction.</summary>
            public static DBContext CreateOwnDBContext(NorneniaDBConnection connection, bool isolateSessionVariables = false)
            {
                return new DBContext(connection, isolateSessionVariables ? connection.BeginTransaction() : null, true);
            }

            /// <summary>A context on the caller's connection and transaction.</summary>
            public static DBContext CreateExternalDBContext(NorneniaDBConnection connection, IDbTransaction transaction)
            {
                return new DBContext(connection, transaction, false);
            }

            public NorneniaDBConnection Connection { get; }

            public IDbTransaction Transaction { get; private set; }

            /// <summary>True when this context owns its connection (and so its transaction).</summary>
            public bool OwnConnection => _ownsConnection;

            /// <summary>A command on the context's connection, in its transaction.</summary>
            public NorneniaDBCommand CreateCommand() => Connection.CreateCommand(Transaction);

            public NorneniaDBCommand CreateCommand(string commandText) => Connection.CreateCommand(Transaction, commandText);

            /// <summary>Commits the own transaction; an external transaction is left for its owner to commit.</summary>
            public void Commit()
            {
                if (_ownsConnection && Transaction != null)
                {
                    Transaction.Commit();
                    Transaction = null;
                }
            }

            /// <summary>Commits the own transaction and begins a new one.</summary>
            public void CommitAndCreateTransaction()
            {
                if (!_ownsConnection)
                    return;
                Commit();
                Transaction = Connection.BeginTransaction();
            }

            /// <summary>Rolls back the own transaction and begins a new one.</summary>
            public void RollbackAndCreateTransaction()
            {
                if (!_ownsConnection)
                    return;
                Rollback();
                Transaction = Connection.BeginTransaction();
            }

            public void Rollback()
            {
                if (_ownsConnection && Transaction != null)
                {
                    Transaction.Rollback();
                    Transaction = null;
                }
            }

            public void Dispose()
            {
                if (!_ownsConnection)
                    return;
                try
                {
                    if (Transaction != null && Transaction.Connection != null)
                        Transaction.Rollback();
                }
                finally
                {
                    Transaction = null;
                    Connection.Dispose();
                }
            }
        }
    }
}
