/*
 * Exposes hierarchy, repository, result-format, master-item, fulltext and recycle-bin operations
 * through a MarshalByRefObject that implements IHierarchyModule, so a caller in another
 * application domain works on the object by reference rather than on a copy. Most public methods
 * log their arguments at debug level and forward them to HierarchyModule.Instance. The class's
 * only fields are the static logger and the static deletion-date marker, so instances carry no
 * state of their own. A few methods do their own work. The two database existence checks open
 * their own connection, and GetResultFormat parses a composite name. The breadcrumb, EID and
 * recycle-bin methods combine several Instance calls. Recycle-bin listing and definite deletion
 * share ScheduledDeletionMaxDate: the date MarkItemForDeleteDefinite passes for definite deletion
 * is the same value the listing methods filter out.
 */
namespace HierarchyModule
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;
    using log4net;
    using Nornenia;
    using Nornenia.API;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using static Nornenia.NorneniaStopWatch;
    using Nornenia.Security;
    using wpcommon;

    /// <summary>
    /// Summary description for Services.
    /// </summary>
    public class Services : MarshalByRefObject, Nornenia.API.IHierarchyModule
    {
        #region Constructor

        /// <summary>
        /// Parameterless public constructor; since the class has no instance fields, every instance
        /// behaves the same and any of them can serve a call.
        /// </summary>
        public Services() { }
        #endregion

        #region Attributes

        /// <summary>
        /// Static logger shared by all instances; most methods test IsDebugEnabled before building
        /// the message, so the ToString calls and formatting are skipped when debug logging is off.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(typeof(Services));

        /// <summary>
        /// Marks documents that are scheduled for (definite) deletion:
        /// their deletion date is set to this value. Recycle bin entries
        /// carrying this date are considered as definitely deleted.
        /// </summary>
        static readonly DateTime ScheduledDeletionMaxDate = new DateTime(1900, 1, 1, 0, 0, 0);

        #endregion

        #region IHierarchyModule Member

        #region hierarchies

        /// <summary>
        /// Gets all stored hierarchies.
        /// </summary>
        /// <returns>A <see cref="HierarchyInfoList"></see> containing all hierarchies</returns>
        public HierarchyCommon.HierarchyInfoList GetHierarchies()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("HierachyModule Services GetHierarchies() Method has been called...");
            }

            // Returns the standard hierarchy infos without a type or tenant filter;
            // GetAllHierarchies below calls a different Instance method, GetHierarchyInfoList, and
            // returns an IList instead of a HierarchyInfoList.
            return HierarchyModule.Instance.GetStandardHierarchyInfos();
        }

        /// <summary>
        /// Gets all stored hierarchies of a particular type.
        /// </summary>
        /// <param name="hierarchyType"></param>
        /// <returns>A <see cref="HierarchyInfoList"></see> containing all hierarchies of a particular type</returns>
        public HierarchyCommon.HierarchyInfoList GetHierarchies(HierarchyCommon.HierarchyType hierarchyType)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierachyModule Services GetHierarchies({0}) Method has been called...", hierarchyType.ToString());
            }

            // Filtering by type is done by HierarchyModule.Instance; this overload adds only the
            // debug message.
            return HierarchyModule.Instance.GetHierarchies(hierarchyType);
        }

        /// <summary>
        /// Gets all stored hierarchies.
        /// </summary>
        /// <returns>A <see cref="HierarchyInfoList"></see> containing all hierarchies</returns>
        public IList<HierarchyCommon.HierarchyInfo> GetAllHierarchies()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("HierachyModule Services GetAllHierarchies() Method has been called...");
            }

            // Unlike GetHierarchies(), this goes through GetHierarchyInfoList and hands back
            // IList<HierarchyInfo> rather than HierarchyInfoList.
            return HierarchyModule.Instance.GetHierarchyInfoList();
        }

        /// <summary>
        /// Retrieves the <see cref="HierarchyInfo"/> for the given hierarchy ID
        /// </summary>
        /// <param name="hierarchyID">ID of the hierarchy to retrieve</param>
        /// <returns>The <see cref="HierarchyInfo"/>of the hierarchy with the given ID</returns>
        public HierarchyCommon.HierarchyInfo GetHierarchy(int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule GetHierarchy().GetHierarchy() was called: Call GetHierarchy({0})", hierarchyID.ToString());
            }

            // Looks the hierarchy up by ID alone; GetTenantHierarchy below takes the tenant as an
            // extra key.
            return HierarchyModule.Instance.GetHierarchy(hierarchyID);
        }

        /// <summary>
        /// Retrieves the <see cref="HierarchyInfo"/> for the given hierarchy ID and tenant ID.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="hierarchyID"></param>
        /// <returns></returns>
        public HierarchyCommon.HierarchyInfo GetTenantHierarchy(int tenantId, int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("HierarchyModule GetHierarchy().GetHierarchy() was called: Call GetHierarchy({0}, {1})", hierarchyID, tenantId));
            }

            // Tenant comes first and hierarchy second, matching the Instance signature; both are
            // int, so swapping them would still compile and silently look up the wrong record.
            return HierarchyModule.Instance.GetTenantHierarchy(tenantId, hierarchyID);
        }

        /// <summary>
        /// Retrieves a List of <see cref="HierarchyInfo"/>s for the given tenant ID
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public HierarchyCommon.HierarchyInfoList GetTenantHierarchies(int tenantId)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("HierarchyModule GetHierarchy().GetHierarchy() was called: Call GetHierarchy({0})", tenantId));
            }

            // Goes through GetHierarchyInfosForTenant, while the overload with a hierarchy type
            // uses GetTenantHierarchies, so the two tenant listings take different Instance paths.
            return HierarchyModule.Instance.GetHierarchyInfosForTenant(tenantId);
        }

        /// <summary>
        /// Retrieves from the DB a list of <see cref="HierarchyInfo"/>s for the given tenant ID
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="hierarchyType"></param>
        /// <returns></returns>
        public HierarchyCommon.HierarchyInfoList GetTenantHierarchiesFromDB(int tenantId, HierarchyCommon.HierarchyType hierarchyType)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("HierarchyModule GetHierarchiesFromDB() was called: Call GetHierarchiesFromDB({0}, {1})", hierarchyType, tenantId));
            }

            // Takes the same two arguments as GetTenantHierarchies(tenantId, hierarchyType) but
            // calls GetTenantHierarchiesFromDB instead; keep the two apart when changing either
            // one.
            return HierarchyModule.Instance.GetTenantHierarchiesFromDB(tenantId, hierarchyType);
        }

        /// <summary>
        /// Retrieves a List of <see cref="HierarchyInfo"/>s for the given tenant ID
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="hierarchyType"></param>
        /// <returns></returns>
        public HierarchyCommon.HierarchyInfoList GetTenantHierarchies(int tenantId, HierarchyCommon.HierarchyType hierarchyType)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("HierarchyModule GetHierarchies() was called: Call GetHierarchies({0}, {1})", hierarchyType, tenantId));
            }

            return HierarchyModule.Instance.GetTenantHierarchies(tenantId, hierarchyType);
        }

        /// <summary>
        /// Retrieves the <see cref="Hierarchy"/> for the given hierarchy name
        /// </summary>
        /// <param name="hierarchyName"></param>
        /// <returns></returns>
        public Hierarchy GetTenantHierarchy(int tenantId, string hierarchyName)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("HierarchyModule GetHierarchy().GetHierarchy() was called: Call GetHierarchy({0}, {1})", hierarchyName, tenantId));
            }

            // Returns the full Hierarchy object resolved by name within the tenant, whereas the
            // int overload of GetTenantHierarchy returns only a HierarchyInfo.
            return HierarchyModule.Instance.GetTenantHierarchy(tenantId, hierarchyName);
        }

        /// <summary>
        /// Queries tblhierarchy directly on its own connection instead of going through
        /// HierarchyModule.Instance; NorneniaDbSchemaDot is prepended to the table name so the
        /// query runs against the configured schema.
        /// </summary>
        public bool ExistsHierarchyInDB(int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services ExistsHierarchyInDB() was called: Call ExistsHierarchyInDB({0})", hierarchyID.ToString());
            }

            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                // Selects a.hid with a.hid equal to hierarchyID; the using blocks dispose the
                // command and the connection even when ExecuteScalar throws.
                using (NorneniaDBCommand cmd = conn.CreateSelect(null, 1, "a.hid", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "tblhierarchy a", "a.hid", hierarchyID))
                {
                    object result = cmd.ExecuteScalar();
                    // ExecuteScalar gives null when no row matches and DBNull.Value when the first
                    // column is NULL; both count as missing, so only a matching row with a
                    // non-null hid returns true.
                    return result != null && result != DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Checks if the level links from hid to lid is ok.
        /// </summary>
        /// <param name="hierarchyID">The hierarchy id.</param>
        /// <param name="levelId">The level id.</param>
        /// <returns></returns>
        public bool ExistsHierarchyLevelInDB(int hierarchyID, int levelId)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services ExistsHierarchyLevelInDB() was called: Call ExistsHierarchyLevelInDB({0}, {1})", hierarchyID.ToString(), levelId);
            }

            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                // The join is constrained on both hid and lid, so it is true only when the level
                // belongs to the given hierarchy. Both tblhierarchy and tblhierarchylevel carry
                // the schema prefix.
                using (NorneniaDBCommand cmd = conn.CreateSelect(null, 1, "h.lid", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "tblhierarchylevel h join " + wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "tblhierarchy a on h.hid = a.hid", "a.hid", hierarchyID, "h.lid", levelId))
                {
                    // Same null and DBNull rule as ExistsHierarchyInDB. For example, hierarchy 3
                    // with level 12 is true only when tblhierarchylevel has lid 12 with hid 3 and
                    // tblhierarchy has hid 3.
                    object result = cmd.ExecuteScalar();
                    return result != null && result != DBNull.Value;
                }
            }
        }

        public HierarchyLevel GetRootHierarchyLevel(int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services GetRootHierarchyLevel() was called: Call GetRootHierarchyLevel({0})", hierarchyID.ToString());
            }

            // No database existence check is made here, unlike ExistsHierarchyInDB; the result for
            // an unknown hierarchyID comes from Instance.GetRootHierarchyLevel.
            return HierarchyModule.Instance.GetRootHierarchyLevel(hierarchyID);
        }

        public HierarchyLevel GetHierarchyLevel(int hierarchyID, int levelID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services GetHierarchyLevel() was called:   Call  GetHierarchyLevel({0}, {1})", hierarchyID.ToString(), levelID.ToString());
            }

            // This two-argument overload and the four-argument GetHierarchyLevel below map to
            // different Instance methods: GetHierarchyLevel here and GetHierarchyLevelByName
            // there.
            return HierarchyModule.Instance.GetHierarchyLevel(hierarchyID, levelID);
        }

        public HierarchyLevel GetHierarchyLevelRec(int hierarchyID, int recursiveDepth)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services GetHierarchyLevelRec() was called: Call GetHierarchyLevelRec({0},{1})", hierarchyID.ToString(), recursiveDepth.ToString());
            }

            // recursiveDepth is passed through unchanged; no limit or validation is applied to it
            // in this class.
            return HierarchyModule.Instance.GetHierarchyLevelRec(hierarchyID, recursiveDepth);
        }

        public HierarchyLevelList GetFolderHierarchyLevels(int hierarchyID, int level)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services GetFolderHierarchyLevels() was called:    Call GetFolderHierarchyLevels({0},{1})", hierarchyID.ToString(), level.ToString());
            }

            return HierarchyModule.Instance.GetFolderHierarchyLevels(hierarchyID, level);
        }

        public HierarchyLevel GetParentHierarchyLevel(int hierarchyID, int levelID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services GetParentHierarchyLevels() was called:    Call GetParentHierarchyLevel({0},{1})", hierarchyID.ToString(), levelID.ToString());
            }

            return HierarchyModule.Instance.GetParentHierarchyLevel(hierarchyID, levelID);
        }

        public HierarchyLevel GetHierarchyLevel(int hierarchyID, int level, string sqlTableName, HierarchyCommon.LevelType levelType)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services GetHierarchyLevel() was called:  Call GetHierarchyLevel({0},{1},{2},{3})", new object[] { hierarchyID.ToString(), level.ToString(), sqlTableName, levelType.ToString() });
            }

            // Despite the shared name, this overload resolves the level by SQL table name and
            // level type through GetHierarchyLevelByName. The four log arguments go in an object
            // array because the format has more than three placeholders.
            return HierarchyModule.Instance.GetHierarchyLevelByName(hierarchyID, level, sqlTableName, levelType);
        }

        public HierarchyCommon.RepositoryFieldList GetRepositoryFields4User(HierarchyLevel level, NorneniaUserId userId, ReposistoryFieldAcl repFieldACL)
        {
            if (log.IsDebugEnabled)
            {
                // The log line reads userId.Value and level.RepositoryID, so when debug is on a
                // null userId or level throws here before any lookup happens.
                log.DebugFormat("HierarchyModule Services GetRepositoryFields4User() was called:    Call GetRepositoryFields4User({0},{1})", userId.Value.ToString(), level.RepositoryID.ToString());
            }

            // Both the repository ID and the result format come from the supplied level, so a null
            // level throws a NullReferenceException even with debug logging off.
            return HierarchyModule.Instance.GetRepositoryFieldList(level.RepositoryID, level.ResultFormat, userId, repFieldACL);
        }

        public HierarchyCommon.RepositoryFieldList GetRepositoryFields4User(int repositoryID, NorneniaUserId userId, ReposistoryFieldAcl repFieldACL)
        {
            // Same lookup keyed by repository ID alone. The result-format argument is null, and
            // unlike the level overload nothing is logged.
            return HierarchyModule.Instance.GetRepositoryFieldList(repositoryID, null, userId, repFieldACL);
        }

        public bool ExistsHierarchy(int hierarchyID, string hierarchyName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services ExistsHierarchy() was called    Call: ExistsHierarchy({0},{1})", hierarchyID.ToString(), hierarchyName);
            }

            return HierarchyModule.Instance.ExistsHierarchy(hierarchyID, hierarchyName);
        }

        public bool ExistsHierarchy(string hierarchyName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services ExistsHierarchy() was called    Call: ExistsHierarchy({0})", hierarchyName);
            }

            return HierarchyModule.Instance.ExistsHierarchy(hierarchyName);
        }

        public int SaveHierarchy(string name, string description, HierarchyCommon.HierarchyType hierarchyType)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("SaveHierarchy() was called:  Call: SaveHierarchy({0},{1}, {2})", name, description, hierarchyType.ToString());
            }

            // Short form of the full SaveHierarchy overload: empty component and internal IDs,
            // tenant 0, and global search and fulltext indexing off. For example
            // SaveHierarchy("Contracts", "Main", t) equals SaveHierarchy("Contracts", "", "",
            // "Main", t, 0, false, false).
            return HierarchyModule.Instance.SaveHierarchy(name, "", "", description, hierarchyType, 0, false, false);
        }

        /// <summary>
        /// Creates a new hierarchy in the database with an already created <see cref="HierarchyInfo"/>-object.
        /// The newly created Id is returned.
        /// </summary>
        public int CreateHierarchy(HierarchyCommon.HierarchyInfo hierarchy, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("CreateHierarchy() was called:  Call: CreateHierarchy({0}", hierarchy.ToString());
            }

            // The connection and transaction default to null and are handed on unchanged, so a
            // caller can supply its own pair to the Instance method. With debug on, a null
            // hierarchy throws in the log call first.
            return HierarchyModule.Instance.CreateHierarchy(hierarchy, connection, transaction);
        }

        public int SaveHierarchy(string name, string componentid, string internalid, string description, HierarchyCommon.HierarchyType hierarchyType, int tenantId, bool globalSearchAllowed, bool indexForFulltext)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("SaveHierarchy() was called:  Call: SaveHierarchy({0},{1}, {2}, {3}, {4}, {5}", name, description, hierarchyType.ToString(), tenantId.ToString(), globalSearchAllowed.ToString(), indexForFulltext.ToString());
            }

            // The debug message leaves out componentid and internalid, although both are
            // forwarded.
            return HierarchyModule.Instance.SaveHierarchy(name, componentid, internalid, description, hierarchyType, tenantId, globalSearchAllowed, indexForFulltext);
        }

        public void RenameHierarchy(int hierarchyID, string name)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("RenameHierarchy() was called:  Call: RenameHierarchy({0},{1})", name, hierarchyID.ToString());
            }

            HierarchyModule.Instance.RenameHierarchy(hierarchyID, name);
        }

        public void UpdateHierarchy(int hierarchyID, string name, string componentid, string description, bool hierarchyChange, bool departmentChange, int tenantId, bool globalSearchAllowed, bool indexForFulltext, ComponentStatus? status = null)
        {
            // Logs without the IsDebugEnabled guard used elsewhere; log4net still drops the
            // message when debug is off, but the call itself always happens.
            log.Debug("UpdateHierarchy() was called");
            // status defaults to null and a null ComponentStatus? is forwarded as is; what null
            // means is decided by Instance.UpdateHierarchy.
            HierarchyModule.Instance.UpdateHierarchy(hierarchyID, name, componentid, description, hierarchyChange, departmentChange, tenantId, globalSearchAllowed, indexForFulltext, status);
        }
        #endregion

        #region repository

        public List<HierarchyCommon.Repository> GetRepositories(HierarchyCommon.RepositoryObjectType repositoryObjectType)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositories() was called:  Call: GetRepositories(HierarchyCommon.RepositoryObjectType.{0})", repositoryObjectType.ToString());
            }

            // Both booleans are false here. GetRepositoriesWithType passes true as the second
            // argument, and that is the only difference between the two entry points.
            return HierarchyModule.Instance.GetRepositories(repositoryObjectType, false, false);
        }

        public List<HierarchyCommon.Repository> GetRepositoriesWithType(HierarchyCommon.RepositoryObjectType repositoryObjectType, bool includeAll = false)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoriesWithType() was called:  Call: GetRepositoriesWithType(HierarchyCommon.RepositoryObjectType.{0})", repositoryObjectType.ToString());
            }

            // With includeAll left at false, GetRepositoriesWithType(t) differs from
            // GetRepositories(t) only in the second argument being true.
            return HierarchyModule.Instance.GetRepositories(repositoryObjectType, true, includeAll);
        }

        public List<HierarchyCommon.Repository> GetRepositoriesWithType(HierarchyCommon.RepositoryObjectType repositoryObjectType, string owner)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoriesWithType() was called:  Call: GetRepositoriesWithType(HierarchyCommon.RepositoryObjectType.{0})", repositoryObjectType.ToString());
            }

            // The string owner selects a different Instance.GetRepositories overload than the bool
            // includeAll variant above, again with the second argument true.
            return HierarchyModule.Instance.GetRepositories(repositoryObjectType, true, owner);
        }

        public HierarchyLevel GetNextFolderLevel(ItemURI uri)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetNextFolderLevel() was called:  Call: GetNextFolderLevel({0})", uri);
            }

            return HierarchyModule.Instance.GetNextFolderLevel(uri);
        }

        public HierarchyCommon.Repository GetDocumentRepositoryCheckEid(ItemURI uri, Nornenia.Archive.EID eid)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetDocumentRepositoryCheckEid() was called:  Call: GetDocumentRepositoryCheckEid({0})", uri);
            }

            // Both uri and eid are forwarded, but only the uri appears in the debug message.
            return HierarchyModule.Instance.GetDocumentRepositoryCheckEid(uri, eid);
        }

        public HierarchyLevel GetNextDocumentLevel(ItemURI uri)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetNextDocumentLevel() was called:  Call: GetNextDocumentLevel({0})", uri);
            }

            return HierarchyModule.Instance.GetNextDocumentLevel(uri);
        }

        public HierarchyCommon.Repository GetRepositoryForUri(string uri)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoryForUri() was called:  Call: GetRepositoryForUri({0})", uri);
            }

            // The string and ItemURI overloads forward to matching Instance overloads; no
            // conversion between the two forms happens here.
            return HierarchyModule.Instance.GetRepositoryForUri(uri);
        }

        public HierarchyCommon.Repository GetRepositoryForUri(ItemURI uri)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoryForUri() was called:  Call: GetRepositoryForUri({0})", uri);
            }

            return HierarchyModule.Instance.GetRepositoryForUri(uri);
        }

        public HierarchyCommon.Repository GetRepository(string repositoryName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepository() was called:  Call: GetRepository({0})", repositoryName);
            }

            return HierarchyModule.Instance.GetRepository(repositoryName);
        }

        public HierarchyCommon.Repository GetFirstRepositoryByTableName(string tableName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetFirstRepositoryByTableName() was called:  Call: GetFirstRepositoryByTableName({0})", tableName);
            }

            return HierarchyModule.Instance.GetFirstRepositoryByTableName(tableName);
        }

        public HierarchyCommon.Repository GetRepositoryFromDB(int repositoryID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoryFromDB() was called:   Call: GetRepositoryFromDB({0})", repositoryID.ToString());
            }

            return HierarchyModule.Instance.GetRepositoryFromDB(repositoryID);
        }

        public HierarchyCommon.Repository GetRepository(int repositoryID, bool includeAll = false, bool throwIfNotExist = true)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepository() was called:    Call: GetRepository({0})", repositoryID.ToString());
            }

            // throwIfNotExist governs only RepositoryNotFoundException. The filter catches it and
            // returns null only when the flag is false. When the flag is true the filter is false,
            // so that exception propagates unchanged, as do all other exception types.
            try
            {
                return HierarchyModule.Instance.GetRepository(repositoryID, includeAll);
            }
            catch (Nornenia.Loader.RepositoryNotFoundException) when (!throwIfNotExist)
            {
                return null;
            }
        }

        public HierarchyCommon.Repository GetRepositoryByInternalID(string internalId)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoryByInternalID() was called:    Call: GetRepositoryByInternalID({0})", internalId);
            }

            return HierarchyModule.Instance.GetRepositoryByInternalID(internalId);
        }

        public List<HierarchyCommon.Repository> GetRepositoriesByFullTableName(string fullTableName)
        {
            // Returns every match as a list, where GetFirstRepositoryByTableName above returns a
            // single repository; nothing is logged here.
            return HierarchyModule.Instance.GetRepositoriesByFullTableName(fullTableName);
        }

        public HierarchyCommon.RepositoryFieldList GetRepositoryFieldList(int repositoryID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoryFieldList() was called:   Call: GetRepositoryFieldList({0})", repositoryID.ToString());
            }

            return HierarchyModule.Instance.GetRepositoryFieldList(repositoryID);
        }

        public HierarchyCommon.RepositoryFieldList GetRepositoryFieldListWithAssocClassLevels(int repositoryID, int classificationHierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoryListWithAssocClassLevels() was called:    Call: GetRepositoryListWithAssocClassLevels({0}, {1})", repositoryID.ToString(), classificationHierarchyID.ToString());
            }

            return HierarchyModule.Instance.GetRepositoryFieldListWithAssocClassLevels(repositoryID, classificationHierarchyID);
        }

        public HierarchyCommon.RepositoryField GetRepositoryField(int repositoryFieldID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoryField() was called:   Call: GetRepositoryField({0})", repositoryFieldID.ToString());
            }

            return HierarchyModule.Instance.GetRepositoryField(repositoryFieldID);
        }

        public HierarchyCommon.RepositoryField GetTablesForeignKey(int pkRepositoryID, int fkRepositoryID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetTablesForeignKey() was called:  Call: GetTablesForeignKey({0},{1})", pkRepositoryID.ToString(), fkRepositoryID.ToString());
            }

            // The primary-key repository comes first and the foreign-key repository second; both
            // are int, so a swap compiles and asks for the key in the opposite direction.
            return HierarchyModule.Instance.GetTablesForeignKey(pkRepositoryID, fkRepositoryID);
        }

        public int CreateLevel(int hierarchyID, int parentLevelID, int repositoryID, int foreignKeyID, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("CreateLevel() was called:  Call: CreateLevel({0},{1},{2},{3})", new object[] { hierarchyID.ToString(), parentLevelID.ToString(), repositoryID.ToString(), foreignKeyID.ToString() });
            }

            // Only CreateLevel receives the caller's connection and transaction;
            // CreateFulltextTriggers below is called without them.
            int levelid = HierarchyModule.Instance.CreateLevel(hierarchyID, parentLevelID, repositoryID, foreignKeyID, connection, transaction);

            // If Fulltext Services are enabled
            if (ConfigurationFileManager.FullTextEnabled)
            {
                // Create triggers for the newly generated Repository
                CreateFulltextTriggers(repositoryID);
            }

            // Reached only after trigger creation succeeds. An exception from
            // CreateFulltextTriggers propagates after CreateLevel has already run, so the caller
            // gets no level ID back.
            return levelid;
        }

        /// <summary>
        /// Reload a hiearchy from the database and propagate that information to all other connected nodes
        /// </summary>
        /// <param name="hierarchyID">The id of the hierarchy to reload</param>
        public void ReloadHierarchy(int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ReloadHierarchy() was called:  Call:   ReloadHierarchy({0})", hierarchyID.ToString());
            }

            HierarchyModule.Instance.ReloadHierarchy(hierarchyID);
        }

        /// <summary>
        /// Reloads all hierarchies from the database and rebinds the remote objects. Uses more resources
        /// than <see cref="Services.ReloadHierarchy"></see> and should only be used if nessecary.
        /// </summary>
        public void ReloadAllHierarchies()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("ReloadAllHierarchies() was called:");
            }

            HierarchyModule.Instance.ReloadAllHierarchies();
        }

        public void DeleteHierarchy(int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("DeleteHierarchy() was called:  Call: DeleteHierarchy({0})", hierarchyID.ToString());
            }

            HierarchyModule.Instance.DeleteHierarchy(hierarchyID);
        }

        public void DeleteHierarchyLevel(int hierarchyID, int levelID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("DeleteHierarchyLevel() was called:  Call: DeleteHierarchyLevel({0},{1})", hierarchyID.ToString(), levelID.ToString());
            }

            HierarchyModule.Instance.DeleteHierarchyLevel(hierarchyID, levelID);
        }

        public void DeleteItemLocalization(int GUID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("DeleteItemLocalization() was called:  Call: DeleteItemLocalization({0})", GUID.ToString());
            }

            HierarchyModule.Instance.DeleteItemLocalization(GUID);
        }

        // XMLView for documents
        public void DeleteDocXmlViewHierarchies(HierarchyCommon.XmlViewHierarchies docXmlViewHierarchies)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Services::DeleteDocXmlViewHierarchies Method has been called...");
            }

            // An empty collection is skipped, so Instance.DeleteDocXmlViewHierarchies is only
            // called with at least one entry; a null collection throws on Count.
            if (docXmlViewHierarchies.Count > 0)
            {
                HierarchyModule.Instance.DeleteDocXmlViewHierarchies(docXmlViewHierarchies);
            }
        }

        // XMLView for documents
        public void AssignDocXmlViewHierarchies(HierarchyCommon.XmlViewHierarchy docXmlViewHierarchy)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Services::AssignDocXmlViewHierarchies Method has been called...");
            }

            HierarchyModule.Instance.AssignDocXmlViewHierarchies(docXmlViewHierarchy);
        }

        public int SaveResultFormat(int hierarchyId, int levelID, SearchBoxCommon.ResultFormat3 resultFormat, bool xmlHierarchy)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule Services SaveResultFormat() was called. Call: SaveResultFormat({0})", levelID.ToString());
            }

            // For non-XML hierarchies, the ResultFormat on the object returned by
            // GetHierarchyLevel is set to null before the save; XML hierarchies skip this step. A
            // null level from that lookup throws here before anything is saved.
            if (!xmlHierarchy)
            {
                HierarchyLevel hll = GetHierarchyLevel(hierarchyId, levelID);
                hll.ResultFormat = null;
            }

            // hierarchyId and levelID are forwarded in the order received, together with the new
            // format, and the Instance result is returned as is.
            return HierarchyModule.Instance.SaveResultFormat(hierarchyId, levelID, resultFormat);
        }

        public int SaveRepositoryResultFormat(int repositoryID, SearchBoxCommon.ResultFormat3 resultFormat)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("SaveRepositoryResultFormat() was called: Call: SaveRepositoryResultFormat({0})", repositoryID.ToString());
            }

            return HierarchyModule.Instance.SaveRepositoryResultFormat(repositoryID, resultFormat);
        }

        public SearchBoxCommon.ResultFormat3 GetResultFormat(int levelID, int hierarchyId)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetResultFormat() was called. Call: GetResultFormat ({0})", levelID.ToString());
            }

            // Level comes first and hierarchy second, the reverse of SaveResultFormat; both are
            // int, so swapping them still compiles.
            return HierarchyModule.Instance.GetResultFormat(levelID, hierarchyId);
        }

        public SearchBoxCommon.ResultFormat3 GetRepositoryResultFormat(int repositoryID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetRepositoryResultFormat() was called. Call:  GetRepositoryResultFormat({0})", repositoryID.ToString());
            }

            // The result format is requested for NorneniaUserId.AnyOne rather than for a specific user.
            return HierarchyModule.Instance.GetRepositoryResultFormat(NorneniaUserId.AnyOne, repositoryID);
        }

        public SearchBoxCommon.ResultFormat3 GetResultFormat(NorneniaUserId norneniaUserId, String name)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetResultFormat() was called. Name: {0}, Userid: {1}", name, norneniaUserId.Value.ToString());
            }

            bool gridResult = false;

            // A leading upper-case G marks a grid request and is stripped before parsing. The test
            // reads exactly one character and is case-sensitive, so an empty name throws
            // ArgumentOutOfRangeException from Substring.
            if (name.Substring(0, 1) == "G")
            {
                name = name.Substring(1);
                gridResult = true;
            }

            string groupName = "";
            int levelId, repositoryID;

            // The rest must split on '~' into exactly three parts: group name, level ID and
            // repository ID. For example, "Gsales~12~45" gives gridResult true, group "sales",
            // level 12 and repository 45.
            string[] strparts = name.Split('~');
            // Any other part count, such as "sales~12", throws ERR_WRONG_FORMAT. A non-numeric ID
            // part throws FormatException from Convert.ToInt32.
            if (strparts.Length == 3)
            {
                groupName = strparts[0];
                levelId = Convert.ToInt32(strparts[1]);
                repositoryID = Convert.ToInt32(strparts[2]);
            }
            else
            {
                throw new Exception("ERR_WRONG_FORMAT");
            }

            SearchBoxCommon.ResultFormat3 resultFormat = null;
            // A zero level or repository ID skips the lookup and returns null; for example,
            // "sales~0~45" yields null without any call to Instance.
            if ((levelId != 0) && (repositoryID != 0))
            {
                // This Instance overload takes the repository ID before the level ID, the opposite
                // of the order in the parsed name.
                resultFormat = HierarchyModule.Instance.GetResultFormat(repositoryID, levelId);

                if (gridResult)
                {
                    // Add OriginatorId for workflow
                    SearchBoxCommon.GridColumn3 rgColumn = new SearchBoxCommon.GridColumn3();
                    // The extra column is a left-aligned text column, 200 wide, bound to the
                    // ORIGINATOR_ID data field, with RepositoryFieldID 0 and an empty format
                    // string.
                    rgColumn.Align = SearchBoxCommon.Align2.Left;
                    rgColumn.RepositoryFieldID = 0;
                    rgColumn.Caption = "Worfklow originator";
                    rgColumn.DataField = "ORIGINATOR_ID";
                    rgColumn.Format = "";
                    rgColumn.Type = SearchBoxCommon.ColumnType2.Text;
                    rgColumn.Width = "200";
                    // The column is appended to the GridColumns of the format object Instance
                    // returned, so grid requests get it in addition to every configured column.
                    resultFormat.GridColumns.Add(rgColumn);
                }
            }

            return resultFormat;
        }

        public HierarchyCommon.HierarchyLevelInfo GetHierarchyLevelInfo(int hierarchyID, int levelID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetHierarchyLevelInfo() was called:   Call  GetHierarchyLevelInfo({0}, {1})", hierarchyID.ToString(), levelID.ToString());
            }

            // Maps to GetHierarchyLevelInfo2 on Instance, not to a method of the same name.
            return HierarchyModule.Instance.GetHierarchyLevelInfo2(hierarchyID, levelID);
        }

        public void ReloadRepository(int repositoryID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ReloadRepository() was called: Call ReloadRepository({0})", repositoryID.ToString());
            }

            // The single-argument form always passes false, so it never asks for all hierarchies
            // to be reloaded.
            ReloadRepository(repositoryID, false);
        }

        public void ReloadRepository(int repositoryID, bool reloadAllHierarchies)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ReloadRepository() was called:    Call ReloadRepository({0},{1})", repositoryID.ToString(), reloadAllHierarchies.ToString());
            }

            HierarchyModule.Instance.ReloadRepository(repositoryID, reloadAllHierarchies);
        }

        public void FillTmpAllTabColumns(string owner, string tableName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("FillTmpAllTabColumns() was called:    Call FillTmpAllTabColumns({0}, {1})", owner, tableName);
            }

            // This overload names one table of the owner; the bool overload below takes no table
            // name and passes its reload flag through.
            HierarchyModule.Instance.FillTmpAllTabColumns(owner, tableName);
        }

        public void FillTmpAllTabColumns(string owner, bool reload)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("FillTmpAllTabColumns() was called:    Call FillTmpAllTabColumns({0}", owner);
            }

            HierarchyModule.Instance.FillTmpAllTabColumns(owner, reload);
        }

        public FieldType GetColumnDataType(string owner, string tableName, string columnName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetColumnDataType() was called:   Call GetColumnDataType({0}, {1})", tableName, columnName);
            }

            return HierarchyModule.Instance.GetColumnDataType(owner, tableName, columnName);
        }

        public HierarchyCommon.Repository GetFieldsRepository(int repositoryFieldID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetFieldsRepository() was called:   Call GetFieldsRepository({0})", repositoryFieldID);
            }

            return HierarchyModule.Instance.GetFieldsRepository(repositoryFieldID);
        }

        public Hierarchy GetHierarchy(string hierarchyName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetHierarchy() was called:   Call GetHierarchy({0})", hierarchyName);
            }

            // Resolves by name without a tenant; GetTenantHierarchy(tenantId, hierarchyName) is
            // the tenant-scoped variant.
            return HierarchyModule.Instance.GetHierarchy(hierarchyName);
        }

        public Hierarchy GetFullHierarchy(int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule GetHierarchy().GetHierarchy() was called: Call GetHierarchy({0})", hierarchyID.ToString());
            }

            // Returns a full Hierarchy, whereas GetHierarchy(int) returns a HierarchyInfo.
            return HierarchyModule.Instance.GetFullHierarchy(hierarchyID);
        }

        public void AssociateRepositoryFields(int hierarchyID, int repositoryID, HierarchyCommon.RepositoryFieldList rfs)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("AssociateRepositoryFields() was called:   Call AssociateRepositoryFields({0}, {1})", hierarchyID.ToString(), repositoryID.ToString());
            }

            HierarchyModule.Instance.AssociateRepositoryFields(hierarchyID, repositoryID, rfs);
        }

        public EidUriCollection LogicalDeleteDocuments(NorneniaUser currentUser, List<ItemURI> docUris, string machineName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("LogicalDeleteDocuments() was called:   Machine: {0}", machineName);
            }

            // Deletion and restore share Instance.DeleteLogicalDocuments. The final false here
            // selects deletion, and LogicalRestoreDocument passes true with otherwise identical
            // arguments.
            return HierarchyModule.Instance.DeleteLogicalDocuments(currentUser, docUris, machineName, false);
        }

        public EidUriCollection LogicalRestoreDocument(NorneniaUser currentUser, List<ItemURI> docUris, string machineName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("LogicalRestoreDocument() was called:   Machine: {0}", machineName);
            }

            return HierarchyModule.Instance.DeleteLogicalDocuments(currentUser, docUris, machineName, true);
        }

        public List<int> GetAllFolderHierarchyLevelIDs(int repositoryID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetAllFolderHierarchyLevelIDs() was called:   Call  GetAllFolderHierarchyLevelIDs({0}", repositoryID.ToString());
            }

            return HierarchyModule.Instance.GetAllFolderHierarchyLevelIDs(repositoryID);
        }

        public HierarchyLevelList GetAllFolderHierarchyLevels(int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetAllFolderHierarchyLevels() was called:   Call GetAllFolderHierarchyLevels({0})", hierarchyID.ToString());
            }

            // Passing null for both search-range collections makes this equal to the
            // StringCollection overload below called with two nulls.
            return HierarchyModule.Instance.GetAllFolderHierarchyLevels(hierarchyID, null, null);
        }

        public HierarchyLevelList GetAllFolderHierarchyLevels(int hierarchyID, int levelID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetAllFolderHierarchyLevels() was called:   Call GetAllFolderHierarchyLevels({0}, {1})", hierarchyID.ToString(), levelID.ToString());
            }

            // Adds levelID to the Instance call, again with null for both search-range
            // collections.
            return HierarchyModule.Instance.GetAllFolderHierarchyLevels(hierarchyID, levelID, null, null);
        }

        public HierarchyLevelList GetAllParentLevels(int hierarchyID, int repositoryID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetAllParentLevels() was called:   Call GetAllParentLevels({0}, {1})", hierarchyID.ToString(), repositoryID.ToString());
            }

            return HierarchyModule.Instance.GetAllParentLevels(hierarchyID, repositoryID);
        }

        public HierarchyLevelList GetAllFolderHierarchyLevels(int hierarchyID, StringCollection hFolderSearchRangeCtrls, StringCollection hDocSearchRangeCtrls)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetAllFolderHierarchyLevels() was called:     Call GetAllFolderHierarchyLevels({0})", hierarchyID.ToString());
            }

            return HierarchyModule.Instance.GetAllFolderHierarchyLevels(hierarchyID, hFolderSearchRangeCtrls, hDocSearchRangeCtrls);
        }

        public HierarchyCommon.RepositoryFieldList GetAssociatedFields(int classificationHierarchy)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ICF Service GetAssociatedFields() was called:     Call GetAssociatedFields({0})", classificationHierarchy.ToString());
            }

            return HierarchyModule.Instance.GetAssociatedFields(classificationHierarchy);
        }

        public int CreateIntegrityTriggers(int hierarchyID)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("CreateIntegrityTriggers() was called:    Call CreateIntegrityTriggers({0})", hierarchyID.ToString());
            }
            throw new NotSupportedException();
        }

        #endregion

        public workplace.UserTreeNode rootnode()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Service::rootnode() has been called.");
            }

            return HierarchyModule.Instance.rootnode();
        }

        public bool ExistsMasterItem4LinkTable(string linkTableName)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Service::ExistsMasterItem4LinkTable({0}) has been called.", linkTableName);
            }

            return HierarchyModule.Instance.ExistsMasterItem4LinkTable(linkTableName);
        }

        // needed in the tenant management process
        public System.Data.DataTable GetHierarchyList(int tenantId)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Service::GetHierarchyList({0}) has been called.", tenantId.ToString());
            }

            return HierarchyModule.Instance.GetHierarchyList(tenantId);
        }

        public string GetComponentIdByHierarchyId(int hierarchyId)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("HierarchyModule ComponentLibrary() was called: Service::GetComponentIdByHierarchyId()");
            }
            return HierarchyModule.Instance.GetComponentIdByHierarchyId(hierarchyId);
        }

        public HierarchyCommon.Repository doctype(int archiveUnitId)
        {
            return HierarchyModule.Instance.doctype(archiveUnitId);
        }

        public void ClearRulePermissionValues(int tableId, string sqlcolumnName)
        {
            HierarchyModule.Instance.ClearRulePermissionValues(tableId, sqlcolumnName);
        }

        public SearchBoxCommon.NamedItemURI GetNamedItemUri(NorneniaUser currentUser, String uri)
        {
            return HierarchyModule.Instance.GetNamedItemUri(currentUser, uri);
        }

        /// <summary>
        /// Returns the breadcrumb parts in their decoded format.
        /// </summary>
        public List<string> GetBreadcrumbItems(NorneniaUser currentUser, string uri)
        {
            // Opens a connection only for this call and passes no transaction; the using block
            // disposes it once Instance.GetBreadcrumbItems returns or throws.
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            {
                return HierarchyModule.Instance.GetBreadcrumbItems(currentUser, uri, con, null);
            }
        }

        /// <summary>
        /// Returns the html-formatted breadcrumb parts. Contains also the hierarchy-name
        /// </summary>
        public string GetItemBreadCrumb(NorneniaUser currentUser, string itemUri)
        {
            // The URI is resolved into a NamedItemURI first because its HierarchyID is needed to
            // look up the hierarchy's name and type.
            var namedItemUri = HierarchyModule.Instance.GetNamedItemUri(currentUser, itemUri);
            var hierarchyInfo = HierarchyModule.Instance.GetHierarchy(namedItemUri.HierarchyID);

            var langSpecHtmlStart = @"<strong>";
            var hierarchyName = hierarchyInfo.hierarchyName;
            var langSpecHtmlEnd = hierarchyInfo.hierarchyType != HierarchyCommon.HierarchyType.Classification ? @"</strong>" : "";
            var breadCrumbValue = namedItemUri.GetBreadCrumbHtml();

            // For a non-classification hierarchy named Contracts, the result is
            // "<strong>Contracts</strong>" followed by the HTML from GetBreadCrumbHtml. The name
            // is concatenated exactly as stored.
            return langSpecHtmlStart + hierarchyName + langSpecHtmlEnd + breadCrumbValue;
        }

        public List<NameValueEx> GetTypedPrimaryKeyValuesForUri(ItemURI uri, bool isDocument, bool ignoreShare, bool isSecurity)
        {
            return HierarchyModule.Instance.GetTypedPrimaryKeyValuesForUri(uri, isDocument, ignoreShare, isSecurity);
        }

        public List<NameValueEx> GetTypedForeignKeyValuesForUri(ItemURI uri, bool isDocument, bool ignoreShare)
        {
            return HierarchyModule.Instance.GetTypedForeignKeyValuesForUri(uri, isDocument, ignoreShare);
        }

        public List<NameValueEx> GetTypedPrimaryKeyValuesForRepository(HierarchyCommon.Repository repository, List<NameValue> primaryKeyValues)
        {
            return HierarchyModule.Instance.GetTypedPrimaryKeyValuesForRepository(repository, primaryKeyValues);
        }

        public HierarchyCommon.RepositoryField GetRepositoryField(NorneniaDBConnection con, IDbTransaction trans, string schema, int repositoryFieldID)
        {
            // Overload with an explicit connection, transaction and schema, all handed to Instance
            // unchanged together with the field ID.
            return HierarchyModule.Instance.GetRepositoryField(con, trans, schema, repositoryFieldID);
        }

        /// <summary>
        /// If scheduled deletion is turned on, deleting in a local collection is equivalent to 
        /// deleting an entire document with the entire document is not allowed
        /// </summary>
        /// <param name="eid"></param>
        /// <returns></returns>
        public bool CanDeleteDocumentFromArchive(string eid)
        {
            return HierarchyModule.Instance.CanDeleteDocumentFromArchive(eid);
        }

        public void SetIndexTime(int hid, DateTime lastIndexTime)
        {
            if (log.IsDebugEnabled)
            {
                // Date and time are logged separately, in the current culture's short date and
                // short time formats.
                log.DebugFormat("HierarchyModule Services SetIndexTime() was called. Call: SetIndexTime({0}, {1}, {2})", hid.ToString(), lastIndexTime.ToShortDateString(), lastIndexTime.ToShortTimeString());
            }

            HierarchyModule.Instance.SetIndexTime(hid, lastIndexTime);
        }

        public bool PrepareHierarchyForFulltext(int hierarchyId)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("PrepareHierarchyForFulltext() was called. Call: PrepareHierarchyForFulltext({0})", hierarchyId.ToString());
            }

            return HierarchyModule.Instance.PrepareHierarchyForFulltext(hierarchyId);
        }

        public HierarchyCommon.Repository GetRepositoryFromEID(Nornenia.Archive.EID eid)
        {
            // A null result is turned into an ApplicationException that names the EID, so callers
            // never receive null from this method.
            HierarchyCommon.Repository rep = HierarchyModule.Instance.FindFirstRepositoryForEid(eid, false);
            if (rep == null)
                throw new System.ApplicationException(String.Format("No Repository of type document for eid '{0}' found!", eid));

            return rep;
        }

        public void AddDocumentToHierarchy(INornenia4User User, List<IDocumentInfo> Docs, string uri)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Is used to create a Master Item. The only need is that the repId and the 
        /// navigation information is set within the corresponding MasterItemField objects
        /// as this information is used to extract additional information which is used
        /// when we save such a Master Item to DB. Returns the primary key value of the 
        /// created object as list of NameValue pairs.
        /// </summary>
        /// <param name="user">NorneniaUser performing the task</param>
        /// <param name="rep">The repository to create the master item</param>
        /// <param name="masterItemFields">A list of MasterItemField</param>
        /// <returns></returns>
        public List<NameValue> CreateMasterItem(INornenia4User user, HierarchyCommon.Repository rep, List<NameValue> masterItemFields)
        {
            return HierarchyModule.Instance.CreateMasterItem(user, rep, masterItemFields);
        }

        public List<NameValue> CreateMasterItem(INornenia4User user, int repositoryId, List<NameValue> masterItemFields)
        {
            var rep = HierarchyModule.Instance.GetRepository(repositoryId, false)/*with virtual repositories, only by id from full cache */;
            // Both CreateMasterItem overloads end in the same Instance call; this one only
            // resolves the repository from its ID first.
            return HierarchyModule.Instance.CreateMasterItem(user, rep, masterItemFields);
        }

        /// <summary>
        /// Helper function for UTs
        /// </summary>
        /// <param name="user"></param>
        /// <param name="repositoryId"></param>
        /// <param name="masterItemFields"></param>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        [Obsolete("This overload is not supported anymore! Please use the overload with the itemUri.", true)]
        public bool UpdateMasterItem(INornenia4User user, int repositoryId, List<NameValue> masterItemFields, List<NameValue> primaryKey)
        {
            throw new NotSupportedException("This overload is not supported anymore! Please use the overload without the primaryKey values.");
        }

        /// <summary>
        /// Is used to update a Master Item. Within the MasterItemField objects the 
        /// information about the navigation and the repository ID must be set as
        /// it is used when we edit the Master Item. If it's a document we should update
        /// the InfoArea Part within the archive by calling IDocument.Update()
        /// </summary>
        /// <param name="user">NorneniaUser performing the task</param>
        /// <param name="itemUri">The item uri for locating the item</param>
        /// <param name="masterItemFields">List of MasterItemField objects</param>
        /// <returns></returns>
        public string UpdateMasterItem(INornenia4User user, string itemUri, List<NameValue> masterItemFields)
        {
            var itemURI = new ItemURI(itemUri);
            // The text is parsed into an ItemURI here. The two trailing nulls go to
            // Instance.UpdateMasterItem as they are, and its string result is returned.
            return HierarchyModule.Instance.UpdateMasterItem(user, itemURI, masterItemFields, null, null);
        }

        /// <summary>
        /// Deletes a master item for given user and primary key
        /// </summary>
        /// <param name="user">The user requesting the operation</param>
        /// <param name="repositoryId">The repository to delete from</param>
        /// <param name="primaryKey">The primary key values identifying the deleted item</param>
        /// <returns></returns>
        public bool DeleteMasterItem(NorneniaUser user, int repositoryId, List<NameValue> primaryKey)
        {
            var rep = HierarchyModule.Instance.GetRepository(repositoryId, false)/*with virtual repositories, only by id from full cache */;
            // Passes null and false for the last two arguments and returns the Instance bool
            // result directly.
            return HierarchyModule.Instance.DeleteMasterItem(user, rep, primaryKey, null, false);
        }

        public HierarchyLevel GetLastObjectLevel(HierarchyLevel hierarchyLevel, int maxLevel)
        {
            // Starts with the given level, so a level with no object levels, or whose children are
            // all filtered out, returns itself.
            HierarchyLevel retVal = hierarchyLevel;
            // Each qualifying child replaces retVal with the result of recursing into it, so the
            // answer comes from the last qualifying child in ObjectLevels.Values order. Example:
            // the root has A and B at level 1, and B has C at level 2. With maxLevel 0 the result
            // is C; with maxLevel 1 it is B, because C is skipped. If B came before A, the result
            // would be A.
            foreach (ObjectLevel ol in hierarchyLevel.ObjectLevels.Values)
            {
                // maxLevel 0 disables the depth limit; otherwise a child deeper than maxLevel is
                // skipped together with its whole subtree.
                if (maxLevel != 0 && ol.HierarchyLevel.Level > maxLevel) // 0 ist Allonge
                    continue;

                // Recursion depth equals the depth of the object-level tree below the starting
                // level.
                retVal = GetLastObjectLevel(ol.HierarchyLevel, maxLevel);
            }

            return retVal;
        }

        public void CreateDefaultResultFormat(int hierarchyId)
        {
            HierarchyModule.Instance.CreateDefaultResultFormat(hierarchyId);
        }

        public List<ItemURI> GetURIsforObject(HierarchyCommon.Repository rep, List<NameValue> primaryKeys, Nornenia.Archive.EID eid, bool throwWhenNotFound)
        {
            return HierarchyModule.Instance.GetURIsforObject(rep, primaryKeys, eid, throwWhenNotFound);
        }

        public void CheckEidAndDocumentRepositoryinUri(ItemURI uri)
        {
            // Checks the EID inside the URI first, then requires a document level; a URI without
            // one throws ArgumentException naming its short URL.
            uri.CheckEidInUri();
            HierarchyLevel lev = GetNextDocumentLevel(uri);
            if (lev == null)
                throw new ArgumentException(string.Format("Document level not found in uri {0}", uri.ShortUrl));
            // archiveUnitID is cast to short before the comparison. For example, a repository with
            // archive 2 and unit 7 accepts only an EID with Archive 2 and ArchiveUnit 7, and
            // anything else throws ArgumentException.
            short archiveId = lev.Repository.archiveID;
            short archiveUnitId = (short)lev.Repository.archiveUnitID;
            if (archiveId != uri.Eid.Archive || archiveUnitId != uri.Eid.ArchiveUnit)
                throw new ArgumentException("Eid stored in the uri does not belong to the archiveId/archiveunitId repository in uri");
        }

        public List<ItemURI> GetAllUrisForEID(Nornenia.Archive.EID eid, out HierarchyCommon.Repository rep, bool throwWhenNotFound)
        {
            // GetRepositoryFromEID throws ApplicationException when no repository matches, so rep
            // is always assigned by the time the primary-key list is built from its first key
            // column and the DocID.
            rep = GetRepositoryFromEID(eid);
            /* the repository must be a document , we don't check it here, its probably unneded */
            var pk = new List<NameValue>() {
                new NameValue(rep.FirstPrimaryKey.ColumnName, eid.DocID)
            };
            //url contains archive info
            return GetURIsforObject(rep, pk, eid, throwWhenNotFound);
        }

        public ItemURI GetFirstUriForEID(Nornenia.Archive.EID eid)
        {
            HierarchyCommon.Repository rep;
            // throwWhenNotFound is true, so a missing object is handled by GetURIsforObject; if an
            // empty list still comes back, uris[0] throws ArgumentOutOfRangeException.
            var uris = GetAllUrisForEID(eid, out rep, true);
            //ignore the others (if they exist) - we have already warned
            return uris[0];
        }

        /// <summary>
        /// Creates triggers that insert ft-index requests for server "default fulltext server" on INSERT, UPDATE and DELETE.
        /// Note: Triggers may not work correctly when foreign key is not a unique identifier or evaluated text items are moved to documents, etc.
        /// </summary>
        /// <param name="repositoryId">The id of the repository in which triggers are created. If 0 (zero) triggers are created for all repositories.</param>
        public void CreateFulltextTriggers(int repositoryId = 0)
        {
            // FullTextEnabled is passed as the create flag, so with fulltext disabled this sends
            // the same arguments as DeleteFulltextTriggers. CreateLevel calls this after each new
            // level when fulltext is enabled.
            HierarchyModule.Instance.CreateOrDeleteFulltextTriggers(repositoryId, ConfigurationFileManager.FullTextEnabled, false);
        }

        /// <summary>
        /// Deletes the database triggers which insert ft-index requests for server "default fulltext server" on INSERT, UPDATE and DELETE.
        /// </summary>
        /// <param name="repositoryId">The id of the repository in which triggers are deleted. If 0 (zero) triggers are deleted for all repositories.</param>
        public void DeleteFulltextTriggers(int repositoryId = 0)
        {
            // Both flags are false regardless of configuration; the second false is the same one
            // CreateFulltextTriggers passes.
            HierarchyModule.Instance.CreateOrDeleteFulltextTriggers(repositoryId, false, false);
        }

        public bool CreateDocumentFulltextRequest(StringCollection eids, string uri, Nornenia.API.Fulltext.FtRequestActionType actionType, bool checkExistence, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return HierarchyModule.Instance.CreateDocumentFulltextRequest(eids, uri, actionType, checkExistence, connection, transaction);
        }

        public bool CreateItemFulltextRequest(string uri, Nornenia.API.Fulltext.FtRequestActionType actionType, bool checkExistence, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return HierarchyModule.Instance.CreateItemFulltextRequest(uri, actionType, checkExistence, connection, transaction);
        }


        public void InsertFTRequest(ItemURI itemURI, bool modifyShare, inPoint.Fulltext.API.IndexAction iAction, inPoint.Fulltext.API.IndexActionData data = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // Both InsertFTRequest overloads pass the same trailing -1 to Instance. This one takes
            // an optional connection and transaction; the other takes a DBContext.
            HierarchyModule.Instance.InsertFTRequest(itemURI, modifyShare, iAction, data, connection, transaction, -1);
        }

        public void InsertFTRequest(ItemURI itemURI, bool modifyShare, inPoint.Fulltext.API.IndexAction iAction, inPoint.Fulltext.API.IndexActionData data, DBContext dBContext)
        {
            HierarchyModule.Instance.InsertFTRequest(itemURI, modifyShare, iAction, data, dBContext, -1);
        }

        /// <summary>
        /// Called from the WPCommon Item.Clear()-Method.
        /// </summary>
        /// <param name="pu">User who wants to delete the info inside the item</param>
        /// <param name="textUri">Document or item</param>
        public void ItemClearContents(NorneniaUser pu, string textUri)
        {
            HierarchyModule.Instance.ItemClearContents(pu, textUri);
        }

        public List<DataAccess.DocCheckoutInfo> DocumentListLocks(NorneniaUser currentUser, SwLog swLog, int tenantId, int? userId, out bool resultClipped)
        {
            // resultClipped is set by the Instance call and handed back to the caller unchanged.
            return HierarchyModule.Instance.DocumentListLocks(currentUser, swLog, tenantId, userId, out resultClipped);
        }

        public List<RecycleBinEntry> ListRecycleBinItemsUser(NorneniaUser norneniaUser)
        {
            // get connection to deletion manager
            var vc = NorneniaArchiveHelper.ConnectForUser(norneniaUser, null);

            // Entries are collected in a set keyed by Id through RecycleBinEntryComparer; an entry
            // whose Id was already added from an earlier archive is dropped, and the first one is
            // kept.
            var result = new HashSet<RecycleBinEntry>(new RecycleBinEntryComparer());

            foreach (var archive in vc.ListArchives(false))
            {
                // Archives with TenantId 0 are read for every user; other archives only when their
                // tenant equals the user's. For a user of tenant 5 and archives of tenants 0, 5
                // and 7, the first two are read and the third is skipped.
                if (archive.TenantId == 0)
                { }
                else if (archive.TenantId != norneniaUser.TenantId)
                    continue;

                // ListRecycleBinSelf is the only call that differs from ListRecycleBinItemsAll;
                // the tenant test, the filter and the de-duplication are the same.
                var archeobjects = vc.ListRecycleBinSelf(archive.Id);

                // ignore objects with DeletionDate == ScheduledDeletionMaxDate as these are definitely deleted items
                var filteredArcheObjects = FilterOnlyAlreadyDateDeletedItems(archeobjects);

                result.UnionWith(filteredArcheObjects);
            }

            // The set is copied into a list in its own enumeration order, so no archive or date
            // order is guaranteed.
            return result.ToList();
        }

        public List<RecycleBinEntry> ListRecycleBinItemsAll(NorneniaUser norneniaUser)
        {
            // get connection to deletion manager
            var vc = NorneniaArchiveHelper.ConnectForUser(norneniaUser, null);

            var result = new HashSet<RecycleBinEntry>(new RecycleBinEntryComparer());

            foreach (var archive in vc.ListArchives(false))
            {
                if (archive.TenantId == 0)
                { }
                else if (archive.TenantId != norneniaUser.TenantId)
                    continue;

                // ListRecycleBinAll replaces ListRecycleBinSelf here. Tenant filtering,
                // de-duplication by Id and the definite-deletion filter match
                // ListRecycleBinItemsUser.
                var archeobjects = vc.ListRecycleBinAll(archive.Id);

                // ignore objects with DeletionDate == ScheduledDeletionMaxDate as these are definitely deleted items
                var filteredArcheObjects = FilterOnlyAlreadyDateDeletedItems(archeobjects);

                result.UnionWith(filteredArcheObjects);
            }

            return result.ToList();
        }

        /// <summary>
        /// Removes the recycle bin entries that are already marked as definitely
        /// deleted (deletion date = ScheduledDeletionMaxDate).
        /// </summary>
        /// <param name="archeobjects">the recycle bin entries to filter</param>
        /// <returns>the entries that can still be restored</returns>
        private IEnumerable<RecycleBinEntry> FilterOnlyAlreadyDateDeletedItems(IEnumerable<RecycleBinEntry> archeobjects)
        {
            var pasteBin = archeobjects;

            // ignore objects with DeletionDate == ScheduledDeletionMaxDate as these are definitely deleted items
            // so if the user wants to restore items he can't restore anything which is already marked as definitely deleted
            var filteredArcheObjects = pasteBin.Where(cf => cf.DeletionDate != ScheduledDeletionMaxDate).ToList();

            // ToList above runs the Where once, so UnionWith in the callers enumerates a finished
            // list. The comparison is exact, so only entries whose deletion date equals the marker
            // to the tick are removed.
            return filteredArcheObjects;
        }

        /// <summary>
        /// read the deleted item from the archive, mark it as definitely deleted by overwriting deletion date and ready it back to the DeletionManager
        /// the deletion mechanism will then process those objects in the background
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="userMachineName"></param>
        /// <param name="itemUri">the uri pointing to the archived item</param>
        /// <returns></returns>
        public string MarkItemForDeleteDefinite(NorneniaUser currentUser, string userMachineName, ItemURI itemUri)
        {
            var definiteDeleteDate = ScheduledDeletionMaxDate;   /* 01.01.1900 indicates definite final deletion !*/
            // Hands the marker to UpdateDeletionDateOfRecycledItem as the new deletion date; the
            // listing methods above hide entries carrying exactly that value.
            Tuple<DateTime?, string> updateResult = HierarchyModule.Instance.UpdateDeletionDateOfRecycledItem(currentUser, userMachineName, itemUri, definiteDeleteDate);
            DateTime? effectiveDeleteDate = updateResult.Item1;
            string deleteInfo = updateResult.Item2;
            return deleteInfo;
        }

        public bool MasterItemHasDocLevel(string uri)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("HierarchyModule MasterItemHasDocLevel() was called: MasterItemHasDocLevel({0})", uri);
            }
            return HierarchyModule.Instance.MasterItemHasDocLevel(uri);
        }

        public HierarchyCommon.ArchiveUnitList GetArchiveUnits(string archive)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Equality and hashing both use only Id, which keeps them consistent for the HashSet:
        /// equal Ids give equal hash codes, and null entries hash to 0 and equal only each other.
        /// </summary>
        private class RecycleBinEntryComparer : IEqualityComparer<RecycleBinEntry>
        {
            public bool Equals(RecycleBinEntry x, RecycleBinEntry y)
            {
                if (ReferenceEquals(x, y))
                    return true;

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                    return false;

                // Two distinct entries with the same Id count as equal even if every other
                // property differs, which is what collapses duplicates across archives.
                return x.Id == y.Id;
            }

            public int GetHashCode(RecycleBinEntry obj)
            {
                // The Id itself serves as the hash code.
                if (!ReferenceEquals(obj, null))
                    return obj.Id;

                return 0;
            }
        }
    }
}
