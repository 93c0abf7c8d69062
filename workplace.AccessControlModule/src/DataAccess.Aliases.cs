namespace workplace.AccessControlModule
{
    using log4net;
    using static Nornenia.DB.DBAccess;
    using DA = workplace.AccessControlModule.DataAccess;

    /// <summary>
    /// The schema prefix, database type, connection string and table wrappers held in the fields of
    /// DataAccess, under the names its command builders use.
    /// </summary>
    public partial class DataAccess
    {
        /// <summary>Schema prefix with trailing dot ("schema."), empty when no schema is set; put before table and procedure names.</summary>
        internal string SchemaPrefix
        {
            get { return string.IsNullOrEmpty(schema) ? string.Empty : schema + "."; }
        }

        /// <summary>The database engine (see <see cref="TypeOfDB"/>).</summary>
        internal Nornenia.DB.DatabaseType DatabaseEngine
        {
            get { return dbType; }
        }

        /// <summary>The connection string given to <see cref="initialized"/>.</summary>
        internal string ConnectionString
        {
            get { return dbconnectionstring; }
        }

        /// <summary>A new connection (see <see cref="Connection"/>); the caller disposes it.</summary>
        internal NorneniaDBConnection NewConnection
        {
            get { return Connection; }
        }

        /// <summary>NORNENIA_TMPSESSIONTABLE (SESSION_ID, NUM_VAL, TEXT_VAL).</summary>
        internal DA.NORNENIA_TMPSESSIONTABLE TmpSessionTable
        {
            get { return _norneniaTmpSessionTable; }
        }

        /// <summary>The rights per ACL (ACL_ID, USER_ID, GROUP_ID, RIGHT_ID, PERMISSION): NORNENIA_OBJECT_MODULE_RIGHTS.</summary>
        internal DA.NORNENIA_OBJECT_MODULE_RIGHTS ObjectModuleRightsTable
        {
            get { return nornenia_object_module_rights; }
        }

        /// <summary>The right names (RIGHT_ID, RIGHT_SYNONYM): NORNENIA_RIGHTREF.</summary>
        internal DA.NORNENIA_RIGHTREF RightRefTable
        {
            get { return nornenia_rightref; }
        }

        /// <summary>Users joined for their DESCRIPTION in the ACL list: NORNENIA_USERREFERENCE_VIEW.</summary>
        internal DA.NORNENIA_USERREFERENCE_VIEW UserReferenceViewTable
        {
            get { return nornenia_userreference_view; }
        }

        /// <summary>Users joined in the user rights query: NORNENIA_USERREFERENCE.</summary>
        internal DA.NORNENIA_USERREFERENCE UserReferenceTable
        {
            get { return nornenia_userreference; }
        }

        /// <summary>Groups joined for GROUP_NAME and GROUP_DESCRIPTION in the ACL list: NORNENIA_GROUPREF_VIEW.</summary>
        internal DA.NORNENIA_GROUPREF_VIEW GroupRefViewTable
        {
            get { return nornenia_groupref_view; }
        }

        /// <summary>Groups joined in the group rights query: NORNENIA_GROUPREF.</summary>
        internal DA.NORNENIA_GROUPREF GroupRefTable
        {
            get { return nornenia_groupref; }
        }

        /// <summary>Modules by MODULE_NAME: NORNENIA_MODULEREF.</summary>
        internal DA.NORNENIA_MODULEREF ModuleRefTable
        {
            get { return nornenia_moduleref; }
        }

        /// <summary>Repository fields (ACL_ID, REPOSITORY_FIELD_ID): NORNENIA_REPOSITORY_FIELDS.</summary>
        internal DA.NORNENIA_REPOSITORY_FIELDS RepositoryFieldsTable
        {
            get { return nornenia_repositoryfield; }
        }

        /// <summary>Object types looked up by description: NORNENIA_OBJECTTYPEREF.</summary>
        internal DA.NORNENIA_OBJECTTYPEREF ObjectTypeRefTable
        {
            get { return nornenia_objecttyperef; }
        }
    }

    public partial class AccessControlModule
    {
        /// <summary>The module's logger (see <c>logger</c>).</summary>
        internal static ILog Log
        {
            get { return logger; }
        }
    }
}
