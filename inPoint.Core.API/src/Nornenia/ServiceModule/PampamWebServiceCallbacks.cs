/*
 * Serves as the callback set that an item-validation component uses to read hierarchy elements and
 * documents, validate names, move or copy documents and folders, check rights and report problems.
 * Most methods wrap a blocking call on one of the two service clients given to the constructor,
 * and return a result-and-exception tuple instead of throwing. A few fixed item URIs are answered
 * from static elements without any service call. Move and copy first turn the source document's
 * fields into a NorneniaDocument through DocumentFactory and SetField, and look up archive options
 * for the target from lazily loaded server settings. The Show* callbacks never return normally;
 * each throws an ApiException with status 500.
 */
using Nornenia.API;
using Nornenia.WCF;
using inPoint.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Unify.WCF;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using DocumentRights = Nornenia.Security.DocumentRights;
using NameValue = Nornenia.API.NameValue;

namespace Nornenia.ServiceModule
{
    /// <summary>
    /// Apart from the two service clients, the only state is two lazily filled caches, so an
    /// instance keeps the hierarchy areas and server settings it first loaded successfully for as
    /// long as it lives.
    /// </summary>
    internal class PampamWebServiceCallbacks : IItemValidationsUtils_Callbacks
    {
        private readonly IUnifyWcf unifyWcf;
        private readonly INorneniaWCF norneniaWcf;

        private const int RecycledDocumentsId = int.MaxValue;
        private const int SharedDocumentsId = int.MaxValue - 1;
        private const int FavoritesRootId = int.MaxValue - 2;
        private const int FavoritesSearchRootId = int.MaxValue - 3;
        private const string RecycledDocumentsName = "Dokumente";
        private const string SharedDocumentsName = "Dokumente";
        private const string FavoritesRootName = "Favoriten";
        private const string FavoritesSearchRootName = "Such Favoriten";

        /// <summary>
        /// Stays null until all_hierarchy_areas first loads the list successfully.
        /// </summary>
        private List<SiteItem> all_hierarchy_areas_cache;

        /// <summary>
        /// Callers can pass an instance as the payload of a Show* method to choose the logging
        /// event of the thrown ApiException; any other payload, including null, falls back to
        /// GeneralRequestError.
        /// </summary>
        public class LoggingEvents
        {
            public inPoint.Core.SDK.Shared.LoggingEvents loggingEvent;
        }


        public PampamWebServiceCallbacks(IUnifyWcf unifyWcf_, INorneniaWCF norneniaWcf_)
        {
            // Rejecting null here fails at construction, rather than later as a
            // NullReferenceException inside each call's result tuple.
            unifyWcf = unifyWcf_ ?? throw new ArgumentNullException(nameof(unifyWcf_));
            norneniaWcf = norneniaWcf_ ?? throw new ArgumentNullException(nameof(norneniaWcf_));
        }

        List<SiteItem> all_hierarchy_areas
        {
            get
            {
                // A null service result is stored as an empty list, so it is not fetched again. An
                // exception returns a fresh empty list without storing it, so the next access
                // retries the service.
                if (all_hierarchy_areas_cache == null)
                    try
                    {
                        this.all_hierarchy_areas_cache = unifyWcf.ListHierarchyAreas(HierarchySiteType.None) ?? new List<SiteItem>();
                    }
                    catch (Exception ex)
                    {
                        return new List<SiteItem>();
                    }

                return all_hierarchy_areas_cache;
            }
        }

        /// <summary>
        /// Together with the three elements below, this is handed out by Element_GetAsync for its
        /// exact ItemUri without contacting the service.
        /// </summary>
        private static readonly HierarchyElement RecycledDocumentsElement = new()
        {
            Id = int.MaxValue, ItemUri = "knota:/Documents/Dokumente", ElementType = ElementType.Special,
            WebDavName = "Dokumente",
        };

        private static readonly HierarchyElement SharedDocumentsElement = new()
        {
            Id = int.MaxValue - 1, ItemUri = "knota:/Documents/Dokumente", ElementType = ElementType.Special,
            WebDavName = "Dokumente",
        };

