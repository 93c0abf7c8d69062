using System;
using System.Collections.Generic;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.WCF;
using Nornenia.WCF.Cloud;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace NorneniaWCFDocuments.Tests
{
    /// <summary>
    /// The O365 cloud-sync group of a document that DocumentCreateEx stores and DocumentRetrieveEx reads
    /// back (Nornenia.WCF.DatabaseNames on PostgreSQL), in the store that the cloud-item lookup reads. NorneniaWCF itself is
    /// not created: its static constructor starts the hierarchy module, which stops at hidden SQL here.
    /// </summary>
    public class CloudSyncGroupTests
    {
        private static NorneniaDBConnection Connect()
        {
            string cs = Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
                ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";
            return ConnectNorneniaDB(cs, DatabaseType.PostgreSql);
        }

        [Fact]
        public void GroupOfDocumentIsStoredOnceAndShownInTheDescription()
        {
            var names = new DatabaseNames("nornenia");
            var eid = new EID(1, 1, 1, Guid.NewGuid().ToString("N"));
            CloudSyncO365 group = CloudSyncO365.TryCreate(new[] { new NameValue("O365_DRIVEID", "d-1"), new NameValue("Title", "not cloud") });

            using (NorneniaDBConnection db = Connect())
            {
                Assert.Null(names.GetGroupOfDocument(db, null, eid));
                int id = names.InsertGroupOfDocument(db, null, eid, group);
                Assert.True(id > 0);
                Assert.ThrowsAny<Exception>(() => names.InsertGroupOfDocument(db, null, eid, group));

                CloudSyncO365 read = names.GetGroupOfDocument(db, null, eid);
                Assert.True(read.IsFilled);
                Assert.True(new DALCloud("nornenia").GetCloudSyncO365(db, null, eid).IsFilled);
                var desc = new List<NameValue> { new NameValue("O365_DRIVEID", "old"), new NameValue("Title", "t") };
                read.EnsureVisualState(desc);
                Assert.Equal(2, desc.Count);
                Assert.Equal("d-1", desc.Find(v => v.Name == "O365_DRIVEID").Value);
            }
        }
    }
}
