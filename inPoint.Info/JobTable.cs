using System.Data;
using System.Linq;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace inPoint.Info
{
    /// <summary>
    /// The inPoint job queue table. The columns are declared in table order, which is the order
    /// inPoint.Jobs.JobManager reads them by position (after "SELECT *" or <see cref="AllFieldsInOrder"/>):
    /// id, create date, finish date, type, status, item uri, settings, message, resume.
    /// </summary>
    public partial class JobTable : NorneniaDBTableInfo
    {
        public ColumnInfo CoJobId = new ColumnInfo("JOB_ID", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
        public ColumnInfo CoCreateDate = new ColumnInfo("CREATE_DATE", DbType.DateTime, "DateTime", LenType.Date, 23, 3, false);
        public ColumnInfo CoFinishDate = new ColumnInfo("FINISH_DATE", DbType.DateTime, "DateTime", LenType.Date, 23, 3, true);
        public ColumnInfo CoJobtype = new ColumnInfo("JOB_TYPE", DbType.String, "String", LenType.Name, 100, -1, false);
        public ColumnInfo CoJobStatus = new ColumnInfo("STATUS", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
        public ColumnInfo CoItemuri = new ColumnInfo("ITEMURI", DbType.String, "String", LenType.Name, 900, -1, true);
        public ColumnInfo CoSettings = new ColumnInfo("SETTINGS", DbType.Binary, "Binary", LenType.Len0, -1, -1, true);
        public ColumnInfo CoJobMsg = new ColumnInfo("JOB_MSG", DbType.String, "String", LenType.Name, 4000, -1, true);
        public ColumnInfo CoResume = new ColumnInfo("RESUME", DbType.String, "String", LenType.Len0, -1, -1, true);

        public JobTable(string tableName, NorneniaDBConnection conn)
            : base(tableName, conn)
        {
        }

        /// <summary>The column list in table order, for "SELECT {AllFieldsInOrder} FROM ...".</summary>
        public string AllFieldsInOrder
        {
            get { return string.Join(", ", new[] { CoJobId, CoCreateDate, CoFinishDate, CoJobtype, CoJobStatus, CoItemuri, CoSettings, CoJobMsg, CoResume }.Select(c => c.Name)); }
        }
    }
}
