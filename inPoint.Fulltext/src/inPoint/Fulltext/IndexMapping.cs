using System.Collections.Generic;

namespace inPoint.Fulltext
{
    /// <summary>
    /// The fulltext index mapping setting (FullTextIndexMapping / SearchIndexMapping, stored as JSON): which index
    /// holds which hierarchies. Its Mappings go to the Searcher (UnifyWcf, VersionCleanUpJob).
    /// </summary>
    public class IndexMapping
    {
        public List<IndexMap> Mappings { get; set; } = new List<IndexMap>();
    }
}