        private static readonly HierarchyElement FavoritesRootElement = new()
        {
            Id = int.MaxValue - 2, ItemUri = "knota:/webroot/Favoriten", ElementType = ElementType.Area,
            WebDavName = "Favoriten", SiteType = HierarchySiteType.App
        };

        private static readonly HierarchyElement FavoritesSearchRootElement = new()
        {
            Id = int.MaxValue - 3, ItemUri = "knota:/webroot/Such Favoriten", ElementType = ElementType.Area,
            WebDavName = "Such Favoriten", SiteType = HierarchySiteType.App
        };


        public Task<(HierarchyElement, Exception)> Element_GetAsync(string itemUri)
        {

            // string.Equals compares ordinally and case-sensitively, so "knota:/webroot/favoriten"
            // does not match and goes to the service lookup below.
            if (string.Equals(itemUri, "knota:/webroot/Favoriten"))
                return Task.FromResult((FavoritesRootElement, (Exception)null));

            if (string.Equals(itemUri, "knota:/webroot/Such Favoriten"))
                return Task.FromResult((FavoritesSearchRootElement, (Exception)null));

            if (string.Equals(itemUri, "knota:/Documents/Dokumente"))
                return Task.FromResult((RecycledDocumentsElement, (Exception)null));
            if (string.Equals(itemUri, "knota:/Documents/Dokumente"))
                return Task.FromResult((SharedDocumentsElement, (Exception)null));

            // Every other URI goes to the service. A thrown exception comes back as (null, ex)
            // instead of propagating.
            try
            {
                var hierarchyElement = unifyWcf.GetHierarchyElement(itemUri);
                return Task.FromResult((hierarchyElement, (Exception)null));
            }
            catch (Exception ex)
            {
                return Task.FromResult(((HierarchyElement)null, ex));
            }
        }

        /// <summary>
        /// The level count comes from the other client, not from unifyWcf. On failure the tuple
        /// holds 0 and the exception.
        /// </summary>
        public Task<(int, Exception)> Element_GetLevelCountAsync(string itemUri) =>
            RunSafe(() => norneniaWcf.RepositoryLevelCountItem(itemUri));

        public async Task<(List<ItemLink>, Exception)> ItemLinks_GetLinksInFolder(ItemURI targetFolderItemUriOrLink)
        {
            // These two argument checks sit outside the try block, so they throw to the caller
            // instead of being returned in the tuple.
            if (targetFolderItemUriOrLink is null)
                throw new ArgumentNullException(nameof(targetFolderItemUriOrLink));

            if (targetFolderItemUriOrLink.HasEid)
                throw new ArgumentException($"Link wird nicht unterstützt: {targetFolderItemUriOrLink}",
                    nameof(targetFolderItemUriOrLink));

            // Links are looked up against the plain target URI, without its link id.
            var itemUriWithoutLinkId = targetFolderItemUriOrLink.GetLinkedItemUri();

            try
            {
                var rv = unifyWcf.ItemLink_GetLinksToTarget(itemUriWithoutLinkId, ItemLinkType.Folder);

                // When the caller addressed the folder through a link, each returned link gets the
                // caller's URI as its Target and TargetItemUri. Results then point at the link
                // path rather than the plain item.
                if (targetFolderItemUriOrLink.HasLink && rv is not null)
                {
                    if (rv.IsAny())
                        rv.ForEach(x =>
                        {
                            x.Target = targetFolderItemUriOrLink;
                            x.TargetItemUri = targetFolderItemUriOrLink;
                        });
                }

                return (rv, null);
            }
            catch (Exception ex)
            {
                // Only the failure path yields before returning, so a success completes
                // synchronously and an error result completes asynchronously.
                await Task.Yield();
                return (null, ex);
            }
        }

        public Task<(NameUnique, Exception)> Document_ValidateNameForCreateAsync(string webDavName,
            string parentElementItemUri) =>
            RunSafe(() => unifyWcf.ValidateDocumentNameForCreate(webDavName, parentElementItemUri));

