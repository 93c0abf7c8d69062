/*
 * Holds connection details for one archive: a numeric id, archive name, schema, user, password and
 * database type, all supplied through the constructor. Every member except ArchiveId is read-only,
 * so after construction only the id can change.
 */
using System;
using System.Diagnostics;

namespace SearchBoxCommon
{
    [Serializable]
    public class Archive
    {
        private string archive;
        private string schema;
        private string user;
        private string passwd;
        private Nornenia.DB.DatabaseType DBCompName;

        /// <summary>
        /// Stores each argument exactly as given, with no checks, so null strings stay null and
        /// surface as null through the getters.
        /// </summary>
        public Archive(short archiveId, string archive, string schema, string user, string passwd, Nornenia.DB.DatabaseType DBCompName)
        {
            this.ArchiveId = archiveId;
            this.archive = archive;
            this.schema = schema;
            this.user = user;
            this.passwd = passwd;
            this.DBCompName = DBCompName;
        }

        /// <summary>
        /// The only settable member, so the id given to the constructor can be overwritten later.
        /// </summary>
        public short ArchiveId
        {
            get;
            set;
        }
        public string ArchiveName
        {
            [DebuggerStepThrough]
            get
            {
                return archive;
            }
        }
        public string Schema
        {
            [DebuggerStepThrough]
            get
            {
                return schema;
            }
        }
        public string User
        {
            [DebuggerStepThrough]
            get
            {
                return user;
            }
        }
        public string Password
        {
            [DebuggerStepThrough]
            get
            {
                return passwd;
            }
        }
        public Nornenia.DB.DatabaseType DBCompanyName
        {
            [DebuggerStepThrough]
            get
            {
                return DBCompName;
            }
        }

    }
}
