using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Reflection;
using log4net;  //log
using System.Data;

using Nornenia.DB; using static Nornenia.DB.DBAccess;
using RepositoryDB;

using HierarchyModule;
using HierarchyCommon;
using Nornenia.API;
using Nornenia.Security;

namespace workplace.server.repository
{
    /// <summary>
    /// This class serves as an interface between the RepositoryModule instance/methods and the external
    /// world.
    /// </summary>
	public partial class Services : MarshalByRefObject
	{
		public Services() { }

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Gets the repository fields (columns).</summary>
        /// <param name="repositoryID">rep ID.</param>
        /// <returns>a DataSet with the repository fields</returns>
        public DataSet GetRepositoryItemColumns(int repositoryID)
        {
            log.Debug("GetRepositoryItemColumns()");
            // Even read-only lookups take the type-wide lock, so a long-running query here blocks
            // every other guarded call.
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetRepositoryItemColumns(repositoryID); 
            }
        }

        public StringCollection GetUserTableNames(string schema)
        {
            log.Debug("GetUserTableNames(): " + schema);
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetUserTableNames(schema);
            }                 
        }

        public StringCollection GetUserViewNames(string schema)
        {
            log.Debug("GetUserViewNames(): " + schema);
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetUserViewNames(schema);
            }
        }

        public StringCollection GetCustPermTableNames(string schema)
        {
            // The debug message names GetUserViewNames although this method returns custom
            // permission table names.
            log.Debug("GetUserViewNames(): " + schema);
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetCustPermTableNames(schema);
            }
        }

        /// <summary>
        /// GetLinkTableNames returns all link table names in the schema "schema" (Table and Views)
        /// </summary>
        /// <param name="schema">schema</param>
        /// <returns></returns>
        public StringCollection GetLinkTableNames(string schema)
        {
            log.Debug("GetLinkTableNames(): " + schema);
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetLinkTableNames(schema);
            }
        }

        public StringCollection GetLookupTableNames(string schema)
        {
            log.Debug("GetLookupTableNames(): " + schema);
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetLookupTableNames(schema);
            }
        }

        public StringCollection GetLookupViewNames(string schema)
        {
            log.Debug("GetLookupViewNames(): " + schema);
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetLookupViewNames(schema);
            }
        }


        ///<summary>Creates a new repository item (nornenia_repositories).</summary>
        ///<param name="archive">archive name</param>
        ///<param name="archiveId">archiveId</param>
        ///<param name="repositoryName">name of the new repository.</param>
        ///<param name="repositoryDesc">description of the new repository.</param>
        ///<param name="internalId">internalId</param>
        ///<param name="componentId">componentId</param>
        ///<param name="owner">the owner/schema of the db object.</param>
        ///<param name="tableName">the db object name.</param>
        ///<param name="repositoryObjectType">Table, View or SQL View</param>
        ///<param name="archiveUnitID">ID of one archive unit</param>
        ///<returns>the ID of the new repository.</returns>
        public int CreateRepositoryItem(string archive, int archiveId, string repositoryName, string repositoryDesc, string internalId, string componentId, string owner, string tableName,
            RepositoryObjectType repositoryObjectType, int archiveUnitID, bool showClassification, int tenantId, RepositorySecurityMode securityMode
            , int defaultAclId, string customPermTable, PreprocessedPermStructure permStruct, int ancestorRepositoryId)
        {
            // Passes 0 as masterRepositoryItem and requests create-or-get-existing behaviour;
            // callers that need a master repository or strict creation must use the longer
            // overload.
            return CreateRepositoryItem(archive, archiveId, repositoryName, repositoryDesc, internalId, componentId, owner, tableName,
            repositoryObjectType, archiveUnitID, showClassification, 0, tenantId, securityMode
            , defaultAclId, customPermTable, permStruct, ancestorRepositoryId, createNewOrGetExistingRepository: true);
        }

        ///<summary>Creates a new repository item (nornenia_repositories).</summary>
        ///<param name="archive">archive name</param>
        ///<param name="archiveId">archiveId</param>
        ///<param name="repositoryName">name of the new repository.</param>
        ///<param name="repositoryDesc">description of the new repository.</param>
        ///<param name="internalId">internalId/PyhsicalName</param>
        ///<param name="componentId">componentId</param>
        ///<param name="owner">the owner/schema of the db object.</param>
        ///<param name="tableName">the db object name.</param>
        ///<param name="repositoryObjectType">Table, View or SQL View</param>
        ///<param name="archiveUnitID">ID of one archive unit</param>
        ///<returns>the ID of the new repository.</returns>
        public int CreateRepositoryItem(string archive, int archiveId, string repositoryName, string repositoryDesc, string internalId, string componentId, string owner, string tableName, RepositoryObjectType repositoryObjectType, int archiveUnitID,
            bool showClassification, int masterRepositoryItem, int tenantId, RepositorySecurityMode securityMode
            , int defaultAclId, string customPermTable, PreprocessedPermStructure permStruct, int ancestorRepositoryId, bool createNewOrGetExistingRepository = true)
        {
            // Stays 0 unless the data access call sets it, which then triggers the hierarchy
            // reload below.
            int reloadRepositoryID = 0;
            int retRepositoryId;
            // Every service call that goes through rpaccess2 under this lock is serialized on the
            // Services type object, so only one such call runs at a time across all instances of
            // this class.
            lock (typeof(Services))
            {
                retRepositoryId = RepositoryModule.instance().rpaccess2().CreateRepositoryItem(archive, archiveId, repositoryName, repositoryDesc, internalId, componentId, owner, tableName, repositoryObjectType, archiveUnitID
                    , showClassification, out reloadRepositoryID, masterRepositoryItem, tenantId, securityMode, defaultAclId, customPermTable, permStruct, ancestorRepositoryId, createNewOrGetExistingRepository);
            }
            // The hierarchy reload runs outside the lock, so it never holds the Services type lock
            // while calling into the hierarchy module. It only runs when the data access reported
            // a repository to reload through the out parameter; zero means nothing to reload.
            if (reloadRepositoryID != 0)
            {
                //hierarchy access
                HierarchyModule.Services hserv = HierarchyModule.HierarchyModule.GetServices();
                hserv.ReloadHierarchy(reloadRepositoryID);
            }
            return retRepositoryId;
        }

        /// <summary>CreateLookupRepositoryItem</summary>
        ///<param name="archive">archive name</param>
        ///<param name="archiveId">archiveId</param>
        ///<param name="repositoryName">name of the new repository.</param>
        ///<param name="repositoryDesc">description of the new repository.</param>
        ///<param name="owner">the owner/schema of the db object.</param>
        ///<param name="tableName">the db object name.</param>
        /// <param name="tenantId">ID of the tenant, rep will be assigned to</param>
        /// <returns>RepositoryID</returns>
        public int CreateLookupRepositoryItem(string archive, int archiveId, string repositoryName, string repositoryDesc, string owner, string tableName, int tenantId, string internalId, string componentId)
        {
            lock (typeof(Services))
            {
                int repositoryID = RepositoryModule.instance().rpaccess2().CreateLookupRepositoryItem(archive, archiveId, repositoryName, repositoryDesc, owner, tableName, tenantId, internalId, componentId);

                return repositoryID;
            }
        }

        /// <summary>
        /// checks if a repository has rows. For performance reason we are not exactly counting the rows
        /// but check if ythere is at least one row
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool CheckRowsInRepositoryItem(string owner, string tableName)
        {
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().CheckRowsInRepositoryItem(owner, tableName);
            }
        }

        public bool CheckForPrimaryKeys(string owner, string tableName)
        {
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().CheckForPrimaryKeys(owner, tableName);
            }
        }

        /// <summary>
        /// returns the dataset of the repositories
        /// </summary>
        /// <returns></returns>
        public RepositoryDB.DSRepository repositoryDS(int tenantId)
        {
            log.Debug("repositoryDS()");
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetRepositoryDS(tenantId);
            }
        }


        /// <summary>Deletes a repository item. Cascades to all fields (columns) and repository items.</summary>
        public bool DeleteRepositoryItem(int repositoryID)
        {
            lock (typeof(Services))
            {
                // The result is kept so it can be returned after the trigger cleanup has run
                // inside the same lock.
                bool ret = RepositoryModule.instance().rpaccess2().DeleteRepositoryItem(repositoryID);
                // Fulltext triggers are removed after the repository row deletion and regardless
                // of its boolean result, so they are dropped even when ret is false.
                HierarchyModule.HierarchyModule.GetServices().DeleteFulltextTriggers(repositoryID);
                return ret;
            }
        }

        /// <summary>Inserts a repository field (column).</summary>
        /// <param name="repositoryID">ID of the repository (table, view)</param>
        /// <param name="sqlColumnName">column.</param>
        public int InsertRepositoryField(int repositoryID, string sqlColumnName, bool primaryKey)
        {
            log.Debug("InsertRepositoryField()");
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().InsertRepositoryField(repositoryID, sqlColumnName, primaryKey);
            }
        }

        /// <summary>Updates a repository field (column).</summary>
        public void UpdateRepositoryField(int repositoryFieldID, bool primaryKey)
        {
            log.Debug("UpdateRepositoryField()");
            lock (typeof(Services))
            {
                RepositoryModule.instance().rpaccess2().UpdateRepositoryField(repositoryFieldID, primaryKey);
            }
        }

        public void SetTokenizationForField(int repositoryFieldID, bool tokenize)
        {
            log.Debug("SetTokenizationForField(): " + repositoryFieldID.ToString());
            // Always throws, so callers cannot change tokenization through this service.
            throw new NotImplementedException();
        }


        /// <summary>
        /// The true flag makes any call to this method a compile-time error; it remains only so
        /// that existing signatures stay visible.
        /// </summary>
        [Obsolete("WARNING: This method returns duplicate when the Table is shared with multiple repositories!", true)]
        public List<RepositoryField> GetRepositoryFieldsForTable(string tableName, RepositoryObjectType objectType)
        {
            return RepositoryModule.instance().rpaccess2().GetRepositoryFieldsForTable(tableName, objectType);
        }


        public List<RepositoryField> GetRepositoryFields(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            // This method opens its own connection and does not take the Services lock, unlike the
            // rpaccess2 calls.
            using (NorneniaDBConnection con = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommand cmd = con.CreateCommand())
            {
                string norneniaDbSchmea = wpcommon.ConfigurationFileManager.NorneniaDbSchema;
                // The repository ID is bound as a parameter, typed as a string, and its returned
                // placeholder name is placed in the SQL text.
                string pararepositoryId = cmd.AddParameterIn("repositoryId", DbType.String, repository.ID);

                // The schema value is concatenated directly in front of the table name, so it has
                // to carry its own trailing separator.
                cmd.CommandText = "SELECT rep_field, repository_field_id, repository_id, Tokenize FROM " + norneniaDbSchmea + "nornenia_repository_fields WHERE repository_id = " + pararepositoryId;

                List<RepositoryField> repositoryFields = new List<RepositoryField>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        repositoryFields.Add(new RepositoryField
                        {
                            ColumnName = DBAccess.ConvertValue<string>(reader, "rep_field"),
                            RepositoryFieldID = DBAccess.ConvertValue<int>(reader, "repository_field_id"),
                            RepositoryID = DBAccess.ConvertValue<int>(reader, "repository_id"),
                            Tokenize = DBAccess.ConvertValue<bool>(reader, "Tokenize", true)
                        });
                    }
                }
                // Returns an empty list when the repository has no fields; it never returns null.
                return repositoryFields;
            }
        }

        public void ExcludeFromFT(int repositoryFieldID, bool exclude)
        {
            log.Debug("ExcludeFromFT(): " + repositoryFieldID.ToString());
            // Always throws, so fulltext exclusion cannot be set through this service.
            throw new NotImplementedException();
        }


        /// <summary>Deletes a repository field (column).</summary>
        /// <param name="repositoryFieldID">field ID.</param>
        public bool DeleteRepositoryField(int repositoryFieldID)
        {
            log.Debug("DeleteRepositoryField()");
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().DeleteRepositoryField(repositoryFieldID);
            }
        }

        /// <summary>
        /// Creates a link table. 
        /// Columns created: CORE_CONTENTID and CLASSIFICATION_ID
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="tableName"></param>
        /// <param name="masterTableName"></param>
        /// <param name="masterIsView"></param>
        /// <returns></returns>
        public bool CreateLinkTable(string schema, string tableName, string masterTableName, bool masterIsView)
        {
            log.Debug("CreateLinkTable():");

            // Stays null when the master is a table; only a view master needs its primary key
            // field passed on.
            RepositoryField masterTabPK = null;  // this is ONLY needed if masterIsView
            if (masterIsView)
            {
                //identify PrimaryKey field of the repository with tableName=masterTableName
                HierarchyModule.Services hserv = HierarchyModule.HierarchyModule.GetServices();

                // When several repositories share the master table, the first one found supplies
                // the primary key.
                Repository masterRep = hserv.GetFirstRepositoryByTableName(masterTableName);
                if (masterRep == null)
                {
                    throw new ApplicationException("Repository \"" + masterTableName + "\" not found!");
                }

                // A null PrimaryKeys list means the master cannot be linked. An empty list is not
                // caught here and would throw at the index below.
                if (masterRep.PrimaryKeys == null)
                {
                    throw new ApplicationException("Repository \"" + masterTableName +
                        "\" can not have a link table because it has no primary key!");
                }

                // Only the first primary key is used, so a master with a composite key is linked
                // by its first key field alone.
                int pkfieldid = masterRep.PrimaryKeys[0].ID;

                masterTabPK = hserv.GetRepositoryField(pkfieldid);
            }

            // The lookup of the master repository above runs before the lock is taken, so it is
            // not serialized with other service calls.
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().CreateLinkTable(schema, tableName, masterTableName, masterIsView, masterTabPK);
            }
        }

        // check if link-tables are without a corresponding item in nornenia_repositories
        // nornenia_repositories.tablename is always upper-case 
        public StringCollection GetSchemaMappingTableNames(string schema)
        {
            // The debug message names GetLinkTableNames although this method returns schema
            // mapping table names.
            log.Debug("GetLinkTableNames(): " + schema);
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rpaccess2().GetSchemaMappingTableNames(schema);
            }
        }
        
       


        /// <summary>
        /// This method is used by the webclient to know when to show(enable) the secured links in Workplace: search, browse, hitlist.
        /// </summary>
        /// <returns></returns>
        public bool IsRepositoryModuleInitialized()
        {
            log.Debug("IsRepositoryModuleInitialized()");
            lock (typeof(Services))
            {
                // Guarded by the same lock as the repository edits, so this check waits while a
                // create or delete is in progress.
                return RepositoryModule.instance().IsRepositoryModuleInitialized();
            }
        }

        public UserTreeNode rootnode()
        {
            lock (typeof(Services))
            {
                return RepositoryModule.instance().rootnode();
            }
        }

        /// <summary>
        /// identify if repository can its department be changed after 1st assignment
        /// </summary>
        /// <returns>true if the department may be changed</returns>
        public bool IsDepartmentChangeAllowed(int repositoryID)
        {
            log.Debug("IsDepartmentChangeAllowed()" + repositoryID.ToString());
            // Runs without the Services lock, unlike the guarded rpaccess2 calls above.
            return RepositoryModule.instance().rpaccess2().IsDepartmentChangeAllowed(repositoryID);
        }

        /// <summary>
        /// identify if a repository with the given name already exists
        /// </summary>
        /// <returns>true if the name exists</returns>
        public bool ExistsRepositoryName(string repositoryName, out string tenantName)
        {
            log.Debug("ExistsRepositoryName()" + repositoryName);

            // Runs without the lock; tenantName is the out value produced by the data access call.
            return RepositoryModule.instance().rpaccess2().ExistsRepositoryName(repositoryName, out tenantName);
        }

        /// <summary>
        /// identify ComponentId for a given repository item
        /// </summary>
        /// <returns>ComponentId</returns>
        public string GetComponentIdByRepositoryId(int repositoryId)
        {
            log.Debug("GetComponentIdByRepositoryId" + repositoryId);
             
            return RepositoryModule.instance().rpaccess2().GetComponentIdByRepositoryId(repositoryId);
        }

        /// <summary>
        /// Fill a cust perm table from a select statement on one table (for logos only)
        /// </summary>
        /// <param name="permTableName"></param>
        /// <param name="selectSql"></param>
        /// <returns></returns>
        public bool FillCustPermTable(string permTableName, string selectSql, List<ColumnStructure> columns)
        {
            // Runs without the lock; the select statement is passed through unchanged to the data
            // access layer.
            return RepositoryModule.instance().rpaccess2().FillCustPermTable(permTableName, selectSql, columns);
        }

        public void ImportRepository(DBConnectionLogger con, IDbTransaction trans, string schema, Repository repository)
        {
            // Runs inside the caller's connection and transaction, so committing or rolling back
            // is left to the caller.
            RepositoryModule.instance().rpaccess2().ImportRepositoryItem(con, trans, schema, repository);
        }

        /// <summary>
        /// Insert a correct cust perm field.
        /// </summary>
        /// <param name="con"></param>
        /// <param name="trans"></param>
        /// <param name="schema"></param>
        /// <param name="repField"></param>
        /// <param name="calledFromNorneniaLoader">a few things are different, if the field is inserted from the pamloader</param>
        public void InsertRepositoryField(DBConnectionLogger con, IDbTransaction trans, string schema, RepositoryField repField, bool calledFromNorneniaLoader)
        {
            // The new field ID returned here is discarded; callers get no ID back from this
            // overload.
            int repFieldId = RepositoryModule.instance().rpaccess2().InsertRepositoryField(con, trans, schema, repField, calledFromNorneniaLoader);
        }

        /// <summary>
        /// Sets the preprocessed security for a repository inside the given connection.
        /// It is in the responsibility of the CALLER to commit the connection.
        /// </summary>
        /// <param name="rep"></param>
        /// <param name="preprocessedProperties"></param>
        /// <param name="rights"></param>
        public void SetPreprocessedSecurity(Repository rep, List<NameValue> preprocessedProperties, List<AssignedRights> rights, int aclId = 0)
        {
            // Goes through DataAccess directly rather than rpaccess2; the default aclId of 0 is
            // forwarded as given.
            RepositoryDB.DataAccess.SetPreprocessedSecurity(rep, preprocessedProperties, rights, aclId);
        }

        /// <summary>
        /// Checks the existance of a master table column.
        /// </summary>
        /// <param name="fullTableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public bool MasterItemColumnExists(string fullTableName, string columnName)
        {
            return RepositoryModule.instance().rpaccess2().MasterItemColumnExists(fullTableName, columnName);
        }

        /// <summary>
        /// Creates a new column in a master table with the given name and type.
        /// </summary>
        /// <param name="fullTableName"></param>
        /// <param name="columnName"></param>
        /// <param name="dbtype"></param>
        /// <returns></returns>
        public bool CreateMasterItemColumn(string fullTableName, string columnName, DbType dbtype)
        {
            // No lock is taken while the column is added to the master table.
            return RepositoryModule.instance().rpaccess2().CreateMasterItemColumn(fullTableName, columnName, dbtype);
        }

        /// <summary>
        /// Updates a repository.
        /// </summary>
        /// <param name="con"></param>
        /// <param name="trans"></param>
        /// <param name="schema"></param>
        /// <param name="rep"></param>
        /// <returns>Id of the repository</returns>
        public int UpdateRepository(DBConnectionLogger con, IDbTransaction trans, string schema, Repository rep)
        {
            // Uses the caller's connection and transaction and takes no lock.
            return RepositoryModule.instance().rpaccess2().UpdateRepository(con, trans, schema, rep);
        }
    }

}
