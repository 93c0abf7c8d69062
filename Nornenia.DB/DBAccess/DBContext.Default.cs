using System;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// Makes the connection that <c>new DBContext()</c> and <c>new SqlServerDBContext()</c> own: the system
        /// database of the program. A higher layer that knows the settings sets it at start-up (NorneniaWCF
        /// sets it to wpcommon's ConfigurationFileManager.NorneniaDbConnection).
        /// </summary>
        public static Func<NorneniaDBConnection> DefaultConnectionFactory { get; set; }

        /// <summary>A new connection to the system database, from <see cref="DefaultConnectionFactory"/>.</summary>
        public static NorneniaDBConnection CreateDefaultConnection()
        {
            Func<NorneniaDBConnection> factory = DefaultConnectionFactory;
            if (factory == null)
                throw new InvalidOperationException("No default database connection: DBAccess.DefaultConnectionFactory is not set.");
            NorneniaDBConnection connection = factory();
            if (connection == null)
                throw new InvalidOperationException("DBAccess.DefaultConnectionFactory gave no connection.");
            return connection;
        }

        public partial class DBContext
        {
            /// <summary>A context owning a new connection to the system database, without a transaction.</summary>
            public DBContext()
                : this(CreateDefaultConnection(), null, true)
            {
            }
        }
    }
}
