/*
 * Gives the desk module its database and archive lookups: the pools a user can see, a pool looked
 * up by its ACL instance, the latest document descriptions of the system archive, and documents
 * found by WebDAV name in a hierarchy's repository. initialized must run before any database call,
 * because DBConn and the command builders read the schema, database type and connection string it
 * stores. Each pool query opens its own connection through DBConn, gets a prepared command from a
 * private helper, sets the parameter value and maps the rows it reads into Pool objects. The name
 * lookups instead run on a caller-supplied or shared connection and transaction, and take their
 * table names from the repository of the URI's document level.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using HierarchyCommon;
using HierarchyModule;
using inPoint.Common;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using wpcommon;
//
// DataAccess.cs
//
// Description:
// Provides access to the database for all functions needed by the
// DeskModule.
//

namespace workplace.server.docdeskmodule
{
	[Serializable]
	public partial class DataAccess
	{
		#region Private fields definition

		/// <summary>
		/// Guards initialized, so only the first call stores its arguments and later calls with
		/// other values change nothing.
		/// </summary>
		private bool isInitialized;
		private DatabaseType _dbType;
		private string _connectionstring = "";
		private String _schema;

        /// <summary>
        /// Pool table name with the schema string put directly in front of it, so the schema must
        /// carry its own separator, e.g. schema "DOC." gives "DOC.TBLPOOLS"; read by the text query
        /// in getQueryCommand_getPool.
        /// </summary>
        private string _tblPools;

        /// <summary>
        /// Used only by DocumentIsNameUnique, to split a name from its extension and to build the
        /// numbered replacement names.
        /// </summary>
        [Obsolete("Remove when DocumentIsNameUnique() was removed")]
        private readonly INameBuilder _nameBuilder = new NameBuilder();
        
		#endregion Private fields definition

		#region Constructor

		public DataAccess()
		{
		}
		/// <summary>
		/// One-time setup that takes effect only on the first call. The schema is used as a raw
		/// prefix for procedure and table names.
		/// </summary>
		public void initialized(string schema, DatabaseType dbType, string dbConnString)
		{
			if (isInitialized == false)
			{ 
				_dbType = dbType;
				_schema = schema;
                _tblPools = schema + "TBLPOOLS";
                _connectionstring = dbConnString;

                isInitialized = true;
			}
		}

		#endregion Constructor

        #region DB functions (OLDESD)
        /// <summary>
        /// Runs the named stored procedure with the single Int32 input in_type_id and loads every
        /// row it returns into a new DataTable named outTablename. The row count from Fill is not
        /// used, and the command and connection are disposed before the table reaches the caller.
        /// </summary>
        internal DataTable FillTable(string procedurename, string outTablename, int intypeId)
        {
            using (NorneniaDBConnection oracleConnection = DBConn)
            {
                DataTable myDataTable = new DataTable(outTablename);

                using (NorneniaDBCommand myCommand = oracleConnection.CreateCommand(null, procedurename))
                {
                    string n_typeid = myCommand.AddParameterIn("in_type_id", DbType.Int32, intypeId);
                    NorneniaDBDataAdapter myDataAdapter = new NorneniaDBDataAdapter(myCommand);
                    int ret = myDataAdapter.Fill(myDataTable);
                    return myDataTable;
                }
            }
        }

        /// <summary>
        /// Lists the pools for a user by running the procedure that getSafeProcCommand picks for
        /// the database type, with the user id as its only set value. The result is an empty
        /// collection when no rows come back.
        /// </summary>
        internal PoolCollection GetPoolsForUser(NorneniaUserId userId)
        {

            using (NorneniaDBConnection oracleConnection = DBConn)
            {

                using (NorneniaDBCommand myCommand = getSafeProcCommand(oracleConnection))
                {

                    myCommand.SetParamValue(cs_userID, userId.Value);

                    using (IDataReader myReader = myCommand.ExecuteReader())
                    {

                        PoolCollection pools = new PoolCollection();

                        while (myReader.Read())
                        {
                            Pool newPool = new Pool();
                            // P_ID, NAME and DESCRIPTION are read directly, and Convert.ToInt32
                            // throws on a DBNull P_ID. ACL_INSTANCE_ID goes through ConvertValue
                            // with 0 as its fallback. MemberType is never set here, so it stays
                            // UserPool.
                            newPool.PoolID = Convert.ToInt32(myReader["P_ID"]);
                            newPool.Name = myReader["NAME"].ToString();
                            newPool.Description = myReader["DESCRIPTION"].ToString();
                            newPool.AclID = ConvertValue<Int32>(myReader, "ACL_INSTANCE_ID", 0);

                            int result = pools.Add(newPool);
                        }

                        return pools;
                    }
                }
            }

        }

		public DatabaseType TypeOfDb
		{
			get
			{
				return _dbType;
			}
		}

		public string Schema
		{
			get
			{
				return _schema;
			}
			
		}
        #endregion


        #region DB functions

        /// <summary>
        /// Opens a new connection from the stored connection string and database type on every
        /// read. Callers wrap it in using so each query disposes its own connection.
        /// </summary>
        internal NorneniaDBConnection DBConn { get { return ConnectNorneniaDB(_connectionstring, _dbType); } }

        /// <summary>
        /// Builds the stored-procedure command for GetPoolsForUser. SQL Server calls
        /// P_ESD_GET_POOLS, while Oracle calls GET_POOLS and adds an out_cursor parameter so the
        /// procedure can return rows. For other database types CommandText stays unset. The user-id
        /// parameter is declared here without a value, and the caller fills it through
        /// SetParamValue with the same cs_userID name.
        /// </summary>
        private NorneniaDBCommand getSafeProcCommand(NorneniaDBConnection conn)
		{
			
			NorneniaDBCommand myCommand = conn.CreateCommand();
			myCommand.CommandType = CommandType.StoredProcedure;

            if (_dbType==DatabaseType.SQLServer)
                myCommand.CommandText = _schema + "P_ESD_GET_POOLS";
            else if (_dbType.IsOracle())
            {
                myCommand.CommandText = _schema + "GET_POOLS";
                string response = myCommand.AddParameterCursor("out_cursor");
            }
            string v_userId = myCommand.AddParameterInType(cs_userID, DbType.Int32);

			return myCommand;

		}


        /// <summary>
        /// Collects the descriptions of the latest document versions (IS_LAST = 1) across every
        /// unit of the system archive, over an anonymous archive connection. The list is empty when
        /// the archive has no units or none match.
        /// </summary>
        internal List<IDocumentDescription> GetDocumentDescriptions()
        {
            List<IDocumentDescription> docDescriptionList = new List<IDocumentDescription>();
            INorneniaArchive norneniaArchive = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
            short archiveId = norneniaArchive.GetArchiveID(ConfigurationFileManager.SystemArchive);
            var unitInfos = norneniaArchive.ListArchivesUnit(archiveId);
            DescValue[] descValues = new DescValue[] { new DescValue("IS_LAST", 1) };
            foreach (var unitInfo in unitInfos)
            {
                var descriptions = norneniaArchive.SearchDocumentsDesc(archiveId, unitInfo.Id, descValues);
                docDescriptionList.AddRange(descriptions);
            }
            return docDescriptionList;
        }
        /// <summary>
        /// Returns the pool whose ACL_INSTANCE_ID equals the argument, or null when no row matches.
        /// Only the first row is read if several pools share the ACL id.
        /// </summary>
        internal Pool GetPoolById(int aclID)
        {
         
            using (NorneniaDBConnection oracleConnection = DBConn)
            {

                using (NorneniaDBCommand myCommand = getQueryCommand_getPool(oracleConnection))
                {
                    //params
                    myCommand.SetParamValue(s_acl_id, aclID);

                    //query db
                    using (IDataReader myReader = myCommand.ExecuteReader())
                    {
                        if (myReader.Read())
                        {
                            Pool result = new Pool();
                            result.PoolID = Convert.ToInt32(myReader["P_ID"]);
                            result.Name = myReader["NAME"].ToString();
                            result.Description = myReader["DESCRIPTION"].ToString();
                            result.AclID = ConvertValue<Int32>(myReader, "ACL_INSTANCE_ID", 0);

                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Text query over the schema's pool table. AddParameterInType returns the placeholder name
        /// for the provider, and that name is spliced into the WHERE clause so the value itself
        /// travels as a parameter.
        /// </summary>
        private NorneniaDBCommand getQueryCommand_getPool(NorneniaDBConnection conn)
        {
            //initialize command
            NorneniaDBCommand myCommand = conn.CreateCommand();
            myCommand.CommandType = CommandType.Text;

            string v_aclId = myCommand.AddParameterInType(s_acl_id, DbType.Int32);

            myCommand.CommandText =
@"SELECT 
P_ID
,NAME
,DESCRIPTION
,ACL_INSTANCE_ID
FROM " + this._tblPools + @"
WHERE
ACL_INSTANCE_ID=" + v_aclId;

            return myCommand;
        }

        /// <summary>
        /// redefined here, due to a self-containing XP
        /// </summary>
        [Obsolete("This method was replaced with DocumentIsNameUnique! Will be removed after 2020.2!", true)]
        public string DocumentIsNameUnique_Obsolete(string textUri, string docName, bool create, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // Checks for a current (is_last = 1) record in the document level's repository that
            // has the same WEBDAV_NAME under the URI's first primary key. It returns null when the
            // name is free, and otherwise the first numbered variant that finds no record. For
            // example, if "report.pdf" and "report(1).pdf" both exist, the result is
            // "report(2).pdf".
            string proposedName = docName;

            NorneniaDBConnection dbMgmt = null;

            IDbTransaction transId = null;

            try
            {
                //use the passed in connection if there is one
                if (connection == null)
                {
                    // Without a passed connection, one comes from ConfigurationFileManager and is
                    // disposed in finally. A passed connection is left open for its owner.
                    dbMgmt = ConfigurationFileManager.NorneniaDbConnection;
                }
                else
                {
                    dbMgmt = connection;
                }

                if (transaction == null)
                    transId = null;
                else
                    transId = transaction;

                int count = 0;

                bool done = false;

                ItemURI itemUri = new ItemURI(textUri);

                docName = Utilities.RemoveInvalidFileNameCharacters(docName);

                // Name and extension are split after invalid file-name characters are removed, so
                // the numbered variants use the cleaned name.
                string nameWithoutExt = Path.GetFileNameWithoutExtension(docName);
                string ext = Path.GetExtension(docName);


                HierarchyLevel documentLevel = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID).DocumentLevel;
                if (documentLevel == null)
                    throw new ApplicationException(string.Format("SERVER: Uri '{0}' does not point to a document level!",textUri));

                HierarchyCommon.Repository repository = documentLevel.Repository;
                RepositoryField field_webDavName = repository.repositoryFieldList["WEBDAV_NAME"];
                List<NameValueEx> primaryKeys = HierarchyModule.HierarchyModule.Instance.GetTypedPrimaryKeyValuesForUri(itemUri, false, false, false);

                using (NorneniaDBCommand command = dbMgmt.CreateCommand(transId))
                {
                    // When create is false, the record's own DOCID is excluded, so keeping a
                    // document's current name is not counted as a clash.
                    command.CommandText =
                        @"SELECT r.idxid FROM " + repository.fullTableName + @" r
                          WHERE EXISTS
                                (SELECT 1 FROM " + repository.fullDescTableName + @" d
                          WHERE d.p_id = r.p_id AND d.is_last = 1) 
                             AND " + primaryKeys[0].Name + @" = " + command.AddParameterIn(primaryKeys[0].Name, primaryKeys[0].DbType, primaryKeys[0].Value) + @" 
                             AND " + "WEBDAV_NAME" + @" = " + command.AddParameterIn("WEBDAV_NAME", DbType.String, proposedName, field_webDavName.DataLength) + @" " +
                            (create ? "" : @" AND docid<>" + command.AddParameterIn("DOCID", DbType.AnsiString, itemUri.Eid.DocID))
                        ;

                    //check if proposed name already exists
                    while (!done)
                    {
                        // The same command runs again on each pass, and only the WEBDAV_NAME
                        // parameter changes, until a candidate finds no record.
                        Object ret = command.ExecuteScalar();
                        
                        if (ret == null)
                        {
                            done = true;
                            if (count == 0)
                            {
                                proposedName = null;
                            }
                        }
                        else
                        {
                            proposedName = string.Format("{0}({1}){2}", nameWithoutExt, ++count, ext);
                            command.SetParamValue("WEBDAV_NAME", proposedName);
                        }
                    }
                    return proposedName;
                }
            }
            finally
            {
                if (connection == null)
                {
                    dbMgmt.Dispose();
                    dbMgmt = null;
                }
            }
        }

        [Obsolete("Use NorneniaWCF.FindItemOrLinkByName(...)", true)]
        public NameUnique DocumentIsNameUnique(string textUri, string webDavName, int maxLength, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // Same search as DocumentIsNameUnique_Obsolete, but the result is a NameUnique that
            // holds the short URI of the first clashing record and a recommended name built within
            // maxLength. It returns null when the name is free. File-system hierarchies match
            // WEBDAV_NAME across the whole description table, while other hierarchies look only at
            // current records under the URI's first primary key.
            NameUnique result = new NameUnique();

            // Takes its connection and transaction from CreateOrShareConnection with the passed
            // ones, and the context is disposed when the block ends.
            using (DBContext dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                INorneniaArchive norneniaArchive=NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
                
                int count=0;
                bool done=false;

                ItemURI itemUri = new ItemURI(textUri);
                webDavName = Utilities.RemoveInvalidFileNameCharacters(webDavName);
                
                // A share URI is reduced to its item before the hierarchy level is resolved, so
                // the lookup runs in the item's own repository.
                if (itemUri.IsShare)
                    itemUri.RemoveShare();

                string ext=_nameBuilder.GetExtension(true, webDavName);
                string webDavNameWithOutExtension=_nameBuilder.GetFileNameWithoutExtension(webDavName, ext);

                HierarchyInfo hierarchyInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(itemUri.HierarchyID);
                HierarchyLevel documentLevel = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID).DocumentLevel;
                if (documentLevel == null)
                    throw new ApplicationException(string.Format("SERVER: Uri '{0}' does not point to a document level!",textUri));

                HierarchyCommon.Repository repository = documentLevel.Repository;
                RepositoryField field_webDavName = repository.repositoryFieldList["WEBDAV_NAME"];

                using (NorneniaDBCommand command = dbContext.Connection.CreateCommand(dbContext.Transaction))
                {
                    if (hierarchyInfo.hierarchyType == HierarchyType.FileSystem)
                    {
                        command.CommandText =
                            @"SELECT s.objid FROM " + repository.fullDescTableName + @" s 
                              WHERE s.WEBDAV_NAME = " + command.AddParameterIn("WEBDAV_NAME", DbType.String, webDavName, field_webDavName.DataLength)
                            ;
                    }
                    else
                    {
                        List<NameValueEx> primaryKeys = HierarchyModule.HierarchyModule.Instance.GetTypedPrimaryKeyValuesForUri(itemUri, false, false, false);
                        command.CommandText =
                            @"SELECT r.idxid FROM " + repository.fullTableName + @" r 
                              WHERE EXISTS
                                    (SELECT 1 FROM " + repository.fullDescTableName + @" d
                                              WHERE d.p_id = r.p_id AND d.is_last = 1) 
                                 AND " + primaryKeys[0].Name + @" = " + command.AddParameterIn(primaryKeys[0].Name, primaryKeys[0].DbType, primaryKeys[0].Value) + @" 
                                 AND WEBDAV_NAME = " + command.AddParameterIn("WEBDAV_NAME", DbType.String, webDavName, field_webDavName.DataLength)
                            ;
                    }

                    while (!done)
                    {
                        string recordId = ConvertValue<string>(command.ExecuteScalar(), null);

                        if (String.IsNullOrEmpty(recordId))
                        {
                            done = true;
                            if (count == 0)
                            {
                                result = null;
                            }
                        }
                        else
                        {
                            // Only the first clash is recorded as FoundItemUri, and later passes
                            // just advance the counter and the candidate name.
                            if (String.IsNullOrEmpty(result.FoundItemUri))
                            {
                                EID eid=new EID(norneniaArchive.Location, repository.archiveID, (Int16)repository.archiveUnitID, recordId);
                                ItemURI foundItemUri=new ItemURI(textUri, eid);
                                result.FoundItemUri = foundItemUri.ShortUrl;
                            }

                            // count goes 1, 2, 3 and so on, and each candidate is written back
                            // into the WEBDAV_NAME parameter for the next pass.
                            result.RecommendedName=_nameBuilder.BuildName(webDavNameWithOutExtension, ++count, ext, maxLength);

                            command.SetParamValue("WEBDAV_NAME", result.RecommendedName);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A single lookup with no numbering. It runs on the caller's connection and transaction
        /// and returns the URI of the record named webDavName in the repository of the URI's
        /// document level. It returns null when that level has no document level, when the name is
        /// longer than the WEBDAV_NAME column, or when nothing matches.
        /// </summary>
        public ItemURI FindDocumentByName(DBContext dbCtx, INorneniaArchive norneniaArchive, ItemURI itemUri, string webDavName)
        {
            HierarchyInfo hierarchyInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(itemUri.HierarchyID);
            HierarchyLevel documentLevel = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID).DocumentLevel;
            if (documentLevel == null)
                return null;

            HierarchyCommon.Repository repository = documentLevel.Repository;
            RepositoryField field_webDavName = repository.repositoryFieldList["WEBDAV_NAME"];

            // A name longer than the column can't be stored there, so no record can match it and
            // the query is skipped.
            if (webDavName != null && webDavName.Length > field_webDavName.DataLength)
                return null;

            using (NorneniaDBCommand command = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
            {
                if (hierarchyInfo.hierarchyType == HierarchyType.FileSystem)
                {
                    command.CommandText =
                        @"SELECT s.objid FROM " + repository.fullDescTableName + @" s 
                              WHERE s.WEBDAV_NAME = " + command.AddParameterIn("WEBDAV_NAME", DbType.String, webDavName, field_webDavName.DataLength)
                        ;
                }
                else
                {
                    List<NameValueEx> primaryKeys = HierarchyModule.HierarchyModule.Instance.GetTypedPrimaryKeyValuesForUri(itemUri, false, false, false);
                    command.CommandText =
                        @"SELECT r.idxid FROM " + repository.fullTableName + @" r 
                              WHERE EXISTS
                                    (SELECT 1 FROM " + repository.fullDescTableName + @" d
                                              WHERE d.p_id = r.p_id AND d.is_last = 1) 
                                 AND " + primaryKeys[0].Name + @" = " + command.AddParameterIn(primaryKeys[0].Name, primaryKeys[0].DbType, primaryKeys[0].Value) + @" 
                                 AND WEBDAV_NAME = " + command.AddParameterIn("WEBDAV_NAME", DbType.String, webDavName, field_webDavName.DataLength)
                        ;
                }
                
                string recordId = ConvertValue<string>(command.ExecuteScalar(), null);

                if (string.IsNullOrEmpty(recordId))
                    return null;

                // Builds the record's EID from the archive location, the repository's archive and
                // unit ids, and the id that was found. It is combined with the original URI string
                // to form the returned ItemURI.
                EID deskEid = new EID(norneniaArchive.Location, repository.archiveID, (Int16)repository.archiveUnitID, recordId);

                return new ItemURI((string)itemUri, deskEid);
            }
        }
        
        #endregion
    }
}
