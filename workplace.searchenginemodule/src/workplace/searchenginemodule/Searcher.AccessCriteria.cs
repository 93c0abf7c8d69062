/*
 * Builds the SQL join and filter text that limits a legacy search to rows the user may see.
 * BuildSearchCriteria walks the hierarchy levels, drops those that need no filter, and merges each
 * kept level's output from AppendLevelCriteria into two where-clause strings and a duplicates
 * flag. AppendLevelCriteria adds a permission join and, in some security modes, an ACL filter
 * whose values go into the shared parameter list. CollectFormFieldCriteria turns search form
 * fields into join and condition text for each document level. Share searches skip the level walk
 * and use the share's own level.
 */
#region "Usings"

using AccessControlModule = workplace.AccessControlModule;
using HierarchyCommon;
using HierarchyModule;
using Nornenia;
using Nornenia.API;
using Nornenia.DB;
using Nornenia.Security;
using Nornenia.Forms.Search;
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using wpcommon;
using FieldType = Nornenia.DB.DBAccess.FieldType;
#endregion

namespace workplace.searchenginemodule
{
    /// <summary>
    /// legacy searcher
    /// </summary>
    public partial class Searcher
    {
        #region PRIVATE Methods

        private void BuildSearchCriteria(HierarchyLevel firstHl, HierarchyLevel searchedHl,
            HierarchyLevelList allHls, out string whereClause, out string whereCLauseWithoutTableName, List<CmdParameterInfo> searchParameters, out bool hasDuplicates)
        {
            whereClause = "";
            whereCLauseWithoutTableName = "";
            hasDuplicates = false;
            if (!ItemURI.IsShare)
            {
                // Holds the ancestor repository IDs already added, so several granularity levels
                // under one parent repository add that parent's criteria only once.
                List<int> handledRepIDs = new List<int>();

                foreach (HierarchyLevel hl in allHls)
                {
                    // A level is kept only if it is a FulltextRecord no deeper than firstHl, or a
                    // RecordDescription at most one level deeper. With firstHl at level 2, a
                    // FulltextRecord at 2 and a RecordDescription at 3 are kept, but a
                    // FulltextRecord at 3 is skipped.
                    if ((hl.Level > firstHl.Level || hl.LevelType != LevelType.FulltextRecord)
                        && (hl.Level > firstHl.Level + 1 || hl.LevelType != LevelType.RecordDescription))
                        continue;

                    //search info
                    if (!IsFulltext)
                    {
                        // In a non-fulltext search without checks on all levels, a FulltextRecord
                        // level in a non-granularity repository is filtered only when it is the
                        // searched level.
                        if (!ConfigurationFileManager.PermissionCheckInAllLevels)
                        {
                            if (hl.Repository.SecurityMode != RepositorySecurityMode.granularity)
                            {
                                if (searchedHl.Level != hl.Level)
                                {
                                    if (hl.LevelType == LevelType.FulltextRecord)
                                        continue;
                                }
                            }
                        }
                    }
                    // In fulltext mode, levels in NoAccessControl, TableDependent or custom
                    // repositories add nothing. A granularity level also adds nothing when its
                    // parent repository is NoAccessControl.
                    if (IsFulltext)
                    {
                        if (hl.Repository.SecurityMode == RepositorySecurityMode.NoAccessControl)
                            continue;
                        if (hl.Repository.SecurityMode == RepositorySecurityMode.TableDependent)
                            continue;
                        if (hl.Repository.SecurityMode == RepositorySecurityMode.custom)
                            continue;
                        // hole rep mode inherited from parent
                        if (hl.Repository.SecurityMode == RepositorySecurityMode.granularity)
                        {
                            if (hl.AncestorLevel.Repository.SecurityMode == RepositorySecurityMode.NoAccessControl)
                                continue;
                        }
                    }



                    string tmpWhereClause = "";
                    string tmpWhereClauseWithoutTableName = "";
                    bool tmpHasDuplicates = false;
                    // A granularity level takes its criteria from its ancestor level, not from
                    // itself.
                    if (hl.Repository.SecurityMode != RepositorySecurityMode.granularity)
                        AppendLevelCriteria(hl, out tmpWhereClause,
                            out tmpWhereClauseWithoutTableName, searchParameters, out tmpHasDuplicates);
                    else
                    {
                        if (hl.AncestorLevel == null)
                            throw new ApplicationException("Granularly security level does not have any parents." +
                                "Repository that corresponds to this node:" + hl.Repository.repositoryName);

                        if (handledRepIDs.Contains(hl.AncestorLevel.Repository.repositoryID))
                            continue;
                        AppendLevelCriteria(hl.AncestorLevel, out tmpWhereClause,
                            out tmpWhereClauseWithoutTableName, searchParameters, out tmpHasDuplicates);
                        handledRepIDs.Add(hl.AncestorLevel.Repository.repositoryID);
                    }

                    // AND is added only when both the running clause and the new fragment are
                    // non-empty, so empty fragments never leave a stray separator. Join text in
                    // whereClause is appended with no separator.
                    if (!String.IsNullOrEmpty(whereCLauseWithoutTableName))
                    {
                        if (!String.IsNullOrEmpty(tmpWhereClauseWithoutTableName))
                            whereCLauseWithoutTableName += AND;
                    }
                    whereClause += tmpWhereClause;
                    whereCLauseWithoutTableName += tmpWhereClauseWithoutTableName;

                    // Once any level reports duplicates, the flag stays true.
                    if (!hasDuplicates) hasDuplicates = tmpHasDuplicates;

                }
            }
            else
            {
                // For a share, the level named by the share's hierarchy and level IDs is used
                // directly, and its output replaces the empty defaults.
                HierarchyLevel shareLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(ItemURI.ShareHierarchyId, ItemURI.ShareLevelId);
                this.AppendLevelCriteria(shareLevel, out whereClause, out whereCLauseWithoutTableName, searchParameters, out hasDuplicates);
            }

        }


