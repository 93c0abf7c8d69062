/*
 * Builds and holds the database plumbing for repository metadata: one connection to the repository
 * schema, a set of prepared commands, and two data adapters. Nothing touches the database until
 * initialized runs. It runs once per instance and creates every command from the shared
 * _connection, picking SQL Server or Oracle text from the database type. Most SQL is built by
 * splicing the schema name into the text, while values are bound through ? placeholders or named
 * procedure parameters. The finalizer releases the commands and then the connection, clearing each
 * field as it goes.
 */
using System;
using System.Data;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using log4net;
using System.Resources;
using wpcommon;
using Nornenia.DB;

namespace RepositoryDB
{
    /// <summary>
    /// Concrete implementation of IRepositoryDataAccess.
    /// </summary>
	[Serializable]
    public partial class DataAccess : IRepositoryDataAccess2
    {
        /// <summary>
        /// One logger shared by all instances, named after this type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(RepositoryDB.DataAccess));
        /// <summary>
        /// Built in initialized through a separate connection from ConfigurationFileManager, not
        /// through _connection.
        /// </summary>
        private NORNENIA_REPOSITORY norneniaRepository;
        /// <summary>
        /// Set to true only as the last step of initialized. If an exception stops setup part-way,
        /// a later call starts again from the top and reassigns every field.
        /// </summary>
        private bool isInitialized = false;
        
        #region DisposableFields
        private Nornenia.DB.DatabaseType _dbType;
        private string _schema;
        private string _dbConnectionString;
        /// <summary>
        /// Schema-qualified repository table name, e.g. schema "rep" gives "rep.repository".
        /// </summary>
        private string _tblRepository;
		/// <summary>
		/// Schema-qualified rule permissions table name, e.g. "rep.RULE_PERMISSIONS" for schema
		/// "rep".
		/// </summary>
		private string _tblRulePermissions;
        /// <summary>
        /// Holds a ready-made parenthesized SQL list of quoted names, spliced directly after NOT IN
        /// in the view queries.
        /// </summary>
        private string _hiddenViews;
        private ResourceManager _resourceManager;
		/// <summary>
		/// Every command and adapter created in initialized comes from this one connection.
		/// initialized sets its connection string but does not open it.
		/// </summary>
		private NorneniaDBConnection _connection;
        /// <summary>
        /// Wraps the repository-entries stored procedure, so filling it runs that procedure with
        /// the bound ID.
        /// </summary>
        private NorneniaDBDataAdapter _getRepEntriesDA;
        /// <summary>
        /// Wraps _getRepFields, so filling it returns the columns of the repository item whose ID
        /// is bound.
        /// </summary>
        private NorneniaDBDataAdapter _getRepColumnsDA;
        private NorneniaDBCommand _getUserTables;
        private NorneniaDBCommand _getUserViews;
        private NorneniaDBCommand _getLinkTables;
        private NorneniaDBCommand _getLookupTables;
        private NorneniaDBCommand _getCustPermTables;
		private NorneniaDBCommand _getLookupViews;
		private NorneniaDBCommand _getSchemaMappingTables;
        private NorneniaDBCommand _createLookupRepItem;
        private NorneniaDBCommand _deleteRepItem;
        private NorneniaDBCommand _getRepFields;
        private NorneniaDBCommand _insertRepField;
        private NorneniaDBCommand _updateRepField;
        private NorneniaDBCommand _updateRepFieldRemovePK;
        private NorneniaDBCommand _deleteRepField;
        private NorneniaDBCommand _createLinkTable;
        private NorneniaDBCommand _getPkColInfo;
        private NorneniaDBCommand _cmdSaveLinkTableDetails;
        private NorneniaDBCommand _cmdIsDepChangeAllowed;
        private NorneniaDBCommand _cmdExistsRepName;
        private NorneniaDBCommand _cmdRowsInRepositoryItem;
        private NorneniaDBCommand _cmdCheckForPrimaryKeys;

        #endregion

        /// <summary>
        /// Created per instance in the constructor and typed to DataAccess.
        /// </summary>
        private ExceptionInfo _exception;

        /// <summary>
        /// Does no database work; the instance stays unusable for queries until initialized is
        /// called.
        /// </summary>
        public DataAccess()
        {
            _exception = new ExceptionInfo(typeof(DataAccess));
        }

