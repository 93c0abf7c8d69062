/*
 * Turns the values entered on a search form into hierarchy-level information and SQL WHERE
 * fragments for the search engine. GetMaxLevelWithSearchCriteria scans the form fields that have
 * values to find the deepest and shallowest hierarchy levels carrying criteria and to gather
 * area-range fields. As a side effect it also sets MaxRestrictedLevel and
 * MaxRestrictedDocumentLevel. GetSearchCriteria builds the condition text for one selected level,
 * either in form order with parenthesis markers or grouped per repository field, and adds
 * parameters to cmdParams through BuildSearchCondition. The remaining helpers quote
 * comma-separated values, build one condition for an object-level field, and build
 * permission-table joins by walking object levels recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Nornenia.Common;
using Nornenia.API;
using Nornenia.Forms.Controls;
using HierarchyModule;
using HierarchyCommon;
using Nornenia.Forms.Search;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System.Text.RegularExpressions;


using IService = HierarchyModule.Services;
using SearchBoxCommon;
using log4net;
using App.Common;

namespace workplace.searchenginemodule {
    public partial class Searcher {
        /// <summary>
        /// Returns maxIndex, the deepest level number among AreaWithLevel and Document fields with
        /// values, where an item level counts as its parent (level minus one). For example, a
        /// container field at level 2 and an item field at level 4 give 3, and
        /// maxLevelWithSearchCriteria becomes the item's parent level. Fulltext and empty fields
        /// are skipped, and with no qualifying field it returns 0.
        /// </summary>
        public int GetMaxLevelWithSearchCriteria(out SearchFormControls hSearchRangeCtrls, out HierarchyLevel maxLevelWithSearchCriteria, out HierarchyLevel maxRestrictedDocLevel, out StringCollection hFolderSearchRangeCtrls, out StringCollection hDocSearchRangeCtrls, out bool navigateToItem, out HierarchyLevel maxLevelWithLevelCriteria, out HierarchyLevel minLevelWithLevelCriteria) {
            navigateToItem = true;
            hSearchRangeCtrls = null;
            maxLevelWithSearchCriteria = null;
            minLevelWithLevelCriteria = null;
            maxRestrictedDocLevel = null;
            maxLevelWithLevelCriteria = null;
            hFolderSearchRangeCtrls = new StringCollection();
            hDocSearchRangeCtrls = new StringCollection();
            // Only Area-range fields use the root level, to find the last object level below it.
            HierarchyLevel rootLevel = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(Hierarchy.HierarchyID);
            int maxLevel = 0;
            int minLevel = 0;
            int maxIndex = 0;
            // These two flags decide navigateToItem after the loop; level fields set them only
            // when they raise maxIndex, while every Area field sets searchOnlyOneSide.
            bool searchInBoth = false;
            bool searchOnlyOneSide = false;
            foreach (var control in FormControls) {
                if (!control.IsFulltextField()) {
                    if (control.HasValue()) {
                        HierarchyLevel controlLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(Hierarchy.HierarchyID, control.LevelId);
                        if (control.SearchFieldRange == SearchFieldRange.AreaWithLevel || control.SearchFieldRange == SearchFieldRange.Document) {
                            // An item level is mapped to its parent level so that maxLevel and
                            // maxLevelWithLevelCriteria stay in container terms.
                            if (maxLevel < controlLevel.Level && controlLevel.LevelType == LevelType.Container) {
                                maxLevel = controlLevel.Level;
                                maxLevelWithLevelCriteria = controlLevel;
                            } else if (maxLevel < controlLevel.Level && controlLevel.LevelType == LevelType.Item) {
                                maxLevel = controlLevel.Level - 1;
                                maxLevelWithLevelCriteria = HierarchyModule.HierarchyModule.GetServices().GetParentHierarchyLevel(Hierarchy.HierarchyID, control.LevelId);
                            }
                            // A minLevel of 0 means unset, so the first field seeds it one above
                            // its own level and the next comparison then records it. For example,
                            // a first container at level 3 gives minLevel 4 and then 3, and a
                            // first item at level 3 gives 4 and then 2, its parent.
                            if (minLevel == 0) {
                                minLevel = controlLevel.Level + 1;
                            }
                            if (controlLevel.Level < minLevel && controlLevel.LevelType == LevelType.Container) {
                                minLevel = controlLevel.Level;
                                minLevelWithLevelCriteria = controlLevel;
                            } else if (controlLevel.Level < minLevel && controlLevel.LevelType == LevelType.Item) {
                                minLevel = controlLevel.Level - 1;
                                minLevelWithLevelCriteria = HierarchyModule.HierarchyModule.GetServices().GetParentHierarchyLevel(Hierarchy.HierarchyID, control.LevelId);
                            }
                            // maxIndex is tracked apart from maxLevel and is compared with the raw
                            // level, so an item at level 4 stores 3 and a later container at level
                            // 4 still replaces it.
                            if (maxIndex < controlLevel.Level) {
                                if (controlLevel.LevelType == LevelType.Container) {
                                    if (control.SearchFieldRange == SearchFieldRange.AreaWithLevel) {
                                        searchOnlyOneSide = true;
                                    } else if (control.SearchFieldRange == SearchFieldRange.Document) {
                                        searchInBoth = true;
                                    }
                                    maxIndex = controlLevel.Level;
                                    this.MaxRestrictedLevel = maxLevelWithSearchCriteria = controlLevel;
                                } else if (controlLevel.LevelType == LevelType.Item) {
                                    if (control.SearchFieldRange == SearchFieldRange.AreaWithLevel) {
                                        searchOnlyOneSide = true;
                                    } else if (control.SearchFieldRange == SearchFieldRange.Document) {
                                        searchInBoth = true;
                                    }
                                    // For an item field, the document level itself goes to
                                    // maxRestrictedDocLevel and the restricted properties, while
                                    // maxLevelWithSearchCriteria holds its parent level.
                                    maxRestrictedDocLevel = controlLevel;
                                    maxIndex = controlLevel.Level - 1;
                                    this.MaxRestrictedLevel = this.MaxRestrictedDocumentLevel = controlLevel;
                                    maxLevelWithSearchCriteria = HierarchyModule.HierarchyModule.GetServices().GetParentHierarchyLevel(Hierarchy.HierarchyID, control.LevelId);
                                }
                            }
                        } else if (control.SearchFieldRange == SearchFieldRange.Area) {
                            // Area fields are collected into hSearchRangeCtrls, which is created
                            // on first use and therefore stays null when the form has no Area
                            // field with a value.
                            searchOnlyOneSide = true;
                            if (hSearchRangeCtrls == null)
                                hSearchRangeCtrls = new SearchFormControls();
                            hSearchRangeCtrls.searchFormControls.Add(control);
                            // The field's own level does not matter here; the search level becomes
                            // the last object level below the root.
                            maxLevelWithSearchCriteria = HierarchyModule.HierarchyModule.GetServices().GetLastObjectLevel(rootLevel, 0);
                            if (controlLevel.LevelType == LevelType.Item) {
                                maxRestrictedDocLevel = controlLevel;
                                // This uses the document level of the last object level when it
                                // has one, and otherwise uses maxLevelWithLevelCriteria, which is
                                // still null unless an earlier field in the loop set it.
                                this.MaxRestrictedLevel = this.MaxRestrictedDocumentLevel = maxLevelWithSearchCriteria.HasDocumentLevel ? maxLevelWithSearchCriteria.DocumentLevel : maxLevelWithLevelCriteria;
                                // Column names are stored upper-cased; the returned index is not
                                // used.
                                int i = hDocSearchRangeCtrls.Add((control.ColumnName).ToUpper());
                            } else if (controlLevel.LevelType == LevelType.Container) {
                                this.MaxRestrictedLevel = maxLevelWithSearchCriteria;
                                hFolderSearchRangeCtrls.Add((control.ColumnName).ToUpper());
                            }
                        }
                    }
                }
            }

            // Taken together, the condition is true exactly when searchOnlyOneSide was never set;
            // searchInBoth does not change the outcome.
            if ((searchInBoth == true && searchOnlyOneSide == false) || (searchInBoth == false && searchOnlyOneSide == false)) {
                // dann in der 3 Ansicht Navigate TO die Checkbox deaktiviert lassen
                navigateToItem = false;
            }
            return maxIndex;
        }

        /// <summary>
        /// Has two modes. If every field is a SearchParameterField, conditions are written in form
        /// order with explicit groups. Otherwise, conditions are grouped per repository field. In
        /// both modes, only Item or SubItem levels produce conditions, and level-bound fields count
        /// only when their level is the selected level.
        /// </summary>
        private void GetSearchCriteria(HierarchyLevel selectedLevel, Repository repository, List<CmdParameterInfo> cmdParams, out string searchCriteria, out bool searchCriteriaFound) {
            IService service = SearchEngineModule.GetHierarchyService();
            HierarchyLevel hierarchyLevel;

            // All() is true for an empty list, so an empty form takes this branch and yields an
            // empty string with searchCriteriaFound false.
            if (this.FormControls != null && this.FormControls.All(control => control is SearchParameterField)) {
                StringBuilder searchCriteriaBuilder = new StringBuilder();
                // parenClosing is true when a condition or a closed group has already been
                // written in the current group. It decides whether the next condition or group
                // needs a leading AND/OR, and it is reset when a new group opens so that " (" is
                // not followed by an operator.
                var parenClosing = false;
                // The operator before a condition or group comes from that entry's own Occurance.
                // For example, Open, A (Must), B (Should), Close, C (Must) gives " (A OR B) AND
                // C".
                foreach (SearchParameterField control in this.FormControls) {
                    if (control.Operator == SearchFieldOperator.Parantheses_Close) {
                        searchCriteriaBuilder.Append(")");
                        parenClosing = true;
                        continue;
                    } else if (control.Operator == SearchFieldOperator.Parantheses_Open) {
                        // An opening marker after a written condition emits its own AND/OR
                        // before " (".
                        if (parenClosing)
                            searchCriteriaBuilder.Append(control.Occurance == SearchFieldOccurance.Should ? " OR " : " AND ");
                        searchCriteriaBuilder.Append(" (");
                        parenClosing = false;
                        continue;
                    }

                    string controlSearchCriteria = null;
                    var isPersonSearchField = false;

                    // A Document-range field with a value takes the current-user path and gets its
                    // condition from GenerateWhereClauseForCurrentDocumentUser with User.Name
                    // instead of from BuildSearchCondition.
                    if (control.SearchFieldRange == SearchFieldRange.Document) {
                        if (control.HasValue()) {
                            isPersonSearchField = true;
                        }
                    }

                    // Nur abfragen, wenn Feld Werte enthaelt
                    if ((control as SearchParameterField).HasValue() | isPersonSearchField) {
                        // Level des SearchFormControls aus der Hierarchie holen
                        hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(selectedLevel.HierarchyID, control.LevelId);
                        if (hierarchyLevel != null) {
                            // Fields on container levels fall through here and add nothing.
                            if (hierarchyLevel.LevelType == LevelType.Item || hierarchyLevel.LevelType == LevelType.SubItem) {
                                if ((control.SearchFieldRange == SearchFieldRange.AreaWithLevel || control.SearchFieldRange == SearchFieldRange.Document) || isPersonSearchField) {
                                    // SearchCriteria immer beim untersten Level einfuegen, also nur wenn controlLevel == selectedLevel
                                    if (selectedLevel.LevelID == hierarchyLevel.LevelID) {
                                        // The column type is read from the table of the field's
                                        // own level and decides how BuildSearchCondition formats
                                        // the condition.
                                        FieldType ts = GetColumnTypeCached(hierarchyLevel.Owner, hierarchyLevel.Repository.descTableName, control.ColumnName);
                                        if (isPersonSearchField) {
                                            controlSearchCriteria = GenerateWhereClauseForCurrentDocumentUser(User.Name, control, hierarchyLevel.LevelName);
                                        } else {
                                            controlSearchCriteria = BuildSearchCondition(control, hierarchyLevel.LevelName, ts, cmdParams, hierarchyLevel.LevelType);
                                        }
                                    }
                                }
                                else if (control.SearchFieldRange == SearchFieldRange.Area) {
                                    // An Area field counts only if the selected level's repository
                                    // has the column. The condition is built against the selected
                                    // level's name with LevelType.None, and only when the column
                                    // type matches in both tables; otherwise the field is dropped
                                    // without notice.
                                    if (repository.repositoryFieldList.Contains(control.ColumnName)) {
                                        //Schema und Tabelle: Wo ist das Suchkriterium
                                        FieldType ts1 = GetColumnTypeCached(selectedLevel.Owner, selectedLevel.Repository.descTableName, control.ColumnName);
                                        FieldType ts2 = GetColumnTypeCached(hierarchyLevel.Owner, hierarchyLevel.Repository.descTableName, control.ColumnName);
                                        if (ts1 == ts2) {
                                            controlSearchCriteria = BuildSearchCondition(control, selectedLevel.LevelName, ts1, cmdParams, LevelType.None);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Pruefen ob das ControlSearchCriteria nicht null ist
                    if (controlSearchCriteria != null) {
                        // Bei Occurance = 1 (Should) ein OR benutzen
                        if (parenClosing) {
                            searchCriteriaBuilder.Append(control.Occurance == SearchFieldOccurance.Should ? " OR " : " AND ");
                        }
                        searchCriteriaBuilder.Append(controlSearchCriteria);
                        parenClosing = true;
                        searchCriteriaFound = true;
                    }
                }
                // The flag set inside the loop is replaced here by the builder length, so text
                // holding only markers, such as " ()", also counts as found.
                searchCriteria = searchCriteriaBuilder.ToString();
                searchCriteriaFound = searchCriteria.Length > 0;
            }
            else {
                searchCriteria = "";
                searchCriteriaFound = false;


                // Maps a repository field ID to the list of conditions for that field. Conditions
                // for the same field are joined with AND inside parentheses, and different fields
                // are joined with OR.
                Hashtable fieldHashtable = new Hashtable();
                foreach (IFormSearchField searchformControl in FormControls) {
                    bool isPersonSearchField = false;
                    if (searchformControl.SearchFieldRange == SearchFieldRange.Document) {
                        if (searchformControl.HasValue()) {
                            isPersonSearchField = true;
                        }
                    }

                    // Unlike the ordered branch, this branch also skips fulltext fields.
                    if ((!searchformControl.IsFulltextField() && searchformControl.HasValue()) || isPersonSearchField) {
                        // Level des SearchFormControls aus der Hierarchie holen
                        hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(selectedLevel.HierarchyID, searchformControl.LevelId);
                        if (hierarchyLevel != null) {
                            if (hierarchyLevel.LevelType == LevelType.Item || hierarchyLevel.LevelType == LevelType.SubItem) {

                                if (searchformControl.SearchFieldRange == SearchFieldRange.AreaWithLevel || searchformControl.SearchFieldRange == SearchFieldRange.Document || isPersonSearchField) {
                                    // SearchCriteria immer beim untersten Level einfuegen, also nur wenn controlLevel == selectedLevel
                                    if (selectedLevel.LevelID == hierarchyLevel.LevelID) {
                                        Nornenia.DB.DBAccess.FieldType fieldType = GetColumnTypeCached(hierarchyLevel.Owner, hierarchyLevel.Repository.descTableName, searchformControl.ColumnName);
                                        string controlSearchCriteria = "";
                                        if (isPersonSearchField) {
                                            controlSearchCriteria = GenerateWhereClauseForCurrentDocumentUser(User.Name, searchformControl, hierarchyLevel.LevelName);
                                        } else {
                                            controlSearchCriteria = BuildSearchCondition(searchformControl, hierarchyLevel.LevelName, fieldType, cmdParams, hierarchyLevel.LevelType);
                                        }
                                        // Level-bound fields are keyed by the control's own
                                        // RepositoryFieldID, while Area fields below are keyed by
                                        // the repository field found through the column name.
                                        if (fieldHashtable.Contains(searchformControl.RepositoryFieldID))  // Field schon benutzt: Verodern bzw Verunden
                                        {
                                            ArrayList al = (ArrayList)fieldHashtable[searchformControl.RepositoryFieldID];
                                            al.Add(controlSearchCriteria);
                                            fieldHashtable[searchformControl.RepositoryFieldID] = al;
                                        } else // Neu
                                        {
                                            ArrayList al = new ArrayList();
                                            al.Add(controlSearchCriteria);
                                            fieldHashtable[searchformControl.RepositoryFieldID] = al;
                                        }
                                        searchCriteriaFound = true;
                                    }
                                } else if (searchformControl.SearchFieldRange == SearchFieldRange.Area && repository.repositoryFieldList.Contains(searchformControl.ColumnName)) {
                                    //Schema und Tabelle: Wo ist das Suchkriterium
                                    Nornenia.DB.DBAccess.FieldType fieldType1 = GetColumnTypeCached(selectedLevel.Owner, selectedLevel.Repository.descTableName, searchformControl.ColumnName);
                                    // As in the ordered branch, a type mismatch between the
                                    // selected level's table and the field level's table drops the
                                    // condition.
                                    Nornenia.DB.DBAccess.FieldType fieldType2 = GetColumnTypeCached(hierarchyLevel.Owner, hierarchyLevel.Repository.descTableName, searchformControl.ColumnName);
                                    if (fieldType1 == fieldType2) {
                                        string controlSearchCriteria = BuildSearchCondition(searchformControl, selectedLevel.LevelName, fieldType1, cmdParams, LevelType.None);
                                        RepositoryField repField = repository.repositoryFieldList[searchformControl.ColumnName];
                                        if (fieldHashtable.Contains(repField.RepositoryFieldID))  // Field schon benutzt: Verodern bzw Verunden
                                        {
                                            ArrayList al = (ArrayList)fieldHashtable[repField.RepositoryFieldID];
                                            int index = al.Add(controlSearchCriteria);
                                            fieldHashtable[repField.RepositoryFieldID] = al;
                                        } else // Neu
                                        {
                                            ArrayList al = new ArrayList();
                                            int index = al.Add(controlSearchCriteria);
                                            fieldHashtable[repField.RepositoryFieldID] = al;
                                        }
                                        searchCriteriaFound = true;
                                    }
                                }
                            }
                        }
                    }
                }

                int fieldCount = 0;
                // Key order follows Hashtable enumeration, not form order. For example, field 7
                // with conditions X and Y plus field 9 with Z gives " ( X AND Y ) " followed by "
                // OR Z".
                foreach (int key in fieldHashtable.Keys) {
                    fieldCount++;
                    if (fieldCount > 1) {
                        searchCriteria += " OR ";
                    }
                    ArrayList values = (ArrayList)fieldHashtable[key];
                    string andOrCriteria = "";
                    for (int f = 0; f < values.Count; f++) {
                        if (f >= 1) {
                            andOrCriteria += " AND ";
                        }
                        andOrCriteria += values[f].ToString();
                    }

                    // A single condition for a field is written without parentheses.
                    if (values.Count > 1) {
                        searchCriteria = searchCriteria + " ( " + andOrCriteria + " ) ";
                    } else {
                        searchCriteria = searchCriteria + andOrCriteria;
                    }
                    searchCriteriaFound = true;
                }
            }
        }

        /// <summary>
        /// Returns a new collection holding only the Datepicker, DropDown, Listbox and InlineRadio
        /// controls that have a value. Every other control type is skipped, and the form's own
        /// collection is not changed here.
        /// </summary>
        private SearchFormControls RemoveSuppressedSearchFormControls(SearchForm searchForm) {
            SearchFormControls removeSearchFormControls = new SearchFormControls();
            foreach (SearchFormControl3 control in searchForm.searchControls.searchFormControls) {
                if (control.formControlType != FormControlType2.Datepicker && control.formControlType != FormControlType2.DropDown && control.formControlType != FormControlType2.Listbox && control.formControlType != FormControlType2.InlineRadio) {
                    continue;
                }
                if (control.HasValue) {
                    removeSearchFormControls.Add(control);
                }
            }
            return removeSearchFormControls;
        }

        /// <summary>
        /// Splits the field value on commas and returns a comma-separated list of SQL literals in
        /// single quotes, with embedded quotes doubled. For a non-case-sensitive SearchTextField,
        /// "a,O'Neil" gives "'a','o''neil'". Tokens holding a marker word are not quoted as values;
        /// they set formOperator or insert originalSearchValue. formOperator stays Idle when no
        /// operator marker appears.
        /// </summary>
        private string ValueToSearchString(string originalSearchValue, IFormSearchField node, out OperationState formOperator) {
            formOperator = OperationState.Idle;
            string valueToSearch = "";
            string[] values = node.Value.ToString().Split(',');

            for (int i = 0; i < values.Length; i++) {
                string value = values[i];
                // The pattern is case-sensitive and matches upper-case markers; the lower-case
                // comparisons below apply to the matched text.
                Regex regexPattern = new Regex("(GLEICH)|(BEGINNT_MIT)|(ENTHALT)");
                if (regexPattern.IsMatch(value)) {
                    MatchCollection matches = regexPattern.Matches(value);
                    foreach (Match match in matches) {
                        if (match.Value.ToLower().Equals("enthalt")) {
                            if (i > 0) {
                                valueToSearch += ",";
                            }
                            // The ENTHALT marker inserts originalSearchValue, always lower-cased,
                            // in place of the token.
                            valueToSearch += "'" + originalSearchValue.ToLower().Replace("'", "''") + "'";
                        } else if (match.Value.ToLower().Equals("beginnt_mit")) {
                            // The BEGINNT_MIT and GLEICH markers add no text; they only choose
                            // formOperator, and when a token holds both, the later match decides.
                            formOperator = OperationState.Running;
                        } else if (match.Value.ToLower().Equals("gleich")) {
                            formOperator = OperationState.Completed;
                        }
                    }
                } else {
                    if (i > 0) {
                        valueToSearch += ",";
                    }

                    // Only a SearchTextField that is not case-sensitive is lower-cased; every
                    // other field type keeps the case the user typed.
                    if (node is SearchTextField && !(node as SearchTextField).IsCaseSensitive) {
                        valueToSearch += "'" + value.ToLower().Replace("'", "''") + "'";
                    } else {
                        valueToSearch += "'" + value.Replace("'", "''") + "'";
                    }
                }
            }
            return valueToSearch;
        }

        #region Generate Where Statement for Lines ---------------------------
        /// <summary>
        /// Finds the repository field of the object level whose ID equals the control's
        /// RepositoryFieldID and builds one condition for it against the object level's name. The
        /// condition uses that repository field's DataType and LevelType.None, and cmdParams
        /// receives any parameters.
        /// </summary>
        private string GetExistsStatementWithObjectCode(Nornenia.API.ItemURI itemURI, Nornenia.Forms.Search.IFormSearchField currentField, HierarchyLevel objectHierarchyLevel, List<CmdParameterInfo> cmdParams) {

            #region securty to avoid invisible collumns
            // Only fields with presentation type "1" or "2" are matched. If none matches, the
            // field adds no condition.
            RepositoryField field = objectHierarchyLevel.Repository.repositoryFieldList.FirstOrDefault(x => { return ((x.PresentationType == "1" || x.PresentationType == "2") && (currentField as IFormControl).RepositoryFieldID == x.RepositoryFieldID); });
            if (field == null)
                return String.Empty;
            #endregion

            return BuildSearchCondition(currentField, objectHierarchyLevel.LevelName, field.DataType, cmdParams, LevelType.None);
        }

        /// <summary>
        /// Walks the object levels below hierarchyLevel depth-first and returns join text for
        /// permission tables. It stops early when it reaches an object level whose level number
        /// equals level. Each entry is either an Indexed repository with an ACL id column, which
        /// adds no join, or an Indexed, Permission or ParentIndexed repository, which adds a join
        /// to its permission table. Any other security mode adds no join and only recurses.
        /// </summary>
        private string GenerateAclCriteria(HierarchyLevel hierarchyLevel, int level) {
            string aclCriteria = "";
            foreach (KeyValuePair<int, HierarchyModule.ObjectLevel> pair in hierarchyLevel.ObjectLevels) {
                ObjectLevel objectLevel = pair.Value;
                Repository objectLevelRepository = objectLevel.HierarchyLevel.Repository;
                if (objectLevelRepository.AclIdColumnExists && objectLevelRepository.SecurityMode == RepositorySecurityMode.Indexed) {
                    if (level == objectLevel.HierarchyLevel.Level) {
                        // An Indexed repository with an ACL id column needs no permission table,
                        // so reaching the target level here returns only the text gathered so far.
                        return aclCriteria;
                    }
                }
                else if (objectLevelRepository.SecurityMode == RepositorySecurityMode.Indexed || objectLevelRepository.SecurityMode == RepositorySecurityMode.Permission || objectLevelRepository.SecurityMode == RepositorySecurityMode.ParentIndexed) {
                    // This assignment replaces, rather than appends to, any text gathered from
                    // earlier entries of this loop. The text has the form ",
                    // owner.permissionTableName" followed by the level's permission alias.
                    aclCriteria = ", " + objectLevelRepository.owner + "." + objectLevelRepository.permissionTableName + objectLevel.HierarchyLevel.PermissionTableAlias;
                    // The join condition ties the level's first primary key column to the same
                    // column in the permission table alias.
                    aclCriteria += " WHERE " + objectLevel.HierarchyLevel.LevelName + "." + objectLevelRepository.FirstPrimaryKey.ColumnName + "  = " + objectLevel.HierarchyLevel.PermissionTableAlias + "." + objectLevelRepository.FirstPrimaryKey.ColumnName;
                    if (level == objectLevel.HierarchyLevel.Level) {
                        // Abbruch des weiteren Verlaufs, da das ein Suchkriterum vom selektierte Level ist
                        return aclCriteria;
                    }
                }

                // Recursing into the object level adds the joins of its own object levels. A
                // return from inside the recursion only ends that call, so this loop then goes on
                // with the next entry.
                aclCriteria += GenerateAclCriteria(objectLevel.HierarchyLevel, level);
            }
            return aclCriteria;
        }
        #endregion
    }
}
