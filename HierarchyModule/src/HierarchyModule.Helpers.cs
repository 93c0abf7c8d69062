using System.Data;
using HierarchyCommon;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using SearchBoxCommon;

namespace HierarchyModule
{
    /// <summary>
    /// Members of the module that its remoting facade (Services) and its own files call.
    /// </summary>
    public partial class HierarchyModule
    {
        /// <summary>The result format of a level of a hierarchy; null when the level has none.</summary>
        public ResultFormat3 GetResultFormat(int levelID, int hierarchyId)
        {
            HierarchyLevel level = GetHierarchyLevel(hierarchyId, levelID);
            return level == null ? null : level.ResultFormat;
        }

        /// <summary>Removes the custom localization (caption texts) stored under the GUID.</summary>
        public void DeleteItemLocalization(int GUID)
        {
            dataAccess.DeleteLocalization(GUID);
        }

        /// <summary>The same as the ItemURI form, for a template path that holds the item uri as text.</summary>
        private bool SetItemDeletedFlag(NorneniaDBConnection conn, IDbTransaction dbTrn, string itemUri, bool setInactive)
        {
            return SetItemDeletedFlag(conn, dbTrn, itemUri == null ? null : new global::Nornenia.API.ItemURI(itemUri), setInactive);
        }
    }

    /// <summary>Module-wide SQL helpers.</summary>
    internal static class HierarchyModuleGlobal
    {
        /// <summary>
        /// The condition that keeps only the live rows of a level's table (the "access box"): rows whose
        /// recycle-bin flag (<see cref="Repository.ValidFlagName"/>) is not 1. Without a repository or flag
        /// column every row counts.
        /// </summary>
        internal static string buildAccessBoxExpression(HierarchyLevel level)
        {
            Repository repository = level == null ? null : level.Repository;
            if (repository == null || string.IsNullOrEmpty(repository.ValidFlagName))
                return "1 = 1";
            return "COALESCE(" + repository.ValidFlagName + ", 0) <> 1";
        }
    }
}
