/*
 * Loads hierarchy definitions from the HIERARCHY_DESC, HIERLEV and REP tables and refreshes
 * repository field data through a stored procedure. The static GetHierarchies turns ordered level
 * rows into a tree per hierarchy, and passes SQL join fragments down from each object level to the
 * levels read after it. The instance GetHierarchies returns a flat list of hierarchy records,
 * optionally with repository ids. FillTmpRepositoryFieldInfo runs the refresh inside a transaction
 * while holding the module lock. The instance members depend on initialized having set the schema
 * prefix and table names first, while desktop links are cached in a static field shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using Nornenia.API;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using HierarchyCommon;
using System.Xml.Serialization;
using Nornenia;
using Nornenia.Common;
using Nornenia.Unify.Common;
using wpcommon;
using inPoint.Fulltext;
using Nornenia.Archive.API;

namespace HierarchyModule
{
    [Serializable]
    public partial class DataAccess : IDocTemplatesDataAccess
    {
        #region Private fields
        /// <summary>
        /// Shared by all instances; the static GetHierarchies writes to it when a hierarchy type
        /// read from the database cannot be parsed.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(ForUnitTest.GetMethodName());
        /// <summary>
        /// Set only in the constructor, which rejects null, so it is non-null for the lifetime of
        /// the object.
        /// </summary>
        private readonly INameBuilder _nameBuilder;
        /// <summary>
        /// The table-name fields hold the schema prefix joined to a table name, are set together by
        /// initialized, and stay null until that call.
        /// </summary>
        private string tblUsers;
        private string tblUserRoles;
        private string tblUserGroups;
        private string tblHierDesc;
        private string tblRepFieldDef;
        private string tblIcons;
        private string tblHierLev;
        private string tblRep;
        private string tblForms;
        private string tblUnits;
        private string tblResFormat;
        /// <summary>
        /// Guards initialized so that only the first call takes effect; later calls with a
        /// different schema, database type or connection string are ignored.
        /// </summary>
        private bool isInitialized;
        private IP_DOCTEMPLATE _ipDocTable;
        private static string cacheKey;
        #endregion
        #region Internal fields
        /// <summary>
        /// Stays empty until initialized stores the connection string it is given.
        /// </summary>
        private string _connectionstring = "";
        #endregion

        #region Class initialization and properties

        /// <summary>
        /// Stores only the name builder; the schema, the database type and the table names come
        /// later from initialized.
        /// </summary>
        public DataAccess(INameBuilder nameBuilder)
        {
            if (nameBuilder == null)
            {
                throw new ArgumentNullException("nameBuilder");
            }

            _nameBuilder = nameBuilder;
        }

        /// <summary>
        /// Static, so a single instance is shared across every DataAccess object; it is built
        /// lazily by NorneniaDesktoplinks.
        /// </summary>
        private static NORNENIA_DESKTOPLINKS desktopLinksCache = null;
        /// <summary>
        /// The first read builds the wrapper with a connection from ConfigurationFileManager, and
        /// that connection is disposed as soon as the using block ends; later reads return the
        /// cached object without touching the database.
        /// </summary>
        public static NORNENIA_DESKTOPLINKS NorneniaDesktoplinks
        {
            get
            {
                if (desktopLinksCache == null)
                {
                    using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        desktopLinksCache = new NORNENIA_DESKTOPLINKS(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_DESKTOPLINKS", conn);
                    }
                }
                return desktopLinksCache;
            }
        }

        /// <summary>
        /// Prefix for every table and procedure name, concatenated as given, so it has to carry its
        /// own separator.
        /// </summary>
        private string _schema;
        private DatabaseType _dbType;

        /// <summary>
        /// Names of document columns, filled once by initialized in a fixed order.
        /// </summary>
        private StringCollection _readOnlyDocColumns;

        /// <summary>
        /// Runs its body only once per instance. Example: with schema "S." the fields become
        /// "S.NORNENIA_USERS", "S.HIERARCHY_DESC" and so on, and later calls change nothing.
        /// </summary>
        public void initialized(string schema, DatabaseType dbType, string dbConnString)
        {
            if (!isInitialized)
            {
                _dbType = dbType;
                _connectionstring = dbConnString;
                // StringCollection.Add returns the index of the new entry, so CRUSER lands at 0
                // and LASTUPDATE, the fourteenth name added, at 13.
                _readOnlyDocColumns = new StringCollection();
                int index = _readOnlyDocColumns.Add("CRUSER");
                int indexCRDATE = _readOnlyDocColumns.Add("CRDATE");
                int indexCRUSERID = _readOnlyDocColumns.Add("CRUSERID");
                int indexCRGROUPID = _readOnlyDocColumns.Add("CRGROUPID");
                int indexUPROLEID = _readOnlyDocColumns.Add("UPROLEID");
                int indexARCHIVESERVERID = _readOnlyDocColumns.Add("ARCHIVESERVERID");
                _readOnlyDocColumns.Add("LREQUESTID");
                int indexDOCID = _readOnlyDocColumns.Add("DOCID");
                _readOnlyDocColumns.Add("LANGTYPE");
                _readOnlyDocColumns.Add("PROCUSER");
                int indexPAMDOCLOCKED = _readOnlyDocColumns.Add("PAMDOCLOCKED");
                int indexRETURNDATE = _readOnlyDocColumns.Add("RETURNDATE");
                _readOnlyDocColumns.Add("ERRORCODE");
                int idxLASTUPDATE = _readOnlyDocColumns.Add("LASTUPDATE");


                // No separator is inserted, so a schema of "S" without the dot would produce
                // "SHIERARCHY_DESC".
                _schema = schema;
                tblUsers = _schema + "NORNENIA_USERS";
                tblUserRoles = _schema + "NORNENIA_ROLES";
                tblUserGroups = _schema + "NORNENIA_GROUPS";
                tblHierDesc = _schema + "HIERARCHY_DESC";
                tblRepFieldDef = _schema + "REPFIELDDEF";
                tblIcons = _schema + "NORNENIA_ICONS";
                tblHierLev = _schema + "HIERLEV";
                tblRep = _schema + "REP";
                tblForms = _schema + "FORMS";
                tblUnits = _schema + "UNITS";
                tblResFormat = _schema + "RES_N_FORMAT";
                // Set last, after every table name has been assigned.
                isInitialized = true;
            }
        }
        #endregion

        #region Repository Access Methods

        /// <summary>
        /// Static pass-through to DBAccess.DBNullIfEmpty; whatever that helper returns for null or
        /// empty text is returned unchanged.
        /// </summary>
        public static object DBNullIfEmpty(string txt)
        {
            return DBAccess.DBNullIfEmpty(txt);
        }

        /// <summary>
        /// Returns all hierarchies
        /// </summary>
        /// <returns></returns>
        public static Hierarchies GetHierarchies(int hierarchyID = 0)
        {
            // A hierarchyID of 0 loads every hierarchy; any other value restricts the query to
            // that id. The result is filled in row order and keyed by hierarchy id.
            Hierarchies hierarchies = new Hierarchies();
            // Times the whole load and tags the measurement with the method name and the requested
            // id.
            using (new NorneniaStopWatch(HierarchyModule.SwLog, ForUnitTest.GetMethodName(), hierarchyID))
            {
                using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                {
                    using (NorneniaDBCommand command = connection.CreateCommand())
                    {
                        String squesry = string.Empty;
                        // The id is bound as a parameter, and only its placeholder is placed in
                        // the SQL text.
                        if (hierarchyID != 0)
                            squesry = "WHERE HD.HIERARCHYID = " + command.AddParameterIn("HIERARCHYID", DbType.Int32, hierarchyID) + " ";
                        String IS_NUMERIC_DEF = ConfigurationFileManager.IsMSSQL ? "SELECT 1" : "SELECT TO_NUMBER(1)";
                        // The readers below use column positions: 0 to 8 come from HD, 9 to 13
                        // from HL, 14 and 15 from R, and 16 and 17 from HD, so reordering the
                        // select list breaks them. The ORDER BY keeps each hierarchy's rows
                        // together, with higher LEVELIDs first. The inner join to HIERLEV drops
                        // hierarchies that have no levels. The outer join to REP keeps levels
                        // whose repository row is missing, and their columns 14 and 15 then come
                        // back empty.
                        command.CommandText = @"SELECT
																HD.HIERARCHYID,
																HD.HIERARCHYTYPE,
                                                                HD.HIERARCHYNAME,
																HD.DESCRIPTION,
																HD.TENANTID,
																HD.COMPONENTID,
																HD.COMPONENTKEY,
                                                                HD.SITETYPE,
                                                                HD.STATUS,
																HL.LEVELID,
																HL.IDFFROMUPPERLEVEL,
																HL.REPOSITORYID,
																HL.FOREIGNID,
																HL.MREPOSITORYID,
                                                                r.COMPONENTID,
                                                                r.COMPONENTKEY,
                                                                HD.ARCHIVE,
                                                                HD.ARCHIVEID
															FROM
																" + ConfigurationFileManager.NorneniaDbSchemaDot + @"HIERARCHY_DESC HD
																JOIN " + ConfigurationFileManager.NorneniaDbSchemaDot + @"HIERLEV HL ON HD.HIERARCHYID = HL.HIERARCHYID LEFT OUTER JOIN
                                                                " + ConfigurationFileManager.NorneniaDbSchemaDot + @"REP R ON HL.REPOSITORYID = R.REPOSITORYID
                                                                " + squesry + @"
                                                            ORDER BY 
                                                                HD.HIERARCHYID, HL.LEVELID DESC";

                        using (System.Data.IDataReader dr = command.ExecuteReader())
                        {
                            // The state below carries across rows; it is reset or replaced
                            // whenever the hierarchy id changes.
                            int lastHierarchyID = 0;
                            int lastIDFFromUpperLevel = 0;
                            HierarchyLevel currentHierarchyLevel = null;
                            Hierarchy currentHierarchy = null;
                            HierarchyLevel currentHierarchyLevel2 = null;
                            // Holds the most recent object level of the current hierarchy, which
                            // becomes the parent after an IDFFROMUPPERLEVEL change.
                            HierarchyLevel diffIDFCurrentHierarchyLevel = null;

                            // These builders collect join text for one whole hierarchy, not one
                            // branch, so each object level's snapshot contains every object level
                            // read before it in that hierarchy.
                            StringBuilder currentInnerJoinTables = null;
                            StringBuilder currentLeftOuterJoinTables = null;
                            List<string> currentInnerJoinConditions = null;

                            while (dr.Read())
                            {
                                // Values are read by position, with 0 passed as the default.
                                int hierarchyid = DBAccess.ConvertValue<int>(dr, 0, 0);
                                int levelId = DBAccess.ConvertValue<int>(dr, 9, 0);
                                int idsFromUpperLevel = DBAccess.ConvertValue<int>(dr, 10, 0);
                                int repId = DBAccess.ConvertValue<int>(dr, 11, 0);
                                Repository repository = null;
                                // The repository is looked up only for rows that name one; rows
                                // with repId 0 create no level.
                                if (repId != 0)
                                {
                                    repository = HierarchyModule.RepositoryManager.GetRepository(repId, true);
                                }

                                // A change of id marks the start of a new hierarchy, so the
                                // previous one is finished before currentHierarchy is replaced.
                                if (hierarchyid != lastHierarchyID)
                                {
                                    lastIDFFromUpperLevel = 0;
                                    diffIDFCurrentHierarchyLevel = null;

                                    if (currentHierarchy != null)
                                    {
                                        // Finishing a hierarchy means refreshing its status,
                                        // applying its recursive conditions and, for ARCHIVE
                                        // hierarchies only, building the level paths from the
                                        // root. The same steps run again after the loop for the
                                        // last hierarchy.
                                        currentHierarchy.RefreshStatus();

                                        currentHierarchy.ApplyRecursiveConditions();
                                        if (currentHierarchy.HierarchyType == HierarchyCommon.HierarchyType.ARCHIVE)
                                        {
                                            currentHierarchy.BuildLevelPaths(currentHierarchy.RootHierarchyLevel, "", "");
                                        }

                                    }

                                    HierarchyCommon.HierarchyType hieraTypeEnum = HierarchyCommon.HierarchyType.NONE;
                                    // On a parse failure the row is skipped. lastHierarchyID is
                                    // not updated, so every further row of that hierarchy repeats
                                    // this check, logs again, and none of them is added.
                                    if (!Enum.TryParse(DBAccess.GetValue<string>(dr, 1, ""), out hieraTypeEnum))
                                    {
                                        log.Error(string.Format("Unknown hierarchy type in the database! (Hierarchy {0})!", hierarchyid));
                                        continue;
                                    }

                                    // Each property is read by its column position, following the
                                    // order of the select list above.
                                    currentHierarchy = new Hierarchy
                                    {
                                        HierarchyID = hierarchyid,
                                        ComponentID = DBAccess.GetValue<string>(dr, 5, ""),
                                        InternalID = DBAccess.GetValue<string>(dr, 6, ""),
                                        HierarchyDesc = DBAccess.GetValue<string>(dr, 3, ""),
                                        HierarchyName = DBAccess.GetValue<string>(dr, 2, ""),
                                        HierarchyType = hieraTypeEnum,
                                        SiteType = DBAccess.GetStringEnum<HierarchySiteType>(dr, 7, HierarchySiteType.DEFAULT),
                                        Status = (ComponentStatus)DBAccess.ConvertValue<int>(dr, 8, 0),
                                        TenantId = DBAccess.ConvertValue<int>(dr, 4, 0),
                                        Archive = DBAccess.GetValue<string>(dr, 16, ""),
                                        ArchiveId = DBAccess.ConvertValue<short>(dr, 17, Convert.ToInt16(0))
                                    };

                                    // The root level is the parent of the first rows read for this
                                    // hierarchy.
                                    currentHierarchy.RootHierarchyLevel = new HierarchyLevel(hierarchyid, hieraTypeEnum, currentHierarchy.ComponentID);

                                    currentHierarchyLevel = currentHierarchy.RootHierarchyLevel;

                                    // Because the rows are ordered by id, each hierarchy reaches
                                    // this Add only once.
                                    hierarchies.Add(hierarchyid, currentHierarchy);

                                    // Fresh builders ensure that join text never leaks from one
                                    // hierarchy into the next.
                                    currentInnerJoinTables = new StringBuilder();
                                    currentLeftOuterJoinTables = new StringBuilder();

                                    currentInnerJoinConditions = new List<string>();

                                    lastHierarchyID = hierarchyid;
                                }

                                // A hierarchy whose level rows all lack a repository is still
                                // returned, but with only its root.
                                if (repId != 0)
                                {
                                    // When IDFFROMUPPERLEVEL changes between rows, later levels
                                    // hang under the most recent object level instead of the
                                    // current parent. With 0 as the first value and a first row
                                    // whose value is not 0, no object level has been seen yet,
                                    // so the current parent is kept.
                                    if (lastIDFFromUpperLevel != idsFromUpperLevel)
                                    {
                                        // Example: rows with IDFFROMUPPERLEVEL values 0, 0 and 1,
                                        // where the first two are object levels A and B. A and B
                                        // both hang under the root, and the third row sees 0
                                        // change to 1 and takes B as its parent. The parent stays
                                        // B until the value changes again.
                                        currentHierarchyLevel = diffIDFCurrentHierarchyLevel ?? currentHierarchyLevel;
                                        lastIDFFromUpperLevel = idsFromUpperLevel;
                                    }
                                    // Depth is the parent's Level plus one. The alias is "L"
                                    // followed by the level id, so level 12 becomes "L12", and
                                    // every join fragment refers to the level by that alias.
                                    currentHierarchyLevel2 = new HierarchyLevel
                                    {
                                        HierarchyID = hierarchyid,
                                        HierarchyType = currentHierarchy.HierarchyType,
                                        LevelID = levelId,
                                        RepositoryID = repId,
                                        Repository = repository,
                                        MasterRepositoryID = DBAccess.ConvertValue<int>(dr, 13, 0),
                                        ParentLevel = currentHierarchyLevel,
                                        ParentLevelID = currentHierarchyLevel?.LevelID ?? 0,
                                        Level = (currentHierarchyLevel?.Level ?? 0) + 1,
                                        LevelName = "L" + levelId,
                                        ParentRepository = currentHierarchyLevel?.Repository,
                                        ForeignKeyID = DBAccess.ConvertValue<int>(dr, 12, 0),
                                        ComponentID = DBAccess.GetValue<string>(dr, 14, ""),
                                        InternalID = DBAccess.GetValue<string>(dr, 15, "")
                                    };

                                    if (currentHierarchyLevel2.LevelType == LevelType.OBJECT_LEVEL)
                                    {
                                        // Only deeper levels get a join keyword and a key
                                        // condition. The condition links the parent's first
                                        // primary key column to this level's foreign key, for
                                        // example " AND L3.ID = L5.PARENTID". Inserting it at
                                        // position 0 puts the newest condition first.
                                        if (currentHierarchyLevel2.Level > 1)
                                        {
                                            currentInnerJoinTables.Append(", INNER JOIN ");
                                            currentLeftOuterJoinTables.Append(", LEFT OUTER JOIN ");

                                            currentInnerJoinConditions.Insert(0, " AND " + currentHierarchyLevel2.ParentLevel.LevelName + "." + currentHierarchyLevel2.ParentLevel.Repository.FirstPrimaryKey.ColumnName + " = " + currentHierarchyLevel2.LevelName + "." + currentHierarchyLevel2.ForeignKey);
                                        }

                                        // Appends the table and its alias, so after two object
                                        // levels the inner-join text reads like "S.T1 L5, INNER
                                        // JOIN S.T2 L4".
                                        currentInnerJoinTables.Append(currentHierarchyLevel2.Repository.fullTableName);
                                        currentInnerJoinTables.Append(" ");
                                        currentInnerJoinTables.Append(currentHierarchyLevel2.LevelName);

                                        currentLeftOuterJoinTables.Append(currentHierarchyLevel2.Repository.fullTableName);
                                        currentLeftOuterJoinTables.Append(" ");
                                        currentLeftOuterJoinTables.Append(currentHierarchyLevel2.LevelName);

                                        // Snapshot strings are stored on the level, so later
                                        // appends to the builders do not change them. The inner
                                        // and left outer conditions receive the same text.
                                        currentHierarchyLevel2.InnerJoinTables = currentInnerJoinTables.ToString();
                                        currentHierarchyLevel2.LeftOuterJoinTables = currentLeftOuterJoinTables.ToString();
                                        currentHierarchyLevel2.InnerJoinCondition = currentHierarchyLevel2.LeftOuterJoinCondition = string.Join("", currentInnerJoinConditions);

                                        // Remembered so that a later IDFFROMUPPERLEVEL change can
                                        // make this level the parent.
                                        diffIDFCurrentHierarchyLevel = currentHierarchyLevel2;

                                        // Registered under its parent, keyed by LevelID.
                                        currentHierarchyLevel.ObjectLevels.Add(currentHierarchyLevel2.LevelID, new ObjectLevel(currentHierarchyLevel2));
                                    }
                                    else                                        // DocumentLevel - Folder or Document
                                    {
                                        // Document and folder levels reuse the join text of their
                                        // parent object level, except in COLLABORATION
                                        // hierarchies, where that text is left unset.
                                        if (currentHierarchy.HierarchyType != HierarchyCommon.HierarchyType.COLLABORATION)
                                        {
                                            currentHierarchyLevel2.InnerJoinTables = currentHierarchyLevel.InnerJoinTables;
                                            currentHierarchyLevel2.LeftOuterJoinTables = currentHierarchyLevel.LeftOuterJoinTables;
                                            currentHierarchyLevel2.InnerJoinCondition = currentHierarchyLevel2.LeftOuterJoinCondition = currentHierarchyLevel.InnerJoinCondition;
                                        }

                                        // Document levels are only ever added to a parent here;
                                        // they never become currentHierarchyLevel, so no level
                                        // hangs below them.
                                        currentHierarchyLevel.DocumentLevels.Add(currentHierarchyLevel2.LevelID, new DocumentLevel(currentHierarchyLevel2));
                                    }

                                    // Folder and document levels also receive document join text.
                                    // For level 7 this reads "JOIN <level table> L7 JOIN <desc
                                    // table> LD7 ON L7.DOCID = LD7.DOCID", and its condition
                                    // matches the foreign key against the alias built from
                                    // ParentLevelID.
                                    switch (currentHierarchyLevel2.LevelType)
                                    {
                                        case LevelType.FOLDER_LEVEL:
                                        case LevelType.DOCUMENT_LEVEL:
                                            currentHierarchyLevel2.DocInnerJoinTables =
                                                $"JOIN {currentHierarchyLevel2.FullTableName} L{currentHierarchyLevel2.LevelID} JOIN {currentHierarchyLevel2.Repository.fullDescTableName} LD{currentHierarchyLevel2.LevelID} ON L{currentHierarchyLevel2.LevelID}.DOCID = LD{currentHierarchyLevel2.LevelID}.DOCID ";
                                            currentHierarchyLevel2.DocInnerJoinCondition =
                                                $" AND {currentHierarchyLevel2.LevelName}.DOCID = L{currentHierarchyLevel2.LevelID}.DOCID AND L{currentHierarchyLevel2.LevelID}.{currentHierarchyLevel2.ForeignKey} = L{currentHierarchyLevel2.ParentLevelID}.{currentHierarchyLevel2.ForeignKey} ";
                                            break;
                                    }
                                }
                            }
                            // The loop finishes a hierarchy only when the next one starts, so the
                            // last hierarchy read is finished here.
                            if (currentHierarchy != null)
                            {
                                currentHierarchy.RefreshStatus();

                                currentHierarchy.ApplyRecursiveConditions();
                                if (currentHierarchy.HierarchyType == HierarchyCommon.HierarchyType.ARCHIVE)
                                {

                                    currentHierarchy.BuildLevelPaths(currentHierarchy.RootHierarchyLevel, "", "");
                                }
                            }
                        }
                    }
                }
            }

            return hierarchies;
        }

        public HierarchyCommon.HierarchyInfoList GetHierarchies(bool cache, int tenantId = 0, HierarchyCommon.HierarchyType hierarchyType = HierarchyCommon.HierarchyType.NONE, string componentID = null)
        {
            // Returns one record per result row, with no tree built.
            HierarchyCommon.HierarchyInfoList hierarchies = new HierarchyCommon.HierarchyInfoList();
            using (NorneniaDBConnection connection = DBConn)
            {
                using (NorneniaDBCommand command = connection.CreateCommand())
                {
                    var filters = new List<string>();
                    // Each filter is added only when it is set, and all filters are joined with
                    // AND. Example: tenantId 5 with type INFO gives " WHERE TENANTID = <p1> AND
                    // HIERARCHYTYPE = <p2>", while no filters give no WHERE at all.
                    if (tenantId != 0)
                        filters.Add("TENANTID = " + command.AddParameterIn("TENANTID", DbType.Int32, tenantId) + " ");
                    // The type is matched by its enum name as text, bound with a length of 50, and
                    // componentID with a length of 30.
                    if (hierarchyType != HierarchyCommon.HierarchyType.NONE)
                        filters.Add("HIERARCHYTYPE = " + command.AddParameterIn("HIERARCHYTYPE", DbType.AnsiString, hierarchyType.ToString(), 50) + " ");
                    if (!string.IsNullOrEmpty(componentID))
                        filters.Add("HD.COMPONENTID = " + command.AddParameterIn("COMPONENTID", DbType.AnsiString, componentID, 30) + " ");
                    var where = string.Join(" AND ", filters);
                    if (!string.IsNullOrEmpty(where))
                        where = " WHERE " + where;


                    command.CommandType = CommandType.Text;
                    command.CommandText = @"SELECT 
													HD.HIERARCHYID,
													HD.HIERARCHYNAME,
													HD.DESCRIPTION,
													HD.HIERARCHYTYPE,
													HD.TENANTID,
													HD.GLOBALSEARCH,
													HD.COMPONENTID,
													HD.COMPONENTKEY,
													HD.CFTINDEXED,
													HD.SITETYPE,
													HD.STATUS";

                    // With cache set, the query reads HIERARCHY_DESC alone and yields one row per
                    // hierarchy. Without it, repository columns and joins are added.
                    if (!cache)
                    {
                        command.CommandText += @",
                                                    r.REPOSITORYID,
													R2.REPOSITORYID AS REPOSITORYID1";
                    }

                    command.CommandText += @" FROM " + tblHierDesc + @" HD";

                    if (!cache)
                    {
                        // The LEFT JOIN to HIERLEV yields one row per level and keeps hierarchies
                        // that have no levels. R matches only non-FOLDER repositories and R2 only
                        // FOLDER ones, so on any row at most one of REPOSITORYID and REPOSITORYID1
                        // is set. Example: a hierarchy with folder repository 20 and document
                        // repository 21 returns two rows and two list entries, each carrying one
                        // of the ids.
                        command.CommandText += @" "
                          + "LEFT JOIN "
                          + ConfigurationFileManager.NorneniaDbSchemaDot + "HIERLEV HL"
                          + " ON(HD.HIERARCHYID = HL.HIERARCHYID)"
                          + " LEFT OUTER JOIN "
                          + ConfigurationFileManager.NorneniaDbSchemaDot + "REP R"
                          + " ON R.REPOSITORYID = HL.REPOSITORYID"
                          + " AND R.TYPE <> 'FOLDER'"
                          + " LEFT OUTER JOIN "
                          + ConfigurationFileManager.NorneniaDbSchemaDot + "REP R2"
                          + " ON R2.REPOSITORYID = HL.REPOSITORYID"
                          + " AND R2.TYPE = 'FOLDER'";
                    }

                    // Appended after the joins, so the filters apply to the joined rows.
                    command.CommandText += where;

                    using (IDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var h = new HierarchyCommon.HierarchyInfo();
                            // Columns are read by name here, so the order of the select list does
                            // not matter in this method.
                            h.hierarchyID = DBAccess.ConvertValue<int>(dr, "HIERARCHYID", 0);
                            h.hierarchyName = DBAccess.ConvertValue<string>(dr, "HIERARCHYNAME", "");
                            h.description = DBAccess.ConvertValue<string>(dr, "DESCRIPTION", "");
                            h.hierarchyType = DBAccess.GetStringEnum<HierarchyCommon.HierarchyType>(dr, "HIERARCHYTYPE", HierarchyCommon.HierarchyType.NONE);
                            h.tenantId = DBAccess.ConvertValue<int>(dr, "TENANTID", 0);
                            h.globalSearchAllowed = DBAccess.ConvertValue<bool>(dr, "GLOBALSEARCH", false);
                            h.componentID = DBAccess.ConvertValue<string>(dr, "COMPONENTID", "");
                            h.internalID = DBAccess.ConvertValue<string>(dr, "COMPONENTKEY", "");
                            h.indexForFulltext = (HierarchyCommon.HierarchyInfo.FtIndex)DBAccess.ConvertValue<int>(dr, "CFTINDEXED", 0);
                            h.siteType = DBAccess.GetStringEnum<HierarchySiteType>(dr, "SITETYPE", HierarchySiteType.DEFAULT);

                            // SPECIAL_SPACE hierarchies of type INFO are reported with tenant 0,
                            // whatever tenant is stored.
                            if (h.siteType == HierarchySiteType.SPECIAL_SPACE)
                            {
                                if (h.hierarchyType == HierarchyCommon.HierarchyType.INFO)
                                {
                                    h.tenantId = 0;
                                }
                            }
                            h.State = (ComponentStatus)DBAccess.ConvertValue<int>(dr, "STATUS", 0);

                            if (!cache)
                            {
                                // DOCUMENT_ONLY sets only the document id. Site types outside
                                // these branches, such as DEFAULT or SPECIAL_SPACE, leave both
                                // repository ids at their defaults.
                                if (h.siteType == HierarchySiteType.DOCUMENT_ONLY)
                                {
                                    // "REPOSITORYID1" is the alias of the second REPOSITORYID
                                    // column, which comes from R2, the FOLDER join. Plain
                                    // "REPOSITORYID" comes from R.
                                    h.DocumentRepositoryId = DBAccess.ConvertValue<int>(dr, "REPOSITORYID", 0);
                                }
                                else if(h.siteType == HierarchySiteType.URL_SPACE || h.siteType == HierarchySiteType.FULL_SPACE)
                                {
                                    h.FolderRepositoryId = DBAccess.ConvertValue<int>(dr, "REPOSITORYID1", 0);
                                    h.DocumentRepositoryId = DBAccess.ConvertValue<int>(dr, "REPOSITORYID", 0);
                                }
                                else if(h.siteType == HierarchySiteType.SHARED_SPACE)
                                {
                                    // SHARED_SPACE reads the columns as URL_SPACE and FULL_SPACE
                                    // do.
                                    h.FolderRepositoryId = DBAccess.ConvertValue<int>(dr, "REPOSITORYID1", 0);
                                    h.DocumentRepositoryId = DBAccess.ConvertValue<int>(dr, "REPOSITORYID", 0);
                                }
                            }

                            // One entry is added per row, so without cache a hierarchy can appear
                            // several times.
                            hierarchies.Add(h);
                        }
                    }
                }
            }

            return hierarchies;
        }
        #endregion

        public void FillTmpRepositoryFieldInfo(int repositoryID, bool reload = false)
        {
            // The refresh runs on every call when the module was loaded by NorneniaLoader or the
            // startup reinitialisation is configured. Otherwise it runs only for a specific
            // repository, where repositoryID is greater than 0, or when reload is requested. A
            // call with 0 and no reload does nothing in other cases.
            if (HierarchyModule.InitializedBy == HierarchyModule.ModuleInitializedBy.NorneniaLoader || ConfigurationFileManager.ReinitializeTempTablesOnStartup || repositoryID > 0 || reload)
            {
                // Times the refresh and tags the measurement with both arguments.
                using (new NorneniaStopWatch(HierarchyModule.SwLog, ForUnitTest.GetMethodName(), repositoryID, reload))
                {
                    // The module-wide lock lets only one refresh run at a time in this process.
                    lock (HierarchyModule.locker)
                    {
                        using (NorneniaDBConnection connection = DBConn)
                        {
                            using (System.Data.IDbTransaction transaction = connection.BeginTransaction())
                            {
                                using (NorneniaDBCommand command = connection.CreateCommand(transaction))
                                {
                                    command.CommandType = CommandType.StoredProcedure;
                                    // The procedure name uses _schema, so initialized must have
                                    // run before this call.
                                    command.CommandText = _schema + "NORNENIA_ARCHIVEEVENT.UPDATEPAMTFIELDS";

                                    // The id is passed as given, so a call allowed by the loader,
                                    // the configuration or reload sends 0.
                                    string repositoryIDParamName = command.AddParameterIn("REPID", DbType.Int32, repositoryID);
                                    // CommandTimeout is in seconds; this raises it to at least
                                    // 3600 and keeps any larger value already set.
                                    command.CommandTimeout = Math.Max(command.CommandTimeout, 3600);
                                    command.ExecuteNonQuery();
                                    // Commit runs only after the procedure returns; if
                                    // ExecuteNonQuery throws, Commit is skipped.
                                    transaction.Commit();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
