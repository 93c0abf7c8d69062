// Stand-in for the archive server (stubs/ArchiveServer): the recycle bin of a session (INorneniaArchive),
// over the table arcstub_recycle_bin (schema/055_archive_stub_recyclebin.sql).
using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.Archive;
using static Nornenia.DB.DBAccess;

namespace Nornenia.ArchiveServer.Stub
{
    public partial class ArchiveSession
    {
        public IList<RecycleBinEntry> ListRecycleBinSelf(short archiveId)
        {
            return ListRecycleBin(archiveId, true);
        }

        public IList<RecycleBinEntry> ListRecycleBinAll(short archiveId)
        {
            return ListRecycleBin(archiveId, false);
        }

        private IList<RecycleBinEntry> ListRecycleBin(short archiveId, bool onlyOwn)
        {
            return Run(archiveId, false, (c, t) =>
            {
                List<P> ps = new List<P> { P.Short("a", archiveId) };
                string sql = "SELECT r.entry_id, r.unit_id, r.docid, r.user_id, r.user_name, r.deletion_date FROM " + server.T("recycle_bin") + " r"
                    + " JOIN " + server.T("document") + " d ON d.archive_id = r.archive_id AND d.unit_id = r.unit_id AND d.docid = r.docid"
                    + " WHERE r.archive_id = @a AND d.deleted_state > 0";
                if (onlyOwn)
                {
                    if (User == null)
                    {
                        sql += " AND r.user_id IS NULL";
                    }
                    else
                    {
                        sql += " AND r.user_id = @u";
                        ps.Add(P.Int("u", User.Id));
                    }
                }
                sql += " ORDER BY r.entry_id";

                List<RecycleBinEntry> result = new List<RecycleBinEntry>();
                foreach (Dictionary<string, object> row in Db.Rows(c, t, sql, ps.ToArray()))
                {
                    EID eid = new EID(Location, archiveId, Db.Sh(row, "unit_id"), Db.S(row, "docid"));
                    result.Add(new RecycleBinEntry
                    {
                        Id = Db.I(row, "entry_id"),
                        Eid = eid,
                        TextEid = eid.TextEid,
                        ItemUri = string.Empty,
                        Name = eid.DocID,
                        UserId = Db.NInt(row, "user_id") ?? 0,
                        UserName = Db.S(row, "user_name"),
                        DeletionDate = Db.NDate(row, "deletion_date") ?? DateTime.MinValue
                    });
                }
                return (IList<RecycleBinEntry>)result;
            });
        }

        /// <summary>
        /// Keeps the recycle bin in step with a document's deleted state: a logical delete adds an entry
        /// for the session's user, a restore removes the document's entries.
        /// </summary>
        private void RecordRecycleBin(NorneniaDBConnection c, IDbTransaction t, EID eid, short state)
        {
            Db.Execute(c, t, "DELETE FROM " + server.T("recycle_bin") + " WHERE archive_id = @a AND unit_id = @u AND docid = @d",
                P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID));
            if (state > 0)
            {
                Db.Execute(c, t, "INSERT INTO " + server.T("recycle_bin") + " (archive_id, unit_id, docid, user_id, user_name, deletion_date)"
                    + " VALUES (@a, @u, @d, @uid, @uname, @when)",
                    P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID),
                    P.Int("uid", User == null ? (int?)null : User.Id), P.Str("uname", User == null ? null : User.Name), P.Date("when", DateTime.Now));
            }
        }
    }
}
