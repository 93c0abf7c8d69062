/*
 * Runs a query configured for the query plug-in through the database layer. The entry's brace
 * placeholders are packed with typed arguments and rewritten into @ parameters on a command
 * created by the same helper.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using inPoint.Core.Plugins.Query;
using inPoint.Core.Plugins.Query.Config;
using Nornenia.DB;
using Xunit;

namespace Nornenia.DB.Tests
{
    /// <summary>The configured SQL of the query plug-in (inPoint.Core.Plugins), run through the layer on PostgreSQL.</summary>
    public class QueryPluginTests
    {
        [Fact]
        public void ConfiguredQueryRunsWithItsParameters()
        {
            var utils = new QueryPluginUtils(new QueryPluginState());
            var entry = new QueryConfigEntry("q", QueryConfigEntry.Types.Scalar, default(QueryConfigEntry.States), "SYSTEM",
                "SELECT ({a} + 2) || {ab}", new ReadOnlyDictionary<string, DbType>(new Dictionary<string, DbType> { { "a", DbType.Int32 }, { "ab", DbType.String } }), null);
            var args = utils.PackQueryArguments(new Dictionary<string, object> { { "a", 40 }, { "ab", "x" } }, entry);

            using (var con = Db.Connect())
            using (var cmd = utils.CreateCommand(con, null))
            {
                utils.DbSetCommandAndParams(cmd, entry.QueryText, args);
                // {a} and {ab} become @a and @ab without the shorter name clobbering the longer
                // one; 40 + 2 is 42, and concatenated with x it gives 42x.
                Assert.Equal("SELECT (@a + 2) || @ab", cmd.CommandText);
                Assert.Equal("42x", cmd.ExecuteScalar());
            }
        }
    }
}
