/*
 * Supports importing hierarchy definitions: it inserts or updates hierarchy level rows, maps
 * exported objects to their database keys by internal id, reads component ids, and works out which
 * repositories, hierarchies and workflows need a refresh after an import. Methods that take a
 * connection and transaction run inside the caller's unit of work, so the caller commits or rolls
 * back. The others open their own connection from ConfigurationFileManager and build table names
 * from the instance field _schema or from the configured schema prefix. ImportHierarchyLevel must
 * run its lookup first, because the key it finds decides between insert and update.
 */
using HierarchyCommon;
using Nornenia;
using Nornenia.API.Loader;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using workplace.AccessControlCommon;
using wpcommon;

namespace HierarchyModule
{
    public partial class DataAccess : IDocTemplatesDataAccess
    {
        #region Hierarchy 
        #region HierarchyLevel

        /// <summary>
        /// Writes every column of the level row identified by hierarchyLevel.LevelID and returns
        /// the affected row count from the update command, so LevelID must already hold the stored
        /// key. ImportHierarchyLevel sets it before calling.
        /// </summary>
        private int UpdateHierarchyLevel(DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema,
            HierarchyLevel hierarchyLevel)
        {
            Dictionary<string, object> dbValues = new Dictionary<string, object>();
            {
                dbValues.Add(Model.Columns.HIERARCHYID, hierarchyLevel.HierarchyID);
                // A zero parent, foreign key or classified column id is written as NULL rather
                // than 0. For example, ParentLevelID 0 stores NULL and ParentLevelID 12 stores 12.
                if (hierarchyLevel.ParentLevelID == 0) dbValues.Add(Model.Columns.PARENTLEVELID, null);
                else dbValues.Add(Model.Columns.PARENTLEVELID, hierarchyLevel.ParentLevelID);
                dbValues.Add(Model.Columns.REPOSITORYID, hierarchyLevel.RepositoryID);
                if (hierarchyLevel.ForeignKeyID == 0) dbValues.Add(Model.Columns.FOREIGNKEYID, null);
                else dbValues.Add(Model.Columns.FOREIGNKEYID, hierarchyLevel.ForeignKeyID);
                if (hierarchyLevel.ClassifiedColumnID == 0) dbValues.Add(Model.Columns.CLASSIFIEDCOLUMNID, null);
                else dbValues.Add(Model.Columns.CLASSIFIEDCOLUMNID, hierarchyLevel.ClassifiedColumnID);
                // OBJECTLEVEL is written as the constant 1 whatever the incoming object holds.
                dbValues.Add(Model.Columns.OBJECTLEVEL, 1);
                dbValues.Add(Model.Columns.INTERNALID, hierarchyLevel.InternalID);
                dbValues.Add(Model.Columns.COMPONENTID, hierarchyLevel.ComponentID);
            }

            Dictionary<string, object> condValues = new Dictionary<string, object>();
            // The only update condition is LEVELID, so exactly the row with that key is changed.
            condValues.Add(Model.Columns.LEVELID, hierarchyLevel.LevelID);
            using (DBCommandBuilderLogger.Update cmd = con.CreateUpdateLogger(trans,
                       string.Format(Model.Level.TABLENAME, schema), dbValues, condValues))
            {
                return cmd.Execute();
            }
        }

