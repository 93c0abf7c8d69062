namespace workplace.AccessControlModule
{
    using log4net;
    using static Nornenia.DB.DBAccess;
    using DA = workplace.AccessControlModule.DataAccess;

    /// <summary>
    /// Second names of DataAccess members. Some files of the part reach the schema, engine, connection
    /// string and table wrappers that DataAccess.cs declares under other (generated) names; these
    /// members give those names, each standing for the member it returns. Which wrapper a name stands
    /// for follows from the columns and joins it is used with (see each line).
    /// </summary>
    public partial class DataAccess
    {
        /// <summary>Schema prefix with trailing dot ("schema."), empty when no schema is set; put before table and procedure names.</summary>
        internal string c718eb9fdcfa0fc1825274648ef7bc853
        {
            get { return string.IsNullOrEmpty(schema) ? string.Empty : schema + "."; }
        }

        /// <summary>The database engine (see <see cref="TypeOfDB"/>).</summary>
        internal Nornenia.DB.DatabaseType c1ec0f001fc6503fb93237e0ced80bd3a
        {
            get { return dbType; }
        }

        /// <summary>The connection string given to <see cref="initialized"/>.</summary>
        internal string cdbf535d0b8e5ec6e242d42e0d627e837
        {
            get { return dbconnectionstring; }
        }

        /// <summary>A new connection (see <see cref="Connection"/>); the caller disposes it.</summary>
        internal NorneniaDBConnection c9d31266ed37145d96bfa8d9aee82d806
        {
            get { return Connection; }
        }

        /// <summary>NORNENIA_TMPSESSIONTABLE (SESSION_ID, NUM_VAL, TEXT_VAL).</summary>
        internal DA.NORNENIA_TMPSESSIONTABLE c245e95c0ea47edd232e1deed11b3898c
        {
            get { return _norneniaTmpSessionTable; }
        }

        /// <summary>The rights per ACL (ACL_ID, USER_ID, GROUP_ID, RIGHT_ID, PERMISSION): NORNENIA_OBJECT_MODULE_RIGHTS.</summary>
        internal DA.NORNENIA_OBJECT_MODULE_RIGHTS c6322a0e8ea34a2cc6d527f0f4f6d574d
        {
            get { return nornenia_object_module_rights; }
        }

        /// <summary>The right names (RIGHT_ID, RIGHT_SYNONYM): NORNENIA_RIGHTREF.</summary>
        internal DA.NORNENIA_RIGHTREF c2f048a7da56d669ff211f2e64d749105
        {
            get { return nornenia_rightref; }
        }

        /// <summary>Users joined for their DESCRIPTION in the ACL list: NORNENIA_USERREFERENCE_VIEW.</summary>
        internal DA.NORNENIA_USERREFERENCE_VIEW cced69cb66f6fc97370dd7e0ea99a3948
        {
            get { return nornenia_userreference_view; }
        }

        /// <summary>Users joined in the user rights query: NORNENIA_USERREFERENCE.</summary>
        internal DA.NORNENIA_USERREFERENCE cd4b68a870e23738b74eb02ab49121599
        {
            get { return nornenia_userreference; }
        }

        /// <summary>Groups joined for GROUP_NAME and GROUP_DESCRIPTION in the ACL list: NORNENIA_GROUPREF_VIEW.</summary>
        internal DA.NORNENIA_GROUPREF_VIEW c8b221998002866f8b3a1016c3f3f868a
        {
            get { return nornenia_groupref_view; }
        }

        /// <summary>Groups joined in the group rights query: NORNENIA_GROUPREF.</summary>
        internal DA.NORNENIA_GROUPREF cdda2ecc28e2f47c1392511555bbd0b3b
        {
            get { return nornenia_groupref; }
        }

        /// <summary>Modules by MODULE_NAME: NORNENIA_MODULEREF.</summary>
        internal DA.NORNENIA_MODULEREF c0ece5e330573a45c7ca1ce7fa44b4493
        {
            get { return nornenia_moduleref; }
        }

        /// <summary>Repository fields (ACL_ID, REPOSITORY_FIELD_ID): NORNENIA_REPOSITORY_FIELDS.</summary>
        internal DA.NORNENIA_REPOSITORY_FIELDS c42fb503ad1858be22481fc8166292218
        {
            get { return nornenia_repositoryfield; }
        }

        /// <summary>Object types looked up by description: NORNENIA_OBJECTTYPEREF.</summary>
        internal DA.NORNENIA_OBJECTTYPEREF cb4284b02af907e8d2437fb2cce82cc45
        {
            get { return nornenia_objecttyperef; }
        }
    }

    public partial class AccessControlModule
    {
        /// <summary>The module's logger (see <c>logger</c>).</summary>
        internal static ILog c8cf520886b9d38b499f15b13a4aa5b48
        {
            get { return logger; }
        }
    }
}
