namespace RepositoryDB
{
    /// <summary>
    /// The error texts that DataAccess throws when a required argument is missing or a table has no
    /// primary key. The callers name no namespace for them, so they stand in the module's own
    /// namespace. Written from the callers (CreateLookupRepositoryItem, InsertRepositoryField, CreateLinkTable).
    /// </summary>
    public static partial class MessageResourcesWeb
    {
        public static partial class ArchiveWebMessages
        {
            /// <summary>A name (repository name, column name) is empty.</summary>
            public const string _AARB044 = "A name is required.";
            /// <summary>The table name of a lookup repository item is empty.</summary>
            public const string _AARB045 = "A table name is required.";
            /// <summary>The schema of a link table is empty.</summary>
            public const string _AARB046 = "A schema is required.";
            /// <summary>The name of a link table is empty.</summary>
            public const string _AARB047 = "A link table name is required.";
            /// <summary>The master table of a link table is empty.</summary>
            public const string _AARB048 = "A master table name is required.";
            /// <summary>Followed by the master table name and <see cref="_AARB050"/>.</summary>
            public const string _AARB049 = "The table '";
            public const string _AARB050 = "' has no primary key.";
        }

        public static partial class WebMessages
        {
            /// <summary>The archive name is empty.</summary>
            public const string DS1 = "An archive name is required.";
        }
    }
}
