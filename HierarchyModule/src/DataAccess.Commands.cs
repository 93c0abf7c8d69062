using System;
using System.Collections.Generic;
using System.Data;
using AppCore;
using HierarchyCommon;
using inPoint.Common;
using inPoint.Fulltext.API;
using Nornenia;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using RepositoryDB;

using System.Linq;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using System.Text;

namespace HierarchyModule
{
    public partial class DataAccess : IDocTemplatesDataAccess
    {
        /// <summary>
        /// Returns an unexecuted text command whose SQL is assembled from stored fragments. The
        /// outer template takes the configured schema prefix as argument 0 and a nested select as
        /// argument 1. All three Int32 parameters are declared by name and type only, so the caller
        /// must assign their values before running it.
        /// </summary>
        public NorneniaDBCommand CmdGetFields4User(NorneniaDBConnection _connection)
        {

            // The cast requires the connection's CreateCommand to return a NorneniaDBCommand; any
            // other command type throws InvalidCastException here.
            NorneniaDBCommand cmd = (NorneniaDBCommand)_connection.CreateCommand();
            cmd.CommandType = CommandType.Text;
            // This is only a format template at this point; it is overwritten further down once
            // the nested select has been built and substituted into it.
            cmd.CommandText = PackedStringTable.ReadString(23026);

            string selectHead = PackedStringTable.ReadString(23394);
            string selectTail = PackedStringTable.ReadString(23413);

            // The nested select is built from ordered fragments, with selectHead first and
            // selectTail last, so the fragments in between must stay in sequence to form valid
            // SQL.
            StringBuilder outerSelect = new StringBuilder();

            outerSelect.Append(selectHead + PackedStringTable.ReadString(23468));
            outerSelect.Append(PackedStringTable.ReadString(23517));
            outerSelect.Append(PackedStringTable.ReadString(23526));
            outerSelect.Append(PackedStringTable.ReadString(23700));
            // The value of HierarchyModule.NorneniaWorldGroupId is written into the SQL text as a
            // literal rather than bound as a parameter, so the command text changes whenever that
            // value changes.
            outerSelect.Append(PackedStringTable.ReadString(23763) + HierarchyModule.NorneniaWorldGroupId.ToString() + PackedStringTable.ReadString(23852));
            outerSelect.Append(PackedStringTable.ReadString(23895));
            outerSelect.Append(PackedStringTable.ReadString(24055));
            outerSelect.Append(PackedStringTable.ReadString(24098));
            outerSelect.Append(PackedStringTable.ReadString(24111) + selectTail);

            // The order of the two Format calls matters. The inner call first fills the nested
            // select's own schema placeholders. Its result is then passed as an argument to the
            // outer template, and format arguments are not parsed again, so no braces left in the
            // inner text can break the outer Format.
            cmd.CommandText = string.Format(cmd.CommandText, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, string.Format(outerSelect.ToString(), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot));

            cmd.AddParameterInType(PackedStringTable.ReadString(2128), DbType.Int32);
            var param1 = cmd.AddParameterInType(PackedStringTable.ReadString(1481), DbType.Int32);
            cmd.AddParameterInType(PackedStringTable.ReadString(24154), DbType.Int32);

            return cmd;

        }

        /// <summary>
        /// Builds a stored procedure call named from the _schema field plus a stored name. It has
        /// six input parameters and one Int32 output parameter, which the caller reads after
        /// executing. Inputs are bound by name, so their order here does not have to match any
        /// caller.
        /// </summary>
        public NorneniaDBCommand CmdDeleteDocFromHierarchy(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = (NorneniaDBCommand)_connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = _schema + PackedStringTable.ReadString(24171);

            var param1 = cmd.AddParameterInType(PackedStringTable.ReadString(24232), DbType.Int32);
            var param2 = cmd.AddParameterInType(PackedStringTable.ReadString(24245), DbType.AnsiString);
            var param3 = cmd.AddParameterInType(PackedStringTable.ReadString(24264), DbType.AnsiString);
            var param4 = cmd.AddParameterInType(PackedStringTable.ReadString(24295), DbType.AnsiString);
            var param5 = cmd.AddParameterInType(PackedStringTable.ReadString(24308), DbType.AnsiString);
            var param6 = cmd.AddParameterInType(PackedStringTable.ReadString(24323), DbType.Int32);

            var paramIdOut = cmd.AddParameterOut(PackedStringTable.ReadString(24344), DbType.Int32);

            return cmd;

        }

