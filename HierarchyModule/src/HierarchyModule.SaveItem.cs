/*
 * Inserts a new master item row into the repository table of the hierarchy level below a given
 * URI, then registers it in the in-memory hierarchy, queues full-text indexing and writes an audit
 * entry. SaveHierarchyItem first rewrites the caller's field list: it fixes ParentArchiveItemID
 * for recursive hierarchies and copies the parent's key into the level's foreign key column. It
 * then chooses one of three insert paths, depending on whether all primary key values were
 * supplied and on the key's type and count. The full-text trigger state is switched on before the
 * insert and off after the indexing requests. UpdateMasterItem is a public wrapper over
 * UpdateMasterItem_Internal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Nornenia.API;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using workplace;
using HierarchyCommon;
using wpcommon;
using Nornenia.API.Fulltext;

namespace HierarchyModule
{
	/// <summary>
	/// Hierarchy (document plant) service implementation.
	/// Contains actual database operations to access document plant's structures.
	/// </summary>
    public partial class HierarchyModule : MarshalByRefObject, IModuleModel
    {
        /// <summary>
        /// Creates new document / container item in the hierarchy and defines relationship
        /// between the document and the parent container (the container MUST exist).
        /// </summary>
        internal List<NameValue> SaveHierarchyItem(NorneniaDBConnection connection, INornenia4User pu, ItemURI uri, List<NameValue> masterItemFields, IDbTransaction transaction, bool contentFullTextOnly = false)
        {

            // A null or empty field list is rejected before anything is touched, because every
            // insert path builds its column list from these fields.
            if (masterItemFields == null || masterItemFields.Count == 0)
                throw new ArgumentException("NoFieldValuesForCreateMasterItem");
            SanitizeFileNameValue(ref masterItemFields);

            // The level returned here is the one the new item is created in, so its repository,
            // foreign key and recursion flag drive the steps below.
            HierarchyLevel level = GetNextFolderLevel(uri);
            List<RepositoryField> primaryKey = new List<RepositoryField>();
            List<NameValue> newKeyValues = new List<NameValue>();

            // In a recursive hierarchy, any ParentArchiveItemID from the caller is discarded and
            // recomputed from the URI, so the stored value follows the URI path and not the input.
            if (hierarchyManager.Hierarchies[uri.HierarchyID].Recursive)
            {
                if (level.Repository.repositoryFieldList.Contains("ParentArchiveItemID"))
                {
                    var parent = masterItemFields.FirstOrDefault(nv => nv.Name == "ParentArchiveItemID");
                    if (parent != null)
                    {
                        masterItemFields.RemoveAll(nv => nv.Name == "ParentArchiveItemID");
                    }
                    if (!uri.IsRoot)
                    {
                        // The loop climbs from the given URI until the current node's hierarchy is
                        // the root, keeping the first key of each step. parentId therefore ends as
                        // the key of the topmost item on the path, not the immediate parent. For a
                        // path root/7/12/30 it ends as 7.
                        ItemURI parentUri = new ItemURI((string)uri);
                        string parentId = parentUri.FirstPrimaryKeyAsString;
                        while (!parentUri.Hierarchy.IsRoot)
                        {
                            parentId = parentUri.FirstPrimaryKeyAsString;
                            parentUri = (ItemURI)parentUri.Parent;
                        }
                        int tmp = 0;
                        // A key that does not parse as an int adds no ParentArchiveItemID at all,
                        // so the insert then goes ahead without that column.
                        if (int.TryParse(parentId, out tmp))
                        {
                            masterItemFields.Add(new NameValue("ParentArchiveItemID", tmp));
                        }
                    }
                    else
                    {
                        // Items created directly under the root get 0 as their parent ID at insert
                        // time.
                        masterItemFields.Add(new NameValue("ParentArchiveItemID", 0));
                    }
                }
                // In case of folders should be used only foreign key
                if (masterItemFields.FirstOrDefault(field => field.Name == level.ForeignKey) != null)
                {
                    // The foreign key value is removed here because it is filled in again from the
                    // URI below, so a caller-supplied value never reaches the insert.
                    int i = masterItemFields.RemoveAll(field => field.Name == level.ForeignKey);
                }
            }
            if (level == null)
            {
                throw new ApplicationException(string.Format("LevelNotFound2", uri.ShortUrl));
            }
            Repository repository = level.Repository;

            // Only master item repositories can be inserted into here. Any other repository type
            // throws before the database is touched.
            if (repository.repositoryObjectType != RepositoryObjectType.MasterItem)
            {
                throw new Exception(String.Format("ExpectingRepositoryType.Generic", repository.repositoryName, repository.repositoryObjectType, RepositoryObjectType.MasterItem));
            }

            // Check that master items has same primary keys
            bool isPrimaryKeyCreate = true;          // when true the created master item has Primary Key amongst properties
            // primaryKeyExists becomes true only if the repository declares a primary key.
            // isNewInsert is cleared only on Oracle with a non-numeric key column, which rules out
            // the autoincrement path.
            bool primaryKeyExists = false;
            bool isNewInsert = true;

            if (uri != null)
            {
                if (!uri.IsRoot)
                {
                    // The parent URI must resolve to exactly one key. Its first key is renamed to
                    // the level's foreign key column and then overwrites or adds that field, so
                    // the new row points at its parent.
                    List<NameValue> keyList = GetKeysForUri(uri);
                    if (keyList.Count > 1)
                    {
                        throw new ArgumentException("AssignFolderForManyItems");
                    }
                    // If the 2+ hierarchy insert the foreign key given in the hierarchy level settings.
                    keyList[0].Name = level.ForeignKey;

                    foreach (NameValue key in keyList)
                    {
                        int keyItemIdx = masterItemFields.FindIndex(nvScan => nvScan.Name == key.Name);
                        if (keyItemIdx >= 0)
                        {
                            masterItemFields[keyItemIdx].Value = key.Value;
                        }
                        else
                        {
                            masterItemFields.Add(new NameValue(key.Name, key.Value));
                        }
                    }
                }
                else
                {
                    // At the root of a recursive level, ParentArchiveItemID is forced to 0,
                    // overwriting any value left from the earlier step.
                    if (level.Recursive)
                    {
                        int i = masterItemFields.FindIndex(nv => nv.Name == "ParentArchiveItemID");
                        if (i >= 0)
                        {
                            masterItemFields[i].Value = 0;
                        }
                        else
                        {
                            masterItemFields.Add(new NameValue("ParentArchiveItemID", 0));
                        }
                    }
                }
            }

            // Check that all primary key fields are presented; Check presence of primary key fields in the input list:
            foreach (RepositoryField f in repository.PrimaryKeys)
            {
                // For each primary key column, the loop looks for a matching input field. A
                // missing one clears isPrimaryKeyCreate and empties newKeyValues, so the
                // supplied-keys path is taken only when every key column is present.
                primaryKeyExists = true;
                if (ConfigurationFileManager.NorneniaDbType == DatabaseType.Oracle)
                    if (!IsNumericDbType(f.DbType))
                        isNewInsert = false;

                NameValue nvPrimaryKeyValue = masterItemFields.FirstOrDefault(nvScan => nvScan.Name == f.ColumnName);

                if (nvPrimaryKeyValue == null)
                {
                    isPrimaryKeyCreate = false;
                    newKeyValues.Clear();
                }
                else 
                {
                    newKeyValues.Add(nvPrimaryKeyValue);
                }

                primaryKey.Add(f);
            }

            // The trigger state command is run with ENABLE true before the insert and with ENABLE
            // false after the full-text requests. Both calls reuse the same command and are tied
            // to the user ID.
            using (var cmd = DataAccess.CmdGetSetFtTriggerState(transaction, connection))
            {
                cmd.SetParamValue("PAMUSERID", pu.Id.Value);
                cmd.SetParamValue("ENABLE", true);
                cmd.ExecuteNonQuery();

                // With all keys supplied, every field is written as given, and newKeyValues
                // already holds the caller's key values as the result.
                if (isPrimaryKeyCreate && primaryKeyExists)
                {
                    // Insert with the supplied primary keys
                    using (var insertCmd = connection.CreateInsert(transaction, repository.fullTableName))
                    {
                        foreach (NameValue nv in masterItemFields)
                        {
                            // GetField is looked up by the input name, so every entry in
                            // masterItemFields must name a repository field.
                            RepositoryField field = repository.GetField(nv.Name);
                            insertCmd.AddValue(field.ColumnName,
                                               field.DbType,
                                               nv.Value);
                        }

                        insertCmd.Execute();
                    }
                }
                else if (isNewInsert && primaryKey.Count == 1)
                {
                    // Generate new PK using autoincrement
                    using (var insertCmd = connection.CreateInsert(transaction, repository.fullTableName))
                    {
                        foreach (NameValue nv in masterItemFields)
                        {
                            RepositoryField field = repository.GetField(nv.Name);
                            insertCmd.AddValue(field.ColumnName,
                                               field.DbType,
                                               nv.Value);
                        }

                        // The autoincrement path is used only for a single key column that Oracle
                        // would accept as numeric. The generated value, read from AutoKeyValue
                        // after Execute, becomes the only entry of the returned key list.
                        insertCmd.SetAutoKeyParameter(primaryKey[0].ColumnName, DbType.Int32, 0);
                        insertCmd.Execute();
                        newKeyValues.Add(new NameValue(primaryKey[0].ColumnName, insertCmd.AutoKeyValue));
                    }
                }
                else
                {
                    // The fallback builds the INSERT text by hand so that the generated key
                    // columns can be read back with RETURNING. It covers composite keys and
                    // non-numeric Oracle keys.
                    using (var insertCmd = connection.CreateCommand(transaction))
                    {
                        StringBuilder insert = new StringBuilder();
                        StringBuilder insertValues = new StringBuilder();
                        StringBuilder returning = new StringBuilder();

                        bool isOracle = insertCmd.IsOracle;

                        foreach (NameValue nv in masterItemFields)
                        {
                            if (insert.Length > 0)
                            {
                                insert.Append(InPointGeneralDef.c_Comma);
                                insertValues.Append(InPointGeneralDef.c_Comma);
                            }

                            RepositoryField field = repository.GetField(nv.Name);
                            insert.Append(field.ColumnName);
                            // AddParameterIn returns the placeholder text for each value, so
                            // insertValues lists placeholders in the same order as the column
                            // names in insert.
                            insertValues.Append(insertCmd.AddParameterIn(field.ColumnName, field.DbType, nv.Value));
                        }

                        foreach (RepositoryField key in primaryKey)
                        {
                            if (returning.Length > 0)
                            {
                                returning.Append(InPointGeneralDef.c_Comma);
                            }

                            // On Oracle, each key column is followed by an output parameter
                            // placeholder. Elsewhere only the column names are listed.
                            if (isOracle)
                            {
                                returning.AppendFormat("{0}{1}", key.ColumnName,
                                    insertCmd.AddParameterOut("out" + key.ColumnName, key.DbType, key.DataLength));
                            }
                            else
                            {
                                returning.AppendFormat("{0}", key.ColumnName);
                            }
                        }

                        // The position of RETURNING depends on the database. Example on Oracle for
                        // table T with fields A, B and key ID: INSERT INTO T (A,B) VALUES (pA,pB)
                        // RETURNING ID followed by the out placeholder. On other databases,
                        // RETURNING ID comes before VALUES.
                        insertCmd.CommandText = string.Format("INSERT INTO {0} ({1}){2} VALUES ({3}){4}", repository.fullTableName, insert, 
                            isOracle ? "" : " RETURNING " + returning.ToString() , insertValues,
                            isOracle ? " RETURNING " + returning.ToString() : "");

                        if (!isOracle)
                        {
                            using (IDataReader inserted = insertCmd.ExecuteReader())
                            {
                                // Only the first returned row is read, and each key column value
                                // in it is appended to newKeyValues.
                                if (inserted.Read())
                                {

                                    foreach (RepositoryField key in primaryKey)
                                    {
                                        newKeyValues.Add(new NameValue(key.ColumnName, Nornenia.DB.DBAccess.GetValue<object>(inserted, key.ColumnName, null)));
                                    }
                                }

                                foreach (RepositoryField key in primaryKey)
                                {
                                    newKeyValues.Add(new NameValue(key.ColumnName, insertCmd.GetParameterValueEx("out" + key.ColumnName)));
                                }
                            }
                        }
                        else // Oracle
                        {
                            // On Oracle, the statement returns no reader. The generated keys are
                            // read from the out parameters named "out" plus the column name.
                            insertCmd.ExecuteNonQuery();
                            foreach (RepositoryField key in primaryKey)
                            {
                                newKeyValues.Add(new NameValue(key.ColumnName, insertCmd.GetParameterValueEx("out" + key.ColumnName)));
                            }
                        }
                    }
                }

                // The key values are joined with spaces, each followed by a space, and this text
                // becomes the audit record of the insert.
                var keyValuesSB = newKeyValues.Aggregate(new StringBuilder(), (acc, i) => acc.Append(i + " "));

                if (uri.IsRoot)
                {
                    if (level.Repository.repositoryFieldList.Contains("ParentArchiveItemID"))
                    {
                        // The first returned key is cast directly to int, so this root-level
                        // branch requires an int key value.
                        int parentItemID = ((int)newKeyValues[0].Value);
                        // Refresh Hierarchy cache
                        ItemURI parentUri = new ItemURI(uri.HierarchyID);
                        ItemURI.HierarchyTree newMasterItem = parentUri.Hierarchy.AddChild(level.LevelID, parentItemID.ToString());
                        // The new item is added to the cached hierarchy under the root.
                        // UpdateMasterItem_Internal is then called with the root URI and the new
                        // ID as ParentArchiveItemID, inside the same transaction.
                        UpdateMasterItem_Internal(connection, pu, parentUri, new List<NameValue> { new NameValue("ParentArchiveItemID", parentItemID) }, false, transaction, false);
                    }
                }

                HierarchyLevel folderLevel = GetHierarchyLevel(uri.HierarchyID, uri.LevelID).FolderLevel;
                ItemURI foldItemUri = new ItemURI(uri.ToString());
                // The copy of the URI is extended with a child at the folder level, built from the
                // new key values. Its string form is what the full-text requests receive.
                ItemURI.HierarchyTree newFoldItem = foldItemUri.Hierarchy.AddChild(folderLevel.LevelID, new NameValueStringList(newKeyValues));

                if (!contentFullTextOnly)
                {
                    bool fulltextVisible = true;
                    NameValue fulltextACLIDNV = masterItemFields.FirstOrDefault(nv => nv.Name == ArchiveDefinition.DocumentFieldID.AclID);
                    // An item whose AclID equals the all-denied ACL is not queued for full-text
                    // indexing. A null or DBNull AclID leaves it visible.
                    if (fulltextACLIDNV != null && fulltextACLIDNV.Value != null && fulltextACLIDNV.Value != DBNull.Value)
                    {
                        if (Convert.ToInt32(fulltextACLIDNV.Value) == DefaultAclAllDeniedAclId)
                        {
                            fulltextVisible = false;
                        }
                    }
                    if (fulltextVisible)
                    {
                        // The two index settings are checked independently, so both engines can
                        // receive an insert request for the same item.
                        if (ConfigurationFileManager.IndexIntraFind)
                        {
                            GetServices().CreateItemFulltextRequest(foldItemUri.ToString(), FtRequestActionType.Insert, false, connection, transaction);
                        }
                        if (ConfigurationFileManager.IndexElasticSearch)
                        {
                            InsertFTRequest(foldItemUri, false, inPoint.Fulltext.API.IndexAction.Insert, null, null, null, -1); 
                        }
                    }

                }
                cmd.SetParamValue("PAMUSERID", pu.Id.Value);
                cmd.SetParamValue("ENABLE", false);
                cmd.ExecuteNonQuery();

                // log added master Item + added master item's component(s) 
                var rm = new System.Resources.ResourceManager(GetType().Namespace + ArchiveDefinition.ResourceStringArchiveFileName, System.Reflection.Assembly.GetAssembly(GetType()));
                // The audit label comes from a resource set named from this type's namespace plus
                // the archive resource file name, in the current UI culture.
                string resourceStringArchiveFile = rm.GetString("ArchiveFile", System.Threading.Thread.CurrentThread.CurrentUICulture);
                Ixvavik.Auditing.DBAuditModule.Write(pu.Id.Value, Ixvavik.Auditing.AuditSource.Archive, Ixvavik.Auditing.Action.Insert, keyValuesSB, resourceStringArchiveFile);
            }
            // The result is the primary key list of the new row, taken from the input, the
            // autoincrement value or the RETURNING values, depending on the path used.
            return newKeyValues;

        }


        /// <summary>
        /// Update master item fields
        /// </summary>
        /// <param name="pu">INornenia4User</param>
        /// <param name="uri">ItemURI of updated master item</param>
        /// <param name="masterItemFields">List of new MasterItem fields</param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        public string UpdateMasterItem(INornenia4User pu, ItemURI uri, List<NameValue> masterItemFields, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // Both false flags are passed through unchanged to the shared internal update, and the
            // caller's connection and transaction are reused.
            return UpdateMasterItem_Internal(connection, pu, uri, masterItemFields, false, transaction, false);
        }
    }
}
