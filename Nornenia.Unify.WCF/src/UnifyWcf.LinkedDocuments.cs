/*
 * Gathers the documents that point at an item through content-version links, and describes the
 * columns of a document list for a link. GetLinkedDocuments asks norneniaWcf for links whose
 * target is the item. For each link it loads the source document and removes the External and
 * Order extra fields when the source's format differs from the requested one. It then flags the
 * document as existing, swaps its ItemUri for a link built from target and link, and sorts the
 * result. DocListGetSchema resolves a link into a schema map and hierarchy level, then turns the
 * map into property names, types and primary key columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Unify.Common;
using inPoint.Common;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Common;

namespace Nornenia.Unify.WCF
{
	public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
	{
		/// <summary>
		/// The attribute's second argument is true, so any call to this method is a compile error
		/// rather than a warning.
		/// </summary>
		[Obsolete("Replaced with GetDocumentLinksWithLinks(). Will be removed after 2020.4!", true)]
		private List<HierarchyDocument> GetDocumentsLinkedToTarget(string itemUri, ElementFormat elementFormat = null)
		{
			var documents = new List<HierarchyDocument>();

			var itemLinks = ItemLink_GetLinksToTarget(itemUri);
			// Only ContentVersion links are used; links of any other type are skipped.
			foreach (var itemLink in itemLinks.Where(l=>l.Type == ItemLinkType.ContentVersion))
			{
				try
				{
					// Only UnauthorizedAccessException is caught below, so any other failure here
					// or in GetDocument ends the whole call instead of skipping one link.
					var sourceFormat = GetElementFormatByItemUri(itemLink.Source.ShortUrl);
					var document = GetDocument(itemLink.Source.ShortUrl, false);
					// A missing source document is skipped without logging.
					if (document == null)
					{
						continue;
					}

					// Fields are kept when no format is requested or the formats match; for
					// example, requested Id 5 and source Id 7 strips the 4 External and 36 Order
					// fields.
					if (elementFormat != null && elementFormat.Id != sourceFormat.Id)
					{
						document.ExtraFields.Remove(DocumentField.External1);
						document.ExtraFields.Remove(DocumentField.External2);
						document.ExtraFields.Remove(DocumentField.External3);
						document.ExtraFields.Remove(DocumentField.External4);

						document.ExtraFields.Remove(DocumentField.Order1_1);
						document.ExtraFields.Remove(DocumentField.Order1_2);
						document.ExtraFields.Remove(DocumentField.Order1_3);
						document.ExtraFields.Remove(DocumentField.Order1_4);
						document.ExtraFields.Remove(DocumentField.Order1_5);
						document.ExtraFields.Remove(DocumentField.Order1_6);
						document.ExtraFields.Remove(DocumentField.Order1_7);
						document.ExtraFields.Remove(DocumentField.Order1_8);
						document.ExtraFields.Remove(DocumentField.Order1_9);
						document.ExtraFields.Remove(DocumentField.Order1_10);
						document.ExtraFields.Remove(DocumentField.Order1_11);
						document.ExtraFields.Remove(DocumentField.Order1_12);
						document.ExtraFields.Remove(DocumentField.Order1_13);
						document.ExtraFields.Remove(DocumentField.Order1_14);
						document.ExtraFields.Remove(DocumentField.Order1_15);
						document.ExtraFields.Remove(DocumentField.Order1_16);
						document.ExtraFields.Remove(DocumentField.Order1_17);
						document.ExtraFields.Remove(DocumentField.Order1_18);
						document.ExtraFields.Remove(DocumentField.Order1_19);
						document.ExtraFields.Remove(DocumentField.Order1_20);
						document.ExtraFields.Remove(DocumentField.Order1_21);
						document.ExtraFields.Remove(DocumentField.Order1_22);
						document.ExtraFields.Remove(DocumentField.Order1_23);
						document.ExtraFields.Remove(DocumentField.Order1_24);
						document.ExtraFields.Remove(DocumentField.Order1_25);
						document.ExtraFields.Remove(DocumentField.Order1_26);
						document.ExtraFields.Remove(DocumentField.Order1_27);
						document.ExtraFields.Remove(DocumentField.Order1_28);
						document.ExtraFields.Remove(DocumentField.Order1_29);
						document.ExtraFields.Remove(DocumentField.Order1_30);
						document.ExtraFields.Remove(DocumentField.Order1_31);
						document.ExtraFields.Remove(DocumentField.Order2_1);
						document.ExtraFields.Remove(DocumentField.Order2_2);
						document.ExtraFields.Remove(DocumentField.Order2_3);
						document.ExtraFields.Remove(DocumentField.Order2_4);
						document.ExtraFields.Remove(DocumentField.Order2_5);
					}

					// The OR adds Exists while keeping the other flags, and Status is derived only
					// afterwards so that it reflects the added flag.
					document.ItemStatus |= ItemStatuses.Exists;
					document.Status = ElementManager.GetOldStatusFormNewStatus(document.ItemStatus);

					documents.Add(document);
				}
				catch (UnauthorizedAccessException)
				{
					//Ignore, the user is not allowed to use the source document
				}
			}

			return documents;
		}

		/// <summary>
		/// Same path as the obsolete method, but a format lookup failure skips only that link, each
		/// returned document carries a link URI, and the list is sorted.
		/// </summary>
		private List<HierarchyDocument> GetLinkedDocuments(ItemUriUtil itemUri, ElementFormat elementFormat = null)
		{
			var documents = new List<HierarchyDocument>();

			// The service call is already restricted to ContentVersion links; the Where below
			// repeats that filter on the result.
			var itemLinks = norneniaWcf.ItemLink_GetLinksToTarget(itemUri.OriginalItemURI(), null, null, ItemLinkType.ContentVersion);
			foreach (var itemLink in itemLinks.Where(l => l.Type == ItemLinkType.ContentVersion))
			{
				try
				{
					ElementFormat sourceFormat;
					// The inner try logs a format lookup failure and moves on to the next link, so
					// one unreadable source does not empty the whole list.
					try
					{
						sourceFormat = GetElementFormatByItemUri(itemLink.Source.ShortUrl);
					}
					catch (Exception e)
					{
						log.Exception(e, "An exception occured while fetching elementFormat trying to continue ignore element" +
						                 " with source uri: " + itemLink.Source.ShortUrl);
						continue;
					}
					
					var document = GetDocument(itemLink.Source.ShortUrl, false);
					if (document == null)
					{
						continue;
					}

					if (elementFormat != null && elementFormat.Id != sourceFormat.Id)
					{
						document.ExtraFields.Remove(DocumentField.External1);
						document.ExtraFields.Remove(DocumentField.External2);
						document.ExtraFields.Remove(DocumentField.External3);
						document.ExtraFields.Remove(DocumentField.External4);

						document.ExtraFields.Remove(DocumentField.Order1_1);
						document.ExtraFields.Remove(DocumentField.Order1_2);
						document.ExtraFields.Remove(DocumentField.Order1_3);
						document.ExtraFields.Remove(DocumentField.Order1_4);
						document.ExtraFields.Remove(DocumentField.Order1_5);
						document.ExtraFields.Remove(DocumentField.Order1_6);
						document.ExtraFields.Remove(DocumentField.Order1_7);
						document.ExtraFields.Remove(DocumentField.Order1_8);
						document.ExtraFields.Remove(DocumentField.Order1_9);
						document.ExtraFields.Remove(DocumentField.Order1_10);
						document.ExtraFields.Remove(DocumentField.Order1_11);
						document.ExtraFields.Remove(DocumentField.Order1_12);
						document.ExtraFields.Remove(DocumentField.Order1_13);
						document.ExtraFields.Remove(DocumentField.Order1_14);
						document.ExtraFields.Remove(DocumentField.Order1_15);
						document.ExtraFields.Remove(DocumentField.Order1_16);
						document.ExtraFields.Remove(DocumentField.Order1_17);
						document.ExtraFields.Remove(DocumentField.Order1_18);
						document.ExtraFields.Remove(DocumentField.Order1_19);
						document.ExtraFields.Remove(DocumentField.Order1_20);
						document.ExtraFields.Remove(DocumentField.Order1_21);
						document.ExtraFields.Remove(DocumentField.Order1_22);
						document.ExtraFields.Remove(DocumentField.Order1_23);
						document.ExtraFields.Remove(DocumentField.Order1_24);
						document.ExtraFields.Remove(DocumentField.Order1_25);
						document.ExtraFields.Remove(DocumentField.Order1_26);
						document.ExtraFields.Remove(DocumentField.Order1_27);
						document.ExtraFields.Remove(DocumentField.Order1_28);
						document.ExtraFields.Remove(DocumentField.Order1_29);
						document.ExtraFields.Remove(DocumentField.Order1_30);
						document.ExtraFields.Remove(DocumentField.Order1_31);
						document.ExtraFields.Remove(DocumentField.Order2_1);
						document.ExtraFields.Remove(DocumentField.Order2_2);
						document.ExtraFields.Remove(DocumentField.Order2_3);
						document.ExtraFields.Remove(DocumentField.Order2_4);
						document.ExtraFields.Remove(DocumentField.Order2_5);
					}

					document.ItemStatus |= ItemStatuses.Exists;
					document.Status = ElementManager.GetOldStatusFormNewStatus(document.ItemStatus);
					// The document's own URI is replaced by a link made from the target's ItemURI
					// and this item link, so each entry identifies the link rather than the bare
					// source.
					document.ItemUri = DocumentLinkUtil.CreateFromSource(itemUri.ItemURI(), itemLink).Link();

					documents.Add(document);
				}
				catch (UnauthorizedAccessException e)
				{
					// Access denial is logged and the link is dropped; the loop continues with the
					// next one.
					log.Exception(e, "The user do not have access to the document with itemUri: " + itemLink.Source.ShortUrl);
					//Ignore, the user is not allowed to use the source document
				}
			}

			// Sorting uses the rewritten ItemUri with the default string comparer, so the order
			// does not depend on the order the service returned the links in.
			return documents.OrderBy(d => d.ItemUri).ToList();
		}

		/// <summary>
		/// Returns null for an unusable input or an unresolved schema. Otherwise it returns a
		/// schema whose lists stay empty when the hierarchy level has no document level.
		/// </summary>
		public DocListSchema DocListGetSchema(object uriOrLink, List<string> desiredProperties)
		{
			DocListSchema retValue;
			log.MyInfo("entering", "DocListGetSchema");
			log.Debug(() => $"Params:[uriOrLink = {uriOrLink}][desiredProperties = {desiredProperties}]");

			// The `as` cast turns any non-string argument into null, so such input returns null
			// just like an empty string.
			var link = uriOrLink as string;
			if (string.IsNullOrEmpty(link))
			{
				retValue = null;
				log.MyInfo("exiting", "DocListGetSchema");
				log.Debug(() => $"Returns:{retValue}");
				return retValue;
			}
			// The schema map and the hierarchy level come from one lookup; both are used only
			// after the map is known to be non-null.
			var (schemaMap, mtLevel) = GetSchemaAndHierarchyLevel(link);
			if (schemaMap == null)
			{
				retValue = null;
				log.MyInfo("exiting", "DocListGetSchema");
				log.Debug(() => $"Returns:{retValue}");
				return retValue;
			}

			// FormatId is set even when the lists below end up empty.
			retValue = new DocListSchema
			{
				PrimaryKey = new List<string>(),
				PropertyNames = new List<string>(),
				PropertyTypes = new List<DocListPropertyType>(),
				FormatId = schemaMap.FormatId,
			};

			if (mtLevel.HasDocumentLevel)
			{
				var repositoryFieldList = mtLevel.DocumentLevel.Repository.repositoryFieldList;
				// Names and types are appended in the same pass, so index i in PropertyNames and
				// PropertyTypes describes the same map entry; the type comes from the repository
				// field found by the entry's column name.
				foreach (var mapValueTuple in schemaMap)
				{
					retValue.PropertyNames.Add(mapValueTuple.CommonName);
					var repositoryField = repositoryFieldList[mapValueTuple.ColumnName];
					retValue.PropertyTypes.Add(MapPropertyType(repositoryField));
				}

				// A null or empty key list, null entries and blank column names all add nothing.
				// Unlike PropertyNames, which holds common names, PrimaryKey holds repository
				// column names.
				var primaryKeys = mtLevel.DocumentLevel.Repository.PrimaryKeys;
				if (primaryKeys != null)
				{
					if (primaryKeys.Count > 0)
					{
						foreach (var repositoryField in primaryKeys)
						{
							if (repositoryField != null)
							{
								if (!string.IsNullOrEmpty(repositoryField.ColumnName))
								{
									retValue.PrimaryKey.Add(repositoryField.ColumnName);
								}
							}
						}
					}
				}
			}
			log.MyInfo("exiting", "DocListGetSchema");
			log.Debug(() => $"Returns:{retValue}");
			return retValue;
		}
	}
}
