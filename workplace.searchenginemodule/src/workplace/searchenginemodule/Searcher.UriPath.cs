/*
 * Builds SQL fragments and their parameters for repository searches, and turns an item URI into a
 * readable path of names. BuildPermissionFilter and BuildSearchCondition both append to the
 * caller's shared CmdParameterInfo list, so the SQL they return is only usable together with that
 * list. ResolveUriToPath walks the URI's levels and reuses one command, rebuilding its SQL only
 * when the repository, where condition or foreign key changes. Each row is read through
 * ExecuteRowLookup, and GetParentLevel supplies the parent key that foreign-key levels need.
 * ColumnExists memoizes column checks in the module-wide search cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms.Search;
using Nornenia.Security;

using HierarchyModule;
using HierarchyCommon;

using workplace.server.docdeskmodule;

using wpcommon;

using App.Common;

namespace workplace.searchenginemodule
{
	/// <summary>
	/// Searcher.
	/// </summary>
	public partial class Searcher 
	{   
		/// <summary>
		/// Returns a composite format string and adds the session parameters to parameterInfoList
		/// as it goes. It picks one of three shapes: a non-ReadAll repository, a ReadAll repository
		/// using group ids in preprocessed search, or a plain ReadAll repository.
		/// </summary>
		private string BuildPermissionFilter(NorneniaUserId userId, ObjectACL objAcl, HierarchyLevel level, List<CmdParameterInfo> parameterInfoList)
		{
			// Returns before any parameter is added, so a skipped filter leaves parameterInfoList
			// untouched.
			if (!ShouldApplyAclFilter(level.Repository)) {
				return "";
			}
			
			StringBuilder filterExpression = new StringBuilder();

			string sessionGroupParam = StringDecoder.ReadString(10911);

			// DocumentAcl gets a suffixed parameter name. The same variable names the parameter
			// and fills placeholder {1} at the end, so the SQL and the parameter list stay in
			// step.
			if (objAcl is DocumentAcl) {						
				sessionGroupParam += StringDecoder.ReadString(14290);						
			}

			parameterInfoList.Add(new CmdParameterInfo(sessionGroupParam, FieldType.frReplSession, objAcl.RightId));
			parameterInfoList.Add(new CmdParameterInfo (StringDecoder.ReadString(3593), FieldType.frReplSession, userId.Value));

			if (level.Repository.SecurityMode != RepositorySecurityMode.ReadAll)
			{
				// Filters on the level's own table when the repository has an ACL id column and
				// uses RepositorySecurityACL mode; otherwise it uses the permission table alias.
				string aliasPermissionTableName = level.Repository.AclIdColumnExists && level.Repository.SecurityMode == RepositorySecurityMode.RepositorySecurityACL ? level.LevelName : level.PermissionTableAlias;
				string extraPermissionCondition = StringDecoder.ReadString(18212);
				string extraPermissionJoin = StringDecoder.ReadString(8821) + aliasPermissionTableName + StringDecoder.ReadString(18227);

				// With UseChildLevelId set, the condition is replaced and the join is emptied. The
				// final append in the else branch then adds only its closing fragment.
				if (level.Repository.ExtendedProperty.IsExtendedProperySet(RepExtendedPropertyKeys.UseChildLevelId, StringDecoder.ReadString(12503)))
				{
					extraPermissionCondition = StringDecoder.ReadString(8818) + aliasPermissionTableName + StringDecoder.ReadString(18268);
					extraPermissionJoin = "";
				}
			
				// In this branch the filter text is appended only when
				// UseAltDocumentTablePermission is also set. Otherwise the result is an empty
				// string, although the two session parameters above were already added.
				if (level.Repository.ExtendedProperty.IsExtendedProperySet(RepExtendedPropertyKeys.DocMgmtUseObjAcl, StringDecoder.ReadString(18291))) 
				{
					if (level.Repository.ExtendedProperty.IsExtendedProperySet(RepExtendedPropertyKeys.UseAltDocumentTablePermission, StringDecoder.ReadString(1070)))
					{								
						filterExpression.Append(extraPermissionCondition + string.Format(StringDecoder.ReadString(18322), ConfigurationFileManager.NorneniaDbSchemaDot));
						filterExpression.Append(StringDecoder.ReadString(18480));
						filterExpression.Append(StringDecoder.ReadString(4538));
					}											
				}
				else 
				{					
					// The world group parameter is added only here and in the preprocessed-search
					// branch, never for plain ReadAll.
					parameterInfoList.Add(new CmdParameterInfo(StringDecoder.ReadString(11357), FieldType.frReplSession, HierarchyModule.HierarchyModule.NorneniaWorldGroupId));

					filterExpression.Append(extraPermissionCondition + StringDecoder.ReadString(18696));

					filterExpression.Append(StringDecoder.ReadString(18747));								

					filterExpression.Append(StringDecoder.ReadString(18756) + ConfigurationFileManager.NorneniaDbSchemaDot + StringDecoder.ReadString(18863));
					filterExpression.Append(StringDecoder.ReadString(18924));
					filterExpression.Append(StringDecoder.ReadString(18979));
					filterExpression.Append(StringDecoder.ReadString(19157) + ConfigurationFileManager.NorneniaDbSchemaDot + StringDecoder.ReadString(19208));
					filterExpression.Append(StringDecoder.ReadString(19315));
					filterExpression.Append(StringDecoder.ReadString(19358));

					filterExpression.Append(StringDecoder.ReadString(19371) + extraPermissionJoin + StringDecoder.ReadString(4538));
				}
			}
			else if (level.Repository.ExtendedProperty.UseGroupIdInPreprocessedSearch)
			{
				// Exactly one custom column is used to join against the permission table, so more
				// than one is rejected before any SQL is built.
				if (level.Repository.PreprocessedPermStructure.CustomColumns.Count > 1)
				{
					throw new ApplicationException("The Repository contains mulitple custom columns "+
						"for preprocessed search. Only one is supported.");
				}

				string customColumn = level.Repository.PreprocessedPermStructure.CustomColumns[0];

				filterExpression.Append(level.LevelName + StringDecoder.ReadString(1052) + customColumn + StringDecoder.ReadString(19414));
				filterExpression.Append(customColumn + StringDecoder.ReadString(8790) +level.Repository.owner + StringDecoder.ReadString(1052));
				filterExpression.Append(level.Repository.permissionTableName + StringDecoder.ReadString(8803));
				filterExpression.Append(StringDecoder.ReadString(7824));
				filterExpression.Append(StringDecoder.ReadString(19439));

				parameterInfoList.Add(new CmdParameterInfo(StringDecoder.ReadString(11357), FieldType.frReplSession, HierarchyModule.HierarchyModule.NorneniaWorldGroupId));

				filterExpression.Append(StringDecoder.ReadString(19480));
				filterExpression.Append(StringDecoder.ReadString(19587) + ConfigurationFileManager.NorneniaDbSchemaDot + StringDecoder.ReadString(19638));
				filterExpression.Append(StringDecoder.ReadString(19743));

				filterExpression.Append(StringDecoder.ReadString(19756));
			}
			else 
			{
				// Plain ReadAll needs no world group parameter; two fragments qualified by the
				// permission table alias are enough.
				filterExpression.Append(level.PermissionTableAlias + StringDecoder.ReadString(19795));
				filterExpression.Append(level.PermissionTableAlias + StringDecoder.ReadString(19848));
			}			

			// Every fragment above may contain {0}, which becomes the database parameter prefix,
			// and {1}, which becomes the session group parameter name.
			return String.Format(filterExpression.ToString(), DBUtility.ParameterPrefix, sessionGroupParam );
		}

		private bool ColumnExists(string TableName, string alias, string columnName)
		{
			// The key joins table, alias and column with a fixed separator, so each triple gets
			// its own cache entry.
			string key = TableName + StringDecoder.ReadString(715) + alias + StringDecoder.ReadString(715) + columnName;

			if (SearchEngineModule.searchCache.existsColumn.Contains(key)) 
				return Convert.ToBoolean(SearchEngineModule.searchCache.existsColumn[key]);

			// The database is checked once per key; the stored result answers all later calls for
			// the same triple.
			bool result = Utilities.CheckTableColumn(TableName + "." + alias, columnName);
			SearchEngineModule.searchCache.existsColumn[key] = result;

			return result;
		}

		/// <summary>
		/// Lets the form field generate its SQL and its own Param list. List-element levels pass
		/// true as the last argument.
		/// </summary>
		private string BuildSearchCondition(IFormSearchField formField, string where_condition, FieldType fieldType, List<CmdParameterInfo> parameterInfoList, LevelType type = LevelType.ltTreeElement)
		{			
			var paramList   = new List<Param>();
			var filterWhere = formField.MakeSqlCondition(where_condition, fieldType, ConfigurationFileManager.NorneniaDbType, ref paramList , type == LevelType.ltListElement ? true : false);

			// A parameter is added only when no existing entry has the same full name, so a
			// duplicate name keeps the first value already in the list. New entries take this
			// call's fieldType.
			foreach(var param in paramList)				
			{
				var found = false;
				foreach(var p in parameterInfoList)
				{
					if (p.FullParameterName ==  param.Name)
					{
						found = true;
						break;
					}
				}
				
				if (!found)
				{
					parameterInfoList.Add(
						new CmdParameterInfo (param.Name, fieldType, param.Value)); 
				}
			}

			return filterWhere;
		}

		/// <summary>
		/// Marks the four string DbTypes whose parameters carry a maximum length. Callers use it to
		/// choose the AddParameterIn overload that takes a length.
		/// </summary>
		public bool TypeHasLength(System.Data.DbType dbType)
		{	
			switch (dbType)
			{
				case System.Data.DbType.String:
				case System.Data.DbType.StringFixedLength:
				case System.Data.DbType.AnsiString:
				case System.Data.DbType.AnsiStringFixedLength:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns the path and a flag that is true once any looked-up row reports a link. The text
		/// from ReadString(19887) starts the path and is also written before each name appended
		/// later.
		/// </summary>
		public (string name, bool isLink) ResolveUriToPath (Nornenia.API.ItemURI itemUri, bool includeDocName)
		{
			StringBuilder sb = new StringBuilder(StringDecoder.ReadString(19887), 260);
						
			bool isLink = false;

			var hcService = HierarchyModule.HierarchyModule.GetServices();
			var hierarchy = hcService.GetHierarchy(itemUri.HierarchyID);

			using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
			{
				int fromHierarchyLevel = 0;
				ItemURI shareItem = null;

				// A share is resolved through its element link, and a missing link throws
				// ArgumentException. A shared document returns at once without any level walk.
				if (itemUri.IsShare)
				{
					ElementLink link = DocDeskModule.Instance.FindElementLink(itemUri.ShareId, conn);
					if (link == null)
					{
						throw new System.ArgumentException(
							string.Format("Failed to find share id '{0}' of itemUri (ShareID) '{1}'",
							itemUri.ShareId, itemUri));
					}

					if (link.LinkItemType == Nornenia.Archive.API.LinkItemType.litDocument)
					{
						sb.Append("[Document]");
						if (includeDocName)
							sb.Append(StringDecoder.ReadString(19887) + link.Name);
						return (sb.ToString(), isLink);
					}

					sb.Append("[SharedFolder]");
					sb.Append(link.Name);

					// The walk starts after the levels already covered by the shared folder's own
					// URL. For example, a share URL with 2 levels and an item with 4 levels looks
					// up only levels 2 and 3.
					shareItem = new ItemURI(link.Url);
					fromHierarchyLevel = shareItem.GetLevelCount();
				}
				else
					sb.Append(hierarchy.hierarchyName);

				using (NorneniaDBCommand cmd = conn.CreateCommand(null))
				using (NorneniaDBCommand linkCmd = itemUri.HasLink ? conn.CreateCommand(null) : null)
				{					
					int hierarchyId = itemUri.HierarchyID;
					// Starting at -1 means the first level never matches the cached state, so its
					// query is always built.
					int repositoryId = -1;
					string whereCondition = null;
					string foreignKey = null;

					HierarchyLevel hLevel = null;

					for (int i = itemUri.GetLevelCount(), j = fromHierarchyLevel; j < i; j++)
					{
						ItemURI.HierarchyLevel uriLevel = itemUri.Hierarchy.Levels[j];
						ItemURI linkedItemUri = null;

						bool isLinkLevel = uriLevel.IsLink;

						// A link level must point to an existing row in the link table. The count
						// query is built once, and later link levels only rebind @linkid.
						if (isLinkLevel)
						{
							var linkEntry = uriLevel.TryGetLinkEntry();
							if (linkEntry == null)
								throw new System.ApplicationException(
									string.Format("Failed to find the link item for uri '{0}': level '{1}'",
									itemUri, uriLevel.ToString()));


							if (String.IsNullOrEmpty(linkCmd.CommandText))
							{
								linkCmd.CommandText = string.Format(@"Select count(*) from {0}.PAMLINK Where linkid = {1}", 
									ConfigurationFileManager.NorneniaDbSchema, linkCmd.AddParameterIn("@linkid", System.Data.DbType.Int32, linkEntry.LinkId));
							}
							else
								linkCmd.SetParamValue("@linkid", linkEntry.LinkId);

							int count = DBAccess.ConvertValue<int>(linkCmd.ExecuteScalar());
							if (count == 0)
							{
								throw new System.ApplicationException(
									string.Format("Failed to find the link item for uri '{0}': level '{1}'",
									itemUri, uriLevel.ToString()));
							}

							// Lookups switch to the linked hierarchy and its target level.
							// Resetting repositoryId forces the check below to rebuild the query
							// for this level.
							hierarchyId = linkEntry.HierarchyId;
							repositoryId = -1;
							uriLevel = linkEntry.Hierarchy.Level;


							linkedItemUri = linkEntry.GetLinkItemUri();	// if item is a link, syntheties its URI
																// to get access to its key fields in subsequent code.
						}
						else
							linkedItemUri = itemUri;

						HierarchyLevel newHLevel = hcService.GetHierarchyLevel(hierarchyId, uriLevel.LevelId);

						hLevel = newHLevel;

						// The SQL is rebuilt only when repository, where condition or foreign key
						// differ from the previous level. Otherwise the command is reused with new
						// values, which works because its parameters are named after the key
						// columns.
						if (repositoryId != hLevel.RepositoryID || whereCondition != hLevel.WhereCondition ||
							foreignKey != hLevel.ForeignKey)
						{
							repositoryId = hLevel.RepositoryID;
							whereCondition = hLevel.WhereCondition;
							foreignKey = hLevel.ForeignKey;

							cmd.Parameters.Clear();

							StringBuilder query = new StringBuilder();
							// Selects the level-name column from t0. Rows flagged in rdeleted are
							// excluded when that column exists.
							query.AppendFormat("select t0.{1} from {0} t0 Where  {2}",
								hLevel.FullTableName,
								hLevel.LevelName,
								hLevel.Repository.DeletedColumnExists ? "t0.rdeleted = 0" : StringDecoder.ReadString(20316));

							// Key values are taken by position from the URI level, so their order
							// must match hLevel.PrimaryKeys. String keys are bound with the
							// field's data length.
							for (int kindex = 0; kindex < hLevel.PrimaryKeys.Count; kindex++)
							{
								RepositoryField field = hLevel.PrimaryKeys[kindex];
								query.AppendFormat(" {0} t0.{1} = {2}",
									kindex == 0 ? StringDecoder.ReadString(8818) : StringDecoder.ReadString(8821),
									field.ColumnName,
									field.IsStringDbType ?
										cmd.AddParameterIn(field.ColumnName, field.DbType, 
										uriLevel.PrimaryKeys[kindex].Value, field.DataLength) :
										cmd.AddParameterIn(field.ColumnName, field.DbType, 
										uriLevel.PrimaryKeys[kindex].Value));
							}

							// A child level is also restricted to rows whose foreign key equals
							// the first primary key of its parent level.
							if (!String.IsNullOrEmpty(foreignKey))
							{
								ItemURI.HierarchyLevel parentLevel =
									GetParentLevel(linkedItemUri, isLinkLevel, j);

								//Specific DBMS need to pass explicitly datatype in that case DataType are-use.
								var glbDBType = DBAccess.GetDbType(hLevel.ForeignKeyDataType);

								query.AppendFormat(" And t0.{0} = {1}",
									foreignKey,
									TypeHasLength(glbDBType) ?
									cmd.AddParameterIn(foreignKey, glbDBType, 
									parentLevel.PrimaryKeys[0].Value, hLevel.ForeignKeyMaxLength) :
									cmd.AddParameterIn(foreignKey, glbDBType, 
									parentLevel.PrimaryKeys[0].Value));
							}

							if (!String.IsNullOrEmpty(whereCondition))
							{
								query.Append(StringDecoder.ReadString(8821));
								query.Append(whereCondition);
							}                            

							cmd.CommandText = query.ToString();
						}
						else
						{
							// This is the same query shape as before, so only the key and
							// foreign-key values are rebound.
							for (int kindex = 0; kindex < hLevel.PrimaryKeys.Count; kindex++)
							{
								RepositoryField field = hLevel.PrimaryKeys[kindex];
								cmd.SetParamValue(field.ColumnName, uriLevel.PrimaryKeys[kindex].Value);
							}

							if (!String.IsNullOrEmpty(foreignKey))
							{
								ItemURI.HierarchyLevel parentLevel =
									GetParentLevel(linkedItemUri, isLinkLevel, j );

								cmd.SetParamValue(foreignKey, parentLevel.PrimaryKeys[0].Value);
							}
						}

						// A missing row (null) or an empty name stops the whole resolution with an
						// ApplicationException.
						string name = ExecuteRowLookup(cmd, ref isLink );

						if (String.IsNullOrEmpty(name))
							throw new System.ApplicationException(string.Format("Failed to query the " +
								"name of ItemURI '{0}' from repository '{1}'", itemUri, hLevel.RepositoryID));

						sb.Append(StringDecoder.ReadString(19887) + name);
					}

					// The document description is appended only on request and only for URIs with
					// an Eid. A linked item is read through its linked URI and hierarchy.
					if (includeDocName && itemUri.HasEid)
					{
						ItemURI uri = itemUri;
						if (itemUri.HasLink)
						{
							uri = itemUri.GetLinkedItemUri();
							hierarchyId = uri.HierarchyID;
						}


						var hLevel2 = hcService.GetHierarchyLevel(hierarchyId, uri.LevelID);
						{
							// The level command is reused for this lookup, so its parameters are
							// cleared before new ones are added.
							cmd.Parameters.Clear();

							// Full-text hierarchies read the description straight from FDCONTENT.
							// Other hierarchies join the description and main tables on the
							// document level's foreign key and read the first matching undeleted
							// description tag value. DocID is bound as AnsiString with length 30.
							if (hierarchy.hierarchyType == HierarchyType.htFTS)
							{
								cmd.FormatCommandText("select FDCONTENT from {0} Where DOCID = {1}",
									hLevel2.DocumentLevel.Repository.fullDescTableName,
									cmd.AddParameterIn(@"DocumentID", System.Data.DbType.AnsiString, itemUri.Eid.DocID, 30));
							}
							else
							{
								var foreignKeyType = DBAccess.GetDbType(hLevel2.DocumentLevel.ForeignKeyDataType);

								ItemURI.HierarchyLevel parentLevel2 = uri.Level;
								string foreignKeyC = hLevel2.DocumentLevel.ForeignKey;

								cmd.FormatCommandText("select t2.rptvalue from {0} t1, {1} t2 Where t1.DOCID = {2} And "+
									"t1.{3} = t2.{3} And t2.pamtag like 'PQDOCDESCRIPTION.TDOCDESCRIPTION.DCONT0%' and t2.pamdel = 0",
									hLevel2.DocumentLevel.Repository.fullDescTableName,
									hLevel2.DocumentLevel.Repository.fullTableName,
									cmd.AddParameterIn(@"DocumentID", System.Data.DbType.AnsiString, itemUri.Eid.DocID, 30),
									foreignKeyC,
									TypeHasLength(foreignKeyType) ?
										cmd.AddParameterIn(foreignKeyC, foreignKeyType, 
											parentLevel2.PrimaryKeys[0].Value, 
											hLevel2.DocumentLevel.ForeignKeyMaxLength) :
										cmd.AddParameterIn(foreignKeyC, foreignKeyType, 
											parentLevel2.PrimaryKeys[0].Value)
								);
							}
						}

						string name = ExecuteRowLookup(cmd, ref isLink );

						if (String.IsNullOrEmpty(name))
							throw new System.ApplicationException(string.Format("Failed to query the " +
								"document description of ItemURI '{0}' with EID '{1}'", itemUri, uri.Eid));

						sb.Append(StringDecoder.ReadString(19887) + name);
					}
				}
			}

			return (sb.ToString(), isLink);
		}

		/// <summary>
		/// Reads at most one row and returns null when there is none. A database null in the first
		/// column becomes an empty string.
		/// </summary>
		private string ExecuteRowLookup(NorneniaDBCommand cmd, ref bool isLink )
		{
			using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
			{
				if (reader.Read())
				{
					string name = DBAccess.ConvertValue<string>(reader, 0, "");
					// isLink is set only when a second column holds a value above zero. It is
					// never cleared, so once true it stays true for the rest of ResolveUriToPath.
					var linked = reader.FieldCount > 1 && DBAccess.ConvertValue<int>(reader, 1, 0) > 0;
					if (linked)
					{
						isLink = true;
					}
					return name;
				}
			}

			return null;
		}

        /// <summary>
        /// For a link level the parent is the second-to-last level of the link's URI; otherwise it
        /// is level j - 1 of the given URI. A parent that is itself a link is replaced by its
        /// target's level, so its key belongs to the real parent row.
        /// </summary>
        private ItemURI.HierarchyLevel GetParentLevel(ItemURI itemUri, bool isLinkLevel, int j )
        {
            ItemURI.HierarchyLevel parentLevel = isLinkLevel ?
                itemUri.Hierarchy.Levels[itemUri.Hierarchy.LevelCount - 2] :
                itemUri.Hierarchy.Levels[j - 1];

            ItemURI.LinkLevel parentLinkEntry = parentLevel.TryGetLinkEntry();
            if (parentLinkEntry != null)
                parentLevel = parentLinkEntry.GetLinkItemUri().Level;
            return parentLevel;
        }
    }
}
