using System;
using System.Collections.Generic;
using System.Linq;
using inPoint.Common.Purge;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace inPoint.Jobs.Purge
{
    public partial class PurgeJob
    {
        /// <summary>
        /// Works one batch of pending items of a request and writes their outcome back, so they leave the
        /// pending set. Documents (URIs with an EID) are purged through the hierarchy module (file by file,
        /// <see cref="UpdateItemPurgeInfo"/>); a listed folder of a recursive request
        /// (<see cref="ItemScanMode.Direct"/>) is expanded into the extra table (its documents and subfolders,
        /// <see cref="InsertItemExtras"/>); a folder of the extra table (<see cref="ItemScanMode.Recursive"/>,
        /// children come before their parent) is deleted as master item; a folder of a request that is not
        /// recursive is refused. Returns the number of items handled.
        /// </summary>
        private int ProcessPurgeItems(wpcommon.ConfigurationFileManager.ArchiveDB archInfo, PurgeJobDB db, PurgeRequest req,
                                      List<PurgeItemSimple> items, List<PurgeItemSimple> itemsExtra, ItemScanMode mode)
        {
            int done = 0;
            using (NorneniaDBConnection conn = archInfo.Connect().EnsureTimeout(settings.CommandTimeoutOrDefault))
            {
                if (items != null && items.Count > 0)
                {
                    done += ProcessItemBatch(conn, db, req, items, mode, false);
                }
                if (itemsExtra != null && itemsExtra.Count > 0)
                {
                    done += ProcessItemBatch(conn, db, req, itemsExtra, ItemScanMode.Recursive, true);
                }
            }
            return done;
        }

        private int ProcessItemBatch(NorneniaDBConnection conn, PurgeJobDB db, PurgeRequest req, List<PurgeItemSimple> batch,
                                     ItemScanMode mode, bool extra)
        {
            var documents = new List<PurgeItemSimple>();
            foreach (PurgeItemSimple item in batch)
            {
                try
                {
                    if (item.Itemuri.HasEid)
                    {
                        documents.Add(item);
                    }
                    else if (mode == ItemScanMode.Direct)
                    {
                        using (PurgeJobDB.DbInsertItemExtra ins = db.CreateInsertItemExtra(conn, null, req.Id))
                        {
                            PurgeCounts counts = InsertItemExtras(ins, db, item.Itemuri);
                            item.AuditBuilder.Append(" Listed " + counts);
                        }
                        item.Status = PurgeItemStatus.ReadyToPurge;
                    }
                    else if (mode == ItemScanMode.Recursive)
                    {
                        var rep = wpModules.HierarchyMod.GetRepositoryForUri(item.Itemuri);
                        wpModules.HierarchyMod.DeleteMasterItem(wpModules.RootUser, rep, item.Itemuri, false);
                        item.AuditBuilder.Append(" Deleted folder");
                        item.Status = PurgeItemStatus.ReadyToPurge;
                        item.DelDb = true;
                    }
                    else
                    {
                        item.Status = PurgeItemStatus.Error;
                        item.ErrorLog = "A folder is purged only by a recursive purge request: " + item.TextUri;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error processing purge item {0} in request {1} with ID {2}", item.TextUri, req.Name, req.Id), ex);
                    UpdatePurgeItemWithError(item, ex);
                }
            }

            if (documents.Count > 0)
            {
                var byEid = new Dictionary<string, PurgeItemSimple>(StringComparer.OrdinalIgnoreCase);
                foreach (PurgeItemSimple doc in documents)
                {
                    byEid[doc.Itemuri.TextEid] = doc;
                }
                try
                {
                    // Documents changed after the request was made are refused by the archive (Modified).
                    wpModules.HierarchyMod.PurgeDocumentList(wpModules.RootUser, documents.Select(d => d.Itemuri).ToList(), Environment.MachineName,
                        info =>
                        {
                            PurgeItemSimple item;
                            if (info.Uri == null || !byEid.TryGetValue(info.Uri.TextEid ?? "", out item))
                            {
                                return CanContinue;
                            }
                            UpdateItemPurgeInfo(req, item, info);
                            return CanContinue;
                        },
                        req.CreationDate == default(DateTime) ? (DateTime?)null : req.CreationDate);
                }
                catch (Exception ex)
                {
                    // The batch runs in one transaction of the hierarchy module: what it did not report
                    // as done is marked with the error.
                    log.Error(string.Format("Error purging documents of request {0} with ID {1}", req.Name, req.Id), ex);
                    foreach (PurgeItemSimple doc in documents.Where(d => d.Status == PurgeItemStatus.None || d.Status == PurgeItemStatus.ReadyToPurge))
                    {
                        UpdatePurgeItemWithError(doc, PurgeItemStatus.Error, ex);
                    }
                }
                foreach (PurgeItemSimple doc in documents.Where(d => d.Status == PurgeItemStatus.None))
                {
                    // no report for the document: it was not purged (e.g. stopped)
                    doc.Status = PurgeItemStatus.Error;
                    doc.ErrorLog = CanContinue ? "The document was not purged" : "The purge was stopped";
                }
            }

            db.UpdatePurgeItems(conn, null, extra, batch);
            foreach (PurgeItemSimple item in batch)
            {
                if (item.Status >= PurgeItemStatus.Error)
                {
                    System.Threading.Interlocked.Increment(ref errorCount);
                }
            }
            return batch.Count;
        }
    }
}
