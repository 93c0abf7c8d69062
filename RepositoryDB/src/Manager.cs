/*
 * Declares the repository data-access contract in IRepositoryDataAccess2, alongside a Manager
 * class that has no members beyond an empty constructor. Its methods fall into two groups. Some
 * take only names or ids. Others take a caller-supplied connection, transaction and schema, so
 * that several import or DDL steps can run inside one transaction that the caller owns. The
 * interface declares only signatures, so the order of calls and any shared state are left to its
 * implementers.
 */
using System;
using System.Collections.Generic;
using Nornenia.API;
using System.Data;
using Nornenia.Common;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using System.Collections.Specialized;
using Nornenia.API.Loader;

using HierarchyCommon;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace RepositoryDB
{
    /// <summary>
    /// Manager holds no fields, so every instance is identical and its constructor does nothing.
    /// </summary>
    public class Manager
    {
        public Manager()
        {
        }
    }
}
namespace RepositoryDB
{
    public interface IRepositoryDataAccess2 
    {
        /// <summary>
        /// Receives the connection string, database type and schema in one call; the name-only
        /// methods below rely on whatever the implementation keeps from it.
        /// </summary>
        void initialized(string dbconnectionstring, Nornenia.DB.DatabaseType dbType, string schema);

        StringCollection GetUserTableNames(string schema);

        StringCollection GetUserViewNames(string schema);

        StringCollection GetCustPermTableNames(string schema);

        StringCollection GetLinkTableNames(string schema);

        StringCollection GetSchemaMappingTableNames(string schema);

        StringCollection GetLookupTableNames(string schema);

        StringCollection GetLookupViewNames(string schema);

        DSRepository GetRepositoryDS(int tenantId);

        /// <summary>
        /// Any implementation must assign classificationHierarchyID before returning. Callers may
        /// omit createNewOrGetExistingRepository, which then defaults to true.
        /// </summary>
        int CreateRepositoryItem(string archive, int archiveId, string repositoryName, string repositoryDesc, string internalId,
            string componentId, string owner, string tableName, HierarchyCommon.RepositoryObjectType repositoryObjectType, 
            int archiveUnitID, bool showClassification, out int classificationHierarchyID, 
            int masterRepositoryItem, int tenantId, HierarchyCommon.RepositorySecurityMode securityMode, int defaultAclId, string customPermTable,
            PreprocessedPermStructure permStruct, int ancestorRepositoryId, bool createNewOrGetExistingRepository = true);

        int CreateLookupRepositoryItem(string archive, int archiveId, string repositoryName, string repositoryDesc,
            string owner, string tableName, int tenantId, string internalId, string componentId);

        bool CheckRowsInRepositoryItem(string owner, string tableName);
        
        bool CheckForPrimaryKeys(string owner, string tableName);

        bool DeleteRepositoryItem(int repositoryID);

        System.Data.DataSet GetRepositoryItemColumns(int repositoryID);

        /// <summary>
        /// This overload identifies the field by repository id and column name; the overload at 88
        /// takes a full RepositoryField within a caller's transaction.
        /// </summary>
        int InsertRepositoryField(int repositoryID, string sqlColumnName, bool primaryKey);

        void UpdateRepositoryField(int repositoryFieldID, bool primaryKey);
        
        /// <summary>
        /// Because the Obsolete error flag is true, any call to this member fails to compile.
        /// Implementers must still supply a body, but no caller can use it.
        /// </summary>
        [Obsolete("WARNING: This method returns duplicate when the Table is shared with multiple repositories!", true)]
        List<RepositoryField> GetRepositoryFieldsForTable(string tableName, RepositoryObjectType objectType);

        bool DeleteRepositoryField(int repositoryFieldID);

        bool CreateLinkTable(string schema, string tableName, string masterTableName, bool masterIsView, RepositoryField viewPrimaryKey);

        bool IsDepartmentChangeAllowed(int repositoryID);

        /// <summary>
        /// Along with the boolean result, tenantName comes back through the out parameter; an
        /// implementation must assign it on every path, including when the name is not found.
        /// </summary>
        bool ExistsRepositoryName(string repositoryName, out string tenantName);

        /// <summary>
        /// Import methods share a DBConnectionLogger and IDbTransaction, so a caller can roll back
        /// the whole import together.
        /// </summary>
        void ImportArchive(DBConnectionLogger con, IDbTransaction trans, string schema, NorneniaArchiveComponent pAU, LoaderImportArguments loaderImportArguments);

        void ImportArchiveUnit(DBConnectionLogger con, IDbTransaction trans, string schema, NorneniaArchiveUnitComponent pAU, LoaderImportArguments loaderImportArguments);

        void ImportRepositoryItem(DBConnectionLogger con, IDbTransaction trans, string schema, HierarchyCommon.Repository rep, LoaderImportArguments loaderImportArguments);

        void ImportRepositoryField(DBConnectionLogger con, IDbTransaction trans, string schema, RepositoryField repField);

        int InsertRepositoryField(Nornenia.DB.DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema, RepositoryField repField, bool calledFromNorneniaLoader);

        void RemoveOldRepositoryFields(Nornenia.DB.DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema, string componentID);

        /// <summary>
        /// The rollbackDDL flag passes the choice of undoing the DDL to the implementation, and the
        /// int result is returned to the caller.
        /// </summary>
        int RunRepositoryDDL(Nornenia.DB.DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema, string repTableName, string owner, string repositoryDDL, bool rollbackDDL);

     	string GetComponentIdByRepositoryId(int repositoryId);

        /// <summary>
        /// Unlike the import methods, this and the next two read methods take a
        /// NorneniaDBConnection rather than a DBConnectionLogger.
        /// </summary>
        LookUpContents GetLookUpTableContentList(NorneniaDBConnection con, IDbTransaction trans, string schema, Repository rep);

        void ImportLookUpTableContents(DBConnectionLogger con, IDbTransaction trans, string schema, LookUpContents lookUpContents);

        int GetLookUpTableContentCount(NorneniaDBConnection con, IDbTransaction trans, string schema, string tableName);

        void ImportLookUpTableContent(DBConnectionLogger con, IDbTransaction trans, string schema, LookUpContent lc);

        bool ExistsTable(Nornenia.DB.DBAccess.NorneniaDBConnection con, IDbTransaction trans, string schema, string owner, string tableName);

        bool FillCustPermTable(string permTableName, string selectSql, List<ColumnStructure> columns);

        /// <summary>
        /// auInfoTableName defaults to null, so callers may leave it out.
        /// </summary>
        void SynchronizeTableFields(Nornenia.DB.DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, TableStructure ts, string auInfoTableName = null);

        int ExecuteDDLCommand(Nornenia.DB.DBAccess.DBConnectionLogger con, IDbTransaction trans, string commandText);

        bool MasterItemColumnExists(string fullTableName, string columnName);

        bool CreateMasterItemColumn(string fullTableName, string columnName, DbType dbtype);
        /// <summary>
        /// loaderImportArguments defaults to null, so this can be called outside a loader import.
        /// </summary>
        int UpdateRepository(Nornenia.DB.DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema, Repository rep, LoaderImportArguments loaderImportArguments = null);

    }


}
