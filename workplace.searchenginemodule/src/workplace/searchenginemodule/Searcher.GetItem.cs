/*
 * Loads the data row of one hierarchy item into a DataSet, or a one-row table holding the
 * hierarchy's name when the URI has no hierarchy path and no goto is requested. SQL is built
 * either for the given level alone, or, for an archive search with range controls, by unioning one
 * subquery per document level, asking the database which level matches and rebuilding the query
 * for that level. The result is filled into a table named after the level's full table name. For a
 * goto lookup, itemUri is rewritten from the returned HIERARCHY_PATH. The table is then tagged
 * with extended properties describing archive, repository and keys. Failures set statusString to a
 * code and are rethrown.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using HierarchyCommon;
using HierarchyModule;
using inPoint.Common;
using log4net;
using Nornenia;
using Nornenia.API;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms;
using Nornenia.Security;
using Ixvavik;
using SearchBoxCommon;
using wpcommon;
using System.Collections.Concurrent;

#endregion

namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>
        /// 	<para>Looks up a single item of the hierarchy.</para>
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="itemUri">The item URI.</param>
        /// <param name="itemLevel">The item level.</param>
        /// <param name="statusString">The status string.</param>
        /// <param name="gotoItem">if set to <c>true</c> [goto item].</param>
        /// <param name="sc">The sc.</param>
        /// <param name="hierarchyPath">The hierarchy path.</param>
        /// <param name="maxRestrictedDocLevel">Maximum level of the restricted doc.</param>
        /// <param name="hSearchRangeCtrls">The h search range CTRLS.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="maxLevelWithSearchCriteria">Maximum level with search criteria.</param>
        /// <param name="getFormattedTable">get formatted table.</param>
        /// <param name="moreItemsFound">if set to <c>true</c> [more items found].</param>
        /// <param name="hFolderSearchRangeCtrls"></param>
        /// <param name="hDocSearchRangeCtrls"></param>
        /// <param name="hierarchy"></param>
        /// <param name="traceInfo"></param>
        /// <param name="maxLevelWithLevelCriteria">when this is not null, levels below it are skipped.</param>
        /// <param name="minLevelWithLevelCriteria">when this is not null, levels below it are skipped.</param>
        /// <returns>DataSet.</returns>
        public DataSet GetItem(NorneniaUser currentUser, ItemURI itemUri, HierarchyLevel itemLevel,
            out string statusString, bool gotoItem, SearchContent sc, out string hierarchyPath,
            HierarchyLevel maxRestrictedDocLevel, SearchFormControls hSearchRangeCtrls, string sender,
            HierarchyLevel maxLevelWithSearchCriteria, bool getFormattedTable, out bool moreItemsFound, StringCollection hFolderSearchRangeCtrls, StringCollection hDocSearchRangeCtrls, 
            HierarchyInfo hierarchy, TraceInfo traceInfo, HierarchyLevel maxLevelWithLevelCriteria, HierarchyLevel minLevelWithLevelCriteria)
        {
            // statusString stays empty on success and is only given a code just before an
            // exception is rethrown.
            statusString = "";

            hierarchyPath = null;
            DataSet ds = new DataSet();
            moreItemsFound = false;
            // Start time for the elapsed-time debug line written at the end.
            DateTime dt = DateTime.Now;

            Logger.Log.Debug("SearchEngine.GetItem.Begin:" + itemUri.Url);

            SearchForm sForm = sc.searchForm;
            TimeSpan timespan;

            try
            {
                HierarchyModule.Services hService = SearchEngineModule.GetHierarchyService();
                // A blank hierarchy path without goto is treated as the hierarchy root, which
                // needs no database query and is handled in the last else branch.
                if (itemUri.HierarchyPath.Trim() != "" || gotoItem)
                {
                    // BuildSearchQuery appends to cmdParams the parameters its SQL uses, so this
                    // list must always travel with the SQL string built alongside it.
                    List<CmdParameterInfo> cmdParams = new List<CmdParameterInfo>();
                    string foreignKeys = "";
                    Repository repository = null;
                    RepositoryFieldList acRepListOfLevel = null;
                    // The single-level query is used unless the call comes from sender
                    // "SearchArchiveForm.Search" with range controls supplied.
                    if (hSearchRangeCtrls == null || sender != "SearchArchiveForm.Search")
                    {
                        // An empty list of readable fields means the user can see nothing in this
                        // repository, so a status code is set and an exception thrown, which the
                        // outer catch logs and rethrows.
                        acRepListOfLevel = hService.GetRepositoryFields4User(itemLevel.RepositoryID, User.Id, ReposistoryFieldAcl.Read);
                        if (acRepListOfLevel.Count == 0)
                        {
                            statusString = "0003 - YETKI";
                            throw new Exception("Kullanicininin bu repositorydeki tablolari gormesine yetkisi yoktur!");
                        }
                        repository = GetRepositoryCached(hService, itemLevel.RepositoryID);
                        // Despite its name, foreignKeys receives the complete SQL here, which
                        // FillResultDataSet runs below.
                        foreignKeys = BuildSearchQuery(itemUri, itemLevel, gotoItem, sc, maxRestrictedDocLevel,
                            repository, acRepListOfLevel, cmdParams, false, 0, false, maxLevelWithSearchCriteria, getFormattedTable, true);
                    }
                    else
                    {
                        HierarchyLevel maxHierarchyLevelFound = null;
                        int index = 0;
                        // Folder levels of the hierarchy, narrowed by the folder and document
                        // range control names.
                        HierarchyLevelList levels = hService.GetAllFolderHierarchyLevels(itemUri.HierarchyID, hFolderSearchRangeCtrls, hDocSearchRangeCtrls);

                        #region APAMWP-2793
                        #region APAMWP-3268

                        // itemLevel is overwritten on every pass, so after the loop it holds the
                        // last level unless a matching level ID resets it below.
                        foreach (HierarchyLevel hierarchyLevel in levels)
                        {
                            itemLevel = hierarchyLevel;

                            if (itemLevel.HasDocumentLevel == true)
                            {
                                // A level is kept only when its Level is at least that of both
                                // criteria levels; with max at 2 and min at 3, level 2 is skipped
                                // and level 3 kept.
                                if (maxLevelWithLevelCriteria != null)
                                    if (hierarchyLevel.Level < maxLevelWithLevelCriteria.Level)
                                        continue;
                                if (minLevelWithLevelCriteria != null)
                                    if (minLevelWithLevelCriteria.Level > hierarchyLevel.Level)
                                        continue;

                                // One level without readable fields aborts the whole search rather
                                // than just being skipped.
                                repository = GetRepositoryCached(hService, itemLevel.RepositoryID);
                                acRepListOfLevel = hService.GetRepositoryFields4User(itemLevel.RepositoryID, User.Id, ReposistoryFieldAcl.Read);
                                if (acRepListOfLevel.Count == 0)
                                {
                                    statusString = "0003 - YETKI";
                                    throw new Exception("Kullanicininin bu repositorydeki tablolari gormesine yetkisi yoktur!");
                                }
                                // All subqueries share cmdParams, so the single list passed to the
                                // scope query carries the parameters of every level.
                                string levelQuery = BuildSearchQuery(itemUri, itemLevel, gotoItem, sc, maxRestrictedDocLevel,
                                    repository, acRepListOfLevel, cmdParams, true, itemLevel.LevelID, false, itemLevel, getFormattedTable, false);

                                // The first subquery starts the chain and later ones are joined
                                // with UNION; two levels give "(SELECT * FROM (q1) the_data) UNION
                                // (SELECT * FROM (q2) the_data)".
                                if (index == 0)
                                    foreignKeys = foreignKeys + "(SELECT * FROM (" +
                                                            levelQuery + ") the_data)";
                                else
                                    foreignKeys = foreignKeys + " UNION (SELECT * FROM (" +
                                                            levelQuery + ") the_data)";
                                index++;
                            }
                        }
                        // Only the HIERARCHY_PATH_CASE column of the union is selected for the
                        // scope lookup.
                        foreignKeys = "SELECT HIERARCHY_PATH_CASE FROM (" + foreignKeys + ") dummy_table_name";
                        // The returned value is compared with LevelID below; 0 is taken to mean no
                        // level matched.
                        int tranID = DataAccess.GetItemForHierarchyScope(currentUser, foreignKeys, cmdParams);

                        if (tranID != 0)
                        {
                            // The level whose LevelID equals the returned ID becomes itemLevel and
                            // the starting maxHierarchyLevelFound.
                            foreach (HierarchyLevel l in levels)
                            {
                                if (l.LevelID == tranID)
                                {
                                    itemLevel = l;
                                    maxHierarchyLevelFound = l;
                                    break;
                                }
                            }
                            // If no level has that ID, itemLevel keeps the last level from the
                            // loop and maxHierarchyLevelFound falls back to it.
                            acRepListOfLevel = hService.GetRepositoryFields4User(itemLevel.RepositoryID, User.Id, ReposistoryFieldAcl.Read);
                            if (maxHierarchyLevelFound == null || maxHierarchyLevelFound.Level < itemLevel.Level)
                                maxHierarchyLevelFound = itemLevel;
                            repository = GetRepositoryCached(hService, maxHierarchyLevelFound.RepositoryID);
                            // A fresh list, since the union's parameters belong to the scope query
                            // and not to the rebuilt single-level query.
                            cmdParams = new List<CmdParameterInfo>();
                            foreignKeys = BuildSearchQuery(itemUri, itemLevel, gotoItem, sc, maxRestrictedDocLevel,
                                repository, acRepListOfLevel, cmdParams, false, 0, true, maxHierarchyLevelFound, getFormattedTable, true);
                            // The final parameters are recorded only when a traceInfo was passed.
                            traceInfo?.Set("", cmdParams);
                        }
                        else // APAMWP-3268
                        {
                            // No level matched: the query is replaced by one that returns no rows
                            // for the configured database type.
                            cmdParams = new List<CmdParameterInfo>();
                            if (ConfigurationFileManager.NorneniaDbType == DatabaseType.MSSQL)
                            {
                                // Every join condition and the WHERE clause is 0 = 1, so this
                                // query yields no rows and no item is returned.
                                foreignKeys = @"SELECT RefColumns.* FROM AVCARCHV ARCHIVE
                                                            INNER JOIN AVCRPCAN CAND ON (0 = 1)
                                                            INNER JOIN AVCRPCRF REPEREF on (REPEREF.RCF_ID = ARCHIVE.ARC_RCF_ID)
                                                            LEFT OUTER JOIN AVCLVLCR LEVELCOND ON (LEVELCOND.LCR_RPV_ID = REPEREF.RCF_ID)
                                                            LEFT OUTER JOIN AVCMERCF MASTER ON (MASTER.MRF_RPV_ID = CAND.RPV_ID AND 0 = 1)
                                                            LEFT OUTER JOIN AVCLVLFM LEVELFIELD ON (0 = 1)
                                                            INNER JOIN AVCRPFLD REFCOLUMN 
                                                                INNER JOIN AVCRPVRF REFTABLE on (REFTABLE.RPV_ID = REFCOLUMN.FLD_RPV_ID)
                                                                LEFT JOIN AVCENTRF1 ENTRY ON (ENTRY.ETR_ID = -1)
                                                            on (0 = 1)
                                                            WHERE 0 = 1";
                            }
                            else if (ConfigurationFileManager.NorneniaDbType.IsOracle())
                            {
                                // For any other database type foreignKeys keeps the scope query
                                // text built above.
                                foreignKeys = ResourceStrings.StringDecoder.ReadString(8017);
                            }
                        }
                        #endregion APAMWP-3268   
                        #endregion  APAMWP-2793
                    }
                    // Any failure while filling or shaping the table sets "0004 - DB EXCEPTION"
                    // and is rethrown to the outer catch, which logs it again.
                    try
                    {
                        // One row is requested (two for a goto lookup, so further matches can be
                        // detected), starting at row 1, into a table named after the level's full
                        // table name; the lookups below depend on that name.
                        DataAccess.FillResultDataSet(User, foreignKeys, itemLevel.FullTableName, cmdParams, true, 1, gotoItem ? 2 : 1, ds);
                        // When no table of that name was filled, dTable1 is null and the DataSet
                        // is returned without any of the properties below.
                        DataTable dTable1 = ds.Tables[itemLevel.FullTableName];
                        if (dTable1 != null)
                        {
                            if (gotoItem)
                            {
                                // A second row means more than one match: only the first row is
                                // kept in a copy with the same schema, which replaces the original
                                // under the same name, and moreItemsFound is set.
                                if (dTable1.Rows.Count > 1)
                                {
                                    DataTable dataTable2 = dTable1.Clone();
                                    dataTable2.Rows.Add(dTable1.Rows[0].ItemArray);
                                    ds.Tables.Remove(itemLevel.FullTableName);
                                    ds.Tables.Add(dataTable2);
                                    dTable1 = ds.Tables[itemLevel.FullTableName];
                                    moreItemsFound = true;
                                }

                                // One level page is added to the incoming URI for each step of
                                // itemLevel's depth before its primary keys are filled in.
                                for (int i = 0; i < itemLevel.Level; i++)
                                    itemUri.AddNewLevelPage();

                                if (dTable1.Rows.Count != 0)
                                {
                                    // The first row's primary key values go into itemUri as
                                    // name/value pairs; HIERARCHY_PATH is read and dropped on the
                                    // first key, so later keys find the column gone, and it stays
                                    // null when getFormattedTable is true or the column is absent.
                                    foreach (RepositoryField rField in itemLevel.PrimaryKeys)
                                    {
                                        itemUri.PrimaryKeys.Add(new NameValueString(rField.ColumnName, dTable1.Rows[0][(rField.ColumnName)].ToString()));
                                        if (!getFormattedTable && dTable1.Columns.Contains("HIERARCHY_PATH"))
                                        {
                                            hierarchyPath = dTable1.Rows[0]["HIERARCHY_PATH"].ToString();
                                            dTable1.Columns.Remove("HIERARCHY_PATH");
                                        }
                                    }
                                }
                                // The URI is rebuilt from its root URL plus the returned path; a
                                // null hierarchyPath concatenates as empty, leaving just the root
                                // URL.
                                string tmpSystemUrl = itemUri.RootUrl;
                                itemUri = new ItemURI(tmpSystemUrl + hierarchyPath);

                                // The full item URI is stored before the level pages are stripped
                                // from itemUri again.
                                dTable1.ExtendedProperties.Add(NorneniaProperties.HIERARCHY_URI, itemUri.Url);

                                for (int i = 0; i < itemLevel.Level; i++)
                                    itemUri.RemoveLastLevelPage();
                            }
                            // Only the first primary key column becomes the table key, even for a
                            // repository with several key fields.
                            dTable1.PrimaryKey = new DataColumn[] { dTable1.Columns[itemLevel.Repository.FirstPrimaryKey.ColumnName] };
                            TableInfo.From(dTable1).RepositoryID = itemLevel.RepositoryID;
                            // The document URI has the form archive/hierarchyId/levelId, e.g.
                            // "A/5/12" for archive A, hierarchy 5, level 12.
                            string tableinfo = repository.archive + "/" + itemUri.HierarchyID + "/" + itemLevel.LevelID;
                            dTable1.ExtendedProperties.Add(NorneniaProperties.HIERARCHY_DOC_URI, tableinfo);
                            dTable1.ExtendedProperties.Add(NorneniaProperties.HIERARCHY_FK, itemLevel.ForeignKey);
                            dTable1.ExtendedProperties.Add(NorneniaProperties.ARCHIVE, repository.archive);
                            dTable1.ExtendedProperties.Add(NorneniaProperties.REPOSITORY, repository.repositoryName);
                            dTable1.ExtendedProperties.Add(NorneniaProperties.REPOSITORY_PERMISSION, repository.permissionTableName);

                            // RowIDForSort and CandidateRowID move from columns into table
                            // properties: from the first row when one exists (CandidateRowID 1
                            // only when not DBNull), otherwise "-1" and 0; CandidateRowID is
                            // expected whenever RowIDForSort is present.
                            if (dTable1.Columns.Contains("RowIDForSort"))
                            {
                                if (dTable1.Rows.Count > 0)
                                {
                                    dTable1.ExtendedProperties.Add("RowIDForSort", dTable1.Rows[0]["RowIDForSort"].ToString());
                                    if (!(dTable1.Rows[0]["CandidateRowID"] is DBNull))
                                        dTable1.ExtendedProperties.Add("CandidateRowID", 1);
                                }
                                else
                                {
                                    dTable1.ExtendedProperties.Add("RowIDForSort", "-1");
                                    dTable1.ExtendedProperties.Add("CandidateRowID", 0);
                                }
                                dTable1.Columns.Remove("RowIDForSort");
                                dTable1.Columns.Remove("CandidateRowID");
                                // Marks all rows, including one copied in by the goto branch, as
                                // unchanged after the column removals.
                                ds.AcceptChanges();
                            }
                            // The key column is flagged numeric for integer types on any database
                            // and for Numeric only on MSSQL.
                            FieldType keyType = itemLevel.Repository.FirstPrimaryKey.DataType;
                            if ((ConfigurationFileManager.NorneniaDbType == DatabaseType.MSSQL && keyType == FieldType.Numeric)
                                || keyType == FieldType.Integer
                                || keyType == FieldType.SmallInt
                                || keyType == FieldType.BigInt)
                            {
                                if (dTable1.Columns.Contains(itemLevel.Repository.FirstPrimaryKey.ColumnName))
                                    dTable1.Columns[itemLevel.Repository.FirstPrimaryKey.ColumnName].ExtendedProperties[NorneniaProperties.NUMERIC] = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        statusString = "0004 - DB EXCEPTION";
                        throw;
                    }
                }
                else
                {
                    // Root case: a table named "hierarchy" with one column and one row holding the
                    // hierarchy's name, tagged with a document URI under the system archive.
                    DataTable dt1 = new DataTable("hierarchy");
                    DataColumn dc = dt1.Columns.Add("hierarchyName");
                    DataRow dRow1 = dt1.NewRow();
                    dRow1[0] = hierarchy.hierarchyName;
                    dt1.Rows.Add(dRow1);
                    string systemUrl = ConfigurationFileManager.SystemArchive + "/10002";
                    dt1.ExtendedProperties.Add(NorneniaProperties.HIERARCHY_DOC_URI, systemUrl);
                    ds.Tables.Add(dt1);
                }
            }
            catch (Exception e)
            {
                // Every exception, including the permission and database ones above, is logged
                // here and rethrown unchanged with its original stack.
                logger.Error("SearchEngineModule EXCEPTION: " + e.ToString());
                logger.Error("@Seacher.SearchOnItemLevel(0-1) Archive:" + ToString());
                throw;
            }

            // Elapsed time since the start of the call, for the closing debug line.
            timespan = DateTime.Now - dt;

            // The time is written as its minutes, seconds and milliseconds components followed by
            // the final item URL.
            Logger.Log.Debug("SearchEngine.GetItem.End:" + timespan.Minutes.ToString() + ":" + timespan.Seconds.ToString() + ":" + timespan.Milliseconds.ToString() + ":" + itemUri.Url);

            return ds;
        }
    }
}
