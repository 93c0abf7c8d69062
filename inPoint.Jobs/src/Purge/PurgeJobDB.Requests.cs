/*
 * Serves a tenant's purge requests to the admin side: it creates a request row and its pending
 * items, lists requests, sets a status, deletes a request with its items, and pages through a
 * request's items. Create and list both read each request back through the four-argument
 * FindPurgeRequestById, so its tenant filter applies to every request returned. Paging and
 * counting share ItemsWhere, which turns filters into parameterized conditions named F1, F2, …
 * through Condition and Param. Property names reach the SQL text only through the ItemColumns map,
 * so an unknown name throws instead. Every statement runs on the caller's connection and
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using inPoint.Common.Purge;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using ArchiveSearchOperator = Nornenia.Archive.SearchOperator;
using ArchiveSearchParam = Nornenia.Archive.SearchParam;

namespace inPoint.Jobs.Purge
{
    /// <summary>
    /// The purge requests as the admin service (UnifyWcf.PurgeJob_*) manages them: create, list,
    /// add items, change status, delete, and page through a request's items.
    /// </summary>
    public partial class PurgeJobDB
    {
        /// <summary>Item columns a list filter or sort may name, by property of <see cref="PurgeRequestItems"/> (or column).</summary>
        private static readonly Dictionary<string, string> ItemColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Id", "ID" },
            { "ItemUri", "URI" },
            { "Uri", "URI" },
            { "Status", "STATUS" },
            { "ErrorLog", "ERROR_LOG" },
            { "Error_Log", "ERROR_LOG" },
            { "AuditLog", "AUDIT_LOG" },
            { "Audit_Log", "AUDIT_LOG" },
            { "RetentionDate", "RETENTION_DATE" },
            { "Retention_Date", "RETENTION_DATE" },
        };

        /// <summary>
        /// The request of this tenant with the public id <paramref name="pid"/> in the form the service
        /// returns, or null; with <paramref name="withNumberOfItems"/> its item count is filled in.
        /// </summary>
        public inPoint.Common.Purge.PurgeRequest FindPurgeRequestById(string pid, NorneniaDBConnection conn, IDbTransaction trans, bool withNumberOfItems)
        {
            // Passing false for claim means that reading a request for the service never sets
            // MACHINE or START_DATE on it.
            PurgeRequest req = FindPurgeRequestById(conn, trans, false, pid);
            if (req == null)
                return null;
            var common = req.CopyToCommon();
            // The count is a separate select count(*) over all of the request's items, so it runs
            // only when the caller asks for it.
            if (withNumberOfItems)
                common.NumberOfItems = CountItems(conn, trans, req.Id);
            return common;
        }

        /// <summary>Stores a new request (status StatusCreated) and returns its id.</summary>
        public int CreatePurgeRequest(NorneniaDBConnection conn, IDbTransaction trans, int creatorId, string pid, string name, string description,
                                      string workOrder, string auditLocation, bool isRecursive, int priority)
        {
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                // The new row starts in StatusCreated, so the job's next-request query, which
                // looks only at Verify and Supercede, skips it until its status is changed. A null
                // description, work order or audit location is sent as DBNull.Value, and
                // CREATION_DATE is taken in UTC.
                cmd.CommandText = "insert into " + tabPurgeRequest.TableName +
                                  " (TENANT_ID,PID,NAME,DESCRIPTION,CREATOR_ID,CREATION_DATE,WORK_ORDER,AUDIT_LOCATION,IS_RECURSIVE,PRIORITY,STATUS) values (" +
                                  cmd.AddParameterIn("TENANT_ID", DbType.Int32, TenantId) + "," +
                                  cmd.AddParameterIn("PID", DbType.String, pid) + "," +
                                  cmd.AddParameterIn("NAME", DbType.String, name) + "," +
                                  cmd.AddParameterIn("DESCRIPTION", DbType.String, (object)description ?? DBNull.Value) + "," +
                                  cmd.AddParameterIn("CREATOR_ID", DbType.Int32, creatorId) + "," +
                                  cmd.AddParameterIn("CREATION_DATE", DbType.DateTime, DateTime.UtcNow) + "," +
                                  cmd.AddParameterIn("WORK_ORDER", DbType.String, (object)workOrder ?? DBNull.Value) + "," +
                                  cmd.AddParameterIn("AUDIT_LOCATION", DbType.String, (object)auditLocation ?? DBNull.Value) + "," +
                                  cmd.AddParameterIn("IS_RECURSIVE", DbType.Boolean, isRecursive) + "," +
                                  cmd.AddParameterIn("PRIORITY", DbType.Int32, priority) + "," +
                                  cmd.AddParameterIn("STATUS", DbType.Int32, (int)PurgeStatus.StatusCreated) + ")";
                cmd.ExecuteNonQuery();
            }
            // The insert does not return the generated ID, so the row is read back by tenant and
            // pid. If that read finds nothing, the exception names the pid.
            PurgeRequest created = FindPurgeRequestById(conn, trans, false, pid);
            if (created == null)
                throw new InvalidOperationException("Purge request '" + pid + "' was not stored.");
            return created.Id;
        }

        /// <summary>Adds the items (documents by short url with EID, folders by short item url) to the request as pending.</summary>
        public void InsertItems(NorneniaDBConnection conn, IDbTransaction trans, int purgeId, IEnumerable<ItemURI> uris)
        {
            // The statement is built once with PURGE_ID and STATUS (None) fixed; each pass of the
            // loop sets only the URI parameter, which is declared as a 900-character string.
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                cmd.CommandText = "insert into " + tabPurgeItems.TableName + " (PURGE_ID,URI,STATUS) values (" +
                                  cmd.AddParameterIn("PURGE_ID", DbType.Int32, purgeId) + "," +
                                  cmd.AddParameterInType("URI", DbType.String, 900) + "," +
                                  cmd.AddParameterIn("STATUS", DbType.Int32, (int)PurgeItemStatus.None) + ")";
                foreach (ItemURI uri in uris)
                {
                    // Null entries are skipped, and an empty sequence inserts no rows.
                    if (uri == null)
                        continue;
                    // A uri with an EID is stored as its short url, any other as its short item
                    // url; InsertItemExtra uses the same rule.
                    cmd.SetParamValue("URI", uri.HasEid ? uri.ShortUrl : uri.ShortItemUrl);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>All requests of this tenant, newest first; with <paramref name="withNumberOfItems"/> each with its item count.</summary>
        public List<inPoint.Common.Purge.PurgeRequest> ListAllPurgeRequests(NorneniaDBConnection conn, IDbTransaction trans, bool withNumberOfItems)
        {
            var requests = new List<PurgeRequest>();
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                // Only ID and PID are read here; each request is then read in full by
                // FindPurgeRequestById, which costs one query per request.
                cmd.CommandText = "select ID,PID from " + tabPurgeRequest.TableName +
                                  " where TENANT_ID=" + cmd.AddParameterIn("TENANT_ID", DbType.Int32, TenantId) +
                                  " order by CREATION_DATE desc, ID desc";
                var pids = new List<string>();
                // The pids are collected and this reader is closed before the lookups, so no
                // reader is still open while those lookups run their own commands on the same
                // connection.
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        pids.Add(ConvertValue<string>(reader, 1, null));
                }
                foreach (string pid in pids)
                {
                    PurgeRequest req = FindPurgeRequestById(conn, trans, false, pid);
                    // A request that disappears between the two reads is left out rather than
                    // returned as null.
                    if (req != null)
                        requests.Add(req);
                }
            }
            // With withNumberOfItems, N requests cost N more count queries, one per request.
            return requests.Select(r =>
            {
                var common = r.CopyToCommon();
                if (withNumberOfItems)
                    common.NumberOfItems = CountItems(conn, trans, r.Id);
                return common;
            }).ToList();
        }

        /// <summary>Sets the status of the request.</summary>
        public void UpdateStatus(NorneniaDBConnection conn, IDbTransaction trans, int purgeId, PurgeStatus status)
        {
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                // Because of the TENANT_ID condition, an ID that belongs to another tenant updates
                // no row and raises no error.
                cmd.CommandText = "update " + tabPurgeRequest.TableName +
                                  " set STATUS=" + cmd.AddParameterIn("STATUS", DbType.Int32, (int)status) +
                                  " where ID=" + cmd.AddParameterIn("ID", DbType.Int32, purgeId) +
                                  " and TENANT_ID=" + cmd.AddParameterIn("TENANT_ID", DbType.Int32, TenantId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Deletes the request with its items and extra items.</summary>
        public void DeleteRequest(NorneniaDBConnection conn, IDbTransaction trans, int purgeId)
        {
            // Extra items, then items, are removed before the request row itself; FinishRequest
            // deletes in the same order.
            foreach (TabPurgeItems tab in new[] { tabPurgeItemsExtra, tabPurgeItems })
            {
                using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
                {
                    cmd.CommandText = "delete from " + tab.TableName + " where PURGE_ID=" + cmd.AddParameterIn("PURGE_ID", DbType.Int32, purgeId);
                    cmd.ExecuteNonQuery();
                }
            }
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                // As in UpdateStatus, the tenant condition makes an ID of another tenant delete no
                // request row.
                cmd.CommandText = "delete from " + tabPurgeRequest.TableName +
                                  " where ID=" + cmd.AddParameterIn("ID", DbType.Int32, purgeId) +
                                  " and TENANT_ID=" + cmd.AddParameterIn("TENANT_ID", DbType.Int32, TenantId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// One page (1-based <paramref name="pageNumber"/>; <paramref name="pageSize"/> 0 = all) of the request's
        /// items that match the filters, ordered by <paramref name="sort"/> ("Property [asc|desc], ..."; default by ID).
        /// </summary>
        public List<PurgeRequestItems> FetchPurgeRequestItems(NorneniaDBConnection conn, IDbTransaction trans, int purgeId, ArchiveSearchParam[] filters,
                                                              string sort, int pageNumber, int pageSize)
        {
            var items = new List<PurgeRequestItems>();
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                // ItemsWhere adds its parameters to cmd while the text is being built, and the
                // finished text is assigned only after paging is appended. OrderBy always yields
                // at least "ID", so the order by clause is never empty.
                string sql = "select ID,URI,STATUS,ERROR_LOG,RETENTION_DATE from " + tabPurgeItems.TableName +
                             " where " + ItemsWhere(cmd, purgeId, filters) +
                             " order by " + OrderBy(sort);
                if (pageSize > 0)
                {
                    // For example, pageNumber 3 and pageSize 20 give skip 40, which returns rows
                    // 41 to 60. A pageNumber of 0 or below is treated as page 1.
                    int skip = Math.Max(0, pageNumber - 1) * pageSize;
                    // SQL Server and Oracle take the offset … fetch next form, and other databases
                    // take limit … offset. SQL Server accepts offset only together with an order
                    // by, which is always present here.
                    sql += (cmd.IsMSSQL || cmd.IsOracle)
                        ? " offset " + skip.ToString(CultureInfo.InvariantCulture) + " rows fetch next " + pageSize.ToString(CultureInfo.InvariantCulture) + " rows only"
                        : " limit " + pageSize.ToString(CultureInfo.InvariantCulture) + " offset " + skip.ToString(CultureInfo.InvariantCulture);
                }
                cmd.CommandText = sql;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A null RETENTION_DATE becomes a null RetentionDate rather than
                        // DateTime's default value.
                        items.Add(new PurgeRequestItems
                        {
                            Id = ConvertValue<long>(reader, 0, 0L),
                            ItemUri = ConvertValue<string>(reader, 1, null),
                            Status = (PurgeItemStatus)ConvertValue<int>(reader, 2, 0),
                            ErrorLog = ConvertValue<string>(reader, 3, null),
                            RetentionDate = reader.IsDBNull(4) ? (DateTime?)null : ConvertValue<DateTime>(reader, 4, default(DateTime)),
                        });
                    }
                }
            }
            return items;
        }

        /// <summary>The number of the request's items that match the filters.</summary>
        public int FetchPurgeRequestItemsCount(NorneniaDBConnection conn, IDbTransaction trans, int purgeId, ArchiveSearchParam[] filters)
        {
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                // This uses the same where clause as FetchPurgeRequestItems without paging, so it
                // gives the total that the pages are cut from.
                cmd.CommandText = "select count(*) from " + tabPurgeItems.TableName + " where " + ItemsWhere(cmd, purgeId, filters);
                return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        private int CountItems(NorneniaDBConnection conn, IDbTransaction trans, int purgeId)
        {
            // Null filters leave only the PURGE_ID condition, so every item of the request is
            // counted.
            return FetchPurgeRequestItemsCount(conn, trans, purgeId, null);
        }

        /// <summary>
        /// The name is trimmed and looked up case-insensitively, so " retention_date" maps to
        /// RETENTION_DATE. A null or unknown name throws ArgumentException instead of being put
        /// into SQL.
        /// </summary>
        private static string ItemColumn(string name)
        {
            string column;
            if (name != null && ItemColumns.TryGetValue(name.Trim(), out column))
                return column;
            throw new ArgumentException("Unknown purge item property '" + name + "'.");
        }

        /// <summary>
        /// Example: "Status desc, Uri" gives "STATUS desc, URI asc, ID", and an empty or blank sort
        /// gives "ID". Any second word other than "desc" means ascending, and words after the
        /// second are ignored.
        /// </summary>
        private static string OrderBy(string sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
                return "ID";
            var parts = new List<string>();
            foreach (string entry in sort.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = entry.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                bool desc = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                parts.Add(ItemColumn(words[0]) + (desc ? " desc" : " asc"));
            }
            // ID is appended as the last key, so rows with equal sort values keep a fixed order
            // from one page to the next.
            parts.Add("ID");
            return string.Join(", ", parts);
        }

        /// <summary>
        /// The counter n is shared by all filters, so the parameter names F1, F2, … stay unique
        /// within the one command. The PURGE_ID condition always comes first; null filters and null
        /// entries add nothing. Each further condition is joined with "and", and a filter with Not
        /// is wrapped in not (…).
        /// </summary>
        private static string ItemsWhere(NorneniaDBCommand cmd, int purgeId, ArchiveSearchParam[] filters)
        {
            var where = new StringBuilder("PURGE_ID=" + cmd.AddParameterIn("PURGE_ID", DbType.Int32, purgeId));
            int n = 0;
            foreach (ArchiveSearchParam filter in filters ?? new ArchiveSearchParam[0])
            {
                if (filter == null)
                    continue;
                string column = ItemColumn(filter.Name);
                string condition = Condition(cmd, column, filter, ref n);
                // Condition returns null only for NotIn with no values, and such a filter then
                // puts no restriction on the result.
                if (condition == null)
                    continue;
                where.Append(" and ").Append(filter.Not ? "not (" + condition + ")" : condition);
            }
            return where.ToString();
        }

        private static string Condition(NorneniaDBCommand cmd, string column, ArchiveSearchParam filter, ref int n)
        {
            // The value is converted to the column's type before the operator is chosen, and a
            // null value becomes DBNull.Value.
            object value = ConvertFilterValue(column, filter.Value);
            switch (filter.SearchOp)
            {
                case ArchiveSearchOperator.Equal: return column + "=" + Param(cmd, value, ref n);
                case ArchiveSearchOperator.NotEquals: return column + "<>" + Param(cmd, value, ref n);
                case ArchiveSearchOperator.Greater: return column + ">" + Param(cmd, value, ref n);
                case ArchiveSearchOperator.GreaterOrEqual: return column + ">=" + Param(cmd, value, ref n);
                case ArchiveSearchOperator.Less: return column + "<" + Param(cmd, value, ref n);
                case ArchiveSearchOperator.LessOrEqual: return column + "<=" + Param(cmd, value, ref n);
                // Like skips the column conversion and passes the value as a string, so any
                // wildcards in it reach the database as given.
                case ArchiveSearchOperator.Like: return column + " like " + Param(cmd, Convert.ToString(filter.Value, CultureInfo.InvariantCulture), ref n);
                // IsNull ignores the value and adds no parameter; combined with Not it yields "not
                // (COL is null)".
                case ArchiveSearchOperator.IsNull: return column + " is null";
                case ArchiveSearchOperator.Date:
                    // The value is cut to midnight, and the condition covers that whole day: from
                    // midnight up to, but not including, the next midnight. It uses two
                    // parameters.
                    DateTime day = Convert.ToDateTime(filter.Value, CultureInfo.InvariantCulture).Date;
                    return column + ">=" + Param(cmd, day, ref n) + " and " + column + "<" + Param(cmd, day.AddDays(1), ref n);
                case ArchiveSearchOperator.In:
                case ArchiveSearchOperator.NotIn:
                    var values = SplitValues(filter.Value).Select(v => ConvertFilterValue(column, v)).ToList();
                    // An empty In becomes "1=0", which matches nothing; an empty NotIn returns
                    // null, which adds no condition.
                    if (values.Count == 0)
                        return filter.SearchOp == ArchiveSearchOperator.In ? "1=0" : null;
                    var names = new List<string>();
                    foreach (object v in values)
                        names.Add(Param(cmd, v, ref n));
                    return column + (filter.SearchOp == ArchiveSearchOperator.In ? " in (" : " not in (") + string.Join(",", names) + ")";
                default:
                    throw new ArgumentException("Operator " + filter.SearchOp + " is not supported for purge items.");
            }
        }

        /// <summary>
        /// A string is split on commas and semicolons and trimmed, so "1, 2;3" gives "1", "2" and
        /// "3". Strings are tested before IEnumerable because a string would otherwise be
        /// enumerated as single characters. Any other value that is not enumerable becomes a
        /// one-element sequence.
        /// </summary>
        private static IEnumerable<object> SplitValues(object value)
        {
            if (value == null)
                return Enumerable.Empty<object>();
            string text = value as string;
            if (text != null)
                return text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => (object)s.Trim());
            var enumerable = value as System.Collections.IEnumerable;
            return enumerable != null ? enumerable.Cast<object>() : new[] { value };
        }

        /// <summary>
        /// ID converts to long, and RETENTION_DATE converts to DateTime. STATUS accepts a
        /// PurgeItemStatus name, matched case-insensitively, or a number. Any other column gets a
        /// string. Input that cannot be converted throws from Convert.
        /// </summary>
        private static object ConvertFilterValue(string column, object value)
        {
            if (value == null)
                return DBNull.Value;
            switch (column)
            {
                case "ID": return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case "STATUS":
                    string text = value as string;
                    PurgeItemStatus status;
                    if (text != null && Enum.TryParse(text, true, out status))
                        return (int)status;
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case "RETENTION_DATE": return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// n is raised before the name is built, so the first parameter is F1. The DbType follows
        /// the value's CLR type, and anything else, DBNull included, is sent as String.
        /// </summary>
        private static string Param(NorneniaDBCommand cmd, object value, ref int n)
        {
            n++;
            string name = "F" + n.ToString(CultureInfo.InvariantCulture);
            DbType type = value is long ? DbType.Int64 : value is int ? DbType.Int32 : value is DateTime ? DbType.DateTime : DbType.String;
            return cmd.AddParameterIn(name, type, value);
        }
    }
}
