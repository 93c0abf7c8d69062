/*
 * Collects archive document EIDs for a hierarchy item, optionally walking down through its folder
 * levels. GetEids picks a starting point: every Folder and Workspace hierarchy when no URI is
 * given, a single document check when the URI carries an EID, otherwise the item's own level. For
 * each level it calls BuildLevelChain, which queries the child folder keys and the document IDs
 * for the current parent keys. The child keys it returns become the parent keys for the next
 * round. Every query in one pass shares a single command and its cleared parameter list, so
 * parameter order matters.
 */
using Nornenia;
using System;
using System.Collections.Generic;
using System.Data;
using wpcommon;
using workplace;
using System.Data.Common;
using Nornenia.API;
using HierarchyCommon;

namespace HierarchyModule
{
	public partial class HierarchyModule : MarshalByRefObject, IModuleModel
	{
		#region Search Item Datasource in Method Parameter
		internal partial class EidResolver
		{
			/// <summary>
			/// Returns EIDs under itemURI; with showChildren the search repeats level by level
			/// until a level yields no child keys or levelId drops below zero.
			/// </summary>
			public List<Nornenia.Archive.EID> GetEids(ItemURI itemURI, bool showChildren, bool useAccessBox)
			{
				// Without a URI, the results of one recursive call per Folder or Workspace
				// hierarchy are concatenated; other hierarchy types add nothing.
				if(itemURI == null)
				{
					List<Nornenia.Archive.EID> allEIDs = new List<Nornenia.Archive.EID>();

					Hierarchies hierarchies = hostModule.hierarchyManager.Hierarchies;
					foreach (Hierarchy h in hierarchies.Values)
					{
						if (h.HierarchyType == HierarchyCommon.HierarchyType.Folder || h.HierarchyType == HierarchyCommon.HierarchyType.Workspace)
						{
							Nornenia.API.ItemURI uri = new Nornenia.API.ItemURI(h.ID);
							var eids = GetEids(uri, showChildren, useAccessBox);
							allEIDs.AddRange(eids);
						}
					}
					return allEIDs;
				}
				var node = hostModule.GetHierarchyFull(itemURI.HierarchyID);
				var level = itemURI.Level;
				var pks = level.PrimaryKeys;

				int hierarchyId = itemURI.HierarchyID;
				int levelId;
				var allEids = new List<Nornenia.Archive.EID>();
				
				using (Nornenia.DB.DBAccess.NorneniaDBConnection dbConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection) {
					// A URI with an EID checks only that one document, and this path always passes
					// true for the access-box filter.
					if (itemURI != null && itemURI.HasEid) {
						return GetDocumentEids(dbConnection, itemURI, true);
					}
					levelId = level.LevelId;
					
					using (var dbCommand = dbConnection.CreateCommand(null)) {
						// An item without primary keys starts from the root folders, and those
						// keys are read without collecting documents. Otherwise the item's first
						// key is the single parent key, and documents directly under it are added
						// to allEids.
						List<object> childrenPrimaryKeys = pks.Count == 0
							? BuildRootQuery(dbCommand, node, ref levelId)
							: BuildFolderQuery(dbCommand, hierarchyId, ref levelId, useAccessBox, showChildren,
								pks.Count>0 ? pks[0].Value : null, ref allEids);
						// Without children only the documents found so far are returned; for a
						// root start this list is still empty.
						if (!showChildren)
							return allEids;
						// Each pass turns the parent keys of one level into those of the next. For
						// example, keys [42] at folder level 3 add the documents of 42 and return
						// the keys of 42's child folders, with levelId moved to the child level.
						while (childrenPrimaryKeys.Count > 0 && levelId >= 0) {
							childrenPrimaryKeys = BuildLevelChain(dbCommand, hierarchyId, ref levelId,
							useAccessBox, showChildren, childrenPrimaryKeys, ref allEids);
						}					
					}
				}
				return allEids;		
			}

			/// <summary>
			/// String types need an explicit length when a parameter is declared, so the callers
			/// pass DataLength or ForeignKeyMaxLength only for these four types.
			/// </summary>
			public bool IsStringDbType(System.Data.DbType type) {			
				return type==System.Data.DbType.String || 
				type==System.Data.DbType.StringFixedLength ||
				type==System.Data.DbType.AnsiString ||
				type==System.Data.DbType.AnsiStringFixedLength;
			}

			/// <summary>
			/// Reads the keys of every root-flagged row in the root's folder table and reports that
			/// folder level through levelIdout. A root without a folder level gives -1 and an empty
			/// list, so the loop in GetEids never runs.
			/// </summary>
			private List<object> BuildRootQuery(Nornenia.DB.DBAccess.NorneniaDBCommand dbCommand, Hierarchy h, ref int levelIdout)
			{
				dbCommand.Parameters.Clear();
				HierarchyLevel l = h.RootHierarchyLevel;


				if (l.HasFolderLevel) {
					dbCommand.CommandText = string.Format(
						@" select {0} from {1} where IsRoot = 1;",
						l.FolderLevel.PrimaryKeys[0].ColumnName, l.FolderLevel.FullTableName);					
					levelIdout = l.FolderLevel.LevelID;
				}
				else {
					levelIdout = -1;				
					return new List<object>();
				}

				List<object> values = new List<object>();
				using (IDataReader dr = dbCommand.ExecuteReader())
				{
					while (dr.Read()) {
						values.Add(dr.GetValue(0));
					}
				}
				return values;
			}

