/*
 * Moves repository records into and out of a recycle bin, creates and looks up share links stored
 * in DESKTOP_LINKS, and passes name-uniqueness, item-status, hierarchy and repository calls
 * straight on to `dataAccess` or `hierarchyManager`. `LogicalDeleteOperations` runs every step of
 * one delete or restore on a single archive connection and transaction: a stored procedure called
 * with status true, the flag update, the recycle-bin insert or delete, an optional desktop-link
 * delete, fulltext requests, the stored procedure again with status false, an audit entry, then
 * the commits. `CreateShareLink` inserts a DESKTOP_LINKS row through `SaveHierarchyItem`. It then
 * rewrites that row's DESKTOP_NAME to the share form of the URI, records the share in
 * `SharesCache`, queues fulltext requests and stores the share's rights, all before one commit.
 * The remaining members hold no logic of their own, apart from the URI-based status helpers, which
 * pick a document id or a numeric key.
 */
using HierarchyCommon;
using Nornenia;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Extensions;
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using workplace.plugin;
using Nornenia.API.Fulltext;

namespace HierarchyModule
{
    public partial class HierarchyModule : MarshalByRefObject, workplace.IModuleModel
    {
        /// <summary>
        /// With `restore` false, the single row addressed by `uri` gets its valid flag set to 1,
        /// its alias given a timestamp suffix and a recycle-bin row added. With `restore` true, the
        /// flag goes back to 0 and the recycle-bin row for the URI is deleted. Both directions
        /// stamp the acting user and the current time. A repository whose `IsLogicalDeletePossible`
        /// is false is rejected before any database work.
        /// </summary>
        public void LogicalDeleteOperations(Nornenia.API.NorneniaUser pu, Repository rep, ItemURI uri, bool restore)
        {
            if (!rep.IsLogicalDeletePossible)
                throw new NotSupportedException(string.Format("Logical delete not supported for '{0}'!", rep));

            // At least one key is needed, because `conditionsDesktoplinks` is only created inside
            // the loop over these keys and is appended to after it.
            List<Nornenia.API.NameValue> keys = GetKeysForUri(uri);

            object status;
            Ixvavik.Auditing.Action auditEvent;
            string conditions;
            // These three stay empty on restore; only the delete branch fills them from the
            // breadcrumb and writes them into the recycle-bin row.
            string auditConditions = string.Empty;
            string auditEvalData = string.Empty;
            string auditEvalDataShort = string.Empty;

            // Becomes true only when deleting an item that has a `HierarchyPath`. It is the sole
            // guard for running `sqlDeleteDesktoplink`, whose command text is set only in that
            // same case.
            bool needDeleteHierarchyPath = false;

            short archiveID = rep.archiveID;
            string repOwner = rep.owner;

            // The update, alias check and recycle-bin command all run on this archive connection
            // and `trans`; DESKTOP_LINKS work and fulltext requests use the context opened from it
            // below.
            wpcommon.ConfigurationFileManager.ArchiveDB archDB = wpcommon.ConfigurationFileManager.GetArchiveInfo(archiveID);
            using (NorneniaDBConnection connection = archDB.Connect())
            {                
                // `trans` is disposed in the finally block, so if any step throws before `Commit`,
                // it is disposed without being committed.
                IDbTransaction trans = connection.BeginTransaction();
                try
                {
                    using (NorneniaDBCommandBuilder.Update sqlUpdate = connection.CreateUpdate(trans, rep.fullTableName))
                    {
                        using (NorneniaDBCommand sqlCheckAliasExist = connection.CreateCommand(trans))
                        {
                            using (NorneniaDBCommand sqlInsertToRecycle = connection.CreateCommand(trans))
                            {
                                // A second context built on the same connection and transaction.
                                // Its `Connection` and `Transaction` carry the fulltext requests,
                                // and it is committed on its own after `trans`.
                                using (var sqlCtxNorneniaDesktoplinks = wpcommon.ConfigurationFileManager.CreateDefaultConnection(archiveID, connection, trans))
                                using (var sqlDeleteDesktoplink = sqlCtxNorneniaDesktoplinks.CreateCommand())
                                {
                                    // This stored procedure brackets the work: it is called with
                                    // the user id and status true before any change and with
                                    // status false after the fulltext requests, just ahead of the
                                    // audit write and the commits.
                                    using (var sqlStoredProc = DataAccess.CmdGetSetFtTriggerState(trans, connection))
                                    {
                                        sqlStoredProc.SetParamValue(workplace.NORNENIA36Module.PARAM_USERID, pu.Id.Value);
                                        sqlStoredProc.SetParamValue(workplace.NORNENIA36Module.PARAM_STATUS, true);
                                        int spRes = sqlStoredProc.ExecuteNonQuery();

                                        // On restore the condition prefix is a bare "WHERE ", so
                                        // rows match on keys alone. On delete it also demands that
                                        // the flag (NULL read as 0) is not 1, so deleting an
                                        // already recycled row updates nothing and ends in
                                        // `KeyNotFoundException`.
                                        if (restore)
                                        {
                                            status = (short)0;
                                            auditEvent = Ixvavik.Auditing.Action.RECYCLED_RESTORE;
                                            conditions = "WHERE ";
                                            auditEvalData = "delete recycled";
                                        }
                                        else
                                        {
                                            // The alias query is finished inside the key loop,
                                            // with one parameterised "name = value" per key joined
                                            // by " AND ".
                                            sqlCheckAliasExist.CommandText = string.Format(@"SELECT Max({0}.DT_ALIAS) FROM {0} WHERE ", rep.fullTableName);

                                            //In Papierkorb
                                            status = (short)1;
                                            auditEvent = Ixvavik.Auditing.Action.DELETED_RECYCLED;
                                            conditions = "WHERE NVL(" + rep.ValidFlagName + ",0)<>1 AND ";
                                            auditEvalData = "move to recycled";

                                            // The breadcrumb joined with `TextConnector` becomes
                                            // the recycle-bin work path and its last element the
                                            // entry name; `Last()` throws on an empty list.
                                            List<string> breadcrumb = GetBreadcrumbItems(pu, uri.ShortUrl, connection, trans);

                                            auditConditions = String.Join(SearchBoxCommon.NamedItemURI.TextConnector, breadcrumb);
                                            auditEvalDataShort = breadcrumb.Last();
                                        }

                                        // Plain-text description of the affected row for the audit
                                        // log. Only the first key carries the table prefix, and
                                        // values are appended as text. For keys ID=5 and VER=2 it
                                        // reads "TABLE.ID=5 AND VER=2 AND NVL(flag,0)<>1".
                                        StringBuilder conditionsDesktoplinks = null;

                                        // These three columns are set in both directions, so a
                                        // restore also overwrites the deleting user and time with
                                        // the restorer and the restore time.
                                        sqlUpdate.AddSet(rep.ValidFlagName, DbType.Int16, status);
                                        sqlUpdate.AddSet(rep.fullTableName + ".K_BEARBEITER_DEL", DbType.Int32, pu.Id.Value);
                                        sqlUpdate.AddSet(rep.fullTableName + ".DT_CHG_AT_DEL", DbType.DateTime, System.DateTime.Now);

                                        // The fixed prefix chosen above goes in before the per-key
                                        // equality conditions added in the loop.
                                        sqlUpdate.AddConditionString(conditions);
                                        foreach (var keyValue in keys)
                                        {
                                            RepositoryField field = rep.GetField(keyValue.Name);
                                            sqlUpdate.AddConditionEqual(field.ColumnName, field.DbType, keyValue.Value);

                                            if (conditionsDesktoplinks == null)
                                            {
                                                conditionsDesktoplinks = new StringBuilder(rep.fullTableName, 100);
                                                conditionsDesktoplinks.Append(".");
                                            }
                                            else
                                            {
                                                conditionsDesktoplinks.Append(" AND ");

                                                // The separator is added only from the second key
                                                // on, so neither text begins with " AND ".
                                                sqlCheckAliasExist.CommandText += " AND ";
                                            }
                                            if (!restore)
                                            {
                                                // On restore the alias command stays unfinished and
                                                // is never executed, so its parameters are bound
                                                // only when deleting.
                                                sqlCheckAliasExist.CommandText += string.Format("{0} = {1}", keyValue.Name, sqlCheckAliasExist.AddParameterIn(keyValue.Name, field.DbType, keyValue.Value));
                                            }

                                            conditionsDesktoplinks.Append(keyValue.Name);
                                            conditionsDesktoplinks.Append("=");
                                            conditionsDesktoplinks.Append(keyValue.Value);
                                        }
                                        // The trailing flag test is appended in both directions
                                        // and only affects the audit text, not the update.
                                        conditionsDesktoplinks.Append(" AND NVL(" + rep.ValidFlagName + ",0)<>1");

                                        if (restore)
                                        {
                                            // Restore removes the recycle-bin entry by URI; the
                                            // parameter is sized to 260 characters.
                                            sqlInsertToRecycle.CommandText = string.Format("DELETE FROM {0}.IP_RECYCLEBIN WHERE URI={1}", repOwner, sqlInsertToRecycle.AddParameterIn("AC_URI", System.Data.DbType.String, uri.ShortUrl, 260));
                                        }
                                        else
                                        {
                                            // When no alias exists (no row or a NULL maximum),
                                            // DT_ALIAS is left untouched.
                                            object aliasObj = sqlCheckAliasExist.ExecuteScalar();
                                            string alias = null;
                                            if (aliasObj != null && aliasObj != DBNull.Value)
                                            {
                                                alias = aliasObj.ToString();
                                                var moment = System.DateTime.Now;
                                                // The suffix is 14 timestamp digits plus 3
                                                // millisecond digits, 17 in all. With the underscore
                                                // that leaves 255 - 18 = 237 characters for the
                                                // base. "Report" becomes "Report_" plus 17 digits,
                                                // and a 300-character alias is cut to 237 first, so
                                                // the result never exceeds 255.
                                                string sufix = moment.ToString("yyyyMMddHHmmss") + moment.Millisecond.ToString("000");
                                                int maxBaseLen = 255 - (sufix.Length + 1);
                                                if (alias.Length > maxBaseLen)
                                                {
                                                    alias = alias.Substring(0, maxBaseLen);
                                                }
                                                alias = alias + "_" + sufix;

                                                sqlUpdate.AddSet(rep.fullTableName + ".DT_ALIAS", DbType.String, alias);
                                            }

                                            // After the insert command is prepared, AC_NAME and
                                            // AC_WORK_PATH are overwritten with the breadcrumb
                                            // values, each cut to at most 260 characters.
                                            dataAccess.SetCmdInsertIntoRecycleBin(sqlInsertToRecycle, repOwner, pu, uri);

                                            sqlInsertToRecycle.SetParamValue("AC_NAME", ((auditEvalDataShort.Length > System.Int32.Parse("260")) ? auditEvalDataShort.Substring(0, System.Int32.Parse("260")) : auditEvalDataShort));
                                            sqlInsertToRecycle.SetParamValue("AC_WORK_PATH", ((auditConditions.Length > System.Int32.Parse("260")) ? auditConditions.Substring(0, System.Int32.Parse("260")) : auditConditions));

                                            // The desktop link to remove is named by
                                            // `PARAM_SEPARATOR`, then `Http.SEPARATOR`, then the
                                            // hierarchy path, passed as a 4000-character
                                            // parameter.
                                            if (!string.IsNullOrEmpty(uri.HierarchyPath))
                                            {
                                                needDeleteHierarchyPath = true;
                                                //Delete also HierarchyPath
                                                string uriToDelete = string.Format(
                                                        "{0}{1}{2}"
                                                        , Nornenia.API.ItemURI.PARAM_SEPARATOR
                                                        , inPoint.Common.Http.SEPARATOR
                                                        , uri.HierarchyPath
                                                    );

                                                sqlDeleteDesktoplink.CommandText = string.Format("DELETE FROM {0}.DESKTOP_LINKS WHERE DESKTOP_NAME = {1}", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, sqlDeleteDesktoplink.AddParameterIn("AC_URI", System.Data.DbType.String, uriToDelete, 4000));
                                            }
                                        }

                                        // The update runs only after every SET, including the
                                        // optional DT_ALIAS, has been collected. Exactly one row
                                        // must change: zero means missing or already recycled,
                                        // more than one means the keys are ambiguous. Either case
                                        // throws before the recycle-bin command runs, so nothing
                                        // is committed.
                                        int ret = sqlUpdate.Execute();
                                        if (ret == 0)
                                            throw new KeyNotFoundException(string.Format("Object with uri {0} doesn't exist!", uri.ShortUrl));
                                        if (ret > 1)
                                            throw new KeyNotFoundException(string.Format("Ambiguous info for object {0}, more than one object found!", uri.ShortUrl));

                                        ret = sqlInsertToRecycle.ExecuteNonQuery();

                                        if (needDeleteHierarchyPath)
                                            sqlDeleteDesktoplink.ExecuteNonQuery();

                                        // The two index switches are checked independently, so
                                        // both kinds of request can be queued. Restore asks for a
                                        // reindex and undo; delete asks for an item delete and a
                                        // safe document delete.
                                        if (wpcommon.ConfigurationFileManager.IndexIntraFind)
                                        {
                                            var type = restore ? FtRequestActionType.DOCUMENT_DELETE_SAFE_UNDO : FtRequestActionType.DOCUMENT_DELETE_SAFE;
                                            var requestType = restore ? FtRequestActionType.ITEM_REINDEX : FtRequestActionType.ITEM_DELETE;
                                            var itemUpdate = CreateItemFulltextRequest(uri.ShortItemUrl, requestType, true, sqlCtxNorneniaDesktoplinks.Connection, sqlCtxNorneniaDesktoplinks.Transaction);
                                            var success = CreateDocumentFulltextRequest(null, uri.ShortItemUrl, type, true, sqlCtxNorneniaDesktoplinks.Connection, sqlCtxNorneniaDesktoplinks.Transaction);
                                        }

                                        // The search index marks the item as deleted or undeleted,
                                        // matching the direction, through the desktop-links
                                        // context.
                                        if (wpcommon.ConfigurationFileManager.IndexElasticSearch)
                                        {
                                            inPoint.Fulltext.API.IndexAction actionType = restore ? inPoint.Fulltext.API.IndexAction.MARK_AS_UNDELETED : inPoint.Fulltext.API.IndexAction.MARK_AS_DELETED;
                                            InsertFTRequest(uri, false, actionType, null, sqlCtxNorneniaDesktoplinks, -1);
                                        }

                                        sqlStoredProc.SetParamValue(workplace.NORNENIA36Module.PARAM_USERID, pu.Id.Value);
                                        sqlStoredProc.SetParamValue(workplace.NORNENIA36Module.PARAM_STATUS, false);
                                        spRes = sqlStoredProc.ExecuteNonQuery();

                                        Ixvavik.Auditing.DBAuditModule.Write(pu.Id.Value, Ixvavik.Auditing.AuditSource.PAMDESKTOP, auditEvent, conditionsDesktoplinks, auditEvalData);

                                        // `trans` is committed first, then the desktop-links
                                        // context.
                                        trans.Commit();

                                        sqlCtxNorneniaDesktoplinks.Commit();
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {                    
                    trans.Dispose();
                }
            }
        }

        #region Shares
        /// <summary>
        /// Differs from `HierarchyShareDocument` only in the link type passed on, ITEM here and
        /// DOCUMENT there.
        /// </summary>
        public string HierarchyShareItem(Nornenia.API.INornenia4User pu, int hierarchyId, string shareName, string uri, List<Nornenia.Security.AssignedRights> rights, DateTime expiration)
        {
            return CreateShareLink(pu, hierarchyId, shareName, uri, rights, expiration, Nornenia.Archive.API.LinkItemType.ITEM);
        }

        public string HierarchyShareDocument(Nornenia.API.INornenia4User pu, int hierarchyId, string shareName, string uri, List<Nornenia.Security.AssignedRights> rights, DateTime expiration)
        {
            return CreateShareLink(pu, hierarchyId, shareName, uri, rights, expiration, Nornenia.Archive.API.LinkItemType.DOCUMENT);
        }

        /// <summary>
        /// The hierarchy's root level must have a folder level, or an `ApplicationException` is
        /// thrown. Invalid file-name characters are removed from `shareName` before use. The return
        /// value is `itemUri` after it has been converted to share form.
        /// </summary>
        private string CreateShareLink(Nornenia.API.INornenia4User pu, int hierarchyId, string shareName, string uri,
            List<Nornenia.Security.AssignedRights> rights, DateTime expiration, Nornenia.Archive.API.LinkItemType linkType)
        {
            Hierarchy hierarchy = GetHierarchyFull(hierarchyId);
            HierarchyLevel hierarchyLevel = hierarchy.RootHierarchyLevel;
            if (!hierarchyLevel.HasFolderLevel)
            {
                throw new System.ApplicationException(string.Format("Hierarchy {0} does not have a folder level!", hierarchyId));
            }

            shareName = workplace.Utilities.RemoveInvalidFileNameCharacters(shareName);

            Repository rep = hierarchyLevel.FolderLevel.Repository;
            ItemURI itemUri = new ItemURI(uri);

            // The row is first stored with the plain short URL as DESKTOP_NAME and LINKID -1.
            // `expiration` goes into ACTIVEFROM, and LINKSTATE starts at 1.
            List<Nornenia.API.NameValue> fieldsToSet = new List<Nornenia.API.NameValue>();
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.USERID.Name, pu.Id.Value));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.DESKTOP_NAME.Name, itemUri.ShortUrl));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.LINKNAME.Name, shareName));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.LTYPE.Name, (int)linkType));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.DT_CREATION.Name, System.DateTime.Now));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.ACTIVEFROM.Name, expiration));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.LINKSTATE.Name, 1));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.LINKID.Name, -1));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.LASTACCESSED.Name, DateTime.Now));
            fieldsToSet.Add(new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.URL.Name, itemUri.SimpleUrl));


            // Insert, DESKTOP_NAME rewrite, fulltext requests and security all share this
            // transaction; if any of them throws, the `using` disposes it uncommitted.
            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction trans = conn.BeginTransaction())
                {
                    ItemURI aliasHomeUri = new ItemURI(hierarchyId);
                    // `SaveHierarchyItem` is expected to return exactly one value, the new share
                    // id. Any other count throws, and the value is converted to an int below.
                    List<Nornenia.API.NameValue> actualValues = this.SaveHierarchyItem(
                            conn, pu
                            , aliasHomeUri
                            , fieldsToSet, trans, true
                        );
                    if (actualValues.Count != 1)
                        throw new System.ApplicationException("Creation of a share in " + rep.repositoryName + " failed!");


                    int shareId = Convert.ToInt32(actualValues[0].Value);
                    // `ConvertToShare` changes `itemUri` in place using the hierarchy id, folder
                    // level id and share id. The row, addressed through the folder level and share
                    // id, then has DESKTOP_NAME replaced with that new short URL.
                    itemUri.ConvertToShare(hierarchyId, hierarchyLevel.FolderLevel.LevelID, shareId);
                    ItemURI localRelativeUri = new ItemURI(aliasHomeUri.AppendItemToUri(hierarchyLevel.FolderLevel.LevelID, shareId.ToString()));
                    UpdateMasterItem_Internal(
                        conn,
                        pu,
                        localRelativeUri,
                        new List<Nornenia.API.NameValue>
                        {
                            new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.DESKTOP_NAME.Name, itemUri.ShortUrl),
                        },

                        true,
                        trans,
                        false //bCheckoutCheckin
                        );

                    // Document shares are cached under the level and text EID; item shares under
                    // the level and null.
                    if (itemUri.HasEid)
                        SharesCache.Add(itemUri.Level, itemUri.Eid.TextEid, shareId);
                    else
                        SharesCache.Add(itemUri.Level, null, shareId);

                    // These requests use the caller's original `uri` string, not the converted
                    // share URI. An item gets item and document create requests; a document gets
                    // one document request with a single-element EID collection.
                    if (wpcommon.ConfigurationFileManager.IndexIntraFind)
                    {
                        if (itemUri.Eid == null)
                        {
                            var itemUpdate = GetServices().CreateItemFulltextRequest(uri, FtRequestActionType.ITEM_CREATE, true, conn, trans);
                            var success = GetServices().CreateDocumentFulltextRequest(null, uri, FtRequestActionType.DOCUMENT_CREATE_UNSAFE, true, conn, trans);
                        }
                        else
                        {
                            StringCollection eids = new StringCollection();
                            int idx = eids.Add(itemUri.Eid.ToString());
                            var success = GetServices().CreateDocumentFulltextRequest(eids, uri, FtRequestActionType.DOCUMENT_CREATE_UNSAFE, true, conn, trans);
                        }
                    }

                    // The linked item's URI supplies the start folder (its first primary key
                    // parsed as an int) and whether the share points at a document.
                    if (wpcommon.ConfigurationFileManager.IndexElasticSearch)
                    {
                        ItemURI itemOwnerUri = itemUri.GetLinkedItemUri();

                        inPoint.Fulltext.API.IndexActionData args = new inPoint.Fulltext.API.IndexActionData()
                        {
                            ShareName = shareName,
                            ShareStartFolder = Convert.ToInt32(itemOwnerUri.FirstPrimaryKeyAsString),
                            ShareIsDocument = itemOwnerUri.HasEid
                        };

                        GetServices().InsertFTRequest(itemOwnerUri, true, inPoint.Fulltext.API.IndexAction.CREATE, args, conn, trans);
                    }

                    // Rights are stored for the row matched by LINKID = `shareId`, with `aclId` 0,
                    // inside the same transaction.
                    List<Nornenia.API.NameValue> updateFirst = new List<Nornenia.API.NameValue>() { new Nornenia.API.NameValue(DataAccess.NorneniaDesktoplinks.LINKID.Name, shareId) };
                    RepositoryDB.DataAccess.SetPreprocessedSecurity(
                        rep, updateFirst,
                        rights,
                        conn, trans,
                        aclId: 0);

                    trans.Commit();
                }
            }

            return itemUri.ToString();
        }

        /// <summary>
        /// Returns DESKTOP_NAME for the given LINKID, converted with null as the fallback. The
        /// caller's connection and transaction are handed to `CreateOrShareConnection`, so the
        /// lookup can run inside an open transaction.
        /// </summary>
        public string FindShareName(int shareId, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var dbCtx = wpcommon.ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (var cmd = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
                {
                    cmd.FormatCommandText(
                        "SELECT {0}.DESKTOP_NAME FROM {0}.DESKTOP_LINKS WHERE DESKTOP_LINKS.LINKID={1}"
                        , wpcommon.ConfigurationFileManager.NorneniaDbSchema
                        , cmd.AddParameterIn(DataAccess.NorneniaDesktoplinks.LINKID.Name, System.Data.DbType.Int32, shareId)
                        );
                    return Nornenia.DB.DBAccess.ConvertValue(cmd.ExecuteScalar(), (string)null);
                }
            }
        }

        /// <summary>
        /// Counts DESKTOP_LINKS rows whose DESKTOP_NAME equals the URI's short URL with four
        /// `PARAM_SEPARATOR` characters inserted at the end of its root part. It runs on the
        /// caller's connection and transaction.
        /// </summary>
        public int GetShareLinkCount(NorneniaDBConnection con, IDbTransaction trans, ItemURI uri)
        {
            string uriToResolve = uri.ShortUrl;
            string shortRootUrl = uri.ShortRootUrl;
            int rootLength = uri.ShortRootUrl.Length;
            if (shortRootUrl.EndsWith(ItemURI.URL_WIN_PARAM_BEG))
            {
                rootLength -= 6; //be shure to diminish the virtual disk name too!
            }

            string forDesktopInsert = uriToResolve.Insert(rootLength,
                    "" + ItemURI.PARAM_SEPARATOR + ItemURI.PARAM_SEPARATOR + ItemURI.PARAM_SEPARATOR
                    + ItemURI.PARAM_SEPARATOR
                    );

            using (var cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format(@"
SELECT Count(*) 
FROM {0}.DESKTOP_LINKS 
WHERE DESKTOP_LINKS.DESKTOP_NAME = {1}"
                    , wpcommon.ConfigurationFileManager.NorneniaDbSchema
                    , cmd.AddParameterIn(DataAccess.NorneniaDesktoplinks.DESKTOP_NAME.Name, System.Data.DbType.String, forDesktopInsert)
                );

                int x = System.Convert.ToInt32(cmd.ExecuteScalar());

                return x;
            }
        }

        /// <summary>
        /// Opens its own connection and runs without a transaction. K_BEABTTER is read for the
        /// share, falling back to -1, and compared with the user's id.
        /// </summary>
        public bool IsShareOwner(Nornenia.API.INornenia4User pu, int shareId)
        {
            using (NorneniaDBConnection norneniaDb = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (var cmd = norneniaDb.CreateCommand(null))
                {
                    cmd.FormatCommandText(
                        "SELECT {0}.K_BEABTTER FROM {0}.DESKTOP_LINKS WHERE DESKTOP_LINKS.LINKID={1}"
                        , wpcommon.ConfigurationFileManager.NorneniaDbSchema
                        , cmd.AddParameterIn(DataAccess.NorneniaDesktoplinks.LINKID.Name, System.Data.DbType.Int32, shareId)
                        );

                    object o = cmd.ExecuteScalar();
                    int k_beabtter = Nornenia.DB.DBAccess.ConvertValue(o, -1);

                    return (k_beabtter == pu.Id.Value);
                }
            }

        }

        #endregion
        #region ValidationMethodWorkplace
        /// <summary>
        /// Marked obsolete with error set to true, so any call to this or the update variant fails
        /// to compile. Both pass `true` for create and `false` for update to the same helper.
        /// </summary>
        [Obsolete("This method was replaced with ItemIsNameUnique! Will be removed after 2020.2!", true)]
        public string ItemIsNameUniqueForCreate(string parentUri, string newItemName, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            return dataAccess.ItemIsNameUnique_Obsolete(parentUri, newItemName, true, connection, transaction);
        }

        [Obsolete("This method was replaced with ItemIsNameUnique! Will be removed after 2020.2!", true)]
        public string ItemIsNameUniqueForUpdate(string itemUri, string itemName, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            return dataAccess.ItemIsNameUnique_Obsolete(itemUri, itemName, false, connection, transaction);
        }

        /// <summary>
        /// Obsolete only as a warning; still forwards to `dataAccess.ItemIsNameUnique` unchanged.
        /// </summary>
        [Obsolete("This method was replaced with UnifyWCF.ElementIsNameUnique ! Will be removed after 2020.4!")]
        public inPoint.Common.NameUnique ItemIsNameUnique(string parentUri, string webDavName, int maxLength, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            return dataAccess.ItemIsNameUnique(parentUri, webDavName, maxLength, connection, transaction);
        }

        public ItemURI FindItemByName(DBContext dbCtx, ItemURI itemUri, string webDavName)
        {
            return dataAccess.FindItemByName(dbCtx, itemUri, webDavName);
        }

        /// <summary>
        /// The `ItemStatus_Get`, `_Set` and `_Change` overloads forward unchanged, addressing an
        /// item by element id or a document by doc id.
        /// </summary>
        public Nornenia.Unify.Common.ItemStatuses ItemStatus_Get(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int elementId)
        {
            return dataAccess.ItemStatus_Get(con, trans, hierarchyId, elementId);
        }

        public Nornenia.Unify.Common.ItemStatuses ItemStatus_Get(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId)
        {
            return dataAccess.ItemStatus_Get(con, trans, hierarchyId, docId);
        }

        public int ItemStatus_Set(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int elementId, Nornenia.Unify.Common.ItemStatuses newStatus)
        {
            return dataAccess.ItemStatus_Set(con, trans, hierarchyId, elementId, newStatus);
        }

        public int ItemStatus_Set(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId, Nornenia.Unify.Common.ItemStatuses newStatus)
        {
            return dataAccess.ItemStatus_Set(con, trans, hierarchyId, docId, newStatus);
        }

        public int ItemStatus_Change(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int elementId, Nornenia.Unify.Common.ItemStatuses changeStatus, bool add)
        {
            return dataAccess.ItemStatus_Change(con, trans, hierarchyId, elementId, changeStatus, add);
        }

        public int ItemStatus_Change(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId, Nornenia.Unify.Common.ItemStatuses changeStatus, bool add)
        {
            return dataAccess.ItemStatus_Change(con, trans, hierarchyId, docId, changeStatus, add);
        }

        /// <summary>
        /// A document URI is addressed by `Eid.DocID`; otherwise the first primary key is parsed
        /// with `Convert.ToInt32`, which throws on non-numeric text. The count returned is
        /// discarded.
        /// </summary>
        public void ItemStatus_SetItemStatus(NorneniaDBConnection dbConn, IDbTransaction dbTran, ItemURI itemURI, Nornenia.Unify.Common.ItemStatuses changeStatus, bool add)
        {

            if (itemURI.HasEid)
            {
                var setUpdateStatus = ItemStatus_Change(dbConn, dbTran, itemURI.HierarchyID, itemURI.Eid.DocID, changeStatus, add);
            }
            else
            {
                var setUpdateStatus = ItemStatus_Change(dbConn, dbTran, itemURI.HierarchyID, Convert.ToInt32(itemURI.FirstPrimaryKeyAsString), changeStatus, add);
            }
        }

        /// <summary>
        /// Same body as `ItemStatus_SetItemStatus`: it picks the doc-id or element-id overload from
        /// `HasEid` and discards the count.
        /// </summary>
        public void ItemStatus_Change(NorneniaDBConnection dbConn, IDbTransaction dbTran, ItemURI itemURI, Nornenia.Unify.Common.ItemStatuses changeStatus, bool add)
        {

            if (itemURI.HasEid)
            {
                var setUpdateStatus = ItemStatus_Change(dbConn, dbTran, itemURI.HierarchyID, itemURI.Eid.DocID, changeStatus, add);
            }
            else
            {
                var setUpdateStatus = ItemStatus_Change(dbConn, dbTran, itemURI.HierarchyID, Convert.ToInt32(itemURI.FirstPrimaryKeyAsString), changeStatus, add);
            }
        }

        /// <summary>
        /// Runs without a caller connection or transaction; null is passed for both.
        /// </summary>
        public inPoint.Common.NameUnique ShareIsNameUnique(string shareName, bool isDocument, int maxLength)
        {
            return dataAccess.ShareIsNameUnique(shareName, isDocument, maxLength, null, null);
        }

        #endregion

        #region hierarchy
        #region Hierarchy


        /// <summary>
        /// Name-only checks go to `dataAccess`, while the id-and-name overload below goes to
        /// `hierarchyManager`.
        /// </summary>
        public bool ExistsHierarchy(string hierarchyName)
        {
            return dataAccess.ExistsHierarchy(hierarchyName);
        }


        public bool ExistsHierarchy(int hierarchyID, string hierarchyName)
        {
            return hierarchyManager.ExistsHierarchy(hierarchyID, hierarchyName);
        }
        #endregion
        #region Hierarchy - call from WEB API

        /// <summary>
        /// SaveHierarchy is called only for creating new hierarchy!
        /// </summary>
        public int SaveHierarchy(
            string name,
            string componentid,
            string internalid,
            string description,
            HierarchyCommon.HierarchyType hierarchyType,
            int tenantId,
            bool globalSearchAllowed,
            bool indexForFulltext
        )
        {
            return dataAccess.SaveHierarchy(
                name,
                componentid,
                internalid,
                description,
                hierarchyType,
                tenantId,
                globalSearchAllowed,
                indexForFulltext
                );
        }

        /// <summary>
        /// Connection and transaction are optional and forwarded as given, so the creation can join
        /// a caller's transaction.
        /// </summary>
        public int CreateHierarchy(HierarchyInfo hierarchy, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return dataAccess.CreateHierarchy(hierarchy, connection, transaction);
        }

        /// <summary>
        /// `status` is nullable and forwarded as is, together with the two change flags.
        /// </summary>
        public void UpdateHierarchy(int hierarchyID, string name, string componentid, string description, 
            bool hierarchyChange, bool departmentChange, int tenantId, bool globalSearchAllowed, 
            bool indexForFulltext, Nornenia.ComponentStatus? status
        )
        {
            dataAccess.UpdateHierarchy(
                hierarchyID,
                name,
                componentid,
                description,
                hierarchyChange,
                departmentChange,
                tenantId,
                globalSearchAllowed,
                indexForFulltext,
                status
                );
        }

        public void RenameHierarchy(int hierarchyID, string name)
        {
            dataAccess.RenameHierarchy(hierarchyID,name);
        }

        #endregion
        #endregion
        #region Repository
        /// <summary>
        /// Lookups by type and by EID forward their `includeAll` flag to `hierarchyManager`.
        /// </summary>
        public List<Repository> GetRepositories(RepositoryObjectType repositoryObjectType, bool exactType, bool includeAll = false)
        {
            return hierarchyManager.GetRepositoriesByType(repositoryObjectType, exactType, includeAll);
        }

        public Repository FindFirstRepositoryForEid(EID eid, bool includeAll = false)
        {
            return hierarchyManager.GetRepositoryByEid(eid, includeAll);
        }

        /// <summary>
        /// The owner-filtered lookup always passes false for the include-all argument and copies
        /// the result into a new list.
        /// </summary>
        public List<Repository> GetRepositories(RepositoryObjectType repositoryObjectType, bool exactType, string owner)
        {
            return hierarchyManager.GetRepositoriesByTypeAndOwner(repositoryObjectType, exactType, owner, false).ToList();
        }

        /// <summary>
        /// Parses the string into an `ItemURI` and resolves it through the `ItemURI` overload.
        /// </summary>
        public Repository GetRepositoryForUri(string uri)
        {
            ItemURI itemUri = new ItemURI(uri);

            return GetRepositoryForUri(itemUri);
        }
        #endregion
    }
}
