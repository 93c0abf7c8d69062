/*
 * Exposes the module's custom action, ACL and rule permission operations, most of them as thin
 * pass-throughs to the _dataaccess layer, and builds the fulltext access lists used to filter
 * search results by a user's rights. Import methods cast a generic IComponent to the concrete type
 * and either hand it to the data layer or, for custom actions, check it against the shared
 * CustomActionListCache before inserting or updating. The fulltext part assembles hierarchical SQL
 * text, runs it on one reused command and collects ACL ids. Preprocessed-permission ids are read
 * from per-repository tables and cached per user until ClearPreprocessedIdsCache empties the
 * cache. ModifyAcl either shares a caller's connection and transaction or opens its own, and
 * GetOnlineUsers always opens and disposes its own connection.
 */
using Nornenia.API;
using Nornenia.Archive.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using HierarchyCommon;
using HierarchyModule;
using inPoint.Common;
using inPoint.Fulltext.API;
using log4net;
using log4net.Appender;
using log4net.Layout;
using Microsoft.Win32;
using Nornenia.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Nornenia.Security;
using DocumentRights = Nornenia.Security.DocumentRights;
using workplace.AccessControlCommon;
using Nornenia.API.Loader;

namespace workplace.AccessControlModule
{
    public partial class AccessControlModule : IModuleModel
    {
        ///////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Updates/inserts a custom action. Custom actions are saved in database.
        /// </summary>
        /// <param name="customAction">Custom Action.</param>
        /// <param name="import">True when a custom action is imported.</param>
        /// <returns>Number of affected rows.</returns>
        public int UpdateCustomAction(CustomAction customAction, bool import = false)
        {
            // Passes the import flag through unchanged; the returned count comes straight from the
            // data layer, so callers decide what zero affected rows means.
            return _dataaccess.UpdateCustomAction(customAction, import);
        }

        /// <summary>
        /// Deletes a custom action. Custom actions are saved in database.
        /// </summary>
        /// <param name="customAction">Custom Action.</param>
        /// <returns>Number of affected rows.</returns>
        public int DeleteCustomAction(CustomAction customAction)
        {
            return _dataaccess.DeleteCustomAction(customAction);
        }

        /// <summary>
        /// Deletes all custom actions on a pagelet.
        /// </summary>
        /// <param name="pagelet">Idetification of module's GUI.</param>
        /// <param name="htmlId">Identification of Html Tag id.</param>
        /// <returns>Number of affected rows.</returns>
        public int DeleteAllCustomAction(string pagelet, string htmlId, bool includeDefault)
        {
            // includeDefault is passed through as is; which rows it adds to the deletion is
            // decided in the data layer.
            return _dataaccess.DeleteAllCustomAction(pagelet, htmlId, includeDefault);
        }

        /// <summary>
        /// Restores default custom actions on all pagelets.
        /// </summary>
        /// <param name="pagelet">Idetification of module's GUI.</param>
        /// <param name="tenantId">Identification of tenant.</param>
        /// <returns>Number of affected rows.</returns>
        public int ResetCustomAction(string pagelet, int tenantId)
        {
            // Tenant id 0 is rejected with a localized message before any database work; negative
            // and all other ids pass through unchecked.
            if (tenantId == 0)
            {
                throw new ArgumentException(LanguageCustomization.GetLexemaFromResx(Lexema.customActionInvalidTenantId));
            }
            return _dataaccess.ResetCustomAction(pagelet, tenantId);
        }

        /// <summary>
        /// DEPRECATED. Use PageletIds instead.
        /// Restores default custom actions related to the PageId of the Page.
        /// </summary>
        [Obsolete("Use PageletIds instead")]
        public int ResetCustomActions(CustomActionPage page)
        {
            return _dataaccess.ResetCustomActions(page);
        }

