namespace workplace.searchboxmodule
{
    /// <summary>
    /// Added (missing from the first commit): separators used when SQL column lists are joined.
    /// </summary>
    internal static class StringSeparators
    {
        public const string SEPARATOR_COMMA = ", ";
    }
}
