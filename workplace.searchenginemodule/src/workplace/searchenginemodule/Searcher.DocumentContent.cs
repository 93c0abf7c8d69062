/*
 * Builds the SQL that lists the documents of one hierarchy level under the current item and,
 * depending on flags, runs it. GetDocumentContent gathers the user's readable fields, the
 * repository, a security clause and a permission filter, and gets a FROM clause from another
 * BuildSearchQuery overload. It then calls the private BuildSearchQuery here to assemble the
 * select list, joins, conditions and bind parameters. Both methods append to one shared cmdParams
 * list, so every parameter from the security, permission and foreign-key steps is in it before
 * execution. The result is read into a DocumentResult, turned into a position or count query, or
 * paged into a DataSet table tagged with extended properties.
 */
using log4net;
using System;
using System.Data;
using System.Collections.Generic;

using Nornenia;
using Nornenia.Common;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.API.Result;


using HierarchyCommon;
using HierarchyModule;
using wpcommon;
using System.Linq;
using App.Common;

namespace workplace.searchenginemodule
{
	public partial class Searcher
	{
    /// <summary>
    /// Assembles the statement from decoded fragments along two branches. Non-View hierarchies join
    /// the level table with a descriptor subselect and always add a condition part. View
    /// hierarchies select from the descriptor table and add conditions only when a filter exists.
    /// Under RightsEx without read rights it returns a fixed template early, so no foreign-key
    /// parameters are added.
    /// </summary>
    private string BuildSearchQuery(HierarchyLevel docLevel, Repository rep, string fromClause, bool hasSecurity, string securityClause, string permissionFilter,
      bool linkToItem, List<CmdParameterInfo> cmdParams, out string orderBy, out Dictionary<string, string> fullTextWithoutHoldPeriod, int itemAclId)
    {
      // The out parameter must be assigned before any early return; BuildOrderByExpression
      // overwrites it at once.
      fullTextWithoutHoldPeriod = null;
      string orderByClause = BuildOrderByExpression(docLevel, linkToItem, out fullTextWithoutHoldPeriod, "", "");
      // The raw order expression goes back to the caller, which later splits it into level and
      // field parts.
      orderBy = orderByClause;
      string selectColumns = BuildSelectColumns(rep, itemAclId);
      // Descriptor subselect over the computed columns; only the non-View branch uses it.
      string docDescriptorSelect = StringDecoder.ReadString(8775) + selectColumns + StringDecoder.ReadString(8790) + docLevel.Repository.fullDescTableName;
      string queryFormatString = "";

      if (Hierarchy.HierarchyType != HierarchyType.View) {

        queryFormatString = StringDecoder.ReadString(8775) + rep.ExtendedProperty.OracleHint + StringDecoder.ReadString(8818) + fromClause
          + FormatUnlessFlagged(orderByClause, linkToItem) + StringDecoder.ReadString(8790) + docLevel.FullTableName
          + StringDecoder.ReadString(8944) + docLevel.LevelID.ToString() + StringDecoder.ReadString(13256) + docDescriptorSelect
          + StringDecoder.ReadString(13283) + docLevel.LevelName + StringDecoder.ReadString(13288) + docLevel.LevelName
          + StringDecoder.ReadString(13297) + docLevel.LevelID.ToString() + StringDecoder.ReadString(13318);
        // Share items skip the repository security joins entirely.
        if (!ItemURI.IsShare) {
          // None, Rights and Range modes are covered by a permission join; RightsEx depends on the
          // repository access result.
          if (rep.SecurityMode == RepositorySecurityMode.None || rep.SecurityMode == RepositorySecurityMode.Rights || rep.SecurityMode == RepositorySecurityMode.Range) {
            queryFormatString += BuildPermissionJoin(docLevel, rep, false);
          }
          else if (rep.SecurityMode == RepositorySecurityMode.RightsEx) {
            var resourceSecurityAclResult = GetRepositoryAccess(rep);

            // Two early exits: no read right at all gives template 13333 with four arguments; read
            // only for the document owner gives template 13414, which also gets the user id. When
            // ReadAllowed is true neither fires and building continues.
            if (!resourceSecurityAclResult.ReadAllowed) {
              if (!resourceSecurityAclResult.ReadAllowedForDocOwner) {
                queryFormatString = string.Format(StringDecoder.ReadString(13333), wpcommon.DBUtility.Top1, fromClause, rep.fullDescTableName, docLevel.LevelName);
                return queryFormatString;
              }
            }
            if (!resourceSecurityAclResult.ReadAllowed) {
              if (resourceSecurityAclResult.ReadAllowedForDocOwner) {
                queryFormatString = string.Format(StringDecoder.ReadString(13414), wpcommon.DBUtility.Top1, fromClause, rep.fullDescTableName, docLevel.LevelName, User.Id.Value);
                return queryFormatString;
              }
            }
          }
        }

        // Starts the condition part; each following filter is appended after it.
        queryFormatString += StringDecoder.ReadString(8803);

        // The permission filter was built by the caller with the same cmdParams list, and is
        // skipped for shares.
        if (ShouldApplyAclFilter(rep)) {
          if (!ItemURI.IsShare) {
            queryFormatString = queryFormatString + permissionFilter + StringDecoder.ReadString(8821);
          }
        }

        // Without a link, rows are limited to this level id and the foreign key is compared to a
        // parameter named with the database prefix plus docLevel.ForeignKey.
        if (!linkToItem) {
          queryFormatString = queryFormatString + StringDecoder.ReadString(8944) + docLevel.LevelID.ToString() + StringDecoder.ReadString(1052)
            + docLevel.ForeignKey + StringDecoder.ReadString(8993) + wpcommon.DBUtility.ParameterPrefix + docLevel.ForeignKey;
        }
        else {
          queryFormatString += StringDecoder.ReadString(8868);
        }

        // hasSecurity is the caller's isSecured flag; the View branch instead uses the clause
        // whenever it is non-empty.
        if (hasSecurity) {
          queryFormatString = queryFormatString + StringDecoder.ReadString(8821) + securityClause;
        }
      }
      else {
        // View branch: no level table and no level id condition, only the descriptor table and
        // level name.
        queryFormatString = StringDecoder.ReadString(8775) + rep.ExtendedProperty.OracleHint + StringDecoder.ReadString(8818) + fromClause
          + FormatUnlessFlagged(orderByClause, linkToItem) + StringDecoder.ReadString(8790) + docLevel.Repository.fullDescTableName
          + StringDecoder.ReadString(8818) + docLevel.LevelName;

        if (!ItemURI.IsShare) {
          if (rep.SecurityMode == RepositorySecurityMode.None || rep.SecurityMode == RepositorySecurityMode.Rights || rep.SecurityMode == RepositorySecurityMode.Range) {
            queryFormatString += BuildPermissionJoin(docLevel, rep, false);
          }
          else if (rep.SecurityMode == RepositorySecurityMode.RightsEx) {
            var resourceSecurityAclResult = GetRepositoryAccess(rep);

            if (!resourceSecurityAclResult.ReadAllowed) {
              if (!resourceSecurityAclResult.ReadAllowedForDocOwner) {
                // Here the order expression is appended to the FROM text before formatting, unlike
                // the non-View early exits.
                queryFormatString = string.Format(StringDecoder.ReadString(13333), wpcommon.DBUtility.Top1, fromClause + FormatUnlessFlagged(orderByClause, linkToItem), rep.fullDescTableName, docLevel.LevelName);
                return queryFormatString;
              }
            }
            if (!resourceSecurityAclResult.ReadAllowed) {
              if (resourceSecurityAclResult.ReadAllowedForDocOwner) {
                queryFormatString = string.Format(StringDecoder.ReadString(13414), wpcommon.DBUtility.Top1, fromClause + FormatUnlessFlagged(orderByClause, linkToItem), rep.fullDescTableName, docLevel.LevelName, User.Id.Value);
                return queryFormatString;
              }
            }
          }
        }

        // Collects optional filters; the separator is inserted only between two non-empty parts,
        // so filter A plus security B gives "A sep B" and security alone gives "B".
        string whereClause = "";
        if (ShouldApplyAclFilter(rep)) {
          if (!ItemURI.IsShare) {
            whereClause += permissionFilter;
          }
        }
        if (!string.IsNullOrEmpty(securityClause)) {
          whereClause = whereClause + (whereClause == "" ? "" : StringDecoder.ReadString(8821)) + securityClause;
        }
        // The condition keyword is added only when something was collected, so an unfiltered View
        // query has none.
        if (!string.IsNullOrEmpty(whereClause)) {
          queryFormatString = queryFormatString + StringDecoder.ReadString(8803) + whereClause;
        }
      }

      // For a non-root item without a link, each typed primary-key value of the current URI
      // becomes a bind parameter on the matching foreign-key column.
      if (!ItemURI.IsRoot && !linkToItem) {
        List<NameValueEx> primaryKeyValues = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(ItemURI, false, true, false);
        foreach (NameValueEx primaryKeyValue in primaryKeyValues) {
          ForeignKeyFilter filter = new ForeignKeyFilter();
          filter.nameValue = primaryKeyValue;
          RepositoryField foreignKey = null;
          // A single foreign key is taken without a name check; with several, the first that
          // MatchesColumn accepts is used.
          if (docLevel.ForeignKeys.Count == 1) {
            foreignKey = docLevel.ForeignKeys[0];
          }
          else {
            foreignKey = docLevel.ForeignKeys.FirstOrDefault(filter.MatchesColumn);
          }
          // A value with no matching column fails with the URI in the message; parameters already
          // added stay in cmdParams.
          if (foreignKey == null) {
            throw new ApplicationException(StringDecoder.ReadString(8883) + ItemURI.ToString());
          }
          cmdParams.Add(new CmdParameterInfo(foreignKey.ColumnName, foreignKey.DataType, filter.nameValue.Value));
        }
      }
      return queryFormatString;
    }

