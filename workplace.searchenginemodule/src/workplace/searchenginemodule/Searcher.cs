using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using HierarchyCommon;
using HierarchyModule;
using wpcommon;
using System.Collections.Specialized;
using System.Threading;
using System.Data.OleDb;
using log4net;
using Nornenia;
using Ixvavik;
using Nornenia.Archive;
using Nornenia.Forms.Search;
using Nornenia.API;
using SearchBoxCommon;
using Nornenia.Common;
using Ixvavik.Auditing;
using App.Common;
using Logger = wpcommon.Logger;
using Result = Ixvavik.Result;
using System.Resources;

namespace workplace.searchenginemodule {
    public partial class Searcher {

        private ItemURI itemUri = null;
        /// <summary>
        /// Accessor for _itemURI
        /// </summary>
        public ItemURI ItemURI {
            get {
                return itemUri;
            }
            private set {
                itemUri = value;
            }
        }

        private Hierarchy hierarchy = null;
        /// <summary>
        /// Accessor for _hierarchyInfo
        /// </summary>
        public Hierarchy Hierarchy {
            get {
                return hierarchy;
            }
            set {
                hierarchy = value;
            }
        }

        private List<IFormSearchField> formControls = null;
        /// <summary>
        /// Accessor for _formControls
        /// </summary>
        public List<IFormSearchField> FormControls {
            get {
                return formControls;
            }
            set {
                formControls = value;
            }
        }

        private SearchOptions searchOptions = null;
        /// <summary>
        /// Accessor for _searchOptions
        /// </summary>
        public SearchOptions SearchOptions {
            get {
                return searchOptions;
            }
            set {
                searchOptions = value;
            }
        }

        private INorneniaArchive archive = null;
        /// <summary>
        /// Accessor for the archive connection of the user
        /// </summary>
        public INorneniaArchive Archive {
            // The archive connection is opened on first access for the current User and reused
            // afterwards. User must be set before the first read, and a later change of User does
            // not reconnect.
            get {
                if (archive == null) {
                    archive = NorneniaArchiveHelper.ConnectForUser(User, null);
                }
                return archive;
            }
        }

        /// <summary>
        /// A page size of 0 or -1 means no size was chosen, so the configured folder row count is
        /// used. Any other value is used as given for both folders and documents.
        /// </summary>
        private int FolderPageSize {
            get {
                if (SearchOptions.PageSize == 0 || SearchOptions.PageSize == -1) {
                    return ConfigurationFileManager.FolderResultRowCount;
                } else {
                    return SearchOptions.PageSize;
                }
            }
        }
        /// <summary>
        /// This works like FolderPageSize, but falls back to the configured document row count,
        /// which can differ from the folder count.
        /// </summary>
        private int PageSize {
            get {
                if (SearchOptions.PageSize == 0 || SearchOptions.PageSize == -1) {
                    return ConfigurationFileManager.DocResultRowCount;
                } else {
                    return SearchOptions.PageSize;
                }
            }
        }

        /// <summary>
        /// This is the 1-based number of the first folder row on the current page. Page is taken as
        /// 1-based, so a page of 0 or less gives a start of 1 or lower. For example, page 3 with a
        /// folder page size of 20 gives (3 - 1) * 20 + 1 = 41.
        /// </summary>
        public int StartRecord {
            get {
                return (SearchOptions.Page - 1) * FolderPageSize + 1;
            }
        }
        /// <summary>
        /// This is one past the last folder row of the page, so the range is start inclusive and
        /// end exclusive. For example, page 3 with size 20 gives 41 + 20 = 61, which covers rows 41
        /// to 60.
        /// </summary>
        public int EndRecord {
            get {
                return StartRecord + FolderPageSize;
            }
        }
        
        /// <summary>
        /// This is the same calculation as StartRecord but uses the document page size. For
        /// example, page 2 with size 50 gives 51.
        /// </summary>
        public int StartRecordDoc {
            get {
                return (SearchOptions.Page - 1) * PageSize + 1;
            }
        }
        /// <summary>
        /// This is one past the last document row of the page. For example, page 2 with size 50
        /// gives 51 + 50 = 101, which covers rows 51 to 100.
        /// </summary>
        public int EndRecordDoc {
            get {
                return StartRecordDoc + PageSize;
            }
        }

