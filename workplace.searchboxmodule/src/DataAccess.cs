/*
 * Reads and writes search-form rows and the rows tied to them (user/group assignments, recent
 * queries, localization entries), and turns result rows into SearchForm or BasicForm objects.
 * Methods that take a connection, transaction and schema work inside the caller's transaction and
 * never commit it. Most of the others open their own connection through NorneniaConnect or the
 * configured NorneniaDbConnection; the Cmd... methods only fill in a command the caller supplies.
 * ImportSearchForm chains the transaction-bound overloads to merge an incoming form into one
 * matching local form, or to insert it. NorneniaConnect reads dbconnectionstring and dbType, so
 * initialized must run before any method that connects that way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using Nornenia.API;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms;

using wpcommon;
using workplace.AccessControlCommon;
using HierarchyCommon;
using SearchBoxCommon;

namespace workplace.searchboxmodule
{
    /// <summary>
    /// Clase que realiza todas las llamadas necesarias para acceder a la BD
    /// </summary>
    public partial class DataAccess
    {
        /// <summary>
        /// Estas son las columnas de la tabla de formularios de UP. Si se añaden columnas,
        /// hay que acordarse de ponerlas en este string para que se copien en todos los SELECTs que se hacen.
        /// </summary>
        private const String SELFORMCOLUMNS =
            "a.FORM_ID as id, a.USER_ID as user_id, b.USER_NAME as username, a.NAME as sfname, a.ORIGINAL_SF_ID as origsfid, " +
            "a.ARCHIVE as archive, a.HIERARCHY_ID as hid, a.REPOSITORY_ID as repid, a.FORM_TYPE as ftype, a.DESCRIPTION as descr, " +
            "a.HTML as html, a.SEARCHFORM_CONTENT as xml, a.PUBLISHED, a.SHOW_FIRST_DOC, a.EDITING_PK, a.INTERNAL_ID, " +
            "a.RESULT_MODE_TYPE, a.GUID";

        // para los logs...
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Guard for initialized: once it is true, later calls to initialized change nothing, so
        /// the first connection string and database type stay for the life of this instance.
        /// </summary>
        private bool dbInitialized = false;
        /// <summary>
        /// Empty until initialized runs; NorneniaConnect passes it on unchanged, so calling a
        /// NorneniaConnect-based method before initialized connects with an empty string.
        /// </summary>
        internal string dbconnectionstring = "";
        /// <summary>
        /// Chooses the MSSQL or Oracle row-limit syntax in both GetLookupTableRows overloads; other
        /// methods branch on the connection's own IsMSSQL/IsOracle flags instead of this field.
        /// </summary>
        internal DatabaseType dbType;

        /// <summary>
        /// Method that initialize the parameters of Database connection
        /// </summary>
        /// <param name="dbType"> Database Type</param>
        /// <param name="dbconnectionstring"> Database connection string </param>
        public void initialized(DatabaseType dbType, string dbconnectionstring)
        {
            //////////  Inicialización de meta-información para la persistencia  ////////
            if (!dbInitialized)
            {
                // The connection settings are stored only on this first pass; a second call with
                // different arguments is silently ignored because dbInitialized is already true.
                this.dbconnectionstring = dbconnectionstring;
                this.dbType = dbType;

                string tableCustomSearch = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "CUSTOM_SEARCH";
                string tableSearchFormControl = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM_CONTROL";
                string tableRecentSearch = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "RECENT_QUERY";
                string tableFormGroups = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM_USERGROUP";
                string storedProcCreateSearchForm = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "CREATE_CUSTOM_SEARCH";

                string storedProcUpsertLocalization = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "UPSERT_ITEMLOC";

                // Set last, after the fields hold their values, so from here on every call to
                // initialized is a no-op for this instance.
                dbInitialized = true;
            }
        }

        /// <summary>
        /// Se utiliza para pasar del nombre del tipo de formulario
        /// al valor que se deja en la BD
        /// (si es un Lookup, un Spatial o un SearchForm)
        /// </summary>
        /// <param name="pSearchBoxFormType"></param>
        /// <returns></returns>
        private string convertFormType2SQLSearchFormType(string pSearchBoxFormType)
        {
            // The comparison is exact and case-sensitive: "Lookup" gives "L", "Spatial" gives "S"
            // and "SearchForm" gives "G". Any other text, including "lookup" or null, falls
            // through to the exception below.
            if (pSearchBoxFormType == "Lookup")
                return "L";
            else if (pSearchBoxFormType == "Spatial")
                return "S";
            else if (pSearchBoxFormType == "SearchForm")
                return "G";
            // Reached for every name outside the three accepted ones, so callers must pass one of
            // those spellings exactly.
            throw new ArgumentException("Wrong FormType-->convertFormType2SQLSearchFormType(SearchFormType)!");
        }

        /// <summary>
        /// Save a form into the DB using a Stored Procedure
        /// </summary>
        /// <param name="searchForm">formulario</param>
        /// <returns>id in database</returns>
        public int SaveSearchForm(NorneniaDBConnection con, IDbTransaction tx,
                                   string schema, SearchForm searchForm)
        {
            // Holds the id reported by the stored procedure; the catch below always rethrows, so
            // the method returns only after the procedure has run and the id was read.
            int newFormId = 0;

            // Any failure, from serializing the controls to reading the output parameter, is
            // logged and rethrown wrapped in SaveFormFailedException, so callers see a single
            // exception type.
            try
            {
                // The controls are serialized before the command is built, so the stored XML
                // reflects the control list as it is at the time of the call, including any GUIDs
                // set on it earlier.
                string searchControls = SearchFormControls.serialize(searchForm.searchControls);
                string html = searchForm.HtmlSearchForm;

                int userId = searchForm.UserID;

                // Runs on the caller's connection and transaction and never commits; the new row
                // becomes permanent only when the caller commits tx. The procedure name is
                // prefixed with the schema argument, not with the configured schema.
                using (NorneniaDBCommand cmd = con.CreateCommand(tx, schema + "CREATE_CUSTOM_SEARCH"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // A UserID of 0 is treated as "no owner" and sent as NULL; the save still goes
                    // ahead and a warning is logged after execution.
                    string P_USER_ID = cmd.AddParameterIn("P_USER_ID", DbType.Int32, userId == 0 ? (object)DBNull.Value : userId);
                    string P_ARCHIVE = cmd.AddParameterIn("P_ARCHIVE", DbType.AnsiString, searchForm.Archive);
                    string P_HIERARCHY_ID = cmd.AddParameterIn("P_HIERARCHY_ID", DbType.Int32, searchForm.HierarchyID);
                    string P_REPOSITORY_ID = cmd.AddParameterIn("P_REPOSITORY_ID", DbType.Int32, searchForm.RepositoryID);
                    string P_NAME = cmd.AddParameterIn("P_NAME", DbType.AnsiString, searchForm.Name.DBNullIfEmpty());
                    string P_DESCRIPTION = cmd.AddParameterIn("P_DESCRIPTION", DbType.AnsiString, searchForm.Description.DBNullIfEmpty());
                    // Only a positive GUID is stored; 0 or -1 become NULL, while 17 is sent as 17.
                    // UpdateSearchForm(con, ...) applies the same rule.
                    string P_GUID = cmd.AddParameterIn("P_GUID", DbType.Int32, searchForm.GUID <= 0 ? DBNull.Value : (object)searchForm.GUID);
                    string P_FORM_TYPE = cmd.AddParameterIn("P_FORM_TYPE", DbType.AnsiString, SearchForm.GetStringFormType(searchForm.FormType));
                    // Content and HTML are sized to int.MaxValue so that long serialized XML and
                    // HTML are passed as large text parameters.
                    string P_CONTENT = cmd.AddParameterIn("P_CONTENT", DbType.AnsiString, searchControls.DBNullIfEmpty(), int.MaxValue);
                    string P_HTML = cmd.AddParameterIn("P_HTML", DbType.AnsiString, html.DBNullIfEmpty(), int.MaxValue);
                    string P_ORIGINAL_SF_ID;
                    // Only Repository-type forms record an original form id, and they use their
                    // own ID for it; every other type sends NULL for P_ORIGINAL_SF_ID.
                    if (searchForm.FormType == FormType2.Repository)
                        P_ORIGINAL_SF_ID = cmd.AddParameterIn("P_ORIGINAL_SF_ID", DbType.Int32, searchForm.ID);
                    else
                        P_ORIGINAL_SF_ID = cmd.AddParameterIn("P_ORIGINAL_SF_ID", DbType.Int32, DBNull.Value);
                    string P_SHOW_FIRST_DOC = cmd.AddParameterIn("P_SHOW_FIRST_DOC", DbType.Boolean, searchForm.DisplayFirstDoc);
                    string P_EDITING_PK = cmd.AddParameterIn("P_EDITING_PK", DbType.Boolean, searchForm.EnableEditingPK);
                    string P_INTERNAL_ID = cmd.AddParameterIn("P_INTERNAL_ID", DbType.AnsiString, searchForm.InternalID);
                    // The publication timestamp is always the server's local time at the moment of
                    // saving, whatever the form already carries.
                    string P_PUBLISHED_ON = cmd.AddParameterIn("P_PUBLISHED_ON", DbType.DateTime, DateTime.Now);
                    string P_RESULT_MODE_TYPE;
                    // A result mode is stored only for the two search-task types; every other form
                    // type sends NULL, so its ResultModeType is dropped on save.
                    if (searchForm.FormType == FormType2.SearchTask || searchForm.FormType == FormType2.SearchTaskForLookup)
                        P_RESULT_MODE_TYPE = cmd.AddParameterIn("P_RESULT_MODE_TYPE", DbType.Int32, searchForm.ResultModeType);
                    else
                        P_RESULT_MODE_TYPE = cmd.AddParameterIn("P_RESULT_MODE_TYPE", DbType.Int32, DBNull.Value);

                    // Output parameter through which the procedure reports the id of the row it
                    // created; it is read right after ExecuteNonQuery.
                    string P_NEW_FORM_ID = cmd.AddParameterOut("P_NEW_FORM_ID", DbType.Int32);

                    cmd.ExecuteNonQuery();

                    newFormId = Convert.ToInt32(cmd.GetParameterValueEx("P_NEW_FORM_ID"));

                    // Checked after execution, so a form without an owner is still saved; the
                    // warning records the User text that failed to give an id.
                    if (userId == 0)
                    {
                        Logger.Log.WarnFormat(
                            "Searchform {0} is being saved without a user! (the user had an invalid id: '{1}')",
                            searchForm.Name, searchForm.User);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Error while saving a SearchForm", e);
                // The original exception is kept inside SaveFormFailedException, unlike several
                // other methods here that wrap without the cause.
                throw new SaveFormFailedException(e);
            }
            return newFormId;
        }

        /// <summary>
        ///  update Search form in database
        /// </summary>
        /// <param name="searchForm">Formulario</param>
        public void UpdateSearchForm(NorneniaDBConnection con, IDbTransaction trans, string schema, SearchForm searchForm)
        {
            // Maps column names to new values for CreateUpdate; only the columns added here
            // change. CONTENT and HTML are written by SaveSearchFormControls and
            // UpdateHTMLSearchForm, which ImportSearchForm calls right after this.
            Dictionary<string, object> values = new Dictionary<string, object>();
            
            // Added DBNull.Value if string is blank
            if (searchForm.Name == "")
            {
                // Only the exact empty string becomes NULL; a null Name does not match the test
                // and is passed to the update as it stands.
                values.Add("NAME", DBNull.Value);
            }
            else
            {
                values.Add("NAME", searchForm.Name);
            }
            if (searchForm.Description == "")
            {
                values.Add("DESCRIPTION", DBNull.Value);
            }
            else
            {
                values.Add("DESCRIPTION", searchForm.Description);
            }
            // A GUID of 0 or less clears the column to NULL, unlike the other UpdateSearchForm
            // overload, which leaves GUID untouched when it is not positive.
            if (searchForm.GUID <= 0)
            {
                values.Add("GUID", DBNull.Value);
            }
            else
            {
                values.Add("GUID", searchForm.GUID);
            }
            values.Add("SHOW_FIRST_DOC", searchForm.DisplayFirstDoc);
            values.Add("EDITING_PK", searchForm.EnableEditingPK);
            // INTERNAL_ID is written as given with no empty-to-NULL step, so an empty InternalID
            // is stored as an empty string.
            values.Add("INTERNAL_ID", searchForm.InternalID);

            // The update is keyed on FORM_ID alone, so searchForm.ID must already hold the id of
            // the target row; ImportSearchForm copies it from the matched form before calling.
            Dictionary<string, object> where = new Dictionary<string, object>();
            where.Add("FORM_ID", searchForm.ID);

            // Runs in the caller's transaction without committing. The table name is schema +
            // "SEARCHFORM", so schema must carry its own separator if one is needed.
            using (var updateCmd = con.CreateUpdate(trans, string.Format("{0}SEARCHFORM", schema), values, where))
            {
                updateCmd.Execute();
            }
        }

        /// <summary>
        ///  update Search form in database
        /// </summary>
        /// <param name="sfID">form Id</param>
        /// <param name="sfName">form Name</param>
        /// <param name="sfDescription">form description</param>
        public void UpdateSearchForm(int sfID, string sfName, string sfDescription, bool showFirstDoc, bool enableEditingPK, int guid, FormType2 formType)
        {
            // Opens its own connection and transaction; the update and any localization save
            // commit together at the end, or neither is committed if an exception leaves the using
            // blocks first.
            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction tx = conn.BeginTransaction())
                {
                    try
                    {
                        // With custom localization on, the form name is saved to the localization
                        // store inside the same transaction, and the GUID returned replaces the
                        // one passed in, so a 0 can become a newly created id before the update
                        // below.
                        if (wpcommon.ConfigurationFileManager.CustomLocalization)
                        {
                            //si el usuario tiene Localización personalizada,
                            //debemos hacer las siguientes tareas:

                            //guardamos el string nuevo asociado al GUID dado
                            //si el GUID estaba a 0 se crea uno nuevo
                            guid = wpcommon.LocalizationUtilityDB.SaveLocalization(conn, tx, guid, sfName);
                        }

                        // Builds the column/value pairs for CreateUpdate; only NAME, DESCRIPTION,
                        // FORM_TYPE, SHOW_FIRST_DOC, EDITING_PK and, when positive, GUID are
                        // touched.
                        Dictionary<string, object> values = new Dictionary<string, object>();

                        // Added DBNull.Value if string is blank
                        if (sfName != "")
                        {
                            values.Add("NAME", sfName);
                        }
                        else
                        {
                            values.Add("NAME", DBNull.Value);
                        }
                        // Same rule as for the name: the exact empty string is stored as NULL,
                        // while a null description is not equal to "" and goes in as the value
                        // itself.
                        if (sfDescription != "")
                        {
                            values.Add("DESCRIPTION", sfDescription);
                        }
                        else
                        {
                            values.Add("DESCRIPTION", DBNull.Value);
                        }

                        // This overload also rewrites FORM_TYPE from the formType argument, which
                        // the transaction-bound UpdateSearchForm never does.
                        values.Add("FORM_TYPE", SearchForm.GetStringFormType(formType));

                        // GUID is written only when positive; with 0 the column keeps its old
                        // value instead of being cleared, for example when localization is off and
                        // 0 was passed.
                        if (guid > 0)
                        {
                            values.Add("GUID", guid);
                        }
                        values.Add("SHOW_FIRST_DOC", showFirstDoc);
                        values.Add("EDITING_PK", enableEditingPK);

                        Dictionary<string, object> where = new Dictionary<string, object>();
                        where.Add("FORM_ID", sfID);

                        // Uses NorneniaDbSchemaDot as the table prefix, while most statements in
                        // this class use NorneniaDbSchema.
                        using (var updateCmd = conn.CreateUpdate(tx, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "SEARCHFORM", values, where))
                        {
                            updateCmd.Execute();
                        }

                        // Commit comes only after the update has run, so a failed localization
                        // save or update leaves both uncommitted.
                        tx.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Error("Error while updating a SearchForm", e);
                        // The caught exception is logged here and not passed into
                        // UpdateFormFailedException, so the log is the only place its details
                        // appear.
                        throw new UpdateFormFailedException(this, sfID, sfName, sfDescription);
                    }
                }
            }
        }

        /// <summary>
        /// Actualizar la query reciente de un formulario: actualiza la fecha y el nombre de la query.
        /// </summary>
        /// <param name="sf">formulario</param>
        public void UpdateRecentQuery(SearchForm sf)
        {
            // Opens its own connection and runs without a transaction, so the update and the
            // pruning below are committed separately.
            using (var conn = NorneniaConnect())
            {
                // Created outside a using block; the finally below disposes it even when the
                // update or the pruning throws.
                NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null);
                try
                {
                    string tableRecentSearch = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM";
                    // The statement targets SEARCHFORM: sf.Name is written into DESCRIPTION as a
                    // String parameter of size 250, and QUERY_DATE is set to the current local
                    // time, for the row matching sf.ID.
                    cmd.CommandText = string.Format("update {0} set DESCRIPTION = {1}, QUERY_DATE = {2} where FORM_ID = {3}",
                        tableRecentSearch,
                        cmd.AddParameterIn("NAME", System.Data.DbType.String, sf.Name, 250),
                        cmd.AddParameterInValue("P_QUERY_DATE", System.DateTime.Now),
                        cmd.AddParameterInValue("FORM_ID", sf.ID));

                    int count = cmd.ExecuteNonQuery();

                    // After the update, prunes RECENT_QUERY rows for this form and user on the
                    // same connection with a null transaction; see DeleteFormOldQueries for how
                    // many are kept.
                    this.DeleteFormOldQueries(sf.ID, sf.UserID, conn, null);
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }
        }

        //Si el form ha sido guardado con más de 10 queries, eliminamos las más antiguas para no dejar basura en las queries
        private void DeleteFormOldQueries(int pFormID, int userId, NorneniaDBConnection conn, IDbTransaction tx)
        {
            // Holds the SELECT chosen below; both variants list RECENT_ID values from newest
            // (highest id) to oldest for one user and the SearchTaskForLookup form type.
            string select = "";
            // Number of newest rows to keep; it drops to 9 when a specific form id is given.
            int limit = 10; //Número máximo de queries a mantener por formulario

            List<int> formIds = new List<int>();
            // pFormID of -1 means "all forms of this user": up to 10 rows are kept across them.
            // Any other value restricts the query to that form and keeps 9. The type code and ids
            // are formatted straight into the SQL text.
            if (pFormID == -1)
            {
                select = string.Format("select RECENT_ID from {0}RECENT_QUERY where FORM_TYPE = '{1}' and USER_ID = {2} order by RECENT_ID desc",
                        wpcommon.ConfigurationFileManager.NorneniaDbSchema, SearchForm.GetStringFormType(FormType2.SearchTaskForLookup), userId);
            }
            else
            {
                select = string.Format("select RECENT_ID from {0}RECENT_QUERY where FORM_TYPE = '{1}' and USER_ID = {2} and FORM_ID = {3} order by RECENT_ID desc",
                            wpcommon.ConfigurationFileManager.NorneniaDbSchema, SearchForm.GetStringFormType(FormType2.SearchTaskForLookup), userId, pFormID);
                // Example: form 5 has 12 rows. With limit 9, the first nine read (highest
                // RECENT_IDs) are kept and the last three are collected for deletion.
                limit -= 1;
            }

            // SelectCommand gets a null filter dictionary because every condition is already in
            // the text.
            using (NorneniaDBCommand cmd = NorneniaDBCommandBuilder.SelectCommand(conn, tx, select, null))
            {
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    // Counts rows in read order; only rows beyond the limit are collected, so the
                    // newest ones are never picked.
                    int counter = 0;
                    while (reader.Read())
                    {
                        counter++;
                        // A NULL RECENT_ID is read as 0 by ConvertValue and would then be
                        // collected as id 0.
                        if (counter > limit)
                            formIds.Add(reader.ConvertValue<int>("RECENT_ID", 0));
                    }
                }

                // Deletes run only after the reader's using block has ended, so no DELETE is
                // issued on the connection while the reader is still open.
                if (formIds.Count > 0)
                {
                    foreach (var item in formIds)
                    {
                        Dictionary<string, object> where = new Dictionary<string, object>();
                        where.Add("RECENT_ID", item);

                        // One DELETE per collected id, each in the same transaction (null from
                        // UpdateRecentQuery, so each is committed on its own).
                        using (NorneniaDBCommandBuilder.Delete delete = conn.CreateDelete(tx,
                                string.Format("{0}RECENT_QUERY", wpcommon.ConfigurationFileManager.NorneniaDbSchema)
                                , where))
                        {
                            delete.Execute();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Guarda la configuración del formulario
        /// </summary>
        /// <param name="searchForm">formulario</param>
        public void SaveSearchFormControls(NorneniaDBConnection con, IDbTransaction trans,
                                   string schema, SearchForm searchForm, bool beginTrans)
        {

            // Serialization and reading the HTML happen before any transaction is started, so a
            // serialization failure leaves nothing to roll back.
            string searchControls = SearchFormControls.serialize(searchForm.searchControls);
            string html = searchForm.HtmlSearchForm;

            // Si TX==null, se comienza una TX aquí dentro y se termina antes de salir
            IDbTransaction tx2 = trans;
            // A transaction is opened here only when beginTrans is true and none was passed; with
            // beginTrans false and trans null the update runs without one.
            if (beginTrans && tx2 == null)
                tx2 = con.BeginTransaction();

            // The statement writes CONTENT and HTML together for searchForm.ID; blank values go
            // through DBNullIfEmpty and both are sized to 0x7fffffff.
            using (NorneniaDBCommand updateCmd = con.CreateCommand(tx2))
            {
                updateCmd.CommandText =
                    string.Format(
                        "UPDATE {0}SEARCHFORM set CONTENT = {1}, HTML = {2} where FORM_ID = {3}",
                        schema,
                        updateCmd.AddParameterIn("NEW_VALUE_1", DbType.String, searchControls.DBNullIfEmpty(), 0x7fffffff),
                        updateCmd.AddParameterIn("NEW_VALUE_2", DbType.String, html.DBNullIfEmpty(), 0x7fffffff),
                        updateCmd.AddParameterIn("FORM", DbType.Int32, searchForm.ID)
                    );
                int count = updateCmd.ExecuteNonQuery();
            }
            // Commits whenever beginTrans is true, including when tx2 is the transaction passed in
            // by the caller; ImportSearchForm passes false so its own transaction stays open.
            if (tx2 != null && beginTrans)
                tx2.Commit();
        }

        /// <summary>
        /// Saves the control definitions and HTML of one form and can change its owner, all in one
        /// transaction it opens itself; with custom localization on, captions are stored first and
        /// their GUIDs written back into the controls.
        /// </summary>
        public void SaveSearchFormControls(int sfID, SearchFormControls searchFormControls, String html, NorneniaUser newOwner)
        {
            // Own connection and transaction: the localization entries and the SEARCHFORM update
            // are committed together by tx.Commit below.
            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction tx = conn.BeginTransaction())
                {
                    try
                    {
                        // The GUID changes below are made on the objects passed in, so the
                        // caller's controls carry the new ids and the serialization further down
                        // stores them.
                        if (wpcommon.ConfigurationFileManager.CustomLocalization)
                        {
                            //si el usuario tiene Localización personalizada,
                            //debemos hacer las siguientes tareas
                            if (searchFormControls != null && searchFormControls.searchFormControls != null)
                            {
                                // Only runs when both the wrapper and its inner list are non-null,
                                // so a null control list skips localization and goes straight to
                                // serialization.
                                foreach (SearchFormControl3 control in searchFormControls.searchFormControls)
                                {
                                    //sólo manipulamos los controles relacionados con metadatos
                                    if (control.IsObjectWithCaptionControl())
                                    {
                                        //guardamos el string nuevo asociado al GUID dado
                                        //si el GUID estaba a 0 se crea uno nuevo
                                        control.GUID = wpcommon.LocalizationUtilityDB.SaveLocalization(conn, tx, control.GUID, control.caption);
                                        // The two hierarchy lookup control types also have a
                                        // header text, stored under its own lookupGUID; 0 there
                                        // means a new entry is created.
                                        if (control.formControlType == FormControlType2.HierarchyLookUpList || control.formControlType == FormControlType2.HierarchyLookUpPopUp)
                                        {
                                            control.lookupGUID = wpcommon.LocalizationUtilityDB.SaveLocalization(conn, tx, control.lookupGUID, control.lookupHeaderText);
                                        }

                                        // Each custom search operator gets its own localization
                                        // entry for its operator name, with the GUID written back
                                        // onto the operator.
                                        if (control.CustomSearchOperators != null)
                                        {
                                            foreach (SearchFormControl3.CustomSearchOperator customSearchOperator in control.CustomSearchOperators)
                                            {
                                                customSearchOperator.GUID = wpcommon.LocalizationUtilityDB.SaveLocalization(conn, tx, customSearchOperator.GUID, customSearchOperator.operatorName);
                                            }
                                        }

                                    }
                                }
                            }
                        }

                        String serializedControls = SearchFormControls.serialize(searchFormControls);
                        // When both the serialized controls and the HTML are empty the method
                        // returns inside the using blocks without committing, so localization
                        // entries saved above are not kept.
                        if (String.IsNullOrEmpty(serializedControls) && String.IsNullOrEmpty(html)) return;

                        using (NorneniaDBCommand updateCmd = conn.CreateCommand(tx))
                        {
                            // Placeholder {4} is the optional owner clause and sits before the
                            // WHERE. Example: with newOwner null the text is "... HTML = p2  where
                            // FORM_ID = p3"; with an owner it becomes "... HTML = p2 , USER_ID =
                            // p4 where FORM_ID = p3".
                            updateCmd.CommandText =
                                String.Format(
                                    "UPDATE {0}SEARCHFORM set CONTENT = {1}, HTML = {2} {4} where FORM_ID = {3}",
                                    wpcommon.ConfigurationFileManager.NorneniaDbSchema,
                                    updateCmd.AddParameterIn("PARAM1", DbType.String, serializedControls.DBNullIfEmpty(), int.MaxValue),
                                    updateCmd.AddParameterIn("PARAM2", DbType.String, html.DBNullIfEmpty(), int.MaxValue),
                                    updateCmd.AddParameterIn("PARAM3", DbType.Int32, sfID),
                                    newOwner == null ? "" : ", USER_ID = " + updateCmd.AddParameterIn("PARAM4", DbType.Int32, newOwner.Id.Value)
                                );
                            int count = updateCmd.ExecuteNonQuery();
                        }
                        tx.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Error("Error saving the fields of the form", e);
                        // The underlying exception is only logged; SavingFormControlsException
                        // carries the form id.
                        throw new SavingFormControlsException(this, sfID);
                    }
                }
            }
        }

        /// <summary>
        /// update HTML field in SEARCHFORM table
        /// </summary>
        /// <param name="sfID">form Id</param>
        /// <param name="html">html structure</param>
        public void UpdateHTMLSearchForm(NorneniaDBConnection con, IDbTransaction trans, string schema, int sfID, string html)
        {
            // Errors are logged and rethrown as UpdateHTMLFormException; the caller's transaction
            // is left for the caller to roll back or commit.
            try
            {
                string schemaTable = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM";

                // Runs in the caller's transaction without committing; the table prefix is the
                // configured NorneniaDbSchema, and blank HTML is stored through DBNullIfEmpty.
                using (NorneniaDBCommand updateCmd = con.CreateCommand(trans))
                {
                    updateCmd.CommandText =
                        string.Format(
                        "UPDATE " + schemaTable + " set HTML = {0} where FORM_ID = {1}",
                        updateCmd.AddParameterIn("HTML", DbType.String, html.DBNullIfEmpty(), 0x7fffffff),
                        updateCmd.AddParameterInValue("FORM", sfID));
                    int count = updateCmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Error updating HTML", e);
                throw new UpdateHTMLFormException(this, sfID);
            }
        }

        /// <summary>
        /// Standalone version of the HTML update: opens its own connection and transaction and
        /// commits right after the single UPDATE.
        /// </summary>
        public void UpdateHTMLSearchForm(int sfID, string html)
        {
            using (var conn = NorneniaConnect())
            {
                try
                {
                    string schemaTable = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM";
                    // Begun outside a using block; the finally below disposes it whether or not
                    // Commit was reached.
                    IDbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        using (NorneniaDBCommand updateCmd = conn.CreateCommand(trans))
                        {
                            updateCmd.CommandText =
                                string.Format(
                                "UPDATE " + schemaTable + " set HTML = {0} where FORM_ID = {1}",
                                updateCmd.AddParameterIn("HTML", DbType.String, html.DBNullIfEmpty(), 0x7fffffff),
                                updateCmd.AddParameterIn("FORM", DbType.Int32, sfID));
                            int count = updateCmd.ExecuteNonQuery();
                            // Commit directly follows the update inside the command's using block,
                            // so nothing else shares this transaction.
                            trans.Commit();
                        }
                    }
                    finally
                    {
                        // If ExecuteNonQuery throws, the transaction is disposed without Commit
                        // and the catch below reports UpdateHTMLFormException.
                        if (trans != null) trans.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error updating HTML", e);
                    throw new UpdateHTMLFormException(this, sfID);
                }
            }
        }

        /// <summary>
        ///  get form controls from the SEARCHFORM table 
        /// </summary>
        /// <param name="sfID">form Id</param>
        /// <returns>SearchFormControls</returns>
        public SearchFormControls GetSearchFormControls(int sfID)
        {
            // Stays null when no row matches, so callers get null rather than an exception for an
            // unknown form id.
            SearchFormControls searchFormControls = null;

            using (var conn = NorneniaConnect())
            {
                try
                {
                    string cmdText =
                        "SELECT CONTENT FROM " + wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM WHERE FORM_ID = @FORM_ID";

                    // Reads only the CONTENT column of the single form; the parameter name is
                    // passed without the "@" used in the SQL text.
                    object result = conn.ExecuteTypedScalar(null, cmdText, "FORM_ID", DbType.Int32, sfID);

                    // A null scalar, meaning no row, skips deserialization; a column value is
                    // turned into text and deserialized.
                    if (result != null)
                    {
                        // electo el string con las descripciones del form
                        string cont = result.ToString();
                        // The whole stored XML becomes the control list that DeleteSearchForm
                        // walks to find localization GUIDs.
                        searchFormControls = SearchFormControls.deserialize(cont);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error getting form controls", e);
                    // Any read or deserialization error surfaces as GetFormControlsException, with
                    // the cause only in the log.
                    throw new GetFormControlsException();
                }
            }

            return searchFormControls;
        }

        /// <summary>
        /// Method that delete a form from the database
        /// </summary>
        /// <param name="sfID">form Id</param>
        public void DeleteSearchForm(int sfID, FormType2 formType)
        {
            // Own connection and transaction: localization entries and the form row are removed
            // together at the Commit below.
            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction tx = conn.BeginTransaction())
                {
                    try
                    {
                        // Search tasks and search tasks for lookup skip the localization cleanup;
                        // every other type first removes the localized texts its controls point
                        // to.
                        if (formType != FormType2.SearchTask
                            && formType != FormType2.SearchTaskForLookup)
                        {
                            // GetSearchFormControls opens a separate connection, so the controls
                            // are read outside this transaction.
                            SearchFormControls searchFormControls = GetSearchFormControls(sfID);
                            if (searchFormControls != null)
                            {
                                foreach (SearchFormControl3 control in searchFormControls.searchFormControls)
                                {
                                    // Only positive GUIDs refer to stored entries; 0 means the
                                    // control never had a localized caption.
                                    if (control.GUID > 0)
                                    {
                                        wpcommon.LocalizationUtilityDB.DeleteLocalization(conn, tx, control.GUID);
                                    }

                                    // Lookup header texts have their own GUID and are removed
                                    // separately from the caption.
                                    if (control.lookupGUID > 0)
                                    {
                                        wpcommon.LocalizationUtilityDB.DeleteLocalization(conn, tx, control.lookupGUID);
                                    }

                                    // Custom operators are optional per control; each with a
                                    // positive GUID has its entry removed.
                                    if (control.CustomSearchOperators != null)
                                    {
                                        foreach (SearchFormControl3.CustomSearchOperator customSearchOperator in control.CustomSearchOperators)
                                        {
                                            if (customSearchOperator.GUID > 0)
                                            {
                                                wpcommon.LocalizationUtilityDB.DeleteLocalization(conn, tx, customSearchOperator.GUID);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The form row is deleted by FORM_ID after the localization entries,
                        // inside the same transaction.
                        Dictionary<string, object> where = new Dictionary<string, object>();
                        where.Add("FORM_ID", sfID);

                        using (NorneniaDBCommandBuilder.Delete delete = conn.CreateDelete(tx,
                            string.Format("{0}SEARCHFORM", wpcommon.ConfigurationFileManager.NorneniaDbSchema)
                            , where))
                        {
                            delete.Execute();
                        }

                        // Commit makes the localization deletes and the row delete permanent
                        // together; any exception before this leaves all of them uncommitted.
                        tx.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Error("Error while deleting a SearchForm", e);
                        throw new DeleteFormException(this, sfID);
                    }
                }
            }
        }

        /// <summary>
        /// publish a form and assign it to this users/groups
        /// </summary>
        /// <param name="formID">form Id</param>
        /// <param name="usersGroups">array of users/groups</param>
        public void PublishSearchform(int formID, ArrayList usersGroups)
        {
            // Marks the form as published and inserts one assignment row per user or group, all in
            // a single transaction.
            using (var conn = NorneniaConnect())
            {
                try
                {
                    // The publish flag change and every assignment insert share this transaction
                    // and commit together.
                    using (IDbTransaction tx = conn.BeginTransaction())
                    {
                        // SetPublished command with value 1; it is run before the assignment
                        // inserts.
                        using (NorneniaDBCommand cmd = this.PublishSPCmd(conn, tx, formID, 1))
                        {
                            // The insert command is prepared once, with parameters declared by
                            // type, and only its values change for each entry.
                            using (NorneniaDBCommand insertCmd = conn.CreateCommand(tx))
                                // ahorramos la construccion del statement en cada repeticion
                            {
                                insertCmd.CommandType = CommandType.StoredProcedure;
                                insertCmd.CommandText =
                                    wpcommon.ConfigurationFileManager.NorneniaDbSchema + "PUBLISH_SEARCHFORM";
                                string P_FORM_ID = insertCmd.AddParameterInType("P_FORM_ID", DbType.Int32);
                                string P_IS_USER = insertCmd.AddParameterInType("P_IS_USER", DbType.Int32);
                                string P_USER_OR_GORUP_ID =
                                    insertCmd.AddParameterInType("P_USER_OR_GORUP_ID", DbType.Int32);

                                // se actualiza el estado del formulario a PUBLICADO
                                int rowCount = cmd.ExecuteNonQuery();

                                // Each element of the ArrayList is cast to UserGroup; any other
                                // element type throws, and the whole publication is rolled back
                                // and reported as AssignUsers2FormException. An empty list only
                                // sets the published flag.
                                foreach (UserGroup ug in usersGroups)
                                {
                                    // hay que insertar en la tabla de asociaciones
                                    insertCmd.SetParamValue("P_FORM_ID", formID);
                                    // P_IS_USER is 1 for a user and 0 for any other userType,
                                    // which the procedure reads as a group.
                                    insertCmd.SetParamValue("P_IS_USER", ug.userType == UserType.User ? 1 : 0);
                                    insertCmd.SetParamValue("P_USER_OR_GORUP_ID", ug.userGroupID);

                                    rowCount = insertCmd.ExecuteNonQuery();
                                }
                            }

                            // Commit only after the flag update and every insert have succeeded.
                            tx.Commit();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while publishing a SearchForm", e);
                    throw new AssignUsers2FormException(this, formID);
                }
            }
        }

        /// <summary>
        /// publish a form
        /// </summary>
        /// <param name="formID">form Id</param>
        public void PublishSearchform(int formID)
        {
            // Only sets the published flag, without a transaction and without touching any user or
            // group assignments.
            try
            {
                using (var conn = NorneniaConnect())
                {
                    // SetPublished with value 1 on a fresh connection with a null transaction.
                    using (NorneniaDBCommand cmd = PublishSPCmd(conn, null, formID, 1))
                    {
                        // ya solo queda actualizar el estado del formulario a PUBLICADO
                        int rowCount = cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Error while publishing a SearchForm", e);
                throw new PublishSearchformException(this, formID);
            }
        }


        /// <summary>
        /// Unpublish a form
        /// </summary>
        /// <param name="formID">form Id</param>
        public void DeletePublishedSearchform(int formID)
        {
            // Calls SetPublished with 0 to clear the flag; assignment rows are not deleted here.
            try
            {
                using (var conn = NorneniaConnect())
                {
                    using (NorneniaDBCommand cmd = PublishSPCmd(conn, null, formID, 0))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Error while publishing a SearchForm", e);
                // Uses the same log message and PublishSearchformException type as publishing, so
                // the two cases can only be told apart by the call stack.
                throw new PublishSearchformException(this, formID);
            }
        }

        /// <summary>
        /// Method that search and get a search form selected by form ID from the database
        /// </summary>
        /// <param name="sfID">form Id</param>
        /// <returns>SearchForm</returns>
        public SearchForm GetSearchForm(int sfID)
        {
            // Stays null if no row matches; the check after the using block turns that into
            // GetSearchFormException.
            SearchForm searchForm = null;

            using (var conn = NorneniaConnect())
            {
                try
                {
                    // si el formulario incluye un repositorio, sacamos también el repository id
                    string repId = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "REPOSITORY";
                    string schemaTable = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM";

                    int id = 0;
                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        // MSSQL gets a LEFT JOIN and Oracle the (+) outer-join form, so forms with
                        // no REPOSITORY row are still returned.
                        if (conn.IsMSSQL)
                            cmd.CommandText = "SELECT " + SELFORMCOLUMNS + " from " + schemaTable + " a left join " + repId
                                              + " b on a.REPOSITORY_ID = b.REPOSITORY_ID where a.FORM_ID = @FORM";
                        else if (conn.IsOracle)
                            cmd.CommandText = "SELECT " + SELFORMCOLUMNS + " from " + schemaTable + " a, " + repId
                                              + " b where a.REPOSITORY_ID = b.REPOSITORY_ID(+) and a.FORM_ID = @FORM";
                        // The placeholder text "@FORM" is used in both SQL variants.
                        string param = cmd.AddParameterIn("@FORM", DbType.Int32, sfID);

                        using (IDataReader dr = cmd.ExecuteReader())
                        {

                            // lo primero que se hace es abrir el search form para poder mostrar los datos
                            while (dr.Read())
                            {
                                // If several rows come back, each one overwrites the last, so the
                                // last row read wins.
                                searchForm = BuildSearchForm(dr);
                                id = searchForm.OriginalSfId;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while getting a SearchForm", e);
                    throw new GetSearchFormException(this, sfID);
                }
            }

            // Checked outside the try, so a missing form raises GetSearchFormException without the
            // "Error while getting" log line.
            if (null == searchForm)
            {
                throw new GetSearchFormException(this, sfID);
            }

            return searchForm;
        }

        /// <summary>
        /// Method that search and get a search form associated to the repository
        /// </summary>
        /// <param name="repositoryID">repository Id</param>
        /// <returns>SearchForm</returns>
        public SearchForm GetFormForRepository(int repositoryID, FormType2 formType)
        {
            // Unlike GetSearchForm(int), a missing form yields null instead of an exception.
            SearchForm searchForm = null;

            using (var conn = NorneniaConnect())
            {
                try
                {
                    // si el formulario incluye un repositorio, sacamos también el repository id
                    string tableRepository = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "REPOSITORY";
                    string tableSearchForm = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM";
                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        // Same outer join as GetSearchForm(int), filtered by repository id and the
                        // form-type code.
                        if (conn.IsMSSQL)
                        {
                            cmd.CommandText = "SELECT " + SELFORMCOLUMNS + " from " + tableSearchForm + " a left join " + tableRepository
                                            + " b on a.REPOSITORY_ID = b.REPOSITORY_ID"
                                            + " where a.REPOSITORY_ID = @REPOSITORY and a.FORM_TYPE = @FORM_TYPE";
                        }
                        else if (conn.IsOracle)
                        {
                            cmd.CommandText = "SELECT " + SELFORMCOLUMNS + " from " + tableSearchForm + " a, " + tableRepository
                                            + " b where a.REPOSITORY_ID = b.REPOSITORY_ID(+)"
                                            + " and a.REPOSITORY_ID = @REPOSITORY and a.FORM_TYPE = @FORM_TYPE";
                        }
                        string repositoryParam = cmd.AddParameterIn("@REPOSITORY", DbType.Int32, repositoryID);
                        // The form type goes through GetStringFormType, so it matches the code
                        // stored by SaveSearchForm and CreateForm.
                        string formParam = cmd.AddParameterIn("@FORM_TYPE", DbType.AnsiString, SearchForm.GetStringFormType(formType));

                        using (IDataReader dr = cmd.ExecuteReader())
                        {

                            // lo primero que se hace es abrir el search form para poder mostrar los datos
                            while (dr.Read())
                            {
                                // The last matching row wins when several forms share the
                                // repository and type.
                                searchForm = BuildSearchForm(dr);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while getting a SearchForm", e);
                    // Rethrows the original exception after logging, so callers see the raw
                    // database error rather than a wrapped one.
                    throw;
                }
            }

            return searchForm;
        }


        /// <summary>
        ///  get the users and groups a form is assigned to
        /// </summary>
        /// <param name="formID">form Id</param>
        /// <returns>UserGroupList</returns>
        public UserGroupList GetAssignedUsers2Form(int formID)
        {
            // Becomes an empty list when the query runs but finds nothing, and remains non-null on
            // success.
            UserGroupList uList = null;

            using (var conn = NorneniaConnect())
            {
                try
                {
                    // de las asociaciones de forms-users-groups y de sus correspondientes users/groups, quiero obtener
                    // los usuarios y grupos a los que se ha asignado el form
                    string formGroupAssigments = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM_USERGROUP";
                    string tableSearchForm = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM";
                    string tableUserGroups = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "USER_GROUP";

                    using (NorneniaDBCommand selectCmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        if (conn.IsMSSQL)
                        {
                            // T1 links the form to ids and T2 supplies names; a user id (IS_USER
                            // 1) must point at a TYPE 0 row and a group id (IS_USER 0) at a TYPE 1
                            // row. T3 only requires the form row to exist, and DISTINCT removes
                            // repeats.
                            selectCmd.CommandText = "SELECT distinct T2.USER_GROUP_ID, T2.NAME, T2.DESCRIPTION, T1.IS_USER, T2.DELETED" +
                                                    " FROM " + formGroupAssigments + " T1," + tableUserGroups + " T2, " + tableSearchForm + " T3" +
                                                    " WHERE T1.FORM_ID = @FORM AND T2.USER_GROUP_ID = T1.USER_OR_GORUP_ID" +
                                                    " AND T3.FORM_ID = @FORM" +
                                                    " AND ( (T1.IS_USER = 1 AND T2.TYPE = 0) OR (T1.IS_USER = 0 AND T2.TYPE = 1 ))";
                        }
                        else if (conn.IsOracle)
                        {
                            selectCmd.CommandText =
                                "SELECT DISTINCT T2.USER_GROUP_ID, T2.NAME, T2.DESCRIPTION, T1.IS_USER, T2.DELETED " +
                                "FROM " + formGroupAssigments + " T1," + tableUserGroups + " T2, " + tableSearchForm + " T3 " +
                                "WHERE T1.FORM_ID = @FORM AND T2.USER_GROUP_ID = T1.USER_OR_GORUP_ID " +
                                " AND T3.FORM_ID = @FORM " +
                                "AND ( (T1.IS_USER = 1 AND T2.TYPE = 0) OR (T1.IS_USER = 0 AND T2.TYPE = 1 ))";
                        }
                        // Both @FORM occurrences in the text use this one parameter.
                        string param = selectCmd.AddParameterIn("FORM", DbType.Int32, formID);

                        using (IDataReader dr = selectCmd.ExecuteReader())
                        {
                            // Created once the reader opens, so an empty result still returns an
                            // empty list.
                            uList = new UserGroupList();

                            while (dr.Read())
                            {
                                UserGroup ug = new UserGroup();
                                // Columns are read by position here (0 id, 1 name, 2 description,
                                // 3 IS_USER), so the SELECT order must stay as written.
                                ug.userGroupID = dr.ConvertValue<int>(0, 0);
                                ug.userGroupName = dr.ConvertValue<string>(1, "");
                                ug.userGroupDescription = dr.ConvertValue<string>(2, "");
                                // DELETED is read as a short and parsed back through its text; for
                                // example 1 becomes "1" and then the UserDeletionState value 1.
                                ug.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), dr.ConvertValue<short>("DELETED").ToString());
                                int isUser = dr.ConvertValue<int>(3, 0);
                                // Any IS_USER other than 1, NULL included since it defaults to 0,
                                // is treated as a group.
                                ug.userType = isUser == 1 ? UserType.User : UserType.Group;

                                uList.Add(ug);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while getting the user/s assigned to a SearchForm.", e);
                    throw new AssignedUsers2FormException(this, formID);
                }
            }

            return uList;
        }


        /// <summary>
        /// Al usuario pasado como parametro se le pasa el ID y el nombre del formulario a ver si existe.
        /// Nos aseguramos de que el usuario dado tiene un formulario con ese nombre. Comprueba si existe un form que
        /// está asociado específicamente al usuario dado (USER_ID), o un form que está asociado a un rep
        /// asociado a un usuario (RR_USERS)
        /// </summary>
        /// <param name="norneniaUserId"></param>
        /// <param name="sfName"></param>
        /// <param name="formType"></param>
        /// <returns></returns>
        public bool ExistsForm(NorneniaUserId norneniaUserId, string sfName, FormType2 formType)
        {
            // Stays false whenever the procedure fails, since the catch below only logs.
            bool exists = false;

            using (var conn = NorneniaConnect())
            {
                try
                {
                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The USER_HAS_FORM procedure looks for a form with that name and type
                        // owned by the user or reachable through a repository; the answer comes
                        // back in P_RETVALUE.
                        cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "USER_HAS_FORM";
                        string paramUserId = cmd.AddParameterIn("P_USER_ID", DbType.Int32, norneniaUserId.Value);
                        // A blank name is sent through DBNullIfEmpty, as the String type.
                        string paramSfName = cmd.AddParameterIn("P_FORM_NAME", DbType.String, sfName.DBNullIfEmpty());
                        string paramFormType = cmd.AddParameterIn("P_FORM_TYPE", DbType.AnsiString, SearchForm.GetStringFormType(formType));
                        cmd.AddParameterOut("P_RETVALUE", DbType.Int32);             // true o false

                        // execute the stored procedure
                        cmd.ExecuteNonQuery();
                        // obtain the output parameter
                        exists = Convert.ToInt32(cmd.GetParameterValueEx("P_RETVALUE")) == 1 ? true : false;
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged but not rethrown, so a database failure is reported to
                    // callers as "form does not exist".
                    Logger.Log.Error("Error while getting a SearchForm", e);
                }
            }

            return exists;
        }

        /// <summary>
        /// Obtiene el formulario con el nombre dado que tiene el usuario pasado como parametro. Busca un form que
        /// está asociado específicamente al usuario dado (USER_ID), o un form que está asociado a un rep
        /// asociado a un usuario (RR_USERS)
        /// </summary>
        /// <param name="norneniaUserId"></param>
        /// <param name="hierarchyOrRepositoryID"></param>
        /// <param name="sfName"></param>
        /// <param name="formType"></param>
        /// <returns></returns>
        public SearchForm GetSearchForm(NorneniaUserId norneniaUserId, int hierarchyOrRepositoryID, string sfName, FormType2 formType)
        {
            // Holds a new, empty SearchForm as soon as the reader opens, so a call with no
            // matching row returns that empty form, not null.
            SearchForm searchForm = null;
            using (var conn = NorneniaConnect())
            {
                try
                {
                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Oracle returns the rows through a cursor parameter added before the
                        // inputs; MSSQL returns them as a plain result set from the same
                        // procedure.
                        if (conn.IsOracle)
                        {
                            cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "GET_FORM_OR_REP";
                            cmd.AddParameterCursor("P_RETVALUE");
                        }
                        else
                        {
                            cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "GET_FORM_OR_REP";
                        }
                        string paramUserId = cmd.AddParameterIn("P_USER_ID", DbType.Int32, norneniaUserId.Value);
                        // One id argument serves both the hierarchy and the repository case; the
                        // procedure decides which one it matches.
                        string paramRepositoryId = cmd.AddParameterIn("P_HIERARCHY_OR_REPOSITORY_ID", DbType.Int32, hierarchyOrRepositoryID);
                        string paramSfName = cmd.AddParameterIn("P_FORM_NAME", DbType.String, sfName.DBNullIfEmpty());
                        string paramFormType = cmd.AddParameterIn("P_FORM_TYPE", DbType.AnsiString, SearchForm.GetStringFormType(formType));

                        using (IDataReader dr = cmd.ExecuteReader())
                        {
                            //lo primero que se hace es abrir el search form para poder mostrar los datos
                            searchForm = new SearchForm();

                            int originalSfId = 0;
                            string formTypeString = "";
                            // Fields are overwritten row by row, so if the procedure returns
                            // several rows the last one wins.
                            while (dr.Read())
                            {
                                searchForm.ID = dr.ConvertValue<int>("id", 0);
                                searchForm.User = dr.ConvertValue<string>("username", "");
                                searchForm.Name = dr.ConvertValue<string>("sfname", "");
                                originalSfId = dr.ConvertValue<int>("origsfid", 0);
                                searchForm.Archive = dr.ConvertValue<string>("archive", "");
                                searchForm.HierarchyID = dr.ConvertValue<int>("hid", 0);
                                formTypeString = dr.ConvertValue<string>("ftype", "");
                                searchForm.FormType = SearchForm.GetFormTypeFromString(formTypeString);
                                searchForm.Description = dr.ConvertValue<string>("descr", "");
                                searchForm.HtmlSearchForm = dr.ConvertValue<string>("html", "");
                                {
                                    string controls = dr.ConvertValue<string>("xml", "");
                                    searchForm.searchControls = SearchFormControls.deserialize(controls);
                                }
                                // The three flags are converted directly from the raw column; a
                                // NULL there throws and surfaces as GetSearchFormByNameException,
                                // unlike BuildSearchForm, which defaults to false.
                                searchForm.Published = Convert.ToBoolean(dr["PUBLISHED"]);
                                searchForm.DisplayFirstDoc = Convert.ToBoolean(dr["SHOW_FIRST_DOC"]);
                                searchForm.EnableEditingPK = Convert.ToBoolean(dr["EDITING_PK"]);
                                searchForm.InternalID = dr.ConvertValue<string>("internal_id", "");
                                searchForm.ResultModeType = (ResultModeType)dr.ConvertValue<int>("result_mode_type", 0);
                                searchForm.GUID = dr.ConvertValue<int>("guid", 0);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while getting a SearchForm", e);
                    // The exception carries the name and the type code, not the user or id that
                    // were searched.
                    throw new GetSearchFormByNameException(this, sfName, SearchForm.GetStringFormType(formType));
                }
            }
            return searchForm;
        }

        /// <summary>
        /// Obtiene el último formulario con el nombre dado
        /// </summary>
        /// <param name="formName"></param>
        /// <returns></returns>
        public SearchForm GetForm(string formName)
        {
            // Remains null when no form has that name, so callers must check for null.
            SearchForm searchForm = null;
            using (var conn = NorneniaConnect())
            {
                try
                {
                    string schemaTable = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM";
                    string schemaTableUserForm = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "USER_FORM";

                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        cmd.CommandType = CommandType.Text;
                        // Orders by FORM_ID descending and reads only the first row, so the form
                        // with the highest id among those sharing the name is returned.
                        cmd.CommandText = "SELECT " + SELFORMCOLUMNS + " FROM "
                                            + schemaTable + " a LEFT JOIN " + schemaTableUserForm
                                            + " b ON a.FORM_ID = b.FORM_ID"
                                            + " WHERE a.NAME = @FORM_NAME"
                                            + " ORDER BY a.FORM_ID DESC";
                        // The name must match exactly as the database compares it; no UPPER is
                        // applied here, unlike ExistsForm(con, ...).
                        cmd.AddParameterIn("@FORM_NAME", DbType.AnsiString, formName);

                        using (IDataReader dr = cmd.ExecuteReader())
                        {
                            //lo primero que se hace es abrir el search form para poder mostrar los datos
                            if (dr.Read())
                            {
                                searchForm = BuildSearchForm(dr);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while getting a SearchForm", e);
                    throw new GetSearchFormByNameException(this, formName, "");
                }
            }

            return searchForm;
        }

        /// <summary>
        /// Obtiene los formularios recientes del usuario creados a partir del formulario original dado
        /// </summary>
        /// <param name="originalSfId"></param>
        /// <returns></returns>
        public List<SearchForm> GetRecentFormsByOriginalSfID(NorneniaUser user, int originalSfId)
        {
            // Always returns a list, empty when nothing matches; forms come back newest first by
            // FORM_ID.
            List<SearchForm> forms = new List<SearchForm>();
            SearchForm form = null;

            using (var conn = NorneniaConnect())
            {
                try
                {
                    string schemaTable = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SEARCHFORM";
                    string schemaQueries = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "RECENT_QUERY";

                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        cmd.CommandType = CommandType.Text;
                        // Restricts to forms derived from originalSfId that belong to the given
                        // user; the LEFT JOIN to RECENT_QUERY adds no filter.
                        cmd.CommandText = "SELECT " + SELFORMCOLUMNS + " FROM "
                                            + schemaTable + " a LEFT JOIN " + schemaQueries
                                            + " b ON a.FORM_ID = b.FORM_ID"
                                            + " WHERE a.ORIGINAL_SF_ID = @ORIGINAL_SF_ID AND a.USER_ID = @USER_ID"
                                            + " ORDER BY a.FORM_ID DESC";
                        string originalParam = cmd.AddParameterIn("@ORIGINAL_SF_ID", DbType.Int32, originalSfId);
                        // user.Id.Value is read here, so user and its id must be set before the
                        // call.
                        cmd.AddParameterIn("@USER_ID", DbType.Int32, user.Id.Value);

                        using (IDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                form = BuildSearchForm(dr);
                                forms.Add(form);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while getting a SearchForm", e);
                    // The exception passes originalSfId where the other overloads pass a name.
                    throw new GetSearchFormByNameException(this, originalSfId, "");
                }
            }

            return forms;
        }


        /// <summary>
        /// Maps one row shaped by SELFORMCOLUMNS into a SearchForm, reading each column by its
        /// alias; ConvertValue supplies 0, "" or false for missing values. Used by every query in
        /// this class that selects SELFORMCOLUMNS.
        /// </summary>
        private static SearchForm BuildSearchForm(IDataReader reader) {
            SearchForm form = new SearchForm();
            form.ID = reader.ConvertValue<int>("id", 0);
            // Reads "USER_ID" in capitals although the alias is user_id; the other aliases are
            // read in the case they are written.
            form.UserID = reader.ConvertValue<int>("USER_ID", 0);
            form.User = reader.ConvertValue<string>("username", "");
            form.Name = reader.ConvertValue<string>("sfname", "");

            form.OriginalSfId = reader.ConvertValue<int>("origsfid", 0);
            form.Archive = reader.ConvertValue<string>("archive", "");
            form.HierarchyID = reader.ConvertValue<int>("hid", 0);
            form.RepositoryID = reader.ConvertValue<int>("repid", 0);

            string formType = reader.ConvertValue<string>("ftype", "");
            // The stored code (for example the value written by GetStringFormType) is turned back
            // into a FormType2.
            form.FormType = SearchForm.GetFormTypeFromString(formType);

            form.Description = reader.ConvertValue<string>("descr", "");
            form.HtmlSearchForm = reader.ConvertValue<string>("html", "");

            string controls = reader.ConvertValue<string>("xml", "");
            // Deserialized even when the column is empty; GetAllSearchForms and the merge helpers
            // skip this call for empty content.
            form.searchControls = SearchFormControls.deserialize(controls);

            form.Published = reader.ConvertValue<bool>("PUBLISHED", false);
            form.DisplayFirstDoc = reader.ConvertValue<bool>("show_first_doc", false);
            form.EnableEditingPK = reader.ConvertValue<bool>("editing_pk", false);
            form.InternalID = reader.ConvertValue<string>("internal_id", "");
            // The stored integer is cast straight to ResultModeType, so a NULL column gives the
            // enum value 0.
            form.ResultModeType = (ResultModeType)reader.ConvertValue<int>("result_mode_type", 0);
            form.GUID = reader.ConvertValue<int>("guid", 0);
            return form;
        }

        /// <summary>
        /// Obtiene las filas de una tabla de lookup, filtradas por el valor buscado
        /// </summary>
        public DataTable GetLookupTableRows(NorneniaUser currentUser, int repositoryId, string searchValue, int? maxCount)
        {
            // Returns at most limit rows of a lookup table, plus a MORE_ROWS flag when more exist;
            // every failure is logged and rethrown as GetLookupTableRowsException.
            try
            {
                // Repository metadata supplies the table name, its field list and the sort and
                // search properties used below.
                HierarchyCommon.Repository repository = GetHierarchyServices().GetRepository(repositoryId, false);
                // maxCount overrides the configured LookupLimit only when it has a value; the
                // query then asks for one extra row.
                int limit = maxCount.HasValue ? maxCount.Value : wpcommon.ConfigurationFileManager.LookupLimit;
                DataSet ds = new DataSet();

                using (NorneniaDBConnection conn = NorneniaConnect())
                {
                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        string columns = "";
                        // Every repository field other than SEQ_ID, PARENT_SEQ_ID and VALUE is
                        // appended with a leading comma, since those three are always selected
                        // first; names are quoted by the command.
                        foreach (HierarchyCommon.RepositoryField field in repository.repositoryFieldList)
                        {
                            if (field.ColumnName.ToUpper() != "SEQ_ID"
                                && field.ColumnName.ToUpper() != "PARENT_SEQ_ID"
                                && field.ColumnName.ToUpper() != "VALUE")
                            {
                                columns = columns + ", " + cmd.QuoteName(field.ColumnName);
                            }
                        }

                        // Default sort when the repository has no usable sort column.
                        string orderBy = " ORDER BY VALUE";
                        string sortColumn = "";
                        string sortDirection = "";
                        string containsSearch = "";
                        sortColumn = repository.ExtendedProperty.GetExtendedPropery(RepExtendedPropertyKeys.SortColumn);
                        sortColumn = string.IsNullOrEmpty(sortColumn) ? "" : sortColumn.ToUpper();
                        sortDirection = repository.ExtendedProperty.GetExtendedPropery(RepExtendedPropertyKeys.SortDirection);
                        sortDirection = string.IsNullOrEmpty(sortDirection) ? "" : sortDirection.ToUpper();
                        // The ContainsSearch property switches from "starts with" to "contains"
                        // matching.
                        containsSearch = repository.ExtendedProperty.GetExtendedPropery(RepExtendedPropertyKeys.ContainsSearch);

                        // búsqueda por "contiene" en lugar de "empieza por"
                        if ("TRUE".Equals(containsSearch, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Adds a leading wildcard once; together with the trailing % added to
                            // the parameter, "abc" is matched as "%abc%", and a value that already
                            // starts with % is left as it is.
                            if (!string.IsNullOrEmpty(searchValue) && !searchValue.StartsWith("%"))
                            {
                                searchValue = "%" + searchValue;
                            }
                        }

                        // The configured sort column is applied only if it names one of the
                        // repository's fields, compared in upper case, so an unknown name keeps
                        // ORDER BY VALUE.
                        foreach (HierarchyCommon.RepositoryField field in repository.repositoryFieldList)
                        {
                            if (field.ColumnName.ToUpper() == sortColumn)
                            {
                                orderBy = " ORDER BY " + sortColumn;
                                // Direction is appended only when it is ASC or DESC: SortColumn
                                // "name" with "desc" gives " ORDER BY NAME DESC", while a
                                // direction of "down" gives just " ORDER BY NAME".
                                if (!string.IsNullOrEmpty(sortDirection) && !string.IsNullOrEmpty(sortColumn)
                                    && (sortDirection == "ASC" || sortDirection == "DESC"))
                                {
                                    orderBy = orderBy + " " + sortDirection;
                                }
                                break;
                            }
                        }

                        string query = "";
                        string rowLimit = "";
                        // One row more than the limit is requested so the code can tell whether
                        // more rows exist: with limit 50, MSSQL gets "TOP 51" and Oracle "ROWNUM
                        // <= 51". Other database types get no limit clause.
                        if (dbType == DatabaseType.MSSQL)
                        {
                            rowLimit = "TOP " + (limit + 1).ToString();
                        }
                        else if (dbType.IsOracle())
                        {
                            rowLimit = "ROWNUM <= " + (limit + 1).ToString();
                        }

                        HierarchyModule.Services services = GetHierarchyServices();
                        // The VALUE column's data type decides whether the search parameter is
                        // sent as Unicode or ANSI text.
                        FieldType valueType = services.GetColumnDataType(repository.owner, repository.tableName, "VALUE");

                        // Without a search value every row is eligible; MSSQL uses "WHERE 1 = 1"
                        // so the same ORDER BY suffix fits both variants.
                        if (string.IsNullOrEmpty(searchValue))
                        {
                            if (dbType == DatabaseType.MSSQL)
                            {
                                query = "SELECT " + rowLimit + " SEQ_ID, PARENT_SEQ_ID, VALUE" + columns + " FROM " + repository.fullTableName + " WHERE 1 = 1" + orderBy;
                            }
                            else if (dbType.IsOracle())
                            {
                                query = "SELECT SEQ_ID, PARENT_SEQ_ID, VALUE" + columns + " FROM " + repository.fullTableName + " WHERE " + rowLimit + orderBy;
                            }
                        }
                        else
                        {
                            if (dbType == DatabaseType.MSSQL)
                            {
                                // The comparison uses UPPER on both sides, so matching ignores
                                // letter case.
                                query = "SELECT " + rowLimit + " SEQ_ID, PARENT_SEQ_ID, VALUE" + columns + " FROM " + repository.fullTableName + " WHERE UPPER(VALUE) LIKE UPPER(@SEARCH_VALUE)" + orderBy;
                            }
                            else if (dbType.IsOracle())
                            {
                                query = "SELECT SEQ_ID, PARENT_SEQ_ID, VALUE" + columns + " FROM " + repository.fullTableName + " WHERE UPPER(VALUE) LIKE UPPER(@SEARCH_VALUE) AND " + rowLimit + orderBy;
                            }
                        }

                        cmd.CommandText = query;
                        // The current user's context is set on this connection before the query
                        // runs, so the fill sees the data as that user.
                        workplace.AccessControlModule.AccessControlModule.Instance.SetCurrentUserContext(currentUser, conn, (IDbTransaction)null);

                        NorneniaDBDataAdapter adapter = new NorneniaDBDataAdapter(conn);
                        adapter.SelectCommand = cmd;
                        // The parameter is added only when the text uses @SEARCH_VALUE; its value
                        // always gets a trailing %, so "ab" finds values starting with "ab".
                        if (!string.IsNullOrEmpty(searchValue))
                        {
                            if (valueType == FieldType.NVarChar)
                            {
                                // NVarChar columns get a Unicode parameter, matching the column
                                // type.
                                string searchParam = adapter.SelectCommand.AddParameterIn("@SEARCH_VALUE", DbType.String, searchValue + "%");
                            }
                            else
                            {
                                // Every other VALUE type gets an ANSI string parameter.
                                string searchParam = adapter.SelectCommand.AddParameterIn("@SEARCH_VALUE", DbType.AnsiString, searchValue + "%");
                            }
                        }
                        // The adapter fills a table named "LOOKUP", which becomes ds.Tables[0]
                        // below.
                        int rows = adapter.Fill(ds, "LOOKUP");
                    }
                }

                if (ds.Tables.Count > 0)
                {
                    DataTable table = ds.Tables[0];
                    // se pide una fila de más para saber si hay más filas de las que se muestran
                    if (table.Rows.Count > limit)
                    {
                        // Drops the extra row requested above: with limit 50 and 51 rows, row 51
                        // is removed and MORE_ROWS is set, so callers see 50 rows and know there
                        // are more.
                        table.Rows[table.Rows.Count - 1].Delete();
                        // AcceptChanges removes the row marked as deleted, so Rows.Count matches
                        // what callers see.
                        table.AcceptChanges();
                        table.ExtendedProperties.Add("MORE_ROWS", true);
                    }
                    return table;
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Error while getting the rows of a lookup table", e);
                throw new GetLookupTableRowsException(this, repositoryId);
            }
            // Reached only when the fill produced no tables; errors never get here because the
            // catch rethrows.
            return null;
        }

        /// <summary>
        /// Obtiene las filas de una tabla de lookup que dependen del valor de un lookup padre
        /// </summary>
        public DataTable GetLookupTableRows(NorneniaUser currentUser, int repositoryID, string parentSeqId, string findValue, string parentValue, int parentRepositoryID, bool parentIsLookup, int? maxCount)
        {
            // Logs every argument at debug level before any work, including the parent value used
            // in the lookup below.
            log.Debug("GetLookupTableRows: repositoryID=" + repositoryID.ToString() + ", parentSeqId=" + parentSeqId + ", findValue=" + findValue
                + ", parentValue=" + parentValue + ", parentRepositoryID=" + parentRepositoryID.ToString()
                + ", parentIsLookup=" + (parentIsLookup ? "true" : "false"));

            using (NorneniaDBConnection conn = NorneniaConnect())
            {
                try
                {
                    string query = "";

                    // A parent SEQ_ID is resolved only for lookup parents that did not supply one;
                    // for other parents parentSeqId is used exactly as passed, even when null.
                    if (parentIsLookup)
                    {
                        if (parentSeqId == null || parentSeqId == "")
                        {
                            // A parent repository id of 0 or an unknown repository means
                            // parentValue is taken directly as the parent SEQ_ID.
                            if (parentRepositoryID != 0)
                            {
                                HierarchyCommon.Repository parentRepository = GetHierarchyServices().GetRepository(parentRepositoryID, false);
                                if (parentRepository != null)
                                {
                                    // Looks up the SEQ_ID of the parent row whose VALUE equals
                                    // parentValue exactly.
                                    query = "SELECT SEQ_ID FROM " + parentRepository.fullTableName + " WHERE VALUE = @VALUE";
                                    using (NorneniaDBCommand parentCmd = conn.CreateCommand((IDbTransaction)null, query))
                                    {
                                        parentCmd.AddParameterIn("VALUE", DbType.AnsiString, parentValue);
                                        object result = parentCmd.ExecuteScalar();
                                        // With no match, parentSeqId keeps its null or empty
                                        // value, so the child query below finds only rows whose
                                        // PARENT_SEQ_ID matches that.
                                        if (result != null && result != DBNull.Value)
                                        {
                                            parentSeqId = result.ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    parentSeqId = parentValue;
                                }
                            }
                            else
                            {
                                parentSeqId = parentValue;
                            }
                        }
                    }

                    // Metadata of the child repository, whose table holds the rows filtered by
                    // PARENT_SEQ_ID.
                    HierarchyCommon.Repository repository = GetHierarchyServices().GetRepository(repositoryID, false);
                    string columns = "";
                    foreach (HierarchyCommon.RepositoryField field in repository.repositoryFieldList)
                    {
                        if (field.ColumnName.ToUpper() != "SEQ_ID"
                            && field.ColumnName.ToUpper() != "PARENT_SEQ_ID"
                            && field.ColumnName.ToUpper() != "VALUE")
                        {
                            // Unlike the other overload, extra column names are appended without
                            // quoting.
                            columns = columns + ", " + field.ColumnName;
                        }
                    }

                    // Same sort rules as the other overload: the configured column applies only if
                    // it is a field of the repository, and only ASC or DESC is appended.
                    string orderBy = " ORDER BY VALUE";
                    string sortColumn = "";
                    string sortDirection = "";
                    sortColumn = repository.ExtendedProperty.GetExtendedPropery(RepExtendedPropertyKeys.SortColumn);
                    sortColumn = string.IsNullOrEmpty(sortColumn) ? "" : sortColumn.ToUpper();
                    sortDirection = repository.ExtendedProperty.GetExtendedPropery(RepExtendedPropertyKeys.SortDirection);
                    sortDirection = string.IsNullOrEmpty(sortDirection) ? "" : sortDirection.ToUpper();

                    foreach (HierarchyCommon.RepositoryField field in repository.repositoryFieldList)
                    {
                        if (field.ColumnName.ToUpper() == sortColumn)
                        {
                            orderBy = " ORDER BY " + sortColumn;
                            if (!string.IsNullOrEmpty(sortDirection) && !string.IsNullOrEmpty(sortColumn)
                                && (sortDirection == "ASC" || sortDirection == "DESC"))
                            {
                                orderBy = orderBy + " " + sortDirection;
                            }
                            break;
                        }
                    }

                    string topLimit = "";
                    string rownumLimit = "";
                    // Same limit rule as the other overload, with one extra row requested to
                    // detect more rows.
                    int limit = maxCount.HasValue ? maxCount.Value : wpcommon.ConfigurationFileManager.LookupLimit;
                    if (dbType == DatabaseType.MSSQL)
                    {
                        topLimit = "TOP " + (limit + 1).ToString();
                    }
                    else if (dbType.IsOracle())
                    {
                        // The Oracle limit carries its own " AND " so it can sit in front of the
                        // PARENT_SEQ_ID condition. Example with limit 50: "... WHERE ROWNUM <= 51
                        // AND PARENT_SEQ_ID = ...", while MSSQL gets "SELECT TOP 51 SEQ_ID, ...".
                        rownumLimit = "ROWNUM <= " + (limit + 1).ToString() + " AND ";
                    }

                    // Only null skips the filter; an empty findValue still adds the LIKE with the
                    // value "%", which matches every non-null VALUE. There is no "contains" option
                    // here, so matching is always "starts with".
                    if (findValue == null)
                    {
                        query = "SELECT " + topLimit + " SEQ_ID, VALUE" + columns + " FROM " + repository.fullTableName + " WHERE " + rownumLimit
                            + "PARENT_SEQ_ID = @PARENT_SEQ_ID" + orderBy;
                    }
                    else
                    {
                        query = "SELECT " + topLimit + " SEQ_ID, VALUE" + columns + " FROM " + repository.fullTableName + " WHERE " + rownumLimit
                            + "PARENT_SEQ_ID = @PARENT_SEQ_ID AND UPPER(VALUE) LIKE UPPER(@FIND_VALUE)" + orderBy;
                    }
                    log.Debug("GetLookupTableRows query: '" + query + "'");

                    DataSet ds = new DataSet();
                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null, query))
                    {
                        // The user context is applied before the command runs so the child rows
                        // are filtered for that user.
                        workplace.AccessControlModule.AccessControlModule.Instance.SetCurrentUserContext(currentUser, conn, (IDbTransaction)null);
                        cmd.AddParameterIn("PARENT_SEQ_ID", DbType.AnsiString, parentSeqId);
                        if (findValue != null)
                        {
                            // The trailing % makes the search "starts with"; UPPER in the SQL
                            // makes it ignore case.
                            cmd.AddParameterIn("FIND_VALUE", DbType.AnsiString, findValue + "%");
                        }
                        NorneniaDBDataAdapter adapter = new NorneniaDBDataAdapter(conn);
                        adapter.SelectCommand = cmd;
                        int rows = adapter.Fill(ds, "LOOKUP");
                    }

                    if (ds.Tables.Count > 0)
                    {
                        DataTable table = ds.Tables[0];
                        // se pide una fila de más para saber si hay más filas de las que se muestran
                        if (table.Rows.Count > limit)
                        {
                            // Same trimming as the other overload: the extra row is removed,
                            // AcceptChanges applies the removal, and MORE_ROWS is set.
                            table.Rows[table.Rows.Count - 1].Delete();
                            table.AcceptChanges();
                            table.ExtendedProperties.Add("MORE_ROWS", true);
                        }
                        return table;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while getting the rows of a child lookup table", e);
                    // The exception carries parentSeqId after resolution, which can differ from
                    // the value passed in.
                    throw new GetLookupTableRowsParentException(this, repositoryID, parentSeqId);
                }
            }
            return null;
        }

        /// <summary>
        /// Each call asks HierarchyModule for its services again rather than keeping them on this
        /// instance.
        /// </summary>
        private HierarchyModule.Services GetHierarchyServices()
        {
            return HierarchyModule.HierarchyModule.GetServices();
        }

        /// <summary>
        /// Accepts only letters, digits, underscore, dot, comma and whitespace: "NAME DESC" passes,
        /// while "NAME;X" or "NAME)" fails and the caller falls back to a.NAME.
        /// </summary>
        private static bool IsSafeOrderBy(string orderBy)
        {
            return Regex.IsMatch(orderBy, @"^[A-Za-z0-9_.,\s]+$");
        }

        /// <summary>
        /// Prepara el comando que obtiene los formularios de un usuario de un tipo dado
        /// </summary>
        public void CmdGetSearchFormList(NorneniaDBCommand cmd, string orderBy)
        {
            // Empty or rejected orderBy falls back to a.NAME; otherwise "a." is prefixed once, so
            // "NAME DESC" becomes "a.NAME DESC", but "NAME, DESCRIPTION" becomes "a.NAME,
            // DESCRIPTION" with only the first column prefixed.
            if (string.IsNullOrEmpty(orderBy) || !IsSafeOrderBy(orderBy))
            {
                orderBy = "a.NAME";
            }
            else if (!orderBy.StartsWith("a."))
            {
                orderBy = "a." + orderBy;
            }

            // Only prepares the command; the caller executes it and supplies the connection.
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = string.Format(
                "SELECT a.FORM_ID, a.USER_ID, a.NAME, a.DESCRIPTION, a.FORM_TYPE, a.PUBLISHED, a.INTERNAL_ID, a.GUID " +
                "FROM {0}SEARCHFORM a WHERE a.USER_ID = @USER_ID AND a.FORM_TYPE = @FORM_TYPE ORDER BY {1}",
                wpcommon.ConfigurationFileManager.NorneniaDbSchema, orderBy);
            // Both parameters are declared by type with no value, so the caller must set USER_ID
            // and FORM_TYPE before executing.
            string userParam = cmd.AddParameterInType("USER_ID", DbType.Int32);
            string formTypeParam = cmd.AddParameterInType("FORM_TYPE", DbType.AnsiString);
        }

        /// <summary>
        /// Prepara el comando que obtiene los formularios publicados asignados a un usuario o a sus grupos
        /// </summary>
        public void CmdGetPublicSearchForms(NorneniaDBCommand cmd, string orderBy)
        {
            // Same orderBy handling as CmdGetSearchFormList.
            if (string.IsNullOrEmpty(orderBy) || !IsSafeOrderBy(orderBy))
            {
                orderBy = "a.NAME";
            }
            else if (!orderBy.StartsWith("a."))
            {
                orderBy = "a." + orderBy;
            }

            cmd.CommandType = CommandType.Text;
            // Published forms of the tenant that have an assignment row whose USER_OR_GORUP_ID
            // equals the single @USER_ID value; no form-type filter is applied here.
            cmd.CommandText = string.Format(
                "SELECT a.FORM_ID, a.USER_ID, a.NAME, a.DESCRIPTION, a.FORM_TYPE, a.PUBLISHED, a.INTERNAL_ID, a.GUID " +
                "FROM {0}SEARCHFORM a WHERE a.PUBLISHED = 1 AND a.TENANT_ID = @TENANT_ID " +
                "AND a.FORM_ID IN (SELECT b.FORM_ID FROM {0}SEARCHFORM_USERGROUP b WHERE b.USER_OR_GORUP_ID = @USER_ID) " +
                "ORDER BY {1}",
                wpcommon.ConfigurationFileManager.NorneniaDbSchema, orderBy);
            // TENANT_ID and USER_ID are declared without values; the caller fills them in before
            // executing.
            cmd.AddParameterInType("TENANT_ID", DbType.Int32);
            string userParam = cmd.AddParameterInType("USER_ID", DbType.Int32);
        }

        /// <summary>
        /// Prepara el comando que obtiene los formularios publicados de un tipo dado que no están asignados a un usuario
        /// </summary>
        public void CmdGetHiddenPublicSearchForms(NorneniaDBCommand cmd, string orderBy)
        {
            // Same orderBy handling as the other command builders.
            if (string.IsNullOrEmpty(orderBy) || !IsSafeOrderBy(orderBy))
            {
                orderBy = "a.NAME";
            }
            else if (!orderBy.StartsWith("a."))
            {
                orderBy = "a." + orderBy;
            }

            cmd.CommandType = CommandType.Text;
            // The complement of CmdGetPublicSearchForms for one form type: published forms of the
            // tenant that have no assignment row for @USER_ID.
            cmd.CommandText = string.Format(
                "SELECT a.FORM_ID, a.USER_ID, a.NAME, a.DESCRIPTION, a.FORM_TYPE, a.PUBLISHED, a.INTERNAL_ID, a.GUID " +
                "FROM {0}SEARCHFORM a WHERE a.PUBLISHED = 1 AND a.TENANT_ID = @TENANT_ID " +
                "AND a.FORM_ID NOT IN (SELECT b.FORM_ID FROM {0}SEARCHFORM_USERGROUP b WHERE b.USER_OR_GORUP_ID = @USER_ID) " +
                "AND a.FORM_TYPE = @FORM_TYPE ORDER BY {1}",
                wpcommon.ConfigurationFileManager.NorneniaDbSchema, orderBy);
            // Three typed parameters with no values, which the caller must fill before executing.
            string tenantParam = cmd.AddParameterInType("TENANT_ID", DbType.Int32);
            string userParam = cmd.AddParameterInType("USER_ID", DbType.Int32);
            string formTypeParam = cmd.AddParameterInType("FORM_TYPE", DbType.AnsiString);
        }

        /// <summary>
        /// Obtiene todos los formularios de la tabla de formularios
        /// </summary>
        /// <returns></returns>
        public SearchBoxCommon.SearchFormList GetAllSearchForms(NorneniaDBConnection con, IDbTransaction trans, string schema)
        {
            // Returns every row of SEARCHFORM in the given schema, read inside the caller's
            // transaction; an empty table gives an empty list.
            SearchBoxCommon.SearchFormList forms = new SearchBoxCommon.SearchFormList();

            // SELECT * means every column read below by name must exist in SEARCHFORM, or
            // GetOrdinal throws.
            string selectStatement = string.Format(@"select * from {0}SEARCHFORM", schema);

            // Empty filter dictionary, as the statement has no WHERE clause.
            Dictionary<string, object> where = new Dictionary<string, object>();

            using (NorneniaDBCommand cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, selectStatement, where))
            {
                using (IDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SearchForm searchForm = new SearchForm();
                        // Each column is checked for NULL before converting, with 0 or "" as the
                        // fallback.
                        searchForm.ID = !dr.IsDBNull(dr.GetOrdinal("FORM_ID")) ? Convert.ToInt32(dr["FORM_ID"]) : 0;
                        searchForm.UserID = dr.IsDBNull(dr.GetOrdinal("USER_ID")) ? 0 : Convert.ToInt32(dr["USER_ID"]);
                        searchForm.User = dr.IsDBNull(dr.GetOrdinal("USERNAME")) ? "" : Convert.ToString(dr["USERNAME"]);
                        searchForm.Name = dr.IsDBNull(dr.GetOrdinal("NAME")) ? "" : Convert.ToString(dr["NAME"]);
                        searchForm.Archive = dr.IsDBNull(dr.GetOrdinal("ARCHIVE")) ? "" : Convert.ToString(dr["ARCHIVE"]);
                        searchForm.HierarchyID = dr.IsDBNull(dr.GetOrdinal("HIERARCHY_ID")) ? 0 : Convert.ToInt32(dr["HIERARCHY_ID"]);
                        searchForm.RepositoryID = dr.IsDBNull(dr.GetOrdinal("REPOSITORY_ID")) ? 0 : Convert.ToInt32(dr["REPOSITORY_ID"]);
                        string formType = dr.IsDBNull(dr.GetOrdinal("FORM_TYPE")) ? "" : Convert.ToString(dr["FORM_TYPE"]);
                        searchForm.FormType = SearchForm.GetFormTypeFromString(formType);
                        searchForm.Description = dr.IsDBNull(dr.GetOrdinal("DESCRIPTION")) ? "" : Convert.ToString(dr["DESCRIPTION"]);
                        searchForm.HtmlSearchForm = dr.IsDBNull(dr.GetOrdinal("HTML")) ? "" : dr["HTML"].ToString();
                        // PUBLISHED and SHOW_FIRST_DOC are converted without a NULL check, so a
                        // NULL there throws.
                        searchForm.Published = Convert.ToBoolean(dr["PUBLISHED"]);
                        searchForm.DisplayFirstDoc = Convert.ToBoolean(dr["SHOW_FIRST_DOC"]);
                        string controls = dr.IsDBNull(dr.GetOrdinal("SEARCHFORM_CONTENT")) ? "" : dr["SEARCHFORM_CONTENT"].ToString();
                        // Empty content skips deserialization and leaves searchControls as the new
                        // SearchForm set it.
                        if (controls != "")
                        {
                            searchForm.searchControls = SearchFormControls.deserialize(controls);
                        }
                        // ComponentID falls back to the FORM_ID text: COMPONENT_ID NULL with
                        // FORM_ID 42 gives "42"; if both are NULL it is "".
                        searchForm.ComponentID = dr.IsDBNull(dr.GetOrdinal("COMPONENT_ID")) ?
                            (dr.IsDBNull(dr.GetOrdinal("FORM_ID")) ? "" : Convert.ToString(dr["FORM_ID"]))
                            : Convert.ToString(dr["COMPONENT_ID"]);
                        searchForm.InternalID = dr.IsDBNull(dr.GetOrdinal("INTERNAL_ID")) ? "" : Convert.ToString(dr["INTERNAL_ID"]);
                        searchForm.GUID = dr.IsDBNull(dr.GetOrdinal("GUID")) ? 0 : Convert.ToInt32(dr["GUID"]);
                        forms.Add(searchForm);
                    }
                    dr.Close();
                }
            }

            return forms;
        }

        /// <summary>
        /// Especifico para traer los posibles formularios a mezclar con el actual.
        /// Deben de ser mismo repoID y mismo formType.
        /// </summary>
        /// <returns></returns>
        private SearchBoxCommon.SearchFormList GetSearchFormForLookups(NorneniaDBConnection con, IDbTransaction trans, string schema, SearchForm searchForm)
        {
            // Candidates for merging with an incoming repository-bound form: rows with the same
            // REPOSITORY_ID and form-type code, read inside the caller's transaction.
            SearchBoxCommon.SearchFormList forms = new SearchBoxCommon.SearchFormList();

            string selectStatement = string.Format(@"select * from {0}SEARCHFORM where REPOSITORY_ID = @REPOSITORY_ID and FORM_TYPE = @FORM_TYPE",schema);

            // Filter values matching the @REPOSITORY_ID and @FORM_TYPE placeholders in the text.
            Dictionary<string, object> where = new Dictionary<string, object>();
            where.Add("REPOSITORY_ID", searchForm.RepositoryID);            
            where.Add("FORM_TYPE", SearchForm.GetStringFormType(searchForm.FormType));            

            using (NorneniaDBCommand cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, selectStatement, where))
            {
                using (IDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SearchForm SearchForm = new SearchForm();
                        // Column mapping is the same as in GetAllSearchForms, including the
                        // COMPONENT_ID fallback to FORM_ID.
                        SearchForm.ID = !dr.IsDBNull(dr.GetOrdinal("FORM_ID")) ? Convert.ToInt32(dr["FORM_ID"]) : 0;
                        SearchForm.UserID = dr.IsDBNull(dr.GetOrdinal("USER_ID")) ? 0 : Convert.ToInt32(dr["USER_ID"]);
                        SearchForm.User = dr.IsDBNull(dr.GetOrdinal("USERNAME")) ? "" : Convert.ToString(dr["USERNAME"]);
                        SearchForm.Name = dr.IsDBNull(dr.GetOrdinal("NAME")) ? "" : Convert.ToString(dr["NAME"]);
                        SearchForm.Archive = dr.IsDBNull(dr.GetOrdinal("ARCHIVE")) ? "" : Convert.ToString(dr["ARCHIVE"]);
                        SearchForm.HierarchyID = dr.IsDBNull(dr.GetOrdinal("HIERARCHY_ID")) ? 0 : Convert.ToInt32(dr["HIERARCHY_ID"]);
                        SearchForm.RepositoryID = dr.IsDBNull(dr.GetOrdinal("REPOSITORY_ID")) ? 0 : Convert.ToInt32(dr["REPOSITORY_ID"]);
                        string formType = dr.IsDBNull(dr.GetOrdinal("FORM_TYPE")) ? "" : Convert.ToString(dr["FORM_TYPE"]);
                        SearchForm.FormType = SearchForm.GetFormTypeFromString(formType);
                        SearchForm.Description = dr.IsDBNull(dr.GetOrdinal("DESCRIPTION")) ? "" : Convert.ToString(dr["DESCRIPTION"]);
                        SearchForm.HtmlSearchForm = dr.IsDBNull(dr.GetOrdinal("HTML")) ? "" : dr["HTML"].ToString();
                        SearchForm.Published = Convert.ToBoolean(dr["PUBLISHED"]);
                        SearchForm.DisplayFirstDoc = Convert.ToBoolean(dr["SHOW_FIRST_DOC"]);
                        string controls = dr.IsDBNull(dr.GetOrdinal("SEARCHFORM_CONTENT")) ? "" : dr["SEARCHFORM_CONTENT"].ToString();
                        if (controls != "")
                        {
                            SearchForm.searchControls = SearchFormControls.deserialize(controls);
                        }
                        SearchForm.ComponentID = dr.IsDBNull(dr.GetOrdinal("COMPONENT_ID")) ?
                            (dr.IsDBNull(dr.GetOrdinal("FORM_ID")) ? "" : Convert.ToString(dr["FORM_ID"]))
                            : Convert.ToString(dr["COMPONENT_ID"]);
                        SearchForm.InternalID = dr.IsDBNull(dr.GetOrdinal("INTERNAL_ID")) ? "" : Convert.ToString(dr["INTERNAL_ID"]);
                        SearchForm.GUID = dr.IsDBNull(dr.GetOrdinal("GUID")) ? 0 : Convert.ToInt32(dr["GUID"]);
                        forms.Add(SearchForm);
                    }
                    dr.Close();
                }
            }

            return forms;
        }

        /// <summary>
        /// Especifico para traer los posibles formularios a mezclar con el actual.
        /// Deben de ser mismo hierarchyID, mismo formType y mismo InternalID.
        /// </summary>
        /// <returns></returns>
        private SearchBoxCommon.SearchFormList GetSearchFormForSearchTasks(NorneniaDBConnection con, IDbTransaction trans, string schema, SearchForm searchForm)
        {
            // Candidates for merging an incoming search task: same HIERARCHY_ID, form-type code
            // and INTERNAL_ID, read inside the caller's transaction.
            SearchBoxCommon.SearchFormList forms = new SearchBoxCommon.SearchFormList();

            string selectStatement = string.Format(@"select * from {0}SEARCHFORM where HIERARCHY_ID = @HIERARCHY_ID and FORM_TYPE = @FORM_TYPE and INTERNAL_ID = @INTERNAL_ID",schema);

            // The three filter values match the placeholders; INTERNAL_ID is compared as stored
            // here, unlike the UPPER comparison in ExistsForm(con, ...).
            Dictionary<string, object> where = new Dictionary<string, object>();
            where.Add("HIERARCHY_ID", searchForm.HierarchyID);            
            where.Add("FORM_TYPE", SearchForm.GetStringFormType(searchForm.FormType));
            where.Add("INTERNAL_ID", searchForm.InternalID);

            using (NorneniaDBCommand cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, selectStatement, where))
            {
                using (IDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SearchForm SearchForm = new SearchForm();
                        // Same row mapping as the other two SELECT * readers.
                        SearchForm.ID = !dr.IsDBNull(dr.GetOrdinal("FORM_ID")) ? Convert.ToInt32(dr["FORM_ID"]) : 0;
                        SearchForm.UserID = dr.IsDBNull(dr.GetOrdinal("USER_ID")) ? 0 : Convert.ToInt32(dr["USER_ID"]);
                        SearchForm.User = dr.IsDBNull(dr.GetOrdinal("USERNAME")) ? "" : Convert.ToString(dr["USERNAME"]);
                        SearchForm.Name = dr.IsDBNull(dr.GetOrdinal("NAME")) ? "" : Convert.ToString(dr["NAME"]);
                        SearchForm.Archive = dr.IsDBNull(dr.GetOrdinal("ARCHIVE")) ? "" : Convert.ToString(dr["ARCHIVE"]);
                        SearchForm.HierarchyID = dr.IsDBNull(dr.GetOrdinal("HIERARCHY_ID")) ? 0 : Convert.ToInt32(dr["HIERARCHY_ID"]);
                        SearchForm.RepositoryID = dr.IsDBNull(dr.GetOrdinal("REPOSITORY_ID")) ? 0 : Convert.ToInt32(dr["REPOSITORY_ID"]);
                        string formType = dr.IsDBNull(dr.GetOrdinal("FORM_TYPE")) ? "" : Convert.ToString(dr["FORM_TYPE"]);
                        SearchForm.FormType = SearchForm.GetFormTypeFromString(formType);
                        SearchForm.Description = dr.IsDBNull(dr.GetOrdinal("DESCRIPTION")) ? "" : Convert.ToString(dr["DESCRIPTION"]);
                        SearchForm.HtmlSearchForm = dr.IsDBNull(dr.GetOrdinal("HTML")) ? "" : dr["HTML"].ToString();
                        SearchForm.Published = Convert.ToBoolean(dr["PUBLISHED"]);
                        SearchForm.DisplayFirstDoc = Convert.ToBoolean(dr["SHOW_FIRST_DOC"]);
                        string controls = dr.IsDBNull(dr.GetOrdinal("SEARCHFORM_CONTENT")) ? "" : dr["SEARCHFORM_CONTENT"].ToString();
                        if (controls != "")
                        {
                            SearchForm.searchControls = SearchFormControls.deserialize(controls);
                        }
                        SearchForm.ComponentID = dr.IsDBNull(dr.GetOrdinal("COMPONENT_ID")) ?
                            (dr.IsDBNull(dr.GetOrdinal("FORM_ID")) ? "" : Convert.ToString(dr["FORM_ID"]))
                            : Convert.ToString(dr["COMPONENT_ID"]);
                        SearchForm.InternalID = dr.IsDBNull(dr.GetOrdinal("INTERNAL_ID")) ? "" : Convert.ToString(dr["INTERNAL_ID"]);
                        SearchForm.GUID = dr.IsDBNull(dr.GetOrdinal("GUID")) ? 0 : Convert.ToInt32(dr["GUID"]);
                        forms.Add(SearchForm);
                    }
                    dr.Close();
                }
            }

            return forms;
        }

        /// <summary>
        /// Método que recibe un formulario publicado de otra máquina del que sólo le mandan la parte necesaria (Sin formControls, etc)
        /// Si ya existe un formulario habilitado para ese hierarchy-repositorio, SE MEZCLA EL FORMULARIO.
        /// Si no existe habilitado en el local, se guardará como publicado mostrando sólo los botones de buscar y limpiar.
        /// </summary>
        /// <param name="searchForm"></param>
        public void ImportSearchForm(NorneniaDBConnection con, IDbTransaction trans, string schema, SearchForm searchForm)
        {
            //indica que el formulario recibido ya está en la tabla de form y no hay que añadirlo.
            bool alreadyInForms = false;
            // Set only when exactly one local candidate is found; it supplies the id, owner and
            // extra controls for the merge.
            SearchForm existingSearchform = null;
            // Decides between merging into existingSearchform and the insert path below.
            bool hayQueMezclarLosFormularios = false;

            /*
            RECUERDA QUE EL INFORMATION_ID ES IGUAL PARA TODOS Y QUE TE DICE LO SIGUIENTE : 
             * Tipo de formulario
             * Hierarchy- Repositorio
             * Que haya sido generado por el mismo SYSADMIN
            */

            foreach (SearchFormControl3 control in searchForm.searchControls.searchFormControls)
            {
                // Controls with levelID 0 are left alone, and so are controls whose level did not
                // change. The incoming form's searchControls and its list must be non-null, since
                // they are used without a check.
                if (control.levelID != 0)
                {
                    //si es de libros, HierarchyID = RepositoryID. Si es de documentos, un control cualquiera tendrá HierarchyID = RepositoryID
                    //si es diferente ese levelID es de algún hijo del documento, así que hay que cambiárselo
                    if (control.levelID != control.oldLevelID)
                    {
                        // Renames HTML element ids from the old level to the new one. Example: old
                        // level 7, new level 12, caption "Title": ID="7_TAB_Title" becomes
                        // ID="REPFORM_12_TAB_Title", and once every REPFORM_ prefix is stripped in
                        // the next step it ends as ID="12_TAB_Title".
                        searchForm.HtmlSearchForm = searchForm.HtmlSearchForm
                        .Replace(string.Format("ID=\"{0}_TAB_{1}\"", control.oldLevelID, control.caption), string.Format("ID=\"{0}_TAB_{1}\"", "REPFORM_" + control.levelID.ToString(), control.caption))
                        .Replace(string.Format("ID=\"{0}_TAB_{1}\"", control.oldLevelID, control.columnName), string.Format("ID=\"{0}_TAB_{1}\"", "REPFORM_" + control.levelID.ToString(), control.columnName));
                    }
                }
            }

            /* en el HTML de los DOCUMENTOS FORMS está el prefijo "REPFORM_" cuando hay un control que pertenece al mismo
             * repositorio pero a una entidad distinta.
             * En este paso hay que borrar ese prefijo para tenerlo mergeado con el otro html con el que tiene que compararse
             * porque ese html no lo tiene. Estas cosas pasan cuando tienes un nivel superior al definido en la tabla de documentos
             */
            searchForm.HtmlSearchForm = searchForm.HtmlSearchForm.Replace("REPFORM_", "");

            //si el form que está en local es un form recibido desde otro el hierarchyid o repositoryid de ambos difiere (se regeneran -> solo está en comun el ruleid)
            //Así que se saca el mismo tipo de formulario asociado a una raiz de repositorio o de jerarquía, y el mismo information id de entre
            //todos los formularios que tenga el local y se explora si alguno machea con el que se recibe
            if (searchForm.RepositoryID != 0)
            {
                // The repository-bound types are matched by repository and type; a merge happens
                // only with exactly one match, while zero or several matches fall through to the
                // insert path.
                if (searchForm.FormType == FormType2.Repository
                    || searchForm.FormType == FormType2.SearchForm
                    || searchForm.FormType == FormType2.Spatial
                    || searchForm.FormType == FormType2.Lookup)
                {
                    SearchBoxCommon.SearchFormList forms = GetSearchFormForLookups(con, trans, schema, searchForm);

                    if (forms != null)
                    {
                        if (forms.Count == 1)
                        {
                            existingSearchform = forms[0];
                            hayQueMezclarLosFormularios = true;
                        }
                    }
                }
            }
            else if (searchForm.HierarchyID != 0)
            {
                // A plain search task bound only to a hierarchy is logged and never merged or
                // inserted.
                if (searchForm.FormType == FormType2.SearchTask)
                {
                    Logger.Log.WarnFormat(
                        "Trying to import a formulary of type '{0}' (rule '{1}') when we should have imported one of type {3} ('{2}'). This means that the rule has changed to a lookup version and the old formulary is not being withdrawn",
                        searchForm.Name, searchForm.InternalID, FormType2.SearchTaskForLookup, FormType2.SearchTask);

                    // A plain search task that only has a hierarchy is never imported. Setting
                    // alreadyInForms skips the insert below.
                    alreadyInForms = true; hayQueMezclarLosFormularios = false;
                }
                else
                {
                    // Any other hierarchy-bound type is matched by hierarchy, type and InternalID,
                    // again requiring exactly one match.
                    SearchBoxCommon.SearchFormList forms = GetSearchFormForSearchTasks(con, trans, schema, searchForm);

                    if (forms != null)
                    {
                        if (forms.Count == 1)
                        {
                            existingSearchform = forms[0];
                            hayQueMezclarLosFormularios = true;
                        }
                    }
                }
            }

            // Merge path: the incoming form takes over the id and owner of the local one, gains
            // the local controls that belong to other entities, and then updates that row.
            if (hayQueMezclarLosFormularios) //se tiene un formulario en el segundo local y uno en el primero y se hace un merge
            {
                alreadyInForms = true;

                //del formulario que ya está en la tabla, se añaden al que viene los FormControls
                //cuya entidad no es la del formulario existente.

                //hay que sacarle el ID al formulario que ya está en la tabla para poder actualizarlo con el merge.
                searchForm.ID = existingSearchform.ID;
                // The local owner is kept, so a merge never changes the owner of an existing form.
                searchForm.UserID = existingSearchform.UserID;

                // Each local control's repository field is looked up in the caller's transaction;
                // controls whose field is not found are dropped from the merge.
                foreach (SearchFormControl3 control in existingSearchform.searchControls.searchFormControls)
                {
                    HierarchyCommon.RepositoryField repField = GetHierarchyServices().GetRepositoryField(con, trans, schema,
                        control.repositoryFieldID);

                    if (repField != null)
                    {
                        //si el id de la entidad ya está contenido en otro control, no añado el control dado
                        if (repField.ComponentID != existingSearchform.ComponentID)
                        {
                            // Only controls whose field belongs to a different component than the
                            // existing form are added; controls of the form's own component come
                            // from the incoming form.
                            searchForm.searchControls.searchFormControls.Add(control);
                        }
                    }
                }

                // Order of writes: row fields first, then HTML, then controls together with HTML
                // again. beginTrans is false so the caller's transaction is neither committed nor
                // replaced.
                UpdateSearchForm(con, trans, schema, searchForm);
                UpdateHTMLSearchForm(con, trans, schema, searchForm.ID, searchForm.HtmlSearchForm);
                SaveSearchFormControls(con, trans, schema, searchForm, false);

            }

            // Insert path, used when nothing was merged and the form is not a hierarchy-only
            // search task.
            if (!alreadyInForms)
            {
                // A form is inserted only if no local form has the same InternalID, compared
                // without regard to case; otherwise warnings are logged and nothing is written.
                if (!ExistsForm(con, trans, schema, searchForm.InternalID))
                {
                    // guardar
                    searchForm.ID = SaveSearchForm(con, trans, schema, searchForm);
                }
                else
                {
                    Logger.Log.WarnFormat("There is already a SearchForm of type '{0}' (rule '{1}') in the local DB. Will not import it.", searchForm.Name, searchForm.InternalID);
                    Logger.Log.Warn("\t This does not matter if the reason is that there were several search forms of old \"searchform-user pairs\", but it can indicate an error otherwise");
                }
            }
        }

        /// <summary>
        /// Indica si en el local hay ya un form con el mismo InternalID.
        /// </summary>
        public bool ExistsForm(NorneniaDBConnection con, IDbTransaction trans, string schema, string internalID)
        {
            // Both sides are upper-cased, so "ab-1" matches a stored "AB-1"; a null internalID
            // throws on ToUpper before the query runs.
            object res = con.ExecuteTypedScalar(trans,
                string.Format(@"select count(*) from {0}SEARCHFORM where UPPER(INTERNAL_ID)=@INTERNAL_ID", schema),
                "@INTERNAL_ID", DbType.AnsiString, internalID.ToUpper());
            int resultado = Convert.ToInt32(res);

            // Any count above 0 means the InternalID is already used.
            if (resultado == 0) { return false; } else { return true; }
        }

        /// <summary>
        /// Method that gets all a list of all FormsGroups
        /// </summary>
        public UserFormAssignments GetFormsAssignmentsToGroups()
        {
            // Reads every row of SEARCHFORM_USERGROUP into a collection keyed by AUX_ID, on the
            // configured connection and with no transaction.
            UserFormAssignments formsGroups = new UserFormAssignments();

            using (var conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                // select
                using (IDataReader reader = conn.ExecuteSelect((IDbTransaction)null,
                    String.Format(@"SELECT * from {0}SEARCHFORM_USERGROUP", wpcommon.ConfigurationFileManager.NorneniaDbSchema)))
                {
                    UserFormAssignment formGroup = null;

                    while (reader.Read())
                    {
                        formGroup = new UserFormAssignment();
                        // A NULL AUX_ID is read as 0 and becomes the key, so every such row lands
                        // on key 0.
                        formGroup.ID = reader.IsDBNull(reader.GetOrdinal("AUX_ID")) ? 0 : Convert.ToInt32(reader["AUX_ID"]);
                        formGroup.FormID = reader.IsDBNull(reader.GetOrdinal("FORM_ID")) ? 0 : Convert.ToInt32(reader["FORM_ID"]);
                        formGroup.UserID = reader.IsDBNull(reader.GetOrdinal("USER_ID")) ? 0 : Convert.ToInt32(reader["USER_ID"]);
                        formGroup.GroupID = reader.IsDBNull(reader.GetOrdinal("GROUP_ID")) ? 0 : Convert.ToInt32(reader["GROUP_ID"]);
                        // Same COMPONENT_ID fallback to the FORM_ID text as the SEARCHFORM
                        // readers.
                        formGroup.ComponentID = reader.IsDBNull(reader.GetOrdinal("COMPONENT_ID"))
                            ? (reader.IsDBNull(reader.GetOrdinal("FORM_ID")) ? "" : Convert.ToString(reader["FORM_ID"]))
                            : Convert.ToString(reader["COMPONENT_ID"]);
                        formGroup.InternalID = reader.IsDBNull(reader.GetOrdinal("INTERNAL_ID")) ? "" : Convert.ToString(reader["INTERNAL_ID"]);
                        // The key is the assignment's own AUX_ID, not the form id, so one form can
                        // appear under several keys.
                        formsGroups.Add(formGroup.ID, formGroup);
                    }
                }
            }

            return formsGroups;
        }

        /// <summary>
        /// Elimina la localización de la entidad
        /// </summary>
        /// <param name="GUID"></param>
        public void DeleteItemLocalization(int GUID)
        {
            // Deletes one localization entry by id on its own connection with no transaction, so
            // it is committed at once.
            using (var con = NorneniaConnect())
            {
                using (var cmd = con.CreateCommand((IDbTransaction)null))
                {
                    cmd.CommandType = CommandType.Text;
                    // Matches HiP_ITEMLOC rows on ITEMLOC_ID; an id with no row deletes nothing
                    // and raises no error.
                    cmd.CommandText = String.Format(@"DELETE FROM {0}HiP_ITEMLOC WHERE ITEMLOC_ID=@GUID", wpcommon.ConfigurationFileManager.NorneniaDbSchema);
                    string param = cmd.AddParameterIn("@GUID", DbType.Int32, GUID);
                    int res = cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Elimina las queries guardadas del formulario
        /// </summary>
        /// <param name="sfId"></param>
        public void DeleteSavedQueriesAndFormsForHidden(int sfId)
        {
            // Removes only the RECENT_QUERY rows of the form; the SEARCHFORM row itself is not
            // touched.
            using (var con = NorneniaConnect())
            {
                using (NorneniaDBCommand cmd = con.CreateCommand((IDbTransaction)null))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = String.Format(@"delete from {0}RECENT_QUERY WHERE FORM_ID=@FORM_ID", wpcommon.ConfigurationFileManager.NorneniaDbSchema);
                    string param = cmd.AddParameterIn("@FORM_ID", DbType.Int32, sfId);
                    int res = cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Method that save the assignment of a form to users/groups
        /// </summary>
        /// <param name="fg">fg contains the assignment information</param>
        private int InsertOnFormGroup(NorneniaDBConnection con, IDbTransaction trans, string schema, UserFormAssignment fg)
        {
            // Builds one assignment row; a zero user or group id is stored as NULL, so an
            // assignment normally sets only one of the two.
            Dictionary<string, object> values = new Dictionary<string, object>();

            values.Add("FORM_ID", fg.FormID);
            if (fg.UserID == 0)
            {
                values.Add("USER_ID", DBNull.Value);
            }
            else
            {
                values.Add("USER_ID", fg.UserID);
            }
            if (fg.GroupID == 0)
            {
                values.Add("GROUP_ID", DBNull.Value);
            }
            else
            {
                values.Add("GROUP_ID", fg.GroupID);
            }

            // The insert runs in the caller's transaction; the generated id is then read back by
            // appending database-specific text to the command.
            using (var insertCmd = con.CreateInsert(trans, string.Format("{0}SEARCHFORM_USERGROUP", schema), values))
            {
                using (var cmd = insertCmd.CreateCommand())
                {
                    // MSSQL and unlisted types append "SELECT SCOPE_IDENTITY()"; Oracle, Postgres
                    // and MySql use "returning AUX_ID into @AUX_ID"; Unknown and SQLite append
                    // nothing.
                    switch (con.TypeOfDb)
                    {
                        case DatabaseType.MSSQL:
                            cmd.CommandText += "; SELECT SCOPE_IDENTITY()";
                            break;

                        case DatabaseType.Oracle:
                        case DatabaseType.Postgres:
                        case DatabaseType.MySql:
                            cmd.CommandText += " returning AUX_ID into @AUX_ID";
                            break;
                        case DatabaseType.Unknown: break;
                        case DatabaseType.SQLite: break;
                        default:
                            cmd.CommandText += "; SELECT SCOPE_IDENTITY()";
                            break;
                    }

                    // The @AUX_ID output parameter is added for every database type, including
                    // those whose text does not mention it.
                    string gui = cmd.AddParameter("@AUX_ID", DbType.Int32,
                    System.Data.ParameterDirection.Output, null, 0);

                    int res = cmd.ExecuteNonQuery();
                    // The id read from the AUX_ID output parameter is stored on fg; the method
                    // returns ExecuteNonQuery's affected-row count, not this id.
                    int aux_id = Convert.ToInt32(cmd.GetParameterValue("AUX_ID"));
                    fg.ID = aux_id;
                    return res;
                }
            }
        }

        /// <summary>
        /// Builds but does not run the SetPublished procedure command; the caller executes it and
        /// disposes it. Callers pass newValue 1 to publish and 0 to unpublish.
        /// </summary>
        private NorneniaDBCommand PublishSPCmd(Nornenia.DB.DBAccess.NorneniaDBConnection conn, System.Data.IDbTransaction tx, int cSearchformID, int newValue)
        {
            NorneniaDBCommand res = conn.CreateCommand(tx);
            res.CommandType = CommandType.StoredProcedure;
            res.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchema + "SetPublished";

            string paramFID = res.AddParameterIn("P_FORM_ID", DbType.Int32, cSearchformID);
            string paramValue = res.AddParameterIn("P_PUBLISHED", DbType.Int32, newValue);
            // Output parameter declared for the procedure's return value.
            string retValueOut = res.AddParameterOut("P_RETVALUE", DbType.Int32);

            return res;
        }

        /// <summary>
        /// create a brand new Master form.
        /// NOTE: this method does not create HTML for the form, nor the association to users or groups. Should perform this actions after.
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public int CreateForm(SearchBoxCommon.BasicForm form, int tenantId)
        {
            // Id reported by CREATE_CUSTOM_SEARCH; every failure is rethrown, so it is returned
            // only after the commit.
            int newFormId = 0;

            try
            {
                // -1 marks "no hierarchy found" and is sent as NULL; hierarchy forms may set it to
                // 0 or to a real id below.
                int hierarchyId = -1;
                // intentaremos recuperar el id de la jerarquía del xml del formulario
                if (form.FormType == FormType2.Hierarchy)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null XmlResolver keeps LoadXml from fetching any external resources
                        // the definition refers to.
                        doc.XmlResolver = null;
                        doc.LoadXml(form.XmlDefinition);
                        string RepositoryTypeId = doc.SelectSingleNode("//RepositoryTypeId")?.InnerText;

                        // A LOCAL_CONTENT repository type, in any letter case, stores hierarchy 0
                        // instead of reading an ItemUri.
                        if (string.Equals(RepositoryTypeId, "LOCAL_CONTENT", StringComparison.InvariantCultureIgnoreCase))
                        {
                            hierarchyId = 0;
                        }
                        else
                        {
                            // The hierarchy id comes from the ItemUri attribute inside a Section;
                            // the ?. gives null when the node is missing, which goes to ItemURI as
                            // is.
                            string itemUri = doc.SelectSingleNode("//Section//Attributes//Attribute[@attributeName='ItemUri']")?.InnerText;


                            ItemURI uri = new ItemURI(itemUri);
                            hierarchyId = uri.HierarchyID;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse errors are logged and swallowed, so hierarchyId stays -1 and the
                        // form is still created with a NULL hierarchy.
                        log.Error("Error while parsing searchform xml, the ItemUri wasn't found. ", ex);
                    }
                }


                using (NorneniaDBConnection con = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                {
                    using (IDbTransaction tx = con.BeginTransaction())
                    {
                        // Same stored procedure as SaveSearchForm, but on its own connection and
                        // transaction, committed once the new id is read.
                        using (NorneniaDBCommand cmd = con.CreateCommand(tx, wpcommon.ConfigurationFileManager.NorneniaDbSchema + "CREATE_CUSTOM_SEARCH"))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;

                            string P_USER_ID = cmd.AddParameterIn("P_USER_ID", DbType.Int32, form.UserID == 0 ? (object)DBNull.Value : form.UserID);
                            // Tenant id is passed here; SaveSearchForm does not send P_TENANT_ID.
                            string P_TENANT = cmd.AddParameterIn("P_TENANT_ID", DbType.Int32, tenantId);
                            string P_ARCHIVE = cmd.AddParameterIn("P_ARCHIVE", DbType.AnsiString, wpcommon.ConfigurationFileManager.SystemArchive);
                            // Only the -1 marker becomes NULL; 0 (local content) is stored as 0.
                            if (hierarchyId == -1)
                            {
                                // significa que todavía no encontramos el hierarchyId; lo haremos más tarde
                                string P_HIERARCHY_ID = cmd.AddParameterIn("P_HIERARCHY_ID", DbType.Int32, DBNull.Value);
                            }
                            else
                            {
                                string P_HIERARCHY_ID = cmd.AddParameterIn("P_HIERARCHY_ID", DbType.Int32, hierarchyId);
                            }
                            string P_REPOSITORY_ID = cmd.AddParameterIn("P_REPOSITORY_ID", DbType.Int32, DBNull.Value);
                            string P_NAME = cmd.AddParameterIn("P_NAME", DbType.AnsiString, form.Name.DBNullIfEmpty());
                            string P_DESCRIPTION = cmd.AddParameterIn("P_DESCRIPTION", DbType.AnsiString, form.Description.DBNullIfEmpty());
                            string P_GUID = cmd.AddParameterIn("P_GUID", DbType.Int32, DBNull.Value);
                            string P_FORM_TYPE = cmd.AddParameterIn("P_FORM_TYPE", DbType.AnsiString, SearchForm.GetStringFormType(form.FormType));
                            // Each call gets a fresh InternalID of "PAMFORM_" followed by a new
                            // Guid, so two created forms never share one.
                            string P_INTERNAL_ID = cmd.AddParameterIn("P_INTERNAL_ID", DbType.AnsiString, "PAMFORM_" + Guid.NewGuid().ToString());
                            // The XML definition is stored as the form content, and HTML starts
                            // out NULL, as the method summary notes.
                            string P_CONTENT = cmd.AddParameterIn("P_CONTENT", DbType.AnsiString, form.XmlDefinition.DBNullIfEmpty(), int.MaxValue);
                            string P_HTML = cmd.AddParameterIn("P_HTML", DbType.AnsiString, DBNull.Value, int.MaxValue);
                            string P_ORIGINAL_SF_ID = cmd.AddParameterIn("P_ORIGINAL_SF_ID", DbType.Int32, DBNull.Value);
                            string P_SHOW_FIRST_DOC = cmd.AddParameterIn("P_SHOW_FIRST_DOC", DbType.Boolean, false);
                            string P_EDITING_PK = cmd.AddParameterIn("P_EDITING_PK", DbType.Boolean, false);
                            string P_PUBLISHED_ON = cmd.AddParameterIn("P_PUBLISHED_ON", DbType.DateTime, DateTime.Now);
                            string P_RESULT_MODE_TYPE = cmd.AddParameterIn("P_RESULT_MODE_TYPE", DbType.Int32, DBNull.Value);

                            string P_NEW_FORM_ID = cmd.AddParameterOut("P_NEW_FORM_ID", DbType.Int32);

                            cmd.ExecuteNonQuery();

                            newFormId = Convert.ToInt32(cmd.GetParameterValueEx("P_NEW_FORM_ID"));
                            // Commit follows reading the output id, so the id is known before the
                            // row becomes visible to others.
                            tx.Commit();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Error while saving a SearchForm", e);
                throw new SaveFormFailedException(e);
            }
            return newFormId;
        }

        /// <summary>
        /// Overwrites a form's name, description and XML definition in one transaction on the
        /// configured connection.
        /// </summary>
        public void UpdateForm(SearchBoxCommon.BasicForm form)
        {
            // Taken outside a using block; the outer finally disposes it after the transaction
            // block ends.
            NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            try
            {
                using (IDbTransaction tx = conn.BeginTransaction())
                {
                    try
                    {
                        Dictionary<string, object> values = new Dictionary<string, object>();
                        // Values are written as given, with no empty-to-NULL step, unlike
                        // UpdateSearchForm.
                        values.Add("NAME", form.Name);
                        values.Add("DESCRIPTION", form.Description);
                        values.Add("SEARCHFORM_CONTENT", form.XmlDefinition);

                        Dictionary<string, object> where = new Dictionary<string, object>();
                        where.Add("FORM_ID", form.FormID);
                        // Keyed on FORM_ID and prefixed with NorneniaDbSchemaDot; an unknown id
                        // updates nothing and still commits.
                        using (var updateCmd = conn.CreateUpdate(tx, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "SEARCHFORM", values, where))
                        {
                            updateCmd.Execute();
                        }

                        tx.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Error("Error while updating a SearchForm", e);
                        // The exception carries the form's id, name and description; the cause is
                        // only in the log.
                        throw new UpdateFormFailedException(this, form.FormID, form.Name, form.Description);
                    }
                }
            }
            finally
            {
                if (conn != null) conn.Dispose();
            }
        }

        /**
         * Retrieve a form from the SEARCHFORM table by its id
         */
        public BasicForm GetForm(int formID)
        {
            // Stays null when no row matches, which is turned into GetSearchFormException after
            // the connection closes.
            BasicForm norneniaForm = null;

            using (var conn = NorneniaConnect())
            {
                try
                {
                    using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                    {
                        // Reads only the columns BasicForm needs; the XML definition comes from
                        // SEARCHFORM_CONTENT.
                        cmd.CommandText =
                            string.Format(@"select FORM_ID, USER_ID, NAME, DESCRIPTION, FORM_TYPE, SEARCHFORM_CONTENT from {0}SEARCHFORM WHERE FORM_ID = @FORM_ID"
                                , wpcommon.ConfigurationFileManager.NorneniaDbSchema);
                        cmd.AddParameterIn("@FORM_ID", DbType.Int32, formID);

                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            // The loop keeps the last row if the id ever matches more than one.
                            while (reader.Read())
                            {
                                // only 1 form should be returned by the query, but end the while just in case
                                norneniaForm = new BasicForm();
                                norneniaForm.FormID = reader.ConvertValue<int>("FORM_ID", 0);
                                norneniaForm.UserID = reader.ConvertValue<int>("USER_ID", 0);
                                norneniaForm.Name = reader.ConvertValue<string>("NAME", string.Empty);
                                norneniaForm.Description = reader.ConvertValue<string>("DESCRIPTION", string.Empty);
                                string formType = reader.ConvertValue<string>("FORM_TYPE", string.Empty);
                                // Converts the stored type code back to FormType2 with the same
                                // helper the SearchForm readers use.
                                norneniaForm.FormType = SearchForm.GetFormTypeFromString(formType);
                                norneniaForm.XmlDefinition = reader.ConvertValue<string>("SEARCHFORM_CONTENT", string.Empty);
                            }
                            reader.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error while getting a SearchForm", e);
                    throw new GetSearchFormException(this, formID);
                }
            }

            if (norneniaForm == null)
                { throw new GetSearchFormException(this, formID); }

            return norneniaForm;
        }

        /**
         * Retrieve forms of the given form type from the SEARCHFORM table
         */
        public List<BasicForm> ListFormsInfo(FormType2 formType)
        {
            // Always returns a list, empty when no form has the type; no exception is wrapped
            // here.
            List<BasicForm> norneniaFormList = new List<BasicForm>();

            using (var conn = NorneniaConnect())
            {
                using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                {
                    // Hierarchy forms also read SEARCHFORM_CONTENT, which is stored in ItemUri
                    // below rather than in XmlDefinition.
                    if (formType == FormType2.Hierarchy)
                    {
                        // The type code is formatted into the SQL text as a quoted literal, not
                        // passed as a parameter.
                        cmd.CommandText =
                            string.Format(@"select FORM_ID, USER_ID, NAME, DESCRIPTION, SEARCHFORM_CONTENT from {0}SEARCHFORM WHERE FORM_TYPE ='{1}'",
                                    wpcommon.ConfigurationFileManager.NorneniaDbSchema, SearchForm.GetStringFormType(formType));
                    }
                    else
                    {
                        cmd.CommandText =
                            string.Format(@"select FORM_ID, USER_ID, NAME, DESCRIPTION from {0}SEARCHFORM WHERE FORM_TYPE ='{1}'",
                                    wpcommon.ConfigurationFileManager.NorneniaDbSchema, SearchForm.GetStringFormType(formType));
                    }

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            BasicForm norneniaSmallForm = new BasicForm();
                            norneniaSmallForm.FormID = reader.ConvertValue<int>("FORM_ID", 0);
                            norneniaSmallForm.UserID = reader.ConvertValue<int>("USER_ID", 0);
                            norneniaSmallForm.Name = reader.ConvertValue<string>("NAME", string.Empty);
                            norneniaSmallForm.Description = reader.ConvertValue<string>("DESCRIPTION", string.Empty);
                            // FormType is set from the argument, since every row already matched
                            // it.
                            norneniaSmallForm.FormType = formType;
                            if(formType == FormType2.Hierarchy)
                            {
                                // For hierarchy forms the whole content column is copied into
                                // ItemUri.
                                norneniaSmallForm.ItemUri = reader.ConvertValue<string>("SEARCHFORM_CONTENT", string.Empty);
                            }
                            norneniaFormList.Add(norneniaSmallForm);
                        }
                        reader.Close();
                    }
                }
            }           

            return norneniaFormList;
        }

        /**
         * Retrieve forms of the given form type, with their xml definition, from the SEARCHFORM table
         */
        public List<BasicForm> ListFormsInfoWithXml(FormType2 formType)
        {
            // Like ListFormsInfo, but the content always goes into XmlDefinition and the type is
            // sent as a parameter.
            List<BasicForm> norneniaFormList = new List<BasicForm>();

            using (var conn = NorneniaConnect())
            {
                using (NorneniaDBCommand cmd = conn.CreateCommand((IDbTransaction)null))
                {
                    // AddParameterIn returns the placeholder text that is formatted into the
                    // statement, so the parameter is declared while the SQL is built.
                    cmd.CommandText =
                        string.Format(@"select FORM_ID, USER_ID, NAME, DESCRIPTION, SEARCHFORM_CONTENT from {0}SEARCHFORM WHERE FORM_TYPE = {1}",
                             wpcommon.ConfigurationFileManager.NorneniaDbSchema, cmd.AddParameterIn("@FORM_TYPE", DbType.AnsiString, SearchForm.GetStringFormType(formType)));

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            BasicForm norneniaSmallForm = new BasicForm();
                            norneniaSmallForm.FormID = reader.ConvertValue<int>("FORM_ID", 0);
                            norneniaSmallForm.UserID = reader.ConvertValue<int>("USER_ID", 0);
                            norneniaSmallForm.Name = reader.ConvertValue<string>("NAME", string.Empty);
                            norneniaSmallForm.Description = reader.ConvertValue<string>("DESCRIPTION", string.Empty);
                            norneniaSmallForm.XmlDefinition = reader.ConvertValue<string>("SEARCHFORM_CONTENT", string.Empty);
                            norneniaSmallForm.FormType = formType;
                            norneniaFormList.Add(norneniaSmallForm);
                        }
                        reader.Close();
                    }
                }
            }

            return norneniaFormList;
        }

        /**
         * Delete a form from the SEARCHFORM table
         */
        public void DeleteForm(int formID)
        {
            // Deletes only the SEARCHFORM row, in its own transaction; unlike DeleteSearchForm it
            // removes no localization entries.
            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction tx = conn.BeginTransaction())
                {
                    try
                    {
                        Dictionary<string, object> where = new Dictionary<string, object>();
                        where.Add("FORM_ID", formID);

                        using (NorneniaDBCommandBuilder.Delete delete = conn.CreateDelete(tx,
                            string.Format("{0}SEARCHFORM", wpcommon.ConfigurationFileManager.NorneniaDbSchema)
                            , where))
                        {
                            delete.Execute();
                        }
                        // Commit after the delete; an id with no row still commits without error.
                        tx.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Error("Error while deleting a form", e);
                        throw new DeleteFormException(this, formID);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a connection from dbconnectionstring and dbType, as set by initialized; each
        /// caller disposes the connection it gets.
        /// </summary>
        internal NorneniaDBConnection NorneniaConnect()
        {
            return dbconnectionstring.ConnectNorneniaDB(dbType);
        }
    }
}
