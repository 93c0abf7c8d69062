using System;
using System.Collections.Generic;
using System.Linq;
using HierarchyCommon;
using HierarchyModule;
using Nornenia.API;
using Nornenia.Forms.Search;

namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>
        /// A search field on one repository column of a level, as GetFormControlsForSearchParams and
        /// the share clean-up search of Services
        /// build them: column, field id and level taken over, value set when given (null leaves the
        /// field empty), operator set when given (the callers set ">" / "&lt;" afterwards). The value is
        /// kept as search text; the column's database type is applied when the condition is built.
        /// </summary>
        public static SearchTextField GetFormControlForRepositoryField(HierarchyLevel level, RepositoryField field, object value, string searchOperator)
        {
            if (level == null)
                throw new ArgumentNullException("level");
            if (field == null)
                throw new ArgumentNullException("field");
            SearchTextField searchField = new SearchTextField();
            searchField.RepositoryFieldID = field.RepositoryFieldID;
            searchField.ColumnName = field.ColumnName;
            searchField.LevelId = level.LevelID;
            searchField.SearchFieldRange = SearchFieldRange.SupportRange;
            searchField.Occurance = SearchFieldOccurance.OnlyOne;
            if (value != null)
                searchField.Value = value;
            if (!string.IsNullOrEmpty(searchOperator))
                searchField.SearchOperator = searchOperator;
            return searchField;
        }

        /// <summary>
        /// The search fields that restrict a search to the item a URI names: one field per primary key value of the URI on its level's repository columns. The
        /// root and a URI without key values need no restriction (empty list). The user is not needed to
        /// build the fields (ACLs apply when the search runs).
        /// </summary>
        public static List<IFormSearchField> GetFormControlsForUri(NorneniaUser currentUser, ItemURI itemUri)
        {
            List<IFormSearchField> searchFields = new List<IFormSearchField>();
            if (itemUri == null || itemUri.IsRoot || itemUri.PrimaryKeys == null || itemUri.PrimaryKeys.Count == 0)
                return searchFields;
            HierarchyLevel level = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
            if (level == null || level.Repository == null)
                return searchFields;
            foreach (NameValueString key in itemUri.PrimaryKeys)
            {
                RepositoryField field = level.Repository.repositoryFieldList.FirstOrDefault(f => string.Equals(f.ColumnName, key.Name, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    throw new ArgumentException(String.Format("Primary key {0} of item URI {1} is not a field of its level repository.", key.Name, itemUri));
                searchFields.Add(GetFormControlForRepositoryField(level, field, key.Value, null));
            }
            return searchFields;
        }
    }
}