        /// <summary>
        /// If true then a DataSet is returned. If false a ResultSet is returned.
        /// </summary>
        private bool useDataSetResult = false;
        /// <summary>
        /// Accessor for _useDataSetResult
        /// </summary>
        public bool UseDataSetResult {
            get {
                return useDataSetResult;
            }
            set {
                useDataSetResult = value;
            }
        }

        /// <summary>
        /// Accesor for _navigateFoldersToLatestHit
        /// </summary>
        private bool navigateFoldersToLatestHit = false;
        public bool NavigateFoldersToLatestHit {
            get {
                return navigateFoldersToLatestHit;
            }
            set {
                navigateFoldersToLatestHit = value;
            }
        }

        private bool isFulltext = false;
        public bool IsFulltext {
            get {
                return isFulltext;
            }
            set {
                isFulltext = value;
            }
        }

        private bool recursiveFtSearch = false;
        public bool RecursiveFTSearch {
            get {
                return recursiveFtSearch;
            }
            set {
                recursiveFtSearch = value;
            }
        }

        private int cacheLimit;

        /// <summary>
        /// A list of builtin doc fields available in a fulltext search
        /// </summary>
        public static List<string> builtInDocFields = null;
        /// <summary>
        /// The list is built on first access and stored in a static field, so every Searcher shares
        /// the same list instance. Callers that modify it change it for all searches.
        /// </summary>
        public static List<string> BuiltInDocFields {
            get {
                if (builtInDocFields == null) {
                    List<String> result = new List<string>();
                    result.Add (DocumentFields.InDate.ToString());
                    result.Add (DocumentFields.OutDate.ToString());
                    result.Add (DocumentFields.DocVersion.ToString());
                    result.Add (DocumentFields.CreatedDate.ToString());
                    result.Add (DocumentFields.CreatedBy.ToString());
                    result.Add (DocumentFields.FinalDate.ToString());
                    result.Add (DocumentFields.FinishedBy.ToString());
                    result.Add (DocumentFields.DocDate.ToString());
                    result.Add (DocumentFields.NorneniaTemplateName.ToString());
                    result.Add (DocumentFields.NorneniaTemplateDescription.ToString());
                    result.Add (DocumentFields.NorneniaTemplateTypeName.ToString());
                    result.Add (DocumentFields.NorneniaTemplateTypeDescription.ToString());
                    result.Add (DocumentFields.Version.ToString());
                    result.Add (DocumentFields.IsFinal.ToString());
                    result.Add (DocumentFields.IsClosed.ToString());
                    builtInDocFields = result;
                }
                return builtInDocFields;
            }
        }

        private Dictionary<int, AccessRights> entryCache;

        /// <summary>
        /// A comma-seperated list of Field names. If a field name contains a $-symbol 
        /// (e.g. projecttasklistdb$description) then this field is from 
        /// the already joint tasklistdb. Double double quotes ' after then first
        /// $-symbol must be added.
        /// examples:
        ///		projecttasklistdb$description'description from projecttasklistdb
        ///		description from projecttasklistdb
        /// </summary>
        private String itemFields;
        private String ItemFields {
            get {
                return itemFields;
            }
            set {
                itemFields = value;
            }
        }

        private HierarchyLevel maxRestrictedLevel;
        /// <summary>
        /// Holds the hierarchylevel that has searchfield, which value is input from user.
        /// All lower levels then this level must have restrictions.
        /// </summary>
        private HierarchyLevel MaxRestrictedLevel {
            get {
                return maxRestrictedLevel;
            }
            set {
                maxRestrictedLevel = value;
            }
        }

        /// <summary>
        /// Holds the hierarchylevel that has searchfield, which value is input from user.
        /// All lower levels then this level must have restrictions.
        /// </summary>
        private HierarchyLevel maxRestrictedFolderLevel;
        private HierarchyLevel MaxRestrictedFolderLevel {
            get {
                return maxRestrictedFolderLevel;
            }
            set {
                maxRestrictedFolderLevel = value;
            }
        }

        /// <summary>
        /// Holds the hierarchylevel that has searchfield, which value is input from user.
        /// All lower levels then this level must have restrictions.
        /// </summary>
        private HierarchyLevel maxRestrictedDocumentLevel;
        private HierarchyLevel MaxRestrictedDocumentLevel {
            get {
                return maxRestrictedDocumentLevel;
            }
            set {
                maxRestrictedDocumentLevel = value;
            }
        }

