// Stand-in for an Elasticsearch 7 server, which is not available here. It answers the HTTP requests that
// the fulltext indexer and searcher of inPoint.Fulltext send through NEST 7.17.5: the product check (GET /), node
// sniffing (GET /_nodes/...), index exists/create/mapping/settings/flush/refresh, bulk indexing, get and
// delete of documents, delete-by-query, search (bool, term(s), match, query_string, wildcard, prefix,
// exists, range, ids queries; from/size; sort; _source includes/excludes; terms aggregations) and
// _cat/indices. Documents are kept in memory for the life of the process.
//
// Start: mono ElasticStub.exe [--port 9200] [--host 127.0.0.1] [--log requests.log]; it prints "Server running OK <url>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElasticStub
{
    public class Index
    {
        public string Name;
        public JObject Settings = new JObject();
        public JObject Mappings = new JObject();
        public readonly Dictionary<string, JObject> Docs = new Dictionary<string, JObject>();
        public readonly List<string> Order = new List<string>();
        public long Version;

        public void Put(string id, JObject source)
        {
            if (!Docs.ContainsKey(id))
                Order.Add(id);
            Docs[id] = source;
        }

        public bool Remove(string id)
        {
            if (!Docs.Remove(id))
                return false;
            Order.Remove(id);
            return true;
        }
    }

    public static class Program
    {
        static readonly Dictionary<string, Index> indices = new Dictionary<string, Index>(StringComparer.Ordinal);
        static readonly object sync = new object();
        static string host = "127.0.0.1";
        static int port = 9200;
        static TextWriter log;

        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--host") host = args[i + 1];
                if (args[i] == "--log") log = new StreamWriter(args[i + 1], true);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://{host}:{port}/");
            try
            {
                listener.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Cannot listen on " + host + ":" + port + ": " + ex.Message);
                return 1;
            }
            Console.WriteLine($"Server running OK http://{host}:{port}/");
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string body;
            try
            {
                string text = ReadBody(ctx.Request);
                string path = ctx.Request.Url.AbsolutePath;
                if (log != null)
                    lock (log) { log.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + "\n" + text); log.Flush(); }
                lock (sync)
                {
                    body = Route(ctx.Request.HttpMethod, Uri.UnescapeDataString(path).Trim('/'), ctx.Request.QueryString, text, out status);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                // Every exception, a request body that is not valid JSON included, gives status
                // 500 here, whereas Elasticsearch answers a malformed request with status 400.
                body = Error("exception", ex.ToString(), 500);
            }
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=UTF-8";
                ctx.Response.Headers["X-elastic-product"] = "Elasticsearch";
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                if (ctx.Request.HttpMethod != "HEAD")
                {
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                ctx.Response.OutputStream.Close();
            }
            catch (Exception)
            {
            }
        }

        static string ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody)
                return "";
            Stream input = request.InputStream;
            if (string.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                input = new GZipStream(input, CompressionMode.Decompress);
            using (var reader = new StreamReader(input, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        static string Json(object o) { return JsonConvert.SerializeObject(o); }

        static string Error(string type, string reason, int status)
        {
            return Json(new { error = new { root_cause = new[] { new { type, reason } }, type, reason }, status });
        }

        static string Route(string method, string path, System.Collections.Specialized.NameValueCollection query, string body, out int status)
        {
            status = 200;
            string[] parts = path.Length == 0 ? new string[0] : path.Split('/');

            if (parts.Length == 0)
            {
                // The product check answer is fixed: it always names version 7.17.5 and the same
                // cluster name and uuid.
                return Json(new
                {
                    name = "elastic-stub",
                    cluster_name = "elastic-stub",
                    cluster_uuid = "stub",
                    version = new { number = "7.17.5", build_flavor = "default", build_type = "tar", build_hash = "stub", build_date = "2022-06-23T21:57:28.736740635Z", build_snapshot = false, lucene_version = "8.11.1", minimum_wire_compatibility_version = "6.8.0", minimum_index_compatibility_version = "6.0.0-beta1" },
                    tagline = "You Know, for Search"
                });
            }
            if (parts[0] == "_nodes")
            {
                string address = host + ":" + port;
                var node = new JObject
                {
                    ["name"] = "elastic-stub",
                    ["transport_address"] = host + ":9300",
                    ["host"] = host,
                    ["ip"] = host,
                    ["version"] = "7.17.5",
                    ["build_flavor"] = "default",
                    ["build_type"] = "tar",
                    ["build_hash"] = "stub",
                    ["roles"] = new JArray("data", "ingest", "master"),
                    ["settings"] = new JObject { ["cluster.name"] = "elastic-stub", ["node.name"] = "elastic-stub" },
                    ["http"] = new JObject { ["bound_address"] = new JArray(address), ["publish_address"] = address, ["max_content_length_in_bytes"] = 104857600 },
                };
                return new JObject
                {
                    ["_nodes"] = new JObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 },
                    ["cluster_name"] = "elastic-stub",
                    ["nodes"] = new JObject { ["stub-node-1"] = node },
                }.ToString(Formatting.None);
            }
            if (parts[0] == "_cat" && parts.Length > 1 && parts[1] == "indices")
            {
                // The answer is always a JSON list, with health always green and a key docs_count,
                // whereas Elasticsearch answers _cat/indices with a text table unless format=json
                // is asked for, and then names the column docs.count.
                return Json(indices.Keys.Select(k => new { index = k, health = "green", status = "open", docs_count = indices[k].Docs.Count.ToString() }).ToList());
            }
            if (parts[0] == "_bulk")
            {
                return Bulk(null, body);
            }
            if (parts[0] == "_search" || parts[0] == "*" && parts.Length > 1 && parts[1] == "_search" || parts[0] == "_all" && parts.Length > 1 && parts[1] == "_search")
            {
                return Search(indices.Values.ToList(), body, out status);
            }
            if (parts[0] == "_flush" || parts[0] == "_refresh")
            {
                return Json(new { _shards = new { total = 1, successful = 1, failed = 0 } });
            }

            // /{index}...
            List<string> names = parts[0].Split(',').ToList();
            if (parts.Length == 1)
            {
                Index idx;
                switch (method)
                {
                    case "HEAD":
                        status = indices.ContainsKey(parts[0]) ? 200 : 404;
                        return "";
                    case "PUT":
                        if (indices.ContainsKey(parts[0]))
                        {
                            status = 400;
                            return Error("resource_already_exists_exception", "index [" + parts[0] + "] already exists", 400);
                        }
                        idx = new Index { Name = parts[0] };
                        JObject create = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                        idx.Settings = create["settings"] as JObject ?? new JObject();
                        idx.Mappings = create["mappings"] as JObject ?? new JObject();
                        indices[parts[0]] = idx;
                        return Json(new { acknowledged = true, shards_acknowledged = true, index = parts[0] });
                    case "DELETE":
                        // Names of indices that do not exist are passed over and the answer is
                        // still acknowledged, whereas Elasticsearch answers 404
                        // index_not_found_exception.
                        foreach (string n in names) indices.Remove(n);
                        return Json(new { acknowledged = true });
                    case "GET":
                        var all = new JObject();
                        // A name that matches no index gives an empty object with status 200 here;
                        // Elasticsearch answers 404 for a missing index.
                        foreach (Index i in Resolve(names))
                            all[i.Name] = new JObject { ["aliases"] = new JObject(), ["mappings"] = i.Mappings, ["settings"] = new JObject { ["index"] = i.Settings } };
                        return all.ToString(Formatting.None);
                }
            }

            List<Index> targets = Resolve(names);
            string op = parts[1];
            if (targets.Count == 0 && op != "_bulk" && op != "_doc" && op != "_create")
            {
                if (op == "_search")
                    return Search(targets, body, out status);
                status = 404;
                return Error("index_not_found_exception", "no such index [" + parts[0] + "]", 404);
            }

            switch (op)
            {
                case "_mapping":
                    if (method == "PUT" || method == "POST")
                    {
                        JObject mapping = JObject.Parse(body);
                        foreach (Index i in targets)
                            i.Mappings.Merge(mapping, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Union });
                        return Json(new { acknowledged = true });
                    }
                    if (parts.Length > 3 && parts[2] == "field")
                        return FieldMapping(targets, parts[3].Split(','));
                    var maps = new JObject();
                    foreach (Index i in targets) maps[i.Name] = new JObject { ["mappings"] = i.Mappings };
                    return maps.ToString(Formatting.None);
                case "_settings":
                    if (method == "PUT")
                    {
                        JObject settings = JObject.Parse(body);
                        foreach (Index i in targets) i.Settings.Merge(settings);
                        return Json(new { acknowledged = true });
                    }
                    var result = new JObject();
                    foreach (Index i in targets)
                    {
                        var s = (JObject)i.Settings.DeepClone();
                        if (s["index"] == null) s["index"] = new JObject();
                        // max_result_window is added to every answer, whereas Elasticsearch lists
                        // only the settings that were set unless defaults are asked for.
                        s["index"]["max_result_window"] = "10000";
                        result[i.Name] = new JObject { ["settings"] = s };
                    }
                    return result.ToString(Formatting.None);
                case "_flush":
                case "_refresh":
                case "_open":
                case "_close":
                    // Closing or opening an index has no effect here; a closed index still takes
                    // searches and writes, which Elasticsearch refuses.
                    return Json(new { acknowledged = true, _shards = new { total = 1, successful = 1, failed = 0 } });
                case "_bulk":
                    return Bulk(parts[0], body);
                case "_search":
                    return Search(targets, body, out status);
                case "_count":
                    JObject countQuery = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                    int count = targets.SelectMany(i => i.Order.Select(id => i.Docs[id])).Count(d => Matches(d, countQuery["query"] as JObject));
                    return Json(new { count, _shards = new { total = 1, successful = 1, failed = 0 } });
                case "_delete_by_query":
                    JObject dq = JObject.Parse(body);
                    int deleted = 0;
                    foreach (Index i in targets)
                    {
                        foreach (string id in i.Order.ToList())
                        {
                            if (Matches(i.Docs[id], dq["query"] as JObject))
                            {
                                i.Remove(id);
                                deleted++;
                            }
                        }
                    }
                    return Json(new { took = 1, timed_out = false, total = deleted, deleted, batches = 1, version_conflicts = 0, noops = 0, failures = new object[0] });
                case "_doc":
                case "_create":
                    {
                        if (targets.Count == 0)
                        {
                            // A GET, HEAD or DELETE of a document in a missing index also creates
                            // that index here; Elasticsearch creates an index only when a document
                            // is written and otherwise answers 404.
                            indices[parts[0]] = new Index { Name = parts[0] };
                            targets = Resolve(names);
                        }
                        Index i = targets[0];
                        string id = parts.Length > 2 ? parts[2] : Guid.NewGuid().ToString("N");
                        if (method == "GET" || method == "HEAD")
                        {
                            if (!i.Docs.TryGetValue(id, out JObject doc))
                            {
                                status = 404;
                                return Json(new { _index = i.Name, _type = "_doc", _id = id, found = false });
                            }
                            return new JObject { ["_index"] = i.Name, ["_type"] = "_doc", ["_id"] = id, ["_version"] = 1, ["found"] = true, ["_source"] = doc }.ToString(Formatting.None);
                        }
                        if (method == "DELETE")
                        {
                            bool found = i.Remove(id);
                            status = found ? 200 : 404;
                            return Json(new { _index = i.Name, _type = "_doc", _id = id, _version = 1, result = found ? "deleted" : "not_found" });
                        }
                        // A _create of an id that already exists overwrites the document and
                        // answers 200 "updated", whereas Elasticsearch answers 409
                        // version_conflict_engine_exception.
                        bool exists = i.Docs.ContainsKey(id);
                        i.Put(id, JObject.Parse(body));
                        status = exists ? 200 : 201;
                        // _version is always 1, whereas Elasticsearch raises the version by one on
                        // each write of the same id.
                        return Json(new { _index = i.Name, _type = "_doc", _id = id, _version = 1, result = exists ? "updated" : "created", _shards = new { total = 1, successful = 1, failed = 0 } });
                    }
            }
            status = 400;
            return Error("illegal_argument_exception", "the stand-in does not support " + method + " /" + path, 400);
        }

        static List<Index> Resolve(IEnumerable<string> names)
        {
            var result = new List<Index>();
            foreach (string n in names)
            {
                if (n == "_all" || n == "*")
                {
                    result.AddRange(indices.Values);
                }
                else if (n.Contains("*"))
                {
                    var re = new Regex("^" + Regex.Escape(n).Replace("\\*", ".*") + "$");
                    result.AddRange(indices.Values.Where(i => re.IsMatch(i.Name)));
                }
                else if (indices.TryGetValue(n, out Index idx))
                {
                    result.Add(idx);
                }
            }
            return result.Distinct().ToList();
        }

        static string FieldMapping(List<Index> targets, string[] fields)
        {
            var result = new JObject();
            foreach (Index i in targets)
            {
                var fieldMaps = new JObject();
                var props = i.Mappings["properties"] as JObject;
                foreach (string f in fields)
                {
                    JToken prop = props?[f];
                    if (prop != null)
                        fieldMaps[f] = new JObject { ["full_name"] = f, ["mapping"] = new JObject { [f] = prop } };
                }
                result[i.Name] = new JObject { ["mappings"] = fieldMaps };
            }
            return result.ToString(Formatting.None);
        }

        static string Bulk(string defaultIndex, string body)
        {
            var items = new JArray();
            bool errors = false;
            string[] lines = body.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int n = 0; n < lines.Length; n++)
            {
                JObject action = JObject.Parse(lines[n]);
                JProperty prop = action.Properties().First();
                string op = prop.Name;
                JObject meta = (JObject)prop.Value;
                string indexName = (string)meta["_index"] ?? defaultIndex;
                string id = (string)meta["_id"] ?? Guid.NewGuid().ToString("N");
                if (!indices.TryGetValue(indexName, out Index idx))
                {
                    idx = new Index { Name = indexName };
                    indices[indexName] = idx;
                }
                int status = 200;
                string result;
                if (op == "delete")
                {
                    result = idx.Remove(id) ? "deleted" : "not_found";
                    status = result == "deleted" ? 200 : 404;
                }
                else
                {
                    JObject source = JObject.Parse(lines[++n]);
                    if (op == "update")
                        source = (JObject)source["doc"];
                    bool exists = idx.Docs.ContainsKey(id);
                    if (op == "create" && exists)
                    {
                        errors = true;
                        items.Add(new JObject { [op] = new JObject { ["_index"] = indexName, ["_type"] = "_doc", ["_id"] = id, ["status"] = 409, ["error"] = new JObject { ["type"] = "version_conflict_engine_exception", ["reason"] = "document already exists" } } });
                        continue;
                    }
                    // An update of an id that is not there stores the partial doc as a new
                    // document ("created"), whereas Elasticsearch answers 404
                    // document_missing_exception unless an upsert or doc_as_upsert is given.
                    if (op == "update" && exists)
                        idx.Docs[id].Merge(source);
                    else
                        idx.Put(id, source);
                    result = exists ? "updated" : "created";
                    status = exists ? 200 : 201;
                }
                items.Add(new JObject { [op] = new JObject { ["_index"] = indexName, ["_type"] = "_doc", ["_id"] = id, ["_version"] = 1, ["result"] = result, ["status"] = status, ["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 } } });
            }
            return new JObject { ["took"] = 1, ["errors"] = errors, ["items"] = items }.ToString(Formatting.None);
        }

        static string Search(List<Index> targets, string body, out int status)
        {
            status = 200;
            JObject request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            var query = request["query"] as JObject;
            var hits = new List<Tuple<Index, string, JObject>>();
            foreach (Index i in targets)
                foreach (string id in i.Order)
                    if (Matches(i.Docs[id], query))
                        hits.Add(Tuple.Create(i, id, i.Docs[id]));

            hits = Sort(hits, request["sort"]);
            int from = (int?)request["from"] ?? 0;
            int size = (int?)request["size"] ?? 10;
            // Every hit gets _score 1.0 and an empty highlight, and from plus size is not limited,
            // whereas Elasticsearch scores by relevance, adds highlight only when asked and
            // refuses a window beyond index.max_result_window (10000 by default).
            var page = hits.Skip(from).Take(size).Select(h => new JObject
            {
                ["_index"] = h.Item1.Name,
                ["_type"] = "_doc",
                ["_id"] = h.Item2,
                ["_score"] = 1.0,
                ["_source"] = FilterSource(h.Item3, request["_source"]),
                ["highlight"] = new JObject(),
            });
            // The total is always exact with relation "eq"; Elasticsearch 7 by default counts only
            // up to 10000 hits and then reports "gte".
            var response = new JObject
            {
                ["took"] = 1,
                ["timed_out"] = false,
                ["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
                ["hits"] = new JObject
                {
                    ["total"] = new JObject { ["value"] = hits.Count, ["relation"] = "eq" },
                    ["max_score"] = hits.Count > 0 ? (JToken)1.0 : JValue.CreateNull(),
                    ["hits"] = new JArray(page),
                },
            };
            var aggs = request["aggs"] as JObject ?? request["aggregations"] as JObject;
            if (aggs != null)
                response["aggregations"] = Aggregate(aggs, hits.Select(h => h.Item3).ToList());
            return response.ToString(Formatting.None);
        }

        static JObject Aggregate(JObject aggs, List<JObject> docs)
        {
            var result = new JObject();
            foreach (JProperty agg in aggs.Properties())
            {
                var terms = agg.Value["terms"] as JObject;
                // Only terms aggregations are computed; any other kind is left out of the answer
                // without an error.
                if (terms == null)
                    continue;
                string field = (string)terms["field"];
                int size = (int?)terms["size"] ?? 10;
                var counts = new Dictionary<string, int>();
                foreach (JObject d in docs)
                    foreach (string v in Values(d, field).Select(t => ValueText(t)).Distinct())
                        counts[v] = counts.TryGetValue(v, out int c) ? c + 1 : 1;
                var buckets = counts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key, StringComparer.Ordinal).Take(size > 0 ? size : 10)
                    .Select(kv => new JObject { ["key"] = kv.Key, ["doc_count"] = kv.Value });
                // sum_other_doc_count is always 0 here, whereas Elasticsearch gives the number of
                // documents in buckets cut off by size.
                result[agg.Name] = new JObject { ["doc_count_error_upper_bound"] = 0, ["sum_other_doc_count"] = 0, ["buckets"] = new JArray(buckets) };
            }
            return result;
        }

        static JToken FilterSource(JObject source, JToken filter)
        {
            if (filter == null || filter.Type == JTokenType.Boolean && (bool)filter)
                return source;
            if (filter.Type == JTokenType.Boolean)
                return new JObject();
            var copy = (JObject)source.DeepClone();
            // Includes and excludes are compared with top-level property names only; Elasticsearch
            // also takes wildcards and dotted paths such as "meta.*".
            IEnumerable<string> includes = ToStrings(filter.Type == JTokenType.Object ? filter["includes"] : filter);
            IEnumerable<string> excludes = ToStrings(filter.Type == JTokenType.Object ? filter["excludes"] : null);
            foreach (string e in excludes)
                copy.Remove(e);
            if (includes.Any())
            {
                foreach (JProperty p in copy.Properties().ToList())
                    if (!includes.Contains(p.Name))
                        p.Remove();
            }
            return copy;
        }

        static IEnumerable<string> ToStrings(JToken token)
        {
            if (token == null) return new string[0];
            if (token.Type == JTokenType.Array) return token.Select(t => (string)t).ToList();
            return new[] { (string)token };
        }

        static List<Tuple<Index, string, JObject>> Sort(List<Tuple<Index, string, JObject>> hits, JToken sort)
        {
            if (sort == null)
                return hits;
            IOrderedEnumerable<Tuple<Index, string, JObject>> ordered = null;
            foreach (JToken s in sort.Type == JTokenType.Array ? (IEnumerable<JToken>)sort : new[] { sort })
            {
                string field;
                bool desc = false;
                if (s.Type == JTokenType.String)
                {
                    field = (string)s;
                }
                else
                {
                    JProperty p = ((JObject)s).Properties().First();
                    field = p.Name;
                    JToken order = p.Value.Type == JTokenType.Object ? p.Value["order"] : p.Value;
                    desc = string.Equals((string)order, "desc", StringComparison.OrdinalIgnoreCase);
                }
                if (field == "_score" || field == "_doc")
                    continue;
                // Keys are compared as ordinal text, so the numbers 9 and 10 sort as "10" before
                // "9", whereas Elasticsearch sorts numeric and date fields by value.
                Func<Tuple<Index, string, JObject>, string> key = h => Values(h.Item3, field).Select(ValueText).FirstOrDefault() ?? "";
                if (ordered == null)
                    ordered = desc ? hits.OrderByDescending(key, StringComparer.Ordinal) : hits.OrderBy(key, StringComparer.Ordinal);
                else
                    ordered = desc ? ordered.ThenByDescending(key, StringComparer.Ordinal) : ordered.ThenBy(key, StringComparer.Ordinal);
            }
            return ordered == null ? hits : ordered.ToList();
        }

        // ---- query evaluation ----

        static readonly string[] catchAllSources = { "body", "breadcrumb", "shareName", "strings", "allStrings", "decimals", "allDecimals" };

        /// <summary>The values of a field (dotted path; "ipAll" collects the fields copied into it; a
        /// ".keyword", ".keywordLower" or ".lower" sub-field reads its parent).</summary>
        static List<JToken> Values(JObject doc, string field)
        {
            var result = new List<JToken>();
            if (field == "ipAll" || field == "_all" || field == "*")
            {
                foreach (string s in catchAllSources)
                    Collect(doc[s], result);
                return result;
            }
            JToken token = SelectPath(doc, field);
            if (token == null)
            {
                foreach (string suffix in new[] { ".keywordLower", ".keyword", ".lower" })
                {
                    if (field.EndsWith(suffix, StringComparison.Ordinal))
                    {
                        token = SelectPath(doc, field.Substring(0, field.Length - suffix.Length));
                        break;
                    }
                }
            }
            Collect(token, result);
            return result;
        }

        static JToken SelectPath(JObject doc, string field)
        {
            JToken current = doc;
            string[] parts = field.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                var obj = current as JObject;
                if (obj == null)
                    return null;
                JToken next = obj[parts[i]];
                if (next == null)
                {
                    // a key may itself hold dots
                    string rest = string.Join(".", parts.Skip(i));
                    return obj[rest];
                }
                current = next;
            }
            return current;
        }

        static void Collect(JToken token, List<JToken> result)
        {
            if (token == null || token.Type == JTokenType.Null)
                return;
            if (token.Type == JTokenType.Array)
            {
                foreach (JToken t in token) Collect(t, result);
            }
            else if (token.Type == JTokenType.Object)
            {
                foreach (JProperty p in ((JObject)token).Properties()) Collect(p.Value, result);
            }
            else
            {
                result.Add(token);
            }
        }

        static string ValueText(JToken t)
        {
            if (t.Type == JTokenType.Date)
                return ((DateTime)t).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            if (t.Type == JTokenType.Boolean)
                return (bool)t ? "true" : "false";
            return Convert.ToString(((JValue)t).Value, CultureInfo.InvariantCulture);
        }

        static IEnumerable<string> Tokens(string text)
        {
            // One fixed tokenizer (lower case, split on anything but letters, digits, _ and #)
            // stands in for whatever analyzers the index mapping names.
            return Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{Nd}_#]+").Where(s => s.Length > 0);
        }

        /// <summary>The tokens of the item URI field: its path prefixes, after the char filter mapping
        /// of "@eid=", "@eidLink=", "@path=" and "|" to "\".</summary>
        static IEnumerable<string> ItemUriTokens(string uri)
        {
            string mapped = uri.Replace("@eidLink=", "\\").Replace("@eid=", "\\").Replace("@path=", "\\").Replace("|", "\\");
            var result = new List<string>();
            int pos = -1;
            while ((pos = mapped.IndexOf('\\', pos + 1)) >= 0)
                if (pos > 0) result.Add(mapped.Substring(0, pos));
            result.Add(mapped.TrimEnd('\\'));
            return result;
        }

        static bool TermMatches(JObject doc, string field, JToken value)
        {
            string wanted = ValueText(value is JObject o && o["value"] != null ? o["value"] : value);
            foreach (JToken v in Values(doc, field))
            {
                string text = ValueText(v);
                if (field == "itemUri")
                {
                    if (ItemUriTokens(text).Contains(wanted)) return true;
                    continue;
                }
                if (string.Equals(text, wanted, StringComparison.Ordinal)) return true;
                if (field.EndsWith(".keywordLower", StringComparison.Ordinal) || field.EndsWith(".lower", StringComparison.Ordinal))
                {
                    if (string.Equals(text, wanted, StringComparison.OrdinalIgnoreCase)) return true;
                }
                else if (v.Type == JTokenType.String && !field.EndsWith(".keyword", StringComparison.Ordinal) && Tokens(text).Contains(wanted))
                {
                    return true;
                }
                if (v.Type == JTokenType.Boolean && string.Equals(text, wanted, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        static bool TextMatches(JObject doc, IEnumerable<string> fields, string text, bool all)
        {
            var words = new List<string>();
            foreach (Match m in Regex.Matches(text ?? "", "\"[^\"]*\"|\\S+"))
            {
                string w = m.Value.Trim('"');
                if (w.Length == 0 || w == "AND" || w == "OR" || w == "+" || w == "-") continue;
                words.Add(w.TrimStart('+'));
            }
            if (words.Count == 0)
                return false;
            Func<string, bool> wordMatches = word =>
            {
                bool wildcard = word.Contains("*") || word.Contains("?");
                Regex re = wildcard ? new Regex("^" + Regex.Escape(word.ToLowerInvariant()).Replace("\\*", ".*").Replace("\\?", ".") + "$") : null;
                List<string> wordTokens = Tokens(word).ToList();
                foreach (string f in fields)
                {
                    foreach (JToken v in Values(doc, f))
                    {
                        string value = ValueText(v);
                        if (wildcard)
                        {
                            if (Tokens(value).Any(t => re.IsMatch(t)) || re.IsMatch(value.ToLowerInvariant())) return true;
                        }
                        else
                        {
                            List<string> valueTokens = Tokens(value).ToList();
                            if (wordTokens.Count > 0 && wordTokens.All(valueTokens.Contains)) return true;
                        }
                    }
                }
                return false;
            };
            return all ? words.All(wordMatches) : words.Any(wordMatches);
        }

        static int Compare(JToken v, JToken bound)
        {
            if ((v.Type == JTokenType.Integer || v.Type == JTokenType.Float) && double.TryParse(ValueText(bound), NumberStyles.Float, CultureInfo.InvariantCulture, out double b))
                return ((double)v).CompareTo(b);
            DateTime dv, db;
            if ((v.Type == JTokenType.Date || DateTime.TryParse(ValueText(v), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dv))
                && DateTime.TryParse(ValueText(bound), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out db))
            {
                dv = v.Type == JTokenType.Date ? (DateTime)v : DateTime.Parse(ValueText(v), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return dv.CompareTo(db);
            }
            return string.CompareOrdinal(ValueText(v), ValueText(bound));
        }

        static (string, JToken) Single(JToken clause)
        {
            JProperty p = ((JObject)clause).Properties().First(x => x.Name != "boost" && x.Name != "_name");
            return (p.Name, p.Value);
        }

        static IEnumerable<JObject> Clauses(JToken token)
        {
            if (token == null) return new JObject[0];
            if (token.Type == JTokenType.Array) return token.OfType<JObject>();
            return new[] { (JObject)token };
        }

        public static bool Matches(JObject doc, JObject query)
        {
            if (query == null || !query.Properties().Any())
                return true;
            JProperty q = query.Properties().First();
            JToken body = q.Value;
            switch (q.Name)
            {
                case "match_all":
                    return true;
                case "match_none":
                    return false;
                case "bool":
                    {
                        var must = Clauses(body["must"]).ToList();
                        var filter = Clauses(body["filter"]).ToList();
                        var mustNot = Clauses(body["must_not"]).ToList();
                        var should = Clauses(body["should"]).ToList();
                        if (!must.All(c => Matches(doc, c)) || !filter.All(c => Matches(doc, c)) || mustNot.Any(c => Matches(doc, c)))
                            return false;
                        if (should.Count == 0)
                            return true;
                        int min;
                        // A percentage is read as a count: with two should clauses, "50%" asks for
                        // 50 matches here, so no document matches, whereas Elasticsearch would ask
                        // for one.
                        JToken msm = body["minimum_should_match"];
                        if (msm != null)
                            min = int.TryParse(ValueText(msm).TrimEnd('%'), out int m) ? m : 1;
                        else
                            min = must.Count + filter.Count == 0 ? 1 : 0;
                        return should.Count(c => Matches(doc, c)) >= min;
                    }
                case "constant_score":
                    return Matches(doc, body["filter"] as JObject);
                case "term":
                    {
                        var (field, value) = Single(body);
                        return TermMatches(doc, field, value);
                    }
                case "terms":
                    {
                        var (field, values) = Single(body);
                        return values.Any(v => TermMatches(doc, field, v));
                    }
                case "ids":
                    // An ids query never matches here; Elasticsearch matches the documents whose
                    // _id is in its values.
                    return false;
                case "exists":
                    return Values(doc, (string)body["field"]).Any();
                case "prefix":
                    {
                        var (field, value) = Single(body);
                        string p = ValueText(value is JObject o ? o["value"] : value);
                        // Prefixes are compared without regard to case here; Elasticsearch
                        // compares case-sensitively unless case_insensitive is set.
                        return Values(doc, field).Any(v => ValueText(v).StartsWith(p, StringComparison.OrdinalIgnoreCase));
                    }
                case "wildcard":
                    {
                        var (field, value) = Single(body);
                        string w = ValueText(value is JObject o ? (o["value"] ?? o["wildcard"]) : value);
                        // Wildcards also ignore case here and may match any single token of a
                        // value; Elasticsearch matches case-sensitively by default.
                        var re = new Regex("^" + Regex.Escape(w).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                        return Values(doc, field).Any(v => re.IsMatch(ValueText(v)) || Tokens(ValueText(v)).Any(t => re.IsMatch(t)));
                    }
                case "regexp":
                    {
                        var (field, value) = Single(body);
                        string r = ValueText(value is JObject o ? o["value"] : value);
                        // The pattern is taken as a .NET regular expression, ignoring case,
                        // whereas Elasticsearch uses Lucene regexp syntax, case-sensitive by
                        // default.
                        var re = new Regex("^(" + r + ")$", RegexOptions.IgnoreCase);
                        return Values(doc, field).Any(v => re.IsMatch(ValueText(v)));
                    }
                case "range":
                    {
                        var (field, bounds) = Single(body);
                        return Values(doc, field).Any(v =>
                            (bounds["gte"] == null || Compare(v, bounds["gte"]) >= 0) &&
                            (bounds["gt"] == null || Compare(v, bounds["gt"]) > 0) &&
                            (bounds["lte"] == null || Compare(v, bounds["lte"]) <= 0) &&
                            (bounds["lt"] == null || Compare(v, bounds["lt"]) < 0));
                    }
                case "match":
                case "match_phrase":
                case "match_phrase_prefix":
                    {
                        var (field, value) = Single(body);
                        string text = ValueText(value is JObject o ? o["query"] : value);
                        // A match_phrase here only asks for all words somewhere in the field;
                        // Elasticsearch also asks that they stand next to each other in order.
                        bool and = q.Name != "match" || value is JObject o2 && string.Equals((string)o2["operator"], "and", StringComparison.OrdinalIgnoreCase);
                        return TextMatches(doc, new[] { field }, text, and);
                    }
                case "multi_match":
                case "query_string":
                case "simple_query_string":
                    {
                        var fields = ToStrings(body["fields"]).Select(f => f.Split('^')[0]).ToList();
                        if (fields.Count == 0)
                            fields.Add((string)body["default_field"] ?? "ipAll");
                        string op = (string)body["default_operator"] ?? (string)body["operator"] ?? "or";
                        return TextMatches(doc, fields, (string)body["query"], string.Equals(op, "and", StringComparison.OrdinalIgnoreCase));
                    }
                case "nested":
                    // The inner query runs against the whole document, so conditions may be met by
                    // different nested objects, whereas Elasticsearch asks that one nested object
                    // meet them all.
                    return Matches(doc, body["query"] as JObject);
            }
            // has_parent, has_child, geo queries, scripts: not supported by the stand-in.
            Console.Error.WriteLine("query not supported by the stand-in: " + q.Name);
            // An unknown query type only fails to match here; Elasticsearch rejects the whole
            // search with 400.
            return false;
        }
    }
}
