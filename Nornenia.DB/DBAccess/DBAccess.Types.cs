/*
 * Translates column type names of SQL Server, PostgreSQL and Oracle into the program's FieldType,
 * into DbType and into CLR types, and turns a FieldType back into an engine type name.
 * BareTypeName runs first on every incoming name, so every lookup matches a trimmed, lower-case
 * name with no size. GetColumnDbType settles binary, xml, datetimeoffset and the engine-dependent
 * string widths itself, and sends every other name through GetColumnDataType and then GetDbType.
 * GetColumnType derives its CLR type from GetDbType, so the two mappings cannot disagree. The
 * methods are static and share no state, so they can be called in any order.
 */
using System;
using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>The engine's type name without size and in lower case: 'NVARCHAR(50)' gives 'nvarchar'.</summary>
        private static string BareTypeName(string sqlDataType)
        {
            // Null, empty or blank input becomes the empty string, which matches no case below, so
            // GetColumnDataType returns Unknown for it.
            if (string.IsNullOrWhiteSpace(sqlDataType))
                return string.Empty;
            string s = sqlDataType.Trim().ToLowerInvariant();
            // Everything from the first parenthesis onward is dropped, so "NUMERIC(10, 2)" gives
            // "numeric" and "timestamp(6) with time zone" gives "timestamp", which still maps to
            // DateTime.
            int paren = s.IndexOf('(');
            if (paren >= 0)
                s = s.Substring(0, paren).Trim();
            return s;
        }

        /// <summary>
        /// The <see cref="FieldType"/> of a column of the engine's type <paramref name="sqlDataType"/> (SQL Server, PostgreSQL or Oracle names).
        /// </summary>
        public static FieldType GetColumnDataType(DatabaseType dbType, string sqlDataType)
        {
            // Only outer whitespace is trimmed, so multi-word names such as "double precision"
            // match with their inner single spaces; lower-casing lets "VARCHAR2" match "varchar2".
            switch (BareTypeName(sqlDataType))
            {
                case "varchar":
                case "character varying":
                case "varchar2":
                    return FieldType.VARCHAR;
                case "nvarchar":
                case "nvarchar2":
                    return FieldType.NVARCHAR;
                case "char":
                case "character":
                case "bpchar":
                    return FieldType.CHAR;
                case "nchar":
                    return FieldType.NCHAR;
                case "text":
                case "clob":
                case "long":
                    return FieldType.TEXT;
                case "ntext":
                    return FieldType.NTEXT;
                case "nclob":
                    return FieldType.NCLOB;
                case "uniqueidentifier":
                case "uuid":
                    return FieldType.UNIQUEIDENTIFIER;
                case "int":
                case "integer":
                case "int4":
                case "serial":
                    return FieldType.Integer;
                case "bigint":
                case "int8":
                case "bigserial":
                    return FieldType.Long;
                case "smallint":
                case "int2":
                    return FieldType.Short;
                case "tinyint":
                    return FieldType.TinyInt;
                case "decimal":
                    return FieldType.Decimal;
                case "numeric":
                case "number":
                    return FieldType.Numeric;
                case "money":
                case "smallmoney":
                    return FieldType.Currency;
                case "float":
                case "float8":
                case "double precision":
                case "binary_double":
                    return FieldType.Float;
                case "real":
                case "float4":
                case "binary_float":
                    return FieldType.Real;
                case "bit":
                case "boolean":
                case "bool":
                    return FieldType.Bit;
                case "date":
                    // Oracle's DATE also holds a time of day, so it is read as DateTime there; on
                    // the other engines it is a pure date.
                    return dbType.IsOracle() ? FieldType.DateTime : FieldType.Date;
                case "time":
                case "time without time zone":
                    return FieldType.Time;
                case "interval":
                    return FieldType.TimeSpan;
                case "datetime":
                case "datetime2":
                case "timestamp":
                case "timestamp without time zone":
                case "timestamp with time zone":
                case "timestamptz":
                    return FieldType.DateTime;
                case "smalldatetime":
                    return FieldType.SMALLDATETIME;
                // Names not listed here, binary, xml and datetimeoffset among them, give Unknown.
                default:
                    return FieldType.Unknown;
            }
        }

        /// <summary>The engine's type name for columns of <paramref name="fieldType"/> (the reverse of <see cref="GetColumnDataType(DatabaseType, string)"/>).</summary>
        public static string GetColumnDataType(DatabaseType dbType, FieldType fieldType)
        {
            bool pg = dbType.IsPostgreSql();
            bool ora = dbType.IsOracle();
            switch (fieldType)
            {
                // Some results carry a size, e.g. "number(10)" or "nvarchar(max)", so a round trip
                // can change the type: "number(10)" is read back as "number" and gives Numeric,
                // not Integer.
                case FieldType.VARCHAR: return ora ? "varchar2" : "varchar";
                case FieldType.NVARCHAR: return ora ? "nvarchar2" : (pg ? "varchar" : "nvarchar");
                case FieldType.CHAR: return "char";
                case FieldType.NCHAR: return pg ? "char" : "nchar";
                case FieldType.TEXT: return ora ? "clob" : "text";
                case FieldType.NTEXT: return ora ? "nclob" : (pg ? "text" : "ntext");
                // On SQL Server NCLOB becomes nvarchar(max), which GetColumnDataType reads back as
                // NVARCHAR.
                case FieldType.NCLOB: return ora ? "nclob" : (pg ? "text" : "nvarchar(max)");
                case FieldType.UNIQUEIDENTIFIER: return ora ? "raw(16)" : (pg ? "uuid" : "uniqueidentifier");
                case FieldType.Integer: return ora ? "number(10)" : (pg ? "integer" : "int");
                case FieldType.Long: return ora ? "number(19)" : "bigint";
                case FieldType.Short: return ora ? "number(5)" : "smallint";
                case FieldType.TinyInt: return ora ? "number(3)" : (pg ? "smallint" : "tinyint");
                case FieldType.Decimal: return ora ? "number" : "decimal";
                case FieldType.Numeric: return ora ? "number" : "numeric";
                case FieldType.Currency: return ora ? "number(19,4)" : (pg ? "numeric(19,4)" : "money");
                case FieldType.Float: return ora ? "binary_double" : (pg ? "double precision" : "float");
                case FieldType.Real: return ora ? "binary_float" : "real";
                case FieldType.Bit: return ora ? "number(1)" : (pg ? "boolean" : "bit");
                case FieldType.Date: return "date";
                case FieldType.Time: return ora ? "date" : "time";
                // Oracle has no separate time or datetime type here, so Time, DateTime and
                // SMALLDATETIME all become date, and on a round trip all three come back as
                // DateTime.
                case FieldType.DateTime: return ora ? "date" : (pg ? "timestamp" : "datetime");
                case FieldType.SMALLDATETIME: return ora ? "date" : (pg ? "timestamp" : "smalldatetime");
                // Any FieldType without a case, Unknown included, becomes varchar (varchar2 on
                // Oracle) without a length.
                default: return ora ? "varchar2" : "varchar";
            }
        }

        /// <summary>The DbType of a column of the engine's type <paramref name="sqlDataType"/>.</summary>
        public static DbType GetColumnDbType(DatabaseType dbType, string sqlDataType)
        {
            string bare = BareTypeName(sqlDataType);
            // These names are checked before the FieldType path because GetColumnDataType gives
            // Unknown for the binary, xml and datetimeoffset types, and GetDbType would then
            // return String.
            switch (bare)
            {
                case "varchar":
                case "character varying":
                case "varchar2":
                case "text":
                case "clob":
                    // On SQL Server varchar, text and char are non-Unicode, so their parameters
                    // get the Ansi DbTypes; PostgreSQL and Oracle get the Unicode types.
                    return dbType.IsMSSQL() ? DbType.AnsiString : DbType.String;
                case "char":
                case "character":
                case "bpchar":
                    return dbType.IsMSSQL() ? DbType.AnsiStringFixedLength : DbType.StringFixedLength;
                case "nchar":
                    return DbType.StringFixedLength;
                case "image":
                case "varbinary":
                case "binary":
                case "bytea":
                case "blob":
                case "raw":
                    return DbType.Binary;
                case "xml":
                    return DbType.Xml;
                case "datetimeoffset":
                    return DbType.DateTimeOffset;
            }
            // Every other name goes through the FieldType: e.g. "int4" gives Integer and then
            // Int32, and "bigserial" gives Long and then Int64.
            return GetDbType(GetColumnDataType(dbType, sqlDataType));
        }

        /// <summary>The DbType to use for parameters of a field of type <paramref name="fieldType"/>.</summary>
        public static DbType GetDbType(FieldType fieldType)
        {
            switch (fieldType)
            {
                case FieldType.VARCHAR:
                case FieldType.CHAR:
                case FieldType.TEXT:
                case FieldType.AnsiStringFixedLength:
                    // Within this group, CHAR and AnsiStringFixedLength give
                    // AnsiStringFixedLength; VARCHAR and TEXT give AnsiString.
                    return fieldType == FieldType.CHAR || fieldType == FieldType.AnsiStringFixedLength ? DbType.AnsiStringFixedLength : DbType.AnsiString;
                case FieldType.NCHAR:
                    return DbType.StringFixedLength;
                case FieldType.UNIQUEIDENTIFIER:
                    return DbType.Guid;
                case FieldType.Integer:
                case FieldType.ID:
                case FieldType.DocID:
                case FieldType.NumericInt:
                    return DbType.Int32;
                case FieldType.Long:
                    return DbType.Int64;
                case FieldType.Short:
                    return DbType.Int16;
                case FieldType.TinyInt:
                    return DbType.Byte;
                case FieldType.Decimal:
                case FieldType.Numeric:
                case FieldType.Currency:
                    return DbType.Decimal;
                case FieldType.Float:
                case FieldType.Double:
                case FieldType.NumericFloat:
                    return DbType.Double;
                case FieldType.Real:
                    return DbType.Single;
                case FieldType.Bit:
                    return DbType.Boolean;
                case FieldType.Date:
                case FieldType.WpDate:
                    return DbType.Date;
                case FieldType.DateTime:
                case FieldType.SMALLDATETIME:
                    return DbType.DateTime;
                case FieldType.Time:
                case FieldType.TimeSpan:
                    return DbType.Time;
                default:
                    // NVARCHAR, NTEXT, NCLOB, Unknown and every other FieldType without a case
                    // here get String.
                    return DbType.String;
            }
        }

        /// <summary>The CLR type of values of a field of type <paramref name="fieldType"/>.</summary>
        public static Type GetColumnType(FieldType fieldType)
        {
            // Going through the DbType keeps values and parameters consistent: e.g. WpDate gives
            // Date and then DateTime, and TimeSpan gives Time and then TimeSpan.
            switch (GetDbType(fieldType))
            {
                case DbType.Guid: return typeof(Guid);
                case DbType.Int32: return typeof(int);
                case DbType.Int64: return typeof(long);
                case DbType.Int16: return typeof(short);
                case DbType.Byte: return typeof(byte);
                case DbType.Decimal: return typeof(decimal);
                case DbType.Double: return typeof(double);
                case DbType.Single: return typeof(float);
                case DbType.Boolean: return typeof(bool);
                case DbType.Date:
                case DbType.DateTime: return typeof(DateTime);
                case DbType.Time: return typeof(TimeSpan);
                // String, AnsiString, the fixed-length string types and any other DbType without a
                // case map to string.
                default: return typeof(string);
            }
        }
    }
}