        /// <summary>
        /// Takes the field by ref so it can null the caller's own field after disposing it. A
        /// second call on the same field finds null and does nothing, so clearing twice is
        /// harmless.
        /// </summary>
        private void DisposeAndClear<OurClass>(ref OurClass _arg) where OurClass : IDisposable
        {
            if (_arg != null)
            {
                _arg.Dispose();
                _arg = default(OurClass);
            }
        }

        /// <summary>
        /// Commands are disposed before the connection they were created from. The adapters and the
        /// norneniaRepository object are not released here.
        /// </summary>
        ~DataAccess()
        {                        
            // Each call disposes the command and nulls its field; commands that were never created
            // are skipped by the null check.
            DisposeAndClear<NorneniaDBCommand>(ref _getUserTables);
            DisposeAndClear<NorneniaDBCommand>(ref _getUserViews);
            DisposeAndClear<NorneniaDBCommand>(ref _getLinkTables);
            DisposeAndClear<NorneniaDBCommand>(ref _getLookupTables);
            DisposeAndClear<NorneniaDBCommand>(ref _getCustPermTables);
            DisposeAndClear<NorneniaDBCommand>(ref _getLookupViews);
            DisposeAndClear<NorneniaDBCommand>(ref _getSchemaMappingTables);
            DisposeAndClear<NorneniaDBCommand>(ref _createLookupRepItem);
            DisposeAndClear<NorneniaDBCommand>(ref _deleteRepItem);
            DisposeAndClear<NorneniaDBCommand>(ref _getRepFields);
            DisposeAndClear<NorneniaDBCommand>(ref _insertRepField);
            DisposeAndClear<NorneniaDBCommand>(ref _updateRepField);
            DisposeAndClear<NorneniaDBCommand>(ref _updateRepFieldRemovePK);
            DisposeAndClear<NorneniaDBCommand>(ref _deleteRepField);
            DisposeAndClear<NorneniaDBCommand>(ref _createLinkTable);
            DisposeAndClear<NorneniaDBCommand>(ref _getPkColInfo);
            DisposeAndClear<NorneniaDBCommand>(ref _cmdSaveLinkTableDetails);
            DisposeAndClear<NorneniaDBCommand>(ref _cmdIsDepChangeAllowed);
            DisposeAndClear<NorneniaDBCommand>(ref _cmdExistsRepName);
            DisposeAndClear<NorneniaDBCommand>(ref _cmdRowsInRepositoryItem);
            DisposeAndClear<NorneniaDBCommand>(ref _cmdCheckForPrimaryKeys);

            // Comes last, after every command built on it has been released.
            DisposeAndClear<NorneniaDBConnection>(ref _connection);
        }

