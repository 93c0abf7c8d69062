/*
 * Builds SQL text for a hierarchy-level search and loads one page of results into a DataSet, with
 * paging links stored on the result table. BuildSearchCondition produces a SELECT statement and
 * adds the matching entries to the caller's parameter list, which later data-access calls bind.
 * BuildPermissionJoin and BuildSelectColumns produce join text and a trailing " option (fast n)"
 * hint followed by a column list. FillPagedResults wraps a query in a row window, runs it through
 * DataAccess, counts rows to resolve last-page requests, and writes record counts and
 * first/previous/next/last URLs into the table's extended properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Web;
using wpcommon;
using workplace.searchboxmodule;
using Nornenia;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms.Search;
using HierarchyCommon;
using HierarchyModule;

namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>
        /// Both paths add to cmdParameters: one entry per matched form field, or a single
        /// primary-key entry. The caller must bind that list with the returned SQL.
        /// </summary>
        private string BuildSearchCondition(HierarchyLevel level,
            string structTable,
            List<CmdParameterInfo> cmdParameters,
            List<SearchParam> searchParams,
            bool isFormSearch)
        {
            string whereClause = string.Empty;
            if (isFormSearch)
            {
                // Form controls are looked up by the item's URI string and the supplied search
                // parameters. Only the fields returned here can add conditions.
                IEnumerable<IFormSearchField> formSearchFields = GetFormControlsForSearchParamsWithData(ItemURI.ToString(), searchParams, true);

                foreach (IFormSearchField field in formSearchFields)
                {

                    // Column names are compared in upper case, so a form field "name" matches a
                    // repository column "NAME". Fields with no matching column are skipped and add
                    // no parameter.
                    RepositoryField repositoryField = level.Repository.repositoryFieldList.FirstOrDefault(it => it.ColumnName.ToUpper() == field.ColumnName.ToUpper());

                    if (repositoryField != null)
                    {
                        // The AND separator is added only from the second matched field on, so the
                        // clause never starts with a dangling AND.
                        if (!String.IsNullOrEmpty(whereClause))
                            whereClause += AND;

                        whereClause += BuildSearchCondition(field, "", repositoryField.DataType, cmdParameters, LevelType.TABLE);

                        cmdParameters.Add(new CmdParameterInfo(field.ColumnName, repositoryField.DataType, field.Value));
                    }
                }
            }
            else
            {
                // With an Eid the key value is its DocID; otherwise it is the URI's first primary
                // key as a string. Both are typed as the integer field type.
                if (ItemURI.HasEid)
                    cmdParameters.Add(new CmdParameterInfo(level.Repository.FirstPrimaryKey.ColumnName,
                        FieldType.INEGER, ItemURI.Eid.DocID));
                else
                    cmdParameters.Add(new CmdParameterInfo(level.Repository.FirstPrimaryKey.ColumnName,
                        FieldType.INEGER, ItemURI.FirstPrimaryKeyAsString));
            }

            // A form search selects distinct primary keys so that rows matching several conditions
            // are listed once. If no form field matched, whereClause is empty and an always-true
            // condition is used so the statement stays valid.
            return string.Format(@"SELECT {0} FROM {1} WHERE {2}",
                (isFormSearch ?
                    ("DISTINCT " + level.Repository.FirstPrimaryKey.ColumnName) : ""),
                structTable,
                (isFormSearch ? (string.IsNullOrEmpty(whereClause) ? "1 = 1" : whereClause) :
                        (level.Repository.FirstPrimaryKey.ColumnName + " = "
                            + wpcommon.DBUtility.ParameterPrefix + level.Repository.FirstPrimaryKey.ColumnName + " ")));
        }

        /// <summary>
        /// currentPage is ref because it is rewritten when the last page is requested or when the
        /// requested page comes back empty. message is set to "Error getting records" before a
        /// failure is rethrown.
        /// </summary>
        private void FillPagedResults(string queryString,
            string tableName,
            bool withoutHint,
            ref int currentPage, int pageSize,
            ItemURI itemURI,
            List<CmdParameterInfo> cmdParameters,
            out string message,
            string extendedInfo,
            DataSet dataSet,
            out bool hasMultiplePages,
            Repository repSeln, string whereClause, bool useInnerSelect)
        {

            hasMultiplePages = false;
            int maxPages = 0;
            message = "";

            HierarchyModule.Services hService = SearchEngineModule.GetHierarchyService();

            bool wantLastPage = currentPage == -1;
            int rowsInserted = 0;
            int records = 0;
            string queryString_FindMaxRows = queryString;
            try
            {
                // Windows are 1-based and one row wider than a page. For example, page 3 with
                // pageSize 10 gives min_rec 21 and max_rec 31.
                int min_rec = ((currentPage - 1) * pageSize) + 1;
                int max_rec = min_rec + pageSize;

                if (withoutHint)
                {
                    // Get a maximum of pageSize + additional 1 records. 
                    // First record fetched will be a dummy record to identify the row number for next record fetch.
                    if (wantLastPage)
                        max_rec = min_rec + 1;
                    queryString = WrapWithPaging(queryString, whereClause, min_rec, max_rec);
                }

                rowsInserted = DataAccess.FillResultDataSet(User, queryString
                , extendedInfo
                , cmdParameters, withoutHint, currentPage, pageSize, dataSet);

                // A single & is used, but both operands are plain booleans, so the result is the
                // same as &&.
                if (withoutHint & wantLastPage)
                {
                    // The first window lies at negative row numbers and fills no rows, so the
                    // count is always taken from the unwrapped query.
                    records = DataAccess.GetRowCount(User, queryString_FindMaxRows, cmdParameters);
                    // Pages are counted as pageSize - 1 rows each, which matches the one extra row
                    // fetched per window. For example, 25 records with pageSize 11 gives ceil(25 /
                    // 10) = 3 pages.
                    maxPages = Convert.ToInt32(Math.Ceiling(records / Convert.ToDouble((pageSize - 1))));

                    currentPage = maxPages;
                    // Continuing that example, page 3 gives min_rec (3 - 1) * 10 = 20 and max_rec
                    // 31. Math.Max keeps the start at 0 when no records exist and maxPages is 0.
                    min_rec = Math.Max(((currentPage - 1) * (pageSize - 1)), 0);
                    max_rec = min_rec + pageSize;
                    queryString = WrapWithPaging(queryString_FindMaxRows, whereClause, min_rec, max_rec);
                    queryString += repSeln.ExtendedProperty.SQLHint;

                    rowsInserted = DataAccess.FillResultDataSet(User, queryString
                    , extendedInfo
                    , cmdParameters, withoutHint, currentPage, pageSize, dataSet);
                }
                // An empty page past the first is treated as overshoot, and the fill is repeated
                // with the page number lowered by one.
                if (rowsInserted == 0 && currentPage > 1)
                {
                    currentPage = currentPage - 1;
                    rowsInserted = DataAccess.FillResultDataSet(User, queryString
                     , extendedInfo
                     , cmdParameters, withoutHint, currentPage, pageSize, dataSet);
                }
            }
            catch (Exception)
            {
                message = "Error getting records";
                throw;
            }

            // The result table is the one named by extendedInfo. If the DataSet has no such table,
            // no counts or links are written.
            DataTable table1 = dataSet.Tables[extendedInfo];
            if (table1 != null)
            {

                if (rowsInserted > 0)
                {
                    // With the wrapped query the table holds only one window, so the total comes
                    // from counting the unwrapped query. Otherwise the table holds every row.
                    if (withoutHint)
                        records = DataAccess.GetRowCount(User, queryString_FindMaxRows, cmdParameters);
                    else
                        records = table1.Rows.Count;
                }
                // find out the last Page
                maxPages = Convert.ToInt32(Math.Ceiling(records / Convert.ToDouble((pageSize - 1))));
                if (wantLastPage)
                {
                    currentPage = maxPages;
                }
                // Set ItemURI for different pages and then add it to DataSet.ExtendedProperties
                ItemURI newURI = new ItemURI(itemURI.Url);
                table1.ExtendedProperties["CURRENT_URL"] = newURI.Url;
                table1.ExtendedProperties["RECORDS"] = records;

                int firstCutPoint = 0;
                if (repSeln.repositoryObjectType == RepositoryObjectType.EXTERNALREPOSITORY
                            || repSeln.repositoryObjectType == RepositoryObjectType.INTERNALREPOSITORY)
                {
                    // Internal and external repositories use the folder page size as the row
                    // limit. All other repository types use PageSize.
                    firstCutPoint = FolderPageSize;
                }
                else
                {
                    firstCutPoint = PageSize;
                }
                if ((rowsInserted > firstCutPoint) || maxPages > 1)

                {
                    if (withoutHint && rowsInserted > firstCutPoint)
                    {
                        // The last row is the extra row fetched past the page. AcceptChanges is
                        // required to actually remove it, because Delete only marks it.
                        table1.Rows[rowsInserted - 1].Delete();
                        table1.AcceptChanges();
                    }
                    hasMultiplePages = true;
                    // The Add call throws if the table already carries HAS_PAGES, so each table
                    // can pass through this method only once.
                    table1.ExtendedProperties.Add("HAS_PAGES", true);
                    //Check if its the last page
                    if (maxPages == 0)
                    {
                        // its the last page but sql server doesn't return 
                        if (useInnerSelect)
                            table1.ExtendedProperties["LAST_RECORD_SET"] = currentPage;
                        else
                            table1.ExtendedProperties["LAST_RECORD_SET"] = -1;
                    }
                    else
                    {
                        table1.ExtendedProperties["LAST_RECORD_SET"] = maxPages;
                    }
                }
                else
                {
                    table1.ExtendedProperties["LAST_RECORD_SET"] = -1;
                }

                // The same newURI object is mutated for each link. Each Url is read right after
                // its KidPage is set.
                newURI.KidPage = 1;
                table1.ExtendedProperties["FIRST_RECORD_SET"] = newURI.Url;

                newURI.KidPage = (currentPage > 1) ? currentPage - 1 : 1;
                table1.ExtendedProperties["PREVIOUS_RECORD_SET"] = newURI.Url;
                // With inner-select paging, the Next link stays on the last page. For example,
                // page 3 of 3 links Next to 3, while page 2 of 3 links to 3 as currentPage + 1.
                if ((useInnerSelect && currentPage == maxPages) || wantLastPage)
                    newURI.KidPage = maxPages;
                else
                    newURI.KidPage = hasMultiplePages ? currentPage + 1 : currentPage;
                table1.ExtendedProperties["NEXT_RECORD_SET"] = newURI.Url;

                // The URL with KidPage -1 replaces the page number stored above. -1 is the value
                // this method treats as a request for the last page.
                newURI.KidPage = -1;
                table1.ExtendedProperties["LAST_RECORD_SET"] = newURI.Url;
                table1.ExtendedProperties["NAGNAV_CURRENT"] = "Screen";
            }
        }

        /// <summary>
        /// Returns join text to append to the search FROM clause, or an empty string when no
        /// permission join is made.
        /// </summary>
        private string BuildPermissionJoin(HierarchyLevel level,
            Repository repSeln,
            bool forceCompleteSecurity)
        {
            // check if its a repository with _perm column. No need to do anything in that case
            if (repSeln.AclIdColumnExists)
            {
                // create a join with the perm table only if the perm has a valid structro for SQL processing
                if (repSeln.SecurityMode == RepositorySecurityMode.NONE)
                {
                    // No join is made when the repository has its own ACL id column and the
                    // security mode is NONE.
                    return "";
                }
            }

            // If group Ids preprocessed. The join with the preprocessed GIDS table should be made 
            // only for the first level.
            if (forceCompleteSecurity || repSeln.ExtendedProperty.UseGroupIdInPreprocessedSearch)
            {
                if (repSeln.ExtendedProperty.UseGroupIdInPreprocessedSearch)
                {
                    if (repSeln.PreprocessedPermStructure.CustomColumns.Count > 1)
                    {
                        // Preprocessed group-id search allows at most one custom permission
                        // column. More than one column aborts the search.
                        throw new ApplicationException("For valid023 group ID search only by Group ID column is allowed. Please contact Administrator.");
                    }
                }
                return "";
            }

            // Construct the join with the perm table
            string additionalJoinClause = INNER_JOIN + repSeln.owner + "." + repSeln.permissionTableName
                + level.PermissionTableAlias + ON;

            // The NONE mode reaches this point only when the repository has no ACL id column.
            if (repSeln.SecurityMode == RepositorySecurityMode.NONE || repSeln.SecurityMode == RepositorySecurityMode.LoginGroupIdLinks)
            {
                additionalJoinClause += level.LevelName + "." + repSeln.FirstPrimaryKey.ColumnName
                    + " = " + level.PermissionTableAlias + "." + repSeln.FirstPrimaryKey.ColumnName + " ";
            }
            else if (repSeln.SecurityMode == RepositorySecurityMode.CustomColumns)
            {
                // Join with the custom colums other than the primary key
                for (int i = 0; i < repSeln.PreprocessedPermStructure.CustomColumns.Count; i++)
                {
                    // Custom columns are joined pairwise and joined by AND. For columns A and B
                    // the result is "level.A = alias.A AND level.B = alias.B".
                    if (i > 0)
                    {
                        additionalJoinClause += AND;
                    }
                    additionalJoinClause += level.LevelName + "." + repSeln.PreprocessedPermStructure.CustomColumns[i]
                        + " = " + level.PermissionTableAlias + "." + repSeln.PreprocessedPermStructure.CustomColumns[i] + " ";
                }

            }
            return additionalJoinClause;
        }

        /// <summary>
        /// StringBuilder.Append returns the same builder, so every append accumulates in extraHint.
        /// For fields Id and Name with 50 rows, the result is " option (fast 50),ID,NAME".
        /// </summary>
        private string BuildSelectColumns(Repository repSeln, int maxOptRowsToDispForSrch)
        {
            if (maxOptRowsToDispForSrch == 0)
            {
                // A zero row count is turned into -1 before it is written into the fast hint.
                maxOptRowsToDispForSrch = -1;
            }

            // get the extra hint
            StringBuilder extraHint = new StringBuilder();
            StringBuilder extraHint1 = extraHint.Append(string.Format(@" option (fast {0})", maxOptRowsToDispForSrch));

            foreach (RepositoryField field in repSeln.repositoryFieldList)
            {
                string column = field.ColumnName.ToUpper();
                // Column names are compared after upper-casing, so CHECKED_OUT_BY is left out of
                // the list whatever its stored case.
                if (!string.Equals(column, "CHECKED_OUT_BY"))
                {
                    StringBuilder extraHintCols = extraHint.Append("," + column);
                }
            }

            return extraHint.ToString();
        }

    }
}
