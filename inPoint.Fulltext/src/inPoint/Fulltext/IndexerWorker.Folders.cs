/*
 * Builds folder index entries from database path rows and sends buffered documents to
 * Elasticsearch in bulk requests. It also runs the worker loop that repeatedly calls DoWork, and
 * scrolls the index to find folder documents flagged as deleted so they can be checked against the
 * database. A further scan counts the documents that each hashtag update mode selects. Folder
 * building reads one row per hierarchy level, collects breadcrumb, ACL, format and metadata, and
 * then checks the collected folder ids against the item URI before returning an IndexItemFolder.
 * That object later turns its state into index metadata through CreateIndexItem.
 */
using Elasticsearch.Net;
using inPoint.Fulltext.API;
using inPoint.Fulltext.Config;
using Nest;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using static Nornenia.Archive.NorneniaConfigSection;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.API.NameValue;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace inPoint.Fulltext {
    public partial class IndexerWorker {

        #region Folder Indexing

        /// <summary>
        /// Reads the folder path rows from DbGetFolder and fills two metadata lists: rows with
        /// HLEVEL 1 (the item itself) go into last, and every other row goes into prnt. Along the
        /// way it collects the breadcrumb, folder ids, ACL id, a deleted flag, the format and the
        /// tree visibility. It throws IndexingException with FolderNotFound when no row is returned
        /// or the id path does not match the URI. It throws ShareNotFound when a share's ACL is
        /// missing.
        /// </summary>
        private IndexItemFolder CreateIndexItemFolderORG(SharedDBCommand db, QueueItem qItem, ItemURI itemuri = null) {

            log.Debug(() => { return $"CreateIndexItemFolder: qItem='{qItem.ToStringEx()}'"; });

            // Without an explicit URI, the queue item's SimpleUri is the folder to build.
            if (itemuri == null) {
                itemuri = qItem.SimpleUri;
            }

            //init default values
            var sharedMode = itemuri.IsShare;
            // In share mode, rows before the share start folder are skipped; 0 turns skipping off.
            int sharedFolderId = sharedMode ? qItem.ActionData.ShareStartFolder : 0;

            int hid = itemuri.HierarchyID;
            HierarchyTableInfo ti = _tableCache.GetHierarchyInfo(hid);
            // Only the first primary key is used, and it must convert to an int.
            int keyval = Convert.ToInt32(itemuri.PrimaryKeys[0].Value);

            //find folder path
            NorneniaDBCommand cmd = DbGetFolder(db, hid, keyval);

            // Stays -1 (with MinValue as update time) if no processed row carries a non-negative
            // ACL id.
            int aclId = -1;
            DateTime aclLastUpdate = DateTime.MinValue;

            // Starting visibility comes from the top hierarchy level; parent rows whose format
            // defines TreeFolderVisibility override it in the loop.
            int? treefolderVisibility = GetFolderVisibility(itemuri);


            IndexItem idxItem = new IndexItem();
            List<NameValue> last = new List<NameValue>();
            List<NameValue> prnt = new List<NameValue>();

            // isFolder is true for MailBox hierarchies. For those, one format with id -1 is loaded
            // here and is not replaced in the loop, because the per-row format step runs only for
            // other hierarchy types.
            bool isFolder = (ti.HType == HierarchyType.MailBox);
            FormatInfo format = isFolder ? _formatCache.GetFormat(-1, DateTime.MinValue) : null;

            bool deleted = false;
            bool firstRead = false;
            List<string> breadcrumb = BeginBreadcrumb(itemuri, ti);
            List<int> ids = new List<int>();
            // Columns 0 to 5 are read by position (folder id, ACL id, ACL update time, deleted
            // flag, format id, valid-from), so the reader's column order must match these
            // positions.
            using (var dr = cmd.ExecuteReader()) {
                int idxWEBDAVNAME = dr.GetOrdinal("WEBDAVNAME");
                int idxHLEVEL = dr.GetOrdinal("HLEVEL");

                // Rows are expected top-down: ids ends with the item's own key, which
                // VerifyFolderPath compares first against the URI.
                while (dr.Read()) {
                    // Set before the share skip, so a result whose rows are all skipped still
                    // counts as found.
                    firstRead = true;

                    //check level
                    var currentlevel = ConvertValue(dr, idxHLEVEL, 0) == 1 ? true : false;

                    //handle share shares
                    int folderId = ConvertValue(dr, 0, -1);
                    // Example: start folder 12 and rows with ids 5, 9, 12, 20. Rows 5 and 9 are
                    // skipped; 12 resets the marker to 0, so 12 and 20 are processed.
                    if (sharedFolderId != 0) {
                        if (sharedFolderId == folderId) {
                            log.Debug(() => { return $"CreateIndexItemFolder: Share - found start folder: uri: '{qItem.FTItemUri.ToStringEx()}', shareStart = {sharedFolderId}"; });
                            sharedFolderId = 0;
                        }
                        else {
                            log.Debug(() => { return $"CreateIndexItemFolder: Share - skip before start:  uri: '{qItem.FTItemUri.ToStringEx()}', shareStart: {sharedFolderId}, current: {folderId}"; });
                            continue;
                        }
                    }

                    //metadata tables
                    List<NameValue> fields;

                    //shared links
                    if (!sharedMode) {
                        // Outside share mode, the last row with a non-negative ACL id decides
                        // aclId and its update time; in share mode the ACL comes from the share id
                        // instead.
                        int curAclId = ConvertValue(dr, 1, -1);
                        if (curAclId >= 0) {
                            aclId = curAclId;
                            aclLastUpdate = ConvertValue(dr, 2, aclLastUpdate);
                        }
                    }

                    //build breadcrumbs
                    breadcrumb.Add(GetValue(dr, idxWEBDAVNAME, ""));
                    ids.Add(folderId);

                    //is any node deleted?
                    if (ConvertValue(dr, 3, 0) >= 1) {
                        deleted = true;
                    }

                    //section for folders
                    if (ti.HType != HierarchyType.MailBox) {
                        // A null valid-from becomes DateTime.MaxValue. Each row replaces format,
                        // so after the loop it holds the format of the last processed row.
                        int formatId = ConvertValue(dr, 4, 0);
                        DateTime vFrom = ConvertValue(dr, 5, DateTime.MaxValue);
                        format = _formatCache.GetFormat(formatId, vFrom);
                    }

                    //current / parent folder properties
                    if (currentlevel) {
                        // fields is an alias, so the additions below land in MetaDataLast.
                        fields = last;

                        if (!isFolder) {
                            // Element type is added by its enum name only when the column is
                            // greater than 0.
                            int elemtype = ConvertValue(dr, "ELEMENT_TYPE", 0);
                            if (elemtype > 0) {
                                fields.Add(new NameValue("elementType", ((ElementType)elemtype).ToString()));
                            }
                        }
                        else {
                            // The mailbox name goes in at breadcrumb index 1, right after the
                            // first entry from BeginBreadcrumb. Share mode may later overwrite
                            // that index.
                            string myboxName = ConvertValue(dr, "MBX_WEBDAVNAME", "");
                            breadcrumb.Insert(1, myboxName);

                            // Find the right field
                            FieldSetting fs = format.ElementFieldSetting.First(f => string.Equals(f.ColumnName, "WEBDAVNAME"));
                            // First throws InvalidOperationException if the format has no field
                            // for WEBDAVNAME; the name is prepended so it comes before the other
                            // parent fields.
                            prnt.Insert(0, new NameValue(fs.NameShort, myboxName));
                        }
                    }
                    else {
                        fields = prnt;

                        //make sure we take the visibility of the folders
                        if (format.TreeFolderVisibility.HasValue) {
                            // When several parent rows define a visibility, the last one read
                            // wins.
                            treefolderVisibility = format.TreeFolderVisibility;
                        }
                    }

                    // Every field of the current format is read from the row; null values are left
                    // out of the list.
                    foreach (FieldSetting fieldFormat in format.ElementFieldSetting) {
                        var val = FolderGetValue(dr, fieldFormat);
                        if (val != null) {
                            fields.Add(new NameValue(fieldFormat.NameShort, val));
                        }
                    }

                }
            }

            //return true / false
            if (!firstRead) {
                // Reached only when the reader returned no rows at all.
                throw new IndexingException($"The folder with the '{itemuri}' was not found!", IndexStatus.FolderNotFound);
            }

            //get the acl for the source item            
            AllowedList acl;
            if (sharedMode) {
                // Share documents use aclId 0 and load the ACL by ShareId with no timestamp, so
                // the ACL column from the rows is not used.
                aclId = 0;
                acl = _aclCache.GetACL(itemuri.ShareId, DateTime.MinValue, ignoremissing: true, ignoreDups: true);
                last.Add(new NameValue("shareName", qItem.ActionData.ShareName));

                // Breadcrumb index 1 is replaced by the share name, or the name is appended when
                // the list holds only its first entry.
                if (breadcrumb.Count <= 1) {
                    breadcrumb.Add(qItem.ActionData.ShareName);
                }
                else {
                    breadcrumb[1] = qItem.ActionData.ShareName;
                }

                // last has already received shareName here, but the exception stops the result
                // from being returned.
                if (acl == null) {
                    throw new IndexingException($"The folder with the '{itemuri}' is using a non existing ACL (ShareId: {itemuri.ShareId})!", IndexStatus.ShareNotFound);
                }

            }
            else {
                //load acl via the alc id
                acl = _aclCache.GetACL(aclId, aclLastUpdate, ignoremissing: true, ignoreDups: false);
            }

            //build the index item
            idxItem.ItemUri = itemuri.ShortItemUrl;
            // The lists are assigned by reference, so the metadata built in the loop is the item's
            // metadata.
            idxItem.MetaDataLast = last;
            idxItem.MetaDataParent = prnt;

            IndexItemFolder ret = new IndexItemFolder();
            ret.AclId = aclId;
            ret.Acl = acl;
            ret.IdxItem = idxItem;
            ret.Format = format;
            ret.Breadcrumb = breadcrumb;
            ret.AnyDeleted = deleted;
            ret.TreeFolderVisibilityChild = treefolderVisibility;

            // Runs after the result is built, so a path mismatch throws instead of returning a
            // half-checked folder.
            VerifyFolderPath(itemuri, ids);

            return ret;
        }

        /// <summary>
        /// Walks up the URI from the item through Parent while going backwards through ids,
        /// comparing keys level by level. Example: ids [3, 7, 15] and URI keys 3/7/15 compare 15,
        /// then 7, then 3. When fewer ids than levels were collected, as after share skipping, only
        /// the lower levels are compared.
        /// </summary>
        private void VerifyFolderPath(ItemURI itemuri, List<int> ids) {

            var link = itemuri.Hierarchy;
            for (var i = ids.Count - 1; i >= 0; i--) {
                var keyval = Convert.ToInt32(link.PrimaryKeys[0].Value);
                link = link.Parent;

                if (ids[i] != keyval) {
                    throw new IndexingException($"The folder with the uri '{itemuri}' was not found (key {keyval} was missing)!", IndexStatus.FolderNotFound);
                }
            }
        }

        /// <summary>
        /// Visibility is looked up by hierarchy id and the primary key of level 0, the top of the
        /// path.
        /// </summary>
        private int? GetFolderVisibility(ItemURI uri) {

            int mainid = Convert.ToInt32(uri.Hierarchy.Levels[0].PrimaryKeys[0].Value);
            return _visibility.GetVisibility(uri.HierarchyID, mainid);
        }

        /// <summary>
        /// Adds the item to the shared buffer and flushes the buffer in one bulk request once
        /// either limit is reached. Passing null skips the add and forces a flush. Example: with
        /// limits 100 documents and 500 total, a buffer at 99 and 10 stays buffered, and the next
        /// document flushes it.
        /// </summary>
        public void WriteItemToIndex(SharedDBCommand shared, IndexItem item) {
            bool doWrite = true;
            if (item != null) {
                using (new Nornenia.NorneniaStopWatch(swLog, $"WriteItemToIndex1 - add to list", IndexName)) {
                    shared.AddItem(item, dtResolution);

                    if (shared.CountDocument < bulkSizeDocument && shared.CountTotal < bulkSizeFolder) {
                        doWrite = false;
                    }
                }
            }

            if (doWrite) {

                // GetAndClear empties the buffer before sending, so documents of a failed request
                // are not resent by this method.
                List<ItemToIndex> idocs = shared.GetAndClear();
                if (idocs != null) {
                    //http://nest.azurewebsites.net/elasticsearch-net/indexing-documents.html
                    BulkDescriptor desc = new BulkDescriptor();

                    using (new Nornenia.NorneniaStopWatch(swLog, $"WriteItemToIndex2 - create request", IndexName, idocs.Count)) {
                        desc
                            .IndexMany(idocs, (d, ii) => {
                                return d.Document(ii);
                            });
                    }

                    using (new Nornenia.NorneniaStopWatch(swLog, $"WriteItemToIndex3 - execute request", IndexName, idocs.Count)) {
                        // Every failed item is logged. Only the last error goes into the
                        // exception, which is thrown after the whole response has been checked.
                        var r = _elasticClient.Bulk(desc);

                        Error lastError = null;
                        foreach (var item3 in r.ItemsWithErrors) {
                            lastError = item3.Error;
                            log.Error($"WriteItemToIndex: {item3.Error}");
                        }

                        idocs = null;

                        if (lastError != null) {
                            throw new Exception($"some document failed => see log for details: last item was: {lastError}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// activeWorker counts running workers. A failure in the initial Elasticsearch connection
        /// or mapping check leaves the loop without a retry, while errors inside the loop are
        /// logged and followed by a wait.
        /// </summary>
        private void WorkerThreadFunction(object obj) {
            Interlocked.Increment(ref activeWorker);
            log.InfoFormat("WorkerFunction: starting up!");

            int index = (int)obj;

            try {
                ConnectAndCheckElasticSearch(checkMapping: true);

                WaitHelper whelper = new WaitHelper(config);

                while (!cancellationToken.IsCancellationRequested) {
                    try {

                        // WorkOrWait runs DoWork or the waiting callback, and returns early when
                        // the token is cancelled.
                        whelper.WorkOrWait(cancellationToken.Token,
                            () => {
                                log.Info($"working - {DateTime.Now}");
                                return DoWork(null);
                            },
                            () => {
                                log.Info($"waiting - {DateTime.Now}");
                            });
                    }
                    catch (Exception error) {
                        log.ErrorFormat("WorkerFunction: error in run! {0}", error);
                        // Waits 10 minutes after an error, or less if cancellation is signalled
                        // first.
                        cancellationToken.Token.WaitHandle.WaitOne(TimeSpan.FromMinutes(10));
                    }
                }
            }
            finally {
                log.InfoFormat("WorkerFunction: shutting down!");
                // Only the worker that brings the count to zero signals evtShutdownDone.
                if (Interlocked.Decrement(ref activeWorker) == 0 && evtShutdownDone != null) {
                    evtShutdownDone.Set();
                    log.InfoFormat("WorkerFunction: shutting down (last worker)!");
                }
            }

            return;
        }

        /// <summary>
        /// Returns true when the URI text or any ancestor URI text is in the set. It checks
        /// GetUri(i) for i from GetLevelCount()-1 down to 1; index 0 is not checked.
        /// </summary>
        static bool Contains(HashSet<string> hash, string uriText, ItemURI uri) {
            if (hash.Contains(uriText)) {
                return true;
            }

            //check map for all sub pathes
            for (int i = uri.GetLevelCount() - 1; i > 0; i--) {
                string check = uri.GetUri(i);
                if (hash.Contains(check)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scrolls over folder documents marked deleted that have no shareName and rebuilds each
        /// from the database. The callback is called when the database shows no deleted node on the
        /// path, or when the check throws. Link URIs and URIs at or below an already checked URI
        /// are skipped.
        /// </summary>
        [SuppressMessage("Usage", "VSTHRD002:Avoid problematic synchronous waits", Justification = "<Pending>")]
        public void FindDeletedFolder(Action<ItemURI, int> execforDeletedMissmatch = null, int blockSize = 0) {
            string scrollId;

            IndexName index = IndexName.ToLower();
            if (execforDeletedMissmatch == null) {
                // Without a callback, mismatches are only logged and counted.
                execforDeletedMissmatch = (itemUri, tenantId) => { };
            }

            //init
            if (blockSize <= 0) {
                // A block size of 0 or less falls back to 10000 documents per scroll page.
                blockSize = 10000;
            }

            //log
            Console.WriteLine($"  blockSize:       {blockSize}");
            Console.WriteLine($"  indexName:       {index}");

            //hashing list already checked _all
            HashSet<string> alreadyChecked = new HashSet<string>();

            // Kept outside the using blocks so the scroll context can be cleared after the
            // connections are disposed.
            scrollId = null;
            using (var cts = new CancellationTokenSource()) {

                //init database connections
                using (var dbA = ConnectNorneniaDB(_defaultArchive.MakeConnectionString(), _defaultArchive.dbType))
                using (var dbC = ConnectNorneniaDB(_defaultArchive.MakeConnectionString(), _defaultArchive.dbType))
                using (var transA = dbA.BeginTransaction())
                using (var transC = dbC.BeginTransaction())
                using (var dbShared = new SharedDBCommand(dbA, transA, dbC, transC)) {

                    //find potential missing files
                    var queryDeleted = new Nest.TermQuery { Field = "deleted", Value = true };
                    // NEST operators combine queries: && builds a bool must, and ! turns the
                    // exists query into a must_not.
                    var termid = queryDeleted && new TermQuery { Field = "itemType", Value = ItemType.Folder.ToString() };
                    var termxp = termid && !new Nest.ExistsQuery { Field = "shareName" };

                    // Only itemUri is fetched, to keep pages small. The 30m scroll keeps the
                    // context alive between pages, and the date unmapped type lets the sort run on
                    // indices without that field.
                    var searchRequest = new Nest.SearchRequest(index) {
                        Query = termxp,
                        TrackTotalHits = true,
                        Sort = CreateSort(("datesSearch.Erstellt_am", SortOrder.Ascending, FieldType.Date)),
                        Source = new SourceFilter { Includes = "itemUri" },
                        Scroll = "30m",
                        Size = blockSize
                    };

                    // Serializing the request costs time, so it is done only when debug logging is
                    // on.
                    if (log.IsDebugEnabled) {
                        var query = CreateQueryRequest(searchRequest);
                        log.Debug($"Find documents to process:\r\n{query}");
                    }

                    //find potential missing files
                    var response = _elasticClient.Search<ItemToIndex>(searchRequest);

                    Console.WriteLine($"Total Count: {response.Total}");
                    scrollId = response.ScrollId;

                    long docCount = 0;
                    int blockCounter = -1;
                    long total = response.Total;
                    // The loop ends on the first empty page; every Scroll call reuses the scroll
                    // id from the first response.
                    while (response.Documents.Count > 0) {
                        blockCounter++;
                        Console.WriteLine($"Block: {blockCounter,3} -> {docCount,5} of {total,5}");
                        Stopwatch sw = Stopwatch.StartNew();
                        int skipCount = 0;
                        int missCount = 0;

                        foreach (var it in response.Documents) {
                            docCount++;

                            //init
                            string uriText = it.ItemUri;
                            ItemURI uri = new ItemURI(uriText);

                            //share or link not allowed
                            if (uri.HasLink) {
                                log.Debug($"Block: {blockCounter} -> Id: {docCount} skip share,link ->  Url: {uriText}");
                                skipCount++;
                                continue;
                            }

                            //already checked before (also visible at parents...)
                            if (Contains(alreadyChecked, uriText, uri)) {
                                log.Debug($"Block: {blockCounter} -> Id: {docCount} already checked ->  Url: {uriText}");
                                skipCount++;
                                continue;
                            }

                            // The tenant id comes from the hierarchy table info and is passed on
                            // to the callback.
                            int id = _tableCache.GetHierarchyInfo(uri.HierarchyID).TenantId;
                            // docCount serves as the queue item id for this check.
                            QueueItem item = new QueueItem(docCount, id, uri);

                            try {
                                var check = CreateIndexItemFolder(dbShared, item);
                                // The index says deleted but the database path has no deleted
                                // node, so the document is treated as a mismatch.
                                if (!check.AnyDeleted) {
                                    log.Warn($"Block: {blockCounter} -> Id: {docCount} needs fixing    ->  Url: {uriText}");
                                    missCount++;
                                    execforDeletedMissmatch(uri, id);
                                }
                            }
                            catch (Exception error) {
                                // A failing check is counted and reported like a mismatch.
                                log.Error($"Error testing uri: {uri}", error);
                                log.Error($"Block: {blockCounter} -> Id: {docCount} error on check  ->  Url: {uriText}");
                                missCount++;
                                execforDeletedMissmatch(uri, id);
                            }

                            // Recorded after the check, so later descendants of this URI are
                            // skipped through Contains.
                            alreadyChecked.Add(uriText);
                        }
                        sw.Stop();
                        Console.WriteLine($"Block: {blockCounter,3} -> {docCount,5} of {total,5} -> DONE skipped: {skipCount,5}, reindex: {missCount,5}, took {sw.Elapsed.TotalSeconds.ToString("#0.00")}s");

                        //next scroll
                        response = _elasticClient.Scroll<ItemToIndex>("30m", scrollId);
                    }
                }
            }

            //cleanup
            if (!string.IsNullOrEmpty(scrollId)) {
                // Frees the server-side scroll context instead of waiting for the 30m timeout.
                _elasticClient.ClearScroll(c => c.ScrollId(scrollId));
            }
        }

        /// <summary>
        /// Formats the request as a console-style "POST index/_search" line followed by its JSON
        /// body. The index part is "_all" when the request targets all indices, otherwise a
        /// comma-joined list of names.
        /// </summary>
        string CreateQueryRequest(SearchRequest searchRequest) {
            ISearchRequest search = searchRequest;
            string index = search == null ? "_all" : search.Index.Match(
                first => "_all",
                second => second.Indices?.Select(i => i.Name).ToStringJoin(","));
            var mem = new MemoryStream();

            // The client's source serializer writes the request into memory; the bytes are decoded
            // as UTF-8.
            _elasticClient.SourceSerializer.Serialize(searchRequest, mem);
            var json = System.Text.Encoding.UTF8.GetString(mem.ToArray());
            return $"POST {index}/_search\r\n{json}";
        }

        /// <summary>
        /// Turns (field, order, unmapped type) tuples into FieldSort entries in the given order; a
        /// null array returns null.
        /// </summary>
        List<ISort> CreateSort(params (string Field, SortOrder Order, FieldType? UnmappedType)[] sorting) {
            if (sorting == null) {
                return null;
            }

            var ret = new List<ISort>(sorting.Length);
            foreach (var item in sorting) {
                ret.Add(new FieldSort {
                    Field = item.Field,
                    Order = item.Order,
                    UnmappedType = item.UnmappedType,
                });
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Picks a query by update mode, prints the total count, then reads all matching documents
        /// through a sliced, parallel scroll and returns how many were read. It blocks until the
        /// scroll completes or fails, and rethrows the failure on the calling thread. Read size
        /// defaults to twice bulkSizeDocument and write size to bulkSizeDocument.
        /// </summary>
        [SuppressMessage("Usage", "VSTHRD002:Avoid problematic synchronous waits", Justification = "<Pending>")]
        public int UpdateHashtags(UpdateHashTag updateMode = UpdateHashTag.UpgradeHashtags, int parallelism = 4, int numberOfSlices = 5, int sizeRead = 0, int sizeWrite = 0) {
            IndexName index = IndexName.ToLower();
            int docCount = 0;
            int lastOutputSecond = -1;
            HashSet<string> hashCheck = new HashSet<string>();

            //init
            if (sizeRead <= 0) {
                sizeRead = bulkSizeDocument * 2;
            }
            if (sizeWrite <= 0) {
                sizeWrite = bulkSizeDocument;
            }

            //log
            Console.WriteLine($"  sizeRead:       {sizeRead}");
            Console.WriteLine($"  sizeWrite:      {sizeWrite}");
            Console.WriteLine($"  parallelism:    {parallelism}");
            Console.WriteLine($"  numberOfSlices: {numberOfSlices}");

            //use cancellation token 
            using (var cts = new CancellationTokenSource()) {

                QueryBase query = null;
                // Default mode (UpgradeHashtags) selects documents with hashtags but no
                // allHashtags; UpdateExisting selects either field; All matches everything.
                switch (updateMode) {
                    case UpdateHashTag.All:
                        //update all
                        query = new Nest.MatchAllQuery();
                        break;
                    case UpdateHashTag.UpdateExisting:
                        //found hashtags or allHashtags
                        query = new Nest.ExistsQuery { Field = "hashtags" } || new Nest.ExistsQuery { Field = "allHashtags" };
                        break;
                    default:
                        //hashtags found, but no allHashtags
                        query = new Nest.ExistsQuery { Field = "hashtags" } && !new Nest.ExistsQuery { Field = "allHashtags" };
                        break;
                }

                if (log.IsDebugEnabled) {
                    var searchRequest = new Nest.SearchRequest(index) {
                        Query = query,
                        TrackTotalHits = true,
                    };
                    var queryText = CreateQueryRequest(searchRequest);
                    log.Debug($"Find documents to process:\r\n{queryText}");
                }

                //find the amount of all dociments
                var response = _elasticClient.Search<ItemToIndex>(td => td
                    .Index(index)
                    .Query(x => query)
                    .TrackTotalHits()
                );
                Console.WriteLine($"Total Count: {response.Total}");

                //start scrolling
                //https://www.elastic.co/guide/en/elasticsearch/reference/6.x/search-request-scroll.html
                var observableQuery = _elasticClient
                    .ScrollAll<ItemToIndex>("30m", numberOfSlices, sd => sd
                        .MaxDegreeOfParallelism(parallelism)
                        .Search(s => s
                            .Index(index)
                            .Query(x => query)),
                        cts.Token
                );

                var waitHandleRead = new ManualResetEvent(false);
                Exception exception = null;

                observableQuery.Subscribe(new ScrollAllObserver<ItemToIndex>(
                    onNext: scrollResponse => {
                        // Progress prints when the wall-clock second changes, so about once per
                        // second across slices.
                        if (lastOutputSecond != DateTime.Now.Second) {
                            lastOutputSecond = DateTime.Now.Second;
                            Console.WriteLine($"Total Count: {scrollResponse.SearchResponse.Total}, Slice: {scrollResponse.Slice}, Scroll: {scrollResponse.Scroll}");
                        }

                        // Slices call onNext concurrently, so the counter and set are changed only
                        // under this lock.
                        lock (hashCheck) {
                        foreach (var doc in scrollResponse.SearchResponse.Documents) {
                            // docCount and hashCheck are changed from the scroll callbacks under
                            // a lock on hashCheck.
                            docCount++;

                            //check unique folders
                            if (log.IsDebugEnabled) {
                                // File documents use itemUri without its last 19 characters as the
                                // key; other documents use the full itemUri.
                                var key = doc.ItemType == ItemType.File.ToString() ? (doc.ItemUri.Substring(0, doc.ItemUri.Length - 19)) : doc.ItemUri;
                                if (!hashCheck.Contains(key)) {
                                    hashCheck.Add(key);
                                }
                            }
                        }
                        }
                    },

                    onError: (exc) => {
                        log.Error(exc.ToString());
                        // Stored so the waiting thread can rethrow it after the handle is set.
                        exception = exc;
                        waitHandleRead.Set();
                    },

                    onCompleted: () => {
                        waitHandleRead.Set();
                        Console.WriteLine("Done");
                    }
                ));

                // Blocks until onCompleted or onError sets the handle.
                waitHandleRead.WaitOne();
                if (exception != null) {
                    throw exception;
                }
            }

            return docCount;
        }
        /// <summary>
        /// Collects hashtags from the body and every non-null Strings value into both sets, and
        /// from AllStrings values into the all set only. An empty result is returned as null, not
        /// an empty list.
        /// </summary>
        private void GetHashtagsforLeaf(ItemToIndex doc,
            out List<string> leaf,
            out List<string> all) {

            HashSet<string> setAll = new HashSet<string>();
            HashSet<string> setLeaf = new HashSet<string>();

            if (doc.Body != null) {
                doc.AppendHashTags(setAll, setLeaf, doc.Body);
            }

            foreach (var list in doc.Strings.Values) {
                foreach (var item in list) {
                    if (item == null) {
                        continue;
                    }
                    doc.AppendHashTags(setAll, setLeaf, item);
                }
            }

            foreach (var list in doc.AllStrings.Values) {
                foreach (var item in list) {
                    if (item == null) {
                        continue;
                    }
                    doc.AppendHashTags(setAll, item);
                }
            }

            leaf = setLeaf.Count > 0 ? setLeaf.ToList() : null;
            all = setAll.Count > 0 ? setAll.ToList() : null;
        }

        #region classes
        private partial class IndexItemFolder {
            public IndexItem IdxItem;
            public int AclId;
            public AllowedList Acl;
            public FormatInfo Format;
            public int? TreeFolderVisibilityChild;
            public List<string> Breadcrumb;
            public bool AnyDeleted;

            /// <summary>
            /// Builds an entry that carries only the item URI, without ACL, format or metadata.
            /// </summary>
            public static IndexItemFolder CreateForUri(ItemURI itemUri) {
                return new IndexItemFolder { IdxItem = new IndexItem { ItemUri = (string)itemUri } };
            }

            /// <summary>
            /// Creates any missing item or metadata lists, then appends ACL, type, status,
            /// breadcrumb, format and deleted fields to MetaDataLast. Acl and Format must be set.
            /// Each call appends again, so calling twice duplicates the entries.
            /// </summary>
            public IndexItem CreateIndexItem() {
                if (IdxItem == null) {
                    IdxItem = new IndexItem();
                }

                if (IdxItem.MetaDataLast == null) {
                    IdxItem.MetaDataLast = new List<NameValue>();
                }
                if (IdxItem.MetaDataParent == null) {
                    IdxItem.MetaDataParent = new List<NameValue>();
                }

                IdxItem.MetaDataLast.Add(new NameValue("allowedUsers", this.Acl.Users));
                IdxItem.MetaDataLast.Add(new NameValue("allowedGroups", this.Acl.Groups));
                IdxItem.MetaDataLast.Add(new NameValue("aclId", this.AclId));
                IdxItem.MetaDataLast.Add(new NameValue("itemType", ItemType.Folder.ToString()));
                IdxItem.MetaDataLast.Add(new NameValue("indexStatus", IndexStatus.Full.ToString()));
                IdxItem.MetaDataLast.Add(new NameValue("breadcrumb", this.BreadcrumbAsString));
                IdxItem.MetaDataLast.Add(new NameValue("formatId", this.Format.Id));
                IdxItem.MetaDataLast.Add(new NameValue("deleted", this.AnyDeleted));

                // browseGroup is written only when a visibility value was found.
                if (this.TreeFolderVisibilityChild.HasValue) {
                    IdxItem.MetaDataLast.Add(new NameValue("browseGroup", TreeFolderVisibilityChild));
                }

                return IdxItem;
            }

            /// <summary>
            /// Joins the breadcrumb with "/", so ["a", "b"] gives "a/b"; a null list gives an empty
            /// string.
            /// </summary>
            public string BreadcrumbAsString
            {
                get
                {
                    if (this.Breadcrumb == null)
                        return "";

                    return string.Join("/", this.Breadcrumb);
                }
            }

        }
        #endregion
    }
}