        /// <summary>
        /// Unlike the factories that use the _schema field, this formats the SQL with the
        /// configured schema name. It passes null for the parameter set and builds the select on
        /// the given connection and transaction.
        /// </summary>
        public NorneniaDBCommand CmdGetAllResultFormats(NorneniaDBConnection dbconn, IDbTransaction tx)
        {
            string sql = string.Format(PackedStringTable.ReadString(24369), wpcommon.ConfigurationFileManager.NorneniaDbSchema);

            return NorneniaDBCommandBuilder.SelectCommand(dbconn, tx, sql, null);
        }

        /// <summary>
        /// Same construction as CmdGetAllResultFormats, but it reads a different stored query.
        /// </summary>
        public NorneniaDBCommand CmdGetAllResultFormatsFromBck(NorneniaDBConnection dbconn, IDbTransaction tx)
        {
            string sql = string.Format(PackedStringTable.ReadString(24547), wpcommon.ConfigurationFileManager.NorneniaDbSchema);

            return NorneniaDBCommandBuilder.SelectCommand(dbconn, tx, sql, null);
        }

        /// <summary>
        /// The schema is placed between two fixed fragments. The first parameter is a String
        /// limited to size 100. The second parameter's name string is the same one used as the
        /// auto-key column in the hierarchy inserts.
        /// </summary>
        public NorneniaDBCommand CmdExistsHierarchyWithName(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = (NorneniaDBCommand)_connection.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = PackedStringTable.ReadString(24739) + _schema + PackedStringTable.ReadString(24768);

            var param1 = cmd.AddParameterInType(PackedStringTable.ReadString(24976), DbType.String, 100);
            var param2 = cmd.AddParameterInType(PackedStringTable.ReadString(3925), DbType.Int32);

            return cmd;
        }

        /// <summary>
        /// The single Int32 parameter uses the same name string that the insert and update code use
        /// as the column for TenantId.
        /// </summary>
        public NorneniaDBCommand CmdHierarchyList(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = (NorneniaDBCommand)_connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = PackedStringTable.ReadString(25005) + _schema + PackedStringTable.ReadString(25401);

            cmd.AddParameterInType(PackedStringTable.ReadString(6151), DbType.Int32);

            return cmd;
        }

        /// <summary>
        /// Returns a bare command with no command type, text or parameters; the caller must set all
        /// three before executing.
        /// </summary>
        public NorneniaDBCommand CmdDynamicSelect(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = (NorneniaDBCommand)_connection.CreateCommand();
            return cmd;
        }

        public NorneniaDBCommand CmdGetDepartmentsForUser(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = (NorneniaDBCommand)_connection.CreateCommand();
            cmd.CommandType = CommandType.Text;

            // The schema is inserted five times, and one fragment appears twice, so every table
            // reference in the query gets the same schema prefix.
            cmd.CommandText = PackedStringTable.ReadString(25635) + _schema + PackedStringTable.ReadString(25722) + _schema + PackedStringTable.ReadString(25775) + _schema + PackedStringTable.ReadString(25722) + _schema + PackedStringTable.ReadString(26005) + _schema + PackedStringTable.ReadString(26120);

            cmd.AddParameterInType(PackedStringTable.ReadString(1481), DbType.Int32);

            return cmd;
        }

