using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Reflection;
using System.Resources;
using log4net;
using wpcommon;
using Nornenia;
using Nornenia.API;
using SearchBoxCommon;

namespace workplace.searchenginemodule
{
    /// <summary>
    /// The search engine module, written from its callers (Services, the Searcher,
    /// workplace.server.Manager.loadModules, inPoint.Jobs.WorkplaceModules, the Unify and NorneniaWCF
    /// services) and in the shape of the sibling modules (SearchBoxModule, UserModule, AccessControlModule).
    /// It holds the module's static state: the logger, the stop-watch log, the caches the Searcher
    /// reads and writes (<see cref="searchCache"/>) and the per-session search criteria; the searching
    /// itself is done by <see cref="Searcher"/>.
    /// </summary>
    [Serializable]
    [workplace.plugin.WorkplaceModelPlugin]
    public partial class SearchEngineModule : wpcommon.communication.IModuleProcessing, IModuleModel
    {
        /// <summary>Id under which the manager registers the module (workplace.server.Manager.searchengine()).</summary>
        public const string ModuleId = "searchengine";

        /// <summary>Last entry of a breadcrumb (Services.GetItem): the item sits on the last object level.</summary>
        public const string EndOfURI = "EndOfURI";

        /// <summary>Base name of the module's resources (CreateResourceManager).</summary>
        public const string ResourceBaseName = "workplace.searchenginemodule.Resources";

        public static readonly ILog log = LogManager.GetLogger("Nornenia.SearchEngineModule");
        public static readonly NorneniaStopWatch.SwLog stopWatchLog = new NorneniaStopWatch.SwLog("Nornenia.SearchEngineModule");

        /// <summary>Caches shared by every Searcher (ACL rule restrictions, repositories, fields, column checks).</summary>
        public static readonly SearchCache searchCache = new SearchCache();

        private static SearchEngineModule _instance;

        /// <summary>Search criteria kept per session (key: session id) until ClearSearchCriteria or logoff.</summary>
        private readonly Dictionary<string, SearchContent> _searchCriteria = new Dictionary<string, SearchContent>();

        private IWorkplaceManager _wpmanager;

        public SearchEngineModule()
        {
        }

        #region Static access

        /// <summary>The initialized module; a module not yet initialized is created on first use, as UserModule.instance() does.</summary>
        public static SearchEngineModule instance()
        {
            if (_instance == null)
            {
                log.Debug("SearchEngineModule object is NULL, creating one.");
                _instance = new SearchEngineModule();
            }
            return _instance;
        }

        public static SearchEngineModule Instance
        {
            get { return instance(); }
        }

        /// <summary>A new facade object, as the sibling modules hand out theirs.</summary>
        public static Services GetServices()
        {
            return new Services();
        }

        /// <summary>The hierarchy module's services, which the Searcher reads levels, repositories and fields from.</summary>
        public static HierarchyModule.Services GetHierarchyService()
        {
            return HierarchyModule.HierarchyModule.GetServices();
        }

        /// <summary>Drops the cached ACL rule restrictions and the ACL names assigned with them.</summary>
        public static void ClearAclInfosFromCache()
        {
            searchCache.ClearAclInfos();
        }

        /// <summary>The module's resources (audit texts), looked up in this assembly.</summary>
        public static ResourceManager CreateResourceManager()
        {
            return new ResourceManager(ResourceBaseName, typeof(SearchEngineModule).Assembly);
        }

        #endregion

        #region Searches called through Services

        /// <summary>Drops the cached repositories, repository fields and column checks, so changed hierarchies are read again.</summary>
        public void ClearHierarchyAndRepositoryFromCache()
        {
            searchCache.ClearHierarchyAndRepository();
        }

        /// <summary>
        /// The result for one item path (Searcher.GetResult). The search content is kept as the
        /// session's search criteria when it carries a session id.
        /// </summary>
        public Ixvavik.Result GetResult(NorneniaUser currentUser, SearchContent searchContent, SearchCalledBy searchCalledBy, ResultContent resultContent)
        {
            if (searchContent == null)
            {
                throw new ArgumentNullException("searchContent");
            }
            if (!string.IsNullOrEmpty(searchContent.sessionID))
            {
                lock (_searchCriteria)
                {
                    _searchCriteria[searchContent.sessionID] = searchContent;
                }
            }
            Searcher searcher = Searcher.GetOldSearcher(currentUser, null, null, new SearchOptions { Page = 1 }, false);
            return searcher.GetResult(currentUser, searchContent, searchCalledBy.ToString(), resultContent);
        }

        /// <summary>The child items of a path, sorted as asked, with an optional auto-complete filter on one field.</summary>
        public DataTable GetFullKidResult(NorneniaUser currentUser, string sessionId, string uri, string autoCompleteField, string autoCompleteFieldValue, bool isPaging, string orderKidsBy, string orderKidsAscDesc)
        {
            SearchContent searchContent = CreateSearchContent(sessionId, uri);
            searchContent.orderKidsBy = orderKidsBy;
            searchContent.orderKidsAscDesc = orderKidsAscDesc;
            Ixvavik.Result result = GetResult(currentUser, searchContent, SearchCalledBy.ListViewContent, ResultContent.KidsOnly);
            DataTable kids = result.Kids;
            if (kids != null && !string.IsNullOrEmpty(autoCompleteField) && !string.IsNullOrEmpty(autoCompleteFieldValue) && kids.Columns.Contains(autoCompleteField))
            {
                DataTable filtered = kids.Clone();
                foreach (DataRow row in kids.Rows)
                {
                    string value = Convert.ToString(row[autoCompleteField]);
                    if (value.StartsWith(autoCompleteFieldValue, StringComparison.OrdinalIgnoreCase))
                    {
                        filtered.ImportRow(row);
                    }
                }
                kids = filtered;
            }
            return kids;
        }

