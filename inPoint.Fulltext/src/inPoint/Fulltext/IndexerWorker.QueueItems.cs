/*
 * Processes fulltext queue items against an Elasticsearch index and records each outcome in the
 * IP_FULLTEXT_QUEUE table. DoWork dispatches an item by its action to a handler that creates or
 * updates, deletes, marks deleted or restored, rewrites ACLs or rewrites string field values. The
 * delete, restore, ACL and field handlers catch their own exceptions and return NotSet. Every item
 * is then queued on the shared command object and flushed by CommitProcessedQItems, which turns
 * statuses into row updates through one reused UPDATE command. ACL and field updates run as
 * server-side tasks that are polled, cancelled on shutdown and removed from .tasks afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using inPoint.Common;
using inPoint.Fulltext.API;
using inPoint.Fulltext.Config;
using Elasticsearch.Net;
using log4net;
using Nest;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using static Nornenia.NorneniaStopWatch;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.CommonItemURI;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace inPoint.Fulltext
{
  public partial class IndexerWorker
  {
    #region Worker function
    /// <summary>
    /// Runs one queue item end to end. indexStatus starts as NotSet, so an unknown action or an
    /// exception other than IndexingException is committed as NotSet, while an IndexingException
    /// supplies its own status. Queuing for commit sits after the try, so every outcome is queued,
    /// but CommitProcessedQItems only writes when a commit is due.
    /// </summary>
    private void DoWork(QueueItem qItem, NorneniaDBConnection dbConn, IDbTransaction dbTran, SharedDBCommand dbShared)
    {
      IndexStatus indexStatus = IndexStatus.NotSet;
      try
      {
        switch (qItem.Action)
        {
          // The condition reads as (MinDOCID and MaxDOCID both set) or the URI has an eid, because
          // && binds tighter than ||; those items are indexed as single documents, all others as a
          // folder.
          case IndexAction.CreateOrUpdate:
            // special handling for single-documents (searech on parts of a document)
            if (!string.IsNullOrEmpty(qItem.MinDOCID) && !string.IsNullOrEmpty(qItem.MaxDOCID) || qItem.SimpleUri.HasEid)
              indexStatus = WriteDocumentFull(dbShared, qItem);
            else
            {
              using (var sw = new NorneniaStopWatch(swLog, "WriteIndexItemFolder", qItem.SimpleUri))
              {
                IndexItemFolder currentfolder = CreateIndexItemFolder(dbShared, qItem);
                // The folder becomes one index item and is counted as Full; an exception before
                // the counter skips it and goes to the catch blocks instead.
                WriteItemToIndex(dbShared, currentfolder.CreateIndexItem());
                indexStatus = IndexStatus.Full;
                _perfCount.IncFolder(indexStatus);
              }
            }
            break;

          case IndexAction.LogicalDelete:
            indexStatus = IndexLogicalDeleteOrRestore(qItem, true);
            PerfCount_AddItem(qItem, indexStatus);
            break;

          case IndexAction.Restore:
            indexStatus = IndexLogicalDeleteOrRestore(qItem, false);
            PerfCount_AddItem(qItem, indexStatus);
            break;

          case IndexAction.Delete:
            indexStatus = IndexDeleteItem(qItem);
            PerfCount_AddItem(qItem, indexStatus);
            break;

          case IndexAction.AclChange:
            indexStatus = IndexAclChange(qItem);
            PerfCount_AddItem(qItem, indexStatus);
            break;

          case IndexAction.LinkDelete:
            indexStatus = IndexDeleteLinkItem(qItem);
            PerfCount_AddItem(qItem, indexStatus);
            break;

            case IndexAction.UpdateField:
                indexStatus = IndexUpdateField(qItem);
                PerfCount_AddItem(qItem, indexStatus);
                break;

            // An unknown action keeps NotSet and is still committed below.
            default:
            log.Warn($"Encountered unknown or invalid IndexAction {qItem.Action} qItem='{qItem.ToStringEx()}'");
            break;
        }
      }
      catch (IndexingException ex)
      {
        // index relevant exception
        log.Info($"Failed to index with status: {ex.Status}, reason: {ex.Message} qItem='{qItem.ToStringEx()}'");
        indexStatus = ex.Status;
        PerfCount_AddItem(qItem, indexStatus);
      }
      catch (Exception ex)
      {
        log.Exception(ex, $"Failed to index qItem='{qItem.ToStringEx()}'");
        PerfCount_AddItem(qItem, indexStatus);
      }
      dbShared.AddItemToCommitList(qItem, indexStatus);
      CommitProcessedQItems(dbShared);
    }

    /// <summary>
    /// Replaces an old string value with a new one in the listed fields of matching index
    /// documents, using an asynchronous update-by-query with a generated painless script. Missing
    /// action data, an empty OldValue, no field names or a non-string type throw and end as NotSet,
    /// like any other failure here.
    /// </summary>
    private IndexStatus IndexUpdateField(QueueItem qItem)
    {
      using (new NorneniaStopWatch(swLog, nameof(IndexUpdateField), qItem.FTItemUri, qItem.Id))
      {
        TaskId taskId = null;
        string fields = null;
        var aData = qItem.ActionData;
        try
        {
          if (aData == null || string.IsNullOrEmpty(aData.OldValue) || aData.FieldNames == null || aData.FieldNames.Length == 0)
            throw new ArgumentNullException("The action_data must be set and contain valid data!");
          fields = string.Join(",", aData.FieldNames);
          if (aData.FieldType != TypeEnum.String)
            throw new NotSupportedException("The action UpdateField only supports string values");
          StringBuilder script = new StringBuilder();
          List <QueryContainer> searchList = new List<QueryContainer>();
          QueryContainer[] filterList = null;
          for (int i = 0; i < aData.FieldNames.Length; i++)
          {
            string fieldName = aData.FieldNames[i];
            // Field names are pasted into the script text, so only dot-separated identifiers pass:
            // "a.b_1" is accepted, "a-b" or "1a" throws.
            if (fieldName == null || !Regex.IsMatch(fieldName, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$"))
              throw new ArgumentException($"Invalid field name '{fieldName}' for the action UpdateField");
            // For field index i the script declares newLeaf{i} and newValue{i}, so several fields
            // in one script don't clash. The strings copy is replaced when it equals the old value
            // as a scalar or as a list whose first entry matches; the allStrings copy is rebuilt
            // entry by entry, e.g. [x, old, y] becomes [x, new, y].
            script.AppendFormat(@"        // {1} - {0} (leaf value)
        String[] newLeaf{1} = new String[] {{params.newValue}};
        if(ctx._source.strings.{0} instanceof List && ctx._source.strings.{0}[0] == params.oldValue)
        {{
          ctx._source.strings.{0} = newLeaf{1};
        }}
        else if(ctx._source.strings.{0} == params.oldValue)
        {{
          ctx._source.strings.{0} = newLeaf{1};
        }}
        
        // {1} - {0} (parent and leaf value)
        List newValue{1} = new ArrayList();
        for (s in ctx._source.allStrings.{0})
        {{
           if(s == params.oldValue)
           {{
             newValue{1}.add(params.newValue);
           }}
           else
           {{
             newValue{1}.add(s);
           }}
        }}
        ctx._source.allStrings.{0} = newValue{1};

", fieldName, i);
            var filter = new SearchParam()
            {
              CommonName = fieldName,
              NodeType = SearchNodeType.AbstractAttribute,
              Operator = SearchOperator.Equal,
              ValType = SearchParam.FromTypeEnum(aData.FieldType),
              Values = aData.OldValue
            };

            // Each field adds a term on its keyword name, plus one on its common name when
            // GetNameForSearch reports a top-level field; with MinimumShouldMatch(1) a document
            // matching any single term is updated.
            bool isTopLevel = Searcher.GetNameForSearch(filter, true, out string keywordName, out string commonName);
            searchList.Add(new TermQuery { Field = keywordName, Value = filter.Values });
            if (isTopLevel)
            {
              searchList.Add(new TermQuery { Field = commonName, Value = filter.Values });
            }
          }
          // for the root-uri all items should be searched forr this reckord, for other cases check (by using the archive- and search-uri)
          if (qItem.SimpleUri.HierarchyID != 0)
          {
            var itemUri = qItem.ItemUriForSearch();
            filterList = new QueryContainer[] { new TermQuery { Field = "itemUri", Value = qItem.ItemUriForSearch() } };
          }
          // Old and new values travel as script params, not as script text, so they need no
          // escaping.
          Dictionary<string, object> scriptParams = new Dictionary<string, object>() {
            { "oldValue", aData.OldValue },
            { "newValue", aData.NewValue }
          };
          log.DebugCmn(() => $"Updating fields {fields} Old: '{aData.OldValue}' New: '{aData.NewValue}' -> script:\r\n{script}", "IndexUpdateField");
          // WaitForCompletion(false) makes the call return a task id at once; Conflicts.Proceed
          // keeps the task going past version conflicts instead of aborting.
          var response = _elasticClient.UpdateByQuery<ItemToIndex>(u => u
            .Conflicts(Conflicts.Proceed) // continue writing, eventhough version conflics accour - race confitions are not critcal
            .WaitForCompletion(false)
            .Query(q => q
            .Bool(b => b
              .MinimumShouldMatch(1)
              .Should(searchList.ToArray())
              .Filter(filterList)
            )
            )
            .Script(s => s
              .Source(script.ToString())
              .Params(scriptParams)
              .Lang("painless")
            )
          );
          // Set before polling so the finally block can delete the task record even if polling
          // throws.
          taskId = response.Task;
          // Polls every 500 ms: WaitOne is both the sleep and the shutdown check, returning true
          // only when cancellation is signalled, in which case the task is cancelled and NotSet
          // returned.
          while (true)
          {
            if (cancellationToken.Token.WaitHandle.WaitOne(500))
            {
              // The Thread we are running on has indicated it is terminating.
              _elasticClient.Tasks.Cancel(t => t.TaskId(taskId));
              log.Warn($"Updating fields {fields} Old: '{aData.OldValue}' New: '{aData.NewValue}': => cancelled by shutdown!");
              return IndexStatus.NotSet;
            }
            var rt = _elasticClient.Tasks.GetTask(taskId);
            if (rt.Completed)
            {
              // A finished task with a server error counts as failed; only a clean completion
              // reaches the Full return.
              if (rt.ServerError != null)
              {
                log.Error($"Updating fields {fields} Old: '{aData.OldValue}' New: '{aData.NewValue}': {rt.ServerError}");
                return IndexStatus.NotSet;
              }
              log.Info($"Updating fields {fields} Old: '{aData.OldValue}' New: '{aData.NewValue}': => task finished. processed: {rt?.Task?.Status?.Total}!");
              break;
            }
            log.Info($"Updating fields {fields} Old: '{aData.OldValue}' New: '{aData.NewValue}': => task still running: {rt.ToStringEx()}!");
          }
          return IndexStatus.Full;
        }
        catch (Exception e)
        {
          log.Error($"Updating fields {fields} Old: '{aData?.OldValue}' New: '{aData?.NewValue}': {e.Message}", e);
          return IndexStatus.NotSet;
        }
        finally
        {
          // Runs after every return above; taskId is only set once the request has returned, so an
          // earlier failure leaves nothing to delete. A failed delete is only logged.
          if (taskId != null)
          {
            var response = _elasticClient.LowLevel.Delete<DeleteResponse>(".tasks", taskId.FullyQualifiedId);
            if (response.ServerError != null)
            {
              log.Warn($"Error deleting the task for updating fields {fields} Old: '{aData.OldValue}' New: '{aData.NewValue}': {response.ServerError}");
            }
            else if (log.IsInfoEnabled)
            {
              log.Info($"Successfully deleted the task for updating fields {fields} Old: '{aData.OldValue}' New: '{aData.NewValue}': {response.Result}");
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds a term query on ItemUri from the URI as given, whereas SearchForItem uses the queue
    /// item's ItemUriForSearch value.
    /// </summary>
    private QueryContainer CreateQueryForUri(ItemURI uri)
    {
      return Query<ItemToIndex>.Term(t => t
        .Field(f => f.ItemUri)
        .Value(uri)
      );
    }

    /// <summary>
    /// Removes all documents whose itemUri equals the item's search URI. The call blocks until the
    /// delete is done; the response isn't inspected, so only an exception yields NotSet.
    /// </summary>
    private IndexStatus IndexDeleteItem(QueueItem qItem)
    {
      using (new NorneniaStopWatch(swLog, nameof(IndexDeleteItem), qItem.FTItemUri, qItem.Id))
      {
        try
        {
          var response = _elasticClient.DeleteByQuery<ItemToIndex>(d => d
            .Conflicts(Conflicts.Proceed)  // race conditions for deleting are not criticle
            .WaitForCompletion()           // we are sure, that afterward the (virtual folder) is deleted - this is necessary to have a valid cascade delete
            .Query(q => SearchForItem(q, qItem)
            )
          );
          return IndexStatus.Full;
        }
        catch (Exception ex)
        {
          log.Error($"Error deleting an item from the index: Uri: '{qItem.FTItemUri}': {ex.Message}", ex);
          return IndexStatus.NotSet;
        }
      }
    }

    /// <summary>
    /// Link documents are chosen by link id: the single id from ActionData when present, otherwise
    /// the ids ItemToIndex.GetLinkIds derives from the URI, all deleted through one terms query.
    /// </summary>
    private IndexStatus IndexDeleteLinkItem(QueueItem qItem)
    {
      using (new NorneniaStopWatch(swLog, nameof(IndexDeleteLinkItem), qItem.FTItemUri, qItem.Id))
      {
        try
        {
          List<int> linkIds;
          if (qItem.ActionData != null)
          {
            linkIds = new List<int>();
            linkIds.Add(qItem.ActionData.LinkId);
          }
          else
          {
            linkIds = ItemToIndex.GetLinkIds(qItem.FTItemUri);
          }
          var response = _elasticClient.DeleteByQuery<ItemToIndex>(d => d
            .Conflicts(Conflicts.Proceed)  // race conditions for deleting are not criticle
            .WaitForCompletion()           // we are sure, that afterward the (virtual folder) is deleted - this is necessary to have a valid cascade delete
            .Query(q => SearchForLinkIds(q, linkIds)
            )
          );

          // we cna ignore the response, because if the document doesn't exists, we would also get an "good" response
          return IndexStatus.Full;
        }
        catch (Exception ex)
        {
          log.Error($"Error deleting a linked item from the index: Uri: '{qItem.FTItemUri}': {ex.Message}", ex);
          return IndexStatus.NotSet;
        }
      }
    }

    /// <summary>
    /// Rewrites allowedUsers and allowedGroups on documents below the item named by FTItemUri, with
    /// the same asynchronous polling, shutdown cancel and task cleanup as IndexUpdateField. Missing
    /// action data or AclId 0 ends as NotSet, while an ACL missing from the cache is logged and
    /// returned as Full, so the item is committed like a success.
    /// </summary>
    private IndexStatus IndexAclChange(QueueItem qItem)
    {
      using (new NorneniaStopWatch(swLog, nameof(IndexAclChange), qItem.FTItemUri, qItem.Id))
      {
        TaskId taskId = null;
        int aclId = 0;
        try
        {
          if (qItem.ActionData == null || qItem.ActionData.AclId == 0)
            throw new ArgumentNullException("The action_data must be set and contain a valid AclId");

          aclId = qItem.ActionData.AclId;
          // Two variants of the same ACL are loaded, differing only in the last GetACL argument;
          // the script gives the first to Folder documents and the second to all others, and both
          // must exist.
          var websecAcl = _aclCache.GetACL(aclId, DateTime.Now, true);
          var diffusionAcl = _aclCache.GetACL(aclId, DateTime.Now, false);
          if (websecAcl == null || diffusionAcl == null)
          {
            log.Warn($"Updating the security for a given acl-id {aclId} => ACL not found!");
            return IndexStatus.Full;
          }
          // Ids are comma-joined into int array literals, e.g. users 3 and 7 give new int[] {3,7};
          // a null list gives new int[] {}, which painless still accepts.
          string allowedUsers = websecAcl.Users == null ? string.Empty : string.Join(",", websecAcl.Users);
          string allowedGroups = websecAcl.Groups == null ? string.Empty : string.Join(",", websecAcl.Groups);
          string allowedUsersDi = diffusionAcl.Users == null ? string.Empty : string.Join(",", diffusionAcl.Users);
          string allowedGroupsDi = diffusionAcl.Groups == null ? string.Empty : string.Join(",", diffusionAcl.Groups);
          // all values must be set anyway. Otherwise the painless scriopt will refuse to execute
          string script = $@"if (ctx._source.itemType == ""Folder"")
{{
    ctx._source.allowedUsers  = new int[] {{{allowedUsers}}};
    ctx._source.allowedGroups = new int[] {{{allowedGroups}}};
}}
else
{{
    ctx._source.allowedUsers  = new int[] {{{allowedUsersDi}}};
    ctx._source.allowedGroups = new int[] {{{allowedGroupsDi}}};
}}";
          // HasParent selects child documents whose parent's itemUri equals FTItemUri; those
          // children are what the script updates.
          var response = _elasticClient.UpdateByQuery<ItemToIndex>(u => u
            .Conflicts(Conflicts.Proceed)
            .WaitForCompletion(false)
            .Query(q => q
              .HasParent<ItemToIndex>(hp => hp
                .Query(qi => qi // the folder where the acl must be set (on top of this folder)
                  .Term(e => e
                    .Field(f => f.ItemUri)
                    .Value(qItem.FTItemUri)
                  )
                )
                .InnerHits(ih => ih.Explain())
              )
            )
            .Script(s => s
              .Source(script)
              .Lang("painless")
            )
          );
          taskId = response.Task;
          // gotta look at the task to see how it's doing
          while (true)
          {
            if (cancellationToken.Token.WaitHandle.WaitOne(500))
            {
              // The Thread we are running on has indicated it is terminating.
              _elasticClient.Tasks.Cancel(t => t.TaskId(taskId));
              log.Warn($"Updating the security for a given acl-id {aclId} Uri: '{qItem.FTItemUri}': => cancelled by shutdown!");
              return IndexStatus.NotSet;
            }
            var rt = _elasticClient.Tasks.GetTask(taskId);
            if (rt.Completed)
            {
              if (rt.ServerError != null)
              {
                log.Error($"Error updating the security for a given aclid: '{aclId}', Uri: '{qItem.FTItemUri}': {rt.ServerError}");
                return IndexStatus.NotSet;
              }
              log.Info($"Updating the security for a given aclid: '{aclId}', Uri: '{qItem.FTItemUri}': => task finished. processed: {rt?.Task?.Status?.Total}!");
              break;
            }
            log.Info($"Updating the security for a given aclid: '{aclId}', Uri: '{qItem.FTItemUri}': => task still running: {rt.ToStringEx()}!");
          }
          return IndexStatus.Full;
        }
        catch (Exception e)
        {
          log.Error($"Error updating the security for a given aclid: '{aclId}', Uri: '{qItem.FTItemUri}': {e.Message}", e);
          return IndexStatus.NotSet;
        }
        finally
        {
          if (taskId != null)
          {
            var response = _elasticClient.LowLevel.Delete<DeleteResponse>(".tasks", taskId.FullyQualifiedId);
            if (response.ServerError != null)
            {
              log.Warn($"Error deleting the task for updating the security for a given aclid: '{aclId}', Uri: '{qItem.FTItemUri}': {response.ServerError}");
            }
            else if (log.IsInfoEnabled)
            {
              log.Info($"Successfully deleted the task for updating the security for a given aclid: '{aclId}', Uri: '{qItem.FTItemUri}': {response.Result}");
            }
          }
        }
      }
    }

    public static string ItemUriForSearch(ItemURI uri, bool removeDocument)
    {
      StringBuilder itemUri;
      if (removeDocument)
        itemUri = new StringBuilder(uri.SimpleItemUrl);
      else
      {
        itemUri = new StringBuilder(uri.SimpleUrl);
        itemUri.Replace("@eid=", @"\");
        itemUri.Replace("@eidLink=", @"\");
      }
      // useless appendix for easy search
      itemUri.Replace("@path=", @"\");
      // multidocidfiles are delimited by | we should search on those, too
      itemUri.Replace(@"|", @"\");
      if (itemUri[itemUri.Length - 1] == '\\')
        itemUri.Remove(itemUri.Length - 1, 1);
      return itemUri.ToString();
    }

    /// <summary>
    /// Shared by deletes and by logical delete or restore, so both act on the same documents for a
    /// queue item.
    /// </summary>
    private static QueryContainer SearchForItem(QueryContainerDescriptor<ItemToIndex> qcd, QueueItem qItem)
    {
      var itemUri = qItem.ItemUriForSearch();
      return qcd.Term(t => t.Field(f => f.ItemUri).Value(itemUri));
    }

    private static QueryContainer SearchForLinkIds(QueryContainerDescriptor<ItemToIndex> qcd, List<int> linkids)
    {
      return qcd.Terms(t => t.Field(f => f.LinkId).Terms(linkids));
    }

    /// <summary>
    /// Sets the deleted flag of the item's documents to delete, true for LogicalDelete and false
    /// for Restore; passing it as a param lets one script source serve both. The call waits for
    /// completion, and only an exception turns into NotSet.
    /// </summary>
    private IndexStatus IndexLogicalDeleteOrRestore(QueueItem qItem, bool delete)
    {
      using (new NorneniaStopWatch(swLog, nameof(IndexLogicalDeleteOrRestore), delete, qItem.FTItemUri, qItem.Id))
      {
        try
        {
          var response = _elasticClient.UpdateByQuery<ItemToIndex>(u => u
            .Conflicts(Conflicts.Proceed)
            .WaitForCompletion(true)
            .Query(q => SearchForItem(q, qItem)
            )
            .Script(s => s
              .Source("ctx._source.deleted = params.deleted")
              .Lang("painless")
              .Params(param => param
                .Add("deleted", delete)
              )
            )
          );
          // we cna ignore the response, because if the document doesn't exists, we would also get an "good" response
          return IndexStatus.Full;
        }
        catch (Exception ex)
        {
          log.Error($"Error deleting an item from the index: Uri: '{qItem.FTItemUri}': {ex.Message}", ex);
          return IndexStatus.NotSet;
        }
      }
    }

    /// <summary>
    /// Writes the queued outcomes when the shared command reports a commit is due, or
    /// unconditionally when withoutCheck is true.
    /// </summary>
    private void CommitProcessedQItems(SharedDBCommand dbShared, bool withoutCheck = false)
    {
      if (dbShared.ShouldBeCommited() || withoutCheck)
      {
        List<QueueItem> qItems = dbShared.GetAndClearItemsForCommit();
        if (qItems != null && qItems.Count > 0)
        {
          foreach (var item in qItems)
          {
            // when indexing was OK just set the status to Done = 2000 (and the indexing time)
            if (item.Status == IndexStatus.Full || (int)item.Status >= 100)
            {
              // Full or any status of 100 and above is stored as status % 1000 + 2000, e.g. 150
              // and 1150 both become 2150.
              DbGetUpdateQItem(dbShared, item.Id, (int)item.Status % 1000 + 2000, item.Retry, DateTime.UtcNow).ExecuteNonQuery();
            }
            else
            {
              // Lower statuses are kept until Retry reaches config.MaxRetries and are then closed
              // the same way, e.g. status 5 with Retry 3 and MaxRetries 3 becomes 2005.
              var status = (int)item.Status;
              var retry = item.Retry + 1;
              status = item.Retry >= config.MaxRetries ? status % 1000 + 2000 : status;
              DbGetUpdateQItem(dbShared, item.Id, status, retry, DateTime.UtcNow).ExecuteNonQuery();
            }
          }
        }
      }
    }

    /// <summary>
    /// Maps a configured column name to a document value. DOC-prefixed and description columns read
    /// fixed document properties, several under two names; user names become display names, or a
    /// user id for MODIFIED_ID, through the per-tenant cache. Other columns come from UserProps
    /// through field.ConvertFunc, or null when absent.
    /// </summary>
    public object DocumentGetValue(IDocument doc, FieldSetting field, int tenantId)
    {
      switch (field.ColumnName)
      {
        // document main values
        case "DOCID":
          return doc.DocID;
        case "DOCCREATORNAME":
          return _userDisplayNameCache.GetDisplayNameForUserName(doc.Creator, tenantId);
        case "DOCCREATIONDATE":
          return doc.CreationDate;
        case "DOCCHECKOUTSTATUS":
          return doc.CheckOutStatus;
        case "DOCCHECKOUTNAME":
          return doc.CheckOutUser;
        case "DOCCHECKOUTMACHINE":
          return doc.CheckOutMachine;
        case "DOCVER":
          return doc.Version;
        case "DOCLASTMODIFIEDDATE":
          return doc.LastModifiedDate;
        case "DOCLASTMODIFIEDNAME":
          return _userDisplayNameCache.GetDisplayNameForUserName(doc.LastModifiedUser, tenantId);
        case "DOCLASTMODIFIEDMACHINE":
          return doc.LastModifiedMachine;
        case "DOCCONTENTCOUNT":
          return doc.ContentCount;
        case "DOCDELETED":
          return doc.DeletedState;
        case "DOCCONCLUDEANNO":
          return doc.ExtensionExists;

        // document description values
        case "ID":
          return doc.Eid.ToString();
        case "CREATORNAME":
          return _userDisplayNameCache.GetDisplayNameForUserName(doc.Creator, tenantId);
        case "CREATIONDATE":
          return doc.CreationDate;
        case "MODIFIEDNAME":
          return _userDisplayNameCache.GetDisplayNameForUserName(doc.LastModifiedUser, tenantId);
        case "MODIFIEDDATE":
          return doc.LastModifiedDate;
        case "FILESIZE":
          // These columns read user values stored under DOC-prefixed keys rather than document
          // properties.
          return doc.GetUserValue<long>("DOCFILESIZE");
        case "IMPORTNAME":
          return doc.GetUserValue<string>("DOCNAME");
        case "VERSION":
          return doc.Version;
        case "HASH":
          return doc.GetUserValue<string>("DOCHASH");
        case "RELHASH":
          return doc.GetUserValue<string>("DOCRELHASH");
        case "CREATOR_ID":
          return doc.DocCreatorId;
        case "MODIFIED_ID":
          return _userDisplayNameCache.GetUserIdForUserName(doc.LastModifiedUser, tenantId);

        // user properties
        default:
          IDescValue val = null;
          if (!doc.UserProps.TryGetValue(field.ColumnName, out val))
            return null;
          return field.ConvertFunc(val.Value);
      }
    }

    /// <summary>
    /// Returns the UPDATE command for one queue row, building it on first use per SharedDBCommand
    /// within db.dbTran and afterwards only resetting parameter values by name. MSSQL gets
    /// READPAST,ROWLOCK and ISNULL, other databases NVL; the caller executes the command.
    /// </summary>
    private NorneniaDBCommand DbGetUpdateQItem(SharedDBCommand db, long id, int status, int retry, DateTime indexedOn)
    {
      if (db.updateQItem == null)
      {
        db.updateQItem = db.dbConn.CreateCommand(db.dbTran);
        // Mit READPAST,ROWLOCK, um hier nicht in ein deadlock zu kommen, damit wir die IP_FULLTEXT_QUEUE Tabelle nicht mehr auf TABLOCKX setzen müssen
        //beim Indexieren
        var statusParam = db.updateQItem.AddParameterIn("STATUS", DbType.Int32, status);
        db.updateQItem.AddParameterIn("RETRY", DbType.Int32, retry);
        // Parameter placeholders come from AddParameterIn and are embedded in the text; RETRY is
        // incremented from its stored value, with null counted as 0.
        db.updateQItem.CommandText =
          $"UPDATE {_tableCache.DbScheme}.IP_FULLTEXT_QUEUE " +
          $"{(db.updateQItem.IsMSSQL ? "WITH(READPAST,ROWLOCK) " : string.Empty)}" +
          $"SET STATUS={statusParam}, RETRY={(db.updateQItem.IsMSSQL ? "ISNULL" : "NVL")}(RETRY,0)+1, "+
          $"INDEXED_ON={db.updateQItem.AddParameterIn("INDEXED_ON", DbType.DateTime, indexedOn)} " +
          $"WHERE ID={db.updateQItem.AddParameterIn("ID", DbType.Int64, id)}";
      }
      else
      {
        db.updateQItem.SetParamValue("STATUS", status);
        db.updateQItem.SetParamValue("RETRY", retry);
        db.updateQItem.SetParamValue("INDEXED_ON", indexedOn);
        db.updateQItem.SetParamValue("ID", id);
      }
      return db.updateQItem;
    }
    #endregion
  }
}