        /// <summary>
        /// Restores default custom actions related to all pagelets/tenants.
        /// </summary>
        public int ResetAllCustomActions()
        {
            return _dataaccess.ResetAllCustomActions();
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>Retrieves all security classes</summary>
        public ACLList GetACLList()
        {
            return _dataaccess.GetACLList();
        }

        public workplace.AccessControlCommon.ACL GetAclbyID(int aclID)
        {
            return _dataaccess.GetAclbyID(aclID);
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////

        public void ImportACL(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null, LoaderImportArguments loaderImportArguments = null)
        {
            // The cast throws InvalidCastException if the loader passes a component of another
            // type; loaderImportArguments is not used here.
            workplace.AccessControlCommon.ACL acl = (workplace.AccessControlCommon.ACL)component;
            // currentUser, which defaults to null, is forwarded together with the caller's
            // connection, transaction and schema, so the write can run inside the caller's
            // transaction.
            _dataaccess.ImportACL(currentUser, con, trans, schema, acl);
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////

        public void MarkAllPredefinedCustomActionsAsObsolete(DBConnectionLogger connection = null, IDbTransaction transaction = null)
        {
            // A null id with true applies the mark to every predefined custom action;
            // MarkPredefinedCustomAction uses the same call for a single id with false.
            _dataaccess.MarkPreDefinedCustomAction(null, true, connection, transaction);
        }

        public void MarkPredefinedCustomAction(int id, DBConnectionLogger connection = null, IDbTransaction transaction = null)
        {
            // The discard shows the returned row count is not needed; an id that matches no row is
            // not checked for here.
            _ = _dataaccess.MarkPreDefinedCustomAction(id, false, connection, transaction);
        }

        /// <summary>
        /// Permanently deletes custom actions whose state/version is 'obsolete'.
        /// </summary>
        public void DeleteObsoleteCustomActions(DBConnectionLogger connection = null, IDbTransaction transaction = null)
        {
            // Uses the caller's connection and transaction when given, so it can run in the same
            // transaction as the marking and import steps.
            _dataaccess.DeleteObsoleteCustomActions(connection, transaction);
        }

        public void ImportCustomAction(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null, LoaderImportArguments loaderImportArguments = null)
        {
            CustomAction customActionToImport = (CustomAction)component;

            // Matching uses html id, page, pagelet and tenant against the cache rather than the
            // database, so the cache must be current for the import to choose correctly between
            // insert and update.
            CustomAction correspondingCustomActionInDB = Instance.CustomActionListCache.GetCustomActionByHtmlIdPagePageletDep(
                customActionToImport.Html_id, customActionToImport.Page, customActionToImport.Pagelet, customActionToImport.TenantId);

            if (correspondingCustomActionInDB is null)
            { //CA Does not exist, need to insert to DB
                // The import flag is true and the generated id is written back onto the imported
                // object, which is then added to the cache so a later import with the same key
                // finds it and takes the update branch.
                customActionToImport.ID = _dataaccess.InsertCustomAction(customActionToImport, con, trans, true);

                // update cache
                Instance.CustomActionListCache.Add(customActionToImport);
            }
            else
            { //Already exists in DB, just update
                // Copying the existing id makes the update target the row already in the database;
                // the cache entry itself is not replaced here.
                customActionToImport.ID = correspondingCustomActionInDB.ID;
                int dummyVar = _dataaccess.UpdateCustomAction(customActionToImport, true, con, trans);
            }

            // Runs after both branches, so every imported custom action ends with its id marked
            // with false, the opposite flag to the mark-all call.
            MarkPredefinedCustomAction(customActionToImport.ID, con, trans);
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Retrieves all security items
        /// </summary>
        public RulePermissionList GetRulePermissionList()
        {
            return _dataaccess.GetRulePermissionList();
        }

        public void ImportRulePermission(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null, LoaderImportArguments loaderImportArguments = null)
        {
            // Throws InvalidCastException for other component types; currentUser and
            // loaderImportArguments are not forwarded.
            RulePermission rulePermission = (RulePermission)component;
            _dataaccess.ImportRulePermission(con, trans, schema, rulePermission);
        }

////////////////////////////////////////////////////////////////////////////////////////////////////

        private string BuildSqlSelectListing(bool? allowed, string allowList, bool ownGroupPermissionExistsOnly, int aclObjectTypeId)
        {
            // Builds the SELECT text for one right. With allowed null the select prefix and the
            // trailing AND part both stay empty, which is how every caller in this class uses it.
            // For example allowed true with allowList "X" gives the prefix "ALLOWED X " and a
            // trailing "AND ", while false gives "FORBIDDEN" and a trailing "AND NOT X ".
            string select = "";
            string and = "";
            if (allowed == true)
            {
                select = "ALLOWED " + allowList + " ";
                and = "AND ";
            }
            else if (allowed == false)
            {
                select = "FORBIDDEN";
                and = "AND NOT " + allowList + " ";
            }

            // The two FROM variants differ only by a trailing space, chosen by
            // ownGroupPermissionExistsOnly.
            string vonAkl = "FROM";
            if (ownGroupPermissionExistsOnly)
            {
                vonAkl = "FROM ";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(select + @" AS forResult
                            FROM ");
            sb.Append(@"(SELECT " + FullTextConfig.FT_COLUMN_ARCHIVE_ID + @" AS forResult ");
            // Formats the schema prefix as {0} and the object type id as {1} into the join between
            // the object table and the fulltext table on ACL_ID.
            sb.Append(string.Format(@" {0}.{1} INNER JOIN {0}." + FullTextConfig.FT_TABLE_NAME + @" ON ({1}.ACL_ID = " + FullTextConfig.FT_TABLE_NAME + @".ACL_ID)) INNER JOIN (", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, aclObjectTypeId));
            // The inner hierarchical query walks USER_DIRECTORY from the world group down through
            // PARENT_ID links, with NOCYCLE stopping on loops, and its ROOT_ID values are joined
            // to the fulltext result.
            sb.Append(@"SELECT ROOT_ID " + vonAkl + @" USER_DIRECTORY ");
            sb.Append(@"  START WITH ID = ?#GROUP_ID_NORNENIA_WORLD#");
            sb.Append(@" CONNECT BY NOCYCLE PRIOR ID = PARENT_ID) USER_ROOT_GROUPS ON (USER_ROOT_GROUPS.ROOT_ID = forResult) INNER JOIN " + wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + @"ACL_PERMISSION_OBJECT_RIGHT");
            sb.Append(" RIGHTS ON ((ACL_ID = RIGHTS.acl_id)");
            // The right filter refers to the READ_RIGHT_ID marker by name; the marker names in
            // this text do not change with the allowed or object type arguments.
            sb.Append(" AND (RIGHTS.RIGHT_ID = ?#READ_RIGHT_ID#)");
            // With allowed null the text ends with the two closing parentheses and nothing after
            // them.
            sb.Append(" ))" + and);

            return sb.ToString();
        }

        /// <summary>
        /// Gets the ACL ids allowed/forbidden for the current user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>the string containig a comma-separated list of ACL ids</returns>
        public string GetFtAllowedAclIdsForUser(int userId)
        {
            // Example: a list holding 0, 12 and -7 becomes "0, 12, -7"; the string always starts
            // with 0 because the list does.
            List<int> allowedAclIdsList = GetFtAllowedAclIdsForUserAsList(userId);
            return String.Join(", ", allowedAclIdsList);
        }

        public List<int> GetFtAllowedAclIdsForUserAsList(int userId)
        {
            List<int> allowedAclIdsList = new List<int>();
            // Because this is added before any query runs, the result is never empty, even for a
            // user with no rights.
            allowedAclIdsList.Add(0);// GIS_ID of 'root' archive object - it will be returned in CONTAINS list all the time  

            // One connection and one command serve all three queries; each query replaces
            // CommandText on the same command.
            using (NorneniaDBConnection connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (NorneniaDBCommand cmd = connection.CreateCommand())
                {
                    // The three AddParameterIn calls run as Format arguments, in order, so the
                    // folder read right, user id and world group parameters are registered on cmd
                    // before it executes.
                    string sqlGroupPermissionFolders = string.Format(
                        BuildSqlSelectListing(null, "", false, FolderObjectId),
                        cmd.AddParameterIn("READ_RIGHT_ID", DbType.Int32, FolderAcl.Read.RightId),
                        cmd.AddParameterIn("USER_ID", DbType.Int32, userId),
                        cmd.AddParameterIn("GROUP_ID_NORNENIA_WORLD", DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId)
                        );

                    cmd.CommandText = sqlGroupPermissionFolders;
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            allowedAclIdsList.Add(Nornenia.DB.DBAccess.ConvertValue<int>(reader, 0));
                        }
                    }

                    // GetSqlDocPermissionListing clears the earlier parameters, sets new text on
                    // cmd and returns the same object, so cmd itself is executed next.
                    NorneniaDBCommand sqlGroupPermissionDocs = GetSqlDocPermissionListing(cmd, userId, DocumentObjectId);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            allowedAclIdsList.Add(Nornenia.DB.DBAccess.ConvertValue<int>(reader, 0));
                        }
                    }

                    // Same builder as for documents but with the folder object type, so folder
                    // ACLs here are checked with the document read and view right parameters.
                    NorneniaDBCommand sqlOwnPermissionFolders = GetSqlDocPermissionListing(cmd, userId, FolderObjectId);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // These ids are negated, so 7 from this query is stored as -7 and
                            // stays apart from the positive ids of the first two queries; nothing
                            // removes duplicates, so one id can appear more than once.
                            allowedAclIdsList.Add(- Nornenia.DB.DBAccess.ConvertValue<int>(reader, 0));
                        }
                    }

                }

            }

            return allowedAclIdsList;
        }

