using System;
using System.Collections.Specialized;
using System.Data;
using log4net;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace workplace.groupmodule.server
{
    /// <summary>
    /// Group module of the workplace server: decides which module leaves ("searchbox", "resultbox",
    /// "HierarchyTree", "repository", "docdesktree", "wf_registration", ...) a user gets in the
    /// tree and as tabs. The leaves are granted to groups in NORNENIA_GROUPMODULEREF (GROUP_ID,
    /// MODULE_NAME; written by the user module's group import) and a user has the leaves of the
    /// groups he is a member of (NORNENIA_USERGROUPREF). Database, schema and connection come from
    /// the workplace manager that creates it.
    /// </summary>
    public partial class Manager : MarshalByRefObject
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Manager));

        private readonly IWorkplaceManager wpmanager;
        private string schemaDot;

        public Manager(IWorkplaceManager wpmanager)
        {
            if (wpmanager == null)
                throw new ArgumentNullException("wpmanager");
            this.wpmanager = wpmanager;
        }

        /// <summary>True once <see cref="initialized"/> has run.</summary>
        public bool IsInitialized
        {
            get { return schemaDot != null; }
        }

        /// <summary>
        /// Called by the workplace manager on start, before the modules are loaded: takes over the
        /// database schema, with or without its trailing dot. An empty schema means unqualified table names.
        /// </summary>
        public void initialized()
        {
            string schema = wpmanager.dbschema();
            schemaDot = string.IsNullOrEmpty(schema) || schema.EndsWith(".") ? schema ?? string.Empty : schema + ".";
            logger.Debug("group module initialized, schema '" + schema + "'");
        }

        /// <summary>
        /// The module leaves granted to the user's groups, each once, in name order. A user in no
        /// group with module rights gets an empty collection. The collection is new on every call,
        /// so callers may change it.
        /// </summary>
        public StringCollection modules4user(NorneniaUser user)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (!IsInitialized)
                throw new InvalidOperationException("The group module is not initialized.");

            StringCollection modules = new StringCollection();
            using (NorneniaDBConnection connection = DBAccess.ConnectNorneniaDB(wpmanager.dbconnectionstring(), wpmanager.dbtype()))
            using (NorneniaDBCommand command = connection.CreateCommand())
            {
                string userId = command.AddParameterIn("USER_ID", DbType.Int32, user.Id.Value);
                command.CommandText = "SELECT DISTINCT m.MODULE_NAME FROM " + schemaDot + "NORNENIA_GROUPMODULEREF m"
                    + " JOIN " + schemaDot + "NORNENIA_USERGROUPREF u ON u.GROUP_ID = m.GROUP_ID"
                    + " WHERE u.USER_ID = " + userId
                    + " ORDER BY m.MODULE_NAME";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                            modules.Add(reader.GetString(0));
                    }
                }
            }
            return modules;
        }
    }
}
