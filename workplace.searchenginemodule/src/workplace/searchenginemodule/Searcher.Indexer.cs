/*
 * Clears fulltext index state for the items and documents of a hierarchy, and hands the indexer
 * the next packets of items or documents to process. Each public mark method turns an item URI
 * into a hierarchy and its levels, then picks a target: whole tables for a root, one document
 * table for a given EID, or per-table queries from BuildSearchQuery for other folders. The table
 * work goes through shared helpers that repeat a committed statement in passes until a pass
 * affects fewer than 100,000 rows, and they sum the affected rows as the result. The public mark
 * methods log any exception and return -1, while the indexer fetch methods throw for hierarchies
 * whose fulltext index type they refuse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using wpcommon;
using inPoint.Common.Utils;
using Nornenia.Common;
using Nornenia.Unify.Common;
using System.Xml.Serialization;
using System.IO;
using App.Common;

namespace workplace.searchenginemodule
{
    public partial class Searcher : object
    {
        /// <summary>
        ///  Mark Items as "NotIndexed"
        /// </summary>
        public int MarkAsNotIndexed(string textUri, string textEid, int maxRetries)
        {
            // Any exception is logged and turned into -1.
            try
            {
                // The URI supplies the hierarchy ID, the level ID and whether it points at the
                // root, and the hierarchy's type then selects one of the branches below.
                ItemURI uri = new ItemURI(textUri);
                HierarchyCommon.HierarchyInfo hIer = HierarchyModule.HierarchyModule.Instance.GetHierarchy(uri.HierarchyID);
                // Starts at -1; the root branch resets it to 0 before adding counts to it.
                int retval = -1;

                // The connection serves the root, single-EID and archive-unit branches; the
                // all-levels branch goes through MarkAsNotIndexedByLevels, which opens a
                // connection of its own.
                using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
                {
                    // Only the Hierarchy and AU types are handled, so for any other type no branch
                    // runs and the initial -1 is returned.
                    if (hIer.hierarchyType == HierarchyCommon.HierarchyType.Hierarchy)
                    {

                        if (uri.IsRoot)
                        {

                            //Marking eSZ corresponding to root eZ as NotIndexed : Start
                            HierarchyModule.HierarchyLevelList arDocHierarchyLevels = HierarchyModule.HierarchyModule.Instance.GetAllDocHierarchyLevels(hIer.hierarchyID);
                            retval = 0;
                            List<int> tables = new List<int>();
                            // Several levels can share one archive unit, and the unit ID decides
                            // whether a level's table is processed. For levels in units 5, 5 and
                            // 7, only the first level of unit 5 and the level of unit 7 are passed
                            // on, two calls in all, and their counts are summed.
                            foreach (HierarchyModule.HierarchyLevel docHierarchyLevel in arDocHierarchyLevels)
                            {
                                if (!tables.Contains(docHierarchyLevel.Repository.archiveUnitID))
                                {
                                    retval += MarkAsNotIndexedAU(dbConn, docHierarchyLevel.FullTableName, textEid, maxRetries);
                                }
                                tables.Add(docHierarchyLevel.Repository.archiveUnitID);
                            }
                            //Marking eSZ corresponding to root eZ as NotIndexed : End
                        }

                        else if (!string.IsNullOrEmpty(textEid))
                        {
                            // With an EID and a non-root URI, only the document table linked to
                            // that folder level is touched.
                            HierarchyModule.HierarchyLevel level = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(hIer.hierarchyID, uri.LevelID);
                            if (level.HasDocumentLevel)
                            {
                                retval = MarkAsNotIndexedAU(dbConn, level.DocumentLevel.FullTableName, textEid, maxRetries);
                            }
                            else
                            {
                                // A folder level without a document level has no table to hold the
                                // EID's document, so this exception is raised and then turned into
                                // -1 by the catch below.
                                throw new ApplicationException(workplace.Properties.Resources.No_document_repository_defined_for_folder + level.RepositoryName + ".");
                            }
                        }
                        else
                        {
                            //Mark All Items as NotIndexed in all hierarchy levels : Start

                            HierarchyModule.HierarchyLevelList arItemHierarchyLevels = HierarchyModule.HierarchyModule.GetServices().GetAllFolderHierarchyLevels(uri.HierarchyID, null, null);
                            List<CmdParameterInfo> arParams = new List<CmdParameterInfo>();
                            bool bOr = false;
                            List<bool> refIsTrimmedArray = null;
                            string sOrderByClause = null;
                            Dictionary<string, FlatSQLLevelInfo> refFlatSQLLevelInfoSequence = null;
                            Dictionary<int, FtMarkAsNotIndexedQuery> fullTableQueryMap = null;
                            // BuildSearchQuery appends parameters to arParams and returns
                            // fullTableQueryMap, keyed by table index. The map and those shared
                            // parameters are what MarkAsNotIndexedByLevels receives next.
                            string sql = BuildSearchQuery(arItemHierarchyLevels, arParams, out bOr,
                                                           out refIsTrimmedArray, out sOrderByClause,
                                                           out refFlatSQLLevelInfoSequence, true, out fullTableQueryMap);
                            retval = MarkAsNotIndexedByLevels(fullTableQueryMap, arParams, maxRetries);
                            //Mark All Items as NotIndexed in all hierarchy levels : End
                        }
                    }
                    else if (hIer.hierarchyType == HierarchyCommon.HierarchyType.AU)
                    {
                        // For an archive-unit hierarchy the EID is passed on as given, empty or
                        // not, against the full description table of the root level's document
                        // repository; MarkAsNotIndexedAU chooses its own path from whether the EID
                        // is empty.
                        HierarchyModule.HierarchyLevel rootHierarchyLevel = HierarchyModule.HierarchyModule.Instance.GetRootHierarchyLevel(uri.HierarchyID);
                        HierarchyModule.HierarchyLevel docHierarchyLevel = rootHierarchyLevel.DocumentLevel;
                        retval = MarkAsNotIndexedAU(dbConn, docHierarchyLevel.Repository.fullDescTableName, textEid, maxRetries);
                    }
                }
                return retval;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers must check for -1 to tell a
                // failure from a run that affected zero rows.
                SearchEngineModule.log.Error(ex);
                return -1;
            }
        }

        /// <summary>
        /// Mark all items of a repository as NotIndexed
        /// </summary>
        /// <param name="textUri">it has to be the root of hierarchy or folder URI</param>
        public int MarkAsNotIndexedItems(string textUri)
        {
            try
            {
                ItemURI uri = new ItemURI(textUri);
                HierarchyCommon.HierarchyInfo hIer = HierarchyModule.HierarchyModule.Instance.GetHierarchy(uri.HierarchyID);
                int retval = -1;
                // Only Hierarchy-type hierarchies are processed; for any other type no connection
                // is opened and -1 is returned.
                if (hIer.hierarchyType == HierarchyCommon.HierarchyType.Hierarchy)
                {
                    using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        HierarchyModule.HierarchyLevelList arItemHierarchyLevels = HierarchyModule.HierarchyModule.GetServices().GetAllFolderHierarchyLevels(uri.HierarchyID, null, null);
                        if (uri.IsRoot)
                        {
                            // If it is the root of a hierarchy we can delete items by Repository so using the first of 
                            // each repository is enough,
                            // since it will be done for all tables for the specific repository
                            // (We can delete all items for all levels of a repository at once)

                            retval = 0;
                            List<int> repositories = new List<int>();
                            foreach (HierarchyModule.HierarchyLevel items_level in arItemHierarchyLevels)
                            {
                                // Unlike MarkAsNotIndexed, which groups levels by archive unit,
                                // this groups them by repository ID. For levels of repositories 2,
                                // 2 and 4, MarkAsNotIndexedItemsAll runs on two tables.
                                if (!repositories.Contains(items_level.Repository.repositoryID))
                                {
                                    // Adds to retval, which is reset to 0 for the root, so the
                                    // root result is the rows affected.
                                    retval += MarkAsNotIndexedItemsAll(dbConn, items_level.FullTableName);
                                }
                                repositories.Add(items_level.Repository.repositoryID);
                            }

                        }
                        else
                        {
                            //if it is not we have to delete all items of levels with union among tables
                            List<CmdParameterInfo> arParams = new List<CmdParameterInfo>();
                            bool bOr = false;
                            List<bool> refIsTrimmedArray = null;
                            string sOrderByClause = null;
                            Dictionary<string, FlatSQLLevelInfo> refFlatSQLLevelInfoSequence = null;
                            Dictionary<int, FtMarkAsNotIndexedQuery> fullTableQueryMap = null;
                            // The map comes from the same builder as in MarkAsNotIndexed, with the
                            // extra trailing arguments shown. Here it is run by ExecuteMarkQueries
                            // on this method's connection, not by MarkAsNotIndexedByLevels.
                            string sql = BuildSearchQuery(arItemHierarchyLevels, arParams, out bOr,
                                                           out refIsTrimmedArray, out sOrderByClause,
                                                           out refFlatSQLLevelInfoSequence, true, out fullTableQueryMap,
                                                           10, 0, 0, true);

                            retval = ExecuteMarkQueries(dbConn, fullTableQueryMap, arParams);

                        }
                    }
                }
                return retval;
            }
            catch (Exception ex)
            {
                SearchEngineModule.log.Error(ex);
                return -1;
            }
        }

        /// <summary>
        /// Runs each table's mark query from the map in committed passes and returns the total of
        /// affected rows over all tables. Tables are visited in the dictionary's key enumeration
        /// order.
        /// </summary>
        private int ExecuteMarkQueries(NorneniaDBConnection dbConn, Dictionary<int, FtMarkAsNotIndexedQuery> fullTableQueryMap, List<CmdParameterInfo> arParams)
        {
            int result = 0;
            using (NorneniaDBCommand dbComm = dbConn.CreateCommand())
            {
                // 20 * 60 seconds gives each statement up to 1200 seconds, twenty minutes, before
                // it times out.
                dbComm.CommandTimeout = 20 * 60;

                foreach (int tableIndex in fullTableQueryMap.Keys)
                {
                    FtMarkAsNotIndexedQuery query = fullTableQueryMap[tableIndex];
                    // A pass is repeated while it affects 100,000 rows or more, and a smaller
                    // count ends the loop. Passes of 100,000, 100,000 and 3,000 rows make three
                    // passes and add 203,000 to result.
                    bool retryImmidiately = true;
                    while (retryImmidiately)
                    {
                        using (IDbTransaction dbTran = dbConn.BeginTransaction())
                        {
                            dbComm.Transaction = dbTran;
                            // The stored template is filled with the table name, the table's query
                            // text, its primary key name and the acting user's name and ID.
                            dbComm.CommandText = String.Format(StringDecoder.ReadString(21018), query.fullTableName, query.query, query.pkName, actingUserName, actingUserId);
                            // The command object is reused across passes and tables, so the
                            // parameters are cleared and appended again each time; without the
                            // clear the same parameters would pile up.
                            dbComm.Parameters.Clear();
                            DataAccess.AppendParameters(dbComm, arParams);
                            int affectedRows = dbComm.ExecuteNonQuery();
                            retryImmidiately = affectedRows >= 100 * 1000;
                            result += affectedRows;
                            // Each pass commits its own transaction, so rows finished in earlier
                            // passes stay committed if a later pass throws.
                            dbTran.Commit();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the CODEFULLDESCTABLE code for a full table name, from the cache dictionary when
        /// one is given and holds the name, otherwise from the database. Callers treat a code above
        /// 0 as turning on a filter clause, and -1 means no code was found or the lookup failed.
        /// </summary>
        private long GetTableMaxId(Dictionary<string, long> fullTableCodeDictionary, string fullTableName, NorneniaDBConnection dbConn)
        {
            try
            {
                long fullTableCode = -1;
                if (fullTableCodeDictionary != null)
                {
                    if (fullTableCodeDictionary.TryGetValue(fullTableName, out fullTableCode))
                    {
                        return fullTableCode;
                    }
                }

                // Single quotes in the name are doubled, so a name like A'B becomes A''B inside
                // the quoted literal.
                string sqlCode = string.Format("SELECT CODEFULLDESCTABLE FROM CODEFULLDESCTABLE WHERE FULLDESCTABLENAME='{0}'", fullTableName == null ? null : fullTableName.Replace("'", "''"));
                // -1 is the fallback value handed to ConvertValue for the scalar result.
                fullTableCode = DBAccess.ConvertValue<long>(dbConn.ExecuteScalar(null, sqlCode), -1);
                if (fullTableCodeDictionary != null)
                {
                    // Any looked-up value, -1 included, is cached, so each name is queried at most
                    // once per dictionary.
                    fullTableCodeDictionary[fullTableName] = fullTableCode;
                }
                return fullTableCode;
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and returns -1 without caching, so the next call for
                // the same name queries again.
                logger.Error("Problem getting full table code from CODEFULLDESCTABLE for fulltableName :" + fullTableName + ".  ex ", ex);
                return -1;
            }
        }
        /// <summary>
        /// For each table in the map, runs two phases of committed passes and returns the sum of
        /// rows affected by both. It opens its own connection and a per-call code cache, so a table
        /// name that appears under several keys is looked up only once.
        /// </summary>
        private int MarkAsNotIndexedByLevels(Dictionary<int, FtMarkAsNotIndexedQuery> fullTableQueryMap, List<CmdParameterInfo> arParams, int maxRetries)
        {
            int result = 0;
            using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
            {
                Dictionary<string, long> fullTableCodeDictionary = new Dictionary<string, long>();
                using (NorneniaDBCommand dbComm = dbConn.CreateCommand())
                {
                    dbComm.CommandTimeout = 20 * 60;

                    foreach (int tableIndex in fullTableQueryMap.Keys)
                    {
                        FtMarkAsNotIndexedQuery query = fullTableQueryMap[tableIndex];
                        long fullTableCode = GetTableMaxId(fullTableCodeDictionary, query.fullTableName, dbConn);
                        bool retryImmidiately = true;
                        while (retryImmidiately)
                        {
                            using (IDbTransaction dbTran = dbConn.BeginTransaction())
                            {
                                dbComm.Transaction = dbTran;
                                // A code above 0 adds a clause to the template; READPAST is the
                                // SQL Server hint that skips rows locked by other transactions.
                                // For code 12 the text is " WITH (READPAST) WHERE
                                // CODEFULLDESCTABLE=12 ", and for 0 or -1 it is an empty string.
                                dbComm.CommandText = String.Format(StringDecoder.ReadString(21341), query.fullTableName, fullTableCode > 0 ? " WITH (READPAST) WHERE CODEFULLDESCTABLE=" + fullTableCode.ToString() + " " : "", query.query, actingUserName, actingUserId);
                                dbComm.Parameters.Clear();
                                DataAccess.AppendParameters(dbComm, arParams);
                                int affectedRows = dbComm.ExecuteNonQuery();
                                // This uses the same pass rule as ExecuteMarkQueries: a pass of at
                                // least 100,000 rows triggers another pass.
                                retryImmidiately = affectedRows >= 100 * 1000;
                                result += affectedRows;
                                dbTran.Commit();
                            }
                        }
                        // The second phase uses another template that also receives maxRetries,
                        // with the clause in a different position. It runs with the parameters
                        // appended in the first phase still on the command, since they are not
                        // cleared in between.
                        retryImmidiately = true;
                        while (retryImmidiately)
                        {
                            using (IDbTransaction dbTran = dbConn.BeginTransaction())
                            {
                                dbComm.Transaction = dbTran;
                                dbComm.CommandText = String.Format(StringDecoder.ReadString(21540), query.fullTableName, query.query, maxRetries, fullTableCode > 0 ? " WITH (READPAST) WHERE CODEFULLDESCTABLE=" + fullTableCode.ToString() + " " : "", actingUserName, actingUserId);
                                int affectedRows = dbComm.ExecuteNonQuery();
                                retryImmidiately = affectedRows >= 100 * 1000;
                                result += affectedRows;
                                dbTran.Commit();
                            }


                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Mark all items that belongs to a table as "Not Indexed"
        /// </summary>
        public int MarkAsNotIndexedItemsAll(NorneniaDBConnection dbConn, string fullTableName)
        {

            // Repeats a stored template filled with the table name and acting user in committed
            // passes until a pass affects fewer than 100,000 rows, and returns the summed count.
            // No parameters are appended for it.
            int result = 0;
            using (NorneniaDBCommand dbComm = dbConn.CreateCommand())
            {
                dbComm.CommandTimeout = 20 * 60;

                bool retryImmidiately = true;
                while (retryImmidiately)
                {
                    // The transaction is disposed in the finally block instead of a using block;
                    // either way it is disposed after every pass, also when ExecuteNonQuery throws
                    // before Commit.
                    IDbTransaction dbTran = dbConn.BeginTransaction();
                    try
                    {
                        dbComm.Transaction = dbTran;
                        dbComm.CommandText = String.Format(StringDecoder.ReadString(21728), fullTableName, actingUserName, actingUserId);
                      
                        int affectedRows = dbComm.ExecuteNonQuery();
                        retryImmidiately = affectedRows >= 100 * 1000;
                        result += affectedRows;

                        dbTran.Commit();
                    }
                    finally
                    {
                        if (dbTran != null) dbTran.Dispose();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Mark all items that belongs to an archive unit table
        /// </summary>
        public int MarkAsNotIndexedAU(NorneniaDBConnection dbConn, string fullTableName, string textEid, int maxRetries)
        {
            // With an EID, two single deletes are run for that document; without one, two pass
            // loops cover the whole table.
            int result = 0;
            using (NorneniaDBCommand dbComm = dbConn.CreateCommand())
            {
                dbComm.CommandTimeout = 20 * 60;
                if (!string.IsNullOrEmpty(textEid))
                {
                    // The EID text is parsed, and its DocID is the value that rows are matched on.
                    Nornenia.Archive.EID eid = new Nornenia.Archive.EID(textEid);
                    
                    // AddParameterIn adds the EID parameter to the command, and its return value
                    // is placed where {1} stands in the text.
                    dbComm.CommandText = String.Format(
                        @"
                        DELETE {0} WITH (READPAST) WHERE EID={1}
                        ", fullTableName, dbComm.AddParameterIn("EID", DbType.AnsiString, eid.DocID));

                    // Both deletes in this branch run without an explicit transaction, each on its
                    // own, and both counts are added to result.
                    result += dbComm.ExecuteNonQuery();
                    // The clear lets the next statement's AddParameterIn call add a parameter
                    // named EID again.
                    dbComm.Parameters.Clear();

                    // Deletes rows for the same EID whose NRETRY is at or above maxRetries. With
                    // maxRetries 3, rows with NRETRY 3 or 5 are removed and a row with NRETRY 2
                    // stays.
                    dbComm.CommandText = String.Format(
                        @"
                        DELETE CNTFULLTABLENAME WITH (READPAST) WHERE EID={1} AND NRETRY>={2}
                        ", fullTableName, dbComm.AddParameterIn("EID", DbType.AnsiString, eid.DocID), maxRetries);

                    result += dbComm.ExecuteNonQuery();
                }
                else
                {

                    bool retryImmidiately = true;

                    // A null dictionary means no caching, so the code is looked up once per call.
                    long fullTableCode = GetTableMaxId(null, fullTableName, dbConn);

                    while (retryImmidiately)
                    {
                        using (IDbTransaction dbTran = dbConn.BeginTransaction())
                        {
                            dbComm.Transaction = dbTran;
                            // The template receives the table name, the READPAST code clause when
                            // the code is above 0, and the acting user's name and ID.
                            dbComm.CommandText = String.Format(StringDecoder.ReadString(22160),
                                    fullTableName, fullTableCode > 0 ? " WITH (READPAST) WHERE CODEFULLDESCTABLE=" + fullTableCode.ToString() + " " : "", actingUserName, actingUserId);
                        
                            int affectedRows = dbComm.ExecuteNonQuery();
                            retryImmidiately = affectedRows >= 100 * 1000;
                            result += affectedRows;

                            dbTran.Commit();
                        }
                    }

                    // No parameters are added in the first loop, and clearing here keeps the
                    // second statement free of any that were left before.
                    dbComm.Parameters.Clear();

                    retryImmidiately = true;
                    while (retryImmidiately)
                    {
                        using (IDbTransaction dbTran = dbConn.BeginTransaction())
                        {
                            dbComm.Transaction = dbTran;
                            // The second template also gets maxRetries, placed before the code
                            // clause, and repeats on the same 100,000-row pass rule.
                            dbComm.CommandText = String.Format(StringDecoder.ReadString(22298),
                                    fullTableName, maxRetries, fullTableCode > 0 ? " WITH (READPAST) WHERE CODEFULLDESCTABLE=" + fullTableCode.ToString() + " " : "", actingUserName, actingUserId);
                            int affectedRows = dbComm.ExecuteNonQuery();
                            retryImmidiately = affectedRows >= 100 * 1000;
                            result += affectedRows;
                            dbTran.Commit();
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns items to be indexed
        /// </summary>
        public FulltextItemResult GetItemsForIndexer(string textUri, int folderResultRowCount, int maxRetries, bool recursiveSearch, bool allowNullNorneniaFulltext)
        {
            ItemURI uri = new ItemURI(textUri);
            HierarchyCommon.HierarchyInfo hIer = HierarchyModule.HierarchyModule.Instance.GetHierarchy(uri.HierarchyID);
            // For that site type on a configuration where IsOracle is true, the method logs and
            // returns null instead of throwing, so callers must handle a null result.
            if (hIer.siteType == Nornenia.Unify.Common.HierarchySiteType.DirectORACLE && ConfigurationFileManager.IsOracle)
            {
                logger.Debug("indexing is not supported for DirectOracle System");
                return null;
            }
            string s_ExceptionMessage = "";
            // Hierarchies set to ONetStdIndex or TQLIndexing are refused with an
            // ApplicationException whose message includes the hierarchy name and is logged before
            // the throw.
            if (hIer.indexForFulltext == HierarchyCommon.HierarchyInfo.FtIndex.ONetStdIndex)
            {
                s_ExceptionMessage = String.Format(Properties.Resources.hIerONET4Indexing, hIer.hierarchyName);
                SearchEngineModule.log.Error(s_ExceptionMessage);
                throw new ApplicationException(s_ExceptionMessage);
            }
            else if (hIer.indexForFulltext == HierarchyCommon.HierarchyInfo.FtIndex.TQLIndexing)
            {
                s_ExceptionMessage = String.Format(Properties.Resources.hIerTQL4Indexing, hIer.hierarchyName);
                SearchEngineModule.log.Error(s_ExceptionMessage);
                throw new ApplicationException(s_ExceptionMessage);
            }

           HierarchyModule.HierarchyLevelList arHierarchyLevels = HierarchyModule.HierarchyModule.GetServices().GetAllFolderHierarchyLevels(uri.HierarchyID, null, null);
           
            // Level ID 0 forces a recursive search, whatever the argument said.
            if (uri.LevelID == 0)
            {
                recursiveSearch = true;
            }
           

            //Indexer uses recursiveSearch = false so fetching only one level 
            if (recursiveSearch == false)
            {
                HierarchyModule.HierarchyLevel hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
                // Keeps only levels whose repository shares the requested level's full description
                // table. With levels on tables A, A and B and the requested level on A, two levels
                // remain.
                arHierarchyLevels.RemoveAll(x => x.Repository.fullDescTableName != hierarchyLevel.Repository.fullDescTableName);
            }

            // A Folder-type tree query is sized by folderResultRowCount and maxRetries, and
            // DataAccess builds the item result from it and the hierarchy, with the last flag
            // passed through unchanged.
            FolderTreeQuery cte = new FolderTreeQuery(Archive, uri, folderResultRowCount, maxRetries, FolderTreeQuery.CTEType.Folder);
            return DataAccess.GetFulltextItemResultRecursive(this, cte, hIer, allowNullNorneniaFulltext);
        }

        /// <summary>
        /// Returns the next packet of documents for the indexer, choosing a path by hierarchy type
        /// and URI depth. Archive-unit hierarchies are delegated, root or single-level URIs use a
        /// Document-type tree query, and deeper folders use a flat query from BuildSearchQuery.
        /// </summary>
        public FulltextDocumentResult GetDocumentsForIndexer(string textUri, int packetSize, int maxRetries)
        {
            ItemURI uri = new ItemURI(textUri);
            HierarchyCommon.HierarchyInfo hIer = HierarchyModule.HierarchyModule.Instance.GetHierarchy(uri.HierarchyID);
            string s_ExceptionMessage = "";
            if (hIer.indexForFulltext == HierarchyCommon.HierarchyInfo.FtIndex.ONetStdIndex)
            {
                s_ExceptionMessage = String.Format(Properties.Resources.hIerONET4Indexing, hIer.hierarchyName);
                SearchEngineModule.log.Error(s_ExceptionMessage);
                throw new ApplicationException(s_ExceptionMessage);
            }
            else if (hIer.indexForFulltext == HierarchyCommon.HierarchyInfo.FtIndex.TQLIndexing)
            {
                s_ExceptionMessage = String.Format(Properties.Resources.hIerTQL4Indexing, hIer.hierarchyName);
                SearchEngineModule.log.Error(s_ExceptionMessage);
                throw new ApplicationException(s_ExceptionMessage);
            }

            // Archive-unit hierarchies are handed to GetAUDocumentsForIndexer after the index-type
            // checks above have passed.
            if (hIer.hierarchyType == HierarchyCommon.HierarchyType.AU)
            {
                return GetAUDocumentsForIndexer(textUri, packetSize, maxRetries);
            }

            // A root URI or one with a single level is read through the tree query limited by
            // packetSize and maxRetries.
            if (uri.IsRoot || uri.GetLevelCount() == 1)
            {
                FolderTreeQuery cte = new FolderTreeQuery(Archive, uri, packetSize, maxRetries, FolderTreeQuery.CTEType.Document);
                return DataAccess.GetFulltextDocumentResultRecursive(User,this, cte, hIer);
            }
            else
            {
                HierarchyModule.HierarchyLevelList hierarchyLevelList = HierarchyModule.HierarchyModule.GetServices().GetAllFolderHierarchyLevels(uri.HierarchyID, null, null);
                if (hierarchyLevelList.Count > 0)
                {
                    List<CmdParameterInfo> arParams = new List<CmdParameterInfo>();
                    bool flag = false;
                    List<bool> refIsTrimmedArray = null;
                    string ps_OrderByClause = null;
                    Dictionary<string, FlatSQLLevelInfo> refFlatSQLLevelInfoSequence = null;
                    Dictionary<int, FtMarkAsNotIndexedQuery> fullTableQueryMap = null;
                    // This time the builder is called with false, maxRetries and packetSize, and
                    // its returned SQL text is what runs below; an empty text yields an empty
                    // result instead of a query.
                    string sql = BuildSearchQuery(hierarchyLevelList, arParams, out flag, out refIsTrimmedArray, out ps_OrderByClause,
                        out refFlatSQLLevelInfoSequence, false, out fullTableQueryMap, maxRetries, packetSize, 0, false);
                    if (string.IsNullOrEmpty(sql))
                    {
                        return new FulltextDocumentResult();
                    }
                    bool more = false;
                    
                    FulltextItemResult itemResult = null;
                    // The SQL, parameters, level count, trim flags and flat level sequence from
                    // the builder go to DataAccess together with packetSize to build the document
                    // result.
                    return DataAccess.GetFulltextDocumentResult(User, this, textUri, sql, arParams, hIer, hierarchyLevelList.Count, refIsTrimmedArray, out more,
                        packetSize, refFlatSQLLevelInfoSequence, out itemResult, false, false);
                }
            }

            // Reached only for a deeper folder whose hierarchy returned no folder levels, in which
            // case the caller gets null.
            return null;
        }

        /// <summary>
        /// Serializes the result with XmlSerializer to a file named res plus the number plus .xml
        /// in a fixed folder. File.Create replaces an existing file, so calling again with the same
        /// number overwrites it, and the call throws if the folder does not exist.
        /// </summary>
        public static void WriteXML(FulltextDocumentResult fr, int i)
        {
            XmlSerializer rxml = new XmlSerializer(typeof(FulltextDocumentResult));
            string filename = @"c:\Nornenia_Fulltexts\res" + i.ToString() + ".xml";
            FileStream rstream = File.Create(filename);
            rxml.Serialize(rstream, fr);
            rstream.Close();
        }
    }
}