        private NorneniaDBCommand GetSqlDocPermissionListing(NorneniaDBCommand cmd, int userId, int objectTypeId)
        {
            string sqlGroupPermission = "";
            // Clearing first matters because the caller reuses one command for several queries;
            // without it, parameters from the previous query would stay attached.
            cmd.Parameters.Clear();
            // The user and world group parameters are registered once and their placeholders
            // reused in all five selects.
            string sqlUserId = cmd.AddParameterIn("USER_ID", System.Data.DbType.Int32, userId);
            string sqlWorldGroup = cmd.AddParameterIn("GROUP_ID_NORNENIA_WORLD", DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId);
            // Each of the five selects registers its own right parameter: read, view, view PDF,
            // view TIFF and view OCR, all taken from the document rights.
            string sqlGroupSelection = string.Format(BuildSqlSelectListing(null, "", false, objectTypeId),  
                cmd.AddParameterIn("READ_RIGHT_ID", DbType.Int32, DocumentAcl.Read.RightId),
                sqlUserId,
                sqlWorldGroup
                );
            string sqlGroupPermissionViewAllowed = string.Format(BuildSqlSelectListing(null, "", false, objectTypeId),                
                cmd.AddParameterIn("VIEW_RIGHT_ID", DbType.Int32, DocumentAcl.View.RightId),
                sqlUserId,
                sqlWorldGroup
                );
            string sqlGroupPermissionViewPdfAllowed = string.Format(BuildSqlSelectListing(null, "", false, objectTypeId),
                cmd.AddParameterIn("VIEW_PDF_RIGHT_ID", DbType.Int32, DocumentAcl.ViewPDF.RightId),
                sqlUserId,
                sqlWorldGroup
                );
            string sqlGroupPermissionViewTiffAllowed = string.Format(BuildSqlSelectListing(null, "", false, objectTypeId),
                cmd.AddParameterIn("VIEW_TIFF_RIGHT_ID", DbType.Int32, DocumentAcl.ViewTiff.RightId),
                sqlUserId,
                sqlWorldGroup
                );
            string sqlGroupPermissionViewOcrAllowed = string.Format(BuildSqlSelectListing(null, "", false, objectTypeId),
                cmd.AddParameterIn("VIEW_OCR_RIGHT_ID", DbType.Int32, DocumentAcl.ViewOCR.RightId),
                sqlUserId,
                sqlWorldGroup
                );
                
                // UNION ALL keeps duplicate rows, so an id returned by several of the five selects
                // appears once per select that returns it.
                sqlGroupPermission = string.Format(
                    @" {0} UNION ALL {1} UNION ALL {2} UNION ALL {3} UNION ALL {4}
                        ",


                    sqlGroupSelection,
                    sqlGroupPermissionViewAllowed,
                    sqlGroupPermissionViewPdfAllowed,
                    sqlGroupPermissionViewTiffAllowed,
                    sqlGroupPermissionViewOcrAllowed                    );
                


            cmd.CommandText = sqlGroupPermission;

            // Returns the same command it was given, now with new text and parameters; the caller
            // runs it.
            return cmd;
        }

////////////////////////////////////////////////////////////////////////////////////////////////////

