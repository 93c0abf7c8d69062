/*
 * Reads and writes result formats for hierarchy levels and repositories, and answers name lookups
 * used when placing items. Every result-format write ends in UpdateResultformatAny, which
 * serializes a ResultFormat3 and passes it to one stored procedure with either a level ID or a
 * repository ID set and the other 0. The repository path first writes column caption localizations
 * in the same transaction, so their GUIDs are serialized with the format. Reads go the other way
 * and turn stored text back into objects with ResultFormat3.Deserialize. Methods either open and
 * dispose their own connection, or run on a connection and transaction the caller owns and leave
 * committing to the caller; the Cmd methods return commands the caller runs and disposes.
 */
using System;
using System.Linq;
using System.Data;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System.Threading;
using Nornenia.API;
using wp = global::WpCommonLib;
using HierarchyCommon;
using log4net;
using RepositoryDB;
using SearchBoxCommon;
using Nornenia.Common;
using inPoint.Common;
using workplace;

namespace HierarchyModule
{
    public partial class DataAccess : IDocTemplatesDataAccess
    {
        #region /@/Internal Update Resultformat
        /// <summary>
        /// Runs only when custom localization is enabled in the configuration; otherwise the format
        /// is left untouched. The caption of each grid column and then of each item column is
        /// stored through SaveLocalization on the caller's connection and transaction. The GUID it
        /// returns overwrites the column's GUID, so the passed ResultFormat3 is changed in place
        /// and must be serialized afterwards for those GUIDs to be persisted.
        /// </summary>
        private void SaveColumnLocalizations(NorneniaDBConnection conn, IDbTransaction tx, ResultFormat3 resultFormat, string repoIDText)
        {
            if (wpcommon.ConfigurationFileManager.CustomLocalization)
            {
                foreach (GridColumn3 gc in resultFormat.GridColumns)
                {
                    // The returned value is written back to the column, so whatever
                    // SaveLocalization hands back is what the later serialization carries.
                    gc.GUID = wpcommon.LocalizationUtilityDB.SaveLocalization(conn, tx, gc.GUID, gc.Caption);
                }
                foreach(ItemColumn3 ic in resultFormat.ItemColumns)
                {
                    ic.GUID = wpcommon.LocalizationUtilityDB.SaveLocalization(conn, tx, ic.GUID, ic.Caption);
                }
            }
        }

        /// <summary>
        /// Saves the result format. It also requires the levelID.
        /// </summary>
        /// <param name="levelID">The level id.</param>
        /// <param name="resultFormat">The result format.</param>
        /// <param name="conn">The conn.</param>
        /// <param name="tx">The tx.</param>
        /// <returns></returns>
        public int UpdateResultformatEx(int levelID, ResultFormat3 resultFormat, NorneniaDBConnection conn, IDbTransaction tx)
        {
            // This repeats the caption-localization step of SaveColumnLocalizations inline before
            // the level update, so the level's stored format carries the returned GUIDs.
            if (wpcommon.ConfigurationFileManager.CustomLocalization)
            {
                foreach (GridColumn3 gc in resultFormat.GridColumns)
                {
                    gc.GUID = wpcommon.LocalizationUtilityDB.SaveLocalization(conn, tx, gc.GUID, gc.Caption);
                }
                foreach (ItemColumn3 ic in resultFormat.ItemColumns)
                {
                    ic.GUID = wpcommon.LocalizationUtilityDB.SaveLocalization(conn, tx, ic.GUID, ic.Caption);
                }
            }

            // Delegates with the level ID; the repository ID sent to the procedure is 0.
            return UpdateResultformat(levelID, resultFormat, conn, tx);
        }

