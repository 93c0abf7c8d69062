/*
 * Exposes search operations on a MarshalByRefObject, so callers in another application domain work
 * through a proxy. Most calls are handed to the SearchEngineModule singleton or to a Searcher
 * built for each call from a parsed ItemURI. The folder and document queries all go through
 * GetFolderItems_Internal or GetDocuments_Internal. The public wrappers differ only in the search
 * action they pass and in which result they keep: the result object, a position or a total row
 * count. The indexer methods run as the root user with a fulltext searcher, and most return early
 * for desk, search-form and workflow URIs. GetItem builds an ordered URI and caption list for one
 * item, while ShareListHierarchyItems and ListHierarchyItemsByUri turn hierarchies and folder
 * contents into link, WebDAV and id lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using log4net;
using wpcommon;
using HierarchyCommon;
using HierarchyModule;
using SearchBoxCommon;
using Nornenia;
using Nornenia.Common;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.DB;
using Ixvavik;
using Result = Ixvavik.Result;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Forms.Search;
using Nornenia.Unify.Common;

namespace workplace.searchenginemodule
{
    /// <summary>
    /// Holds no fields, so every call works only through its arguments and the module-level caches
    /// and services it calls.
    /// </summary>
    public class Services: MarshalByRefObject
    {
        /// <summary>
        /// Goes through a static member of SearchEngineModule, unlike the hierarchy and repository
        /// clear below, which goes through the instance() singleton.
        /// </summary>
        public void ClearAclInfosFromCache()
        {
            Logger.Log.Debug("Clearing Acl infos in Searcher.");
            SearchEngineModule.ClearAclInfosFromCache();
        }

        public void ClearHierarchyAndRepositoryFromCache()
        {
            Logger.Log.Debug("Clearing hierarchy and repository cache in Searcher.");
            SearchEngineModule.instance().ClearHierarchyAndRepositoryFromCache();
        }

        /// <summary>
        /// Passes all paging, auto-complete and ordering arguments through unchanged; only the URI
        /// is logged.
        /// </summary>
        public DataTable GetFullKidResult(NorneniaUser currentUser, string sessionId, string uri, string autoCompleteField, string autoCompleteFieldValue, bool isPaging, string orderKidsBy, string orderKidsAscDesc)
        {
            Logger.Log.Debug("Services.GetFullKidResult(uri: " + uri + ")");

            return SearchEngineModule.instance().GetFullKidResult(currentUser, sessionId, uri, autoCompleteField, autoCompleteFieldValue, isPaging, orderKidsBy, orderKidsAscDesc);
        }

        public DataTable GetFormattedDataTableForURI(NorneniaUser currentUser, string uri)
        {
            Logger.Log.Debug("Services.GetFormattedDataTableForURI(uri: " + uri + ")");

            // Passes true as the third argument, whereas GetItem passes false for the same lookup.
            return SearchEngineModule.instance().GetFormattedDataTableForURI(currentUser, uri, true);
        }

        public DataTable GetDocumentTable(NorneniaUser currentUser, string sessionId, string uri, int repositoryID, string orderDocsBy, bool isPaging, int page)
        {
            return SearchEngineModule.instance().GetDocumentTable(currentUser, sessionId, uri, repositoryID, orderDocsBy, isPaging, page);
        }

        public Result GetResult(NorneniaUser currentUser, SearchContent searchContent, SearchCalledBy searchCalledBy, ResultContent resultContent)
        {
            Logger.Log.Debug("GetResult called.");

            return SearchEngineModule.instance().GetResult(currentUser, searchContent, searchCalledBy, resultContent);
        }

        /// <summary>
        /// Convenience overload that wraps the URI in a SearchContent with only Path set and always
        /// reports the caller as ListViewContent.
        /// </summary>
        public Result GetResult(NorneniaUser currentUser, string itemUri, ResultContent content)
        {
            SearchContent searchContent = new SearchContent();
            searchContent.Path = itemUri;
            return GetResult(currentUser, searchContent, SearchCalledBy.ListViewContent, content);
        }

        public void ClearSearchCriteria(string sessionId)
        {
            Logger.Log.Debug("Clearing the BasicSearchCriterium from Session object.");
            SearchEngineModule.instance().ClearSearchCriteria(sessionId);
        }

        /// <summary>
        /// Returns defaultValue for null or an empty string before conversion is tried. For
        /// example, "" with default 0 gives 0 without calling DBAccess.ConvertValue. A non-string
        /// value makes the as-cast yield null, so it goes to the converter, and so does a
        /// whitespace string such as " ".
        /// </summary>
        public static T ConvertValueCheckEmptyString<T>(object value, T defaultValue)
        {
            if (value == null)
                return defaultValue;

            var s = value as string;
            if (s == string.Empty)
                return defaultValue;

            return DBAccess.ConvertValue<T>(value, defaultValue);
        }

        /// <summary>
        /// Gets the itemResult of the item in the datatable returned by SearchEngine.GetFormattedData for parameter "textUri"
        /// </summary>
        public ItemResult GetItem(NorneniaUser currentUser, string textUri)
        {
            // A URI whose HierarchyID is 0 cannot be resolved to a hierarchy, so no item is built.
            ItemURI currentUri = new ItemURI(textUri);

            if (currentUri.HierarchyID == 0)
                return null;

            // The formatted table carries repository and ACL data in its ExtendedProperties as
            // well as the item's rows and columns.
            DataTable searchResult = SearchEngineModule.instance().GetFormattedDataTableForURI(currentUser, textUri, false);

            var itemResult = new ItemResult();

            // RepositoryID is required and is unboxed as int, so it must be stored as a boxed int.
            // RepositoryName is read without a key check whenever RepositoryID exists.
            if (searchResult.ExtendedProperties.ContainsKey("RepositoryID"))
            {
                itemResult.RepositoryId = (int)searchResult.ExtendedProperties["RepositoryID"];
                itemResult.RepositoryName = (string)searchResult.ExtendedProperties["RepositoryName"];
            }
            else
                return null;

            // The repository's primary key definitions are used to pull key values out of each row
            // below.
            Repository repository = HierarchyModule.HierarchyModule.Instance.GetRepository(itemResult.RepositoryId, false);

            // Each pass assigns itemResult.Item, so with several rows only the last row's ItemRow
            // remains. With no rows, Item and HierarchyId keep their defaults.
            foreach (DataRow dataRow in searchResult.Rows)
            {
                var itemRow = new ItemRow();

                itemRow.PrimaryKeys = Helper.GetPrimaryKeysWithValues(repository.PrimaryKeys, dataRow);
                itemRow.TextUri = textUri; 
                // AclID and ExplicitAcl are table-level properties, so every row gets the same
                // values. The Hashtable-based ExtendedProperties returns null for a missing key,
                // which becomes 0 or false through ConvertValueCheckEmptyString.
                itemRow.AclId = ConvertValueCheckEmptyString<int>(searchResult.ExtendedProperties["AclID"], 0);
                itemRow.ExplicitAcl = ConvertValueCheckEmptyString<bool>(searchResult.ExtendedProperties["ExplicitAcl"], false);

                // Re-created for each row because the loop over columns moves it up to parent
                // URIs.
                var textItemUri = new ItemURI(itemRow.TextUri);
                itemRow.HierarchyName = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(textItemUri.HierarchyID).hierarchyName;

                itemResult.HierarchyId = textItemUri.HierarchyID;

                HierarchyLevel currentLevel = SearchEngineModule.GetHierarchyService().GetHierarchyLevel(textItemUri.HierarchyID, textItemUri.LevelID);

                // The walk starts at the current level and stops at the first ancestor whose
                // LevelID is 0, so neither the current level nor that level is collected.
                HierarchyLevel level = currentLevel;

                List<string> tmpUriNodeColumnName = new List<string>();
                // Each entry joins the level name and caption column with "; ". For example, level
                // "Customer" with caption column "Name" gives "Customer; Name", and that exact
                // text is what a column name must match at the check below.
                while ((level = SearchEngineModule.GetHierarchyService().GetHierarchyLevel(textItemUri.HierarchyID, level.ParentLevelID)).LevelID != 0)
                {
                    tmpUriNodeColumnName.Add(level.LevelName + "; " + level.ResultFormat.NodeCaptionColumnname);
                }

                itemRow.NodeColumnName = currentLevel.ResultFormat.NodeCaptionColumnname;

                string dataValue = "";
                // Reads the current level's caption column and turns DBNull into "". The DataRow
                // indexer throws if the table has no column of that name.
                dataValue = (dataRow[currentLevel.ResultFormat.NodeCaptionColumnname] == DBNull.Value ? "" : dataRow[currentLevel.ResultFormat.NodeCaptionColumnname]).ToString();
                // Caption and URL are added as a pair; the list is built from the item upward and
                // reversed later.
                itemRow.ItemUris.Add(dataValue);
                itemRow.ItemUris.Add(textItemUri.ShortUrl);

                foreach (DataColumn dataColumn in searchResult.Columns)
                {
                    // DBNull cells become null so that ColumnValue and the ancestor check below
                    // see null rather than DBNull.Value.
                    var value = dataRow[dataColumn.ColumnName] == DBNull.Value ? null : dataRow[dataColumn.ColumnName];
                    
                    var columnValue = new ColumnValue(dataColumn.ColumnName, value);

                    itemRow.Properties.Add(dataColumn.ColumnName, columnValue);

                    // Case-insensitive match against the collected ancestor entries. Each match
                    // moves textItemUri up one parent, so the order of the matching columns in the
                    // table decides which parent URL follows which caption.
                    if (tmpUriNodeColumnName.FirstOrDefault(c => String.Compare(dataColumn.ColumnName, c, true) == 0) != null)
                    {
                        // value is null when the cell is DBNull, so a null ancestor caption is
                        // added as an empty string here.
                        dataValue = value == null ? "" : value.ToString();
                        itemRow.ItemUris.Add(dataValue);

                        textItemUri = (ItemURI)textItemUri.Parent;

                        itemRow.ItemUris.Add(textItemUri.ShortUrl);
                    }
                }

                // The hierarchy root URL is always added last, after any ancestor pairs.
                itemRow.ItemUris.Add(textItemUri.ShortRootUrl);

                // Reversal puts the root first. For example, [caption, url, parentCaption,
                // parentUrl, rootUrl] becomes [rootUrl, parentUrl, parentCaption, url, caption],
                // so each URL comes before its caption.
                itemRow.ItemUris.Reverse();

                // Added after the reversal, so the EndOfURI marker stays at the end of the list;
                // it is added only when the item's level equals the level returned by
                // GetLastObjectLevel.
                if (currentLevel.Level == HierarchyModule.HierarchyModule.GetServices().GetLastObjectLevel(currentLevel, 0).Level)
                {
                    itemRow.ItemUris.Add(SearchEngineModule.EndOfURI);
                }
                
                itemResult.Item = itemRow;
            }

            return itemResult;
        }

        /// <summary>
        /// Plain listing that uses the GetElements action and drops the position and row-count out
        /// values.
        /// </summary>
        public FolderResult GetFolderItems(NorneniaUser currentUser, string itemTextUri, List<IFormSearchField> formControls, SearchOptions searchOptions)
        {
            ObjectPosition firstFolderPosition = null;
            int totalRowCount;
            return GetFolderItems_Internal(currentUser, itemTextUri, formControls, searchOptions, FolderSearchAction.GetElements, null, out firstFolderPosition, out totalRowCount);
        }

        public FolderResult GetFolderItems_Internal(NorneniaUser currentUser, string itemTextUri, List<IFormSearchField> formControls, SearchOptions searchOptions, FolderSearchAction folderSearchAction, 
                                    List<SearchParam> folderPositionSearchParams, out ObjectPosition firstFolderPosition, out int totalRowCount)
        {
            // Out values are set first so that every early return leaves them as null and 0.
            firstFolderPosition = null;
            totalRowCount = 0;
            DateTime startTime = DateTime.Now;

            ItemURI currentUri = new ItemURI(itemTextUri);

            // A URI without a hierarchy gives null for every folder action, including position and
            // count.
            if (currentUri.HierarchyID == 0)
                return null;

            // For a URI at the hierarchy root (LevelID 0), a first searcher finds the deepest
            // level that has search criteria. The URI is then extended so the real search runs at
            // that level.
            if (currentUri.LevelID == 0)
            {
                SearchFormControls resultFormControls;
                HierarchyLevel folderLevelResult;
                HierarchyLevel folderLevelPrintResult;
                HierarchyLevel levelDocumentResult;
                StringCollection folderKeyColumns;
                StringCollection documentColumns;
                bool hasDocuments;
                HierarchyLevel choosenDocumentLevel;

                var searcher1 = Searcher.GetSearcher(currentUser, currentUri, formControls, searchOptions, true);
                searcher1.GetMaxLevelWithSearchCriteria(out resultFormControls, out folderLevelResult, out levelDocumentResult, out folderKeyColumns, out documentColumns, out hasDocuments, out choosenDocumentLevel, out folderLevelPrintResult);

                if (folderLevelResult != null)
                {
                    // Collects the ancestors of the result level from its parent up to, but not
                    // including, the root. The result level itself is not included.
                    var parentLevel = folderLevelResult.ParentLevel;
                    var parents = new List<int>();
                    while (!parentLevel.IsRoot)
                    {
                        parents.Add(parentLevel.LevelID);
                        parentLevel = parentLevel.ParentLevel;
                    }
                    // The walk runs upward, but the URI must be built from the root downward. For
                    // example, parents collected as [L2, L1] become [L1, L2], and the URI gets an
                    // empty L1 item and then an empty L2 item.
                    parents.Reverse();

                    foreach (var level in parents)
                    {
                        currentUri = new ItemURI(currentUri.AppendItemToUri(level, ""));
                    }
                }
            }

            FolderResult folderResult = null;
            DataSet searchResult = new DataSet();
            string builtString = "";
            List<CmdParameterInfo> commandParameters = new List<CmdParameterInfo>();
            bool doSORebuild = true;

            // A second searcher is created for the possibly extended URI; the criteria searcher
            // above is only used to pick the level.
            Searcher searcher = Searcher.GetSearcher(currentUser, currentUri, formControls, searchOptions, true);

            List<DavHierarchyItem> webDavItems = null;
            // A count is asked for only when search options are given and Page is not -1, so the
            // count wrapper, which passes null options, asks with false.
            bool getCount = (searchOptions != null && searchOptions.Page != -1);
            searcher.GetFolderContent(searchResult, out builtString, true, null, "", "", commandParameters, getCount, false, null, null, doSORebuild, out folderResult, out webDavItems,
                    folderSearchAction, folderPositionSearchParams, out firstFolderPosition, out totalRowCount);

            // SearchTime is in seconds, rounded to two decimals, and includes the criteria
            // pre-search at the root level. For example, 1.2345 s is stored as 1.23.
            if (folderResult != null)
                folderResult.SearchTime = Math.Round((DateTime.Now - startTime).TotalSeconds, 2);

            return folderResult;
        }

        /// <summary>
        /// Runs the document search in position mode and returns only the first position; the
        /// DocumentResult is not used.
        /// </summary>
        public ObjectPosition GetDocumentPosition(NorneniaUser currentUser, string itemTextUri, List<IFormSearchField> formControls, List<SearchParam> docPositionSearchParams, SearchOptions searchOptions, int itemAclId)
        {
            ObjectPosition firstDocumentPosition = null;
            int totalRowCount;
            DocumentResult documentResult = GetDocuments_Internal(currentUser, itemTextUri, formControls, searchOptions, itemAclId, DocumentSearchAction.GetDocumentPosition, docPositionSearchParams, out firstDocumentPosition, out totalRowCount);
            return firstDocumentPosition;
        }

        /// <summary>
        /// Folder counterpart of GetDocumentPosition. It returns null whenever the internal call
        /// returns early, such as for a URI without a hierarchy.
        /// </summary>
        public ObjectPosition GetFolderPosition(NorneniaUser currentUser, string itemTextUri, List<IFormSearchField> formControls, List<SearchParam> folderPositionSearchParams, SearchOptions searchOptions)
        {
            ObjectPosition firstFolderPosition = null;
            int totalRowCount;
            FolderResult folderResult = GetFolderItems_Internal(currentUser, itemTextUri, formControls, searchOptions, FolderSearchAction.GetElementPosition, folderPositionSearchParams, out firstFolderPosition, out totalRowCount);
            return firstFolderPosition;
        }

        /// <summary>
        /// Passes null search options and returns the totalRowCount out value, which stays 0 when
        /// the internal method returns early.
        /// </summary>
        public int GetFolderCount(NorneniaUser currentUser, string itemTextUri, List<IFormSearchField> formControls)
        {
            ObjectPosition firstFolderPosition = null;
            int totalRowCount;
            FolderResult folderResult = GetFolderItems_Internal(currentUser, itemTextUri, formControls, null, FolderSearchAction.GetElementCount, null, out firstFolderPosition, out totalRowCount);
            return totalRowCount;
        }

        /// <summary>
        /// The document count is filtered by itemAclId as well as by the form controls.
        /// </summary>
        public int GetDocumentCount(NorneniaUser currentUser, string itemTextUri, List<IFormSearchField> formControls, int itemAclId)
        {
            ObjectPosition firstFolderPosition = null;
            int totalRowCount;
            DocumentResult documentResult = GetDocuments_Internal(currentUser, itemTextUri, formControls, null, itemAclId, DocumentSearchAction.GetDocumentCount, null, out firstFolderPosition, out totalRowCount);
            return totalRowCount;
        }

        public DocumentResult GetDocuments(NorneniaUser currentUser, string itemTextUri, List<IFormSearchField> formControls, SearchOptions searchOptions, int itemAclId)
        {
            ObjectPosition firstDocumentPosition = null;
            int totalRowCount;
            return GetDocuments_Internal(currentUser, itemTextUri, formControls, searchOptions, itemAclId, DocumentSearchAction.GetDocuments, null, out firstDocumentPosition, out totalRowCount);
        }

        private DocumentResult GetDocuments_Internal(NorneniaUser currentUser, string itemTextUri, List<IFormSearchField> formControls, SearchOptions searchOptions, int itemAclId, 
                                            DocumentSearchAction docSearchAction, List<SearchParam> docPositionSearchParams, out ObjectPosition firstDocumentPosition, out int totalRowCount)
        {
            // Set first so the out values are defined on every early return and on the exception
            // path.
            firstDocumentPosition = null;
            totalRowCount = 0;

            DateTime startTime = DateTime.Now;

            ItemURI currentUri = new ItemURI(itemTextUri);

            // A position lookup needs either an Eid in the URI or at least one position parameter;
            // otherwise an ApplicationException with the formatted resource message is thrown.
            // This check runs before the workflow and hierarchy checks, so it also applies to
            // those URIs.
            if (docSearchAction == DocumentSearchAction.GetDocumentPosition)
            {
                if (currentUri.Eid == null)
                {
                    if (docPositionSearchParams == null || docPositionSearchParams.Count == 0)
                        throw new ApplicationException(string.Format(WPResourceManager.ObjectPositionNotAvailable, currentUri.ToString()));
                }
            }
            
            // Workflow URIs and URIs without a hierarchy give no documents.
            if (currentUri.IsWorkflow)
            {
                return null;
            }

            if (currentUri.HierarchyID == 0)
                return null;

            // Documents are searched at the document level that belongs to the URI's level; a
            // level without one gives null.
            HierarchyLevel currentLevel = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(currentUri.HierarchyID, currentUri.LevelID);

            HierarchyLevel documentLevel = currentLevel.DocumentLevel;

            if (documentLevel == null)
                return null;

            DocumentResult documentResult = null;
            Searcher searcher = Searcher.GetSearcher(currentUser, currentUri, formControls, searchOptions, true);
            string errorMessage = null;
            DataSet searchResult = new DataSet();
            // The DocumentResult and both out values come from GetDocumentContent; itemAclId and
            // the action are passed through unchanged.
            searcher.GetDocumentContent(documentLevel, searchResult, out errorMessage, true, false, null, true, false, null, out documentResult, itemAclId, 
                                        docSearchAction, docPositionSearchParams, out firstDocumentPosition, out totalRowCount);

            // Same rounded timing as the folder search, measured from the start of this method.
            documentResult.SearchTime = Math.Round((DateTime.Now - startTime).TotalSeconds, 2);

            return documentResult;
        }

        /// <summary>
        /// Runs as the root user with the URI's own form controls, so results do not depend on the
        /// caller's rights.
        /// </summary>
        public FulltextDocumentResult GetDocumentsForIndexer(string textUri, int packetSize, int maxRetries)
        {
            Logger.Log.Debug($"textUri: {textUri}, packetSize: {packetSize}");

            ItemURI itemUri = new ItemURI(textUri);
            // Desk, search-form, workflow and share URIs get an empty FulltextDocumentResult
            // rather than null.
            if (itemUri.IsDesk || itemUri.IsSearchForm || itemUri.IsWorkflow || itemUri.IsShare)
                return new FulltextDocumentResult();

            Searcher fulltextSearcher = Searcher.GetFulltextSearcher(NorneniaUser.GetRootUser(), itemUri,
                Searcher.GetFormControlsForUri(NorneniaUser.GetRootUser(), itemUri), new SearchOptions(), true, true);

            return fulltextSearcher.GetDocumentsForIndexer(textUri, packetSize, maxRetries);

        }

        /// <summary>
        /// Asks the fulltext searcher for a single row and returns the first item, or null when
        /// none is found or the URI kind is excluded.
        /// </summary>
        public FulltextItemRow GetItemForIndexer(string textUri)
        {
            Logger.Log.Debug($"textUri: {textUri}");

            ItemURI itemUri = new ItemURI(textUri);
            if (itemUri.IsDesk || itemUri.IsSearchForm || itemUri.IsWorkflow || itemUri.IsShare)
                return null;

            Searcher fulltextSearcher = Searcher.GetFulltextSearcher(NorneniaUser.GetRootUser(), itemUri,
                Searcher.GetFormControlsForUri(NorneniaUser.GetRootUser(), itemUri), new SearchOptions(), true, false);

            // The argument values differ from those in GetItemsForIndexer; the requested row count
            // here is 1.
            FulltextItemResult folderResult = fulltextSearcher.GetItemsForIndexer(textUri, 1, 1, false, true);
            if (folderResult.Items.Count > 0)
                return folderResult.Items[0];
            
            return null;
        }

        /// <summary>
        /// Excluded URI kinds get an empty FulltextItemResult; other URIs are passed on with the
        /// caller's row count.
        /// </summary>
        public FulltextItemResult GetItemsForIndexer(string textUri, int folderResultRowCount)
        {
            Logger.Log.Debug($"textUri: {textUri}, folderResultRowCount: {folderResultRowCount}");

            ItemURI itemUri = new ItemURI(textUri);
            if (itemUri.IsDesk || itemUri.IsSearchForm || itemUri.IsWorkflow || itemUri.IsShare)
                return new FulltextItemResult();

            Searcher fulltextSearcher = Searcher.GetFulltextSearcher(NorneniaUser.GetRootUser(), itemUri, 
                                            Searcher.GetFormControlsForUri(NorneniaUser.GetRootUser(), itemUri), new SearchOptions(), true, true);

            return fulltextSearcher.GetItemsForIndexer(textUri, folderResultRowCount, 1, true, false);
        }

        

        /// <summary>
        /// Unlike the other indexer methods, share URIs are not filtered out here, and no form
        /// controls are passed to the searcher.
        /// </summary>
        public FulltextDocuments GetFulltextDocument(string textUri, string textEid)
        {
            Logger.Log.Debug($"textUri: {textUri}, textEid: {textEid}");

            var itemUri = new ItemURI(textUri);
            if (itemUri.IsDesk || itemUri.IsSearchForm || itemUri.IsWorkflow)
                return null;

            Searcher fulltextSearcher = Searcher.GetFulltextSearcher(NorneniaUser.GetRootUser(), itemUri, 
                                        null, new SearchOptions(), true, false);
            return fulltextSearcher.GetFulltextDocument(textUri, textEid);
        }

        /// <summary>
        /// Excluded URI kinds report false, so they are treated as not deleted.
        /// </summary>
        public bool IsDocumentDeleted(string textUri, string textEid)
        {
            Logger.Log.Debug($"textUri: {textUri}, textEid: {textEid}");

            ItemURI itemUri = new ItemURI(textUri);
            if (itemUri.IsDesk || itemUri.IsSearchForm || itemUri.IsWorkflow || itemUri.IsShare)
                return false;

            Searcher fulltextSearcher = Searcher.GetFulltextSearcher(NorneniaUser.GetRootUser(), itemUri, 
                                                            null, new SearchOptions(), true, false);

            return fulltextSearcher.IsDocumentDeleted(textUri, textEid);
        }

        /// <summary>
        /// No URI kind is filtered here; every URI is passed to the fulltext searcher.
        /// </summary>
        public int MarkAsNotIndexed(string textUri, string textEid, int maxRetries)
        {
            Logger.Log.Debug($"textUri: {textUri}, textEid: {textEid}");

            ItemURI itemUri = new ItemURI(textUri);
            Searcher fulltextSearcher = Searcher.GetFulltextSearcher(NorneniaUser.GetRootUser(), itemUri, 
                                            Searcher.GetFormControlsForUri(NorneniaUser.GetRootUser(), itemUri), new SearchOptions(), true, true);
            return fulltextSearcher.MarkAsNotIndexed(textUri, textEid, maxRetries);

        }

        /// <summary>
        /// Like MarkAsNotIndexed, this applies no URI kind filter and returns the searcher's
        /// integer result unchanged.
        /// </summary>
        public int MarkAsNotIndexedItems(string textUri)
        {
            Logger.Log.Debug($"textUri: {textUri}");

            ItemURI itemUri = new ItemURI(textUri);
            Searcher fulltextSearcher = Searcher.GetFulltextSearcher(NorneniaUser.GetRootUser(), itemUri,
                                            Searcher.GetFormControlsForUri(NorneniaUser.GetRootUser(), itemUri), new SearchOptions(), true, true);

            return fulltextSearcher.MarkAsNotIndexedItems(textUri);

        }

        /// <summary>
        /// Returns defaultValue when the key is absent or its entry or value is null. Otherwise it converts
        /// item.Value with Convert.ChangeType, which throws if the value cannot be converted to T.
        /// </summary>
        private T ConvertValueCheckDBNull<T>(Dictionary<string, ColumnValue> rowDict, string paramName, T defaultValue)
        {
            if (!rowDict.TryGetValue(paramName, out var item) || item == null || item.Value == null)
            {
                return defaultValue;
            }

            // Convert.ChangeType uses the current culture for string sources, so a date stored as
            // text is parsed in that culture.
            return (T) Convert.ChangeType(item.Value, typeof(T));
        }

        /// <summary>
        /// Lists the items of a share hierarchy through a folder search and fills whichever of the
        /// three output lists is non-null. It returns without adding anything when there is no
        /// hierarchy or no folder level.
        /// </summary>
        public void ShareListHierarchyItems(NorneniaUser currentUser, ItemURI uri, HierarchyInfo shareHierarchy, List<workplace.server.docdeskmodule.ElementLink> shareLinks, IList<Nornenia.API.Result.DavHierarchyItem> webDavList, List<int> shareIds, bool includeFolder, bool includeDocuments)
        {
            var hierarchyModuleServices = HierarchyModule.HierarchyModule.GetServices();
            RepositoryField field = null;
            HierarchyLevel sharedFolderLevel = null;

            if (shareHierarchy == null)
            {
                return;
            }

            // Share items are searched at the folder level directly below the hierarchy's root
            // level.
            HierarchyLevel rootLevel = hierarchyModuleServices.GetRootHierarchyLevel(shareHierarchy.hierarchyID);
            sharedFolderLevel = rootLevel.FolderLevel;

            if (sharedFolderLevel == null)
            {
                return;
            }

            // The maxLifeTime column is matched case-insensitively; FirstOrDefault yields null
            // when the repository has no such field.
            field = sharedFolderLevel.Repository.repositoryFieldList.FirstOrDefault(f => string.Equals(f.ColumnName, "maxLifeTime", StringComparison.InvariantCultureIgnoreCase));

            var uriTest = new ItemURI(shareHierarchy.hierarchyID);
            // The criteria form one bracketed group: a group begin with Or occurrence, a
            // maxLifeTime control with ">" and no value, one with "<" and the current time, both
            // joined with And, then the group end. The list order matters because the begin and
            // end markers enclose the two conditions.
            var sga = new SearchTextField().CreateGroupBegin(SearchFieldOccurance.Or);
            var sta = Searcher.GetFormControlForRepositoryField(sharedFolderLevel, field, null, null);
            sta.SearchOperator = ">";
            sta.Occurance = SearchFieldOccurance.And;
            var sdt = Searcher.GetFormControlForRepositoryField(sharedFolderLevel, field, DateTime.Now, null);
            sdt.SearchOperator = "<";
            sdt.Occurance = SearchFieldOccurance.And;
            var sge = new SearchTextField().CreateGroupEnd();

            List<IFormSearchField> searchFields = new List<IFormSearchField>();
            searchFields.Add(sga);
            searchFields.Add(sta);
            searchFields.Add(sdt);
            searchFields.Add(sge);

            // Called through SearchEngineModule.GetServices() rather than this instance, with page
            // 1 and the hierarchy-only URI converted to a string.
            FolderResult fo = SearchEngineModule.GetServices().GetFolderItems(currentUser, (string)uriTest, searchFields, SearchOptions.CreateSimpleSearchOptions(1, "", ""));

            if (fo == null)
            {
                return;
            }

            foreach (var item in fo.FolderItems)
            {
                // An item's type is decided by whether its TextUri carries an Eid, documents
                // having one and folders not.
                var itemUri = new ItemURI(ConvertValueCheckDBNull(item.Properties, "TextUri", ""));

                // includeFolder false skips items without an Eid, and includeDocuments false skips
                // items with one; with both false every item is skipped.
                if (!includeFolder)
                {
                    if (!itemUri.HasEid)
                    {
                        continue;
                    }
                }

                if (!includeDocuments)
                {
                    if (itemUri.HasEid)
                    {
                        continue;
                    }
                }

                if (shareLinks != null)
                {
                    workplace.server.docdeskmodule.ElementLink el = new workplace.server.docdeskmodule.ElementLink();
                    // The link type is taken from item.TextUri, while Url below is read from the
                    // Properties dictionary.
                    ItemURI TempUri = new ItemURI(item.TextUri);
                    el.ID = ConvertValueCheckDBNull(item.Properties, "ID", 0);
                    // Missing dates default to the current time and missing ids to 0; AclID is
                    // always set to 0.
                    el.CreatedOn = ConvertValueCheckDBNull(item.Properties, "createdOn", DateTime.Now);
                    el.Expiration = ConvertValueCheckDBNull(item.Properties, "maxLifeTime", DateTime.Now);
                    el.CreatorID = ConvertValueCheckDBNull(item.Properties, "createdBy", 0);
                    el.Start = ConvertValueCheckDBNull(item.Properties, "additionalDate1", DateTime.Now);
                    el.Url = ConvertValueCheckDBNull(item.Properties, "TextUri", "");
                    el.LinkItemType = (TempUri.HasEid) ? LinkItemType.Document : LinkItemType.Folder;
                    el.LinkType = LinkType.HierarchyElement;
                    el.Name = ConvertValueCheckDBNull(item.Properties, "NodeCaption", "");
                    el.AclID = 0;
                    shareLinks.Add(el);
                }

                // A WebDAV entry gets only the URI and the NodeCaption as its name.
                if (webDavList != null)
                {
                    Nornenia.API.Result.DavHierarchyItem dhi = new Nornenia.API.Result.DavHierarchyItem();
                    dhi.Uri = ConvertValueCheckDBNull(item.Properties, "TextUri", "");
                    dhi.WebDavName = ConvertValueCheckDBNull(item.Properties, "NodeCaption", "");
                    webDavList.Add(dhi);
                }

                if (shareIds != null)
                {
                    // An item without an ID property adds 0 to the list.
                    shareIds.Add(ConvertValueCheckDBNull(item.Properties, "ID", 0));
                }
            }
        }
        /// <summary>
        /// Returns a list of hierarchy items ( if "uri" is empty then ALL hierarchies are returned!) 
        /// </summary>
        public IList<DavHierarchyItem> ListHierarchyItemsByUri(NorneniaUser currentUser, string uri)
        {
            Logger.Log.Debug($"Searcher.ListHierarchyItemsByUri() called. uri: [{uri}]");

            // Stays null on the paths that return before a list is created, such as a URI with an
            // Eid or a failed lookup.
            List<DavHierarchyItem> webDavList = null;

            // "" --> send all hierarchies back
            if (String.IsNullOrEmpty(uri))
            {
                // Secure-data, index-data and share hierarchies of the caller's tenant are merged
                // into one list, each entry holding the name and the root short URL.
                webDavList = new List<DavHierarchyItem>();

                // SecureData
                var hierarchies = HierarchyModule.HierarchyModule.GetServices().GetTenantHierarchies(currentUser.TenantId, HierarchyType.SecureData);
                foreach (HierarchyInfo hierarchy in hierarchies)
                {
                    DavHierarchyItem dh = new DavHierarchyItem();
                    dh.WebDavName = hierarchy.hierarchyName;
                    dh.Uri = new ItemURI(hierarchy.hierarchyID).ShortRootUrl;
                    webDavList.Add(dh);
                }

                // IndexData
                hierarchies = HierarchyModule.HierarchyModule.GetServices().GetTenantHierarchies(currentUser.TenantId, HierarchyType.IndexData);
                foreach (HierarchyInfo hierarchy in hierarchies)
                {
                    DavHierarchyItem dh = new DavHierarchyItem();
                    dh.WebDavName = hierarchy.hierarchyName;
                    dh.Uri = new ItemURI(hierarchy.hierarchyID).ShortRootUrl;
                    webDavList.Add(dh);
                }

                // Share Hierarchies
                hierarchies = HierarchyModule.HierarchyModule.GetServices().GetTenantHierarchies(currentUser.TenantId, HierarchyType.Share);
                foreach (HierarchyInfo shareHierarchy in hierarchies)
                {
                    int folderLevelId = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(shareHierarchy.hierarchyID).FolderLevel.LevelID;

                    DavHierarchyItem dh = new DavHierarchyItem();
                    dh.WebDavName = shareHierarchy.hierarchyName;
                    dh.Uri = new ItemURI(shareHierarchy.hierarchyID).ShortRootUrl;
                    webDavList.Add(dh);
                }

                // Sorted by WebDavName with the default string comparer; OrderBy keeps the
                // original order for equal names.
                webDavList = webDavList.OrderBy(item => item.WebDavName).ToList();

                return webDavList;
            }
            else
            {
                ItemURI itemUri = null;
                // Any exception in URI parsing or hierarchy lookup returns null; the searcher call
                // below is outside this try.
                try
                {
                    itemUri = new ItemURI(uri);

                    // A document cannot be listed as a folder, so null is returned.
                    if (itemUri.HasEid)
                    {
                        //can't list folder of a document, return null
                        return webDavList;                    
                    }

                    HierarchyInfo currentHierarchy = HierarchyModule.HierarchyModule.GetServices().GetTenantHierarchy(currentUser.TenantId, itemUri.HierarchyID);
                    ItemURI.HierarchyTree currentLevel = itemUri.Hierarchy;
                    // Share is a special hierarchy
                    if (currentHierarchy.hierarchyType == HierarchyType.Share && itemUri.GetLevelCount() == 0)
                    {
                        webDavList = new List<DavHierarchyItem>();
                        ShareListHierarchyItems(currentUser, itemUri, currentHierarchy, null, webDavList, null, true, false);
                        return webDavList;
                    }

                    while (!currentLevel.IsRoot)
                    {
                        HierarchyLevel levelInfo2 = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.HierarchyID, itemUri.Hierarchy.LevelId);
                        currentLevel = currentLevel.Parent;
                    }
                }
                catch { return null; }

                // A WebDAV searcher is built for the URI with its own form controls and page 1.
                Searcher webDavSearcher = Searcher.GetWebDavSearcher(currentUser,
                        itemUri, Searcher.GetFormControlsForUri(currentUser, itemUri), new SearchOptions {Page = 1}, true);

                FolderResult folderResult = null;
                DataSet searchResult = new DataSet();
                string builtString = "";
                List<CmdParameterInfo> commandParameters = new List<CmdParameterInfo>();
                bool doSORebuild = true;

                webDavList = new List<DavHierarchyItem>();
                // The list returned is the one GetFolderContent assigns to its out parameter; no
                // count is requested.
                webDavSearcher.GetFolderContent(searchResult, out builtString, true, null, "", "", commandParameters, false, false, null, null, doSORebuild, out folderResult, out webDavList);

                return webDavList;
               
            }
        }

        public String ResolveUriToPath(NorneniaUser currentUser, ItemURI itemUri, Boolean includeDocName)
        {
            // Keeps only the path string and drops the flag from ResolveUriToPathEx.
            return ResolveUriToPathEx(currentUser, itemUri, includeDocName).Item1;
        }

        public (string, bool) ResolveUriToPathEx(NorneniaUser currentUser, ItemURI itemUri, Boolean includeDocName)
        {
            // A null URI returns (null, false) without creating a searcher.
            if (itemUri == null) return (null, false);
            // The searcher is created without a URI or form controls; the URI is passed only to
            // ResolveUriToPath.
            var search = Searcher.GetWebDavSearcher(currentUser, null, null, new SearchOptions { Page = 1 }, false);
            return search.ResolveUriToPath(itemUri, includeDocName);
        }

        public List<ItemURI> ListAdministrableSites(NorneniaUser currentUser, List<SiteItem> siteItems)
        {
            // The stopwatch is created before the null check, so it is disposed on both returns,
            // including the early null.
            using (var swListRootItems = new NorneniaStopWatch(SearchEngineModule.stopWatchLog, $"ListRootItems ({currentUser.Id}, {currentUser.Id.Value})", currentUser, currentUser.Id.Value))
            {
                if (siteItems == null)
                    return null;

                return Searcher.ListAdministrableSites(currentUser, siteItems);
            }
        }

        public int RepositoryLevelCountItem(ItemURI itemUri)
        {
            // Passes the URI straight to the SearchEngineModule singleton.
            return SearchEngineModule.instance().RepositoryLevelCountItem(itemUri);
        }

    }
}
