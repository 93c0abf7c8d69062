/*
 * Wraps a provider DbTransaction so it can be passed around as an IDbTransaction. Every member
 * delegates to it, and UnwrapTransaction in the connection takes the inner transaction back out
 * for provider commands. Connection is the provider connection, not the NorneniaDBConnection.
 * Nothing here records it as the connection's pending transaction.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>A transaction of a <see cref="NorneniaDBConnection"/>; commands accept it like the provider's own.</summary>
        public sealed partial class NorneniaDBTransaction : IDbTransaction
        {
            public NorneniaDBTransaction(DbTransaction transaction)
            {
                DbTransaction = transaction ?? throw new ArgumentNullException(nameof(transaction));
            }

            /// <summary>The provider's transaction.</summary>
            public DbTransaction DbTransaction { get; }

            public IDbConnection Connection => DbTransaction.Connection;

            public IsolationLevel IsolationLevel => DbTransaction.IsolationLevel;

            public void Commit() => DbTransaction.Commit();

            public void Rollback() => DbTransaction.Rollback();

            public void Dispose() => DbTransaction.Dispose();
        }
    }
}