        /// <summary>
        /// This restriction is used to restrict the search up to the
        /// the current level.
        /// For example: you are searching all downloaded companies (level 4).
        /// They are downloaded with their Sent and Archived Projects (levels 5 and 6).
        /// the user have clicked for Folder to search in. This is the current 
        /// hierarchylevel. We must search only from level 4 to level 6 and not from
        /// level 6 to level 6, as InharitLevelAuthority does.
        /// </summary>
        private String upToCurrentLevelSearchRestriction;
        private String UpToCurrentLevelSearchRestriction {
            get {
                return upToCurrentLevelSearchRestriction;
            }
            set {
                upToCurrentLevelSearchRestriction = value;
            }
        }

        /// <summary>
        /// True if the called method is for a webdavsearch
        /// </summary>
        private Boolean webDavSearch = false;
        /// <summary>
        /// Accessor for _webDavSearch
        /// </summary>
        public Boolean WebDavSearch {
            get {
                return webDavSearch;
            }
            set {
                webDavSearch = value;
            }
        }

        private NorneniaUser user = null;
        /// <summary>
        /// Accessor for _user
        /// </summary>
        public NorneniaUser User {
            get {
                return user;
            }
            set {
                user = value;
            }
        }

        private string actingUserName = string.Empty;
        private string actingUserId = string.Empty;
		
        /// <summary>
        /// Constructor for Searcher
        /// </summary>
        public Searcher () {
            cacheLimit = 2000;
            entryCache = new Dictionary<int, AccessRights>();

            // Only one acting user value is set for each database type. For MSSQL the early return
            // leaves actingUserId empty. For Oracle only actingUserId is set. For any other
            // database type both stay empty.
            if (ConfigurationFileManager.IsMSSQL) {
                actingUserName = StringDecoder.ReadString(23866);
                return;
            }
            if (ConfigurationFileManager.IsOracle) {
                actingUserId = StringDecoder.ReadString(23889);
            }
        }
#region constructor and or static initializers
        
        /// <summary>
        /// Logger
        /// </summary>
        private readonly static ILog logger = LogManager.GetLogger("Searcher");

        public static string WHERE = StringDecoder.ReadString(8803);
        public static string AND = StringDecoder.ReadString(8821);
        public static string NOT = StringDecoder.ReadString(17955);
        public static string INNER_JOIN = StringDecoder.ReadString(14310);
        public static string LEFT_OUTER_JOIN = StringDecoder.ReadString(24005);
        public static string ON = StringDecoder.ReadString(13288);
        public static string UNION_ALL = StringDecoder.ReadString(24040);
        public static string UNION = StringDecoder.ReadString(24063);
        public static string FtPreprocessedValuesJoinChar = StringDecoder.ReadString(5836);

        /// <summary>
        /// Static constructor for Searcher.
        /// Note that the fields that formControl's IFTS represent must be a subset
        /// of what is defined in ItemFields.
        /// </summary>
        /// <returns>An initialized Searcher</returns>
        private static Searcher CreateSearcher(NorneniaUser currentUser, ItemURI itemURI, List<IFormSearchField> formControls, SearchOptions searchOptions, bool navigateFoldersToLatestHit, bool webDavSearch, bool isFulltext, bool oldContent, bool recursiveFTSearch) {
            // A null form control list is replaced by an empty list, so later code can enumerate
            // it without a null check.
            if (formControls == null) {
                formControls = new List<IFormSearchField>();
            }
            // Missing options get PageSize -1, which makes FolderPageSize and PageSize fall back
            // to the configured row counts.
            if (searchOptions == null) {
                searchOptions = new SearchOptions() { PageSize = -1 };
            }
            // Searches on a linked item are rejected before any Searcher state is built.
            if (itemURI != null && itemURI.HasLink) {
                throw new ArgumentException(String.Format("{0} '{1}'", StringDecoder.ReadString(6512), itemURI), StringDecoder.ReadString(6512));
            }
            Searcher searcher = new Searcher();
            searcher.UseDataSetResult = oldContent;
            searcher.ItemURI = itemURI;
            searcher.FormControls = formControls;
            searcher.NavigateFoldersToLatestHit = navigateFoldersToLatestHit;
            searcher.WebDavSearch = webDavSearch;
            searcher.IsFulltext = isFulltext;
            searcher.RecursiveFTSearch = recursiveFTSearch;
            searcher.SearchOptions = searchOptions;
            searcher.User = currentUser;
            // Fulltext searches load the full hierarchy without a tenant filter. Other searches
            // load the tenant hierarchy, so User must be non-null whenever itemURI is given. With
            // no itemURI, Hierarchy stays null.
            if (isFulltext) {
                searcher.Hierarchy = itemURI!= null? HierarchyModule.HierarchyModule.Instance.GetHierarchyFull(itemURI.HierarchyID): null;
            }
            else {
                searcher.Hierarchy = itemURI!= null? HierarchyModule.HierarchyModule.Instance.GetTenantHierarchyFull(searcher.User.TenantId, itemURI.HierarchyID): null;
            }
            return searcher;
        }
#endregion

#region Access Methods
    
