using System;
using System.Data;
using System.Data.Common;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        public partial class NorneniaDBCommand
        {
            /// <summary>
            /// Npgsql runs one command at a time on a connection and PostgreSQL has no MARS (SQL Server's
            /// MultipleActiveResultSets), so a command started while a reader of the same connection is still
            /// open (the code reads rows and writes each one back) runs on a second connection of the pool,
            /// opened here. Inside a transaction the command stays on its connection. Returns the second
            /// connection, or null when the command runs on its own.
            /// </summary>
            private DbConnection OpenSecondConnection()
            {
                DbConnection own = _connection.DbConnection;
                if (_command.Connection != own)
                    _command.Connection = own;
                Npgsql.NpgsqlConnection pg = own as Npgsql.NpgsqlConnection;
                if (pg == null || _command.Transaction != null
                    || (pg.FullState & (ConnectionState.Executing | ConnectionState.Fetching)) == 0)
                    return null;
                DbConnection second = (DbConnection)((ICloneable)pg).Clone();
                second.Open();
                _command.Connection = second;
                return second;
            }

            /// <summary>Closes the second connection of <see cref="OpenSecondConnection"/> (a reader closes it itself).</summary>
            private void ReleaseSecondConnection(DbConnection second)
            {
                if (second == null)
                    return;
                _command.Connection = _connection.DbConnection;
                second.Dispose();
            }
        }
    }
}
