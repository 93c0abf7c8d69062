/*
 * Sets up one indexing worker that writes items into an Elasticsearch index, and builds the
 * settings and mapping that index needs. The constructor loads the archive configuration and takes
 * its caches either from the supplied manager or from new instances bound to the default archive's
 * database. It then sets up performance counters and makes a first connection check. Static
 * helpers build the create-index request (compression, field limit, a lowercase normalizer and a
 * path-style analyzer for item URIs) and the put-mapping request that merges searchable text into
 * the combined "ipAll" field. CreateIndexScript renders both requests as text without contacting a
 * server, while CreateIndexIfNotExisting sends them to a live cluster.
 */
namespace inPoint.Fulltext
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Elasticsearch.Net;
    using inPoint.Fulltext.API;
    using inPoint.Fulltext.Config;
    using log4net;
    using Nest;
    using Nornenia.Archive;
    using static Nornenia.NorneniaStopWatch;

    public partial class IndexerWorker
    {
        /// <summary>
        /// Public analyzer name. When CreateIndexRequest is given this name, compared
        /// case-insensitively, it passes true to the Analyzer_inPoint_DE_EN and
        /// Filter_inPoint_DE_EN extensions so the analyzer's definitions are written into the index
        /// settings. For any other analyzer name, such as "standard", it passes false.
        /// </summary>
        public const string Analyzer_inPoint_DE_EN = "inPoint_DE_EN";
        /// <summary>
        /// These names link the index settings to the mapping. The keyword subfields refer to the
        /// normalizer by its name, and the ItemUri analyzer is put together from the tokenizer and
        /// char filter that carry the names below.
        /// </summary>
        internal const string Normalizer_LowerCase = "normalizer_lowercase";
        internal const string Analyzer_ItemUri = "analyzer_itemuri";
        internal const string Tokenizer_ItemUri = "tokenizer_itemuri";
        internal const string Mapping_ItemUri = "mapping_itemuri";

        /// <summary>
        /// Accepts lowercase letters, digits and dot as the first character, followed by 2 to 254
        /// characters from a-z, 0-9, "_", ".", "+" and "-", so a valid name is 3 to 255 characters
        /// long. For example "inpoint_docs" matches, while "Inpoint" and "_docs" do not, so callers
        /// lowercase the name before testing it. Each read builds a new Regex.
        /// </summary>
        public static Regex ValidIndexNameRegEx { get { return new Regex(@"^[a-z0-9.][a-z0-9_.+-]{2,254}$"); } }

        /// <summary>
        /// Generic logger that is used only until the constructor replaces it with one whose name
        /// ends in the configured worker name; the stopwatch logger below is handled the same way.
        /// </summary>
        private ILog log = LogManager.GetLogger("inPoint.Fulltext.IndexerWorker");

        private SwLog swLog = new SwLog("inPoint.Fulltext.IndexerWorker");

        private Config.Indexer config;

        private CancellationTokenSource cancellationToken;

        /// <summary>
        /// All worker used for indexing
        /// </summary>
        private List<Thread> worker;

        private int activeWorker;

        private ManualResetEvent evtShutdownDone;

        /// <summary>
        /// Taken from config.MaxWorker in the constructor.
        /// </summary>
        private int maxWorker; // worker count

        /// <summary>
        /// The Day default and the two bulk sizes below are overwritten by the constructor with the
        /// values in the configuration.
        /// </summary>
        private DateTimeResolution dtResolution = DateTimeResolution.Day;

        private WorkerManager manager;

        private Fulltext.FileToText.FileToTextManager _fileToText;

        private AclCache _aclCache;

        private FormatCache _formatCache;

        private HierarchyTableCache _tableCache;

        private UserDisplayNameCache _userDisplayNameCache;

        /// <summary>
        /// Unlike the other caches, this one is created per worker and is never taken from the
        /// manager.
        /// </summary>
        private TreeFolderVisibilityCache _visibility = new TreeFolderVisibilityCache();

        private NorneniaConfigSection.Archive _defaultArchive;

        private INorneniaArchive _paa = null;

        private int bulkSizeFolder = 100;

        private int bulkSizeDocument = 200;

        private ElasticClient _elasticClient;

        private object _initElasticSearch = new object();

        /// <summary>
        /// Always allocated by the constructor, but Init is only called when a manager is present.
        /// </summary>
        private inPointPerformanceCounter _perfCount = null;

        public IndexerWorker(string configFile, Config.Indexer config, WorkerManager manager, bool allowLateConnect = true)
        {
            // The configuration file is loaded here independently of the manager, so a worker that
            // has a manager still reads its own archive list.
            var pConfig = Nornenia.Config.NorneniaConfigLoader<NorneniaConfigSection>.LoadFromFile(configFile);
            // The archive whose id equals defaultArchive is preferred. If no archive has that id,
            // the first archive is used, and if the list is empty the next check throws.
            _defaultArchive = pConfig.archives.FindById((int)pConfig.defaultArchive);
            if (_defaultArchive == null)
            {
                _defaultArchive = (pConfig.archives.Count > 0) ? pConfig.archives[0] : null;
            }

            if (_defaultArchive == null)
            {
                throw new ArgumentException($"The config file '{configFile}' does not contain a section of 'NorneniaConfigSection' or it does not contain any archives");
            }

            // With a manager, the worker reuses the manager's shared text extraction and caches.
            // Without one, it builds private instances from the default archive's connection
            // string, schema and database type.
            if (manager != null)
            {
                _fileToText = manager.FileToText;
                _aclCache = manager.AclCache;
                _formatCache = manager.FormatCache;
                _tableCache = manager.TableCache;
                _userDisplayNameCache = manager.UserDisplayCache;
            }
            else
            {
                var connectionString = _defaultArchive.MakeConnectionString();
                _fileToText = new FileToText.FileToTextManager(configFile, false);
                _aclCache = new AclCache(connectionString, _defaultArchive.dbScheme, _defaultArchive.dbType);
                _formatCache = new FormatCache(connectionString, _defaultArchive.dbScheme, _defaultArchive.dbType);
                _tableCache = new HierarchyTableCache(connectionString, _defaultArchive.dbScheme, _defaultArchive.dbType, configFile);
                _userDisplayNameCache = new UserDisplayNameCache(connectionString, _defaultArchive.dbScheme, _defaultArchive.dbType);
            }

            cancellationToken = new CancellationTokenSource();
            // The logger and stopwatch logger are renamed per worker. For example, a config named
            // "Docs" logs under "inPoint.Fulltext.IndexerWorker.Docs".
            log = LogManager.GetLogger("inPoint.Fulltext.IndexerWorker." + config.Name);
            swLog = new SwLog("inPoint.Fulltext.IndexerWorker." + config.Name);
            this.Name = config.Name;
            this.maxWorker = config.MaxWorker;
            this.dtResolution = config.TimeResolution;
            this.bulkSizeDocument = config.BulkSizeDocument;
            this.bulkSizeFolder = config.BulkSizeFolder;

            // IndexName and IndexUrl read from this stored config instead of copying the values.
            this.config = config;
            this.manager = manager;
            worker = new List<Thread>();
            _perfCount = new inPointPerformanceCounter();
            // The counter instance name joins manager and worker names with an underscore. For
            // example, manager "Main" with worker "Docs" gives "Main_Docs". If Init returns false,
            // a warning is logged; if it throws, an error is logged. The counters are reset only
            // after Init succeeds.
            if (manager != null)
            {
                try
                {
                    if (_perfCount.Init(this.manager.Name + "_" + this.Name) == false)
                    {
                        this.log.Warn("Performance counter are not installed and will be disabled!");
                    }
                    else
                    {
                        _perfCount.ResetCounter();
                    }
                }
                catch (Exception ex)
                {
                    this.log.Error($"Error during init of performance counter => it will be disabled!\r\n{ex}");
                }
            }
            else
            {
                // performance count is disabled
                this.log.Info("Performance counter are disabled, when not indexing!");
            }

            // With allowLateConnect true, a failed connection only logs a warning and the worker
            // is still built, so FlushIndex can connect later. With false, the exception is
            // rethrown and construction fails.
            try
            {
                ConnectAndCheckElasticSearch(false);
            }
            catch (Exception ex)
            {
                if (allowLateConnect == false)
                {
                    throw;
                }

                this.log.Warn("Connection not working, try again later.", ex);
            }
        }

        public string Name { get; set; }

        public string IndexName { get { return this.config.IndexName; } }

        public string IndexUrl { get { return this.config.IndexUrl; } }

        /// <summary>
        /// Any exception that is not a PipelineException becomes null after the cast and is
        /// therefore reported as not broken.
        /// </summary>
        private bool IsConnectionBroken(Exception ex)
        {
            return IsConnectionBroken(ex as PipelineException);
        }

        private bool IsConnectionBroken(PipelineException esEx)
        {
            if (esEx == null)
            {
                return false;
            }

            // These six failure reasons are treated as a lost or unreachable cluster, and any
            // other failure reason returns false.
            switch (esEx.FailureReason)
            {
                case PipelineFailure.BadResponse:
                case PipelineFailure.SniffFailure:
                case PipelineFailure.CouldNotStartSniffOnStartup:
                case PipelineFailure.MaxTimeoutReached:
                case PipelineFailure.MaxRetriesReached:
                case PipelineFailure.NoNodesAttempted:
                    {
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Flush the index hard
        /// </summary>
        public void FlushIndex()
        {
            // If no client exists yet, a connection is attempted now with true as the argument,
            // which covers a constructor that only logged a failed connection.
            if (_elasticClient == null)
            {
                ConnectAndCheckElasticSearch(true);
            }

            // The name is lowercased because Elasticsearch index names must be lowercase, the same
            // rule ValidIndexNameRegEx checks.
            IndexName indexName = this.IndexName.ToLower();
            var flushResponse = _elasticClient.Indices.Flush(indexName);
        }

        /// <summary>
        /// Creates the mapping for a index
        /// </summary>
        /// <param name="indexName">Name of the index</param>
        /// <param name="analyzer">Name of the analyzer to use.</param>
        /// <returns>MappingCallback that can be used in IndexRequest</returns>
        private static Func<PutMappingDescriptor<ItemToIndex>, IPutMappingRequest> CreateMappingRequest(IndexName indexName, string analyzer = "standard")
        {
            // AutoMap first infers fields from ItemToIndex, and the explicit Properties then
            // replace those entries. Body and Breadcrumb are not indexed themselves but are copied
            // into "ipAll", so their text can only be found through "ipAll", which is analyzed
            // with the given analyzer. ShareName is indexed as text, copied to "ipAll", and given
            // exact and lowercase keyword subfields that skip values longer than 256 characters.
            // ItemUri uses the path analyzer with fielddata enabled. Both hashtag fields are
            // keywords with a lowercase "lower" subfield, and dynamic templates for the same
            // analyzer are appended at the end.
            return (PutMappingDescriptor<ItemToIndex> m) => m
                                                            .AutoMap()
                                                            .Index(indexName)
                                                            .Properties(ps => ps
                                                                              // Folgende Felder kommen in das ipAll Feld
                                                                              .Text(t =>
                                                                                        t.Name("ipAll")
                                                                                            .Store(false)
                                                                                            .Index(true)
                                                                                            .Fields(ff => ff)
                                                                                            .Analyzer(analyzer)
                                                                              )
                                                                              .Text(t => t
                                                                                         .Name(e => e.Body)
                                                                                         .Store(false)
                                                                                         .Index(false)
                                                                                         .CopyTo(c => c.Field("ipAll"))
                                                                                         .Fields(ff => ff)
                                                                                         .Analyzer(analyzer)
                                                                              )
                                                                              .Text(t => t
                                                                                        .Name(e => e.ItemUri)
                                                                                        .Store(false)
                                                                                        .Index(true)
                                                                                        .Analyzer(Analyzer_ItemUri)
                                                                                        .Fields(ff => ff)
                                                                                        .Fielddata(true))
                                                                              .Text(t => t
                                                                                        .Name(e => e.ElementType)
                                                                                        .Store(true)
                                                                                        .Index(false)
                                                                                        .Fields(ff => ff)
                                                                              )
                                                                              .Text(t => t
                                                                                             .Name(e => e.Breadcrumb)
                                                                                             .Store()
                                                                                             .Index(false)
                                                                                             .Fields(ff => ff)
                                                                                             .CopyTo(c => c.Field("ipAll"))
                                                                              )
                                                                              .Text(t => t
                                                                                         .Name(e => e.ShareName).Analyzer(analyzer)
                                                                                         .Store()
                                                                                         .Index(true)
                                                                                         .Fields(ff => ff
                                                                                                       .Keyword(k => k.Name("keyword").IgnoreAbove(256))
                                                                                                       .Keyword(k => k.Name("keywordLower").IgnoreAbove(256).Normalizer(Normalizer_LowerCase))

                                                                                         )
                                                                                         .CopyTo(c => c.Field("ipAll"))
                                                                                  )
                                                                              .Keyword(t => t
                                                                                            .Name(e => e.Hashtags)
                                                                                            .Index(true)
                                                                                            .Fields(ff => ff
                                                                                                      .Keyword(k => k.Name("lower").Normalizer(Normalizer_LowerCase).Index(true))))

                                                                              .Keyword(t => t
                                                                                         .Name(e => e.AllHashtags)
                                                                                         .Index(true)
                                                                                         .Fields(ff => ff
                                                                                                   .Keyword(k => k.Name("lower").Normalizer(Normalizer_LowerCase).Index(true))))
                                                            )
                                                            .CreateDynamicTemplates(analyzer);
        }

        /// <summary>
        /// Returns a callback rather than a finished request, so the same definition can be applied
        /// to a fresh descriptor when building a script or sent through the client against a live
        /// index.
        /// </summary>
        private static Func<CreateIndexDescriptor, ICreateIndexRequest> CreateIndexRequest(IndexName indexName, string analyzer)
        {
            // Decides whether the custom analyzer and filter definitions are included, based on
            // the rule described at Analyzer_inPoint_DE_EN.
            bool addAnalyzer = string.Equals(analyzer, Analyzer_inPoint_DE_EN, StringComparison.InvariantCultureIgnoreCase);
            // best_compression trades CPU for smaller segments, and the field limit is raised to
            // 15000 because dynamic templates can produce many fields. The ItemUri analyzer first
            // runs the mapping char filter, which turns the marker texts into backslash
            // separators, and then the backslash path tokenizer. For example, "a@eid=12|b" becomes
            // "a\12\b" and yields the tokens "a", "a\12" and "a\12\b", so any prefix of an item
            // URI can be searched.
            return (c) => c
                         .Settings(s => s
                                            // Bestes Kompressionsverfahren aktivieren
                                            .Setting("index.codec", "best_compression")
                                            .Setting("index.mapping.total_fields.limit", 15000)

                                            // Indizierung konfigurieren
                                            .Analysis(analysis => analysis
                                                                      .Normalizers(n => n.Custom(Normalizer_LowerCase, lc => lc.Filters("lowercase")))
                                                                      .Analyzers(a => a
                                                                                      .Custom(Analyzer_ItemUri, al => al
                                                                                                                      .Tokenizer(Tokenizer_ItemUri)
                                                                                                                      .CharFilters(Mapping_ItemUri)
                                                                                                                 )
                                                                                      .Analyzer_inPoint_DE_EN(addAnalyzer))
                                                                      .Tokenizers(t => t.PathHierarchy(Tokenizer_ItemUri, p => p.Delimiter('\\')))
                                                                      .Filter_inPoint_DE_EN(addAnalyzer)
                                                                      .CharFilters(charFilter => charFilter
                                                                                                     .Mapping(Mapping_ItemUri, eidMap => eidMap.Mappings(Mapping_ItemUriParameter)))
                                            ));
        }

        internal static string[] Mapping_ItemUriParameter { get { return new string[] { "@eid= => \\\\", "@eidLink= => \\\\", "@path= => \\\\", "| => \\\\" }; } }

        /// <summary>
        /// Serializes with serialization of the client and appends it to a URL call.
        /// </summary>
        /// <param name="elasticClient"></param>
        /// <param name="url"></param>
        /// <param name="irequest"></param>
        /// <returns></returns>
        private static string SaveRequest(ElasticClient elasticClient, string url, object irequest)
        {
            // The request object is serialized without indentation into memory, decoded as UTF-8
            // and placed under the URL line. The result has the form "PUT name" followed by the
            // JSON body on the next line.
            MemoryStream ms = new MemoryStream();
            elasticClient.SourceSerializer.Serialize(irequest, ms, SerializationFormatting.None);
            string requestText = Encoding.UTF8.GetString(ms.ToArray());
            return url + "\r\n" + requestText;
        }

        /// <summary>
        /// Erstellt ein Skript das den angegebenen Index anlegt.
        /// </summary>
        /// <param name="indexName">Name des Index</param>
        /// <returns></returns>
        public static string CreateIndexScript(string indexName, string analyzer = "standard")
        {
            // The name is lowercased before validation, so "MyIndex" passes as "myindex", and the
            // script always uses the lowercase name.
            indexName = indexName.ToLower();
            IndexName indexName2 = indexName;
            if (!ValidIndexNameRegEx.IsMatch(indexName))
            {
                throw new ArgumentException("The name of the index is not valid: '" + indexName + "'", nameof(indexName));
            }

            // A client with default settings is used only to serialize the requests here; nothing
            // is sent to a server.
            var client = new ElasticClient();
            // Both request builders are invoked on new descriptors for the same name, which yields
            // the concrete request objects to serialize.
            ICreateIndexRequest createRequest = CreateIndexRequest(indexName2, analyzer)(new CreateIndexDescriptor(indexName2));
            IPutMappingRequest mapRequest = CreateMappingRequest(indexName2, analyzer)(new PutMappingDescriptor<ItemToIndex>(indexName2));

            StringBuilder sb = new StringBuilder();
            // The create request comes before the mapping request because a mapping can only be
            // put on an index that already exists. A blank line separates the two requests.
            sb.AppendLine(SaveRequest(client, "PUT " + indexName2.Name, createRequest));
            sb.AppendLine();
            sb.AppendLine(SaveRequest(client, "PUT " + indexName2.Name + "/_mapping", mapRequest));

            return sb.ToString();
        }

        private void CreateIndexIfNotExisting(ElasticClient elasticClient, string indexName, string analyzer)
        {
            // The lowercase name is used for the existence check, the create call and the mapping
            // call.
            IndexName indexName2 = indexName.ToLower();

            // An index that already exists is never created again, and its settings are not
            // touched.
            if (!elasticClient.Indices.Exists(Indices.Index(indexName2)).Exists)
            {
                try
                {
                    var createRequest = CreateIndexRequest(indexName, analyzer);
                    // The index must exist before the mapping is sent, which is why the create
                    // call comes first.
                    elasticClient.Indices.Create(indexName2, createRequest);
                    var mapRequest = CreateMappingRequest(indexName2, analyzer);
                    elasticClient.Map<ItemToIndex>(mapRequest);
                }
                catch (ElasticsearchClientException ex)
                {
                    // Another process may create the index between the existence check and the
                    // create call. If the cluster reports "resource_already_exists_exception" as a
                    // known error, the method returns without sending the mapping.
                    if (ex.Response.SuccessOrKnownError && ex.Message.Contains("resource_already_exists_exception"))
                    {
                        return;
                    }

                    // Any other client error is passed on to the caller.
                    throw ex;
                }
            }
            else
            {
                // For an existing index, only EnsureItemUriMapping runs, with the same lowercase
                // name and analyzer.
                EnsureItemUriMapping(elasticClient, indexName2, analyzer);
            }
        }
    }
}
