/*
 * Builds a small level tree in memory, with an inner document level holding a document level next
 * to an object level. It then checks that a lookup by ID finds the level nested one step below the
 * root's document levels.
 */
using HierarchyCommon;
using Xunit;

namespace HierarchyModule.Tests
{
    /// <summary>Level lookups in a hierarchy built in memory.</summary>
    public class HierarchyLevelTests
    {
        [Fact]
        public void LevelBelowAnInnerDocumentLevelIsFoundBesideObjectLevels()
        {
            HierarchyLevel root = new HierarchyLevel();
            HierarchyLevel inner = new HierarchyLevel { LevelID = 10, LevelType = LevelType.InnerLevel };
            // Each dictionary key matches the LevelID of the level it wraps. The assertion reads
            // LevelID back from the result, so it shows which level the lookup actually returned.
            inner.DocumentLevels.Add(11, new DocumentLevel(new HierarchyLevel { LevelID = 11, LevelType = LevelType.Document }));
            root.DocumentLevels.Add(10, new DocumentLevel(inner));
            root.ObjectLevels.Add(20, new ObjectLevel(new HierarchyLevel { LevelID = 20, LevelType = LevelType.Item }));
            Hierarchy hierarchy = new Hierarchy { RootHierarchyLevel = root };

            Assert.Equal(11, hierarchy.GetHierarchyLevelInfo(11).LevelID);
        }
    }
}
