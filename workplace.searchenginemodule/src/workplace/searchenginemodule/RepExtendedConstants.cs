namespace workplace.searchenginemodule
{
    /// <summary>
    /// Added (no first-commit file holds it): repository extended-property keys that the Searcher
    /// uses beyond HierarchyCommon.RepExtendedPropertyKeys; Searcher.13.cs casts them to that enum,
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