        /// <summary>
        /// Outputs start empty, and filter values are appended to the caller's parameter list.
        /// hasDuplicates becomes true only when a TableDependent repository denies read, or when
        /// folder read authorization fails for a share.
        /// </summary>
        private void AppendLevelCriteria(HierarchyLevel hl, out string whereClause,
            out string whereClauseWithoutTableName, List<CmdParameterInfo> parameters, out bool hasDuplicates)
        {

            whereClause = "";
            whereClauseWithoutTableName = "";
            hasDuplicates = false;

            // The permission join is added for every mode except TableDependent, and never for
            // shares.
            if (hl.Repository.SecurityMode != RepositorySecurityMode.TableDependent)
            {
                if (!ItemURI.IsShare)
                {
                    whereClause += BuildPermissionJoin(hl, hl.Repository, false);
                }
            }


            if (!IsFulltext)
            {
                if (!ItemURI.IsShare)
                {
                    if (hl.Repository.SecurityMode == RepositorySecurityMode.hide ||
                        (hl.Repository.SecurityMode == RepositorySecurityMode.readonly_
                        || hl.Repository.SecurityMode == RepositorySecurityMode.NoAccessControl))
                    {


                        // The ACL filter applies only to document and image repositories that
                        // ShouldApplyAclFilter accepts. Its text goes only into the clause without
                        // table names, and its values go into parameters.
                        if (ShouldApplyAclFilter(hl.Repository) && (
                            hl.Repository.repositoryObjectType == RepositoryObjectType.DocRepository
                            || hl.Repository.repositoryObjectType == RepositoryObjectType.ImageRepository))
                        {

                            whereClauseWithoutTableName += BuildPermissionFilter(this.User.Id, FolderAcl.Read, hl, parameters);

                        }
                    }
                    else if (hl.Repository.SecurityMode == RepositorySecurityMode.TableDependent)
                    {
                        // TableDependent repositories get no filter text. A denied read is
                        // reported only through hasDuplicates.
                        AccessRights check = GetRepositoryAccess(hl.Repository);
                        if (!check.ReadAllowed)
                            hasDuplicates = true;
                    }

                }
                else
                {
                    // For a share, read access is checked against the share URI itself instead of
                    // adding filter text.
                    bool hasRight = AccessControlModule.SecurityManager.TryAuthorizeFolder(User, FolderAcl.Read, ItemURI, (List<NameValue>)null);
                    if (!hasRight)
                        hasDuplicates = true;
                }
            }

        }
        
