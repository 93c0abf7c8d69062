/*
 * Builds and runs Elasticsearch searches over the full-text index through NEST and turns hits and
 * aggregations into result objects. Each public search starts from CreateSearchRequest, which
 * picks the indices from the hierarchy-to-index map and checks the paging window against each
 * index's max_result_window. It then attaches the bool query from CreateQuery: access and scope
 * filters from QueryAddFilter, parameter clauses from QueryAddParam and an optional free-text
 * clause. The GetNameFor* helpers derive index field names from a parameter's common name, value
 * type and node type, using 'all…' fields for node type All and plain fields for Leaf. Constructor
 * callbacks supply element formats, mail field settings and hierarchy ids on demand, and the
 * max_result_window cache is static and shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Elasticsearch.Net;
using log4net;
using Nest;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.Common.Search.Geo;
using ValueType = Nornenia.Unify.Common.Search.ValueType;
using GeoShape = Nornenia.Unify.Common.Search.Geo.GeoShape;

namespace inPoint.Fulltext
{
    /// <summary>
    /// Each instance is bound to one ElasticClient and to the hierarchy-to-index map built in the
    /// constructor; only the fallback index list can be swapped later through SetIndexList.
    /// </summary>
    public class Searcher
    {
        private ElasticClient _elasticClient;
        /// <summary>
        /// Looks up an element format by id; when null, full-result searches list every stored
        /// field through AddAllFields instead of the format's search fields.
        /// </summary>
        private Func<int, ElementFormat> _fetchFormat;
        /// <summary>
        /// Supplies the mail field view settings; when null, the static defaults in
        /// _mailViewSettings are used.
        /// </summary>
        private Func<List<MailFieldViewSettings>> _fetchMailFields;
        /// <summary>
        /// Returns hierarchy ids for a site type; QueryAddFilter calls it for every scope except
        /// CurrentItemUri, so a searcher built without it can only search by current item URI.
        /// </summary>
        private Func<HierarchySiteType, List<int>> _fetchHierarchies;
        private static readonly ILog _log = LogManager.GetLogger("inPoint.Fulltext.Searcher");

        private const string HighLightPreTag = "{Nornenia4FTH}";
        private const string HighLightPostTag = "{/Nornenia4FTH}";
        /// <summary>
        /// Character length used both for the body highlight fragment and for the no-match fallback
        /// snippet, so a returned highlight is about this long.
        /// </summary>
        private const int HighLightMax = 500;
        /// <summary>
        /// Fallback result window, the same as the Elasticsearch default for
        /// index.max_result_window, used when the setting cannot be read.
        /// </summary>
        private const int MAX_RESULT_WINDOW = 10000;

        /// <summary>
        /// Date-typed terms aggregation keys come back as milliseconds since this instant;
        /// SearchTermsAggregation adds them to it.
        /// </summary>
        private static readonly DateTime unixEpoch = new DateTime(
           year: 1970,
           month: 1,
           day: 1,
           hour: 0,
           minute: 0,
           second: 0,
           kind: DateTimeKind.Utc);

        /// <summary>
        /// Matches any run of whitespace, line breaks included, so GetHighlight can fold it into a
        /// single space.
        /// </summary>
        private static readonly Regex regExNormalize = new Regex("\\s+",
            RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Default mail field settings, built once per process and used whenever no mail-field
        /// callback was passed.
        /// </summary>
        private static readonly List<MailFieldViewSettings> _mailViewSettings = MailFieldViewSettings.GetDefaultMailViewSettings();

        /// <summary>
        /// Replaces the index list used when a search gives no hierarchies; indexMap is left as
        /// built, so hierarchy-scoped searches still use the mapped indices.
        /// </summary>
        public void SetIndexList(params string[] indices)
        {
            allIndexes = indices;
        }
        /// <summary>
        /// Maps each hierarchy id to the distinct lower-cased index names that hold it;
        /// GetIndexesToSearch looks ids up here and the all-sites filter takes its keys as the
        /// hierarchy list.
        /// </summary>
        private Dictionary<int, List<string>> indexMap;
        /// <summary>
        /// Indices searched when no hierarchies are given; null or empty means every index.
        /// </summary>
        private string[] allIndexes;

        /// <summary>
        /// Cache of index.max_result_window per index name or '*'. It is static, so every Searcher
        /// in the process shares it and each name is normally read from the cluster once; two
        /// threads racing on the same key may both run the reader.
        /// </summary>
        private static ConcurrentDictionary<string, int> MaxResultWindow = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Same as the shorter constructor plus a callback for mail field settings; the chained
        /// constructor runs first, so the client already exists when this field is set.
        /// </summary>
        public Searcher(string indexUrl, string indexUser, string indexPass,
            List<IndexMap> mappings,
            Func<int, ElementFormat> fetchFormat,
            Func<List<MailFieldViewSettings>> fetchMailFields,
            Func<HierarchySiteType, List<int>> fetchHierarchies)
            : this(indexUrl, indexUser, indexPass, mappings, fetchFormat, fetchHierarchies)
        {
            _fetchMailFields = fetchMailFields;
        }

        public Searcher(string indexUrl, string indexUser, string indexPass,
            List<IndexMap> mappings,
            Func<int, ElementFormat> fetchFormat = null,
            Func<HierarchySiteType, List<int>> fetchHierarchies = null)
        {
            // Built even when mappings is null, so lookups never meet a null map; it simply stays
            // empty.
            indexMap = new Dictionary<int, List<string>>();
            if (mappings != null)
            {
                var temp = new List<string>();
                foreach (var m in mappings)
                {
                    // Index names are lower-cased because Elasticsearch index names must be lower
                    // case; a mapping given as 'Docs' searches 'docs'.
                    string idxName = m.IndexName.ToLower();
                    foreach (var hid in m.HierarchIds)
                    {
                        // Several mappings may list the same hierarchy; their index names are
                        // merged into one list per id without duplicates.
                        if (!indexMap.TryGetValue(hid, out var idxList))
                        {
                            idxList = new List<string>();
                            indexMap[hid] = idxList;
                        }

                        if (!idxList.Contains(idxName))
                        {
                            idxList.Add(idxName);
                        }
                    }
                    // Every mapping adds its name to the fallback list whatever its hierarchies,
                    // so a mapping with no hierarchy ids is still searched when no hierarchies are
                    // given.
                    temp.Add(idxName);
                }

                // Only set when mappings were supplied; otherwise allIndexes stays null and
                // searches without hierarchies go to all indices.
                allIndexes = temp.ToArray();
            }

            _fetchFormat = fetchFormat;
            _fetchHierarchies = fetchHierarchies;
            // Runs after all map state is in place; a malformed address makes Uri parsing in
            // ConnectElasticClient throw here.
            _elasticClient = ConnectElasticClient(indexUrl, indexUser, indexPass);
        }

        public static ElasticClient ConnectElasticClient(string indexUrl, string indexUser, string indexPass)
        {
            // Each segment must be an absolute URI; an empty segment, as from a trailing ';',
            // makes the Uri constructor throw.
            var uris = indexUrl.Split(';').Select(s => new Uri(s));
            var pool = new SniffingConnectionPool(uris);
            // ThrowExceptions makes failed calls raise ElasticsearchClientException, which the
            // search methods log through DumpExceptionDetail and rethrow.
            var conf = new ConnectionSettings(pool).ThrowExceptions(true);
            var s3 = indexUser;
            var pt = indexPass;
            // Basic authentication is added when either user or password is non-empty; only when
            // both are null or empty does the client connect without credentials.
            if (!(string.IsNullOrEmpty(s3) && string.IsNullOrEmpty(pt)))
            {
                conf = conf.BasicAuthentication(s3, pt);
            }
            return new ElasticClient(conf);
        }

        /// <summary>
        /// Builds an empty request for one page. Page is zero-based, so page 2 with pageSize 50
        /// gives From 100 and checks a window end of 150. CallerMemberName fills methodName with
        /// the calling method's name for the window error.
        /// </summary>
        private SearchRequest CreateSearchRequest(List<int> hierarchies, int page, int pageSize, 
            [CallerMemberName] string methodName = "")
        {
            var from = page * pageSize;
            var lastResult = from + pageSize;
            // TrackTotalHits asks for the exact hit count instead of the default cap, so
            // SearchResult.TotalCount stays exact for large result sets.
            var request = new SearchRequest(GetIndexesToSearch(hierarchies, lastResult, methodName))
            {
                TrackTotalHits = true,
                From = from,
                Size = pageSize,
            };
            return request;
        }

        /// <summary>
        /// Resolves hierarchies to index names and checks the page end against the smallest result
        /// window among them before the request is sent.
        /// </summary>
        private Indices GetIndexesToSearch(List<int> hierarchies, int lastResult, string methodName)
        {
            var indexes = allIndexes;
            // A null or empty hierarchy list falls back to allIndexes; otherwise the union of the
            // mapped indices is used, and an id with no entry in indexMap makes the dictionary
            // lookup throw KeyNotFoundException.
            if (!(hierarchies == null || hierarchies.Count == 0))
            {
                var temp = new List<string>();
                foreach (var hid in hierarchies)
                {
                    temp.AddRange(indexMap[hid]);
                }

                // Distinct because hierarchies often share an index; hierarchies 1 and 2 both
                // mapped to 'docs' give just ['docs'].
                indexes = temp.Distinct().ToArray();
            }

            // With no known index names the request targets all indices, and the window check
            // reads the settings of '*', taking the smallest window over all of them.
            if (indexes == null || indexes.Length == 0)
            {
                VerifyMaxResultWindow(lastResult, new[] { "*" }, methodName);
                return Indices.AllIndices;
            }
            else
            {
                VerifyMaxResultWindow(lastResult, indexes, methodName);
                return indexes;
            }
        }

        /// <summary>
        /// Reads index.max_result_window for a name or pattern and returns the smallest value
        /// across the matching indices. Any failure, or no index carrying the setting, yields
        /// MAX_RESULT_WINDOW. Passed to GetOrAdd, so it runs on the first request for each name.
        /// </summary>
        private int ReadMaxResultWindow(string idxName)
        {
            var minWindow = int.MaxValue;
            try
            {
                // Get-settings without include_defaults returns only explicitly set values, so an
                // index left at the default has no entry and is skipped.
                var indexState = _elasticClient.Indices.GetSettings(idxName);
                object value = null;
                foreach (var entry in indexState.Indices)
                {
                    if (entry.Value?.Settings?.TryGetValue("index.max_result_window", out value) == true)
                    {
                        // The setting may come back as a string or a number and Convert.ToInt32
                        // handles both; a non-numeric value throws into the catch, which keeps any
                        // minimum found before it.
                        var tempValue = Convert.ToInt32(value);
                        if (tempValue < minWindow)
                        {
                            minWindow = tempValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn($"Error reading the 'index.max_result_window' from index {idxName}, will use the default value of '{MAX_RESULT_WINDOW}'", ex);
            }

            // int.MaxValue here means nothing was read, either after an error or because no index
            // sets the value.
            if (minWindow == int.MaxValue)
            {
                return MAX_RESULT_WINDOW;
            }
            return minWindow;
        }

        /// <summary>
        /// Throws when the last requested result (From + Size) lies beyond the smallest result
        /// window of the target indices, so the caller gets a parameter error instead of a failure
        /// from the cluster.
        /// </summary>
        private void VerifyMaxResultWindow(int lastResult, string[] indices, string methodName)
        {
            // Aggregation-only requests use page 0 and size 0, giving lastResult 0, so they skip
            // both the check and the settings lookup.
            if (lastResult > 0)
            {
                int minWindow = int.MaxValue;
                foreach (var idx in indices)
                {
                    // GetOrAdd consults the static cache; only the first request for a name
                    // reaches the cluster.
                    int tempValue = MaxResultWindow.GetOrAdd(idx, ReadMaxResultWindow);
                    minWindow = Math.Min(minWindow, tempValue);
                }
                if (minWindow == int.MaxValue)
                {
                    minWindow = MAX_RESULT_WINDOW;
                }
                // Equality is allowed: with a window of 10000, page 199 of size 50 ends at 10000
                // and passes, while page 200 ends at 10050 and throws.
                if (lastResult > minWindow)
                {
                    throw new inPointException(inPointStatus.SysErrorParamValue,
                        $"Result window is too large, from + size must be less than or equal to: [{minWindow}] but was [{lastResult}]", 
                        methodName);
                }
            }
        }

        /// <summary>
        /// Lists the cluster's index names, leaving out names starting with '.', the convention for
        /// system and hidden indices; only the index column is requested from the cat API.
        /// </summary>
        public List<string> ListIndices()
        {
            return _elasticClient.Cat.Indices(cat => cat.Headers("index").AllIndices()).Records
                .Where(rec => !rec.Index.StartsWith("."))
                .Select(rec => rec.Index)
                .ToList();
        }

        /// <summary>
        /// True when some constructor mapping listed this hierarchy id, which is exactly when
        /// GetIndexesToSearch can resolve it without throwing.
        /// </summary>
        public bool IsHierarchyIdMapped(int hierarchyId)
        {
            if (indexMap == null)
            {
                return false;
            }
            else
            {
                return indexMap.ContainsKey(hierarchyId);
            }
        }

        /// <summary>
        /// Turns the body highlight fragments into one line of text, or null when none were
        /// returned; with one fragment requested there is normally a single entry.
        /// </summary>
        private string GetHighlight(IReadOnlyCollection<string> highlights)
        {
            if (highlights == null || highlights.Count == 0)
            {
                return null;
            }

            // Fragments are joined with a space before whitespace is folded, so 'a' followed by a
            // line break and ' b', plus 'c', become 'a b c'.
            var tmp = highlights.ToStringJoin(" ");
            // Remove \n, \r\n
            return regExNormalize.Replace(tmp, " ");
        }

        /// <summary>
        /// Returns the last path segment of a breadcrumb; null gives null and a breadcrumb without
        /// '/' is returned whole.
        /// </summary>
        private string GetNameFromBreadcrumb(string breadcrumb)
        {
            // Keep only the part after the last '/'
            if (breadcrumb == null)
            {
                return null;
            }
            else
            {
                var idx = breadcrumb.LastIndexOf('/');
                // idx > 0 rather than >= 0, so '/x', whose only slash is first, stays '/x', while
                // 'a/b/c.txt' gives 'c.txt' and 'a/' gives an empty string.
                if (idx > 0)
                {
                    return breadcrumb.Substring(idx + 1);
                }
                return breadcrumb;
            }
        }

        /// <summary>
        /// One node of a tree level: its item URI in queued form, display name, element type,
        /// deleted flag and a child count taken from aggregation counts.
        /// </summary>
        public class LevelResult
        {
            public string ItemUri { get; set; }
            public string Name { get; set; }
            public ElementType ElementType { get; set; }
            public bool Deleted { get; set; }
            public int CountOfChildren { get; set; }
        }

        /// <summary>
        /// Lists the distinct item URIs at a given depth among the matching documents, using a
        /// terms aggregation on itemUri instead of hits. Buckets whose own document is not among
        /// the matches are resolved afterwards with a single multi-get.
        /// </summary>
        public List<Searcher.LevelResult> SearchFreeTextLevel(int userId, List<int> groups, List<int> hierarchies,
                SearchQuery query, int level)
        {
            try
            {
                // Size 0: no hits are returned, only the 'tree' aggregation, and the result window
                // check is skipped.
                var request = CreateSearchRequest(hierarchies, 0, 0);

                request.Query = CreateQuery(userId, groups, query);

                // Only parsed for CurrentItemUri scope; every later use of currentItemUri sits
                // behind the same scope test, so the null for other scopes is never dereferenced.
                var currentItemUri = query.Scope != SearchScope.CurrentItemUri ? null : new ItemURI(query.CurrentItemUri);

                // The check comes after the query was built, so a Hierarchies scope still runs
                // QueryAddFilter and its hierarchy callbacks before failing.
                if (query.Scope == SearchScope.Hierarchies)
                {
                    throw new ArgumentException("A search over all sites is not supported!");
                }

                // Use default level
                if (level == 0)
                {
                    // Level 0 picks a default: the current item's level count for CurrentItemUri
                    // scope, level 1 otherwise.
                    if (query.Scope == SearchScope.CurrentItemUri)
                    {
                        level = currentItemUri.GetLevelCount();
                    }
                    else
                    {
                        level = 1;
                    }
                }
                // Source fields read from each top hit and from the multi-get; the rest of each
                // document is not transferred.
                string[] fields = new string[] { "itemUri", "strings.Name", "elementType", "deleted", "breadcrumb" };
                // Example: a shares site search at level 1 ends up matching URIs with three
                // numeric path segments.
                if (query.Scope == SearchScope.Site && query.SiteType == HierarchySiteType.Shares
                    ||
                    query.Scope == SearchScope.CurrentItemUri && currentItemUri.IsShare)
                {
                    // Shares need two more levels
                    level = level + 2;
                }
                string levelStr = level.ToString();
                // The include pattern, matched against the whole term, keeps itemUri values ending
                // in a number after '=' followed by exactly level backslash-prefixed numeric
                // segments of up to 12 digits, each optionally comma-prefixed and signed; the
                // exclude pattern drops the same shape followed by one or more '.' characters.
                // Size caps the number of nodes at the query's page size.
                request.Aggregations = new TermsAggregation("tree")
                {
                    Field = "itemUri",
                    Size = query.PageSize,
                    Include = new TermsInclude(".+\\=\\-?[0-9]+(\\\\\\,?\\-?[0-9]{1,12}){" + levelStr + "}"),
                    Exclude = new TermsExclude(".+\\=\\-?[0-9]+(\\\\\\,?\\-?[0-9]{1,12}){" + levelStr + "}\\.+"),
                    Aggregations = new TopHitsAggregation("treeTop")
                    {
                        Size = 1,
                        Source = new SourceFilter()
                        {
                            Includes = fields,
                        },
                        Sort = new List<ISort>{
                            new ScriptSort
                                {
                                    // Sorts each bucket's documents by how many itemUri values
                                    // they carry, fewest first, and keeps one; when that document
                                    // is not the node itself, the bucket is treated as a
                                    // child-only node below.
                                    Script = new InlineScript("doc['itemUri'].length") { Lang = "painless" },
                                    Type = "number",
                                    Order = SortOrder.Ascending
                                },
                        },
                    }
                };

                LogSearch(request, "SearchFreeTextLevel");

                // Typed search; with size 0 the response carries only the aggregation.
                var response = _elasticClient.Search<IndexerWorker.ItemToIndex>(request);
                // The aggregation is fetched by the name given above; the KeyedBucket<object>
                // casts below hold because a terms aggregation yields keyed buckets.
                var treeResult = response.Aggregations["tree"] as BucketAggregate;
                var result = new List<Searcher.LevelResult>(request.Size ?? 0);
                var deletedItemsUris = new List<IMultiGetOperation>();
                foreach (var bucket in treeResult.Items)
                {
                    var kb = (KeyedBucket<object>)bucket;
                    var topHits = kb.TopHits("treeTop");
                    Searcher.LevelResult levelResult = new LevelResult();
                    // Bucket keys are in index form; ItemUriNormalizeBack turns them back into
                    // queued item URIs and returns null for keys it cannot convert, which are
                    // logged and skipped.
                    levelResult.ItemUri = ItemUriNormalizeBack(kb.Key.ToString());
                    if (levelResult.ItemUri == null)
                    {
                        _log.Warn("SearchTermsAggregation: Unable to convert the Key to an itemUri '" + kb.Key.ToString() + "', entry will be skipped");
                        continue;
                    }
                    // FirstOrDefault keeps a missing top hit from throwing; such an entry is still
                    // added with only its URI set.
                    var item = topHits.Hits<IndexerWorker.ItemToIndex>().FirstOrDefault();
                    if (item != null)
                    {
                        var buckItem = item.Source;
                        // The top hit's own URI is compared with the bucket key in queued form, so
                        // equality means the node document itself matched the query.
                        if (buckItem.ItemUri != levelResult.ItemUri)
                        {
                            // The top hit is a child, fetch the item itself with a get
                            levelResult.CountOfChildren = 1;
                            // The multi-get id is the item URI, and the index is taken from the
                            // child hit, so the node is looked up in the same index as its child.
                            deletedItemsUris.Add(new MultiGetOperation<IndexerWorker.ItemToIndex>(new Id(levelResult.ItemUri))
                            {
                                Index = item.Index
                            });
                        }
                        else
                        {
                            // GetElementType may return null; such nodes are reported as
                            // documents.
                            levelResult.Deleted = buckItem.Deleted;
                            levelResult.ElementType = buckItem.GetElementType() ?? ElementType.Document;
                            levelResult.Name = GetFirstValueValue("Name", buckItem.Strings, "");
                            // DocCount is the number of matching documents carrying this itemUri
                            // value; child-only nodes get 1 instead.
                            levelResult.CountOfChildren = (int)kb.DocCount.GetValueOrDefault();
                        }
                    }
                    result.Add(levelResult);
                }
                // One multi-get round trip resolves all child-only nodes together instead of one
                // request per node.
                if (deletedItemsUris.Count > 0)
                {
                    var deleteItemsResult = _elasticClient.MultiGet(new MultiGetRequest
                    {
                        Documents = deletedItemsUris,
                        SourceIncludes = fields,
                    });
                    foreach (var lr in result)
                    {
                        // Only entries still typed Document are refreshed, so nodes filled from
                        // their own top hit with another element type are skipped; a node for
                        // which the response has no source keeps what it had.
                        if (lr.ElementType != ElementType.Document)
                            continue;
                        var idxItem = deleteItemsResult.Source<IndexerWorker.ItemToIndex>(lr.ItemUri);
                        if (idxItem != null)
                        {
                            lr.Deleted = idxItem.Deleted;
                            lr.ElementType = idxItem.GetElementType() ?? ElementType.Document;
                            lr.Name = GetFirstValueValue("Name", idxItem.Strings, "");
                        }
                    }
                }

                return result;
            }
            catch (ElasticsearchClientException ex)
            {
                // Client errors are logged with the request URI and inner exception, then rethrown
                // unchanged.
                _log.Error("SearchFreeTextLevel: " + DumpExceptionDetail(ex));
                throw;
            }
        }

        /// <summary>
        /// Builds a Lucene regular expression for a terms include filter; letters become
        /// case-insensitive classes because the whole term must match. BeginsWith escapes every
        /// special character and appends '.*'; the other mode keeps '*' and '?' as wildcards and
        /// appends nothing, so the pattern must reach the end of the term. Example: BeginsWith
        /// 'ab.' gives '[aA][bB]\..*', while '*ab' in the other mode gives '.*[aA][bB]'.
        /// </summary>
        private static string CreateRegexFilter(string text, bool startsWith)
        {
            var result = new System.Text.StringBuilder();
            var escapeChars = startsWith ? escapeRegexCharStartsWith : escapeRegexCharContains;
            foreach (char ch in text)
            {
                // Letters without case, such as many CJK characters, give a class with the same
                // character twice, which still matches only that character.
                if (char.IsLetter(ch))
                {
                    char chLower = char.ToLower(ch), chUpper = char.ToUpper(ch);
                    result.Append("[");
                    result.Append(chLower);
                    result.Append(chUpper);
                    result.Append("]");
                }
                else
                {
                    if (!startsWith)
                    {
                        if (ch == '*')
                        {
                            result.Append(".*");
                            continue;
                        }
                        else if (ch == '?')
                        {
                            result.Append(".");
                            continue;
                        }   
                    }
                    // Characters with meaning in Lucene regular expressions are escaped; the
                    // starts-with set also contains '?' and '*', so in that mode they match
                    // literally.
                    if (escapeChars.Contains(ch))
                    {
                        result.Append('\\');
                    }
                    result.Append(ch);
                }
            }

            if (startsWith)
            {
                result.Append(".*");
            }

            return result.ToString();
        }

        /// <summary>
        /// The two sets differ only in '?' and '*', which the contains mode turns into wildcards
        /// before the escape check is reached.
        /// </summary>
        private static readonly HashSet<char> escapeRegexCharStartsWith = ".?+*|{}[]()\"\\#@&<>~".ToHashSet<char>();
        private static readonly HashSet<char> escapeRegexCharContains = ".+|{}[]()\"\\#@&<>~".ToHashSet<char>();

        private TermsInclude CreateTermsIncludeFilter(string text, SearchOperator searchOperator)
        {
            // No include filter for empty text, so the aggregation returns all terms.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            return new TermsInclude(CreateRegexFilter(text, searchOperator == SearchOperator.BeginsWith));
        }

        /// <summary>
        /// Finds the first BeginsWith or EndsWith parameter with the aggregated field's common
        /// name, node type and value type and turns its text into a bucket filter; only string
        /// fields qualify.
        /// </summary>
        private TermsInclude CreateTermsIncludeFilter(SearchQuery query, NamedField field)
        {
            if (query == null || query.Parameters == null || field.FieldType != TypeEnum.String)
            {
                return null;
            }

            var sp = query.Parameters.FirstOrDefault((s) =>
                {
                    if (s.Operator != SearchOperator.EndsWith && s.Operator != SearchOperator.BeginsWith)
                    {
                        return false;
                    }

                    if (s.CommonName != field.Name || s.NodeType != field.NodeType)
                    {
                        return false;
                    }

                    return s.GetTypeEnum() == field.FieldType;
                });

            if (sp != null)
            {
                // Values is read with 'as string', so a non-string value gives null and therefore
                // no filter.
                return CreateTermsIncludeFilter(sp.Values as string, sp.Operator);
            }
            return null;
        }

        /// <summary>
        /// Runs one terms aggregation per requested field over the matching documents and returns
        /// their buckets with values converted to the field's type. Each aggregation is named by
        /// its index field name, so the response can be mapped back to the NamedField that asked
        /// for it.
        /// </summary>
        public List<ResultBuckets> SearchTermsAggregation(int userId, List<int> groups, List<int> hierarchies,
            SearchQuery query, List<NamedField> fields)
        {
            try
            {
                var request = CreateSearchRequest(hierarchies, 0, 0);
                request.Query = CreateQuery(userId, groups, query);
                request.Aggregations = new AggregationDictionary();
                var normalizedNames = new Dictionary<string, NamedField>();
                foreach (var f in fields)
                {
                    // Example: a Leaf string field 'Title' aggregates on 'strings.Title.keyword',
                    // which keeps the original casing in bucket keys.
                    string normalizedName = GetNameForAggregation(f.Name, f.FieldType, f.NodeType);
                    normalizedNames[normalizedName] = f;

                    // PageSize caps the number of buckets per field, not the number of hits.
                    var aggregation = new AggregationContainer()
                    {
                        Terms = new TermsAggregation(normalizedName)
                        {
                            Field = normalizedName,
                            Size = query.PageSize,
                            Include = CreateTermsIncludeFilter(query, f),
                        }
                    };
                    request.Aggregations.Add(normalizedName, aggregation);
                }

                LogSearch(request, "SearchFreeText");

                var response = _elasticClient.Search<IndexerWorker.ItemToIndex>(request);
                var aggregationResult = new List<ResultBuckets>(fields.Count);
                // Results follow the order of the response's aggregations, each mapped back to its
                // field through normalizedNames.
                foreach (var aggregation in response.Aggregations)
                {
                    var normalizedNamed = normalizedNames[aggregation.Key];
                    var top = new ResultBuckets
                    {
                        Name = normalizedNamed.Name,
                        FieldType = normalizedNamed.FieldType,
                        NodeType = normalizedNamed.NodeType,
                    };
                    top.Buckets = new List<Nornenia.Unify.Common.Search.Bucket>();
                    var buk = aggregation.Value as BucketAggregate;
                    foreach (var bucket in buk.Items)
                    {
                        var buck = (KeyedBucket<object>)bucket;
                        var buckSearch = new Nornenia.Unify.Common.Search.Bucket();
                        buckSearch.Count = (int)buck.DocCount.GetValueOrDefault();
                        // Date keys are epoch milliseconds, so 86400000 becomes 1970-01-02 00:00
                        // UTC; decimal keys arrive as numbers and are converted to decimal; other
                        // keys keep the client's type.
                        if (top.FieldType == TypeEnum.DateTime)
                        {
                            buckSearch.Value = unixEpoch.AddMilliseconds(Convert.ToDouble(buck.Key));
                        }
                        else if (top.FieldType == TypeEnum.Decimal)
                        {
                            buckSearch.Value = Convert.ToDecimal(buck.Key);
                        }
                        else
                        {
                            buckSearch.Value = buck.Key;
                        }
                        top.Buckets.Add(buckSearch);
                    }
                    aggregationResult.Add(top);
                }
                return aggregationResult;
            }
            catch (ElasticsearchClientException ex)
            {
                _log.Error("SearchTermsAggregation: " + DumpExceptionDetail(ex));
                throw;
            }
        }

        /// <summary>
        /// Serializes the request only at debug level, since rendering the full JSON costs time on
        /// every search.
        /// </summary>
        private void LogSearch(SearchRequest searchRequest, string method)
        {
            if (_log.IsDebugEnabled)
            {
                var query = CreateQueryRequest(searchRequest);
                _log.Debug(method + " - Search:\r\n" + query);
            }
        }

        /// <summary>
        /// Renders the request as console-style text: a 'POST &lt;indices&gt;/_search' line
        /// followed by the JSON body, used for debug logging and by CreateSearchQuery.
        /// </summary>
        private string CreateQueryRequest(SearchRequest searchRequest)
        {
            ISearchRequest searchRequestInt = searchRequest;
            string index = "_all";
            if (searchRequestInt != null)
            {
                // A request on all indices shows '_all'; otherwise the index names are joined with
                // commas.
                index = searchRequestInt.Index.Match(
                    first: _ => "_all",
                    second: s => s.Indices?.Select(i => i.Name).ToStringJoin(","));
            }
            var stream = new MemoryStream();
            _elasticClient.SourceSerializer.Serialize(searchRequest, stream);
            var body = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            return "POST " + index + "/_search\r\n" + body;
        }

        /// <summary>
        /// A requested source field name split at '.', with its first part lower-cased so
        /// GetNamedValueByName can match it without regard to case; 'strings.Name' gives first part
        /// 'strings' and parts ['strings', 'Name'].
        /// </summary>
        private class IdxFieldName
        {
            public string Name;
            public string LowerFirstPart;
            public string[] Parts;

            public IdxFieldName(string name)
            {
                var parts = name.Split('.');
                LowerFirstPart = parts[0].ToLower();

                Name = name;
                Parts = parts;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Reads a value from a keyed property such as Strings. The name must have exactly two
        /// parts, the second being the key, so 'strings.Name' reads the 'Name' entry while
        /// 'strings' or 'strings.Name.keyword' give null.
        /// </summary>
        private NameValue GetNamedValue<T>(IdxFieldName name, Dictionary<string, List<T>> dict)
        {
            if (name.Parts.Length != 2)
            {
                return null;
            }

            if (dict.TryGetValue(name.Parts[1], out var value))
            {
                if (value.Count == 0)
                {
                    return null;
                }
                // A single value is unwrapped so callers get a scalar; more values stay a list,
                // and an empty list counts as absent.
                if (value.Count == 1)
                {
                    return new NameValue(name.Name, value[0]);
                }
                
                return new NameValue(name.Name, value);
            }
            return null;
        }

        /// <summary>
        /// Returns the first value stored under name, or defaultValue when the key is missing or
        /// its list is empty.
        /// </summary>
        private T GetFirstValueValue<T>(string name, Dictionary<string, List<T>> dict, T defaultValue)
        {
            if (dict.TryGetValue(name, out var value))
            {
                if (value.Count == 0)
                {
                    return defaultValue;
                }

                return value[0];
            }
            return defaultValue;
        }

        /// <summary>
        /// Reference-typed scalar properties need a one-part name; a null value yields no entry.
        /// </summary>
        private NameValue GetNamedValue<T>(IdxFieldName name, T value)
            where T : class
        {
            if (name.Parts.Length != 1)
            {
                return null;
            }

            if (value == null)
            {
                return null;
            }
            return new NameValue(name.Name, value);
        }

        private NameValue GetNamedValue(IdxFieldName name, int value)
        {
            if (name.Parts.Length != 1)
            {
                return null;
            }

            // Zero is treated as absent, so an item whose integer field is 0 has no entry for it.
            if (value == 0)
            {
                return null;
            }
            return new NameValue(name.Name, value);
        }

        /// <summary>
        /// Booleans are reported whenever the name has one part, false included.
        /// </summary>
        private NameValue GetNamedValue(IdxFieldName name, bool value)
        {
            if (name.Parts.Length != 1)
            {
                return null;
            }
            return new NameValue(name.Name, value);
        }

        /// <summary>
        /// Maps a requested source field to the hit's property by its lower-cased first part. The
        /// overload used in each case follows from the property's declared type, so dictionary
        /// properties need 'prefix.key' names and scalars bare names. Unknown prefixes give null
        /// and the field is dropped.
        /// </summary>
        private NameValue GetNamedValueByName(IdxFieldName name, IndexerWorker.ItemToIndex item)
        {
            switch (name.LowerFirstPart)
            {
                case "alldatessearch":
                    return GetNamedValue(name, item.AllDatesSearch);
                case "alldecimals":
                    return GetNamedValue(name, item.AllDecimals);
                case "allstrings":
                    return GetNamedValue(name, item.AllStrings);
                case "datesorg":
                    return GetNamedValue(name, item.DatesOrg);
                case "datessearch":
                    return GetNamedValue(name, item.DatesSearch);
                case "decimals":
                    return GetNamedValue(name, item.Decimals);
                case "strings":
                    return GetNamedValue(name, item.Strings);
                case "allowedgroups":
                    return GetNamedValue(name, item.AllowedGroups);
                case "allowedusers":
                    return GetNamedValue(name, item.AllowedUsers);
                case "aclid":
                    return GetNamedValue(name, item.AclId);
                case "body":
                    return GetNamedValue(name, item.Body);
                case "breadcrumb":
                    return GetNamedValue(name, item.Breadcrumb);
                case "deleted":
                    return GetNamedValue(name, item.Deleted);
                case "elementtype":
                    return GetNamedValue(name, item.ElementType);
                case "filehashes":
                    return GetNamedValue(name, item.FileHashes);
                case "formatid":
                    return GetNamedValue(name, item.FormatId);
                case "hashtags":
                    return GetNamedValue(name, item.Hashtags);
                case "allhashtags":
                    return GetNamedValue(name, item.AllHashtags);
                case "indexstatus":
                    return GetNamedValue(name, item.IndexStatus);
                case "itemtype":
                    return GetNamedValue(name, item.ItemType);
                case "itemuri":
                    return GetNamedValue(name, item.ItemUri);
                case "sharename":
                    return GetNamedValue(name, item.ShareName);
                default:
                    return null;
            }            
        }

        /// <summary>
        /// Returns, for each hit on the requested page, a list of name/value pairs: every top-level
        /// source field when names is null, otherwise only those requested fields that have a
        /// value, so rows can differ in length.
        /// </summary>
        public List<List<NameValue>> SearchFreeText(int userId, List<int> groups, List<int> hierarchies,
            SearchQuery query, List<string> names)
        {
            try
            {
                var request = CreateSearchRequest(hierarchies, query.Page, query.PageSize);
                request.Sort = CreateSort(query.Sorting);
                // The source filter limits transfer to the requested paths; the same names then
                // pick values out of the typed hit.
                if (names != null)
                {
                    request.Source = new SourceFilter()
                    {
                        Includes = names.ToArray()
                    };
                }

                request.Query = CreateQuery(userId, groups, query);


                LogSearch(request, "SearchFreeText");

                var result = new List<List<NameValue>>();
                if (names == null)
                {
                    // return all needed information
                    var response = _elasticClient.Search<Dictionary<string, object>>(request);
                    // Each source entry becomes one pair, with the key as name and the
                    // deserialized value as is.
                    foreach (var hit in response.Hits)
                    {
                        var itemDocSource = hit.Source;
                        var list = new List<NameValue>();
                        itemDocSource.Foreach(kv => list.Add(new NameValue(kv.Key, kv.Value)));
                        result.Add(list);
                    }
                }
                else
                {
                    // Names are parsed once per call, not once per hit.
                    var normalizedNames = names.ConvertAll(n => new IdxFieldName(n));
                    // return only selected fields
                    var response = _elasticClient.Search<IndexerWorker.ItemToIndex>(request);
                    foreach (var hit in response.Hits)
                    {
                        var list = new List<NameValue>(normalizedNames.Count);

                        var source = hit.Source;
                        foreach (var n in normalizedNames)
                        {
                            var val = GetNamedValueByName(n, source);
                            if (val != null)
                            {
                                list.Add(val);
                            }
                        }
                        result.Add(list);
                    }
                }
                return result;
            }
            catch (ElasticsearchClientException ex)
            {
                _log.Error("SearchFreeText: " + DumpExceptionDetail(ex));
                throw;
            }
        }

        /// <summary>
        /// Runs the main search and builds result items: title, breadcrumb, file extension, body
        /// highlight and the extra fields that the item's format marks as search fields. Large
        /// aggregate fields are left out of the source to keep responses small.
        /// </summary>
        public SearchResult SearchFreeText(int userId, List<int> groups, List<int> hierarchies,
            SearchQuery query)
        {
            try
            {
                var request = CreateSearchRequest(hierarchies, query.Page, query.PageSize);
                request.Sort = CreateSort(query.Sorting);
                // Highlighting is requested only when hits are; with PageSize 0 only the total
                // comes back.
                if (query.PageSize > 0)
                {
                    // NoMatchSize returns the start of the body when nothing in it matched, and
                    // RequireFieldMatch false lets a query on other fields such as ipAll still
                    // highlight body terms; matches are wrapped in the tags given here.
                    request.Highlight = new Highlight
                    {
                        FragmentSize = HighLightMax,
                        NumberOfFragments = 1,
                        NoMatchSize = HighLightMax,
                        RequireFieldMatch = false,

                        Fields = new Dictionary<Field, IHighlightField>
                        {
                            { "body", new HighlightField {
                                    PreTags = new[] { "<iPHighlight>" },
                                    PostTags = new[] { "</iPHighlight>" }
                                } }
                        },
                    };
                }
                // These fields only serve searching and aggregation, so excluding them shrinks
                // each hit; the typed result simply leaves them empty.
                request.Source = new SourceFilter()
                {
                    Excludes = new Field[] {
                        "body", "allStrings", "allDatesSearch", "allDecimals",
                        "datesSearch", "allGeoPoint", "allGeoArea", "allGeoRaster" },
                };

                request.Query = CreateQuery(userId, groups, query);
                LogSearch(request, "SearchFreeText");
                // return all needed information
                var response = _elasticClient.Search<IndexerWorker.ItemToIndex>(request);
                // Took is the server-side search time in milliseconds.
                var searchResult = new SearchResult()
                {
                    TotalCount = (int)response.Total,
                    TotalTime = response.Took,
                    Items = new List<SearchResultItem>(response.Hits?.Count ?? 0),
                };
                // A per-call cache of formats by id, so each format is fetched at most once per
                // search; it is null when there is no format callback, which switches the field
                // output to AddAllFields.
                Dictionary<int, ElementFormat> formatsCache;
                if (_fetchFormat == null)
                {
                    formatsCache = null;
                }
                else
                {
                    formatsCache = new Dictionary<int, ElementFormat>();
                }
                List<MailFieldViewSettings> fetchMailFields = null; // Load only if a mail message is found
                foreach (var hit in response.Hits)
                {
                    var item = new SearchResultItem();
                    item.ExtraFields = new List<SearchResultItemExtraField>();
                    var customItem = hit.Source;
                    var formatId = customItem.FormatId;
                    item.FormatId = formatId;
                    item.ItemUri = customItem.ItemUri;
                    // Computed once because both the title and the file extension use it.
                    var nameFromBreadcrumbOrEmpty = GetNameFromBreadcrumb(customItem.Breadcrumb);
                    item.Breadcrumb = customItem.Breadcrumb;
                    // Mail items prefer their Name string and fall back to the breadcrumb leaf;
                    // all other items use the breadcrumb leaf first and Name second.
                    if (customItem.FormatId == MailFieldViewSettings.MailFormatId)
                    {
                        item.Title = customItem.Strings.GetOrDefault("Name")?.FirstOrDefault();
                        if (string.IsNullOrEmpty(item.Title))
                        {
                            item.Title = nameFromBreadcrumbOrEmpty;
                        }
                    }
                    else
                    {
                        item.Title = nameFromBreadcrumbOrEmpty;
                        if (string.IsNullOrEmpty(item.Title))
                        {
                            item.Title = customItem.Strings.GetOrDefault("Name")?.FirstOrDefault();
                        }
                    }
                    // Files get their extension from the breadcrumb leaf, e.g. 'a/report.pdf'
                    // gives '.pdf'; only non-file items get an element type.
                    if (string.Equals(customItem.ItemType, ItemType.File.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        item.FileExtension = Path.GetExtension(nameFromBreadcrumbOrEmpty);
                    }
                    else
                    {
                        item.FileExtension = null;
                        item.ElementType = customItem.GetElementType();
                    }
                    // GetOrDefault returns null when the body has no highlight, and GetHighlight
                    // then returns null.
                    item.Highlight = GetHighlight(hit.Highlight.GetOrDefault("body"));

                    if (formatsCache == null)
                    {
                        AddAllFields(item, customItem);
                    }
                    else
                    {
                        // Mail items bypass the format lookup: folders become MailFolder, and
                        // documents use the mail field settings loaded on the first mail document
                        // of this call.
                        if (formatId == MailFieldViewSettings.MailFormatId)
                        {
                            if (string.Equals(customItem.ItemType, "Folder"))
                            {
                                item.ElementType = ElementType.MailFolder;
                            }
                            else if (string.Equals(customItem.ItemType, "Document"))
                            {
                                if (fetchMailFields == null)
                                {
                                    fetchMailFields = _fetchMailFields == null ? _mailViewSettings : _fetchMailFields();
                                }
                                AddMailDocumentField(item, customItem, fetchMailFields);
                            }
                        }
                        else
                        {
                            // An unknown format id falls back to format 0; both lookups go through
                            // the per-call cache, and when neither exists the whole search fails.
                            var format = formatsCache.GetOrAddValue(formatId, FetchFormatById);
                            if (format == null)
                            {
                                format = formatsCache.GetOrAddValue(0, FetchDefaultFormat);
                                if (format == null)
                                {
                                    throw new KeyNotFoundException(string.Format("The format '{0}' was not found and the default format '{1}' was also not found!", formatId, 0));
                                }
                            }

                            if (string.Equals(customItem.ItemType, "Folder"))
                            {
                                AddFolderField(item, customItem, format);
                            }
                            else if (string.Equals(customItem.ItemType, "Document"))
                            {
                                AddDocumentField(item, customItem, format);
                            }
                        }
                        
                    }
                    searchResult.Items.Add(item);
                }
                return searchResult;
            }
            catch (ElasticsearchClientException ex)
            {
                _log.Error("SearchFreeText: " + DumpExceptionDetail(ex));
                throw;
            }
        }

        /// <summary>
        /// Builds the same request as the name-based SearchFreeText and returns it as text without
        /// running it; the window check in GetIndexesToSearch still runs and may read index
        /// settings from the cluster.
        /// </summary>
        public string CreateSearchQuery(int userId, List<int> groups, List<int> hierarchies,
            SearchQuery query, List<string> names = null)
        {
            var request = CreateSearchRequest(hierarchies, query.Page, query.PageSize);
            request.Sort = CreateSort(query.Sorting);
            if (names != null)
            {
                request.Source = new SourceFilter()
                {
                    Includes = names.ToArray()
                };
            }
            request.Query = CreateQuery(userId, groups, query);
            return CreateQueryRequest(request);
        }

        /// <summary>
        /// Formats a client exception as its message, the request URI and the underlying exception,
        /// each of which may be absent.
        /// </summary>
        private string DumpExceptionDetail(ElasticsearchClientException ex)
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(nameof(ElasticsearchClientException));
            builder.Append(": ");
            builder.Append(ex?.Message);
            builder.Append("\r\n-----------------\r\n");
            builder.AppendLine($"  uri:  {ex?.Response?.Uri}");
            // OriginalException holds the transport-level error, such as a connection failure,
            // which the top-level message may not show.
            Exception OriginalException = (ex?.Response as ApiCallDetails)?.OriginalException;
            if (OriginalException != null)
            {
                builder.AppendLine($"  OriginalException: {OriginalException}");
            }
            builder.Append("\r\n-----------------\r\n");
            return builder.ToString();
        }

        /// <summary>
        /// Result type of a folder field: the type the element field reports, refined to a geo type
        /// when a string field carries a geo format.
        /// </summary>
        private static TypeEnum GetTypeForResult(ElementFieldViewSettings field)
        {
            var type = HierarchyElement.Type(field.Field);
            if (type == TypeEnum.String)
            {
                return GetStringSubType(field);
            }
            return type;
        }

        /// <summary>
        /// Same refinement for document fields, based on the document field's reported type.
        /// </summary>
        private static TypeEnum GetTypeForResult(DocumentFieldViewSettings field)
        {
            var type = HierarchyDocument.Type(field.Field);
            if (type == TypeEnum.String)
            {
                return GetStringSubType(field);
            }
            return type;
        }

        /// <summary>
        /// Same refinement for mail fields, based on the mail field's reported type.
        /// </summary>
        private static TypeEnum GetTypeForResult(MailFieldViewSettings field)
        {
            var type = MailFieldViewSettings.Type(field.Field);
            if (type == TypeEnum.String)
            {
                return GetStringSubType(field);
            }
            return type;
        }

        /// <summary>
        /// Geo values are configured as strings with a geo format; the format decides which geo
        /// dictionary GetValueByName reads.
        /// </summary>
        private static TypeEnum GetStringSubType(FieldViewSettings field)
        {
            if (field.Format == CustomFormats.GeoArea)
            {
                return TypeEnum.GeoArea;
            }
            if (field.Format == CustomFormats.GeoPoint)
            {
                return TypeEnum.GeoPoint;
            }
            if (field.Format == CustomFormats.GeoRaster)
            {
                return TypeEnum.GeoRaster;
            }

            return TypeEnum.String;
        }

        /// <summary>
        /// Adds one extra field per folder search field that has a value on the hit;
        /// SetFieldsFromViewSettings fills the rest of the entry from its settings.
        /// </summary>
        private static void AddFolderField(SearchResultItem item, IndexerWorker.ItemToIndex s, ElementFormat format)
        {
            foreach (var field in format.ElementFieldViewSettings)
            {
                if (field.IsSearchField)
                {
                    var typeEnum = GetTypeForResult(field);
                    var value = GetValueByName(s, field, typeEnum);
                    if (value != null)
                    {
                        var docField = new SearchResultItemExtraField
                        {
                            Value = value,
                        };
                        docField.SetFieldsFromViewSettings(field);
                        item.ExtraFields.Add(docField);
                    }
                }
            }
        }

        /// <summary>
        /// Same as AddFolderField, but driven by the mail field list.
        /// </summary>
        private static void AddMailDocumentField(SearchResultItem item, IndexerWorker.ItemToIndex s, List<MailFieldViewSettings> fields)
        {
            foreach (var field in fields)
            {
                if (field.IsSearchField)
                {
                    var typeEnum = GetTypeForResult(field);
                    var value = GetValueByName(s, field, typeEnum);
                    if (value != null)
                    {
                        var docField = new SearchResultItemExtraField
                        {
                            Value = value,
                        };
                        docField.SetFieldsFromViewSettings(field);
                        item.ExtraFields.Add(docField);
                    }
                }
            }
        }

        /// <summary>
        /// Same as AddFolderField, but over the format's document field settings.
        /// </summary>
        private static void AddDocumentField(SearchResultItem item, IndexerWorker.ItemToIndex s, ElementFormat format)
        {
            foreach (var field in format.DocumentFieldViewSettings)
            {
                if (field.IsSearchField)
                {
                    var typeEnum = GetTypeForResult(field);
                    var value = GetValueByName(s, field, typeEnum);
                    if (value != null)
                    {
                        var docField = new SearchResultItemExtraField
                        {
                            Value = value,
                        };
                        docField.SetFieldsFromViewSettings(field);
                        item.ExtraFields.Add(docField);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a field's display value from the hit by common name and type; returns null when
        /// nothing is stored, and the caller then skips the field.
        /// </summary>
        private static object GetValueByName(IndexerWorker.ItemToIndex source, FieldViewSettings field, TypeEnum typeEnum)
        {
            var common = field.CommonName;

            switch (typeEnum)
            {
                case TypeEnum.String:
                    if (field.IsMultipleSelection)
                    {
                        var strs = source.Strings.GetOrDefault(common);
                        if (strs == null || strs.Count == 0)
                        {
                            return null;
                        }
                        // Multi-select values are joined with the field's separator, e.g. ['a',
                        // 'b'] with ';' gives 'a;b'; an empty list counts as no value.
                        return string.Join(field.SeparatorChar.ToString(), strs);
                    }
                    else
                    {
                        // Single-select fields show only the first stored string.
                        var strs = source.Strings.GetOrDefault(common);
                        if (strs == null)
                        {
                            return null;
                        }
                        else
                        {
                            return strs.FirstOrDefault();
                        }
                    }

                // Dates come from DatesOrg, the stored original values, not from the search-only
                // DatesSearch field excluded from the source.
                case TypeEnum.DateTime:
                    var datesOrg = source.DatesOrg.GetOrDefault(common);
                    return datesOrg?.FirstOrDefault();
                case TypeEnum.Decimal:
                    var decimals = source.Decimals.GetOrDefault(common);
                    return decimals?.FirstOrDefault();
                case TypeEnum.GeoArea:
                    var geoArea = source.GeoArea.GetOrDefault(common);
                    if (geoArea == null)
                    {
                        return null;
                    }
                    else
                    {
                        // Only polygons are shown; any other shape first in the area list gives
                        // null.
                        var area = geoArea.FirstOrDefault() as PolygonGeoShape;
                        if (area == null)
                        {
                            return null;
                        }
                        return area.ToInvariantString();
                    }
                case TypeEnum.GeoPoint:
                    var geoPoint = source.GeoPoint.GetOrDefault(common);
                    if (geoPoint == null)
                    {
                        return null;
                    }
                    else
                    {
                        // Only GeoLocation values are shown; anything else first in the list gives
                        // null.
                        var point = geoPoint.FirstOrDefault() as GeoLocation;
                        if (point == null)
                        {
                            return null;
                        }
                        return point.ToInvariantString();
                    }
                case TypeEnum.GeoRaster:
                    var geoRaster = source.GeoRaster.GetOrDefault(common);
                    return geoRaster?.FirstOrDefault();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Used when no format callback exists: every stored string, date, decimal and geo entry
        /// becomes an extra field captioned with its key and showing its first value, geo values as
        /// invariant text.
        /// </summary>
        private static void AddAllFields(SearchResultItem item, IndexerWorker.ItemToIndex s)
        {
            foreach (var kv in s.Strings)
            {
                item.ExtraFields.Add(new SearchResultItemExtraField
                {
                    Value = kv.Value.FirstOrDefault(),
                    Caption = kv.Key,
                });
            }

            foreach (var kv in s.DatesOrg)
            {
                item.ExtraFields.Add(new SearchResultItemExtraField
                {
                    Value = kv.Value.FirstOrDefault(),
                    Caption = kv.Key,
                });
            }

            foreach (var kv in s.Decimals)
            {
                item.ExtraFields.Add(new SearchResultItemExtraField
                {
                    Value = kv.Value.FirstOrDefault(),
                    Caption = kv.Key,
                });
            }

            foreach (var kv in s.GeoPoint)
            {
                item.ExtraFields.Add(new SearchResultItemExtraField
                {
                    Value = kv.Value?.FirstOrDefault()?.ToInvariantString(),
                    Caption = kv.Key,
                });
            }

            foreach (var kv in s.GeoArea)
            {
                item.ExtraFields.Add(new SearchResultItemExtraField
                {
                    Value = kv.Value?.FirstOrDefault()?.ToInvariantString(),
                    Caption = kv.Key,
                });
            }

            foreach (var kv in s.GeoRaster)
            {
                item.ExtraFields.Add(new SearchResultItemExtraField
                {
                    Value = kv.Value?.FirstOrDefault(),
                    Caption = kv.Key,
                });
            }
        }

        /// <summary>
        /// Resolves a search parameter to its index field name and, for node type All, the matching
        /// leaf field. Returns true only when a leaf name was produced, which the QueryAddParam*
        /// helpers use to add a boosted clause on the leaf field. exact selects the keywordLower
        /// subfield for strings.
        /// </summary>
        public static bool GetNameForSearch(SearchParam sp, bool exact, out string name, out string nameLeaf)
        {
            nameLeaf = null;
            // Predefined common names map to fixed fields; only hashtags distinguishes All from
            // Leaf, and every other predefined field returns false with no leaf.
            if (PredefinedFields.AllPredefinedFields.TryGetValue(sp.CommonName, out name))
            {
                if (string.Equals(name, "hashtags", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (sp.NodeType == SearchNodeType.All)
                    {
                        name = "allHashtags.lower";
                        nameLeaf = "hashtags.lower";
                        return true;
                    }
                    if (sp.NodeType == SearchNodeType.Leaf)
                    {
                        name = "hashtags.lower";
                        return false;
                    }
                }
                return false;
            }

            var type = Extensions.GetTypeEnumAll(sp);
            switch (sp.NodeType)
            {
                case SearchNodeType.All:
                    switch (type)
                    {
                        case TypeEnum.String:
                            // Example: 'Title' as a String with node type All and exact true gives
                            // 'allStrings.Title.keywordLower' and leaf
                            // 'strings.Title.keywordLower'.
                            name = "allStrings." + sp.CommonName + (exact ? ".keywordLower" : "");
                            nameLeaf = "strings." + sp.CommonName + (exact ? ".keywordLower" : "");
                            return true;
                        case TypeEnum.DateTime:
                            name = "allDatesSearch." + sp.CommonName;
                            nameLeaf = "datesSearch." + sp.CommonName;
                            return true;
                        case TypeEnum.Decimal:
                            name = "allDecimals." + sp.CommonName;
                            nameLeaf = "decimals." + sp.CommonName;
                            return true;
                        case TypeEnum.GeoArea:
                            name = "allGeoArea." + sp.CommonName;
                            nameLeaf = "geoArea." + sp.CommonName;
                            return true;
                        case TypeEnum.GeoPoint:
                            name = "allGeoPoint." + sp.CommonName;
                            nameLeaf = "geoPoint." + sp.CommonName;
                            return true;
                        case TypeEnum.GeoRaster:
                            name = "allGeoRaster." + sp.CommonName;
                            nameLeaf = "geoRaster." + sp.CommonName;
                            return true;
                    }
                    break;
                case SearchNodeType.Leaf:
                    switch (type)
                    {
                        case TypeEnum.String:
                            name = "strings." + sp.CommonName + (exact ? ".keywordLower" : "");
                            return false;
                        case TypeEnum.DateTime:
                            name = "datesSearch." + sp.CommonName;
                            return false;
                        case TypeEnum.Decimal:
                            name = "decimals." + sp.CommonName;
                            return false;
                        case TypeEnum.GeoArea:
                            name = "geoArea." + sp.CommonName;
                            return false;
                        case TypeEnum.GeoPoint:
                            name = "geoPoint." + sp.CommonName;
                            return false;
                        case TypeEnum.GeoRaster:
                            name = "geoRaster." + sp.CommonName;
                            return false;
                    }
                    break;
                // Raw uses the common name as a literal index field path.
                case SearchNodeType.Raw:
                    name = sp.CommonName;
                    return false;
            }
            // Types without a mapping, such as Unknown, fall back to the raw common name without a
            // leaf.
            name = sp.CommonName;
            return false;
        }

        /// <summary>
        /// The same mapping without the leaf name; used by range, geo, like and empty clauses.
        /// </summary>
        private static string GetNameForSearch(SearchParam sp, bool exact)
        {
            if (PredefinedFields.AllPredefinedFields.TryGetValue(sp.CommonName, out var predefined))
            {
                if (string.Equals(predefined, "hashtags", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (sp.NodeType == SearchNodeType.All)
                    {
                        return "allHashtags.lower";
                    }
                    if (sp.NodeType == SearchNodeType.Leaf)
                    {
                        return "hashtags.lower";
                    }
                }
                return predefined;
            }

            var type = Extensions.GetTypeEnumAll(sp);
            switch (sp.NodeType)
            {
                case SearchNodeType.All:
                    switch (type)
                    {
                        case TypeEnum.String:
                            return "allStrings." + sp.CommonName + (exact ? ".keywordLower" : "");
                        case TypeEnum.DateTime:
                            return "allDatesSearch." + sp.CommonName;
                        case TypeEnum.Decimal:
                            return "allDecimals." + sp.CommonName;
                        case TypeEnum.GeoArea:
                            return "allGeoArea." + sp.CommonName;
                        case TypeEnum.GeoPoint:
                            return "allGeoPoint." + sp.CommonName;
                        case TypeEnum.GeoRaster:
                            return "allGeoRaster." + sp.CommonName;
                    }
                    break;
                case SearchNodeType.Leaf:
                    switch (type)
                    {
                        case TypeEnum.String:
                            return "strings." + sp.CommonName + (exact ? ".keywordLower" : "");
                        case TypeEnum.DateTime:
                            return "datesSearch." + sp.CommonName;
                        case TypeEnum.Decimal:
                            return "decimals." + sp.CommonName;
                        case TypeEnum.GeoArea:
                            return "geoArea." + sp.CommonName;
                        case TypeEnum.GeoPoint:
                            return "geoPoint." + sp.CommonName;
                        case TypeEnum.GeoRaster:
                            return "geoRaster." + sp.CommonName;
                    }
                    break;
                case SearchNodeType.Raw:
                    return sp.CommonName;
            }
            return sp.CommonName;
        }

        /// <summary>
        /// Index field for a terms aggregation: strings use the keyword subfield so buckets show
        /// the original text, shareName uses its keywordLower subfield, and other types map as in
        /// GetNameForSearch.
        /// </summary>
        private static string GetNameForAggregation(string name, TypeEnum type, SearchNodeType nodeType)
        {
            // Checked before the predefined lookup and on the name itself, case-insensitively; a
            // Raw hashtags request keeps the name as given.
            if (string.Equals(name, "hashtags", StringComparison.InvariantCultureIgnoreCase))
            {
                if (nodeType == SearchNodeType.All)
                {
                    return "allHashtags.lower";
                }
                if (nodeType == SearchNodeType.Leaf)
                {
                    return "hashtags.lower";
                }
                return name;
            }
            if (name == "shareName")
            {
                return name + ".keywordLower";
            }
            if (PredefinedFields.AllPredefinedFields.TryGetValue(name, out var predefined))
            {
                return predefined;
            }

            switch (nodeType)
            {
                case SearchNodeType.All:
                    switch (type)
                    {
                        case TypeEnum.String:
                            return "allStrings." + name + ".keyword";
                        case TypeEnum.DateTime:
                            return "allDatesSearch." + name;
                        case TypeEnum.Decimal:
                            return "allDecimals." + name;
                        case TypeEnum.GeoArea:
                            return "allGeoArea." + name;
                        case TypeEnum.GeoPoint:
                            return "allGeoPoint." + name;
                        case TypeEnum.GeoRaster:
                            return "allGeoRaster." + name;
                    }
                    break;
                case SearchNodeType.Leaf:
                    switch (type)
                    {
                        case TypeEnum.String:
                            return "strings." + name + ".keyword";
                        case TypeEnum.DateTime:
                            return "datesSearch." + name;
                        case TypeEnum.Decimal:
                            return "decimals." + name;
                        case TypeEnum.GeoArea:
                            return "geoArea." + name;
                        case TypeEnum.GeoPoint:
                            return "geoPoint." + name;
                        case TypeEnum.GeoRaster:
                            return "geoRaster." + name;
                    }
                    break;
                case SearchNodeType.Raw:
                    return name;
            }
            return name;
        }

        /// <summary>
        /// Index field for sorting: strings use the keywordLower subfield, e.g. Leaf 'Title' sorts
        /// on 'strings.Title.keywordLower'.
        /// </summary>
        private static string GetNameForSort(string name, TypeEnum type, SearchNodeType nodeType)
        {
            // 'hashtags' in exactly this case sorts on its lower subfield regardless of node type.
            if (name == "hashtags")
            {
                return name + ".lower";
            }
            if (name == "shareName")
            {
                return name + ".keywordLower";
            }
            if (PredefinedFields.AllPredefinedFields.TryGetValue(name, out _))
            {
                if (string.Equals(name, "hashtags", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (nodeType == SearchNodeType.All)
                    {
                        return "allHashtags.lower";
                    }
                    if (nodeType == SearchNodeType.Leaf)
                    {
                        return "hashtags.lower";
                    }
                }
                return name;
            }

            switch (nodeType)
            {
                case SearchNodeType.All:
                    switch (type)
                    {
                        case TypeEnum.String:
                            return "allStrings." + name + ".keywordLower";
                        case TypeEnum.DateTime:
                            return "allDatesSearch." + name;
                        case TypeEnum.Decimal:
                            return "allDecimals." + name;
                        case TypeEnum.GeoArea:
                            return "allGeoArea." + name;
                        case TypeEnum.GeoPoint:
                            return "allGeoPoint." + name;
                        case TypeEnum.GeoRaster:
                            return "allGeoRaster." + name;
                    }
                    break;
                case SearchNodeType.Leaf:
                    switch (type)
                    {
                        case TypeEnum.String:
                            return "strings." + name + ".keywordLower";
                        case TypeEnum.DateTime:
                            return "datesSearch." + name;
                        case TypeEnum.Decimal:
                            return "decimals." + name;
                        case TypeEnum.GeoArea:
                            return "geoArea." + name;
                        case TypeEnum.GeoPoint:
                            return "geoPoint." + name;
                        case TypeEnum.GeoRaster:
                            return "geoRaster." + name;
                    }
                    break;
                case SearchNodeType.Raw:
                    return name;
            }
            return name;
        }

        /// <summary>
        /// Date range on the non-exact field name; Between includes both ends, and each comparison
        /// operator sets a single bound.
        /// </summary>
        private DateRangeQuery CreateRangeQueryDate(SearchParam sp)
        {
            var query = new DateRangeQuery
            {
                Field = GetNameForSearch(sp, false)
            };
            if (sp.Operator == SearchOperator.Between)
            {
                var pair = sp.GetValuePair<DateTime>(false);
                query.GreaterThanOrEqualTo = pair[0];
                query.LessThanOrEqualTo = pair[1];
                return query;
            }

            // Convert.ToDateTime also accepts a date string, which it parses with the current
            // culture.
            var value = Convert.ToDateTime(sp.Values);
            switch (sp.Operator)
            {
                case SearchOperator.GreaterThan:
                    query.GreaterThan = value;
                    break;
                case SearchOperator.GreaterThanOrEqual:
                    query.GreaterThanOrEqualTo = value;
                    break;
                case SearchOperator.LessThan:
                    query.LessThan = value;
                    break;
                case SearchOperator.LessThanOrEqual:
                    query.LessThanOrEqualTo = value;
                    break;
            }
            return query;
        }

        /// <summary>
        /// Numeric range expressed in doubles; Between includes both ends, and each comparison
        /// operator sets a single bound.
        /// </summary>
        private NumericRangeQuery CreateRangeQueryDecimal(SearchParam sp)
        {
            var query = new NumericRangeQuery
            {
                Field = GetNameForSearch(sp, false)
            };
            if (sp.Operator == SearchOperator.Between)
            {
                var pair = sp.GetValuePair<double>(true);
                query.GreaterThanOrEqualTo = pair[0];
                query.LessThanOrEqualTo = pair[1];
                return query;
            }

            var value = Convert.ToDouble(sp.Values);
            switch (sp.Operator)
            {
                case SearchOperator.GreaterThan:
                    query.GreaterThan = value;
                    break;
                case SearchOperator.GreaterThanOrEqual:
                    query.GreaterThanOrEqualTo = value;
                    break;
                case SearchOperator.LessThan:
                    query.LessThan = value;
                    break;
                case SearchOperator.LessThanOrEqual:
                    query.LessThanOrEqualTo = value;
                    break;
            }
            return query;
        }

        /// <summary>
        /// String range on the exact field name, which for custom string fields is the keywordLower
        /// subfield.
        /// </summary>
        private TermRangeQuery CreateRangeQueryString(SearchParam sp, bool convert = false)
        {
            var query = new TermRangeQuery
            {
                Field = GetNameForSearch(sp, true)
            };
            if (sp.Operator == SearchOperator.Between)
            {
                var pair = sp.GetValuePair<string>(convert);
                query.GreaterThanOrEqualTo = pair[0];
                query.LessThanOrEqualTo = pair[1];
                return query;
            }

            // With convert false the value must already be a string or the cast throws; with
            // convert true any value is turned into text by Convert.ToString first.
            var value = convert ? Convert.ToString(sp.Values) : (string)sp.Values;
            switch (sp.Operator)
            {
                case SearchOperator.GreaterThan:
                    query.GreaterThan = value;
                    break;
                case SearchOperator.GreaterThanOrEqual:
                    query.GreaterThanOrEqualTo = value;
                    break;
                case SearchOperator.LessThan:
                    query.LessThan = value;
                    break;
                case SearchOperator.LessThanOrEqual:
                    query.LessThanOrEqualTo = value;
                    break;
            }
            return query;
        }

        /// <summary>
        /// Maps the two geo operators to shape relations; any other operator throws.
        /// </summary>
        private GeoShapeRelation GeoQuerySearchOp(SearchOperator searchOp)
        {
            if (searchOp == SearchOperator.GeoIntersects)
            {
                return GeoShapeRelation.Intersects;
            }
            if (searchOp == SearchOperator.GeoWithin)
            {
                return GeoShapeRelation.Within;
            }
            throw new ArgumentException($"The Geo search query does not support: {searchOp}!", nameof(searchOp));
        }

        /// <summary>
        /// Approximates a circle with a polygon by asking the cluster: an ingest pipeline
        /// simulation with a circle processor converts one document and the resulting shape is read
        /// back, so each call costs a round trip. Errors are logged and rethrown.
        /// </summary>
        private PolygonGeoShape ConvertCircleToPolygon(GeoCircle geoCircle)
        {
            try
            {
                // Error distance in meters is 0.2 up to a 1000 m radius and radius/5000 beyond, so
                // a 10000 m radius allows 2 m.
                double errorDistance = 0.2;
                if (geoCircle.Radius > 1000)
                {
                    errorDistance = geoCircle.Radius / 5000;
                }
                // The radius is sent rounded to whole meters in invariant format with an 'm'
                // suffix, e.g. 1500 becomes '1500m'.
                var nestCircle = new CircleGeoShape(new GeoCoordinate(geoCircle.Latitude, geoCircle.Longitude),
                    geoCircle.Radius.ToString("F0", CultureInfo.InvariantCulture) + "m");

                // The simulated document holds the circle under the field 'circle', which the
                // processor turns into a geo_shape polygon; only the first resulting document is
                // used.
                var simulation = _elasticClient.Ingest.SimulatePipeline(s => s
                    .Pipeline(p => p
                        .Processors(proc => proc
                            .Circle<Dictionary<string, CircleGeoShape>>(c => c
                                .ErrorDistance(errorDistance)
                                .Field("circle")
                                .ShapeType(ShapeType.GeoShape))))
                    .Documents(docs => docs
                        .Document(d => d
                            .Source(new Dictionary<string, CircleGeoShape> { { "circle", nestCircle } })
                            .Index(""))))
                    .Documents.FirstOrDefault();

                if (simulation == null)
                {
                    throw new ArgumentException($"Unable to convert '{geoCircle}' into a Polygon (no result)");
                }

                // The converted source is re-read as a polygon under the same key; GetOrDefault
                // gives null if the key is missing.
                var outPolygon = simulation.Document.Source.As<Dictionary<string, PolygonGeoShape>>().GetOrDefault("circle");
                // The debug text is built only when debug logging runs, listing the circle and the
                // polygon's outer ring as longitude/latitude pairs.
                Nornenia.Unify.Common.Extensions.DebugCmn(_log, () =>
                {
                    var culture = CultureInfo.InvariantCulture;
                    var circleText = string.Format("CIRCLE ({0} {1} {2})",
                        geoCircle.Longitude.ToString(culture), geoCircle.Latitude.ToString(culture), geoCircle.Radius);
                    var polygonText = new System.Text.StringBuilder("POLYGON ((");
                    foreach (var coordinate in outPolygon.Coordinates.First())
                    {
                        polygonText.Append(coordinate.Longitude.ToString(culture));
                        polygonText.Append(" ");
                        polygonText.Append(coordinate.Latitude.ToString(culture));
                        polygonText.Append(",");
                    }
                    // Drops the trailing comma left by the loop.
                    polygonText.Remove(polygonText.Length - 1, 1);
                    polygonText.Append("))");
                    return string.Format("ConvertCircleToPolygon: errorDistance:{0} \r\n{1}\r\n{2}", errorDistance, circleText, polygonText);
                }, "ConvertCircleToPolygon");
                return outPolygon;
            }
            catch (Exception ex)
            {
                _log.Error($"Error converting the circle '{geoCircle}' to a polygon: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the geo clause for a parameter: the field's value type picks the query kind and
        /// the search value's runtime type picks its shape.
        /// </summary>
        private QueryBase CreateGeoQuery(SearchParam searchParam)
        {
            string fieldName = GetNameForSearch(searchParam, true);
            if (searchParam.ValType == ValueType.GeoArea)
            {
                // Computed first, so an unsupported operator throws even for a point value, which
                // itself always uses Intersects.
                var relation = GeoQuerySearchOp(searchParam.Operator);
                if (searchParam.Values is GeoPointValue point)
                {
                    return new GeoShapeQuery
                    {
                        Field = fieldName,
                        Relation = GeoShapeRelation.Intersects,
                        Shape = Extensions.ConvertToGeoShape(point),
                    };
                }
                // Circles are not sent as circles; the cluster converts them to polygons first.
                if (searchParam.Values is GeoCircle circle)
                {
                    return new GeoShapeQuery
                    {
                        Field = fieldName,
                        Relation = relation,
                        Shape = ConvertCircleToPolygon(circle),
                    };
                }
                if (searchParam.Values is GeoShape shape)
                {
                    return new GeoShapeQuery
                    {
                        Field = fieldName,
                        Relation = relation,
                        Shape = Extensions.ConvertToGeoShape(shape),
                    };
                }
            }
            // Point fields ignore the operator: a point matches within 1 cm, a circle becomes a
            // distance query of its radius in meters, and a shape becomes a polygon query on its
            // points.
            if (searchParam.ValType == ValueType.GeoPoint)
            {
                if (searchParam.Values is GeoPointValue point)
                {
                    return new GeoDistanceQuery
                    {
                        Field = fieldName,
                        Distance = new Distance(1d, DistanceUnit.Centimeters),
                        Location = Extensions.ConvertToGeoLocation(point),
                    };
                }
                if (searchParam.Values is GeoCircle circle)
                {
                    return new GeoDistanceQuery
                    {
                        Field = fieldName,
                        Distance = new Distance((double)circle.Radius, DistanceUnit.Meters),
                        Location = Extensions.ConvertToGeoLocation(circle),
                    };
                }
                if (searchParam.Values is GeoShape shape)
                {
                    return new GeoPolygonQuery
                    {
                        Field = fieldName,
                        Points = Extensions.ConvertToGeoLocations(shape),
                    };
                }
            }
            // Reached when the value type is not a geo type or the value is none of point, circle
            // or shape.
            throw new ArgumentException($"The operator {searchParam.Operator} requires a GEO data type (search for {searchParam.CommonName})!");
        }

        /// <summary>
        /// Emulates a 'like' on numbers as ranges of values whose digits start with the given
        /// number. Example: 12 gives [12,13) and, being whole, [120,130), [1200,1300) and so on up
        /// to 12e13, 14 ranges in all; 1.5 gives only [1.5,1.6); 12.0 keeps its scale of 1 and
        /// gives [12.0,12.1), then [120,121) onward.
        /// </summary>
        private List<NumericRangeQuery> ExpandNumberSearchParam(SearchParam searchParam, string fieldName)
        {
            var result = new List<NumericRangeQuery>(21);
            decimal value = Convert.ToDecimal(searchParam.Values);
            bool negative = value < decimal.Zero;
            // GetBits exposes the 96-bit mantissa and, in the fourth element, the scale in bits
            // 16-23; the byte cast drops the sign bit, and rebuilding with the same scale lets
            // 'to' add one unit in the last decimal place.
            int[] bits = decimal.GetBits(value);
            byte scale = (byte)(bits[3] >> 16);
            double from = Convert.ToDouble(new decimal(bits[0], bits[1], bits[2], negative, scale));
            // For negative values the added unit is negative too, so -12 gives from -12 and to
            // -13.
            double to = Convert.ToDouble(new decimal(bits[0], bits[1], bits[2], negative, scale) + new decimal(1, 0, 0, negative, scale));

            // Negative ranges are mirrored: -12 becomes above -13 and up to -12, the counterpart
            // of [12,13).
            Func<double, double, NumericRangeQuery> createRange = (lower, upper) => negative
                ? new NumericRangeQuery { Field = fieldName, GreaterThan = upper, LessThanOrEqualTo = lower }
                : new NumericRangeQuery { Field = fieldName, GreaterThanOrEqualTo = lower, LessThan = upper };

            result.Add(createRange(from, to));
            if (value % decimal.One == decimal.Zero)
            {
                // Integer values also match the same digits followed by more digits
                for (int i = 0; i < 20; i++)
                {
                    from *= 10d;
                    to *= 10d;
                    // Stops once the lower bound passes 1e15 in magnitude; the loop allows at most
                    // 20 extra ranges, hence the capacity of 21.
                    if (negative ? from < -1e+15 : from > 1e+15)
                    {
                        break;
                    }
                    result.Add(createRange(from, to));
                }
            }
            return result;
        }

        /// <summary>
        /// Translates the flat parameter list into bool clauses, with BracketOpen and BracketClose
        /// parameters delimiting nested bool queries. Each group takes the occurrence of its
        /// opening parameter, so '(' with MustNot followed by two Must terms and ')' adds one
        /// must_not clause holding a bool of both terms.
        /// </summary>
        private void QueryAddParam(BoolQueryList query, IList<SearchParam> parameterList)
        {
            if (parameterList == null || parameterList.Count == 0)
            {
                return;
            }

            // currQuery is the bool being filled; queryStack holds the enclosing bools and
            // occuranceStack the occurrences to use when each bracket closes. Both stacks are
            // created on the first bracket only.
            var currQuery = query;
            Stack<BoolQueryList> queryStack = null;
            Stack<SearchOccurance> occuranceStack = null;
            foreach (var spOrg in parameterList)
            {
                // Leaf boosting applies to All-node parameters that set BoostLeafNode; the flag is
                // taken from the original parameter before ConvertPredefined.
                bool boostLeaf = spOrg.NodeType == SearchNodeType.All && spOrg.BoostLeafNode.HasValue;
                if (spOrg.Operator == SearchOperator.BracketOpen)
                {
                    if (queryStack == null)
                    {
                        queryStack = new Stack<BoolQueryList>();
                        occuranceStack = new Stack<SearchOccurance>();
                    }
                    queryStack.Push(currQuery);
                    occuranceStack.Push(spOrg.Occurance);
                    currQuery = new BoolQueryList();
                }
                else if (spOrg.Operator == SearchOperator.BracketClose)
                {
                    if (queryStack == null || queryStack.Count == 0)
                    {
                        throw new ArgumentException($"Syntax Error: Unmatched '{SearchOperator.BracketClose}' without a preceding '{SearchOperator.BracketOpen}'.");
                    }
                    var parentQuery = queryStack.Pop();
                    // A group whose own parameters used Should gets minimum_should_match 1 before
                    // it is attached, so at least one of them must match.
                    if (currQuery.HasShouldList)
                    {
                        currQuery.MinimumShouldMatch = 1;
                    }
                    var occurance = occuranceStack.Pop();
                    parentQuery.Add(occurance, currQuery);
                    currQuery = parentQuery;
                }
                else
                {
                    // Predefined common names are rewritten first; both the converted and the
                    // original parameter go to the helpers, the original supplying the boost
                    // value.
                    var sp = spOrg.ConvertPredefined();
                    // Marks that this bool's should clauses come from the caller, so HasShouldList
                    // enables minimum_should_match; should clauses added only for leaf boosting
                    // leave it unset and stay optional score boosts.
                    if (sp.Occurance == SearchOccurance.Should)
                    {
                        currQuery.ShouldForSearch = true;
                    }

                    // Dispatch by operator; anything not listed, such as the comparison operators
                    // and Between, becomes a range clause.
                    if (sp.Operator == SearchOperator.In)
                    {
                        QueryAddParamIn(currQuery, spOrg, boostLeaf, sp);
                    }
                    else if (sp.Operator == SearchOperator.Equal)
                    {
                        QueryAddParamEqual(currQuery, spOrg, boostLeaf, sp);
                    }
                    else if (sp.Operator == SearchOperator.Like)
                    {
                        QueryAddParamLike(currQuery, spOrg, boostLeaf, sp);
                    }
                    else if (sp.Operator == SearchOperator.Empty)
                    {
                        QueryAddParamEmpty(currQuery, spOrg, sp);
                    }
                    else if (sp.Operator == SearchOperator.Script)
                    {
                        QueryAddParamScript(currQuery, sp);
                    }
                    else if (sp.Operator == SearchOperator.EndsWith || sp.Operator == SearchOperator.BeginsWith)
                    {
                        QueryAddParamSearchAsYouType(currQuery, spOrg, sp);
                    }
                    else if (sp.Operator == SearchOperator.GeoWithin || sp.Operator == SearchOperator.GeoIntersects)
                    {
                        QueryAddParamGeo(currQuery, spOrg, boostLeaf, sp);
                    }
                    else
                    {
                        QueryAddParamRange(currQuery, spOrg, boostLeaf, sp);
                    }
                }
            }

            // Any bracket still open at the end is a syntax error.
            if (queryStack != null && queryStack.Count > 0)
            {
                throw new ArgumentException($"Syntax Error: Unmatched '{SearchOperator.BracketOpen}' without a preceding '{SearchOperator.BracketClose}' at the end.");
            }
            // In a bool with must or filter clauses Elasticsearch treats should as optional;
            // minimum_should_match 1 makes at least one caller-given should clause required at the
            // top level, which always has filter clauses.
            if (query.HasShouldList)
            {
                query.MinimumShouldMatch = 1;
            }
        }

        /// <summary>
        /// Adds a range clause typed by the parameter, and for boosted All parameters with Must or
        /// Should occurrence also a should clone on the leaf field carrying BoostLeafNode.
        /// </summary>
        private void QueryAddParamRange(BoolQueryList currQuery, SearchParam spOrg, bool boostLeaf, SearchParam sp)
        {
            var type = sp.GetTypeEnum();
            // The leaf clone is made only when GetNameForSearch produced a leaf name and the
            // parameter asked for boosting.
            bool boostLeafNode = GetNameForSearch(sp, true, out var name, out var nameLeaf) & boostLeaf;
            QueryBase rangeQuery;
            if (type == TypeEnum.DateTime)
            {
                var dateQuery = CreateRangeQueryDate(sp);
                if (boostLeafNode && Extensions.IsMustOrShould(sp))
                {
                    currQuery.Add(SearchOccurance.Should, Extensions.Clone(dateQuery, nameLeaf, spOrg.BoostLeafNode));
                }
                rangeQuery = dateQuery;
            }
            else if (type == TypeEnum.Decimal)
            {
                var decimalQuery = CreateRangeQueryDecimal(sp);
                if (boostLeafNode && Extensions.IsMustOrShould(sp))
                {
                    currQuery.Add(SearchOccurance.Should, Extensions.Clone(decimalQuery, nameLeaf, spOrg.BoostLeafNode));
                }
                rangeQuery = decimalQuery;
            }
            else if (type == TypeEnum.String)
            {
                var stringQuery = CreateRangeQueryString(sp, false);
                if (boostLeafNode && Extensions.IsMustOrShould(sp))
                {
                    currQuery.Add(SearchOccurance.Should, Extensions.Clone(stringQuery, nameLeaf, spOrg.BoostLeafNode));
                }
                rangeQuery = stringQuery;
            }
            else
            {
                // Types other than date, decimal and string compare as strings after
                // Convert.ToString.
                var convertedQuery = CreateRangeQueryString(sp, true);
                if (boostLeafNode && Extensions.IsMustOrShould(sp))
                {
                    currQuery.Add(SearchOccurance.Should, Extensions.Clone(convertedQuery, nameLeaf, spOrg.BoostLeafNode));
                }
                rangeQuery = convertedQuery;
            }
            // The main clause goes in after any leaf clone, under the parameter's own occurrence.
            currQuery.Add(sp.Occurance, rangeQuery);
        }

        /// <summary>
        /// Geo parameters are accepted only on GeoArea or GeoPoint fields; the boosted leaf clone
        /// follows the same rule as for ranges.
        /// </summary>
        private void QueryAddParamGeo(BoolQueryList currQuery, SearchParam spOrg, bool boostLeaf, SearchParam sp)
        {
            var type = Extensions.GetTypeEnumAll(sp);
            bool boostLeafNode = GetNameForSearch(sp, true, out var name, out var nameLeaf) & boostLeaf;
            if (type != TypeEnum.GeoArea && type != TypeEnum.GeoPoint)
            {
                throw new ArgumentException($"The operator {sp.Operator} requires a GEO data type (search for {name})!");
            }

            var geoQuery = CreateGeoQuery(sp);
            if (boostLeafNode && Extensions.IsMustOrShould(sp))
            {
                currQuery.Add(SearchOccurance.Should, Extensions.CloneGeo(geoQuery, nameLeaf, spOrg.BoostLeafNode));
            }
            currQuery.Add(sp.Occurance, geoQuery);
        }

        /// <summary>
        /// Runs the parameter value as an inline script query in the cluster's default script
        /// language; the common name becomes the query's name, reported among matched queries.
        /// </summary>
        private static void QueryAddParamScript(BoolQueryList currQuery, SearchParam sp)
        {
            var scriptQuery = new ScriptQuery
            {
                Name = sp.CommonName,
                Script = new InlineScriptDescriptor(sp.Values.ToString()),
            };
            currQuery.Add(sp.Occurance, scriptQuery);
        }

        /// <summary>
        /// Adds a 'like' clause: decimals become the digit-prefix ranges of ExpandNumberSearchParam
        /// wrapped in one bool, strings a query_string with wildcards on the non-exact field; other
        /// types add nothing.
        /// </summary>
        private void QueryAddParamLike(BoolQueryList currQuery, SearchParam spOrg, bool boostLeaf, SearchParam sp)
        {
            var type = sp.GetTypeEnum();
            bool boostLeafNode = GetNameForSearch(sp, true, out var name, out var leafName) & boostLeaf;
            QueryStringQuery likeQuery = null;
            List<NumericRangeQuery> numberQueries = null;
            if (type == TypeEnum.Decimal)
            {
                var decLike = new BoolQueryList();
                numberQueries = ExpandNumberSearchParam(sp, name);
                numberQueries.ForEach(x => decLike.AddShould(x));
                // The inner bool has only should clauses and no must or filter, so Elasticsearch
                // requires one of them to match without minimum_should_match being set.
                currQuery.Add(sp.Occurance, decLike);
            }
            else if (type == TypeEnum.String || type == TypeEnum.Unknown)
            {
                // Leading wildcards are allowed, so '*port' works, and AnalyzeWildcard runs
                // wildcard terms through the field's analyzer.
                likeQuery = new QueryStringQuery
                {
                    AllowLeadingWildcard = true,
                    AnalyzeWildcard = true,
                    Fields = GetNameForSearch(sp, false),
                    Query = sp.Values.ToString(),
                };
                currQuery.Add(sp.Occurance, likeQuery);
            }

            if (boostLeafNode && Extensions.IsMustOrShould(sp))
            {
                if (numberQueries != null)
                {
                    // Each range is cloned onto the leaf field with the boost, inside its own
                    // should-only bool.
                    var decLikeLeaf = new BoolQueryList();
                    numberQueries.ForEach(x =>
                    {
                        var leafQuery = Extensions.Clone(x, leafName, null);
                        leafQuery.Boost = spOrg.BoostLeafNode;
                        decLikeLeaf.AddShould(leafQuery);
                    });
                    currQuery.Add(SearchOccurance.Should, decLikeLeaf);
                    return;
                }
                if (likeQuery != null)
                {
                    var leafQuery = new QueryStringQuery
                    {
                        AllowLeadingWildcard = true,
                        AnalyzeWildcard = true,
                        Fields = leafName,
                        Query = likeQuery.Query,
                        Boost = spOrg.BoostLeafNode,
                    };
                    currQuery.Add(SearchOccurance.Should, leafQuery);
                }
            }
        }

        /// <summary>
        /// Exact match with a term query on the exact field name; boosted All parameters also get a
        /// should term on the leaf field.
        /// </summary>
        private void QueryAddParamEqual(BoolQueryList currQuery, SearchParam spOrg, bool boostLeaf, SearchParam sp)
        {
            bool boostLeafNode = GetNameForSearch(sp, true, out var name, out var nameLeaf) & boostLeaf;
            var termQuery = new TermQuery
            {
                Field = name,
                Value = sp.Values,
            };
            currQuery.Add(sp.Occurance, termQuery);
            if (boostLeafNode && Extensions.IsMustOrShould(sp))
            {
                var leafQuery = new TermQuery
                {
                    Field = nameLeaf,
                    Value = termQuery.Value,
                    Boost = spOrg.BoostLeafNode,
                };
                currQuery.Add(SearchOccurance.Should, leafQuery);
            }
        }

        /// <summary>
        /// Tests emptiness by inverting an exists query: 'empty' under Must, Should or Filter
        /// becomes must_not exists, while 'empty' under MustNot, meaning 'has a value', becomes a
        /// filter on exists. A Should occurrence is therefore turned into a required condition.
        /// </summary>
        private void QueryAddParamEmpty(BoolQueryList currQuery, SearchParam spOrg, SearchParam sp)
        {
            string name = GetNameForSearch(sp, false);
            var existsQuery = new ExistsQuery { Field = name };
            switch (sp.Occurance)
            {
                case SearchOccurance.MustNot:
                    currQuery.Add(SearchOccurance.Filter, existsQuery);
                    return;
                case SearchOccurance.Must:
                    currQuery.Add(SearchOccurance.MustNot, existsQuery);
                    return;
                case SearchOccurance.Should:
                    currQuery.Add(SearchOccurance.MustNot, existsQuery);
                    return;
                case SearchOccurance.Filter:
                    currQuery.Add(SearchOccurance.MustNot, existsQuery);
                    return;
                default:
                    throw new ArgumentException($"The 'Empty' search parameter does not support a '{nameof(SearchOccurance)}' with a value of '{sp.Occurance}'");
            }
        }

        /// <summary>
        /// BeginsWith and EndsWith. A decimal BeginsWith reuses the digit-prefix like expansion
        /// without leaf boosting; strings use a prefix query for BeginsWith and a wildcard query
        /// for EndsWith, with Values taken unchanged as the wildcard pattern. Every other type and
        /// operator pair throws.
        /// </summary>
        private void QueryAddParamSearchAsYouType(BoolQueryList currQuery, SearchParam spOrg, SearchParam sp)
        {
            var type = sp.GetTypeEnum();
            if (type == TypeEnum.Decimal && sp.Operator == SearchOperator.BeginsWith)
            {
                QueryAddParamLike(currQuery, spOrg, false, sp);
                return;
            }

            if (type == TypeEnum.Unknown || type == TypeEnum.String)
            {
                // Exact name, so for custom string fields the prefix and wildcard run on the
                // keywordLower subfield.
                GetNameForSearch(sp, true, out var name, out _);
                if (sp.Operator == SearchOperator.BeginsWith)
                {
                    var prefixQuery = new PrefixQuery
                    {
                        Field = name,
                        Value = sp.Values,
                    };
                    currQuery.Add(sp.Occurance, prefixQuery);
                    return;
                }
                if (sp.Operator == SearchOperator.EndsWith)
                {
                    var wildcardQuery = new WildcardQuery
                    {
                        Field = name,
                        Value = sp.Values,
                    };
                    currQuery.Add(sp.Occurance, wildcardQuery);
                    return;
                }
            }
            throw new ArgumentException($"The operator '{sp.Operator}' is not supported for a type of '{type}'");
        }

        /// <summary>
        /// Matches any of several values with a terms query on the exact field name; boosted All
        /// parameters also get a should terms clause on the leaf field.
        /// </summary>
        private void QueryAddParamIn(BoolQueryList currQuery, SearchParam spOrg, bool boostLeaf, SearchParam sp)
        {
            bool boostLeafNode = GetNameForSearch(sp, true, out var name, out var nameLeaf) & boostLeaf;
            var termsQuery = new TermsQuery
            {
                Field = name,
                Terms = sp.GetValueAsEnumerable(),
            };
            currQuery.Add(sp.Occurance, termsQuery);
            if (boostLeafNode && Extensions.IsMustOrShould(sp))
            {
                var leafQuery = new TermsQuery
                {
                    Field = nameLeaf,
                    Terms = termsQuery.Terms,
                    Boost = spOrg.BoostLeafNode,
                };
                currQuery.Add(SearchOccurance.Should, leafQuery);
            }
        }

        /// <summary>
        /// Converts an item URI to the form held in the itemUri field, as used by the
        /// CurrentItemUri filter; ItemUriNormalizeBack reverses it for aggregation keys.
        /// </summary>
        public static string ItemUriNormalize(ItemURI uri)
        {
            return IndexerWorker.ItemUriForSearch(uri, true);
        }

        public static string ItemUriNormalizeBack(string txt)
        {
            int start = txt.IndexOf("@share=");
            // start > 0, so a term that begins with '@share=' is handled as having no share part.
            if (start > 0)
            {
                var builder = new System.Text.StringBuilder(txt);
                int toReplace = 2;
                for (int i = start; i < builder.Length && toReplace > 0; i++)
                {
                    if (builder[i] == '\\')
                    {
                        builder[i] = '|';
                        toReplace--;
                    }
                }
                if (toReplace > 0)
                {
                    return null;
                }
                txt = builder.ToString();
            }
            else
            {
                start = 0;
            }

            // Searched from start, so the share part's converted separators are not revisited; a
            // term with no backslash after that point is returned unchanged.
            int pathIdx = txt.IndexOf("\\", start);
            if (pathIdx > 0)
            {
                // Copies everything before the backslash, then adds '@path=' and the rest without
                // the backslash.
                var builder = new System.Text.StringBuilder(txt, 0, pathIdx, txt.Length + 8);
                builder.Append("@path=");
                builder.Append(txt.Substring(pathIdx + 1));
                txt = builder.ToString();
            }
            return txt;
        }

        /// <summary>
        /// All mailbox, workspace and archive hierarchy ids in that order; share hierarchies are
        /// not included.
        /// </summary>
        private List<int> GetAllHierarchies()
        {
            if (_fetchHierarchies == null)
            {
                throw new ArgumentException("The '_fetchHierarchies' function is not set!");
            }
            var result = new List<int>();
            result.AddRange(_fetchHierarchies(HierarchySiteType.Mailbox));
            result.AddRange(_fetchHierarchies(HierarchySiteType.Workspace));
            result.AddRange(_fetchHierarchies(HierarchySiteType.Archive));
            return result;
        }

        /// <summary>
        /// Builds the filter clauses: access (the user or one of the groups) combined with the
        /// scope restriction, then browse-group and deleted-status filters. All of them go into
        /// filter context, so they restrict results without affecting scores.
        /// </summary>
        private void QueryAddFilter(BoolQueryList query, int userId, List<int> groups, SearchQuery searchQuery)
        {
            TermQuery userQuery = null;
            TermsQuery groupQuery = null;
            // User id 0 or no groups leave the matching query null; the '|' operators below
            // combine whichever exist.
            if (userId != 0)
            {
                userQuery = new TermQuery
                {
                    Field = "allowedUsers",
                    Value = userId,
                };
            }
            if (groups != null && groups.Count > 0)
            {
                groupQuery = new TermsQuery
                {
                    Field = "allowedGroups",
                    Terms = groups.Cast<object>(),
                };
            }

            List<QueryContainer> filters = null;
            // CurrentItemUri scope keeps documents that have the normalized current item URI as an
            // itemUri term.
            if (searchQuery.Scope == SearchScope.CurrentItemUri)
            {
                string itemUri = ItemUriNormalize(new ItemURI(searchQuery.CurrentItemUri));
                var itemQuery = new TermQuery
                {
                    Field = "itemUri",
                    Value = itemUri,
                };
                filters = new List<QueryContainer> { (userQuery | groupQuery) & itemQuery };
            }
            else if (searchQuery.Scope == SearchScope.Site)
            {
                if (searchQuery.SiteType == HierarchySiteType.Shares)
                {
                    // First throws when there is no share hierarchy, so a shares site search
                    // requires one; the filter then matches every mailbox, workspace and archive
                    // hierarchy under that share, e.g. hierarchy 5 with share 9 gives
                    // '…hierarchy=5@share=9'.
                    int shareHierarchy = _fetchHierarchies(HierarchySiteType.Shares).First();
                    var itemUris = GetAllHierarchies().Select(hid => string.Format("nornenia-item://hierarchy={0}@share={1}", hid, shareHierarchy));
                    var siteQuery = new TermsQuery
                    {
                        Field = "itemUri",
                        Terms = itemUris,
                    };
                    filters = new List<QueryContainer> { (userQuery | groupQuery) & siteQuery };
                }
                else
                {
                    // Other site types match the root URI of each hierarchy of that type.
                    var itemUris = _fetchHierarchies(searchQuery.SiteType).Select(hid => string.Format("nornenia-item://hierarchy={0}", hid));
                    var siteQuery = new TermsQuery
                    {
                        Field = "itemUri",
                        Terms = itemUris,
                    };
                    filters = new List<QueryContainer> { (userQuery | groupQuery) & siteQuery };
                }
            }
            else
            {
                if (_fetchHierarchies == null)
                {
                    throw new ArgumentException("The '_fetchHierarchies' function is not set!");
                }
                // All-sites scope: FirstOrDefault gives 0 when there is no share hierarchy, and 0
                // suppresses the share variants below.
                int shareHierarchy = _fetchHierarchies(HierarchySiteType.Shares).FirstOrDefault();
                List<int> hierarchyIds;
                if (indexMap == null)
                {
                    hierarchyIds = GetAllHierarchies();
                }
                else
                {
                    // The ids come from the constructor mappings, so in this scope hierarchies
                    // without a mapping are not searched, and the share hierarchy is dropped from
                    // the list.
                    hierarchyIds = new List<int>(indexMap.Keys);
                    hierarchyIds.Remove(shareHierarchy);
                }

                // Room for a plain and a share URI per hierarchy, as each id can add both.
                var itemUris = new List<string>(hierarchyIds.Count * 2 + 1);
                foreach (var hid in hierarchyIds)
                {
                    itemUris.Add(string.Format("nornenia-item://hierarchy={0}", hid));
                    if (shareHierarchy != 0)
                    {
                        itemUris.Add(string.Format("nornenia-item://hierarchy={0}@share={1}", hid, shareHierarchy));
                    }
                }
                var hierarchiesQuery = new TermsQuery
                {
                    Field = "itemUri",
                    Terms = itemUris,
                };
                filters = new List<QueryContainer> { (userQuery | groupQuery) & hierarchiesQuery };
            }

            // Unless non-browsable items are requested, documents with a browseGroup are visible
            // only to members of one of those groups, while documents without one stay visible to
            // everybody.
            if (!searchQuery.NonBrowsable)
            {
                var browseGroupExists = new ExistsQuery { Field = "browseGroup" };
                if (groups == null || groups.Count == 0)
                {
                    filters.Add(!browseGroupExists);
                }
                else
                {
                    var browseGroupQuery = new TermsQuery
                    {
                        Field = "browseGroup",
                        Terms = groups.Cast<object>(),
                    };
                    filters.Add(browseGroupQuery | !browseGroupExists);
                }
            }

            // NotDeleted and Deleted restrict on the flag; any other status lets both through.
            if (searchQuery.DelStatus == DeletedStatus.NotDeleted)
            {
                filters.Add(new TermQuery
                {
                    Field = "deleted",
                    Value = false,
                });
            }
            else if (searchQuery.DelStatus == DeletedStatus.Deleted)
            {
                filters.Add(new TermQuery
                {
                    Field = "deleted",
                    Value = true,
                });
            }
            // The list is adopted as the bool's filter clauses; since CreateQuery runs
            // QueryAddFilter first on a fresh bool, later filter clauses are appended to this same
            // list.
            query.AppendFilter(filters);
        }

        /// <summary>
        /// Null, empty and all-asterisk text such as '***' count as no text, so no text clause is
        /// added and the filters and parameters alone decide.
        /// </summary>
        private bool IsEmptyOrWildcardOnly(string searchString)
        {
            if (string.IsNullOrEmpty(searchString))
            {
                return true;
            }
            return searchString.All(ch => ch == '*');
        }

        /// <summary>
        /// Combines filters, parameter clauses and the free-text clause into one bool; the text
        /// goes in as must, so it contributes to scoring while the filters do not.
        /// </summary>
        private QueryContainer CreateQuery(int userId, List<int> groups, SearchQuery searchQuery)
        {
            var query = new BoolQueryList();
            QueryAddFilter(query, userId, groups, searchQuery);
            QueryAddParam(query, searchQuery.Parameters);
            if (!IsEmptyOrWildcardOnly(searchQuery.SearchText))
            {
                QueryBase textQuery;
                // Advanced text uses the full Lucene query syntax on ipAll and fails on syntax
                // errors; otherwise simple_query_string is used, which ignores invalid syntax
                // instead of failing.
                if (searchQuery.AdvancedSearchText)
                {
                    textQuery = new QueryStringQuery
                    {
                        Query = searchQuery.SearchText,
                        DefaultField = "ipAll",
                    };
                }
                else
                {
                    textQuery = new SimpleQueryStringQuery
                    {
                        Query = searchQuery.SearchText,
                        Fields = "ipAll",
                    };
                }
                query.AddMust(textQuery);
            }
            return query;
        }

        /// <summary>
        /// Null sorting leaves the request unsorted, so hits come in score order; Direction 0 means
        /// ascending and any other value descending.
        /// </summary>
        private List<ISort> CreateSort(List<SearchSort> sorting)
        {
            if (sorting == null)
            {
                return null;
            }

            var result = new List<ISort>(sorting.Count);
            foreach (var sort in sorting)
            {
                result.Add(new FieldSort
                {
                    Field = GetNameForSort(sort.CommonName, sort.FieldType, sort.NodeType),
                    Order = sort.Direction == 0 ? SortOrder.Ascending : SortOrder.Descending,
                });
            }
            return result;
        }

        /// <summary>
        /// Adapter for the per-call format cache, fetching the format with the given id.
        /// </summary>
        private ElementFormat FetchFormatById(int id)
        {
            return _fetchFormat(id);
        }

        /// <summary>
        /// Ignores the key it is given and always fetches format 0, the fallback format.
        /// </summary>
        private ElementFormat FetchDefaultFormat(int id)
        {
            return _fetchFormat(0);
        }

        /// <summary>
        /// A BoolQuery that keeps a typed list per clause kind so clauses can be added one by one;
        /// on the first add the list is assigned to the matching base property, and later adds
        /// append to that same list object.
        /// </summary>
        private class BoolQueryList : BoolQuery
        {
            public List<QueryContainer> FilterList { get; private set; }
            public List<QueryContainer> MustList { get; private set; }
            public List<QueryContainer> MustNotList { get; private set; }
            public List<QueryContainer> ShouldList { get; private set; }

            public override string ToString()
            {
                return base.ToString();
            }

            /// <summary>
            /// Set when a caller parameter used Should; read by HasShouldList.
            /// </summary>
            public bool ShouldForSearch { get; set; }

            /// <summary>
            /// True only when should clauses exist and at least one came from a Should parameter;
            /// QueryAddParam uses it to decide on minimum_should_match.
            /// </summary>
            public bool HasShouldList
            {
                get
                {
                    if (!ShouldForSearch)
                    {
                        return false;
                    }
                    return ShouldList != null && ShouldList.Count > 0;
                }
            }

            public void AddFilter(QueryContainer query)
            {
                if (FilterList == null)
                {
                    FilterList = new List<QueryContainer>();
                    Filter = FilterList;
                }
                FilterList.Add(query);
            }

            public void AddMust(QueryContainer query)
            {
                if (MustList == null)
                {
                    MustList = new List<QueryContainer>();
                    Must = MustList;
                }
                MustList.Add(query);
            }

            public void AddMustNot(QueryContainer query)
            {
                if (MustNotList == null)
                {
                    MustNotList = new List<QueryContainer>();
                    MustNot = MustNotList;
                }
                MustNotList.Add(query);
            }

            public void AddShould(QueryContainer query)
            {
                if (ShouldList == null)
                {
                    ShouldList = new List<QueryContainer>();
                    Should = ShouldList;
                }
                ShouldList.Add(query);
            }

            /// <summary>
            /// Adopts the given list itself when no filters exist yet, so later AddFilter calls
            /// append to the caller's list; otherwise its items are copied in.
            /// </summary>
            public void AppendFilter(List<QueryContainer> queryList)
            {
                if (FilterList == null)
                {
                    FilterList = queryList;
                    Filter = queryList;
                    return;
                }
                FilterList.AddRange(queryList);
            }

            public void AppendMust(List<QueryContainer> queryList)
            {
                if (MustList == null)
                {
                    MustList = queryList;
                    Must = queryList;
                    return;
                }
                MustList.AddRange(queryList);
            }

            public void AppendMustNot(List<QueryContainer> queryList)
            {
                if (MustNotList == null)
                {
                    MustNotList = queryList;
                    MustNot = queryList;
                    return;
                }
                MustNotList.AddRange(queryList);
            }

            public void AppendShould(List<QueryContainer> queryList)
            {
                if (ShouldList == null)
                {
                    ShouldList = queryList;
                    Should = queryList;
                    return;
                }
                ShouldList.AddRange(queryList);
            }

            /// <summary>
            /// Routes a clause by occurrence; any value besides the four known occurrences throws.
            /// </summary>
            public void Add(SearchOccurance occ, QueryContainer query)
            {
                if (occ == SearchOccurance.Should)
                {
                    AddShould(query);
                    return;
                }
                if (occ == SearchOccurance.Must)
                {
                    AddMust(query);
                    return;
                }
                if (occ == SearchOccurance.MustNot)
                {
                    AddMustNot(query);
                    return;
                }
                if (occ == SearchOccurance.Filter)
                {
                    AddFilter(query);
                    return;
                }
                throw new ArgumentException($"Syntax Error: The search occurrence '{occ}' is not known.");
            }
        }
    }
}
