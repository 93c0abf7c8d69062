/*
 * Turns full-text search hits into paged rows with a matching column schema, and saves or loads
 * list layouts for the current user and tenant. SearchGetPage and SearchGetSchema choose between
 * the mail-archive schema and the default document schema using the same test on search context
 * and SiteItems. Each search hit becomes a dictionary keyed by schema common names. Values come
 * from the hit's own properties or from its extra fields. The save methods put the current user's
 * tenant on the layout and call dataAccess inside a new connection and transaction. The lookup
 * passes the tenant and user id along with the URI.
 */
using inPoint;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using log4net;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using static Nornenia.Unify.Common.Extensions;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using Nornenia.API;
using Nornenia.Unify.CommonItemURI;
using Layout = Nornenia.Unify.Common.Layout;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Runs one page of full-text search and turns each hit into a row keyed by the schema's
        /// CommonName values. requestedIndex and pageSize go straight to DoFulltextSearch with an
        /// empty parameter list, so the search manager does the paging. The method returns null for
        /// a null searchURI. It returns an empty or partial list when the search finds nothing or
        /// throws.
        /// </summary>
        public List<Dictionary<string, object>> SearchGetPage(SearchURI searchURI, int requestedIndex, int pageSize)
        {
            MyInfo(log, "Entering", "requestedIndex = {requestedIndex}, pageSize = {pageSize}");
            Debug(log, () => $"Entering with({searchURI}, {requestedIndex}, {pageSize})");

            // A null searchURI returns null rather than an empty list, so callers must handle
            // both.
            if (searchURI == null) { return null; }

            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
            SchemaMap schemaForFolder = null;

            Nornenia.API.ItemURI dir = new Nornenia.API.ItemURI(searchURI.SelectedElementItemURI);

            // Only folder or category searches in a site with a mail-archive entry get the mail
            // schema. Every other context uses the default document schema.
            if (searchURI.SearchContext == DefinedSearchContext.Folder || searchURI.SearchContext == DefinedSearchContext.Category)
            {
                if (dir != null)
                {
                    // One SiteItems entry with the mail-archive label is enough to switch to the
                    // mail schema.
                    if (SiteItems.Any(it => it.WcfLabel == WcfUtil.WCFMAILARCHIVE))
                    {
                        schemaForFolder = SchemaRetriever.GetMailSchema(SchemaDetails.Documents);
                    }
                    else
                    {
                        schemaForFolder = SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents);
                    }
                }
                else
                {
                    schemaForFolder = SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents);
                }
            }
            else
            {
                schemaForFolder = SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents);
            }

            // ITEM_STATUS is removed before mapping, so no row gets a status column. The bool that
            // Remove returns is discarded.
            _ = schemaForFolder.Remove(SchemaMap.ITEM_STATUS);
            // Both format lookups are read once per call and reused for every hit and column
            // below.
            var completeElementFormat = ElementFormat.GetCompleteDefaultElementFormat();
            var mailViewSettings = MailFieldViewSettings.GetDefaultMailViewSettings();

            try
            {
                SearchResult searchResult = searchManager.DoFulltextSearch(searchURI, new List<SearchParameter>(), requestedIndex, pageSize);

                // A null result or a null Items list leaves results empty rather than failing.
                if (searchResult != null && searchResult.Items != null)
                {
                    if (searchResult.Items.Count > 0)
                    {
                        foreach (SearchResultItem item in searchResult.Items)
                        {
                            if (item != null)
                            {
                                if (item.ExtraFields != null)
                                {
                                    if (item.ExtraFields.Count > 0)
                                    {
                                        var row = new Dictionary<string, object>();
                                        // The branch depends on which kind of view settings
                                        // appears on any extra field, checked in a fixed order:
                                        // document, then element, then mail. A hit whose fields
                                        // carry several kinds is mapped only as the first kind
                                        // found.
                                        if (item.ExtraFields.FirstOrDefault(it => it.Item.DocumentFieldViewSettings != null) != null)
                                        {
                                            foreach (SchemaMapValue mapValue in schemaForFolder)
                                            {
                                                // The item URI, title and extension icon columns are
                                                // filled from the hit itself, not from its extra
                                                // fields.
                                                if (SchemaMap.ITEMURI.EqualsColumn(mapValue))
                                                {
                                                    row[mapValue.CommonName] = item.ItemUri;
                                                }
                                                else if (SchemaMap.ITEMTITLE.ColumnName.Equals(mapValue.ColumnName))
                                                {
                                                    row[mapValue.CommonName] = item.Title;
                                                }
                                                else if (SchemaMap.EXTENSIONICON.EqualsColumn(mapValue.ColumnName))
                                                {
                                                    row[mapValue.CommonName] = item.FileExtension;
                                                }
                                                else
                                                {
                                                    // Other columns are resolved in two steps. First the
                                                    // schema column name is matched case-insensitively
                                                    // against FieldName in the complete format, so
                                                    // column "Author" matches field "author". Then that
                                                    // setting's ColumnName is used to find the extra
                                                    // field that holds the value.
                                                    var documentFieldViewSettings = completeElementFormat.DocumentFieldViewSettings.FirstOrDefault(
                                                        fieldViewSettings => fieldViewSettings.FieldName.ToLower() ==
                                                                             mapValue.ColumnName.ToLower());
                                                    if (documentFieldViewSettings != null)
                                                    {
                                                        // This lookup reads DocumentFieldViewSettings on
                                                        // every extra field. A field whose
                                                        // DocumentFieldViewSettings is null is skipped.
                                                        var extraField =
                                                            item.ExtraFields.FirstOrDefault(extraFld =>
                                                                extraFld.Item.DocumentFieldViewSettings != null &&
                                                                extraFld.Item.DocumentFieldViewSettings.ColumnName ==
                                                                documentFieldViewSettings.ColumnName);
                                                        // A column with no matching extra field is left out
                                                        // of the row instead of being set to null, so rows
                                                        // on one page can have different keys.
                                                        if (extraField != null)
                                                        {
                                                            row[mapValue.CommonName] = extraField.Value;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (item.ExtraFields.FirstOrDefault(it => it.Item.ElementFieldViewSettings != null) != null)
                                        {
                                            foreach (SchemaMapValue mapValue in schemaForFolder)
                                            {
                                                if (SchemaMap.ITEMURI.EqualsColumn(mapValue))
                                                {
                                                    row[mapValue.CommonName] = item.ItemUri;
                                                }
                                                else if (SchemaMap.ITEMTITLE.ColumnName.Equals(mapValue.ColumnName))
                                                {
                                                    row[mapValue.CommonName] = item.Title;
                                                }
                                                else if (SchemaMap.EXTENSIONICON.EqualsColumn(mapValue))
                                                {
                                                    // For element hits the extension icon column holds
                                                    // the element type name, or null when ElementType is
                                                    // null.
                                                    row[mapValue.CommonName] = item.ElementType?.ToString();
                                                }
                                                else
                                                {
                                                    var elementFieldViewSettings = completeElementFormat.ElementFieldViewSettings.FirstOrDefault(
                                                        fieldViewSettings => fieldViewSettings.FieldName.ToLower() ==
                                                                             mapValue.ColumnName.ToLower());
                                                    if (elementFieldViewSettings != null)
                                                    {
                                                        // As with document fields, a field whose
                                                        // ElementFieldViewSettings is null is skipped.
                                                        var extraField =
                                                            item.ExtraFields.FirstOrDefault(extraFld =>
                                                                extraFld.Item.ElementFieldViewSettings != null &&
                                                                extraFld.Item.ElementFieldViewSettings.ColumnName ==
                                                                elementFieldViewSettings.ColumnName);
                                                        if (extraField != null)
                                                        {
                                                            row[mapValue.CommonName] = extraField.Value;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (item.ExtraFields.FirstOrDefault(it => it.Item.MailFieldViewSettings != null) != null)
                                        {
                                            foreach (SchemaMapValue mapValue in schemaForFolder)
                                            {
                                                if (SchemaMap.ITEMURI.EqualsColumn(mapValue))
                                                {
                                                    row[mapValue.CommonName] = item.ItemUri;
                                                }
                                                else if (SchemaMap.ITEMTITLE.ColumnName.Equals(mapValue.ColumnName))
                                                {
                                                    row[mapValue.CommonName] = item.Title;
                                                }
                                                else if (SchemaMap.EXTENSIONICON.EqualsColumn(mapValue))
                                                {
                                                    row[mapValue.CommonName] = item.FileExtension;
                                                }
                                                else if (SchemaMap.TITLE.ColumnName.Equals(mapValue.ColumnName))
                                                {
                                                    row[mapValue.CommonName] = item.Title;
                                                }
                                                else
                                                {
                                                    // Mail columns are looked up in the default mail
                                                    // view settings, not in the complete element format
                                                    // used by the other two branches.
                                                    var mailFieldViewSettings = mailViewSettings.FirstOrDefault(
                                                            fieldViewSettings => fieldViewSettings.FieldName.ToLower() ==
                                                                                 mapValue.ColumnName.ToLower());
                                                    if (mailFieldViewSettings != null)
                                                    {
                                                        // Mail extra fields are matched on their own
                                                        // ColumnName, not through a view-settings object.
                                                        var extraField =
                                                            item.ExtraFields.FirstOrDefault(extraFld =>
                                                                extraFld.Item.ColumnName ==
                                                                mailFieldViewSettings.ColumnName);
                                                        if (extraField != null)
                                                        {
                                                            row[mapValue.CommonName] = extraField.Value;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // A row is kept only if at least one column was filled.
                                        // Hits with no extra fields, or with none of the three
                                        // kinds of settings, are dropped, so a page can hold fewer
                                        // rows than pageSize.
                                        if (row.Count > 0)
                                        {
                                            results.Add(row);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } catch(Exception ex) {
                // Any exception during search or mapping is logged and swallowed, and rows already
                // added are still returned. Schema retrieval happens before the try block, so
                // failures there propagate to the caller.
                Nornenia.Unify.Common.Extensions.Exception(log, ex);
            }

            MyInfo(log, "Leaving", "");
            Debug(log, () => $"Leaving with({searchURI}, {requestedIndex}, {pageSize})");
            return results;
        }

        /// <summary>
        /// Returns the column schema for a search, chosen with the same context and mail-archive
        /// test as SearchGetPage, with the extension icon column removed. A null searchURI returns
        /// null.
        /// </summary>
        public DocListSchema SearchGetSchema(SearchURI searchURI)
        {
            MyInfo(log, "Entering", "");
            Debug(log, () => $"Entering with({searchURI})");
            if (searchURI == null) { return null; }

            Nornenia.API.ItemURI dir = new Nornenia.API.ItemURI(searchURI.SelectedElementItemURI);

            DocListSchema docListSchema;

            if (searchURI.SearchContext == DefinedSearchContext.Folder || searchURI.SearchContext == DefinedSearchContext.Category)
            {
                if (dir != null)
                {
                    if (SiteItems.Any(it => it.WcfLabel == WcfUtil.WCFMAILARCHIVE))
                    {
                        // DOC_LIST_SCHEMA_NAME is formatted with -1 for the mail archive and 0
                        // otherwise, and the resulting name is passed to DocListGetSchema.
                        docListSchema = DocListGetSchema(string.Format(DOC_LIST_SCHEMA_NAME, -1));
                    }
                    else
                    {
                        docListSchema = DocListGetSchema(string.Format(DOC_LIST_SCHEMA_NAME, 0));
                    }
                }
                else
                {
                    docListSchema = DocListGetSchema(string.Format(DOC_LIST_SCHEMA_NAME, 0));
                }
            }
            else
            {
                docListSchema = DocListGetSchema(string.Format(DOC_LIST_SCHEMA_NAME, 0));
            }

            if (docListSchema != null)
            {
                // PropertyNames and PropertyTypes are parallel lists. The same index is removed
                // from both so each remaining name stays paired with its type.
                int removedIndex = docListSchema.PropertyNames.IndexOf("ITEM_EXTENSION_ICON");
                docListSchema.PropertyNames.RemoveAt(removedIndex);
                docListSchema.PropertyTypes.RemoveAt(removedIndex);
            }

            MyInfo(log, "Leaving", "");
            Debug(log, () => $"Leaving with({searchURI})");
            return docListSchema;
        }

        /// <summary>
        /// Saves the layout as the tenant-wide default inside a single transaction.
        /// </summary>
        public void Layout_SaveAsDefault(Common.Layout layout)
        {
            MyInfo(log, "Entering", "");
            Debug(log, () => $"Entering with({layout})");
            // TenantId is overwritten with the current user's tenant, so any tenant the caller set
            // is ignored.
            layout.TenantId = norneniaWcf.CurrentNorneniaUser.TenantId;
            using (NorneniaDBConnection dbConnection = configuration.DbConnection)
            {
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    dataAccess.Layout_SaveAsDefault(dbConnection, transaction, layout);
                    // Commit runs only after the save returns. If the save throws, the transaction
                    // is disposed without being committed.
                    transaction.Commit();
                }
            }
            MyInfo(log, "Leaving", "");
        }

        /// <summary>
        /// Works like Layout_SaveAsDefault but stores the layout as the current user's default,
        /// passing the user's id to dataAccess.
        /// </summary>
        public void Layout_SaveAsDefaultUser(Common.Layout layout)
        {
            MyInfo(log, "Entering", "");
            Debug(log, () => $"Entering with({layout})");
            NorneniaUser user = norneniaWcf.CurrentNorneniaUser;
            layout.TenantId = user.TenantId;
            using (NorneniaDBConnection dbConnection = configuration.DbConnection)
            using (IDbTransaction transaction = dbConnection.BeginTransaction())
            {
                // Id is nullable. Value throws InvalidOperationException when the current user has
                // no id.
                dataAccess.Layout_SaveAsDefaultUser(dbConnection, transaction, layout, user.Id.Value);
                transaction.Commit();
            }
            MyInfo(log, "Leaving", "");
        }

        /// <summary>
        /// Creates or updates the current user's own layout, with the same tenant stamping and
        /// single-transaction commit as the save methods above.
        /// </summary>
        public void Layout_CreateOrUpdateUser(Common.Layout layout)
        {
            MyInfo(log, "Entering", "");
            Debug(log, () => $"Entering with({layout})");
            NorneniaUser user = norneniaWcf.CurrentNorneniaUser;
            layout.TenantId = user.TenantId;
            using (NorneniaDBConnection dbConnection = configuration.DbConnection)
            using (IDbTransaction transaction = dbConnection.BeginTransaction())
            {
                // The user id tells dataAccess whose layout to create or update, and the tenant
                // comes from the layout itself.
                dataAccess.Layout_CreateOrUpdateUser(dbConnection, transaction, layout, user.Id.Value);
                transaction.Commit();
            }
            MyInfo(log, "Leaving", "");
        }

        /// <summary>
        /// Looks up the layout for an item for the current user and tenant. The method returns
        /// whatever dataAccess yields, and layout starts as null.
        /// </summary>
        public Layout Layout_GetForItemUri(string itemUri)
        {
            // The URI is checked to make sure it is not a document link, then replaced with its
            // original item URI before logging or lookup. Every later step uses this normalized
            // value.
            itemUri = new ItemUriUtil(itemUri).VerifyNoDocumentLink(nameof(itemUri)).OriginalItemUri(nameof(itemUri));

            MyInfo(log, "Entering", "");
            Debug(log, () => $"Entering with({itemUri})");

            Layout layout = null;

            Nornenia.API.ItemURI norneniaItemUri = new Nornenia.API.ItemURI(itemUri);
            // norneniaItemUri was just built with new, so this is never null. A bad URI fails in the
            // constructor instead.
            if (norneniaItemUri == null) { return layout; }

            // The current user supplies both the tenant and the user id for either lookup below.
            NorneniaUser user = norneniaWcf.CurrentNorneniaUser;

            // Mail-archive sites look the layout up by hierarchy id and URI. Other sites also pass
            // the original item id taken from the URI.
            if (SiteItems.Any(it => it.WcfLabel == WcfUtil.WCFMAILARCHIVE))
            {
                using (NorneniaDBConnection dbConnection = configuration.DbConnection)
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    // The transaction only covers this read, and no Commit follows it.
                    layout = dataAccess.Layout_GetForHierarchyId(dbConnection, transaction, user.TenantId, norneniaItemUri.HierarchyID, itemUri, user.Id.Value);
                }
            }
            else
            {
                using (NorneniaDBConnection dbConnection = configuration.DbConnection)
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    // Both the parsed HierarchyID and the item URI string are passed, together
                    // with the original item id taken from the URI.
                    layout = dataAccess.Layout_GetForItemUri(dbConnection, transaction, user.TenantId, norneniaItemUri.HierarchyID, itemUri.ToItemURIOrDefault().GetItemIdOriginal(), itemUri, user.Id.Value);
                }
            }
            MyInfo(log, "Leaving", "");
            Debug(log, () => $"Leaving with({itemUri})");
            return layout;
        }
    }
}