    /// <summary>
    /// Always returns the query text built, whether or not it is executed, possibly wrapped for
    /// paging or position. Out values start empty, zero or null and are filled only by the branch
    /// that UseDataSetResult and documentSearchAction select.
    /// </summary>
    public string GetDocumentContent(HierarchyLevel docLevel, DataSet docsDS, out string statusString, bool executeStmt, 
      bool moreItemsFound, TraceInfo traceInfo, bool isPaging, bool linkToItem, List<CmdParameterInfo> outParams, out DocumentResult documentResult,
      int itemAclId, DocumentSearchAction documentSearchAction, List<SearchParam> docPositionSearchParams, out ObjectPosition firstDocPosition, out int totalRowCount)
		{
			firstDocPosition = null;
			totalRowCount = 0;
      string resultQueryString = ""; //return value

			statusString = "";
			documentResult = new DocumentResult();

			// Times the whole call under the item URL.
			using (var sw = new Nornenia.NorneniaStopWatch(SearchEngineModule.stopWatchLog, $"\nGetDocumentContent - {ItemURI.Url}")) {
			try {
        string securityClause = "";
        bool isSecured = false;

				List<CmdParameterInfo> cmdParams = new List<CmdParameterInfo>();
				// A passed outParams list is used directly as cmdParams, so parameters are
				// appended to the caller's list in place.
				if (outParams != null) {
					cmdParams = outParams;
				}

				HierarchyModule.Services hrc = SearchEngineModule.GetHierarchyService();

				RepositoryFieldList repositoryFieldsList = hrc.GetRepositoryFields4User(docLevel, User.Id, Nornenia.Security.ReposistoryFieldAcl.Read);

				// A user with no readable field on this level cannot list its documents.
				if (repositoryFieldsList.Count == 0)
					throw new Exception(StringDecoder.ReadString(13590));


				Repository rep = GetRepositoryCached(hrc, docLevel.RepositoryID);

				// Produces the security clause and flag, and may append parameters for it.
				GetSecurityData(docLevel, rep, cmdParams, out securityClause, out isSecured);

				string fromClause = "";
				string sharePartialWhere = "";
				string orderBy = "";
				string permissionFilter = BuildPermissionFilter(User.Id, Nornenia.Security.DocumentAcl.Read, docLevel, cmdParams);

        Dictionary<string, SQLFieldInfo> systemFieldsDocLevel = null;
				Dictionary<string, SQLFieldInfo> generalSFList = null;
        // Fills fromClause, the system field maps and sharePartialWhere used later for paging.
        int retRepositoryHierarchyType = BuildSearchQuery(rep, out fromClause, out systemFieldsDocLevel, out generalSFList, docLevel, docLevel, false, -1, false, ref sharePartialWhere, true, true);

        string archive = GetArchiveEid(rep.archive, docLevel.Repository.archiveUnitName);

        Dictionary<String, string> fullTextWithoutHoldPeriod;
				if (!linkToItem) 
				{
          // In DataSet mode an archive unit select joins the FROM text, and a matching condition
          // is added for the paging wrapper.
          if (UseDataSetResult == true) {
            var unitSelect = StringDecoder.ReadString(13758) + archive + StringDecoder.ReadString(926) + wpcommon.DBUtility.StringConcatenator + docLevel.LevelName + StringDecoder.ReadString(13765);

            fromClause += unitSelect;
            sharePartialWhere += StringDecoder.ReadString(13808);
          }
				}
				else 
				{
					// Link mode replaces the FROM text entirely with a template of level id and
					// foreign key.
					fromClause = string.Format(StringDecoder.ReadString(13835), docLevel.LevelID, docLevel.ForeignKey);
				}

        fullTextWithoutHoldPeriod = null;

        resultQueryString = BuildSearchQuery(docLevel, rep, fromClause, isSecured, securityClause, permissionFilter, linkToItem, cmdParams, out orderBy, out fullTextWithoutHoldPeriod, itemAclId);

        if (executeStmt) {

          if (UseDataSetResult == false) {
			      if (documentSearchAction == DocumentSearchAction.GetDocumentContent) {
                // Page -1 means no paging; otherwise the query is wrapped to rows StartRecordDoc
                // to EndRecordDoc.
                if (SearchOptions.Page != -1) 
                  resultQueryString = WrapWithPaging(resultQueryString, sharePartialWhere, StartRecordDoc, EndRecordDoc);
				        
			          Nornenia.API.Result.FolderResult folderResult = null;
                  //added SQLHint
                  resultQueryString += rep.ExtendedProperty.SQLHint;
                  logger.Debug("SQL: " + resultQueryString);
				          // PageSize is passed only when isPaging is set, otherwise -1.
				          DataAccess.ReadFDRows(User, ItemURI, docLevel, rep, resultQueryString, cmdParams, Hierarchy, 
                    (isPaging ? PageSize : -1), systemFieldsDocLevel, generalSFList, out folderResult, out documentResult,
                    fullTextWithoutHoldPeriod, Archive);
				      }
			      else if (documentSearchAction == DocumentSearchAction.GetDocumentPosition) {
				    // Scroll calculation is requested only when position search parameters exist.
				    bool needsToCalculateScroll = (docPositionSearchParams != null && docPositionSearchParams.Count > 0);
                    resultQueryString = BuildSearchCondition(docLevel, resultQueryString, cmdParams, docPositionSearchParams, needsToCalculateScroll);
				        firstDocPosition = DataAccess.ReadPosition(User, ItemURI, resultQueryString, cmdParams, Archive, docLevel, needsToCalculateScroll);
			        }
			        else if (documentSearchAction == DocumentSearchAction.GetDocumentCount) {
				        totalRowCount = DataAccess.GetRowCount(User, resultQueryString, cmdParams);
              }
            } else {
              bool isTableCreated = false;

              int page = SearchOptions.Page;

              // if searching for the 1st time
              if (page < 0) {
                page = 1;
              }

              bool showCount = rep.ExtendedProperty.ShowCount;
              int docsToVisualize = PageSize + 1; // 1 plus fo fetching the following doc. It'll be easier to cut it off than modify all parts.

              // FillPagedResults may adjust page by reference and fills a docsDS table named after
              // the descriptor table.
              FillPagedResults(resultQueryString, sharePartialWhere, isPaging, ref page, docsToVisualize, ItemURI, cmdParams, out statusString, 
                docLevel.Repository.fullDescTableName, docsDS, out isTableCreated, rep, orderBy, showCount);

				      // If no table was produced, tagging is skipped.
				      DataTable dt = docsDS.Tables[docLevel.Repository.fullDescTableName];
				      if (dt != null) 
				      {
					      // Each Add below throws if the key already exists on the table; the
					      // indexer assignments overwrite instead.
					      dt.Columns[StringDecoder.ReadString(13245)].ExtendedProperties[StringDecoder.ReadString(8276)] = true;
					      dt.ExtendedProperties.Add("ARCHIVE", rep.archive);
					      dt.ExtendedProperties.Add("FOLDER_UNIT_ID", docLevel.Repository.archiveUnitID);
					      dt.ExtendedProperties.Add("ARCHIVE_UNIT_NAME", docLevel.Repository.archiveUnitName);
					      dt.ExtendedProperties.Add("REPOSITORY_ID", docLevel.RepositoryID);
					      dt.ExtendedProperties.Add("PERMS_TBL", rep.permissionTableName);
					      dt.ExtendedProperties["AS_HIERARCHY_VIEW"] = (Hierarchy.HierarchyType == HierarchyType.View ? StringDecoder.ReadString(1070) : StringDecoder.ReadString(8273));
					      // Location is archive, hierarchy id and level id joined by backslashes,
					      // e.g. archive A, hierarchy 5, level 3 gives "A\5\3".
					      string wsLocation = rep.archive + @"\" + ItemURI.HierarchyID.ToString() + @"\" + docLevel.LevelID.ToString();
					      dt.ExtendedProperties.Add("WS_LOCATION", wsLocation);
					      dt.ExtendedProperties.Add("REPOSITORY_TYPE", rep.repositoryName);
					      string parentFolderUri = ItemURI.HierarchyPath + ItemURI.LevelDelimiter + docLevel.LevelID.ToString() + StringDecoder.ReadString(13919);
					      dt.ExtendedProperties.Add(StringDecoder.ReadString(13924), parentFolderUri);
					      string reposFields = "";
					      // Lists the grouping columns in FieldIDs4Groupping order, keeping only
					      // fields the user can read: ids 7 and 9 with only 7 readable as NAME
					      // give "NAME" after the trailing ';' is trimmed.
					      foreach (int fieldId in docLevel.FieldIDs4Groupping) {
						      foreach (RepositoryField curRepField in repositoryFieldsList) {
							      if (curRepField.RepositoryFieldID == fieldId) {
								      reposFields += curRepField.ColumnName + ";";
								      break;
							      }
						      }
					      }
					      reposFields = reposFields.TrimEnd(';');
					      dt.ExtendedProperties.Add("REPOS_FIELDS", reposFields);
					      string levelChanging = "";
					      string fieldChanging = "";
					      // The order expression is split on spaces, first token as level and
					      // second as field, e.g. "L1 F2 ASC" gives "L1" and "F2"; it is expected
					      // to hold at least two tokens.
					      if (!String.IsNullOrEmpty(orderBy)) {
						      levelChanging = orderBy.Split(' ')[0].Trim();
						      fieldChanging = orderBy.Split(' ')[1].Trim();
					      }
					      dt.ExtendedProperties.Add("LEVEL_CHANGING", levelChanging);
					      dt.ExtendedProperties.Add("FIELD_CHANGING", fieldChanging);
            }
          }
			  }
        // The trace receives the final parameter list.
        traceInfo?.Set("", cmdParams);

        if (outParams != null && !ReferenceEquals(outParams, cmdParams)) {
					outParams.AddRange(cmdParams);
				}
			}
			catch (Exception ex) {
				// Logs the exception and this searcher's state, then rethrows with the original
				// stack.
				logger.Error(StringDecoder.ReadString(14007) + ex.ToString());
				logger.Error(StringDecoder.ReadString(14207) + ToString());
				throw;
			}
			}
			return resultQueryString;
		}
  }
}
