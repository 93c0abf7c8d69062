using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HierarchyCommon;
using HierarchyModule;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.DB;
using wpcommon;
using static Nornenia.DB.DBAccess;

namespace workplace.searchenginemodule
{
    /// <summary>
    /// The members of the search engine's data access that the Searcher calls, with the signatures
    /// of their callers. Statement runners that only execute what
    /// the caller composed are written out; the readers that turn rows into folder, document, WebDav and
    /// full-text results (and the desktop and ACL-rule lookups) depend on table layouts and column names
    /// that are not known, so they fail with a clear NotSupportedException.
    /// </summary>
    public static partial class DataAccess
    {
        private const string MissingReader = "the search engine row reader '{0}' is not available (its table layout is unknown)";

        /// <summary>
        /// Runs the statement with its parameters and loads the rows into the table of the data set named
        /// <paramref name="tableName"/> (created when missing). With a page size above zero at most that many
        /// rows are loaded (the callers page the statement itself). Returns the number of rows loaded.
        /// The SQL hint is appended by the callers, so <paramref name="withoutHint"/> changes nothing here.
        /// </summary>
        public static int FillResultDataSet(NorneniaUser user, string statement, string tableName, List<CmdParameterInfo> parameters, bool withoutHint, int currentPage, int pageSize, DataSet dataSet)
        {
            if (dataSet == null)
                throw new ArgumentNullException("dataSet");
            DataTable table = dataSet.Tables[tableName];
            if (table == null)
                table = dataSet.Tables.Add(tableName);
            int rows = 0;
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (NorneniaDBCommand cmd = con.CreateCommand(null))
                {
                    cmd.CommandText = statement;
                    AppendParameters(cmd, parameters);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        if (table.Columns.Count == 0)
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                                table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                        }
                        while ((pageSize <= 0 || rows < pageSize) && reader.Read())
                        {
                            object[] values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            table.Rows.Add(values);
                            rows++;
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The level id the hierarchy-scope statement yields (its single column, first row); 0 when it
        /// returns no row or a null, which the caller reads as "no level matched".
        /// </summary>
        public static int GetItemForHierarchyScope(NorneniaUser user, string statement, List<CmdParameterInfo> parameters)
        {
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (NorneniaDBCommand cmd = con.CreateCommand(null))
                {
                    cmd.CommandText = statement;
                    AppendParameters(cmd, parameters);
                    object value = cmd.ExecuteScalar();
                    return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
                }
            }
        }

        /// <summary>The column names of the level's repository fields that are tokenized for the full-text index.</summary>
        public static List<string> GetTokenizedProperties(HierarchyLevel level)
        {
            if (level == null || level.Repository == null)
                return new List<string>();
            return level.Repository.repositoryFieldList.Cast<RepositoryField>().Where(f => f.Tokenize).Select(f => f.ColumnName).ToList();
        }

        public static void ReadFDRows(NorneniaUser user, ItemURI itemUri, HierarchyLevel level, Repository repository, string statement, List<CmdParameterInfo> parameters,
            Hierarchy hierarchy, int maxRows, Dictionary<string, SQLFieldInfo> systemFields, Dictionary<string, SQLFieldInfo> fields,
            out FolderResult folderResult, out DocumentResult documentResult, Dictionary<string, string> aliases, INorneniaArchive archive)
        {
            throw new NotSupportedException(string.Format(MissingReader, "ReadFDRows"));
        }

        public static List<DavHierarchyItem> ReadWebDavRows(NorneniaUser user, ItemURI itemUri, HierarchyLevel level, Repository repository, string statement, List<CmdParameterInfo> parameters,
            Hierarchy hierarchy, int maxRows, Dictionary<string, SQLFieldInfo> fields)
        {
            throw new NotSupportedException(string.Format(MissingReader, "ReadWebDavRows"));
        }

        public static ObjectPosition ReadPosition(NorneniaUser user, ItemURI itemUri, string statement, List<CmdParameterInfo> parameters, INorneniaArchive archive, HierarchyLevel level, bool filterFound)
        {
            throw new NotSupportedException(string.Format(MissingReader, "ReadPosition"));
        }

        public static bool IsUrlOnDesktop(string url, NorneniaUserId userId, out int desktopId)
        {
            throw new NotSupportedException(string.Format(MissingReader, "IsUrlOnDesktop"));
        }

        public static string GetAclRuleRestriction(NorneniaUserId userId, int tableId, int lastFieldIndex, string[] fields, string[] values, string[] compareOps, string searchTerm, out string assignedAclName)
        {
            throw new NotSupportedException(string.Format(MissingReader, "GetAclRuleRestriction"));
        }

        public static FulltextItemResult GetFulltextItemResultRecursive(Searcher searcher, Searcher.FolderTreeQuery query, HierarchyInfo hierarchy, bool allowNullNorneniaFulltext)
        {
            throw new NotSupportedException(string.Format(MissingReader, "GetFulltextItemResultRecursive"));
        }

        public static FulltextDocumentResult GetFulltextDocumentResultRecursive(NorneniaUser user, Searcher searcher, Searcher.FolderTreeQuery query, HierarchyInfo hierarchy)
        {
            throw new NotSupportedException(string.Format(MissingReader, "GetFulltextDocumentResultRecursive"));
        }

        public static FulltextDocumentResult GetFulltextDocumentResult(NorneniaUser user, Searcher searcher, string textUri, string statement, List<CmdParameterInfo> parameters, HierarchyInfo hierarchy,
            int levelCount, List<bool> isTrimmed, out bool more, int packetSize, Dictionary<string, FlatSQLLevelInfo> levelInfoSequence, out FulltextItemResult itemResult, bool a13, bool a14)
        {
            throw new NotSupportedException(string.Format(MissingReader, "GetFulltextDocumentResult"));
        }
    }
}
