using System.Data;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using inPoint.Info;
using wpcommon;

namespace inPoint.Jobs
{
    public partial class JobManager
    {
        /// <summary>
        /// The job table in the layout the relocation worker reads and updates: job_desc_id (the job id that
        /// SaveDone/SaveResume take), job_type, status, settings (the item uri), settings_file (the settings XML)
        /// and job_config_xml (the resume marker). Here it is a view over the same job rows
        /// (schema/335_jobs_desc_view.sql), so that an id read from it is the id of <see cref="Table"/>.
        /// </summary>
        public static class JobColumns
        {
            public static readonly string TableName = ConfigurationFileManager.NorneniaDbSchema + $@"{UcJobsInfo.TableNamePrefix}_JOB_DESC";

            public static readonly ColumnInfo job_desc_id = new ColumnInfo("JOB_DESC_ID", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public static readonly ColumnInfo job_type = new ColumnInfo("JOB_TYPE", DbType.String, "String", LenType.Name, 100, -1, false);
            public static readonly ColumnInfo status = new ColumnInfo("STATUS", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public static readonly ColumnInfo settings = new ColumnInfo("SETTINGS", DbType.String, "String", LenType.Name, 900, -1, true);
            public static readonly ColumnInfo settings_file = new ColumnInfo("SETTINGS_FILE", DbType.Binary, "Binary", LenType.Len0, -1, -1, true);
            public static readonly ColumnInfo job_config_xml = new ColumnInfo("JOB_CONFIG_XML", DbType.String, "String", LenType.Len0, -1, -1, true);
        }
    }
}
