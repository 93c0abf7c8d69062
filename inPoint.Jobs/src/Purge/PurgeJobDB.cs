using System;
using System.Collections.Generic;
using System.Data;
using inPoint.Common.Purge;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace inPoint.Jobs.Purge
{
    /// <summary>
    /// The purge tables of one tenant in one archive database scheme (schema/310_purge.sql): the requests
    /// (IP_PURGE_REQUEST), the items listed for them (IP_PURGE_ITEMS) and the documents/folders the job
    /// found below listed folders of a recursive request (IP_PURGE_ITEMS_EXTRA).
    /// </summary>
    public partial class PurgeJobDB
    {
        /// <summary>Columns of IP_PURGE_REQUEST.</summary>
        public class TabPurgeRequest : NorneniaDBTableInfo
        {
            public ColumnInfo ID;
            public ColumnInfo TENANT_ID;
            public ColumnInfo PID;
            public ColumnInfo NAME;
            public ColumnInfo DESCRIPTION;
            public ColumnInfo CREATOR_ID;
            public ColumnInfo CREATION_DATE;
            public ColumnInfo WORK_ORDER;
            public ColumnInfo AUDIT_LOCATION;
            public ColumnInfo IS_RECURSIVE;
            public ColumnInfo START_DATE;
            public ColumnInfo FINISHED_DATE;
            public ColumnInfo PRIORITY;
            public ColumnInfo STATUS;
            public ColumnInfo MACHINE;

            public TabPurgeRequest(string fullName) : base(fullName)
            {
                var columns = Columns;
            }
        }

        /// <summary>Columns of IP_PURGE_ITEMS and IP_PURGE_ITEMS_EXTRA.</summary>
        public class TabPurgeItems : NorneniaDBTableInfo
        {
            public ColumnInfo ID;
            public ColumnInfo PURGE_ID;
            public ColumnInfo URI;
            public ColumnInfo STATUS;
            public ColumnInfo ERROR_LOG;
            public ColumnInfo AUDIT_LOG;
            public ColumnInfo RETENTION_DATE;

            public TabPurgeItems(string fullName) : base(fullName)
            {
                var columns = Columns;
            }
        }

        /// <summary>
        /// A prepared insert into IP_PURGE_ITEMS_EXTRA for one request (see <see cref="CreateInsertItemExtra"/>,
        /// <see cref="InsertItemExtra"/>).
        /// </summary>
        public class DbInsertItemExtra : IDisposable
        {
            internal readonly NorneniaDBCommand Command;

            internal DbInsertItemExtra(NorneniaDBCommand command)
            {
                Command = command;
            }

            /// <summary>Rows inserted so far.</summary>
            public int Count { get; internal set; }

            public void Dispose()
            {
                Command.Dispose();
            }
        }

        private const string RequestColumns = "ID,PID,NAME,DESCRIPTION,CREATOR_ID,CREATION_DATE,WORK_ORDER,AUDIT_LOCATION,IS_RECURSIVE,START_DATE,FINISHED_DATE,PRIORITY,STATUS,MACHINE";

        public readonly int TenantId;
        public readonly TabPurgeRequest tabPurgeRequest;
        public readonly TabPurgeItems tabPurgeItems;
        public readonly TabPurgeItems tabPurgeItemsExtra;

        /// <param name="tenantId">the tenant whose requests are read and written</param>
        /// <param name="dbScheme">scheme of the archive database, with or without the trailing dot</param>
        public PurgeJobDB(int tenantId, string dbScheme)
        {
            TenantId = tenantId;
            string prefix = string.IsNullOrEmpty(dbScheme) ? "" : (dbScheme.EndsWith(".") ? dbScheme : dbScheme + ".");
            tabPurgeRequest = new TabPurgeRequest(prefix + "IP_PURGE_REQUEST");
            tabPurgeItems = new TabPurgeItems(prefix + "IP_PURGE_ITEMS");
            tabPurgeItemsExtra = new TabPurgeItems(prefix + "IP_PURGE_ITEMS_EXTRA");
        }

        /// <summary>
        /// The request of this tenant with the public id <paramref name="pid"/>, or null. With
        /// <paramref name="claim"/> a request the job may process (Verify, Supercede) is claimed for this
        /// machine: MACHINE is set, and START_DATE when it is still empty.
        /// </summary>
        public PurgeRequest FindPurgeRequestById(NorneniaDBConnection conn, IDbTransaction trans, bool claim, string pid)
        {
            PurgeRequest req;
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                cmd.CommandText = "select " + RequestColumns + " from " + tabPurgeRequest.TableName +
                                  " where TENANT_ID=" + cmd.AddParameterIn("TENANT_ID", DbType.Int32, TenantId) +
                                  " and PID=" + cmd.AddParameterIn("PID", DbType.String, pid ?? "");
                req = ReadRequest(cmd);
            }
            if (req != null && claim && (req.Status == PurgeStatus.Verify || req.Status == PurgeStatus.Supercede))
            {
                Claim(conn, trans, req);
            }
            return req;
        }

        /// <summary>
        /// The next request of this tenant for the job (Verify or Supercede; highest priority, then oldest),
        /// claimed for this machine; null when there is none.
        /// </summary>
        public PurgeRequest FindPurgeRequestNext(NorneniaDBConnection conn, IDbTransaction trans)
        {
            PurgeRequest req;
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                cmd.CommandText = "select " + RequestColumns + " from " + tabPurgeRequest.TableName +
                                  " where TENANT_ID=" + cmd.AddParameterIn("TENANT_ID", DbType.Int32, TenantId) +
                                  " and STATUS in (" + cmd.AddParameterIn("S1", DbType.Int32, (int)PurgeStatus.Verify) + "," +
                                  cmd.AddParameterIn("S2", DbType.Int32, (int)PurgeStatus.Supercede) + ")" +
                                  " order by PRIORITY desc, CREATION_DATE, ID";
                req = ReadRequest(cmd);
            }
            if (req != null)
            {
                Claim(conn, trans, req);
            }
            return req;
        }

        /// <summary>
        /// Takes the request's items for verification: true when it still is in status Verify (it is then
        /// claimed for this machine); otherwise <paramref name="req"/> is read again (its status tells why)
        /// and false is returned.
        /// </summary>
        public bool LockPurgeItems(NorneniaDBConnection conn, IDbTransaction trans, ref PurgeRequest req)
        {
            int rows;
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                cmd.CommandText = "update " + tabPurgeRequest.TableName +
                                  " set MACHINE=" + cmd.AddParameterIn("MACHINE", DbType.String, Environment.MachineName) +
                                  ", START_DATE=coalesce(START_DATE," + cmd.AddParameterIn("START_DATE", DbType.DateTime, DateTime.UtcNow) + ")" +
                                  " where ID=" + cmd.AddParameterIn("ID", DbType.Int32, req.Id) +
                                  " and STATUS=" + cmd.AddParameterIn("STATUS", DbType.Int32, (int)PurgeStatus.Verify);
                rows = cmd.ExecuteNonQuery();
            }
            if (rows == 1)
            {
                return true;
            }
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                cmd.CommandText = "select " + RequestColumns + " from " + tabPurgeRequest.TableName +
                                  " where ID=" + cmd.AddParameterIn("ID", DbType.Int32, req.Id);
                req = ReadRequest(cmd) ?? req;
            }
            return false;
        }

        /// <summary>
        /// Up to <paramref name="limit"/> pending items (status None) of the request, oldest first: from
        /// IP_PURGE_ITEMS into <paramref name="items"/>, or with <paramref name="extra"/> from
        /// IP_PURGE_ITEMS_EXTRA into <paramref name="itemsExtra"/> (the other list stays empty). True when
        /// any were found.
        /// </summary>
        public bool FindPurgeItems(bool extra, NorneniaDBConnection conn, IDbTransaction trans, int purgeId, int limit,
                                   out List<PurgeItemSimple> items, out List<PurgeItemSimple> itemsExtra)
        {
            items = new List<PurgeItemSimple>();
            itemsExtra = new List<PurgeItemSimple>();
            TabPurgeItems tab = extra ? tabPurgeItemsExtra : tabPurgeItems;
            List<PurgeItemSimple> target = extra ? itemsExtra : items;
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                string sql = "select ID,URI from " + tab.TableName +
                             " where PURGE_ID=" + cmd.AddParameterIn("PURGE_ID", DbType.Int32, purgeId) +
                             " and STATUS=" + cmd.AddParameterIn("STATUS", DbType.Int32, (int)PurgeItemStatus.None) +
                             " order by ID";
                cmd.CommandText = cmd.IsMSSQL ? sql.Replace("select ID,URI", "select top " + limit + " ID,URI")
                                : cmd.IsOracle ? "select * from (" + sql + ") where ROWNUM <= " + limit
                                : sql + " limit " + limit;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        target.Add(new PurgeItemSimple(ConvertValue<long>(reader, 0, 0L), ConvertValue<string>(reader, 1, null)));
                    }
                }
            }
            return target.Count > 0;
        }

        /// <summary>Writes the items' status, error and audit texts and retention date back to their table.</summary>
        public void UpdatePurgeItems(NorneniaDBConnection conn, IDbTransaction trans, bool extra, IEnumerable<PurgeItemSimple> items)
        {
            TabPurgeItems tab = extra ? tabPurgeItemsExtra : tabPurgeItems;
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                cmd.CommandText = "update " + tab.TableName +
                                  " set STATUS=" + cmd.AddParameterInType("STATUS", DbType.Int32) +
                                  ", ERROR_LOG=" + cmd.AddParameterInType("ERROR_LOG", DbType.String) +
                                  ", AUDIT_LOG=" + cmd.AddParameterInType("AUDIT_LOG", DbType.String) +
                                  ", RETENTION_DATE=" + cmd.AddParameterInType("RETENTION_DATE", DbType.DateTime) +
                                  " where ID=" + cmd.AddParameterInType("ID", DbType.Int64);
                foreach (PurgeItemSimple item in items)
                {
                    cmd.SetParamValue("STATUS", (int)item.Status);
                    cmd.SetParamValue("ERROR_LOG", (object)item.ErrorLog ?? DBNull.Value);
                    cmd.SetParamValue("AUDIT_LOG", (object)item.AuditLog ?? DBNull.Value);
                    cmd.SetParamValue("RETENTION_DATE", item.RetentionDate.HasValue ? (object)item.RetentionDate.Value : DBNull.Value);
                    cmd.SetParamValue("ID", item.Id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>A prepared insert of extra items (see <see cref="InsertItemExtra"/>) for the request.</summary>
        public DbInsertItemExtra CreateInsertItemExtra(NorneniaDBConnection conn, IDbTransaction trans, int purgeId)
        {
            NorneniaDBCommand cmd = conn.CreateCommand(trans);
            cmd.CommandText = "insert into " + tabPurgeItemsExtra.TableName + " (PURGE_ID,URI,STATUS) values (" +
                              cmd.AddParameterIn("PURGE_ID", DbType.Int32, purgeId) + "," +
                              cmd.AddParameterInType("URI", DbType.String, 900) + "," +
                              cmd.AddParameterIn("STATUS", DbType.Int32, (int)PurgeItemStatus.None) + ")";
            return new DbInsertItemExtra(cmd);
        }

        /// <summary>Adds a document or folder found below a listed folder as a pending extra item.</summary>
        public void InsertItemExtra(DbInsertItemExtra ins, ItemURI uri)
        {
            ins.Command.SetParamValue("URI", uri.HasEid ? uri.ShortUrl : uri.ShortItemUrl);
            ins.Command.ExecuteNonQuery();
            ins.Count++;
        }

        /// <summary>
        /// Ends the request: its status, finish date and audit location are written, and what is not to be
        /// kept is deleted (<see cref="KeepRequestEnum.Nothing"/>: request and items;
        /// <see cref="KeepRequestEnum.Request"/>: the items; <see cref="KeepRequestEnum.RequestAndItems"/>: nothing).
        /// </summary>
        public void FinishRequest(NorneniaDBConnection conn, IDbTransaction trans, PurgeRequest req, KeepRequestEnum keep)
        {
            if (keep == KeepRequestEnum.NotSet)
            {
                keep = KeepRequestEnum.Request;
            }
            if (keep != KeepRequestEnum.RequestAndItems)
            {
                foreach (TabPurgeItems tab in new[] { tabPurgeItemsExtra, tabPurgeItems })
                {
                    using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
                    {
                        cmd.CommandText = "delete from " + tab.TableName + " where PURGE_ID=" + cmd.AddParameterIn("PURGE_ID", DbType.Int32, req.Id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                if (keep == KeepRequestEnum.Nothing)
                {
                    cmd.CommandText = "delete from " + tabPurgeRequest.TableName + " where ID=" + cmd.AddParameterIn("ID", DbType.Int32, req.Id);
                }
                else
                {
                    cmd.CommandText = "update " + tabPurgeRequest.TableName +
                                      " set STATUS=" + cmd.AddParameterIn("STATUS", DbType.Int32, (int)req.Status) +
                                      ", FINISHED_DATE=" + cmd.AddParameterIn("FINISHED_DATE", DbType.DateTime,
                                          req.FinishedDate == default(DateTime) ? DateTime.UtcNow : req.FinishedDate) +
                                      ", AUDIT_LOCATION=" + cmd.AddParameterIn("AUDIT_LOCATION", DbType.String, (object)req.AuditLocation ?? DBNull.Value) +
                                      " where ID=" + cmd.AddParameterIn("ID", DbType.Int32, req.Id);
                }
                cmd.ExecuteNonQuery();
            }
        }

        private void Claim(NorneniaDBConnection conn, IDbTransaction trans, PurgeRequest req)
        {
            DateTime now = DateTime.UtcNow;
            using (NorneniaDBCommand cmd = conn.CreateCommand(trans))
            {
                cmd.CommandText = "update " + tabPurgeRequest.TableName +
                                  " set MACHINE=" + cmd.AddParameterIn("MACHINE", DbType.String, Environment.MachineName) +
                                  ", START_DATE=coalesce(START_DATE," + cmd.AddParameterIn("START_DATE", DbType.DateTime, now) + ")" +
                                  " where ID=" + cmd.AddParameterIn("ID", DbType.Int32, req.Id);
                cmd.ExecuteNonQuery();
            }
            req.Machine = Environment.MachineName;
            if (req.StartDate == default(DateTime))
            {
                req.StartDate = now;
            }
        }

        private static PurgeRequest ReadRequest(NorneniaDBCommand cmd)
        {
            using (IDataReader r = cmd.ExecuteReader())
            {
                if (!r.Read())
                {
                    return null;
                }
                return new PurgeRequest
                {
                    Id = ConvertValue<int>(r, 0, 0),
                    Pid = ConvertValue<string>(r, 1, null),
                    Name = ConvertValue<string>(r, 2, null),
                    Description = ConvertValue<string>(r, 3, null),
                    CreatorId = ConvertValue<int>(r, 4, 0),
                    CreationDate = ConvertValue<DateTime>(r, 5, default(DateTime)),
                    WorkOrder = ConvertValue<string>(r, 6, null),
                    AuditLocation = ConvertValue<string>(r, 7, null),
                    IsRecursive = ConvertValue<bool>(r, 8, false),
                    StartDate = ConvertValue<DateTime>(r, 9, default(DateTime)),
                    FinishedDate = ConvertValue<DateTime>(r, 10, default(DateTime)),
                    Priority = ConvertValue<int>(r, 11, 0),
                    Status = (PurgeStatus)ConvertValue<int>(r, 12, 0),
                    Machine = ConvertValue<string>(r, 13, null),
                };
            }
        }
    }
}
