using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using HierarchyCommon;
using HierarchyModule;
using Nornenia.API;
using Nornenia.Forms.Search;
using SearchBoxCommon;
using static Nornenia.DB.DBAccess;

namespace workplace.searchenginemodule
{
    /// <summary>
    /// Private helpers of the Searcher, with their callers' signatures. Conditions are composed only from what the callers pass, with the
    /// Searcher's own <c>BuildSearchCondition</c> for a field on a level (its parameters go into the
    /// caller's parameter list). The specification search of a folder level is not known:
    /// it contributes no criteria (see createSpecificationSearchStmt).
    /// </summary>
    public partial class Searcher
    {
        /// <summary>Matches the foreign key column of a level that carries a primary key value of the URI (by column name, case-insensitive).</summary>
        private sealed class ForeignKeyFilter
        {
            public NameValueEx nameValue;

            public bool MatchesColumn(RepositoryField column)
            {
                return column != null && nameValue != null && string.Equals(column.ColumnName, nameValue.Name, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>The lowest level number of the document levels of the searcher's hierarchy (int.MaxValue when it has none).</summary>
        private int GetMinDocumentLevelNumber()
        {
            HierarchyLevelList docLevels = HierarchyModule.HierarchyModule.Instance.GetAllDocHierarchyLevels(Hierarchy.HierarchyID);
            return docLevels.Count == 0 ? int.MaxValue : docLevels.Min(l => l.Level);
        }

        /// <summary>
        /// The search fields of a stored search form as form search fields (converted as
        /// SearchForm.GetSearchFields converts them), held in a SearchFormControls list as the callers iterate it.
        /// </summary>
        private SearchFormControls GetFormControlsFromSearchContent(SearchForm searchForm)
        {
            SearchFormControls result = new SearchFormControls();
            if (searchForm == null || searchForm.searchControls == null)
                return result;
            foreach (IFormSearchField field in SearchForm.GetSearchFields(searchForm.searchControls.searchFormControls.Cast<SearchFormControl3>().ToList()))
                result.searchFormControls.Add(field);
            return result;
        }

        /// <summary>
        /// The condition that the field of the level holds the current user's name (person search field):
        /// the level alias and the field's column compared with the name as a quoted literal (the callers bind
        /// no parameter here).
        /// </summary>
        private string GenerateWhereClauseForCurrentDocumentUser(string userName, IFormSearchField field, string levelName)
        {
            return levelName + "." + field.ColumnName + " = " + QuoteLiteral(userName);
        }

        /// <summary>A record-below field: the same user-name condition on the level alias (built without parameters, as its caller notes).</summary>
        private string CreateSQLConditionForRecordBelow(string userName, IFormSearchField field, string levelName)
        {
            return GenerateWhereClauseForCurrentDocumentUser(userName, field, levelName);
        }

        /// <summary>A content field: the search condition of the field on the level, its values bound as parameters.</summary>
        private string CreateSQLConditionForContent(ItemURI uri, IFormSearchField field, HierarchyLevel level, List<CmdParameterInfo> parameters)
        {
            return BuildSearchCondition(field, level.LevelName, GetFieldType(level, field.ColumnName), parameters, level.LevelType);
        }

        /// <summary>
        /// Security of a document level: secured when the repository's ACL filter applies; the clause is then
        /// the level's read-ACL filter for the searcher's item.
        /// </summary>
        private void GetSecurityData(HierarchyLevel level, Repository repository, List<CmdParameterInfo> parameters, out string securityClause, out bool isSecured)
        {
            isSecured = ShouldApplyAclFilter(repository);
            securityClause = isSecured ? BuildReadAclFilter(level, level.Level, ItemURI, "", parameters) : "";
        }

        /// <summary>
        /// The specification search of a folder level. It is not known which fields form a
        /// specification or how its statement reads, so it yields no statement and no criteria
        /// (noFieldSpecified); the caller then applies the form criteria alone.
        /// </summary>
        private void createSpecificationSearchStmt(HierarchyModule.Services service, HierarchyLevel level, int managementDepth, SearchFormControls controls,
            List<CmdParameterInfo> parameters, out string specificationSearchStmt, out string specificationSearchTableName, out bool noFieldSpecified, bool flag1,
            out string specificationSearchField, out string specificationOrderField, StringCollection intersectTableNames, out bool intersectNeeded, bool flag2)
        {
            specificationSearchStmt = "";
            specificationSearchTableName = "";
            noFieldSpecified = true;
            specificationSearchField = "";
            specificationOrderField = "";
            intersectNeeded = false;
        }

        /// <summary>
        /// The conditions of the searcher's form fields on one level: the fields on the level itself make the
        /// level condition (conditionMatched when there is one), the fields on its document levels the
        /// additional condition (hasDocumentCondition). Conditions are joined with AND; used level aliases are
        /// added to usedTables. No extra tables or joins are needed (the level and document aliases come from
        /// the caller's clauses).
        /// </summary>
        private void BuildLevelSearchCondition(HierarchyModule.Services service, HierarchyLevel level, int levelNumber, SearchFormControls controls, List<CmdParameterInfo> parameters,
            out string levelCondition, out string levelTables, out bool conditionMatched, bool flag1, out string levelJoin, out string additionalCondition,
            StringCollection usedTables, out bool hasDocumentCondition, bool flag2)
        {
            levelTables = "";
            levelJoin = "";
            List<string> levelConditions = new List<string>();
            List<string> documentConditions = new List<string>();
            IEnumerable<IFormSearchField> fields = controls != null
                ? controls.searchFormControls.OfType<IFormSearchField>()
                : (FormControls ?? new List<IFormSearchField>());
            foreach (IFormSearchField field in fields)
            {
                if (!field.HasValue())
                    continue;
                if (field.LevelId == level.LevelID)
                {
                    levelConditions.Add(BuildSearchCondition(field, level.LevelName, GetFieldType(level, field.ColumnName), parameters, level.LevelType));
                    AddUsedTable(usedTables, level.LevelName);
                    continue;
                }
                foreach (var documentLevel in level.DocumentLevels)
                {
                    HierarchyLevel docLevel = documentLevel.Value.HierarchyLevel;
                    if (docLevel != null && docLevel.LevelID == field.LevelId)
                    {
                        documentConditions.Add(BuildSearchCondition(field, docLevel.LevelName, GetFieldType(docLevel, field.ColumnName), parameters, docLevel.LevelType));
                        AddUsedTable(usedTables, docLevel.LevelName);
                        break;
                    }
                }
            }
            levelCondition = string.Join(" AND ", levelConditions.Where(c => !string.IsNullOrEmpty(c)));
            additionalCondition = string.Join(" AND ", documentConditions.Where(c => !string.IsNullOrEmpty(c)));
            conditionMatched = levelCondition != "";
            hasDocumentCondition = additionalCondition != "";
        }

        private static void AddUsedTable(StringCollection usedTables, string alias)
        {
            if (usedTables != null && !usedTables.Contains(alias))
                usedTables.Add(alias);
        }

        /// <summary>The database type of the level repository's column (text when the level does not know the column).</summary>
        private static FieldType GetFieldType(HierarchyLevel level, string columnName)
        {
            RepositoryField field = level.Repository == null ? null
                : level.Repository.repositoryFieldList.Cast<RepositoryField>().FirstOrDefault(f => string.Equals(f.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
            return field != null ? field.DataType : FieldType.String;
        }

        private static string QuoteLiteral(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }
    }

    /// <summary>
    /// The WebDAV sub-queries of the root group (SQL Server and Oracle forms) that the level column
    /// list of the Searcher selects as OBJECTID. Their text is not known.
    /// </summary>
    public static class WebDavSqlGenerator
    {
        public static string RootGroupQuery
        {
            get { throw new NotSupportedException("the WebDAV root group query is not available"); }
        }

        public static string RootGroupQueryOracle
        {
            get { throw new NotSupportedException("the WebDAV root group query (Oracle) is not available"); }
        }
    }
}
