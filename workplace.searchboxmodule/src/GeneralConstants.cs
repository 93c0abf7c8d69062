namespace workplace.searchboxmodule
{
    /// <summary>
    /// SQL fragments of the master/link lookup query (LookupGetMasterLinkRows), SQL Server and Oracle branches. The values follow how the caller strings them together: the filter words are matched with LIKE against the ROW_TEXT column that concatenates the key columns.
    /// </summary>
    internal static class GeneralConstants
    {
        public const string SQL_PARENTHESES_LEFT = "(";
        public const string SQL_PARENTHESES_RIGHT = ")";
        public const string SQL_ORDER_BY = " ORDER BY ";
        public const string SQL_DESC = " DESC";
        public const string SQL_WHERE_LIKE = " WHERE ";
        public const string SQL_AND_LIKE = " AND ";
        public const string SQL_OR_LIKE_OPEN = "UPPER(ROW_TEXT) LIKE '%' + UPPER";
        public const string SQL_LIKE_TOUPPER_CLOSE = " + '%'";
        public const string SQL_OR_UPPER = " || '%'";
        public const string SQL_CAST_VARCHAR = "TO_CHAR";
        public const string SQL_OBJECT_NUM_CAST_VARCHAR = "CONVERT(VARCHAR(4000), ";
        public const string SQL_ROW_TEXT_NUM_OBJECT_NUM = "(";
        public const string SQL_ROW_TEXT_EQUAL_SIGN = "";
        public const string SQL_ROW_TEXT_NUM_OBJECT_NUM_PARAM = ")";
        public const string SQL_ROW_TEXT_ALIAS = " AS ROW_TEXT";
        public const string SQL_ROW_TEXT_COLUMN = ", ROW_TEXT";
        public const string SQL_LOOKUP_INNER_CLOSE = ")";
        public const string SQL_LOOKUP_MSSQL_ALIAS = " LOOKUPROWS";
        public const string SQL_LOOKUP_OUTER_WHERE = "";
        public const string SQL_ORACLE_ALIAS_OPEN = "\"";
        public const string SQL_ORACLE_ALIAS_CLOSE = "\"";
    }
}
