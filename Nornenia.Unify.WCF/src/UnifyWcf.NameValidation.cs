/*
 * Builds user resource records for saved searches, documents and hierarchy elements, and checks
 * WebDAV names for elements and documents on create, update and share against a length limit taken
 * from an element format. Search entries are parsed from JSON and can be given a cached total hit
 * count. Document and element entries are loaded by URI, and element avatar images are read from
 * the archive and cached. Name checks resolve an element format by URI or id, falling back to the
 * complete default format, then pick the identification or number length, with 100 passed as the
 * fallback. They then hand off to norneniaWcf, DocDeskModule or HierarchyModule, and a helper
 * flattens hierarchy elements into dictionaries keyed by schema map common names.
 */
namespace Nornenia.Unify.WCF
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;

    using inPoint.Common;

    using Nornenia.API;
    using Nornenia.Archive;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using Nornenia.Unify.Common;
    using Nornenia.Unify.Common.Search;

    using workplace;
    using wpcommon;

    using HierarchyModule = global::HierarchyModule.HierarchyModule;
    using DocDeskModule = workplace.server.docdeskmodule.DocDeskModule;

    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Public methods

        /// <summary>
        /// Turns one stored user resource entry into a MyUserResource, choosing the path by
        /// resourceType: Search, Document (only when item parses to a URI with an EID) or Elements.
        /// A rejected search string, a missing document or element, any other type or any exception
        /// gives null, so callers must treat null as an entry to skip.
        /// </summary>
        private MyUserResource BuildUserResource(string key, long id, DateTime date, string item, string name, MyUserResourceItem someField, MyUserResourceType resourceType, bool loadImage, bool useCache, NorneniaDBConnection norneniaDbConn = null)
        {
            try
            {
                if (resourceType == MyUserResourceType.Search)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        // Strings containing either marker, or not starting with "{", are not
                        // parsed as JSON queries and are dropped here with a null result.
                        if (item.Contains("INPISSTART") || item.Contains("INPISSUCHE") || !item.StartsWith("{"))
                        {
                            return null;
                        }

                        SearchQuery query = null;

                        // A parse failure is logged and leaves query null, which the next check
                        // turns into a null result instead of an exception.
                        try
                        {
                            query = SerializationHelper.FromJSONSearchQuery(item);
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex, "GetUnifyItemFeed - SearchQuery - DeserializeObject<SearchQuery> - " + item.ToStringEx());
                        }

                        if (query == null)
                        {
                            return null;
                        }

                        // Count stays null when useCache is false or the count search fails, so
                        // the resource is still returned, only without a count.
                        int? itemCount = null;

                        if (useCache)
                        {
                            // The cache key includes the resource key, so each stored search keeps
                            // its own count entry.
                            var keyCount = "GetUnifyItemFeed - SearchQuery - ItemsCount - " + key;
                            var itemCountCache = keyCount.Get<int?>();

                            if (itemCountCache != null)
                            {
                                itemCount = itemCountCache.Value;
                            }
                            else
                            {
                                try
                                {
                                    // Only the total is needed, so the query is cut to a page size
                                    // of one before searching; the parsed query is not used for
                                    // anything else afterwards apart from the error log.
                                    query.PageSize = 1;

                                    var searchResult = SearchFreeText(query);
                                    itemCount = searchResult.TotalCount;

                                    // A failing search skips this line, so no entry is written and
                                    // the next call searches again.
                                    keyCount.SetAbsolute(itemCount, 10.0);
                                }
                                catch (Exception ex)
                                {
                                    log.Exception(ex, "GetUnifyItemFeed - SearchQuery - SEARCH FreeText - " + query.ToStringEx());
                                }
                            }
                        }

                        // The raw JSON string is kept in Search, not the parsed query, and Name
                        // comes from the name parameter.
                        return new MyUserResource
                        {
                            Name = name,
                            ResourceItem = someField,
                            ResourceType = resourceType,
                            Key = key,
                            ID = id,
                            Date = date,
                            Search = item,
                            Count = itemCount
                        };
                    }
                }

                // An empty search string also reaches this point, since the Search block only
                // returns for non-empty items; any exception from building the URI lands in the
                // outer catch.
                var itemURI = new ItemURI(item);

                // Documents need an EID in the URI; the Elements branch below has no such check.
                if (itemURI.HasEid && resourceType == MyUserResourceType.Document)
                {
                    var document = GetDocument(item, false);

                    if (document == null)
                    {
                        return null;
                    }

                    // Unlike the search branch, Name comes from the document's WebDavName and the
                    // name parameter is ignored; Description is the date converted to local time
                    // and formatted with the current culture.
                    var result = new MyUserResource
                    {
                        ItemUri = document.ItemUri,
                        Name = document.WebDavName,
                        ResourceItem = someField,
                        ResourceType = resourceType,
                        SiteType = GetHierarchySiteType((string)itemURI),
                        Breadcrumb = GetBreadcrumb(document.ItemUri),
                        Key = key,
                        ID = id,
                        Date = date,
                        Description = date.ToLocalTime().ToString()
                    };

                    return result;
                }

                if (resourceType == MyUserResourceType.Elements)
                {
                    var element = GetHierarchyElement(item);

                    if (element == null)
                    {
                        return null;
                    }

                    byte[] image = null;

                    // Images load only when asked for and when the element has an ImageEID;
                    // otherwise Image stays null.
                    if (loadImage)
                    {
                        if (!string.IsNullOrEmpty(element.ImageEID))
                        {
                            // Avatar bytes are cached per image EID, so elements sharing one image
                            // share one cache entry.
                            var cacheKey = "GetHierarchyAvatarImage_" + element.ImageEID;
                            var cacheItem = cacheKey.Get<byte[]>();

                            if (cacheItem != null)
                            {
                                image = cacheItem;
                            }
                            else
                            {
                                // The archive is opened for the current user with the optional
                                // caller connection; when norneniaDbConn is null, what
                                // SetDbConnection does with it is decided by the archive helper.
                                var archive = NorneniaArchiveHelper.ConnectForUser(norneniaWcf.CurrentNorneniaUser);
                                archive.SetDbConnection(archive.GetArchiveID("USER"), norneniaDbConn);

                                // Only the first content of the retrieved item is read; if there
                                // is none, contents is null, the next line throws, and the outer
                                // catch turns the whole call into null.
                                var contents = archive.Retrieve(new EID(element.ImageEID)).Contents.ToList().FirstOrDefault();

                                // Both the archive file and the buffer are disposed after copying;
                                // the bytes survive through ToArray.
                                using (var fileOut = archive.GetFile(contents.File.Id))
                                using (var writeStream = new MemoryStream())
                                {
                                    fileOut.File.CopyTo(writeStream);
                                    image = writeStream.ToArray();
                                }

                                cacheKey.SetAbsolute(image, 10.0);
                            }
                        }
                    }

                    // Name and Description come from the element itself, not from the name
                    // parameter.
                    return new MyUserResource
                    {
                        ItemUri = element.ItemUri,
                        Name = element.WebDavName,
                        ResourceItem = someField,
                        ResourceType = resourceType,
                        SiteType = GetHierarchySiteType((string)itemURI),
                        Breadcrumb = GetBreadcrumb(element.ItemUri),
                        Key = key,
                        ID = id,
                        Date = date,
                        Image = image,
                        Description = element.Description
                    };
                }
            }
            catch (Exception ex)
            {
                // Both messages are passed as lambdas, so the strings are only built if the logger
                // invokes them.
                log.Info(() => ex.Message + "\r\n\r\nStack Trace:" + ex.StackTrace);
                log.Debug(() => "PATH:" + item + "\r\nKey:" + key + "\r\nName:" + name + "\r\nResourceItem:" + someField + "\r\nResourceType:" + resourceType + "\r\nLoadImage:" + loadImage + "\r\nUseCache:" + useCache);
            }

            // Reached after a caught exception and for every entry not handled by the Search,
            // Document or Elements branches above.
            return null;
        }

        /// <summary>
        /// With error set to true, any compiled call to this method is a build error, while the
        /// operation itself stays on the class.
        /// </summary>
        [Obsolete("This method was replaced with UnifyWCF.ValidateNameForUpdate and UnifyWCF.ValidateDocumentNameForCreate! Will be removed after 2020.4!", error: true)]
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUnique DocumentIsNameUnique(string textUri, string webDavName)
        {
            // The limit comes from the document number setting of the format resolved from
            // textUri.
            var maxWebDavNameLength = GetDocumentNameLength(textUri);
            return DocDeskModule.Instance.DocumentIsNameUnique(textUri, webDavName, maxWebDavNameLength);
        }

        /// <summary>
        /// Reads MaxLength of the format's document number setting with 100 passed to GetValue as
        /// fallback; ResolveElementFormat substitutes the default format for a missing one.
        /// </summary>
        private int GetDocumentNameLength(string textUri)
        {
            return ResolveElementFormat(textUri)
                .GetSetting(DocumentField.Number)
                .GetValue(s => s.MaxLength, 100);
        }

        [Obsolete("This method was replaced with UnifyWCF.ValidateNameForUpdate and UnifyWCF.ValidateElementNameForCreate! Will be removed after 2020.4!", error: true)]
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUnique ElementIsNameUnique(string parentUri, string webDavName)
        {
            var maxWebDavNameLength = GetDocumentNameLength(parentUri);
            return HierarchyModule.Instance.ItemIsNameUnique(parentUri, webDavName, maxWebDavNameLength);
        }

        /// <summary>
        /// Same shape as GetDocumentNameLength, but reads ElementLength of the element
        /// identification setting.
        /// </summary>
        private int GetElementNameLength(string textUri)
        {
            return ResolveElementFormat(textUri)
                .GetSetting(ElementField.Identification)
                .GetValue(s => s.ElementLength, 100);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUnique ValidateElementNameForCreate(string webDavName, string parentElementItemUri, int elementFormatId)
        {
            // The stopwatch gets the operation name and arguments and is disposed when the block
            // exits, including on exceptions, so every call is measured.
            using (new NorneniaStopWatch(stopWatchLog, "ValidateElementNameForCreate", webDavName, parentElementItemUri, elementFormatId))
            {
                // For a new element the format comes from elementFormatId, the format the new
                // element will use, not from its parent.
                return ValidateNameForCreateCore(webDavName, parentElementItemUri, ResolveElementFormat(elementFormatId), isElement: true);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUnique ValidateDocumentNameForCreate(string webDavName, string parentElementItemUri)
        {
            using (new NorneniaStopWatch(stopWatchLog, "ValidateDocumentNameForCreate", webDavName, parentElementItemUri))
            {
                // For a new document the format is resolved from the parent element's URI, since
                // only that URI is given.
                return ValidateNameForCreateCore(webDavName, parentElementItemUri, ResolveElementFormat(parentElementItemUri), isElement: false);
            }
        }

        /// <summary>
        /// Shared by both create operations: computes the length limit, checks the parent URI, then
        /// dispatches to the element or document check on norneniaWcf.
        /// </summary>
        private NameUnique ValidateNameForCreateCore(string webDavName, string parentElementItemUri, ElementFormat elementFormat, bool isElement)
        {
            var maxWebDavNameLength = GetNameLengthLimit(isElement, elementFormat);

            // The parent must be an element; VerifyNoDocument receives the message used when a
            // document URI is passed.
            var itemUri = new ItemUriUtil(parentElementItemUri)
                .VerifyNoDocument("ParentElementItemUri should never be a document URI!");

            if (isElement)
            {
                return norneniaWcf.ValidateElementNameForCreate(itemUri, webDavName, maxWebDavNameLength);
            }
            else
            {
                return norneniaWcf.ValidateDocumentNameForCreate(itemUri, webDavName, maxWebDavNameLength);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUnique ValidateElementNameForUpdate(string newWebDavName, string elementItemUri)
        {
            using (new NorneniaStopWatch(stopWatchLog, "ValidateElementNameForUpdate", newWebDavName, elementItemUri))
            {
                // On update the item's own URI picks the format, so a rename is checked against
                // the format the item already has.
                return ValidateNameForUpdateCore(newWebDavName, elementItemUri, ResolveElementFormat(elementItemUri), isElement: true);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUnique ValidateDocumentNameForUpdate(string newWebDavName, string documentItemUri)
        {
            using (new NorneniaStopWatch(stopWatchLog, "ValidateDocumentNameForUpdate", newWebDavName, documentItemUri))
            {
                return ValidateNameForUpdateCore(newWebDavName, documentItemUri, ResolveElementFormat(documentItemUri), isElement: false);
            }
        }

        private NameUnique ValidateNameForUpdateCore(string newWebDavName, string itemUri, ElementFormat elementFormat, bool isElement)
        {
            var maxWebDavNameLength = GetNameLengthLimit(isElement, elementFormat);

            // Unlike the create path, the URI gets no document check here, since it names the item
            // itself, which may be a document.
            var itemUriUtil = new ItemUriUtil(itemUri);

            if (isElement)
            {
                return norneniaWcf.ValidateElementNameForUpdate(itemUriUtil, newWebDavName, maxWebDavNameLength);
            }
            else
            {
                return norneniaWcf.ValidateDocumentNameForUpdate(itemUriUtil, newWebDavName, maxWebDavNameLength);
            }
        }

        /// <summary>
        /// Elements use ElementLength of the identification setting, documents MaxLength of the
        /// number setting, each with 100 passed as fallback; for example isElement false with a
        /// number MaxLength of 50 gives a limit of 50.
        /// </summary>
        private static int GetNameLengthLimit(bool isElement, ElementFormat elementFormat)
        {
            if (isElement)
            {
                return elementFormat
                    .GetSetting(ElementField.Identification)
                    .GetValue(s => s.ElementLength, 100);
            }
            else
            {
                return elementFormat
                    .GetSetting(DocumentField.Number)
                    .GetValue(s => s.MaxLength, 100);
            }
        }

        /// <summary>
        /// A lookup exception is logged at error level and, like a null result, replaced by the
        /// complete default element format, so lookup failures never reach the callers.
        /// </summary>
        private ElementFormat ResolveElementFormat(string textUri)
        {
            ElementFormat result = null;

            try
            {
                result = GetElementFormatByItemUri(textUri);
            }
            catch (Exception ex)
            {
                log.Error($"UnifyWcf.GetMaxWebDavNameLength - element format for textUri {textUri} not found", ex);
            }

            if (result == null)
            {
                result = ElementFormat.GetCompleteDefaultElementFormat();
            }

            return result;
        }


        /// <summary>
        /// Same fallback as the URI overload, keyed by format id; an id that fails to resolve
        /// yields the default format after logging.
        /// </summary>
        private ElementFormat ResolveElementFormat(int elementFormatId)
        {
            ElementFormat result = null;

            try
            {
                result = GetElementFormat(elementFormatId);
            }
            catch (Exception ex)
            {
                log.Error($"UnifyWcf.GetMaxWebDavNameLength - element format for elementFormatId {elementFormatId} not found", ex);
            }

            return result ?? ElementFormat.GetCompleteDefaultElementFormat();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUnique HierarchyShareIsNameUnique(string textUri, string webDavName)
        {
            // A URI with an EID sets isDocument, so the document number limit applies; any other
            // URI, including one that fails to parse, uses the element identification limit.
            var isDocument = IsElementItemUri(textUri);
            var elementFormat = ResolveElementFormat(textUri);
            var maxWebDavNameLength = GetNameLengthLimit(!isDocument, elementFormat);
            // The share check gets only the name, the document flag and the limit, not textUri
            // itself.
            return HierarchyModule.Instance.ShareIsNameUnique(webDavName, isDocument, maxWebDavNameLength);
        }

        /// <summary>
        /// Returns HasEid of the parsed URI; a parse exception is logged and reported as false
        /// instead of propagating.
        /// </summary>
        private bool IsElementItemUri(string textUri)
        {
            try
            {
                var itemUri = new ItemURI(textUri);
                return itemUri.HasEid;
            }
            catch (Exception ex)
            {
                log.Error($"UnifyWcf.GetTargetNameFromItemUri- itemUri for textUri {textUri} not found", ex);
                return false;
            }
        }

        /// <summary>
        /// Produces one dictionary per element in input order, with one key per schema map entry's
        /// CommonName.
        /// </summary>
        private List<Dictionary<string, object>> ConvertElementsToDictionaries(ItemUriUtil parentElementItemUri, List<HierarchyElement> items,
            ElementFormat elementFormat, SchemaMap schemaMap)
        {
            var itemsList = new List<Dictionary<string, object>>();

            foreach (var item in items)
            {
                var dataRow = new Dictionary<string, object>();

                foreach (SchemaMapValue schemaValue in schemaMap)
                {
                    // Item URI and status come from properties rather than the format indexer; the
                    // status is stored as its int value.
                    if (SchemaMap.ITEMURI.EqualsColumn(schemaValue))
                    {
                        dataRow[schemaValue.CommonName] = item.ItemUri;
                    }
                    else if (SchemaMap.ITEM_STATUS.EqualsColumn(schemaValue))
                    {
                        dataRow[schemaValue.CommonName] = (int)item.ItemStatus;
                    }
                    else
                    {
                        // All other columns are read through the item's indexer with the element
                        // format.
                        var val = item[schemaValue.CommonName, elementFormat];

                        // Null and DBNull values are left out, so a missing value shows as an
                        // absent key rather than a null entry, while ITEMURI and ITEM_STATUS keys
                        // are always set.
                        if (val != null && val != DBNull.Value)
                        {
                            dataRow[schemaValue.CommonName] = val;
                        }
                    }
                }

                // Every item adds a row, even one with no values, so the output count equals the
                // input count and an empty list gives an empty result.
                itemsList.Add(dataRow);
            }

            return itemsList;
        }
        #endregion Public methods
    }
}
