/*
 * Builds and runs the SQL for the one-click delete recycle bin, item status flags, document locks
 * and checkouts, share and reminder lookups, and document templates. Most methods use a connection
 * and transaction from the caller and return only after executing their command. The three SetCmd
 * methods instead only fill in the text and parameters of a command that the caller owns and
 * executes. Folder and document table names come from the hierarchy's root level, so the status
 * methods depend on that level structure. The document template table descriptor and its SELECT
 * text are each built once and then reused by later calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AppCore;
using Nornenia;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.DB;
using Nornenia.Unify.Common;
using HierarchyCommon;
using wpcommon;
using static Nornenia.DB.DBAccess;
using static Nornenia.NorneniaStopWatch;

namespace HierarchyModule
{
    /// <summary>
    /// Central class for all accesses to the database context by the Hierarchy module
    /// </summary>
    public partial class DataAccess : IDocTemplatesDataAccess
    {
        /// <summary>
        /// Each read asks ConnectNorneniaDB for a connection built from the stored connection
        /// string and database type; this property does not cache the result.
        /// </summary>
        internal NorneniaDBConnection DBConn
        {
            get
            {
                return ConnectNorneniaDB(_connectionstring, _dbType);
            }
        }

        #region ワンクリック削除
        /// <summary>挿入Sqlコマンド（ごみ箱にいれる）</summary>
        /// <param name="dbCmdRecycleBin"></param>
        /// <param name="dbScheme"></param>
        /// <param name="norneniaUser"></param>
        /// <param name="uri"></param>
        public void SetCmdInsertIntoRecycleBin(NorneniaDBCommand dbCmdRecycleBin, string dbScheme, NorneniaUser norneniaUser, ItemURI uri)
        {
            // Stored as the EID column, which is bound as AnsiString with size 50.
            string eid = uri.TextEid;

            // AddParameterIn registers each value on the command and returns its placeholder,
            // which string.Format puts into the VALUES list in column order. REMOVAL_DATE is the
            // local DateTime.Now. DESTINATION and USERETC are stored as empty strings.
            // norneniaUser.Id.Value throws if the user has no Id. The command is only prepared
            // here; the caller executes it.
            dbCmdRecycleBin.CommandText = string.Format(@"insert into {0}.IP_RECYCLEBIN (REMOVAL_DATE, USER_ID, USER_NAME, DESTINATION, USERETC, EID, URI, TENANT_ID) values ({1},{2},{3},{4},{5},{6},{7},{8})"
                , dbScheme
                , dbCmdRecycleBin.AddParameterIn("@REMOVAL_DATE", DbType.DateTime, DateTime.Now)
                , dbCmdRecycleBin.AddParameterIn("@USER_ID", DbType.Int32, norneniaUser.Id.Value)
                , dbCmdRecycleBin.AddParameterIn("@USER_NAME", DbType.String, norneniaUser.Name)
                , dbCmdRecycleBin.AddParameterIn("@DESTINATION", DbType.String, "", 260)
                , dbCmdRecycleBin.AddParameterIn("@USERETC", DbType.String, "", 500)
                , dbCmdRecycleBin.AddParameterIn("@EID", DbType.AnsiString, eid, 50)
                , dbCmdRecycleBin.AddParameterIn("@URI", DbType.String, uri.ShortUrl, 260)
                , dbCmdRecycleBin.AddParameterIn("@TENANT_ID", DbType.Int32, norneniaUser.TenantId)
                );
        }

        /// <summary>
        /// 削除日を取得するSqlコマンドをセットする
        /// </summary>
        /// <param name="dbCmdRecycleBin"></param>
        /// <param name="dbScheme"></param>
        /// <param name="uri"></param>
        public void SetCmdGetDeletionDateInRecycleBin(NorneniaDBCommand dbCmdRecycleBin, string dbScheme, ItemURI uri)
        {
            // Finds the recycle bin row by the item's ShortUrl, the same key that
            // SetCmdInsertIntoRecycleBin writes into URI. The caller reads REMOVAL_DATE from the
            // result.
            dbCmdRecycleBin.CommandText = string.Format(@"select REMOVAL_DATE from {0}.IP_RECYCLEBIN where URI ={1}"
                , dbScheme
                , dbCmdRecycleBin.AddParameterIn("@URI", DbType.String, uri.ShortUrl, 260)
                );
        }

        /// <summary>
        /// 削除日を登録するSQLをセットする
        /// </summary>
        /// <param name="dbCmdRecycleBin"></param>
        /// <param name="dbScheme"></param>
        /// <param name="uri"></param>
        /// <param name="deletionDate"></param>
        public void SetCmdUpdateDeletionDateInRecycleBin(NorneniaDBCommand dbCmdRecycleBin, string dbScheme, ItemURI uri, DateTime deletionDate)
        {
            // Changes REMOVAL_DATE to the given date on every recycle bin row whose URI equals the
            // item's ShortUrl. Unlike the insert, it does not use DateTime.Now.
            dbCmdRecycleBin.CommandText = string.Format(@"update {0}.IP_RECYCLEBIN set REMOVAL_DATE={1} where URI ={2}"
                , dbScheme
                , dbCmdRecycleBin.AddParameterIn("@REMOVAL_DATE", DbType.DateTime, deletionDate)
                , dbCmdRecycleBin.AddParameterIn("@URI", DbType.String, uri.ShortUrl, 260)
                );
        }
        #endregion ワンクリック削除

        /// <summary>
        /// ワンクリック削除のプロシージャ実行処理（倉庫未対応）
        /// </summary>
        /// <param name="dbConn"></param>
        /// <param name="dbTran"></param>
        /// <param name="prepare"></param>
        /// <param name="fulltextSearch"></param>
        /// <returns></returns>
        public static NorneniaDBCommand CmdCreateCleanUpAfterDelete(
            NorneniaDBConnection dbConn, IDbTransaction dbTran, bool prepare, bool fulltextSearch = false)
        {
            // The stored procedure name is the configured schema followed by a name from the
            // string table.
            string tablename = ConfigurationFileManager.NorneniaDbSchema + PackedStringTable.ReadString(42332);
            var cmd = dbConn.CreateCommand(dbTran, tablename);
            cmd.CommandType = CommandType.StoredProcedure;
            // The first three inputs and @EID are declared with a type and size but no value, so
            // the caller must set them before each execution.
            string parameter_olderthan = cmd.AddParameterInType(PackedStringTable.ReadString(42379), DbType.AnsiString, 500);
            string parameter_oddcentral = cmd.AddParameterInType(PackedStringTable.ReadString(42394), DbType.AnsiString, 500);
            string parameter_fulltextPurge = cmd.AddParameterInType(PackedStringTable.ReadString(42415), DbType.AnsiString, 500);
            string EID = cmd.AddParameterInType("@EID", DbType.AnsiString, 50);
            // This byte input is the only parameter that gets a value here: 1 when fulltextSearch
            // is true and 0 otherwise.
            string parameter_customstep = cmd.AddParameterIn(PackedStringTable.ReadString(42434), DbType.Byte, fulltextSearch ? 1 : 0);
            // Preparing is optional, so the caller can reuse one prepared command across many
            // executions by changing only the parameter values.
            if (prepare) cmd.Prepare();
            return cmd;
        }

        /// <summary>
        /// 属性値参照を取得
        /// </summary>
        /// <param name="rf">チェック対象の属性</param>
        /// <param name="referencedLevelIds">参照されているレベルのID</param>
        /// <returns></returns>
        public List<string> GetFieldLevelReferences(RepositoryField rf, out List<int> referencedLevelIds)
        {
            // Both lists start empty, so a repository with no levels returns two empty lists
            // rather than null.
            List<string> result = new List<string>();
            referencedLevelIds = new List<int>();

            // Uses its own connection from configuration and no transaction, so it does not see
            // uncommitted changes in a caller's transaction.
            using (NorneniaDBConnection dbCon = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommand dbCmd = dbCon.CreateCommand(null))
            {
                // Lists every level of the field's repository.
                dbCmd.CommandText =
                    string.Format(
                        @"SELECT LEVELID FROM {0}.IP_LEVEL WHERE REPOSITORYID = {1}",
                        wpcommon.ConfigurationFileManager.NorneniaDbSchema,
                        dbCmd.AddParameterIn("@ID", DbType.Int32, rf.RepositoryID));
                using (IDataReader dr = dbCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // 0 is the default value given to ConvertValue. Levels 3 and 7 produce
                        // referencedLevelIds [3, 7] and the result ["LEVELID=3", "LEVELID=7"].
                        int levelId = Nornenia.DB.DBAccess.ConvertValue(dr, 0, 0);
                        referencedLevelIds.Add(levelId);
                        result.Add(string.Format("LEVELID={0}", levelId));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Goes from the root level to its FolderLevel and then to that level's FolderLevel, and
        /// returns that repository's full table name.
        /// </summary>
        private string GetFolderTableName(int hierarchyId)
        {
            HierarchyLevel level = HierarchyModule.Instance.GetRootHierarchyLevel(hierarchyId).FolderLevel;
            return level.FolderLevel.Repository.fullTableName;
        }

        /// <summary>
        /// Follows the same two FolderLevel steps, then goes to the DocumentLevel and uses its
        /// repository's description table.
        /// </summary>
        private string GetDocumentDescTableName(int hierarchyId)
        {
            HierarchyLevel level = HierarchyModule.Instance.GetRootHierarchyLevel(hierarchyId).FolderLevel;
            return level.FolderLevel.DocumentLevel.Repository.fullDescTableName;
        }

        /// <summary>
        /// Stops one step earlier than GetFolderTableName, at the root level's first FolderLevel,
        /// and uses that repository's table.
        /// </summary>
        private string GetLevelTableName(int hierarchyId)
        {
            HierarchyLevel level = HierarchyModule.Instance.GetRootHierarchyLevel(hierarchyId).FolderLevel;
            return level.Repository.fullTableName;
        }

        /// <summary>
        /// Reads the status column of the folder row whose key equals elementId, within the
        /// caller's transaction.
        /// </summary>
        public ItemStatuses ItemStatus_Get(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int elementId)
        {
            using (NorneniaDBCommand cmd = con.CreateSelect(trans, 1, PackedStringTable.ReadString(42591), GetFolderTableName(hierarchyId), PackedStringTable.ReadString(18074), elementId))
            {
                // The scalar is converted with 0 as the default value and then cast to
                // ItemStatuses.
                return (ItemStatuses)ConvertValue<int>(cmd.ExecuteScalar(), 0);
            }
        }

        /// <summary>
        /// Reads the document's status from the document description table, matching on the
        /// document id as an AnsiString parameter.
        /// </summary>
        public ItemStatuses ItemStatus_Get(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format(PackedStringTable.ReadString(42614)
                    , GetDocumentDescTableName(hierarchyId)
                    , cmd.AddParameterIn(PackedStringTable.ReadString(42701), DbType.AnsiString, docId));
                return (ItemStatuses)ConvertValue<int>(cmd.ExecuteScalar(), 0);
            }
        }

        /// <summary>
        /// Overwrites the whole status value of the folder row, in contrast to ItemStatus_Change.
        /// It returns the result of the builder's Execute.
        /// </summary>
        public int ItemStatus_Set(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int elementId, ItemStatuses newStatus)
        {
            using (NorneniaDBCommandBuilder.Update update = con.CreateUpdate(trans, GetFolderTableName(hierarchyId)))
            {
                update.AddSet(PackedStringTable.ReadString(42591), DbType.Int32, (int)newStatus);
                update.AddConditionEqual(PackedStringTable.ReadString(18074), DbType.Int32, elementId);
                return update.Execute();
            }
        }

        /// <summary>
        /// Overwrites the status of the document row in the description table. It uses the same
        /// status column name as the folder overload.
        /// </summary>
        public int ItemStatus_Set(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId, ItemStatuses newStatus)
        {
            using (NorneniaDBCommandBuilder.Update update = con.CreateUpdate(trans, GetDocumentDescTableName(hierarchyId)))
            {
                update.AddSet(PackedStringTable.ReadString(42591), DbType.Int32, (int)newStatus);
                update.AddConditionEqual(PackedStringTable.ReadString(42701), DbType.AnsiString, docId);
                return update.Execute();
            }
        }

        /// <summary>
        /// Returns the SQL fragment that adds the status to, or removes it from, the stored value.
        /// The status parameter is registered on cmd, so the fragment is only valid inside that
        /// same command.
        /// </summary>
        private string BuildStatusClause(NorneniaDBCommand cmd, ItemStatuses status, bool add)
        {
            string clause;
            // Oracle uses separate whole templates for adding and removing. Other databases share
            // one template and only swap in a fragment chosen by add.
            if (cmd.IsOracle)
            {
                if (add)
                {
                    clause = string.Format(PackedStringTable.ReadString(42712), cmd.AddParameterIn(PackedStringTable.ReadString(42829), DbType.Int32, (int)status));
                }
                else
                {
                    clause = string.Format(PackedStringTable.ReadString(42860), cmd.AddParameterIn(PackedStringTable.ReadString(42829), DbType.Int32, (int)status));
                }
            }
            else
            {
                clause = string.Format(PackedStringTable.ReadString(42933)
                    , add ? PackedStringTable.ReadString(42993) : PackedStringTable.ReadString(42988)
                    , cmd.AddParameterIn(PackedStringTable.ReadString(42829), DbType.Int32, (int)status));
            }
            return clause;
        }

        /// <summary>
        /// Changes the stored status by the given status instead of replacing it. ExecuteNonQuery
        /// returns the number of affected rows, so 0 means no folder had that elementId.
        /// </summary>
        public int ItemStatus_Change(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int elementId, ItemStatuses changeStatus, bool add)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                // Built first so that the status parameter is registered before the element id
                // parameter and its placeholder is ready for FormatCommandText.
                string statusClause = BuildStatusClause(cmd, changeStatus, add);
                cmd.FormatCommandText(PackedStringTable.ReadString(42996)
                    , GetFolderTableName(hierarchyId)
                    , statusClause
                    , cmd.AddParameterIn(PackedStringTable.ReadString(18074), DbType.Int32, elementId));
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Document version of the status change, using the description table and the document id
        /// key; it also returns the affected row count.
        /// </summary>
        public int ItemStatus_Change(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId, ItemStatuses changeStatus, bool add)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                string statusClause = BuildStatusClause(cmd, changeStatus, add);
                cmd.FormatCommandText(PackedStringTable.ReadString(43083)
                    , GetDocumentDescTableName(hierarchyId)
                    , statusClause
                    , cmd.AddParameterIn(PackedStringTable.ReadString(42701), DbType.AnsiString, docId));
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one DocLockInfo per lock row for the given units, optionally only those held by
        /// userId. The query runs inside a stopwatch scope that logs to swLog.
        /// </summary>
        public List<DocLockInfo> LoadDocumentLockInfos(SwLog swLog, NorneniaDBConnection dbConn, IDbTransaction dbTrans, string dbSchema, int locationId, short archiveId, List<ArchiveInfo.UnitInfo> units, int? userId)
        {
            List<DocLockInfo> result = new List<DocLockInfo>();
            using (new NorneniaStopWatch(swLog, PackedStringTable.ReadString(43176), userId))
            using (NorneniaDBCommand cmd = dbConn.CreateCommand(dbTrans))
            {
                string tableName = dbSchema + PackedStringTable.ReadString(43237);
                // The unit ids of all given units become an IN condition; units must not be null,
                // because LINQ Select throws on a null source.
                string unitCondition = DBUtility.GetListConditionForIN<short>(dbConn, dbTrans, units.Select(unit => unit.UnitId).ToArray());
                cmd.CommandText = PackedStringTable.ReadString(43264) + tableName + PackedStringTable.ReadString(43351) + unitCondition + PackedStringTable.ReadString(17179);
                // With no userId the query covers locks of all users.
                if (userId.HasValue)
                {
                    cmd.CommandText = cmd.CommandText + PackedStringTable.ReadString(43386) + cmd.AddParameterInValue(PackedStringTable.ReadString(43419), userId.Value);
                }
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position: unit, document id, checkout user, checkout
                        // date.
                        short unitId = ConvertValue<short>(reader, 0);
                        string docId = ConvertValue<string>(reader, 1);
                        int checkoutUserId = ConvertValue<int>(reader, 2);
                        DateTime checkoutDate = ConvertValue<DateTime>(reader, 3);
                        // locationId and archiveId come from the arguments, and only the unit and
                        // document id come from the row.
                        result.Add(new DocLockInfo
                        {
                            eid = new EID(locationId, archiveId, unitId, docId),
                            checkoutUserId = checkoutUserId,
                            checkoutDate = checkoutDate
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the WebDAV name and checkout machine of each locked document in the given
        /// description table. It returns one entry per matching row, each linked back to its lock.
        /// </summary>
        public List<DocCheckoutInfo> LoadDocCheckoutInfo(SwLog swLog, NorneniaDBConnection dbConn, IDbTransaction dbTrans, string descTableName, IEnumerable<DocLockInfo> docLockInfos)
        {
            List<DocCheckoutInfo> result = new List<DocCheckoutInfo>();
            using (new NorneniaStopWatch(swLog, PackedStringTable.ReadString(43432)))
            using (NorneniaDBCommand cmd = dbConn.CreateCommand(dbTrans))
            {
                // The document id parameter is created once with a null value and size 30, then
                // reused for every lock.
                string docIdParameter = cmd.AddParameterIn(PackedStringTable.ReadString(43477), DbType.AnsiString, (object)null, 30);
                cmd.CommandText = PackedStringTable.ReadString(43488) + descTableName + PackedStringTable.ReadString(43575) + docIdParameter;
                // Runs one query per lock. An empty sequence returns an empty list without any
                // query, a lock with no row adds nothing, and a lock with several rows adds
                // several entries.
                foreach (DocLockInfo lockInfo in docLockInfos)
                {
                    // Replaces the parameter value before each execution; the command text stays
                    // the same.
                    cmd.SetParamValue(docIdParameter, lockInfo.eid.DocID);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string webDavName = ConvertValue<string>(reader, 0, null);
                            string checkoutMachine = ConvertValue<string>(reader, 1, null);
                            // Null column values are kept as null because null is the default
                            // passed to ConvertValue.
                            result.Add(new DocCheckoutInfo
                            {
                                webDavName = webDavName,
                                checkoutMachine = checkoutMachine,
                                lockInfo = lockInfo
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the URIs of desktop link rows that match a pattern derived from the item's
        /// ShortUrl. With recursive set, the pattern also extends to deeper URLs.
        /// </summary>
        public IList<ItemURI> GetAnyShares(NorneniaDBConnection con, IDbTransaction trans, ItemURI itemUrl, bool recursive)
        {
            // The URI is cloned before RemoveShare, so the caller's ItemURI is left unchanged.
            if (itemUrl.IsShare)
            {
                itemUrl = itemUrl.Clone();
                itemUrl.RemoveShare();
            }
            string shortUrl = itemUrl.ShortUrl;
            string shortRootUrl = itemUrl.ShortRootUrl;
            // The extra text is inserted right after the short root. If the root ends with the
            // string table suffix, the position moves back 6 characters to land before that
            // suffix, so a 20-character root gives position 14 instead of 20.
            int insertPosition = itemUrl.ShortRootUrl.Length;
            if (shortRootUrl.EndsWith(PackedStringTable.ReadString(43606)))
            {
                insertPosition -= 6;
            }
            string urlPattern = shortUrl.Insert(insertPosition, PackedStringTable.ReadString(43619));
            // Recursive lookups append the same suffix that GetAnyReminder uses.
            if (recursive)
            {
                urlPattern += PackedStringTable.ReadString(43636);
            }
            List<ItemURI> result = new List<ItemURI>();
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                // Queries the desktop links table with the pattern bound to its URL parameter;
                // each returned row becomes a new ItemURI.
                cmd.CommandText = string.Format(PackedStringTable.ReadString(43639)
                    , NorneniaDesktoplinks.TableName
                    , cmd.AddParameterIn(NorneniaDesktoplinks.URL, urlPattern));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string url = reader.GetString(0);
                        result.Add(new ItemURI(url));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Similar to GetAnyShares but with no share removal and no insertion: the pattern starts
        /// as the item's ShortUrl.
        /// </summary>
        public IList<ItemURI> GetAnyReminder(NorneniaDBConnection con, IDbTransaction trans, ItemURI itemUrl, bool recursive)
        {
            List<ItemURI> result = new List<ItemURI>();
            string urlPattern = itemUrl.ShortUrl;
            // The suffix is appended only for a recursive lookup on a URI without an Eid. A URI
            // with an Eid is always matched by its ShortUrl alone.
            if (!itemUrl.HasEid && recursive)
            {
                urlPattern += PackedStringTable.ReadString(43636);
            }
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format(PackedStringTable.ReadString(43750)
                    , ConfigurationFileManager.NorneniaDbSchema
                    , cmd.AddParameterIn(PackedStringTable.ReadString(43867), DbType.AnsiString, urlPattern, 250));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string url = reader.GetString(0);
                        result.Add(new ItemURI(url));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Created on first read and kept in _ipDocTable, so later reads reuse the same descriptor
        /// and do not open a connection.
        /// </summary>
        private IP_DOCTEMPLATE IpDocTable
        {
            get
            {
                IP_DOCTEMPLATE table = _ipDocTable;
                if (table == null)
                {
                    table = _ipDocTable = CreateIpDocTable();
                }
                return table;
            }
        }

        /// <summary>
        /// Opens a connection only while building the descriptor and disposes it before the
        /// descriptor is used.
        /// </summary>
        private IP_DOCTEMPLATE CreateIpDocTable()
        {
            using (NorneniaDBConnection dbCon = ConfigurationFileManager.NorneniaDbConnection)
            {
                return new IP_DOCTEMPLATE(ConfigurationFileManager.NorneniaDbSchema + PackedStringTable.ReadString(43874), dbCon);
            }
        }

        /// <summary>
        /// Inserts a new document template and sets its generated id.
        /// </summary>
        /// <param name="newEntry"></param>
        /// <param name="dbCon"></param>
        /// <param name="dbTrn"></param>
        /// <returns></returns>
        public DocTemplateEntry DocTemplate_Create(DocTemplateEntry newEntry, NorneniaDBConnection dbCon = null, IDbTransaction dbTrn = null)
        {
            // Requires an entry with no Id. An entry that already has one makes the method throw
            // NotImplementedException instead of updating it.
            if (newEntry == null)
            {
                throw new ArgumentNullException(PackedStringTable.ReadString(43905));
            }
            if (newEntry.Id.HasValue)
            {
                throw new NotImplementedException(string.Format(PackedStringTable.ReadString(43922), newEntry.Id));
            }
            // The insert uses a DBContext built from the optional connection and transaction, and
            // it is timed with the module's stopwatch log.
            using (new NorneniaStopWatch(HierarchyModule.SwLog, PackedStringTable.ReadString(44041), newEntry))
            using (DBContext context = ConfigurationFileManager.CreateOrShareConnection(dbCon, dbTrn, false))
            using (NorneniaDBCommandBuilder.Insert insert = context.Connection.CreateInsert(context.Transaction, IpDocTable.TableName))
            {
                insert.SetAutoKeyParameter(IpDocTable.ID.Name, IpDocTable.ID.DataType, 0);
                insert.AddValue(IpDocTable.TENANT_ID, newEntry.TenantId);
                insert.AddValue(IpDocTable.NAME, newEntry.Name);
                insert.AddValue(IpDocTable.DESCRIPTION, newEntry.Description);
                insert.AddValue(IpDocTable.ICON, newEntry.Icon);
                // IsDefault is stored as 1 or 0, which ReadDocTemplateEntry later converts back to
                // bool.
                insert.AddValue(IpDocTable.IS_DEFAULT, newEntry.IsDefault ? 1 : 0);
                insert.AddValue(IpDocTable.TEMPLATE_PATH, newEntry.TemplatePath);
                insert.AddValue(IpDocTable.DOCUMENT_NAME, newEntry.DocumentName);
                insert.Execute();
                // The generated key is converted to long and written into the same entry object
                // that the method returns.
                newEntry.Id = Convert.ToInt64(insert.AutoKeyValue);
            }
            return newEntry;
        }

        /// <summary>
        /// Builds the template SELECT text on first use and keeps it in cacheKey for later calls.
        /// </summary>
        private string cmdDocTemplateSelect
        {
            get
            {
                string select = cacheKey;
                if (select == null)
                {
                    string separator = PackedStringTable.ReadString(17278);
                    // Column order here must match the positions 0 to 7 that ReadDocTemplateEntry
                    // reads, so a column added or moved here has to be changed there too.
                    select = PackedStringTable.ReadString(44098) + IpDocTable.ID.Name
                        + separator + IpDocTable.TENANT_ID.Name
                        + separator + IpDocTable.NAME.Name
                        + separator + IpDocTable.DESCRIPTION.Name
                        + separator + IpDocTable.ICON.Name
                        + separator + IpDocTable.IS_DEFAULT.Name
                        + separator + IpDocTable.TEMPLATE_PATH.Name
                        + separator + IpDocTable.DOCUMENT_NAME.Name
                        + PackedStringTable.ReadString(44115) + IpDocTable.TableName;
                    cacheKey = select;
                }
                return select;
            }
        }

        /// <summary>
        /// Maps one row of the cmdDocTemplateSelect query to a DocTemplateEntry by column position.
        /// </summary>
        private DocTemplateEntry ReadDocTemplateEntry(IDataReader reader)
        {
            return new DocTemplateEntry
            {
                Id = ConvertValue<long>(reader, 0),
                TenantId = ConvertValue<int>(reader, 1),
                Name = ConvertValue<string>(reader, 2),
                Description = ConvertValue<string>(reader, 3),
                Icon = ConvertValue<string>(reader, 4),
                IsDefault = ConvertValue<bool>(reader, 5),
                TemplatePath = ConvertValue<string>(reader, 6),
                DocumentName = ConvertValue<string>(reader, 7)
            };
        }
    }
}
