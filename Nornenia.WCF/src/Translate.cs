namespace Nornenia.WCF
{
    /// <summary>
    /// Text translation of the product's built-in names (e.g. the group names "Administratoren" and
    /// "Jedermann" that RootGroupId and NorneniaWorldId look up). The names are stored in the
    /// product's default language, so a text is its own translation here.
    /// </summary>
    internal static partial class Translate
    {
        internal static partial class TP
        {
            public static string Text(string text)
            {
                return text;
            }
        }
    }
}
