/*
 * Reads and writes table metadata for the repository database on Oracle and SQL Server, choosing
 * dictionary queries by database type. ExistsTable and GetTablePrimaryKeyColumn accept an optional
 * connection; when it is null they use the configured connection and close it themselves.
 * GetTableStructure first asks GetTablePrimaryKeyColumn for the key column on its shared context,
 * then fills a TableStructure with every column, the identity seed and increment, and the
 * computed-column definitions. Most literal values are embedded through EscapeSqlLiteral, and some
 * statements bind parameters instead. Other members insert serialized extended properties, copy a
 * select's rows into a permission table numbered by RowNum, and forward security settings to an
 * overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.DB;
using log4net;
using System.Data;
using HierarchyCommon;
using System.Xml.Serialization;
using System.IO;
using wpcommon;

namespace RepositoryDB
{
    public partial class DataAccess : IRepositoryDataAccess2
    {
        #region Methods

        /// <summary>
        /// Returns true when the dictionary query for the current database type returns a non-empty
        /// name. On Oracle, owner and tableName are matched against both tables and views. On SQL
        /// Server, schema is matched against table_schema and owner against table_catalog. For any
        /// other database type no query runs and the result is false.
        /// </summary>
        public bool ExistsTable(NorneniaDBConnection con,
            IDbTransaction trans,
            string schema,
            string owner,
            string tableName)
        {
            bool rValue = false;
            // if connection is null get a new connection 
            String sql = String.Empty;

            // The query is chosen from the instance's _dbType, not from the connection that is
            // passed in.
            switch (_dbType)
            {
                case DatabaseType.ORA10G:
                case DatabaseType.ORA11G:
                case DatabaseType.ORA12C:
                    // Doubled owner and table arguments fill the two halves of the UNION ALL, so a
                    // view with the given name also counts as existing.
                    sql = String.Format("select table_name from all_tables where owner='{0}' "
                        + "and table_name='{1}' union all select view_name as table_name from all_views where owner ='{2}' and view_name='{3}'",
                        EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName), EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName));
                    break;
                case DatabaseType.MSSQL:
                    sql = String.Format("select table_name from information_schema.tables where "
                   + "table_schema='{0}' and table_catalog ='{1}' and table_name='{2}'",
                   EscapeSqlLiteral(schema), EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName), EscapeSqlLiteral(schema), EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName));
                    break;
                default:
                    break;
            }

            // Records whether this method took the connection itself, so that only such a
            // connection is closed and disposed at the end; a caller's connection is left open.
            bool conCreated = false;
            if (con == null)
            {
                con = ConfigurationFileManager.NorneniaDbConnection;
                conCreated = true;
            }

            if (!String.IsNullOrEmpty(sql))
            {

                string retVal = string.Empty;
                using (NorneniaDBCommand cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, sql, null))
                {
                    // ExecuteScalar gives the first column of the first row, which is enough here
                    // because any returned name proves existence.
                    object execVal = cmd.ExecuteScalar();
                    if ((execVal != null) && (execVal != DBNull.Value))
                    {
                        retVal = Convert.ToString(execVal);
                    }
                }

                // A NULL or empty scalar leaves retVal empty, so the method returns false.
                if (!String.IsNullOrEmpty(retVal))
                {
                    rValue = true;
                }
                else
                {
                    rValue = false;
                }
            }
            if (conCreated)
            {
                con.Close();
                con.Dispose();
            }
            return rValue;
        }

        /// <summary>
        /// Inserts one row into the table named by sql. The definition column is that same name
        /// followed by "defn", and listProps is serialized to XML and bound as binary. For example,
        /// sql "RepExt" with id 5 on Oracle gives "INSERT INTO RepExt ( repositoryid, RepExtdefn)
        /// VALUES (5, :1)". Returns true when at least one row was affected.
        /// </summary>
        private bool SaveExtendedProperties(DBConnectionLogger logger, IDbTransaction trans, string sql, int id, RepExtendedPropertyList listProps)
        {
            System.IO.MemoryStream objCStrm = null;
            System.IO.StreamWriter objCfgWriter = null;

            // A null listProps skips serialization, which leaves objCStrm null, and the column is
            // then written as DBNull.
            if (listProps != null)
            {
                objCStrm = new System.IO.MemoryStream();
                XmlSerializer serializerObj = new XmlSerializer(listProps.GetType());
                objCfgWriter = new StreamWriter(objCStrm);

                serializerObj.Serialize(objCfgWriter, listProps);

                // Rewinds the stream after serialization; the bytes that are sent are later taken
                // with ToArray, which copies the whole buffer regardless of position.
                objCStrm.Seek(0, SeekOrigin.Begin);
            }

            String sqlInsert = "";

            // Oracle binds by ":1" and SQL Server by "@1"; both name the single parameter "1"
            // added below.
            if (this._dbType.IsOracle())
            {//Oracle dbs.
                sqlInsert = String.Format("INSERT INTO {0} ( repositoryid, {0}defn) VALUES ({1}, :1)", sql, id);

            }
            else if (_dbType == DatabaseType.MSSQL)
            {
                sqlInsert = String.Format("INSERT INTO {0} ( repositoryid, {0}defn) VALUES ({1}, @1)", sql, id);
            }
            int x;
            using (DBCommandLogger cmdLogger = logger.CreateCommandLogger(trans, sqlInsert))
            {
                if (objCStrm == null)
                {
                    String s1 = cmdLogger.AddParameterIn("1", DbType.Binary, System.DBNull.Value);
                }
                else
                {
                    // Sends the serialized XML bytes as the binary value of parameter "1".
                    cmdLogger.AddParameterIn("1", DbType.Binary, objCStrm.ToArray());
                }

                x = cmdLogger.ExecuteNonQuery();
            }

            // The writer is closed only after ExecuteNonQuery, because the stream's bytes are read
            // while building the command.
            if (objCfgWriter != null)
            {
                objCfgWriter.Close();
            }

            if (x > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s. Null is returned unchanged, and String.Format renders it as an empty
        /// string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the name of one key column of the table, or an empty string when none is found
        /// or the database type is not handled. On Oracle it reads a column of the table's
        /// primary-key constraint. On SQL Server it instead finds a column that is an identity
        /// column and is not computed, matched by table name only.
        /// </summary>
        public static String GetTablePrimaryKeyColumn(NorneniaDBConnection con,
            IDbTransaction trans,
            string owner,
            string tableName)
        {
            // if connection is null get a new connection 
            String sql = String.Empty;
            // The database type comes from the connection when one is given; otherwise it comes
            // from the configuration, so the SQL matches whichever connection is used below.
            DatabaseType dbType = DatabaseType.Unknown;
            if (con == null)
            {
                dbType = ConfigurationFileManager.NorneniaDbType;
            }
            else
            {
                dbType = con.TypeOfDb;
            }


            switch (dbType)
            {
                case DatabaseType.ORA10G:
                case DatabaseType.ORA11G:
                case DatabaseType.ORA12C:
                    // owner appears twice through the {0} placeholder, once for the constraint
                    // columns and once for the constraint lookup. For a composite key the scalar
                    // read keeps only the first row returned.
                    sql = String.Format("select column_name from all_cons_columns "
                        + "where owner='{0}' and constraint_name =(select constraint_name "
                        + "from all_constraints where owner='{0}' and table_name='{1}' and constraint_type='P')",
                        EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName));
                    break;
                case DatabaseType.MSSQL:
                    // COALESCE turns a NULL IsComputed result into 0, so columns without that
                    // property still pass the "<> 1" test.
                    sql = String.Format("select COLUMN_NAME from information_schema.columns where "
                  + "TABLE_NAME = '{0}'  "
                  + "AND COLUMNPROPERTY(OBJECT_ID(TABLE_SCHEMA+"
                  + "'.'+TABLE_NAME),COLUMN_NAME,'IsIdentity') = 1 and COALESCE(COLUMNPROPERTY(OBJECT_ID(TABLE_SCHEMA+"
                  + "'.'+TABLE_NAME),COLUMN_NAME,'IsComputed'),0) <> 1",
                  EscapeSqlLiteral(tableName));
                    break;
                default:
                    break;
            }

            string retVal = string.Empty;
            // As in ExistsTable, a connection taken from the configuration here is closed and
            // disposed before returning.
            bool conCreated = false;
            if (con == null)
            {
                con = ConfigurationFileManager.NorneniaDbConnection;
                conCreated = true;
            }

            if (!String.IsNullOrEmpty(sql))
            {
                using (NorneniaDBCommand cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, sql, null))
                {
                    object execVal = cmd.ExecuteScalar();
                    if ((execVal != null) && (execVal != DBNull.Value))
                    {
                        retVal = Convert.ToString(execVal);
                    }
                }
            }

            if (conCreated)
            {
                con.Close();
                con.Dispose();
            }
            return retVal;
        }

        /// <summary>
        /// Convenience overload that lets CreateOrShareConnection supply both the connection and
        /// the transaction.
        /// </summary>
        public static TableStructure GetTableStructure(string owner,
           string tableName)
        {
            return GetTableStructure(null, null, owner, tableName);
        }

        /// <summary>
        /// Builds a TableStructure with one ColumnStructure per dictionary row. The steps run in
        /// order: find the key column, read the columns, read the identity seed and increment on
        /// SQL Server, set IsTable and IsView, then on SQL Server load the computed-column
        /// definitions. Everything runs on one DBContext, which is committed at the end.
        /// </summary>
        public static TableStructure GetTableStructure(NorneniaDBConnection con,
            IDbTransaction trans,
            string owner,
            string tableName)
        {

            TableStructure rValue = new TableStructure();
            if (con == null)
            {
                // DbType decides which reader columns are read per row below. It must therefore
                // match the connection that CreateOrShareConnection provides.
                rValue.DbType = ConfigurationFileManager.NorneniaDbType;
            }
            else
            {
                rValue.DbType = con.TypeOfDb;
            }
            rValue.Name = tableName;
            string sql = string.Empty;
            using (DBContext ctxt = ConfigurationFileManager.CreateOrShareConnection(con, trans, false))
            {
                using (NorneniaDBCommand command = ctxt.Connection.CreateCommand(ctxt.Transaction))
                {
                    // Runs on the context's own connection and transaction, so the key lookup sees
                    // the same session as the column read.
                    string identityColumn = GetTablePrimaryKeyColumn(ctxt.Connection, ctxt.Transaction, owner, tableName);

                    if (ctxt.Connection.IsOracle)
                    {
                        // The Oracle query returns the dictionary names directly, including
                        // CHAR_LENGTH and DATA_SCALE, which only the Oracle branch reads.
                        sql = String.Format("SELECT COLUMN_NAME, IDENTITY_COLUMN,NULLABLE, "
                            + "DATA_TYPE, DATA_LENGTH, DATA_PRECISION, DATA_SCALE, CHAR_LENGTH, DATA_DEFAULT AS COLUMN_DEFAULT,VIRTUAL_COLUMN "
                            + "FROM ALL_TAB_COLUMNS WHERE OWNER='{0}' AND TABLE_NAME='{1}'",
                            EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName));
                        // DATA_DEFAULT is a LONG column in the Oracle dictionary; -1 asks for the
                        // whole value, so long defaults and computed expressions are not cut
                        // short.
                        command.InitialLONGFetchSize = -1;
                    }
                    else
                    {
                        // SQL Server columns are aliased to the Oracle names where possible so
                        // that one reader loop handles both. The scale keeps the name
                        // NUMERIC_SCALE, and only the SQL Server branch reads it. The format uses
                        // {0} for the configured schema and {2} for tableName.
                        sql = String.Format("SELECT "
                            +" COLUMN_NAME,"
                            +" IS_COMPUTED AS IDENTITY_COLUMN,"
                            +" CASE WHEN IS_NULLABLE = 'NO' THEN 'N' ELSE 'Y' END AS NULLABLE,"
                            +" DATA_TYPE,"
                            +" CHARACTER_MAXIMUM_LENGTH AS DATA_LENGTH,"
                            +" NUMERIC_PRECISION AS DATA_PRECISION,"
                            +" NUMERIC_SCALE,"
                            +" COLUMN_DEFAULT,"
                            +" IS_COMPUTED AS VIRTUAL_COLUMN"
                            + " FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA='{0}' AND TABLE_NAME='{2}'",
                            EscapeSqlLiteral(ConfigurationFileManager.NorneniaDbSchema), EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName));
                    }

                    command.CommandText = sql;
                    ColumnStructure ident = null;

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ColumnStructure column = new ColumnStructure();
                            column.Name = reader.IsDBNull(reader.GetOrdinal("COLUMN_NAME")) ? "" : Convert.ToString(reader["COLUMN_NAME"]);
                            // IDENTITY_COLUMN is read as IsComputed. On Oracle, this decides
                            // whether DATA_DEFAULT is treated as a default value or as a computed
                            // expression.
                            column.IsComputed = reader.ConvertValue<bool>("IDENTITY_COLUMN");

                            if (rValue.DbType == DatabaseType.MSSQL)
                            {
                                column.SqlDataType = reader.IsDBNull(reader.GetOrdinal("DATA_TYPE")) ? "" : Convert.ToString(reader["DATA_TYPE"]);
                                // A NULL NULLABLE is treated as nullable; otherwise only "Y" means
                                // nullable. The query itself maps IS_NULLABLE 'NO' to 'N' and
                                // everything else to 'Y'.
                                column.Nullable = reader.IsDBNull(reader.GetOrdinal("NULLABLE")) ? true : Convert.ToString(reader["NULLABLE"]) == "Y";
                                // -99999 marks "no scale reported"; DataPrecision below uses
                                // the same marker, so both stay -99999 for non-numeric columns.
                                column.DataScale = reader.IsDBNull(reader.GetOrdinal("NUMERIC_SCALE")) ? -99999 : Convert.ToInt32(reader["NUMERIC_SCALE"]);
                                column.ColumnDefault = reader.ConvertValue<string>("COLUMN_DEFAULT");
                            }
                            else if (rValue.DbType.IsOracle())
                            {
                                column.OraDataType = reader.IsDBNull(reader.GetOrdinal("DATA_TYPE")) ? "" : Convert.ToString(reader["DATA_TYPE"]);
                                // A NULL value becomes "Y", so nullable; any value other than "Y"
                                // or "N" leaves Nullable at its default.
                                string nullable = reader.IsDBNull(reader.GetOrdinal("NULLABLE")) ? "Y" : Convert.ToString(reader["NULLABLE"]);
                                if (nullable == "Y")
                                {
                                    column.Nullable = true;
                                }
                                else if (nullable == "N")
                                {
                                    column.Nullable = false;
                                }
                                column.DataScale = reader.IsDBNull(reader.GetOrdinal("DATA_SCALE")) ? -99999 : Convert.ToInt32(reader["DATA_SCALE"]);

                                if (!column.IsComputed)
                                {
                                    column.ColumnDefault = reader.ConvertValue<string>("COLUMN_DEFAULT");
                                }
                                else
                                {
                                    // For an Oracle computed column the DATA_DEFAULT text is the
                                    // expression, so it is stored in both definition properties.
                                    column.ComputedColumnDefinition = column.ComputedColumnDefinitionORA = reader.ConvertValue<string>("COLUMN_DEFAULT");
                                }
                            }
                            // This branch depends on the configured database type rather than
                            // rValue.DbType, and IsStringDbType depends on the data type set just
                            // above.
                            if (ConfigurationFileManager.IsOracle)
                            {
                                if (column.IsStringDbType)
                                {
                                    // For Oracle string types the length is read from
                                    // CHAR_LENGTH instead of DATA_LENGTH.
                                    column.DataLength = reader.ConvertValue<int>("CHAR_LENGTH");
                                }
                                else
                                {
                                    column.DataLength = reader.ConvertValue<int>("DATA_LENGTH");
                                }
                            }
                            else
                            {
                                column.DataLength = reader.ConvertValue<int>("DATA_LENGTH");
                            }
                            // The precision is read for both database types, with -99999 when the
                            // value is NULL, matching DataScale.
                            column.DataPrecision = reader.IsDBNull(reader.GetOrdinal("DATA_PRECISION")) ? -99999 : Convert.ToInt32(reader["DATA_PRECISION"]);
                            // Compares case-insensitively. When more than one column matches, the
                            // last match becomes ident, but each match is flagged PrimaryKey.
                            if (identityColumn.ToUpper() == column.Name.ToUpper())
                            {
                                ident = column;
                                column.PrimaryKey = true;
                            }
                            rValue.Columns.Add(column);
                        }
                    }

                    if (ident != null)
                    {
                        // On MSSQL the key column found above is the identity column, so its
                        // seed and increment are read from the server.
                        bool isIdentity = rValue.DbType == DatabaseType.MSSQL;
                        if (isIdentity)
                        {
                            // ISNULL turns a missing increment or seed into 0. The table is found
                            // through sys.schemas by owner and table name. If several rows come
                            // back, the last row's values remain.
                            sql = string.Format("SELECT ISNULL(IDENT_INCR(t.name),0), ISNULL(IDENT_SEED(t.name),0) FROM sys.tables t join sys.schemas s on t.schema_id = s.schema_id where s.name = '{0}' and t.name = '{1}'", EscapeSqlLiteral(owner), EscapeSqlLiteral(tableName));
                            using (NorneniaDBCommand incrementsSeedCmd = ctxt.Connection.CreateCommand(ctxt.Transaction, sql))
                            {
                                using (IDataReader reader = incrementsSeedCmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        ident.IdentityIncrement = reader.ConvertValue<int>(0);
                                        ident.IdentitySeed = reader.ConvertValue<int>(1);
                                    }
                                }
                            }
                        }
                    }

                    // Both flags are looked up by "owner.tableName" and receive the trans argument
                    // rather than ctxt.Transaction.
                    rValue.IsTable = ctxt.Connection.TableExists(owner + "." + tableName, trans);
                    rValue.IsView = ctxt.Connection.ViewExists(owner + "." + tableName, trans);

                    // Both commands are created for every database type, but they are filled and
                    // run only on SQL Server. Each is built once and reused for every computed
                    // column by resetting COLUMN_NAME.
                    using (NorneniaDBCommand comp = ctxt.Connection.CreateCommand(ctxt.Transaction))
                    using (NorneniaDBCommand orac = ctxt.Connection.CreateCommand(ctxt.Transaction))
                        if (ctxt.Connection.IsMSSQL)
                        {
                            // AddParameterIn returns the marker text that FormatCommandText puts
                            // into the SQL. COLUMN_NAME starts empty and is set per column in the
                            // loop. Owner and table name are bound in upper case.
                            comp.FormatCommandText("SELECT definition, is_persisted FROM {0}sys.computed_columns WHERE object_id = OBJECT_ID({2} + '.' + {3}) AND name = {1}", ConfigurationFileManager.NorneniaDbSchemaDot, comp.AddParameterIn("COLUMN_NAME", DbType.AnsiString, "", 50), comp.AddParameterIn("owner", DbType.AnsiString, owner.ToUpper(), 50), comp.AddParameterIn("tableName", DbType.AnsiString, tableName.ToUpper(), 50));
                            // Here only COLUMN_NAME is bound. The table name is inlined as an
                            // escaped upper-case literal through {2}, and the owner argument in
                            // {1} is not used by the text.
                            orac.FormatCommandText("SELECT DATA_DEFAULT FROM USER_TAB_COLUMNS WHERE TABLE_NAME = '{2}' AND COLUMN_NAME = {0}", orac.AddParameterIn("COLUMN_NAME", DbType.AnsiString, "", 50), EscapeSqlLiteral(owner.ToUpper()), EscapeSqlLiteral(tableName.ToUpper()));
                            // Only columns flagged IsComputed by the column read are queried, so a
                            // table with none runs neither command.
                            foreach (ColumnStructure cs in rValue.Columns.Where(p => p.IsComputed))
                            {
                                comp.SetParamValue("COLUMN_NAME", cs.Name.ToUpper());
                                orac.SetParamValue("COLUMN_NAME", cs.Name.ToUpper());
                                using (IDataReader reader = comp.ExecuteReader())
                                {
                                    // When no row is found in sys.computed_columns, the column
                                    // keeps its ComputedColumnDefinition and IsPersisted values
                                    // from the column read.
                                    if (reader.Read())
                                    {
                                        cs.ComputedColumnDefinition = reader.ConvertValue<string>(0);
                                        cs.IsPersisted = reader.ConvertValue<bool>(1);
                                    }
                                }
                                using (IDataReader reader = orac.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        cs.ComputedColumnDefinitionORA = reader.GetValue<string>(0);
                                    }
                                    else
                                    {
                                        // A computed column with no matching DATA_DEFAULT row
                                        // aborts the whole call before Commit, so no
                                        // TableStructure is returned.
                                        throw new ApplicationException(string.Format("Computed column with name: '{0}' should have a ComputedColumnDefinitionORA specified in NORNENIASetup", cs.Name));
                                    }
                                }
                            }
                        }
                    ctxt.Commit();
                }
            }
            return rValue;
        }

        /// <summary>
        /// Copies the rows of selectSql into permTableName, appending a RowNum value to each row,
        /// in its own committed transaction. Returns true when at least one row is inserted. The
        /// connection is closed in finally, even when the insert throws.
        /// </summary>
        public bool FillCustPermTable(string permTableName, string selectSql, List<ColumnStructure> columns)
        {
            try
            {
                string colCommaDelList = "";
                foreach (ColumnStructure column in columns)
                {
                    // Skips a column named exactly "RowNum", because RowNum is always appended to
                    // the list. For example, columns A, RowNum, B give "A, B" and the insert list
                    // "A, B, RowNum".
                    if (column.Name != "RowNum")
                    {
                        if (colCommaDelList == "")
                        {
                            colCommaDelList = column.Name;
                        }
                        else
                        {
                            colCommaDelList = colCommaDelList + ", " + column.Name + "";
                        }
                    }
                }

                string sqlInsert = "";
                if (_dbType.IsOracle())
                {//Oracle dbs.
                    // On Oracle, RowNum in the outer select is the pseudo-column over the
                    // subquery's rows. Any "tp.*" is removed from selectSql so that only the
                    // listed columns are supplied.
                    sqlInsert = String.Format("INSERT INTO {0} ({1}, RowNum) "
                        + "SELECT {1}, RowNum FROM ( {2} )", permTableName, colCommaDelList, selectSql.Replace("tp.*", ""));
                }
                else
                {
                    // ROW_NUMBER over (SELECT 1) numbers the rows 1..n with no defined ordering.
                    // The derived table needs the alias dsc on SQL Server.
                    sqlInsert = String.Format("INSERT INTO {0} ({1}, RowNum) "
                        + "SELECT {1}, ROW_NUMBER() OVER (ORDER BY (SELECT 1)) AS RowNum FROM ( {2} ) as dsc ", permTableName, colCommaDelList, selectSql.Replace("tp.*", ""));
                }

                // To insert records into TEMP
                _connection.Open();
                int x = 0;
                using (IDbTransaction trans = _connection.BeginTransaction())
                {
                    using (NorneniaDBCommand cmd = _connection.CreateCommand(trans, sqlInsert))
                    {
                        x = cmd.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
                logger.Debug("Record created for Detailed Search");


                if (x > 0)
                {
                    return true;
                }
                return false;
            }
            finally
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call to this method fails to compile. The
        /// attribute message says a table shared by several repositories yields duplicate results.
        /// </summary>
        [Obsolete("WARNING: This method returns duplicate when the Table is shared with multiple repositories!", true)]
        public List<RepositoryField> GetRepositoryFieldsForTable(String tableName, RepositoryObjectType objectType)
        {
            List<RepositoryField> rValue = new List<RepositoryField>();

            using (var norneniaDBConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {

                using (var cmd = norneniaDBConnection.CreateCommand(null))
                {
                    string sql;
                    // Locator and registry definitions find their index or extended-property table
                    // through Repositories. Other object types find the data table through s_table
                    // rows, with tabletype below 3 or equal to 4.
                    if (objectType == RepositoryObjectType.LocatorDefinition || objectType == RepositoryObjectType.RegistryDefinition)
                    {
                        sql = String.Format("select C.Column_Name, RepositoryFieldID, RepositoryID, Tokenize from {0}.RepositoryField RF join {0}.Repository R on RF.RepositoryID = R.ID join {0}.Repositories RE on R.RepositoriesID = RE.ID JOIN all_tab_columns C ON (c.table_name = RE.LocatorIndexTableName or c.table_name = RE.LocatorExtendedPropertyTableName) AND (rf.FieldNumber = column_id) WHERE C.COLUMN_NAME LIKE 'USER%' AND C.table_name = {1}",
                            ConfigurationFileManager.NorneniaDbSchema, cmd.AddParameterIn("tableName", DbType.String, tableName));
                    }
                    else
                    {
                        // Columns are matched to repository fields by FieldNumber equal to
                        // column_id, and only columns whose names start with USER are kept. The
                        // table name is bound as a parameter.
                        sql = String.Format("select C.Column_Name, RepositoryFieldID, RepositoryID, Tokenize from {0}.RepositoryField RF join {0}.Repository R on RF.RepositoryID = R.ID  JOIN all_tab_columns C ON (c.table_name = (select max(T.datatablename) from REPOSITORY R1 join s_table T on R1.repositoryID = T.RepositoryID and T.tabletype<3 where R1.ID = repositoryid) or c.table_name = (select max(datatablename) from REPOSITORY R1 join s_table T on R1.repositoryID = T.RepositoryID and T.tabletype = 4  where R1.ID = repositoryid)) AND (rf.FieldNumber = column_id) WHERE C.COLUMN_NAME LIKE 'USER%' AND C.table_name = {1}",
                            ConfigurationFileManager.NorneniaDbSchema, cmd.AddParameterIn("tableName", DbType.String, tableName));
                    }
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                    {
                        RepositoryField repField = null;
                        // The ordinals are resolved once before the loop rather than for each row.
                        var colDataOrdinal = reader.GetOrdinal("Column_Name");
                        var repIDOrdinal = reader.GetOrdinal("RepositoryID");
                        var repFieldIdOrdinal = reader.GetOrdinal("RepositoryFieldID");
                        var tokenizeOrdinal = reader.GetOrdinal("Tokenize");
                        while (reader.Read())
                        {
                            repField = new RepositoryField();
                            repField.ColumnName = reader.GetString(colDataOrdinal);
                            repField.RepositoryFieldID = reader.ConvertValue<Int32>(repFieldIdOrdinal);
                            repField.RepositoryID = reader.ConvertValue<Int32>(repIDOrdinal);
                            repField.Tokenize = reader.ConvertValue<bool>(tokenizeOrdinal, true);
                            rValue.Add(repField);
                        }
                    }
                }
            }
            return rValue;

        }
        /// <summary>
        /// Forwards to the longer overload with null for its two extra arguments, keeping aclId,
        /// which defaults to 0.
        /// </summary>
        public static void SetPreprocessedSecurity(Repository rep, List<Nornenia.API.NameValue> preprocessedProperties, List<Nornenia.Security.AssignedRights> rights, int aclId = 0)
        {
            SetPreprocessedSecurity(rep, preprocessedProperties, rights, null, null, aclId);
        }

        #endregion
    }
}
