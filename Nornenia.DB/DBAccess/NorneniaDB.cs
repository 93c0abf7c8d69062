using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>Opens the WCF service's statement contexts (<see cref="SqlServerDBContext"/>).</summary>
        public static partial class NorneniaDB
        {
            /// <summary>A context owning a new connection to the system database.</summary>
            public static SqlServerDBContext GetConnection()
            {
                return new SqlServerDBContext();
            }

            /// <summary>
            /// A context on the caller's connection and transaction (left open for the caller); without a
            /// context (null) a context owning a new connection to the system database.
            /// </summary>
            public static SqlServerDBContext GetConnection(DBContext context, IDbTransaction transaction)
            {
                if (context == null)
                    return new SqlServerDBContext();
                return new SqlServerDBContext(context.Connection, transaction ?? context.Transaction);
            }
        }
    }
}
