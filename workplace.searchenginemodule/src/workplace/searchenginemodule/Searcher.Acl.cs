/*
 * Builds the access-control parts of a search query for Searcher. Recursive walks over a
 * HierarchyLevel's ObjectLevels produce permission-table references, join conditions and read
 * filters, and each walk stops at the requested level number. Each level's Repository is fetched
 * through GetRepositoryCached, and repository-wide read rights are kept per repository id in
 * entryCache. ACL rule restrictions, repositories, associated field lists, repository fields and
 * column types are memoised in the shared SearchEngineModule.searchCache tables; here the ACL rule
 * table is trimmed once it grows past cacheLimit. The remaining helpers build an archive EID
 * string and write request parameters to the debug log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using App.Common;
using HierarchyCommon;
using HierarchyModule;
using inPoint.Common;
using log4net;
using Nornenia;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.Forms.Search;
using SearchBoxCommon;
using Nornenia.Security;
using workplace.AccessControlModule;
using wpcommon;

namespace workplace.searchenginemodule
{
    /// <summary>
    /// This class is used for defining the necessary variables to perform the search.
    /// </summary>
    public partial class Searcher
    {
        /// <summary>
        /// Returns the joins to the permission tables of the passed 'HierarchyLevel' and its subordinated levels.
        /// </summary>
        private string BuildPermissionJoins(HierarchyModule.HierarchyLevel level, int requestedLevell)
        {
            // Starts empty, so a level with no object levels yields an empty string.
            string restr = "";
            // Child object levels are visited in dictionary enumeration order, and the recursion
            // below makes the walk depth-first.
            foreach (KeyValuePair<int, ObjectLevel> objLevels in level.ObjectLevels)
            {
                KeyValuePair<int, ObjectLevel> curLevel = objLevels;
                ObjectLevel objLevel = curLevel.Value;

                Repository nextRep = GetRepositoryCached(SearchEngineModule.GetHierarchyService(), objLevel.HierarchyLevel.RepositoryID);

                bool joinPermissionTable = true;
                // A ModeElement repository whose table has an ACL id column gets no permission
                // table reference of its own. If it is the requested level, the walk ends with
                // what was collected so far; otherwise it only descends further.
                if (nextRep.AclIdColumnExists)
                {
                    switch (nextRep.SecurityMode)
                    {
                        case RepositorySecurityMode.ModeElement:
                            if (requestedLevell == objLevel.HierarchyLevel.Level)
                            {
                                return restr;
                            }
                            joinPermissionTable = false;
                            break;
                    }
                }

                if (joinPermissionTable)
                {
                    // For the three permission-table modes, the fragment combines the repository
                    // owner, its permission table name and the level's alias. Reaching the
                    // requested level returns at once, so deeper levels are not visited.
                    switch (nextRep.SecurityMode)
                    {
                        case RepositorySecurityMode.ModeElement:
                        case RepositorySecurityMode.ModeElement2:
                        case RepositorySecurityMode.UserIsAuthor:
                            restr = StringDecoder.ReadString(18049) + nextRep.owner + StringDecoder.ReadString(1052) + nextRep.permissionTableName + objLevel.HierarchyLevel.PermissionTableAlias;
                            if (requestedLevell == objLevel.HierarchyLevel.Level)
                            {
                                // Returning ends only the current recursion. The calling level
                                // appends this value and continues with its remaining sibling
                                // levels.
                                return restr;
                            }
                            break;
                    }
                }
                // Levels in other modes add no table themselves, but their children are still
                // searched, so a permission table further down is still reached.
                restr = restr + BuildPermissionJoins(objLevel.HierarchyLevel, requestedLevell);
            }
            return restr;
        }


        /// <summary>
        /// Returns the join clauses between the levels of the passed 'HierarchyLevel' and their permission tables.
        /// </summary>
        private string BuildLevelJoinClauses(HierarchyModule.HierarchyLevel level, int requestedLevel, string objectColName)
        {
            string restr = "";
            foreach (KeyValuePair<int, ObjectLevel> objLevels in level.ObjectLevels)
            {
                KeyValuePair<int, ObjectLevel> curLevel = objLevels;
                ObjectLevel objLevel = curLevel.Value;

                Repository nextRep = GetRepositoryCached(SearchEngineModule.GetHierarchyService(), objLevel.HierarchyLevel.RepositoryID);

                switch (nextRep.SecurityMode)
                {
                    case RepositorySecurityMode.ModeElement:
                    case RepositorySecurityMode.ModeElement2:
                    case RepositorySecurityMode.UserIsAuthor:
                        // The column name is lowercased and trimmed only for the suffix test. When
                        // it does not end with that fragment, fragment 8821 is placed before the
                        // condition.
                        string tmpObjCol = objectColName.ToLower().Trim();
                        // The condition pairs the first primary key column qualified by the level
                        // name with the same column qualified by the level's permission-table
                        // alias.
                        restr = (!tmpObjCol.EndsWith(StringDecoder.ReadString(18056)) ? StringDecoder.ReadString(8821) : "") + objLevel.HierarchyLevel.LevelName + StringDecoder.ReadString(1052) + objLevel.HierarchyLevel.Repository.FirstPrimaryKey.ColumnName + StringDecoder.ReadString(8993) + objLevel.HierarchyLevel.PermissionTableAlias + StringDecoder.ReadString(1052) + objLevel.HierarchyLevel.Repository.FirstPrimaryKey.ColumnName;
                        if (requestedLevel == objLevel.HierarchyLevel.Level) //did we find the level where permissions should start from?
                        {
                            return restr;
                        }
                        break;
                }
                // Levels in other security modes add nothing themselves, but their children are
                // still searched.
                restr = restr + BuildLevelJoinClauses(objLevel.HierarchyLevel, requestedLevel, objectColName);
            }

            return restr;
        }

        /// <summary>
        /// Retrieves the ACL Rule restriction for the passed request.
        /// There is a cache for the rule restrictions which have been previously retrieved.
        /// </summary>
        /// <param name="aUserId">the id of the user</param>
        /// <param name="aService">service to retrieve the field informations</param>
        /// <param name="aRepository">the repository to search in</param>
        ///<param name="aSearchTerm">the searchterm to search for</param>
        /// <param name="anAssignedAclName">the name of the assigned acl</param>
        private string GetAclRuleRestrictionCached(NorneniaUserId aUserId, HierarchyModule.Services aService, Repository aRepository, string aSearchTerm, out string anAssignedAclName)
        {
            anAssignedAclName = "";
            string sRuleRestr = "";
            // The key starts as user, repository id and search term joined by one separator.
            // Matching form values are appended below, so the same user and repository with
            // different filter values get separate cache entries.
            string sKey = aUserId.ToString() + StringDecoder.ReadString(715) + aRepository.repositoryID.ToString() + StringDecoder.ReadString(715) + aSearchTerm;

            // These are three parallel arrays with ten slots each. Slot i belongs to the i-th
            // associated field, and slots without a form value stay null.
            string[] fields = new string[10];
            string[] values = new string[10];
            string[] compareOps = new string[10];

            RepositoryFieldList fieldArray = null;

            // The fields come from the repository's classification hierarchy id, not from its
            // repository id.
            fieldArray = GetAssociatedFieldsCached(aService, aRepository.classificationHierarchyID);

            int i = 0;
            foreach (RepositoryField f in fieldArray)
            {
                // Each column name is qualified with the search term as its prefix.
                fields[i] = aSearchTerm + StringDecoder.ReadString(1052) + f.ColumnName;
                // Every form control with the same column name and a value is applied. If several
                // match, the last one's value and operator stay in the slot, while all of them are
                // appended to the key.
                foreach (SearchFormControl3 formcontrol in FormControls)
                {
                    if (f.ColumnName == formcontrol.columnName)
                    {
                        if (formcontrol.HasValue)
                        {
                            // Forms-based controls supply a typed Value and an Operator object;
                            // other controls supply the raw _value and searchOperator strings.
                            if (formcontrol.IsNorneniaForms)
                            {
                                sKey = sKey + f.ColumnName + StringDecoder.ReadString(18067) + formcontrol.Value.ToString();
                                values[i] = formcontrol.Value.ToString();
                                compareOps[i] = formcontrol.Operator.Name;
                            }
                            else
                            {
                                sKey = sKey + f.ColumnName + StringDecoder.ReadString(18067) + formcontrol._value;
                                values[i] = formcontrol._value;
                                compareOps[i] = formcontrol.searchOperator;
                            }
                        }
                    }
                }
                i++;
            }

            // On a hit, the restriction and the assigned ACL name are both read from tables keyed
            // the same way.
            if (SearchEngineModule.searchCache.aclReadRuleRestr.Contains(sKey))
            {
                // get ACL Rule Restr from cache
                sRuleRestr = (string)SearchEngineModule.searchCache.aclReadRuleRestr[sKey];
                anAssignedAclName = (string)SearchEngineModule.searchCache.assignedacl[sKey];
            }
            else
            {
                // ACL Rule Restr is not available in cache
                sRuleRestr = DataAccess.GetAclRuleRestriction(aUserId, aRepository.tableID, fieldArray.Count - 1,
                fields, values, compareOps, StringDecoder.ReadString(18070), out anAssignedAclName);

                //clear cache items, if we hit a limit
                if (SearchEngineModule.searchCache.aclReadRuleRestr.Count > cacheLimit)
                {
                    if (SearchEngineModule.searchCache.aclReadRuleRestrLRU.Count > 0)
                    {
                        // Cache hits never reorder this list, so index 0 is the key that was
                        // inserted earliest.
                        string oldestKey = SearchEngineModule.searchCache.aclReadRuleRestrLRU[0].ToString();
                        SearchEngineModule.searchCache.aclReadRuleRestr.Remove(oldestKey);
                        SearchEngineModule.searchCache.assignedacl.Remove(oldestKey);
                        SearchEngineModule.searchCache.aclReadRuleRestrLRU.RemoveAt(0);
                    }
                }

                // store in cache
                SearchEngineModule.searchCache.aclReadRuleRestr[sKey] = sRuleRestr;
                SearchEngineModule.searchCache.assignedacl[sKey] = anAssignedAclName;
                int i2 = SearchEngineModule.searchCache.aclReadRuleRestrLRU.Add(sKey);
            }
            return sRuleRestr;
        }

        /// <summary>
        /// This function recursivly traverses the passed 'HierarchyLevel' and returns the read permission restriction.
        /// </summary>
        /// <param name="level">the level to start from</param>
        /// <param name="requestedLevel">the level  recursion should stop, even if there are subordinated levels below requested level</param>
        /// <param name="itemUri">the item URI of the repository</param>
        /// <param name="searchTerm">the search term to search for</param>
        /// <param name="aParameters">all parameters from the request</param>
        private string BuildReadAclFilter(HierarchyModule.HierarchyLevel level, int requestedLevel, ItemURI itemUri, string searchTerm, List<CmdParameterInfo> aParameters)
        {
            string restr = "";
            foreach (KeyValuePair<int, ObjectLevel> objLevels in level.ObjectLevels)
            {
                KeyValuePair<int, ObjectLevel> curLevel = objLevels;
                ObjectLevel objLevel = curLevel.Value;

                Repository nextRep = GetRepositoryCached(SearchEngineModule.GetHierarchyService(), objLevel.HierarchyLevel.RepositoryID);

                switch (nextRep.SecurityMode)
                {
                    case RepositorySecurityMode.ModeElement:
                    case RepositorySecurityMode.ModeElement2:
                    case RepositorySecurityMode.UserIsAuthor:
                        // This can still refuse when the repository's archived-author extended
                        // property is set. The level then adds no filter, but the requested-level
                        // check below still applies.
                        if (ShouldApplyAclFilter(nextRep))
                        {
                            string aViewRuleRestr = BuildPermissionFilter(User.Id, FolderAcl.Read, objLevel.HierarchyLevel, aParameters);
                            // The connector depends on whether the uppercased search term contains
                            // fragment 8803. Because the test is > 0, a match at index 0 counts as
                            // absent.
                            if (searchTerm.ToUpper().IndexOf(StringDecoder.ReadString(8803)) > 0)
                            {
                                restr = restr + StringDecoder.ReadString(8821) + aViewRuleRestr;
                            }
                            else
                            {
                                restr = restr + StringDecoder.ReadString(8803) + aViewRuleRestr;
                            }
                        }

                        if (requestedLevel == objLevel.HierarchyLevel.Level)
                        {
                            return restr;
                        }
                        break;

                    case RepositorySecurityMode.ActiveDirectory:
                        // Repository-wide read rights decide this branch. When read is denied, a
                        // fixed fragment is appended, chosen by the same search-term test; when
                        // read is allowed, nothing is added.
                        AccessRights repoAclInfo = GetRepositoryAccess(nextRep);
                        if (!repoAclInfo.ReadAllowed)
                        {
                            if (searchTerm.ToUpper().IndexOf(StringDecoder.ReadString(8803)) > 0)
                            {
                                restr = restr + StringDecoder.ReadString(17865);
                            }
                            else
                            {
                                restr = restr + StringDecoder.ReadString(12960);
                            }
                        }

                        if (requestedLevel == objLevel.HierarchyLevel.Level)
                        {
                            return restr;
                        }
                        break;
                }

                // Levels in any other mode, and levels in the handled modes that are not the
                // requested one, continue into their children, and the result is appended after
                // this level's own fragment.
                restr = restr + BuildReadAclFilter(objLevel.HierarchyLevel, requestedLevel, itemUri, searchTerm, aParameters); //further traverse into lower level
            }
            return restr;
        }


        private AccessRights GetRepositoryAccess(Repository repo)
        {
            // Results are cached by repository id alone, so the first result stored for an id is
            // returned for every later lookup of that id in entryCache.
            if (entryCache.ContainsKey(repo.repositoryID))
            {
                return entryCache[repo.repositoryID];
            }

            bool readAllowed = false;
            bool readIsAllowedForCreator = false;
            // search repositories use the defaultACLID
            if (repo.repositoryObjectType == RepositoryObjectType.Search || repo.repositoryObjectType == RepositoryObjectType.ApplicationMenu) //search or appmenu repository
            {
                readAllowed = SecurityManager.IsAclRightAllowed(User, repo.defaultACLID, (ObjectACL)FolderAcl.Read, false);
            }
            else if (repo.repositoryObjectType == RepositoryObjectType.Structure || repo.repositoryObjectType == RepositoryObjectType.Report || repo.repositoryObjectType == RepositoryObjectType.DocumentShortcut) //structure, report or doc. shortcut repository
            {
                // Structure, report and document-shortcut repositories use the document read
                // right. Only when that is denied and the table has a creator column is the
                // owner-specific permission consulted.
                readAllowed = SecurityManager.IsAclRightAllowed(User, repo.defaultACLID, (ObjectACL)DocumentAcl.Read, false);
                if (!readAllowed && repo.docCreatorIdColumnExists)
                {
                    readIsAllowedForCreator = AccessControlModule.AccessControlModule.GetServices().IsAllowedForOwner(DocumentAcl.Read, repo.defaultACLID);
                }
            }

            // Other repository types keep both flags false, which BuildReadAclFilter treats as
            // read denied.
            AccessRights repoAclInfo = new AccessRights(readAllowed, readIsAllowedForCreator);
            entryCache[repo.repositoryID] = repoAclInfo;
            return repoAclInfo;
        }

        private string FormatUnlessFlagged(string docCreatorIdColumn, bool readIsAllowedForCreator)
        {
            // When creators may read, no extra condition is returned. Otherwise the column name is
            // placed into the fragment read from StringDecoder, used as a format template.
            if (readIsAllowedForCreator)
            {
                return "";
            }
            return string.Format(StringDecoder.ReadString(18079), docCreatorIdColumn);
        }

        private bool ShouldApplyAclFilter(Repository repo)
        {
            // Returns true only for the three permission-table modes, and only when the
            // UserIsAuthor_Archived extended property is not set to the given fragment.
            return (repo.SecurityMode == RepositorySecurityMode.ModeElement || repo.SecurityMode == RepositorySecurityMode.ModeElement2 || repo.SecurityMode == RepositorySecurityMode.UserIsAuthor)
                        && !repo.ExtendedProperty.IsExtendedProperySet((RepExtendedPropertyKeys)RepExtendedConstants.RepExtendedPropertyKeys.UserIsAuthor_Archived, StringDecoder.ReadString(12498));
        }

        /// <summary>
        /// Returns the id of the archive and the unit for the passed archive code and the unit code.
        /// </summary>
        private string GetArchiveEid(string archiveCode, string unitCode)
        {
            short archiveId = Int16.MinValue;
            short unitId = Int16.MinValue;

            // The Int16.MinValue starting values are replaced through the out parameters. The EID
            // combines Archive.Location with the returned archive and unit ids.
            Archive.GetArchiveAndUnitID(archiveCode, unitCode, out archiveId, out unitId);
            return (new EID(Archive.Location, archiveId, unitId)).ToString();
        }


        /// <summary>
        /// Prints the passed parameters using log4Net
        /// </summary>
        /// <param name="cmdParameters"></param>
        private void LogParameters(ArrayList cmdParameters)
        {
            int i = 0;
            if (cmdParameters != null)
            {
                // The foreach casts each element, so every entry must be a CmdParameterInfo.
                // Numbering starts at 1, so the first parameter is logged as 1.
                foreach (CmdParameterInfo p in cmdParameters)
                {
                    i++;
                    Logger.Log.Debug(StringDecoder.ReadString(18176) + i + StringDecoder.ReadString(712) + p.ParameterName + StringDecoder.ReadString(18201) + p.ParameterValue + StringDecoder.ReadString(926));
                }
            }
        }

        /// <summary>
        /// Prints the passed parameters using log4Net
        /// </summary>
        /// <param name="cmdParameters"></param>
        private void LogParameters(List<CmdParameterInfo> cmdParameters)
        {
            int i = 0;
            if (cmdParameters != null)
            {
                // Numbering is the same as in the ArrayList overload; a null list logs nothing.
                foreach (CmdParameterInfo p in cmdParameters)
                {
                    i++;
                    Logger.Log.Debug(StringDecoder.ReadString(18176) + i + StringDecoder.ReadString(712) + p.ParameterName + StringDecoder.ReadString(18201) + p.ParameterValue + StringDecoder.ReadString(926));
                }
            }
        }


        /// <summary>
        /// A cached version of 'GetRepository'.
        /// </summary>
        private Repository GetRepositoryCached(HierarchyModule.Services hierarchyService, int repositoryId)
        {
            Repository repository = null;

            // Repositories are kept by integer id in the shared search cache, and a loaded
            // repository is stored for all later lookups there.
            if (SearchEngineModule.searchCache.repositories.Contains(repositoryId))
            {
                repository = (Repository)SearchEngineModule.searchCache.repositories[repositoryId];
            }
            else
            {
                repository = hierarchyService.GetRepository(repositoryId, false);
                SearchEngineModule.searchCache.repositories[repositoryId] = repository;
            }
            return repository;
        }


        /// <summary>
        /// A cached version of 'GetAssociatedFields'.
        /// </summary>
        private RepositoryFieldList GetAssociatedFieldsCached(HierarchyModule.Services hierarchyService, int pk)
        {
            RepositoryFieldList fieldArray = null;

            // The id is turned into a string for both lookup and store, so the key types match.
            if ((SearchEngineModule.searchCache.assocRepFieldList.Contains(pk.ToString())))
            {
                fieldArray = (RepositoryFieldList)SearchEngineModule.searchCache.assocRepFieldList[pk.ToString()];
            }
            else
            {
                fieldArray = hierarchyService.GetAssociatedFields(pk);
                SearchEngineModule.searchCache.assocRepFieldList[pk.ToString()] = fieldArray;
            }
            return fieldArray;

        }


        /// <summary>
        /// A cached version of 'GetRepositoryField'.
        /// </summary>
        private RepositoryField GetRepositoryFieldCached(HierarchyModule.Services hierarchyService, string tableName, int columnId)
        {
            RepositoryField retVal = null;
            // The key joins table name and column id, but the fetch below uses only the column id.
            // The same column under another table name is therefore fetched again and stored under
            // its own key.
            string cacheKey = tableName + StringDecoder.ReadString(715) + columnId.ToString();


            if (SearchEngineModule.searchCache.repositoryFields.Contains(cacheKey))
            {
                retVal = (RepositoryField)SearchEngineModule.searchCache.repositoryFields[cacheKey];
            }
            else
            {
                retVal = hierarchyService.GetRepositoryField(columnId);
                SearchEngineModule.searchCache.repositoryFields[cacheKey] = retVal;
            }

            return retVal;
        }


        /// <summary>
        /// A cached version of 'GetColumnDataType'.
        /// </summary>
        private Nornenia.DB.DBAccess.FieldType GetColumnTypeCached(string tableName, string colName, string seperator)
        {
            Nornenia.DB.DBAccess.FieldType returnval;

            // The key joins table, column and separator, so a different separator argument gives a
            // separate entry.
            string cachKey = tableName + StringDecoder.ReadString(715) + colName + StringDecoder.ReadString(715) + seperator;
            if (SearchEngineModule.searchCache.columnInfos.Contains(cachKey))
            {
                returnval = (Nornenia.DB.DBAccess.FieldType)SearchEngineModule.searchCache.columnInfos[cachKey];
            }
            else
            {
                // Column types are read through the hierarchy module's own service rather than one
                // passed in by the caller.
                returnval = HierarchyModule.HierarchyModule.GetServices().GetColumnDataType(tableName, colName, seperator);
                SearchEngineModule.searchCache.columnInfos[cachKey] = returnval;
            }
            return returnval;
        }
    }
}
