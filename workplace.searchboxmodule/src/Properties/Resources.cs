namespace workplace.searchboxmodule.Properties
{
    /// <summary>
    /// The resource strings of the search box module. The code reads them under numbered names
    /// (String1 ... String78) and the resource file is not shipped; the texts are
    /// written from the callers in SearchBoxModule.cs: column and parameter names of the
    /// SEARCHFORM table (as DataAccess.cs names them), the three list queries, the module id
    /// that workplace.server.Manager looks up ("searchbox"), the tree node ids (form-type texts,
    /// since getkids reads them back with SearchForm.GetFormTypeFromString), the read-only
    /// system columns of document repositories (HierarchyCommon.FolderDocSystemFields) and log texts.
    /// </summary>
    internal static class Resources
    {
        /// <summary>read-only document column</summary>
        internal static string String1
        {
            get { return "NORNENIA_SHARE_ID"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String2
        {
            get { return "DOCCREATORID"; }
        }

        /// <summary>column NAME of SEARCHFORM; also the ORDER BY of form lists</summary>
        internal static string String3
        {
            get { return "NAME"; }
        }

        /// <summary>column DESCRIPTION</summary>
        internal static string String4
        {
            get { return "DESCRIPTION"; }
        }

        /// <summary>column PUBLISHED</summary>
        internal static string String5
        {
            get { return "PUBLISHED"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String6
        {
            get { return "DELETED"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String7
        {
            get { return "LINKID"; }
        }

        /// <summary>user type of the saved-query nodes</summary>
        internal static string String8
        {
            get { return "savedquery"; }
        }

        /// <summary>user type of the published-form nodes</summary>
        internal static string String9
        {
            get { return "publishedform"; }
        }

        /// <summary>user type of the recent-query nodes</summary>
        internal static string String10
        {
            get { return "recentquery"; }
        }

        /// <summary>column SEARCHFORM_CONTENT (serialized controls)</summary>
        internal static string String11
        {
            get { return "SEARCHFORM_CONTENT"; }
        }

        /// <summary>column / parameter FORM_TYPE</summary>
        internal static string String12
        {
            get { return "FORM_TYPE"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String13
        {
            get { return "MODIFIED_ID"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String14
        {
            get { return "ID"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String15
        {
            get { return "CREATIONDATE"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String16
        {
            get { return "CREATOR_ID"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String17
        {
            get { return "ACL_ID"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String18
        {
            get { return "ACL_ASSIGNMENT_TYPE"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String19
        {
            get { return "SITE_ID"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String20
        {
            get { return "WEBDAVNAME"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String21
        {
            get { return "MAILBOX_ID"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String22
        {
            get { return "DOCFILESIZE"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String23
        {
            get { return "PARENT_ID"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String24
        {
            get { return "MODIFIEDDATE"; }
        }

        /// <summary>read-only document column</summary>
        internal static string String25
        {
            get { return "DOCMODIFIERID"; }
        }

        /// <summary>read-only document column (alias of DocLabel in document views)</summary>
        internal static string String26
        {
            get { return "NAME"; }
        }

        /// <summary>column FORM_ID</summary>
        internal static string String42
        {
            get { return "FORM_ID"; }
        }

        /// <summary>column USER_ID</summary>
        internal static string String43
        {
            get { return "USER_ID"; }
        }

        /// <summary>column ARCHIVE</summary>
        internal static string String44
        {
            get { return "ARCHIVE"; }
        }

        /// <summary>parameter TENANT_ID of the published-form queries (bound to the world group id)</summary>
        internal static string String45
        {
            get { return "TENANT_ID"; }
        }

        /// <summary>column GUID</summary>
        internal static string String46
        {
            get { return "GUID"; }
        }

        /// <summary>column SHOW_FIRST_DOC</summary>
        internal static string String47
        {
            get { return "SHOW_FIRST_DOC"; }
        }

        /// <summary>column RESULT_MODE_TYPE</summary>
        internal static string String48
        {
            get { return "RESULT_MODE_TYPE"; }
        }

        /// <summary>parameter USER_ID</summary>
        internal static string String55
        {
            get { return "USER_ID"; }
        }

        /// <summary>resource file of the module, below its namespace</summary>
        internal static string String56
        {
            get { return ".SearchBoxResource"; }
        }

        /// <summary>resource key of the module caption</summary>
        internal static string String57
        {
            get { return "SearchBoxModuleCaption"; }
        }

        /// <summary>id of the module's root tree node</summary>
        internal static string String58
        {
            get { return "searchbox"; }
        }

        /// <summary>log text</summary>
        internal static string String59
        {
            get { return "Error while building the search box root node"; }
        }

        /// <summary>group node of saved queries (a form-type text, read back by GetFormTypeFromString)</summary>
        internal static string String60
        {
            get { return "storage"; }
        }

        /// <summary>group node of published forms (form-type text)</summary>
        internal static string String61
        {
            get { return "published"; }
        }

        /// <summary>group node of recent queries (form-type text)</summary>
        internal static string String62
        {
            get { return "recentqueries"; }
        }

        /// <summary>url of a form node: {0} archive, {1} form id</summary>
        internal static string String63
        {
            get { return "searchform.aspx?archive={0}&sfid={1}"; }
        }

        /// <summary>log text</summary>
        internal static string String64
        {
            get { return "getkids: "; }
        }

        /// <summary>log text</summary>
        internal static string String65
        {
            get { return " nodes"; }
        }

        /// <summary>forms of a type that belong to the user or are assigned to the user or the world group</summary>
        internal static string String66
        {
            get { return "SELECT a.FORM_ID, a.NAME, a.DESCRIPTION, a.HIERARCHY_ID FROM {0}SEARCHFORM a WHERE a.FORM_TYPE = {2} AND (a.USER_ID = {1} OR a.FORM_ID IN (SELECT b.FORM_ID FROM {0}SEARCHFORM_USERGROUP b WHERE b.USER_OR_GORUP_ID IN ({1}, {3}))) ORDER BY a.NAME"; }
        }

        /// <summary>parameter GROUP_ID (world group id)</summary>
        internal static string String67
        {
            get { return "GROUP_ID"; }
        }

        /// <summary>column HIERARCHY_ID</summary>
        internal static string String68
        {
            get { return "HIERARCHY_ID"; }
        }

        /// <summary>saved queries of the user</summary>
        internal static string String69
        {
            get { return "SELECT a.FORM_ID, a.NAME, a.DESCRIPTION, a.HIERARCHY_ID FROM {0}SEARCHFORM a WHERE a.USER_ID = {1} AND a.FORM_TYPE = {2} ORDER BY a.NAME"; }
        }

        /// <summary>recent queries of the user, newest first</summary>
        internal static string String70
        {
            get { return "SELECT a.FORM_ID, a.NAME, a.DESCRIPTION, a.HIERARCHY_ID FROM {0}SEARCHFORM a WHERE a.USER_ID = {1} AND a.FORM_TYPE = {2} ORDER BY a.FORM_ID DESC"; }
        }

        /// <summary>log text</summary>
        internal static string String71
        {
            get { return "GetSearchFormsList"; }
        }

        /// <summary>ORDER BY of the recent-query list: newest first</summary>
        internal static string String72
        {
            get { return "FORM_ID DESC"; }
        }

        /// <summary>log text</summary>
        internal static string String73
        {
            get { return "Search form read: "; }
        }

        /// <summary>log text</summary>
        internal static string String74
        {
            get { return "Search form added: "; }
        }

        /// <summary>log text</summary>
        internal static string String75
        {
            get { return "Error while reading a search form"; }
        }

        /// <summary>module id (Manager looks the module up as "searchbox")</summary>
        internal static string String76
        {
            get { return "searchbox"; }
        }

        /// <summary>log text</summary>
        internal static string String77
        {
            get { return "SearchBoxModule is already initialized; a second initialization is ignored"; }
        }

        /// <summary>log text</summary>
        internal static string String78
        {
            get { return "Error while running a search"; }
        }
    }
}
