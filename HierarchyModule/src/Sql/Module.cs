namespace HierarchyModule
{
    /// <summary>
    /// SQL fragments of the hierarchy module, grouped as the callers name them
    /// (<c>Module.HierarchyModule.&lt;group&gt;.&lt;fragment&gt;</c>). They build the URI expressions and the
    /// fulltext-request statements of <see cref="global::HierarchyModule.HierarchyModule"/> (BuildUriConditionSql, BuildFulltextSql).
    /// </summary>
    internal static class Module
    {
        internal static class HierarchyModule
        {
            /// <summary>
            /// Pieces of the URI expression of a basic hierarchy. The expression starts as
            /// <c>URI || '&lt;short url&gt;</c> with the literal left open; each key pair continues the literal,
            /// closes it, concatenates the key value and opens the literal again.
            /// </summary>
            internal static class BasicHierarchy
            {
                /// <summary>{0} concatenator, {1} level id, {2} level separator, {3} key value expression.</summary>
                internal const string URI_HIERARCHY_LEVEL_PK = "{1}{2}' {0} {3} {0} '";

                /// <summary>{0} concatenator, {1} tree separator, {2} level id, {3} level separator, {4} key value expression.</summary>
                internal const string URI_HIERARCHY_TREE_LEVEL_PK = "{1}{2}{3}' {0} {4} {0} '";

                /// <summary>Closes the open literal (plug-in aware form).</summary>
                internal const string URI_WITHOUT_PLUGIN = "'";

                /// <summary>Closes the open literal (Oracle form without plug-in).</summary>
                internal const string URI_WITH_PLUGIN_INNER_JOIN = "'";

                /// <summary>Recursive first levels keep every row of the level table; nothing is joined.</summary>
                internal const string RECURSIVE_JOIN = " ";
            }

            /// <summary>Statement parts of the fulltext rebuild.</summary>
            internal static class FullTextRebuild
            {
                internal const string SELECT_STMT = "SELECT ";
                internal const string FROM_STMT = " FROM ";
                internal const string WHERE_STMT = " WHERE ";
                internal const string AND_STMT = " AND ";

                /// <summary>{0} parameter prefix, {1} Oracle row qualifier ("new." style) or "", {2} column name.</summary>
                internal const string REQUEST_COLUMN = "{0}{1}{2}";

                /// <summary>Closes the sub-select that fills the URI variable.</summary>
                internal const string INSERT_INTO_FT_REQUEST = ");\r\n";

                /// <summary>Suffix of result parameters when parameters are passed by name.</summary>
                internal const string RESULT_FLD_SUFFIX = "_RES";
            }

            /// <summary>Fragments for master-data levels.</summary>
            internal static class MasterData
            {
                /// <summary>{0} table, {1} level alias, {2} parent alias, {3} parent key column, {4} foreign key column.</summary>
                internal const string URI_HIERARCHY_LEVEL_JOIN = " INNER JOIN {0} {1} ON {2}.{3} = {1}.{4}";

                /// <summary>{0} joiner ("" or " AND "), {1} level alias, {2} key column, {3} value expression.</summary>
                internal const string URI_HIERARCHY_LEVEL_PK_MD = "{0}{1}.{2} = {3}";
            }

            /// <summary>Existence filter on the parent level for link tables.</summary>
            internal static class Notification
            {
                /// <summary>{0} parent alias, {1} parent key column, {2} row limit (<see cref="TOP1"/> or <see cref="ROWNUM"/>).</summary>
                internal const string URI_HIERARCHY_LEVEL_EXISTS = " {0}.{1} IS NOT NULL{2}";
                internal const string TOP1 = "";
                internal const string ROWNUM = " AND ROWNUM = 1";
            }

            /// <summary>Rubric sites: the first level keeps its rows without a further join.</summary>
            internal static class Rubric
            {
                internal const string LEFT_JOIN = " ";
            }

            /// <summary>Oracle trigger form: the URI variable is assigned from the sub-select.</summary>
            internal static class Oracle
            {
                internal const string URI_INSERT_INTO_FT_REQUEST = " := (";
            }

            /// <summary>SQL Server trigger form: <c>SET @&lt;uri variable&gt; = (sub-select)</c>.</summary>
            internal static class MicroSoft
            {
                internal const string URI_INSERT_INTO_FT_REQUEST = "SET @";
                internal const string URI_INSERT_INTO_FT_REQUEST_VALUES = " = (";
            }

            /// <summary>Reads the caption of one level row for a named item uri.</summary>
            internal static class GetNamedItemUriSql
            {
                /// <summary>{0} caption column, {1} table; the key conditions follow.</summary>
                internal const string SQL_STMT = "SELECT {0} FROM {1} WHERE ";

                /// <summary>{0} joiner ("" or <see cref="AND_STMT"/>), {1} key column, {2} parameter marker.</summary>
                internal const string WHERE_STMT = "{0}{1} = {2}";
                internal const string AND_STMT = " AND ";
                internal const string FOLDER_SEPARATOR = "/";
            }
        }
    }
}
