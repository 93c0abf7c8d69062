namespace workplace.searchboxmodule
{
    /// <summary>
    /// Separators used when SQL column lists are joined.
    /// </summary>
    internal static class StringSeparators
    {
        public const string SEPARATOR_COMMA = ", ";
    }
}
