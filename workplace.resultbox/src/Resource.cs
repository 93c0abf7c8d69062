namespace workplace.resultbox
{
    /// <summary>
    /// Names, resource keys and SQL pieces of the result box (written from ResultBoxModule's
    /// calls). Every SQL text is completed as
    /// <c>String.Format(X_START + schemaDot + X_END, parameters...)</c>, so each *_END begins with the
    /// table name (without schema) and its {n} placeholders take the parameter names (or the literal
    /// values) in the order the caller passes them.
    /// Tables: nornenia_doc_basket and nornenia_item_notes (schema/250_resultbox.sql).
    /// </summary>
    internal static class Resource
    {
        // ---- names --------------------------------------------------------------------------
        /// <summary>Base name of the module's string resources (captions); the project ships no .resources.</summary>
        internal const string WORKPLACE_RESULT_BOX = "workplace.resultbox.Resources";
        internal const string LOGGERNAME = "ResultBoxModule";
        /// <summary>Folder below the temp directory for packaging files.</summary>
        internal const string WORKPLACERESULTBOX = "workplaceresultbox";

        // tree node ids and descriptions (descids this module answers)
        internal const string WORKPLACE_RESULT_BOX_ID = "ResultBox";
        internal const string WORKPLACE_RESULT_BOX_CAPTION_ID = "ResultBoxCaption";
        internal const string EMAILCAPTION = "Email";

        // keys in the string resources
        internal const string WORKPLACE_RESULT_BOX_DESCRIPTION = "WORKPLACE_RESULT_BOX_DESCRIPTION";
        internal const string WORKPLACE_RESULT_BOX_CAPTION = "WORKPLACE_RESULT_BOX_CAPTION";

        // columns / extended properties of the kids table of an Ixvavik.Result
        /// <summary>Extended property holding the level name "group~levelId~repositoryId" (see TableInfo).</summary>
        internal const string IIDCOLUMNNAME = "LevelName";
        internal const string URICOLUMNNAME = "URI";

        // ---- messages -----------------------------------------------------------------------
        internal const string CANTCREATEMORETHANONEINSTANCEOFTHISCLASS = "ResultBoxModule is already initialized; this instance is ignored.";
        internal const string NOT_IMPLEMENTED = "Packaging of result box contents is not implemented.";
        internal const string BASKET_ITEM_NUMBER_INVALID = "The sort position of the basket item is not a number.";
        internal const string BASKET_ORDER_INVALID = "The highest sort position of the basket is not a number.";

        // ---- item notes ---------------------------------------------------------------------
        internal const string NOTES_COL_ITEMURI = "ITEMURI";
        internal const string NOTES_COL_NOTES = "NOTES";
        internal const string NOTES_COL_UPDATETIMESTAMP = "UPDATETIMESTAMP";

        /// <summary>{0} item uri</summary>
        internal const string NOTES_SELECT_SQL_START = "SELECT NOTES FROM ";
        internal const string NOTES_SELECT_SQL_END = "nornenia_item_notes WHERE ITEMURI = {0}";

        /// <summary>Also the start of the basket insert.</summary>
        internal const string NOTES_INSERT_SQL_START = "INSERT INTO ";
        /// <summary>{0} timestamp, {1} item uri, {2} notes</summary>
        internal const string NOTES_INSERT_SQL_END = "nornenia_item_notes (UPDATETIMESTAMP, ITEMURI, NOTES) VALUES ({0}, {1}, {2})";

        internal const string NOTES_UPDATE_SQL_START = "UPDATE ";
        /// <summary>{0} notes, {1} timestamp, {2} item uri</summary>
        internal const string NOTES_UPDATE_SQL_END = "nornenia_item_notes SET NOTES = {0}, UPDATETIMESTAMP = {1} WHERE ITEMURI = {2}";

        // ---- document basket ----------------------------------------------------------------
        internal const string COL_DOC_BASKET_ITEM_ID = "DOC_BASKET_ITEM_ID";
        internal const string COL_USERID = "USERID";
        internal const string COL_LINK_TYPE = "ITEMTYPE";
        internal const string COL_EID = "EID";
        internal const string COL_NEW_SORT_VALUE = "NEW_SORT_VALUE";
        internal const string BASKET_COL_BREADCRUMB = "BASKET_ITEM_BREADCRUMB";

        /// <summary>
        /// Follows NOTES_INSERT_SQL_START. {0} user, {1} link, {2} display name, {3} thumbnail,
        /// {4} added, {5} breadcrumb, {6} eid, {7} storage path, {8} item type, {9} rendition,
        /// {10} mime type, {11} sort position (NUM_CHILDREN).
        /// </summary>
        internal const string BASKET_INSERT_BY_SP = "nornenia_doc_basket (USERID, LINK, LINK_DISPLAY_NAME, BASKET_ITEM_THUMBNAIL, TIMESTAMP_ADDED, BASKET_ITEM_BREADCRUMB, EID, STORAGE_PATH, ITEMTYPE, DB_RENDITIONPATH, MIMETYPE, NUM_CHILDREN)"
            + " VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11})";

        /// <summary>{0} user, {1} item type</summary>
        internal const string BASKET_QUERY_GET_MAX_BASKET_ORDER_BY_USERID_START = "SELECT MAX(NUM_CHILDREN) FROM ";
        internal const string BASKET_QUERY_GET_MAX_BASKET_ORDER_BY_USERID_END = "nornenia_doc_basket WHERE USERID = {0} AND ITEMTYPE = {1}";

        /// <summary>{0} user, {1} item type; in basket order.</summary>
        internal const string BASKET_QUERY_GET_ITEMS_IN_BASKET_BY_USERID_START = "SELECT DOC_BASKET_ITEM_ID FROM ";
        internal const string BASKET_QUERY_GET_ITEMS_IN_BASKET_BY_USERID_END = "nornenia_doc_basket WHERE USERID = {0} AND ITEMTYPE = {1} ORDER BY NUM_CHILDREN, DOC_BASKET_ITEM_ID";

        /// <summary>{0} new position, {1} basket item</summary>
        internal const string BASKET_QUERY_SET_BASKET_POS_BY_ID_START = "UPDATE ";
        internal const string BASKET_QUERY_SET_BASKET_POS_BY_ID_END = "nornenia_doc_basket SET NUM_CHILDREN = {0} WHERE DOC_BASKET_ITEM_ID = {1}";

        /// <summary>
        /// The position of one basket item. The _END part ({0} basket item, {1} item type) also
        /// completes BASKET_DELETE_START to delete that item.
        /// </summary>
        internal const string BASKET_QUERY_RESET_BASKET_SORT_ORDER_START = "SELECT NUM_CHILDREN FROM ";
        internal const string BASKET_QUERY_RESET_BASKET_SORT_ORDER_END = "nornenia_doc_basket WHERE DOC_BASKET_ITEM_ID = {0} AND ITEMTYPE = {1}";

        internal const string BASKET_DELETE_START = "DELETE FROM ";
        /// <summary>The whole basket of a user: {0} user, {1} item type.</summary>
        internal const string BASKET_DELETE_END = "nornenia_doc_basket WHERE USERID = {0} AND ITEMTYPE = {1}";

        /// <summary>Closes the gap left by a removed item: {0} user, {1} item type, {2} removed item's position.</summary>
        internal const string BASKET_QUERY_UPDATE_BASKET_POSITIONS_START = "UPDATE ";
        internal const string BASKET_QUERY_UPDATE_BASKET_POSITIONS_END = "nornenia_doc_basket SET NUM_CHILDREN = NUM_CHILDREN - 1 WHERE USERID = {0} AND ITEMTYPE = {1} AND NUM_CHILDREN > {2}";

        /// <summary>{0} breadcrumb, {1} basket item</summary>
        internal const string BASKET_QUERY_UPDATE_BASKET_BREADCRUMB_START = "UPDATE ";
        internal const string BASKET_QUERY_UPDATE_BASKET_BREADCRUMB_END = "nornenia_doc_basket SET BASKET_ITEM_BREADCRUMB = {0} WHERE DOC_BASKET_ITEM_ID = {1}";

        /// <summary>EIDs in the basket: {0} user, {1} item type (literal).</summary>
        internal const string BASKET_QUERY_GET_BASKET_ITEMS = "SELECT EID FROM ";
        internal const string BASKET_QUERY_GET_BASKET_ITEMS_END = "nornenia_doc_basket WHERE USERID = {0} AND ITEMTYPE = {1} ORDER BY NUM_CHILDREN, DOC_BASKET_ITEM_ID";

        /// <summary>{0} user (literal), {1} eid, {2} item type (literal)</summary>
        internal const string BASKET_QUERY_COUNT_ITEM_IN_BASKET = "SELECT COUNT(*) FROM ";
        internal const string BASKET_QUERY_COUNT_ITEM_IN_BASKET_END = "nornenia_doc_basket WHERE USERID = {0} AND EID = {1} AND ITEMTYPE = {2}";
    }
}
