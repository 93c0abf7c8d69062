using System.Collections.Generic;

namespace inPoint.Fulltext
{
    /// <summary>Which index holds the items of which hierarchies (the searcher's index mapping).</summary>
    public partial class IndexMap
    {
        public string IndexName { get; set; }
        public List<int> HierarchIds { get; set; } = new List<int>();
    }
}
