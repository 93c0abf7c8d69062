/*
 * Serves lookups over the hierarchy map held by hierarchyManager, which is keyed by hierarchy ID.
 * Callers can get whole hierarchies, summary info, or levels found by ID, depth, parent, name or
 * repository. A missing ID is handled in different ways: some methods throw
 * HierarchyNotFoundException, some throw a plain Exception after a Contains check, and the rest
 * use the indexer directly. The item-creation paths write through SaveHierarchyItem. The overload
 * that takes a DBContext then records the saved values as a child under the parent's folder level.
 */
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using System.Xml.Serialization;
using HierarchyCommon;
using Nornenia.API;
using Nornenia.Archive.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using workplace;
using workplace.plugin;
using wpcommon;

namespace HierarchyModule
{
    public partial class HierarchyModule : MarshalByRefObject, IModuleModel
    {
        /// <summary>
        /// Scans every hierarchy in turn; returns an empty list, not null, when no hierarchy has
        /// the given type.
        /// </summary>
        internal List<Hierarchy> GetHierarchiesByType(HierarchyType type)
        {
            var result = new List<Hierarchy>();
            foreach (var hier in hierarchyManager.Hierarchies)
            {
                Hierarchy h = hier.Value;
                if (h.HierarchyType == type)
                {
                    result.Add(h);
                }
            }

            return result;
        }

        internal IList<HierarchyInfo> GetHierarchyInfoList()
        {
            var result = new List<HierarchyInfo>();
            foreach (var hier in hierarchyManager.Hierarchies)
            {
                Hierarchy h = hier.Value;
                // Only Archive, LogArchive, DispatcherLog and EmailDispatcherLog hierarchies are
                // kept; every other type is skipped by the continue.
                if (h.HierarchyType != HierarchyType.Archive
                    && h.HierarchyType != HierarchyType.LogArchive
                    && h.HierarchyType != HierarchyType.DispatcherLog
                    && h.HierarchyType != HierarchyType.EmailDispatcherLog)
                {
                    continue;
                }
                HierarchyInfo hi = h.GetHierarchyInfo();
                result.Add(hi);
            }
            return result;
        }

        public Hierarchy GetHierarchyFull(int hierarchyID)
        {
            return hierarchyManager.Hierarchies[hierarchyID];
        }

        public Hierarchy GetTenantHierarchyFull(int tenantId, int hierarchyID)
        {
            Hierarchy hierarchyInfo = hierarchyManager.Hierarchies[hierarchyID];
            // A tenant ID of 0 on either side matches anything. For example, tenant 0 sees every
            // hierarchy, a hierarchy with TenantId 0 is visible to every tenant, and tenant 5
            // asking for a hierarchy of tenant 7 gets the exception.
            if (tenantId == 0 || hierarchyInfo.TenantId == 0 || tenantId == hierarchyInfo.TenantId)
            {
                return hierarchyInfo;
            }
            throw new HierarchyNotFoundException($"Hierarchy {hierarchyID} not found in tenant {tenantId}.");
        }

        /// <summary>
        /// Returns the summary built by GetHierarchyInfo rather than the Hierarchy object;
        /// TryGetValue does the existence check and the fetch in one lookup.
        /// </summary>
        public HierarchyInfo GetHierarchy(int hierarchyID)
        {
            if (hierarchyManager.Hierarchies.TryGetValue(hierarchyID, out Hierarchy hierarchyInfo))
            {
                return hierarchyInfo.GetHierarchyInfo();
            }
            throw new HierarchyNotFoundException($"Hierarchy {hierarchyID} not found.");
        }

        /// <summary>
        /// Returns the same object as GetHierarchyFull, but an unknown ID raises
        /// HierarchyNotFoundException here.
        /// </summary>
        public Hierarchy GetFullHierarchy(int hierarchyID)
        {
            if (hierarchyManager.Hierarchies.TryGetValue(hierarchyID, out Hierarchy hierarchyInfo))
            {
                return hierarchyInfo;
            }
            throw new HierarchyNotFoundException($"Hierarchy {hierarchyID} not found.");
        }

        /// <summary>
        /// The tenant matching rule for this summary form is applied inside hierarchyManager, not
        /// in this class.
        /// </summary>
        public HierarchyInfo GetTenantHierarchy(int tenantId, int hierarchyID)
        {
            return hierarchyManager.GetTenantHierarchy(tenantId, hierarchyID);
        }

        public HierarchyLevel GetRootHierarchyLevel(int hierarchyID)
        {
            if (hierarchyManager.Hierarchies.Contains(hierarchyID))
            {
                return hierarchyManager.Hierarchies[hierarchyID].RootHierarchyLevel;
            }
            // This is a plain Exception, so callers that catch only HierarchyNotFoundException
            // will not catch it.
            throw new Exception($"Hierarchy {hierarchyID} not found.");
        }

        /// <summary>
        /// This method and the next three index the map without a prior Contains check and leave
        /// the level search to the Hierarchy.
        /// </summary>
        public HierarchyLevel GetHierarchyLevel(int hierarchyID, int levelID)
        {
            return hierarchyManager.Hierarchies[hierarchyID].FindLevelByID(levelID);
        }

        public HierarchyLevel GetHierarchyLevelRec(int hierarchyID, int recursiveDepth)
        {
            return hierarchyManager.Hierarchies[hierarchyID].GetRecursiveLevel(recursiveDepth);
        }

        public HierarchyLevelList GetFolderHierarchyLevels(int hierarchyID, int level)
        {
            return hierarchyManager.Hierarchies[hierarchyID].GetLevelsAtDepth(level);
        }

