/*
 * Resolves item URIs into tooltip data, recycle-bin listings and favorites listings, using the
 * class's lookup helpers such as GetHierarchyElement, GetDocument, GetMailBoxDocument and
 * GetBreadcrumb. The recycle-bin and favorites methods each fetch their entries or links from
 * norneniaWcf and resolve them one by one. Null results are dropped, and an entry whose lookup
 * throws is logged and skipped, so a single bad entry does not abort the listing. Tooltip building
 * branches on the URI: fixed root URIs and hitlist URIs get no tooltip, URIs with an Eid resolve
 * as mailbox or hierarchy documents, and the rest resolve as hierarchy elements.
 */
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Unify.Common;
using workplace.server.docdeskmodule;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Unify.WCF {
    public partial class UnifyWcf {
        #region GetToolTipData

        public ToolTipData GetToolTipData(string itemUri)
        {
            Extensions.MyInfo( log, @"""Start""");
            log.Debug(() => $"□ {itemUri}");
            ToolTipData ret = null;

            if (!string.IsNullOrEmpty(itemUri))
            {
                if (itemUri.Equals("search://"))
                {
                    // no tooltip
                }
                else if (itemUri.Equals("recyclebin://"))
                {
                    // no tooltip
                }
                else if (itemUri.Equals("emailaddins://"))
                {
                    // no tooltip
                }
                else if (itemUri.Equals("favorites://"))
                {
                    // no tooltip
                }
                else if (!itemUri.StartsWith("hitlist://"))
                {
                    var strParameters = new ItemUriUtil(itemUri).OriginalItemURI();
                    // The flag is computed once and used in both branches: with an Eid it selects
                    // the mailbox-document path, and without one it blocks the element lookup.
                    bool isSiteItem = SiteItems.Any(x => x.ItemUriPrefix == strParameters);
                    // An Eid marks the URI as a document, matching the recycle-bin split where
                    // entries with an Eid are documents and the others are elements.
                    if (strParameters.HasEid)
                    {
                        if (isSiteItem)
                        {
                            MailBoxDocument mbDoc = GetMailBoxDocument(itemUri);
                            if (mbDoc !=null)
                            {
                                string breadcrumb = GetBreadcrumb(itemUri);
                                var list = MailFieldViewSettings.GetDefaultMailViewSettings();
                                // The name comes from the default mail view settings, not from a
                                // stored format. SingleOrDefault passes null when no Name entry
                                // exists and throws when there is more than one.
                                ToolTipField nameField = MyGetToolTipField(mbDoc, list.SingleOrDefault(c => c.Id == (int) MailField.Name));
                                // Unlike the document and element branches, Name is not filtered
                                // out here, so an enabled Name setting also appears in Fields.
                                IEnumerable<MailFieldViewSettings> mailFieldsArray = list.Where(c => c.IsEnabled && !c.DontShowInTooltip).OrderBy(c => c.SortPosition).ToArray();
                                ToolTipField[] fieldsArray = mailFieldsArray.Select(c => MyGetToolTipField(mbDoc, c)).ToArray();
                                ret = new ToolTipData { Name = nameField, Breadcrumb = breadcrumb, Fields = fieldsArray };
                            }
                        }
                        else if (!SiteItems.Any(x => x.ItemUriPrefix == strParameters.ItemTypeAndDatabaseAndEID)) 
                        {
                            HierarchyDocument doc = GetDocument(itemUri, false);
                            if (doc!=null)
                            {
                                ElementFormat format = GetElementFormatByItemUri(itemUri);
                                // When no format is registered for this URI, format 0 is used, so
                                // the Name lookup below still has a format to read from.
                                if (format==null)
                                {
                                    format = GetElementFormat(0);
                                }
                                string breadcrumb = GetBreadcrumb(itemUri);
                                ToolTipField nameField = MyGetToolTipField(doc, format.GetSetting(DocumentField.Name));
                                // Name is excluded because it is already returned separately.
                                // Fields are ordered by SortPosition, so settings with positions 3
                                // and 1 come out as 1 then 3.
                                var fieldsArray = format.DocumentFieldViewSettings.Where(c => c.IsEnabled && !c.DontShowInTooltip && c.Id != (int) DocumentField.Name).OrderBy(c => c.SortPosition).Select(c=>MyGetToolTipField(doc,c)).ToArray();
                                ret = new ToolTipData { Name = nameField, Breadcrumb = breadcrumb, Fields = fieldsArray };
                            }
                        }
                    }
                    else if (!isSiteItem)
                    {
                        HierarchyElement element = GetHierarchyElement(itemUri);
                        if (element!=null)
                        {
                            // The format is chosen by the element's own FormatId rather than by
                            // the URI, as the document branch does.
                            ElementFormat format = GetElementFormat(element.FormatId);
                            string breadcrumb = GetBreadcrumb(itemUri);
                            ToolTipField nameField = MyGetToolTipField(element, format.GetSetting(ElementField.Name));
                            IEnumerable<ElementFieldViewSettings> fieldsEnumarable = format.ElementFieldViewSettings.Where(c => c.IsEnabled && !c.DontShowInTooltip && c.Id != (int) ElementField.Name).OrderBy(c => c.SortPosition);
                            ToolTipField[] fieldsArray = fieldsEnumarable.Select(c => MyGetToolTipField(element, c)).ToArray();
                            ret = new ToolTipData {Name = nameField, Breadcrumb = breadcrumb, Fields = fieldsArray};
                        }
                    }
                }
            }

            Extensions.MyInfo( log, @"""End""");
            log.Debug(() => $"□ {ret}");
            return ret;
        }

        
        #endregion

        #region RecycleBin

        /// <summary>
        /// Only entries without an Eid, meaning elements, are returned. Entries with an empty
        /// ItemUri are skipped silently, and failed lookups are logged and skipped. The list is
        /// returned in the order the recycle bin supplies it.
        /// </summary>
        public List<HierarchyElement> GetRecycleBinElements()
        {
            log.Info(() => "Start");
            List<HierarchyElement> elements = new List<HierarchyElement>();
            List<RecycleBinEntry> recycleBinEntries = norneniaWcf.RecycleBinListAll();

            foreach (var entry in recycleBinEntries)
            {
                if (entry.Eid == null)
                {
                    if (!string.IsNullOrEmpty(entry.ItemUri))
                    {
                        try
                        {
                            var element = GetHierarchyElement(entry.ItemUri);
                            if (element != null) elements.Add(element);
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex, $"Could not get the object for itemuri: {entry.ItemUri}");
                        }
                    }
                }
            }
            return elements;
        }

        public List<HierarchyDocument> GetRecycleBinDocuments()
        {
            Extensions.MyInfo( log, @"""Start""");
            List<HierarchyDocument> docs = new List<HierarchyDocument>();
            List<RecycleBinEntry> recycleBinEntries = norneniaWcf.RecycleBinListAll();
            // The field labels are read once and the same value is passed to every
            // GetDocumentInternal call in the loop.
            var binEntries = FieldLabels;

            foreach (var entry in recycleBinEntries)
            {
                // Only entries with an Eid count as documents here, which is the complement of
                // GetRecycleBinElements.
                if (entry.Eid != null)
                {
                    if (!string.IsNullOrEmpty(entry.ItemUri))
                    {
                        try
                        {
                            HierarchyDocument doc = GetDocumentInternal(entry.ItemUri, true, binEntries, null);
                            if (doc != null) docs.Add(doc);
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex, $@"Could not get HierarchyDocument({entry.ItemUri.ToStringEx()})");
                        }
                    }
                }
            }

            Extensions.MyInfo( log, @"""End""");
            log.Debug(() => $"□ docs.Count:{docs.Count}");
            return docs;
        }

        #endregion

        #region Favorites

        /// <summary>
        /// Passing true to Obsolete makes any call to this method a compile error, so it stays only
        /// as a callable signature and is not used by code that compiles.
        /// </summary>
        [Obsolete("Replaced with GetFavoriteElementsWithLinks(). Will be removed after 2020.4!", true)]
        public List<HierarchyElement> GetFavoriteElements()
        {
            log.Info(() => "Start");
            List<HierarchyElement> elements = new List<HierarchyElement>();
            
            foreach (var link in norneniaWcf.UserGetElementLinks().Where(c => c.Type == (int)eLinkType.Element))
            {
                var itemUri = new ItemURI(link.Url);
                // Links whose URI points at the link itself are skipped before any lookup.
                if (itemUri.IsLinkItselve) continue;
                try
                {
                    var element = GetHierarchyElement(link.Url);
                    if (element != null) elements.Add(element);
                }
                catch (Exception ex)
                {
                    log.Exception(ex, $"Could not get the object for itemuri: {link.Url}");
                }
            }

            elements = elements.OrderBy(c => c.Name).ToList();

            return elements;
        }

        /// <summary>
        /// Resolves element links and search-engine selection links into elements. Unlike the
        /// obsolete variant, it does not skip self-referencing links.
        /// </summary>
        public List<HierarchyElement> GetFavoriteElementsWithLinks()
        {
            log.Info(() => "Start");
            List<HierarchyElement> elements = new List<HierarchyElement>();

            foreach (var link in norneniaWcf.UserGetElementLinks().Where(c => c.Type == (int)eLinkType.Element || c.Type == (int)eLinkType.SearchEngineSelection))
            {
                try
                {
                    var element = GetHierarchyElement(link.Url);
                    if (element != null) elements.Add(element);
                }
                catch (Exception ex)
                {
                    log.Exception(ex, $"Could not get the object for itemuri: {link.Url}");
                }
            }

            // Sorting uses the default string comparer, so elements with a null Name come first.
            elements = elements.OrderBy(c => c.Name).ToList();

            return elements;
        }

        /// <summary>
        /// Document links are resolved with the same GetDocument(url, false) call the tooltip path
        /// uses. Each failure is logged and skipped, and the result is sorted by Name.
        /// </summary>
        public List<HierarchyDocument> GetFavoriteDocuments()
        {
            log.Info(() => "Start");
            List<HierarchyDocument> docs = new List<HierarchyDocument>();

            foreach (var link in norneniaWcf.UserGetElementLinks().Where(c => c.Type == (int)eLinkType.Document))
            {
                try
                {
                    HierarchyDocument doc = GetDocument(link.Url, false);
                    if (doc != null) docs.Add(doc);
                }
                catch (Exception ex)
                {
                    log.Exception(ex, $"Could not get HierarchyDocument({link.Url})");
                }
            }

            docs = docs.OrderBy(c => c.Name).ToList();

            return docs;
        }

        #endregion


    }
}