        public NorneniaDBCommand CmdGetResultFormat(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = (NorneniaDBCommand)_connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            // The procedure name depends on _dbType. MSSQL and Oracle each get their own name, and
            // Oracle also gets a cursor parameter, added before the two inputs. For any other
            // database type, CommandText is left unset.
            if (_dbType == DatabaseType.MSSQL)
            {
                cmd.CommandText = _schema + PackedStringTable.ReadString(26314);
            }
            else if (_dbType.IsOracle())
            {
                cmd.CommandText = _schema + PackedStringTable.ReadString(26361);
                cmd.AddParameterCursor(PackedStringTable.ReadString(13462));
            }

            var param1 = cmd.AddParameterInType(PackedStringTable.ReadString(2689), DbType.Int32);
            var paramOut = cmd.AddParameterInType(PackedStringTable.ReadString(11576), DbType.Int32);

            return cmd;
        }

        /// <summary>
        /// Inserts a hierarchy row through the logging connection inside the caller's transaction,
        /// without committing. It returns Execute's result rather than the new key. As a side
        /// effect it writes the generated key into hierarchy.HierarchyID, which callers such as
        /// ImportHierarchy rely on.
        /// </summary>
        private int InsertHierarchy(DBConnectionLogger conn, IDbTransaction trans, string schema, Hierarchy hierarchy)
        {
            var cmdInsert = conn.CreateInsertLogger(trans, String.Format(PackedStringTable.ReadString(26440), schema));
            try
            {
                cmdInsert.AddValue(PackedStringTable.ReadString(12585), DbType.String, hierarchy.HierarchyName);
                cmdInsert.AddValue(PackedStringTable.ReadString(12614), DbType.String, hierarchy.HierarchyDesc);
                cmdInsert.AddValue(PackedStringTable.ReadString(26479), DbType.AnsiString, hierarchy.HierarchyType.ToString());
                // The modification time is taken from the local clock, DateTime.Now, rather than
                // UTC.
                cmdInsert.AddValue(PackedStringTable.ReadString(12637), DbType.DateTime, DateTime.Now);
                cmdInsert.AddValue(PackedStringTable.ReadString(12672), DbType.Boolean, hierarchy.GlobalSearchAllowed);
                cmdInsert.AddValue(PackedStringTable.ReadString(26508), DbType.AnsiString, hierarchy.InternalID);
                cmdInsert.AddValue(PackedStringTable.ReadString(12715), DbType.AnsiString, hierarchy.ComponentID);
                cmdInsert.AddValue(PackedStringTable.ReadString(11259), DbType.Boolean, hierarchy.IndexForFulltext);
                cmdInsert.AddValue(PackedStringTable.ReadString(11274), DbType.AnsiString, hierarchy.SiteType.ToString());
                cmdInsert.AddValue(PackedStringTable.ReadString(6151), DbType.Int32, hierarchy.TenantId);


                cmdInsert.SetAutoKeyParameter(PackedStringTable.ReadString(3925), DbType.Int32, 0);

                int retval = cmdInsert.Execute();
                int newID = Convert.ToInt32(cmdInsert.AutoKeyValue);
                hierarchy.HierarchyID = newID;

                return retval;

            }
            finally
            {
                if (cmdInsert != null)
                    cmdInsert.Dispose();
            }
        }

