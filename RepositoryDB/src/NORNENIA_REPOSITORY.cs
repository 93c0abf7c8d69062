#region NameSpace & Declaration
using System.Runtime.CompilerServices;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
#endregion

namespace RepositoryDB
{
    #region Table Info
    /*--------------------------------------------------------------------------------
    TableName	: NORNENIA_REPOSITORY
    TableDesc	: NORNENIA_REPOSITORY
    ----------------------------------------------------------------------------------*/
    #endregion
    #region
    public partial class NORNENIA_REPOSITORY : NorneniaDBTableInfo
    {   
        #region Column
        /// <summary>
        /// Each public ColumnInfo field stands for one column of the NORNENIA_REPOSITORY registry table,
        /// and the field name is written exactly as the column name. Keep the names in step with
        /// the table when a column is renamed, added or dropped. The stray spaces before some
        /// semicolons further down make no difference to the compiler.
        /// </summary>
        public ColumnInfo REPOSITORY_ID;
        public ColumnInfo REPOSITORY_NAME;
        public ColumnInfo OWNER;
        public ColumnInfo DESCRIPTION;
        public ColumnInfo DEFAULT_ICON_FILE;
        public ColumnInfo ICON_COLUMN_NAME;
        public ColumnInfo OBJECT_TYPE;
        public ColumnInfo ARCUNITID;
        public ColumnInfo ARCHIVE;
        public ColumnInfo FOLDERITEMACL_TABLE_NAME;
        public ColumnInfo ACL_ID;
        public ColumnInfo SHOW_CLASSIFICATION;
        public ColumnInfo TABLE_NAME;
        public ColumnInfo INTERNAL_ID;
        public ColumnInfo COMPONENT_ID;
        public ColumnInfo SECURITY_MODE ;
        public ColumnInfo AUDESC_OWNER ;
        public ColumnInfo AUDESC_TABLE_NAME ;
        public ColumnInfo EXTENDED_PROPERTIES ;
        public ColumnInfo LASTREINDEXDATE ;
        public ColumnInfo LASTREINDEXNAME ;
        public ColumnInfo GUID ;
        /// <summary>
        /// TENANT_ID is declared the same way as the other columns. The constructor sets none of
        /// these fields itself; it only passes fullName and dbConn to the base class.
        /// </summary>
        public ColumnInfo TENANT_ID;
        #endregion

        #region Statement
        #endregion
        
        #region NORNENIA_REPOSITORY
        /// <summary>
        /// NORNENIA_REPOSITORY 객체 생성자
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NORNENIA_REPOSITORY( string fullName, NorneniaDBConnection dbConn ) : base( fullName, dbConn )
        {
        }
        #endregion

        #region Member Function
        #endregion
    }
    #endregion
}