        public string GetFtPreprocessedIdsForUser(int userId)
        {
            // The per-user string is built by GetFtPreprocessedIdsForUserInternal only when the
            // cache has no entry for that user, and stays until ClearPreprocessedIdsCache runs;
            // rights changed in the database meanwhile are not seen.
            return preprocessedIdsCache.GetOrAdd(userId, GetFtPreprocessedIdsForUserInternal);
        }

        public void SetCurrentUserContext(NorneniaUser currentUser, NorneniaDBConnection connection, IDbTransaction transaction = null)
        {
            // A null user leaves the session context unchanged and no command is sent.
            if (currentUser != null)
            {
                using (NorneniaDBCommand cmd = connection.CreateCommand(transaction))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Calls a stored procedure in the configured schema on the caller's connection
                    // and optional transaction, so the context applies to that session.
                    cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + @"PAMPB_UTIL.SET_CURRENT_USER_CONTEXT";
                    // currentUser.Id must have a value, since its Value is read here.
                    string ID = cmd.AddParameterIn("ID", DbType.Int32, currentUser.Id.Value);
                    // The language is the two-letter code of the thread's UI culture, for example
                    // "de" when the UI culture is de-AT.
                    string LANGUAGE = cmd.AddParameterIn("LANGUAGE", DbType.AnsiString, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
                    int nonQuery = cmd.ExecuteNonQuery();
                }
            }
        }