        /// <summary>
        /// Creates a hierarchy and returns its generated ID. If a connection is passed, the insert
        /// runs on that connection and transaction. If not, it opens its own context from the
        /// configured connection string. The InternalID is generated here from two stored strings
        /// plus the hierarchy name, rather than taken from the input.
        /// </summary>
        public int CreateHierarchy(HierarchyInfo hierarchy, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            bool isExternal = (connection != null);


            // The value of isExternal alone decides between the external and own context. The
            // using block disposes either kind when the method leaves, including when it throws.
            using (DBContext context = isExternal ?
                        DBContext.CreateExternalDBContext(connection, transaction) :
                        DBContext.CreateOwnDBContext(wpcommon.ConfigurationFileManager.NorneniaDbConnection, true))
            {

                using (NorneniaDBCommandBuilder.Insert cmdInsert = context.Connection.CreateInsert(context.Transaction, String.Format(PackedStringTable.ReadString(26440), wpcommon.ConfigurationFileManager.NorneniaDbSchema)))
                {
                    cmdInsert.AddValue(PackedStringTable.ReadString(12585), DbType.String, hierarchy.hierarchyName);
                    cmdInsert.AddValue(PackedStringTable.ReadString(12614), DbType.String, hierarchy.description);
                    cmdInsert.AddValue(PackedStringTable.ReadString(26479), DbType.AnsiString, hierarchy.hierarchyType.ToString());
                    cmdInsert.AddValue(PackedStringTable.ReadString(12637), DbType.DateTime, DateTime.Now);
                    cmdInsert.AddValue(PackedStringTable.ReadString(12672), DbType.Boolean, hierarchy.globalSearchAllowed);
                    cmdInsert.AddValue(PackedStringTable.ReadString(26508), DbType.AnsiString, workplace.Utilities.GenerateInternalID(PackedStringTable.ReadString(26531), PackedStringTable.ReadString(26536) + hierarchy.hierarchyName));
                    cmdInsert.AddValue(PackedStringTable.ReadString(12715), DbType.AnsiString, hierarchy.componentID);
                    cmdInsert.AddValue(PackedStringTable.ReadString(11259), DbType.Boolean, hierarchy.indexForFulltext);
                    cmdInsert.AddValue(PackedStringTable.ReadString(6151), DbType.Int32, hierarchy.tenantId);
                    cmdInsert.AddValue(PackedStringTable.ReadString(11274), DbType.AnsiString, hierarchy.siteType.ToString());
                    cmdInsert.AddValue(PackedStringTable.ReadString(11289), DbType.Int16, 1);


                    cmdInsert.SetAutoKeyParameter(PackedStringTable.ReadString(3925), DbType.Int32, 0);

                    int retval = cmdInsert.Execute();
                    int newID = Convert.ToInt32(cmdInsert.AutoKeyValue);

                    // Commit is called only after Execute and key retrieval succeed. If either one
                    // throws, the method leaves through the using blocks without reaching Commit.
                    context.Commit();

                    return newID;

                }
            }

        }

        /// <summary>
        /// Updates the row whose key column equals hierarchy.HierarchyID, so that ID must be set
        /// first, as ImportHierarchy does. The modification time is refreshed to DateTime.Now. The
        /// method returns Execute's result.
        /// </summary>
        private int UpdateHierarchy2(DBConnectionLogger conn, IDbTransaction trans, string schema, Hierarchy hierarchy)
        {
            Dictionary<string, object> col = new Dictionary<string, object>();
            col.Add(PackedStringTable.ReadString(12585), hierarchy.HierarchyName);
            col.Add(PackedStringTable.ReadString(12614), hierarchy.HierarchyDesc);
            col.Add(PackedStringTable.ReadString(26479), hierarchy.HierarchyType.ToString());
            col.Add(PackedStringTable.ReadString(12637), DateTime.Now);
            col.Add(PackedStringTable.ReadString(12672), hierarchy.GlobalSearchAllowed);
            col.Add(PackedStringTable.ReadString(26508), hierarchy.InternalID);
            col.Add(PackedStringTable.ReadString(12715), hierarchy.ComponentID);
            col.Add(PackedStringTable.ReadString(6151), hierarchy.TenantId);
            col.Add(PackedStringTable.ReadString(11274), hierarchy.SiteType.ToString());

            Dictionary<string, object> whcol = new Dictionary<string, object>();
            whcol.Add(PackedStringTable.ReadString(12740), hierarchy.HierarchyID);

            using (var cmdUpdate = conn.CreateUpdateLogger(trans, String.Format(PackedStringTable.ReadString(26440), schema), col, whcol))
            {
                return cmdUpdate.Execute();
            }
        }