        /// <summary>
        /// alreadyHandled is owned by the caller and keeps growing across calls, so each document
        /// table is joined at most once. whereClause is set only by the first table in this call
        /// that is not yet handled.
        /// </summary>
        private void CollectFormFieldCriteria(HierarchyModule.Services hm, SearchBoxCommon.SearchFormControls searchformControls, HierarchyModule.HierarchyLevel hl, out string whereClause, out string whereClauseWithoutTableName, List<CmdParameterInfo> parameters, StringCollection alreadyHandled)
        {

            whereClause = "";
            whereClauseWithoutTableName = ""; 
                if (searchformControls != null)
                {
                    foreach (HierarchyModule.DocumentLevel docline in hl.DocumentLevels.Values)
                {
                    // Field list of the document level's repository. A form field counts only if
                    // its column exists there.
                    HierarchyCommon.RepositoryFieldList allfields = hm.GetRepositoryFieldList(docline.HierarchyLevel.RepositoryID);
                    foreach (IFormSearchField sField in searchformControls.searchFormControls)
                    {
                        // Only form fields that belong to a RecordDescription level add
                        // conditions.
                        HierarchyModule.HierarchyLevel searchedLine = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(hl.HierarchyID,sField.LevelId);
                        if (searchedLine.LevelType == HierarchyCommon.LevelType.RecordDescription)
                        {
                            if (allfields.Contains(sField.ColumnName))
                            {

                                // The column type must match in both the document level's table
                                // and the searched level's table, because the condition is built
                                // with that one type. A mismatch throws.
                                FieldType t = GetColumnTypeCached(docline.HierarchyLevel.Owner, docline.HierarchyLevel.Repository.descTableName, sField.ColumnName);
                                FieldType t2 = GetColumnTypeCached(searchedLine.Owner, searchedLine.Repository.descTableName, sField.ColumnName);
                                if (t == t2)
                                {
                                    if (!alreadyHandled.Contains(docline.HierarchyLevel.FullTableName))
                                    {
                                        if (whereClause == "")
                                        {
                                            // The join runs from the level's table to the
                                            // description table on Doc_Id. It is built only when
                                            // whereClause is still empty.
                                            whereClause = docline.HierarchyLevel.FullTableName + " on Docs" + docline.HierarchyLevel.LevelID.ToString() + ".Doc_Id = desc" +
                                                docline.HierarchyLevel.Repository.fullDescTableName + ".Doc_Id and desc" + docline.HierarchyLevel.LevelName;
                                        }
                                        if (whereClauseWithoutTableName == "")
                                        {
                                            // The link condition joins on Doc_Id and on the first
                                            // primary key column of hl's repository. It is used
                                            // only if no condition has been written yet.
                                            whereClauseWithoutTableName = "Docs" + docline.HierarchyLevel.LevelID.ToString() + ".Doc_Id = desc" +
                                                docline.HierarchyLevel.LevelName + ".Doc_Id and desc" + docline.HierarchyLevel.LevelName + "." 
                                                + hl.Repository.FirstPrimaryKey.ColumnName + " = desc" + hl.LevelName + "." + hl.Repository.FirstPrimaryKey.ColumnName;
                                        }
                                        // Marked as handled so later fields and calls do not join
                                        // this table again.
                                        alreadyHandled.Add(docline.HierarchyLevel.FullTableName);
                                    }
                                    // Each condition is joined with AND. It uses the document
                                    // level's name as its alias and is built as a Folder-type
                                    // condition.
                                    if (!String.IsNullOrEmpty(whereClauseWithoutTableName))
                                    {
                                        whereClauseWithoutTableName += AND;
                                    }
                                   whereClauseWithoutTableName += BuildSearchCondition(sField, docline.HierarchyLevel.LevelName, t, parameters, HierarchyCommon.LevelType.Folder);
                                }
                                else throw new ApplicationException("Tableslookup error: field " + sField.ColumnName + " has different type for different levels");
                            }

                        }
                    }
                }
              }
        }

        #endregion
    }
}