        public Task<(HierarchyDocument, Exception)> Document_GetByItemUriAsync(string documentItemUri,
            bool returnDeleted = false) =>
            RunSafe(() => unifyWcf.GetDocument(documentItemUri, returnDeleted));

        public Task<(Nornenia.Unify.Common.ElementFormat, Exception)> ElementFormat_GetByIdAsync(int ownerFormatId) =>
            RunSafe(() => unifyWcf.GetElementFormat(ownerFormatId));

        public Task<(NameUnique, Exception)> Element_ValidateNameForCreateAsync(string webDavName,
            string parentElementItemUri, int elementFormatId) =>
            RunSafe(() => unifyWcf.ValidateElementNameForCreate(webDavName, parentElementItemUri, elementFormatId));

        public async Task<(string, Exception)> Document_MoveAsync(HierarchyDocument sourceDocument,
            string targetItemUri)
        {
            // DocumentFactory and the archive-option lookup run outside RunSafe. Exceptions they
            // raise, such as a NullReferenceException for a null sourceDocument, propagate instead
            // of landing in the tuple.
            var norneniaDoc = DocumentFactory(sourceDocument);
            var archiveOptions = this.GetArchiveOptionsOfTarget(targetItemUri);

            return await RunSafe(() =>
                norneniaWcf.DocumentMove(sourceDocument.ItemUri, targetItemUri, norneniaDoc, archiveOptions));
        }

        public async Task<(string, Exception)> Document_CopyAsync(HierarchyDocument sourceDocument,
            string targetItemUri)
        {
            var norneniaDoc = DocumentFactory(sourceDocument);
            var archiveOptions = this.GetArchiveOptionsOfTarget(targetItemUri);

            // archiveOptions may be null when the target has no matching archive option.
            return await RunSafe(() =>
                norneniaWcf.DocumentCopy(sourceDocument.ItemUri, targetItemUri, norneniaDoc, archiveOptions));
        }

        public Task<(string, Exception)> Element_MoveAsync(HierarchyElement sourceFolder, HierarchyElement targetFolder) =>
            RunSafe<string>(()=> norneniaWcf.RepositoryMoveItem(sourceFolder.ItemUri, targetFolder.ItemUri, sourceFolder.ToNameValueList()));

        /// <summary>
        /// Builds the payload for move and copy. Name is taken from Subject only when Subject is a
        /// non-blank string; otherwise it stays unset. SetField adds exactly one Desc entry per
        /// call, so Desc gets nine fixed entries plus one per extra field. A field that is both
        /// fixed and an extra field, such as Subject, produces two entries.
        /// </summary>
        private static NorneniaDocument DocumentFactory(HierarchyDocument sourceDocument)
        {
            var rv = new NorneniaDocument
            {
                Desc = new List<NameValue>() { }
            };


            var rawValue = sourceDocument[DocumentField.Subject];
            if (rawValue is not null)
            {
                if (rawValue is string)
                {
                    if (!String.IsNullOrWhiteSpace((rawValue.ToString())))
                    {
                        rv.Name = (rawValue.ToString());
                    }
                }
            }

            SetField(rv, sourceDocument, DocumentField.Subject);
            SetField(rv, sourceDocument, DocumentField.Author);
            SetField(rv, sourceDocument, DocumentField.SignerPerson);
            SetField(rv, sourceDocument, DocumentField.Recipient);
            SetField(rv, sourceDocument, DocumentField.Link);
            SetField(rv, sourceDocument, DocumentField.ObjektAlsString);
            SetField(rv, sourceDocument, DocumentField.Reference);
            SetField(rv, sourceDocument, DocumentField.NumberOfTermsAgreed);
            SetField(rv, sourceDocument, DocumentField.DocumentType);

            // A null or empty ExtraFields adds nothing beyond the fixed fields.
            if (sourceDocument.ExtraFields != null)
                if (sourceDocument.ExtraFields.Count > 0)
                    foreach (var field in sourceDocument.ExtraFields)
                        SetField(rv, sourceDocument, field.Key);

            return rv;
        }

