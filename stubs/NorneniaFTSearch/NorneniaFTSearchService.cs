// Stand-in for the outside fulltext search service NorneniaFTSearch: the answers, computed from the
// documents of the Elasticsearch stand-in (FtDocuments).
//  - SearchAsYouType: the words of the (filtered) documents that begin with the typed prefix, most frequent first.
//  - DidYouMeanSearch: words of the documents that differ from the search word by one or two edits, most
//    similar and most frequent first.
//  - OntologySearch: the stand-in has no ontology; it answers with no suggestions.
//  - ContextorSearch: for each requested field, its values among the documents that contain the search
//    words, with the number of documents per value, most frequent first (at most 10 per field when
//    limitResults is set).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Newtonsoft.Json.Linq;

namespace NorneniaFTSearch.Stub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class NorneniaFTSearchService : INorneniaFTSearch
    {
        private const int MaxSuggestions = 10;

        private readonly FtDocuments _documents;

        public NorneniaFTSearchService(FtDocuments documents)
        {
            _documents = documents;
        }

        public void Test()
        {
        }

        public FulltextSettings GetFTSettings()
        {
            return new FulltextSettings { UseDidYouMean = true, UseOntology = false };
        }

        public List<SearcherSearchSuggestion> SearchAsYouType(string prefixText, List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options)
        {
            string prefix = (prefixText ?? "").Trim().ToLowerInvariant();
            if (prefix.Length == 0)
            {
                return new List<SearcherSearchSuggestion>();
            }
            return WordCounts(_documents.Filtered(_documents.All(), additionalQuery))
                .Where(word => word.Key.StartsWith(prefix, StringComparison.Ordinal))
                .OrderByDescending(word => word.Value).ThenBy(word => word.Key, StringComparer.Ordinal)
                .Take(MaxSuggestions)
                .Select(word => new SearcherSearchSuggestion { Text = word.Key, Count = word.Value, Score = word.Value })
                .ToList();
        }

        public List<SearcherSearchSuggestion> DidYouMeanSearch(string searchQuery, int userId, NorneniaFTSearchSearchOptions options)
        {
            string term = (searchQuery ?? "").Trim().ToLowerInvariant();
            if (term.Length == 0)
            {
                return new List<SearcherSearchSuggestion>();
            }
            return WordCounts(_documents.All())
                .Select(word => new { word.Key, word.Value, Distance = EditDistance(term, word.Key) })
                .Where(word => word.Distance > 0 && word.Distance <= 2)
                .OrderBy(word => word.Distance).ThenByDescending(word => word.Value).ThenBy(word => word.Key, StringComparer.Ordinal)
                .Take(MaxSuggestions)
                .Select(word => new SearcherSearchSuggestion { Text = word.Key, Count = word.Value, Score = word.Value / (double)(1 + word.Distance) })
                .ToList();
        }

        public List<SearcherSearchSuggestion> OntologySearch(List<string> searchQuerys, List<SearchParam> additionalQuery, int userId, NorneniaFTSearchSearchOptions options)
        {
            return new List<SearcherSearchSuggestion>();
        }

        public List<SearcherContextorResult> ContextorSearch(string searchQuery, List<SearchParam> additionalQuery, List<string> propertyNames, int userId,
            NorneniaFTSearchSearchOptions options, bool limitResults)
        {
            List<SearcherContextorResult> results = new List<SearcherContextorResult>();
            if (propertyNames == null)
            {
                return results;
            }
            List<JObject> hits = _documents.Filtered(_documents.All(), additionalQuery)
                .Where(document => FtDocuments.ContainsWords(document, searchQuery)).ToList();
            foreach (string propertyName in propertyNames)
            {
                IEnumerable<SearcherContextor> values = hits
                    .Select(document => FtDocuments.Field(document, propertyName))
                    .Where(value => value != null && value.Type != JTokenType.Null)
                    .GroupBy(FtDocuments.AsText)
                    .OrderByDescending(group => group.Count()).ThenBy(group => group.Key, StringComparer.Ordinal)
                    .Select(group => new SearcherContextor
                    {
                        Count = group.Count(),
                        PropertyStringValue = group.Key,
                        Property = new FTProperty { Name = propertyName, Value = group.Key, AsString = group.Key, DataType = FtDataType.String }
                    });
                if (limitResults)
                {
                    values = values.Take(MaxSuggestions);
                }
                results.Add(new SearcherContextorResult { ContextorName = propertyName, Result = values.ToList() });
            }
            return results;
        }

        private static Dictionary<string, int> WordCounts(IEnumerable<JObject> documents)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (JObject document in documents)
            {
                foreach (string word in FtDocuments.DocumentWords(document))
                {
                    counts.TryGetValue(word, out int count);
                    counts[word] = count + 1;
                }
            }
            return counts;
        }

        /// <summary>Levenshtein distance of two words.</summary>
        public static int EditDistance(string a, string b)
        {
            int[] previous = Enumerable.Range(0, b.Length + 1).ToArray();
            for (int i = 1; i <= a.Length; i++)
            {
                int[] current = new int[b.Length + 1];
                current[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                previous = current;
            }
            return previous[b.Length];
        }
    }
}
