namespace Nornenia.UIDataProvider.HierarchyModule
{
    /// <summary>
    /// Message texts of the hierarchy module (English); the {0} places take the field name.
    /// </summary>
    public static partial class Labels
    {
        public static string NoValuesProvided => "No field values were provided.";

        public static string NoValuesProvided_2 => "No key values were provided.";

        public static string InvalidUpdateRequest => "Invalid request: no value was given for the key field {0}.";

        public static string PrimarykeyListCountMustFit => "The number of primary key values does not match the primary key of the table.";

        public static string OperationNotSupportedForMultipleKeys => "The operation is not supported for tables with more than one primary key column.";
    }
}