        private string GetFtPreprocessedIdsForUserInternal(int userId)
        {
            // Folder repositories are fetched with true as the second flag and archive
            // repositories with false; both go into one list processed in that order.
            var repositories = HierarchyModule.HierarchyModule.Instance.GetRepositories(RepositoryObjectType.FOLDER, true, false);
            repositories.AddRange(
                HierarchyModule.HierarchyModule.Instance.GetRepositories(RepositoryObjectType.ARCHIVE, false, false));
            // Holds permission table names already queried, so repositories sharing one table read
            // it only once.
            List<string> containsList = new List<string>();
            StringBuilder userRepresentativeIdsBuilder = new StringBuilder();

            foreach (Repository r in repositories)
                if (r.SecurityMode == RepositorySecurityMode.PreprocessedPermissions)
                {
                    if (!containsList.Contains(r.PreprocessedPermStructure.PermTableStruct.Name))
                    {

                        string selectId = "";
                        // The repository's tableID is written in front of every row read from its
                        // table, tagging each group of values with its source.
                        string hppPermStructID = r.tableID.ToString();
                        if (r.PreprocessedPermStructure.CustomColumns != null)
                        {
                            if (r.PreprocessedPermStructure.CustomColumns.Count != 0)
                            {
                                // Joins the custom column names into the select list, for example
                                // columns A and B give "A, B".
                                foreach (var column in r.PreprocessedPermStructure.CustomColumns)
                                {
                                    if (selectId == "")
                                        selectId = column;
                                    else
                                        selectId = selectId + ", " + column;
                                }
                                int aclRightTypeId = 0;
                                // Folder repositories filter by the folder read right, all others
                                // by the document read right.
                                if (r.repositoryObjectType == RepositoryObjectType.FOLDER)
                                {
                                    aclRightTypeId = FolderAcl.Read.RightId;
                                }
                                else
                                {
                                    aclRightTypeId = DocumentAcl.Read.RightId;
                                }

                                // Each permission table gets its own connection, opened and
                                // disposed within this iteration.
                                using (NorneniaDBConnection connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                                {

                                    using (NorneniaDBCommand cmd = connection.CreateCommand())
                                    {

                                        // Owner and table name are formatted into the text; only
                                        // the user id goes in as a parameter.
                                        string sql = string.Format(@"
                                    SELECT {0}
                                    FROM {1}.{2} HPP_TABLE
                                    WHERE (USER_ID = {3}
                                        ",
                                            selectId, //0
                                            r.owner, //1
                                            r.PreprocessedPermStructure.PermTableStruct.Name, //2
                                            cmd.AddParameterIn("USER_ID", DbType.Int32, userId)//3
                                            );


                                        if (r.SecurityMode == RepositorySecurityMode.PreprocessedPermissions)
                                        {

                                            // When the repository enables it, rows stored under
                                            // the world group id count as well as the user's own
                                            // rows.
                                            if (r.ExtendedProperty.UseGroupIdInPreprocessedSearch)
                                            {

                                                sql += string.Format(@"
                                    OR USER_ID = {0}
                                    ", cmd.AddParameterIn("GROUP_ID_NORNENIA_WORLD", DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId),//0
                                                    wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot,//1
                                                    userId //2
                                                    );
                                            }

                                        }
                                        // Closes the user condition before adding the right
                                        // filter, so the OR stays inside the parentheses.
                                        sql += string.Format(@"
                                    ) AND right_id = {0}

                                    ", cmd.AddParameterIn("READ_RIGHT_ID", DbType.Int32, aclRightTypeId)//0
                                                    );

                                        cmd.CommandText = sql;

                                        using (IDataReader reader = cmd.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                // Example: tableID 4 with two columns and rows (17,
                                                // x) and (18, y) yields "4, 17, x, 4, 18, y"; values
                                                // from later tables follow after another comma.
                                                if (userRepresentativeIdsBuilder.Length != 0)
                                                    userRepresentativeIdsBuilder.Append(", ");
                                                userRepresentativeIdsBuilder.Append(hppPermStructID);

                                                for (int index = 0; index < r.PreprocessedPermStructure.CustomColumns.Count; ++index)
                                                {
                                                    userRepresentativeIdsBuilder.Append(", ");
                                                    // A null column value is written as an empty string,
                                                    // keeping the number of values per row equal to the
                                                    // column count.
                                                    userRepresentativeIdsBuilder.Append(Nornenia.DB.DBAccess.ConvertValue<string>(reader, index, ""));
                                                }
                                            }
                                        }
                                    }
                                }
                                // The table name is recorded only after it has been queried;
                                // repositories without custom columns are skipped without being
                                // recorded.
                                containsList.Add(r.PreprocessedPermStructure.PermTableStruct.Name);

                            }
                        }


                    }
                }
            // Returns an empty string when no repository uses preprocessed permissions with custom
            // columns or no rows match.
            return userRepresentativeIdsBuilder.ToString();

        }

