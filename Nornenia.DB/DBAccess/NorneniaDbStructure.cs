namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>Names of the system tables and columns that the code addresses directly.</summary>
        public static partial class NorneniaDbStructure
        {
            /// <summary>The tenant table.</summary>
            public static partial class Tenant
            {
                public const string TABLE = "NORNENIA_TENANT";
                public const string COLUMN_ID = "ID";
                public const string COLUMN_DFLTARCHIVEID = "DFLTARCHIVEID";
            }
        }
    }
}
