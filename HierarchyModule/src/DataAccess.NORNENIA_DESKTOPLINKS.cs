using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace HierarchyModule
{
    public partial class DataAccess
    {
        /// <summary>
        /// Columns of the desktop links that the share code (CreateShare, the share name checks) writes and
        /// reads: the link's name and owner, its type and state, and its dates.
        /// </summary>
        public partial class NORNENIA_DESKTOPLINKS
        {
            public ColumnInfo DESKTOP_NAME;//NVARCHAR2(255): the short item uri the link shows
            public ColumnInfo USERID;//NUMBER(10,0): the owner of the link
            public ColumnInfo LINKNAME;//NVARCHAR2(255): the display name of the link
            public ColumnInfo LTYPE;//NUMBER(1,0): the link type
            public ColumnInfo LINKSTATE;//NUMBER(1,0): 1 = active
            public ColumnInfo DT_CREATION;//DATE
            public ColumnInfo ACTIVEFROM;//DATE
            public ColumnInfo LASTACCESSED;//DATE
        }
    }
}