			/***
			 * Wenn einer der Werte in showChildren oder useAccessBox geändert wird,
			 * so muss auch die Funktion BuildLevelChain angepasst werden.
			 **/		
			private List<object> BuildFolderQuery(Nornenia.DB.DBAccess.NorneniaDBCommand dbCommand, int hierarchyId, ref int levelIdout, bool useAccessBox, bool showChildren, object commonParameter, ref List<Nornenia.Archive.EID> allEids)
			{
				// Wraps the single key into the list form BuildLevelChain iterates over.
				var commonParameterList = new List<object>();
				commonParameterList.Add(commonParameter);
				return BuildLevelChain(dbCommand, hierarchyId, ref levelIdout, useAccessBox, showChildren, commonParameterList, ref allEids);
			}

			/// <summary>
			/// Returns either an empty list or the URI's own EID. It is returned only if a row
			/// matches the parent key, the DOC_ID and the access-box expression.
			/// </summary>
			private List<Nornenia.Archive.EID> GetDocumentEids(Nornenia.DB.DBAccess.NorneniaDBConnection dbConnection, ItemURI itemURI, bool useAccessBox) {
				List<Nornenia.Archive.EID> allEids = new List<Nornenia.Archive.EID>();
				using (var dbCommand = dbConnection.CreateCommand(null)) {
					HierarchyLevel hierarchy = hostModule.GetHierarchyLevel(itemURI.HierarchyID, itemURI.LevelID);
					HierarchyLevel lvl = hierarchy.DocumentLevel;
					string tablename = hierarchy.DocumentLevel.FullTableName;
					string docidParameter = null;
					System.Data.DbType docidDatatype = lvl.PrimaryKeys[0].DbType;
					if (IsStringDbType(docidDatatype)) {
						// This parameter is added first, so it sits at index 0 for the
						// SetParamValue call below.
						docidParameter = dbCommand.AddParameterInType(hierarchy.PrimaryKeys[0].ColumnName,
									docidDatatype, hierarchy.PrimaryKeys[0].DataLength);
					} else {
						docidParameter = dbCommand.AddParameterInType(hierarchy.PrimaryKeys[0].ColumnName, docidDatatype);
					}
					// Building the string adds the DOC_ID parameter as the second parameter, with
					// its value set here and a length of 30.
					string sqlCmd = $@"SELECT {HierarchyCommon.HierarchyConsts.DOC_ID_COLUMN} FROM {tablename} 
				WHERE {lvl.ForeignKey}={docidParameter} {(useAccessBox ? " AND " + HierarchyModuleGlobal.buildAccessBoxExpression(lvl) : "")} AND {HierarchyCommon.HierarchyConsts.DOC_ID_COLUMN}={dbCommand.AddParameterIn(HierarchyCommon.HierarchyConsts.DOC_ID_COLUMN, System.Data.DbType.AnsiString, itemURI.Eid.DocID, 30)}";
					{

						dbCommand.CommandText = sqlCmd;
						dbCommand.SetParamValue(0, itemURI.PrimaryKeys[0].Value);
						string fileName = Nornenia.DB.DBAccess.ConvertValue<string>(dbCommand.ExecuteScalar(), "");
						// Only a non-empty DOC_ID result counts as found.
						if (!string.IsNullOrEmpty(fileName)) {
							// Add EID to allEids!
							allEids.Add(itemURI.Eid);
						}
					}
				}
				return allEids;
			}

