/*
 * Keeps an in-memory cache of hierarchies and of valid and invalid repository entries, read
 * through a DataAccess object. On top of that cache it offers lookups and document operations:
 * linking documents into repository tables, logical delete and restore through a recycle bin,
 * unlinking, deletion and purging, and moving items to another parent. initialized must run first
 * to create the DataAccess object, then LoadHierarchyManager fills the caches that the lookups
 * read, and shutdown releases them. The document operations build parameterized SQL commands on a
 * system or archive connection and keep their row changes in one transaction. They write archive
 * audit entries and queue fulltext requests when IntraFind or ElasticSearch indexing is switched
 * on in ConfigurationFileManager, while ReloadRepositoryEntries and ReloadHierarchy refresh single
 * cache entries from the database.
 */
namespace HierarchyModule {
    using AppCore;
    using HierarchyCommon;
    using inPoint.Fulltext.API;
    using Nornenia;
    using Nornenia.API;
    using Nornenia.API.Fulltext;
    using Nornenia.Archive;
    using Nornenia.Archive.Audit;
    using Nornenia.DB;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using Nornenia.Extensions;
    using Nornenia.Security;
    using Nornenia.Unify.Common;
    using SearchBoxCommon;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using workplace;
    using workplace.AccessControlCommon;
    using workplace.server.usermodule;
    using wpcommon;

    /// <summary>
    /// Derives from MarshalByRefObject, so a caller in another application domain reaches this
    /// instance through a proxy and works on its cached state instead of receiving a copy of it.
    /// </summary>
    [Serializable]
    public class HierarchyManager : MarshalByRefObject {
        /// <summary>
        /// Hierarchy cache keyed by hierarchy ID. It is an empty collection after initialized, is
        /// replaced wholesale by FillHierarchies, has single entries swapped by ReloadHierarchy,
        /// and is null again after shutdown.
        /// </summary>
        private Hierarchies hierarchies;
        /// <summary>
        /// Guards initialized so that a second call keeps the existing DataAccess, hierarchy
        /// collection and result format manager instead of building new ones.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Set to false when LoadHierarchyManager starts and to true once all of its loading steps
        /// have returned, so it stays false when one of those steps throws.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Database access object created in initialized and also handed to the result format
        /// manager. The DataAccess commands used below go through it, and shutdown sets it to null,
        /// so no method that touches it may run before initialized or after shutdown.
        /// </summary>
        private DataAccess _dataaccess;
        private DatabaseType dbType;
        /// <summary>
        /// Built in initialized on the same DataAccess instance and handed out unchanged by the
        /// ResultFormatManager property.
        /// </summary>
        private ResultFormatManager2 resultFormatManager;
        /// <summary>
        /// Repositories loaded as valid, keyed by repository ID and also indexed by table name, as
        /// GetRepositoryByName shows. Lookups that do not ask for invalid entries read only this
        /// collection.
        /// </summary>
        private RepositoryEntries _repositoryEntries;
        /// <summary>
        /// Repositories that DataAccess reports as invalid. ReloadRepositoryEntries removes an ID
        /// from one of the two collections and adds the fresh copy to one of them, so an ID is not
        /// meant to be in both.
        /// </summary>
        private RepositoryEntries invalidRepositories;

        /// <summary>
        /// Does no setup; initialized must be called before any other member, because the caches
        /// and the DataAccess object are created there.
        /// </summary>
        public HierarchyManager() {
        }

        /// <summary>
        /// Debug logger for this class; GetNextDocumentLevel writes the name of each hierarchy it
        /// resolves to it.
        /// </summary>
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger("HierarchyModule.HierarchyManager");

        /// <summary>
        /// Records HierarchyModule.initializedBy from the workplace manager, then builds DataAccess
        /// from the manager's schema, database type and connection string. It creates an empty
        /// hierarchy collection but loads nothing, so LoadHierarchyManager must follow before
        /// lookups return data.
        /// </summary>
        public void initialized(IWorkplaceManager wpmanager) {
            if (!isInitialized) {
                HierarchyModule.initializedBy = HierarchyModule.GetModuleInitializedBy(wpmanager);
                _dataaccess = new DataAccess(new Nornenia.API.NameBuilder());
                _dataaccess.initialized(wpmanager.dbschema(), wpmanager.dbtype(), wpmanager.dbconnectionstring());
                hierarchies = new Hierarchies();
                resultFormatManager = new ResultFormatManager2(_dataaccess);
                isInitialized = true;
            }
        }

        /// <summary>
        /// Each cache is cleared before its field is set to null, so code that still holds a
        /// reference to the collection sees it empty rather than stale.
        /// </summary>
        public void shutdown() {
            if (hierarchies != null) {
                hierarchies.Clear();
                hierarchies = null;
            }
            if (_repositoryEntries != null) {
                _repositoryEntries.Clear();
                _repositoryEntries = null;
            }
            resultFormatManager = null;
            this._dataaccess = (DataAccess) null;
        }

        /// <summary>
        /// Loads the caches in a fixed order: repository field info, repository entries,
        /// hierarchies, and last the archive table names. SetArchiveUnitTableNames writes into
        /// repository objects that it reads from _repositoryEntries, so it can only run after that
        /// collection is filled.
        /// </summary>
        public void LoadHierarchyManager()
        {
            this.isLoaded = false;
            // Passes 0 as repository ID and false for reload, the same 0 that GetRepositoryEntries
            // and GetHierarchies receive for this full load, while the single-entry reload paths
            // pass a specific ID.
            this._dataaccess.FillTmpRepositoryFieldInfo(0, false);
            // Replaces both repository collections with fresh objects, split into valid and
            // invalid entries.
            this._dataaccess.GetRepositoryEntries(out this._repositoryEntries, out this.invalidRepositories, 0);
            this.FillHierarchies();
            // A null argument makes SetArchiveUnitTableNames cover the Document, LinkedDocument
            // and H12Document repositories plus the Desktop ones, updating those that are active.
            this.SetArchiveUnitTableNames((Repository) null);
            this.isLoaded = true;
        }

        /// <summary>
        /// for each repository with status ACTIVE
        /// set the <em>descTableName</em>, <em>contTableName</em>, <em>conextTableName</em>
        /// and <em>infoTableName</em> properties with actual data fetched from the archive.
        /// </summary>
        /// <param name="repository">When not null, then only the members of the given repository are set. Otherwise, all active document and desktop repositories are updated.</param>
        public void SetArchiveUnitTableNames(Repository repository = null)
        {
            // The empty list is replaced when no repository is given and receives just that one
            // otherwise. With a null argument, Document is asked for without exact type, which
            // GetRepositoriesByTypeAndOwner widens to Document, LinkedDocument and H12Document,
            // and Desktop repositories are appended; invalid entries are left out of both.
            List<Repository> repositoryList = new List<Repository>();
            if (repository == null)
            {
                repositoryList = this.GetRepositoriesByType(RepositoryObjectType.Document, false, false);
                repositoryList.AddRange(this.GetRepositoriesByType(RepositoryObjectType.Desktop, false, false));
            }
            else
                repositoryList.Add(repository);
            // One archive connection serves every repository in the list; GetTableName returns,
            // per archive and archive unit, the names whose Desc, Cont, Ext and Info parts are
            // stored below.
            INorneniaArchive paa = HierarchyModule.ConnectPaa();
            foreach (Repository repository1 in repositoryList)
            {
                // Repositories whose status is not Active are skipped and keep the table names
                // they had before, even when passed in explicitly, as GetRepositoryFromDB does.
                if (repository1.Status == ComponentStatus.Active)
                {
                    // archiveUnitID is narrowed to short for the archive call, matching the short
                    // archive unit that EID values carry elsewhere in this class.
                    TableNames tableName = paa.GetTableName(repository1.archiveID, (short) repository1.archiveUnitID);
                    string schema;
                    string descTableName;
                    // SplitObjectName separates a possibly schema-qualified name into schema and
                    // object name; only the object name is stored on the repository, and the
                    // shared schema variable is overwritten by each of the four calls.
                    bool flag1 = DBAccess.SplitObjectName(tableName.Desc, out schema, out descTableName);
                    repository1.descTableName = descTableName;
                    string contTableName;
                    bool flag2 = DBAccess.SplitObjectName(tableName.Cont, out schema, out contTableName);
                    repository1.contTableName = contTableName;
                    string conextTableName;
                    bool flag3 = DBAccess.SplitObjectName(tableName.Ext, out schema, out conextTableName);
                    repository1.conextTableName = conextTableName;
                    string infoTableName;
                    bool flag4 = DBAccess.SplitObjectName(tableName.Info, out schema, out infoTableName);
                    repository1.infoTableName = infoTableName;
                }
            }
        }

