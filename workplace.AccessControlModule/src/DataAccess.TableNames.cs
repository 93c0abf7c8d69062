namespace workplace.AccessControlModule
{
    public partial class DataAccess
    {
        // Bare table names of the wrappers, for the command builders that put "schema." before
        // the name themselves. They are the names initialized() binds the wrappers to.

        public partial class NORNENIA_ACLREF
        {
            public const string TABLE_NAME = "NORNENIA_ACLREF";
        }

        public partial class NORNENIA_REPOSITORY_FIELDS
        {
            /// <summary>Singular, as in initialized().</summary>
            public const string TABLE_NAME = "NORNENIA_REPOSITORY_FIELD";
        }

        public partial class NORNENIA_TMPSESSIONTABLE
        {
            /// <summary>The bare table name; the caller puts the schema prefix before it.</summary>
            public string GetTABLE_NAME()
            {
                return "NORNENIA_TMPSESSIONTABLE";
            }
        }
    }
}
