namespace inPoint.Common
{
    /// <summary>
    /// Operator texts and wildcard markers of the search forms.
    /// </summary>
    public static partial class Constants
    {
        public const string SearchOperator_NotEquals = "<>";
        public const string SearchOperator_NotIn = "not in";

        /// <summary>
        /// Wildcard markers put around like-values; the SQL like wildcard itself.
        /// </summary>
        public const string tmpWildcardExtensionBoth = "%";
        public const string tmpWildcardExtensionFront = "%";
        public const string tmpWildcardExtensionBack = "%";
    }
}
