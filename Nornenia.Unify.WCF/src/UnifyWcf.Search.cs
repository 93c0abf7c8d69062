/*
 * Serves purge-listing and full-text search requests for the calling user's tenant. Both purge
 * methods follow one path: check the request id, resolve the admin user's tenant configuration,
 * open a tenant connection with a 300-second command timeout, look up the purge request, turn
 * client filters into SearchParam entries, then fetch either a page of items or their count. The
 * search methods build a FulltextSearchState from the caller and their groups, take a per-tenant
 * Searcher from searcherCache, run the query and normalize item URIs in the results.
 * DeleteAllSearchers empties that cache, so later searches build fresh searchers.
 */
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using inPoint.Common.Purge;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using HierarchyCommon;
using HierarchyModule;
using inPoint.Common;
using inPoint.Fulltext;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.DB;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using inPoint.Fulltext.API;
using inPoint.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using wpcommon;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.Unify.CommonItemURI.NameValue;
using SearchParam = Nornenia.Archive.SearchParam;
using inPoint.Jobs.Purge;
using inPoint.Jobs;

namespace Nornenia.Unify.WCF
{
	public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
	{
		public List<PurgeRequestItems> PurgeJob_ListItems(PurgeJob_ListRequest listRequest)
		{
			try
			{
				// The null-conditional makes a null request fail the same way as an empty id, with
				// INVALID_PARAMETER rather than a NullReferenceException.
				if (string.IsNullOrEmpty(listRequest?.RequestId))
					throw new inPointException(inPointStatus.INVALID_PARAMETER, "List Request Id cannot be empty");

				var user = GetCurrentAdminUser();
				TenantConfig tenantConfig = workplace.server.usermodule.UserModule.instance().manager().GetTenantConfig(user.TenantId);
				PurgeJobDB purgeJobDB = new PurgeJobDB(tenantConfig.Id, tenantConfig.DBScheme);
				using (NorneniaDBConnection dbConn = tenantConfig.GetDBConnection())

				{
					dbConn.EnsureCommandTimeout(300);
					// The lookup goes through the tenant-scoped PurgeJobDB, and a null result
					// stops the call with NOT_FOUND before any item query runs.
					var purgeRequest = purgeJobDB.FindPurgeRequestById(dbConn, null, false, listRequest.RequestId);

					if (purgeRequest == null)
						throw new inPointException(inPointStatus.NOT_FOUND, $"Cannot find purge request {listRequest.RequestId}. Unauthorized access.");

					var dbFilters = new List<SearchParam>();

					if (listRequest.Filter != null)
					{
						foreach (var filter in listRequest.Filter)
						{
							// Each filter supplies its own PropertyName as the column it
							// restricts.
							AddFilterParam(dbFilters, filter, filter.PropertyName);
						}
					}

					// Sort entries are joined with ", ", so two entries give "a, b"; a null or
					// empty Sort list yields null, leaving the order to FetchPurgeRequestItems.
					string sortItem = listRequest.Sort == null || listRequest.Sort.Count == 0 ? null : string.Join(", ", listRequest.Sort.Select(GetSortString));

					// Items are fetched by the stored request's Id, not by the client's RequestId
					// string.
					var items = purgeJobDB.FetchPurgeRequestItems(dbConn, null, purgeRequest.Id, dbFilters.ToArray(), sortItem, listRequest.PageNumber, listRequest.PageSize);

					return items;
				}
			}
			catch (Exception ex)
			{
				// The catch also receives the validation exceptions thrown above, so every failure
				// leaves through BuildFaultException. The log text names FindPurgeRequestById
				// whichever step failed.
				throw BuildFaultException(ex, $"UnifyWcf.PurgeJob_ListItems({listRequest}) failed when executing FindPurgeRequestById", "Failed to get upper level rows");
			}
		}

		/// <summary>
		/// Builds the same filters as PurgeJob_ListItems but applies no sort or paging, so the
		/// count covers the whole filtered set behind all of its pages.
		/// </summary>
		public int PurgeJob_GetItemsCount(PurgeJob_ListRequest countRequest)
		{
			try
			{
				if (string.IsNullOrEmpty(countRequest?.RequestId))
					throw new inPointException(inPointStatus.INVALID_PARAMETER, "List Request Id cannot be empty");

				var user = GetCurrentAdminUser();
				TenantConfig tenantConfig = workplace.server.usermodule.UserModule.instance().manager().GetTenantConfig(user.TenantId);
				PurgeJobDB purgeJobDB = new PurgeJobDB(tenantConfig.Id, tenantConfig.DBScheme);
				using (NorneniaDBConnection dbConn = tenantConfig.GetDBConnection())

				{
					dbConn.EnsureCommandTimeout(300);
					var purgeRequest = purgeJobDB.FindPurgeRequestById(dbConn, null, false, countRequest.RequestId);

					if (purgeRequest == null)
						throw new inPointException(inPointStatus.NOT_FOUND, $"Cannot find purge request {countRequest.RequestId}. Unauthorized access.");

					var dbFilters = new List<SearchParam>();

					if (countRequest.Filter != null)
					{
						foreach (var filter in countRequest.Filter)
						{
							AddFilterParam(dbFilters, filter, filter.PropertyName);
						}
					}

					return purgeJobDB.FetchPurgeRequestItemsCount(dbConn, null, purgeRequest.Id, dbFilters.ToArray());
				}
			}
			catch (Exception ex)
			{
				throw BuildFaultException(ex, $"UnifyWcf.PurgeJob_GetItemsCount({countRequest}) failed when executing FindPurgeRequestById", "Failed to get items count for Purge request");
			}
		}

		private Searcher GetSearcher(int tenantId)
		{
			// The factory runs only for a tenant with no cached searcher; later calls get the
			// cached one until DeleteAllSearchers clears it.
			return searcherCache.GetOrAdd(tenantId, _ => new SearcherContext { Owner = this, TenantId2 = tenantId }.CreateSearcher(tenantId));
		}

		public void DeleteAllSearchers()
		{
			// Searchers are rebuilt lazily, one tenant at a time, by the next GetSearcher call for
			// each tenant.
			searcherCache.Clear();
		}

		FulltextSearchState CreateSearchContext(SearchQuery tquerymodel)
		{
			// The group list comes from UserAdminSearchGroupByContains. A null list is replaced,
			// and the world id is appended in every case, so groups [5, 9] become [5, 9, world]
			// and a user with no groups still searches as [world].
			var user = norneniaWcf.CurrentNorneniaUser;
			var parameters = new FulltextSearchState
			{
				UserId = user.Id.Value,
				TenantId = user.TenantId,
				Groups = norneniaWcf.UserAdminSearchGroupByContains(new List<int> { user.Id.Value })
			};
			
			if (parameters.Groups == null)
				parameters.Groups = new List<int>(1);
			parameters.Groups.Add(NorneniaWCF.NorneniaWorldId);

			// This mutates the caller's query. Only an Auto site type with Folder scope is
			// resolved, from CurrentItemUri, and other scopes keep Auto.
			if (tquerymodel.SiteType == HierarchySiteType.Auto)
			{
				if (tquerymodel.Scope == SearchScope.Folder)
				{
					var iuri = new ItemURI(tquerymodel.CurrentItemUri);
					tquerymodel.SiteType = GetHierarchySiteType(iuri);
				}
			}

			return parameters;
		}

		public List<ResultBuckets> SearchTermsAggregation(SearchQuery query, List<NamedField> fields)
		{
			using var _ = new NorneniaStopWatch(stopWatchLog, "advSearchTermsAggregation", query.Scope, query.PageSize, query.Page, query.SearchText);
			try
			{
				var advSearchParameters = CreateSearchContext(query);
				Searcher searcher = GetSearcher(advSearchParameters.TenantId);
				List<ResultBuckets> resultBuckets;
				using (new NorneniaStopWatch(stopWatchLog, "advSearchTermsAggregation SEARCHER", query.Scope, query.PageSize, query.Page, query.SearchText))
				{
					resultBuckets = searcher.SearchTermsAggregation(advSearchParameters.UserId, advSearchParameters.Groups, null, query, fields);
				}

				return resultBuckets;
			}
			catch (FaultException<inPointFault> ex)
			{
				// A fault that is already an inPointFault is logged and rethrown without being
				// wrapped again; other exceptions are turned into a new fault by
				// CreateAndLogFault. The log prefix says advancedSearch.
				log.Error("UnifyWcf.advancedSearch#args:" + query.ToStringEx() + "#advSearch#ERROR:" + ex.Message, ex);
				throw ex;
			}
			catch (Exception ex)
			{
				throw norneniaWcf.CreateAndLogFault(ex,
					"UnifyWcf.advancedSearch#args:" + query.ToStringEx(),
					"Internal error occurred while advanced searching");
			}
		}

		public List<TreeItem> SearchFreeTextLevel(SearchQuery query, int level)
		{
			using var _ = new NorneniaStopWatch(stopWatchLog, "SearchFreeTextLevel", query.Scope, query.PageSize, query.Page, level, query.SearchText);
			try
			{
				var searchParameters = CreateSearchContext(query);
				Searcher searcher = GetSearcher(searchParameters.TenantId);
				// A page size of zero is replaced on the query itself with FolderResultRowCount.
				// The outer stopwatch has already recorded 0, while the SEARCHER stopwatch below
				// gets the configured size.
				if (query.PageSize == 0)
					query.PageSize = ConfigurationFileManager.FolderResultRowCount;
				var resultItems = new List<TreeItem>();
				var normalizer = new ItemUriNormalizer();

				using (new NorneniaStopWatch(stopWatchLog, "SearchFreeTextLevel SEARCHER", query.Scope, query.PageSize, query.Page, level, query.SearchText))
				{
					foreach (var item in searcher.SearchFreeTextLevel(searchParameters.UserId, searchParameters.Groups, null, query, level))
					{
						var ituri = normalizer.NormalizeItemUriString(item.ItemUri);
						var iuri = new ItemURI(ituri);

						// ID parses the first primary key, and SiteId takes the first primary key
						// of the first hierarchy level, or 0 when there are no levels. A key that
						// is not numeric throws and fails the whole call.
						// NormalizeSearchResultUris behaves differently: there a bad URI drops
						// only that item.
						var resultItem = new TreeItem
						{
							ItemURI = ituri,
							Deleted = item.Deleted,
							WebDavName = item.Name,
							ElementType = item.ElementType,
							NumberOfChildren = item.CountOfChildren,
							ID = int.Parse(iuri.FirstPrimaryKeyAsString),
							SiteId = iuri.Hierarchy.LevelCount > 0 ? int.Parse(iuri.Hierarchy.Levels[0].PrimaryKeys[0].Value) : 0
						};

						resultItems.Add(resultItem);
					}
				}

				return resultItems;
			}
			catch (FaultException<inPointFault> ex)
			{
				log.Error("UnifyWcf.SearchFreeText#args:" + query.ToStringEx() + "#SearchFreeText#ERROR:" + ex.Message, ex);
				throw ex;
			}
			catch (Exception ex)
			{
				throw norneniaWcf.CreateAndLogFault(ex,
					"UnifyWcf.SearchFreeText#args:" + query.ToStringEx(),
					"Internal error occurred while searching free text level");
			}
		}


		public SearchResult SearchFreeText(SearchQuery query)
		{
			using var _ = new NorneniaStopWatch(stopWatchLog, "index SearchFreeText", query.Scope, query.PageSize, query.Page, query.SearchText);
			try
			{
				var searchParameters = CreateSearchContext(query);

				SearchResult result;

				Searcher searcher = GetSearcher(searchParameters.TenantId);
				using (new NorneniaStopWatch(stopWatchLog, "SearchFreeText SEARCHER", query.Scope, query.PageSize, query.Page, query.SearchText))
					result = searcher.SearchFreeText(searchParameters.UserId, searchParameters.Groups, null, query);

				// Normalization edits the searcher's result in place and returns that same object.
				return NormalizeSearchResultUris(query, result);
			}
			catch (FaultException<inPointFault> ex)
			{
				log.Error("UnifyWcf.SearchFreeText#args:" + query.ToStringEx() + "#SearchFreeText#ERROR:" + ex.Message, ex);
				throw ex;
			}
			catch (Exception ex)
			{
				throw norneniaWcf.CreateAndLogFault(ex,
					"UnifyWcf.SearchFreeText#args:" + query.ToStringEx(),
					"Internal error occurred while free text searching");
			}
		}

		/// <summary>
		/// Parses the string into an ItemURI and returns the form that Searcher.ItemUriNormalize
		/// produces.
		/// </summary>
		public static string SearchPrepareItemUriForParameterSearch(string itemuri)
		{
			var iuri = new ItemURI(itemuri);
			itemuri = Searcher.ItemUriNormalize(iuri);
			return itemuri;
		}

		private static string NormalizeItemUri(string itemUri)
		{
			return new ItemUriNormalizer().NormalizeItemUriString(itemUri);
		}

		SearchResult NormalizeSearchResultUris(SearchQuery query, SearchResult res)
		{
			using (new NorneniaStopWatch(stopWatchLog, "FilterResult", query.Scope, query.PageSize, query.Page, query.SearchText))
			{
				var normalizer = new ItemUriNormalizer();
				List<SearchResultItem> items = res.Items;
				// Walks backwards so that RemoveAt only shifts entries already visited. With five
				// items, removing index 3 leaves indexes 0 to 2 still to be checked, in their
				// places.
				for (int i = items.Count - 1; i >= 0; --i)
				{
					var item = items[i];
					try
					{
						item.ItemUri = normalizer.NormalizeItemUriString(item.ItemUri);
					}
					catch (Exception ex)
					{
						// The logged ItemUri is the original value, because the failed call never
						// assigned to it.
						log.Error("UnifyWcf.SearchFreeText filtering(adv or free text) dropped " + item.ItemUri + "Exception:" + ex.Message, ex);
						items.RemoveAt(i);
					}
				}
				return res;
			}
		}

		static List<List<NameValue>> NormalizeItemUriLists(SearchQuery query, List<List<NameValue>> res)
		{
			// Uses the same "FilterResult" stopwatch label as NormalizeSearchResultUris, so
			// timings from both appear under one name.
			using (new NorneniaStopWatch(stopWatchLog, "FilterResult", query.Scope, query.PageSize, query.Page, query.SearchText))
			{
				var normalizer = new ItemUriNormalizer();
				List<List<NameValue>> items = res;
				for (int i = items.Count - 1; i >= 0; --i)
				{
					var item = items[i];
					// Rows with no "itemuri" entry, or with one that has no value, are kept
					// unchanged; only rows whose URI fails to normalize are removed.
					var iuri = item.FirstOrDefault(iv => iv.Name == "itemuri");
					if (iuri != null && iuri.HasValue)
					{
						try
						{
							iuri.Value = normalizer.NormalizeItemUriString(iuri.Value.ToString());
						}
						catch (Exception ex)
						{
							log.Error(string.Format("UnifyWcf.SearchFreeText filtering(adv or free text) dropped itemUri:{0}#Exception:{1}", iuri?.Value, ex.Message), ex);
							items.RemoveAt(i);
						}
					}
				}
				return res;
			}
		}

		/// <summary>
		/// This overload asks the searcher for only the named fields and returns each hit as a list
		/// of name/value pairs.
		/// </summary>
		public List<List<NameValue>> SearchFreeText(SearchQuery query, List<string> names)
		{
			using var _ = new NorneniaStopWatch(stopWatchLog, "index SearchFreeText", query.Scope, query.PageSize, query.Page, query.SearchText);
			try
			{
				var searchParameters = CreateSearchContext(query);

				List<List<NameValue>> result;

				Searcher searcher = GetSearcher(searchParameters.TenantId);
				using (new NorneniaStopWatch(stopWatchLog, "SearchFreeText SEARCHER", query.Scope, query.PageSize, query.Page, query.SearchText))
					result = searcher.SearchFreeText(searchParameters.UserId, searchParameters.Groups, null, query, names);

				return NormalizeItemUriLists(query, result);
			}
			catch (FaultException<inPointFault> ex)
			{
				log.Error("UnifyWcf.SearchFreeText#args:" + query.ToStringEx() + "#SearchFreeText#ERROR:" + ex.Message, ex);
				throw ex;
			}
			catch (Exception ex)
			{
				throw norneniaWcf.CreateAndLogFault(ex,
					"UnifyWcf.SearchFreeText#args:" + query.ToStringEx(),
					"Internal error occurred while free text searching");
			}
		}

		private List<HierarchyInfo> GetHierarchyInfos(int tenantId, List<int> hierarchyIDs)
		{
			var hierarchies = HierarchyModule.HierarchyModule.GetServices().GetHierarchies();

            // With no ids given, every hierarchy whose site type is Text, Date, Document or Email
            // is returned, whatever the tenant.
            if (hierarchyIDs == null || hierarchyIDs.Count == 0)
            {
                var supportedThesauruses = new List<HierarchySiteType>
                {
                    HierarchySiteType.Text,
                    HierarchySiteType.Date,
                    HierarchySiteType.Document,
                    HierarchySiteType.Email
                };

                return hierarchies.Where(h => supportedThesauruses.Contains(h.SiteType)).ToList();
            }

            // Tenant 1 matches raw hierarchy ids. Other tenants match an id built by string
            // concatenation: for ID 3 and tenant 7, setting 0 gives "3" + "10" + "7" = 3107; any
            // other setting gives "3" + "000007" = 3000007.
            return hierarchies.Where(h => hierarchyIDs.Contains(
				tenantId == 1 ?
				h.ID :
				int.Parse(h.ID + (ConfigurationFileManager.MultitenantHierarchyURLsUseType == 0 ? "10" + tenantId : tenantId.ToString("D6"))))).ToList();
		}
	}
}
