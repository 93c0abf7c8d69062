// Stand-in for the outside fulltext search service NorneniaFTSearch: the documents it answers from. They
// are read from the Elasticsearch stand-in (stubs/Elasticsearch), where the fulltext indexer of inPoint.Fulltext
// puts them: every document of every index (POST /_all/_search, match_all). Each answer reads them afresh.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace NorneniaFTSearch.Stub
{
    public class FtDocuments
    {
        private static readonly Regex WordPattern = new Regex(@"[\p{L}\p{N}]+", RegexOptions.Compiled);

        private readonly string _elasticUrl;

        public FtDocuments(string elasticUrl)
        {
            _elasticUrl = elasticUrl.TrimEnd('/');
        }

        /// <summary>Loader of the documents; tests replace it to answer without an Elasticsearch stand-in.</summary>
        public Func<IList<JObject>> Load;

        public IList<JObject> All()
        {
            if (Load != null)
            {
                return Load();
            }
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string answer = client.UploadString(_elasticUrl + "/_all/_search", "POST", "{\"size\":10000,\"query\":{\"match_all\":{}}}");
                JObject result = JObject.Parse(answer);
                JArray hits = result["hits"]?["hits"] as JArray ?? new JArray();
                return hits.Select(hit => hit["_source"] as JObject).Where(source => source != null).ToList();
            }
        }

        /// <summary>The documents that pass the filters of the search parameters (see Matches).</summary>
        public IEnumerable<JObject> Filtered(IEnumerable<JObject> documents, IList<SearchParam> filters)
        {
            return documents.Where(document => Matches(document, filters));
        }

        /// <summary>
        /// Equal-filters of the search parameters: a Must (or MustNot) parameter must (must not) match; the
        /// Should parameters between GroupBegin and GroupEnd form one group of which at least one must match.
        /// Other operators are not evaluated by the stand-in and let every document pass.
        /// </summary>
        public static bool Matches(JObject document, IList<SearchParam> filters)
        {
            if (filters == null)
            {
                return true;
            }
            List<SearchParam> group = null;
            foreach (SearchParam filter in filters)
            {
                if (filter.SearchOp == SearchOperator.GroupBegin)
                {
                    group = new List<SearchParam>();
                }
                else if (filter.SearchOp == SearchOperator.GroupEnd)
                {
                    if (group != null && group.Count > 0 && !group.Any(member => FieldEquals(document, member)))
                    {
                        return false;
                    }
                    group = null;
                }
                else if (filter.SearchOp == SearchOperator.Equal)
                {
                    if (group != null)
                    {
                        group.Add(filter);
                    }
                    else if (filter.Occurance == SearchOccurance.MustNot ? FieldEquals(document, filter) : !FieldEquals(document, filter))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool FieldEquals(JObject document, SearchParam filter)
        {
            JToken value = Field(document, filter.Name);
            return value != null && string.Equals(AsText(value), Convert.ToString(filter.Values), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A field of a document by name, ignoring case.</summary>
        public static JToken Field(JObject document, string name)
        {
            JProperty property = document.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return property?.Value;
        }

        public static string AsText(JToken value)
        {
            return value.Type == JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>Whether any text field of the document holds all words of the query (an empty query matches every document).</summary>
        public static bool ContainsWords(JObject document, string query)
        {
            string[] words = Words(query ?? "").ToArray();
            if (words.Length == 0)
            {
                return true;
            }
            HashSet<string> documentWords = new HashSet<string>(DocumentWords(document));
            return words.All(documentWords.Contains);
        }

        /// <summary>The lower-case words of all text fields of a document.</summary>
        public static IEnumerable<string> DocumentWords(JObject document)
        {
            return document.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).SelectMany(v => Words((string)v));
        }

        public static IEnumerable<string> Words(string text)
        {
            return WordPattern.Matches(text).Cast<Match>().Select(m => m.Value.ToLowerInvariant());
        }
    }
}
