using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

using HierarchyCommon;
using Nornenia.Common;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using RepositoryConstants;

using Nornenia.Archive.API;



using wpcommon;
using log4net;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Data.Common;

namespace RepositoryDB
{
    public partial class DataAccess : IRepositoryDataAccess2
    {
        /// <summary>Creates RepositoryItem, RepositoryField and RepositoryFolder for LookupTable.</summary>
        /// <param name="archive">Archive to be added to</param>
        /// <param name="archiveId">Archive ID to be added to</param>
        /// <param name="repositoryName">Name of the repository</param>
        /// <param name="repositoryDesc">Description of repository</param>
        /// <param name="owner">object owner</param>
        /// <param name="tableName">associated table name</param>
        /// <param name="tenantId">Archive or Repository Tenant ID</param>
        /// <param name="internalId">Archive or Repository internalId</param>
        /// <param name="componentId">Archive or Repository componentId</param>
        public int CreateLookupRepositoryItem(string archive, int archiveId, string repositoryName, string repositoryDesc, string owner, string tableName, int tenantId, string internalId, string componentId)
        {
            int repositoryId = 0;
            int nativeLanguageId = 0;

            try
            {
                using (NorneniaDBConnection norneniaConnection = ConfigurationFileManager.NorneniaDbConnection)
                {

                    using (IDbTransaction transaction = norneniaConnection.BeginTransaction())
                    {


                        using (NorneniaDBCommandBuilder.StoredProcedure cmd = norneniaConnection.CreateProc(transaction, ConfigurationFileManager.NorneniaDbSchemaDot + RepConstants.SpName_CreateLookupRepositoryItem))
                        {
                            if (string.IsNullOrWhiteSpace(repositoryName))
                            {
                                throw new Exception(MessageResourcesWeb.ArchiveWebMessages._AARB044);
                            }
                            if (string.IsNullOrWhiteSpace(tableName))
                            {
                                throw new Exception(MessageResourcesWeb.ArchiveWebMessages._AARB045);
                            }
                            if (string.IsNullOrWhiteSpace(archive))
                            {
                                throw new Exception(MessageResourcesWeb.WebMessages.DS1);
                            }

                            if (ConfigurationFileManager.CustomLocalization)
                            {
                                nativeLanguageId = LocalizationUtilityDB.SaveLocalization(norneniaConnection, transaction, nativeLanguageId, repositoryName);                                
                            }


                            cmd.AddParamIn(RepField.Name, repositoryName);
                            cmd.AddParamIn(RepField.Owner, owner.ToUpper());
                            cmd.AddParamIn(RepField.TableName, tableName.ToUpper());
                            cmd.AddParamIn(RepField.ArchiveName, archive.ToUpper());
                            if (repositoryDesc == null || repositoryDesc.Trim() == "")
                            {
                                cmd.AddParamIn(RepField.Description, System.DBNull.Value);
                            }
                            else
                            {
                                cmd.AddParamIn(RepField.Description, repositoryDesc);
                            }
                            cmd.AddParamOut("@p_RepositoryID", DbType.Int32, 0, 0);
                            cmd.AddParamIn("@p_InternalId", internalId);
                            if (componentId == null || componentId.Trim() == "")
                            {
                                cmd.AddParamIn("@p_ComponentId", System.DBNull.Value);
                            }
                            else
                            {
                                cmd.AddParamIn("@p_ComponentId", componentId);
                            }
                            cmd.AddParamIn("@p_NativeLanguageId", nativeLanguageId);
                            cmd.AddParamIn("@p_TenantId", tenantId);

                            int rowsAffected = cmd.Execute();
                            object outputValue = cmd.GetParamValue("@p_RepositoryID");
                            if (outputValue != null)
                                repositoryId = Convert.ToInt32(outputValue);

                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed to create lookup table repository item", e);
                throw new Exception(e.Message);
            }

            return repositoryId;
        }

        /// <summary>Gets RepositoryItem columns given the repository ID</summary>
        /// <param name="repositoryID">unique repository key for which to retrieve columns</param>
        public DataSet GetRepositoryItemColumns(int repositoryID)
        {
            try
            {
                DataSet ds = new DataSet();
                _getRepColumnsDA.SelectCommand.SetParamValue(@"RepositoryID", repositoryID);
                _getRepColumnsDA.Fill(ds, "RepositoryItem");
                return ds;
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed in GetRepositoryItemColumns", e);
                return null;
            }
        }

        /// <summary>Checks if any rows exist when selecting from RepositoryItem table.</summary> 
        /// <param name="owner">value to be set for parameter variable @p_Owner</param>
        /// <param name="tableName">value to be set for parameter variable @p_TableName</param>
        public bool CheckRowsInRepositoryItem(string owner, string tableName)
        {
            try
            {
                _connection.Open();
                NorneniaDBCommand cmd = _cmdRowsInRepositoryItem;

                cmd.CommandText = " select * from RepositoryItem where Owner = '"
                + EscapeSqlLiteral(owner) + "' And TableName = '" + EscapeSqlLiteral(tableName) + "'";

                object retVal = cmd.ExecuteScalar();
                if (retVal != null && retVal != DBNull.Value)
                    return true;
                return false;
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed to check for any rows in RepositoryItem.", e);
                throw;
            }
            finally
            {
                _connection.Close();
            }
        }


    /// <summary>Checks if passed table has primary key. </summary> 
    /// <param name="owner">value to be set for parameter variable @p_Owner</param>
    /// <param name="tableName">value to be set for parameter variable @p_TableName</param>
       public bool CheckForPrimaryKeys(string owner, string tableName)
       {
            try
            {
                _connection.Open();

                int colCount = 0;
                using (NorneniaDBCommand cmdCol = _connection.CreateCommand(null))
                {
                    string _dbSchemaSys = "";
                    if (_dbType == DatabaseType.MSSql)
                    {
                        _dbSchemaSys = ConfigurationFileManager.NorneniaDbSchema + ".sysobjects";
                    }
                    else if (_dbType.IsOracle())
                    {
                        _dbSchemaSys = "sys.sysobjects";
                    }

                    cmdCol.CommandText = string.Format(
                        @"
select count(*) from {2} so 
where so.parent_obj = OBJECT_ID('{0}.{1}', 'U') and (so.name LIKE '%PK__%' OR so.name LIKE '%PRIMARY%')"
                        , EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName), _dbSchemaSys);
                    if (_dbType == DatabaseType.MSSql)
                        colCount = Convert.ToInt32(cmdCol.ExecuteScalar());
                }

                if (colCount > 0)
                    return true;


                NorneniaDBCommand cmd = _cmdCheckForPrimaryKeys;
                if (_dbType == DatabaseType.MSSql)
                {
                    cmd.CommandText = " select i.is_primary_key from sys.indexes i join sys.tables t on t.object_id = i.object_id where i.is_primary_key = 1 and t.name = '" + EscapeSqlLiteral(tableName)
                     + "' and schema_name(t.schema_id) = '" + EscapeSqlLiteral(owner) + "'";
                }
                else if (_dbType.IsOracle())
                {
                    cmd.CommandText = "SELECT CONSTRAINT_NAME, CONSTRAINT_TYPE, TABLE_NAME, STATUS FROM USER_CONSTRAINTS "
                        + "WHERE TABLE_NAME = '" + EscapeSqlLiteral(tableName) + "' and CONSTRAINT_TYPE = 'P' and OWNER = '" + EscapeSqlLiteral(owner) + "'";
                }

                using (IDataReader pkRdr = _cmdCheckForPrimaryKeys.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (pkRdr.Read())
                        return true;
                    return false;
                }
            }//try
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed to check for primary keys.", e);
                throw;
            }
            finally
            {
                _connection.Close();
            }
            
            
        }

#if DUPLICATE_MEMBER // a second copy: the EscapeSqlLiteral that is built stands with the static methods (GetTablePrimaryKeyColumn)
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
#endif

        /// <summary>Inserts a column into the RepositoryField table for passed repository. </summary>
        /// <param name="repositoryID">value to set parameter variable @p_RepositoryKey</param>
        /// <param name="sqlColumnName">value to set paramter variable @p_SQLColumnName</param>
        /// <param name="primaryKey">value to set paramter variable @p_PrimaryKey</param>
        public int InsertRepositoryField(int repositoryID, string sqlColumnName, bool primaryKey)
        {
            int pk = 0;
            try
            {
                if (sqlColumnName == null || sqlColumnName.Trim() == "")
                    throw new Exception(MessageResourcesWeb.ArchiveWebMessages._AARB044);
                _insertRepField.SetParamValue(RepField.Key, repositoryID);
                _insertRepField.SetParamValue(RepField.SQLColumnName, sqlColumnName);
                _insertRepField.SetParamValue(RepField.PrimaryKey, primaryKey);
                _connection.Open();
                _insertRepField.ExecuteNonQuery();

                object value = _insertRepField.GetParameterValueEx("@p_RepositoryFieldID");
                if (value != null)
                    pk = Convert.ToInt32(value);
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed in InsertRepositoryField.", e);
            }
            finally
            {
                _connection.Close();
            }
            return pk;
        }

        /// <summary>Updates a column in the RepositoryField table for the passed repositoryFieldID. </summary>
        /// <param name="repositoryFieldID">value to set parameter variable @p_RepositoryFieldID</param>
        /// <param name="primaryKey">primaryKey</param>
        public void UpdateRepositoryField(int repositoryFieldID, bool primaryKey)
        {
            try
            {
                _updateRepFieldRemovePK.SetParamValue("@p_RepositoryFieldID", repositoryFieldID);
                _updateRepField.SetParamValue("@p_RepositoryFieldID", repositoryFieldID);
                _updateRepField.SetParamValue(RepField.PrimaryKey, primaryKey);
                _connection.Open();
                int rowsAffected = _updateRepFieldRemovePK.ExecuteNonQuery();
                rowsAffected = _updateRepField.ExecuteNonQuery();
                return;
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed in UpdateRepositoryField.", e);
            }
            finally
            {
                _connection.Close();
            }
        }

        /// <summary>Deletes RepositoryField information for the passed Repository.</summary>
        /// <param name="repositoryFieldID">value to set field @p_RepositoryFieldID</param>
        public bool DeleteRepositoryField(int repositoryFieldID)
        {
            try
            {
                _deleteRepField.SetParamValue("@p_RepositoryFieldID", repositoryFieldID);
                _connection.Open();
                int rowsAffected = _deleteRepField.ExecuteNonQuery();
                object retVal = _deleteRepField.GetParameterValueEx("@p_RetVal");
                if (retVal != null)
                    return Convert.ToInt32(retVal) == 1;
                return false;
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed in DeleteRepositoryField.", e);
                return false;
            }
            finally
            {
                _connection.Close();
            }
        }

        /// <summary>Deletes all RepositoryItem dependencies given the repository key.</summary>
        /// <param name="repositoryID">unique repository key to set parameter @p_RepositoryKey</param>
        public bool DeleteRepositoryItem(int repositoryID)
        {
            try
            {
                _deleteRepItem.SetParamValue(RepField.Key, repositoryID);
                _connection.Open();
                int rowsAffected = _deleteRepItem.ExecuteNonQuery();
                object retVal = _deleteRepItem.GetParameterValue("@p_RetVal");
                if (retVal != null)
                    return Convert.ToInt32(retVal) == 1;
                return false;
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed in DeleteRepositoryItem.", e);
                return false;
            }
            finally
            {
                _connection.Close();
            }
        }


        /// <summary>Checks if a repository has dependencies.</summary>
        /// <param name="repositoryID">unique repository key to set parameter @p_RepositoryKey</param>
        /// <returns>Returns true if the passed repository has no dependencies</returns>
        public bool IsDepartmentChangeAllowed(int repositoryID)
        {
            try
            {
                _cmdIsDepChangeAllowed.SetParamValue("@p_RepositoryID", repositoryID);
                _connection.Open();
                object retVal = _cmdIsDepChangeAllowed.ExecuteScalar();
                if (retVal != null && retVal != DBNull.Value)
                    return false;
                return true;
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed to check for any dependencies to the repository.", e);
                throw;
            }
            finally
            {
                _connection.Close();
            }
        }

        public bool CreateLinkTable(string schema, string tableName, string masterTableName, bool masterIsView, RepositoryField viewPrimaryKey)
        {
            try
            {
                if (schema == null || schema == "")
                    throw new ApplicationException(MessageResourcesWeb.ArchiveWebMessages._AARB046);
                if (tableName == null || tableName == "")
                    throw new ApplicationException(MessageResourcesWeb.ArchiveWebMessages._AARB047);
                if (masterTableName == null || masterTableName == "")
                    throw new ApplicationException(MessageResourcesWeb.ArchiveWebMessages._AARB048);

                string entryPKName = "";
                string entryPKSqlDataType = "";
                _connection.Open();
                if (!masterIsView)
                {
                    _getPkColInfo.SetParamValue("@p_TableName", masterTableName);
                    _getPkColInfo.SetParamValue("@p_Schema", schema);
                    bool found = false;
                    using (IDataReader rdr = _getPkColInfo.ExecuteReader())
                    {
                        while (rdr.Read()) //only 1 PK per table for archives - so while cond does not matter that much.
                        {
                            found = true;
                            entryPKName = rdr.IsDBNull(rdr.GetOrdinal("PKName")) ? "" : rdr["PKName"].ToString();
                            string entryPKDataType = rdr.IsDBNull(rdr.GetOrdinal("DataType")) ? "" : rdr["DataType"].ToString();
                            int entryPKDataLength = rdr.IsDBNull(rdr.GetOrdinal("DataLength")) ? 0 : Convert.ToInt32(rdr["DataLength"]);
                            int entryPKDataPrecision = rdr.IsDBNull(rdr.GetOrdinal("DataPrecision")) ? 0 : Convert.ToInt32(rdr["DataPrecision"]);

                            FieldType dType = Nornenia.DB.DBAccess.GetColumnDataType(_dbType, entryPKDataType);
                            if (dType == FieldType.varchar || dType == FieldType.nvarchar || dType == FieldType.nchar)
                            {
                                entryPKSqlDataType = entryPKDataType + "(" + entryPKDataLength.ToString() + ")";
                            }
                            else
                            {
                                if (_dbType == DatabaseType.MSSql)
                                {
                                    if (dType == FieldType.bigint || dType == FieldType.intType || dType == FieldType.decimalType || dType == FieldType.numeric || dType == FieldType.smallint || dType == FieldType.tinyint)
                                    {
                                        entryPKDataType = entryPKDataType.ToLower().Replace("identity", "");
                                    }
                                    entryPKSqlDataType = entryPKDataType;
                                }
                                else if (_dbType.IsOracle())
                                {
                                    if (entryPKDataPrecision == 0)
                                        entryPKSqlDataType = entryPKDataType;
                                    else
                                        entryPKSqlDataType = entryPKDataType + "(" + entryPKDataPrecision.ToString() + ")";
                                }
                            }
                        }
                        if (!found)
                            throw new ApplicationException(MessageResourcesWeb.ArchiveWebMessages._AARB049 + masterTableName + MessageResourcesWeb.ArchiveWebMessages._AARB050);
                    }
                }
                else if (masterIsView)
                {
                    entryPKName = viewPrimaryKey.ColumnName;
                    FieldType dType = viewPrimaryKey.DataType;
                    string entryPKDataType = Nornenia.DB.DBAccess.GetColumnDataType(_dbType, dType);
                    int entryPKDataLength = viewPrimaryKey.DataLength;
                    int entryPKDataPrecision = viewPrimaryKey.DataPrecision;

                    if (dType == FieldType.varchar || dType == FieldType.nvarchar)
                    {
                        entryPKSqlDataType = entryPKDataType + "(" + entryPKDataLength.ToString() + ")";
                    }
                    else
                    {
                        if (_dbType == DatabaseType.MSSql)
                        {
                            if (dType == FieldType.bigint || dType == FieldType.intType || dType == FieldType.decimalType || dType == FieldType.numeric || dType == FieldType.smallint || dType == FieldType.tinyint)
                            {
                                entryPKDataType = entryPKDataType.ToLower().Replace("identity", "");
                            }
                            entryPKSqlDataType = entryPKDataType;
                        }
                        else if (_dbType.IsOracle())
                        {
                            if (entryPKDataPrecision == 0)
                                entryPKSqlDataType = entryPKDataType;
                            else
                                entryPKSqlDataType = entryPKDataType + "(" + entryPKDataPrecision.ToString() + ")";
                        }
                    }
                }
                _createLinkTable.SetParamValue("@p_Schema", schema);
                _createLinkTable.SetParamValue("@p_TableName", tableName);
                _createLinkTable.SetParamValue("@p_PKName", tableName.Length > 22 ? "FK_" + tableName.Substring(0, 21) : "FK_" + tableName);
                _createLinkTable.SetParamValue("@p_MasterTablePK", entryPKName);
                _createLinkTable.SetParamValue("@p_MasterTablePKDataType", entryPKSqlDataType);

                int rowsAffected = _createLinkTable.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed to create repository link table.", e);
                return false;
            }
            finally
            {
                _connection.Close();
            }
        }

        /// <summary>Checks to see if a repository name already exists in the RepositoryItem table.</summary>
        /// <param name="repositoryName">the name to check for existence.</param>
        /// <returns>True if name already exists. False otherwise.</returns>
        public bool ExistsRepositoryName(string repositoryName, out string tenantName)
        {
            tenantName = null;
            try
            {
                _cmdExistsRepName.SetParamValue("@p_Name", repositoryName);
                _connection.Open();
                object retVal = _cmdExistsRepName.ExecuteScalar();
                if (retVal != null && retVal != DBNull.Value)
                {
                    tenantName = retVal.ToString();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                _exception.ErrorMessage("Failed to check for duplicate repository name", e);
                throw;
            }
            finally
            {
                _connection.Close();
            }
        }
        
        /// <summary>Waits for the dtatabase to complete initializing after coming up from a system reboot.</summary>
        public void WaitForDBInitialization()
        {
            try
            {
                bool done = false;
                int delayseconds = 1;

                while (done == false)
                {
                    done = true;

                    if (_dbType == DatabaseType.MSSql)
                    {
                        try
                        {
                            _connection.Open();
                        }
                        catch (SqlException sqlex)
                        {
                            switch (sqlex.Number)
                            {
                                case 17:
                                    logger.Debug("problem connecting to DB. Trying again");
                                    done = false;
                                    System.Threading.Thread.Sleep(delayseconds * 1000);

                                    break;
                                case 4060: //login failed - not retiable
                                    logger.Error("Unable to connect. DB not initialized" + sqlex.ToString());
                                    throw;
                                case 18456: //login failed - not retiable
                                    logger.Error("Unable to connect. DB not initialized" + sqlex.ToString());
                                    throw;
                                default:
                                    throw;
                            }
                        }

                    }

                    if (_dbType.IsOracle())
                    {
                        try
                        {
                            _connection.Open();
                        }
                        catch (Exception e)
                        {
                            int errcode = Nornenia.DB.DBAccess.GetProviderErrorCode(e, _dbType);
                            switch (errcode)
                            {
                                case 1017: //login failed - not reriable
                                    logger.Error("Unable to connect. DB not initialized" + e.ToString());
                                    throw;
                                case 12154: //tnsnames issues - not retriable
                                    logger.Error("Unable to connect 12150 - Possible Oracle Net database name issues (tnsnames) " + e.ToString());
                                    throw;
                                default:
                                    break;
                            }

                            if (errcode == 12500)
                            {
                                logger.Debug("Listener failed to start dedicated server process. The media center is too busy, or there is a problem with the setup. tnslsnr is not able to spawn dedicated servers to handle incoming connections. Trying again");
                                done = false;
                                System.Threading.Thread.Sleep(delayseconds * 1000);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _connection.Close();
            }
        }        

        public int ExecuteDDLCommand(DBConnectionLogger con, IDbTransaction trans, string commandText)
        {
            using (DBCommandLogger cmd = con.CreateCommandLogger(trans, commandText))
            {
                cmd.CommandTimeout = Math.Max(cmd.CommandTimeout, 10800);
                int rowsAffected = cmd.ExecuteNonQuery();
            }

            return 1;
        }

        public int RunRepositoryDDL(DBConnectionLogger con, IDbTransaction trans, string schema, string repTableName, string owner, string repositoryDDL, bool rollbackDDL)
        {
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>();
            sqlParameters.Add(RepField.Owner, owner);
            sqlParameters.Add("@sqlDataFileName", repTableName);
            sqlParameters.Add("@sqlLogFileName", repTableName);
            sqlParameters.Add("@sqlFileGroupName", repTableName);

            string selectcommand = "";
            switch (con.TypeOfDb)
            {
                case DatabaseType.MSSql:
                    selectcommand = string.Format(@"select number = count(*) from {0}.sys.filegroups where name = @sqlFileGroupName", schema);
                    break;
                case DatabaseType.Oracle:
                case DatabaseType.OracleNoTTS:
                case DatabaseType.OracleDV:
                    selectcommand = string.Format(@"select count(*) from {0}.v$datafile where name like '%' || @sqlDataFileName || '%'", schema);
                    break;
                case DatabaseType.None:
                case DatabaseType.PostgreSql:
                    break;

                default:
                    selectcommand = string.Format(@"select number = count(*) from {0}.sys.filegroups where name = @sqlFileGroupName", schema);
                    break;
            }
                        

            int repNum = 0;
            using (NorneniaDBCommand cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, selectcommand, sqlParameters))
            {
                object retVal = cmd.ExecuteScalar();
                if (retVal != null)
                    repNum = Convert.ToInt32(retVal);
            }

            bool retval = false;
            if (rollbackDDL == false)
            {
                retval = repNum == 0;
            }
            else
            {
                retval = repNum != 0;
            }

            if (retval)
            {
                repositoryDDL = string.Format(repositoryDDL, owner);
                int rowsAffected = con.ExecuteNonQuery(trans, repositoryDDL);
                return 1;
            }

            return 0;
        }

        public int CreateRulePermTable(DBConnectionLogger con, IDbTransaction trans, string schema, string owner, string tableName, string objectType, string primaryKey, bool isView, int classificationHierarchyID, string componentID, RepositorySecurityMode securityMode, string customPermTable)
        {
            string projectionStatement = string.Empty;
            string selectStatement = string.Empty;
            string joinStatement = string.Empty;
            string whereStatement = string.Empty;
            return CreateRulePermTable(con, trans, schema, owner, tableName, objectType, primaryKey, isView, classificationHierarchyID, componentID, securityMode, customPermTable, ref projectionStatement, ref selectStatement, ref joinStatement, ref whereStatement);
        }
    }
}