        /// <summary>
        /// Upserts a level by its natural key, the pair (HierarchyID, InternalID), so importing the
        /// same level twice updates the existing row instead of adding a second one.
        /// </summary>
        public void ImportHierarchyLevel(DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema,
            HierarchyLevel hierarchyLevel)
        {
            // Selects the stored LEVELID for the hierarchy and internal id pair, with both values
            // passed as parameters.
            const string selHierLevel =
                "SELECT {0} FROM {1} WHERE {2} = @HierarchyID AND {3} = @InternalId";
            Dictionary<string, object> condValues4SelHierLevel = null;
            int elm = 0;

            string select = string.Format(selHierLevel, Model.Columns.LEVELID, string.Format(Model.Level.TABLENAME, schema),
                Model.Columns.HIERARCHYID, Model.Columns.INTERNALID);

            condValues4SelHierLevel = new Dictionary<string, object> {
                { Model.Columns.HIERARCHYID, hierarchyLevel.HierarchyID},
                { Model.Columns.INTERNALID, hierarchyLevel.InternalID}
                };

            using (var reader = DBAccess.NorneniaDBCommandBuilder.SelectCommand(
                con, trans,
                select, condValues4SelHierLevel
                ))
            {
                // ExecuteScalar returns null when no row matches, and elm then stays 0.
                object val = reader.ExecuteScalar();
                if (val != null)
                {
                    elm = Convert.ToInt32(val);
                }
            }
            // A result of 0, whether from no row or from a stored key of 0, is treated as a new
            // level and goes to InsertHierarchyLevel.
            if (elm == 0)
            {
                // new
                int ins = this.InsertHierarchyLevel(con, trans, schema, hierarchyLevel);

            }
            else
            {
                // update
                hierarchyLevel.LevelID = elm;

                // The found key is copied into hierarchyLevel.LevelID above so that the update
                // targets the existing row; the caller's object keeps that key afterwards.
                int up = this.UpdateHierarchyLevel(con, trans, schema, hierarchyLevel);
            }

        }

