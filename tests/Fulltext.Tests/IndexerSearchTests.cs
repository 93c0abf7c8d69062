/*
 * Indexes two documents into a fresh index on the ElasticStub server, searches them as different
 * users, then queues a delete in the PostgreSQL test database and has the worker process it. The
 * class fixture starts one server for the whole class, and each test names its own index so runs
 * share no data. The worker reads its settings from the configuration written by TestEnv. The
 * searcher maps the new index to hierarchy 1.
 */
using System;
using System.Collections.Generic;
using inPoint.Fulltext;
using inPoint.Fulltext.API;
using inPoint.Fulltext.Config;
using Nornenia.DB;
using Nornenia.Unify.Common.Search;
using Xunit;

namespace Fulltext.Tests
{
    public class IndexerSearchTests : IClassFixture<ElasticFixture>
    {
        private readonly ElasticFixture elastic;

        public IndexerSearchTests(ElasticFixture elastic)
        {
            this.elastic = elastic;
        }

        /// <summary>
        /// Builds an item whose metadata holds the body text, a breadcrumb whose last segment the
        /// search is expected to return as title, and an access list that admits only the given
        /// user and no group.
        /// </summary>
        private static IndexItem Document(string itemUri, string body, int user)
        {
            var item = new IndexItem { ItemUri = itemUri };
            item.MetaDataLast.Add(new Nornenia.API.NameValue("body", body));
            item.MetaDataLast.Add(new Nornenia.API.NameValue("itemType", "Document"));
            item.MetaDataLast.Add(new Nornenia.API.NameValue("formatId", 3));
            item.MetaDataLast.Add(new Nornenia.API.NameValue("breadcrumb", "Projects/offer.txt"));
            item.MetaDataLast.Add(new Nornenia.API.NameValue("allowedUsers", new[] { user }));
            item.MetaDataLast.Add(new Nornenia.API.NameValue("allowedGroups", new int[0]));
            return item;
        }

        private static SearchQuery Query(string text)
        {
            return new SearchQuery { SearchText = text, PageSize = 10 };
        }

        [Fact]
        public void IndexedItemIsFoundAndAQueuedDeleteRemovesIt()
        {
            string dir = TestEnv.NewTempDir();
            // Eight hex characters of a new GUID give each run its own index name.
            string indexName = "ft-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string config = TestEnv.WriteConfig(dir, elastic.Url, indexName);
            Indexer settings = FulltextIndexer.LoadFromFile(config).GetIndexerByName("test");

            // The worker creates the index; its items go to the index in one bulk request.
            var worker = new IndexerWorker(config, settings, null, false);
            var shared = new IndexerWorker.SharedDBCommand(null, null);
            string uri = "nornenia-item://hierarchy=1@path=5@eid=0.1.1.000042";
            worker.WriteItemToIndex(shared, Document(uri, "Offer for the harbour crane", 7));
            worker.WriteItemToIndex(shared, Document("nornenia-item://hierarchy=1@path=5@eid=0.1.1.000043", "Minutes of the board", 7));
            worker.WriteItemToIndex(shared, null);

            // The index is mapped to hierarchy 1, which each search asks for, and the site lookup
            // returns no ids.
            var searcher = new Searcher(elastic.Url, null, null, new List<IndexMap> { new IndexMap { IndexName = indexName, HierarchIds = { 1 } } },
                null, site => new List<int>());
            var hits = searcher.SearchFreeText(7, null, new List<int> { 1 }, Query("crane"));
            Assert.Equal(1, hits.TotalCount);
            Assert.Equal(uri, hits.Items[0].ItemUri);
            Assert.Equal("offer.txt", hits.Items[0].Title);
            // User 8 is in neither document's allowedUsers, so the same query finds nothing.
            Assert.Equal(0, searcher.SearchFreeText(8, null, new List<int> { 1 }, Query("crane")).TotalCount);

            // A delete queued in IP_FULLTEXT_QUEUE is processed by the worker and marked done (2000 + Full).
            long id = DateTime.UtcNow.Ticks % 1000000000L;
            using (var db = DBAccess.ConnectNorneniaDB(TestEnv.ConnectionString, DatabaseType.PostgreSql))
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO nornenia.ip_fulltext_queue (id, tenant_id, status, ft_itemuri, action) VALUES ("
                    + cmd.AddParameterIn("ID", System.Data.DbType.Int64, id) + ", 1, 0, "
                    + cmd.AddParameterIn("URI", System.Data.DbType.String, uri) + ", "
                    + cmd.AddParameterIn("ACTION", System.Data.DbType.Int32, (int)IndexAction.Delete) + ")";
                cmd.ExecuteNonQuery();
            }
            // The worker is given only the new queue id, and the test expects it to report
            // success.
            Assert.True(worker.DoWork(new[] { id }));
            Assert.Equal(0, searcher.SearchFreeText(7, null, new List<int> { 1 }, Query("crane")).TotalCount);
            // The board document still matches, so the delete removed only the queued item URI.
            Assert.Equal(1, searcher.SearchFreeText(7, null, new List<int> { 1 }, Query("board")).TotalCount);
            using (var db = DBAccess.ConnectNorneniaDB(TestEnv.ConnectionString, DatabaseType.PostgreSql))
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT status FROM nornenia.ip_fulltext_queue WHERE id=" + cmd.AddParameterIn("ID", System.Data.DbType.Int64, id);
                Assert.Equal(2000 + (int)IndexStatus.Full, Convert.ToInt32(cmd.ExecuteScalar()));
            }
        }
    }
}
