namespace workplace.searchenginemodule
{
    /// <summary>
    /// Repository extended-property keys that the Searcher uses beyond
    /// HierarchyCommon.RepExtendedPropertyKeys; Searcher.ShouldApplyAclFilter casts them to that enum,
    /// so the numbers continue after its last member.
    /// </summary>
    public static partial class RepExtendedConstants
    {
        public enum RepExtendedPropertyKeys
        {
            /// <summary>Author rule also applied to archived documents.</summary>
            UserIsAuthor_Archived = 100
        }
    }
}
