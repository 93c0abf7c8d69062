namespace workplace.AccessControlModule
{
    /// <summary>
    /// Column names of the CustomAction table that the custom action code of DataAccess
    /// (GetCustomActions, InsertCustomAction, UpdateCustomAction) uses by name. Where the existing SQL spells a column out, that spelling
    /// is taken (pagetype, order1, tbbuttonorder, ciboTenant, mode, predefined, condition,
    /// object_behaviour_id, entered_guid, tenant_id); the other names follow the property they hold.
    /// Note: the insert/update path writes the tenant to ciboTenant while the reads use tenant_id,
    /// as the existing SQL does.
    /// </summary>
    public partial class DataAccess
    {
        private const string COLUMN_ID = "id";
        private const string COLUMN_TITLE = "title";
        private const string COLUMN_ICON = "icon";
        private const string COLUMN_LINK = "link";
        private const string COLUMN_PAGE = "pagetype";
        private const string COLUMN_VISIBLE = "visible";
        private const string COLUMN_AUTHOR = "entered_by";
        private const string HTML_ID = "html_id";
        private const string PAGELET = "pagelet";
        private const string SHOW_AS_BUTTON = "show_as_button";
        private const string ONLY_FOR_TB_ITEM = "only_for_tb_button";
        private const string MENU_ORDER = "order1";
        private const string TB_ORDER = "tbbuttonorder";

        /// <summary>Table and column names for the custom action insert and update (InsertCustomAction, UpdateCustomAction).</summary>
        internal static class Constants
        {
            /// <summary>Put after the schema name: "schema" + CustomActions gives "schema.CustomAction".</summary>
            public const string CustomActions = ".CustomAction";
            public const string CustomActions_Id = COLUMN_ID;
            public const string CustomActions_Title = COLUMN_TITLE;
            public const string CustomActions_Icon = COLUMN_ICON;
            public const string CustomActions_LinkURI = COLUMN_LINK;
            public const string CustomActions_Page = COLUMN_PAGE;
            public const string CustomActions_Pagelet = PAGELET;
            public const string CustomActions_Visible = COLUMN_VISIBLE;
            public const string CustomActions_Html_id = HTML_ID;
            public const string CustomActions_Condition = "condition";
            public const string CustomActions_Mode = "mode";
            public const string CustomActions_Predefined = "predefined";
            public const string CustomActions_ShowAsButton = SHOW_AS_BUTTON;
            public const string CustomActions_OnlyForTBButton = ONLY_FOR_TB_ITEM;
            public const string CustomActions_MenuItemOrder = MENU_ORDER;
            public const string CustomActions_TBButtonOrder = TB_ORDER;
            public const string CustomActions_AclId = "object_behaviour_id";
            public const string CustomActions_CiboTenantId = "ciboTenant";
            public const string CustomActions_GUID = "entered_guid";
        }
    }
}
