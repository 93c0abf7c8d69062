namespace Nornenia.Unify.WCF
{
    /// <summary>Log texts of the search attribute resolver (SearchManager.SearchAttributeResolver); {0} = type name, {1} = the attribute's display form.</summary>
    internal static class Strings
    {
        internal const string UnspecifiedSearchAttributeType = "{0} has no attribute type and is ignored: {1}";
        internal const string SearchAttributeTypeNotImplemented = "{0} type is not implemented and is ignored: {1}";
    }

    /// <summary>Field names of a fulltext document that the search parameters address (SearchManager.BuildSearchParams).</summary>
    internal static class FTDoc
    {
        /// <summary>Index field that holds the table level of a level (element table) entry.</summary>
        internal const string FIELD_TABLE_LEVEL = "TABLE_LEVEL";
    }

    public partial class SearchManager
    {
        /// <summary>Wildcard appended to a search term when the search URI asks for wildcards.</summary>
        private const string AStarStr = "*";
    }
}
