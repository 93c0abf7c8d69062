/*
 * A DBContext whose connection is a DBConnectionLogger: its two factories keep the base's
 * own/external split, and Connection hands the base connection back as the logger type.
 */
using System;
using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>A <see cref="DBContext"/> on a <see cref="DBConnectionLogger"/>.</summary>
        public partial class DBContextLogger : DBContext
        {
            /// <summary>
            /// Private, so instances come only from the two factories, which always pass a
            /// DBConnectionLogger.
            /// </summary>
            private DBContextLogger(DBConnectionLogger connection, IDbTransaction transaction, bool ownsConnection)
                : base(connection, transaction, ownsConnection)
            {
            }

            public static DBContextLogger CreateOwnDBContext(DBConnectionLogger connection, bool isolateSessionVariables = false)
            {
                return new DBContextLogger(connection, isolateSessionVariables ? connection.BeginTransaction() : null, true);
            }

            public static DBContextLogger CreateExternalDBContext(DBConnectionLogger connection, IDbTransaction transaction)
            {
                return new DBContextLogger(connection, transaction, false);
            }

            /// <summary>
            /// The cast cannot fail, since every constructor call passes a DBConnectionLogger;
            /// being "new", it is hidden when the object is typed as DBContext.
            /// </summary>
            public new DBConnectionLogger Connection => (DBConnectionLogger)base.Connection;
        }
    }
}
