using HierarchyCommon;
using Nornenia.DB;
using Xunit;

namespace HierarchyModule.Tests
{
    /// <summary>HierarchyModule.DataAccess on the test database (schema/create-db.sh).</summary>
    public class DataAccessTests
    {
        private const string ConnectionString = "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";

        [Fact]
        public void AssociatingRepositoryFieldsReportsADatabaseError()
        {
            var access = new DataAccess(new Nornenia.API.NameBuilder());
            // The test database holds no hierarchy level table, so the first statement fails.
            access.initialized("nornenia.", DatabaseType.PostgreSql, ConnectionString);
            Assert.ThrowsAny<System.Exception>(() => access.AssociateRepositoryFields(1, new Repository(), new RepositoryFieldList()));
        }
    }
}
