/*
 * Supplies the fulltext indexer with document data read from the Nornenia database.
 * GetAUDocumentsForIndexer resolves the document level under a hierarchy's root level from a text
 * URI. It runs one row-limited query as the root user and returns the ACL ID and archive-prefixed
 * EID of the documents found, grouped under that URI. GetFulltextDocument builds the record for
 * one document: for folder hierarchies it first queries the folder levels named in the URI by
 * primary key, collecting master item properties, breadcrumb parts and ACL IDs, then queries the
 * document level for the document's ACL ID, share IDs and deleted flag. Both methods call
 * BuildSearchQuery for the select list and field metadata before assembling the command text, and
 * read the reader by fixed column positions in that select list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using App.Common;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.API;
using Nornenia.API.Result;
using HierarchyCommon;
using HierarchyModule;
using WPCommon = wpcommon;

namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>
        /// Gets the a list of documents for the indexer. In this case EIDs and ACL IDs are fetched for the passed URI
        /// </summary>
        public FulltextDocumentResult GetAUDocumentsForIndexer(string textUri, int docResultRowCount, int maxRetries)
        {
            // The result starts with an empty group map and a zero document count, and is returned
            // that way when the query yields no rows.
            FulltextDocumentResult result = new FulltextDocumentResult();
            var itemUri = new ItemURI(textUri);

            // The hierarchy is only used here for its name, which becomes the breadcrumb of the
            // group.
            var hierarchy = HierarchyModule.HierarchyModule.Instance.GetHierarchy(itemUri.HierarchyID);

            // Documents are always taken from the document level of the root level, whatever level
            // the URI itself points at.
            var rootHierarchyLevel = HierarchyModule.HierarchyModule.Instance.GetRootHierarchyLevel(itemUri.HierarchyID);
            var documentHierarchyLevel = rootHierarchyLevel.DocumentLevel;

            var repo = HierarchyModule.HierarchyModule.Instance.GetRepository(documentHierarchyLevel.RepositoryID, false);
            // This prefix is prepended to every EID read from the rows below, so each returned EID
            // carries the archive part for the repository's archive unit.
            string archiveAppendix = GetArchiveEid(repo.archive, documentHierarchyLevel.Repository.archiveUnitName);
            var tokenizedProperties = DataAccess.GetTokenizedProperties(documentHierarchyLevel);

            // The connection, command and reader are disposed by their using blocks, including
            // when the read loop ends early through break.
            using (var con = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (DBAccess.NorneniaDBCommand command = con.CreateCommand())
                {
                    // The root user context is set on this connection before any query runs on it,
                    // so the queries below run as the root user and not as the caller.
                    AccessControlModule.AccessControlModule.Instance.SetCurrentUserContext(NorneniaUser.GetRootUser(), con);

                    string queryFieldDefinition = null;
                    string datatype_warehouse = null;
                    Dictionary<string, SQLFieldInfo> fieldProps;
                    Dictionary<string, SQLFieldInfo> resultFieldProps;
                    // Fills queryFieldDefinition with the select list for the document level,
                    // passed as both level arguments. The reader loop below reads column 0 as the
                    // ACL ID and column 2 as the EID, so those positions depend on the order of
                    // this list.
                    BuildSearchQuery(repo,
                                     out queryFieldDefinition,
                                     out fieldProps, out resultFieldProps,
                                     documentHierarchyLevel,
                                     documentHierarchyLevel,
                                     false,
                                     -1,
                                     true,
                                     ref datatype_warehouse,
                                     true,
                                     false);

                    // Only one of these two parts is filled, depending on the database type; the
                    // other stays empty so that both can be concatenated into the query
                    // unconditionally.
                    string startPartPreproc = "";
                    string startPartNotPreproc = "";

                    if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                    {
                        // On Oracle the row limit is placed at the start of the WHERE clause,
                        // built from encoded fragments around docResultRowCount + 1.
                        startPartPreproc = StringDecoder.ReadString(23054) + (docResultRowCount + 1) + StringDecoder.ReadString(8821);
                    }
                    else
                    {
                        // On other databases the limit goes right after SELECT; for example
                        // docResultRowCount 100 gives "TOP(101) ".
                        startPartNotPreproc = "TOP(" + (docResultRowCount + 1) + ") ";
                    }

                    // Selects from the repository's description table; the level ID is passed as
                    // the first format argument of the assembled text.
                    command.CommandText = String.Format(@"SELECT " + startPartNotPreproc + queryFieldDefinition + " FROM " + documentHierarchyLevel.Repository.fullDescTableName + StringDecoder.ReadString(23088),
                        documentHierarchyLevel.LevelID);
                    // The WHERE text is appended to the SELECT; the level ID and maxRetries are
                    // its format arguments, and on Oracle the row-limit part leads the clause.
                    command.CommandText += String.Format(" WHERE " + startPartPreproc + StringDecoder.ReadString(23099),
                        documentHierarchyLevel.LevelID,
                        maxRetries);

                    // This column list is built once and the same list instance is handed to the
                    // group created below.
                    List<FulltextColumn> properties = new List<FulltextColumn>();
                    foreach (RepositoryField field in documentHierarchyLevel.Repository.repositoryFieldList)
                    {
                        // The Status_ and TerminationDate columns are never reported to the
                        // indexer as document properties.
                        if (field.ColumnName == DocumentFields.Status_.ToString() ||
                            field.ColumnName == DocumentFields.TerminationDate.ToString())
                            continue;

                        properties.Add(new FulltextColumn(field.ColumnName, field.Tokenize, field.ExcludeFromFT));
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        int count = 0;
                        FulltextDocuments fulltextDocuments = null;

                        while (reader.Read())
                        {
                            // The group is created lazily on the first row, so when no row is read
                            // the result has no entry for textUri.
                            if (fulltextDocuments == null)
                            {
                                fulltextDocuments = new FulltextDocuments();
                                fulltextDocuments.LevelId = documentHierarchyLevel.LevelID;
                                // FolderLevelId is set to the parent level of the document level.
                                fulltextDocuments.FolderLevelId = documentHierarchyLevel.ParentLevelID;
                                fulltextDocuments.DocumentProperties = properties;
                                fulltextDocuments.BreadCrumb = hierarchy.hierarchyName;
                                fulltextDocuments.TextUri = textUri;

                                result.DocumentsGroupedByUri.Add(textUri, fulltextDocuments);
                            }

                            FulltextDocument fulltextDocument = new FulltextDocument();

                            // Column 0 is the ACL ID; it is used directly unless the repository
                            // uses custom security.
                            string aclId = DBAccess.ConvertValue<string>(reader, 0);

                            // In custom mode the ACL ID is the repository table ID followed by
                            // each custom column value, each value preceded by
                            // FtPreprocessedValuesJoinChar, in CustomColumns order; with table ID
                            // 12 and values a and b that is 12, J, a, J, b joined, where J is the
                            // join character.
                            if (repo.SecurityMode == RepositorySecurityMode.Custom)
                            {
                                string preprocValue = "";
                                foreach (string customColumn in repo.PreprocessedPermStructure.CustomColumns)
                                {
                                    // The column name is built from the custom column name, an
                                    // encoded fragment and the level ID, so it has to match the
                                    // aliases BuildSearchQuery generated for this level or the
                                    // lookup fails.
                                    var val = reader[(customColumn + StringDecoder.ReadString(8772) + documentHierarchyLevel.LevelID.ToString())];
                                    preprocValue += FtPreprocessedValuesJoinChar + val.ToString();
                                }

                                fulltextDocument.AclId = repo.tableID.ToString() + preprocValue;
                            }
                            else
                            {
                                fulltextDocument.AclId = aclId.ToString();
                            }

                            // Column 2 holds the text EID; the archive prefix is prepended to form
                            // the EID handed to the indexer.
                            string textEid = DBAccess.GetValue<string>(reader, 2);
                            fulltextDocument.Eid = archiveAppendix + textEid;

                            fulltextDocuments.Documents.Add(fulltextDocument);
                            // DocumentCount is kept alongside the group's list and here always
                            // equals the number of documents added in this call.
                            result.DocumentCount++;

                            count++;
                            // The loop stops after docResultRowCount documents although one more
                            // row was requested. The check runs after adding, so docResultRowCount
                            // 0 still adds the first row, since count 1 is already >= 0.
                            if (count >= docResultRowCount)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the fulltext document.
        /// </summary>
        /// <param name="textUri">The text URI of the document.</param>
        /// <param name="textEid">The text EID of the document</param>
        /// <returns>Retrieve a Document object with specified  by SearchEngineModule: LevelNames, PropertyNames and PropertyValues.</returns>
        /// <exception cref="System.ApplicationException">
        /// The hierarchy is not configured for indexing
        /// or
        /// the hierarchy's indexing is generated.
        /// </exception>
        public FulltextDocuments GetFulltextDocument(string textUri, string textEid)
        {
            // The URI is parsed into an ItemURI whose share part, level IDs and key values are
            // used throughout the method.
            var itemUri = new ItemURI(textUri);
            // make sure we do not have a share now as we wouldn't find the hierarchy with this id
            if (itemUri.IsShare)
            {
                itemUri.RemoveShare();
            }

            // The hierarchy comes from the search engine module's hierarchy service; its fulltext
            // setting decides whether the document may be built at all.
            var hierarchy = SearchEngineModule.GetHierarchyService().GetHierarchy(itemUri.HierarchyID);
            string errorMsg = "";

            // Hierarchies marked Not or Gen for fulltext indexing are rejected: the message is
            // formatted with the hierarchy name, logged, then thrown as an ApplicationException.
            if (hierarchy.indexForFulltext == HierarchyInfo.FtIndex.Not)
            {
                errorMsg = string.Format(StringDecoder.ReadString(22567), hierarchy.hierarchyName);
                SearchEngineModule.log.Error(errorMsg);
                throw new ApplicationException(errorMsg);
            }
            else if (hierarchy.indexForFulltext == HierarchyInfo.FtIndex.Gen)
            {
                errorMsg = string.Format(StringDecoder.ReadString(22666), hierarchy.hierarchyName);
                SearchEngineModule.log.Error(errorMsg);
                throw new ApplicationException(errorMsg);
            }

            // A single document object is created here and filled later from the document-level
            // query.
            FulltextDocuments documents = new FulltextDocuments();
            FulltextDocument document = new FulltextDocument();
            documents.TextUri = itemUri.ToString();
            // The EID is parsed and only its text EID is kept; the document-level query parses it
            // again to get the DocID.
            var eid = new EID(textEid);
            document.Eid = eid.TextEid;
            documents.BreadCrumb = hierarchy.hierarchyName;

            // Collects the master item ACL IDs from every folder level visited, in visiting order,
            // and is joined into one string after the folder walk.
            List<string> aclIds = new List<String>();
            using (var con = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (DBAccess.NorneniaDBCommand command = con.CreateCommand())
                {
                    AccessControlModule.AccessControlModule.Instance.SetCurrentUserContext(NorneniaUser.GetRootUser(), con);

                    string queryFieldDefinitionForSecurity = "";
                    string queryFieldDefinition = null;
                    string datatype_warehouse = null;
                    Dictionary<string, SQLFieldInfo> fieldProps;
                    Dictionary<string, SQLFieldInfo> resultFieldProps;
                    // levelID ends up holding the negated ntKey of the last qualifying row and
                    // stays 0 when there is none, which keeps the parent-ACL field unset.
                    int levelID = 0;

                    // if this is a folder hierarchy get the folder levels from the uri
                    if (hierarchy.hierarchyType == HierarchyType.Folder)
                    {
                        // Folder levels of the hierarchy, iterated from the last entry back to the
                        // first below.
                        var levelsOfFolderResult = SearchEngineModule.GetHierarchyService().GetAllFolderHierarchyLevels(itemUri.HierarchyID, null, null);

                        int FolderLevelCount = 0;
                        // need to go backward through the folder levels to build the query for the auth
                        for (int i = levelsOfFolderResult.Count - 1; i >= 0; i--)
                        {
                            // FolderLevelCount counts levels visited so far and is also the level
                            // count of the URI used for this level.
                            FolderLevelCount++;
                            // Only as many levels as the URI has are visited; with 4 folder levels
                            // and a URI of 2 levels, entries 3 and 2 are processed and the loop
                            // stops at entry 1 when the count reaches 3.
                            if (FolderLevelCount > itemUri.GetLevelCount())
                            {
                                break;
                            }

                            var hierarchyLevel = levelsOfFolderResult[i];

                            var repository = SearchEngineModule.GetHierarchyService().GetRepository(hierarchyLevel.RepositoryID, false);
                            // The command is reused for every level and for the document query, so
                            // the previous level's parameters are cleared before this level's keys
                            // are added.
                            command.Parameters.Clear();

                            // The typed key values for this level are taken from the URI derived
                            // for the current count, not from the full URI.
                            string currentUri = itemUri.GetUri(FolderLevelCount);
                            ItemURI currentItemUri = new ItemURI(currentUri);

                            // we only need to authorize on the primary keys as they are unique across
                            // the repository
                            string key = "";
                            int keyCount = 0;
                            var nameValueList = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(currentItemUri, false, true, false);
                            foreach (NameValue nameValue in nameValueList)
                            {
                                keyCount++;

                                RepositoryField pkField = null;
                                // With a single primary key that key is used for any name-value
                                // pair; with several, the pair's name must match a key column
                                // name, otherwise the lookup yields null and an exception is
                                // thrown.
                                if (hierarchyLevel.PrimaryKeys.Count == 1)
                                {
                                    pkField = hierarchyLevel.PrimaryKeys[0];
                                }
                                else
                                {
                                    pkField = hierarchyLevel.PrimaryKeys.FirstOrDefault(x => x.ColumnName == nameValue.Name);
                                }

                                if (pkField == null)
                                {
                                    throw new ApplicationException("Schema has changed. Try to update Workplace metadata cache. ItemUri is " + this.ItemURI.ToString());
                                }

                                // Each condition is preceded by the keyword chosen from keyCount.
                                // With two keys the text reads "(pk1 = p) AND (pk2 = q)", so the
                                // keyword comes before each condition after the first.
                                key += String.Format(" {3} ({0}.{1} = {2})", hierarchyLevel.LevelID, pkField.ColumnName,
                                    command.AddParameterIn(pkField.ColumnName, pkField.DbType, nameValue.Value),
                                    keyCount > 1 ? "AND" : "");
                            }

                            // BuildSearchQuery is called again for this level; it replaces the
                            // security select list and fieldProps, which the reader loop uses to
                            // find column positions.
                            BuildSearchQuery(repository,
                                             out queryFieldDefinitionForSecurity,
                                             out fieldProps, out resultFieldProps,
                                             hierarchyLevel,
                                             hierarchyLevel,
                                             false,
                                             -1,
                                             true,
                                             ref datatype_warehouse,
                                             true,
                                             false);

                            // Any of these four custom modes makes the permission join below use
                            // custom security.
                            bool isCustomSecurity = (repository.SecurityMode == RepositorySecurityMode.Custom ||
                                                     repository.SecurityMode == RepositorySecurityMode.Custom_Preproc_Only ||
                                                     repository.SecurityMode == RepositorySecurityMode.Custom_Preproc ||
                                                     repository.SecurityMode == RepositorySecurityMode.Custom_Preproc_Retval);

                            // Selects this level's row by its primary key conditions from the
                            // repository table joined with the permission join for its security
                            // mode.
                            command.CommandText = String.Format("SELECT " + queryFieldDefinitionForSecurity + " FROM " + repository.fullTableName +
                                StringDecoder.ReadString(23248) + BuildPermissionJoin(hierarchyLevel, repository, isCustomSecurity) +
                                " WHERE " + key,
                                hierarchyLevel.LevelID);
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Column 0 is read as the integer ACL key of the folder row.
                                    int ntKey = DBAccess.ConvertValue<int>(reader, 0);
                                    string customColumnValues = "";
                                    foreach (string key2 in fieldProps.Keys)
                                    {
                                        // Database nulls become empty strings, so properties and
                                        // breadcrumb parts never hold DBNull.
                                        object o = reader[fieldProps[key2].Index];
                                        if (o == DBNull.Value)
                                        {
                                            o = "";
                                        }

                                        // Property names are qualified with the level name; level
                                        // Customer and column Name give Customer.Name.
                                        documents.MasterItemProperties.Add(new FulltextColumnValue(hierarchyLevel.LevelName + "." + key2, o, fieldProps[key2].Tokenize, fieldProps[key2].ExcludeGlobalSearch));

                                        if (repository.SecurityMode == RepositorySecurityMode.Custom)
                                        {
                                            // Only columns listed in CustomColumns contribute to
                                            // the custom ACL value, in fieldProps order.
                                            if (repository.PreprocessedPermStructure.CustomColumns.FirstOrDefault(x => x.Equals(key2)) != null)
                                            {
                                                // add only preprocessed fields as when the rest gets added the ids of users/groups/etcls will change..
                                                customColumnValues += FtPreprocessedValuesJoinChar + o.ToString();
                                            }
                                        }

                                        // We take the name of the LevelNameColumn and the name of the column of the
                                        // NameColumn of the NodeCaption column for the Breadcrumb. The solution with
                                        // comparing column names is very sensitive due to changes in Metadata layer 
                                        // and datatables.
                                        if (String.Equals(key2, hierarchyLevel.ResultFormat.NodeCaptionColumnname,
                                            StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Each folder row whose column matches the node
                                            // caption column adds one breadcrumb part after the
                                            // hierarchy name, joined with the TextConnector.
                                            documents.BreadCrumb += SearchBoxCommon.NamedItemURI.TextConnector + o.ToString();
                                        }
                                    }

                                    if (repository.SecurityMode == RepositorySecurityMode.Custom)
                                    {
                                        // In custom mode the table ID plus the collected values is
                                        // added for every row, without a duplicate check.
                                        aclIds.Add(repository.tableID.ToString() + customColumnValues);
                                    }
                                    else if (repository.SecurityMode != RepositorySecurityMode.Custom_Preproc_Retval)
                                    {
                                        // For folder hierarchies, add negative level ACL
                                        // Do not add this in the recursive search queries in the database plugins as we need the aclids with
                                        // document rights in the query - thus we had to modify the Database Plugin Search to find also rows where the level
                                        // acl is positive
                                        if (hierarchy.Recursive || hierarchy.siteType == Nornenia.Unify.Common.HierarchySiteType.OBJECT_SINGLE_LEVEL_COMPOUND_SEARCHABLE)
                                        {
                                            // Example: ntKey 57 gives levelID -57; a later
                                            // qualifying row overwrites it, so the last one wins.
                                            levelID = (int)-ntKey;
                                        }

                                        // Plain ACL keys are added once each; in
                                        // Custom_Preproc_Retval mode the row contributes no ACL ID
                                        // at all.
                                        if (!aclIds.Contains(ntKey.ToString()))
                                        {
                                            aclIds.Add(ntKey.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Clears the last folder level's key parameters before the document query adds
                    // its own.
                    command.Parameters.Clear();

                    // if we found a parent acl, add it to the result
                    if (levelID < 0)
                    {
                        // Only a negative value is reported, so a hierarchy that never met the
                        // recursive or compound condition leaves this field untouched.
                        documents.ParentFolderAclIdWithDocRight = levelID;
                    }

                    // set master item acl ids concatenated
                    documents.MasterItemAclIds = String.Join(StringDecoder.ReadString(1305), aclIds);

                    // we need to differentiate between a folder and a document hierarchy
                    HierarchyModule.HierarchyLevel documentHierarchyLevel = null;
                    // For folder hierarchies the document level hangs under the level the URI
                    // points at; for compound hierarchies it hangs under the root level.
                    if (hierarchy.hierarchyType == HierarchyType.Folder)
                    {
                        var hierarchyLevel = SearchEngineModule.GetHierarchyService().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
                        documentHierarchyLevel = hierarchyLevel.DocumentLevel;
                    }
                    else if (hierarchy.hierarchyType == HierarchyType.Compound)
                    {
                        documentHierarchyLevel = SearchEngineModule.GetHierarchyService().GetRootHierarchyLevel(itemUri.HierarchyID).DocumentLevel;
                    }

                    // The repository of the document level supplies the key columns, security mode
                    // and tables for the final query.
                    var repo = SearchEngineModule.GetHierarchyService().GetRepository(documentHierarchyLevel.RepositoryID, false);

                    // Builds the select list for the document level; the reader below reads the
                    // ACL ID from column 0 and the deleted flag from column 3.
                    BuildSearchQuery(repo,
                                     out queryFieldDefinition,
                                     out fieldProps, out resultFieldProps,
                                     documentHierarchyLevel,
                                     documentHierarchyLevel,
                                     false,
                                     -1,
                                     true,
                                     ref datatype_warehouse,
                                     true,
                                     false);

                    string whereClause = "";

                    // Unlike the folder-level check, this set leaves out Custom_Preproc_Retval.
                    bool isCustomDocumentSecurity = (repo.SecurityMode == RepositorySecurityMode.Custom ||
                                                    repo.SecurityMode == RepositorySecurityMode.Custom_Preproc_Only ||
                                                    repo.SecurityMode == RepositorySecurityMode.Custom_Preproc);

                    if (hierarchy.hierarchyType == HierarchyType.Folder)
                    {
                        // The first condition matches the repository's first primary key against
                        // the DocID of the stored EID, bound as an AnsiString parameter; the level
                        // ID, column name and parameter name are the format arguments.
                        whereClause = String.Format(StringDecoder.ReadString(23261),
                            documentHierarchyLevel.LevelID,
                            repo.FirstPrimaryKey.ColumnName,
                            command.AddParameterIn(repo.FirstPrimaryKey.ColumnName, DbType.AnsiString, new Nornenia.Archive.EID(document.Eid).DocID));

                        // Foreign key values come from the full URI, linking the document to the
                        // folder it lives in.
                        var foreignKeyValues = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(itemUri, false, true, false);
                        foreach (NameValue nameValue in foreignKeyValues)
                        {
                            RepositoryField fkField = null;
                            // Same resolution rule as for primary keys: a single foreign key is
                            // taken as is, otherwise the name must match, and no match throws.
                            if (documentHierarchyLevel.ForeignKeys.Count == 1)
                            {
                                fkField = documentHierarchyLevel.ForeignKeys[0];
                            }
                            else
                            {
                                fkField = documentHierarchyLevel.ForeignKeys.FirstOrDefault(x => x.ColumnName == nameValue.Name);
                            }

                            if (fkField == null)
                            {
                                throw new ApplicationException("Schema has changed. Try to update Workplace metadata cache. ItemUri is " + this.ItemURI.ToString());
                            }

                            // Each foreign key condition is appended to the WHERE text after the
                            // document key condition.
                            whereClause += String.Format(StringDecoder.ReadString(23290), documentHierarchyLevel.LevelID, fkField.ColumnName,
                                command.AddParameterIn(fkField.ColumnName, fkField.DbType, nameValue.Value));
                        }

                        // Folder documents are read from the level table joined with the
                        // repository's description table and the permission join.
                        command.CommandText = String.Format("SELECT " + queryFieldDefinition + " FROM " + documentHierarchyLevel.FullTableName +
                            StringDecoder.ReadString(23329) + repo.fullDescTableName +
                            StringDecoder.ReadString(23248) + BuildPermissionJoin(documentHierarchyLevel, repo, isCustomDocumentSecurity) +
                            StringDecoder.ReadString(23344) + whereClause,
                            documentHierarchyLevel.LevelID);
                    }
                    else if (hierarchy.hierarchyType == HierarchyType.Compound)
                    {
                        whereClause = String.Format(StringDecoder.ReadString(23261),
                            documentHierarchyLevel.LevelID,
                            repo.FirstPrimaryKey.ColumnName,
                            command.AddParameterIn(repo.FirstPrimaryKey.ColumnName, DbType.AnsiString, new Nornenia.Archive.EID(document.Eid).DocID));

                        // Compound documents are read from the description table with the
                        // permission join only, filtered by the document key.
                        command.CommandText = String.Format("SELECT " + queryFieldDefinition + " FROM " + repo.fullDescTableName +
                            StringDecoder.ReadString(23248) + BuildPermissionJoin(documentHierarchyLevel, repo, isCustomDocumentSecurity) +
                            " WHERE " + whereClause,
                            documentHierarchyLevel.LevelID);
                    }

                    // Level IDs are set from the document level whichever hierarchy type was
                    // handled.
                    documents.LevelId = documentHierarchyLevel.LevelID;
                    documents.FolderLevelId = documentHierarchyLevel.ParentLevelID;

                    // Status_ and TerminationDate are left out of the property list, as in the
                    // indexer query.
                    foreach (RepositoryField field in repo.repositoryFieldList)
                    {
                        if (field.ColumnName == DocumentFields.Status_.ToString() ||
                            field.ColumnName == DocumentFields.TerminationDate.ToString())
                            continue;

                        documents.DocumentProperties.Add(new FulltextColumn(field.ColumnName, field.Tokenize, field.ExcludeFromFT));
                    }

                    // Every row writes into the one document object created before the query and
                    // adds it to the list.
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string aclId = DBAccess.ConvertValue<string>(reader, 0);

                            // Custom mode builds the ACL ID the same way as in the indexer query:
                            // table ID followed by the joined custom column values.
                            if (repo.SecurityMode == RepositorySecurityMode.Custom)
                            {
                                string preprocValue = "";
                                foreach (string customColumn in repo.PreprocessedPermStructure.CustomColumns)
                                {
                                    var val = reader[(customColumn + StringDecoder.ReadString(8772) + documentHierarchyLevel.LevelID.ToString())];
                                    preprocValue += FtPreprocessedValuesJoinChar + val.ToString();
                                }

                                document.AclId = repo.tableID.ToString() + preprocValue;
                            }
                            else
                            {
                                document.AclId = aclId.ToString();
                            }

                            List<int> shareIds, docShareIds;

                            // For each level in the URI's hierarchy, share IDs cached for the
                            // level go to the document group, and share IDs cached for this EID go
                            // to the document.
                            foreach (var itemUriLevel in itemUri.Hierarchy.Levels)
                            {
                                if (HierarchyModule.HierarchyModule.Instance.SharesCache.TryGet(itemUriLevel, null, out shareIds))
                                {
                                    documents.ShareIds.AddRange(shareIds);
                                }

                                if (HierarchyModule.HierarchyModule.Instance.SharesCache.TryGet(itemUriLevel, document.Eid, out docShareIds))
                                {
                                    document.ShareIds.AddRange(docShareIds);
                                }
                            }

                            // Fetch the 'Deleted' attribute
                            document.Deleted = DBAccess.ConvertValue<short>(reader, 3, 0);

                            // When the query returns no row the Documents list stays empty, while
                            // the group still carries properties, breadcrumb and ACL IDs.
                            documents.Documents.Add(document);
                        }
                    }
                }
            }

            // The group is returned with the URI with any share part removed as its TextUri.
            return documents;
        }
    }
}
