namespace HierarchyModule
{
    /// <summary>
    /// Table and column names of the hierarchy tables that DataAccess builds its statements from. A
    /// column constant is the column's name; a table constant is a format with the schema as {0}.
    /// </summary>
    public partial class DataAccess
    {
        internal static partial class Model
        {
            /// <summary>Columns of HEX_THEHIER and HEX_THEHIERLEVEL.</summary>
            internal static partial class Columns
            {
                internal const string HIERARCHYID = "HIERARCHYID";
                internal const string LEVELID = "LEVELID";
                internal const string PARENTLEVELID = "PARENTLEVELID";
                internal const string REPOSITORYID = "REPOSITORYID";
                internal const string FOREIGNKEYID = "FOREIGNKEYID";
                internal const string CLASSIFIEDCOLUMNID = "CLASSIFIEDCOLUMNID";
                internal const string OBJECTLEVEL = "OBJECTLEVEL";
                internal const string INTERNALID = "INTERNALID";
                internal const string COMPONENTID = "COMPONENTID";
                internal const string FIELDID = "FIELDID";
                internal const string LASTINDEXTIME = "LASTINDEXTIME";
            }

            /// <summary>The hierarchy level table.</summary>
            internal static partial class Level
            {
                internal const string TABLENAME = "{0}.HEX_THEHIERLEVEL";
            }

            /// <summary>The hierarchy table.</summary>
            internal static partial class Hierarchy
            {
                internal const string TABLENAME = "{0}.HEX_THEHIER";
            }
        }

        /// <summary>Columns of the hierarchy, user group and object type tables (HEX_THEHIER, HEX_THEOBJTYPE, ...).</summary>
        internal static partial class Columns
        {
            internal const string HIERARCHYID = "HIERARCHYID";
            internal const string COMPONENTID = "COMPONENTID";
            internal const string USERGROUPID = "USERGROUPID";
            internal const string GROUPNAME = "GROUPNAME";
            internal const string OBJUNID = "OBJUNID";
            internal const string OBJUNNAME = "OBJUNNAME";
        }
            /// <summary>
        /// Names for the hierarchy procedures: parameter names in the style of the other parameters of
        /// p_Repr_CreateHierarchy, and the owner prefix of the SQL Server procedures.
        /// </summary>
        internal static partial class Constants
        {
            internal const string _dbo = "dbo.";
            internal const string HIERARCHYTYPE = "@hierarchyType";
            internal const string GLOBALSEARCHALLOWED = "@globalSearchAllowed";
            internal const string INDEXFORFULLTEXT = "@indexForFulltext";
        }

        /// <summary>Columns of the document repository items (name, link and id of an item); also used as parameter names.</summary>
        internal static partial class NameOf
        {
            internal const string Fld_ITEMNAME = "ITEMNAME";
            internal const string Fld_LINK_ID = "LINK_ID";
            internal const string Fld_ITEMID = "ITEMID";
        }

        /// <summary>Columns of the document repository manager tables (same columns as <see cref="NameOf"/>).</summary>
        internal static partial class DocRepManagerDBNames
        {
            internal const string COL_ITEMNAME = NameOf.Fld_ITEMNAME;
            internal const string COL_LINK_ID = NameOf.Fld_LINK_ID;
            internal const string COL_ITEMID = NameOf.Fld_ITEMID;
        }
    }
}
