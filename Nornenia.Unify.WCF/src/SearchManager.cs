/*
 * Builds the pieces of full-text search requests: quoted repository column names taken from the
 * hierarchy levels of the current site items, a hierarchy-id filter, cleaned query text, bracketed
 * parameter groups, default search options and folder table names. The managers, configuration and
 * archive are static, so every constructor call replaces them for all instances. norneniaWcf stays
 * per instance and supplies the site items, hierarchy ids and folder table names that the builders
 * read, so an instance must be constructed before any helper is called. A category resolver is
 * shared process-wide through MemoryCache and rebuilt after it expires or is invalidated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using HierarchyModule;
using Nornenia.WCF;
using Nornenia.Unify.Common;
using Nornenia.Common;
using Nornenia.Archive;
using workplace.searchboxmodule.NorneniaFTSearchService;
using SearchParam = workplace.searchboxmodule.NorneniaFTSearchService.SearchParam; using SearchOperator = workplace.searchboxmodule.NorneniaFTSearchService.SearchOperator;
using System.Web;
using HierarchyCommon;
using Nornenia; using static Nornenia.NorneniaStopWatch;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {

        private static NorneniaFTSearchWcf ftSearch;
        private NorneniaWCF norneniaWcf;

        private static PermissionManager permissionManager;
        private static ElementManager elementManager;
        private static ElementFormatManager elementFormatManager;

        private static UnifyWcfConfiguration configuration;
        private static DataAccess dataAccess;
        private static Nornenia.Archive.NorneniaConfigSection.Archive archive;

        public SearchAttributeResolver searchAttributeResolver;

        public const string RepositoryFieldLevelLookupCacheKey = "unifyRepositoryFieldLevelLookup";


        /// <summary>
        /// The constructor overwrites the static managers, configuration and archive. The most
        /// recently built SearchManager therefore supplies them to all instances, while norneniaWcf
        /// and searchAttributeResolver stay per instance.
        /// </summary>
        public SearchManager(NorneniaFTSearchWcf ftSearchWcf, NorneniaWCF norneniaWcf, PermissionManager permissionManager, ElementManager elementManager, DataAccess dataAccess, UnifyWcfConfiguration config, Nornenia.Archive.NorneniaConfigSection.Archive unifyArchive, ElementFormatManager elementFormatManager)
        {
            ftSearch = ftSearchWcf;
            SearchManager.permissionManager = permissionManager;
            SearchManager.elementManager = elementManager;
            SearchManager.elementFormatManager = elementFormatManager;
            SearchManager.dataAccess = dataAccess;

            configuration = config;
            this.norneniaWcf = norneniaWcf;

            archive = unifyArchive;
            // The resolver receives this instance, so it works against this instance's norneniaWcf
            // rather than the shared static fields alone.
            searchAttributeResolver = new SearchAttributeResolver(this);
        }

        /// <summary>
        /// The cache key is process-wide, so every SearchManager reads and invalidates the same
        /// cached resolver entry.
        /// </summary>
        private static string categoryResolverCacheKey = "NameOfResolverClass";
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("SearchManager");
        private static readonly SwLog stopWatch = new SwLog("SearchManager");
        private static bool isInitialized = false;

        protected NorneniaWCF NorneniaWcf { get { return norneniaWcf; } }

        /// <summary>
        /// A cache miss builds a resolver bound to the current instance and the static
        /// elementFormatManager. Later callers receive that same resolver, still tied to the
        /// instance that created it, until the entry expires or is removed.
        /// </summary>
        private CategoryResolver CachedCategoryResolver{
            get
            {
                var _catResolver = MemoryCache.Default.Get(categoryResolverCacheKey) as CategoryResolver;
                if (_catResolver == null)
                {
                    log.Debug("Resolver cache is empty. Creating new instance.");
                    _catResolver = new CategoryResolver(elementFormatManager, this);
                    // The expiration is absolute: the entry drops ten minutes after it is added,
                    // however often it is read. MemoryCache.Add returns false if another caller
                    // stored the key first. In that case this call still returns its own newly
                    // built resolver, which is never cached.
                    var success = MemoryCache.Default.Add(categoryResolverCacheKey, _catResolver, DateTime.Now.AddMinutes(10));
                }
                return _catResolver;
            }
        }

        public void InvalidateCategoryResolver()
        {
            // Invalidate the cache by calling Remove
            log.Debug("Resolver cache is invalidating.");
            // Once the entry is removed, the next read of CachedCategoryResolver builds and caches
            // a fresh resolver.
            var r = MemoryCache.Default.Remove(categoryResolverCacheKey);
        }

        /// <summary>
        /// Produces one quoted column name per site of the given type, but only for sites whose
        /// root level has a folder level that directly holds a document level. For example, archive
        /// 3 and unit 7 give "A3U7" followed by the field's column name, wrapped in double quotes.
        /// If no site qualifies, the list is empty.
        /// </summary>
        private List<string> BuildSiteFilters(HierarchySiteType hierarchyType, DocumentField lookupDocField)
        {
            List<string> docPairList = new List<string>();
            var validHierarchyList = norneniaWcf.SiteItems.Where(s => s.SiteType == hierarchyType)?.ToList();
            if (validHierarchyList != null)
            {
                if (validHierarchyList.Count() > 0)
                {
                    foreach (var site in validHierarchyList)
                    {
                        var level = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(site.HierarchyId);
                        if (level.HasFolderLevel)
                        {
                            if (level.FolderLevel.HasDocumentLevel)
                            {
                                var archiveId = level.FolderLevel.DocumentLevel.Repository.archiveID;
                                var archiveUnitId = level.FolderLevel.DocumentLevel.Repository.archiveUnitID;
                                docPairList.Add($"\"A{archiveId}U{archiveUnitId}{HierarchyDocument.ColumnName(lookupDocField)}\"");
                            }
                        }
                    }
                }
            }
            return docPairList;
        }

        /// <summary>
        /// Only the first MailBox site item is consulted, and its document level must sit two
        /// folder levels below the root. The method returns an empty string when there is no
        /// mailbox site or that nesting is missing, so callers receive an empty column name rather
        /// than null.
        /// </summary>
        private string GetMailFieldColumn(MailField mailboxField)
        {
            var siteItem = norneniaWcf.SiteItems.FirstOrDefault(s => s.SiteType == HierarchySiteType.MailBox);
            if (siteItem != null)
            {
                var level = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(siteItem.HierarchyId);
                if (level.HasFolderLevel)
                {
                    if (level.FolderLevel.HasFolderLevel)
                    {
                        if (level.FolderLevel.FolderLevel.HasDocumentLevel)
                        {
                            var archiveId = level.FolderLevel.FolderLevel.DocumentLevel.Repository.archiveID;
                            var archiveUnitId = level.FolderLevel.FolderLevel.DocumentLevel.Repository.archiveUnitID;
                            return $"\"A{archiveId}U{archiveUnitId}{MailBoxDocument.ColumnName(mailboxField)}\"";
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// A parameter is produced only for the four employee site types. A null type, any other
        /// type, or an empty hierarchy id list yields null, so callers must skip a null result
        /// rather than add it.
        /// </summary>
        private SearchParam BuildHierarchyParam(HierarchySiteType? hierarchyType)
        {
            if (hierarchyType == null)
                return null;

            switch (hierarchyType)
            {
                case HierarchySiteType.EmpMainFolder:
                case HierarchySiteType.EmpFolders:
                case HierarchySiteType.EmpArchive:
                case HierarchySiteType.EmpPrivate:
                    {
                        var hierarchyIdList = Extensions.GetHierarchyIdsBySiteType(norneniaWcf, hierarchyType.Value);
                        if (hierarchyIdList != null)
                        {
                            if (hierarchyIdList.Count > 0)
                            {
                                // MUST with In requires a hit's HierarchyId to be one of the ids
                                // of the requested site type.
                                return new SearchParam
                                {
                                    Occurance = SearchOccurance.MUST,
                                    Name = "HierarchyId",
                                    Values = hierarchyIdList,
                                    SearchOp = SearchOperator.In
                                };
                            }
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// A null searchValue throws from Any. Backslashes are removed first, so they never reach
        /// the later steps.
        /// </summary>
        private string SanitizeQuery(string searchValue)
        {
            if (searchValue.Any(s => s == '\\'))
            {
                searchValue = searchValue.Replace(@"\", ""); 
            }
            // Any brace or bracket causes every '%' to be stripped and the text to be wrapped in
            // "%€" on both sides. For example, a{b} becomes %€a{b}%€, which holds two '€' and so
            // passes the next check unchanged.
            if (searchValue.Any(s => s == '}') || searchValue.Any(s => s == '{') || searchValue.Any(s => s == ']') ||  searchValue.Any(s => s == '['))
            {
                searchValue = "%€" + searchValue.Replace(@"%", "") + "%€";
            }
            // An odd number of '€', for example in x€, causes every '%' to be removed and "%€" to
            // be appended, giving x€%€. This keeps the '€' count even.
            if (searchValue.Count(s => s == '€') % 2 == 1)
            {
                searchValue = searchValue.Replace(@"%", "");
                searchValue +=  "%€";
            }
            return searchValue;
        }



        /// <summary>
        /// Returns a new list of Count + 2 entries and leaves the input list unchanged. The open
        /// and close markers carry the same occurrence, so the whole group is applied under that
        /// single occurrence.
        /// </summary>
        private List<SearchParam> WrapWithOperators(SearchOccurance searchOccurance, List<SearchParam> searchParams)
        {
            var searchParamsNew = new List<SearchParam>();
            var startParam = new SearchParam();
            startParam.SearchOp = SearchOperator.OpenParanthesis;
            startParam.Occurance = searchOccurance;
            searchParamsNew.Add(startParam);
            searchParamsNew.AddRange(searchParams);
            var endParam = new SearchParam();
            endParam.SearchOp = SearchOperator.CloseParanthesis;
            endParam.Occurance = searchOccurance;
            searchParamsNew.Add(endParam);
            return searchParamsNew;
        }



        /// <summary>
        /// A value of -1 for pageSize and MailField.None for sortField mean "not given"; the
        /// corresponding options keep their defaults.
        /// </summary>
        private NorneniaFTSearchSearchOptions CreateSearchOptions(int pageSize = -1, MailField sortField = MailField.None, bool sortDescending = false)
        {
            NorneniaFTSearchSearchOptions options = new NorneniaFTSearchSearchOptions() { HierarchyId = -1, SearchInMultipleContents = true, IncludeDeleted = false, SearchType = SearcherType.AllWords };
            if (sortField != MailField.None)
            {
                // GetMailFieldColumn can return an empty string, in which case the sort field name
                // is set to empty.
                options.SortFieldName = GetMailFieldColumn(sortField);
                // A descending sort sets "DESC"; anything else leaves the sort order as an empty
                // string.
                options.SortOrder = sortDescending ? "DESC" : string.Empty;
            }
            if (pageSize != -1)
            {
                options.PageSize = pageSize;
            }
            return options;
        }

        /// <summary>
        /// Despite its name, hierarchyIdList collects folder table names looked up by hierarchy id,
        /// not the ids themselves. Site types without a case, such as EmpMainFolder, return an
        /// empty list.
        /// </summary>
        private List<string> GetFolderTableNames(HierarchySiteType hierarchySiteType)
        {
            var hierarchyIdList = new List<string>();
            switch (hierarchySiteType)
            {
                case HierarchySiteType.EmpPrivate:
                    foreach (var hierarchyId in Extensions.GetHierarchyIdsBySiteType(norneniaWcf, HierarchySiteType.EmpPrivate))
                    {
                        hierarchyIdList.Add(norneniaWcf.FolderTableNames[hierarchyId]);
                    }
                    break;
                case HierarchySiteType.EmpArchive:
                    foreach (var hierarchyId in Extensions.GetHierarchyIdsBySiteType(norneniaWcf, HierarchySiteType.EmpArchive))
                    {
                        hierarchyIdList.Add(norneniaWcf.FolderTableNames[hierarchyId]);
                    }
                    break;
                case HierarchySiteType.EmpFolders:
                    foreach (var hierarchyId in Extensions.GetHierarchyIdsBySiteType(norneniaWcf, HierarchySiteType.EmpFolders))
                    {
                        hierarchyIdList.Add(norneniaWcf.FolderTableNames[hierarchyId]);
                    }
                    break;
                // Unset gathers the names of all three employee site types, in the order Private,
                // Archive, Folders. An id present in more than one type is added once per type.
                case HierarchySiteType.Unset:
                    foreach (var hierarchyId in Extensions.GetHierarchyIdsBySiteType(norneniaWcf, HierarchySiteType.EmpPrivate))
                    {
                        hierarchyIdList.Add(norneniaWcf.FolderTableNames[hierarchyId]);
                    }
                    foreach (var hierarchyId in Extensions.GetHierarchyIdsBySiteType(norneniaWcf, HierarchySiteType.EmpArchive))
                    {
                        hierarchyIdList.Add(norneniaWcf.FolderTableNames[hierarchyId]);
                    }
                    foreach (var hierarchyId in Extensions.GetHierarchyIdsBySiteType(norneniaWcf, HierarchySiteType.EmpFolders))
                    {
                        hierarchyIdList.Add(norneniaWcf.FolderTableNames[hierarchyId]);
                    }
                    break;
            }
            return hierarchyIdList;
        }
    }
}
