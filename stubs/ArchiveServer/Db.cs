// Stand-in for the archive server (stubs/ArchiveServer): typed SQL helpers over Nornenia.DB.
using System;
using System.Collections.Generic;
using System.Data;
using static Nornenia.DB.DBAccess;

namespace Nornenia.ArchiveServer.Stub
{
    /// <summary>A typed SQL parameter (null values keep their type, which PostgreSQL needs).</summary>
    internal struct P
    {
        public P(string name, DbType type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name;
        public DbType Type;
        public object Value;

        public static P Str(string name, string value) { return new P(name, DbType.String, value); }
        public static P Int(string name, int? value) { return new P(name, DbType.Int32, value); }
        public static P Short(string name, short value) { return new P(name, DbType.Int16, value); }
        public static P Long(string name, long value) { return new P(name, DbType.Int64, value); }
        public static P Date(string name, DateTime? value) { return new P(name, DbType.DateTime, value); }
        public static P Bool(string name, bool value) { return new P(name, DbType.Boolean, value); }
    }

    internal static class Db
    {
        public static NorneniaDBCommand Command(NorneniaDBConnection con, IDbTransaction trans, string sql, P[] ps)
        {
            NorneniaDBCommand cmd = con.CreateCommand(trans, sql);
            foreach (P p in ps)
            {
                cmd.AddParameterIn(p.Name, p.Type, p.Value ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>Adds one Int64 parameter per value and returns their markers, comma-separated (NULL for none).</summary>
        public static string InList(string prefix, IEnumerable<long> values, List<P> ps)
        {
            List<string> markers = new List<string>();
            foreach (long value in values)
            {
                string name = prefix + markers.Count;
                ps.Add(P.Long(name, value));
                markers.Add("@" + name);
            }
            return markers.Count == 0 ? "NULL" : string.Join(", ", markers);
        }

        public static int Execute(NorneniaDBConnection con, IDbTransaction trans, string sql, params P[] ps)
        {
            using (NorneniaDBCommand cmd = Command(con, trans, sql, ps))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(NorneniaDBConnection con, IDbTransaction trans, string sql, params P[] ps)
        {
            using (NorneniaDBCommand cmd = Command(con, trans, sql, ps))
            {
                object value = cmd.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        /// <summary>Reads every row into a list of column-name/value maps (DBNull becomes null).</summary>
        public static List<Dictionary<string, object>> Rows(NorneniaDBConnection con, IDbTransaction trans, string sql, params P[] ps)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (NorneniaDBCommand cmd = Command(con, trans, sql, ps))
            using (IDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        row[reader.GetName(i)] = value == DBNull.Value ? null : value;
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public static string S(Dictionary<string, object> row, string column)
        {
            object v = row[column];
            return v == null ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture).TrimEnd();
        }

        public static int? NInt(Dictionary<string, object> row, string column)
        {
            object v = row[column];
            return v == null ? (int?)null : Convert.ToInt32(v);
        }

        public static int I(Dictionary<string, object> row, string column)
        {
            return Convert.ToInt32(row[column]);
        }

        public static short Sh(Dictionary<string, object> row, string column)
        {
            return Convert.ToInt16(row[column]);
        }

        public static long L(Dictionary<string, object> row, string column)
        {
            return Convert.ToInt64(row[column]);
        }

        public static DateTime? NDate(Dictionary<string, object> row, string column)
        {
            object v = row[column];
            return v == null ? (DateTime?)null : Convert.ToDateTime(v);
        }
    }
}
