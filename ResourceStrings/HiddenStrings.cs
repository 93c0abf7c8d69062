namespace ResourceStrings
{
    /// <summary>The text of the exception thrown by every hidden-string reader of this assembly.</summary>
    public static class HiddenStrings
    {
        public const string NotAvailableMessage = "hidden string table not available";
    }
}