        private ArchiveOptions GetArchiveOptionsOfTarget(string targetItemUri) =>
            GetArchiveOptionsOfTarget(new ItemURI(targetItemUri));

        private ArchiveOptions GetArchiveOptionsOfTarget(ItemURI targetItemUri)
        {
            if (ServerSettings.ServerSettings is null) return null;
            // Finds the archive option that applies to the target URI. If one exists, only its
            // retention months and storage scheme id are copied into the options sent to the
            // service; otherwise the result is null.
            var rv = ServerSettings.ServerSettings.ArchiveOptionFind(targetItemUri);

            if (rv is not null)
            {
                var archiveOptions = new ArchiveOptions()
                {
                    ExplicitRetentionTimeMonths = rv.RetentionTimeMonth,
                    ExplicitStorageSchemeId = rv.StorageScheme
                };


                return archiveOptions;
            }

            return null;
        }

        /// <summary>
        /// An extra field, when present, takes precedence over the document's indexer value. The
        /// value is then tested by runtime type: a meaningful value is added as is, and an empty
        /// one is added with a null Value. For example, "" becomes null, an int 0 becomes null, and
        /// 5 stays 5.
        /// </summary>
        public static void SetField(NorneniaDocument rv, HierarchyDocument sourceDocument, DocumentField documentField)
        {
            var extraField = sourceDocument.GetExtraField(documentField);
            object val = null;
            if (extraField is null)
            {
                val = sourceDocument[documentField];
            }
            else
            {
                val = extraField.GetValue();
            }

            if (val is not null)
            {
                if (val is string)
                {
                    if (!(String.IsNullOrWhiteSpace(val.ToString())))
                    {
                        rv.Desc.Add(new NameValue
                        {
                            Name = HierarchyDocument.ColumnName(documentField),
                            Value = val
                        });
                        return;
                    }
                }

                if (val is int)
                {
                    if ((Convert.ToInt32(val)) != 0)
                    {
                        rv.Desc.Add(new NameValue
                        {
                            Name = HierarchyDocument.ColumnName(documentField),
                            Value = val
                        });
                        return;
                    }
                }

                // A boxed decimal matches this nullable pattern and is always kept, so 0m is sent
                // as 0, unlike an int zero.
                if (val is decimal?)
                {
                    rv.Desc.Add(new NameValue
                    {
                        Name = HierarchyDocument.ColumnName(documentField),
                        Value = val
                    });
                    return;
                }

                if (val is DateTime?)
                {
                    // Dates up to and including the SQL Server minimum datetime's date count as
                    // empty, default(DateTime) among them. Such a value fails this test and the
                    // next one, and ends up as a null entry.
                    if ((Convert.ToDateTime(val)) > SqlDateTime.MinValue.Value.Date)
                    {
                        rv.Desc.Add(new NameValue
                        {
                            Name = HierarchyDocument.ColumnName(documentField),
                            Value = val
                        });
                        return;
                    }
                }

                if (val is DateTime)
                {
                    if ((Convert.ToDateTime(val)) > SqlDateTime.MinValue.Value.Date)
                    {
                        rv.Desc.Add(new NameValue
                        {
                            Name = HierarchyDocument.ColumnName(documentField),
                            Value = val
                        });
                        return;
                    }
                }

                // A long is kept whatever its value, including 0.
                if (val is long)
                {
                    rv.Desc.Add(new NameValue
                    {
                        Name = HierarchyDocument.ColumnName(documentField),
                        Value = val
                    });
                    return;
                }

                // A string list is flattened through ToStringJoin with a "#" separator.
                if (val is List<String>)
                {
                    rv.Desc.Add(new NameValue
                    {
                        Name = HierarchyDocument.ColumnName(documentField),
                        Value = ((List<String>)val).ToStringJoin("#")
                    });
                    return;
                }

                // A non-zero enum member is sent as its int value, so a member with value 3
                // becomes 3. The zero member becomes a null entry.
                if (val is Enum)
                {
                    if (Convert.ToInt32(val) != 0)
                    {
                        rv.Desc.Add(new NameValue
                        {
                            Name = HierarchyDocument.ColumnName(documentField),
                            Value = Convert.ToInt32(val)
                        });
                        return;
                    }
                }

                // Any other type, such as bool, and any value that failed its test above, still
                // produces an entry, with a null Value.
                rv.Desc.Add(new NameValue
                {
                    Name = HierarchyDocument.ColumnName(documentField), Value = null
                });
                return;
            }

            // A missing value produces the same null entry, so the field name is always present in
            // Desc.
            rv.Desc.Add(new NameValue
            {
                Name = HierarchyDocument.ColumnName(documentField),
                Value = null
            });
        }

