/*
 * Builds paged element lists, element counts and list schemas for a hierarchy location addressed
 * by a uri string, as one part of a partial service class. ElementListGetPage resolves the element
 * format and its schema and parses the uri. It then lists elements linked in through DIUnify item
 * links, unless the uri falls under a site item, and appends the filtered folder items from the
 * backing service as dictionaries keyed by the schema's names. ElementListGetCount adds the
 * service's element count to the linked-element count. ElementListGetSchema pairs schema names
 * with types read from the repository field list, and GetElementFormatCached caches formats in a
 * dictionary supplied by the caller.
 */
using log4net;
using HierarchyCommon;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Nornenia.Unify.WCF
{
	public partial class UnifyWcf
	{
		/// <summary>
		/// Retrieves the next set of elements from the datastore (hierarchy)
		/// </summary>
		/// <param name="request"></param>
		/// <param name="elementFormatId"></param>
		/// <returns></returns>
		public List<Dictionary<string, object>> ElementListGetPage(DocListPageRequest request, int elementFormatId)
		{
			log.MyInfo("Start", nameof(ElementListGetPage));
			log.Debug(() => $"Start {nameof(request)}: {request}");

			// The caller's request object is changed in place, so a requested index of 0 is sent
			// on as 1, and passing the same request in twice moves it forward twice.
			request.RequestedIndex = request.RequestedIndex + 1; //This is intentional, as the first download index needs to be 1 to connect back to multiselect
			List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
			// Per-call cache handed to GetElementFormatCached for the requested format and for
			// each row's format, so rows that share a format id cause only one manager lookup.
			Dictionary<int, ElementFormat> elementFormats = new Dictionary<int, ElementFormat>();
			ElementFormat elementFormat = GetElementFormatCached(elementFormatId, elementFormats);
			// Throws when the format id is 0 and the uri cannot be made into an item uri, so such
			// requests fail before any data is fetched.
			GetHierarchyLevel2(elementFormat, request.Uri);
			SchemaMap schema = SchemaRetriever.GetSchemaForFormat(SchemaDetails.Elements, elementFormat);

			string uri = request.Uri as string;
			// A uri that is null, empty or not a string skips every branch and yields an empty
			// list, not null.
			if (!string.IsNullOrEmpty(uri))
			{
				// These reserved uris throw here, while ElementListGetCount returns 0 for the same
				// uris; the root base uri gives an empty list.
				if (uri.Equals(ItemUri.UnifyItemTenants))
				{
					throw new NotImplementedException("Not Implemented");
				}

				if (uri.Equals(ItemUri.UnifySearchEngines))
				{
					throw new NotImplementedException("Not Implemented");
				}

				if (uri.Equals(ItemUri.UnifySearchFolders))
				{
					throw new NotImplementedException("Not Implemented");
				}

				if (!uri.Equals(ItemUri.UnifyRootBase))
				{
					// A prefix match, so any uri beginning with the search templates uri is
					// rejected.
					if (uri.StartsWith(ItemUri.UnifySearchTemplates))
					{
						throw new NotImplementedException("Not Implemented");
					}

					var parsedUri = ParseItemUriWithoutEid(uri);
					var itemUriUtil = parsedUri == null ? null : new ItemUriUtil(parsedUri);
					// An unparseable uri returns null rather than an empty list, so callers must
					// handle both an empty list and null.
					if (itemUriUtil == null)
					{
						result = null;
						log.MyInfo("End", nameof(ElementListGetPage));
						log.Debug(() => $"End {nameof(result)}: {result}");
						return result;
					}

					// Linked elements are added only when no site item's key list is a parent pack
					// key of this uri, and they come before the folder items in the result.
					if (!SiteItems.Any(si => itemUriUtil.ContainsParentPackKey(si.SiteKeyList)))
					{
						ElementFormat siteElementFormat = GetElementFormatByItemUri(uri);
						List<HierarchyElement> links = GetHierarchyElements(itemUriUtil, siteElementFormat);
						result.AddRange(ConvertElementsToDictionaries(itemUriUtil, links, siteElementFormat, schema));
					}

					// The page's filter and schema become search params, and the paging and
					// sorting in the request become search options for the service call.
					List<SearchParam> searchParams = BuildSearchParams(SchemaDetails.Elements, request.Filter, itemUriUtil, schema);
					SearchOptions searchOptions = BuildSearchOptions(request, schema);
					FolderResult elements = norneniaWcf.GetFilteredFolderItems(itemUriUtil.OriginalItemURI(nameof(ElementListGetPage)).ShortItemUrl, searchParams, searchOptions);
					if ((elements?.FolderItems != null) && (elements.FolderItems.Count > 0))
					{
						// Lazy defers GetItemStatuses until BuildSpecialRows first reads it, so
						// the statuses are fetched at most once per page and not at all if no row
						// asks for them.
						Lazy<Dictionary<string, ItemStatuses>> statusLazy = new Lazy<Dictionary<string, ItemStatuses>>(GetItemStatuses);
						foreach (ItemRow table in elements.FolderItems)
						{
							// A row with no element format id property gets 0, which is then
							// resolved and cached like any other id.
							int formatId = ElementManager.GetValueDefault(table.Properties, ElementField.ELEMENTFORMATID, 0);
							ElementFormat eFormat = GetElementFormatCached(formatId, elementFormats);

							Dictionary<string, object> itemResult = new Dictionary<string, object>();
							// Rows with no properties are still added as empty dictionaries, so
							// the result keeps one entry per folder item.
							if ((table?.Properties != null) && (table.Properties.Count > 0))
							{
								//Fill in the common attributes in the format of the first level element.
								ElementListResultBuilder.BuildElementMapResult(table.Properties, eFormat, schema, elementFormat)
									.Foreach(kvp => itemResult[kvp.Key] = kvp.Value);

								//Add specific data
								ElementListResultBuilder.BuildSpecialRows(schema, itemUriUtil.ItemURI(nameof(ElementListGetPage)), table, statusLazy)
									.Foreach(kvp => itemResult[kvp.Key] = kvp.Value);
							}

							// Special rows are written after the mapped attributes, so where both
							// produce the same key the special-row value wins.
							result.Add(itemResult);
						}
					}
				}
			}

			List<Dictionary<string, object>> retVal = result;

			log.MyInfo("End", nameof(ElementListGetPage));
			log.Debug(() => $"End {nameof(retVal)}: {retVal}");

			return retVal;
		}

		/// <summary>
		/// Gathers the elements whose DIUnify links point at this uri from a DI source, marks them
		/// as DIUnify and gives each an item uri that routes through the link.
		/// </summary>
		private List<HierarchyElement> GetHierarchyElements(ItemUriUtil itemUriUtil, ElementFormat siteElementFormat)
		{
			List<HierarchyElement> links = new List<HierarchyElement>();
			List<ItemLink> diLinks = norneniaWcf.ItemLink_GetLinksToTarget(itemUriUtil.OriginalItemURI(nameof(GetHierarchyElements)), null, null, ItemLinkType.DIUnify);
			foreach (ItemLink link in diLinks.Where(itemLink => itemLink.IsSourceDI))
			{
				try
				{
					ElementFormat elementFormat = GetElementFormatByItemUri(link.Source.ShortUrl);
					HierarchyElement element = GetElement(link.Source.ShortUrl);
					// Sources whose element cannot be loaded are skipped without adding anything.
					if (element == null) { continue; }

					// When the site's format is known and differs from the source element's
					// format, the site-specific extra fields are stripped; with no site format,
					// nothing is removed.
					if ((siteElementFormat != null) && (siteElementFormat.Id != elementFormat.Id))
					{
						element.ExtraFields.Remove(ElementField.FIRSTPAGEACCESSTIME);
						element.ExtraFields.Remove(ElementField.XMLDATA);
						element.ExtraFields.Remove(ElementField.SITENAME);
						element.ExtraFields.Remove(ElementField.SITEIMPORTPATH);
						element.ExtraFields.Remove(ElementField.SITEIMPORTINCLUDEFILTER);
						element.ExtraFields.Remove(ElementField.SITEIMPORTEXCLUDEFILTER);
						element.ExtraFields.Remove(ElementField.SITEIMPORTFOLDERNAME);
						element.ExtraFields.Remove(ElementField.SITEIMPORTZIPFILE);
						element.ExtraFields.Remove(ElementField.SITEIMPORTZIPMETHOD);
						element.ExtraFields.Remove(ElementField.SITEPROCESSOUTPUTDIR);
						element.ExtraFields.Remove(ElementField.SITEPROCESSTIMESTAMP);
						element.ExtraFields.Remove(ElementField.SITEPROCESSTYPE);
						element.ExtraFields.Remove(ElementField.SITEPOLLINGINTERVAL);
						element.ExtraFields.Remove(ElementField.SITEUTCADJUSTMINUTES);
						element.ExtraFields.Remove(ElementField.SITEIMPORTCUTOFFAGEVALUE);
						element.ExtraFields.Remove(ElementField.SITEIMPORTCUTOFFAGEDIMENSION);
						element.ExtraFields.Remove(ElementField.SITEIMPORTENCRYPTPASSWORD);
						element.ExtraFields.Remove(ElementField.SITEIMPORTFZIP);
						element.ExtraFields.Remove(ElementField.SITEIMPORTPARALLELPROCESSING);
						element.ExtraFields.Remove(ElementField.SITEIMPORTCLEANUPTARGET);
						element.ExtraFields.Remove(ElementField.SITEIMPORTCLEANUPINTERVAL);
						element.ExtraFields.Remove(ElementField.SITEIMPORTCLEANUPPATTERNBASED);
						element.ExtraFields.Remove(ElementField.SITEIMPORTCLEANUPISARCHIVE);
						element.ExtraFields.Remove(ElementField.SITEIMPORTNETWORKPATH);
						element.ExtraFields.Remove(ElementField.SITEIMPORTINCLUDESUBFOLDERS);
						element.ExtraFields.Remove(ElementField.SITEPROCESSTIMESTAMPPARSERULE);
						element.ExtraFields.Remove(ElementField.SITEIMPORTUSE_24HR);
						element.ExtraFields.Remove(ElementField.SITEIMPORTUSENATIVELOGS);
						element.ExtraFields.Remove(ElementField.SITEIMPORTFILEEXTENSIONS);
						element.ExtraFields.Remove(ElementField.SITEIMPORTDELETESOURCE);
						element.ExtraFields.Remove(ElementField.SITELOGLEVEL);
						element.ExtraFields.Remove(ElementField.SITEIMPORTFORMAT);
						element.ExtraFields.Remove(ElementField.SITEIMPORTPROCESSFUTURETIMESTAMPS);
						element.ExtraFields.Remove(ElementField.SITEACTIVITY);
						element.ExtraFields.Remove(ElementField.SITEIMPORTRETRYCOUNT);
						element.ExtraFields.Remove(ElementField.SITEIMPORTRETRYINTERVAL);
						element.ExtraFields.Remove(ElementField.SITEIMPORTTIMEOUT);
						element.ExtraFields.Remove(ElementField.SITEIMPORTUSERNAME);
						element.ExtraFields.Remove(ElementField.SITEIMPORTDOMAIN);
						element.ExtraFields.Remove(ElementField.SITELASTIMPORTTIME);
					}

					// OR keeps the element's existing status flags, and Status is recomputed
					// afterwards so the legacy status reflects the added DIUnify flag.
					element.ItemStatus |= ItemStatuses.DIUnify;
					element.Status = ElementManager.GetOldStatusFormNewStatus(element.ItemStatus);
					// The item uri is built from the target uri, the link source and the link id,
					// and the resulting link is cast to a string.
					element.ItemUri = (string)LinkUtil.CreateIfNeeded(itemUriUtil.ItemURI(nameof(GetHierarchyElements)), new ItemURI(link.Source), link.Id).Link();
					links.Add(element);
				}
				catch (System.UnauthorizedAccessException)
				{
					//Elements the user is not authorized for are left out of the list
					//instead of failing the whole request.
				}
			}

			// Holds only the elements that loaded and were authorised, in link order.
			return links;
		}

		/// <summary>
		/// Retrieves the total number of elements in the hierarchy
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		public int ElementListGetCount(object uri, List<DocListFilter> filter)
		{
			log.MyInfo("Start", nameof(ElementListGetCount));
			log.Debug(() => $"Start {nameof(uri)}: {uri}, {nameof(filter)}: {filter}");

			int retVal;
			string shortUri = uri as string;
			if (string.IsNullOrEmpty(shortUri) ||
				shortUri.Equals(ItemUri.UnifyItemTenants) ||
				shortUri.Equals(ItemUri.UnifySearchEngines) ||
				shortUri.Equals(ItemUri.UnifySearchFolders) ||
				shortUri.Equals(ItemUri.UnifyRootBase) ||
				shortUri.StartsWith(ItemUri.UnifySearchTemplates) ||
				shortUri.Equals($"ut://{0}") ||
				shortUri.Equals($"ut://{-1}"))
			{
				retVal = 0;
			}
			else
			{
				var parsedUri = ParseItemUriWithoutEid(shortUri);
				ItemUriUtil itemUriUtil = parsedUri == null ? null : new ItemUriUtil(parsedUri);
				// An unparseable uri counts as 0 instead of failing.
				if (itemUriUtil == null)
				{
					retVal = 0;
				}
				else
				{
					// No schema is passed here, unlike the page request, so the filter is turned
					// into search params without a schema map.
					List<SearchParam> searchParams = BuildSearchParams(SchemaDetails.Elements, filter, itemUriUtil, null);
					int norneniaPdfCount = norneniaWcf.HierarchyGetElementCount(itemUriUtil.OriginalItemURI(nameof(ElementListGetCount)), searchParams);
					int diPdfCount = CountLinkedElements(itemUriUtil);
					// Example: 10 elements reported by the service plus 3 linked elements gives a
					// count of 13.
					retVal = norneniaPdfCount + diPdfCount;
				}
			}

			log.MyInfo("End", nameof(ElementListGetCount));
			log.Debug(() => $"End {nameof(retVal)}: {retVal}");

			return retVal;
		}

		/// <summary>
		/// Retrieves the schema for the hierarchy
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="elementFormatId"></param>
		/// <param name="desiredProperties"></param>
		/// <returns></returns>
		public DocListSchema ElementListGetSchema(object uri, int elementFormatId, List<string> desiredProperties)
		{
			log.MyInfo("Start", nameof(ElementListGetSchema));
			log.Debug(() => $"Start {nameof(uri)}: {uri}, {nameof(elementFormatId)}: {elementFormatId}, {nameof(desiredProperties)}: {desiredProperties}");

			// No cache dictionary is passed, so every schema request goes to the element format
			// manager.
			ElementFormat elementFormat = GetElementFormatCached(elementFormatId, null);
			HierarchyModule.HierarchyLevel hierarchy = GetHierarchyLevel2(elementFormat, uri);
			SchemaMap schema = SchemaRetriever.GetSchemaForFormat(SchemaDetails.Elements, elementFormat);

			DocListSchema retVal = new DocListSchema()
			{
				PrimaryKey = new List<string>(),
				PropertyNames = new List<string>(),
				PropertyTypes = new List<DocListPropertyType>(),
				FormatId = elementFormat?.Id ?? 0
			};

			// Without a folder level, the schema comes back with empty lists and only FormatId
			// set.
			if (hierarchy.HasFolderLevel)
			{
				RepositoryFieldList fieldSchema = hierarchy.FolderLevel.Repository.repositoryFieldList;

				//SchemaMap doesn't have any type information, so we have to get it from the repository's dataschema
				foreach (SchemaMapValue item in schema)
				{
					retVal.PropertyNames.Add(item.CommonName);
					// Names and types are added in the same iteration, so PropertyNames[i] and
					// PropertyTypes[i] describe the same property.
					RepositoryField column = fieldSchema[item.ColumnName];
					retVal.PropertyTypes.Add(MapPropertyType(column));
				}

				//Add the schema's primary keys
				List<RepositoryField> primaryKeys = hierarchy.FolderLevel.Repository.PrimaryKeys;
				// Primary keys are reported by repository column name, while PropertyNames holds
				// the schema's common names.
				if ((primaryKeys != null) && (primaryKeys.Count > 0))
				{
					foreach (RepositoryField item in primaryKeys)
					{
						if (item != null)
						{
							//This should never be blank. We do not want a primary key if this is not set.
							if (!string.IsNullOrEmpty(item.ColumnName))
							{
								retVal.PrimaryKey.Add(item.ColumnName);
							}
						}
					}
				}
			}

			log.MyInfo("End", nameof(ElementListGetSchema));
			log.Debug(() => $"End {nameof(retVal)}: {retVal}");

			return retVal;
		}

		#region Helpers
		/// <summary>
		/// Verifies that the given element format is valid. Reuses the previous element format
		/// if possible
		/// </summary>
		/// <param name="elementFormatId"></param>
		/// <param name="elementFormats"></param>
		/// <returns></returns>
		private ElementFormat GetElementFormatCached(int elementFormatId, Dictionary<int, ElementFormat> elementFormats = null)
		{
			// A cached format is returned without calling the manager; with a null dictionary
			// every call reaches the manager.
			var retVal = elementFormats?.GetOrDefault(elementFormatId);
			if (retVal != null)
			{
				return retVal;
			}

			// A null from the manager is replaced by the complete default format, and that default
			// is cached under the requested id as well.
			retVal = elementFormatManager.GetElementFormat(elementFormatId, norneniaWcf.CurrentNorneniaUser.TenantId, includeFromCache: true)
					 ?? ElementFormat.GetCompleteDefaultElementFormat();
			if (elementFormats != null)
			{
				elementFormats[elementFormatId] = retVal;
			}
			return retVal;
		}

		/// <summary>
		/// Resolves the root hierarchy level from the element format, or from the uri
		/// when the element format is 0.
		/// </summary>
		/// <param name="elementFormat"></param>
		/// <param name="uri"></param>
		/// <returns></returns>
		private HierarchyModule.HierarchyLevel GetHierarchyLevel2(ElementFormat elementFormat, object uri)
		{
			// Any format whose id is not 0 uses its own hierarchy id; only format 0 falls back to
			// the hierarchy named in the uri.
			if (elementFormat?.Id != 0)
			{
				return HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(elementFormat.HierarchyId);
			}

			//Get the item uri. Verify key uri is of type hierarchy
			ItemURI itemUri = TryCreateItemUri(uri as string);
			// A uri that is null, not a string or not parseable throws, with the uri text included
			// in the message.
			if (itemUri == null)
			{
				throw new Exception("Only available for element format 0 or valid URI " +
									uri.ToStringEx());
			}

			return HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(itemUri.HierarchyID);
		}
		#endregion
	}
}
