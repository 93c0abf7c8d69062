using System;
using System.Data;
using System.Runtime.Serialization;

namespace RepositoryDB
{
    /// <summary>
    /// Typed data set of the repository entries of one tenant (DataAccess.GetRepositoryDS, returned by
    /// workplace.server.repository.Services.repositoryDS). Its one table NORNENIA_REPOSITORY is filled from
    /// the stored procedure sp_repository_items / f_repository_items; the columns the code reads (REP_TYPE,
    /// REP_NAME) are declared, any further columns of the result are added by the adapter's Fill.
    /// </summary>
    [Serializable]
    public partial class DSRepository : DataSet
    {
        private NORNENIA_REPOSITORYDataTable tableNORNENIA_REPOSITORY;

        public DSRepository()
        {
            DataSetName = "DSRepository";
            tableNORNENIA_REPOSITORY = new NORNENIA_REPOSITORYDataTable();
            Tables.Add(tableNORNENIA_REPOSITORY);
        }

        protected DSRepository(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            tableNORNENIA_REPOSITORY = Tables["NORNENIA_REPOSITORY"] as NORNENIA_REPOSITORYDataTable;
        }

        public NORNENIA_REPOSITORYDataTable NORNENIA_REPOSITORY
        {
            get { return tableNORNENIA_REPOSITORY; }
        }

        [Serializable]
        public partial class NORNENIA_REPOSITORYDataTable : DataTable
        {
            public NORNENIA_REPOSITORYDataTable()
                : base("NORNENIA_REPOSITORY")
            {
                Columns.Add("REP_TYPE", typeof(int));
                Columns.Add("REP_NAME", typeof(string));
            }

            protected NORNENIA_REPOSITORYDataTable(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            public DataColumn REP_TYPEColumn
            {
                get { return Columns["REP_TYPE"]; }
            }

            public DataColumn REP_NAMEColumn
            {
                get { return Columns["REP_NAME"]; }
            }
        }
    }
}
