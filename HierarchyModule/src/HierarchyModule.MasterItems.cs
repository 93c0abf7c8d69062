/*
 * Updates, deletes, soft-deletes and restores single rows ("master items") in the repository table
 * behind a hierarchy level, addressed by an ItemURI. The update and delete paths each run a keyed
 * UPDATE or DELETE inside a database transaction. Around that statement they switch off the
 * database fulltext trigger for the user and queue IntraFind or Elasticsearch fulltext requests
 * themselves, then switch the trigger back on. After the transaction ends, each path writes an
 * audit entry built from the table name and key values. Soft delete and restore share one routine
 * and differ only by a flag.
 */
namespace HierarchyModule
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Threading;
    using System.Xml.Serialization;
    using AppCore;
    using HierarchyCommon;
    using inPoint.Fulltext.API;
    using log4net;
    using Nornenia.API;
    using Nornenia.API.Fulltext;
    using Nornenia.Archive.API;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using Nornenia.UIDataProvider.HierarchyModule;
    using Ixvavik.Auditing;
    using SearchBoxCommon;
    using workplace;
    using workplace.plugin;
    using workplace.server.usermodule;

    public partial class HierarchyModule : MarshalByRefObject, IModuleModel
    {
        /// <summary>
        /// update the item in the database
        /// </summary>
        public string UpdateMasterItem_Internal(NorneniaDBConnection conn, INornenia4User pu, ItemURI uri, List<NameValue> masterItemFields, bool isShare, System.Data.IDbTransaction tran, bool createFtRequestByTrigger = true)
        {
            // Key values of the item as currently addressed by the URI; these form the WHERE
            // clause, so the old key still finds the row when the update changes a key column.
            List<NameValueEx> primaryKeyFields = this.GetTypedPrimaryKeyValuesForUri(uri, false, true, false);

            Repository rep = this.GetHierarchyLevel(uri.HierarchyID, uri.LevelID).Repository;
            int execute_result = 0;

            if (masterItemFields == null || masterItemFields.Count == 0)
            {
                throw new ArgumentException(Labels.NoValuesProvided);
            }

            // The list is passed by ref, so the sanitizing step may replace the list itself as
            // well as change its entries.
            SanitizeFileNameValue(ref masterItemFields);

            if (primaryKeyFields == null || primaryKeyFields.Count == 0)
            {
                throw new ArgumentException(Labels.NoValuesProvided);
            }

            // Every repository primary key must be addressed by the URI, otherwise the update
            // could hit more than one row.
            if (primaryKeyFields.Count != rep.PrimaryKeys.Count)
            {
                throw new ArgumentException(Labels.PrimarykeyListCountMustFit);
            }

            // Rejects a key that is present with a non-null value whose text is empty; a null
            // value does not match this check.
            RepositoryField invalidField = rep.PrimaryKeys.FirstOrDefault(pField => primaryKeyFields.Any(p => p.Name == pField.Name) &&
                                                                                    primaryKeyFields.First(p => p.Name == pField.Name).Value != null &&                                        
                                                                                    string.IsNullOrEmpty(primaryKeyFields.First(p => p.Name == pField.Name).Value.ToString()));
            if (invalidField != null)
            {
                throw new ArgumentException(string.Format(Labels.InvalidUpdateRequest, invalidField.ColumnName));
            }

            HierarchyLevel level = this.GetHierarchyLevel(uri.HierarchyID, uri.LevelID);

            // For a child item, the parent's key is written into this level's foreign key column,
            // so the row stays attached to the parent the URI names.
            ItemURI parentUri = (ItemURI)uri.Parent;
            if (parentUri != null && !parentUri.IsRoot)
            {
                // set the foreign key value
                List<NameValue> primKey = GetKeysForUri(parentUri);
                // Only a single-column parent key can be mapped onto the one ForeignKey column.
                if (primKey.Count > 1)
                {
                    throw new ArgumentException(Labels.OperationNotSupportedForMultipleKeys);
                }

                // Renames the parent key so it is written as the foreign key. Example: parent key
                // ID=42 becomes ForeignKey=42, and it replaces any value the caller sent for that
                // column.
                primKey[0].Name = level.ForeignKey;
                foreach (NameValue pair in primKey)
                {
                    int foundIndex = masterItemFields.FindIndex(p => p.Name == pair.Name);
                    if (foundIndex >= 0)
                    {
                        masterItemFields[foundIndex].Value = pair.Value;
                    }
                    else
                    {
                        masterItemFields.Add(new NameValue(pair.Name, pair.Value));
                    }
                }
            }
            else
            {
                // At the root of a recursive level, the PARENT column is forced to 0, which marks
                // a top-level node.
                if (level.Recursive)
                {
                    int foundIndex = masterItemFields.FindIndex(p => p.Name == FulltextFields.PARENT);
                    if (foundIndex >= 0)
                    {
                        masterItemFields[foundIndex].Value = 0;
                    }
                    else
                    {
                        masterItemFields.Add(new NameValue(FulltextFields.PARENT, 0));
                    }
                }
            }

            StringBuilder strBuilder = null;

            // Marks that this method owns the transaction. Only then does it commit and dispose
            // it; a transaction passed in by the caller is left for the caller to commit.
            bool isOpenTransaction = false;
            try
            {
                if (tran == null)
                {
                    tran = conn.BeginTransaction();
                    isOpenTransaction = true;
                }

                using (NorneniaDBCommandBuilder.Update update = conn.CreateUpdate(tran, rep.fullTableName))
                {
                    // Command that turns the fulltext trigger on or off for a user; it is run only
                    // on the non-trigger path below.
                    using (NorneniaDBCommand dbCmd = DataAccess.CmdGetSetFtTriggerState(tran, conn))
                    {
                        using (NorneniaDBCommand dbCmd1 = conn.CreateCommand(tran))
                        {
                            // Starts a SELECT of the node caption column; the key loop below
                            // appends the parameterized WHERE conditions.
                            dbCmd1.CommandText =
                              string.Format(
                                           @"SELECT {0} FROM {1} WHERE ",
                                            level.ResultFormat.NodeCaptionColumnname,
                                            level.Repository.fullTableName);

                            // Every field goes into the SET list. Primary key fields are also
                            // copied into the URI, so the returned URI string carries the new key
                            // values.
                            foreach (NameValue pair in masterItemFields)
                            {
                                RepositoryField field = rep.PrimaryKeys.FirstOrDefault(p => p.Name == pair.Name);
                                if (field != null)
                                {
                                    // Pk from URI set new value
                                    if (uri.PrimaryKeys.Count == 1)
                                        uri.PrimaryKeys[0].Value = pair.Value.ToString();
                                    // only if is set
                                    else
                                    {
                                        NameValueString itemField = uri.PrimaryKeys.FirstOrDefault(p => p.Name == pair.Name);
                                        if (itemField != null)
                                        {
                                            // In a multi-key URI, an empty new value for a key
                                            // column is rejected before any SQL runs.
                                            if (pair.Value == null || string.IsNullOrEmpty(pair.Value.ToString()))
                                            {
                                                throw new ApplicationException(string.Format(Nornenia.DataProvider.Labels.ItemNotFound, pair.Name));
                                            }

                                            itemField.Value = pair.Value.ToString();
                                        }
                                    }
                                }

                                // Maps the field name to its column name and database type for the
                                // SET clause.
                                RepositoryField columnField = rep.GetField(pair.Name);

                                update.AddSet(columnField.ColumnName, columnField.DbType, pair.Value);
                            }

                            string strJoin = "";
                            // Builds three things in step: the UPDATE condition, the audit text
                            // and the caption query. Example: keys A=1, B=2 give the audit text
                            // "table WHERE A=1 AND B=2" and a caption query with " A=<param> AND
                            // B=<param>".
                            foreach (var keyValuePair in primaryKeyFields)
                            {
                                update.AddConditionEqual(keyValuePair.Name, keyValuePair.DbType, keyValuePair.Value);

                                if (strBuilder == null)
                                {
                                    strBuilder = new StringBuilder(rep.fullTableName, 100);
                                    strBuilder.Append(" WHERE ");
                                }
                                else
                                {
                                    strBuilder.Append(" AND ");
                                    // strJoin stays empty for the first key, so the caption query
                                    // gets no leading AND after "WHERE".
                                    strJoin = " AND ";
                                }

                                strBuilder.Append(keyValuePair.Name);
                                strBuilder.Append("=");
                                strBuilder.Append(keyValuePair.Value);
                                dbCmd1.CommandText +=
                                    string.Format(
                                        @"{0} {1}={2}",
                                        strJoin,
                                        keyValuePair.Name,
                                        dbCmd1.AddParameterIn(keyValuePair.Name, keyValuePair.DbType, keyValuePair.Value));
                            }

                            string NodeCaptionValue = "";

                            // The caption is read only when the caller changes the caption column.
                            // It is read before the update runs, so it holds the stored value.
                            var nodeCaption = masterItemFields.FirstOrDefault(p => p.Name == level.ResultFormat.NodeCaptionColumnname);

                            if (nodeCaption != null)
                            {
                                var nodeCaptionValueObj = dbCmd1.ExecuteScalar();

                                NodeCaptionValue = nodeCaptionValueObj == null ? "" : nodeCaptionValueObj.ToString();
                            }

                            // When the trigger should not create fulltext requests, and the item
                            // is not a share, the trigger is disabled before the UPDATE. Otherwise
                            // the database would queue requests as well.
                            if (createFtRequestByTrigger == false && !isShare)
                            {
                                dbCmd.SetParamValue(ARGS.PARAM_IN_USERID, pu.Id.Value);
                                dbCmd.SetParamValue(ARGS.PARAM_IN_DISABLE_TRIGGER, true);
                                dbCmd.ExecuteNonQuery();
                            }


                            execute_result = update.Execute();

                            if (createFtRequestByTrigger == false && !isShare)
                            {
                                // Queues the fulltext requests the trigger would otherwise have
                                // created, for each index that is switched on in the
                                // configuration.
                                if (wpcommon.ConfigurationFileManager.IndexIntraFind)
                                {
                                    CreateItemFulltextRequest(uri.ShortItemUrl, FtRequestActionType.fta_ItemUpdateContent, true, null, null);
                                    CreateDocumentFulltextRequest(null, uri.ShortItemUrl, FtRequestActionType.fta_ItemSetInfo, true, null, null);
                                }
                                if(wpcommon.ConfigurationFileManager.IndexElasticSearch)
                                {
                                    InsertFTRequest(uri);
                                }
                             


                                // Re-enables the trigger for this user within the same
                                // transaction, after the requests are queued.
                                dbCmd.SetParamValue(ARGS.PARAM_IN_USERID, pu.Id.Value);
                                dbCmd.SetParamValue(ARGS.PARAM_IN_DISABLE_TRIGGER, false);
                                dbCmd.ExecuteNonQuery();
                            }
                        }
                    }

                }

                if (isOpenTransaction)
                {
                    tran.Commit();
                }
            }
            finally
            {
                if (isOpenTransaction)
                {
                    tran.Dispose();
                }
            }


            // strBuilder is never null here, because the key list was checked to be non-empty. The
            // audit entry is written only after the transaction has been committed or released.
            strBuilder.Append(" updated");
            ResourceManager rm = new ResourceManager(this.GetType().Namespace + ".localisation.HierarchyModule", System.Reflection.Assembly.GetAssembly(this.GetType()));
            string strDescription = rm.GetString("DB_HIERARCHY_AUDIT_TITLE_DB_MODIFY_ROW", System.Threading.Thread.CurrentThread.CurrentUICulture);

            DBAuditModule.Write(pu.Id.Value, AuditSource.asrc_HierarchyModule, Ixvavik.Auditing.Action.auac_Modify, strBuilder, strDescription, null);


            // Returns the URI, whose key values may now have been changed by the key-field loop
            // above.
            return uri.ToString();
        }

        /// <summary>
        /// delete the masterItem
        /// </summary>
        public bool DeleteMasterItem(
          NorneniaUser pu,
          Repository rep,
          ItemURI uri,
          bool modifyShareItself)
        {
            // Resolves the key values from the URI, then uses the list-based overload.
            List<NameValue> primaryKey = this.GetKeysForUri(uri);
            return this.DeleteMasterItem(pu, rep, primaryKey, uri, modifyShareItself);
        }

        private ItemURI CreateDefaultItemUri(Repository rep, List<NameValue> primaryKey)
        {
            return new ItemURI();
        }

        public bool DeleteMasterItem(
      NorneniaUser pu,
      Repository rep,
      List<NameValue> primaryKey,
      ItemURI itemUri,
      bool modifyShareItself = false)
        {
            int deletedCount = 0;
            if (primaryKey == null || primaryKey.Count == 0)
                throw new ArgumentException(Labels.NoValuesProvided_2);
            if (itemUri == null)
                itemUri = this.CreateDefaultItemUri(rep, primaryKey);
            TenantConfig tCfgItemUri = null;
            // Every repository primary key must be present in the supplied list. Extra names are
            // allowed through to GetField below.
            RepositoryField invalidField = rep.PrimaryKeys.FirstOrDefault(pField => !primaryKey.Any(p => p.Name == pField.Name));
            if (invalidField != null)
                throw new ArgumentException(string.Format(Labels.InvalidUpdateRequest, invalidField.ColumnName));
            StringBuilder strBuilder = null;
            using (NorneniaDBConnection dbCon = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction tran = dbCon.BeginTransaction())
                {
                    using (NorneniaDBCommandBuilder.Delete delete = dbCon.CreateDelete(tran, rep.fullTableName))
                    {
                        using (NorneniaDBCommand dbCmd = DataAccess.CmdGetSetFtTriggerState(tran, dbCon))
                        {
                            // The fulltext trigger stays off for the whole delete, so the only
                            // fulltext requests are the ones queued explicitly below. It is turned
                            // back on before the commit.
                            dbCmd.SetParamValue(ARGS.PARAM_IN_USERID, pu.Id.Value);
                            dbCmd.SetParamValue(ARGS.PARAM_IN_DISABLE_TRIGGER, true);
                            dbCmd.ExecuteNonQuery();
                            foreach (NameValue nameValue in primaryKey)
                            {
                                RepositoryField keyField = rep.GetField(nameValue.Name);
                                delete.AddConditionEqual(keyField.ColumnName, keyField.DbType, nameValue.Value);
                                // The audit text is built alongside the conditions; the non-empty
                                // check above ensures strBuilder exists after the loop.
                                if (strBuilder == null)
                                {
                                    strBuilder = new StringBuilder(rep.fullTableName, 100);
                                    strBuilder.Append(" WHERE ");
                                }
                                else
                                    strBuilder.Append(" AND ");

                                strBuilder.Append(nameValue.Name);
                                strBuilder.Append("=");
                                strBuilder.Append(nameValue.Value);
                            }
                            deletedCount = delete.Execute();
                            // Cleanup runs only when a row was actually deleted and the URI is a
                            // plain hierarchy item with a path, not a share, search form or
                            // workflow URI.
                            if (deletedCount > 0 && !string.IsNullOrEmpty(itemUri.HierarchyPath) && !itemUri.IsShare && !itemUri.IsSearchForm && !itemUri.IsWorkflow)
                            {
                                // The tenant configuration is fetched here and used after the
                                // trigger is restored, to delete the item's extra attribute data.
                                tCfgItemUri = this.hierarchyManager.GetTenantConfigUri(pu, itemUri);
                                using (NorneniaDBCommand cleanUpCmd = DataAccess.CmdCreateCleanUpAfterDelete(dbCon, tran, false, wpcommon.ConfigurationFileManager.IndexElasticSearch))
                                {
                                    // Cleanup gets the linked item's short URL, the item's own
                                    // short URL, and the linked item's simple URL for workflow
                                    // data.
                                    cleanUpCmd.SetParamValue(ARGS.PARAM_IN_ITEM_SHORT_URL, itemUri.GetLinkedItemUri().ShortItemUrl);
                                    cleanUpCmd.SetParamValue(ARGS.PARAM_IN_DES_ITEM_SHORT_URL, itemUri.ShortItemUrl);
                                    // extend for clean up workflow DB
                                    cleanUpCmd.SetParamValue(ARGS.PARAM_IN_WFM_URI, itemUri.GetLinkedItemUri().SimpleUrl);
                                    cleanUpCmd.ExecuteNonQuery();
                                }
                            }
                            // Fulltext removal requests are queued in the same transaction, so
                            // they are committed or dropped together with the delete. They are
                            // queued even when no row was deleted.
                            if (wpcommon.ConfigurationFileManager.IndexIntraFind)
                            {
                                this.CreateItemFulltextRequest(itemUri.ShortItemUrl, FtRequestActionType.fta_ItemRemove, true, dbCon, tran);
                                this.CreateDocumentFulltextRequest(null, itemUri.ShortItemUrl, FtRequestActionType.fta_ItemAddContent, true, dbCon, tran);
                            }
                            if (wpcommon.ConfigurationFileManager.IndexElasticSearch)
                            {
                                InsertFTRequest(itemUri, modifyShareItself, IndexAction.Delete, connection: dbCon, transaction: tran);
                            }
                            dbCmd.SetParamValue(ARGS.PARAM_IN_USERID, pu.Id.Value);
                            dbCmd.SetParamValue(ARGS.PARAM_IN_DISABLE_TRIGGER, false);
                            dbCmd.ExecuteNonQuery();

                            // Extra attribute data is removed through the deleter's own commit,
                            // separate from the database transaction committed below.
                            if (tCfgItemUri != null)
                            {
                                using (UserDataDeleter deleter = new UserDataDeleter(tCfgItemUri))
                                {
                                    deleter.DeleteExtraAttributeData(itemUri);
                                    deleter.Commit();
                                }
                            }

                            // If anything above throws, the using block disposes the transaction
                            // without this commit.
                            tran.Commit();
                        }
                    }
                }
            }
            // The audit entry is written after the connection is closed, using the accumulated
            // "table WHERE key=value" text.
            strBuilder.Append(" deleted");
            ResourceManager resourceManager = new ResourceManager(this.GetType().Namespace + ".localisation.HierarchyModule", Assembly.GetAssembly(this.GetType()));
            string desc = resourceManager.GetString("DB_HIERARCHY_AUDIT_TITLE_DB_DELETE_ROW", Thread.CurrentThread.CurrentUICulture);
            DBAuditModule.Write(pu.Id.Value, AuditSource.asrc_HierarchyModule, Ixvavik.Auditing.Action.auac_Delete, strBuilder, desc, null);
            // True when at least one row matched the key conditions.
            return deletedCount > 0;
        }

        /// <summary>
        /// LogicalDelteMaster
        /// </summary>
        public void LogicalDeleteMasterItem(NorneniaUser pu, Repository rep, ItemURI uri)
        {
            // Soft delete and restore share LogicalDeleteOperations; false selects delete.
            this.LogicalDeleteOperations(pu, rep, uri, false);
        }

        /// <summary>
        /// LogicalRestroreMasterItem
        /// </summary>
        public void LogicalRestoreMasterItem(NorneniaUser pu, Repository rep, ItemURI uri)
        {
            // Passing true makes the shared routine undo the logical delete.
            this.LogicalDeleteOperations(pu, rep, uri, true);
        }
    }
}