        /// <summary>
        /// This is the single write path for result formats: the whole ResultFormat3 is serialized
        /// to text and passed to AdminUpdateResultformatAny under the class schema prefix, together
        /// with both IDs. Callers set one of them and pass 0 for the other, e.g.
        /// UpdateResultformat(12, rf, conn, tx) sends pLevelID 12 and pRepositoryID 0. The argument
        /// order here is repositoryid before levelID, the reverse of the public wrappers. It runs
        /// on the caller's connection and transaction and does not commit.
        /// </summary>
        public int UpdateResultformatAny(ResultFormat3 resultFormat, NorneniaDBConnection _connection, IDbTransaction tx, int repositoryid, int levelID)
        {
            string ser = ResultFormat3.Serialize(resultFormat);
            // The result-format parameter is declared with size int.MaxValue, so the declared
            // parameter size does not limit the serialized text.
            using (NorneniaDBCommand updCmd = _connection.CreateCommand(tx))
            {
                updCmd.CommandType = CommandType.StoredProcedure;
                updCmd.CommandText = _schema + /*p*/"AdminUpdateResultformatAny";

                /*p*/string pLevelID = updCmd.AddParameterIn("pLevelID", DbType.Int32, levelID);
                /*p*/string pRepositoryID = updCmd.AddParameterIn("pRepositoryID", DbType.Int32, repositoryid);
                /*p*/string pResultformat = updCmd.AddParameterIn("pResultformat", DbType.String, DBAccess.DBNullIfEmpty(ser), int.MaxValue);
                /*p*/string pAffectedRows = updCmd.AddParameterOut("pAffectedRows", DbType.Int32);
                int affectedRows = updCmd.ExecuteNonQuery();
                // The returned value comes from the procedure's pAffectedRows output, read after
                // execution, not from the row count of ExecuteNonQuery.
                return Convert.ToInt32(updCmd.GetParameterValueEx(/*p*/"pAffectedRows"));
            }
        }

        /// <summary>
        /// Updates the hierarchy level's resultformat.
		/// !!! This method works only for hierarchies!
        /// </summary>
        /// <param name="levelID">The level id.</param>
        /// <param name="resultFormat">The result format.</param>
        /// <param name="_connection">The connection.</param>
        /// <param name="tx">The tx.</param>
        /// <returns></returns>
        public int UpdateResultformat(int levelID, ResultFormat3 resultFormat, NorneniaDBConnection _connection, IDbTransaction tx)
        {
            // This is the hierarchy-level variant: it passes 0 as repository ID and the level ID
            // through. Unlike UpdateResultformatEx, no localizations are saved on this path.
            return UpdateResultformatAny(resultFormat, _connection, tx, 0, levelID);
        }

        /// <summary>
        /// Update the resultformat for an upload repo. It also requires the repositoryID.
        /// </summary>
        /// <param name="repositoryID">The identifier.</param>
        /// <param name="resultFormat">The result format.</param>
        /// <returns></returns>
        public int UpdateRepositoryResultformat(int repositoryID, ResultFormat3 resultFormat)
        {
            // This method owns the whole unit of work. It takes a new connection from the
            // configuration manager, starts a transaction, saves localizations and the format
            // through the four-argument overload, and commits only if that call returns. If the
            // call throws, Commit is skipped and the transaction is disposed in finally before the
            // exception propagates; the using block then disposes the connection.
            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                IDbTransaction tx = conn.BeginTransaction();
                try
                {
                    int ret = UpdateRepositoryResultformat(repositoryID, resultFormat, conn, tx);
                    tx.Commit();
                    return ret;
                }
                finally { tx.Dispose(); }
            }
        }

        /// <summary>
        /// Updates the repository resultformat when the connection and schema are provided.
        /// </summary>
        /// <param name="con">The conn.</param>
        /// <param name="tx">The tx.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="repositoryID">The repository identifier.</param>
        /// <param name="resultFormat">The result format.</param>
        /// <returns></returns>
        public int UpdateRepositoryResultformat(NorneniaDBConnection con, IDbTransaction tx, string schema, int repositoryID, ResultFormat3 resultFormat)
        {
            // Goes straight to UpdateResultformatAny with level ID 0. Unlike the (repositoryID,
            // resultFormat, conn, tx) overload, it does not save column localizations first.
            return UpdateResultformatAny(resultFormat, con, tx, repositoryID, 0);
        }

        /// <summary>
        /// Updates the repository resultformat when the connection is provided.
        /// </summary>
        /// <param name="repositoryID">The repository identifier.</param>
        /// <param name="resultFormat">The result format.</param>
        /// <param name="conn">The conn.</param>
        /// <param name="tx">The tx.</param>
        /// <returns></returns>
        public int UpdateRepositoryResultformat(int repositoryID, ResultFormat3 resultFormat, NorneniaDBConnection conn, IDbTransaction tx)
        {
            // Column localizations are saved first, in the same transaction, so the GUIDs they
            // return are on the columns when the format is serialized. A level ID of 0 makes the
            // procedure target the repository.
            SaveColumnLocalizations(conn, tx, resultFormat, repositoryID.ToString());
            int a = UpdateResultformatAny(resultFormat, conn, tx, repositoryID, 0);
            // The caller's transaction is left open; committing or rolling back is up to whoever
            // passed it in.
            return a;
        }