        //---------------------- GENERAL FUNCTIONS FOR FT ACL ------------------------

        /// <summary>
        /// Clears all ACL / FT ID cache.
        /// </summary>
        private void ClearPreprocessedIdsCache()
        {
            // Drops the entries of all users, so the next GetFtPreprocessedIdsForUser call for
            // each user rebuilds its string.
            preprocessedIdsCache.Clear();
        }

        //-------------------------------------------------------------------------------

        //------------- Methods for Online Users -----------

        public DataSet GetOnlineUsers()
        {
            // The connection is owned here and disposed in the finally block, whether filling
            // succeeds or throws.
            NorneniaDBConnection connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            try
            {
                DataSet ds = new DataSet();
                using (NorneniaDBCommand cmd = _dataaccess.CmdGetOnlineUsers(connection))
                {

                    // The adapter fills a table named ONLINEUSERS, which callers read from the
                    // returned DataSet.
                    NorneniaDBDataAdapter pdda = new NorneniaDBDataAdapter(cmd);
                    int result = pdda.Fill(ds, "ONLINEUSERS");
                }

                return ds;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }

        }

        public void ModifyAcl(int aclId, string aclName, string aclDescription, string componentId, int userId, int tenantId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // A non-null connection means the caller owns the connection and transaction;
            // otherwise a new context with its own connection is created.
            bool useTransFromOutside = connection != null;

            using (DBContext dbContext = useTransFromOutside ? DBContext.CreateExternalDBContext(connection, transaction) : DBContext.CreateOwnDBContext(wpcommon.ConfigurationFileManager.NorneniaDbConnection, true))
            {
                // The update targets the ACL reference table whose name the data layer provides.
                NorneniaDBCommandBuilder.Base baseQuery = dbContext.Connection.CreateUpdate(dbContext.Transaction, _dataaccess.norneniaAclref.TableName);

                using (NorneniaDBCommandBuilder.Update updQuery = (NorneniaDBCommandBuilder.Update)baseQuery)
                {
                    updQuery.AddSet(_dataaccess.norneniaAclref.ACL_NAME, aclName);
                    updQuery.AddSet(_dataaccess.norneniaAclref.ACL_DESCRIPTION, aclDescription);
                    updQuery.AddSet(_dataaccess.norneniaAclref.COMPONENT_ID, componentId);
                    // The modification time is the local time from DateTime.Now.
                    updQuery.AddSet(_dataaccess.norneniaAclref.LAST_MODIFIED_AT, DateTime.Now);
                    updQuery.AddSet(_dataaccess.norneniaAclref.LAST_MODIFIED_BY, userId);
                    updQuery.AddSet(_dataaccess.norneniaAclref.TENANT_ID, tenantId);

                    // Only the row with this ACL_ID is changed; the affected row count is not
                    // checked, so an unknown id changes nothing and raises no error here.
                    updQuery.AddCondition(_dataaccess.norneniaAclref.ACL_ID, "=", aclId);

                    int execResult = updQuery.Execute();
                    // Commit is called for both kinds of context; what it does with a transaction
                    // passed in from outside is decided in DBContext.
                    dbContext.Commit();
                }
            }

        }

