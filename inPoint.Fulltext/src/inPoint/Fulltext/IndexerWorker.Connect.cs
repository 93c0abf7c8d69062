using System;
using Elasticsearch.Net;
using Nest;

namespace inPoint.Fulltext
{
    public partial class IndexerWorker
    {
        /// <summary>
        /// Connects to the configured index server once (the client is kept) and makes sure the
        /// index exists, creating it with its settings and mapping; with checkMapping an existing
        /// index's mapping is checked and completed as well.
        /// </summary>
        private void ConnectAndCheckElasticSearch(bool checkMapping)
        {
            lock (_initElasticSearch)
            {
                ElasticClient client = _elasticClient ?? ConnectElasticClient();
                IndexName indexName = IndexName.ToLower();
                if (!client.Indices.Exists(Indices.Index(indexName)).Exists)
                {
                    CreateIndexIfNotExisting(client, IndexName, config.IndexAnalyzer);
                }
                else if (checkMapping)
                {
                    EnsureItemUriMapping(client, indexName, config.IndexAnalyzer);
                }
                _elasticClient = client;
            }
        }

        public partial class SharedDBCommand
        {
            /// <summary>Commands on one connection without a transaction (single-item indexing).</summary>
            public SharedDBCommand(Nornenia.DB.DBAccess.NorneniaDBConnection dbConnShared)
                : this(dbConnShared, null)
            {
            }
        }
    }

    /// <summary>The date helpers of the fulltext API (DateTimeResolutionConversation) as extensions.</summary>
    internal static class DateTimeResolutionExtensions
    {
        public static DateTime Truncate(this DateTime date, API.DateTimeResolution resolution)
        {
            return API.DateTimeResolutionConversation.Truncate(date, resolution);
        }

        public static DateTime TruncateToSecond(this DateTime date)
        {
            return API.DateTimeResolutionConversation.TruncateToSecond(date);
        }
    }
}