        private UnifyUserData _serverSettings = null;

        private UnifyUserData ServerSettings
        {
            get
            {
                // Cached like all_hierarchy_areas: a null result is stored as an empty
                // UnifyUserData, and an exception returns a fresh one without caching it, so the
                // next access retries.
                if (_serverSettings == null)
                    try
                    {
                        _serverSettings = unifyWcf.GetServerSettings() ?? new UnifyUserData();
                    }
                    catch (Exception ex)
                    {
                        return new UnifyUserData();
                    }

                return _serverSettings;
            }
        }

        public bool Security_IsAllowed(string docUriOrLink, DocumentRights right)
        {
            try
            {
                // Any exception from the rights check is reported as not allowed. The call passes
                // null as its first argument and an empty name/value list.
                return norneniaWcf.IsDocumentOperationAllowed(null, right, docUriOrLink, new List<NameValue>());
            }
            catch
            {
                return false;
            }
        }

        public bool Security_IsAllowed(string itemUri, FolderRights right)
        {
            try
            {
                // Same rule for folder rights: a failed check counts as denied.
                return norneniaWcf.IsItemOperationAllowed(null, right, itemUri, new List<NameValue>());
            }
            catch
            {
                return false;
            }
        }

        public void ShowWarning(string message, string caption, object payload)
        {
            // Even a warning aborts the caller's operation with status 500. The caption is not
            // used by any of these four methods.
            throw new ApiException("Warning: " + message, GetLoggingEvent(payload), 500);
        }

        public void ShowFailure(string message, string caption, object payload)
        {
            throw new ApiException("Failure: " + message, GetLoggingEvent(payload), 500);
        }

        public void ShowNoRight(FolderRights folderRight, string caption, object payload)
        {
            throw new ApiException($"Folder right [{folderRight}] is not allowed.", GetLoggingEvent(payload), 500);
        }

        public void ShowNoRight(DocumentRights documentRight, string caption, object payload)
        {
            throw new ApiException($"Document right [{documentRight}] is not allowed.", GetLoggingEvent(payload), 500);
        }

        private static inPoint.Core.SDK.Shared.LoggingEvents GetLoggingEvent(object payload)
        {
            // For example, a LoggingEvents payload whose loggingEvent is set yields that event; a
            // string payload yields GeneralRequestError.
            return (payload as LoggingEvents)?.loggingEvent ?? inPoint.Core.SDK.Shared.LoggingEvents.GeneralRequestError;
        }

        public HierarchySiteType? GetSiteType(ItemURI itemUri)
        {
            // Uses the first cached area whose HierarchyId equals the URI's HierarchyID. The
            // result is null when nothing matches, which includes the case where the area list
            // could not be loaded.
            var hierachyArea = this.all_hierarchy_areas.FirstOrDefault(x => x.HierarchyId == itemUri?.HierarchyID);
            if (hierachyArea == null)
                return null;
            return hierachyArea.SiteType;
        }

        /// <summary>
        /// func runs synchronously on the calling thread before any await, so a success returns an
        /// already completed task. On failure the method yields once and returns default(T) with
        /// the exception, for example (0, ex) when T is int.
        /// </summary>
        private async Task<(T, Exception)> RunSafe<T>(Func<T> func)
        {
            try
            {
                return (func(), null);
            }
            catch (Exception ex)
            {
                await Task.Yield();
                return (default(T), ex);
            }
        }
    }
}
