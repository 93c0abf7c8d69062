using System;
using System.Data.Common;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>A database error, with the provider's error code and the statement that failed.</summary>
        [Serializable]
        public partial class NorneniaDBException : Exception
        {
            public NorneniaDBException(string message)
                : base(message)
            {
            }

            public NorneniaDBException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            protected NorneniaDBException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            /// <summary>The provider's error number (SQL Server error number, PostgreSQL SQLSTATE as number where it is one), or 0.</summary>
            public int ErrorCode { get; private set; }

            /// <summary>PostgreSQL's SQLSTATE of the error, or null.</summary>
            public string SqlState { get; private set; }

            /// <summary>The statement that failed.</summary>
            public string CommandText { get; private set; }

            internal static NorneniaDBException Wrap(DbException ex, NorneniaDBCommand cmd)
            {
                NorneniaDBException result = new NorneniaDBException(ex.Message + " [SQL: " + cmd.CommandText + "]", ex)
                {
                    ErrorCode = GetProviderErrorCode(ex, cmd.TypeOfDb),
                    SqlState = (ex as Npgsql.PostgresException)?.SqlState,
                    CommandText = cmd.CommandText,
                };
                return result;
            }
        }
    }
}