        /// <summary>
        /// Runs the DataAccess link-table check with the given name as its parameter and reports
        /// whether the query produced a value. No row gives null and a NULL column gives DBNull,
        /// and both count as false.
        /// </summary>
        public bool ExistsMasterItem4LinkTable(string linkTableName)
        {
            // DBConn hands out a connection that the using block disposes, together with the
            // command, once the scalar has been read.
            using (NorneniaDBConnection norneniaDbConnection = this._dataaccess.DBConn)
            {
                using (NorneniaDBCommand cmdCheckLinkTable = this._dataaccess.CmdCheckLinkTable(norneniaDbConnection))
                {
                    cmdCheckLinkTable.ParametersNornenia[PackedStringTable.ReadString(21217)].Value = linkTableName;
                    object obj = cmdCheckLinkTable.ExecuteScalar();
                    if (obj != null && obj != DBNull.Value)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forwards to DataAccess with the same arguments; the repository ID selects which entries
        /// are filled and reload is passed through unchanged.
        /// </summary>
        public void FillTmpRepositoryFieldInfo(int repositoryID, bool reload = false)
        {
            this._dataaccess.FillTmpRepositoryFieldInfo(repositoryID, reload);
        }

        /// <summary>
        /// Refreshes one repository under HierarchyModule.locker, so concurrent reloads of
        /// repository entries cannot interleave their remove and add steps on the two shared
        /// collections.
        /// </summary>
        public void ReloadRepositoryEntries(int repositoryID)
        {
            lock (HierarchyModule.locker)
            {
                // Removes the ID from the valid collection, or from the invalid one when it was
                // not valid, so the stale entry is gone before the fresh read.
                if (!this._repositoryEntries.Remove(repositoryID))
                    this.invalidRepositories.Remove(repositoryID);
                bool isInvalid;
                // throwIfNotExists is false, so a repository no longer present in the database
                // yields null and stays absent from both collections after the early return.
                Repository repositoryFromDb = this.GetRepositoryFromDB(repositoryID, false, out isInvalid);
                if (repositoryFromDb == null)
                    return;
                // The fresh copy lands in the collection that matches isInvalid. Example:
                // repository 12 cached as valid but now reported invalid is removed from
                // _repositoryEntries and added to invalidRepositories.
                if (!isInvalid)
                    this._repositoryEntries.Add(repositoryID, repositoryFromDb);
                else
                    this.invalidRepositories.Add(repositoryID, repositoryFromDb);
            }
        }

        /// <summary>
        /// Reads one repository straight from the database through DataAccess without touching the
        /// caches, and reports through isInvalid which of the two result sets it came from.
        /// </summary>
        public Repository GetRepositoryFromDB(int repositoryId, bool throwIfNotExists, out bool isInvalid)
        {
            isInvalid = false;
            RepositoryEntries repositories;
            RepositoryEntries invalidRepositories;
            this.DataAccess.GetRepositoryEntries(out repositories, out invalidRepositories, repositoryId);
            Repository repository = null;
            // A valid entry takes precedence; the invalid set is consulted only when the ID is
            // missing from the valid one. Example: ID 7 present only among invalid entries returns
            // that object with isInvalid true.
            if (repositories.Contains(repositoryId))
            {
                repository = repositories[repositoryId];
            }
            else
            {
                // With no entry in either set the method throws ArgumentOutOfRangeException when
                // throwIfNotExists is set, and otherwise returns null with isInvalid still false.
                if (invalidRepositories.Contains(repositoryId))
                {
                    isInvalid = true;
                    repository = invalidRepositories[repositoryId];
                }
                else if (throwIfNotExists)
                    throw new ArgumentOutOfRangeException(string.Format("Invalid ArchiveUnit Repository ID {0} requested.", repositoryId));
            }
            // Table names are filled for H12Document, Document and Desktop repositories;
            // LinkedDocument and other types come back without them, and SetArchiveUnitTableNames
            // still skips entries that are not Active.
            if (repository != null && (repository.repositoryObjectType == RepositoryObjectType.H12Document || (repository.repositoryObjectType == RepositoryObjectType.Document || repository.repositoryObjectType == RepositoryObjectType.Desktop)))
                this.SetArchiveUnitTableNames(repository);
            return repository;
        }

        /// <summary>
        /// Reads the RepositoryField with the given ID from the database and returns the matching field of its repository.
        /// </summary>
        /// <param name="repositoryFieldID"></param>
        /// <returns></returns>
        public RepositoryField GetRepositoryField(int repositoryFieldID)
        {
            // The field row is first read from the database on a connection from
            // ConfigurationFileManager, which the finally block disposes whether or not the read
            // throws.
            RepositoryField result = null;
            NorneniaDBConnection norneniaDbConnection = ConfigurationFileManager.NorneniaDbConnection;
            try
            {
                result = this._dataaccess.GetRepositoryField(norneniaDbConnection, (NorneniaDBTransaction) null, ConfigurationFileManager.NorneniaDbSchema, repositoryFieldID);
            }
            finally
            {
                if (norneniaDbConnection != null)
                    norneniaDbConnection.Dispose();
            }
            // The database row serves to learn the field's repository; the value returned is the
            // field with the same RepositoryFieldID from the cached field list of that repository.
            // A missing database row and a cached list without that ID both throw
            // ApplicationException, so this method does not return null.
            if (result != null)
            {
                // GetRepositoryFieldList indexes _repositoryEntries, so a field whose repository
                // is only among the invalid entries fails there with the
                // RepositoryNotFoundException that GetRepositoryById catches from that indexer.
                RepositoryFieldList forClassAssignmentCheck = this.GetRepositoryFieldList(result.RepositoryID);
                foreach (RepositoryField repositoryField in forClassAssignmentCheck)
                {
                    if (repositoryField.RepositoryFieldID == repositoryFieldID)
                        return repositoryField;
                }
                throw new ApplicationException("Invalid repositoryFieldId. Cannot generate RepositoryField object:" + repositoryFieldID.ToString());
            }
            throw new ApplicationException("Invalid repositoryFieldId from database:" + repositoryFieldID.ToString());
        }

        /// <summary>
        /// Walks the level tree depth first and appends the classification field of every child
        /// level with a non-zero ClassifiedColumnID, each parent before its own descendants. A
        /// child with ClassifiedColumnID 0 is neither added nor descended into, so classified
        /// levels beneath it are not collected.
        /// </summary>
        internal void FillClassifiedFields(HierarchyLevel hlevel, RepositoryFieldList returnList)
        {
            // repositoryFieldList and returnList are the same list, so additions made here and in
            // the recursive calls accumulate in one result.
            RepositoryFieldList repositoryFieldList = returnList;
            using (Dictionary<int, ObjectLevel>.Enumerator enumerator = hlevel.ObjectLevels.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, ObjectLevel> current = enumerator.Current;
                    ObjectLevel objectLevel = current.Value;
                    if (objectLevel.HierarchyLevel.ClassifiedColumnID != 0)
                    {
                        // GetRepositoryField throws for an ID it cannot resolve, so one bad
                        // ClassifiedColumnID ends the whole walk with an exception.
                        RepositoryField repositoryField = this.GetRepositoryField(objectLevel.HierarchyLevel.ClassifiedColumnID);
                        if (repositoryField == null)
                            throw new ApplicationException("Invalid Classification level - no classResultfield.");
                        // The level ID is written onto the field object before it is added, so
                        // callers can tell which classification level each field belongs to.
                        repositoryField.ClassifLevelID = objectLevel.HierarchyLevel.LevelID;
                        repositoryFieldList.Add(repositoryField);
                        // Recursion continues only below levels that are themselves classified.
                        this.FillClassifiedFields(objectLevel.HierarchyLevel, returnList);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a hierarchy ID that is not cached instead of throwing, so callers have
        /// to check the result.
        /// </summary>
        internal RepositoryFieldList GetClassifiedFieldsForHierarchy(int hierarchyID)
        {
            if (this.hierarchies.Contains(hierarchyID))
            {
                HierarchyLevel rootHierarchyLevel = this.hierarchies[hierarchyID].RootHierarchyLevel;
                RepositoryFieldList returnList = new RepositoryFieldList();
                // The root level itself is not examined; collection starts with the root's child
                // object levels.
                this.FillClassifiedFields(rootHierarchyLevel, returnList);
                return returnList;
            }
            else
                return (RepositoryFieldList) null;
        }

        /// <summary>
        /// Reloads a single hierarchy into the cache. Removing before adding means a hierarchy that
        /// no longer exists in the database disappears from the cache, while an existing one is
        /// replaced by the freshly read object.
        /// </summary>
        public void ReloadHierarchy(int hierarchyID)
        {
            // The local variable shadows the field name: this.hierarchies is the cache and
            // hierarchies is the set just read for this one ID.
            Hierarchies hierarchies = DataAccess.GetHierarchies(hierarchyID);
            if (this.hierarchies.Contains(hierarchyID))
                this.hierarchies.Remove(hierarchyID);
            if (hierarchies.Contains(hierarchyID))
                this.hierarchies.Add(hierarchyID, hierarchies[hierarchyID]);
        }

        /// <summary>
        /// Reads the defined hierarchies.
        /// </summary>
        public void FillHierarchies()
        {
            // Replaces the whole cache with the result of GetHierarchies(0), timed under the name
            // FillHierarchies on HierarchyModule.SwLog; code still holding the previous collection
            // keeps the old objects.
            using (NorneniaStopWatch swLog = new NorneniaStopWatch(HierarchyModule.SwLog, "FillHierarchies"))
                this.hierarchies = DataAccess.GetHierarchies(0);
        }

        /// <summary>
        /// Gets a list with every hierarchy level below the root containing a document level
        /// </summary>
        /// <returns></returns>
        public HierarchyLevelList GetAllDocHierarchyLevels(int hierarchyID)
        {
            // A DOCUMENT_FIRST hierarchy yields a single entry, the root's document level; other
            // types let CollectDocumentLevels gather the levels into the same list, starting from
            // the root level.
            Hierarchy hierarchy = this.Hierarchies[hierarchyID];
            HierarchyLevelList result = new HierarchyLevelList();
            if (hierarchy.HierarchyType == HierarchyType.DOCUMENT_FIRST)
                result.Add(hierarchy.RootHierarchyLevel.DocumentLevel);
            else
                hierarchy.CollectDocumentLevels(hierarchy.RootHierarchyLevel, result);
            return result;
        }

        public Hierarchies Hierarchies
        {
            get { return this.hierarchies; }
        }

        /// <summary>
        /// Rejects a hierarchy ID missing from the cache and, when caller and hierarchy both have
        /// non-zero tenants, any mismatch between them, reporting both cases as
        /// HierarchyNotFoundException.
        /// </summary>
        public HierarchyInfo GetTenantHierarchy(int tenantId, int hierarchyID)
        {
            Hierarchy hierarchy;
            if (!this.hierarchies.TryGetValue(hierarchyID, out hierarchy))
                throw new HierarchyNotFoundException(string.Format("HierarchyID {0} does not exist.", hierarchyID, tenantId));
            // A tenant of 0 on either side passes. Example: caller tenant 3 asking for a hierarchy
            // of tenant 5 throws, caller tenant 0 receives it, and a hierarchy with tenant 0 is
            // visible to caller 3.
            if (tenantId != 0 && hierarchy.TenantId != 0 && tenantId != hierarchy.TenantId)
                throw new HierarchyNotFoundException(string.Format("HierarchyID {0} for Tenant {1} does not exist.", hierarchyID, tenantId));
            return hierarchy.GetHierarchyInfo();
        }

        /// <summary>
        /// Fetches the configuration from the user module's manager on every call; nothing is
        /// cached here.
        /// </summary>
        public TenantConfig GetTenantConfig(int tenantId)
        {
            Manager manager = UserModule.instance().manager();
            return manager.GetTenantConfig(tenantId);
        }

        /// <summary>
        /// Retrieves the tenant config for the given hierarchy.
        /// </summary>
        /// <param name="hierarchyId"></param>
        /// <param name="callerTenantId">The caller tenant.</param>
        /// <returns></returns>
        public TenantConfig GetTenantConfigForHierarchy(int hierarchyId, int callerTenantId)
        {
            // The hierarchy's own tenant is read after GetTenantHierarchy has applied the caller
            // check, so a caller with tenant 0 receives the configuration of whichever tenant owns
            // the hierarchy.
            int tenantId = this.GetTenantHierarchy(callerTenantId, hierarchyId).tenantId;
            Manager manager = UserModule.instance().manager();
            return manager.GetTenantConfig(tenantId);
        }

        /// <summary>
        /// Scans the valid repositories in enumeration order and returns the first Document,
        /// LinkedDocument or H12Document entry with a matching archiveUnitID, or null when none
        /// matches. Only the archive unit is compared, not the archive ID.
        /// </summary>
        public Repository doctype(int archiveUnitId)
        {
            using (Dictionary<int, Repository>.Enumerator enumerator = this._repositoryEntries.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, Repository> current = enumerator.Current;
                    Repository repository = current.Value;
                    if ((repository.repositoryObjectType == RepositoryObjectType.Document || repository.repositoryObjectType == RepositoryObjectType.LinkedDocument || repository.repositoryObjectType == RepositoryObjectType.H12Document) && repository.archiveUnitID == archiveUnitId)
                        return repository;
                }
            }
            return (Repository) null;
        }

        /// <summary>
        /// Links each EID to the target item by inserting a row into the repository table of the
        /// target level's document level, with the item's primary key values as parent columns, and
        /// writes a DocumentLinked audit entry per inserted document.
        /// </summary>
        public void InsertDocumentToHierarchy(NorneniaUser currentUser, ItemURI itemUri, IEnumerable<string> EIDList, NorneniaDBConnection connection, IDbTransaction transaction, bool skipDocExists)
        {
            // The parameter is set to false on entry, so cmd2 is created and every EID is checked
            // for an existing link before its insert.
            skipDocExists = false;
            // Works on the caller's connection and transaction when given, through
            // CreateOrShareConnection, and commits through the context after all EIDs have been
            // handled.
            using (DBContext dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            {
                Hierarchy hierarchy = this.Hierarchies[itemUri.HierarchyID];
                // DOCUMENT_FIRST hierarchies return here without inserting anything.
                if (hierarchy.HierarchyType == HierarchyType.DOCUMENT_FIRST)
                    return;
                if (hierarchy == null)
                    throw new ApplicationException("Hierarchy not found with ID: " + itemUri.HierarchyID.ToString() + " in InsertDocumentToHierarchy");
                // The level must exist in the hierarchy and must have a document level; either gap
                // ends the call with an exception before any SQL runs.
                HierarchyLevel hl = hierarchy.FindLevelByID(itemUri.LevelID);
                if (hl == null)
                    throw new Exception("Hierarchy Level not found with ID: " + itemUri.LevelID.ToString() + " in InsertDocumentToHierarchy");
                HierarchyLevel level = hl.DocumentLevel;
                if (level == null)
                    throw new Exception("Hierarchy document level not found ");
                // includeInvalid is false, so a document repository that is only among the invalid
                // entries makes GetRepositoryById throw; a masterRepositoryID of 0 is rejected
                // too.
                Repository repositoryEntry = GetRepositoryById(level.RepositoryID, false);
                if (repositoryEntry.masterRepositoryID == 0)
                    throw new ApplicationException("Repository's Master Repository not exists: " + repositoryEntry.repositoryID.ToString());
                using (NorneniaDBCommand cmd = dbContext.Connection.CreateCommand(dbContext.Transaction))
                {
                    using (NorneniaDBCommand cmd2 = skipDocExists ? (NorneniaDBCommand)null : dbContext.Connection.CreateCommand(dbContext.Transaction))
                    {
                        // Key values of the target item itself, typed for their columns; they
                        // become the parent columns of each link row and the extra AND conditions
                        // of the existence check.
                        List<NameValueEx> keys = GetTypedPrimaryKeyValuesForUri(itemUri, false, true, false);
                        string str2 = string.Empty;
                        // The check query starts from a format string read from PackedStringTable,
                        // filled with the table name and the placeholder that AddParameterIn
                        // returns for the eid parameter, and gets one AND condition appended per
                        // key.
                        if (!skipDocExists)
                            cmd2.CommandText = string.Format(PackedStringTable.ReadString(103689), (object)repositoryEntry.fullTableName, (object)cmd2.AddParameterIn("eid", DbType.AnsiString, (object)"", 50));
                        string parameterNames = "";
                        string parameters = "";
                        foreach (NameValueEx nameValueEx in keys)
                        {
                            if (!skipDocExists)
                                cmd2.CommandText += string.Format(" AND {0} = {1} ", (object)nameValueEx.Name, nameValueEx.IsString ? (object)cmd2.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value, nameValueEx.DataLength) : (object)cmd2.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value));
                            // Both strings begin each entry with a comma so they can follow the
                            // eid column in the insert template. Example: a single key FOLDERID
                            // gives parameterNames ", FOLDERID" and parameters ", " followed by
                            // that key's placeholder.
                            parameterNames = parameterNames + ", " + nameValueEx.Name;
                            parameters = parameters + ", " + (nameValueEx.IsString ? (object)cmd.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value, nameValueEx.DataLength) : (object)cmd.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value));
                            // Text built per key from another PackedStringTable format string with
                            // table, column and value; it becomes the details of each audit entry.
                            str2 += string.Format(PackedStringTable.ReadString(103803), (object)repositoryEntry.fullTableName, (object)nameValueEx.Name, nameValueEx.Value.ToString());
                        }
                        // The insert command holds its own parameters, separate from cmd2's, with
                        // the eid parameter registered after the key parameters; only the eid
                        // value changes from one document to the next.
                        cmd.CommandText = string.Format(PackedStringTable.ReadString(103854), (object)repositoryEntry.fullTableName, (object)parameterNames, (object)cmd.AddParameterIn("eid", DbType.AnsiString, (object)"", 50), (object)parameters);
                        AuditLogEntry auditEntry = null;
                        // Connected for the current user and used here only to write the audit
                        // entries.
                        INorneniaArchive nornenia = NorneniaArchiveHelper.ConnectForUser(currentUser, (string)null);
                        foreach (string sEIDList in EIDList)
                        {
                            // Each string is parsed into an EID and only its DocID is bound, so
                            // the archive parts of the EID are not compared with the repository
                            // here.
                            Nornenia.Archive.EID eid = new Nornenia.Archive.EID(sEIDList);
                            bool flag = true;
                            if (!skipDocExists)
                            {
                                cmd2.SetParamValue("eid", (object)eid.DocID);
                                // ExecuteScalar returns null when the check finds no row, so a
                                // non-null result means the link already exists and the insert is
                                // skipped without an audit entry.
                                if (cmd2.ExecuteScalar() != null)
                                    flag = false;
                            }
                            if (flag)
                            {
                                cmd.SetParamValue("eid", (object)eid.DocID);
                                int num = cmd.ExecuteNonQuery();
                                // The audit entry is written with success set by whether the
                                // insert affected at least one row.
                                auditEntry = NorneniaArchiveConnection.CreateLogEntry(currentUser.Id.Value.ToString(), ArchiveAuditEvents.DocumentLinked, sEIDList, "", (object)str2);
                                nornenia.WriteLogEntry(new Nornenia.Archive.EID(sEIDList), auditEntry, num > 0);
                            }
                        }
                        // The single commit comes after the loop, so an exception for any EID
                        // means none of the inserts of this call are committed here.
                        dbContext.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Performs the same link insertion as InsertDocumentToHierarchy, but takes the source
        /// documents as item URI strings, checks every one for an existing link, and runs on its
        /// own connection and transaction.
        /// </summary>
        public void CopyDocumentsToHierarchy(NorneniaUser currentUser, ItemURI targetItemUri, IEnumerable<string> sourceDocTextUris)
        {
            Hierarchy hierarchy = this.Hierarchies[targetItemUri.HierarchyID];
            if (hierarchy.HierarchyType == HierarchyType.DOCUMENT_FIRST)
                return;
            if (hierarchy == null)
                throw new ApplicationException("Hierarchy not found with ID: " + targetItemUri.HierarchyID.ToString() + " in InsertDocumentToHierarchy");
            HierarchyLevel hl = hierarchy.FindLevelByID(targetItemUri.LevelID);
            if (hl == null)
                throw new Exception("Hierarchy Level not found with ID: " + targetItemUri.LevelID.ToString() + " in InsertDocumentToHierarchy");
            HierarchyLevel level = hl.DocumentLevel;
            if (level == null)
                throw new Exception("Hierarchy document level not found ");
            Repository repositoryEntry = this.GetRepositoryById(level.RepositoryID, false);
            if (repositoryEntry.masterRepositoryID == 0)
                throw new ApplicationException("Repository's Master Repository not exists: " + repositoryEntry.repositoryID.ToString());
            // The connection comes from ConfigurationFileManager and is disposed by the using
            // block; the transaction is begun on it here and committed after the loop.
            using (NorneniaDBConnection targetItemDbContext = ConfigurationFileManager.NorneniaDbConnection)
            {
                IDbTransaction transaction = targetItemDbContext.BeginTransaction();
                using (NorneniaDBCommand norneniaDbCommand1 = targetItemDbContext.CreateCommand(transaction))
                {
                    using (NorneniaDBCommand norneniaDbCommand2 = targetItemDbContext.CreateCommand(transaction))
                    {
                        List<NameValueEx> typedPkValues = this.GetTypedPrimaryKeyValuesForUri(targetItemUri, false, true, false);
                        string str1 = string.Empty;
                        // Existence check: the PackedStringTable format string filled with table
                        // name and eid placeholder, followed by one AND condition per key of the
                        // target item.
                        norneniaDbCommand2.CommandText = string.Format(PackedStringTable.ReadString(103689), (object)repositoryEntry.fullTableName, (object)norneniaDbCommand2.AddParameterIn("eid", DbType.AnsiString, (object)"", 50));
                        string parameterNames = "";
                        string parameters = "";
                        foreach (NameValueEx nameValueEx in typedPkValues)
                        {
                            norneniaDbCommand2.CommandText += string.Format(" AND {0} = {1} ", (object)nameValueEx.Name, nameValueEx.IsString ? (object)norneniaDbCommand2.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value, nameValueEx.DataLength) : (object)norneniaDbCommand2.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value));
                            parameterNames = parameterNames + ", " + nameValueEx.Name;
                            // Insert parameters go on norneniaDbCommand1; each string begins with
                            // a comma so the key values follow the eid column in the insert
                            // template.
                            parameters = parameters + ", " + (nameValueEx.IsString ? (object)norneniaDbCommand1.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value, nameValueEx.DataLength) : (object)norneniaDbCommand1.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value));
                            str1 += string.Format(PackedStringTable.ReadString(103803), (object)repositoryEntry.fullTableName, (object)nameValueEx.Name, nameValueEx.Value.ToString());
                        }
                        norneniaDbCommand1.CommandText = string.Format(PackedStringTable.ReadString(103854), (object)repositoryEntry.fullTableName, (object)parameterNames, (object)norneniaDbCommand1.AddParameterIn("eid", DbType.AnsiString, (object)"", 50), (object)parameters);
                        AuditLogEntry auditEntry = (AuditLogEntry) null;
                        INorneniaArchive nornenia = NorneniaArchiveHelper.ConnectForUser(currentUser, (string) null);
                        foreach (string str3 in sourceDocTextUris)
                        {
                            // Only the EID of the source URI is used, so the source's position in
                            // its hierarchy does not influence the link row.
                            Nornenia.Archive.EID eid = new ItemURI(str3).Eid;
                            norneniaDbCommand2.SetParamValue("eid", (object) eid.DocID);
                            object obj = norneniaDbCommand2.ExecuteScalar();
                            // A null scalar means no link row exists yet; an existing link is
                            // skipped silently.
                            if (obj == null)
                            {
                                norneniaDbCommand1.SetParamValue("eid", (object) eid.DocID);
                                int num = norneniaDbCommand1.ExecuteNonQuery();
                                auditEntry = NorneniaArchiveConnection.CreateLogEntry(currentUser.Id.Value.ToString(), ArchiveAuditEvents.DocumentLinked, str3, "", (object) str1);
                                nornenia.WriteLogEntry(eid, auditEntry, num > 0);
                            }
                        }
                        // One commit covers every inserted link; an exception before it leaves all
                        // of them uncommitted.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the repository that holds documents for the URI and, when an EID is given,
        /// verifies that the EID belongs to that repository's archive and archive unit.
        /// </summary>
        public Repository GetDocumentRepositoryCheckEid(ItemURI uri, Nornenia.Archive.EID eid)
        {
            // Desk URIs take the first exact-type Desktop repository; with no such repository the
            // list indexer throws ArgumentOutOfRangeException.
            if (uri.IsDesk)
                return this.GetRepositoriesByType(RepositoryObjectType.Desktop, true, false)[0];
            HierarchyLevel nextDocumentLevel = this.GetNextDocumentLevel(uri);
            // A level without a document level cannot hold documents, reported as
            // ArgumentException with the URI's short form.
            if (nextDocumentLevel == null)
                throw new ArgumentException(string.Format("No document data in URI \"{0}\".", uri.ShortUrl));
            if (eid != null)
            {
                // Example: a repository on archive 2, unit 5, with an EID of archive 2, unit 6
                // throws; archive and unit must both match.
                short archiveID = nextDocumentLevel.Repository.archiveID;
                short archiveUnitId = (short) nextDocumentLevel.Repository.archiveUnitID;
                if (archiveID != eid.Archive || archiveUnitId != eid.ArchiveUnit)
                    throw new ArgumentException("Previous archiveID / archiveUnitID did not match document ones! Is the document ASSIGNED to the same document type?!");
            }
            return nextDocumentLevel.Repository;
        }

        /// <summary>
        /// A LevelID of 0 addresses the root level and any other ID is searched in the hierarchy;
        /// the result is that level's document level, or null when it has none.
        /// </summary>
        public HierarchyLevel GetNextDocumentLevel(ItemURI itemUri)
        {
            Hierarchy hierarchy = this.Hierarchies[itemUri.HierarchyID];
            HierarchyManager._Log.DebugFormat("Get {0} Hierarchy", hierarchy.HierarchyName);
            HierarchyLevel hierarchyLevel;
            if (itemUri.LevelID == 0)
                hierarchyLevel = hierarchy.RootHierarchyLevel;
            else
                hierarchyLevel = hierarchy.FindLevelByID(itemUri.LevelID);
            if (!hierarchyLevel.HasDocumentLevel)
                return (HierarchyLevel) null;
            return hierarchyLevel.DocumentLevel;
        }

        /// <summary>
        /// Parses a document URI text and resolves its level and, through the level's RepositoryID,
        /// its repository among the valid entries.
        /// </summary>
        private ItemURI ParseDocumentItemUri(string docItemTextUri, out HierarchyLevel hl, out Repository repository)
        {
            ItemURI itemUri = new ItemURI(docItemTextUri);
            hl = this.Hierarchies[itemUri.HierarchyID].FindLevelByID(itemUri.LevelID);
            repository = this.GetRepositoryById(hl.RepositoryID, false);
            return itemUri;
        }

        /// <summary>
        /// Sets documents to the deleted state (moving them to the recycle bin) or restores them.
        /// </summary>
        /// <param name="currentUser">User which is deleting documents, used for the audit log</param>
        /// <param name="docUris">Document item uris; all of them must be on the same archive.</param>
        /// <param name="userMachineName">User machine name or IP address which is used for the audit log</param>
        /// <param name="restore">Whether the documents are to be deleted or restored</param>
        /// <returns>Only the doctextUri of affected documents.</returns>
        public EidUriCollection DeleteLogicalDocuments(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName, bool restore)
        {
            // Marks documents as deleted, or restores them, in one archive transaction. Rows of
            // repositories other than H12Document and Desktop get a status update; deletions also
            // get a recycle bin row, a renamed file name and fulltext removal, restores lose their
            // recycle bin row, and H12Document and Desktop documents use the archive's logical
            // delete and restore.
            EidUriCollection documentURIList = new EidUriCollection();

            object oldStatus;
            ArchiveAuditEvents archiveAuditEvent;
            string dbAuditEventTypeName = "";
            string dbAuditDetails = "";
            string updateParameters = "";
            // Restore settings: DBNull for the status parameter, a DocumentRestored audit event
            // and the restore suffix for the update statement; the event type name is used only in
            // the debug log.
            if (restore)
            {
                oldStatus = DBNull.Value;
                archiveAuditEvent = ArchiveAuditEvents.DocumentRestored;
                dbAuditEventTypeName = "Restore/Undelete";
                updateParameters = PackedStringTable.ReadString(104185);
            }
            else
            {
                // Deletion stores DeletePending; the enum is cast to int and later bound as an
                // Int16 parameter.
                oldStatus = (int)ItemStatuses.DeletePending;
                archiveAuditEvent = ArchiveAuditEvents.DocumentDeletedLogical;
                dbAuditEventTypeName = "Status Changed";
                updateParameters = PackedStringTable.ReadString(104245);
            }

            INorneniaArchive norneniaArchive = NorneniaArchiveHelper.ConnectForUser(currentUser, userMachineName);

            // First throws InvalidOperationException on an empty list. The archive of the first
            // URI's hierarchy serves the whole batch, which is why a batch of more than one URI
            // goes through CheckSameArchive.
            ItemURI firstItemUri = docUris.First();
            Hierarchy hierarchy = this.hierarchies[firstItemUri.HierarchyID];
            short archiveId = hierarchy.ArchiveId;

            if (docUris.Count > 1)
                this.CheckSameArchive(hierarchy, docUris);

            string dbSchemeText = norneniaArchive.GetDBSchemeForArchive(archiveId);
            // All row changes run on one archive connection and transaction, and sysDbContext is
            // created with the same connection and transaction.
            using (NorneniaDBConnection archiveDbConn = norneniaArchive.GetDbConnection(archiveId))
            {
                using (IDbTransaction tran = archiveDbConn.BeginTransaction())
                {
                    using (NorneniaDBCommand sysUpdCmd = archiveDbConn.CreateCommand(tran))
                    {
                        using (NorneniaDBCommand sysInsertCmd = archiveDbConn.CreateCommand(tran))
                        {
                            using (NorneniaDBCommand ftStateCmd = DataAccess.CmdGetSetFtTriggerState(tran, archiveDbConn))
                            {
                                using (DBContext sysDbContext = ConfigurationFileManager.CreateDefaultConnection(archiveId, archiveDbConn, tran))
                                {
                                    using (NorneniaDBCommand ftCmd = sysDbContext.CreateCommand())
                                    {
                                        // The fulltext command is prepared only for deletions,
                                        // with one String parameter of up to 4000 characters; the
                                        // restore path never runs it.
                                        if (!restore)
                                        {
                                            ftCmd.CommandText = string.Format(PackedStringTable.ReadString(48163),
                                                (object)ConfigurationFileManager.NorneniaDbSchemaDot, (object)ftCmd.AddParameterIn(PackedStringTable.ReadString(42037), DbType.String, (object)"", 4000));
                                        }
                                        // The trigger-state command runs with disable true before
                                        // the loop and with disable false after it, so the
                                        // per-document changes happen between the two calls inside
                                        // the same transaction.
                                        ftStateCmd.SetParamValue("user", (object)currentUser.Id.Value);
                                        ftStateCmd.SetParamValue("disable", (object)true);
                                        ftStateCmd.ExecuteNonQuery();
                                        foreach (ItemURI itemUri in docUris)
                                        {
                                            // Parameters are cleared every iteration because the
                                            // update and recycle bin commands are rebuilt per
                                            // document and AddParameterIn adds new parameters each
                                            // time.
                                            sysInsertCmd.Parameters.Clear();
                                            sysUpdCmd.Parameters.Clear();
                                            // No EID is passed, so the document's archive and unit
                                            // are not compared with the repository here.
                                            Repository documentRepositoryCheckEid = this.GetDocumentRepositoryCheckEid(itemUri, (Nornenia.Archive.EID)null);
                                            // Binds the archive object to this archive's
                                            // connection and transaction before the archive calls
                                            // of this iteration.
                                            norneniaArchive.SetDbConnection(archiveId, archiveDbConn, tran);
                                            FtRequestActionType ftRequestActionType;
                                            IndexAction indexAction;
                                            if (!restore)
                                            {
                                                // Only deletions need the breadcrumb text, which
                                                // goes into the DETAILS parameter of the recycle bin
                                                // row; it is resolved on the same connection and
                                                // transaction.
                                                NamedItemURI namedItemUri = HierarchyModule.Instance.GetNamedItemUri(currentUser, new ItemURI(itemUri.ShortUrl), archiveDbConn, tran);
                                                dbAuditDetails = string.Join(NamedItemURI.TextConnector, namedItemUri.GetBreadCrumbList());
                                            }
                                            // Repositories other than H12Document and Desktop get
                                            // their table row updated; those two types take the
                                            // archive paths further below.
                                            if (documentRepositoryCheckEid.repositoryObjectType != RepositoryObjectType.H12Document && documentRepositoryCheckEid.repositoryObjectType != RepositoryObjectType.Desktop)
                                            {
                                                List<NameValueEx> primaryKeys = this.GetTypedPrimaryKeyValuesForUri(itemUri, false, true, false);
                                                string eidText = string.Empty;
                                                // The update text is built from a PackedStringTable
                                                // format string with table name, status placeholder
                                                // and eid placeholder, followed by one AND condition
                                                // per key of the URI, and ends with the restore or
                                                // delete suffix chosen above.
                                                sysUpdCmd.CommandText = string.Format(PackedStringTable.ReadString(104284),
                                                        (object)documentRepositoryCheckEid.fullTableName,
                                                        (object)sysUpdCmd.AddParameterIn(PackedStringTable.ReadString(18908), DbType.Int16, oldStatus),
                                                        (object)sysUpdCmd.AddParameterIn("eid", DbType.AnsiString, (object)string.Empty, 50));
                                                foreach (NameValueEx nameValueEx in primaryKeys)
                                                {
                                                    sysUpdCmd.CommandText += string.Format(" AND {0} = {1} ", (object)nameValueEx.Name, nameValueEx.IsString ? (object)sysUpdCmd.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value, nameValueEx.DataLength) : (object)sysUpdCmd.AddParameterIn(nameValueEx.Name, nameValueEx.DbType, (object)nameValueEx.Value));
                                                    eidText += string.Format(PackedStringTable.ReadString(103803),
                                                        (object)documentRepositoryCheckEid.fullTableName, (object)nameValueEx.Name, nameValueEx.Value.ToString());
                                                }
                                                sysUpdCmd.CommandText += updateParameters;
                                                if (restore)
                                                {
                                                    // Restoring removes the recycle bin row that matches
                                                    // both EID and short URL; the repository owner
                                                    // prefixes the table name, and the EID parameter
                                                    // starts empty and is filled after the update has
                                                    // succeeded.
                                                    sysInsertCmd.CommandText = string.Format(
                                                        "DELETE FROM {0}NORNENIA_RECYCLE_BIN WHERE EID = {1} AND URL = {2} ",
                                                        (object)documentRepositoryCheckEid.owner,
                                                        (object)sysInsertCmd.AddParameterIn(PackedStringTable.ReadString(42030), DbType.AnsiString,
                                                           (object) string.Empty, 50),
                                                        (object)sysInsertCmd.AddParameterIn(PackedStringTable.ReadString(42037), DbType.String,
                                                           (object) itemUri.ShortUrl, 150));
                                                }
                                                else
                                                {
                                                    // For deletion DataAccess prepares the recycle bin
                                                    // insert; its name, DETAILS and EID parameters are
                                                    // set by name once the update has succeeded.
                                                    this._dataaccess.SetCmdInsertIntoRecycleBin(sysInsertCmd, documentRepositoryCheckEid.owner, currentUser, itemUri);
                                                }

                                                Logger.Log.Debug((object)(PackedStringTable.ReadString(104502) + dbAuditEventTypeName + PackedStringTable.ReadString(104541) + ((object) itemUri.Eid)?.ToString()));
                                                // The eid parameter is filled only now, after all
                                                // parameters were created; the update has to affect
                                                // exactly one row.
                                                sysUpdCmd.SetParamValue("eid", (object) itemUri.Eid.DocID);
                                                int docCount = sysUpdCmd.ExecuteNonQuery();
                                                int userId = currentUser.Id.Value;
                                                AuditLogEntry auditEntry = NorneniaArchiveConnection.CreateLogEntry(userId.ToString(), archiveAuditEvent, itemUri.Eid.ToString(), "", (object)eidText);
                                                // The audit entry is written before the row count is
                                                // checked, with success true only when exactly one
                                                // row changed.
                                                norneniaArchive.WriteLogEntry(itemUri.Eid, auditEntry, docCount == 1);
                                                // Zero or several affected rows both throw
                                                // KeyNotFoundException before tran.Commit, so none
                                                // of the batch's changes are committed.
                                                if (docCount == 0)
                                                    throw new KeyNotFoundException(string.Format("Something went wrong while setting pending deletion flag on document \"{0}\".", (object)itemUri.Eid));
                                                if (docCount > 1)
                                                    throw new KeyNotFoundException(string.Format(PackedStringTable.ReadString(104665), (object)itemUri.Eid));
                                                if (restore)
                                                {
                                                    sysInsertCmd.SetParamValue(PackedStringTable.ReadString(42030), (object)itemUri.Eid.TextEid);
                                                    int num = sysInsertCmd.ExecuteNonQuery();
                                                }
                                                else
                                                {
                                                    // The recycle bin name is the description's FileName
                                                    // value, with the DocID as fallback when that value
                                                    // is absent.
                                                    IDocumentDescription docDesc = norneniaArchive.RetrieveDesc(itemUri.Eid);
                                                    sysInsertCmd.SetParamValue(PackedStringTable.ReadString(42000), (object)docDesc.GetValue<string>("FileName", itemUri.Eid.DocID));
                                                    sysInsertCmd.SetParamValue("DETAILS", (object)dbAuditDetails);
                                                    sysInsertCmd.SetParamValue(PackedStringTable.ReadString(42030), (object)itemUri.Eid.TextEid);
                                                    sysInsertCmd.ExecuteNonQuery();
                                                }
                                                if (!restore)
                                                {
                                                    // Deletion also renames the FILE_NAME user property
                                                    // by appending an underscore, the current time as
                                                    // yyyyMMddHHmmss and three millisecond digits; an
                                                    // empty property is left as it is.
                                                    IDocument document = norneniaArchive.Retrieve(itemUri.Eid);
                                                    string propFileName = ((IDocumentDescription)document).GetUserValue<string>("FILE_NAME", "");
                                                    if (propFileName != "")
                                                    {
                                                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(propFileName);
                                                        string fileExtension = Path.GetExtension(propFileName);
                                                        DateTime today = DateTime.Now;
                                                        string str2 = today.ToString("yyyyMMddHHmmss");
                                                        // userId is reused for the millisecond part and
                                                        // holds no user ID from here on.
                                                        userId = today.Millisecond;
                                                        string newExtras = str2 + userId.ToString("000");
                                                        // The base name is shortened so the final name stays
                                                        // within 255 characters. Example: the suffix has 17
                                                        // characters, so with extension ".pdf" the base
                                                        // keeps at most 255 - (17 + 1 + 4) = 233 characters.
                                                        int length1 = 255 - (newExtras.Length + 1 + fileExtension.Length);
                                                        if (fileNameWithoutExtension.Length > length1)
                                                            fileNameWithoutExtension = fileNameWithoutExtension.Substring(0, length1);
                                                        string propNewFileName = fileNameWithoutExtension + "_" + newExtras;
                                                        ((IDocumentDescription)document).UserProps["FILE_NAME"].Value = (object)(propNewFileName + fileExtension);
                                                        // The changed document is archived inside an
                                                        // AutoCheckOut scope for the same EID.
                                                        using (new AutoCheckOut(itemUri.Eid, document, norneniaArchive))
                                                        {
                                                            norneniaArchive.Archive(document);
                                                        }
                                                    }
                                                }
                                            }
                                            else if (restore)
                                            {
                                                // Restoring an H12Document or Desktop document calls
                                                // RestoreLogical and then CheckIn on the archive.
                                                Logger.Log.Debug((object)string.Format("Restoring document from Desk as logical: {0}", (object)itemUri.Eid));
                                                norneniaArchive.RestoreLogical(itemUri.Eid);
                                                norneniaArchive.CheckIn(itemUri.Eid);
                                            }
                                            else
                                            {
                                                // An H12Document or Desktop document is logically
                                                // deleted only when no Document-group repository
                                                // table of its archive and unit still holds its EID;
                                                // otherwise it stays and only a debug line is
                                                // logged.
                                                bool deleteDocFromArchive = this.CanDeleteDocumentFromArchive(itemUri.Eid, archiveDbConn, tran);
                                                if (deleteDocFromArchive)
                                                {
                                                    Logger.Log.Debug((object)string.Format("Deleting document from Desk as logical: Eid {0}", (object)itemUri.Eid));
                                                    norneniaArchive.DeleteLogical(itemUri.Eid);
                                                }
                                                else
                                                    Logger.Log.Debug((object)string.Format("Not deleting document from Desk as logical: Eid {0}, because it is still referenced in one or more document repositories", (object)itemUri.Eid));
                                            }
                                            // Every processed URI adds its EID, whichever branch
                                            // ran, so the result lists all documents of the batch.
                                            int num1 = documentURIList.Add(new EidUri(itemUri.Eid.TextEid, (string)null));
                                            if (!restore)
                                            {
                                                // The fulltext command's parameter is built from a
                                                // PackedStringTable format string holding the URI
                                                // parameter separator, the hierarchy path and the
                                                // EID in path format.
                                                string parameterValue = string.Format(PackedStringTable.ReadString(105194), new object[] { ItemURI.PARAM_SEPARATOR, PackedStringTable.ReadString(48154), itemUri.HierarchyPath, PackedStringTable.ReadString(50704), itemUri.Eid.PathFormat() });
                                                ftCmd.SetParamValue(PackedStringTable.ReadString(42037), (object)parameterValue);
                                                ftCmd.ExecuteNonQuery();
                                            }
                                            // IntraFind receives Update for restores and Delete
                                            // for deletions, ElasticSearch receives Restore or
                                            // Recycle; both calls are given sysDbContext or its
                                            // connection and transaction, the same pair as the row
                                            // changes.
                                            ftRequestActionType = restore ? FtRequestActionType.Update : FtRequestActionType.Delete;
                                            if (ConfigurationFileManager.IndexIntraFind)
                                            {
                                                bool flag = HierarchyModule.GetServices().CreateDocumentFulltextRequest(new StringCollection()
                                                {
                                                    itemUri.Eid.TextEid
                                                }, itemUri.ShortItemUrl, ftRequestActionType, false, sysDbContext.Connection, sysDbContext.Transaction);
                                            }
                                            indexAction = restore ? IndexAction.Restore : IndexAction.Recycle;
                                            if (ConfigurationFileManager.IndexElasticSearch)
                                            {
                                                HierarchyModule.GetServices().InsertFTRequest(itemUri, false, indexAction, (IndexActionData)null, sysDbContext);
                                            }
                                        }
                                        // Trigger state is switched back before committing;
                                        // sysDbContext is committed first and the archive
                                        // transaction second, and then the collected EIDs are
                                        // returned.
                                        ftStateCmd.SetParamValue("user", (object)currentUser.Id.Value);
                                        ftStateCmd.SetParamValue("disable", (object)false);
                                        int iCMD = ftStateCmd.ExecuteNonQuery();
                                        sysDbContext.Commit();
                                        tran.Commit();
                                        return documentURIList;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// URIs on the reference hierarchy are skipped; any other hierarchy must sit on the same
        /// archive, or the batch is refused with ArgumentException before any change.
        /// </summary>
        private void CheckSameArchive(Hierarchy chierarchy, List<ItemURI> cdoc_uri)
        {
            foreach (ItemURI current in cdoc_uri)
            {
                if (chierarchy.HierarchyID != current.HierarchyID)
                {
                    Hierarchy hierarchy = this.hierarchies[current.HierarchyID];
                    if (chierarchy.ArchiveId != hierarchy.ArchiveId)
                        throw new ArgumentException(
                            string.Format(
                                "Only hierarchies on same archive are supported in DeleteLogicalDocuments: {0}/{1}",
                                (object) chierarchy.HierarchyID, (object) current,
                                (object) hierarchy.ArchiveId));
                }
            }
        }

        /// <summary>
        /// Counts rows in the document repository table whose foreign key equals the URI's first
        /// primary key and whose EID matches, and reports true for a non-zero count. The lookups go
        /// through the module's Services object rather than this instance.
        /// </summary>
        public bool DocumentExists(ItemURI docUri, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            using (DBContext dbContext =
                ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                // The command is disposed in finally, and the shared or new context by the using
                // block.
                NorneniaDBCommand norneniaDbCommand = dbContext.Connection.CreateCommand(dbContext.Transaction);
                try
                {
                    Repository documentRepositoryCheckEid =
                        HierarchyModule.GetServices().GetDocumentRepositoryCheckEid(docUri, (Nornenia.Archive.EID)null);
                    HierarchyLevel nextDocumentLevel =
                        HierarchyModule.GetServices().GetNextDocumentLevel(docUri);
                    // The first primary key is converted with Convert.ToInt32, so a key that is
                    // not an integer throws before any query runs.
                    int int32 = Convert.ToInt32(docUri.FirstPrimaryKeyAsString);
                    norneniaDbCommand.CommandText = "SELECT COUNT(*) FROM " + documentRepositoryCheckEid.fullTableName +
                                               " WHERE " + nextDocumentLevel.ForeignKey + " = " +
                                               norneniaDbCommand.AddParameterIn(nextDocumentLevel.ForeignKey,
                                                   DbType.Int32, (object) int32) + PackedStringTable.ReadString(105462) +
                                               norneniaDbCommand.AddParameterIn("eid", DbType.AnsiString,
                                                   (object) docUri.Eid.DocID);
                    // ConvertValue maps the scalar to int with 0 as default, so an empty result
                    // reads as not found.
                    int num = DBAccess.ConvertValue<int>((object) norneniaDbCommand.ExecuteScalar(), 0);
                    return num != 0;
                }
                finally
                {
                    if (norneniaDbCommand != null)
                        norneniaDbCommand.Dispose();
                }
            }
        }

        /// <summary>
        /// Plain deletion: repository rows are removed and archive content goes through Delete when
        /// no repository table still references the EID.
        /// </summary>
        public void DeleteDocuments(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName)
        {
            DeleteOrPurgeDocuments(currentUser, docUris, userMachineName, false, null, null);
        }

        /// <summary>
        /// Wraps one URI in a list for a purge with no callback and no modification limit.
        /// </summary>
        public void PurgeDocument(NorneniaUser currentUser, ItemURI docUri, string userMachineName)
        {
            List<ItemURI> docUris = new List<ItemURI>() { docUri };
            DeleteOrPurgeDocuments(currentUser, docUris, userMachineName, true, null, null);
        }

        /// <summary>
        /// Purges a batch; the callback receives per-file and per-document results, and
        /// lastModified is passed on to the archive purge.
        /// </summary>
        public void PurgeDocumentList(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName, Func<DocumentPurgeFileInfo, bool> callback, DateTime? lastModified)
        {
            DeleteOrPurgeDocuments(currentUser, docUris, userMachineName, true, callback, lastModified);
        }

        public Tuple<DateTime?, string> UpdateDeletionDateOfRecycledItem(NorneniaUser currentUser, string userMachineName, ItemURI itemUri, DateTime newDeletionDate)
        {
            // Changes the recycle bin deletion date of one item in a transaction on the archive
            // database of the item's hierarchy, and returns the previous date with either null or
            // an error message.
            INorneniaArchive norneniaArchive = NorneniaArchiveHelper.ConnectForUser(currentUser, userMachineName);
            Hierarchy hierarchy = hierarchies[itemUri.HierarchyID];
            short archiveId = hierarchy.ArchiveId;
            string dbSchemeText = norneniaArchive.GetDBSchemeForArchive(archiveId);
            using (NorneniaDBConnection archiveDbConn = norneniaArchive.GetDbConnection(archiveId))
            {
                using (IDbTransaction tran = archiveDbConn.BeginTransaction())
                {
                    using (NorneniaDBCommand cmd = archiveDbConn.CreateCommand(tran))
                    {
                        this.DataAccess.SetCmdGetDeletionDateInRecycleBin(cmd, dbSchemeText, itemUri);
                        // Anything that is not a DateTime, including DBNull or no row, becomes
                        // null through the as cast, and the method then returns a
                        // PackedStringTable message without updating or committing.
                        DateTime? oldDeletionDate = cmd.ExecuteScalar() as DateTime?;
                        if (!oldDeletionDate.HasValue)
                            return new Tuple<DateTime?, string>(null, PackedStringTable.ReadString(105489));
                        // The same command object is reused, so the read parameters are cleared
                        // before the update adds its own.
                        cmd.Parameters.Clear();
                        this.DataAccess.SetCmdUpdateDeletionDateInRecycleBin(cmd, dbSchemeText, itemUri, newDeletionDate);
                        int updatedCount = cmd.ExecuteNonQuery();
                        // Exactly one updated row commits; any other count rolls back and returns
                        // the old date with a message formatted with the count. Example: 2 rows
                        // updated rolls back and puts 2 into the message.
                        if (updatedCount == 1)
                        {
                            tran.Commit();
                            return new Tuple<DateTime?, string>(oldDeletionDate, (string)null);
                        }
                        tran.Rollback();
                        return new Tuple<DateTime?, string>(oldDeletionDate, string.Format(PackedStringTable.ReadString(105592), (object)updatedCount));
                    }
                }
            }
        }

        public TenantConfig GetTenantConfigUris(NorneniaUser norneniaUser, List<ItemURI> itemUris)
        {
            // Tenant 1 yields null and any tenant above 1 returns its own configuration; only a
            // tenant of 0 or below is resolved from the URIs' hierarchies.
            int tenantId = norneniaUser.TenantId;
            if (tenantId == 1)
                return null;
            if (tenantId > 1)
                return GetTenantConfig(tenantId);
            // An empty URI list gives null.
            if (itemUris.Count == 0)
                return null;
            if (itemUris.Count > 1)
            {
                // One configuration is resolved per distinct hierarchy ID, each through
                // GetTenantConfigForHierarchy with the caller's tenant, so URIs spread over more
                // than one hierarchy give a list longer than one and throw ArgumentException.
                List<TenantConfig> tenants = itemUris
                    .Select(itemUri => itemUri.HierarchyID)
                    .Distinct()
                    .Select(hierarchyId => GetTenantConfigForHierarchy(hierarchyId, tenantId))
                    .ToList();
                if (tenants.Count > 1)
                    throw new ArgumentException(PackedStringTable.ReadString(105722) + string.Join<TenantConfig>(PackedStringTable.ReadString(1542), tenants) + PackedStringTable.ReadString(49716));
            }
            // The first URI's hierarchy decides, and a configuration with ID 1 maps to null like a
            // user of tenant 1. Example: user tenant 0 with two URIs in hierarchy 4 resolves
            // hierarchy 4's tenant once and returns it.
            TenantConfig tenant = GetTenantConfigForHierarchy(itemUris[0].HierarchyID, tenantId);
            if (tenant.Id == 1)
                return null;
            return tenant;
        }

        public TenantConfig GetTenantConfigUri(NorneniaUser norneniaUser, ItemURI itemUri)
        {
            // Same tenant rules as GetTenantConfigUris for a single URI: tenant 1 gives null,
            // above 1 the user's own configuration, otherwise the hierarchy's tenant with ID 1
            // mapped to null.
            int tenantId = norneniaUser.TenantId;
            if (tenantId == 1)
                return null;
            if (tenantId > 1)
                return GetTenantConfig(tenantId);
            TenantConfig tenant = GetTenantConfigForHierarchy(itemUri.HierarchyID, tenantId);
            if (tenant.Id == 1)
                return null;
            return tenant;
        }

        private void DeleteOrPurgeDocuments(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName, bool purge, Func<DocumentPurgeFileInfo, bool> callback, DateTime? lastModified)
        {
            // Shared engine of DeleteDocuments, PurgeDocument and PurgeDocumentList. Per URI it
            // deletes the repository row, cleans dependent records, removes extra attribute data,
            // writes an audit entry, deletes or purges archive content when no repository table
            // references the EID any more, and queues fulltext removal, all in one transaction on
            // the system database.
            Repository repository;
            int lastRepositoryId = -1;
            INorneniaArchive norneniaArchive = NorneniaArchiveHelper.ConnectForUser(currentUser, userMachineName);
            // The tenant is resolved before any connection opens, so a batch that
            // GetTenantConfigUris refuses fails here without touching data.
            TenantConfig tenant = GetTenantConfigUris(currentUser, docUris);
            using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    // The deleter is created for the tenant and may be null, as the checks below
                    // allow; its own Commit runs only after the database transaction has
                    // committed.
                    using (UserDataDeleter userDataDeleter = UserDataDeleter.Create(tenant))
                    {
                        using (NorneniaDBCommand deleteCmd = connection.CreateCommand(transaction))
                        {
                            // The cleanup command is built once for the batch; the flags passed
                            // are whether more than two URIs are given and whether ElasticSearch
                            // indexing is on.
                            using (NorneniaDBCommand cleanUpCmd = DataAccess.CmdCreateCleanUpAfterDelete(connection, transaction, docUris.Count > 2, ConfigurationFileManager.IndexElasticSearch))
                            {
                                using (NorneniaDBCommand ftStateCmd = DataAccess.CmdGetSetFtTriggerState(transaction, connection))
                                {
                                    // The checker keeps its command on this connection and
                                    // transaction and remembers the archive and unit of the
                                    // previous EID, so consecutive documents of the same unit
                                    // reuse its table list.
                                    using (ExistenceChecker existenceChecker = new ExistenceChecker(this, connection, transaction))
                                    {
                                        // Same bracketing as in DeleteLogicalDocuments: disable
                                        // true before the loop, false after it.
                                        ftStateCmd.SetParamValue("user", (object)currentUser.Id.Value);
                                        ftStateCmd.SetParamValue("disable", (object)true);
                                        int iCMD = ftStateCmd.ExecuteNonQuery();
                                        foreach (ItemURI itemUri in docUris)
                                        {
                                            long bytesPurged = 0L;
                                            // A URI without an EID throws before commit, so no
                                            // earlier item of the batch is committed either.
                                            if (!itemUri.HasEid)
                                                throw new ApplicationException(PackedStringTable.ReadString(105821) + itemUri.ToString() + PackedStringTable.ReadString(49716));
                                            repository = GetDocumentRepositoryCheckEid(itemUri, null);
                                            bool repositoryChanged = false;
                                            // When the repository differs from lastRepositoryId,
                                            // the delete command's parameters are cleared and the
                                            // archive is bound to this connection and transaction
                                            // for the repository's archive.
                                            if (lastRepositoryId != repository.repositoryID)
                                            {
                                                deleteCmd.Parameters.Clear();
                                                repositoryChanged = true;
                                                norneniaArchive.SetDbConnection(repository.archiveID, connection, transaction);
                                            }
                                            if (repository.repositoryObjectType != RepositoryObjectType.H12Document && repository.repositoryObjectType != RepositoryObjectType.Desktop)
                                            {
                                                List<NameValueEx> primaryKeys = GetTypedPrimaryKeyValuesForUri(itemUri, false, true, false);
                                                string eidText = string.Empty;
                                                // A changed repository rebuilds the delete statement
                                                // from a PackedStringTable format string with table
                                                // name and eid placeholder plus one AND condition
                                                // per key; the other branch only sets the existing
                                                // parameters by column name, which relies on the
                                                // same key columns as before.
                                                if (repositoryChanged)
                                                {
                                                    deleteCmd.CommandText = string.Format(PackedStringTable.ReadString(105880), (object)repository.fullTableName, (object)deleteCmd.AddParameterIn("eid", DbType.AnsiString, (object)string.Empty, 50));
                                                    foreach (NameValueEx primaryKeyValue in primaryKeys)
                                                    {
                                                        deleteCmd.CommandText += string.Format(" AND {0} = {1} ", (object)primaryKeyValue.Name, primaryKeyValue.IsString ? (object)deleteCmd.AddParameterIn(primaryKeyValue.Name, primaryKeyValue.DbType, (object)primaryKeyValue.Value, primaryKeyValue.DataLength) : (object)deleteCmd.AddParameterIn(primaryKeyValue.Name, primaryKeyValue.DbType, (object)primaryKeyValue.Value));
                                                        eidText += string.Format(PackedStringTable.ReadString(103803), (object)repository.fullTableName, (object)primaryKeyValue.Name, primaryKeyValue.Value.ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (NameValueEx primaryKeyValue in primaryKeys)
                                                    {
                                                        deleteCmd.SetParamValue(primaryKeyValue.Name, (object)primaryKeyValue.Value);
                                                        eidText += string.Format(PackedStringTable.ReadString(103803), (object)repository.fullTableName, (object)primaryKeyValue.Name, primaryKeyValue.Value.ToString());
                                                    }
                                                }
                                                Logger.Log.Debug((object)(PackedStringTable.ReadString(105939) + ((object)itemUri.Eid)?.ToString()));
                                                deleteCmd.SetParamValue("eid", (object)itemUri.Eid.DocID);
                                                int deletedCount = deleteCmd.ExecuteNonQuery();
                                                AuditLogEntry auditEntry = NorneniaArchiveConnection.CreateLogEntry(currentUser.Id.Value.ToString(), ArchiveAuditEvents.DocumentUnlinked, itemUri.Eid.ToString(), "", (object)eidText);
                                                // Cleanup parameters are the linked item's short URL
                                                // and simple URL, the item's own short URL and the
                                                // textual EID.
                                                cleanUpCmd.SetParamValue(PackedStringTable.ReadString(42379), (object)itemUri.GetLinkedItemUri().ShortItemUrl);
                                                cleanUpCmd.SetParamValue(PackedStringTable.ReadString(42394), (object)itemUri.ShortItemUrl);
                                                cleanUpCmd.SetParamValue(PackedStringTable.ReadString(42415), (object)itemUri.GetLinkedItemUri().SimpleUrl);
                                                cleanUpCmd.SetParamValue(PackedStringTable.ReadString(42030), (object)itemUri.Eid.TextEid);
                                                cleanUpCmd.ExecuteNonQuery();
                                                // Extra attribute data of the item is removed
                                                // through the tenant's deleter when one exists.
                                                if (userDataDeleter != null)
                                                    userDataDeleter.DeleteExtraAttributeData(itemUri);
                                                // The audit entry is written before the count
                                                // checks, with success meaning at least one row was
                                                // deleted.
                                                norneniaArchive.WriteLogEntry(itemUri.Eid, auditEntry, deletedCount > 0);
                                                // Zero deleted rows is accepted when purging but
                                                // throws for plain deletion; more than one row
                                                // throws in both cases.
                                                if (deletedCount == 0 && !purge)
                                                    throw new Exception(string.Format("Something went wrong while unlinking document \"{0}\".", (object)itemUri.Eid));
                                                if (deletedCount > 1)
                                                    throw new Exception(string.Format(PackedStringTable.ReadString(106121), (object)itemUri.Eid));
                                            }
                                            Logger.Log.Debug((object)PackedStringTable.ReadString(106216));
                                            // Archive content is touched only when no
                                            // Document-group repository table of the EID's archive
                                            // and unit still contains it, checked after this
                                            // item's own row was deleted in the same transaction.
                                            bool canDelete = existenceChecker.CheckDocumentAbsent(itemUri.Eid);
                                            if (canDelete)
                                            {
                                                if (purge)
                                                {
                                                    Logger.Log.Debug((object)string.Format(PackedStringTable.ReadString(106346), (object)itemUri.Eid));
                                                    bytesPurged = 0L;
                                                    int purgeResult = 0;
                                                    // With a callback, each purged file is reported as a
                                                    // DocumentPurgeFileInfo for the item, its size is
                                                    // added to bytesPurged, and the callback's return
                                                    // value is handed back to Purge.
                                                    Func<PurgeFileInfo, bool> onPurgeFile = null;
                                                    if (callback != null)
                                                    {
                                                        onPurgeFile = purgeFileInfo =>
                                                        {
                                                            DocumentPurgeFileInfo fileInfo = new DocumentPurgeFileInfo(itemUri, purgeFileInfo);
                                                            bytesPurged += purgeFileInfo.Size;
                                                            return callback(fileInfo);
                                                        };
                                                    }
                                                    // A purge failure is reported to the callback with
                                                    // the bytes purged so far and the loop goes on;
                                                    // without a callback the exception propagates and
                                                    // nothing in the batch is committed.
                                                    try
                                                    {
                                                        purgeResult = norneniaArchive.Purge(itemUri.Eid, onPurgeFile, lastModified);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        if (callback != null)
                                                        {
                                                            DocumentPurgeFileInfo errorInfo = new DocumentPurgeFileInfo(itemUri, bytesPurged, ex);
                                                            bool continuePurge = callback(errorInfo);
                                                        }
                                                        else
                                                            throw;
                                                    }
                                                    // The callback also gets one final result per
                                                    // document: DocumentNotFoundException when Purge
                                                    // returned -1, no exception otherwise. After a
                                                    // caught exception purgeResult is still 0, so that
                                                    // final result carries no exception.
                                                    if (callback != null)
                                                    {
                                                        DocumentPurgeFileInfo resultInfo = purgeResult == -1
                                                            ? new DocumentPurgeFileInfo(itemUri, bytesPurged, new DocumentNotFoundException(this, itemUri.TextEid))
                                                            : new DocumentPurgeFileInfo(itemUri, bytesPurged, (Exception)null);
                                                        bool continuePurge = callback(resultInfo);
                                                    }
                                                }
                                                else
                                                {
                                                    Logger.Log.Debug((object)string.Format(PackedStringTable.ReadString(106469), (object)itemUri.Eid));
                                                    // Plain deletion hands the EID to the archive's
                                                    // Delete.
                                                    norneniaArchive.Delete(itemUri.Eid);
                                                }
                                            }
                                            else
                                            {
                                                Logger.Log.Debug((object)string.Format(PackedStringTable.ReadString(106594), (object)itemUri.Eid));
                                            }
                                            // Fulltext removal is queued for every processed URI,
                                            // whether or not archive content was removed, on the
                                            // same connection and transaction.
                                            if (ConfigurationFileManager.IndexIntraFind)
                                            {
                                                Services services = HierarchyModule.GetServices();
                                                StringCollection eids = new StringCollection();
                                                eids.Add(itemUri.Eid.TextEid);
                                                services.CreateDocumentFulltextRequest(eids, itemUri.ShortItemUrl, FtRequestActionType.Purge, false, connection, transaction);
                                            }
                                            if (ConfigurationFileManager.IndexElasticSearch)
                                            {
                                                HierarchyModule.GetServices().InsertFTRequest(itemUri, false, IndexAction.Delete, (IndexActionData)null, connection, transaction);
                                            }
                                        }
                                        // Trigger state is restored, the transaction is committed,
                                        // and only then does the user data deleter commit its own
                                        // work.
                                        ftStateCmd.SetParamValue("user", (object)currentUser.Id.Value);
                                        ftStateCmd.SetParamValue("disable", (object)false);
                                        iCMD = ftStateCmd.ExecuteNonQuery();
                                        transaction.Commit();
                                        if (userDataDeleter != null)
                                            userDataDeleter.Commit();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes document from DB, but does not delete the segment from the INorneniaArchive, or logically delete, as it should
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="docItemUri"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        public void DeleteDocumentLink(NorneniaUser currentUser, ItemURI docItemUri, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // Uses the caller's connection and transaction when given, or opens and begins its
            // own; the finally block disposes only what this method created.
            NorneniaDBConnection connection1 = (NorneniaDBConnection) null;
            IDbTransaction transaction1 = (IDbTransaction) null;
            try
            {
                if (connection == null)
                {
                    connection1 = ConfigurationFileManager.NorneniaDbConnection;
                }
                else
                {
                    connection1 = connection;
                }
                if (transaction == null)
                {
                    transaction1 = connection1.BeginTransaction();
                }
                else
                {
                    transaction1 = transaction;
                }
                using (NorneniaDBCommand norneniaDbCommand = connection1.CreateCommand(transaction1))
                {
                    // Repositories other than H12Document and Desktop get their row deleted; for
                    // those two types nothing is changed and only a transaction begun here is
                    // committed.
                    Repository documentRepositoryCheckEid = GetDocumentRepositoryCheckEid(docItemUri, (Nornenia.Archive.EID)null);
                    if (documentRepositoryCheckEid.repositoryObjectType != RepositoryObjectType.H12Document && documentRepositoryCheckEid.repositoryObjectType != RepositoryObjectType.Desktop)
                    {
                        List<NameValueEx> typedPkValues =
                            GetTypedPrimaryKeyValuesForUri(docItemUri, false, true, false);
                        string eidText = string.Empty;
                        // The delete text comes from the same PackedStringTable format string as
                        // in DeleteOrPurgeDocuments, with table name and eid placeholder, plus one
                        // AND condition per key.
                        norneniaDbCommand.CommandText = string.Format(
                            PackedStringTable.ReadString(105880), (object) documentRepositoryCheckEid.fullTableName,
                            (object) norneniaDbCommand.AddParameterIn("eid", DbType.AnsiString, (object) string.Empty, 50));
                        foreach (NameValueEx primaryKeyValue in typedPkValues)
                        {
                            norneniaDbCommand.CommandText += string.Format(" AND {0} = {1} ",
                                (object) primaryKeyValue.Name,
                                primaryKeyValue.IsString
                                    ? (object) norneniaDbCommand.AddParameterIn(primaryKeyValue.Name,
                                        primaryKeyValue.DbType, (object) primaryKeyValue.Value,
                                        primaryKeyValue.DataLength)
                                    : (object) norneniaDbCommand.AddParameterIn(primaryKeyValue.Name,
                                        primaryKeyValue.DbType, (object) primaryKeyValue.Value));
                            eidText = eidText + string.Format(PackedStringTable.ReadString(103803),
                                (object) documentRepositoryCheckEid.fullTableName, (object) primaryKeyValue.Name,
                                (object) primaryKeyValue.Value.ToString());
                        }

                        Logger.Log.Debug((object)(PackedStringTable.ReadString(105939) + ((object) docItemUri.Eid)?.ToString()));
                        norneniaDbCommand.SetParamValue("eid", (object) docItemUri.Eid.DocID);
                        int affectedDocumentCount = norneniaDbCommand.ExecuteNonQuery();
                        int userId = currentUser.Id.Value;
                        AuditLogEntry archiveLogEntry = NorneniaArchiveConnection.CreateLogEntry(
                            userId.ToString(), ArchiveAuditEvents.DocumentUnlinked,
                            ((object) docItemUri.Eid).ToString(), "", (object) eidText);

                        // Exactly one row must be removed; zero or several throw, and a
                        // transaction begun here is then disposed in finally without a commit.
                        if (affectedDocumentCount == 0)
                            throw new Exception(string.Format(
                                "Something went wrong while unlinking document \"{0}\".",
                                (object) docItemUri.Eid));
                        if (affectedDocumentCount > 1)
                            throw new Exception(string.Format(
                                PackedStringTable.ReadString(106121),
                                (object) docItemUri.Eid));
                    }

                    // A supplied transaction means the caller owns its commit and disposal. A
                    // transaction begun here is committed and disposed here.
                    if (transaction == null)
                        transaction1.Commit();
                }
            }
            finally
            {
                if (transaction == null && transaction1 != null)
                {
                    transaction1.Dispose();
                    transaction1 = (IDbTransaction) null;
                }
                if (connection == null)
                {
                    connection1.Dispose();
                    connection1 = (NorneniaDBConnection) null;
                }
            }
        }

        /// <summary>
        /// Deletes desktop link rows by share ID, drops the shares from the module's SharesCache,
        /// and marks each underlying item ShareDeletePending. Link deletions and ElasticSearch
        /// requests run on docDbContext, status changes on targetDbContext.
        /// </summary>
        private void DeleteDesktopShares(IList<ItemURI> uris, DBContext docDbContext, DBContext targetDbContext)
        {
            using (NorneniaDBCommand cmd = docDbContext.CreateCommand())
            {
                DataAccess.NORNENIA_DESKTOPLINKS linksTable = DataAccess.NorneniaDesktoplinks;
                SharesCache sharesCache = HierarchyModule.Instance.SharesCache;
                // The LINKID parameter is created with a value of 1 and overwritten by position 0
                // for each URI, so one statement serves all shares.
                cmd.CommandText = "DELETE FROM " + linksTable.TableName + " WHERE " + linksTable.LINKID.Name +
                                  " = " + cmd.AddParameterIn(linksTable.LINKID, (object) 1);
                HierarchyModule hierarchyModule = HierarchyModule.Instance;
                foreach (ItemURI uri in uris)
                {
                    // A clone with the share part removed addresses the shared item, whose status
                    // is changed below.
                    ItemURI uriWithoutShare = uri.Clone();
                    uriWithoutShare.RemoveShare();
                    cmd.SetParamValue(0, (object) uri.ShareId);
                    int iExecuteCMD = cmd.ExecuteNonQuery();
                    if (ConfigurationFileManager.IndexElasticSearch)
                    {
                        hierarchyModule.InsertFTRequest(uri, true, IndexAction.Delete, (IndexActionData) null, docDbContext, -1);
                    }
                    // Shares of documents identify the item by the EID's DocID; shares without an
                    // EID use the first primary key, converted to int.
                    if (uri.HasEid)
                    {
                        bool blnExistsDeleted = sharesCache.Remove(uri.Level, uri.Eid.TextEid, uri.ShareId);
                        this.DataAccess.ItemStatus_Change(targetDbContext.Connection, targetDbContext.Transaction,
                            uriWithoutShare.HierarchyID, uriWithoutShare.Eid.DocID, ItemStatuses.ShareDeletePending, false);
                    }
                    else
                    {
                        sharesCache.Remove(uri.Level, null, uri.ShareId);
                        this.DataAccess.ItemStatus_Change(targetDbContext.Connection, targetDbContext.Transaction,
                            uriWithoutShare.HierarchyID, Convert.ToInt32(uriWithoutShare.FirstPrimaryKeyAsString), ItemStatuses.ShareDeletePending, false);
                    }
                }
            }
        }

        /// <summary>
        /// Updates all records after moving an item.
        /// </summary>
        /// <remarks>
        /// When the tenantConfig is null, it is fetched from NorneniaUser.
        /// </remarks>
        public ItemURI UpdateAfterMove(NorneniaUser norneniaUser, TenantConfig tenant, ItemURI oldItemUri, ItemURI newItemUri,
            DBContext systemDB, DBContext archiveDB)
        {
            // Rewrites stored references from the old URI to the new one after a move: shares of
            // the old item are deleted and one script updates captions and URLs. Document moves
            // also update user data, and folder moves also rewrite hierarchy paths and mark
            // reminders DeletePending.
            bool isOracle = systemDB.Connection.IsOracle;
            // A null tenant is taken from the user's tenant.
            if (tenant == null)
                tenant = this.GetTenantConfig(norneniaUser.TenantId);

            string oldHierarchyPath = string.Empty;
            string newHierarchyPath = string.Empty;
            // For a folder whose keys differ from the target's, the new URI becomes a clone of the
            // target extended by one item on the FolderLevel of the target's level, carrying the
            // moved folder's first key.
            if (!oldItemUri.HasEid)
            {
                if (oldItemUri.PrimaryKeysAsString != newItemUri.PrimaryKeysAsString)
                {
                    newItemUri = newItemUri.Clone();
                    HierarchyLevel hl = HierarchyModule.Instance.GetHierarchyLevel(newItemUri.HierarchyID, newItemUri.LevelID);
                    newItemUri.AddItem(hl.FolderLevel.LevelID, oldItemUri.FirstPrimaryKeyAsString);
                }
                HierarchyLevel oldHl = HierarchyModule.Instance.GetHierarchyLevel(oldItemUri.HierarchyID, oldItemUri.LevelID);
                HierarchyLevel newHl = HierarchyModule.Instance.GetHierarchyLevel(newItemUri.HierarchyID, newItemUri.LevelID);
                // When the level changes, both folder-level chains are walked upward in step while
                // each still has a folder level above; per step the old side gets "/" and the new
                // side a subquery on UTIL_BREAD_CRUMB_CLASS built from the old and new level IDs.
                if (oldHl.LevelID != newHl.LevelID)
                {
                    // sub is true when the old level's Level number is smaller than the new one's,
                    // and then the new fragments are reversed.
                    bool sub = oldHl.Level < newHl.Level;
                    newHl = newHl.FolderLevel;
                    oldHl = oldHl.FolderLevel;
                    List<string> oldClasses = new List<string>();
                    List<string> newClasses = new List<string>();
                    for (; oldHl.HasFolderLevel && newHl.HasFolderLevel; newHl = newHl.FolderLevel, oldHl = oldHl.FolderLevel)
                    {
                        oldClasses.Add("/");
                        newClasses.Add(string.Format("(select max(ClassId) from UTIL_BREAD_CRUMB_CLASS where LevelId = {0} and PreviousClassId = {1})", (object)oldHl.ID, (object)newHl.ID));
                    }
                    if (sub)
                        newClasses.Reverse();
                    // Example: two steps give oldHierarchyPath "//" and a newHierarchyPath made of
                    // a comma and the two subqueries joined by a PackedStringTable separator.
                    oldHierarchyPath = string.Join("", oldClasses);
                    newHierarchyPath = ", " + string.Join(PackedStringTable.ReadString(1542), newClasses);
                }
            }
            else
            {
                // For documents the new URI takes the old EID when it has none, and both versions
                // are set to 0 so the captions and URLs below carry no version.
                if (!newItemUri.HasEid)
                    newItemUri.Eid = oldItemUri.Eid;
                oldItemUri.EidVersion = 0;
                newItemUri.EidVersion = 0;
            }

            using (NorneniaDBCommand cmd1 = systemDB.CreateCommand())
            {
                using (NorneniaDBCommand cmd2 = systemDB.CreateCommand())
                {
                    // Shares of the old item are deleted before the URL update, with their status
                    // changes written on the archive context.
                    IList<ItemURI> shares = this._dataaccess.GetAnyShares(systemDB.Connection, systemDB.Transaction, oldItemUri, true);
                    if (shares.Count > 0)
                        this.DeleteDesktopShares(shares, systemDB, archiveDB);

                    IList<ItemURI> reminders = this.DataAccess.GetAnyReminder(systemDB.Connection, systemDB.Transaction, oldItemUri, true);

                    string oldItemCaption = oldItemUri.ShortItemUrl;
                    string newTreeCaption = newItemUri.ShortItemUrl;
                    string oldItemUrl = oldItemUri.SimpleItemUrl;
                    string newItemUrl = newItemUri.SimpleItemUrl;

                    StringBuilder sbScript = new StringBuilder();
                    // For Oracle the statements are wrapped in begin ... end; so the script runs
                    // as one command; other databases take the script as it is.
                    if (isOracle)
                        sbScript.AppendLine("begin");
                    if (oldItemUri.HasEid)
                    {
                        // Document moves fill a PackedStringTable script with the schema and
                        // parameters for new and old captions, EID, short URL, and new and old
                        // item URLs.
                        sbScript.AppendFormat(PackedStringTable.ReadString(106823), new object[] {
                            ConfigurationFileManager.NorneniaDbSchema,
                            cmd1.AddParameterIn("newTreeCaption", DbType.AnsiString, (object)newTreeCaption, 250),
                            cmd1.AddParameterIn("oldTreeCaption", DbType.AnsiString, (object)oldItemCaption, 250),
                            cmd1.AddParameterIn(PackedStringTable.ReadString(42030), DbType.AnsiString, (object)oldItemUri.Eid.ToString(), 50),
                            cmd1.AddParameterIn(PackedStringTable.ReadString(108373), DbType.AnsiString, (object)oldItemUri.ShortUrl, 250),
                            cmd1.AddParameterIn("newItemUrl", DbType.AnsiString, (object)newItemUrl, 250),
                            cmd1.AddParameterIn("oldItemUrl", DbType.AnsiString, (object)oldItemUrl, 250) });

                        // User data rows of the tenant are updated from the old to the new
                        // name-value text in a separate command that runs at once, before the main
                        // script.
                        string oldUserNameValuesText = workplace.server.usermodule.DataAccess.UserDataForExtraAttribute(oldItemUri);
                        string newUserNameValuesText = workplace.server.usermodule.DataAccess.UserDataForExtraAttribute(newItemUri);
                        string userDataTable = workplace.server.usermodule.DataAccess.UserDataBuildTableName(tenant.Id, tenant.DBScheme);
                        cmd2.CommandText = string.Format(PackedStringTable.ReadString(108438), (object)userDataTable,
                            (object)cmd2.AddParameterIn("nameValues", DbType.AnsiString, (object)newUserNameValuesText, 250),
                            (object)cmd2.AddParameterIn("nameValuesLike", DbType.AnsiString, (object)oldUserNameValuesText, 250));
                        int iRecords = cmd2.ExecuteNonQuery();
                    }
                    else
                    {
                        // Folder moves fill another script with schema, captions, a
                        // database-specific fragment, the path fragments built above and the item
                        // URLs.
                        sbScript.AppendFormat(PackedStringTable.ReadString(108573), new object[] {
                            ConfigurationFileManager.NorneniaDbSchema,
                            cmd1.AddParameterIn("newTreeCaption", DbType.AnsiString, (object)newTreeCaption, 250),
                            cmd1.AddParameterIn("oldTreeCaption", DbType.AnsiString, (object)oldItemCaption, 250),
                            isOracle ? PackedStringTable.ReadString(110206) : PackedStringTable.ReadString(110203),
                            oldHierarchyPath,
                            newHierarchyPath,
                            cmd1.AddParameterIn("newItemUrl", DbType.AnsiString, (object)newItemUrl, 250),
                            cmd1.AddParameterIn("oldItemUrl", DbType.AnsiString, (object)oldItemUrl, 250) });

                        // Reminders on the old folder are set to DeletePending on the archive
                        // context, by DocID when they carry an EID and by first primary key
                        // otherwise.
                        foreach (ItemURI reminderUri in reminders)
                        {
                            if (reminderUri.HasEid)
                            {
                                int status = this.DataAccess.ItemStatus_Change(archiveDB.Connection, archiveDB.Transaction, reminderUri.HierarchyID, reminderUri.Eid.DocID, ItemStatuses.DeletePending, false);
                            }
                            else
                            {
                                int status = this.DataAccess.ItemStatus_Change(archiveDB.Connection, archiveDB.Transaction, reminderUri.HierarchyID, Convert.ToInt32(reminderUri.FirstPrimaryKeyAsString), ItemStatuses.DeletePending, false);
                            }
                        }
                    }

                    if (isOracle)
                        sbScript.AppendLine("end;");
                    cmd1.CommandText = sbScript.ToString();
                    // The whole script runs once as a single command after all its parameters were
                    // added.
                    int iScriptRecords = cmd1.ExecuteNonQuery();
                }
            }
            // The returned URI may be a clone that carries the moved folder's key, so callers need
            // to use it instead of the target URI they passed.
            return newItemUri;
        }

        /// <summary>
        /// Moves an item (Folder/ Document) to another parent within the repository table of the target level.
        /// </summary>
        public void RepositoryMoveItem(NorneniaUser currentUser, ItemURI sourceItemUri, ItemURI targetItemUri, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // Moves an item with an update in the target level's repository table, then fixes
            // dependent references through UpdateAfterMove and the site IDs through a recursive
            // command, and finally queues fulltext removal for the old URI and insertion for the
            // new one.
            Repository targetRepository = HierarchyModule.Instance.GetHierarchyLevel(targetItemUri.HierarchyID, targetItemUri.LevelID).Repository;
            Services services = HierarchyModule.GetServices();
            // The tenant comes from the user's tenant and is passed on to UpdateAfterMove.
            TenantConfig tenant = this.GetTenantConfig(currentUser.TenantId);

            NorneniaDBConnection dbConnInternal = null;
            IDbTransaction transInternal = null;
            try
            {
                if (connection == null)
                    dbConnInternal = ConfigurationFileManager.NorneniaDbConnection;
                else
                    dbConnInternal = connection;
                if (transaction == null)
                    transInternal = dbConnInternal.BeginTransaction();
                else
                    transInternal = transaction;
                using (NorneniaDBCommand getSiteId = this.DataAccess.CmdSiteIdRecursively(targetRepository.fullTableName, dbConnInternal, transInternal))
                {
                    using (NorneniaDBCommand cmd = dbConnInternal.CreateCommand(transInternal))
                    {
                        using (NorneniaDBCommand ftState = DataAccess.CmdGetSetFtTriggerState(transInternal, dbConnInternal))
                        {
                            using (DBContext dbContext = DBContext.CreateExternalDBContext(dbConnInternal, transInternal))
                            {
                                ftState.SetParamValue("user", (object)currentUser.Id.Value);
                                ftState.SetParamValue("disable", (object)true);
                                int iCMD = ftState.ExecuteNonQuery();

                                // Only the first key of each URI is used; the target's first key
                                // and the source's first key are bound as Int32 parameters of the
                                // update.
                                List<NameValueEx> sourceKeys = GetTypedPrimaryKeyValuesForUri(sourceItemUri, false, true, false);
                                List<NameValueEx> targetKeys = GetTypedPrimaryKeyValuesForUri(targetItemUri, false, true, false);

                                NameValueEx firstSourceKey = sourceKeys[0];
                                NameValueEx firstTargetKey = targetKeys[0];

                                cmd.CommandText = string.Format(PackedStringTable.ReadString(110224),
                                        (object)targetRepository.fullTableName,
                                        (object)cmd.AddParameterIn(PackedStringTable.ReadString(20448), DbType.Int32, (object)firstTargetKey.Value),
                                        (object)cmd.AddParameterIn(PackedStringTable.ReadString(18074), DbType.Int32, (object)firstSourceKey.Value));

                                int iRecords = cmd.ExecuteNonQuery();
                                // The update must touch exactly one row; zero and several both
                                // throw before any commit.
                                if (iRecords == 0)
                                    throw new Exception(string.Format("Document \"{0}\" cannot be move affecting 0 rows in the repository table.", (object)sourceItemUri.ShortUrl));
                                if (iRecords > 1)
                                    throw new Exception(string.Format(PackedStringTable.ReadString(110378), (object)sourceItemUri.ShortUrl));

                                // The same context serves as system and archive database for
                                // UpdateAfterMove, so its changes run on this connection and
                                // transaction.
                                ItemURI updatedItemUri = this.UpdateAfterMove(currentUser, tenant, sourceItemUri, targetItemUri, dbContext, dbContext);
                                // Site IDs are recomputed only when source and target sit under
                                // different top-level items, compared by the first key of each URI
                                // cut to level 1. Example: a document under top item 3 moved below
                                // top item 8 runs the command with its own key and 8.
                                string strParentId = new ItemURI(targetItemUri.GetUri(1)).FirstPrimaryKeyAsString;
                                string strDocId = new ItemURI(sourceItemUri.GetUri(1)).FirstPrimaryKeyAsString;
                                if (strDocId != strParentId)
                                {
                                    getSiteId.SetParamValue(PackedStringTable.ReadString(18074), (object)Convert.ToInt32(sourceItemUri.FirstPrimaryKeyAsString));
                                    getSiteId.SetParamValue(PackedStringTable.ReadString(18079), (object)Convert.ToInt32(strParentId));
                                    int ires = getSiteId.ExecuteNonQuery();
                                }
                                ftState.SetParamValue("user", (object)currentUser.Id.Value);
                                ftState.SetParamValue("disable", (object)false);
                                ftState.ExecuteNonQuery();

                                // IntraFind gets a purge and a member-status update for the old
                                // URI and an insert and table refresh for the new one;
                                // ElasticSearch gets a delete for the old URI and a create for the
                                // updated one.
                                if (ConfigurationFileManager.IndexIntraFind)
                                {
                                    bool flag1 = services.CreateDocumentFulltextRequest(null, sourceItemUri.ToString(), FtRequestActionType.Purge, true, connection, transaction);
                                    services.CreateItemFulltextRequest(sourceItemUri.ToString(), FtRequestActionType.UpdateMemberStatus, true, connection, transaction);
                                    bool flag2 = services.CreateDocumentFulltextRequest(null, updatedItemUri.ToString(), FtRequestActionType.Insert, false, connection, transaction);
                                    services.CreateItemFulltextRequest(updatedItemUri.ToString(), FtRequestActionType.RefreshTable, true, connection, transaction);
                                }
                                if (ConfigurationFileManager.IndexElasticSearch)
                                {
                                    services.InsertFTRequest(sourceItemUri, false, IndexAction.Delete, (IndexActionData)null, connection, transaction);
                                    services.InsertFTRequest(updatedItemUri, false, IndexAction.Create, (IndexActionData)null, connection, transaction);
                                }
                                dbContext.Commit();
                                // The transaction is committed here only if this method began
                                // it. A caller that supplies a transaction commits it itself.
                                if (transaction == null)
                                    transInternal.Commit();
                            }
                        }
                    }
                }
            }
            finally
            {
                // Connection and transaction are disposed only when this method created them.
                if (transaction == null && transInternal != null)
                {
                    transInternal.Dispose();
                    transInternal = null;
                }
                if (connection == null)
                {
                    dbConnInternal.Dispose();
                    dbConnInternal = null;
                }
            }
        }

        /// <summary>
        /// Purges the given documents from the archive. Works only for document with an eid.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="docUris"></param>
        /// <returns>Only the doctextUri of affected documents.</returns>
        public EidUriCollection DeleteDocumentsFromDesk(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName)
        {
            // Purges desk documents directly from the archive, without repository row changes, and
            // returns their EIDs.
            EidUriCollection documentURIList = new EidUriCollection();
            INorneniaArchive paa = NorneniaArchiveHelper.ConnectForUser(currentUser, userMachineName);
            foreach (ItemURI itemUri in docUris)
            {
                IDocumentDescription docDescription = paa.RetrieveDesc(itemUri.Eid);
                // A positive user value must equal the user's PoolId, while 0 means no check.
                // Example: value 4 passes for pool 4 and throws for pool 5 or for a user without a
                // pool.
                int userValue = docDescription.GetUserValue<int>(PackedStringTable.ReadString(3447), 0);
                if (userValue > 0)
                {
                    int? poolId = currentUser.PoolId;
                    if (userValue != poolId.GetValueOrDefault() || !poolId.HasValue)
                        throw new UnauthorizedAccessException(string.Format(
                            "User {0} has insufficient rights to removist {1}",
                            (object) currentUser.Name, (object) itemUri.ShortUrl));
                }

                Logger.Log.Debug((object) string.Format("Delete document from Desk test: Eid {0}", (object) itemUri.Eid));
                // Purge runs per document with no surrounding transaction, so a failure on one
                // document leaves the earlier ones purged.
                paa.Purge(itemUri.Eid);
                documentURIList.Add(new EidUri(itemUri.Eid.TextEid, (string) null));
            }
            return documentURIList;
        }

        /// <summary>
        /// Parses the textual EID and runs the check on a DataAccess connection without a
        /// transaction, disposing the connection afterwards.
        /// </summary>
        public bool CanDeleteDocumentFromArchive(string eid)
        {
            Nornenia.Archive.EID docEid = new Nornenia.Archive.EID(eid);
            NorneniaDBConnection connection = this._dataaccess.DBConn;
            try
            {
                return this.CanDeleteDocumentFromArchive(docEid, connection, (IDbTransaction) null);
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }
        }

        /// <summary>
        /// Returns false when the document is still referenced by a document repository table.
        /// </summary>
        public bool CanDeleteDocumentFromArchive(Nornenia.Archive.EID docEid, NorneniaDBConnection connection, IDbTransaction tran)
        {
            // Checks each Document-group repository on the EID's archive and unit, except
            // H12Document ones, and returns false at the first table that still holds the EID;
            // true when no table holds it or none applies.
            bool back = true;

            List<Repository> repositories = GetRepositoriesByType(RepositoryObjectType.Document, false, false);
            foreach (Repository repo in repositories)
            {
                if (docEid.ArchiveUnit == (short)repo.archiveUnitID && docEid.Archive == repo.archiveID)
                {
                    if (repo.repositoryObjectType != RepositoryObjectType.H12Document)
                    {
                        string docId = docEid.DocID;
                        Logger.Log.Debug((object)("Checking repository table " + repo.tableName));
                        using (NorneniaDBCommand cmd = connection.CreateCommand(tran))
                        {
                            // The query text comes from a PackedStringTable format string with
                            // table name and eid placeholder; any non-null, non-DBNull value
                            // counts as a reference.
                            cmd.CommandText = string.Format(PackedStringTable.ReadString(110944),
                                (object)repo.fullTableName,
                                (object)cmd.AddParameterIn("eid", DbType.AnsiString, (object)docId, 50));
                            object ret = cmd.ExecuteScalar();
                            if (ret != null && ret != DBNull.Value)
                            {
                                Logger.Log.Debug((object)string.Format(PackedStringTable.ReadString(111063), (object)docEid));
                                return false;
                            }
                        }
                    }
                }
            }
            return back;
        }

        /// <summary>
        /// Returns a materialized list, matching any owner.
        /// </summary>
        internal List<Repository> GetRepositoriesByType(RepositoryObjectType objectType, bool exactType, bool includeInvalid = false)
        {
            return this.GetRepositoriesByTypeAndOwner(objectType, exactType, "", includeInvalid).ToList<Repository>();
        }

        /// <summary>
        /// Without exactType, ReportDocument and ReportSelection match each other, Document,
        /// LinkedDocument and H12Document match each other, and other types match only themselves;
        /// with exactType only the same type matches. Owners compare case-insensitively, and a null
        /// or empty owner matches every entry.
        /// </summary>
        internal IEnumerable<Repository> GetRepositoriesByTypeAndOwner(RepositoryObjectType objectType, bool exactType, string ownerName, bool includeInvalid = false)
        {
            Func<KeyValuePair<int, Repository>, bool> ownerMatches = entry =>
                string.IsNullOrEmpty(ownerName) ||
                string.Equals(entry.Value.owner, ownerName, StringComparison.InvariantCultureIgnoreCase);
            IEnumerable<Repository> repositories;
            if (!exactType)
            {
                // Unlike the other branches, the valid part here is not copied into a list, so it
                // is evaluated only when the caller enumerates it.
                if (objectType == RepositoryObjectType.ReportDocument || objectType == RepositoryObjectType.ReportSelection)
                {
                    repositories = this._repositoryEntries
                        .Where(entry => (entry.Value.repositoryObjectType == RepositoryObjectType.ReportDocument ||
                                         entry.Value.repositoryObjectType == RepositoryObjectType.ReportSelection) && ownerMatches(entry))
                        .Select(entry => entry.Value);
                    // Invalid entries, when requested, are appended after the valid ones.
                    if (includeInvalid)
                        repositories = repositories.Concat<Repository>(this.invalidRepositories
                            .Where(entry => (entry.Value.repositoryObjectType == RepositoryObjectType.ReportDocument ||
                                             entry.Value.repositoryObjectType == RepositoryObjectType.ReportSelection) && ownerMatches(entry))
                            .Select(entry => entry.Value).ToList<Repository>());
                }
                else if (objectType == RepositoryObjectType.Document ||
                         objectType == RepositoryObjectType.LinkedDocument ||
                         objectType == RepositoryObjectType.H12Document)
                {
                    // Example: LinkedDocument without exactType returns the Document,
                    // LinkedDocument and H12Document repositories.
                    repositories = this._repositoryEntries
                        .Where(entry => (entry.Value.repositoryObjectType == RepositoryObjectType.Document ||
                                         entry.Value.repositoryObjectType == RepositoryObjectType.LinkedDocument ||
                                         entry.Value.repositoryObjectType == RepositoryObjectType.H12Document) && ownerMatches(entry))
                        .Select(entry => entry.Value).ToList<Repository>();
                    if (includeInvalid)
                        repositories = repositories.Concat<Repository>(this.invalidRepositories
                            .Where(entry => (entry.Value.repositoryObjectType == RepositoryObjectType.Document ||
                                             entry.Value.repositoryObjectType == RepositoryObjectType.LinkedDocument ||
                                             entry.Value.repositoryObjectType == RepositoryObjectType.H12Document) && ownerMatches(entry))
                            .Select(entry => entry.Value).ToList<Repository>());
                }
                else
                {
                    repositories = this._repositoryEntries
                        .Where(entry => entry.Value.repositoryObjectType == objectType && ownerMatches(entry))
                        .Select(entry => entry.Value).ToList<Repository>();
                    if (includeInvalid)
                        repositories = repositories.Concat<Repository>(this.invalidRepositories
                            .Where(entry => entry.Value.repositoryObjectType == objectType && ownerMatches(entry))
                            .Select(entry => entry.Value).ToList<Repository>());
                }
            }
            else
            {
                repositories = this._repositoryEntries
                    .Where(entry => entry.Value.repositoryObjectType == objectType && ownerMatches(entry))
                    .Select(entry => entry.Value).ToList<Repository>();
                if (includeInvalid)
                    repositories = repositories.Concat<Repository>(this.invalidRepositories
                        .Where(entry => entry.Value.repositoryObjectType == objectType && ownerMatches(entry))
                        .Select(entry => entry.Value).ToList<Repository>());
            }
            return repositories;
        }

        /// <summary>
        /// Looks up the valid collection first; a RepositoryNotFoundException from its indexer is
        /// retried against the invalid entries only when includeInvalid is set, and rethrown
        /// otherwise.
        /// </summary>
        internal Repository GetRepositoryById(int repositoryId, bool includeInvalid = false)
        {
            try
            {
                return this._repositoryEntries[repositoryId];
            }
            catch (RepositoryNotFoundException)
            {
                if (includeInvalid)
                    return this.invalidRepositories[repositoryId];
                throw;
            }
        }

        /// <summary>
        /// Same fallback as GetRepositoryById, keyed by table name.
        /// </summary>
        internal Repository GetRepositoryByName(string tableName, bool includeInvalid = false)
        {
            try
            {
                return this._repositoryEntries[tableName];
            }
            catch (RepositoryNotFoundException)
            {
                if (includeInvalid)
                    return this.invalidRepositories[tableName];
                throw;
            }
        }

        /// <summary>
        /// Returns the first Document-group repository on the EID's archive and archive unit, or
        /// null; exactType limits the search to plain Document repositories.
        /// </summary>
        internal Repository GetRepositoryByEid(Nornenia.Archive.EID eid, bool exactType = false)
        {
            return this.GetRepositoriesByType(RepositoryObjectType.Document, exactType, false)
                .Where(repo => repo.archiveID == eid.Archive && repo.archiveUnitID == eid.ArchiveUnit)
                .FirstOrDefault<Repository>();
        }

        /// <summary>
        /// Gets a repository by its tableName.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        public Repository GetFirstRepositoryByTableName(string tableName)
        {
            // Compares table names case-insensitively across the valid entries and returns the
            // first hit; no hit throws ApplicationException instead of returning null.
            foreach (Repository repository in this._repositoryEntries.Values)
            {
                if (string.Equals(repository.tableName, tableName, StringComparison.InvariantCultureIgnoreCase))
                    return repository;
            }
            throw new ApplicationException(string.Format("Table {0} does not exist in the repository.", (object) tableName));
        }

        /// <summary>
        /// Matches InternalID exactly among the valid entries and returns the first hit, or null
        /// when none matches.
        /// </summary>
        internal Repository GetRepositoryByInternalId(string tableInternalId)
        {
            IEnumerable<Repository> local_0 =
                this._repositoryEntries.Where(repositoryEntry =>
                        repositoryEntry.Value.InternalID == tableInternalId)
                    .Select(repositoryEntry => repositoryEntry.Value);
            if (local_0 == null)
                throw new ApplicationException("Table with id " + tableInternalId + " does not exist.");
            return local_0.FirstOrDefault<Repository>();
        }

        /// <summary>
        /// Collects every valid repository whose full table name matches case-insensitively; an
        /// unknown name yields an empty list.
        /// </summary>
        internal List<Repository> GetRepositoriesByFullTableName(string fullTableName)
        {
            IEnumerable<Repository> local_0 =
                this._repositoryEntries.Where(repositoryEntry =>
                        string.Equals(repositoryEntry.Value.fullTableName, fullTableName,
                            StringComparison.InvariantCultureIgnoreCase))
                    .Select(repositoryEntry => repositoryEntry.Value);
            if (local_0 == null)
                throw new ApplicationException("Table " + fullTableName + " does not exist.");
            return local_0.ToList<Repository>();
        }

        /// <summary>
        /// Builds the fields of one repository that the DataAccess command returns for the user and
        /// right, copies type metadata from the cached field of the same column, and optionally
        /// narrows the list to what a result format displays.
        /// </summary>
        internal RepositoryFieldList LoadFieldsForUser(int repositoryId, ResultFormat3 resultFormat,
            NorneniaUserId userId, ReposistoryFieldAcl acl)
        {
            // The repository must be among the valid entries, otherwise the indexer throws before
            // any query.
            Repository repositoryEntry = this._repositoryEntries[repositoryId];
            RepositoryFieldList repositoryFieldList = new RepositoryFieldList();
            using (NorneniaDBConnection norneniaDbConnection = this._dataaccess.DBConn)
            {
                using (NorneniaDBCommand userCommandForList = this._dataaccess.CmdGetFields4User(norneniaDbConnection))
                {
                    userCommandForList.ParametersNornenia[PackedStringTable.ReadString(2128)].Value = (object) repositoryId;
                    userCommandForList.ParametersNornenia[PackedStringTable.ReadString(1481)].Value = (object) userId.Value;
                    userCommandForList.ParametersNornenia[PackedStringTable.ReadString(24154)].Value = (object) acl.RightId;
                    using (IDataReader reader = userCommandForList.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            RepositoryField repositoryField = new RepositoryField();
                            // NULL columns fall back to 0, an empty string or false.
                            repositoryField.RepositoryID =
                                reader.IsDBNull(reader.GetOrdinal(PackedStringTable.ReadString(2128)))
                                    ? 0
                                    : Convert.ToInt32(reader[PackedStringTable.ReadString(2128)]);
                            repositoryField.RepositoryFieldID =
                                reader.IsDBNull(reader.GetOrdinal(PackedStringTable.ReadString(13992)))
                                    ? 0
                                    : Convert.ToInt32(reader[PackedStringTable.ReadString(13992)]);
                            repositoryField.ColumnName =
                                reader.IsDBNull(reader.GetOrdinal(PackedStringTable.ReadString(1513)))
                                    ? ""
                                    : reader[PackedStringTable.ReadString(1513)].ToString();
                            repositoryField.AclID =
                                reader.IsDBNull(reader.GetOrdinal(PackedStringTable.ReadString(14204)))
                                    ? 0
                                    : Convert.ToInt32(reader[PackedStringTable.ReadString(14204)]);
                            repositoryField.Tokenize =
                                !reader.IsDBNull(reader.GetOrdinal(PackedStringTable.ReadString(16037))) &&
                                Convert.ToBoolean(reader[PackedStringTable.ReadString(16037)]);
                            repositoryField.ExcludeFromFT =
                                DBAccess.ConvertValue<bool>(reader, PackedStringTable.ReadString(16054));
                            // The cached field supplies classification level and type metadata; a
                            // database field without a cached counterpart throws, naming the field
                            // ID.
                            RepositoryField repositoryField1 = repositoryEntry.repositoryFieldList[repositoryField.ColumnName];
                            if (repositoryField1 != null)
                            {
                                repositoryField.ClassifLevelID = repositoryField1.ClassifLevelID;
                                repositoryField.DataLength = repositoryField1.DataLength;
                                repositoryField.DataPrecision = repositoryField1.DataPrecision;
                                repositoryField.DataType = repositoryField1.DataType;
                                repositoryField.DbType = repositoryField1.DbType;
                                repositoryField.Nullable = repositoryField1.Nullable;
                            }
                            else
                                throw new ApplicationException("Field Repository Setting not exists: " +
                                                               repositoryField.RepositoryFieldID.ToString() + " should be removed");
                            // With a result format, a field is kept only when it is a grid column,
                            // an item column data field, a primary key or the node caption column;
                            // without one, every field is kept.
                            if (resultFormat != null &&
                                resultFormat.gridcolumn(repositoryField.ColumnName) == null &&
                                resultFormat.ItemColumns.FirstOrDefault<ItemColumn3>(
                                    c => string.Equals(c.DataField, repositoryField.ColumnName,
                                        StringComparison.InvariantCultureIgnoreCase)) == null &&
                                !repositoryEntry.repositoryFieldList[repositoryField.ColumnName].IsPrimaryKey &&
                                !string.Equals(resultFormat.NodeCaptionColumnname, repositoryField.ColumnName,
                                    StringComparison.InvariantCultureIgnoreCase))
                                continue;
                            repositoryFieldList.Add(repositoryField);
                        }
                    }
                }
            }

            return repositoryFieldList;
        }

        /// <summary>
        /// Returns the cached field list of a valid repository; an unknown ID makes the indexer
        /// throw.
        /// </summary>
        public RepositoryFieldList GetRepositoryFieldList(int repositoryID)
        {
            return this._repositoryEntries[repositoryID].repositoryFieldList;
        }

        /// <summary>
        /// Reads the list through DataAccess on each call rather than from the cache.
        /// </summary>
        public RepositoryFieldList GetRepositoryFieldListWithAssocClassLevels(int repositoryID,
            int classificationHierarchyID)
        {
            return this._dataaccess.GetRepositoryFieldListWithAssocClassLevels(repositoryID, classificationHierarchyID);
        }

        /// <summary>
        /// Both repositories must be valid cached entries; DataAccess derives the field from the
        /// pair.
        /// </summary>
        public RepositoryField GetTablesForeignKey(int pkRepositoryID, int fkRepositoryID)
        {
            Repository forColumnPk = this._repositoryEntries[pkRepositoryID];
            Repository forColumnFk = this._repositoryEntries[fkRepositoryID];
            return this._dataaccess.GetTablesForeignKey(forColumnPk, forColumnFk);
        }

        /// <summary>
        /// True when the command, given hierarchy ID and name, returns a non-null, non-DBNull
        /// value.
        /// </summary>
        public bool ExistsHierarchy(int hierarchyID, string hierarchyName)
        {
            using (NorneniaDBConnection norneniaDbConnection = this._dataaccess.DBConn)
            {
                using (NorneniaDBCommand existsHierarchyWithName =
                    this._dataaccess.CmdExistsHierarchyWithName(norneniaDbConnection))
                {
                    existsHierarchyWithName.ParametersNornenia[PackedStringTable.ReadString(3925)].Value = (object) hierarchyID;
                    existsHierarchyWithName.ParametersNornenia[PackedStringTable.ReadString(24976)].Value = (object) hierarchyName;
                    object obj = existsHierarchyWithName.ExecuteScalar();
                    return obj != null && obj != DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Fills a table with the tenant's hierarchies and overwrites one column of each row with
        /// the text of the cached hierarchy's IndexForFulltext value, looked up by the row's
        /// hierarchy ID.
        /// </summary>
        public DataTable GetHierarchyList(int tenantId)
        {
            using (NorneniaDBConnection norneniaDbConnection = this._dataaccess.DBConn)
            {
                DataSet dataSet = new DataSet();
                using (NorneniaDBCommand hierarchyList = this._dataaccess.CmdHierarchyList(norneniaDbConnection))
                {
                    hierarchyList.ParametersNornenia[PackedStringTable.ReadString(6151)].Value = (object) tenantId;
                    NorneniaDBDataAdapter dataAdapter = hierarchyList.CreateDataAdapter();
                    int num = dataAdapter.Fill(dataSet, PackedStringTable.ReadString(111516));
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        int hierarchyId = Convert.ToInt32(row[PackedStringTable.ReadString(3925)]);
                        row[PackedStringTable.ReadString(11259)] =
                            (object) this.Hierarchies[hierarchyId].IndexForFulltext.ToString();
                    }

                    return dataSet.Tables[0];
                }
            }
        }

        /// <summary>
        /// Descends depth first through child levels, skipping children whose Level exceeds
        /// maxLevel unless maxLevel is 0, and returns the level reached through the last child
        /// followed, or startLevel when none qualifies. Example: children A then B, both eligible
        /// and without children, return B.
        /// </summary>
        private HierarchyLevel FindLastChildLevel(HierarchyLevel startLevel, int maxLevel)
        {
            HierarchyLevel hierarchyLevel = startLevel;
            using (Dictionary<int, ObjectLevel>.Enumerator enumerator = hierarchyLevel.ObjectLevels.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, ObjectLevel> current = enumerator.Current;
                    if (maxLevel != 0 && current.Value.HierarchyLevel.Level > maxLevel)
                        continue;
                    hierarchyLevel = this.FindLastChildLevel(current.Value.HierarchyLevel, maxLevel);
                }
            }

            return hierarchyLevel;
        }

        /// <summary>
        /// Reads the user's tenants with ID and name; an empty result is returned as null rather
        /// than as an empty list.
        /// </summary>
        public TenantList GetDepartments(NorneniaUserId norneniaUserId)
        {
            TenantList tenantList = new TenantList();
            NorneniaDBConnection connection = this._dataaccess.DBConn;
            try
            {
                using (NorneniaDBCommand cmdGetDepartmentsForUser =
                    this._dataaccess.CmdGetDepartmentsForUser(connection))
                {
                    cmdGetDepartmentsForUser.ParametersNornenia[PackedStringTable.ReadString(1481)].Value = (object) norneniaUserId.Value;
                    using (IDataReader reader = cmdGetDepartmentsForUser.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Tenant tenant = new Tenant();
                            tenant.Id = Convert.ToInt32(reader[PackedStringTable.ReadString(6151)]);
                            tenant.Name = reader[PackedStringTable.ReadString(42000)].ToString();
                            tenantList.Add(tenant);
                        }
                    }
                }
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }

            return tenantList.Count == 0 ? (TenantList) null : tenantList;
        }

        /// <summary>
        /// Returns true for any ID without doing anything else.
        /// </summary>
        public bool PrepareHierarchyForFulltext(int hierarchyId)
        {
            return true;
        }

        /// <summary>
        /// Gets the typed primary key values of the item addressed by the uri.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="isDocument">When true, only the document key (DocID) is returned.</param>
        /// <param name="ignoreShare"></param>
        /// <param name="isSecurity"></param>
        /// <returns></returns>
        public List<NameValueEx> GetTypedPrimaryKeyValuesForUri(ItemURI uri, bool isDocument, bool ignoreShare,
            bool isSecurity)
        {
            // Turns an item URI into key values typed for their columns. Root items of
            // non-DOCUMENT_FIRST hierarchies give null, workflow items give the first key of the
            // EID's repository set to the DocID, and share URIs not ignored give the share level's
            // first key set to the ShareId.
            HierarchyInfo hierarchyInfo = HierarchyModule.GetServices().GetHierarchy(uri.HierarchyID);
            if (hierarchyInfo.hierarchyType != HierarchyType.DOCUMENT_FIRST && uri.IsRoot)
                return (List<NameValueEx>) null;
            List<NameValueEx> keys = new List<NameValueEx>();
            HierarchyLevel documentLevel;
            ItemURI itemURI3;
            if (uri.IsWorkflow)
            {
                RepositoryField firstPrimaryKey = HierarchyModule.GetServices().GetRepositoryFromEID(uri.Eid).FirstPrimaryKey;
                keys.Add(new NameValueEx(firstPrimaryKey.ColumnName,
                    Convert.ChangeType((object) uri.Eid.DocID,
                        DBAccess.GetColumnType(firstPrimaryKey.DataType)),
                    firstPrimaryKey.DbType,
                    firstPrimaryKey.DataLength,
                    !firstPrimaryKey.Scale.HasValue
                        ? (byte) 0
                        : firstPrimaryKey.Scale.Value,
                    firstPrimaryKey.DataPrecision));
                return keys;
            }
            if (uri.IsShare && !ignoreShare)
            {
                documentLevel =
                    this.Hierarchies[uri.ShareHierarchyId].FindLevelByID(uri.ShareLevelId);
                RepositoryField firstPrimaryKey = documentLevel.Repository.FirstPrimaryKey;
                keys.Add(new NameValueEx(firstPrimaryKey.ColumnName,
                    Convert.ChangeType((object) uri.ShareId,
                        DBAccess.GetColumnType(firstPrimaryKey.DataType)),
                    firstPrimaryKey.DbType,
                    firstPrimaryKey.DataLength,
                    !firstPrimaryKey.Scale.HasValue
                        ? (byte) 0
                        : firstPrimaryKey.Scale.Value,
                    firstPrimaryKey.DataPrecision));
                return keys;
            }

            documentLevel = HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            itemURI3 = uri;
            // With isSecurity and a RootFieldOnly repository, the keys come from the ancestor
            // level and the URI truncated to that level.
            if (!isDocument && isSecurity &&
                documentLevel.Repository.SecurityMode == RepositorySecurityMode.RootFieldOnly)
            {
                documentLevel = documentLevel.AncestorLevel;
                itemURI3 = new ItemURI(uri.GetUri(documentLevel.Level));
            }

            // Outside DOCUMENT_FIRST the URI must carry as many keys as the repository has primary
            // key columns.
            if (hierarchyInfo.hierarchyType != HierarchyType.DOCUMENT_FIRST &&
                itemURI3.PrimaryKeys.Count != documentLevel.Repository.PrimaryKeys.Count)
                throw new ApplicationException(string.Format(
                    "Internal Error! All primary key values must be set: {0}!", (object) itemURI3.ToString()));
            if (!isDocument)
            {
                // Each key maps to a primary key column by name, case-insensitively, or to the
                // single primary key when the name is empty; values go through Convert.ChangeType
                // to the type DBAccess.GetColumnType gives for the column, so a text "12" becomes
                // a number for a numeric type. Scale defaults to 0.
                foreach (NameValueString primaryKey in itemURI3.PrimaryKeys)
                {
                    RepositoryField repositoryField = (RepositoryField) null;
                    if (string.IsNullOrEmpty(primaryKey.Name))
                    {
                        if (itemURI3.PrimaryKeys.Count == 1)
                        {
                            repositoryField = documentLevel.Repository.FirstPrimaryKey;
                        }
                        else
                        {
                            throw new ApplicationException(string.Format(
                                "Internal Error! Primary key column missing, although there are multiple ones: {0}",
                                (object) itemURI3.ToString()));
                        }
                    }
                    else
                    {
                        repositoryField = documentLevel.Repository.PrimaryKeys.FirstOrDefault<RepositoryField>(
                            c => string.Equals(c.ColumnName, primaryKey.Name,
                                StringComparison.InvariantCultureIgnoreCase));
                    }

                    if (repositoryField == null)
                        throw new ApplicationException(string.Format(
                            "Internal Error! Primary key column is not found in repository table! {0}",
                            (object) itemURI3.ToString()));
                    object obj = Convert.ChangeType((object) primaryKey.Value,
                        DBAccess.GetColumnType(repositoryField.DataType));
                    keys.Add(new NameValueEx(repositoryField.ColumnName, obj,
                        repositoryField.DbType,
                        repositoryField.DataLength,
                        !repositoryField.Scale.HasValue
                            ? (byte) 0
                            : repositoryField.Scale.Value,
                        repositoryField.DataPrecision));
                }
            }
            else
            {
                // With isDocument, only the document level's first key is returned, set to the
                // EID's DocID; without an EID the list stays empty.
                RepositoryField firstPrimaryKey = documentLevel.DocumentLevel.Repository.FirstPrimaryKey;
                if (itemURI3.HasEid)
                    keys.Add(new NameValueEx(firstPrimaryKey.ColumnName,
                        Convert.ChangeType((object) itemURI3.Eid.DocID,
                            DBAccess.GetColumnType(firstPrimaryKey.DataType)),
                        firstPrimaryKey.DbType,
                        firstPrimaryKey.DataLength,
                        !firstPrimaryKey.Scale.HasValue
                            ? (byte) 0
                            : firstPrimaryKey.Scale.Value,
                        firstPrimaryKey.DataPrecision));
            }

            return keys;
        }

        /// <summary>
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public List<NameValueEx> GetTypedForeignKeyValuesForUri(ItemURI uri, bool isDocument, bool ignoreShare)
        {
            // Returns the single key value that ties the URI's last level to its parent: the
            // parent's key under the child's foreign key column, or, for a document with EID, the
            // last level's own key under its first primary key column.
            if (uri.IsRoot || uri.IsShare && !ignoreShare)
                return (List<NameValueEx>) null;
            bool flag = uri.HasEid & isDocument;
            List<ItemURI.HierarchyLevel> levels = uri.Hierarchy.Levels;
            ItemURI.HierarchyLevel hierarchyLevel1 = levels[levels.Count - 1];
            // Example: levels A, B, C without document give num1 2, so the value comes from B;
            // with document and EID num1 is 1 and the value comes from C. A URI with fewer levels
            // than num1 returns null.
            int num1 = flag ? 1 : 2;
            if (levels.Count < num1)
                return (List<NameValueEx>) null;
            ItemURI.HierarchyLevel hierarchyLevel2 = levels[levels.Count - num1];
            Services services = HierarchyModule.GetServices();
            if (services.GetHierarchy(uri.HierarchyID).hierarchyType == HierarchyType.DOCUMENT_FIRST)
                return (List<NameValueEx>) null;
            List<NameValueEx> keys = new List<NameValueEx>(1);
            if (uri.IsWorkflow)
                throw new NotImplementedException("Function does not support workflows.");
            HierarchyLevel hierarchyLevel3 = services.GetHierarchyLevel(uri.HierarchyID, hierarchyLevel1.LevelId);
            HierarchyLevel hierarchyLevel4 = services.GetHierarchyLevel(uri.HierarchyID, hierarchyLevel2.LevelId);
            // The chosen URI level must carry all of its level's key values.
            if (hierarchyLevel2.PrimaryKeys.Count != hierarchyLevel4.PrimaryKeys.Count)
                throw new ApplicationException(string.Format(
                    "Retrieve hierarchy foreign key values internal error! There must be all level keys set in the uri: {0}",
                    (object) uri.ToString()));
            string columnName;
            Type type;
            if (!flag)
            {
                columnName = hierarchyLevel3.ForeignKey;
                type = DBAccess.GetColumnType(hierarchyLevel3.ForeignKeyDataType);
            }
            else
            {
                RepositoryField repositoryField = hierarchyLevel3.PrimaryKeys.First<RepositoryField>();
                columnName = repositoryField.ColumnName;
                type = DBAccess.GetColumnType(repositoryField.DataType);
            }

            RepositoryField primaryKey = hierarchyLevel4.PrimaryKeys[0];
            // The value is converted to the column type chosen above, while DbType, length, scale
            // and precision come from the chosen level's first primary key.
            object obj = Convert.ChangeType((object) hierarchyLevel2.PrimaryKeys[0].Value, type);
            keys.Add(new NameValueEx(columnName, obj, primaryKey.DbType,
                primaryKey.DataLength,
                !primaryKey.Scale.HasValue
                    ? (byte) 0
                    : primaryKey.Scale.Value,
                primaryKey.DataPrecision));
            return keys;
        }

        /// <summary>
        /// Gets the (typed) primary key fields and values of the given repository.
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="primaryKeyValues">The primary key values to convert.</param>
        /// <returns></returns>
        public List<NameValueEx> GetTypedPrimaryKeyValuesForRepository(Repository repository,
            List<NameValue> primaryKeyValues)
        {
            // Same name-to-column mapping as GetTypedPrimaryKeyValuesForUri, applied to explicit
            // values; an empty input yields an empty list.
            List<NameValueEx> nameValueExList = new List<NameValueEx>();
            foreach (NameValue nameValue in primaryKeyValues)
            {
                RepositoryField repositoryField = (RepositoryField) null;
                if (string.IsNullOrEmpty(nameValue.Name))
                {
                    if (repository.PrimaryKeys.Count == 1)
                    {
                        repositoryField = repository.FirstPrimaryKey;
                    }
                    else
                    {
                        throw new ApplicationException(string.Format(
                            "Internal Error! Primary key column missing, although there are multiple ones: {0}",
                            (object) repository.repositoryName));
                    }
                }
                else
                {
                    repositoryField = repository.PrimaryKeys.FirstOrDefault<RepositoryField>(
                        c => string.Equals(c.ColumnName, nameValue.Name,
                            StringComparison.InvariantCultureIgnoreCase));
                }

                if (repositoryField == null)
                    throw new ApplicationException(string.Format(
                        "Internal Error! Primary key column is not found in repository table! {0}",
                        (object) repository.repositoryName));
                object obj = Convert.ChangeType((object) nameValue.Value,
                    DBAccess.GetColumnType(repositoryField.DataType));
                nameValueExList.Add(new NameValueEx(repositoryField.ColumnName, obj,
                    repositoryField.DbType,
                    repositoryField.DataLength,
                    !repositoryField.Scale.HasValue
                        ? (byte) 0
                        : repositoryField.Scale.Value,
                    repositoryField.DataPrecision));
            }

            return nameValueExList;
        }

        public ResultFormatManager2 ResultFormatManager
        {
            get { return this.resultFormatManager; }
        }

        /// <summary>
        /// Returns the cached collection of valid repositories itself, not a copy.
        /// </summary>
        public RepositoryEntries GetRepositoryEntries(bool includeAll = false)
        {
            return this._repositoryEntries;
        }

        public DataAccess DataAccess
        {
            get { return this._dataaccess; }
        }

        /// <summary>
        /// Checks whether a document is still referenced by a document repository table.
        /// </summary>
        private class ExistenceChecker : IDisposable
        {
            //storing last access to minimize re-fetching tables on the database
            short lastArchiveId = -1, lastArchiveUnitId = -1;
            /// <summary>
            /// Full names of the Document-group tables, H12Document excluded, on the last seen
            /// archive and unit; both last IDs start at -1 so the first check builds this set.
            /// </summary>
            HashSet<string> tableChecks;
            NorneniaDBConnection sysDbConn;
            IDbTransaction sysDbTran;
            /// <summary>
            /// Command reused across checks on the same unit, holding one eid parameter whose
            /// placeholder is kept in docIdParamName.
            /// </summary>
            NorneniaDBCommand cmd;
            string docIdParamName;
            HierarchyManager parent;

            /// <summary>
            /// Stores the delete's connection and transaction; no command exists until the first
            /// check.
            /// </summary>
            public ExistenceChecker(HierarchyManager parent, NorneniaDBConnection sysDbConn, IDbTransaction sysDbTran)
            {
                this.parent = parent;
                this.sysDbConn = sysDbConn;
                this.sysDbTran = sysDbTran;
            }

            /// <summary>
            /// Returns true when the document is not referenced by any repository table
            /// </summary>
            /// <param name="eid"></param>
            /// <returns></returns>
            public bool CheckDocumentAbsent(EID eid)
            {
                // A new archive or unit rebuilds the table set, disposes the old command and
                // creates a new one with the eid already bound; the same unit only updates the eid
                // value.
                if (eid.Archive != this.lastArchiveId || eid.ArchiveUnit != this.lastArchiveUnitId)
                {
                    List<Repository> docRepos = parent.GetRepositoriesByType(RepositoryObjectType.Document, false, false);
                    tableChecks = new HashSet<string>();
                    foreach (Repository repo in docRepos)
                    {
                        if (repo.repositoryObjectType != RepositoryObjectType.H12Document && eid.ArchiveUnit == (short)repo.archiveUnitID && eid.Archive == repo.archiveID)
                            tableChecks.Add(repo.fullTableName);
                    }
                    if (cmd != null)
                    {
                        cmd.Dispose();
                        cmd = null;
                    }
                    if (tableChecks.Count > 0)
                    {
                        cmd = sysDbConn.CreateCommand(sysDbTran);
                        docIdParamName = cmd.AddParameterIn("eid", DbType.AnsiString, eid.DocID, 50);
                    }

                    lastArchiveId = eid.Archive;
                    lastArchiveUnitId = eid.ArchiveUnit;
                }
                else if (cmd != null)
                {
                    cmd.SetParamValue("eid", eid.DocID);
                }
                // With no tables on the unit, nothing can reference the document.
                if (tableChecks.Count == 0)
                    return true;

                foreach (string tableName in tableChecks)
                {
                    // One command and parameter serve every table, and only the text changes; the
                    // first table returning a value ends the check with false.
                    cmd.CommandText = "Select HIERARCHYID FROM " + tableName + " WHERE eid = " + docIdParamName + PackedStringTable.ReadString(133439);
                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        Logger.Log.Debug((object)string.Format("Not deleting document {0}, because it is referenced by at least one repository table {1}", eid, tableName));
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Disposes only the reused command; connection and transaction stay with the caller.
            /// </summary>
            public void Dispose()
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                    cmd = null;
                }
            }
        }
    }
}