        public HierarchyLevel GetParentHierarchyLevel(int hierarchyID, int levelID)
        {
            return hierarchyManager.Hierarchies[hierarchyID].GetParentLevel(levelID);
        }
        /// <summary>
        /// The recursion index, level name and level type are all passed on to
        /// FindLevelByIDAndTable, which selects the level.
        /// </summary>
        internal HierarchyLevel GetHierarchyLevelByName(int hierarchyID, int recursionIndex, string levelName, LevelType levelType)
        {
            if (hierarchyManager.Hierarchies.Contains(hierarchyID))
            {
                return hierarchyManager.Hierarchies[hierarchyID].FindLevelByIDAndTable(recursionIndex, levelName, levelType);
            }
            throw new Exception($"Hierarchy {hierarchyID} not found.");
        }

        public List<HierarchyLevel> GetHierarchyLevelsByRepId(int hierarchyID, int repositoryId)
        {
            return hierarchyManager.Hierarchies[hierarchyID].GetHierarchyLevelsByRepId(repositoryId);
        }

        internal HierarchyLevelInfo GetHierarchyLevelInfo2(int hierarchyId, int childLevelId)
        {
            if (hierarchyManager.Hierarchies.Contains(hierarchyId))
            {
                return hierarchyManager.Hierarchies[hierarchyId].GetHierarchyLevelInfo(childLevelId);
            }
            throw new Exception($"Hierarchy {hierarchyId} not found.");
        }

        /// <summary>
        /// Field filtering by user and access type happens in hierarchyManager.LoadFieldsForUser.
        /// </summary>
        internal RepositoryFieldList GetRepositoryFieldList(int hierarchyID, ResultFormat3 resultFormat, NorneniaUserId norneniaUserId, ReposistoryFieldAcl accessType)
        {
            return hierarchyManager.LoadFieldsForUser(hierarchyID, resultFormat, norneniaUserId, accessType);
        }

        /// <summary>
        /// Returns true only for the integer types and Decimal; Single, Double, Currency, SByte and
        /// VarNumeric fall through to false.
        /// </summary>
        private bool IsNumericDbType(DbType db)
        {
            switch (db)
            {
                case DbType.Byte:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                case DbType.Decimal:
                    return true;
            }
            return false;
        }

        public List<NameValue> CreateMasterItem(INornenia4User pu, Repository rep, List<NameValue> masterItemFields)
        {
            // The connection is opened here and disposed when SaveHierarchyItem returns. The save
            // gets no parent URI and no transaction.
            using (var pmdbconn = ConfigurationFileManager.NorneniaDbConnection)
            {
                return SaveHierarchyItem(pmdbconn, pu, null, masterItemFields, null, false);
            }
        }

        /// <summary>
        /// Builds column-name/value pairs for the URI's repository. Returns an empty list when no
        /// repository is found.
        /// </summary>
        public List<NameValue> GetKeysForUri(ItemURI itemUri)
        {
            var result = new List<NameValue>();
            Repository rep
                = GetRepositoryForUri(itemUri);
            if (rep == null)
            {
                return result;
            }
            foreach (RepositoryField relpField in rep.PrimaryKeys)
            {
                object pkValue = null;
                // Matches a URI key to a repository key by comparing the key name with RelpID.
                var pkField = itemUri.PrimaryKeys.FirstOrDefault(pk => pk.Name == relpField.RelpID);
                if (pkField == null)
                {
                    // If there is no matching name and the URI has exactly one key, that key's
                    // string form is used. Otherwise the key cannot be mapped and the method
                    // throws.
                    if (itemUri.PrimaryKeys.Count == 1)
                    {
                        pkValue = itemUri.FirstPrimaryKeyAsString;
                    }
                    else
                    {
                        throw new Exception($"Unknown primary key field for \"{itemUri}\".");
                    }
                }
                else
                {
                    pkValue = pkField.Value;
                }
                // Converts the value to the column's type with the invariant culture, so "42"
                // becomes 42 for an Int32 column. A value that cannot convert makes
                // Convert.ChangeType throw.
                result.Add(new NameValue(relpField.ColumnName, Convert.ChangeType(pkValue, relpField.DataType.GetColumnType(), CultureInfo.InvariantCulture)));
            }
            return result;
        }

        private void SanitizeFileNameValue(ref List<NameValue> values)
        {
            // The name match is exact and case-sensitive, so a "title" entry is not sanitized. If
            // there is no Title entry, the list is left unchanged.
            var titleNameValue = values.FirstOrDefault(e => e.Name.Equals("Title"));

            if (titleNameValue != null)
            {
                string fileName = workplace.Utilities.RemoveInvalidFileNameCharacters(titleNameValue.Value as string);

                // If a title is made up entirely of invalid file-name characters, the result is
                // empty and the method throws rather than save a blank name.
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new ArgumentNullException(nameof(titleNameValue), $"'{nameof(titleNameValue)}' is null or empty.");
                }

                // The change is made on the NameValue object itself, so every holder of that entry
                // sees the cleaned title.
                titleNameValue.Value = fileName;
            }
        }

        public ItemURI CreateMasterItem(INornenia4User pu, ItemURI parentUri, List<NameValue> masterItemFields, DBContext dbContext)
        {
            // Uses the caller's connection and transaction, so commit or rollback stays with the
            // caller.
            List<NameValue> mastatt = SaveHierarchyItem(dbContext.Connection, pu, parentUri, masterItemFields, dbContext.Transaction, false);
            // The child is attached at the parent level's FolderLevel rather than at the level
            // named in the URI.
            HierarchyLevel parentHierarchyLevel = GetHierarchyLevel(parentUri.HierarchyID, parentUri.LevelID).FolderLevel;
            parentUri.Hierarchy.AddChild(parentHierarchyLevel.LevelID, new NameValueStringList(mastatt));
            // Returns the parent URI passed in, not a URI for the new item.
            return parentUri;
        }
    }
}
