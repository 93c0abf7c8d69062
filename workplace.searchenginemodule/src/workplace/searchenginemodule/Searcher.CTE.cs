/*
 * Builds the metadata that search queries are assembled from, and holds a few search helpers. The
 * nested CTE class collects hierarchy levels for a folder, tree-view or document search. It gives
 * every selected column a running 1-based position and records which levels are recursive,
 * non-recursive and document levels, along with the sort order. Searcher also checks whether a
 * document is marked deleted by running a scalar query against its repository table, turns saved
 * search parameters into form search fields, and registers flat per-level SQL info keyed by level
 * name. All hierarchy and repository lookups go through the hierarchy module services.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Nornenia.API;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using HierarchyCommon;
using wpcommon;
using System.Data;
using log4net;
using HierarchyModule;
using Nornenia.Forms.Search;


namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        public partial class CTE
        {
            /// <summary>
            /// These are filled only by the constructor; each SQLFieldInfo carries the column
            /// position that fieldIndex handed out when it was added.
            /// </summary>
            public List<SQLFieldInfo> DocFields;
            public List<SQLFieldInfo> NonRecursiveFields;
            public List<SQLFieldInfo> RecursiveFields;

            public HierarchyLevel DocLevel;
            public HierarchyLevel NonRecursiveLevel;
            public HierarchyLevel RecursiveLevel;
            public HierarchyLevel MailboxLevel;

            public int MaxRetries;
            public int PacketSize;

            public List<string> OrderBy;
            public List<string> SortDirection;

            /// <summary>
            /// Fixed positions; they are constants and are not derived from the running fieldIndex
            /// the constructor uses.
            /// </summary>
            public const int TempDocIdIndex = 0;
            public const int TempAclIdIndex = 1;
            public const int TempDocdeletedIndex = 2;
            public const int TempIdIndex = 3;

            /// <summary>
            /// UriIndex, BreadCrumbIndex and AclIdsIndex are set only for Folder searches, and
            /// IdIndex only for Document searches; in every other case they stay 0.
            /// </summary>
            public int UriIndex;
            public int BreadCrumbIndex;
            public int AclIdsIndex;
            public int IdIndex;

            public string EidPrefix;
            public ItemURI ItemURI;
            public CTE.CTEType cteType;
            public List<int> AllLevelIds;
            public CTE(Nornenia.Archive.INorneniaArchive paa, ItemURI itemUri, int packetSize, int maxRetries, CTEType cteType)
            {
                ItemURI = itemUri;
                DocFields = new List<SQLFieldInfo>();
                NonRecursiveFields = new List<SQLFieldInfo>();
                RecursiveFields = new List<SQLFieldInfo>();
                this.cteType = cteType;
                PacketSize = packetSize;
                MaxRetries = maxRetries;
                // Folder searches sort by FolderName and all other types by DocumentID; the one
                // "ASC" entry in SortDirection pairs with the one OrderBy column by position.
                OrderBy = (cteType == CTEType.Folder) ? new List<string>() { DocumentFields.FolderName.ToString() } : new List<string>() { DocumentFields.DocumentID.ToString() };
                SortDirection = new List<string>() { "ASC" };
                HierarchyLevelList levels = null;
                if (cteType == CTEType.Folder)
                {
                    // For a non-root URI, the URI's own level is appended after its folder
                    // hierarchy levels, so it is the last one visited in the loop below.
                    levels = HierarchyModule.HierarchyModule.GetServices().GetAllFolderHierarchyLevels(itemUri.HierarchyID, itemUri.LevelID);
                    if (!itemUri.IsRoot)
                        levels.Add(HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID));
                }
                if (cteType == CTEType.FolderWithTreeView)
                {
                    // Tree-view searches look only at the root's folder level, not at the full
                    // level chain.
                    HierarchyLevel root = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(itemUri.HierarchyID);
                    levels = new HierarchyLevelList();
                    levels.Add(root.FolderLevel);
                }
                else if (cteType == CTEType.Document)
                    levels = HierarchyModule.HierarchyModule.GetServices().GetAllFolderHierarchyLevels(itemUri.HierarchyID);

                // Each column takes the next value of this counter through pre-increment, so
                // positions start at 1 and have no gaps. Example: a Folder search gets Uri=1,
                // BreadCrumb=2, AclIds=3, then non-recursive fields 4, 5 and so on. A Document
                // search gets Id=1 and non-recursive fields from 2.
                int fieldIndex = 0;

                bool isPk = false;
                bool isFk = false;
                if (cteType == CTEType.Folder)
                {
                    UriIndex = ++fieldIndex;
                    BreadCrumbIndex = ++fieldIndex;
                    AclIdsIndex = ++fieldIndex;
                }

                if (cteType == CTEType.Document)
                {
                    IdIndex = ++fieldIndex;
                }
                // Only the first recursive level becomes RecursiveLevel. Every non-recursive level
                // adds its fields, but NonRecursiveLevel ends up holding the last one visited.
                foreach (HierarchyLevel level in levels)
                {
                    if (level.Recursive)
                    {
                        if (RecursiveLevel == null) //Use the first one for the main table fields
                        {
                            if (cteType == CTEType.Document)
                            {
                                DocLevel = level.DocumentLevel;
                                // The EID prefix is built from the archive location and the
                                // archive and unit IDs of the document level's repository, taken
                                // from that first recursive level.
                                EidPrefix = new Nornenia.Archive.EID(paa.Location,DocLevel.Repository.archiveID,(short)DocLevel.Repository.archiveUnitID).Prefix();
                            }
                            RecursiveLevel = level;
                        }
                    }
                    else
                    {
                        NonRecursiveLevel = level;
                        foreach (RepositoryField repositoryField in level.Repository.repositoryFieldList)
                        {
                            if (ExcludeItemFieldFromFulltext(repositoryField))
                                continue;
                            // A column counts as primary key only when it matches the repository's
                            // first primary key, and as foreign key only when it is the
                            // ParentFolderID column; isFk is passed in two argument positions.
                            isPk = repositoryField.ColumnName == level.Repository.FirstPrimaryKey.ColumnName;
                            isFk = repositoryField.ColumnName == DocumentFields.ParentFolderID.ToString();
                            NonRecursiveFields.Add(new SQLFieldInfo(repositoryField.ColumnName, ++fieldIndex, repositoryField.Tokenize, repositoryField.ExcludeFromFT, isFk, isPk, repositoryField.DataType, level.LevelID, isFk));
                        }
                    }
                }

                //Add the Id (pk) from the DLB for all document searches
                if( cteType == CTEType.Document)
                {
                    // The document Id column takes IdIndex, which is 1, ahead of all level fields,
                    // and is tagged with the document level's ID.
                    DocFields.Add(new SQLFieldInfo(DocumentFields.Id.ToString(), IdIndex, false, true, false, true, FieldType.AnsiStringFixedLength, DocLevel.LevelID,false));
                }



                // Recursive-level fields are numbered after all non-recursive fields, continuing
                // the same counter.
                if (RecursiveLevel != null)
                {
                    foreach (RepositoryField repositoryField in RecursiveLevel.Repository.repositoryFieldList)
                    {
                        if (ExcludeItemFieldFromFulltext(repositoryField))
                            continue;
                        isPk = repositoryField.ColumnName == RecursiveLevel.Repository.FirstPrimaryKey.ColumnName;
                        isFk = repositoryField.ColumnName == DocumentFields.ParentFolderID.ToString();
                        RecursiveFields.Add(new SQLFieldInfo(repositoryField.ColumnName, ++fieldIndex, repositoryField.Tokenize, repositoryField.ExcludeFromFT, isFk, isPk, repositoryField.DataType, RecursiveLevel.LevelID,isFk));
                    }
                }
                else
                {
                    // Only the tree-view type may lack a recursive level; Folder and Document
                    // searches stop here with an exception.
                    if (cteType != CTEType.FolderWithTreeView)
                    {
                        throw new ApplicationException(String.Format("Recursive hierarchy level required to search for folders itemUri:{0}", itemUri));
                    }
                }
                // IsMailbox asks the hierarchy service afresh on every read; mailbox hierarchies
                // also record the root's folder level.
                if (IsMailbox)
                {
                    MailboxLevel = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(ItemURI.HierarchyID).FolderLevel;
                }
            }

            public bool IsMailbox
            {
                get
                {
                    HierarchyInfo hierarchyInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(ItemURI.HierarchyID);
                    return hierarchyInfo.siteType == Nornenia.Unify.Common.HierarchySiteType.mailbox;
                }
            }

            /// <summary>
            /// Joins each OrderBy column with the SortDirection entry at the same position.
            /// Example: aliasWithDot "d." with OrderBy [DocumentID] and SortDirection [ASC] gives
            /// "d.DocumentID ASC". An empty OrderBy gives "". SortDirection needs at least as many
            /// entries as OrderBy.
            /// </summary>
            public String GetOrderByClause(string aliasWithDot)
            {
                String orderByClause = "";
                for (int index = 0; index < OrderBy.Count; index++)
                {
                    if (index > 0)
                        orderByClause += ",";
                    orderByClause += aliasWithDot + OrderBy[index] + " " + SortDirection[index];
                }
                return orderByClause;
            }
            /// <summary>
            /// Only the Uri column is left out of the item field lists the constructor builds.
            /// </summary>
            public bool ExcludeItemFieldFromFulltext(RepositoryField f)
            {
                return f.ColumnName == DocumentFields.Uri.ToString();
            }
            /// <summary>
            /// Matches the Uri, ACLs and Breadcrumb columns.
            /// </summary>
            public bool ExcludeDocFieldFromFulltext(RepositoryField f)
            {
                return f.ColumnName == DocumentFields.Uri.ToString() ||
                    f.ColumnName == DocumentFields.Uri.ToString() ||
                    f.ColumnName == DocumentFields.ACLs.ToString() ||
                    f.ColumnName == DocumentFields.Breadcrumb.ToString();
            }
        }
        /// <summary>
        /// Plain holder of three string values; nothing here fills or reads it.
        /// </summary>
        public class FtMailboxInfo
        {
            public String Id;
            public String WebDavName;
            public String AclId;
        }

        /// <summary>
        /// Holds two read flags, both false unless set through the two-argument constructor or the
        /// properties.
        /// </summary>
        private class AccessRights
        {
            private bool readAllowed = false;
            private bool readAllowedForDocOwner = false;
            public AccessRights() { }
            public AccessRights(bool readAllowed, bool readAllowedForDocOwner) {
                this.ReadAllowed = readAllowed;
                this.ReadAllowedForDocOwner = readAllowedForDocOwner;
            }
            public bool ReadAllowed { get { return readAllowed; } set { readAllowed = value; } }
            public bool ReadAllowedForDocOwner { get { return readAllowedForDocOwner; } set { readAllowedForDocOwner = value; } }
        }
        /// <summary>
        /// Parses the URI and EID, rejects hierarchies whose full text is indexed on disk or as
        /// XLSX, and picks the document level by hierarchy type. It then runs a scalar query keyed
        /// on the EID's DocID. The result is true only when the first returned value has the text
        /// "d"; when no row comes back it is false.
        /// </summary>
        public bool IsDocumentDeleted(string textUri, string textEid)
        {
            Nornenia.API.ItemURI itemUri = new ItemURI(textUri);
            Nornenia.Archive.EID eid = new EID(textEid);
            int shareId = itemUri.ShareId;
            HierarchyCommon.HierarchyInfo hierarchyInfo = SearchEngineModule.GetHierarchyService().GetHierarchy(itemUri.HierarchyID);
            string msg = "";
            // Both unsupported index kinds are logged before the exception is thrown, so the error
            // reaches the log even if the caller swallows it.
            if(hierarchyInfo.indexForFulltext == HierarchyInfo.FtIndex.disk)
            {
                msg = string.Format("Search Error - IsDocumentDeleted is not currently supported for hierarchy {0} full text indexed on disk. Contact support for more information.", hierarchyInfo.hierarchyName);
                SearchEngineModule.log.Error(msg);
                throw new ApplicationException(msg);
            }
            else if (hierarchyInfo.indexForFulltext == HierarchyInfo.FtIndex.xlsx)
            {
                msg = string.Format("Search Error - IsDocumentDeleted is not currently supported for hierarchy {0} full text indexed as XLSX. Contact support for more information.", hierarchyInfo.hierarchyName);
                SearchEngineModule.log.Error(msg);
                throw new ApplicationException(msg);
            }
            // The connection and command are disposed when the block ends, including when an
            // exception is thrown from inside it.
            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommand cmd = conn.CreateCommand())
            {
                HierarchyLevel level = null;
                // A store hierarchy uses the document level under the URI's own level, while a
                // multi-level folder structure uses the root's document level.
                if (hierarchyInfo.hierarchyType == HierarchyType.store)
                {
                    HierarchyLevel folderLevel = SearchEngineModule.GetHierarchyService().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
                    level = folderLevel.DocumentLevel;
                }
                else if(hierarchyInfo.hierarchyType == HierarchyType.multiLevelFolderStructure)
                {
                    level = SearchEngineModule.GetHierarchyService().GetRootHierarchyLevel(itemUri.HierarchyID).DocumentLevel;
                }

                HierarchyCommon.Repository repository = SearchEngineModule.GetHierarchyService().GetRepository(level.RepositoryID, false);

                string pkClause = "";
                if (hierarchyInfo.hierarchyType == HierarchyType.store)
                {
                    // The value returned by AddParameterIn is placed into the clause, so the DocID
                    // travels as a parameter rather than as literal text.
                    pkClause = String.Format(" {0} = {1} ",  repository.FirstPrimaryKey.ColumnName, cmd.AddParameterIn(repository.FirstPrimaryKey.ColumnName, DbType.AnsiString, eid.DocID) );
                    // Each typed primary key value of the URI adds an AND condition. With exactly
                    // one foreign key on the level, that key is used for every value; otherwise
                    // the foreign key is matched by column name, and a missing match throws.
                    List<NameValueEx> pkeys = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(itemUri, false, true, false);
                    foreach (NameValueEx pkey in pkeys)
                    {
                        RepositoryField fkey = null;
                        if (level.ForeignKeys.Count == 1)
                            fkey = level.ForeignKeys[0];
                        else
                            fkey = level.ForeignKeys.FirstOrDefault(f => f.ColumnName == pkey.Name);
                        if (fkey == null)
                            throw new ApplicationException(@"Unexpected repository configuration. No foreign key found for primary keys in: " + ItemURI.ToString());
                        pkClause += String.Format(" AND {0} = {1} ", fkey.ColumnName, cmd.AddParameterIn(fkey.ColumnName, fkey.DbType, pkey.Value));
                    }
                    // Store hierarchies query the level's own table, while the other branch
                    // queries the repository's fullDescTableName.
                    cmd.CommandText = @"SELECT 'a' FROM " + level.FullTableName + " WHERE " + pkClause;
                }
                else if (hierarchyInfo.hierarchyType == HierarchyType.multiLevelFolderStructure)
                {
                    pkClause = String.Format(" {0} = {1} ", repository.FirstPrimaryKey.ColumnName, cmd.AddParameterIn(repository.FirstPrimaryKey.ColumnName, DbType.AnsiString, eid.DocID));
                    cmd.CommandText = @"SELECT 'a' FROM " + repository.fullDescTableName + " WHERE " + pkClause;
                }
                object documentDeleted = cmd.ExecuteScalar();
                if (documentDeleted != null) //the document exists
                    return (bool)(documentDeleted.ToString() == "d") ? true : false;
                return false;
            }
        }
        /// <summary>
        /// Returns null for null or empty input, or when the chosen document or folder level does
        /// not exist. Each parameter must name a repository column, except that DTGT and DTLT
        /// operators are accepted without one. Any other unmatched name throws, so no partial list
        /// is returned.
        /// </summary>
        public static List<IFormSearchField> GetFormControlsForSearchParamsWithData(string itemTextUri, List<SearchParam> searchParams, bool isDocument)
        {
            if (searchParams == null || searchParams.Count == 0)
                return null;
            ItemURI itemUri = new ItemURI(itemTextUri);
            HierarchyLevel level = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(itemUri.HierarchyID,itemUri.LevelID);
            level = isDocument ? level.DocumentLevel : level.FolderLevel;
            if (level == null)
                return null;
            List<IFormSearchField> searchFields = new List<IFormSearchField>();
            int index = -1;
            foreach (SearchParam param in searchParams  )
            {
                SearchFieldOperator searchOp = (SearchFieldOperator)param.SearchOp;
                RepositoryField field = level.Repository.repositoryFieldList.FirstOrDefault(f=>f.ColumnName == param.Name);
                // For DTGT or DTLT parameters with no matching column, RepositoryFieldID and
                // ColumnName are left unset and only the value and operator are carried.
                if (field != null || searchOp == SearchFieldOperator.DTGT || searchOp ==  SearchFieldOperator.DTLT)
                {
                    SearchParameterField searchField = new SearchParameterField();
                    searchField.Value = param.Value;
                    searchField.UseNotOperator = param.Not;
                    searchField.Operator = (SearchFieldOperator)param.SearchOp;
                    if (field != null)
                    {
                        searchField.RepositoryFieldID = field.RepositoryFieldID ;
                        searchField.ColumnName = field.ColumnName;
                    }
                    searchField.LevelId = level.LevelID;
                    searchField.SearchFieldRange = SearchFieldRange.SupportRange;
                    searchField.Occurance = SearchFieldOccurance.OnlyOne;
                    // The counter starts at -1 and is pre-incremented, so indexes run 0, 1, 2 in
                    // the order the parameters are given.
                    searchField.Index = ++index;
                    searchFields.Add(searchField);
                }
                else
                    throw new ArgumentException(String.Format("Saved search field not found in level repository field. Search Parameter Name: {0}, Item URI: {1}, Document: {2}", param.Name, itemTextUri, isDocument ? "yes" : "no"));

            }
            return searchFields;

        }
        /// <summary>
        /// Unlike the WithData variant, this looks up the level before checking the parameters,
        /// makes no DTGT or DTLT exception, and builds each control through
        /// GetFormControlForRepositoryField, passing null as the last argument.
        /// </summary>
        public static List<IFormSearchField> GetFormControlsForSearchParams(string itemTextUri, List<SearchParam> searchParams, bool isDocument)
        {
            ItemURI itemUri = new ItemURI(itemTextUri);
            HierarchyLevel level = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
            if (searchParams == null || searchParams.Count == 0)
                return null;
            level = isDocument ? level.DocumentLevel : level.FolderLevel;
            if (level == null)
                return null;
            List<IFormSearchField> searchFields = new List<IFormSearchField>();   
            foreach (SearchParam param in searchParams)
            {
                RepositoryField field = level.Repository.repositoryFieldList.FirstOrDefault(f => f.ColumnName == param.Name)  ;
                if (field != null)
                {
                    searchFields.Add(GetFormControlForRepositoryField(level, field, param.Value, null));
                }
                else
                    throw new ArgumentException(String.Format("Saved search field not found in level repository field. Search Parameter Name: {0}, Item URI: {1}, Document: {2}", param.Name, itemTextUri, isDocument ? "yes" : "no"));
            }
            return searchFields;
        }

        /// <summary>
        /// Registers a level only the first time its name is seen. Later calls with the same
        /// LevelName change nothing, even when they pass a different field map or repository. The
        /// EID prefix comes from the Archive's location and the repository's archive and unit IDs.
        /// </summary>
        private void AddFlatLevelInfo(Dictionary<string, FlatSQLLevelInfo> flatLevelNames, HierarchyLevel level, Dictionary<string, SQLFieldInfo> fieldNameIndexes, HierarchyCommon.Repository repository)
        {
            if (!flatLevelNames.ContainsKey(level.LevelName))
            {
                FlatSQLLevelInfo flatLevelInfo = new FlatSQLLevelInfo();
                flatLevelInfo.Level = level;
                flatLevelInfo.FieldIndexes = fieldNameIndexes;
                flatLevelInfo.Repository = repository;
                flatLevelInfo.EidPrefix = new Nornenia.Archive.EID(Archive.Location,Archive.GetArchiveID(repository.archive), (short)repository.archiveUnitID).Prefix();
                flatLevelNames.Add(level.LevelName, flatLevelInfo);
            }
        }
    }
}
