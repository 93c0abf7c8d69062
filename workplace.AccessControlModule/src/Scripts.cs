namespace workplace.AccessControlModule
{
    /// <summary>
    /// Names shared by the module's SQL and the code that fills it.
    /// </summary>
    internal static class Scripts
    {
        internal static class Constants
        {
            // Rights rows of an ACL (NORNENIA_OBJECT_MODULE_RIGHTS), see DataAccess.CmdInsertObjectModuleRights.
            public const string AclIdParameter = "ACL_ID";
            public const string AclUserIdParameter = "USER_ID";
            public const string AclGroupIdParameter = "GROUP_ID";
            public const string AclRightIdParameter = "RIGHT_ID";
            /// <summary>The PERMISSION column: 1 = the right is allowed.</summary>
            public const string AclLevelParameter = "PERMISSION";

            // Security rule table of a site (Repository.FullSecurityRuleTableName); RepositoryCreateSecurityRule
            // writes the site id to siteid and the rule number to ruleid.
            public const string RepositoryIdParameter = "siteid";
            public const string RuleIdParameter = "ruleid";
            public const string RuleOrderParameter = "RuleOrder";
            /// <summary>Kind of right a rule grants; 3 marks the volume rules that are ordered.</summary>
            public const string RepositoryRightIdParameter = "RepositoryRightId";
        }
    }
}