        /// <summary>
        /// Initializes data access layer for Repository data
        /// </summary>
        /// <param name="schema">Repository schema name.</param>
        /// <param name="dbType">Database type.</param>
        /// <param name="dbConnString">Database connection string.</param>
        public void initialized(string schema, Nornenia.DB.DatabaseType dbType, string dbConnString)
        {
            // Repeat calls after a successful run return at once and keep the existing commands,
            // so later arguments for schema, type or connection string are ignored.
            if (!isInitialized)
            {

                _dbType = dbType;
                _schema = schema;
                _dbConnectionString = dbConnString;
                // The resource lookup is keyed on the DataAccess type, so it finds resources named
                // after this class.
                _resourceManager = new ResourceManager(typeof(DataAccess));                
                _tblRepository = schema + ".repository";
				_tblRulePermissions = schema + ".RULE_PERMISSIONS";
                // Used only to keep tables whose lowercased name starts with "NORNENIA." out of
                // the user-tables query.
                String norneniaSchema = "NORNENIA";
                // The names are already quoted and wrapped in parentheses so the string can follow
                // NOT IN as is.
                _hiddenViews = "('all_constraints', 'all_tab_cols', 'all_col_comments', 'all_tab_comments', "
                        + "'column_data_privileges', 'column_privileges', 'dba_constraints', 'dba_tab_cols', "
                        + "'table_privileges', 'user_col_comments', 'user_constraints', 'user_tab_cols', 'user_tab_comments')";

                // The connection is created for the given database type, and the provider behind
                // it follows that type.
                _connection = new NorneniaDBConnection(_dbType);
                _connection.ConnectionString = dbConnString;

                // Comes from the statically imported DBAccess and runs before any object here is
                // built from the database.
                WaitForDBInitialization();


                // The connection from ConfigurationFileManager is disposed as soon as the
                // NORNENIA_REPOSITORY constructor returns.
                using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
                {
                    norneniaRepository = new NORNENIA_REPOSITORY(ConfigurationFileManager.NorneniaDbSchemaDot + NORNENIA_REPOSITORY.DB_NAME, dbConn);
                }

                // On SQL Server the procedure returns its rows directly. On Oracle a function is
                // called, and its rows come back through a cursor parameter.
                NorneniaDBCommand getRepEntriesCmd = _connection.CreateCommand();
                getRepEntriesCmd.CommandType = CommandType.StoredProcedure;

                if (_dbType.IsMSSQL())
                {
                    getRepEntriesCmd.CommandText = _schema + ".sp_repository_items";
                }
                else if (_dbType.IsOracle())
                {
                    getRepEntriesCmd.CommandText = _schema + ".f_repository_items";
                    // The cursor is added before ID, so on Oracle it is the first parameter of the
                    // command.
                    getRepEntriesCmd.AddParameterCursor("ResultSet");
                }
                string paramId = getRepEntriesCmd.AddParameterInType("ID", DbType.Int32);

                // The adapter takes over this local command, which is reached later only through
                // _getRepEntriesDA.
                _getRepEntriesDA = getRepEntriesCmd.CreateDataAdapter();


                // Only the command type is set here. CommandText has to be assigned before this
                // command is executed.
                _cmdCheckForPrimaryKeys = _connection.CreateCommand();
                _cmdCheckForPrimaryKeys.CommandType = CommandType.Text;

                _getUserTables = _connection.CreateCommand();
                _getUserTables.CommandType = CommandType.Text;
                // tbls lists the lowercased base tables of the current database with a prefix that
                // runs up to and including the first underscore (empty when there is none). tbls2
                // cuts a piece of that prefix, bounded by its first digit, into oudsnam.
                // dependency_id joins a number built from oudsnam to ROW_NUMBER over the table
                // names. The filter drops tables whose names start with the repository schema or
                // "NORNENIA." and names matching '%[_]u_revisions', where [_] is a literal
                // underscore but the later _ matches any one character.
                _getUserTables.CommandText = "WITH tbls AS(SELECT LOWER(table_name) AS fulltablename, CASE WHEN CHARINDEX('_', LOWER(table_name)) = 0 THEN '' ELSE LEFT(LOWER(table_name),CHARINDEX('_', LOWER(table_name))) END AS prefix FROM INFORMATION_SCHEMA.tables WHERE table_catalog = DB_NAME() AND table_type = 'BASE TABLE'),"
                                            + "tbls2 AS(SELECT tbls.fulltablename AS fulltablename, CAST(SUBSTRING(prefix, PATINDEX('%[._]%','_'+prefix)+1,PATINDEX('%[0-9]%',prefix+'0')-PATINDEX('%[._]%','_'+prefix)-1) AS varchar(10)) as oudsnam FROM tbls)"
                                            + "SELECT DISTINCT fulltablename, "
                                            + "CONCAT(CAST(CAST(CONCAT('1',CASE WHEN LEN(t2.oudsnam) = 1 THEN '09' ELSE '' END, t2.oudsnam) AS INT) AS varchar(10)), CAST(ROW_NUMBER() OVER (ORDER BY fulltablename) AS varchar(10))) AS dependency_id "
                                            + "FROM tbls2 AS t2 "
                                            + "WHERE fulltablename NOT LIKE '" + _schema + ".%' AND fulltablename NOT LIKE '" + norneniaSchema + ".%' "
                                            + "AND fulltablename NOT LIKE '%[_]u_revisions' "
                                            + "AND fulltablename != 'Setting' "
                                            + "ORDER BY fulltablename";
                string tableOwner = _getUserTables.AddParameterInType(ApiLookupConstants.PARAM_TABLE_OWNER, DbType.AnsiString);


                // The user-views command returns single-column rows named fulltablename on both
                // database types.
                _getUserViews = _connection.CreateCommand();
                if (_dbType == DatabaseType.MSSQL)
                {
                    _getUserViews.CommandType = CommandType.Text;
                    // Returns views that are not hidden and that either share a name with a base
                    // table in the repository schema or are registered for this schema in
                    // NORNENIA.user_object_name with object_type 1.
                    _getUserViews.CommandText = "WITH schematables AS (SELECT DISTINCT LOWER(table_name) AS fulltablename "
                                                    + "FROM INFORMATION_SCHEMA.TABLES "
                                                    + "WHERE TABLE_CATALOG = DB_NAME() "
                                                    + "AND TABLE_TYPE = 'BASE TABLE' "
                                                    + "AND LOWER(table_name) LIKE '" + _schema + ".%'), "
                                                + "schemaviews AS (SELECT DISTINCT LOWER(table_name) AS fulltablename "
                                                    + "FROM INFORMATION_SCHEMA.TABLES "
                                                    + "WHERE TABLE_CATALOG = DB_NAME() "
                                                    + "AND TABLE_TYPE = 'VIEW' "
                                                        //settings for which views should be hidden
                                                    + "AND LOWER(table_name) NOT IN " + _hiddenViews + ") "
                                            + "SELECT fulltablename "
                                            + "FROM schemaviews "
                                            + "INTERSECT "
                                            + "(SELECT fulltablename "
                                            + "FROM schematables "
                                            + "UNION ALL "
                                            + "SELECT LOWER(user_object_name.OBJECT_NAME) AS fulltablename "
                                            + "FROM NORNENIA.user_object_name, NORNENIA.NORNENIA_SCHEMA "
                                            + "WHERE user_object_name.nornenia_schema_id = NORNENIA_SCHEMA.NORNENIA_SCHEMA_ID "
                                            + "AND NORNENIA_SCHEMA.SCHEMA_NAME = '" + _schema + "' "
                                            + "AND user_object_name.object_type = 1) ";
                }
                else if (_dbType.IsOracle())
                {
                    _getUserViews.CommandType = CommandType.Text;
                    // On Oracle, the owner is the connected USER rather than _schema, and the NORNENIA
                    // schema name is matched against USER.
                    _getUserViews.CommandText = "SELECT DISTINCT LOWER(table_name) AS fulltablename "
                                                    + "FROM ALL_TABLES "
                                                    //settings for which views should be hidden
                                                    + "WHERE OWNER = USER "                                                    
                                                    + "AND LOWER(table_name) NOT IN " + _hiddenViews + " "
                                                    + "INTERSECT "
                                                    + "SELECT DISTINCT LOWER(object_name) "
                                                    + "FROM NORNENIA.user_object_name, NORNENIA.NORNENIA_SCHEMA "
                                                    + "WHERE user_object_name.nornenia_schema_id = NORNENIA_SCHEMA.NORNENIA_SCHEMA_ID "
                                                    + "AND NORNENIA_SCHEMA.SCHEMA_NAME = USER ";
                }
                // Added for both branches as AnsiString with size 50, under the name from
                // ApiLookupConstants.
                string tableOwner2 = _getUserViews.AddParameterIn(ApiLookupConstants.PARAM_TABLE_OWNER, DbType.AnsiString, null, 50);


                // Finds the base tables of the repository schema whose names end in "link".
                _getLinkTables = _connection.CreateCommand();
                if (_dbType == DatabaseType.MSSQL)
                {
                    _getLinkTables.CommandType = CommandType.Text;
                    // With schema "rep", "rep.orderlink" is returned, while "rep.repositorylink"
                    // and "rep.link_tablelink" are excluded. In 'link_table%' the underscore is a
                    // LIKE wildcard, so "rep.linkxtablelink" is excluded as well.
                    _getLinkTables.CommandText = "SELECT LOWER(TABLE_NAME) AS fulltablename "
                                                    + "FROM INFORMATION_SCHEMA.tables "
                                                    + "WHERE table_catalog = DB_NAME() "
                                                    + "AND table_type = 'BASE TABLE' "
                                                    + "AND LOWER(TABLE_NAME) LIKE '" + _schema + ".%link' "
                                                    + "AND LOWER(TABLE_NAME) NOT LIKE '" + _schema + ".link_table%' "
                                                    + "AND LOWER(TABLE_NAME) NOT LIKE '" + _schema + ".repository%'";
                }
                else if (_dbType.IsOracle())
                {
                    _getLinkTables.CommandType = CommandType.Text;
                    // Link tables are the user's tables whose names end in "link".
                    _getLinkTables.CommandText = "SELECT DISTINCT LOWER(dt.table_name) as fulltablename "
                                                    + "FROM ALL_TABLES dt "
                                                    + "WHERE OWNER = USER "
                                                    + "AND NOT LOWER(dt.table_name) LIKE (LOWER(USER) || '.%') "
                                                    + "AND LOWER(dt.table_name) LIKE '%link' "
                                                    + "AND NOT LOWER(dt.table_name) LIKE 'NORNENIA.%'";
                }
                string tableOwner5 = _getLinkTables.AddParameterIn(ApiLookupConstants.PARAM_TABLE_OWNER, DbType.AnsiString, null, 50);


                // The lookup-table, permission-table, lookup-view and schema-mapping commands all
                // follow one pattern. Each calls a schema-qualified routine, takes the schema name
                // in p_schema_name (size 50), and returns its answer in one AnsiString output
                // parameter of size 8000.
                _getLookupTables = _connection.CreateCommand();
                _getLookupTables.CommandType = CommandType.StoredProcedure;
                _getLookupTables.CommandText = _schema + ".f_get_lookup_tables";
                string schema3 = _getLookupTables.AddParameterIn("p_schema_name", DbType.AnsiString, null, 50);
                _getLookupTables.AddParameterOut(ApiLookupConstants.PARAM_TABLE_SYNONYMS, DbType.AnsiString, 8000);


                _getCustPermTables = _connection.CreateCommand();
                _getCustPermTables.CommandType = CommandType.StoredProcedure;
                _getCustPermTables.CommandText = _schema + ".f_get_cust_perm_tables";
                string schema4 = _getCustPermTables.AddParameterIn("p_schema_name", DbType.AnsiString, null, 50);
                string tableOwner4 = _getCustPermTables.AddParameterOut(ApiLookupConstants.PARAM_NODES, DbType.AnsiString, 8000);


                _getLookupViews = _connection.CreateCommand();
                _getLookupViews.CommandType = CommandType.StoredProcedure;
                _getLookupViews.CommandText = _schema + ".f_get_lookup_views";
                string schema5 = _getLookupViews.AddParameterIn("p_schema_name", DbType.AnsiString, null, 50);
                string viewOwner = _getLookupViews.AddParameterOut(ApiLookupConstants.PARAM_VIEW_SYNONYMS, DbType.AnsiString, 8000);


				_getSchemaMappingTables = _connection.CreateCommand();
				_getSchemaMappingTables.CommandType = CommandType.StoredProcedure;
				_getSchemaMappingTables.CommandText = _schema + ".f_schema_mapping_tables";
				_getSchemaMappingTables.AddParameterIn("p_schema_name", DbType.AnsiString, null, 50);
				string nodesSchemaMapping = _getSchemaMappingTables.AddParameterOut(ApiLookupConstants.PARAM_NODES, DbType.AnsiString, 8000);


                // Reads the created_in_nornenia flag of one repository row. The ? placeholder is
                // bound by position to the ID parameter added below.
                _cmdIsDepChangeAllowed = _connection.CreateCommand();
                _cmdIsDepChangeAllowed.CommandType = CommandType.Text;
                _cmdIsDepChangeAllowed.CommandText = "SELECT created_in_nornenia "
                    + "FROM " + _schema + ".repository "
                    + "WHERE repository.REPOSITORY_ID = ?";
                string id = _cmdIsDepChangeAllowed.AddParameterInType("ID", DbType.Int32);


                _cmdExistsRepName = _connection.CreateCommand();
                _cmdExistsRepName.CommandType = CommandType.Text;
                // Counts repository rows with exactly the given name. A result of 0 means the name
                // is free, and any larger count means it is taken.
                _cmdExistsRepName.CommandText = "SELECT COUNT(1) "
                    + "FROM " + _schema + ".repository "
                    + "WHERE repository.name = ?";

                string name = _cmdExistsRepName.AddParameterIn("name", DbType.String, null, 50);


                // Creates a lookup repository item through a stored procedure. p_returncode is the
                // only output parameter, and the rest, including p_schema_map_dep as Int32, are
                // inputs.
                _createLookupRepItem = _connection.CreateCommand();
                _createLookupRepItem.CommandType = CommandType.StoredProcedure;
                _createLookupRepItem.CommandText = _schema + ".p_create_lookup_rep_item";
                string name2 = _createLookupRepItem.AddParameterIn("p_name", DbType.String, null, 50);
                string owner = _createLookupRepItem.AddParameterIn("p_owner", DbType.AnsiString, null, 50);
                string rulePerm = _createLookupRepItem.AddParameterIn("p_rule_permission", DbType.AnsiString, null, 50);
                string schema2 = _createLookupRepItem.AddParameterIn("p_schema_name", DbType.AnsiString, null, 50);
                string tableName = _createLookupRepItem.AddParameterIn("p_table_name", DbType.AnsiString, null, 50);
                string hasError = _createLookupRepItem.AddParameterOut("p_returncode", DbType.Int32);
                string errMsg = _createLookupRepItem.AddParameterIn("p_returnmsg", DbType.AnsiString, null, 100);
                string description = _createLookupRepItem.AddParameterIn("p_description", DbType.AnsiString, null, 50);
                _createLookupRepItem.AddParameterInType("p_schema_map_dep", DbType.Int32);


                // Deletes one repository item by ID and reports the procedure's result through the
                // VALUE output parameter.
                _deleteRepItem = _connection.CreateCommand();
                _deleteRepItem.CommandType = CommandType.StoredProcedure;
                _deleteRepItem.CommandText = _schema + ".sp_delete_repository_item";
                _deleteRepItem.AddParameterInType("ID", DbType.Int32);
                string returnValue = _deleteRepItem.AddParameterOut("VALUE", DbType.Int32);

                //--------------------------------------
                // for check existing id in repository
                //--------------------------------------
                _cmdRowsInRepositoryItem = _connection.CreateCommand();
                // Like _cmdCheckForPrimaryKeys, only the type is set. The SQL text has to be
                // supplied before this command runs.
                _cmdRowsInRepositoryItem.CommandType = CommandType.Text;

                // get columns of repository items.
                _getRepFields = _connection.CreateCommand();
                // Uses the same SQL Server procedure / Oracle function-with-cursor split as the
                // repository-entries command. On Oracle the cursor again comes before ID.
                _getRepFields.CommandType = CommandType.StoredProcedure;
                if (_dbType == DatabaseType.MSSQL)
                {
                    _getRepFields.CommandText = _schema + ".sp_repositoryitem_mgmt";
                }
                else if (_dbType.IsOracle())
                {
                    _getRepFields.CommandText = _schema + ".f_repositoryitem_mgmt";
                    string resultSet = _getRepFields.AddParameterCursor("ResultSet");
                }
                string paramIdMgmt = _getRepFields.AddParameterInType("ID", DbType.Int32);

                // Stored in a field, so the columns of a repository item are read by filling this
                // adapter with the ID bound.
                _getRepColumnsDA = _getRepFields.CreateDataAdapter();

                ///Insert a Repository Column.
                _insertRepField = _connection.CreateCommand();
                // Inserts one repository column for the item given by ID, with a name of up to 50
                // characters and a boolean P_IMPORTANT flag. Two Int32 outputs come back:
                // P_RETURNCODE and VALUE.
                _insertRepField.CommandType = CommandType.StoredProcedure;
                _insertRepField.CommandText = _schema + ".p_insert_repository_colum";
                string paramID = _insertRepField.AddParameterInType("ID", DbType.Int32);
                string paramName = _insertRepField.AddParameterIn("P_NAME", DbType.AnsiString, null, 50);
                string paramShownInSearch = _insertRepField.AddParameterInType("P_IMPORTANT", DbType.Boolean);
                string outError = _insertRepField.AddParameterOut("P_RETURNCODE", DbType.Int32);
                string outColId = _insertRepField.AddParameterOut("VALUE", DbType.Int32);


                _updateRepField = _connection.CreateCommand();
                _updateRepField.CommandType = CommandType.Text;
                // The three ? placeholders are positional: facet_type_id, then important, then the
                // repositorycolumn_id to update.
                _updateRepField.CommandText = "UPDATE " + _schema + ".repositorycolumn SET facet_type_id = ?, important = ? "
                    + "WHERE repositorycolumn.repositorycolumn_id = ?";
                string paramFacetType = _updateRepField.AddParameterInType("P_FACET_TYPE_ID", DbType.Int32);
                string paramImportant = _updateRepField.AddParameterInType("P_IMPORTANT", DbType.Boolean);

                _updateRepFieldRemovePK = _connection.CreateCommand();
                _updateRepFieldRemovePK.CommandType = CommandType.Text;
                // Same update as _updateRepField, but a column whose id appears in
                // v_update_constraints is left unchanged, so the statement then affects 0 rows.
                // The fourth ? repeats the column id for that subquery.
                _updateRepFieldRemovePK.CommandText = "UPDATE " + _schema + ".repositorycolumn SET facet_type_id = ?, important = ? "
                    + "WHERE repositorycolumn.repositorycolumn_id = ? "
                    + "AND repositorycolumn.repositorycolumn_id NOT IN (SELECT v_update_constraints.repositorycolumn_id "
                    + "                                               FROM " + _schema + ".v_update_constraints "
                    + "                                               WHERE v_update_constraints.repositorycolumn_id = ?) ";

                string paramRepID2 = _updateRepFieldRemovePK.AddParameterInType("P_REPOSITORYCOLUMN_ID", DbType.Int32);

                _deleteRepField = _connection.CreateCommand();
                // Deletes one repository column by id, and the procedure's outcome comes back in
                // P_RETURNCODE.
                _deleteRepField.CommandType = CommandType.StoredProcedure;
                _deleteRepField.CommandText = _schema + ".p_delete_repository_colum";
                _deleteRepField.AddParameterInType("P_REPOSITORYCOLUMN_ID", DbType.Int32);
                _deleteRepField.AddParameterOut("P_RETURNCODE", DbType.Int32);


                _createLinkTable = _connection.CreateCommand();
                // Joins the repositorycolumn rows of one repository item with the constraint
                // information of a named table. The parameters below bind by position, so their
                // order must match the ? order in the SQL.
                _createLinkTable.CommandType = CommandType.Text;

                if (_dbType == DatabaseType.MSSQL)
                {
                    // On SQL Server the five values are, in order, the repository item id, the
                    // table name compared case-insensitively, the table catalog, the table schema
                    // and the exact table name.
                    _createLinkTable.CommandText = "SELECT repositorycolumn.name, tc.CONSTRAINT_TYPE, tc.TABLE_NAME AS pkTable, ccu.COLUMN_NAME as pkColumn "
                        + "FROM repositorycolumn CROSS JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS tc "
                        + "LEFT JOIN INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE AS ccu "
                        + "ON tc.CONSTRAINT_NAME = ccu.CONSTRAINT_NAME "
                        + "WHERE repositorycolumn.repositoryitem_id = ? "
                        + "AND LOWER(ccu.table_name) = LOWER(?) "
                        + "AND tc.TABLE_CATALOG = ? "
                        + "AND TABLE_SCHEMA = ? "
                        + "AND tc.TABLE_NAME = ? ";
                }
                else
                {
                    // On the other branch the third value is compared to the constraint name and
                    // the fourth to the constraint owner. The parameter names stay the same, so
                    // "databaseName" and "schema" carry different meanings here.
                    _createLinkTable.CommandText = "SELECT "
                    + "repositorycolumn.name, ac.CONSTRAINT_TYPE AS constraint_type, acc.TABLE_NAME AS pktable, acc.COLUMN_NAME as pkcolumn "
                    + "FROM "
                    + "repositorycolumn, ALL_CONSTRAINTS ac "
                    + "INNER JOIN ALL_CONS_COLUMNS acc "
                    + "ON ac.CONSTRAINT_NAME = acc.CONSTRAINT_NAME "
                    + "WHERE repositorycolumn.repositoryitem_id = ? "
                    + "AND LOWER(acc.table_name) = LOWER(?) "
                    + "AND ac.CONSTRAINT_NAME = ? "
                    + "AND ac.OWNER = ? "
                    + "AND acc.TABLE_NAME = ?";
                }
                // The repository item id is declared as an AnsiString of size 50, not as Int32.
                string repId = _createLinkTable.AddParameterIn("repositoryId", DbType.AnsiString, null, 50);
                string schemaTable = _createLinkTable.AddParameterIn("schemaTable", DbType.AnsiString, null, 50);
                _createLinkTable.AddParameterIn("databaseName", DbType.AnsiString, null, 50);
                _createLinkTable.AddParameterIn("schema", DbType.AnsiString, null, 50);
                string tableNamedb = _createLinkTable.AddParameterIn("tablename", DbType.AnsiString, null, 50);


                _getPkColInfo = _connection.CreateCommand();
                _getPkColInfo.CommandType = CommandType.Text;
                if (_dbType == DatabaseType.MSSQL)
                {
                    // Every column is cast to NVARCHAR(MAX), so callers get string values. The
                    // first ? matches the table name case-insensitively, and the second matches
                    // the column name exactly.
                    _getPkColInfo.CommandText = "SELECT "
                        + "CAST(CONSTRAINT_CATALOG AS NVARCHAR(MAX)) AS constraint_catalog, "
                        + "CAST(CONSTRAINT_SCHEMA AS NVARCHAR(MAX)) AS constraint_schema, "
                        + "CAST(CONSTRAINT_NAME AS NVARCHAR(MAX)) AS constraint_name, "
                        + "CAST(TABLE_CATALOG AS NVARCHAR(MAX)) AS table_catalog, "
                        + "CAST(TABLE_SCHEMA AS NVARCHAR(MAX)) AS table_schema, "
                        + "CAST(TABLE_NAME AS NVARCHAR(MAX)) AS table_name, "
                        + "CAST(COLUMN_NAME AS NVARCHAR(MAX)) AS column_name, "
                        + "COLUMN_NAME = cast( COLUMN_NAME as NVARCHAR(MAX)) "
                        + "FROM " + _schema + ".V_PK_COLUMNS "
                        + "WHERE LOWER(table_name) = LOWER(?) "
                        + "AND CAST(COLUMN_NAME AS NVARCHAR(MAX)) = ?";
                }
                else
                {
                    // Same filter as the SQL Server text, but V_PK_COLUMNS is read without the
                    // repository schema prefix.
                    _getPkColInfo.CommandText = "SELECT "
                        + "CAST(CONSTRAINT_CATALOG AS NVARCHAR(MAX)) AS constraint_catalog, "
                        + "CAST(CONSTRAINT_SCHEMA AS NVARCHAR(MAX)) AS constraint_schema, "
                        + "CAST(CONSTRAINT_NAME AS NVARCHAR(MAX)) AS constraint_name, "
                        + "CAST(TABLE_CATALOG AS NVARCHAR(MAX)) AS table_catalog, "
                        + "CAST(TABLE_SCHEMA AS NVARCHAR(MAX)) AS table_schema, "
                        + "CAST(TABLE_NAME AS NVARCHAR(MAX)) AS table_name, "
                        + "CAST(COLUMN_NAME AS NVARCHAR(MAX)) AS column_name, "
                        + "COLUMN_NAME = cast( COLUMN_NAME as NVARCHAR(MAX)) "
                        + "FROM V_PK_COLUMNS "
                        + "WHERE LOWER(table_name) = LOWER(?) "
                        + "AND CAST(COLUMN_NAME AS NVARCHAR(MAX)) = ?";
                }

                // Bound in order: the table name first, then the column name, matching the two ?
                // placeholders.
                string schemaTableNamePK = _getPkColInfo.AddParameterIn("schemaTableName", DbType.AnsiString, null, 50);
                string colName = _getPkColInfo.AddParameterIn("columnName", DbType.AnsiString, null, 50);


                _cmdSaveLinkTableDetails = _connection.CreateCommand();
                // Stores link-table details for the repository item given by ID. The target item
                // id and the target table name (up to 50 characters) are passed as inputs.
                _cmdSaveLinkTableDetails.CommandType = CommandType.StoredProcedure;
                _cmdSaveLinkTableDetails.CommandText = _schema + ".p_save_link_table_details";
                _cmdSaveLinkTableDetails.AddParameterInType("ID", DbType.Int32);
                string param2 = _cmdSaveLinkTableDetails.AddParameterInType("P_REPOSITORYITEM_ID_TO", DbType.Int32);
                string param3 = _cmdSaveLinkTableDetails.AddParameterIn("P_TABLE_NAME_TO", DbType.AnsiString, null, 50);

                // Reached only when every command above was built without an exception. After this
                // point, further calls to initialized do nothing.
                isInitialized = true;
            }
        }
    }
}
