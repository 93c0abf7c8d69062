/*
 * Keeps an Elasticsearch index and its mappings ready and drains the IP_FULLTEXT_QUEUE table with
 * background worker threads. EnsureItemUriMapping reads the current mapping of several fields in
 * one request and adds or changes only those that lack the expected type. For the itemUri
 * analyzer's char filter it closes the index, updates the settings and reopens it. DoWork claims
 * queue rows per configured source by adding 1000 to their STATUS and reads them back as
 * QueueItems. It hands each item to the per-item DoWork overload, then flushes the index writer
 * and commits the processed items before committing the input transaction. The worker list,
 * cancellationToken, activeWorker and evtShutdownDone are shared between StartWorker, StopWorker
 * and the worker threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest;
using Elasticsearch.Net;
using System.Threading;
using Nornenia.License;
using inPoint.Fulltext.Config;
using System.Runtime.InteropServices;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System.Data;
using inPoint.Fulltext.API;
using static Nornenia.Archive.NorneniaConfigSection;
using Nornenia.Archive.API;
using Nornenia.Archive;

namespace inPoint.Fulltext
{
    public partial class IndexerWorker
    {
        #region Index Mapping
        /// <summary>
        /// Every check below uses the index name returned by the field-mapping response, not the
        /// indexName argument. Each field that lacks the expected mapping gets its own put-mapping
        /// call.
        /// </summary>
        internal static void EnsureItemUriMapping(ElasticClient esClient, IndexName indexName, string analyzer)
        {
            //Ensure itemUri field properties
            Fields fields = "itemUri";
            // All listed fields are fetched in a single GetFieldMapping request.
            fields.And("browseGroup", "geoPoint", "allGeoPoint", "allGeoArea", "geoArea", "geoRaster", "allGeoRaster", "allHashtags", "linkId");
            var getFieldResponse = esClient.Indices.GetFieldMapping<ItemToIndex>(fields, f => f.Index(indexName));
            // Only the first returned index is examined and updated. With an empty response the
            // default KeyValuePair has a null Key, so nothing is changed.
            IndexName idxName = getFieldResponse.Indices.FirstOrDefault().Key;
            if (idxName != null)
            {
                var itemUriField = getFieldResponse.GetMapping(idxName, "itemUri") as ITextProperty;
                // A missing mapping, a mapping that is not a text property, or Fielddata null or
                // false all lead to remapping itemUri with fielddata enabled.
                if (itemUriField?.Fielddata != true)
                {
                    esClient.Map<ItemToIndex>(m => m.Index(idxName).Properties(p => p.Text(t => t.Name(e => e.ItemUri).Store(false).Index().Analyzer(Analyzer_ItemUri).Fields(ff => ff).Fielddata())));
                }
                // Keeps the trimmed left side of each "from=>to" rule, so an entry "a => b" yields
                // "a".
                var replaceText = Mapping_ItemUriParameter.Select(x => x.Split(new[] { "=>" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim());
                AnalyzeResponse resp = null;
                try
                {
                    // Joins all left sides with "x" and runs them through the itemUri analyzer.
                    // When the char filter is applied, no resulting token should still contain one
                    // of them. Any exception is swallowed and leaves resp null.
                    resp = esClient.Indices.Analyze((a) => a.Index(indexName).Analyzer(Analyzer_ItemUri).Text(new string[] { string.Join("x", replaceText) }));
                }
                catch (Exception) { }
                // A failed analysis or any token still holding an unreplaced source string means
                // the char filter must be (re)installed.
                if (resp == null || resp.Tokens.Any(t => replaceText.Any(r => t.Token.Contains(r))))
                {//analyzer properties were changed

                    //CREATE ANALYZER FOR itemUri
                    //Close index
                    var info = esClient.Indices.Close(idxName, d => d.Timeout(new Nest.Time(10, Nest.TimeUnit.Minute)).MasterTimeout(new Nest.Time(10, Nest.TimeUnit.Minute)));
                    //Apply new solution analysis settings
                    var count = esClient.Indices.UpdateSettings(idxName, u =>
                                    u.IndexSettings(s => s.Analysis
                                    (a => a.CharFilters(charFilter => charFilter.Mapping(Mapping_ItemUri, eidMap => eidMap.Mappings(Mapping_ItemUriParameter))
                                ))));
                    //Open index
                    esClient.Indices.Open(idxName, d => d.Timeout(new Nest.Time(10, Nest.TimeUnit.Minute)).MasterTimeout(new Nest.Time(10, Nest.TimeUnit.Minute)));
                }

                // browseGroup is remapped as an integer unless it is already some number type.
                if (!(getFieldResponse.GetMapping(idxName, "browseGroup") is INumberProperty))
                {
                    esClient.Map<ItemToIndex>(m => m.Index(idxName).Properties(p => p.Number(t => t.Name(e => e.BrowseGroup).Type(NumberType.Integer).Store(false).Index().Fields(ff => ff))));
                }

                var geoPointPropAll = getFieldResponse.GetMapping(idxName, "allGeoPoint") as GeoPointProperty;
                var geoPointProp = getFieldResponse.GetMapping(idxName, "geoPoint") as GeoPointProperty;
                var geoShapePropAll = getFieldResponse.GetMapping(idxName, "allGeoArea") as GeoShapeProperty;
                var geoShapeProp = getFieldResponse.GetMapping(idxName, "geoArea") as GeoShapeProperty;
                // If any of the four geo fields lacks its geo point or geo shape mapping, the
                // dynamic templates built with the given analyzer are applied again.
                if (geoPointPropAll == null || geoPointProp == null || geoShapePropAll == null || geoShapeProp == null)
                {
                    esClient.Map<ItemToIndex>(m => IndexExtension.CreateDynamicTemplates(m.Index(idxName), analyzer));
                }

                if (!(getFieldResponse.GetMapping(idxName, "allGeoRaster") is IKeywordProperty))
                {
                    esClient.Map<ItemToIndex>(m => m.Index(idxName).Properties(p => p.Keyword(t => t.Name(e => e.AllGeoRaster).Store(false).Index().Fields(ff => ff))));
                }
                if (!(getFieldResponse.GetMapping(idxName, "geoRaster") is IKeywordProperty))
                {
                    esClient.Map<ItemToIndex>(m => m.Index(idxName).Properties(p => p.Keyword(t => t.Name(e => e.GeoRaster).Store().Index().Fields(ff => ff))));
                }
                // allHashtags gets a "lower" subfield using Normalizer_LowerCase, so hashtags can
                // also be matched case-insensitively.
                if (!(getFieldResponse.GetMapping(idxName, "allHashtags") is KeywordProperty))
                {
                    esClient.Map<ItemToIndex>(m => m.Index(idxName).Properties(p => p.Keyword(t => t.Name(e => e.AllHashtags).Index().Fields(ff => ff.Keyword(k => k.Name("lower").Normalizer(Normalizer_LowerCase).Index())))));
                }
                if (!(getFieldResponse.GetMapping(idxName, "linkId") is NumberProperty))
                {
                    esClient.Map<ItemToIndex>(m => m.Index(idxName).Properties(p => p.Number(t => t.Name(e => e.LinkId).Index().Store(false).Fields(ff => ff).Type(NumberType.Integer))));
                }
            }
        }
        #endregion

        #region Connect IndexServer
        private ElasticClient ConnectElasticClient()
        {
            // IndexUrl holds one or more ';'-separated node URLs, each of which must parse as a
            // Uri. The default index is lowercased because Elasticsearch index names must be
            // lowercase; ThrowExceptions turns failed calls into exceptions.
            var cs = new ConnectionSettings(new SniffingConnectionPool(IndexUrl.Split(';').Select(s => new Uri(s))))
                .DefaultIndex(IndexName?.ToLower())
                .EnableHttpCompression()
                .ThrowExceptions();

            var user = config.IndexUser;
            var pwd = config.IndexPassCleartext;
            // Basic authentication is added as soon as either the user or the password is
            // non-empty.
            if (!string.IsNullOrEmpty(user) || !string.IsNullOrEmpty(pwd))
            {
                cs = cs.BasicAuthentication(user, pwd);
            }

            return new ElasticClient(cs);
        }
        #endregion

        #region GetNorneniaArchive
        private INorneniaArchive GetNorneniaArchive()
        {
            // The first call resolves the fixed system user and opens a raw archive connection.
            // Later calls return that cached instance.
            if (_paa != null)
            {
                return _paa;
            }
            PAUser user = NorneniaArchiveAccessInt.Single.GetUserByName("sysfulltext@ip");
            INorneniaArchive paa = NorneniaArchiveAccessInt.Single.ConnectRaw(user, Environment.MachineName, 0);
            _paa = paa;
            return paa;
        }
        #endregion

        #region Thread Operations
        public void StartWorker()
        {
            // Locking the worker list keeps concurrent starts from creating duplicate threads. The
            // loop only tops up to maxWorker, so with 2 running threads and maxWorker 4 it creates
            // indexes 2 and 3.
            lock (worker)
            {
                evtShutdownDone = new ManualResetEvent(false);
                for (int i = worker.Count; i < maxWorker; i++)
                {
                    var w = CreateWorker(i);
                    worker.Add(w);
                }
            }
        }

        private Thread CreateWorker(int idx)
        {
            // Background threads do not keep the process alive at exit. The index is passed as the
            // start argument, and a Name of "Main" with index 7 gives "Worker_Main_007".
            var t = new Thread(WorkerThreadFunction);
            t.IsBackground = true;
            t.Name = string.Format("Worker_{0}_{1:000}", Name, idx);
            t.Priority = ThreadPriority.BelowNormal;
            t.Start(idx);

            return t;
        }

        public void StopWorker()
        {
            //If there are running workers, wait for them to finish...
            evtShutdownDone = new ManualResetEvent(false);
            // Cancelling tells running workers to stop. The call blocks on the new event only
            // while activeWorker is above zero; otherwise it returns immediately.
            cancellationToken.Cancel();
            if (activeWorker > 0)
            {
                evtShutdownDone.WaitOne();
            }
        }
        #endregion

        #region DoWork
        /// <summary>
        /// Returns true when any source had rows claimed or forced, and false when cancellation
        /// interrupts item processing. With forceIds, exactly those queue IDs are processed without
        /// claiming.
        /// </summary>
        public bool DoWork(long[] forceIds = null)
        {
            bool processed = false;
            try
            {
                // Paired with DecrementWorker in the finally block, so the counter stays balanced
                // even when an exception escapes.
                _perfCount.IncrementWorker();
                foreach (var source in config.Source)
                {
                    // Two separate connections, each with its own transaction: the input pair
                    // claims and reads queue rows, and both pairs are handed to the per-item work
                    // through SharedDBCommand.
                    using (var cnInput = Nornenia.DB.DBAccess.ConnectNorneniaDB(_defaultArchive.MakeConnectionString(), _defaultArchive.dbType))
                    using (var cnOutput = Nornenia.DB.DBAccess.ConnectNorneniaDB(_defaultArchive.MakeConnectionString(), _defaultArchive.dbType))
                    using (var inputTrans = cnInput.BeginTransaction())
                    using (var outputTrans = cnOutput.BeginTransaction())
                    using (var dbCommand = new SharedDBCommand(cnInput, inputTrans, cnOutput, outputTrans))
                    {
                        var affectedQItemCount = 0;
                        if (forceIds == null)
                        {
                            using (var dbCmd = cnInput.CreateCommand(inputTrans))
                            {
                                // Claims work by adding 1000 to STATUS for rows below 1000, so
                                // status 3 becomes 1003 and other workers skip it. MSSQL limits
                                // the batch with TOP(PacketSize) and skips rows locked by others
                                // via READPAST; Oracle limits with ROWNUM<PacketSize, which allows
                                // at most PacketSize-1 rows.
                                dbCmd.CommandText = string.Format("UPDATE{0} {1}.IP_FULLTEXT_QUEUE {2}SET STATUS=STATUS+{3} WHERE STATUS<{4}{5}{6}",
                                    cnInput.IsMSSQL ? string.Format(" TOP ({0})", config.PacketSize) : string.Empty,
                                    _defaultArchive.dbScheme,
                                    cnInput.IsMSSQL ? "WITH(READPAST,ROWLOCK) " : string.Empty,
                                    1000,
                                    1000,
                                    source.GetWhereLimitation(),
                                    cnInput.IsOracle ? string.Format(" AND ROWNUM<{0}", config.PacketSize) : string.Empty);
                                // The affected row count decides whether anything is read back;
                                // zero skips straight to the flush and commit.
                                affectedQItemCount = dbCmd.ExecuteNonQuery().ConvertValue(0);
                            }
                        }
                        else
                        {
                            // Forced IDs skip the claim step, so their count is simply the array
                            // length.
                            affectedQItemCount = forceIds.Length;
                        }

                        if (affectedQItemCount > 0)
                        {
                            processed = true;
                            List<QueueItem> queueItems = new List<QueueItem>();
                            using (var dbCmd = cnInput.CreateCommand(inputTrans))
                            {
                                if (forceIds == null)
                                {
                                    // Selects every row of the source in the claimed range 1000 to
                                    // 1999, not only the rows claimed by the UPDATE above.
                                    dbCmd.CommandText = string.Format("SELECT ID,TENANT_ID,STATUS,FT_ITEMURI,ACTION,ACTION_DATA,REQUEST_DATE,RETRY,MINDOCID,MAXDOCID,INDEXED_ON FROM {0}.IP_FULLTEXT_QUEUE {1}WHERE STATUS BETWEEN {2} AND {3}{4}",
                                        _defaultArchive.dbScheme,
                                        cnInput.IsMSSQL ? "WITH(READPAST,ROWLOCK) " : string.Empty,
                                        1000,
                                        1999,
                                        source.GetWhereLimitation());
                                }
                                else
                                {
                                    // The forced path selects by ID only, with no status filter,
                                    // still restricted by the source's where clause.
                                    dbCmd.CommandText = string.Format("SELECT ID,TENANT_ID,STATUS,FT_ITEMURI,ACTION,ACTION_DATA,REQUEST_DATE,RETRY,MINDOCID,MAXDOCID,INDEXED_ON FROM {0}.IP_FULLTEXT_QUEUE {1}WHERE ID IN ({2}){3}",
                                        _defaultArchive.dbScheme,
                                        cnInput.IsMSSQL ? "WITH(READPAST,ROWLOCK) " : string.Empty,
                                        cnInput.GetListConditionForIN<long>(inputTrans, _defaultArchive.dbScheme, forceIds, DbType.Int64),
                                        source.GetWhereLimitation());
                                }

                                using (IDataReader reader = dbCmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Ordinals follow the SELECT column order. Status modulo
                                        // 1000 strips the claim offset, so 1003 is read back as 3.
                                        QueueItem qItem = new QueueItem(reader.ConvertValue(0, 0L), reader.ConvertValue(1, 1), reader.ConvertValue(3, string.Empty))
                                        {
                                            Status = (IndexStatus)(reader.ConvertValue(2, 0) % 1000),
                                            Action = (IndexAction)reader.ConvertValue(4, 0),
                                            ActionData = inPoint.Fulltext.API.IndexActionData.FromJsonString(reader.ConvertValue(5, ""), false),
                                            RequestDate = reader.ConvertValue(6, DateTime.MinValue),
                                            Retry = reader.ConvertValue(7, 0),
                                            MinDOCID = reader.ConvertValue(8, string.Empty),
                                            MaxDOCID = reader.ConvertValue(9, string.Empty),
                                            IndexedOn = reader.ConvertValue(10, DateTime.MinValue),
                                        };
                                        // The source is resolved per item from its tenant and URI,
                                        // independent of the source this outer loop is processing.
                                        qItem.Source = config.FindSource(qItem.TenantId, qItem.FTItemUri);
                                        queueItems.Add(qItem);
                                    }
                                }
                            }
                            foreach (var qItem in queueItems)
                            {
                                // Cancellation is checked between items; returning here leaves the
                                // using blocks without the flush, CommitProcessedQItems or
                                // inputTrans.Commit.
                                if (cancellationToken.IsCancellationRequested) return false;

                                using (var sw = new Nornenia.NorneniaStopWatch(swLog, "DoWork", qItem.FTItemUri, qItem.Id))
                                {
                                    DoWork(qItem, cnInput, inputTrans, dbCommand);
                                }
                            }
                        }
                        // Runs for every source, even when nothing was claimed: the pending index
                        // writes are flushed first, then processed queue items are committed, and
                        // the input transaction commits last.
                        WriteItemToIndex(dbCommand, null);
                        CommitProcessedQItems(dbCommand, true);
                        inputTrans.Commit();
                    }
                }
                return processed;
            }
            finally
            {
                _perfCount.DecrementWorker();
            }
        }

        private void PerfCount_AddItem(QueueItem qItem, IndexStatus status)
        {
            // Items whose URI carries an EID or that have a MinDOCID count as documents; all
            // others count as folders.
            if(qItem.SimpleUri.HasEid || qItem.MinDOCID != null)
                _perfCount.IncDocument(status);
            else
                _perfCount.IncFolder(status);
        }

        #endregion
    }
}