			/// <summary>
			/// Queries child folder keys and document EIDs for each parent key at level levelIdout.
			/// It updates levelIdout to the level the returned keys belong to and appends documents
			/// to allEids.
			/// </summary>
			private List<object> BuildLevelChain(Nornenia.DB.DBAccess.NorneniaDBCommand dbCommand, int hierarchyId, ref int levelIdout,
				bool useAccessBox, bool showChildren, List<object> commonParameter, ref List<Nornenia.Archive.EID> allEids)
			{
				// A negative level means there is nothing to query, and the empty result ends the
				// caller's loop.
				if (levelIdout < 0)
				{
					return new List<object>(); // Kein Level UP mehr vorhanden (Es sind keine Nodes unter dem Root verfügbar).
				}
				HierarchyLevel currentHierarchyLevel = hostModule.GetHierarchyLevel(hierarchyId, levelIdout);
				var allChildrenNodes = new List<object>();
				var docTablename = currentHierarchyLevel.HasDocumentLevel
						? currentHierarchyLevel.DocumentLevel.FullTableName
						: null;

				string parameterName = null;
				// Clearing here lets the one parameter added below be index 0 for both the folder
				// query and the document query.
				dbCommand.Parameters.Clear();
				
				if (currentHierarchyLevel.HasFolderLevel && showChildren)
				{
					HierarchyLevel childHierarchyLevel = currentHierarchyLevel.FolderLevel;
					// levelIdout moves to the child level before the early returns. The unchanged
					// keys handed back by those returns are then processed again at the child
					// level.
					levelIdout = childHierarchyLevel.LevelID;
					/*
					* SELECT childlevel.PrimaryKey
					* FROM <childlevel.Tablename> WHERE
					* FROM <childlevel.Tablename> ForeignKey
					* = <currentlevel.parentKey(currenthierarchyLevel.PrimaryKey).value
					*/



					if (currentHierarchyLevel.IsRoot)
					{
						return commonParameter; // Shortcut der Aufwand für die zweifache Abfrage der Root-Node in der gleichen Anwendung sparen soll.
					}

					var childPKColumn = childHierarchyLevel.PrimaryKeys[0].ColumnName;
					var childTablename = childHierarchyLevel.FullTableName;
					var childForeignKey = childHierarchyLevel.ForeignKey;

					if (string.IsNullOrEmpty(childForeignKey))
					{
						return commonParameter; // No connection able with current Level.
					}

					System.Data.DbType childForeignKeyDataType = Nornenia.DB.DBAccess.GetDbType(childHierarchyLevel.ForeignKeyDataType);
					if (IsStringDbType(childForeignKeyDataType))
					{
						parameterName = dbCommand.AddParameterInType(childForeignKey, childForeignKeyDataType, childHierarchyLevel.ForeignKeyMaxLength);
					}
					else {
						parameterName = dbCommand.AddParameterInType(childForeignKey, childForeignKeyDataType);
					}

					string sqlCmd = string.Format(
						@" select {0} from {1} where ({2}={3}",
						childPKColumn, childTablename, childForeignKey, parameterName);
					// When a non-recursive level leads into a recursive one, rows whose next-level
					// foreign key is NULL are also selected.
					if (childHierarchyLevel.Recursive) //recursiver folder wert muss vererbt werden.
					{
						if (!currentHierarchyLevel.Recursive)
						{
							var nextForeignIdColumn = childHierarchyLevel.FolderLevel.ForeignKey;
							if (!string.IsNullOrEmpty(nextForeignIdColumn)) {
								sqlCmd += $" OR {nextForeignIdColumn} IS NULL";
							}
						}
					}
					sqlCmd += ")" + (useAccessBox ? $" AND {HierarchyModuleGlobal.buildAccessBoxExpression(childHierarchyLevel)}" : "") + " ;";

					dbCommand.CommandText = sqlCmd;
					// The command text stays fixed, and only the parameter value changes for each
					// parent key.
					foreach (var commonId in commonParameter)
					{
						dbCommand.SetParamValue(0, commonId);
						using (IDataReader dr = dbCommand.ExecuteReader())
						{
							while (dr.Read())
							{
								allChildrenNodes.Add(dr.GetValue(0));
							}
						}
					}
				}
				else // No Folder Hierarchy in current Hierarchy Level!
				{
					// With no folder level to descend into, no child keys are gathered, so the
					// caller's loop stops after this pass.
					levelIdout = 0;

					// The parameter takes the type of the current level's own key, because the
					// document query below compares the parent key against it.
					System.Data.DbType idDataType = currentHierarchyLevel.PrimaryKeys[0].DbType;
					if (IsStringDbType(idDataType))
					{
						parameterName = dbCommand.AddParameterInType(currentHierarchyLevel.PrimaryKeys[0].ColumnName, idDataType, currentHierarchyLevel.PrimaryKeys[0].DataLength);
					}
					else {				
						parameterName = dbCommand.AddParameterInType(currentHierarchyLevel.PrimaryKeys[0].ColumnName, idDataType);		
					}
				}

				//Adding Documents:
				if (!string.IsNullOrEmpty(docTablename)) {
					HierarchyLevel currentDocumentHierarchyLevel = currentHierarchyLevel.DocumentLevel;
					var sqlCmd = string.Format(@" select {0} from {1} where {2}={3} {4} ;",
						HierarchyCommon.HierarchyConsts.DOC_ID_COLUMN, docTablename, currentDocumentHierarchyLevel.ForeignKey, parameterName, useAccessBox ? $" AND {HierarchyModuleGlobal.buildAccessBoxExpression(currentDocumentHierarchyLevel)}" : "");
					// The archive unit ID is narrowed to short as the EID constructor takes it.
					short unitId = (short)currentDocumentHierarchyLevel.ArchiveUnitID;

					dbCommand.CommandText = sqlCmd;
					foreach (var commonId in commonParameter) {
						dbCommand.SetParamValue(0, commonId);
						using (IDataReader dr = dbCommand.ExecuteReader()) {
							while (dr.Read()) {
								string docId = dr.GetString(0);
								// Each EID uses the document level's repository archive ID, the
								// unit ID and the DOC_ID string read from the row.
								var eid = new Nornenia.Archive.EID(0, currentDocumentHierarchyLevel.Repository.archiveID, unitId, docId);
								allEids.Add(eid);
							}
						}
					}
				}		
				// Only the child folder keys are returned, because the documents have already been
				// added to allEids.
				return allChildrenNodes;
			}
		}
        #endregion
    }
}
