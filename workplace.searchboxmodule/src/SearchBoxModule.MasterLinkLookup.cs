/*
 * Reads the rows of a master table joined with a link table and returns each row as a
 * case-insensitive dictionary of column name to value. LookupGetMasterLinkRows first resolves both
 * repositories. It checks that both are tables and that the link one has a link field. It then
 * builds an inner select over both tables' columns, optionally restricted to one link value and to
 * filter words matched with LIKE. SetCommandTextWithPaging on the same command that holds the
 * parameters wraps this in an outer query with a column list, a sort clause and a row range. The
 * connection, command and reader are disposed when the method returns or throws.
 */
using HierarchyCommon;
using HierarchyModule;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using wpcommon;
using wpcommon.communication;
using static wpcommon.MessageTypeConstants.Administration;
using static wpcommon.MessageTypeConstants.Archive;
using static wpcommon.MessageTypeConstants.Attributes;
using static wpcommon.MessageTypeConstants.Base;
using static wpcommon.MessageTypeConstants.DataArchive;
using static wpcommon.MessageTypeConstants.DMSAccessControl;
using static wpcommon.MessageTypeConstants.EDMSAccessControl;
using static wpcommon.MessageTypeConstants.File;
using static wpcommon.MessageTypeConstants.Folder;
using static wpcommon.MessageTypeConstants.LookupModule;
using static wpcommon.MessageTypeConstants.PDF;
using static wpcommon.MessageTypeConstants.Reporting;
using static wpcommon.MessageTypeConstants.Search;
using static wpcommon.MessageTypeConstants.Security;
using static wpcommon.MessageTypeConstants.Workflow;
using static wpcommon.MessageTypeConstants.Workspace;
using static wpcommon.MessageTypeConstants.WPFramework;
using static wpcommon.MessageTypeConstants.WPFrameworkCached;

