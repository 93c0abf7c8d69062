using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Data;
using wpcommon;

namespace Ixvavik.Notification
{
    /// <summary>
    /// DB connection and db transaction
    /// </summary>
    public partial class ConnTR : IDisposable
    {
        /// <summary>
        /// connection
        /// </summary>
        public NorneniaDBConnection Conn;
        /// <summary>
        /// transaction
        /// </summary>
        public IDbTransaction Transaction;
        /// <summary>
        /// constructor ConnTR
        /// </summary>
        /// <param name="conn">connection</param>
        /// <param name="transaction">transaction</param>
        public ConnTR(NorneniaDBConnection conn, IDbTransaction transaction)
        {
            Conn = conn;
            Transaction = transaction;
        }
        /// <summary>
        /// Start db transaction
        /// </summary>
        /// <returns></returns>
        public static ConnTR StartDBTransaction()
        {
            // The connection comes from ConfigurationFileManager; Dispose closes and disposes it
            // afterwards.
            NorneniaDBConnection norneniaDBConn = ConfigurationFileManager.NorneniaDbConnection;
            return new ConnTR(norneniaDBConn, norneniaDBConn.BeginTransaction());
        }
        /// <summary>
        /// create connection without transaction
        /// </summary>
        /// <returns>new connection object</returns>
        public static ConnTR ConnTRWithNoTransaction()
        {
            // Transaction is null here, so CommitAndCreateTransaction and
            // RollbackAndCreateTransaction would throw a NullReferenceException on this instance.
            return new ConnTR(ConfigurationFileManager.NorneniaDbConnection, null);
        }
        /// <summary>
        /// commit current transaction and start new one
        /// </summary>
        public void CommitAndCreateTransaction()
        {
            // Commit comes before BeginTransaction because the connection holds only the current
            // transaction. There is then always an open transaction, and Dispose without a commit
            // discards the work done since.
            Transaction.Commit();
            Transaction = Conn.BeginTransaction();
        }
        /// <summary>
        /// rollback transaction and start new one
        /// </summary>
        public void RollbackAndCreateTransaction()
        {
            // Rolls back only the work since the last commit or rollback; earlier committed
            // batches stay.
            Transaction.Rollback();
            Transaction = Conn.BeginTransaction();
        }
        /// <summary>
        /// Dispose of resources in Transaction and Conn
        /// </summary>
        public void Dispose()
        {
            if (Transaction != null)
            {
                // Disposing an uncommitted transaction discards its pending work before the
                // connection closes.
                Transaction.Dispose();                
            }
            if (Conn != null)
            {
                Conn.Close();
                Conn.Dispose();
            }
        }
    }
}
