/*
 * Extension wrappers: each method passes its arguments unchanged to the DBAccess static of the
 * same name and returns its result, adding no logic of its own. The exception is the three command
 * helpers, which first require the IDbCommand to be a NorneniaDBCommand through AsNornenia. The
 * type-mapping wrappers at the end chain together: GetColumnDataType turns an SQL type name into a
 * FieldType, and GetDbType and GetColumnType turn that FieldType into a DbType or a CLR type.
 */
using System;
using System.Data;
using static Nornenia.DB.DBAccess;

namespace Nornenia.DB
{
    /// <summary>
    /// The extension forms of the <see cref="DBAccess"/> helpers (<c>reader.ConvertValue&lt;int&gt;("ID")</c>,
    /// <c>dbType.GetColumnDataType("varchar")</c>, ...). They stand in a class of their own because <c>using static</c>
    /// does not make extension methods callable by their simple names, which callers of DBAccess also do.
    /// </summary>
    public static partial class DBAccessExtensions
    {
        /// <summary><see cref="NorneniaDBCommand.AddParameterIn(string, DbType, object, int)"/> on a command held as IDbCommand.</summary>
        public static string AddParameterIn(this IDbCommand cmd, string name, DbType type, object value, int size)
        {
            // Returns what AddParameterIn gives back, the text the SQL must use for the parameter;
            // ReadTableDefinition concatenates that text into its WHERE clause.
            return AsNornenia(cmd).AddParameterIn(name, type, value, size);
        }

        public static string AddParameterIn(this IDbCommand cmd, string name, DbType type, object value)
        {
            return AsNornenia(cmd).AddParameterIn(name, type, value);
        }

        public static void SetCommandTextWithPaging(this IDbCommand cmd, string columns, string sort, string fromClause, int rowStart, int rowEnd)
        {
            // The paging arguments are not checked here; their meaning and any checks are those of
            // NorneniaDBCommand.SetCommandTextWithPaging.
            AsNornenia(cmd).SetCommandTextWithPaging(columns, sort, fromClause, rowStart, rowEnd);
        }

        private static NorneniaDBCommand AsNornenia(IDbCommand cmd)
        {
            // The as cast yields null both for a command of another type and for a null command,
            // so both end in this ArgumentException and not in a NullReferenceException.
            return cmd as NorneniaDBCommand ?? throw new ArgumentException("The command was not created by a NorneniaDBConnection.", nameof(cmd));
        }

        /// <summary>
        /// Because this extends object, it is offered on every expression, and a null receiver is
        /// allowed since extension calls are static; the null then reaches DBAccess.ConvertValue
        /// unchanged.
        /// </summary>
        public static T ConvertValue<T>(this object value, T defaultValue)
        {
            // The DBAccess qualifier is required: unqualified, the name would bind first to this
            // class's own ConvertValue overloads and the call would recurse forever. The using
            // static import only applies when the enclosing class has no member of that name.
            return DBAccess.ConvertValue<T>(value, defaultValue);
        }

        public static T GetValue<T>(this object value, T defaultValue)
        {
            return DBAccess.GetValue<T>(value, defaultValue);
        }

        public static T ConvertValue<T>(this IDataRecord record, int index, T defaultValue)
        {
            return DBAccess.ConvertValue<T>(record, index, defaultValue);
        }

        public static T ConvertValue<T>(this IDataRecord record, int index)
        {
            // The overloads without a default forward to the DBAccess overload without one, so
            // what they return for NULL is decided there.
            return DBAccess.ConvertValue<T>(record, index);
        }

        public static T ConvertValue<T>(this IDataRecord record, string column, T defaultValue)
        {
            return DBAccess.ConvertValue<T>(record, column, defaultValue);
        }

        public static T ConvertValue<T>(this IDataRecord record, string column)
        {
            return DBAccess.ConvertValue<T>(record, column);
        }

        public static T ConvertValue<T>(this DataRow row, string column, T defaultValue)
        {
            return DBAccess.ConvertValue<T>(row, column, defaultValue);
        }

        public static T ConvertValue<T>(this DataRow row, string column)
        {
            return DBAccess.ConvertValue<T>(row, column);
        }