        /// <summary>
        /// Keeps only entries carrying version control in their document rights or create in their
        /// folder rights, copying group and user ids into new objects. An entry with both yields
        /// two results, one with only its document rights and one with only its folder rights, so
        /// the result can be longer than the input; null right lists are passed over.
        /// </summary>
        private List<AssignedRights> FilterRightsToImport(List<AssignedRights> assignedRights)
        {
            List<AssignedRights> filtertedRights = new List<AssignedRights>(assignedRights.Count);
            int readRightsFolder = FolderAcl.Read.RightId;
            int readRightsDocument = DocumentAcl.Read.RightId;
            foreach (AssignedRights assignedRight in assignedRights)
            {
                if (assignedRight.DocumentRights != null && assignedRight.DocumentRights.Contains(DocumentRights.VERSION_CONTROL))
                {                    
                    filtertedRights.Add(new AssignedRights { GroupId = assignedRight.GroupId, UserId = assignedRight.UserId, DocumentRights = assignedRight.DocumentRights });
                }
                if (assignedRight.FolderRights != null && assignedRight.FolderRights.Contains(FolderRights.CREATE))
                {
                    filtertedRights.Add(new AssignedRights { GroupId = assignedRight.GroupId, UserId = assignedRight.UserId, FolderRights = assignedRight.FolderRights });
                }
            }
            return filtertedRights;
        }
    }
}
