/*
 * Lists the documents in a folder or link, and builds breadcrumb text and breadcrumb item lists
 * for an item URI. Both listing methods add the linked documents first. They then walk the WebDAV
 * entries, skip deleted ones and load each descriptor from the archive. Each kept document gets an
 * ItemUri under the requested folder path. A failure on one document is logged and skipped.
 * Breadcrumb paths come from the resolved full path for share URIs, or from climbing tree items
 * level by level otherwise, and are collected leaf first and then reversed.
 */
namespace Nornenia.Unify.WCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using Nornenia.Archive;
    using Nornenia.Unify.Common;

    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
	{
		//////////////////////////////////////// PUBLIC METHODS
    
        #region Public Methods

        #region Public - GetDocument(oldest interface)

        /// <summary>
        /// Retrieve all documents, inluding documents from links, contained in a folder or links.
        /// </summary>
        [Obsolete(@"Replaced with GetDocumentsWithLinks(). Will be removed after 2020.4!",true)]
        public List<HierarchyDocument> GetDocuments(string folderOrLinkItemUri)
        {
            log.Info(() => "--- Unify: Start GetDocuments ---");

            // The raw string is checked by VerifyNoDocument and then converted. The converted URI
            // drives the WebDAV listing and the element format lookup, while the raw string is
            // reused below to build each result's ItemUri.
            Nornenia.API.ItemURI itemUri = new Nornenia.API.ItemUriUtil(folderOrLinkItemUri)
                .VerifyNoDocument(nameof(folderOrLinkItemUri))
                .OriginalItemURI(nameof(folderOrLinkItemUri));

            var webDavDocuments = norneniaWcf.WebDavGetDocuments(itemUri);

            var hierarchyDocuments = new List<HierarchyDocument>();
            var norneniaArchive = Nornenia.WCF.NorneniaWCF.GetNorneniaArchive(norneniaWcf.CurrentNorneniaUser, Environment.MachineName);
            var containedElementFormat = GetElementFormatByItemUri(itemUri);
            // Linked documents are added before the loop, so they come before directly contained
            // documents in the returned list.
            var links = GetDocumentsLinkedToTarget(folderOrLinkItemUri, containedElementFormat);
            hierarchyDocuments.AddRange(links);
            var importImageDocument = NorneniaWcfService.NorneniaHelper.WPManager.ServerSettings.ImageDocumentName;
            var fieldLabels = FieldLabels;
            foreach (var doc in webDavDocuments)
            {
                // Entries with a DeletedState above zero are excluded; only zero or lower values
                // reach the archive lookup.
                if (doc.DeletedState > 0)
                    continue;

                EID eid = new EID(doc.Eid);
                // The requested string is used as given, so a folder "a/b" and an EID path "p"
                // give "a/b/p".
                string folderLinkUri = $"{folderOrLinkItemUri}/{eid.PathFormat()}";

                try
                {
                    DocDesc norneniaDoc = norneniaArchive.RetrieveDesc(eid);
                    var dbDoc = ElementManager.CreateDocumentFromNorneniaDocument(norneniaDoc);
                    // A failed conversion and the server's configured image document are both left
                    // out of the result.
                    if (dbDoc == null || dbDoc.ImportName.Equals(importImageDocument))
                    {
                        continue;
                    }

                    // The ItemUri is overwritten so the result is addressed through the folder or
                    // link that was asked for, not the document's own location.
                    dbDoc.ItemUri = folderLinkUri;
                    dbDoc = EnrichUserNames(dbDoc, fieldLabels);
                    hierarchyDocuments.Add(dbDoc);
                }
                catch (Exception exc)
                {
                    // Any exception is caught per document, so one unreadable descriptor removes
                    // only that document and the loop goes on.
                    log.Exception(exc, $@"Failed to get DD from eid {folderLinkUri ?? "NULL"}");

                    // We would like to know why this exception occurs where the DD exists, but can't be loaded.
                    // It is not a showstopper, so we will continue even if exceptions occur.
                }
            }

            log.Info(() => "     --- End Statistics ---");

            return hierarchyDocuments;
        }

        #endregion
		
		
        #region Public - GetDocuments (new version)

        /// <summary>
        /// Retrieve all documents, inluding documents from links, contained in a folder or links.
        /// </summary>
        public List<HierarchyDocument> GetDocumentsWithLinks(string folderOrLinkItemUri)
        {
            log.Info(() => "--- Unify: Start GetDocument ---");

            Nornenia.API.ItemUriUtil itemUri = new Nornenia.API.ItemUriUtil(folderOrLinkItemUri)
                .VerifyNoDocument(nameof(folderOrLinkItemUri));

			// This differs from GetDocuments by keeping the ItemUriUtil object, which
			// GetLinkedDocuments receives directly. OriginalItemURI is called again for the WebDAV
			// listing and the format lookup.
			var webDavDocuments = norneniaWcf.WebDavGetDocuments(itemUri.OriginalItemURI(nameof(folderOrLinkItemUri)));

            var hierarchyDocuments = new List<HierarchyDocument>();
            var norneniaArchive = Nornenia.WCF.NorneniaWCF.GetNorneniaArchive(norneniaWcf.CurrentNorneniaUser, Environment.MachineName);
            var containedElementFormat = GetElementFormatByItemUri(itemUri.OriginalItemURI(nameof(folderOrLinkItemUri)));
            var links = GetLinkedDocuments(itemUri, containedElementFormat);
            hierarchyDocuments.AddRange(links);
            var importImageDocument = NorneniaWcfService.NorneniaHelper.WPManager.ServerSettings.ImageDocumentName;
            var fieldLabels = FieldLabels;
            foreach (var doc in webDavDocuments)
            {
                if (doc.DeletedState > 0)
                    continue;

                EID eid = new EID(doc.Eid);
                string folderLinkUri = $"{folderOrLinkItemUri}/{eid.PathFormat()}"; // Path of original folder and document eid path

                try
                {
                    DocDesc norneniaDoc = norneniaArchive.RetrieveDesc(eid);
                    var dbDoc = ElementManager.CreateDocumentFromNorneniaDocument(norneniaDoc);
                    if (dbDoc == null || dbDoc.ImportName.Equals(importImageDocument))
                    {
                        continue;
                    }

                    dbDoc.ItemUri = folderLinkUri; // Set up ItemUri as Path of link folder and document eid path
                    dbDoc = EnrichUserNames(dbDoc, fieldLabels);
                    hierarchyDocuments.Add(dbDoc);
                }
                catch (Exception exc)
                {
                    log.Exception(exc, $@"Failed to get DD from eid {folderLinkUri ?? "NULL"}");

                    // We would like to know why this exception occurs where the DD exists, but can't be loaded.
                    // It is not a showstopper, so we will continue even if exceptions occur.
                }
            }
            log.Info(() => "--- Unify: End Statistics ---");

            return hierarchyDocuments;
        }

        #endregion

        /// <summary>
        /// Get breadcrumb text from itemURI.
        /// </summary>
        public string GetBreadcrumb(string itemUri)
        {
            var breadcrumb = this.norneniaWcf.WebDavResolveUriToFullPath(itemUri);
            // The first character of the resolved path is dropped, so "/a/b" becomes "a/b". A null
            // result passes through as null.
            return breadcrumb?.Substring(1);
        }

		/// <summary>
		/// Get items, which compose breadcrumb path form itemUri.
		/// </summary>
		public List<BreadcrumbItem> GetBreadcrumbPath(string itemUri)
        {
			log.MyInfo(nameof(UnifyWcf), "---Unify.Unify-> GetBreadcrumbPath ---");

			log.Debug(() => $"--- Unify: Start GetBreadcrumbPath   url: {itemUri ?? "NULL"} ---");
			var result = new List<BreadcrumbItem>();

            Nornenia.API.ItemURI itemURI;
            try
            {
                // A string that cannot be parsed is logged and yields an empty list instead of an
                // exception.
                itemURI = new Nornenia.API.ItemURI(itemUri);
            }
			catch (Exception e)
            {
                log.Exception(e, $@"Could not convert {itemUri.ToStringEx()} to ItemURI.");
                return result;
            }

            if (itemURI.IsShare)
            {
                var breadcrumb = GetBreadcrumb(itemUri);
                var breadcrumbParts = breadcrumb.Split(new char[] { '/' });

                // The position starts at the level count and drops by one per part. With three
                // parts and a level count of 2, the parts map to positions 2, 1 and 0 from leaf to
                // root.
                int levelCount = itemURI.GetLevelCount();
                var breadcrumbPosition = levelCount;

                for (int i = breadcrumbParts.Length - 1; i >= 0; i--)
                {
                    // At the first part, a site item whose WebDavName matches replaces the plain
                    // entry and ends the loop. If none matches, the part falls through and is
                    // added like any other level.
                    if (i == 0)
                    {
                        var siteItem = SiteItems.FirstOrDefault(item => item.WebDavName == breadcrumbParts[i]);
                        if (siteItem != null)
                        {
                            result.Add(new BreadcrumbItem()
                            {
                                WebDavName = siteItem.WebDavName,
                                ItemUri = siteItem.ItemUri
                            });
                            break;
                        }
                    }

                    // For a URI with an EID, the leaf (position equal to the level count) keeps
                    // the whole URI including the EID, and the higher parts use GetUri. Without an
                    // EID, every part uses GetUri.
                    BreadcrumbItem bcItem = new BreadcrumbItem()
                    {
                        WebDavName = breadcrumbParts[i],
                        ItemUri = itemURI.HasEid ? (breadcrumbPosition != levelCount ? itemURI.GetUri(breadcrumbPosition) : itemURI) : itemURI.GetUri(breadcrumbPosition)
                    };

                    // Items are gathered leaf first and reversed after the loop.
                    result.Add(bcItem);
                    breadcrumbPosition--;
                }
                // Reversing puts the root first and the leaf last.
                result.Reverse();
            }
            else
            {
                bool breadcrumbFoundInDB = false;
                if (itemURI.HasEid)
                {
                    // For a document URI, the document itself is looked up first and becomes the
                    // leaf entry.
                    var doc = GetDocument(itemUri,true);
                    if (doc != null)
                    {
                        result.Add(new BreadcrumbItem() { WebDavName = doc.WebDavName, ItemUri = doc.ItemUri, Deleted = doc.Deleted });
                        // The flag is set only when the document is deleted. In that case the path
                        // is just the document. For a live document, the folder levels are climbed
                        // and appended, and the document ends up last after the reverse.
                        breadcrumbFoundInDB = doc.Deleted;
                    }
                }

                if (!breadcrumbFoundInDB)
                {
                    // The loop runs from the level count down to 0 inclusive. Level 0 first tries
                    // a site item matched by the URI host.
                    for (int i = itemURI.GetLevelCount(); i >= 0; i--)
                    {
                        if (i == 0)
                        {
                            var siteItem = SiteItems.FirstOrDefault(item => item.WebDavName == itemURI.Host);
                            if (siteItem != null)
                            {
                                result.Add(new BreadcrumbItem()
                                {
                                    WebDavName = siteItem.WebDavName,
                                    ItemUri = siteItem.ItemUri
                                });
                                break;
                            }
                        }

                        var treeItem = GetTreeItemWithLinks(itemURI.GetUri(i));
                        if (treeItem == null)
                        {
                            // A level with no tree item stops the climb, leaving only the levels
                            // found so far.
                            break;
                        }

                        BreadcrumbItem bcItem = new BreadcrumbItem()
                        {
                            WebDavName = treeItem.WebDavName,
                            ItemUri = treeItem.ItemURI,
                        };

                        // At the first deleted level met from the leaf upward, the entries
                        // gathered so far have their Deleted flag cleared. This level is marked
                        // deleted and nothing higher is added, so the flag sits only on this
                        // level.
                        if (treeItem.Deleted)
                        {
                            bcItem.Deleted = true;
                            result.ForEach(delegate (BreadcrumbItem item)
                            {
                                item.Deleted = false;
                            });
                            result.Add(bcItem);
                            break;
                        }

                        result.Add(bcItem);
                    }
                }
                // Reversing puts the topmost collected level first.
                result.Reverse();
            }

			log.MyInfo(nameof(UnifyWcf), "---Unify.Unify-> GetBreadcrumbPath ---");

			log.Debug(() => $"--- Unify: End GetBreadcrumbPath   url: {itemUri ?? "NULL"} ---");
			return result;
        }

        #endregion
    }
}