        #endregion

        #region /@/ResultFormat

        /// <summary>
        /// it creates command for getting result format
        /// </summary>
        /// <param name="_connection"> DabaBase connection </param>
        /// <param name="tx"> Transaction</param>
        /// <returns></returns>
        public NorneniaDBCommand CmdConvertResultFormats(NorneniaDBConnection _connection, IDbTransaction tx)
        {
            // Builds, but does not run, a query for every hierarchy level whose result format is
            // set, returning the level ID and the stored format. The schema comes from the
            // configuration manager, not from the _schema field. For a database type that is
            // neither SQL Server nor Oracle, the text stays empty and the command is still created
            // with it. The caller owns and disposes the returned command.
            string cmdText = string.Empty;
            if (_dbType == DatabaseType.MsSql)
            {
                // WITH(NOLOCK) reads the table without taking shared locks, so rows being changed
                // by other transactions can be seen before they are committed.
                cmdText = string.Format(@"
				SELECT
				  classifLevelID, 
				  resultFormat
				FROM {0}hierClassif AS hl WITH(NOLOCK)
				WHERE
				  resultFormat IS NOT NULL", wpcommon.ConfigurationFileManager.NorneniaDbSchema);
            }
            else if (_dbType.IsOracle())
            {
                // On Oracle the stored format is read as a LOB. dbms_lob.substr takes at most 1000
                // bytes from offset 1 and utl_raw.cast_to_varchar2 turns them into text, so only
                // that leading part of each stored format is returned.
                cmdText = string.Format(@"SELECT classiflevelid,    
																	  utl_raw.cast_to_varchar2(dbms_lob.substr(hl.resultformat, 1000, 1)) AS resultformat
																	FROM {0}hierclassif hl
																	WHERE
																	  resultformat IS NOT NULL", wpcommon.ConfigurationFileManager.NorneniaDbSchema);
            }

            return _connection.CreateCommand(tx, cmdText);
        }
        #endregion

        /// <summary>
        /// Gets the repository resultformat.
        /// </summary>
        /// <param name="repositoryID">The repository id.</param>
        /// <returns></returns>
        public ResultFormat3 GetRepositoryResultFormat(int repositoryID)
        {
            // Looks up the repository's format through CmdGetResultFormat, with pLevelID 0 and the
            // repository ID set, mirroring how writes address a repository. The result is null
            // when nothing is found, and also when the database type is neither SQL Server nor
            // Oracle, because only those branches read.
            ResultFormat3 retval = null;
            using (NorneniaDBConnection conn = DBConn)
            {
                using (NorneniaDBCommand selCmd = CmdGetResultFormat(conn))
                {
                    selCmd.ParametersNornenia["pLevelID"].Value = 0;
                    selCmd.ParametersNornenia["pRepositoryID"].Value = repositoryID;

                    if (_dbType == DatabaseType.MsSql)
                    {
                        // SQL Server returns the format as a single scalar; a null result, meaning
                        // no row, leaves retval null.
                        object obj = selCmd.ExecuteScalar();
                        if (obj != null)
                            retval = ResultFormat3.Deserialize(obj.ToString());
                    }
                    else if (_dbType.IsOracle())
                    {
                        // Oracle is read through a data reader, and each row overwrites retval, so
                        // with several rows the last one wins. ConvertValue is given "" as the
                        // fallback value for the column before deserializing.
                        using (IDataReader dataReader = selCmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                retval = ResultFormat3.Deserialize(DBAccess.ConvertValue<string>(dataReader, "resultformat", ""));
                            }
                        }
                    }
                }
            }

            // RepositoryID is set on the deserialized object from the argument, not from the
            // stored text.
            if (retval != null)
                retval.RepositoryID = repositoryID;

            return retval;
        }

        /// <summary>
        /// Gets the RepositoryFiled for RepositoryFieldID.
        /// </summary>
        /// <param name="repositoryFieldID">The repository field id.</param>
        /// <returns></returns>
        public int GetFieldsRepository(int repositoryFieldID)
        {
            // Finds the repository that owns a repository field by querying the field-definition
            // table on its own connection with no transaction. The scalar is converted with 0
            // given as the fallback value.
            using (NorneniaDBConnection conn = DBConn)
            {
                using (NorneniaDBCommand selCmd = conn.CreateCommand(null))
                {
                    selCmd.CommandType = CommandType.Text;
                    selCmd.CommandText = "select RepositoryID from " + tblRepFieldDef + " where repositoryFieldID = @repositoryFieldID";
                    string pLevelID = selCmd.AddParameterIn("repositoryFieldID", DbType.Int32, repositoryFieldID);
                    object obj = selCmd.ExecuteScalar();
                    return DBAccess.ConvertValue<int>(obj, 0);
                }
            }
        }

        /// <summary>
        /// Associates the repository fields with the given level.
        /// </summary>
        /// <param name="hierarchyID">The hierarchy ID.</param>
        /// <param name="repository">The repository.</param>
        /// <param name="rfs">The list of repository fields, with ClassifLevelID as attribute, to be associated with the level</param>
        public void AssociateRepositoryFields(int hierarchyID, Repository repository, RepositoryFieldList rfs)
        {
            // Replaces the repository-field associations of the levels in a hierarchy in one
            // transaction. The order matters. First every level of the hierarchy has
            // repositoryFieldID cleared. Then each entry in rfs writes its RepositoryFieldID onto
            // the level named by its ClassifLevelID. Last, for a repository whose object type is
            // not Hierarchy, a stored procedure records the repository owner for the hierarchy.
            // With an empty rfs, the hierarchy ends up with no associations.
            using (NorneniaDBConnection conn = DBConn)
            {
                IDbTransaction tx = null;
                try
                {
                    using (NorneniaDBCommand xCmd = conn.CreateCommand(null))
                    using (NorneniaDBCommand cmd = conn.CreateCommand(null))
                    using (NorneniaDBCommand updCmdRepoOwner = conn.CreateCommand(null))
                    {
                        //Set RepositoryID where ClassifLevelID and RepositoryFieldID have been given
                        cmd.CommandType = CommandType.Text;
                        // Parameters are looked up later by the exact strings used here:
                        // "@ClassifLevelID" with the prefix and "repositoryFieldID" without.
                        // Changing one side without the other breaks the lookup in the loop.
                        cmd.CommandText = "UPDATE " + tblHierLev + " SET repositoryFieldID = @repositoryFieldID WHERE ClassifLevelID = @ClassifLevelID";
                        cmd.AddParameterInType("@ClassifLevelID", DbType.Int32);
                        string pRepositoryFieldID = cmd.AddParameterInType("repositoryFieldID", DbType.Int32);

                        //Clear associations for the given hierarchyID
                        xCmd.CommandType = CommandType.Text;
                        xCmd.CommandText = "UPDATE " + tblHierLev + " SET repositoryFieldID = null WHERE hierarchyID=@hierarchyID";
                        xCmd.AddParameterIn("hierarchyID", DbType.Int32, hierarchyID);

                        //Update the hierarchy-stored repository owner
                        updCmdRepoOwner.CommandType = CommandType.StoredProcedure;
                        updCmdRepoOwner.CommandText = _schema + /*p*/"AssRepoFieldsHierWithLevWithOwner";
                        string pAssRepoFieldsHierID = updCmdRepoOwner.AddParameterInType( /*n*/"pHierarchyID", DbType.Int32);
                        string pOwnerGuuid = updCmdRepoOwner.AddParameterInType( /*n*/"pOwner", DbType.AnsiString);
                        string pAffectedRowsOwner = updCmdRepoOwner.AddParameterOut( /*n*/"pAffectedRows", DbType.Int32);
                        string owner = updCmdRepoOwner.AddParameterOut( /*n*/"pOwner", DbType.AnsiString, 400);

                        // The owner procedure's inputs are filled only for non-hierarchy
                        // repositories. The same condition decides below whether it is enlisted in
                        // the transaction and executed.
                        if (repository.repositoryObjectType != RepositoryObjectType.Hierarchy)
                        {
                            updCmdRepoOwner.ParametersNornenia["pHierarchyID"].Value = hierarchyID;
                            updCmdRepoOwner.ParametersNornenia["pOwner"].Value = repository.owner;
                        }

                        // The transaction starts only after all commands are prepared. Each
                        // command must have it assigned before running, because they were created
                        // with a null transaction.
                        tx = conn.BeginTransaction();
                        xCmd.Transaction = tx;
                        cmd.Transaction = tx;
                        if (repository.repositoryObjectType != RepositoryObjectType.Hierarchy)
                            updCmdRepoOwner.Transaction = tx;
                        int affectedRows = xCmd.ExecuteNonQuery();
                        // Each field gets its own UPDATE with reused parameter values. A
                        // ClassifLevelID that matches no level updates no row and raises no error.
                        foreach (RepositoryField rf in rfs)
                        {
                            cmd.ParametersNornenia["@ClassifLevelID"].Value = rf.ClassifLevelID;
                            cmd.ParametersNornenia["repositoryFieldID"].Value = rf.RepositoryFieldID;
                            cmd.ExecuteNonQuery();
                        }

                        if (repository.repositoryObjectType != RepositoryObjectType.Hierarchy)
                        {
                            int affectedRowsOwner = updCmdRepoOwner.ExecuteNonQuery();
                        }

                        tx.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, the transaction is rolled back and the exception is
                    // rethrown, so the caller learns that nothing was saved.
                    wpcommon.Logger.Log.Error("", ex);
                    // tx is still null if the failure happened before BeginTransaction, so the
                    // rollback is guarded.
                    if (tx != null)
                        tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the type of the dbtype of the current connection.
        /// <value>
        /// DBtype property is of type <c>DatabaseType</c>
        /// </value>
        /// </summary>
        public DatabaseType DBtype
        {
            get { return _dbType; }
        }

        public object ExecuteScalar(string sqlCommand)
        {
            // Runs the given SQL text unchanged, with no transaction or parameters, on a fresh
            // connection, and returns the first column of the first row. The connection is
            // disposed before the value reaches the caller.
            using (NorneniaDBConnection conn = DBConn)
            {
                using (NorneniaDBCommand cmd = conn.CreateCommand(null, sqlCommand))
                {
                    return cmd.ExecuteScalar();
                }
            }
        }

        public NameUnique ShareIsNameUnique(string webdavName, bool isDocument, int maxLength, 
            NorneniaDBConnection externalConnection = null, IDbTransaction externalTransaction = null)
        {
            // Checks whether the cleaned WebDAV name already names a matching row in the
            // webdavitem table and, if so, searches for a free numbered variant. It returns null
            // when the cleaned name itself is free. Otherwise the result holds the item URI of the
            // first match and the first BuildName candidate for which the query returns nothing.
            // Through CreateOrShareConnection it uses the caller's connection and transaction when
            // they are given.
            NameUnique nameUnique = new NameUnique();
            // Invalid file-name characters are stripped before the lookup and before alternatives
            // are built, so every returned name is based on the cleaned text.
            webdavName = Utilities.RemoveInvalidFileNameCharacters(webdavName);

            string recommendedName = webdavName;
            int i = 0;
            bool flag = false;
            using (DBContext ctx = wpcommon.ConfigurationFileManager.CreateOrShareConnection(externalConnection, externalTransaction, false))
            using (NorneniaDBCommand cmd = ctx.Connection.CreateCommand(ctx.Transaction))
            {
                // Names are upper-cased on both sides, so the check ignores case. The timestamp
                // parameter is fixed at DateTime.Now when the command is built and is reused for
                // every retry.
                cmd.CommandText = string.Format(@"SELECT itemuri FROM {0}webdavitem
                            WHERE UPPER(itemname) = {1} AND itemstate = {2} AND itemtype != 0x2 AND itemlength < 0 AND createddate < {3}", 
                    wpcommon.ConfigurationFileManager.NorneniaDbSchema,
                    cmd.AddParameterIn("pName", DbType.String, recommendedName.ToUpper(), 250),
                    cmd.AddParameterIn("pState", DbType.Int32, (int)wp.WPConstants.EntityState.Normal),
                    cmd.AddParameterIn("pDate", DbType.DateTime, DateTime.Now));
                // i counts the numbered candidates tried. Example: if the original name and
                // candidate 1 both match but candidate 2 does not, three queries run. FoundItemUri
                // comes from the first query, and RecommendedName ends as the BuildName result for
                // 2.
                while (!flag)
                {
                    object itemUri = cmd.ExecuteScalar();
                    if (itemUri == null) //done
                    {
                        flag = true;
                        if (i == 0)
                        {
                            nameUnique = null;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(nameUnique.FoundItemUri))
                        {
                            nameUnique.FoundItemUri = itemUri as string;
                        } 
                        // The extension and base name are recomputed from the original cleaned
                        // name on every pass. Each candidate is therefore BuildName(base, i,
                        // extension, maxLength), never a number added to a previous candidate.
                        string extension = _nameBuilder.GetExtension(isDocument, webdavName);
                        string fileNameWithoutExtension = _nameBuilder.GetFileNameWithoutExtension(webdavName, extension);
                        nameUnique.RecommendedName = _nameBuilder.BuildName(fileNameWithoutExtension, ++i, extension, maxLength);
                        // Only the name parameter changes between iterations; the state and date
                        // filters stay as first set.
                        cmd.SetParamValue("pName", nameUnique.RecommendedName.ToUpper());
                    }
                }                
            }

            return nameUnique;
        }

        [Obsolete("This method was replaced with ItemIsNameUnique! Will be removed after 2020.2!", true)]
        public string ItemIsNameUnique_Obsolete(string textUri, string itemName, bool create, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // Marked Obsolete with the error flag set, so any call to it fails to compile. It
            // checks an item name, ignoring case, against a repository table under one parent link
            // ID. In create mode it uses the repository of the addressed level's folder level, and
            // the URI's key is the parent. Otherwise it uses the item's own repository, excludes
            // the item's key from the match, and takes the link ID from the parent URI. It returns
            // null when the name is free, or else the first free name of the form name(n).
            string nameUnique = itemName;
            NorneniaDBConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                // A connection passed in is used but not disposed; only a connection taken from
                // the configuration manager is disposed in finally.
                if (connection == null)
                {
                    conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
                }
                else
                {
                    conn = connection;
                }

                if (transaction == null)
                {
                    tran = null;
                }
                else
                {
                    tran = transaction;
                }

                int i = 0;
                bool flag = false;
                ItemURI uri = new ItemURI(textUri);

                int linkItemID = 0;
                int itemID = 0;

                itemName = Utilities.RemoveInvalidFileNameCharacters(itemName);
                HierarchyLevel hl = HierarchyModule.Instance.GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
                Repository repo = null;
                RepositoryField rfStr;

                if (create)
                {
                    // For a root URI the level is replaced by the hierarchy's root level, and
                    // linkItemID stays 0.
                    if (uri.IsRoot)
                        hl = HierarchyModule.Instance.GetRootHierarchyLevel(uri.HierarchyID);

                    if (!hl.HasFolderLevel)
                        throw new ArgumentException("Level has no file table and therefore is not writable.");

                    repo = hl.FolderLevel.Repository;

                    if (!uri.IsRoot)
                        linkItemID = Convert.ToInt32(uri.FirstPrimaryKeyAsString);
                }
                else
                {
                    repo = hl.Repository;
                    // For an existing item, its own ID comes from the URI and the parent supplies
                    // the link ID. The ItemID <> clause below then keeps the item from matching
                    // itself.
                    itemID = Convert.ToInt32(uri.FirstPrimaryKeyAsString);
                    ItemURI parentUri = (ItemURI)uri.Parent;

                    if (!parentUri.IsRoot)
                        linkItemID = Convert.ToInt32(parentUri.FirstPrimaryKeyAsString);
                }

                rfStr = repo.repositoryFieldList[DocRepManagerDBNames.COL_ITEMNAME];

                using (NorneniaDBCommand cmd = conn.CreateCommand(tran))
                {
                    cmd.CommandText = string.Format(@" select {1} from {0} where upper({1})=UPPER({2}) and " + DocRepManagerDBNames.COL_LINK_ID + "={3} {4}",
                        repo.fullTableName,
                        DocRepManagerDBNames.COL_ITEMNAME,
                        cmd.AddParameterIn(DocRepManagerDBNames.COL_ITEMNAME, DbType.String, nameUnique, rfStr.DataLength),
                        cmd.AddParameterIn(DocRepManagerDBNames.COL_LINK_ID, DbType.Int32, linkItemID),
                        create ? "" : string.Format(@" and " + DocRepManagerDBNames.COL_ITEMID + "<>{0} ", cmd.AddParameterIn(DocRepManagerDBNames.COL_ITEMID, DbType.Int32, itemID)));

                    // Example: with "Plan" and "Plan(1)" taken under the same parent, the queries
                    // find both, and "Plan(2)" is returned once its query comes back empty.
                    // Candidates are always built from the cleaned itemName, not from the previous
                    // candidate.
                    while (!flag)
                    {
                        object obj = cmd.ExecuteScalar();
                        if (obj == null)
                        {
                            flag = true;
                            if (i == 0)
                            {
                                nameUnique = null;
                            }
                        }
                        else
                        {
                            nameUnique = itemName + "(" + (++i) + ")";
                            cmd.SetParamValue(DocRepManagerDBNames.COL_ITEMNAME, nameUnique);
                        }
                    }
                }
            }
            finally
            {
                if (connection == null)
                {
                    conn.Dispose();
                    conn = null;
                }
            }
            return nameUnique;
        }

        [Obsolete("Use NorneniaWCF.FindItemOrLinkByName(...)", true)]
        public NameUnique ItemIsNameUnique(string textUri, string webdavName, int maxLength, 
            NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // Also a compile-time error to call. It works like ShareIsNameUnique, but against the
            // repository table of the addressed level's folder level, matching names without
            // regard to case under the parent link ID (0 at the root). It returns null when the
            // cleaned name is free. Otherwise it returns the URI built from the first match and
            // the first free BuildName candidate, which here is built with null as the extension.
            NameUnique nameUnique = new NameUnique();
            NorneniaDBConnection conn = null;
            IDbTransaction tran = null;

            try
            {
                // The same ownership rule as in ItemIsNameUnique_Obsolete applies: only a
                // connection the method took itself is disposed.
                if (connection == null)
                {
                    conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
                }
                else
                {
                    conn = connection;
                }

                if (transaction == null)
                {
                    tran = null;
                }
                else
                {
                    tran = transaction;
                }

                int recommendedNumber = 0;
                bool nameWasChecked = false;
                ItemURI uri = new ItemURI(textUri);

                int linkItemID = 0;

                webdavName = Utilities.RemoveInvalidFileNameCharacters(webdavName);
                HierarchyLevel hl = HierarchyModule.Instance.GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
                Repository repo = null;

                    if (uri.IsRoot)
                        hl = HierarchyModule.Instance.GetRootHierarchyLevel(uri.HierarchyID);

                    if (!hl.HasFolderLevel)
                        throw new ArgumentException("Level has no file table and therefore is not writable.");

                    repo = hl.FolderLevel.Repository;

                    if (!uri.IsRoot)
                        linkItemID = Convert.ToInt32(uri.FirstPrimaryKeyAsString);

                RepositoryField rfStr = repo.repositoryFieldList[NameOf.Fld_ITEMNAME];

                using (NorneniaDBCommand cmd = conn.CreateCommand(tran))
                {
                    cmd.CommandText = string.Format(@" select {1} from {0} where upper({1})=UPPER({2}) and " + NameOf.Fld_LINK_ID + " = {3}",
                        repo.fullTableName,
                        NameOf.Fld_ITEMNAME,
                        cmd.AddParameterIn(NameOf.Fld_ITEMNAME, DbType.String, webdavName, rfStr.DataLength),
                        cmd.AddParameterIn(NameOf.Fld_LINK_ID, DbType.Int32, linkItemID)
                    );

                    while (!nameWasChecked)
                    {
                        object obj = cmd.ExecuteScalar();
                        if (obj == null)
                        {
                            nameWasChecked = true;
                            if (recommendedNumber == 0)
                            {
                                nameUnique = null;
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(nameUnique.FoundItemUri))
                            {
                                string linkId = obj.ToString();
                                // Only the first match supplies FoundItemUri: the value the query
                                // returned is appended to the request URI under the folder level's
                                // ID, and its short form is kept.
                                nameUnique.FoundItemUri = new ItemURI(uri.AppendItemToUri(hl.FolderLevel.LevelID, linkId)).ShortUrl;
                            }
                            nameUnique.RecommendedName = _nameBuilder.BuildName(webdavName, ++recommendedNumber, null, maxLength);
                            cmd.SetParamValue(NameOf.Fld_ITEMNAME, nameUnique.RecommendedName);
                        }
                    }
                }
            }
            finally
            {
                if (connection == null)
                {
                    conn.Dispose();
                    conn = null;
                }
            }
            return nameUnique;
        }

        /// <summary>
        /// Resolves a child by name under the item or root the URI addresses, using the caller's
        /// connection and transaction. The parent's key, or 0 at the root, is the link ID, and the
        /// match ignores case. It returns null if the level has no folder level or no row matches.
        /// Otherwise the ItemID of the match is appended to the URI under the folder level's ID;
        /// with several matches, the first row returned wins.
        /// </summary>
        public ItemURI FindItemByName(DBContext dbCtx, ItemURI itemUri, string webDavName)
        {
            int linkItemID = itemUri.IsRoot ? 0 : Convert.ToInt32(itemUri.FirstPrimaryKeyAsString);
            HierarchyLevel hl = itemUri.IsRoot ? HierarchyModule.Instance.GetRootHierarchyLevel(itemUri.HierarchyID) 
                : HierarchyModule.Instance.GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
            if (!hl.HasFolderLevel)
                return null;
            Repository repo = hl.FolderLevel.Repository;
            // The name parameter is sized to the data length of the repository's item-name field.
            RepositoryField rfStr = repo.repositoryFieldList[NameOf.Fld_ITEMNAME];

            using (NorneniaDBCommand cmd = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
            {
                cmd.CommandText = string.Format(@"SELECT " + NameOf.Fld_ITEMID + " FROM {0} WHERE UPPER({1})=UPPER({2}) AND " + NameOf.Fld_LINK_ID + "={3}",
                    repo.fullTableName, 
                    NameOf.Fld_ITEMNAME, cmd.AddParameterIn(NameOf.Fld_ITEMNAME, DbType.String, webDavName, rfStr.DataLength),
                    cmd.AddParameterIn(NameOf.Fld_LINK_ID, DbType.Int32, linkItemID));

                var x = cmd.ExecuteScalar();
                if (x == null)
                    return null;
                string itemId = x.ToString();
                return new ItemURI(itemUri.AppendItemToUri(hl.FolderLevel.LevelID, itemId));
            }
        }

        public bool ExistsHierarchy(string hierarchyName)
        {
            // Checks whether a hierarchy name exists, ignoring case, because both the column and
            // the parameter are upper-cased in SQL. Any returned row counts as a match; a null
            // from ExecuteScalar means there is none.
            bool flag = false;
            using (NorneniaDBConnection conn = DBConn)
            {
                using (NorneniaDBCommand selCmd = conn.CreateCommand(null))
                {
                    selCmd.CommandType = CommandType.Text;
                    selCmd.CommandText = "select HierarchyID from " + tblHierDesc + " where upper(hierarchyName) = upper( @hierarchyName)";
                    /*p*/string phName = selCmd.AddParameterIn( /*p*/"hierarchyName", DbType.String, hierarchyName);

                    if (selCmd.ExecuteScalar() != null)
                        flag = true;
                }
            }
            return flag;
        }

        public NorneniaDBCommand CmdCheckLinkTable(NorneniaDBConnection _connection)
        {
            // Returns an unexecuted text command that calls the schema's fn_CheckLinkTable
            // function for one name. pName is declared with type and size 50 but no value, so the
            // caller sets it before each run. The command has no transaction, and the caller
            // disposes it.
            NorneniaDBCommand cmdCheckLinkTable = _connection.CreateCommand(null);
            cmdCheckLinkTable.CommandType = CommandType.Text;
            cmdCheckLinkTable.CommandText = "select " + _schema + /*p*/"fn_CheckLinkTable(@pName)";
            string pName = cmdCheckLinkTable.AddParameterInType( /*n*/"pName", DbType.AnsiString, 50);

            return cmdCheckLinkTable;
        }

        /// <summary>
        /// Gets or sets the state of the ft trigger.
        /// </summary>
        /// <param name="tx">The tx.</param>
        /// <param name="_connection">The _connection.</param>
        /// <returns></returns>
        public static NorneniaDBCommand CmdGetSetFtTriggerState(IDbTransaction tx, NorneniaDBConnection _connection)
        {
            // Being static, it takes the schema from the configuration manager instead of the
            // instance _schema. The returned stored-procedure command is not executed. pAction
            // starts at 0 and pEnabled at false for callers to overwrite. pLang is the two-letter
            // ISO code of the current thread's UI culture, captured when the command is built, not
            // when it runs.
            NorneniaDBCommand updCmd = _connection.CreateCommand(tx);
            updCmd.CommandType = CommandType.StoredProcedure;
            updCmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + /*p*/"p_GetSetFTTriggerState";

            string pAction = updCmd.AddParameterIn(/*p*/"pAction", DbType.Int32, 0);
            string pLang = updCmd.AddParameterIn(/*p*/"pLang", DbType.AnsiString, System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, 5);
            string pEnabled = updCmd.AddParameterIn(/*p*/"pEnabled", DbType.Boolean, false);

            return updCmd;
        }

    }
}
