/*
 * Builds the SQL text for document searches in a folder hierarchy, along with the ORDER BY
 * fragments and sort maps used with it. BuildDocumentQuery gets level restrictions from
 * BuildSearchCriteria and FROM text from BuildSearchQuery. It then adds select columns, an
 * optimizer hint, parent-key or root conditions and counting clauses, joining each condition
 * through GetClauseConnector. BuildSortClause walks the level chain and hands per-level ordering
 * to BuildLevelColumnList, while BuildOrderByExpression yields a document-level ordering. Each
 * sort builder also fills a dictionary from sorted column key to direction, and GetDocumentContent
 * forwards to a fuller overload with default arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using log4net;
using SearchBoxCommon;
using HierarchyModule;
using HierarchyCommon;

using Nornenia.Forms;
using Nornenia.Common;
using Nornenia.API;
using wpcommon;

using Nornenia.Archive.API;

using System.Data.Common;
using Nornenia.API.Result;
using App.Common;

namespace workplace.searchenginemodule
{
	public partial class Searcher

	{
		/// <summary>
		/// Returns the assembled statement and passes the FROM text out through FromClause. If
		/// BuildSearchCriteria reports a restricting-level error, it returns early with a string
		/// made from the repository table name and the level name. In that case FromClause stays
		/// empty and both select-list dictionaries stay null.
		/// </summary>
		private string BuildDocumentQuery( Repository currentRepository
			, HierarchyLevel searchLevel
			, RepositoryFieldList finalSelectList
			, HierarchyLevel resultLevel
			, out string FromClause
			, string repositoryPrefix
			, string finalFromClause
			, string finalWhereClause
			, string isObjectLinkCondition
			, string searchRestriction
			, string finalOrderBy
			, string objectLinkRestriction
			, bool hasPriorPrimaryKeyRestriction
			, HierarchyLevel strongestRestrictingLevel
			, bool checkRestrictingLevels
			, string selectTopNRows
			, bool isPatternSearch
			, bool selectFullRows
			, bool restrictToCurrentLevel
			, HierarchyLevel lastParentLevel
            , List<CmdParameterInfo> cmdParameterInfoList
			, bool isCountingObjects
			, out Dictionary<string,SQLFieldInfo> otherFinalSelectList
			, out Dictionary< string, SQLFieldInfo > ancestorOtherFinalSelectList
			, out bool isMaxRestrictingLevelError
			)
		{
			FromClause = "";
			string selectColumns = "";
			string SQLString = "";
			string orderBy = null;
			string fromText = null;
			ancestorOtherFinalSelectList = null;
			otherFinalSelectList = null;

			// Every folder level of the current hierarchy is fetched so that BuildSearchCriteria
			// can weigh the search level against the others.
			HierarchyLevelList alllevels = HierarchyModule.HierarchyModule.GetServices().GetAllFolderHierarchyLevels( Hierarchy.HierarchyID, null, null );


			string uCond = "";
			string allList = "";

			isMaxRestrictingLevelError = false;
			// uCond is later appended to the FROM clause for pattern searches, and allList becomes
			// a condition when counting pattern results. The call may also add entries to
			// cmdParameterInfoList, which the caller binds to the statement.
			BuildSearchCriteria(    MaxRestrictedFolderLevel
												, searchLevel
												, alllevels
												, out uCond
												, out allList
                                                , cmdParameterInfoList
												, out isMaxRestrictingLevelError );

			if ( isMaxRestrictingLevelError )
			{
				SQLString = StringDecoder.ReadString(12931) + currentRepository.fullTableName + StringDecoder.ReadString(8818) + searchLevel.LevelName + StringDecoder.ReadString(12960);
				return SQLString;
			}


			// The order-by text returned here is appended to the select columns. The two
			// select-list dictionaries go straight back to the caller, and fromText is filled by
			// reference.
			int selLevelCounter = BuildSearchQuery ( currentRepository, out orderBy, out otherFinalSelectList, out ancestorOtherFinalSelectList,
											 searchLevel, searchLevel, false, -1, false, ref fromText, false, true
										   );

			// With dataset results, a fixed prefix goes in front of the FROM text. Otherwise the
			// FROM text is used as is.
			FromClause = (UseDataSetResult ? StringDecoder.ReadString(12987) : "") + fromText;

			string hint;

			// The non-short-circuit `|` evaluates both operands. Full rows are selected unless
			// this is a pattern search that does not ask for full rows. That case selects only the
			// search level's first primary-key column.
			if ( !isPatternSearch | selectFullRows )
			{
				if ( UseDataSetResult )
				{
					string keyColumn = StringDecoder.ReadString(12996) + searchLevel.LevelName + StringDecoder.ReadString(1052)
						+ ((AbstractRepositoryField)((HierarchyLevelInfo)searchLevel).Repository.FirstPrimaryKey).ColumnName + StringDecoder.ReadString(13007);
					// The item URI column joins the current URL (with one substring replaced), the
					// level delimiter, the search level's ID and the qualified key column, so each
					// row carries its own item reference.
					selectColumns = StringDecoder.ReadString(926)
						+ ItemURI.Url.Replace( StringDecoder.ReadString(926), StringDecoder.ReadString(8758) ) + ItemURI.LevelDelimiter + ((HierarchyLevelInfo)searchLevel).LevelID.ToString() + StringDecoder.ReadString(13044) + keyColumn + StringDecoder.ReadString(13055);
				}
				selectColumns += orderBy;
			}
			else
			{
				selectColumns = searchLevel.LevelName + StringDecoder.ReadString(1052) + ((AbstractRepositoryField)((HierarchyLevelInfo)searchLevel).Repository.FirstPrimaryKey).ColumnName;
			}

			if ( isPatternSearch )
			{
				finalFromClause += uCond;
			}

			// The hint comes from the current repository. It is replaced by the last parent
			// level's hint only when that parent's repository sets OverrideAncestorHint, and a
			// null lastParentLevel keeps the current hint.
			hint = currentRepository.ExtendedProperty.OracleHint;
			if ( lastParentLevel != null )
			{
				if ( ((HierarchyLevelInfo)lastParentLevel).Repository.ExtendedProperty.OverrideAncestorHint )
				{
					hint = ((HierarchyLevelInfo)lastParentLevel).Repository.ExtendedProperty.OracleHint;
				}
			}

			SQLString = StringDecoder.ReadString(8775) + hint + selectColumns + StringDecoder.ReadString(8790) + repositoryPrefix + finalFromClause;

			// The caller's WHERE text is added only for counting pattern searches, and only when
			// it is non-empty.
			if ( isCountingObjects & isPatternSearch )
			{
				SQLString += finalWhereClause == "" ? "" : StringDecoder.ReadString(8714) + finalWhereClause;
			}

			SQLString += StringDecoder.ReadString(13072);

			// When the item is not the root and has a primary key, one condition is appended per
			// foreign key of the search level. Without a prior primary-key restriction, the
			// level's ForeignKey column is bound to a parameter of the same name. Otherwise the
			// strongest restricting level's primary key is bound to a parameter named after the
			// foreign key column.
			if  ( !ItemURI.IsRoot && !String.IsNullOrEmpty( ItemURI.FirstPrimaryKeyAsString ) )
			{
				foreach ( RepositoryField rf in searchLevel.ForeignKeys )
				{
						if ( ! hasPriorPrimaryKeyRestriction  )
						{
							SQLString = SQLString + StringDecoder.ReadString(8821) + searchLevel.LevelName + StringDecoder.ReadString(1052)
								+ ((HierarchyLevelInfo)searchLevel).ForeignKey + String.Format( StringDecoder.ReadString(8847), DBUtility.ParameterPrefix, ((HierarchyLevelInfo)searchLevel).ForeignKey );

						}
						else
						{
							SQLString = SQLString + StringDecoder.ReadString(8821) + strongestRestrictingLevel.LevelName + StringDecoder.ReadString(1052)
								+ ((AbstractRepositoryField)((HierarchyLevelInfo)strongestRestrictingLevel).Repository.FirstPrimaryKey).ColumnName
								+ String.Format( StringDecoder.ReadString(13099), DBUtility.ParameterPrefix, ((AbstractRepositoryField)rf).ColumnName );
						}

				}
			}
			else if ( ItemURI.IsRoot)
			{
					// At the root of a recursive hierarchy, the level's own WhereCondition limits
					// the rows. A non-recursive root adds no condition here.
					if ( Hierarchy.Recursive )
					{
						SQLString = SQLString + StringDecoder.ReadString(8821) + searchLevel.WhereCondition;
					}

			}

			// For counting pattern searches, the object-link condition and the criteria list are
			// joined, each with WHERE or AND chosen from the text built so far.
			if ( isCountingObjects )
			{
				if ( isPatternSearch )
				{
					if ( isObjectLinkCondition != "" )
					{
						SQLString = SQLString + GetClauseConnector( SQLString ) + isObjectLinkCondition;
					}
					if ( !String.IsNullOrEmpty( allList ) )
					{
						SQLString = SQLString + GetClauseConnector( SQLString ) + allList;
					}
				}
			}

			if ( isCountingObjects )
			{
				if ( isPatternSearch )
				{
					if ( restrictToCurrentLevel )
					{
						SQLString = SQLString + GetClauseConnector( SQLString ) + searchLevel.LevelName + StringDecoder.ReadString(1052)
							+ ((AbstractRepositoryField)((HierarchyLevelInfo)searchLevel).Repository.FirstPrimaryKey).ColumnName + StringDecoder.ReadString(13122)
							+ ((AbstractRepositoryField)((HierarchyLevelInfo)searchLevel).Repository.FirstPrimaryKey).ColumnName;
					}
					// finalOrderBy is appended as raw text, with no connector, and only when
					// checkRestrictingLevels is set. The `&` evaluates both sides.
					if ( (finalOrderBy != null && finalOrderBy.Trim() != "") & checkRestrictingLevels )
					{
						SQLString += finalOrderBy;
					}
				}
				else if ( !String.IsNullOrEmpty( UpToCurrentLevelSearchRestriction ) )
				{
					SQLString = SQLString + GetClauseConnector( SQLString ) + UpToCurrentLevelSearchRestriction;
				}
			}
			else
			{
				// When not counting objects, a fixed condition is added as the final clause.
				SQLString = SQLString + GetClauseConnector( SQLString ) + StringDecoder.ReadString(8832);
			}

			return SQLString;
		}

		/// <summary>
		/// The test ignores case. Because it requires an index greater than zero, a string that
		/// starts with the keyword returns false.
		/// </summary>
		private bool ContainsWhereKeyword ( String st)
		{
			return st.ToUpper().IndexOf(WHERE) > 0 ;
		}

		/// <summary>
		/// Returns AND once the keyword occurs after position zero, otherwise WHERE, so the first
		/// condition opens the clause and later ones extend it. Any occurrence counts, including
		/// one inside a nested query or the FROM text.
		/// </summary>
		private String GetClauseConnector(String st)
		{
			if (st.ToUpper().IndexOf(WHERE) > 0)
			{
				return AND;
			}
			else
			{
				return WHERE;
			}
		}

		/// <summary>
		/// Gives AND only when the text is non-null and non-empty, so callers can join a fragment
		/// without a leading connector.
		/// </summary>
		private String GetAndIfNotEmpty(String st)
		{
			if (!String.IsNullOrEmpty(st) )
			{
				return AND;
			}
			else
			{
				return String.Empty;
			}
		}



		/// <summary>
		/// The first call only creates the builder, and later calls add the separator, so n items
		/// get n-1 separators. The builder is passed by ref because it is created here.
		/// </summary>
		private static void AppendSeparator ( ref StringBuilder appendTo, String appendStr )
		{
			if ( appendTo == null ) { appendTo = new StringBuilder (); }
			else { appendTo.Append( appendStr ); }
		}


		/// <summary>
		/// Without WebDav, ancestors come first: levels are collected from currentLevel up to, but
		/// not including, the root, and then reversed. Ancestor columns get the level ID as a
		/// suffix and the current level gets ascend. Each call to BuildLevelColumnList replaces
		/// sortedClause, so after the default-sort path the map holds only the last level's
		/// entries. The result is null when nothing was appended, for example a root current level
		/// without dataset results.
		/// </summary>
		private string BuildSortClause ( HierarchyLevel currentLevel, Repository currentRepository, String tablePrefix, String ascend,  out Dictionary< String, String > sortedClause  )
		{
			sortedClause = new Dictionary< String, String >();
			if (!WebDavSearch)
			{
				StringBuilder orderBy = null;
				List< HierarchyLevel > hieLevelList = new List<HierarchyLevel>();
				String repId;
				if (!UseDataSetResult)
				{
					for ( HierarchyLevel hierarchyLevel = currentLevel; !hierarchyLevel.IsRoot; hierarchyLevel = hierarchyLevel.ParentLevel  )
					{			
						hieLevelList.Add ( hierarchyLevel );
					}
					hieLevelList.Reverse();
				}
				else
				{
					hieLevelList.Add ( currentLevel );
				}

				repId = "";
				foreach ( HierarchyLevel hierLevel in hieLevelList )
				{
					if (( (HierarchyLevelInfo)hierLevel).Level < ((HierarchyLevelInfo)currentLevel).Level  )
					{
						repId = (((HierarchyLevelInfo)hierLevel).LevelID).ToString();
					}
					else
					{
						repId = ascend;	
					}
					if ( !SearchOptions.IsSortDefined )
					{
						AppendSeparator(  ref orderBy,StringDecoder.ReadString(8714) );
						orderBy.Append( BuildLevelColumnList (hierLevel, tablePrefix, repId, out sortedClause));
					}
					else
					{
						// A defined sort column found in this level's repository is added once,
						// tracked through sortedClause. Each defined column not found here appends
						// the level's whole default column list instead.
						foreach (  SortOptions so in SearchOptions.SortedColumns )
						{
							if ( ((HierarchyLevelInfo)hierLevel).Repository.repositoryFieldList.Contains (so.ColumnName) )
							{
								if ( !sortedClause.ContainsKey( so.ColumnName ))
								{
									AppendSeparator(  ref orderBy,StringDecoder.ReadString(8714) );
									orderBy.Append( tablePrefix + StringDecoder.ReadString(1052)+ so.ColumnName + so.SQLSortDirection);
									sortedClause.Add( so.ColumnName, so.SQLSortDirection );
								}
							}
							else
							{
								AppendSeparator(  ref orderBy,StringDecoder.ReadString(8714) );
								orderBy.Append( BuildLevelColumnList (hierLevel, tablePrefix, repId, out sortedClause));
							}
						}

					}
				}

				if ( orderBy == null ) { return null; } else { return orderBy.ToString(); }

			}
			else
			{
				// In WebDav searches, ordering uses the default DAV field with the suffix. The map
				// records the primary key column with the same suffix.
				if (String.IsNullOrEmpty(tablePrefix))
				{	
					tablePrefix = "";
				}
				else
				{	
					tablePrefix = tablePrefix + StringDecoder.ReadString(1052);
				}

				sortedClause.Add( ((AbstractRepositoryField)((HierarchyLevelInfo)currentLevel).Repository.FirstPrimaryKey).ColumnName + ascend, StringDecoder.ReadString(4569) );

				return tablePrefix + FolderFields.DAV_DEF_FIELD.ToString() + ascend + StringDecoder.ReadString(13143);
			}

		}	

		/// <summary>
		/// When the level has no overall sortOrder, each grid column that has one contributes
		/// "prefix.DataField+suffix direction", and the entries are separated. If nothing was
		/// collected, the node caption column is used with the level's sortOrder or a default
		/// direction. A level with no caption column falls back to the first primary key. For
		/// example, grid columns A (asc) and B (none) give only A.
		/// </summary>
		private string BuildLevelColumnList ( HierarchyLevel currentLevel, String repository, String ascend, out Dictionary< String, String > sortedClause  )
		{
			sortedClause = new Dictionary< String, String >();
			if (String.IsNullOrEmpty(repository))
			{	
				repository = "";
			}
			else
			{	
				repository = repository + StringDecoder.ReadString(1052);
			}

			String orderString = "";

			if (String.IsNullOrEmpty(((HierarchyLevelInfo)currentLevel).ResultFormat.sortOrder))
			{
				foreach ( GridColumn3 gc in ((HierarchyLevelInfo)currentLevel).ResultFormat.GridColumns )
				{
					if (!String.IsNullOrEmpty(gc.sortOrder))
					{
						if (!String.IsNullOrEmpty(orderString))
						{
							orderString += StringDecoder.ReadString(8714);
						}
						orderString += repository + gc.DataField + ascend + StringDecoder.ReadString(8818) + gc.sortOrder;
						sortedClause.Add( gc.DataField + ascend, gc.sortOrder );
					}
				}
			}

			if (String.IsNullOrEmpty(orderString))
			{
				if (((HierarchyLevelInfo)currentLevel).ResultFormat.NodeCaptionColumnname == null)
				{
					orderString = repository + ((AbstractRepositoryField)((HierarchyLevelInfo)currentLevel).Repository.FirstPrimaryKey).ColumnName + ascend + StringDecoder.ReadString(13143) ; 
					sortedClause.Add( ((AbstractRepositoryField)((HierarchyLevelInfo)currentLevel).Repository.FirstPrimaryKey).ColumnName + ascend, StringDecoder.ReadString(4569) );
				}
				else
				{
					orderString = repository + ((HierarchyLevelInfo)currentLevel).ResultFormat.NodeCaptionColumnname + ascend + StringDecoder.ReadString(8818) + (String.IsNullOrEmpty(((HierarchyLevelInfo)currentLevel).ResultFormat.sortOrder) ? StringDecoder.ReadString(4569) : ((HierarchyLevelInfo)currentLevel).ResultFormat.sortOrder);
					sortedClause.Add( ((HierarchyLevelInfo)currentLevel).ResultFormat.NodeCaptionColumnname + ascend, (String.IsNullOrEmpty(((HierarchyLevelInfo)currentLevel).ResultFormat.sortOrder) ? StringDecoder.ReadString(4569) : ((HierarchyLevelInfo)currentLevel).ResultFormat.sortOrder));
				}
			}
			return orderString;
		}

		/// <summary>
		/// Starts from a default expression on the given prefix, or on the level name when the
		/// prefix is empty. When not counting, the first grid column with a sortOrder replaces it,
		/// and the loop stops there. Defined search sort columns instead give an unprefixed list. A
		/// configured document ordering is then appended directly to whatever text exists, and an
		/// empty map gets one default entry.
		/// </summary>
		private string BuildOrderByExpression ( HierarchyLevel currentLevel,  Boolean isCountingObjects,  out Dictionary<String,String> sortedClause,
                                            String repository, String ascend )
		{
            if (String.IsNullOrEmpty(repository))
            {
                repository = currentLevel.LevelName;
            }

            String orderString = repository + StringDecoder.ReadString(13152) + ascend + StringDecoder.ReadString(13143);
			sortedClause = new Dictionary<String,String>();
			if (!isCountingObjects)
			{
				ResultFormat3 rf = ((HierarchyLevelInfo)currentLevel).ResultFormat;
				if (!SearchOptions.IsSortDefined)
				{
                    if(rf!=null)
                    {
                        foreach ( GridColumn3 gc in rf.GridColumns )
				        {
					        if (!String.IsNullOrEmpty(gc.sortOrder))
					        {
						        orderString = repository + StringDecoder.ReadString(1052) + gc.DataField + ascend + StringDecoder.ReadString(8818) + gc.sortOrder;
						        sortedClause.Add( gc.DataField + ascend, gc.sortOrder );
						        break;
					        }
				        }
                    }
				}
				else
				{
					orderString = "";
					foreach (  SortOptions so in SearchOptions.SortedColumns )
					{
						orderString += ( String.IsNullOrEmpty( orderString ) ? "" : StringDecoder.ReadString(8714) )
							+ so.ColumnName + so.SQLSortDirection;
						if ( !sortedClause.ContainsKey( so.ColumnName ))
						{
							sortedClause.Add( so.ColumnName, so.SQLSortDirection );
						}
					}
				}

				if (ConfigurationFileManager.OrderDocumentsBy != "")
				{
					orderString += repository + StringDecoder.ReadString(13165) + ascend + StringDecoder.ReadString(8818) + ConfigurationFileManager.OrderDocumentsBy;
					sortedClause.Add( StringDecoder.ReadString(13206) + ascend, ConfigurationFileManager.OrderDocumentsBy );
				}
			}

			if (sortedClause.Count==0)
			{
				sortedClause.Add( StringDecoder.ReadString(13245) + ascend, StringDecoder.ReadString(4569) );
			}
			return orderString;
		}

		/// <summary>
		/// Forwards to the full overload with the GetDocuments action and null for the two optional
		/// object arguments. The document result, the object position and the total count are
		/// discarded.
		/// </summary>
		public string GetDocumentContent ( HierarchyLevel docLevel, DataSet docsDS, out string statusString, bool executeStmt, bool moreItemsFound, TraceInfo traceInfo, bool isPaging, bool linkToItem, int itemAclId )
		{
			DocumentResult documentResult = null;
			ObjectPosition objectPosition = null;
			int totalCount = 0;
			return GetDocumentContent( docLevel, docsDS, out statusString, executeStmt, moreItemsFound, traceInfo, isPaging, linkToItem, null, out documentResult, itemAclId, DocumentSearchAction.GetDocuments, null, out objectPosition, out totalCount );
		}
	}
}