        /// <summary>
        /// Deletes rows from HEX_THEHIERLEVEL for the hierarchies of one component, inside the
        /// caller's transaction.
        /// </summary>
        public void RemoveOldHierarchyLevels(DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema, string componentID)
        {
            using (var cmd = con.CreateCommandLogger(trans: trans))
            {
                // The table names are filled into positions {0}, {1} and {2}. The filter uses the
                // rowid pseudo-column of HEX_PAMDMSCHEMA rows that join to HEX_THEHIER on
                // HIERARCHYID and carry the given COMPONENTID. It also requires
                // HEX_THEHIERLEVEL.HIERARCHYID to be non-null. The component id is bound as an
                // ANSI string parameter of size 30.
                cmd.CommandText = string.Format(@"DELETE FROM {0}
                WHERE {1}.rowid IN (
SELECT {1}.rowid 
FROM {1}
INNER JOIN {2} ON {1}.{3} = {2}.{3}
WHERE {2}.{4} = {5} 
	AND {0}.{3} IS NOT NULL
)", schema + ".HEX_THEHIERLEVEL", schema + ".HEX_PAMDMSCHEMA", schema + ".HEX_THEHIER", Columns.HIERARCHYID, Columns.COMPONENTID, cmd.AddParameterIn("ComponentID", DbType.AnsiString, componentID, 30));
                // The number of deleted rows is not returned to the caller.
                var countRowsAffected = cmd.ExecuteNonQuery();
            }
        }
        #endregion HierarchyLevel
        #region RepositoryField and Repository
        /// <summary>
        /// método que retorna el primary key de un objeto según su internalid
        /// </summary>
        public int? GetObjectIDByInternalID(DBAccess.DBConnectionLogger con, IDbTransaction trans, string schema,
            DependentObject depObject)
        {
            // Each template selects a key column by internal id. Repository fields and rule
            // permissions also join to the repository table, because their internal id only
            // identifies them within a repository.
            string selRepository =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selRepositoryField =
                @"
SELECT [FIELDID] FROM [{0}].[{1}] 
INNER JOIN {2}.[HEX_THEREPOSITORY]
ON [{2}].[HEX_THEREPOSITORY].REPOSITORYID ={0}.[{1}].[REPOSITORYID] 
WHERE {0}.[{1}].[INTERNALID] = @InternalId AND [{2}].[HEX_THEREPOSITORY].INTERNALID = @repInternalId 
";
            string selRepositoryFieldOr =
                @"SELECT {1}.{2}  FROM {1} 
INNER JOIN {0}.{3} ON {0}.{3}.{8} = {1}.{8} 
WHERE {1}.{4} = @InternalId AND {0}.{3}.{5} = @repInternalId";
            string selHierarchy =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selHierarchyLevel =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selSearchForm =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selTenant =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selUserGroup =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selUser =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selWSRFUser =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selACL =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selRulePermMSSQL =
                @"
SELECT [{0}].[{1}].[RULEPERMISSIONID] FROM [{0}].[{1}] 


INNER JOIN {0}.{7} 
ON {0}.{7}.{9} = {0}.{1}.{9}
WHERE {0}.{1}.[INTERNALID] = @InternalId AND {0}.{7}.[REPOSITORYID] = @repInternalId 
";
            string selRulePermOR =
                @"SELECT {1}.{2}  FROM {1} 
INNER JOIN {0}.{6} ON {0}.{6}.{9} = {1}.{9} 
INNER JOIN {0}.{7} ON {0}.{7}.{9} =  {0}.{6}.{9}
WHERE {1}.{4} = @InternalId AND {0}.{7}.{5} = @repInternalId";
            string selInboxFilter =
                "SELECT {0} FROM {1} WHERE {2} = @InternalId";
            string selQuery = null;

            // The query is chosen by comparing the object's FullName with a type's full name.
            // Level, object level and document level share one template. Users are matched by
            // literal type-name strings instead of typeof.
            if (depObject.FullName == typeof(Repository).FullName)
            {
                selQuery = selRepository;
            }
            else if (depObject.FullName == typeof(RepositoryField).FullName)
            {
                if (con.IsMSSQL)
                {
                    selQuery = selRepositoryField;
                }
                else // oracle
                {
                    selQuery = selRepositoryFieldOr;
                }
            }
            else if (depObject.FullName == typeof(Hierarchy).FullName)
            {
                selQuery = selHierarchy;
            }
            else if (depObject.FullName == typeof(HierarchyLevel).FullName)
            {
                selQuery = selHierarchyLevel;
            }
            else if (depObject.FullName == typeof(ObjectLevel).FullName)
            {
                selQuery = selHierarchyLevel;
            }
            else if (depObject.FullName == typeof(DocumentLevel).FullName)
            {
                selQuery = selHierarchyLevel;
            }
            else if (depObject.FullName == typeof(SearchBoxCommon.ResultFormat3).FullName)
            {
                // Result formats have no query, so the lookup is skipped and the method returns
                // null.
                selQuery = null;
            }
            else if (depObject.FullName == typeof(SearchBoxCommon.SearchForm).FullName)
            {
                selQuery = selSearchForm;
            }
            else if (depObject.FullName == typeof(workplace.AccessControlCommon.Tenant).FullName)
            {
                selQuery = selTenant;
            }
            else if (depObject.FullName == typeof(workplace.AccessControlCommon.UserGroup).FullName ||
                     depObject.FullName == typeof(workplace.AccessControlCommon.Nornenia4Group).FullName)
            {
                selQuery = selUserGroup;
            }
            else if (depObject.FullName == "workplace.AccessControlCommon.WeWorkflowUser")
            {
                selQuery = selUser;
            }
            else if (depObject.FullName == "workplace.AccessControlCommon.WSRFUser")
            {
                selQuery = selWSRFUser;
            }
            else if (depObject.FullName == typeof(workplace.AccessControlCommon.ACL).FullName)
            {
                selQuery = selACL;
            }
            else if (depObject.FullName == typeof(workplace.AccessControlCommon.RulePermission).FullName)
            {
                if (con.IsMSSQL)
                {
                    selQuery = selRulePermMSSQL;
                }
                else // oracle
                {
                    selQuery = selRulePermOR;
                }
            }
            else if (depObject.FullName == typeof(Nornenia.API.Inbox.InboxFilter).FullName)
            {
                selQuery = selInboxFilter;
            }

            // When no branch matched, selQuery stays null and the method returns null, the same
            // result as when nothing is found.
            if (selQuery != null)
            {
                using (var cmd = con.CreateCommand(trans))
                {
                    cmd.CommandText = string.Format(
                        selQuery, schema,
                        cmd.AddParameterIn("InternalId", DbType.AnsiString, depObject.InternalID, 100)
                    );
                    var retVal = cmd.ExecuteScalar();
                    // A missing row gives null and a NULL column gives DBNull. Both fall through
                    // to return null, so callers cannot tell "no row" from "no value".
                    if (retVal is object && retVal != System.DBNull.Value)
                    {
                        int objectID = Convert.ToInt32(retVal);
                        return objectID;
                    }
                }
            }

            return null;
        }
        #endregion RepositoryField
        #endregion Hierarchy

        /// <summary>
        /// Opens its own connection and reads COMPONENTID from every HEX_THEHIER row, without a
        /// transaction.
        /// </summary>
        public List<string> GetComponentIDList()
        {
            List<string> retVal = new List<string>();

            string sel = string.Format("SELECT {0} FROM {1}", Model.Columns.COMPONENTID, _schema + ".HEX_THEHIER");
            using (var cnn2 = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd2 = DBAccess.NorneniaDBCommandBuilder.SelectCommand(cnn2, null, sel, null))
            {
                using (var reader2 = cmd2.ExecuteReader())
                {
                    while (reader2.Read())
                    {
                        // A NULL component id becomes "", which the next check then drops.
                        string comID = reader2.IsDBNull(reader2.GetOrdinal(Model.Columns.COMPONENTID)) ? "" : Convert.ToString(reader2[Model.Columns.COMPONENTID]);

                        // Values that are empty or whitespace-only are skipped. Other values are
                        // added untrimmed, and duplicates are kept, one entry per hierarchy row.
                        if (comID.Trim() != "")
                        {
                            retVal.Add(comID);
                        }
                    }
                    reader2.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns ComponentID 
        /// </summary>
	    public string GetComponentIdByHierarchyId(int hierarchyId)
        {
            string retVal = "";

            // The integer hierarchyId is formatted straight into the statement text. {1} is the
            // COMPONENTID column name.
            string sel = string.Format(
@"
SELECT th.{1} FROM {0}.HEX_THEHIER th
WHERE th.HIERARCHYID = {2}
", _schema, Columns.COMPONENTID, hierarchyId);
            using (var cnn2 = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd2 = DBAccess.NorneniaDBCommandBuilder.SelectCommand(cnn2, null, sel, null))
            {
                // The caller must pass an existing hierarchy id. With no matching row
                // ExecuteScalar yields null and ToString throws NullReferenceException, while a
                // NULL COMPONENTID yields DBNull, whose ToString gives "".
                retVal = cmd2.ExecuteScalar().ToString();
            }
            return retVal;
        }
        /// <summary>
        /// Turns a string into a value for a large text column. A null or empty string becomes
        /// DBNull, and some Oracle values are padded as shown below.
        /// </summary>
        internal static object PrepareClobValue(NorneniaDBConnection con, string value)
        {
            if (string.IsNullOrEmpty(value))
                return System.DBNull.Value;
            // Padding is applied only on Oracle, and only to lengths above 2000 and below 4000.
            // Lengths of exactly 2000 or exactly 4000 pass through unchanged.
            if (ConfigurationFileManager.NorneniaDbType.IsOracle() && value.Length > 2000)
            {
                if (value.Length < 4000)
                {

                    Logger.Log.Debug("DataAccess.DBNullIfEmpty only appending spaces because trailing white-spaces are trimmed resulting in an empty fields");
                    // The padding always brings the text plus spaces to 4001 characters before the
                    // newline is counted. For example, a 3000-character value gets 1001 spaces,
                    // plus the newline between text and spaces, so the result is 4001 characters
                    // plus the length of Environment.NewLine.
                    int spacesToAdd = 4001 - value.Length;
                    value = value + Environment.NewLine + new string(' ', spacesToAdd);
                }
            }

            return value;
        }

        public void ClearRulePermissionValues(int tableId, string sqlcolumnName)
        {
            // The column name is placed into the SQL text unquoted, so it must be a single
            // identifier: a letter or underscore first, then letters, digits, underscores, $ or #.
            // Null or anything else throws ArgumentException before any connection opens.
            if (sqlcolumnName == null || !Regex.IsMatch(sqlcolumnName, @"^[A-Za-z_][A-Za-z0-9_$#]*$"))
                throw new ArgumentException("Invalid column name", nameof(sqlcolumnName));

            using (var cnn2 = DBConn)
            using (var cmd2 = cnn2.CreateCommand(null))
            {
                // The update has no WHERE clause, so it sets the named column to NULL on every row
                // of HEX_PAMDMSCHEMA.
                cmd2.CommandText =
                    string.Format("UPDATE {0} SET {1} = NULL",
                    this._schema + ".HEX_PAMDMSCHEMA",
                    sqlcolumnName);
                int countModif2 = cmd2.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns a dictionary of containing, the key is the service name to call by reflection, and the value is the list of ids to 
        /// refresh.
        /// </summary>
        public Dictionary<string, List<int>> GetObjectListToRefreshAfterImport(
            List<int> repFieldIDs,
            List<int> repIDs,
            List<int> hierLevelIDs,
            List<int> hierIDs,
            List<int> workflowIDs)
        {
            // All three keys are created up front, so callers always get RefreshRepository,
            // RefreshHierarchy and RefreshWorkflow entries, each possibly empty. Later code
            // indexes these keys directly.
            Dictionary<string, List<int>> idLists = new Dictionary<string, List<int>>();
            idLists.Add("RefreshRepository", new List<int>());
            idLists.Add("RefreshHierarchy", new List<int>());
            idLists.Add("RefreshWorkflow", new List<int>());
            string sel;
            Dictionary<string, object> condValuesB = null;


            // For a repository id, finds the ids of other repositories with the same
            // REPOSITORYNAME and excludes the id itself. This query only produces
            // RefreshRepository rows.
            sel = string.Format(
$@"
SELECT DISTINCT REPOSITORYID,'RefreshRepository' as TYPE
	FROM {this._schema}.HEX_THEREPOSITORY
	INNER JOIN
	(
	  SELECT REPOSITORYNAME 
	  FROM {this._schema}.HEX_THEREPOSITORY
	  WHERE REPOSITORYID = @REPOSITORYID
	) b
	ON b.REPOSITORYNAME = {this._schema}.HEX_THEREPOSITORY.REPOSITORYNAME
	WHERE {this._schema}.HEX_THEREPOSITORY.REPOSITORYID <> @REPOSITORYID
");
            // The command is built once with a placeholder value of 0. Each loop pass only rebinds
            // REPOSITORYID through SetParamValue, so the SQL text is not rebuilt per id.
            condValuesB = new Dictionary<string, object>
                {
                    {Model.Columns.REPOSITORYID,0}
                };
            using (var cnn2 = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd2 = DBAccess.NorneniaDBCommandBuilder.SelectCommand(cnn2, null, sel, condValuesB))
            {
                // For example, if ids 5 and 9 both have name "A", passing repIDs [5] adds 9 but
                // not 5. Passing [5, 9] adds 9 and then 5.
                foreach (int repID in repIDs)
                {
                    cmd2.SetParamValue(Model.Columns.REPOSITORYID, repID);
                    using (var reader2 = cmd2.ExecuteReader())
                    {
                        while (reader2.Read())
                        {
                            string refreshCall = Convert.ToString(reader2["TYPE"]);
                            // Each case adds the id only if it is not already in that list, so
                            // every list holds distinct ids in first-seen order. Only the
                            // RefreshRepository case can match this query's output.
                            switch (refreshCall)
                            {
                                case "RefreshRepository":
                                    if (!idLists[refreshCall].Contains(Convert.ToInt32(reader2["REPOSITORYID"])))
                                    {
                                        idLists[refreshCall].Add(Convert.ToInt32(reader2["REPOSITORYID"]));
                                    }
                                    break;

                                case "RefreshHierarchy":
                                    if (!idLists[refreshCall].Contains(Convert.ToInt32(reader2["REPOSITORYID"])))
                                    {
                                        idLists[refreshCall].Add(Convert.ToInt32(reader2["REPOSITORYID"]));
                                    }
                                    break;

                                case "RefreshWorkflow":
                                    if (!idLists[refreshCall].Contains(Convert.ToInt32(reader2["REPOSITORYID"])))
                                    {
                                        idLists[refreshCall].Add(Convert.ToInt32(reader2["REPOSITORYID"]));
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // For a repository field id, the query finds the repository that owns the field. It
            // then returns every repository sharing that repository's name, plus every hierarchy
            // built on any of those repositories. In a UNION the result columns take their names
            // from the first SELECT, so hierarchy ids are also read through the REPOSITORYID
            // column.
            sel = string.Format(
$@"
  SELECT DISTINCT REPOSITORYID,'RefreshRepository' as TYPE
  FROM {this._schema}.HEX_THEREPOSITORY
  WHERE REPOSITORYID IN
  (
  SELECT D.REPOSITORYID FROM {this._schema}.HEX_THEREPOSITORY D
  INNER JOIN
  (
	SELECT c.REPOSITORYNAME,c.REPOSITORYID
  FROM {this._schema}.HEX_THEREPOSITORY C
  INNER JOIN
  (
	SELECT a.REPOSITORYNAME 
	FROM {this._schema}.HEX_THEREPOSITORY A
	INNER JOIN
	(
	  SELECT THEREPOSITORYID 
	  FROM {this._schema}.HEX_THERFIELD
	  WHERE FIELDID = @FIELDID
	) B
	ON A.REPOSITORYID = B.THEREPOSITORYID
  ) x
  ON C.REPOSITORYNAME = x.REPOSITORYNAME
  )y
  ON D.REPOSITORYNAME = y.REPOSITORYNAME
  )
UNION
SELECT DISTINCT HIERARCHYID,'RefreshHierarchy' as TYPE
  FROM {this._schema}.HEX_THEHIER
  WHERE REPOSITORYID IN
  (
  SELECT D.REPOSITORYID FROM {this._schema}.HEX_THEREPOSITORY D
  INNER JOIN
  (
	SELECT c.REPOSITORYNAME,c.REPOSITORYID
  FROM {this._schema}.HEX_THEREPOSITORY C
  INNER JOIN
  (
	SELECT a.REPOSITORYNAME 
	FROM {this._schema}.HEX_THEREPOSITORY A
	INNER JOIN
	(
	  SELECT THEREPOSITORYID 
	  FROM {this._schema}.HEX_THERFIELD
	  WHERE FIELDID = @FIELDID
	) B
	ON A.REPOSITORYID = B.THEREPOSITORYID
  ) x
  ON C.REPOSITORYNAME = x.REPOSITORYNAME
  )y
  ON D.REPOSITORYNAME = y.REPOSITORYNAME
  )
");
            // Same pattern as the repository query: the command is built with FIELDID 0 and then
            // rebound for each field id.
            condValuesB = new Dictionary<string, object> {
                    { Model.Columns.FIELDID,0 },

				};
            using (var cnn2 = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd2 = DBAccess.NorneniaDBCommandBuilder.SelectCommand(cnn2, null, sel, condValuesB))
            {
                foreach (int repFieldID in repFieldIDs)
                {
                    cmd2.SetParamValue(Model.Columns.FIELDID, repFieldID);
                    using (var reader2 = cmd2.ExecuteReader())
                    {
                        while (reader2.Read())
                        {
                            string refreshCall = Convert.ToString(reader2["TYPE"]);
                            // The key check skips any TYPE value that has no list. Otherwise each
                            // id is added once, to the list named by TYPE.
                            if (idLists.ContainsKey(refreshCall) && !idLists[refreshCall].Contains(Convert.ToInt32(reader2["REPOSITORYID"])))
                            {
                                idLists[refreshCall].Add(Convert.ToInt32(reader2["REPOSITORYID"]));
                            }
                        }
                    }
                }
            }


            // Same expansion as the field query, but it starts from the repository that owns a
            // level definition in HEX_THERLVLDEF, matched by LEVELID.
            sel = string.Format(
$@"
SELECT DISTINCT REPOSITORYID,'RefreshRepository' as TYPE
  FROM {this._schema}.HEX_THEREPOSITORY
  WHERE REPOSITORYID IN
  (
  SELECT D.REPOSITORYID FROM {this._schema}.HEX_THEREPOSITORY D
  INNER JOIN
  (
	SELECT c.REPOSITORYNAME,c.REPOSITORYID
  FROM {this._schema}.HEX_THEREPOSITORY C
  INNER JOIN
  (
	SELECT a.REPOSITORYNAME 
	FROM {this._schema}.HEX_THEREPOSITORY A
	INNER JOIN
	(
	  SELECT THEREPOSITORYID 
	  FROM {this._schema}.HEX_THERLVLDEF
	  WHERE LEVELID = @LEVELID
	) B
	ON A.REPOSITORYID = B.THEREPOSITORYID
  ) x
  ON C.REPOSITORYNAME = x.REPOSITORYNAME
  )y
  ON D.REPOSITORYNAME = y.REPOSITORYNAME
  )
UNION
SELECT DISTINCT HIERARCHYID,'RefreshHierarchy' as TYPE
  FROM {this._schema}.HEX_THEHIER
  WHERE REPOSITORYID IN
  (
  SELECT D.REPOSITORYID FROM {this._schema}.HEX_THEREPOSITORY D
  INNER JOIN
  (
	SELECT c.REPOSITORYNAME,c.REPOSITORYID
  FROM {this._schema}.HEX_THEREPOSITORY C
  INNER JOIN
  (
	SELECT a.REPOSITORYNAME 
	FROM {this._schema}.HEX_THEREPOSITORY A
	INNER JOIN
	(
	  SELECT THEREPOSITORYID 
	  FROM {this._schema}.HEX_THERLVLDEF
	  WHERE LEVELID = @LEVELID
	) B
	ON A.REPOSITORYID = B.THEREPOSITORYID
  ) x
  ON C.REPOSITORYNAME = x.REPOSITORYNAME
  )y
  ON D.REPOSITORYNAME = y.REPOSITORYNAME
  )
");
            condValuesB = new Dictionary<string, object>
                {
                    { Model.Columns.LEVELID,0 },
                };
            using (var cnn2 = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd2 = DBAccess.NorneniaDBCommandBuilder.SelectCommand(cnn2, null, sel, condValuesB))
            {
                foreach (int lvlID in hierLevelIDs)
                {
                    cmd2.SetParamValue(Model.Columns.LEVELID, lvlID);
                    using (var reader2 = cmd2.ExecuteReader())
                    {
                        while (reader2.Read())
                        {
                            string refreshCall = Convert.ToString(reader2["TYPE"]);
                            // This loop indexes idLists without a key check. That works because
                            // the query above only returns the two TYPE values the dictionary was
                            // created with.
                            if (!idLists[refreshCall].Contains(Convert.ToInt32(reader2["REPOSITORYID"])))
                            {
                                idLists[refreshCall].Add(Convert.ToInt32(reader2["REPOSITORYID"]));
                            }
                        }
                    }
                }
            }

            // Hierarchy and workflow ids from the caller need no lookup. They are merged into
            // their lists with the same rule that each id appears once.
            foreach (int hid in hierIDs)
            {
                if (!idLists["RefreshHierarchy"].Contains(hid)) idLists["RefreshHierarchy"].Add(hid);
            }
            foreach (int wid in workflowIDs)
            {
                if (!idLists["RefreshWorkflow"].Contains(wid)) idLists["RefreshWorkflow"].Add(wid);
            }

            return idLists;
        }

        public void FillTmpAllTabColumns(string schema, string owner, string tableName, NorneniaDBConnection connection = null, IDbTransaction transaction = null, bool reload = false)
        {
            // The temporary table is refilled only when the module was started by the loader, when
            // the configuration asks for it on startup, or when the caller passes reload. In all
            // other cases the method does nothing.
            if (HierarchyModule.InitializedBy == HierarchyModule.ModuleInitializedBy.NorneniaLoader ||
                ConfigurationFileManager.ReinitializeTempTablesOnStartup || reload)
            {
                using (new NorneniaStopWatch(HierarchyModule.SwLog, nameof(FillTmpAllTabColumns), new object[] { schema, owner, tableName, reload }))
                {
                    // The shared module lock allows only one refill at a time within this process.
                    lock (HierarchyModule.locker)
                    {
                        bool haveConnection = connection != null;
                        // With a caller-supplied connection, the work runs on the caller's
                        // connection and transaction. Without one, the method creates its own
                        // context from the configured connection.
                        using (var context =
                                haveConnection ?
                                DBContext.CreateExternalDBContext(connection, transaction) :
                                                    DBContext.CreateOwnDBContext(ConfigurationFileManager.NorneniaDbConnection, true))
                        {
                            int updated = 0;
                            string c = @"{0}.HEX_SPTMPALLTABC";
                            string sp = string.Format(c, schema);

                            // The stored procedure HEX_SPTMPALLTABC in the given schema receives
                            // the owner and table name. An empty owner or table name is passed
                            // through DBNullIfEmpty.
                            using (var cmdUpd = context.Connection.CreateProc(context.Transaction, sp,
                                        new Dictionary<string, object>
                                        {
                                            {"vowner", DBNullIfEmpty(owner)},
                                            {"vtable_name", DBNullIfEmpty(tableName)},
                                        }))
                            {
                                updated = cmdUpd.Execute();
                            }
                            // Commit is called on the context in both branches, including when the
                            // caller supplied the connection and transaction.
                            context.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id of the group named NORNENIAWorld, or 0 when no such group exists.
        /// </summary>
        public static int GetNorneniaWorldGroupId()
        {
            using (var cnn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd = cnn.CreateCommand(null))
            {
                // The group name NORNENIAWorld is passed as a parameter, and the table name uses
                // the configured schema prefix rather than _schema.
                string c = "SELECT {0} FROM {1} WHERE {2} = {3}";
                var newAdGroupsSql = string.Format(
                    c,
                    Columns.USERGROUPID,
                    $@"{ConfigurationFileManager.NorneniaDbSchemaDot}HEX_THEUSERGROUP",
                    Columns.GROUPNAME, cmd.AddParameterIn("VGROUPNAME", DbType.String, "NORNENIAWorld"));

                cmd.CommandText = newAdGroupsSql;
                var retValEx = cmd.ExecuteScalar();
                // When no row matches, ExecuteScalar returns null and the method returns 0 below.
                if (retValEx != null)
                {
                    return Convert.ToInt32(retValEx);
                }
            }
            return 0;
        }

        public static int GetFolderObjectTypeId()
        {
            using (var cnn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            using (var cmd = cnn.CreateCommand(null))
            {
                // Looks up the object-type key whose name is FOLDER, with the name bound as a
                // parameter.
                var selectFolderObjectType = string.Format(
                    $"SELECT {Columns.OBJUNID} FROM {ConfigurationFileManager.NorneniaDbSchemaDot}HEX_THEOBJTYPE WHERE {Columns.OBJUNNAME} = {cmd.AddParameterIn("VOBJUNNAME", DbType.String, "FOLDER")}"
                    );

                cmd.CommandText = selectFolderObjectType;
                var retVal = cmd.ExecuteScalar();
                if (retVal != null)
                {
                    return Convert.ToInt32(retVal);
                }
                else
                {
                    // Unlike the group lookup, which returns 0, a missing FOLDER type throws
                    // ApplicationException.
                    throw new System.ApplicationException("Cannot add a FOLDER document - the object type FOLDER was not found");
                }
            }
        }

        /// <summary>
        /// Sets LASTINDEXTIME for the hierarchy hid within the caller's transaction and returns the
        /// affected row count. The count is 0 when no hierarchy has that id.
        /// </summary>
        public int UpdateLastIndexTime(DBAccess.NorneniaDBConnection con, IDbTransaction trans, string schema, int hid, DateTime lastIndexTime)
        {
            Dictionary<string, object> dbValues = new Dictionary<string, object>();
            {
                dbValues.Add(Model.Columns.LASTINDEXTIME, lastIndexTime);
            }

            Dictionary<string, object> condValues = new Dictionary<string, object>();
            condValues.Add(Model.Columns.HIERARCHYID, hid);

            using (NorneniaDBCommandBuilder.Update cmd = con.CreateUpdate(trans,
                       string.Format(Model.Hierarchy.TABLENAME, schema), dbValues, condValues))
            {
                return cmd.Execute();
            }
        }
    }
}
