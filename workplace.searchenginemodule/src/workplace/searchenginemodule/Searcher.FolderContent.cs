/*
 * Builds and runs the SQL that lists the contents of one folder level of a hierarchy: its
 * sub-folders and the first page of child documents. GetFolderContent resolves the level for
 * ItemURI and the fields the user may read. It then asks BuildLevelStatement for one statement, or
 * for one per candidate level when a search form is active, and joins those with INTERSECT. It
 * wraps the result in a ROW_NUMBER common table expression and adds foreign-key parameters.
 * Finally, depending on UseDataSetResult and the requested FolderSearchAction, it reads rows, a
 * position or a count, or fills a DataSet. BuildLevelStatement builds a restricted query and, if
 * security allows, an unrestricted one, and combines them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Web.UI.WebControls;
using App.Common;
using HierarchyCommon;
using HierarchyModule;
using log4net;
using Nornenia;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.Security;
using SearchBoxCommon;

namespace workplace.searchenginemodule
{
    ///<summary>
    ///Encapsulates the search mechanism
    ///</summary>
    public partial class Searcher
    {
        /// <summary>
        /// Gets first data page (is used for non-recursive search)(and lazy loading)
        /// </summary>
        /// <param name="kidsDS">DataSet to lazy load records in</param>
        /// <param name="statusString"></param>
        /// <param name="executeStmt">Flag to indicate if the statement should be executed</param>
        /// <param name="childDocLevel">Hierarchy Level of first document child level</param>
        /// <param name="documentPath"></param>
        /// <param name="fullTextDocListSearchStmt"></param>
        /// <param name="selectParams"></param>
        /// <param name="isPaging"></param>
        /// <param name="recursiveDocSearch"></param>
        /// <param name="masterItemLevel"></param>
        /// <param name="traceInfo"></param>
        /// <param name="itemFound"></param>
        /// <param name="folderResult"></param>
        /// <param name="webDavResult"></param>
        /// <param name="folderSearchAction"></param>
        /// <param name="folderPositionSearchParams"></param>
        /// <param name="firstFolderPosition">The first position of the item</param>
        /// <param name="totalRowCount">Total number of rows of used in the statement</param>
        /// <returns>SQL statement for folder hierarchy level content (Folders, and first child document page)</returns>
        /// <remarks> If executeStmt == true the statement is also executed</remarks>
        public string GetFolderContent(
            DataSet kidsDS,
            out string statusString,
            bool executeStmt,
            HierarchyLevel childDocLevel,
            string documentPath,
            string fullTextDocListSearchStmt,
            List<CmdParameterInfo> selectParams,
            bool isPaging,
            bool recursiveDocSearch,
            HierarchyLevel masterItemLevel,
            TraceInfo traceInfo,
            bool itemFound,
            out FolderResult folderResult,
            out List<DavHierarchyItem> webDavResult,
            FolderSearchAction folderSearchAction,
            List<SearchParam> folderPositionSearchParams,
            out ObjectPosition firstFolderPosition,
            out int totalRowCount)
        {
            // Every out value gets a default first, so callers see empty results when the method
            // returns early.
            var stmt = "";
            statusString = "";
            webDavResult = new List<DavHierarchyItem>();
            folderResult = new FolderResult();
            firstFolderPosition = null;
            totalRowCount = 0;

            // The stopwatch's using block times the whole lookup, including failed attempts.
            using (new NorneniaStopWatch(SearchEngineModule.stopWatchLog, $"GetFolderContent: Getting folder content for item {ItemURI}"))
            {
                try
                {
                    HierarchyLevel hl;
                    // A LevelID of 0 means the URI points at the hierarchy root, so the root level
                    // is looked up instead of a numbered level.
                    if (ItemURI.LevelID == 0)
                    {
                        hl = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(ItemURI.HierarchyID);
                    }
                    else
                    {
                        hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(ItemURI.HierarchyID, ItemURI.LevelID);
                    }

                    // A level without a folder level has no folder content. The method then
                    // returns null, not an empty statement, so callers can tell "nothing to query"
                    // apart from "query produced nothing".
                    var fl = hl.FolderLevel;
                    if (fl == null)
                    {
                        return null;
                    }

                    var folderRepository = GetRepositoryCached(SearchEngineModule.GetHierarchyService(), fl.RepositoryID);
                    // Only fields the current user may read are used. The statement builders below
                    // receive this list, so the SQL never selects columns the user cannot see.
                    var folderFieldList = SearchEngineModule.GetHierarchyService().GetRepositoryFields4User(fl, User.Id, ReposistoryFieldAcl.Read);
                    if (folderFieldList.Count == 0)
                    {
                        // The status text comes from the localized string table before the throw.
                        // The catch block below logs the exception and rethrows it, so the caller
                        // receives both.
                        statusString = StringDecoder.ReadString(7632);
                        throw new System.Exception($"Folder has no fields user has rights to read");
                    }

                    var folderFilter = "";

                    SearchFormControls sfc = null;
                    HierarchyLevel maxLevel = null;
                    HierarchyLevel maxFolderLevel = null;
                    HierarchyLevel maxDocLevel = null;
                    HierarchyLevel maxSQLLevel = null;
                    System.Collections.Specialized.StringCollection propertyFields = null;
                    System.Collections.Specialized.StringCollection metadataFields = null;
                    bool stopPropsDocMetaDataSearch = false;

                    // One call fills all the search-scope outputs: the form controls, the deepest
                    // levels with criteria, and the property and metadata field names used by the
                    // level checks below.
                    GetMaxLevelWithSearchCriteria(
                        out sfc,
                        out maxLevel,
                        out maxSQLLevel,
                        out propertyFields,
                        out metadataFields,
                        out stopPropsDocMetaDataSearch,
                        out maxFolderLevel,
                        out maxDocLevel);

                    // With no document level carrying criteria, the depth falls back to 1.
                    var managementDepth = maxDocLevel == null ? 1 : maxDocLevel.Level;

                    bool fieldNotFound = false;
                    Dictionary<string, SQLFieldInfo> specSearchFields = null;
                    Dictionary<string, SQLFieldInfo> propsMetaDataFields = null;

                    // Without a search form there is nothing to intersect, so a single statement
                    // is built at managementDepth.
                    if (sfc == null)
                    {
                        stmt = BuildLevelStatement(SearchEngineModule.GetHierarchyService(), managementDepth, hl, folderRepository, folderFieldList, sfc,
                            selectParams, childDocLevel, documentPath, fullTextDocListSearchStmt, out folderFilter, recursiveDocSearch,
                            masterItemLevel, maxSQLLevel, itemFound, out specSearchFields, out propsMetaDataFields, out fieldNotFound);
                    }
                    else
                    {

                        // GetLastObjectLevel with 0 gives the deepest object level below hl. Its
                        // Level is where the descending loop starts.
                        HierarchyLevel lastObjectLevel = HierarchyModule.HierarchyModule.GetServices().GetLastObjectLevel(hl, 0);
                        int lastObjectLevelID = lastObjectLevel.Level;

                        // This check and the next one together always leave managementDepth equal
                        // to hl.Level. For example, maxDocLevel at 4 and hl at 2 gives 2, and
                        // maxDocLevel at 1 and hl at 2 also gives 2.
                        if (managementDepth < hl.Level)
                        {
                            managementDepth = hl.Level;
                        }

                        if (managementDepth > hl.Level)
                        {
                            managementDepth = hl.Level;
                        }

                        //The max search level is taken into account - if the user is doing managementDepth keyword like 
                        //also for folder meta data or folder properties...
                        HierarchyLevelList leveltIDfs = (HierarchyLevelList)SearchEngineModule.GetHierarchyService().GetAllFolderHierarchyLevels(ItemURI.HierarchyID, propertyFields, metadataFields);


                        // Stays true until the first level statement is appended. It decides
                        // whether a fragment starts the statement or is added with INTERSECT.
                        bool alreadyFound = true;
                        // Walks from the deepest object level up to managementDepth. Example:
                        // lastObjectLevelID 5 and managementDepth 2 test depths 5, 4, 3 and 2, in
                        // that order.
                        for (int i = (lastObjectLevelID); i >= (managementDepth); i--)
                        {

                            HierarchyLevel hlstmp = HierarchyModule.HierarchyModule.GetServices().GetLastObjectLevel(hl, i);
                            bool alreadyFound2 = true;
                            bool goOn2 = true;

                            RepositoryFieldList repFFList = null;

                            // A metadata criterion counts only if every metadata field exists in
                            // the repository of every document level under this level. A level
                            // with no document levels fails the check.
                            if (metadataFields.Count > 0)
                            {
                                int mcount = 0;
                                foreach (DocumentLevel hldf in hlstmp.DocumentLevels.Values)
                                {
                                    mcount = mcount + 1;
                                    repFFList = SearchEngineModule.GetHierarchyService().GetRepositoryFieldList(hldf.HierarchyLevel.RepositoryID);
                                    //  go through the string collections 
                                    foreach (string stemp in metadataFields)
                                    {
                                        if (!repFFList.Contains(stemp))
                                        {
                                            alreadyFound2 = false;
                                        }
                                    }
                                }
                                if (mcount == 0)
                                {
                                    alreadyFound2 = false;
                                }
                            }


                            // The property check uses this level's own repository, not its
                            // document levels. A single missing property field clears goOn2.
                            repFFList = SearchEngineModule.GetHierarchyService().GetRepositoryFieldList(hlstmp.RepositoryID);

                            //2  go through the string collections 
                            foreach (string stemp in propertyFields)
                            {
                                if (!repFFList.Contains(stemp))
                                {
                                    goOn2 = false;
                                }
                            }


                            // foundSpecFields stays true only when none of the folder levels that
                            // carry criteria fields is at or below managementDepth.
                            bool foundSpecFields = true;

                            foreach (HierarchyLevel hltemp in leveltIDfs)
                            {
                                if (hltemp.Level >= managementDepth)
                                {
                                    foundSpecFields = false;
                                }
                            }


                            // A depth is queried when its metadata check passes and either all
                            // property fields exist here or no criteria-carrying folder level
                            // reaches this depth.
                            if (alreadyFound2 && (goOn2 || foundSpecFields))
                            {
                                // Each pass overwrites folderFilter and the two field
                                // dictionaries. After the loop, they hold the values from the last
                                // depth that was included.
                                string stmt1 = BuildLevelStatement(SearchEngineModule.GetHierarchyService(), i, hl, folderRepository, folderFieldList, sfc,
                                         selectParams, childDocLevel, documentPath, fullTextDocListSearchStmt, out folderFilter, recursiveDocSearch,
                                         masterItemLevel, maxSQLLevel, itemFound, out specSearchFields, out propsMetaDataFields, out bool levelFieldNotFound);
                                // The flag is OR-ed, so a field missing at any included depth
                                // cancels the whole result below.
                                fieldNotFound |= levelFieldNotFound;
                                if (alreadyFound)
                                {
                                    // The first included depth opens the statement by joining its
                                    // fragment on pkey.
                                    stmt = stmt + " SELECT * FROM r INNER JOIN (" + stmt1 + ") SUB ON r.pkey=SUB.pkey ";
                                    alreadyFound = false;
                                }
                                else
                                {
                                    // Each later depth is combined with INTERSECT. Only rows
                                    // matched at every included depth survive. Example: if depths
                                    // 5 and 3 pass, the result is the depth-5 fragment INTERSECT
                                    // the depth-3 fragment.
                                    stmt = stmt + " INTERSECT SELECT * FROM r INNER JOIN (" + stmt1 + ") SUB ON r.pkey=SUB.pkey ";

                                }
                            }

                        }




                    }

                    //Statement is empty
                    if (string.IsNullOrEmpty(stmt) | fieldNotFound == true)
                    {
                        statusString = "";
                        return statusString;
                    }

                    //Add query for paging
                    string cntpkey = "";

                    System.Collections.Generic.Dictionary<string, string> cntPkeyAliases = null;

                    // The sort clause for the folder's primary key also gives back the column
                    // aliases that ReadFDRows needs to map rows.
                    cntpkey = BuildSortClause(hl, folderRepository, "R.", "", out cntPkeyAliases);

                    // The row number defined here is the ordering that paging and position lookups
                    // rely on. It sorts by the folder filter column first and then by the key
                    // clause.
                    stmt = "WITH r AS(SELECT ROW_NUMBER() OVER(Order By R." + folderFilter + FormatUnlessFlagged(cntpkey, false) + " FROM (" + stmt + ") AS R)";
                    // When the item was not found, parameters gathered while the statement was
                    // built are discarded. Only the foreign-key values added below remain.
                    if (!itemFound)
                    {
                        selectParams.Clear();
                    }

                    if (!ItemURI.IsRoot)
                    {
                        if (!string.IsNullOrEmpty(ItemURI.FirstPrimaryKeyAsString))
                        {
                            // The URI's primary key values are turned into typed values, one per
                            // key part, to bind the parent's foreign key.
                            var primaryKeys = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(ItemURI, false, true, false);
                            foreach (var nv in primaryKeys)
                            {
                                // A level with exactly one foreign key uses it for every value.
                                // Otherwise the key is matched by name, and no match stops with an
                                // exception.
                                var or = hl.ForeignKeys.Count == 1 ? hl.ForeignKeys[0] : hl.ForeignKeys.FirstOrDefault(fk => fk.Name == nv.Name);
                                if (or == null)
                                {
                                    throw new ApplicationException("No foreign key found for " + ItemURI.ToString());
                                }
                                // Recursive document search expects the parameter name with an FK
                                // prefix. Otherwise the bare foreign key name is used.
                                if (!recursiveDocSearch)
                                {
                                    selectParams.Add(new CmdParameterInfo(hl.ForeignKey, or.DataType, nv.Value));
                                }
                                else
                                {
                                    selectParams.Add(new CmdParameterInfo("FK" + hl.ForeignKey, or.DataType, nv.Value));
                                }
                            }

                        }
                    }


                    // Without DataSet output, the requested action picks one of three reads. Any
                    // other action reads nothing.
                    if (UseDataSetResult == false)
                    {
                        if (folderSearchAction == FolderSearchAction.GetElementContent)
                        {
                            // A page of -1 means no paging, so the statement keeps all rows.
                            if (SearchOptions.Page != -1)
                            {
                                stmt = WrapWithPaging(stmt, folderFilter, StartRecord, EndRecord);
                            }

                            // The repository's SQL hint goes at the very end, after the paging
                            // wrapper.
                            stmt += folderRepository.ExtendedProperty.SQLHint;

                            logger.Debug("GetFolderContent: " + stmt);
                            if (!WebDavSearch)
                            {
                                // The page size is passed only when isPaging is set, otherwise -1.
                                // The document result produced here is not used by this method.
                                DataAccess.ReadFDRows(User, ItemURI, hl, folderRepository, stmt, selectParams, Hierarchy, isPaging ? FolderPageSize : -1, specSearchFields, propsMetaDataFields, out folderResult, out var documentResult, cntPkeyAliases, Archive);
                            }
                            else
                            {
                                webDavResult = DataAccess.ReadWebDavRows(User, ItemURI, hl, folderRepository, stmt, selectParams, Hierarchy, isPaging ? FolderPageSize : -1, specSearchFields);
                            }
                        }
                        else if (folderSearchAction == FolderSearchAction.GetElementPosition)
                        {
                            // Position search applies its filter only when position parameters
                            // were actually supplied.
                            var filterFound = folderPositionSearchParams != null && folderPositionSearchParams.Count > 0;
                            stmt = BuildSearchCondition(hl, stmt, selectParams, folderPositionSearchParams, filterFound);

                            // Returns the position of the first matching folder row in the
                            // numbered result.
                            firstFolderPosition = DataAccess.ReadPosition(User, ItemURI, stmt, selectParams, Archive, hl, filterFound);
                        }
                        else if (folderSearchAction == FolderSearchAction.GetElementCount)
                        {
                            totalRowCount = DataAccess.GetRowCount(User, stmt, selectParams);
                        }
                    }

                    else if (executeStmt == true)
                    {
                        // DataSet mode runs only when executeStmt is set. Otherwise the statement
                        // is just returned.
                        bool nextChunkNeeded = false;
                        bool showCount = folderRepository.ExtendedProperty.ShowCount;
                        int pageToDisplay = ItemURI.KidPage;

                        // FolderPageSize + 1 is passed as the page size, so one row more than a
                        // page is requested. pageToDisplay starts from the URI's kid page and can
                        // be changed by the call.
                        FillPagedResults(stmt, folderFilter, isPaging, ref pageToDisplay, FolderPageSize + 1, ItemURI, selectParams, out statusString, hl.FullTableName, kidsDS, out nextChunkNeeded, folderRepository, cntpkey, showCount);
                        // The results are read back from the table named after the level's full
                        // table name. If no table was created, no metadata is attached.
                        DataTable tbl = kidsDS.Tables[hl.FullTableName];
                        if (tbl != null)
                        {
                            tbl.ExtendedProperties.Add("RepositoryID", hl.RepositoryID);

                            // Builds archive/hierarchy/level. For example, archive "A", hierarchy
                            // 3 and level 5 give "A/3/5".
                            string uriStrForDoWs = folderRepository.archive + "/" + ItemURI.HierarchyID.ToString() + "/" + hl.LevelID.ToString();
                            tbl.ExtendedProperties.Add("DOWS_URI", uriStrForDoWs);
                            tbl.ExtendedProperties.Add("DOWS_ARCHIVE", folderRepository.archive);
                            tbl.ExtendedProperties.Add("DOWS_REPOSITORY", folderRepository.repositoryName);

                            string truncate_ssql_select_fields_key = "";
                            // For each grouping field ID, the first readable folder field with
                            // that ID contributes its column name. IDs with no readable field are
                            // skipped.
                            foreach (var fld_id in hl.FieldIDs4Groupping)
                            {
                                foreach (var repsoistofy_field in folderFieldList)
                                {
                                    if (repsoistofy_field.RepositoryFieldID == (int)fld_id)
                                    {
                                        truncate_ssql_select_fields_key = truncate_ssql_select_fields_key + repsoistofy_field.ColumnName + ";";
                                        break;
                                    }
                                }
                            }




                            // Removes the trailing separator, so columns NAME and CODE give
                            // "NAME;CODE". No grouping fields give an empty string.
                            truncate_ssql_select_fields_key = truncate_ssql_select_fields_key.TrimEnd(';');
                            tbl.ExtendedProperties.Add("DOWS_TRUNCATE_FIELD", truncate_ssql_select_fields_key);


                            tbl.ExtendedProperties.Add("DOWS_URI_KEY", ItemURI.Url);


                            string nestedDocLevelTab = "";
                            string RepFieldTab = "";

                            // The key clause is split on spaces. Its first token is stored as the
                            // nested table name and its second as the field. Both stay empty when
                            // there is no clause.
                            if (!string.IsNullOrEmpty(cntpkey))
                            {
                                nestedDocLevelTab = cntpkey.Split(' ')[0].Trim();
                                RepFieldTab = cntpkey.Split(' ')[1].Trim();
                            }

                            tbl.ExtendedProperties.Add("DOWS_NESTED_TABLE_NAME", nestedDocLevelTab);
                            tbl.ExtendedProperties.Add("DOWS_NESTED_TABLE_FIELD", RepFieldTab);
                        }
                    }
                    // Records the final parameters for tracing when a trace object was passed in.
                    traceInfo?.Set("", selectParams);
                }
                catch (System.Exception e)
                {
                    // Logs the full exception and rethrows it with its stack trace kept, so
                    // callers still see the failure.
                    logger.Error(string.Format("A problem occured in the GetFolderContent method {0}", e.ToString()));
                    throw;
                }
            }

            return stmt;
        }

        /// <summary>
        /// Creates the SQL statement for the folder
        /// </summary>
        /// <param name="hlService">Hierarchy services</param>
        /// <param name="managementDepth">max level to display</param>
        /// <param name="hl">Folder level</param>
        /// <param name="folderRepository"></param>
        /// <param name="folderFieldList"></param>
        /// <param name="sfc">Search form controls</param>
        /// <param name="selectParams"></param>
        /// <param name="childDocLevel"></param>
        /// <param name="documentPath"></param>
        /// <param name="fullTextDocListSearchStmt"></param>
        /// <param name="folderFilter"></param>
        /// <param name="recursiveDocSearch"></param>
        /// <param name="masterItemLevel"></param>
        /// <param name="forceMaxDocLevel"></param>
        /// <param name="itemFound"></param>
        /// <param name="specSearchFields"></param>
        /// <param name="propsMetaDataFields">Property search data fields defined on the repository</param>
        /// <param name="fieldNotFound"></param>
        /// <returns></returns>
        private string BuildLevelStatement(
            HierarchyModule.Services hlService,
            int managementDepth,
            HierarchyLevel hl,
            Repository folderRepository,
            RepositoryFieldList folderFieldList,
            SearchFormControls sfc,
            List<CmdParameterInfo> selectParams,
            HierarchyLevel childDocLevel,
            string documentPath,
            string fullTextDocListSearchStmt,
            out string folderFilter,
            bool recursiveDocSearch,
            HierarchyLevel masterItemLevel,
            HierarchyLevel forceMaxDocLevel,
            bool itemFound,
            out Dictionary<string, SQLFieldInfo> specSearchFields,
            out Dictionary<string, SQLFieldInfo> propsMetaDataFields,
            out bool fieldNotFound
        )
        {
            // The outs are set first because the early return below leaves the method after only
            // some of them have been reassigned.
            folderFilter = "";
            fieldNotFound = false;

            string stmt = "";
            try
            {
                string specificationSearchStmt = "";
                string specificationSearchTableName = "";
                bool noFieldSpecified = false;
                string specificationSearchField = null;
                string specificationOrderField = null;
                bool intersectNeeded = false;
                var intersectTablenames = new StringCollection();

                // The specification search produces the criteria fragment, its order field and the
                // tables that need intersecting for this depth.
                createSpecificationSearchStmt(hlService, hl, managementDepth, sfc, selectParams, out specificationSearchStmt, out specificationSearchTableName, out noFieldSpecified, false,
                    out specificationSearchField, out specificationOrderField, intersectTablenames, out intersectNeeded, false);

                // The deepest object level at this depth supplies the join context for form
                // criteria and, when a form is active, the security join level.
                HierarchyLevel trackingLevel = HierarchyModule.HierarchyModule.GetServices().GetLastObjectLevel(hl, managementDepth);

                if (sfc != null)
                {
                    string formSearchField = null;
                    string formOrderField = null;
                    CollectFormFieldCriteria(hlService, sfc, trackingLevel, out formSearchField, out formOrderField, selectParams, intersectTablenames);

                    // Form criteria are appended to the specification criteria. The string-table
                    // separator is inserted only when the existing text is an empty string's
                    // opposite, that is, already non-empty.
                    if (formSearchField != "")
                    {
                        specificationSearchField = specificationSearchField + (specificationSearchField == "" ? "" : StringDecoder.ReadString(8714)) + formSearchField;
                    }

                    if (formOrderField != "")
                    {
                        // Order fields are merged as a comma-separated list in the same way.
                        specificationOrderField = specificationOrderField + (specificationOrderField == "" ? "" : ",") + formOrderField;
                    }
                }

                string aclRestriction = null;
                string aclJoin = null;
                // An ACL restriction is computed only for repositories secured by ACL rules.
                // Otherwise it stays null.
                if (folderRepository.SecurityMode == RepositorySecurityMode.AclRule)
                {
                    aclRestriction = GetAclRuleRestrictionCached(User.Id, hlService, folderRepository, hl.LevelName, out aclJoin);
                }

                // The query stays confined to the secured level unless both max restricted levels
                // are known, DataSet output is used, either level reaches hl, and the repository's
                // search behaviour is not set to the value checked here.
                bool restrictToSecuredLevel = true;
                if (MaxRestrictedLevel != null && MaxRestrictedDocumentLevel != null && UseDataSetResult)
                {
                    if ((MaxRestrictedLevel.Level > hl.Level || MaxRestrictedDocumentLevel.Level >= hl.Level)
                        && !folderRepository.ExtendedProperty.IsExtendedProperySet(RepExtendedPropertyKeys.SearchBehaviour, StringDecoder.ReadString(12498)))
                    {
                        restrictToSecuredLevel = false;
                    }
                }

                // Rows outside the restricted level are excluded only when the query is
                // unrestricted and neither search behaviour value checked here is set.
                bool excludeRestricted = !restrictToSecuredLevel
                    && !folderRepository.ExtendedProperty.IsExtendedProperySet(RepExtendedPropertyKeys.SearchBehaviour, StringDecoder.ReadString(12503))
                    && !folderRepository.ExtendedProperty.IsExtendedProperySet(RepExtendedPropertyKeys.SearchBehaviour, StringDecoder.ReadString(12498));

                // The security level falls back to the restricted folder level when no restricted
                // level is set.
                HierarchyLevel maxLevel = MaxRestrictedLevel != null ? MaxRestrictedLevel : MaxRestrictedFolderLevel;

                // An object level cannot supply the join, so its parent folder level is used
                // instead.
                if (maxLevel.LevelType == LevelType.Object)
                {
                    maxLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(ItemURI.HierarchyID, maxLevel.ParentLevelID);
                }

                //compares the security
                if (MaxRestrictedFolderLevel.Level > maxLevel.Level)
                {
                    maxLevel = MaxRestrictedFolderLevel;
                }

                // An active search form overrides all of this and joins at the tracking level.
                if (sfc != null)
                {
                    maxLevel = trackingLevel;
                }

                // The restricted query always uses the security level's join tables and condition.
                string restrictedStmt = BuildDocumentQuery(folderRepository, hl, folderFieldList, childDocLevel, out folderFilter, maxLevel.InnerJoinTables, maxLevel.InnerJoinCondition,
                    specificationSearchField, specificationOrderField, aclRestriction, specificationSearchStmt, documentPath, recursiveDocSearch, masterItemLevel, noFieldSpecified,
                    fullTextDocListSearchStmt, true, restrictToSecuredLevel, excludeRestricted, forceMaxDocLevel, selectParams, itemFound,
                    out specSearchFields, out propsMetaDataFields, out fieldNotFound);

                // On a missing field the restricted query is returned at once. The caller then
                // discards it because fieldNotFound is set.
                if (fieldNotFound)
                {
                    return restrictedStmt;
                }

                if (restrictToSecuredLevel)
                {
                    stmt = restrictedStmt;
                }
                else
                {
                    // The unrestricted query uses hl's own joins and overwrites folderFilter and
                    // the field dictionaries. The restricted query is kept only for the
                    // combination below.
                    stmt = BuildDocumentQuery(folderRepository, hl, folderFieldList, childDocLevel, out folderFilter, hl.InnerJoinTables, hl.InnerJoinCondition,
                        specificationSearchField, specificationOrderField, aclRestriction, specificationSearchStmt, documentPath, recursiveDocSearch, masterItemLevel, noFieldSpecified,
                        fullTextDocListSearchStmt, false, false, false, forceMaxDocLevel, selectParams, itemFound,
                        out specSearchFields, out propsMetaDataFields, out fieldNotFound);

                    // The two queries are joined on pkey using string-table fragments. Under this
                    // search behaviour, the first primary key column of hl's repository is also
                    // part of the combined statement.
                    if (folderRepository.ExtendedProperty.IsExtendedProperySet(RepExtendedPropertyKeys.SearchBehaviour, StringDecoder.ReadString(12503)))
                    {
                        stmt = StringDecoder.ReadString(12508) + stmt + StringDecoder.ReadString(12539) + hl.Repository.FirstPrimaryKey.ColumnName + StringDecoder.ReadString(12584) + restrictedStmt + ") SUB ON r.pkey=SUB.pkey ";
                    }
                    else
                    {
                        stmt = StringDecoder.ReadString(12508) + stmt + StringDecoder.ReadString(12595) + restrictedStmt + ") SUB ON r.pkey=SUB.pkey ";
                    }
                }
            }
            catch (System.Exception e)
            {
                // Logs the full exception and rethrows it unchanged, so GetFolderContent logs it
                // again and passes it on.
                logger.Error(string.Format("A problem occurred in the createSqlStmt method - {0}", e.ToString()));
                throw;
            }

            return stmt;
        }
    }
}
