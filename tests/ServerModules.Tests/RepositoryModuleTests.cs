using Nornenia.DB;
using workplace;
using workplace.server.repository;
using Xunit;

namespace ServerModules.Tests
{
    /// <summary>Repository module: the first initialized instance stays the current one until shutdown.</summary>
    public class RepositoryModuleTests
    {
        private class OtherManager : IWorkplaceManager
        {
            public DatabaseType dbtype() { return DatabaseType.PostgreSql; }
            public string dbconnectionstring() { return "Host=127.0.0.1"; }
            public string dbschema() { return "nornenia"; }
        }

        [Fact]
        public void LaterInitializationsKeepTheCurrentModuleUntilShutdown()
        {
            RepositoryModule first = new RepositoryModule();
            first.initialized(null);
            Assert.Same(first, RepositoryModule.Instance);
            Assert.True(first.IsRepositoryModuleInitialized());

            // A manager whose type is not named "workplace.server.WorkplaceManager" does not replace the current module.
            RepositoryModule second = new RepositoryModule();
            second.initialized(new OtherManager());
            Assert.Same(first, RepositoryModule.Instance);
            Assert.Null(second.rpaccess2());

            first.shutdown();
            Assert.Null(RepositoryModule.Instance);
            Assert.False(second.IsRepositoryModuleInitialized());
        }
    }
}
