/*
 * Purges archive content for each enabled tenant with an ID above zero, or for the single tenant
 * configured on the job. Purge requests are read from the tenant's default archive database and
 * handled by status. Verify requests have their items locked and passed to ProcessPurgeItems in
 * batches, then are counted, audited and finished. Supercede requests are audited and finished
 * directly. Auditing zips the request as JSON together with a CSV of its items, archives the zip
 * as a document and links it into the hierarchy. Init must run before Run, because Run relies on
 * jobman, settings and JobDesc being set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using inPoint.Common;
using inPoint.Common.Purge;
using inPoint.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Archive.Jobs;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms.Search;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using Nornenia.Utils;
using workplace;
using workplace.AccessControlCommon;
using workplace.server.usermodule;

namespace inPoint.Jobs.Purge
{
 [JobInfo("inPoint Purge Job", "management-jobs.html#inpoint-purge-job", null)]
 public partial class PurgeJob: Job
 {
  /// <summary>
  /// Base name for the logger and stopwatch; Init replaces both with versions that append the job
  /// name.
  /// </summary>
  const string CLASSNAME = "inPoint.Jobs.PurgeJob";

   IJobManagerForJob jobman;
   ILog log = LogManager.GetLogger(CLASSNAME);
   SwLog sw = new SwLog(CLASSNAME);
   JobDescription jd = null;
   /// <summary>
   /// Holds defaults so the field is never null before Init, which replaces it with the job's XML
   /// settings.
   /// </summary>
   PurgeJobSettings settings = new PurgeJobSettings();
   /// <summary>
   /// Read after each tenant, request and batch; once false, loops stop early and Run stops adding
   /// tenant counts.
   /// </summary>
   bool canContinue = false;
   /// <summary>
   /// Changed through Interlocked.Increment, and also written through the public ErrorCount setter.
   /// </summary>
   int errorCount = 0;
   int processed = 0;
   /// <summary>
   /// Null means no tenant filter is passed to ListAllTenants.
   /// </summary>
   int? tenant = null;
   /// <summary>
   /// Static, so every PurgeJob instance shares it, including jobs already running when
   /// SetWorkplaceModules swaps it.
   /// </summary>
   static WorkplaceModules wpModules = new WorkplaceModules();

   public JobDescription JobDesc
   {
    get { return jd; }
    private set { jd = value; }
   }

   public bool CanContinue
   {
    get { return canContinue; }
    set { canContinue = value; }
   }

   public int ErrorCount
   {
    get { return errorCount; }
    set { errorCount = value; }
   }

   public int Processed
   {
    get { return processed; }
    set { processed = value; }
   }

   public static void SetWorkplaceModules(WorkplaceModules wpExternalModules)
   {
    wpModules = wpExternalModules;
   }

   private string JobId { get { return JobDesc.JobId; } }
   private string JobName { get { return JobDesc.JobName; } }

   /// <summary>
   /// Seeds the counters from the description, so totals carry on from earlier runs; with CurErrors
   /// of 3, the next error is reported as 4.
   /// </summary>
   public void Init(JobDescription desc, IJobManagerForJob jobExecuter)
   {
    JobDesc = desc;
    jobman = jobExecuter;
    ErrorCount = desc.CurErrors;
    Processed = desc.Processed;
    tenant = desc.Tenant == 0 ? null : (int?)desc.Tenant;
    log = LogManager.GetLogger(CLASSNAME + " " + desc.JobName);
    sw = new SwLog(CLASSNAME + " " + desc.JobName);
    // ReadSettingsXML can yield null, in which case default settings are used.
    settings = desc.ReadSettingsXML<PurgeJobSettings>(true) ?? new PurgeJobSettings();
   }

   /// <summary>
   /// Returns true when at least one tenant reported processed work while CanContinue was still
   /// true.
   /// </summary>
   public bool Run()
   {
    var tenants = Manager.ListAllTenants(tenant, null, null).Where(t => t.ID > 0 && t.Status == Nornenia.ComponentStatus.Enabled);
    bool anyDeleted = false;
    foreach(var ten in tenants)
    {
     try
     {
      var curDeleted = ProcessTenant(ten);
      // A tenant's count is added and logged only if CanContinue is still true afterwards, so work
      // done before a stop is not counted here.
      if(curDeleted > 0)
      {
       if(CanContinue)
       {
        Processed += curDeleted;
        anyDeleted = true;
        // LogError is called with an error count of 0 and serves as a progress entry.
        jobman.LogError(JobId, 0, Processed, null, "Purge job progress", string.Format("Purge job {0} processed: {1}",ten,curDeleted));
       }
      }
     }
     catch(Exception ex)
     {
      // A failing tenant is counted and logged, and the loop moves on to the next tenant.
      Interlocked.Increment(ref errorCount);
      jobman.LogError(JobId, errorCount, Processed, null, "Purge job error", string.Format("Tenant Exception {0}: {1}",ten,ex.Message));
     }
    }
    // Written back to the description so the next Init resumes from these totals.
    JobDesc.Processed = Processed;
    JobDesc.CurErrors = ErrorCount;
    return anyDeleted;
   }

   private int ProcessTenant(Tenant tenant)
   {
    int processed = 0;

    var archInfo = wpcommon.ConfigurationFileManager.GetArchiveInfo(tenant.DefaultArchiveId);
    using(new Nornenia.NorneniaStopWatch(sw, "ProcessTenant", tenant.Id,tenant.Name))
    {
     PurgeJobDB db = new PurgeJobDB(tenant.Id, archInfo.DbScheme);
     // A configured PurgeId limits the run to that one request; otherwise requests are taken one
     // after another.
     if(settings?.PurgeId != null)
     {
      PurgeRequest req;
      // The connection lives only for the lookup; each handler opens its own connection.
      using(var conn = archInfo.Connect().EnsureTimeout(settings.CommandTimeoutOrDefault))
      {
       req = db.FindPurgeRequestById(conn,null,true,settings.PurgeId);
      }
      if(req != null)
       processed += ProcessPurgeRequest(archInfo,db,req);
     }
     else
     {
      int cur;
      // The loop ends on the first request that yields 0, for example an unsupported status or a
      // request with no items, even if more requests are waiting.
      do
      {
       PurgeRequest req;
       using(var conn = archInfo.Connect().EnsureTimeout(settings.CommandTimeoutOrDefault))
       {
        req = db.FindPurgeRequestNext(conn, null);
       }
       if(req == null)
        break;
       cur = ProcessPurgeRequest(archInfo,db, req);
       processed += cur;
       if(!CanContinue)
        break;
      }while(cur > 0);
     }
    }

    return processed;
   }

   /// <summary>
   /// Any status other than Verify or Supercede counts as an error and returns 0, which also ends
   /// ProcessTenant's loop.
   /// </summary>
   private int ProcessPurgeRequest(wpcommon.ConfigurationFileManager.ArchiveDB archInfo, PurgeJobDB db, PurgeRequest req)
   {
    if(req.Status == PurgeStatus.Verify)
    {
     return VerifyPurgeRequest(archInfo, db, req);
    }
    else if(req.Status == PurgeStatus.Supercede)
    {
     return PurgeSupercededRequest(archInfo, db, req);
    }
    else
    {
     var cnt = Interlocked.Increment(ref errorCount);
     var emsg = string.Format("Cannot process purge request {0} with ID {1} with status {2}", (object)req.Name, req.Pid, req.Status);
     jobman.LogError(JobId, errorCount, processed, null, "Purge job error", emsg);
     log.Error(emsg);
     return 0;
    }
   }

   /// <summary>
   /// Returns the number of items processed; on an exception it returns what was counted before the
   /// failure.
   /// </summary>
   private int VerifyPurgeRequest(wpcommon.ConfigurationFileManager.ArchiveDB archInfo, PurgeJobDB db, PurgeRequest req)
   {
    int processed = 0;
    try
    {
     wpModules.EnsureModulesAndUser();
     using (var conn = archInfo.Connect().EnsureTimeout(settings.CommandTimeoutOrDefault))
     {
      // Batch size handed to FindPurgeItems; the loop repeats for as long as FindPurgeItems
      // returns true.
      int selectLimit = 1000;
      List<PurgeItemSimple> items, itemsExtra;
      while(db.FindPurgeItems(false, conn, null, req.Id,selectLimit, out items, out itemsExtra))
      {
       // req is passed by ref so that a failed lock leaves the request's current status in req.
       var lockRes = db.LockPurgeItems(conn, null, ref req);
       if(lockRes == false)
       {
        log.Warn(string.Format("Cannot lock verify purge items for purge request {0} with ID {1}. Perhaps in different state {2}", req.Name, req.Id, req.Status));
        if(req.Status == PurgeStatus.Supercede)
        {
         var cnt_error = PurgeSupercededRequest(archInfo, db, req);
        }
        // Returns one more than processed so ProcessTenant keeps fetching further requests.
        return processed + 1;
       }

       // Leaves without counting, auditing or finishing, so the request stays open for a later
       // run.
       if(CanContinue == false)
        return processed;

       processed += ProcessPurgeItems(archInfo, db, req, items, itemsExtra, req.IsRecursive ? ItemScanMode.Direct : ItemScanMode.None);
      }

      // Recursive requests get a second pass over the extra items, found with the first argument
      // true and processed in Recursive mode.
      if(req.IsRecursive)
      {
       while(db.FindPurgeItems(true, conn,null,req.Id, selectLimit, out items, out itemsExtra))
       {
        if(CanContinue == false)
         return processed;

        processed += ProcessPurgeItems(archInfo, db, req, items, itemsExtra, ItemScanMode.Recursive);
       }
      }

      int insertedItemsCount = 0, insertedItemsExtraCount = 0;
      using(var cmd = conn.CreateCommand(null))
      {
       // The parameter placeholder returned by AddParameterIn is used in both subqueries, which
       // count this request's rows in each table.
       cmd.CommandText = string.Format("select (select count(*) from {0} where PURGE_ID={2}),(select count(*) from {1} where PURGE_ID={2})",db.tabPurgeItems.TableName, db.tabPurgeItemsExtra.TableName,
        cmd.AddParameterIn(db.tabPurgeItems.PURGE_ID,req.Id));
       using(var reader = cmd.ExecuteReader())
       {
        if(reader.Read())
        {
         insertedItemsCount = reader.ConvertValue<int>(0, 0);
         insertedItemsExtraCount = reader.ConvertValue<int>(1, 0);
        }
       }
      }
      if(insertedItemsCount > 0)
      {
       // Fewer than 10 extra rows gives AuditReady; 12 extra rows would give AuditOverload.
       req.Status = insertedItemsExtraCount < 10 ? PurgeStatus.AuditReady : PurgeStatus.AuditOverload;
       AuditPurgeRequest(conn, db, req);
       var keep = settings.KeepRequestOrDefault;
       db.FinishRequest(conn, null, req, keep);
      }
      else
      {
       // The request is neither audited nor finished in this case.
       log.Error(string.Format("Not items to purge for request {0} with ID {1}", req.Name, req.Id));
      }
     }
    }
    catch(Exception ex)
    {
     Interlocked.Increment(ref errorCount);
     jobman.LogError(JobId, errorCount, Processed, null, "Purge job error", "Exception when verifying purge request " + req.Name+" "+req.Pid+" - "+ex.Message);
     log.Error("Exception when verifying purge request " + req.Name+" "+req.Pid+" - ", ex);
    }
    return processed;
   }

   /// <summary>
   /// Marks the request Superseded, audits it and finishes it; returns 1 on success so the tenant
   /// loop goes on, or 0 after a logged error.
   /// </summary>
   private int PurgeSupercededRequest(wpcommon.ConfigurationFileManager.ArchiveDB archInfo, PurgeJobDB db, PurgeRequest req)
   {
    int processed = 0;
    try
    {
     wpModules.EnsureModulesAndUser();
     using (var conn = archInfo.Connect().EnsureTimeout(settings.CommandTimeoutOrDefault))
     {
      req.Status = PurgeStatus.Superseded;
      AuditPurgeRequest(conn, db, req);
      var keep = settings.KeepRequestOrDefault;
      db.FinishRequest(conn, null, req, keep);
      processed++;
     }
    }
    catch(Exception ex)
    {
     Interlocked.Increment(ref errorCount);
     jobman.LogError(JobId, errorCount, Processed, null, "Purge job error", "Exception when verifying purge request " + req.Name+" "+req.Pid+" - "+ex.Message);
     log.Error("Exception when verifying purge request " + req.Name+" "+req.Pid+" - ", ex);
    }
    return processed;
   }

   private void AuditPurgeRequest(Nornenia.DB.DBAccess.NorneniaDBConnection conn, PurgeJobDB db, PurgeRequest req)
   {
    // Sets the finish time only if none is set, so the serialized JSON carries it.
    if(req.FinishedDate == default(DateTime))
     req.FinishedDate = DateTime.UtcNow;
    var reqAuditLoc = new ItemURI(req.AuditLocation);
    var docLoc = reqAuditLoc.Clone();
    // Connects as the tenant's root user.
    var archive = wpcommon.NorneniaArchiveHelper.ConnectForUser(wpModules.RootUser, Environment.MachineName);//archive as this tenant root user
    var rep = wpModules.HierarchyMod.GetDocumentRepositoryCheckEid(reqAuditLoc, null);

    var reqName = Nornenia.Utils.PathHelper.RemoveInvalidNameChars(req.Name);
    // Doubled braces are literal, so a request named Q1 with status AuditReady gives "Purged
    // <creation date>{Q1} AuditReady".
    string title = string.Format("Purged {0}{{{1}}} {2}",req.CreationDate,reqName, req.Status);
    using(var ms = new MemoryStream())
    {
     // leaveOpen keeps the memory stream usable after the zip is disposed; the zip must be
     // disposed before hashing so that its contents are complete.
     using(ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
     {
      var summaryEntry = zip.CreateEntry("PurgeRequest.json");
      // Indented JSON that writes enum values as names.
      var json = JsonSerializer.Create(new JsonSerializerSettings() { Formatting = Formatting.Indented});
      json.Converters.Add(new StringEnumConverter());
      using (var sw = new StreamWriter(summaryEntry.Open()))
      {
       json.Serialize(sw, (object)req);
      }

      var docEntry = zip.CreateEntry("PurgeSummary.csv");
      using (var sw = new StreamWriter(docEntry.Open()))
      {
       CreatePurgeSummaryCsv(db, req, conn, null, sw);
      }
     }

     var archDoc = archive.DocTemplate(rep.archiveID,(short)rep.archiveUnitID);
     ((IDocumentDescription)archDoc).UserProps["DocumentTitle"].Value = title;
     var archCon = archive.ConTemplate(rep.archiveID, (short)rep.archiveUnitID);//init from description
     var md5 = Md5Value.CreateMD5(ms, true);
     // Rewound so SetClientFile reads the zip from its start.
     ms.Position = 0;
     archCon.File.SetClientFile(ms, title, ms.Length, md5);//set client file
     archDoc.Contents.Add(archCon);//add content
     var eid = archive.Archive(archDoc);

     // The audit location changes from the folder URI to the new document's URI, and req carries
     // it on to the FinishRequest that follows.
     docLoc.Eid = eid;
     req.AuditLocation = docLoc.ShortUrl;

     // Links the archived document into the original audit folder.
     HierarchyModule.HierarchyModule.Instance.InsertDocumentToHierarchy(wpModules.RootUser, reqAuditLoc, new List<string>{eid.TextEid}, conn, null, true, true);
     log.Info(string.Format("Created PurgeSummary.csv {0} ({1}) at {2}", title, eid, req.AuditLocation));
    }
   }

   /// <summary>
   /// Writes a header row, then rows from the items table, plus rows from the extras table for
   /// recursive requests, using the same command and parameter.
   /// </summary>
   private void CreatePurgeSummaryCsv(PurgeJobDB db, PurgeRequest req, Nornenia.DB.DBAccess.NorneniaDBConnection conn, IDbTransaction trans, StreamWriter csvWriter)
   {
    using(Nornenia.DB.DBAccess.NorneniaDBCommand cmd = conn.CreateCommand(trans))
    {
     var cmdid = cmd.AddParameterIn(db.tabPurgeItems.PURGE_ID, req.Id);
     cmd.CommandText = "select ID,STATUS,ERROR_LOG,URI,RETENTION_DATE from " + db.tabPurgeItems.TableName + " where PURGE_ID=" + cmdid;
     var csvstring = settings.CsvStringCharOrDefault;
     // The quote character doubled, used to escape quotes inside quoted fields.
     var csvstringstring = csvstring+csvstring;
     var csvsep = settings.CsvSeparatorOrDefault;
     csvWriter.WriteLine(string.Format("ID{0}Status{0}ErrorLog{0}Uri{0}RetentionDate",csvsep));
     PrintPurgeSummaryEntries(csvWriter, cmd, csvstring, csvstringstring, csvsep);

     if(req.IsRecursive)
     {
      cmd.CommandText = "select ID,STATUS,ERROR_LOG,URI,RETENTION_DATE from " + db.tabPurgeItemsExtra.TableName + " where PURGE_ID=" + cmdid;
      PrintPurgeSummaryEntries(csvWriter, cmd, csvstring, csvstringstring, csvsep);
     }
    }
   }

   /// <summary>
   /// With quote " and separator ;, a row reads "12";Error;"said ""no""";"uri"; and an empty
   /// retention date; ID is quoted but not escaped, and status is written unquoted as its enum
   /// name.
   /// </summary>
   private static void PrintPurgeSummaryEntries(StreamWriter csvWriter, NorneniaDBCommand cmd, string csvstring, string csvstringstring, string csvsep)
   {
    using(var reader = cmd.ExecuteReader())
    {
     while(reader.Read())
     {
      var id = reader.ConvertValue<string>(0, "");
      var status = (PurgeItemStatus)reader.ConvertValue<int>(1,0);
      var error = reader.ConvertValue<string>(2,null);
      var uri = reader.ConvertValue<string>(3,null);
      // Formatted as yyyy-MM-dd; a null value leaves the last field empty.
      var retention = reader.ConvertValue<DateTime?>(4,null)?.ToString("yyyy-MM-dd");

      error = error?.Replace(csvstring, csvstringstring);
      uri = uri?.Replace(csvstring, csvstringstring);

      csvWriter.Write(csvstring);
      csvWriter.Write(id);
      csvWriter.Write(csvstring); csvWriter.Write(csvsep);
      csvWriter.Write(status);
      csvWriter.Write(csvsep + csvstring);
      csvWriter.Write(error);
      csvWriter.Write(csvstring);
      csvWriter.Write(csvsep + csvstring);
      csvWriter.Write(uri);
      csvWriter.Write(csvstring); csvWriter.Write(csvsep);
      csvWriter.WriteLine(retention);
     }
    }
   }

   private void UpdatePurgeItemWithError(PurgeItemSimple item, PurgeItemStatus status, Exception ex)
   {
    item.Status = status;
    item.ErrorLog = ex.Message;
   }

   /// <summary>
   /// Maps known exception types to item statuses; for a protected document, its retention date is
   /// also copied.
   /// </summary>
   private void UpdatePurgeItemWithError(PurgeItemSimple item, Exception ex)
   {
    if(ex is Nornenia.Archive.DocumentIsModifiedException de1)
    {
     item.Status = PurgeItemStatus.Modified;
     item.ErrorLog = de1.Message;
    }
    else if(ex is wpcommon.DocumentNotFoundException dnf1)
    {
     item.Status = PurgeItemStatus.NotFound;
     item.ErrorLog = dnf1.Message;
    }
    else if(ex is Nornenia.Archive.DocumentNotFoundException dnf2)
    {
     item.Status = PurgeItemStatus.NotFound;
     item.ErrorLog = dnf2.Message;
    }
    else if(ex is Nornenia.Archive.DocumentIsProtectedException dp1)
    {
     item.Status = PurgeItemStatus.Protected;
     item.ErrorLog = dp1.Message;
     item.RetentionDate = dp1.RetentionDate;
    }
    else if(ex is Nornenia.Archive.UserAbortException)
    {
     // A user abort overwrites the status only when it is at or below Error in enum order, so a
     // higher status is kept.
     if(item.Status <= PurgeItemStatus.Error)
     {
      item.Status = PurgeItemStatus.Error;
      item.ErrorLog = ex.Message;
     }
    }
    else
    {
     item.Status = PurgeItemStatus.Error;
     item.ErrorLog = ex.Message;
    }
   }

   /// <summary>
   /// Returns false when the item or folder reported an error, and true otherwise.
   /// </summary>
   private bool UpdateItemPurgeInfo(PurgeRequest req, PurgeItemSimple item, HierarchyModule.DocumentPurgeFileInfo info)
   {
    if(info.DocumentDone)//done with one folder/document
    {
     if(info.Error != null)
     {
      log.Error(string.Format("Error processing purge item {0} in request {1} with ID {2}",req.Name,req.Id, info), info.Error);
      UpdatePurgeItemWithError(item, info.Error);
      return false;
     }
     else if(item.Status < PurgeItemStatus.Error)
     {
      item.AuditBuilder.Append(string.Format(@" Deleted {0}",info.Size));
      item.Status = PurgeItemStatus.ReadyToPurge;
      item.DelDb = true;
      if(log.IsDebugEnabled)
       log.Debug(string.Format("Deleted purge info in request {0} with ID {1}: {2}",req.Name,req.Id,info));
     }
    }
    else//directory - not done yet
    {
     if(info.Error != null)
     {
      log.Error(string.Format("Error processing purge folder {0} in request {1} with ID {2}",req.Name,req.Id, info), info.Error);
      UpdatePurgeItemWithError(item, info.Error);
      return false;
     }
     else if(log.IsDebugEnabled)
     {
      log.Debug(string.Format("Success processing purge folder in request {0} with ID {1}: {2}",req.Name,req.Id,info));
     }
    }
    return true;
   }

   /// <summary>
   /// Counts 1 item for this folder, plus the items of each subfolder through recursion; a folder
   /// holding 2 documents and one subfolder with 3 documents totals Items 2 and Documents 5.
   /// </summary>
   private PurgeCounts InsertItemExtras(PurgeJobDB.DbInsertItemExtra ins, PurgeJobDB db, ItemURI uri)
   {
    var uriStr = uri.ShortItemUrl;
    var total = new PurgeCounts(1,0);
    //folder
    var folders = workplace.searchenginemodule.SearchEngineModule.GetServices().ListHierarchyItemsByUri(wpModules.RootUser, (string)uri);
    if(folders != null)
    {
     foreach (var folder in folders)
     {
      var uri1 = new ItemURI(folder.Uri);
      total = total + InsertItemExtras(ins, db, uri1);
     }
    }

    //documents
    var options = new Nornenia.API.SearchOptions();
    options.PageSize = 1000;//any efficient page size will do
    // Paging stops only on a null response, a null list or an empty page, so a short last page
    // still leads to one more request.
    for (int page = 1; ; page++)
    {
     options.Page = page;
     var resp = workplace.searchenginemodule.SearchEngineModule.GetServices().GetDocuments(wpModules.RootUser, uriStr, null, options, 0);
     if(resp == null)
      break;
     var list = resp.Documents;
     if(list == null)
      break;
     foreach(var item in list)
     {
      var eid = new EID(item.Eid);
      var iuri = new ItemURI(uri.ShortUrl, eid);
      db.InsertItemExtra(ins, iuri);
      total.Documents++;
     }
     if(list.Count == 0)//last page is not full, but with 0 items - lets get out
      break;
    }
    // Inserted after its contents.
    db.InsertItemExtra(ins, uri);//insert subfolder item as well

    return total;
   }

   /// <summary>
   /// The + operator returns a new instance and leaves both operands unchanged.
   /// </summary>
   private class PurgeCounts
   {
    public int Items;
    public int Documents;

    public PurgeCounts(int items, int documents = 0)
    {
     Items = items;
     Documents = documents;
    }

    public static PurgeCounts operator +(PurgeCounts a, PurgeCounts b)
    {
     return new PurgeCounts(a.Items + b.Items, a.Documents + b.Documents);
    }

    public override string ToString()
    {
     return string.Format("Items: {0}, Documents: {1}", Items, Documents);
    }
   }

   /// <summary>
   /// Passed to ProcessPurgeItems: None for non-recursive requests, Direct for the first pass of a
   /// recursive one, Recursive for its second pass.
   /// </summary>
   private enum ItemScanMode
   {
    None = 0,
    Direct = 1,
    Recursive = 2,
   }
 }
}
