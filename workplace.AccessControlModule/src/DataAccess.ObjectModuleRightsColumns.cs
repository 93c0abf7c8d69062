namespace workplace.AccessControlModule
{
    public partial class DataAccess
    {
        /// <summary>A column of NORNENIA_OBJECT_MODULE_RIGHTS as DataAccess names it (only its name is used).</summary>
        internal sealed class NamedColumn
        {
            public NamedColumn(string columnName)
            {
                ColumnName = columnName;
            }

            public string ColumnName { get; private set; }
        }

        // The rights rows of an ACL (table NORNENIA_OBJECT_MODULE_RIGHTS: OBJECTRIGHT_ID, ACL_ID, GROUP_ID,
        // USER_ID, PERMISSION, RIGHT_ID). CmdInsertObjectModuleRights declares its parameters under these
        // names and ChangeAclRights_Internal fills them through Scripts.Constants:
        // the ACL id, the user id, the group id, the permission (1 = allowed) and the right id.
        private static readonly NamedColumn NORNENIA_OBJECTID = new NamedColumn(Scripts.Constants.AclIdParameter);
        private static readonly NamedColumn PAMMODULEID = new NamedColumn(Scripts.Constants.AclUserIdParameter);
        private static readonly NamedColumn NORNENIA_GROUPID = new NamedColumn(Scripts.Constants.AclGroupIdParameter);
        private static readonly NamedColumn NORNENIA_ASSIGNMENTTYPE = new NamedColumn(Scripts.Constants.AclLevelParameter);
        private static readonly NamedColumn NORNENIA_RIGHTID = new NamedColumn(Scripts.Constants.AclRightIdParameter);
        private static readonly NamedColumn NORNENIA_OBJECTMODULERIGHTID = new NamedColumn("OBJECTRIGHT_ID");
    }
}
