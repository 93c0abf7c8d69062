/*
 * Reads roles and tenants from the system database into lists, loads one process through the
 * business layer, and defines two job workers for batch deletes. The document worker sorts the
 * ordered URIs and passes them to the service's document delete, then counts the deleted or purged
 * items in the answer. The folder worker checks each folder tree for documents in the caller's
 * transaction, deletes the trees that are empty and commits at the end. Each worker's Count turns
 * its result into a number of deleted items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SameBusinessLogicLayer;
using static Nornenia.DB.DBAccess;

namespace Nornenia.WCF
{
    /// <summary>The roles (WCF_ROLES).</summary>
    public partial class NorneniaRoleList : List<NorneniaRole>
    {
        /// <summary>All roles, ordered by tenant and name.</summary>
        public static NorneniaRoleList GetAllRoles(DBContext db)
        {
            var list = new NorneniaRoleList();
            // The query runs in the caller's transaction, and ordering by tenantlinkid and then
            // name keeps the roles of one tenant together.
            using (IDataReader reader = db.Connection.ExecuteSelect(db.Transaction, "SELECT id, name, tenantlinkid FROM wcf_roles ORDER BY tenantlinkid, name"))
            {
                while (reader.Read())
                {
                    // Convert.ToInt32 accepts whichever numeric type the provider returns; a NULL
                    // name stays null and a NULL tenant link becomes 0.
                    list.Add(new NorneniaRole
                    {
                        Id = Convert.ToInt32(reader.GetValue(0)),
                        Name = reader.IsDBNull(1) ? null : reader.GetString(1),
                        TenantId = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2)),
                    });
                }
            }
            return list;
        }
    }

    public partial class NorneniaTenant
    {
        /// <summary>All tenants of IP_TENANTS, ordered by id.</summary>
        public static List<NorneniaTenant> GetAllTenants(DBContext db)
        {
            var list = new List<NorneniaTenant>();
            // Same reading pattern as the roles: a NULL name gives null and a NULL status gives 0.
            using (IDataReader reader = db.Connection.ExecuteSelect(db.Transaction, "SELECT id, name, status FROM ip_tenants ORDER BY id"))
            {
                while (reader.Read())
                {
                    list.Add(new NorneniaTenant
                    {
                        Id = Convert.ToInt32(reader.GetValue(0)),
                        Name = reader.IsDBNull(1) ? null : reader.GetString(1),
                        Status = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2)),
                    });
                }
            }
            return list;
        }
    }

    public partial class NorneniaProcess
    {
        /// <summary>The process with this id, or null.</summary>
        public static NorneniaProcess Load(int processId)
        {
            // Opens its own context, which is disposed on return; LoadProcess only runs a SELECT,
            // so nothing needs committing.
            using (var db = new DBContext())
                return BusinessLogic.LoadProcess(db, processId);
        }
    }

    /// <summary>What a document delete order did: the deleted documents.</summary>
    public partial class DocumentDeleteWithProcessUri_Result
    {
        /// <summary>
        /// The answer of the service's document delete, or an empty item list when no URI was left.
        /// </summary>
        public DocumentDeleteResult Result { get; set; }
        /// <summary>
        /// Counts only the DeletedItem and PurgedItem entries of Result.Items.
        /// </summary>
        public int Deleted { get; set; }
    }

    /// <summary>What a folder delete order did.</summary>
    public partial class DeleteFolders_Result
    {
        public int DeletedFolders { get; set; }
        /// <summary>
        /// Starts as an empty list so Execute can add to it directly; it holds the URIs that did
        /// not parse as folders or whose tree still holds documents.
        /// </summary>
        public List<string> Failed { get; set; } = new List<string>();
    }

    /// <summary>Deletes the ordered documents (in their order) through the service's document delete.</summary>
    public partial class DocumentDeleteWithProcessUri : NorneniaWCF.IJobWorker<DocumentDeleteWithProcessUri_Result, DocumentURIOrderInfo[]>
    {
        /// <summary>
        /// The progress text is kept as given and exposed read-only.
        /// </summary>
        public DocumentDeleteWithProcessUri(string progressReportInfo)
        {
            ProgressReportInfo = progressReportInfo;
        }

        public string ProgressReportInfo { get; }

        /// <summary>
        /// The deletion goes through a new NorneniaWCF instance; db and userInfo are not used here.
        /// </summary>
        public DocumentDeleteWithProcessUri_Result Execute(DBContext db, UserInfoV33 userInfo, DocumentURIOrderInfo[] argument)
        {
            // A null argument becomes an empty array; entries are sorted by Order and empty URIs
            // dropped. Example: {2,"b"}, {1,"a"}, {3,""} gives ["a","b"].
            string[] uris = (argument ?? new DocumentURIOrderInfo[0]).OrderBy(d => d.Order).Select(d => d.ItemUri).Where(u => !string.IsNullOrEmpty(u)).ToArray();
            // With no URIs DocumentDelete is not called, and the result carries an empty item list
            // so the count below works.
            DocumentDeleteResult result = uris.Length == 0
                ? new DocumentDeleteResult { Items = new List<DocumentDeleteResult.BaseItem>() }
                : new NorneniaWCF().DocumentDelete(uris.ToList(), false);
            // Item types other than deleted or purged are in Result but are not counted in
            // Deleted.
            return new DocumentDeleteWithProcessUri_Result
            {
                Result = result,
                Deleted = result.Items == null ? 0 : result.Items.Count(i => i is DocumentDeleteResult.DeletedItem || i is DocumentDeleteResult.PurgedItem),
            };
        }

        /// <summary>
        /// A null result counts as 0.
        /// </summary>
        public int Count(DocumentDeleteWithProcessUri_Result result)
        {
            return result == null ? 0 : result.Deleted;
        }
    }

    /// <summary>Deletes the ordered folders (archive-object URIs) with their sub-folders; folders holding documents are refused.</summary>
    public partial class FolderDeleteWithProcessUri : NorneniaWCF.IJobWorker<DeleteFolders_Result, string[]>
    {
        public FolderDeleteWithProcessUri(string progressReportInfo)
        {
            ProgressReportInfo = progressReportInfo;
        }

        public string ProgressReportInfo { get; }

        /// <summary>
        /// Each URI is handled on its own; a bad or non-empty folder is recorded in Failed and the
        /// loop goes on instead of throwing.
        /// </summary>
        public DeleteFolders_Result Execute(DBContext db, UserInfoV33 userInfo, string[] argument)
        {
            var result = new DeleteFolders_Result();
            foreach (string folderUri in argument ?? new string[0])
            {
                // A URI that does not parse, or has no positive FolderId, is not a folder and is
                // refused.
                Nornenia.API.ItemURI uri = Nornenia.API.ItemURI.ParseObjectUri(folderUri);
                if (uri == null || uri.FolderId <= 0)
                {
                    result.Failed.Add(folderUri);
                    continue;
                }
                // The recursive CTE collects the folder and every descendant through parentid,
                // then counts documents in any of them. Example: folder 5 with child 7 holding one
                // document gives 1, so folder 5 is refused and nothing of it is deleted.
                object docs = db.Connection.ExecuteScalar(db.Transaction,
                    "WITH RECURSIVE t(id) AS (SELECT id FROM folders WHERE id = @id UNION ALL SELECT f.id FROM folders f JOIN t ON f.parentid = t.id) " +
                    "SELECT count(*) FROM documents WHERE folderid IN (SELECT id FROM t)", "id", uri.FolderId);
                if (Convert.ToInt64(docs) > 0)
                {
                    result.Failed.Add(folderUri);
                    continue;
                }
                // The same CTE deletes the whole subtree in one statement; the affected row count,
                // e.g. 3 for a folder with two descendants, is added.
                result.DeletedFolders += db.Connection.ExecuteNonQuery(db.Transaction,
                    "WITH RECURSIVE t(id) AS (SELECT id FROM folders WHERE id = @id UNION ALL SELECT f.id FROM folders f JOIN t ON f.parentid = t.id) " +
                    "DELETE FROM folders WHERE id IN (SELECT id FROM t)", "id", uri.FolderId);
            }
            // Commits the caller's transaction once after all URIs; an exception before this
            // leaves the deletes of earlier URIs uncommitted.
            db.Commit();
            return result;
        }

        /// <summary>
        /// The count is of deleted folder rows, sub-folders included, not of URIs.
        /// </summary>
        public int Count(DeleteFolders_Result result)
        {
            return result == null ? 0 : result.DeletedFolders;
        }
    }
}
