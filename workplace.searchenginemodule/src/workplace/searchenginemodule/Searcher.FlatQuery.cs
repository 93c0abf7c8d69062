/*
 * Builds one combined search query string over a list of hierarchy levels, walking that list from
 * its last entry to its first. The long BuildSearchQuery overload picks the levels that qualify.
 * For each one it calls AppendLevelClauses to gather join tables, a join condition and per-level
 * filter text, then adds that level's own condition from BuildLevelSearchCondition and chains the
 * per-level queries with UNION or UNION_ALL. A query that is not fulltext is sorted and passed
 * through WrapWithPaging, and a fulltext query is wrapped in a fulltext template instead. The code
 * reads class state such as IsFulltext, RecursiveFTSearch, FormControls, Hierarchy and PageSize,
 * and passes cmdParams on to the criteria builders.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using HierarchyModule;
using HierarchyCommon;
using Nornenia.Forms.Search;
using Nornenia.DB;
using App.Common;

namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>
        /// Generates SQL inner join tables and where condition for top level
        /// </summary>
        /// <param name="levelList">Hierarchy levels taking part in the search</param>
        /// <param name="topLevelData">Hierarchy data for top level to which we are joining current level</param>
        /// <param name="generateConditionForDocuments">indicates if part of SQL for join condition is used for joining documents to hierarchy. Used in document search</param>
        /// <param name="innerJoinTables">SQL Join statements for hierarchy levels</param>
        /// <param name="innerJoinCondition">SQL join condition statements for hierarchy levels</param>
        /// <param name="innerJoinFTTables">Condition for sql search on current level</param>
        private void AppendLevelClauses(HierarchyModule.HierarchyLevelList levelList, HierarchyModule.HierarchyLevel topLevelData,
            bool generateConditionForDocuments,
            out string innerJoinTables, out string innerJoinCondition,
            out string innerJoinFTTables, out string wherePostfix,
            out Dictionary<string, FlatSQLLevelInfo> sqlAliasDictionary, bool isWithoutEntitlements, 
            int resultCount, List<CmdParameterInfo> cmdParams, bool withoutDocuments)
        {

            // Every out string starts empty so that the later "!= \"\"" and IsNullOrEmpty checks
            // can tell whether a separator must go in front of the next appended fragment.
            innerJoinTables = ""; innerJoinCondition = ""; innerJoinFTTables = ""; wherePostfix = "";

            //sqlAliasDictionary za svaku razinu koja će se dohvaćati daje informaciju koji alias i koji stupac se u inner join tablicama pojavljuje
            sqlAliasDictionary = new Dictionary<string, FlatSQLLevelInfo>();

            // Reassigned on each pass of the loop below, so it always holds the repository of the
            // level being processed.
            Repository collRepository = null;

            HierarchyModule.Services servicesInfo = SearchEngineModule.GetHierarchyService();

            // Each BuildSearchQuery call below takes this value and returns the next one, so later
            // levels see the position left by earlier levels; -1 is the starting value before any
            // level is handled.
            int whereConditionPos = -1;

            //Do level najviše razine se je dohvatilo where uvjet, i od te razine + napuniti inner join
            for (int i = levelList.Count - 1; i >= 0; i--)
            {
                // The loop runs from the last entry to the first, so fragments for the later
                // entries of levelList are appended first.
                HierarchyLevel level = levelList[i];

                collRepository = GetRepositoryCached(servicesInfo, level.RepositoryID);

                // The separator goes in only once text already exists, which keeps it out of the
                // front of the string. With entitlements skipped, this branch appends nothing.
                if (innerJoinTables != "" && !isWithoutEntitlements)
                {
                    innerJoinTables += StringDecoder.ReadString(8714);
                }

                Dictionary<string, SQLFieldInfo> fulltextInfo = null;
                if(!isWithoutEntitlements)
                {
                    string innerJoinTable = "";
                    Dictionary<string, SQLFieldInfo> sqlInfo = null;

                    // The flag is true only for levels numbered deeper than topLevelData.
                    // wherePostfix is passed by ref, so every call may extend it.
                    whereConditionPos = BuildSearchQuery(collRepository,
    out innerJoinTable, out sqlInfo, out fulltextInfo,
    level, topLevelData, level.Level > topLevelData.Level, whereConditionPos, IsFulltext,
    ref wherePostfix, true, false);

                    // Records, under this level, the alias and column information returned in
                    // sqlInfo. Callers use it to find where each fetched level appears in the
                    // joined tables.
                    AddFlatLevelInfo(sqlAliasDictionary, level, sqlInfo, collRepository);
                    innerJoinTables += innerJoinTable;
                }
         
        
                /////////DOCUMENT LEVEL FOR OBJECT/////////////////////
                if (generateConditionForDocuments && !withoutDocuments && level.HasDocumentLevel)
                {
                    string innerJoinTableLevel = "";
                    Dictionary<string, SQLFieldInfo> sqlInfo = null;
                    // The document level has its own repository, looked up through a new service
                    // call rather than servicesInfo.
                    Repository collDocumentRepository = GetRepositoryCached(SearchEngineModule.GetHierarchyService(), level.DocumentLevel.RepositoryID);
                    // The document level of the top level and the document levels of deeper levels
                    // are handled differently. Only the top level calls GetArchiveEid, whose
                    // result is not kept, and only deeper levels pass true as the deeper-level
                    // flag.
                    if (topLevelData.Level == level.Level)
                    {
                        GetArchiveEid(collDocumentRepository.archive, level.DocumentLevel.Repository.archiveUnitName);

                        if (!isWithoutEntitlements)
                        {
                            whereConditionPos = BuildSearchQuery(collDocumentRepository,
                                out innerJoinTableLevel, out sqlInfo, out fulltextInfo,
                                level.DocumentLevel, topLevelData, false, whereConditionPos, IsFulltext, ref wherePostfix, true, false);
                            AddFlatLevelInfo(sqlAliasDictionary, level.DocumentLevel, sqlInfo, collDocumentRepository);
                            innerJoinTables += StringDecoder.ReadString(8714) + innerJoinTableLevel;
                        }
                        else
                        {
                            // This assigns rather than appends, so any join text gathered on
                            // earlier passes is replaced by this single fragment built from the
                            // document level's LevelID.
                            innerJoinTables = StringDecoder.ReadString(14290) + level.DocumentLevel.LevelID.ToString() + StringDecoder.ReadString(14293);
                        }
                    }
                    else if (!isWithoutEntitlements)
                    {
                        // The document level of a deeper level is always built with the
                        // deeper-level flag set, and only when entitlements are applied.
                        whereConditionPos = BuildSearchQuery(collDocumentRepository,
                                out innerJoinTableLevel, out sqlInfo, out fulltextInfo,
                                level.DocumentLevel, topLevelData, true, whereConditionPos, IsFulltext, ref wherePostfix, true, false);
                        AddFlatLevelInfo(sqlAliasDictionary, level.DocumentLevel, sqlInfo, collDocumentRepository);
                        innerJoinTables += StringDecoder.ReadString(8714) + innerJoinTableLevel;
                    }
                }
                /////////END DOCUMENT LEVEL FOR OBJECT/////////////////////




                if (generateConditionForDocuments)
                {
                   
                    // The join condition is built only on the pass whose level number equals
                    // topLevelData's, and only if that level has a document level or documents are
                    // excluded.
                    if (topLevelData.Level == level.Level && (level.HasDocumentLevel || withoutDocuments))
                    {
                        // This is an assignment, so the level's own join tables and join condition
                        // always start the condition text for this pass.
                        innerJoinCondition = level.InnerJoinTables + StringDecoder.ReadString(8818) + level.InnerJoinCondition;

                        if (!withoutDocuments)
                        {
                            if (!level.HasDocumentLevel)
                            {
                                continue;
                            }

                            //Ovdje se spaja dokument na leef
                            innerJoinCondition += StringDecoder.ReadString(14310) + level.DocumentLevel.FullTableName + StringDecoder.ReadString(8944) + level.DocumentLevel.LevelID.ToString();
                            // Links the document table to the level on the repository's first
                            // primary key column, using the level name and the document LevelID as
                            // the two sides.
                            innerJoinCondition += StringDecoder.ReadString(13288) + level.LevelName + StringDecoder.ReadString(1052) + level.Repository.FirstPrimaryKey.ColumnName
                                + StringDecoder.ReadString(14335) + level.DocumentLevel.LevelID.ToString() + StringDecoder.ReadString(1052) + level.Repository.FirstPrimaryKey.ColumnName;

                            //Ovdje se spaja desc na dokumenta
                            innerJoinCondition += StringDecoder.ReadString(14310) + level.DocumentLevel.Repository.fullDescTableName + StringDecoder.ReadString(8818) + level.DocumentLevel.LevelName;
                            // Adds the document repository's description table, tied to the
                            // document level through its LevelID and LevelName.
                            innerJoinCondition += StringDecoder.ReadString(14344) + level.DocumentLevel.LevelID.ToString() + StringDecoder.ReadString(8949)
                                + level.DocumentLevel.LevelName + StringDecoder.ReadString(13152);
                        }

                        // The fulltext filter differs by mode. Without documents, the template is
                        // formatted with the level name; with documents, it is formatted with the
                        // document LevelID. Both use resultCount, and both are skipped when
                        // entitlements are skipped.
                        if (IsFulltext)
                        {
                            if (withoutDocuments)
                            {
                                if (!isWithoutEntitlements)
                                {
                                    if (RecursiveFTSearch)
                                    {
                                        if (!string.IsNullOrEmpty(innerJoinFTTables))
                                        {
                                            innerJoinFTTables += StringDecoder.ReadString(8821);
                                        }
                                        // Formats the template read from StringDecoder with the
                                        // level name and resultCount, after a separator when
                                        // earlier filter text exists.
                                        innerJoinFTTables += string.Format(StringDecoder.ReadString(14355), level.LevelName, resultCount);
                                    }
                                }
                            }
                            else if (!isWithoutEntitlements)
                            {
                                if (!string.IsNullOrEmpty(innerJoinFTTables))
                                {
                                    innerJoinFTTables += StringDecoder.ReadString(8821);
                                }
                                if (RecursiveFTSearch)
                                {
                                    innerJoinFTTables += string.Format(StringDecoder.ReadString(14450), level.DocumentLevel.LevelID, resultCount);
                                }
                            }

                        }

                        // For a recursive level numbered 1, the level's own WhereCondition is
                        // added to the filter text whether or not the search is fulltext.
                        if (level.Recursive)
                        {
                            if (level.Level == 1)
                            {
                                if (!string.IsNullOrEmpty(innerJoinFTTables))
                                {
                                    innerJoinFTTables += StringDecoder.ReadString(8821);
                                }
                                innerJoinFTTables += level.WhereCondition;
                            }
                        }

                        string lvlName = string.Empty;
                        string culLvlName = string.Empty;
                        bool isTpa = false;
                        // A new list is used so that levelList is left unchanged. It holds every
                        // level in levelList plus the document level when documents are included,
                        // so BuildSearchCriteria can resolve fields on any of them.
                        HierarchyLevelList allLvlNodes = new HierarchyLevelList();
                        foreach (var item in levelList)
                        {
                            allLvlNodes.Add(item);
                        }
                        if (!withoutDocuments)
                        {
                            allLvlNodes.Add(level.DocumentLevel);
                        }
                        
                        // lvlName is always appended to the join condition. culLvlName and isTpa
                        // are used only in non-fulltext searches below.
                        BuildSearchCriteria(level, level, allLvlNodes, out lvlName, out culLvlName, cmdParams, out isTpa);

                        innerJoinCondition += lvlName;

                        if (!IsFulltext)
                        {
                            // When isTpa is set, a fixed fragment is added instead of culLvlName,
                            // even if culLvlName is not empty.
                            if (isTpa)
                            {
                                if (!string.IsNullOrEmpty(innerJoinFTTables))
                                {
                                    innerJoinFTTables += AND;
                                }
                                innerJoinFTTables += StringDecoder.ReadString(8832);
                            }
                            else if (!string.IsNullOrEmpty(culLvlName))
                            {
                                if (!string.IsNullOrEmpty(innerJoinFTTables))
                                {
                                    innerJoinFTTables += AND;
                                }
                                innerJoinFTTables += culLvlName;
                            }
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Generates the search query with the default result count for the first page
        /// </summary>
        private string BuildSearchQuery(HierarchyModule.HierarchyLevelList levelList, List<CmdParameterInfo> cmdParams, out bool hasExtendedMatch,
            out List<bool> useFTArray, out string wherePostfix, out Dictionary<string, FlatSQLLevelInfo> sqlAliasDictionary,
            bool isWithoutEntitlements, out Dictionary<int, FtMarkAsNotIndexedQuery> ftArray)
        {
            // Defaults: resultCount 10, no fulltext repeat, page 1, and documents included.
            return BuildSearchQuery(levelList, cmdParams, out hasExtendedMatch, out useFTArray, out wherePostfix, out sqlAliasDictionary,
                isWithoutEntitlements, out ftArray, 10, 0, 1, false);
        }

        /// <summary>
        /// Generates the search query over all levels
        /// @param levelList - List of HierarchyLevels (level)
        /// @param cmdParams - command parameters
        /// @param hasExtendedMatch - out bool
        /// @param useFTArray - out List<bool>
        /// @param wherePostfix - out string
        /// @param sqlAliasDictionary - Dictionary<string, FlatSQLLevelInfo>
        /// @param isWithoutEntitlements - bool
        /// @param ftArray - out Dictionary<int, FtMarkAsNotIndexedQuery>
        /// @param resultCount - int
        /// @param repeatCount - int
        /// @param pageNr - int
        /// @param withoutDocuments - whether levels are searched without their documents
        /// @return - string 
        /// </summary>
        private string BuildSearchQuery(HierarchyModule.HierarchyLevelList levelList, List<CmdParameterInfo> cmdParams, out bool hasExtendedMatch, 
            out List<bool> useFTArray, out string wherePostfix, out Dictionary<string, FlatSQLLevelInfo> sqlAliasDictionary, 
            bool isWithoutEntitlements, out Dictionary<int, FtMarkAsNotIndexedQuery> ftArray, int resultCount, int repeatCount, int pageNr, bool withoutDocuments)
        {
            // All outputs are set first so that every return path, including the early null
            // return, leaves them assigned.
            hasExtendedMatch = false;
            useFTArray = new List<bool>();
            wherePostfix = "";
            sqlAliasDictionary = null;
            ftArray = new Dictionary<int, FtMarkAsNotIndexedQuery>();
            bool hasDocumentCondition = false;
            
            HierarchyInfo hi = HierarchyModule.HierarchyModule.Instance.GetHierarchy(Hierarchy.HierarchyID);

            string whereConditions = "";
            string ftTableCond = "";
            string innerJoinFTTable = "";

                // A fulltext repeat adds a fragment formatted with repeatCount + 1 (repeatCount 2
                // gives 3). On Oracle it goes into innerJoinFTTable, which is placed at the front
                // of each level's filter. On other databases it goes into ftTableCond, which is
                // placed in each level query and in the final fulltext wrapper.
                if (IsFulltext && repeatCount > 0)
                {
                    if (DatabaseTypeExtension.IsOracle(wpcommon.ConfigurationFileManager.NorneniaDbType))   
                    {
                        innerJoinFTTable = string.Format(StringDecoder.ReadString(14551), (repeatCount + 1).ToString()); 
                    }
                    else
                    {
                        ftTableCond = string.Format(StringDecoder.ReadString(14582), (repeatCount + 1).ToString()); 
                    }
                }

            bool hasSearchCond = false;
            bool hasDocumentSearchCond = false;
            // hasSearchCond becomes true if any non-fulltext form field has a value.
            // hasDocumentSearchCond becomes true if any such field sits on a level of
            // LevelType.Document. These two flags decide below which levels are skipped.
            foreach (IFormSearchField item in FormControls)
            {
                if (!item.IsFulltextField() && item.HasValue())
                {
                    hasSearchCond = true;
                    HierarchyLevel fieldLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(Hierarchy.HierarchyID, item.LevelId);
                    if (fieldLevel.LevelType == LevelType.Document)
                    {
                        hasDocumentSearchCond = true;
                    }
                }
            }

            List<HierarchyLevel> documentLevels = new List<HierarchyLevel>();
            HierarchyLevel lastDocumentParent = null;
            // useFTArray gets one entry per level, in reverse list order. The entry is false when
            // documents are included and the level has no document levels; otherwise it is true,
            // even for levels that the later checks skip.
            for (int r = levelList.Count - 1; r >= 0; r--)
            {
                HierarchyLevel level = levelList[r];
                if (level.DocumentLevels.Count == 0 && !withoutDocuments)
                {
                    useFTArray.Add(false);
                    continue;
                }

                hasExtendedMatch = true;
                useFTArray.Add(true);

                // Levels numbered below the minimum document level number are skipped after being
                // marked true in useFTArray.
                int minDocLevelNo = GetMinDocumentLevelNumber();
                if (level.Level < minDocLevelNo)
                {
                    continue;
                }

                string innerJoinTables = "";
                string innerJoinCondition = "";
                string levelWhere = "";
                // The current level is passed as topLevelData together with the whole list.
                // wherePostfix and sqlAliasDictionary are overwritten on every call, so after the
                // loop they hold the values from the last level handled. The filter text comes
                // back as levelWhere.
                AppendLevelClauses(levelList, level, true, out innerJoinTables, out innerJoinCondition, out levelWhere,
                    out wherePostfix, out sqlAliasDictionary, isWithoutEntitlements, resultCount, cmdParams, withoutDocuments);

                string levelCondition = "";
                string levelTables = "";
                bool conditionMatched = false;
                string levelJoin = "";
                string additionalCondition = "";
                StringCollection usedTables = new StringCollection();
                BuildLevelSearchCondition(HierarchyModule.HierarchyModule.GetServices(), level, level.Level, null, cmdParams,
                    out levelCondition, out levelTables, out conditionMatched, false, out levelJoin, out additionalCondition, usedTables,
                    out hasDocumentCondition, true);

                // Skip rules: if the filled fields lie only on non-document levels, a level whose
                // condition did not match is dropped. If any filled field lies on a document
                // level, a level without a document condition is dropped. With no filled fields,
                // neither rule drops anything.
                if ((hasSearchCond && !hasDocumentSearchCond) && !conditionMatched)
                {
                    continue;
                }
                if (hasDocumentSearchCond && !hasDocumentCondition)
                {
                    continue;
                }

                // Per-level queries are chained with UNION when documents are excluded and with
                // UNION_ALL otherwise. With entitlements skipped, no joiner is added and the
                // queries are simply concatenated.
                if (whereConditions != "" && !isWithoutEntitlements)
                {
                    if (withoutDocuments)
                    {
                        whereConditions += UNION;
                    }
                    else
                    {
                        whereConditions += UNION_ALL;
                    }
                }

                // The filter is built in this order: the join filter text, then levelCondition
                // after its prefix fragment, then additionalCondition. GetAndIfNotEmpty supplies a
                // joiner only when text already precedes.
                if (!string.IsNullOrEmpty(levelCondition))
                {
                    levelWhere = levelWhere + GetAndIfNotEmpty(levelWhere) + StringDecoder.ReadString(8868) + levelCondition;
                }
                if (!string.IsNullOrEmpty(additionalCondition))
                {
                    levelWhere = levelWhere + GetAndIfNotEmpty(levelWhere) + additionalCondition;
                }
                // The leading fragment is added only when there is something to follow it. The
                // Oracle repeat fragment comes first, with a separator only when both parts are
                // present.
                if (!string.IsNullOrEmpty(levelWhere) || !string.IsNullOrEmpty(innerJoinFTTable))
                {
                    string separator = "";
                    if (!string.IsNullOrEmpty(innerJoinFTTable) && !string.IsNullOrEmpty(levelWhere))
                    {
                        separator = StringDecoder.ReadString(8821);
                    }
                    levelWhere = StringDecoder.ReadString(8803) + innerJoinFTTable + separator + levelWhere;
                }

                string levelQuery = "";
                // Without documents and without entitlements, the level query selects the level's
                // primary key column instead of ftTableCond and the gathered join tables.
                if (withoutDocuments && isWithoutEntitlements)
                {
                    levelQuery = StringDecoder.ReadString(8775) + level.LevelName + StringDecoder.ReadString(1052) + level.Repository.FirstPrimaryKey.ColumnName
                        + StringDecoder.ReadString(8790) + innerJoinCondition + levelWhere;
                }
                else
                {
                    levelQuery = StringDecoder.ReadString(8775) + ftTableCond + innerJoinTables + StringDecoder.ReadString(8790) + innerJoinCondition + levelWhere;
                }
                // Each level query is enclosed between two fixed fragments before it joins the
                // running text.
                whereConditions = whereConditions + StringDecoder.ReadString(7824) + levelQuery + StringDecoder.ReadString(13283);

                // ftArray keeps only the first query seen per key, and later duplicates are
                // ignored. The key is the level's own LevelID, stored with its primary key name,
                // when documents are excluded; otherwise it is the document LevelID.
                // lastDocumentParent moves only when an entry is added.
                if (withoutDocuments)
                {
                    if (!ftArray.ContainsKey(level.LevelID))
                    {
                        ftArray.Add(level.LevelID, new FtMarkAsNotIndexedQuery { fullTableName = level.FullTableName, query = levelQuery, pkName = level.Repository.FirstPrimaryKey.ColumnName });
                        lastDocumentParent = level;
                    }
                }
                else if (level.HasDocumentLevel && !ftArray.ContainsKey(level.DocumentLevel.LevelID))
                {
                    ftArray.Add(level.DocumentLevel.LevelID, new FtMarkAsNotIndexedQuery { fullTableName = level.DocumentLevel.FullTableName, query = levelQuery });
                    documentLevels.Add(level.DocumentLevel);
                    lastDocumentParent = level;
                }
            }

            // Null means no level got past the skip rules.
            if (string.IsNullOrEmpty(whereConditions))
            {
                return null;
            }

            if (!IsFulltext)
            {
                // lastDocumentParent is the last level whose query was recorded in ftArray; when
                // levels are searched without documents, it is that level itself.
                Repository collRepository = HierarchyModule.HierarchyModule.GetServices().GetRepository(lastDocumentParent.RepositoryID, false);

                Dictionary<string, string> dict = null;
                // The sort starts with the clause for lastDocumentParent, and then one order
                // expression per collected document level is appended. Each uses an alias built
                // from the LevelID.
                string sortClause = BuildSortClause(lastDocumentParent, collRepository, StringDecoder.ReadString(14290),
                    StringDecoder.ReadString(8772) + lastDocumentParent.LevelID.ToString(), out dict);

                foreach (HierarchyLevel documentLevel in documentLevels)
                {
                    sortClause += StringDecoder.ReadString(8714) + BuildOrderByExpression(documentLevel, false, out dict, StringDecoder.ReadString(14290),
                        StringDecoder.ReadString(8772) + documentLevel.LevelID.ToString());
                }
                // The template read from StringDecoder is filled with wherePostfix, the sort
                // clause and the combined level queries.
                whereConditions = string.Format(StringDecoder.ReadString(14601), wherePostfix, sortClause, whereConditions);

                int modulo = PageSize;
                // Pages are 1-based, so with PageSize 20 and pageNr 3, min is 41 and max is 61;
                // max is one past the last row of the page, and that is the pair handed to
                // WrapWithPaging. A pageNr of 0 gives a negative min.
                int min = (pageNr - 1) * modulo + 1;
                int max = min + modulo;
                whereConditions = WrapWithPaging(whereConditions, wherePostfix, min, max);
            }
            else
            {
                // The level queries are placed between two fixed fragments and the result is
                // formatted with ftTableCond and, on Oracle only, the repeat fragment behind its
                // prefix; on other databases an empty string is used.
                whereConditions = string.Format(StringDecoder.ReadString(14745) + whereConditions + StringDecoder.ReadString(14784), ftTableCond,
                    (DatabaseTypeExtension.IsOracle(wpcommon.ConfigurationFileManager.NorneniaDbType) ? StringDecoder.ReadString(8803) + innerJoinFTTable : ""));
            }

            return whereConditions;
        }

        /// <summary>
        /// Encloses the query between fragments headed by wherePostfix, then appends a range
        /// template formatted with min and max exactly as given. For page 3 with a page size of 20,
        /// those values are 41 and 61.
        /// </summary>
        private string WrapWithPaging(string query, string wherePostfix, int min, int max)
        {
            string pagedQuery = StringDecoder.ReadString(8775) + wherePostfix + StringDecoder.ReadString(12130) + query + StringDecoder.ReadString(14799);
            pagedQuery = pagedQuery + string.Format(StringDecoder.ReadString(14820), min, max) + StringDecoder.ReadString(14895);
            return pagedQuery;
        }
    }
}
