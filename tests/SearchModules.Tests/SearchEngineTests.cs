/*
 * Covers SearchEngineModule's static state: the Instance it exposes, its shared searchCache, and
 * the search criteria kept per session id. It also covers how a descriptor request's parameters
 * are read. The module gets its database type, connection string and schema from the nested
 * Manager. The cache test changes the static cache directly, and Services calls act on that same
 * object.
 */
using System;
using System.IO;
using System.Web;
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
        /// Gives the module PostgreSQL, the connection string that SearchBox uses, and the
        /// "nornenia" schema.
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
            // initialized makes this object the one that Instance returns.
            Assert.Same(module, SearchEngineModule.Instance);
            Assert.Equal("searchengine", module.rootnode().data.descid);

            // Shutdown drops the registered instance, so the next Instance access builds another
            // one.
            module.shutdown();
            // Asked for after the shutdown, a new module is made.
            Assert.NotSame(module, SearchEngineModule.Instance);
        }

        [Fact]
        public void ClearingAclInfosKeepsTheRepositoryCache()
        {
            // The same object that the Services clear methods act on, so entries put in here show
            // up there.
            SearchCache cache = SearchEngineModule.searchCache;
            cache.aclReadRuleRestr["k"] = "r";
            // The key -1 is a marker that no real repository entry would use.
            cache.repositories[-1] = "rep";

            // Only the ACL part of the cache is cleared, as the next two asserts show.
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
            // A fresh session id keeps the criteria apart from other runs. The path is a
            // nornenia-item URL that names a hierarchy and a path.
            SearchContent content = new SearchContent { sessionID = "s" + Guid.NewGuid().ToString("N"), Path = "nornenia-item://hierarchy=1@path=2" };

            Exception e = Assert.ThrowsAny<Exception>(() => services.GetResult(NorneniaUser.GetRootUser(), content, SearchCalledBy.ListViewContent, ResultContent.Full));
            // Walks the inner exceptions until it reaches a NotSupportedException or the innermost
            // one.
            while (e.InnerException != null && !(e is NotSupportedException))
                e = e.InnerException;
            Assert.Contains("StringDecoder", Assert.IsType<NotSupportedException>(e).Message);

            // The criteria were kept under the session id even though the search threw, so they
            // are stored before the failing step.
            Assert.Same(content, SearchEngineModule.instance().GetSearchCriteria(content.sessionID));
            services.ClearSearchCriteria(content.sessionID);
            Assert.Null(SearchEngineModule.instance().GetSearchCriteria(content.sessionID));
        }

        [Fact]
        public void DescriptorRequestWithoutUnitTakesTheTableAsUnit()
        {
            // A request context switches Mono's configuration to the web one for the whole domain,
            // so the request is read in a domain of its own.
            AppDomain domain = AppDomain.CreateDomain("descriptor", null, AppDomain.CurrentDomain.SetupInformation);
            // The finally unloads the domain even when an assertion fails.
            try
            {
                // DoCallBack runs the static method inside the other domain. Its results come back
                // as data slots read through GetData.
                domain.DoCallBack(ReadDescriptorRequest);
                Assert.Equal("A1", domain.GetData("archiveName"));
                // No unit name was sent, so the unit is the value of NorneniaC-TableID.
                Assert.Equal("U7", domain.GetData("archiveUnitName"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void ReadDescriptorRequest()
        {
            // Query string with session, archive, table id, object version and title, and no unit
            // parameter.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/view",
                "SessionID=s&ArchiveNames=A1&NorneniaC-TableID=U7&NorneniaC-ObjectVersionNum=3&Title=x"), new HttpResponse(new StringWriter()));
            // The context type is looked up by name in the assembly that holds Searcher, and its
            // fields are read through reflection.
            Type type = typeof(Searcher).Assembly.GetType("App.Common.DescriptorViewContext");
            object context = Activator.CreateInstance(type, HttpContext.Current.Request, null);
            AppDomain.CurrentDomain.SetData("archiveName", type.GetField("archiveName").GetValue(context));
            AppDomain.CurrentDomain.SetData("archiveUnitName", type.GetField("archiveUnitName").GetValue(context));
        }
    }
}