        /// <summary>
        /// Static method to return an initialized Searcher on Hierarchy.
        /// Formcontrols must consist of the same fields as defined in ItemFields.
        /// </summary>
        /// <param name="itemUri">The ItemURI which determines the seachscope</param>
        /// <param name="formControls">A collection of Formcontrols. Must be a subset of Business Fields (ItemFields)</param>
        public static Searcher GetSearcher(NorneniaUser currentUser, ItemURI itemUri, List<IFormSearchField> formControls, SearchOptions searchOptions, bool navigateFoldersToLatestHit)
        {
            // This creates a plain search that is neither WebDAV nor fulltext, and returns a
            // ResultSet rather than a DataSet.
            return CreateSearcher(currentUser, itemUri, formControls, searchOptions, navigateFoldersToLatestHit, false, false, false, false);
        }
        /// <summary>
        /// Static method to return an initialized Searcher on Hierarchy.
        /// Formcontrols must consist of the same fields as defined in ItemFields.
        /// </summary>
        /// <param name="itemUri">The ItemURI which determines the seachscope</param>
        /// <param name="formControls">A collection of Formcontrols. Must be a subset of Business Fields (ItemFields)</param>
        public static Searcher GetFulltextSearcher(NorneniaUser currentUser, ItemURI itemUri, List<IFormSearchField> formControls, SearchOptions searchOptions, bool navigateFoldersToLatestHit, bool recursiveFTSearch) {
            // The only fulltext entry point. recursiveFTSearch is passed through to the Searcher
            // only here.
            return CreateSearcher(currentUser, itemUri, formControls, searchOptions, navigateFoldersToLatestHit, false, true, false, recursiveFTSearch);
        }
        /// <summary>
        /// Static method to return an initialized Searcher on Hierarchy.
        /// Formcontrols must consist of the same fields as defined in ItemFields.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="itemUri">The ItemURI which determines the seachscope</param>
        /// <param name="formControls">A collection of Formcontrols. Must be a subset of Business Fields (ItemFields)</param>
        /// <returns>An initialized Searcher for WebDAV search</returns>
        public static Searcher GetWebDavSearcher(NorneniaUser currentUser, ItemURI itemUri, List<IFormSearchField> formControls, SearchOptions searchOptions, bool navigateFoldersToLatestHit) {
            // This sets only the WebDAV flag. Fulltext and DataSet output stay off.
            return CreateSearcher(currentUser, itemUri, formControls, searchOptions, navigateFoldersToLatestHit, true, false, false, false);
        }
        /// <summary>
        /// Static method to return an initialized Searcher on Hierarchy.
        /// Note that the fields that formControl's IFTS represent must be a subset
        /// of what is defined in ItemFields.
        /// </summary>
        /// <returns>An initialized Searcher that returns a DataSet</returns>
        public static Searcher GetOldSearcher(NorneniaUser currentUser, ItemURI itemUri, List<IFormSearchField> formControls, SearchOptions searchOptions, bool navigateFoldersToLatestHit) {
            // This sets the flag that makes the Searcher return a DataSet instead of a ResultSet.
            return CreateSearcher(currentUser, itemUri, formControls, searchOptions, navigateFoldersToLatestHit, false, false, true, false);
        }
#endregion

#region Search Execution method
        /// <summary>
        /// Uses a new search engine
        /// </summary>
        /// <param name="searchContent"></param>
        /// <param name="sender"></param>
        /// <param name="resultContent"></param>
        /// <returns></returns>
        public Result GetResult(NorneniaUser currentUser, SearchContent searchContent, string sender, ResultContent resultContent) {
            // This collects the item, its child folders and its documents for one path. It
            // overwrites FormControls, UseDataSetResult, ItemURI, Hierarchy and the sort columns
            // of this instance, so a Searcher should not run two calls at once. Errors are logged,
            // marked on the result and rethrown.
            Result result = new Result ();
            string statusMessage = null;
            try
            {
                using (new NorneniaStopWatch(SearchEngineModule.stopWatchLog, string.Format("Get results for path: {0}, sender: {1}, resultContent: {2}", searchContent.Path, sender, resultContent)))
                {
                    System.DateTime testStartTime = System.DateTime.Now;

                    ItemURI itemUri = new ItemURI(searchContent.Path);
                    // This repeats the link check from CreateSearcher, because here the URI comes
                    // from the request path rather than from a factory argument.
                    if (itemUri != null && itemUri.HasLink) {
                        throw new System.ArgumentException("We cannot do a search on a link item" + searchContent.Path, StringDecoder.ReadString(6774));
                    }
                    String pathToCheckIfPasted = searchContent.Path;

                    /* Create new SearchForm, which will transform old view to new*/
                    FormControls = SearchForm.GetSearchFields(searchContent.searchForm.searchControls.searchFormControls.Cast<SearchFormControl3>().ToList());
                    // This call always produces DataSet output, whichever factory created the
                    // Searcher.
                    UseDataSetResult = true;
                    ItemURI = itemUri;
                    Hierarchy = HierarchyModule.HierarchyModule.Instance.GetHierarchyFull(itemUri.HierarchyID);

                    // SearchOptions must already be set. Any earlier sort columns are discarded
                    // and replaced by the single kid order taken from the request.
                    SearchOptions.SortedColumns.Clear();
                    SearchOptions.SortedColumns.Add(new SortOptions(searchContent.orderKidsBy, SortOptions.ConvertToListSortDirection(searchContent.orderKidsAscDesc)));
                    // Cached ACL information is dropped only when the data access cache was
                    // actually cleared, which keeps the two caches consistent.
                    if (DataAccess.ClearCache()) {
                        SearchEngineModule.ClearAclInfosFromCache();
                    }
                    HierarchyModule.Services hierarchyService = SearchEngineModule.GetHierarchyService();

                    SearchFormControls searchFormControls = null;
                    HierarchyLevel maxRestrictedLevel = null;
                    HierarchyLevel documentLevel = null;
                    HierarchyLevel folderLevel = null;
                    HierarchyLevel lowestRestrictedLevel = null;
                    StringCollection folderKidFormColumns = null;
                    StringCollection documentKidFormColumns = null;
                    bool all = false;
                    int uptoCurrentinheritedSearchLevel = 0;
                    TraceInfo restrictionsTraceInfo = new TraceInfo();
                    TraceInfo preValueLoadTraceInfo = new TraceInfo();
                    TraceInfo foldersTraceInfo = new TraceInfo();
                    //Get the first hierarchylevel.
                    HierarchyInfo hierarchyInfo = hierarchyService.GetHierarchy(itemUri.HierarchyID);
                    searchContent.searchForm.HierarchyID = hierarchyInfo.hierarchyID;
                    // For INFOSHAREHIERARCHY the criteria level analysis is skipped. The control
                    // variables then stay null, false or 0, and no item is loaded below.
                    if (hierarchyInfo.hierarchyType != HierarchyType.INFOSHAREHIERARCHY) {
                        //Get the maximum lever where a criteria has been specified
                        uptoCurrentinheritedSearchLevel = GetMaxLevelWithSearchCriteria(out searchFormControls, out maxRestrictedLevel, out documentLevel, out folderKidFormColumns, out documentKidFormColumns, out all, out folderLevel, out lowestRestrictedLevel);
                    }


                    HierarchyLevel itemLevel = null;
                    System.Data.DataSet item = null;
                    bool documentExists = false;
                    bool restrictedSearch = false;
                    string itemPath = null;
                    if (hierarchyInfo.hierarchyType != HierarchyType.INFOSHAREHIERARCHY && (resultContent == ResultContent.All || resultContent == ResultContent.Properties)) {
                        //If we get all objects, we are not allowed to select item properties only but also the item
                        //if we just get the properties or the kids for an object, then we are not allowed to select the item 
                        //(because the item is not needed anymore).
                        //Get the item, which we use as searchscope
                        if ((uptoCurrentinheritedSearchLevel>0 && all || searchFormControls != null) && sender == StringDecoder.ReadString(4541)) {
                            //If following is true, we must get the searchscope of the lowest level instead of current level.
                            //Can be desribed as folder -> folder, that was pasted from the SearchBox).
                            itemLevel = maxRestrictedLevel;
                            item = GetItem(currentUser, itemUri, itemLevel, out statusMessage, true, searchContent, out itemPath, documentLevel, searchFormControls, sender, maxRestrictedLevel, false, out restrictedSearch, folderKidFormColumns, documentKidFormColumns, hierarchyInfo, preValueLoadTraceInfo, folderLevel, lowestRestrictedLevel);

                            if(itemPath != null) {
                                int startIndx = 0;
                                int endIndx = 0;
                                string rootPath = itemPath;
                                while(endIndx >= 0) {
                                    endIndx  = rootPath.IndexOf("\\");
                                    rootPath = rootPath.Substring(Math.Min(endIndx + 2, rootPath.Length));
                                    startIndx ++;
                                }
                            }
                            //Path of a hierarchylevel is allways relative!! 
                            //(Use RootUrl as itemURI, because path is only set if item in not null).
                            string machineName = itemUri.RootUrl;
                            itemUri = new ItemURI(machineName + itemPath);
                        } else { 
                            itemLevel = hierarchyService.GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
                            item = GetItem(currentUser, itemUri, itemLevel, out statusMessage, false, searchContent, out itemPath, null, searchFormControls, sender, maxRestrictedLevel, false, out restrictedSearch, folderKidFormColumns, documentKidFormColumns, hierarchyInfo, preValueLoadTraceInfo, folderLevel, lowestRestrictedLevel);
                        }

                        // documentExists gates the document query below. When no item row is
                        // found, documents are not loaded. The code expects GetItem to return at
                        // least one table.
                        if (item.Tables[0].Rows.Count > 0) {
                            documentExists = true;
                        }
                    } else {
                        itemLevel = hierarchyService.GetHierarchyLevel(itemUri.HierarchyID,itemUri.LevelID);
                        // When the item is not loaded, documents are always allowed. This applies
                        // to the INFOSHAREHIERARCHY case and to requests for kids or documents
                        // only.
                        documentExists = true;
                    }
                    result.item = item;

                    string kidsString = "";
                    if (hierarchyInfo.hierarchyType != HierarchyType.INFOSHAREHIERARCHY)
                    {
                        if (resultContent == ResultContent.All || resultContent == ResultContent.Kids) {
                            System.Data.DataSet folderKids = new System.Data.DataSet();
                            HierarchyLevel folderLevelOut = itemLevel.FolderLevel;
                            // Levels with no folder level below them produce no kids, and
                            // result.Kids stays unset.
                            if (folderLevelOut != null) {
                                List<CmdParameterInfo> alParametersFtSearch = new List<CmdParameterInfo>();
                                Repository repository = GetRepositoryCached(hierarchyService, folderLevelOut.RepositoryID);
                                // A folder level that points at an unknown repository ends the
                                // whole request with an exception.
                                if (repository == null) {
                                    throw new System.ApplicationException("Repository is null for repositoryID" + folderLevelOut.RepositoryID.ToString() + StringDecoder.ReadString(6908));
                                }
                                // Level 1 folders are fetched as DAV items.
                                bool isDavLevel = folderLevelOut.Level == 1;
                                Nornenia.API.Result.FolderResult folderKidsOut = null;
                                List<Nornenia.API.Result.DavHierarchyItem> davKidsOut = null;
                                kidsString += GetFolderContent(folderKids, out statusMessage, true, null, "", "", alParametersFtSearch, isDavLevel, false, null, foldersTraceInfo, documentExists, out folderKidsOut, out davKidsOut);

                                if (folderKids.Tables.Count > 0) {
                                    result.SetKids(folderKids.Tables[0]);
                                    if (!result.HasKids) {
                                        // The empty kids message is set only when the search runs
                                        // at the hierarchy root, which means an empty or blank
                                        // path.
                                        if (itemUri.HierarchyPath.Trim() == "") {
                                            result.KidMessage = StringDecoder.ReadString(6806);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // For INFOSHAREHIERARCHY, documents are loaded regardless of resultContent.
                    if ((hierarchyInfo.hierarchyType == HierarchyType.INFOSHAREHIERARCHY) || (documentExists && (resultContent == ResultContent.All || resultContent == ResultContent.Documents))) {
                        if(itemLevel.DocumentLevel != null) {
                            DataSet documents = new DataSet();
                            string docsString = GetDocumentContent(itemLevel.DocumentLevel, documents, out statusMessage, true, restrictedSearch, restrictionsTraceInfo, true, false, 0);
                            // The code expects GetDocumentContent to have filled at least one
                            // table.
                            result.SetDocuments(documents.Tables[0]);
                        }
                    }
                    
                    // The request path is replaced with the URI that was actually searched. The
                    // caller receives this path through result.searchcontent.
                    searchContent.Path = itemUri.Url;
                    ItemURI oldUri = new ItemURI(pathToCheckIfPasted);
                    result.searchcontent = searchContent; //so we have realUri

                    result.TenantId = hierarchyInfo.tenantId;

                    //TraceInformation + TestTime
                    TimeSpan diff = System.DateTime.Now - testStartTime;
                    double seconds = diff.TotalSeconds;
                    String message = "Get results";
                    message += ", time = " + seconds.ToString() + StringDecoder.ReadString(7067);
                    message += ", kids string length = " + kidsString.Length.ToString() + StringDecoder.ReadString(7183);
                    int numOfKids = 0;
                    if (result.HasKids) { numOfKids = result.Kids.Rows.Count; }
                    int numOfDocuments = 0;
                    if (result.HasDocuments) {numOfDocuments = result.Documents.Rows.Count; }
                    message += StringDecoder.ReadString(7196) + numOfKids.ToString();
                    message += StringDecoder.ReadString(7235) + numOfDocuments.ToString();
                    // The times and the kids string length in this message are for logging only.
                    // They do not affect the result.
                    Logger.Log.Debug(message);
                    Logger.Log.Debug ("Time measure for folders:\r\n" + preValueLoadTraceInfo.Info);
                    LogParameters (preValueLoadTraceInfo.Parameter);
                    Logger.Log.Debug("Time measure for documents:\r\n" + foldersTraceInfo.Info);
                    LogParameters (foldersTraceInfo.Parameter);
                    Logger.Log.Debug ("Time measure for retrieve restriction:\r\n" + restrictionsTraceInfo.Info);
                    LogParameters (restrictionsTraceInfo.Parameter);
                    Logger.Log.Debug("------------------");
                    // An audit entry is written only for the sender that was also checked when
                    // choosing the item search scope. This relies on User being set, because its
                    // Id is read here.
                    if (sender == StringDecoder.ReadString(4541) ) {
                        System.Resources.ResourceManager rm = SearchEngineModule.CreateResourceManager();
                        string auditTextMessage = rm.GetString(StringDecoder.ReadString(7428), System.Threading.Thread.CurrentThread.CurrentUICulture);

                        DBAuditModule.Write(this.User.Id.Value, AuditSource.SearchModule, Ixvavik.Auditing.Action.Run, searchContent.searchForm.ID, auditTextMessage, null);
                    }
                    result.Status = Result.StatusCode.Success;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Get results failed.", ex);
                result.searchcontent = searchContent; //so we have realUri
                result.Status = Result.StatusCode.Error;
                // The result is marked as an error, but the exception is rethrown, so the caller
                // gets the exception and never receives this result object.
                throw;
            }
            finally {
                // This runs on success and on failure. The message comes from whichever of
                // GetItem, GetFolderContent or GetDocumentContent last set it, so earlier messages
                // are overwritten.
                result.StatusMessage = statusMessage;
            }
            return result;
        }
#endregion
    }
}
