/*
 * Turns a simple item URI into its fully qualified form by filling in each level's id from the
 * hierarchy module; other URIs pass through unchanged. NormalizeItem builds a new URI from the
 * first primary key of each level and fills in a missing archive, while NormalizeLink relabels the
 * given URI's levels, following link entries into other hierarchies; both complete a share
 * location. Level lists are cached per hierarchy id for the life of one normalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HierarchyCommon;
using HierarchyModule;
using Nornenia.API;
using Nornenia.Unify.Common;

namespace Nornenia.WCF
{
    /// <summary>
    /// Converts a simple or complicated URI to a fully qualified version.
    /// </summary>
    public class ItemUriNormalizer
    {
        private readonly HierarchyModule.HierarchyModule _hierarchyModule;
        /// <summary>
        /// Lives only as long as this normalizer, so each static helper call starts with an empty
        /// cache.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, HierarchyLevelList> _hierarchyLevelCache =
            new System.Collections.Generic.Dictionary<int, HierarchyLevelList>();

        /// <summary>
        /// Instantiates an ItemUriNormalizer using the default hierarchy module singleton.
        /// </summary>
        public ItemUriNormalizer() {
            _hierarchyModule = HierarchyModule.HierarchyModule.Instance;
        }


        /// <summary>
        /// Instantiates an ItemUriNormalizer using the supplied hierarchy module.
        /// </summary>
        /// <param name="hierarchyModule"></param>
        public ItemUriNormalizer(HierarchyModule.HierarchyModule hierarchyModule) {
            // A null module falls back to the shared singleton, which is where the static
            // overloads passing null end up.
            _hierarchyModule = hierarchyModule ?? HierarchyModule.HierarchyModule.Instance;
        }

        /// <summary>
        /// Converts a simple or complicated URI to a fully qualified version.
        /// </summary>
        /// <param name="itemUri">The URI.</param>
        /// <returns>ItemURI.</returns>
        public static ItemURI CreateItemUri(string itemUri) {
            return CreateItemUri(itemUri, null);
        }

        /// <summary>
        /// Converts a simple or complicated URI to a fully qualified version.
        /// </summary>
        /// <param name="itemUri">The URI.</param>
        /// <param name="hierarchyModule">The hierarchy module.</param>
        /// <returns>ItemURI.</returns>
        public static ItemURI CreateItemUri(string itemUri, HierarchyModule.HierarchyModule hierarchyModule) {

            var uri = new ItemURI(itemUri);
            if (uri.IsSimple)
            {
                var itemUriNormalizer = new ItemUriNormalizer(hierarchyModule);
                return itemUriNormalizer.NormalizeItemUri(uri);
            }
            else
            {
                return uri;
            }
        }

        /// <summary>
        /// Converts a simple or complicated URI to a fully qualified version.
        /// </summary>
        /// <param name="shortUri">The short URI.</param>
        /// <returns>ItemURI.</returns>
        public static ItemURI CreateItemUri(ItemURI shortUri) {
            if (shortUri.IsSimple)
            {
                var itemUriNormalizer = new ItemUriNormalizer();
                return itemUriNormalizer.NormalizeItemUri(shortUri);
            }
            else
            {
                return shortUri;
            }
        }

        /// <summary>
        /// Normalize a simple item URI string
        /// </summary>
        /// <param name="itemUri">A <see cref="string"/> that represents the URL.</param>
        /// <returns>A fully qualified URI as a <see cref="string"/></returns>
        public string NormalizeItemUriString(string itemUri) {
            // Non-simple input comes back as the original string; simple input returns the
            // ShortUrl of the normalized URI.
            var uri = new ItemURI(itemUri);
            if (!uri.IsSimple)
                return itemUri;
            
            if (!uri.HasLink)
                return NormalizeItem(uri).ShortUrl;
            else
                return NormalizeLink(uri).ShortUrl;
        }

        /// <summary>
        /// The module's list is reversed before caching, and that reversed list is what the lookups
        /// below use.
        /// </summary>
        private HierarchyLevelList GetHierarchyLevels(int hierarchyId) {
            return _hierarchyLevelCache.GetOrAddValue(hierarchyId, key => {
                var levels = _hierarchyModule.GetAllFolderHierarchyLevels(hierarchyId, null, null);
                levels.Reverse();
                return levels;
            });
        }

        /// <summary>
        /// Normalize a simple item URi
        /// </summary>
        /// <param name="shortUri">A <see cref="ItemURI"/> that represents the URL.</param>
        /// <returns>A fully qualified URI as a <see cref="ItemURI"/></returns>
        public ItemURI NormalizeItemUri(ItemURI shortUri) {
            if (!shortUri.HasLink)
                return NormalizeItem(shortUri);

            return NormalizeLink(shortUri);
        }

        /// <summary>
        /// Gives each tree level the level id at the same position in levelList, keeping its
        /// primary keys; levelList needs at least as many entries.
        /// </summary>
        private void SetHeirarchysLabelNames(HierarchyLevelList levelList, ItemURI.HierarchyTree tree) {
            var levels = tree.Levels;
            for (int i = 0; i < levels.Count; i++)
            {
                levels[i] = new ItemURI.HierarchyLevel(levelList[i].LevelID, levels[i].PrimaryKeys);
            }
        }

        private ItemURI NormalizeLink(ItemURI shortUri) {

            // The counter indexes the current hierarchy's level list; a link entry switches to the
            // linked hierarchy, labels the link's tree, leaves an id-0 slot holding the link's
            // text, and resets the counter to that hierarchy's depth. Example: three levels, a
            // two-level link at position 1: slot 0 gets the original list's first id, slot 1 id 0,
            // slot 2 the linked list's entry at index 2.
            int level = -1;
            var levels = shortUri.Hierarchy.Levels;
            int hierarchyId = shortUri.HierarchyID;
            var levelList = GetHierarchyLevels(hierarchyId);
            for (int i = 0; i < shortUri.Hierarchy.LevelCount; i++)
            {
                level++;
                var linkInfo = levels[i].TryGetLinkEntry();
                if (linkInfo != null)
                {
                    level = linkInfo.Hierarchy.LevelCount - 1;
                    hierarchyId = linkInfo.HierarchyId;
                    levelList = GetHierarchyLevels(hierarchyId);
                    SetHeirarchysLabelNames(levelList, linkInfo.Hierarchy);
                    levels[i] = new ItemURI.HierarchyLevel(0, linkInfo.ToString());
                }
                else
                {
                    levels[i] = new ItemURI.HierarchyLevel(levelList[level].LevelID, levels[i].PrimaryKeys);
                }
            }

            // An EID link carries its own tree, labelled from that link's hierarchy.
            if (shortUri.EidLink != null)
            {
                levelList = GetHierarchyLevels(shortUri.EidLink.HierarchyId);
                SetHeirarchysLabelNames(levelList, shortUri.EidLink.Hierarchy);
            }

            // With neither share hierarchy nor level set, the share goes to the root folder level
            // of the first User hierarchy returned for 0, failing with KeyNotFoundException if
            // none; otherwise the given values are used, even if only one is positive.
            if (shortUri.ShareId > 0)
            {
                if (shortUri.ShareHierarchyId <= 0 && shortUri.ShareLevelId <= 0)
                {
                    var hier = _hierarchyModule.GetTenantHierarchies(0, HierarchyType.User).FirstOrDefault();
                    if (hier == null)
                        throw new KeyNotFoundException("No users found");

                    var level3 = _hierarchyModule.GetHierarchyFull(hier.hierarchyID).RootHierarchyLevel;
                    shortUri.ConvertToShare(hier.hierarchyID, level3.FolderLevel.LevelID, shortUri.ShareId);
                    
                }
                else
                {
                    shortUri.ConvertToShare(shortUri.ShareHierarchyId, shortUri.ShareLevelId, shortUri.ShareId);
                }
            }

            return shortUri;
        }

        private ItemURI NormalizeItem(ItemURI shortUri) {

            // Only the first primary key of each level is kept, converted to int, so a key that
            // doesn't convert makes the call throw.
            var primaryKeys = shortUri.Hierarchy.Levels
                .Select(l => Convert.ToInt32(l.PrimaryKeys[0].Value))
                .ToList();

            var itemHierarchyLevels = GetHierarchyLevels(shortUri.HierarchyID);
            // Keeps level ids whose Level is at most the key count, in cached order; for two keys
            // every level numbered 2 or less is taken.
            var itemLevels = itemHierarchyLevels
                .Where(e => ((HierarchyCommon.HierarchyLevelInfo)e).Level <= primaryKeys.Count)
                .Select(e => ((HierarchyCommon.HierarchyLevelInfo)e).LevelID)
                .ToList();

            var uri = new ItemURI(shortUri.HierarchyID, itemLevels, primaryKeys);

            if (shortUri.HasEid)
            {
                // Archive and unit come from the repository of the document level at the new URI's
                // LevelID, keeping the original doc id; the unit is narrowed to short.
                if (shortUri.Eid.Archive == 0)
                {
                    //need to get the archive info
                    var repo = _hierarchyModule.GetHierarchyLevel(uri.HierarchyID, uri.LevelID).DocumentLevel.Repository;
                    uri.Eid = new Nornenia.Archive.EID(0, repo.archiveID, (short)repo.archiveUnitID, shortUri.Eid.DocID);
                }
                else
                {
                    //well that was easy
                    uri.Eid = shortUri.Eid;
                }
            }


            // Same share rules as NormalizeLink, except the root level is read from the singleton
            // module rather than the one this normalizer holds.
            if (shortUri.ShareId > 0)
            {
                if (shortUri.ShareHierarchyId <= 0)
                {
                    if (shortUri.ShareLevelId <= 0)
                    {
                        var hier = _hierarchyModule.GetTenantHierarchies(0, HierarchyType.User).FirstOrDefault();
                        if (hier == null)
                            throw new KeyNotFoundException("No users found");

                        var level3 = HierarchyModule.HierarchyModule.Instance.GetHierarchyFull(hier.hierarchyID).RootHierarchyLevel;
                        uri.ConvertToShare(hier.hierarchyID, level3.FolderLevel.LevelID, shortUri.ShareId);
                        return uri;
                    }
                }

                //well that was easy
                uri.ConvertToShare(shortUri.ShareHierarchyId, shortUri.ShareLevelId, shortUri.ShareId);
            }

            return uri;
        }

    }

}
