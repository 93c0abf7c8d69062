/*
 * Runs the archive configuration SQL on a fresh default connection per call, which WithConnection
 * opens and disposes. Rows copies each reader row into a dictionary, so nothing stays bound to the
 * closed connection. LoadParameters builds one object's parameter map, and SaveParameters replaces
 * that whole set in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.DB;

namespace Nornenia.Archive
{
    /// <summary>
    /// Statements of the archive configuration objects (processes, repositories, tenants and their
    /// parameters) on the system database (<see cref="DBAccess.CreateDefaultConnection"/>): tables
    /// PROCESSES, REPOSITORY_TABLE, IP_TENANTS and ARC_PARAMETER (schema/320_wcf_processes.sql).
    /// </summary>
    internal static class ArchiveConfigDb
    {
        /// <summary>
        /// The connection is disposed as soon as work returns, so work must finish all reading
        /// before it returns.
        /// </summary>
        internal static T WithConnection<T>(Func<DBAccess.NorneniaDBConnection, T> work)
        {
            using (DBAccess.NorneniaDBConnection conn = DBAccess.CreateDefaultConnection())
            {
                conn.EnsureOpen();
                return work(conn);
            }
        }

        internal static int Execute(string sql, params object[] nameValuePairs)
        {
            // The arguments alternate names and values, e.g. "objid", 7; null passes no
            // transaction.
            return WithConnection(conn => conn.ExecuteNonQuery(null, sql, nameValuePairs));
        }

        /// <summary>The rows of a query as name → value dictionaries (column names in lower case).</summary>
        internal static List<Dictionary<string, object>> Rows(string sql, params object[] nameValuePairs)
        {
            return WithConnection(conn =>
            {
                var rows = new List<Dictionary<string, object>>();
                using (IDataReader reader = conn.ExecuteSelect(null, sql, nameValuePairs))
                {
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i).ToLowerInvariant()] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
                }
                return rows;
            });
        }

        internal static int Int(Dictionary<string, object> row, string column)
        {
            // A missing column or a null gives 0; otherwise Convert.ToInt32 takes whatever numeric
            // type the provider returns, e.g. a long 42 becomes 42.
            return row.TryGetValue(column, out object v) && v != null ? Convert.ToInt32(v) : 0;
        }

        internal static string Str(Dictionary<string, object> row, string column)
        {
            return row.TryGetValue(column, out object v) && v != null ? Convert.ToString(v) : null;
        }

        /// <summary>The stored parameters of one object (objtype P, R or T) by parameter id.</summary>
        internal static Dictionary<int, string> LoadParameters(string objType, int objId)
        {
            var result = new Dictionary<int, string>();
            // When two rows share a paramid, the one read last wins.
            foreach (var row in Rows("SELECT paramid, value FROM arc_parameter WHERE objtype = @objtype AND objid = @objid", "objtype", objType, "objid", objId))
                result[Int(row, "paramid")] = Str(row, "value");
            return result;
        }

        internal static void SaveParameters(string objType, int objId, IDictionary<int, string> values)
        {
            WithConnection(conn =>
            {
                // The delete and all inserts share this transaction, so a failure partway leaves
                // the previous parameters in place.
                IDbTransaction trans = conn.BeginTransaction();
                try
                {
                    conn.ExecuteNonQuery(trans, "DELETE FROM arc_parameter WHERE objtype = @objtype AND objid = @objid", "objtype", objType, "objid", objId);
                    foreach (var kv in values)
                    {
                        // A null value is stored as SQL NULL.
                        conn.ExecuteNonQuery(trans, "INSERT INTO arc_parameter (objtype, objid, paramid, value) VALUES (@objtype, @objid, @paramid, @value)",
                            "objtype", objType, "objid", objId, "paramid", kv.Key, "value", (object)kv.Value ?? DBNull.Value);
                    }
                    trans.Commit();
                }
                catch
                {
                    // Rollback undoes the delete, then the original exception is rethrown.
                    trans.Rollback();
                    throw;
                }
                // The return value only satisfies WithConnection's Func signature.
                return 0;
            });
        }
    }
}
