/*
 * Checks that an export distribution-list configuration survives a round trip through a DataRow.
 * It also checks that a row lacking the expected columns is refused, both when a configuration is
 * loaded from it and when one is written into it.
 */
using System;
using System.Data;
using workplace.server.usermodule;
using Xunit;

namespace UserModule.Tests
{
    public class ExportConfigTests
    {
        /// <summary>
        /// Builds an empty table with the columns the configuration reads and writes: the flags as
        /// short, the minimal size as long, the minimal date as int and the list settings as
        /// strings.
        /// </summary>
        private static DataTable ConfigTable()
        {
            var table = new DataTable();
            table.Columns.Add("GID", typeof(int));
            foreach (var c in new[] { "ENABLED", "BODYASCONTENT", "EXCLUDEINBOX", "EXCLUDEOUTBOX", "EXCLUDESENT", "EXCLUDEDELETED", "UNREAD" })
                table.Columns.Add(c, typeof(short));
            table.Columns.Add("MINIMALSIZE", typeof(long));
            table.Columns.Add("MINIMALDATE", typeof(int));
            foreach (var c in new[] { "OTHERCRITERIA", "MESSAGECLASSES", "EXCLUDEFOLDERS" })
                table.Columns.Add(c, typeof(string));
            return table;
        }

        [Fact]
        public void ADistributionListConfigLoadsBackFromItsRowWithoutTrailingEmptyEntries()
        {
            // The message class list ends in an empty entry that the load is expected to drop.
            // ExcludeInbox is never set here, yet the test expects it to come back as true.
            var config = new ExpDLConfig(42)
            {
                MinimalSize = 1024,
                MessageClasses = new[] { "IPM.Note", "IPM.Post", "" },
                ExcludeFolders = new string[0],
                ExcludeSent = false,
            };
            DataRow row = ConfigTable().NewRow();
            Assert.True(config.FillRow(ref row));

            var loaded = new ExpDLConfig(row);
            Assert.Equal(42, loaded.GID);
            Assert.Equal(1024, loaded.MinimalSize);
            Assert.Equal(new[] { "IPM.Note", "IPM.Post" }, loaded.MessageClasses);
            Assert.Empty(loaded.ExcludeFolders);
            Assert.False(loaded.ExcludeSent);
            Assert.True(loaded.ExcludeInbox);
        }

        [Fact]
        public void ARowWithoutTheExpectedColumnsIsRefused()
        {
            var table = new DataTable();
            table.Columns.Add("GID", typeof(int));
            DataRow row = table.NewRow();
            row["GID"] = 1;
            // With only GID present, loading throws, while FillRow reports the mismatch by
            // returning false rather than throwing.
            Assert.ThrowsAny<Exception>(() => new ExpDLConfig(row));
            Assert.False(new ExpDLConfig(1).FillRow(ref row));
        }
    }
}