namespace workplace.searchboxmodule
{
    public partial class SearchBoxModule : IModuleProcessing, IModuleModel
    {
        /// <exception cref="ApplicationException"></exception>
        public List<Dictionary<string, object>> LookupGetMasterLinkRows(int masterRepID, int linkRepID, string linkRepValue, LookupOptions lookupOptions)
        {
            // The filter text drives both the extra key column and the LIKE conditions built
            // below; a null or empty string skips both.
            bool filterStringExists = !string.IsNullOrEmpty(lookupOptions.FilterString);
            List<Dictionary<string, object>> returnList = new List<Dictionary<string, object>>();
            Repository masterRep = HierarchyModule.HierarchyModule.GetServices().GetRepository(masterRepID, false);
            Repository linkRep = HierarchyModule.HierarchyModule.GetServices().GetRepository(linkRepID, false);

            // Only table repositories are supported; the master is checked first, and the message
            // is formatted with the failing repository ID.
            if (masterRep.repositoryObjectType != RepositoryObjectType.Table)
            {
                throw new ApplicationException(string.Format(WPSharedStrings.TYPE_REP_IS_NOT_SUPPORTED, masterRepID));
            }
            if (linkRep.repositoryObjectType != RepositoryObjectType.Table)
            {
                throw new ApplicationException(string.Format(WPSharedStrings.TYPE_REP_IS_NOT_SUPPORTED, linkRepID));
            }

            // The first field flagged as a link is the one compared with linkRepValue below, and
            // its DbType and DataLength type that parameter.
            RepositoryField linkRepField = linkRep.repositoryFieldList.FirstOrDefault(f => f.isLink);
            if (linkRepField == null)
            {
                throw new ApplicationException(string.Format(WPSharedStrings.REP_HAS_NO_LINK_FIELD, linkRepID));
            }

            // Master fields whose names equal these parameter-name constants are left out of the
            // master column list; link fields are not filtered this way.
            string[] paramNames = new string[] { Params.ROW_LINK_START, Params.ROW_NUM_START, Params.ROW_NUM_SEPARATOR };
            using (NorneniaDBConnection NorneniaDataSource = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbCommand cmd = NorneniaDataSource.CreateCommand())
                {
                    // do a fake paging to get the columns for Oracle (ensures alias names)
                    IEnumerable<string> masterCols = masterRep.repositoryFieldList.Where(f => !paramNames.Contains(f.fieldName))
                        .Select(f => f.TableAndColumnName(cmd));
                    // linkCols starts with the same master columns as masterCols and then gains
                    // every link field; its order and names later decide how reader columns are
                    // read back.
                    List<string> linkCols = masterRep.repositoryFieldList.Where(f => !paramNames.Contains(f.fieldName))
                        .Select(f => f.TableAndColumnName(cmd)).ToList();

                    IEnumerable<string> linkRows = linkRep.repositoryFieldList.Select(f => f.TableAndColumnName(cmd));
                    List<string> linkRowsVal = linkRep.repositoryFieldList.Select(f => f.TableAndColumnName(cmd)).ToList();
                    linkCols.AddRange(linkRowsVal);
                    // repFieldsCommaList feeds the inner query built in sbCond, and
                    // repFieldsCommaListValue becomes the outer column list; both put master
                    // columns first and link columns second, so reader index i lines up with
                    // linkCols[i].
                    string repFieldsCommaList = string.Join(StringSeparators.SEPARATOR_COMMA, linkCols);
                    var colsList = masterCols.ToList();
                    colsList.AddRange(linkRows);
                    string repFieldsCommaListValue = string.Join(StringSeparators.SEPARATOR_COMMA, colsList);
                    StringBuilder sbCond = new StringBuilder();
                    StringBuilder sbFilterCond = null;

                    //  Check filter string exists
                    if (filterStringExists)
                    {
                        // get the ids of the master key fields of both repositories
                        List<string> masterKeyIdDetailsList = masterRep.repositoryFieldList.Where(f => f.isMasterKey)
                            .Select(f => f.TableAndColumnName(cmd)).ToList();
                        // Master keys of the master repository come first, then those of the link
                        // repository, which fixes the order of parts in the concatenated key.
                        masterKeyIdDetailsList.AddRange(linkRep.repositoryFieldList.Where(f => f.isMasterKey)
                            .Select(f => f.TableAndColumnName(cmd)).ToList());
                        StringBuilder linkTablesLinkCondition = new StringBuilder("");
                        // On Oracle the key expression is wrapped by a leading constant and a
                        // trailing parameter constant, but only when there is at least one key.
                        if (ConfigurationFileManager.IsOracle && masterKeyIdDetailsList.Count > 0)
                        {
                            linkTablesLinkCondition.Append(GeneralConstants.SQL_ROW_TEXT_NUM_OBJECT_NUM + GeneralConstants.SQL_ROW_TEXT_EQUAL_SIGN);
                        }
                        int masterKeyCount = 0;
                        foreach (string masterKeyId in masterKeyIdDetailsList)
                        {
                            // The concatenator goes only between parts, so three keys give key1,
                            // concatenator, key2, concatenator, key3, each cast to varchar in the
                            // provider's own syntax.
                            if (masterKeyCount > 0)
                            {
                                linkTablesLinkCondition.Append(DBUtility.StringConcatenator);
                            }
                            if (ConfigurationFileManager.IsMSSQL)
                            {
                                linkTablesLinkCondition.Append(GeneralConstants.SQL_OBJECT_NUM_CAST_VARCHAR + masterKeyId + GeneralConstants.SQL_PARENTHESES_RIGHT);
                            }
                            else if (ConfigurationFileManager.IsOracle)
                            {
                                linkTablesLinkCondition.Append(GeneralConstants.SQL_CAST_VARCHAR + GeneralConstants.SQL_PARENTHESES_LEFT + masterKeyId + GeneralConstants.SQL_PARENTHESES_RIGHT);
                            }
                            masterKeyCount++;
                        }
                        if (ConfigurationFileManager.IsOracle)
                        {
                            if (masterKeyIdDetailsList.Count > 0) { linkTablesLinkCondition.Append(GeneralConstants.SQL_ROW_TEXT_NUM_OBJECT_NUM_PARAM); }
                        }
                        // The built expression is aliased and added to the inner select, and the
                        // matching alias column is added to the outer list; it sits after the
                        // linkCols columns, so the row loop below never reads it.
                        if (linkTablesLinkCondition != null)
                        {
                            linkTablesLinkCondition.Append(GeneralConstants.SQL_ROW_TEXT_ALIAS);
                            repFieldsCommaList += linkTablesLinkCondition.ToString();
                            repFieldsCommaListValue += GeneralConstants.SQL_ROW_TEXT_COLUMN;
                        }

                        // Each character of PARAM_LIKE acts as a separator and empty pieces are
                        // dropped, so a filter made only of separators yields no conditions and
                        // sbFilterCond stays null.
                        string[] filterDetail = lookupOptions.FilterString.Split(SQLParameters.PARAM_LIKE.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        int filterCount = 0;
                        foreach (string filterString in filterDetail)
                        {
                            // Counting starts at 1, so the pieces bind as ROW_NUM_SEPARATOR1,
                            // ROW_NUM_SEPARATOR2 and so on, distinct from the unsuffixed parameter
                            // used for linkRepValue.
                            filterCount++;
                            // The first piece opens the WHERE clause and each later one is joined
                            // with AND, so every piece must match.
                            if (sbFilterCond == null)
                            {
                                sbFilterCond = new StringBuilder(GeneralConstants.SQL_WHERE_LIKE);
                            }
                            else
                            {
                                sbFilterCond.Append(GeneralConstants.SQL_AND_LIKE);
                            }

                            // Each piece is bound as a string parameter sized to its own length
                            // and wrapped in the provider's LIKE/UPPER fragment; on a provider
                            // that is neither MSSQL nor Oracle, only the WHERE and AND constants
                            // are appended.
                            if (ConfigurationFileManager.IsMSSQL)
                            {
                                sbFilterCond.Append(GeneralConstants.SQL_OR_LIKE_OPEN + GeneralConstants.SQL_PARENTHESES_LEFT);
                                sbFilterCond.Append(cmd.AddParameterIn(Params.ROW_NUM_SEPARATOR + filterCount.ToString(), DbType.String, filterString, filterString.Length));
                                sbFilterCond.Append(GeneralConstants.SQL_PARENTHESES_RIGHT + GeneralConstants.SQL_LIKE_TOUPPER_CLOSE);
                            }
                            else if (ConfigurationFileManager.IsOracle)
                            {
                                sbFilterCond.Append(UPPER_SPACE + GeneralConstants.SQL_PARENTHESES_LEFT);
                                sbFilterCond.Append(cmd.AddParameterIn(Params.ROW_NUM_SEPARATOR + filterCount.ToString(), DbType.String, filterString, filterString.Length));
                                sbFilterCond.Append(GeneralConstants.SQL_PARENTHESES_RIGHT + GeneralConstants.SQL_OR_UPPER);
                            }
                        }
                    }
                    // Explicit sorted columns take priority; the default order by ROW_LINK_START
                    // descending is used only when paging is requested without a sort.
                    bool isSortExist = lookupOptions != null && lookupOptions.SearchOptions.SortedColumns != null && lookupOptions.SearchOptions.SortedColumns.Count > 0;
                    // A PageSize of zero still counts as paging and later falls back to
                    // LookupLimit, while a negative one turns paging off.
                    bool isPagingExist = lookupOptions != null && lookupOptions.SearchOptions.PageSize >= 0;
                    string sortCommaList = string.Empty;
                    var sortString = Params.ROW_LINK_START;
                    if (isSortExist)
                    {
                        // ColumnInfo turns each sorted column into its clause text, with
                        // ROW_LINK_START as its second argument, and the results are joined with
                        // commas.
                        sortCommaList = string.Join(StringSeparators.SEPARATOR_COMMA,
                            lookupOptions.SearchOptions.SortedColumns
                            .Select(sortColumn => ColumnInfo(sortColumn, sortString)));
                    }
                    else if (isPagingExist)
                    {
                        sortCommaList = GeneralConstants.SQL_ORDER_BY + sortString + GeneralConstants.SQL_DESC;
                    }

                    // The inner query selects the combined columns from the master and link tables
                    // through the LOOKUPMASTERROWS_LINKROWS template.
                    sbCond.AppendFormat(LOOKUPMASTERROWS_LINKROWS, repFieldsCommaList, masterRep.fullTableName, linkRep.fullTableName);
                    // A null linkRepValue leaves out the link condition, so rows for all link
                    // values come back; an empty string still adds it.
                    if (linkRepValue != null)
                    {
                        sbCond.AppendFormat(LOOKUPMASTERROWS_LINKVALUE_CONDITION, cmd.AddParameterIn(Params.ROW_NUM_SEPARATOR, linkRepField.DbType, linkRepValue, linkRepField.DataLength));
                    }
                    sbCond.Append(GeneralConstants.SQL_LOOKUP_INNER_CLOSE);
                    // Only MSSQL gets the extra alias constant after the inner query is closed.
                    if (ConfigurationFileManager.IsMSSQL)
                    {
                        sbCond.Append(GeneralConstants.SQL_LOOKUP_MSSQL_ALIAS);
                    }
                    sbCond.Append(GeneralConstants.SQL_LOOKUP_OUTER_WHERE);
                    // The filter conditions, when present, follow the outer WHERE constant.
                    if (sbFilterCond != null)
                    {
                        sbCond.AppendFormat(sbFilterCond.ToString());
                    }

                    // Without paging the range stays 0 to -1 and is passed to
                    // SetCommandTextWithPaging unchanged.
                    int rowStart = 0;
                    int rowEnd = -1;
                    if (isPagingExist)
                    {
                        int pageSize = lookupOptions.SearchOptions.PageSize > 0 ? lookupOptions.SearchOptions.PageSize : ConfigurationFileManager.LookupLimit;
                        // Page is 1-based: Page 3 with PageSize 20 gives rowStart 41 and rowEnd
                        // 61, and PageSize 0 with a LookupLimit of 50 gives 1 and 51 on Page 1.
                        rowStart = (lookupOptions.SearchOptions.Page - 1) * pageSize + 1;
                        rowEnd = rowStart + pageSize;
                    }
                    // This must run after every AddParameterIn above, because the final text
                    // refers to those parameters.
                    cmd.SetCommandTextWithPaging(repFieldsCommaListValue, sortCommaList, sbCond.ToString(), rowStart, rowEnd);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Dictionary<string, object> returnVal = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            int columnIndex = 0;
                            // Only linkCols.Count columns are read, by position, in the select
                            // order built above.
                            while (columnIndex < linkCols.Count)
                            {
                                string k = linkCols[columnIndex];
                                // The key is the second dot-separated segment of the
                                // table-qualified name with the Oracle alias delimiters removed; a
                                // name without a dot throws IndexOutOfRangeException.
                                string columnName = k.Split('.')[1].Replace(GeneralConstants.SQL_ORACLE_ALIAS_OPEN, "").Replace(GeneralConstants.SQL_ORACLE_ALIAS_CLOSE, "");
                                // Keys compare ignoring case, so a column name present in both
                                // tables, or differing only in case, makes Add throw
                                // ArgumentException.
                                returnVal.Add(columnName, DBAccess.GetValue<object>(reader, columnIndex));
                                columnIndex++;
                            }
                            returnList.Add(returnVal);
                        }
                    }
                }
            }
            // An empty list comes back when no rows match.
            return returnList;
        }
    }
}
