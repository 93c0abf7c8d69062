/*
 * Builds the SQL text for a search below a hierarchy item and adds any bind values it needs to the
 * caller's sqlParameters list. Without AdvancedSearch it selects the item that the uri points to.
 * That query carries the ancestor caption columns, a security filter, a permission join that
 * depends on the repository's security mode, and one equality per primary key with a matching
 * bound parameter. With AdvancedSearch it turns each non-fulltext form field into a condition and
 * collects the extra document-level tables and join conditions, then hands these to BuildItemQuery
 * for the final statement. The method also sets the ItemFields member as it goes, and any
 * exception is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using App.Common;
using HierarchyCommon;
using HierarchyModule;
using Nornenia.API;
using Nornenia.DB;
using Nornenia.Forms.Search;
using SearchBoxCommon;
using wpcommon;

namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>
        /// Creates the SQL Statement.
        /// </summary>
        /// <param name="uri">the uri to search in</param>
        /// <param name="level">the hierarchylevel of the uri to search in</param>
        /// <param name="AdvancedSearch">if we search from the advanced search page</param>
        /// <param name="searchContent">the searchcontents</param>
        /// <param name="documentLevel">the documentLevel for our search</param>
        /// <param name="repository">the repository of our searchLevel</param>
        /// <param name="fields">the columns we want to select</param>
        /// <param name="recursive">is it a recursive search</param>
        /// <param name="numberResults">the number of results we want to limit to</param>
        /// <param name="showRefiner">whether we're showing the refiner</param>
        /// <param name="testEmptyResult">whether to test for empty result from a datagrid search</param>
        /// <returns>the statement</returns>
        private string BuildSearchQuery(ItemURI uri, HierarchyLevel level, bool AdvancedSearch, SearchContent searchContent, HierarchyLevel documentLevel, Repository repository, RepositoryFieldList fields, List<CmdParameterInfo> sqlParameters, bool recursive, int numberResults, bool showRefiner, HierarchyLevel urilevel, bool PerformPreSelect, bool testEmptyResult)
        {
            DataSet ds = new DataSet();
            var statement = "";

            // dummy is the out value of the desktop lookup, and it is passed on to the security
            // filter builders later. A value of -1 forces isInFolder to false, whatever the lookup
            // returned.
            int dummy;
            bool isInFolder = DataAccess.IsUrlOnDesktop(uri.Url, User.Id, out dummy);
            if (dummy == -1)
            {
                isInFolder = false;
            }

            try
            {
                HierarchyModule.Services HService = SearchEngineModule.GetHierarchyService();

                var strFields = "";

                // In the non-recursive case the select list holds the requested fields qualified
                // by the level name, and the level's first primary key is always included. For
                // example, an empty field list gives "Lvl.Id", and "Lvl.Name" becomes "Lvl.Name,
                // Lvl.Id".
                if (!recursive)
                {
                    strFields = fields.GetFieldsSQLSelectClause(level.LevelName);

                    if (!fields.Contains(level.Repository.FirstPrimaryKey.ColumnName))
                    {
                        strFields = (strFields == "")? level.LevelName + @"." + level.Repository.FirstPrimaryKey.ColumnName 
                                                     : strFields + ", " + level.LevelName + @"." + level.Repository.FirstPrimaryKey.ColumnName;
                    }
                }
                else
                {
                    // In the recursive case the select list is a row-limiting prefix followed by
                    // numberResults and a fixed string read from StringDecoder.
                    strFields = DBUtility.Top1 + numberResults.ToString() + StringDecoder.ReadString(8719);
                }

                // These two values stay null unless a non-advanced search runs on an External_Acl
                // repository. The advanced branch passes aclIdColumn on as null.
                string aclIdColumn = null;
                string aclIdTable = null;

                //Don't search the root node and there is no data to get
                if (!AdvancedSearch)
                {
                    if (repository.SecurityMode == RepositorySecurityMode.External_Acl)
                    {
                        // This fills aclIdTable through the out parameter, and it does so even
                        // when the uri is the root.
                        aclIdColumn = GetAclRuleRestrictionCached(User.Id, HService, repository, level.LevelName, out aclIdTable);
                    }
                    // For a root uri nothing more is built, so the method returns an empty
                    // statement.
                    if (!uri.IsRoot)
                    {
                        string aclTable = "";

                        // This picks the table that holds the ACL id. A FollowAncestor level takes
                        // it from its ancestor level. In both cases the level's own name is used
                        // when its repository has an ACL id column, and the permission table alias
                        // is used otherwise.
                        if (level.Repository.SecurityMode == RepositorySecurityMode.FollowAncestor)
                        {
                            aclTable = ((HierarchyLevelInfo)level.AncestorLevel).Repository.AclIdColumnExists ? level.AncestorLevel.LevelName : level.AncestorLevel.PermissionTableAlias;
                        }
                        else
                        {
                            aclTable = level.Repository.AclIdColumnExists ? level.LevelName : level.PermissionTableAlias;
                        }

                        // The ItemFields member is assigned here, and the statements below,
                        // including the early return, read it.
                        ItemFields = BuildSecurityFilter(repository, strFields, isInFolder, PerformPreSelect, dummy, ", ", aclTable, aclIdTable);

                        HierarchyLevel pe = level;
                        string JoiningTables = "";

                        // This walks up through the parent levels until the service returns
                        // LevelID 0, and each ancestor adds its caption column twice. For parents
                        // A and B it gives "A.Cap,A.Cap, B.Cap,B.Cap, ". The trailing ", " lets
                        // ItemFields follow directly.
                        while ((pe = SearchEngineModule.GetHierarchyService().GetHierarchyLevel(uri.HierarchyID, pe.ParentLevelID)).LevelID != 0)
                        {
                            JoiningTables += pe.LevelName + "." + pe.ResultFormat.NodeCaptionColumnname + "," + pe.LevelName + "." + pe.ResultFormat.NodeCaptionColumnname + ", ";
                        }

                        // The repository's Oracle hint is used unless the document level's
                        // repository sets OverrideAncestorHint, in which case that repository's
                        // hint replaces it.
                        string oraHint = repository.ExtendedProperty.OracleHint;
                        if (documentLevel != null)
                        {
                            if (((HierarchyLevelInfo)documentLevel).Repository.ExtendedProperty.OverrideAncestorHint)
                            {
                                oraHint = ((HierarchyLevelInfo)documentLevel).Repository.ExtendedProperty.OracleHint;
                            }
                        }

                        // In pre-select mode the statement gets the Top1 prefix and the Rownum1
                        // suffix. On Oracle an " AND " is placed before Rownum1 so that it joins
                        // the inner join condition.
                        statement = "SELECT " + (PerformPreSelect ? DBUtility.Top1 : "") + oraHint + JoiningTables + ItemFields + ", " + level.InnerJoinTables + level.InnerJoinCondition + (PerformPreSelect ? (ConfigurationFileManager.NorneniaDbType.IsOracle() ? " AND " : "") + DBUtility.Rownum1 : "");

                        // The permission join is added only when the item is neither shared nor on
                        // the user's desktop folder.
                        if (!ItemURI.IsShare && !isInFolder)
                        {
                            if (repository.SecurityMode == RepositorySecurityMode.Normal || repository.SecurityMode == RepositorySecurityMode.DocRepository || repository.SecurityMode == RepositorySecurityMode.ReadWrite)
                            {
                                statement += BuildPermissionJoin(level, repository, false);
                            }
                            else if (repository.SecurityMode == RepositorySecurityMode.Dictionary)
                            {
                                // If a Dictionary repository gives no read rights, the method
                                // returns at once. The query it returns ends in 1=2, so it matches
                                // no rows and no parameters are added.
                                var readRights = GetRepositoryAccess(repository);
                                if (!readRights.ReadAllowed)
                                {
                                    statement = "SELECT " + DBUtility.Top1 + ItemFields + ", " + repository.fullTableName +
                                                " as " + level.LevelName + " AND " +
                                                DBUtility.Rownum1 + (ConfigurationFileManager.NorneniaDbType.IsOracle() ? " AND " : "") + "1=2";

                                    return statement;
                                }
                            }
                        }

                        statement += " AND ";


                        // In normal mode every primary key gets an equality against a named bind
                        // parameter. Each condition ends with " AND ", and 1=1 closes the list.
                        // Pre-select mode uses 1=1 alone and binds nothing.
                        if (!PerformPreSelect)
                        {
                            foreach (RepositoryField field in level.PrimaryKeys)
                            {
                                statement += level.LevelName + "." + field.ColumnName + string.Format(" = {0}{1} AND ", DBUtility.ParameterPrefix, field.ColumnName);

                            }
                            statement += " 1=1 ";
                        }
                        else
                        {
                            statement += " 1=1 ";
                        }
                        // This binds one value for each primary key of the uri, under the same
                        // column name that the conditions above use as the parameter name. A level
                        // with a single key takes that key whatever the element is named. With
                        // several keys the element name must match a column, and an unmatched name
                        // throws.
                        if (!PerformPreSelect)
                        {
                            List<NameValueEx> SearchUriElements = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(uri, false, true, false);
                            foreach (var Element in SearchUriElements)
                            {
                                RepositoryField primaryKey = null;
                                if (level.PrimaryKeys.Count == 1)
                                {
                                    primaryKey = level.PrimaryKeys[0];
                                }
                                else
                                {
                                    primaryKey = level.PrimaryKeys.FirstOrDefault(field => field.ColumnName == Element.Name);
                                }
                                if (primaryKey == null)
                                {
                                    throw new ApplicationException("Cannot find PrimaryKey on level by column name: " + ItemURI);
                                }
                                sqlParameters.Add(new CmdParameterInfo(primaryKey.ColumnName, primaryKey.DataType, Element.Value));

                            }
                        }

                    }
                }
                else
                {
                    // The advanced search builds three things: whereClause lists extra tables,
                    // joinTableCondition lists join pairs, and joinedTableAliases records level
                    // names that are already joined so that none is joined twice.
                    var searchForm = GetFormControlsFromSearchContent(searchContent.searchForm);

                    string whereClause = "";
                    IList<string> joinedTables = new List<string>();
                    string joinTableCondition = "";
                    StringCollection joinedTableAliases = new StringCollection();

                    if (documentLevel != null)
                    {
                        // For recursive or refiner searches, the given document level is replaced
                        // by the first entry of level.DocumentLevels.
                        if (recursive || showRefiner)
                        {
                            foreach (var docLevel in level.DocumentLevels)
                            {
                                documentLevel = docLevel.Value.HierarchyLevel;
                                break;
                            }
                        }

                        // The document table is aliased by LevelID and its description table by
                        // LevelName. The join condition is built against the parent level's first
                        // primary key, with "#" separating its two halves.
                        whereClause = documentLevel.FullTableName + " as " + documentLevel.LevelID + ", " + documentLevel.Repository.fullDescTableName + " as " + documentLevel.LevelName;

                        var searchPath = HService.GetHierarchyLevel(uri.HierarchyID, documentLevel.ParentLevelID);
                        joinTableCondition = " as " + documentLevel.LevelID + "." + documentLevel.LevelName + "=" + documentLevel.LevelID + "." + searchPath.Repository.FirstPrimaryKey.ColumnName + "#" + searchPath.LevelName + "." + searchPath.Repository.FirstPrimaryKey.ColumnName;
                        joinedTableAliases.Add(documentLevel.LevelName);
                    }

                    string searchCondition = "";

                    bool isFstSearchField = true;
                    // Only fields that pass the level check contribute, and conditions are joined
                    // with " AND " starting from the second one added.
                    foreach (IFormSearchField input in searchForm.searchFormControls)
                    {
                        var formlevel = HService.GetHierarchyLevel(uri.HierarchyID, input.LevelId);
                        int levelNumber = formlevel.Level;
                        // A document level is counted one lower, so it compares as the record
                        // level it hangs under.
                        if (formlevel.LevelType == LevelType.Document) levelNumber--;
                        
                        //Why level.Level >= formlevel.Level
                        //if the search level is a higher node than the form field level then we can be sure that the item with this form field were 
                        //not in the selected search levelresult and won't do a search for this field.
                        if (levelNumber <= level.Level || ((input.SearchFieldRange != SearchFieldRange.OneSpecificLevel &&
                             input.SearchFieldRange != SearchFieldRange.RecordBelow)))
                        {

                            // Fulltext fields add nothing to searchCondition here. The whole
                            // searchForm still goes to BuildItemQuery.
                            if (!input.IsFulltextField())
                            {
                                if (!isFstSearchField)
                                {
                                    searchCondition += " AND ";
                                }

                                if (input.SearchFieldRange == SearchFieldRange.OneSpecificLevel || input.SearchFieldRange == SearchFieldRange.RecordBelow)
                                {
                                    // A OneSpecificLevel or RecordBelow field on a document level
                                    // that is not yet joined adds its two tables and a join to its
                                    // parent level. The first one starts the lists and later ones
                                    // are appended after ", ".
                                    if (formlevel.LevelType == LevelType.Document && !joinedTableAliases.Contains(formlevel.LevelName))
                                    {
                                        var join = HierarchyModule.HierarchyModule.GetServices().GetParentHierarchyLevel(level.HierarchyID, input.LevelId);

                                        if (whereClause == "")
                                        {
                                            whereClause = formlevel.FullTableName + " as " + formlevel.LevelID + ", " + formlevel.Repository.fullDescTableName + " as " + formlevel.LevelName;

                                        }
                                        else
                                        {
                                            whereClause += ", " + formlevel.FullTableName + " as " + formlevel.LevelID + ", " + formlevel.Repository.fullDescTableName + " as " + formlevel.LevelName;
                                        }
                                        if (joinTableCondition == "")
                                            joinTableCondition = " as " + formlevel.LevelID + "." + formlevel.LevelName + "=" + formlevel.LevelID + "." + join.Repository.FirstPrimaryKey.ColumnName + "#" + join.LevelName + "." + join.Repository.FirstPrimaryKey.ColumnName;
                                        else
                                            joinTableCondition += ", " + formlevel.LevelID + "." + formlevel.LevelName + "=" + formlevel.LevelID + "." + join.Repository.FirstPrimaryKey.ColumnName + "#" + join.LevelName + "." + join.Repository.FirstPrimaryKey.ColumnName;


                                        int dic = joinedTableAliases.Add(formlevel.LevelName);
                                    }
                                }
                                else if (input.SearchFieldRange == SearchFieldRange.DocumentsBelow)
                                {
                                    // For DocumentsBelow fields the condition targets a different
                                    // level. A document field uses the last entry of
                                    // level.DocumentLevels, because the loop has no break. Any
                                    // other field uses the search level itself.
                                    if (formlevel.LevelType == LevelType.Document)
                                    {
                                        foreach (var docLevel in level.DocumentLevels)
                                        {
                                            formlevel = docLevel.Value.HierarchyLevel;
                                        }
                                    }
                                    else
                                    {
                                        formlevel = level;
                                    }


                                }

                                // RecordBelow conditions are built from the user name and the
                                // level name. All other ranges go through
                                // CreateSQLConditionForContent, which receives sqlParameters.
                                if (input.SearchFieldRange == SearchFieldRange.RecordBelow)
                                {
                                     searchCondition += CreateSQLConditionForRecordBelow(User.Name, input, formlevel.LevelName);
                                }
                                else
                                {
                                    searchCondition += CreateSQLConditionForContent(uri, input, formlevel, sqlParameters);
                                }

                                isFstSearchField = false;
                            }
                        }
                    }



                    // BuildItemQuery assembles the final advanced statement from the parts
                    // gathered above, together with the security values and the pre-select and
                    // empty-result flags.
                    statement = BuildItemQuery(searchContent, repository, urilevel, strFields, PerformPreSelect, aclIdTable, level, joinTableCondition, whereClause, recursive, searchForm, searchCondition, uri, aclIdColumn, isInFolder, dummy, documentLevel, testEmptyResult, sqlParameters);
                }


            }
            catch (Exception ex)
            {
                // The full exception and the caller's string form are logged, and the bare throw
                // keeps the original stack trace for the caller.
                logger.Error("Error in createSQLStatement: " + ex.ToString());
                logger.Error("Called from:" + this.ToString());
                throw;
            }

            return statement;
        }


    }
}