        /// <summary>The item's own row(s) for a path; withKids also loads its children into the result (not returned here).</summary>
        public DataTable GetFormattedDataTableForURI(NorneniaUser currentUser, string uri, bool withKids)
        {
            SearchContent searchContent = CreateSearchContent(null, uri);
            Ixvavik.Result result = GetResult(currentUser, searchContent, SearchCalledBy.ListViewContent, withKids ? ResultContent.Full : ResultContent.ItemOnly);
            return result.ItemTable;
        }

        /// <summary>The documents of a path, sorted by orderDocsBy; with paging only the rows of the given page (page size from the configuration).</summary>
        public DataTable GetDocumentTable(NorneniaUser currentUser, string sessionId, string uri, int repositoryID, string orderDocsBy, bool isPaging, int page)
        {
            SearchContent searchContent = CreateSearchContent(sessionId, uri);
            searchContent.orderDocsBy = orderDocsBy;
            Ixvavik.Result result = GetResult(currentUser, searchContent, SearchCalledBy.ListViewContent, ResultContent.DocumentsOnly);
            DataTable documents = result.Documents;
            if (documents == null || !isPaging || page < 1)
            {
                return documents;
            }
            int pageSize = ConfigurationFileManager.DocResultRowCount;
            if (pageSize <= 0)
            {
                return documents;
            }
            DataTable pageTable = documents.Clone();
            for (int i = (page - 1) * pageSize; i < documents.Rows.Count && i < page * pageSize; i++)
            {
                pageTable.ImportRow(documents.Rows[i]);
            }
            return pageTable;
        }

        /// <summary>Forgets the search criteria kept for the session.</summary>
        public void ClearSearchCriteria(string sessionId)
        {
            if (sessionId == null)
            {
                return;
            }
            lock (_searchCriteria)
            {
                _searchCriteria.Remove(sessionId);
            }
        }

        /// <summary>The search criteria kept for the session, or null.</summary>
        public SearchContent GetSearchCriteria(string sessionId)
        {
            SearchContent searchContent;
            lock (_searchCriteria)
            {
                return sessionId != null && _searchCriteria.TryGetValue(sessionId, out searchContent) ? searchContent : null;
            }
        }

        /// <summary>The number of items directly below the item (folders of the next level), read as the root user.</summary>
        public int RepositoryLevelCountItem(ItemURI itemUri)
        {
            if (itemUri == null)
            {
                throw new ArgumentNullException("itemUri");
            }
            return GetServices().GetFolderCount(NorneniaUser.GetRootUser(), itemUri.Url, null);
        }

        private static SearchContent CreateSearchContent(string sessionId, string uri)
        {
            SearchContent searchContent = new SearchContent();
            searchContent.sessionID = sessionId;
            searchContent.Path = uri;
            return searchContent;
        }

        #endregion

        #region IModuleModel

        public string id
        {
            get { return ModuleId; }
        }

        public Type services()
        {
            return typeof(Services);
        }

        /// <summary>
        /// Takes the manager and becomes the module instance. Once a module is initialized, only the
        /// hierarchy module may initialize another one (as SearchBoxModule.initialized allows).
        /// </summary>
        public void initialized(IWorkplaceManager wpmanager)
        {
            lock (this)
            {
                if (_instance != null && _instance._wpmanager != null && _instance != this)
                {
                    if (wpmanager.GetType().ToString() != "HierarchyModule.HierarchyModule")
                    {
                        log.Warn("SearchEngineModule is already initialized; initialization by another manager ignored.");
                        return;
                    }
                }
                _wpmanager = wpmanager;
                _instance = this;
            }
        }

        public void shutdown()
        {
            lock (_searchCriteria)
            {
                _searchCriteria.Clear();
            }
            searchCache.ClearAclInfos();
            searchCache.ClearHierarchyAndRepository();
            _wpmanager = null;
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>The search engine shows no tree of its own: its root node has no children.</summary>
        public UserTreeNode rootnode()
        {
            return new UserTreeNode(new UserNodeData(ModuleId, "Search engine", ""));
        }

        public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath nodepath)
        {
            return new TreeNode.TreeNodeCollection();
        }

        public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, string descid, string key)
        {
            return new TreeNode.TreeNodeCollection();
        }

        public StringCollection descriptions()
        {
            StringCollection descs = new StringCollection();
            descs.Add(ModuleId);
            return descs;
        }

        /// <summary>No other module is named here; the manager loads the hierarchy module first anyway (loadModules order).</summary>
        public StringCollection dependentmodules()
        {
            return new StringCollection();
        }

        public void logoff(NorneniaUserId norneniaUserId, string sessionId)
        {
            ClearSearchCriteria(sessionId);
        }

        #endregion
    }
}
