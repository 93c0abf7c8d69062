namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    /// <summary>
    /// Names the Scriban context of a new-style template offers (ScribanContextBuilder): plain
    /// variables, the scopes of element fields, archived-document fields and file values (each
    /// prefix ends with '.', the builder nests "scope.name" keys), and the helper functions.
    /// Keys are compared without case.
    /// </summary>
    internal static class RenderConstants
    {
        public const string DateToday = "date_today";
        public const string NameFromFileName = "name_from_file_name";
        public const string UserName = "user_name";

        public const string PrefixSpisovkyField = "element.";
        public const string PrefixSpisovkaField = "document.";
        public const string PrefixFileContentField = "file.";

        public const string ExtDateToString = "date_to_string";
        public const string ExtDateAddDays = "date_add_days";
        public const string ExtFormatField = "format_field";
    }
}
