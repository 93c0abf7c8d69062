namespace workplace.server.usermodule
{
    /// <summary>
    /// Fixed names of the user module: its tree descriptor ids, the logger name, the resource base
    /// name of its texts and the type name of the one workplace manager that may re-initialise it.
    /// </summary>
    public static class MyConst
    {
        /// <summary>Logger name for the module class (log4net).</summary>
        public const string UserModuleLogClasses = "workplace.server.usermodule.UserModule";

        /// <summary>Descriptor id of the module's root node (also the module id).</summary>
        public const string Tree_id = "usermodule";

        public const string Tree_showMyself = "usermodule.showMyself";

        public const string Tree_canView = "usermodule.canView";

        /// <summary>Base name of the module's embedded text resources.</summary>
        public const string ResourceString = "workplace.server.usermodule.Properties.Resources";

        /// <summary>Resource key of the root node caption.</summary>
        public const string UserModuleid_config_name_user_groups = "id_config_name_user_groups";

        /// <summary>Runtime type name of the workplace manager (workplace.server.Manager) allowed to replace an initialised module.</summary>
        public const string Nornenia75Manager_M = "workplace.server.Manager";

        public const string Module_trying_to_init_withmanager_other_then_nornenia75Manager =
            ": module is initialised again by a manager other than " + Nornenia75Manager_M + "; ignored";
    }
}