        /// <summary>
        /// Upserts a hierarchy within the caller's transaction. It first looks up a row by
        /// InternalID; if one is found, it adopts that ID and updates the row. If none is found, it
        /// searches by name and tenant. A match there throws, because the name is taken under a
        /// different internal ID; otherwise the hierarchy is inserted.
        /// </summary>
        public void ImportHierarchy(DBConnectionLogger con, IDbTransaction trans, string schema, Hierarchy hierarchy)
        {
            string sql = String.Format(PackedStringTable.ReadString(26543), schema);
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add(PackedStringTable.ReadString(26508), hierarchy.InternalID);

            int id = 0;
            using (var cmdSel = NorneniaDBCommandBuilder.SelectCommand(con, trans, sql, param))
            {
                // When no row matches, ExecuteScalar returns null and id stays 0. Zero is treated
                // as not found, which assumes generated keys are never 0.
                var o = cmdSel.ExecuteScalar();
                if (o != null)
                    id = Convert.ToInt32(o);
            }

            if (id == 0)
            {
                //pokusit se najit podle jmena
                string sql1 = String.Format(PackedStringTable.ReadString(26699), schema);
                Dictionary<string, object> param1 = new Dictionary<string, object>();
                param1.Add(PackedStringTable.ReadString(12585), hierarchy.HierarchyName);
                param1.Add(PackedStringTable.ReadString(6151), hierarchy.TenantId);

                int id1 = 0;
                using (var cmdSel = NorneniaDBCommandBuilder.SelectCommand(con, trans, sql1, param1))
                {
                    var o = cmdSel.ExecuteScalar();
                    if (o != null)
                        id1 = Convert.ToInt32(o);
                }

                if (id1 == 0) 
                    //skutecne neexistuje, pridat
                    InsertHierarchy(con, trans, schema, hierarchy);
                else
                    throw new Exception(String.Format(PackedStringTable.ReadString(26949), hierarchy.HierarchyName));
            }
            else
            {
                // For example, if the InternalID lookup returned 17, HierarchyID becomes 17 and
                // the update rewrites row 17 with the incoming field values.
                hierarchy.HierarchyID = id;
                UpdateHierarchy2(con, trans, schema, hierarchy);
            }


        }

        /// <summary>
        /// Inserts a level row and writes the generated key into hlevel.LevelID, then returns
        /// Execute's result. For the parent level, foreign key and classified column, the value 0
        /// means none and is stored as null.
        /// </summary>
        private int InsertHierarchyLevel(DBConnectionLogger conn, IDbTransaction trans, string schema, HierarchyLevel hlevel)
        {
            Dictionary<string, object> col = new Dictionary<string, object>();
            col.Add(PackedStringTable.ReadString(3925), hlevel.HierarchyID);
            // For example, a top-level entry with ParentLevelID 0 is stored with a null parent,
            // while ParentLevelID 5 is stored as 5.
            if (hlevel.ParentLevelID == 0)
                col.Add(PackedStringTable.ReadString(27034), null);
            else
                col.Add(PackedStringTable.ReadString(27034), hlevel.ParentLevelID);
            col.Add(PackedStringTable.ReadString(2128), hlevel.RepositoryID);
            if (hlevel.ForeignKeyID == 0)
                col.Add(PackedStringTable.ReadString(27065), null);
            else
                col.Add(PackedStringTable.ReadString(27065), hlevel.ForeignKeyID);

            if (hlevel.ClassifiedColumnID == 0)
                col.Add(PackedStringTable.ReadString(27092), null);
            else
                col.Add(PackedStringTable.ReadString(27092), hlevel.ClassifiedColumnID);

            // This column is always set to 1 for new levels; the model value is not consulted.
            col.Add(PackedStringTable.ReadString(27133), 1);
            col.Add(PackedStringTable.ReadString(11236), hlevel.InternalID);
            col.Add(PackedStringTable.ReadString(6277), hlevel.ComponentID);


            using (var cmdInsert = conn.CreateInsertLogger(trans, String.Format(PackedStringTable.ReadString(27144), schema), col))
            {
                cmdInsert.SetAutoKeyParameter(PackedStringTable.ReadString(1496), DbType.Int32, 0);
                int retval = cmdInsert.Execute();
                // The auto key is converted with 0 given as the default, and the result replaces
                // whatever LevelID held before.
                hlevel.LevelID = Nornenia.DB.DBAccess.ConvertValue(cmdInsert.AutoKeyValue, 0);
                return retval;
            }
        }

    }
}
