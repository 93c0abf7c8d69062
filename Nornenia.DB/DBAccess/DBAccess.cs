using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Nornenia.DB
{
    /// <summary>
    /// The database layer. Callers reach its types as <c>Nornenia.DB.DBAccess.X</c>, as <c>DBAccess.X</c> after
    /// <c>using Nornenia.DB;</c>, or by their simple names after <c>using static Nornenia.DB.DBAccess;</c>.
    /// </summary>
    public static partial class DBAccess
    {
        #region Connections

        /// <summary>
        /// A connection to the database that <paramref name="connectionString"/> names, for the engine <paramref name="dbType"/>.
        /// The connection opens itself on first use.
        /// </summary>
        public static NorneniaDBConnection ConnectNorneniaDB(string connectionString, DatabaseType dbType)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new NorneniaDBException("No connection string is configured for the database.");
            return new NorneniaDBConnection(connectionString, dbType);
        }

        /// <summary>A logging connection (see <see cref="DBConnectionLogger"/>).</summary>
        public static DBConnectionLogger ConnectDBLogger(SetupType setupType, string connectionString, DatabaseType dbType, string schema)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new NorneniaDBException("No connection string is configured for the database.");
            return new DBConnectionLogger(connectionString, dbType, schema);
        }

        /// <summary>The provider that serves an engine.</summary>
        public static DbProviderType GetProviderType(DatabaseType dbType)
        {
            if (dbType.IsMSSQL())
                return DbProviderType.SqlClient;
            if (dbType.IsPostgreSql())
                return DbProviderType.Npgsql;
            if (dbType.IsOracle())
                return DbProviderType.Oracle;
            return DbProviderType.None;
        }

        #endregion


        #region Parameters

        /// <summary>A parameter name without its '@', ':' or '?' prefix.</summary>
        public static string CheckParamPrefix(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A parameter needs a name.", nameof(name));
            return name.TrimStart('@', ':', '?');
        }

        /// <summary>
        /// Brings a parameter name into the form for <paramref name="dbType"/>: it gets the engine's marker ('@', or ':' on
        /// Oracle), so that the name can be written into the SQL text; with <paramref name="bare"/> the marker is removed.
        /// </summary>
        public static void CheckParamPrefix(ref string name, bool bare, DatabaseType dbType)
        {
            string plain = CheckParamPrefix(name);
            name = bare ? plain : (dbType.IsOracle() ? ":" : "@") + plain;
        }

        /// <summary>DBNull for a null or empty string, otherwise the string.</summary>
        public static object DBNullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }

        /// <summary>The DbType for a CLR value (string for null).</summary>
        public static DbType GetDbType(object value)
        {
            if (value == null || value == DBNull.Value)
                return DbType.String;
            return GetDbType(value.GetType());
        }

        public static DbType GetDbType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                type = Enum.GetUnderlyingType(type);
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.SByte: return DbType.Int16;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.UInt16: return DbType.Int32;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.UInt32: return DbType.Int64;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.UInt64: return DbType.Decimal;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.Char: return DbType.StringFixedLength;
                case TypeCode.String: return DbType.String;
            }
            if (type == typeof(Guid)) return DbType.Guid;
            if (type == typeof(byte[])) return DbType.Binary;
            if (type == typeof(TimeSpan)) return DbType.Time;
            if (type == typeof(DateTimeOffset)) return DbType.DateTimeOffset;
            return DbType.Object;
        }

        /// <summary>The provider's error number of an exception: SQL Server's error number, PostgreSQL's numeric SQLSTATE, or 0.</summary>
        public static int GetProviderErrorCode(Exception ex, DatabaseType dbType)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is System.Data.SqlClient.SqlException sqlEx)
                    return sqlEx.Number;
                if (e is Npgsql.PostgresException pgEx)
                    return int.TryParse(pgEx.SqlState, NumberStyles.Integer, CultureInfo.InvariantCulture, out int code) ? code : pgEx.HResult;
                if (e is NorneniaDBException nEx && nEx.ErrorCode != 0)
                    return nEx.ErrorCode;
            }
            return 0;
        }

        /// <summary>A duplicate key (SQL Server 2601/2627, PostgreSQL 23505).</summary>
        public static bool IsUniqueKeyException(NorneniaDBException ex)
        {
            if (ex.SqlState != null)
                return ex.SqlState == "23505";
            return ex.ErrorCode == 2601 || ex.ErrorCode == 2627;
        }

        /// <summary>Any integrity violation: key, foreign key, not null, check (SQL Server 515/547/2601/2627, PostgreSQL class 23).</summary>
        public static bool IsIntegrityViolationException(NorneniaDBException ex)
        {
            if (ex.SqlState != null)
                return ex.SqlState.StartsWith("23", StringComparison.Ordinal);
            return ex.ErrorCode == 515 || ex.ErrorCode == 547 || ex.ErrorCode == 2601 || ex.ErrorCode == 2627;
        }

        #endregion

        #region Object names

        /// <summary>Splits <c>schema.object</c>; false (and an empty schema) when the name has no schema part.</summary>
        public static bool SplitObjectName(string objectName, out string schema, out string name)
        {
            schema = string.Empty;
            name = objectName ?? string.Empty;
            if (string.IsNullOrEmpty(objectName))
                return false;
            int dot = objectName.LastIndexOf('.');
            if (dot <= 0 || dot == objectName.Length - 1)
                return false;
            schema = objectName.Substring(0, dot);
            name = objectName.Substring(dot + 1);
            return true;
        }

        /// <summary><c>schema.name</c>; a schema given with its trailing dot or no schema at all are both accepted.</summary>
        public static string BuildObjectName(string schema, string name)
        {
            if (string.IsNullOrEmpty(schema))
                return name;
            return schema.EndsWith(".", StringComparison.Ordinal) ? schema + name : schema + "." + name;
        }

        #endregion
    }
}