        public static T ConvertValue<T>(this DataRow row, int index, T defaultValue)
        {
            return DBAccess.ConvertValue<T>(row, index, defaultValue);
        }

        public static T ConvertValue<T>(this DataRow row, int index)
        {
            return DBAccess.ConvertValue<T>(row, index);
        }

        public static T GetValue<T>(this IDataRecord record, int index, T defaultValue)
        {
            return DBAccess.GetValue<T>(record, index, defaultValue);
        }

        public static T GetValue<T>(this IDataRecord record, int index)
        {
            return DBAccess.GetValue<T>(record, index);
        }

        public static T GetValue<T>(this IDataRecord record, string column, T defaultValue)
        {
            return DBAccess.GetValue<T>(record, column, defaultValue);
        }

        public static T GetValue<T>(this IDataRecord record, string column)
        {
            return DBAccess.GetValue<T>(record, column);
        }

        public static T GetValue<T>(this DataRow row, string column, T defaultValue)
        {
            return DBAccess.GetValue<T>(row, column, defaultValue);
        }

        public static T GetValue<T>(this DataRow row, string column)
        {
            return DBAccess.GetValue<T>(row, column);
        }

        public static T GetValue<T>(this DataRow row, int index, T defaultValue)
        {
            return DBAccess.GetValue<T>(row, index, defaultValue);
        }

        public static T GetValue<T>(this DataRow row, int index)
        {
            return DBAccess.GetValue<T>(row, index);
        }

        public static int ReadNumeric(this IDataRecord record, int index, int defaultValue)
        {
            return DBAccess.ReadNumeric(record, index, defaultValue);
        }

        public static int ReadNumeric(this IDataRecord record, int index)
        {
            return DBAccess.ReadNumeric(record, index);
        }

        /// <summary>
        /// The struct constraint limits T to value types, so a reference type cannot be requested
        /// through this wrapper.
        /// </summary>
        public static T GetStringEnum<T>(this IDataRecord record, int index, T defaultValue) where T : struct
        {
            return DBAccess.GetStringEnum<T>(record, index, defaultValue);
        }

        public static T GetStringEnum<T>(this IDataRecord record, string column, T defaultValue) where T : struct
        {
            return DBAccess.GetStringEnum<T>(record, column, defaultValue);
        }

        /// <summary>
        /// Lets a connection string be opened in call form, as in
        /// connStr.ConnectNorneniaDB(DatabaseType.PostgreSql); the returned connection comes
        /// straight from DBAccess.
        /// </summary>
        public static NorneniaDBConnection ConnectNorneniaDB(this string connectionString, DatabaseType dbType)
        {
            return DBAccess.ConnectNorneniaDB(connectionString, dbType);
        }

        /// <summary>
        /// Also callable on a null string, because the receiver is only passed on as an argument.
        /// </summary>
        public static object DBNullIfEmpty(this string value)
        {
            return DBAccess.DBNullIfEmpty(value);
        }

        public static bool IsUniqueKeyException(this DBAccess.NorneniaDBException ex)
        {
            return DBAccess.IsUniqueKeyException(ex);
        }

        public static bool IsIntegrityViolationException(this DBAccess.NorneniaDBException ex)
        {
            return DBAccess.IsIntegrityViolationException(ex);
        }

        /// <summary>
        /// ReadTableDefinition uses this mapping to decide whether a column without a character
        /// length takes precision and scale, namely when the result is Numeric or Decimal.
        /// </summary>
        public static DBAccess.FieldType GetColumnDataType(this DatabaseType dbType, string sqlDataType)
        {
            return DBAccess.GetColumnDataType(dbType, sqlDataType);
        }

        public static DbType GetColumnDbType(this DatabaseType dbType, string sqlDataType)
        {
            return DBAccess.GetColumnDbType(dbType, sqlDataType);
        }

        /// <summary>
        /// Turns a FieldType obtained from GetColumnDataType into the ADO.NET DbType, for example
        /// when typing a parameter.
        /// </summary>
        public static DbType GetDbType(this DBAccess.FieldType fieldType)
        {
            return DBAccess.GetDbType(fieldType);
        }

        public static Type GetColumnType(this DBAccess.FieldType fieldType)
        {
            return DBAccess.GetColumnType(fieldType);
        }
    }
}
