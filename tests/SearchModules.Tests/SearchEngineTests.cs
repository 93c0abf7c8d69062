using System;
using Nornenia.API;
using Nornenia.DB;
using SearchBoxCommon;
using workplace;
using workplace.searchenginemodule;
using Xunit;

namespace SearchModules.Tests
{
    /// <summary>Search engine: start and stop, tree root, caches and the search criteria of a session.</summary>
    public class SearchEngineTests
    {
        /// <summary>
        /// Points the module at the PostgreSQL database the SearchBox fixture uses, under schema
        /// nornenia.
        /// </summary>
        private class Manager : IWorkplaceManager
        {
            public DatabaseType dbtype() { return DatabaseType.PostgreSql; }
            public string dbconnectionstring() { return SearchBox.ConnectionString; }
            public string dbschema() { return "nornenia"; }
        }

        [Fact]
        public void StartedModuleIsTheInstanceUntilShutdown()
        {
            SearchEngineModule module = new SearchEngineModule();
            module.initialized(new Manager());
            // initialized makes this object the static Instance.
            Assert.Same(module, SearchEngineModule.Instance);
            Assert.Equal("searchengine", module.rootnode().data.descid);

            // Shutdown releases the static instance.
            module.shutdown();
            // Asked for after the shutdown, a new module is made.
            Assert.NotSame(module, SearchEngineModule.Instance);
        }

        [Fact]
        public void ClearingAclInfosKeepsTheRepositoryCache()
        {
            // The cache is static, so these entries are shared with every other test in the
            // process.
            SearchCache cache = SearchEngineModule.searchCache;
            cache.aclReadRuleRestr["k"] = "r";
            cache.repositories[-1] = "rep";

            // Clearing ACL infos must leave the repository entries in place; only the second call
            // removes them.
            new Services().ClearAclInfosFromCache();
            Assert.False(cache.aclReadRuleRestr.Contains("k"));
            Assert.True(cache.repositories.Contains(-1));

            new Services().ClearHierarchyAndRepositoryFromCache();
            Assert.False(cache.repositories.Contains(-1));
        }

        [Fact]
        public void SearchKeepsTheSessionCriteriaAndStopsAtTheHiddenSql()
        {
            Services services = SearchEngineModule.GetServices();
            // A fresh session id per run, so criteria stored by earlier runs cannot be found.
            SearchContent content = new SearchContent { sessionID = "s" + Guid.NewGuid().ToString("N"), Path = "nornenia-item://hierarchy=1@path=2" };

            // The search fails, but only after the criteria were stored for the session.
            Exception e = Assert.ThrowsAny<Exception>(() => services.GetResult(NorneniaUser.GetRootUser(), content, SearchCalledBy.ListViewContent, ResultContent.Full));
            // The NotSupportedException may come wrapped; walk inward until it is found or the
            // chain ends.
            while (e.InnerException != null && !(e is NotSupportedException))
                e = e.InnerException;
            Assert.Contains("StringDecoder", Assert.IsType<NotSupportedException>(e).Message);

            // The criteria stay stored for the session even though the search threw.
            Assert.Same(content, SearchEngineModule.instance().GetSearchCriteria(content.sessionID));
            services.ClearSearchCriteria(content.sessionID);
            Assert.Null(SearchEngineModule.instance().GetSearchCriteria(content.sessionID));
        }
    }
}
