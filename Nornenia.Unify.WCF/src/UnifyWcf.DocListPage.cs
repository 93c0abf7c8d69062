using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;

using Nornenia.Archive;
using Nornenia.Unify.Common;


namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region IUnifyWcf

        /// <summary>
        /// The second attribute argument is true, so compiling code that calls this method directly
        /// is an error rather than a warning.
        /// </summary>
        [Obsolete("Replaced with DocListGetPageWithLinks(). Will be removed after 2020.4!", true)]
        public List<Dictionary<string, object>> DocListGetPage(DocListPageRequest request)
        {
            log.MyInfo($"begin", class_name);
            log.Debug(() => $"request = {request.ToStringEx()}");

            // NEXT INDEX
            request.RequestedIndex++;

            // Starts as an empty list, so a null or empty URI, the annotation-detail URI and a
            // cache miss all return an empty list; only an unparsable item URI returns null.
            List<Dictionary<string, object>> return_values = new List<Dictionary<string, object>>();

            // The `as` cast yields null when Uri is not a string, and that case takes the same
            // empty-list path as a missing URI.
            string itemUriString = request.Uri as string;
            if (!string.IsNullOrEmpty(itemUriString))
            {
                #region DOCUMENT SHARING

                // UNIFY REQUEST FOR SHARED DOCUMENTS
                if (itemUriString.Equals("unify://documents/documentsSharedToMe"))
                {
                    // GET DOCLIST
                    List<HierarchyDocument> shareDocuments = GetSharedHierarchyDocuments();

                    // CONVERT DOCLIST TO OUTPUT FORMAT
                    return_values = ConvertHDocsToResult(shareDocuments, ElementFormat.GetCompleteDefaultElementFormat(), SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents));
                }

                // UNIFY REQUEST FOR FAVOURITED DOCUMENTS
                else if (itemUriString.Equals("unify://documents/myFavouriteDocuments"))
                {
                    // GET DOCLIST
                    List<HierarchyDocument> shareDocuments = GetFavoriteDocuments();

                    // CONVERT DOCLIST TO OUTPUT FORMAT
                    return_values = ConvertHDocsToResult(shareDocuments, ElementFormat.GetCompleteDefaultElementFormat(), SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents));
                }

                // UNIFY REQUEST FOR DELETED DOCUMENTS
                else if (itemUriString.Equals("unify://documents/DocumentsInRecycleBin"))
                {
                    // GET DOCLIST
                    List<HierarchyDocument> shareDocuments = GetRecycleBinDocuments();

                    // CONVERT DOCLIST TO OUTPUT FORMAT
                    return_values = ConvertHDocsToResult(shareDocuments, ElementFormat.GetCompleteDefaultElementFormat(), SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents));
                }

                #endregion // DOCUMENT SHARING

                // ANNOTATIONDETAIL PAGING
                else if (itemUriString.Equals("unify://report/AnnotationDetail"))
                {
                    // DO NOT PROCESS
                }

                // CACHING RESULTS
                else if (itemUriString.StartsWith(cacheRoot))
                {
                    // MemoryCache.Default is a single cache shared by the whole process, and
                    // entries are keyed by the full URI string, so the URI itself identifies the
                    // stored result.
                    ObjectCache cache = MemoryCache.Default;
                    if (cache.Contains(itemUriString))
                    {
                        // The cached entry carries the element format and schema along with the
                        // documents, so the list is rendered the same way as when it was stored.
                        var cached = cache.Get(itemUriString) as Tuple<List<HierarchyDocument>, ElementFormat, SchemaMap>;

                        return_values = ConvertHDocsToResult(cached.Item1, cached.Item2, cached.Item3);
                    }
                }

                else
                {
                    // GET ITEMURI OBJECT
                    var parsedUri = TryCreateItemUri(itemUriString);
                    // ItemUriUtil is only constructed when TryCreateItemUri produced a value, so
                    // itemUri is null exactly when parsing failed.
                    Nornenia.API.ItemUriUtil itemUri = parsedUri == null ? null : new Nornenia.API.ItemUriUtil(parsedUri);
                    if (itemUri == null)
                    {
                        // Returning null here, rather than the empty list, lets a caller tell an
                        // unparsable URI apart from a URI with no documents.
                        return null;
                    }

                    // GET SITEITEM
                    bool presentationMode = SiteItems.Any(x => x.ItemUri.Equals(itemUri));

                    // GET SCHEMA FOR THIS DATASET
                    SchemaMap schemaMap = SchemaRetriever.GetSchema(SchemaDetails.Documents, itemUri.OriginalItemURI(class_name).HierarchyID, Convert.ToInt32(itemUri.OriginalItemURI(class_name).FirstPrimaryKeyAsString));

                    // UNIFY REQUEST FOR CHECKIN DOCUMENTS
                    if (SiteItems.Any(x => x.ItemUri.Equals(itemUri)))
                    {
                        // WE DON'T GO SERVER-SIDE FOR THIS PART
                    }
                    // UNIFY REQUEST FOR DOCUMENTS
                    else
                    {
                        // GET THE ACTUAL USR/LABEL
                        ElementFormat activeElementFormat = this.GetElementFormatByItemUri(itemUriString);

                        // GET DOCLIST
                        List<HierarchyDocument> documentList = GetDocumentsLinkedToTarget(itemUriString, activeElementFormat);

                        // CONVERT DOCLIST TO OUTPUT FORMAT
                        return_values.AddRange(ConvertHDocsToResult(documentList, activeElementFormat, schemaMap));
                    }

                    // RECALL THE DOCLIST
                    var filterParameters = BuildSearchParams(SchemaDetails.Documents, request.Filter, itemUri, schemaMap);

                    // The request passed here already has RequestedIndex increased by one at the
                    // start of the method.
                    var sortOptions = BuildSearchOptions(request, schemaMap);

                    // Runs for site items as well as for documents. For a document URI, these rows
                    // are appended after the linked-document rows already added above, so both
                    // sets end up in return_values.
                    Nornenia.API.Result.DocumentResult documents = norneniaWcf.GetFilteredDocuments((string)itemUri.OriginalItemURI(class_name), filterParameters, sortOptions);
                    // With a null result, a null list or zero documents, no server rows are added,
                    // and the method returns whatever the earlier branches produced.
                    if (documents != null && documents.Documents != null && documents.Documents.Count > 0)
                    {
                        // Loaded lazily inside the loop, at most once per call, and only when some
                        // document carries the CheckedOut or OutOfOffice flag. Later documents
                        // reuse the same dictionary.
                        Dictionary<string, ItemStatuses> itemStatuses = null;

                        // Every document adds exactly one row, even a null document or one without
                        // properties. Those add an empty dictionary.
                        foreach (var document in documents.Documents)
                        {
                            Dictionary<string, object> serverObj = new Dictionary<string, object>();

                            if (document != null && document.Properties != null && document.Properties.Count > 0)
                            {
                                // COPY COLUMN VALUES TO PARENT OBJECT
                                foreach (var metadata in document.Properties)
                                {
                                    // The checks are wrapped in lambdas and combined with &&, so
                                    // they run in order and stop at the first failure.
                                    // ContainsColumn is therefore never called with a null key.
                                    Func<bool> hasKey = () => metadata.Key != null;
                                    Func<bool> hasNonNullValue = () => metadata.Value != null;
                                    Func<bool> existsInSchema = () => schemaMap.ContainsColumn(metadata.Key);

                                    // Properties with a null value or with no matching schema
                                    // column are dropped. Only columns the schema knows reach the
                                    // row.
                                    if (hasKey() && hasNonNullValue() && existsInSchema())
                                    {
                                        // The Text column holds a file name and is shown without
                                        // its extension. For example, "Report.final.docx" becomes
                                        // "Report.final", and any directory part is removed too.
                                        if (metadata.Key.Equals(HierarchyDocument.ColumnName(DocumentField.Text)))
                                        {
                                            try
                                            {
                                                // The schemaMap indexer translates the server
                                                // property name into the output column name used as
                                                // the row key.
                                                serverObj[schemaMap[metadata.Key]] = Path.GetFileNameWithoutExtension(metadata.Value.Value as string);
                                            }
                                            catch (ArgumentException ex)
                                            {
                                                // When the value cannot be read as a path, the raw
                                                // value is kept instead, so the row still gets a
                                                // Text entry.
                                                log.Exception(ex, $"Tried to parse \"{metadata.Value.Value.ToStringEx()}\" as a filename, but failed. Requires URI-decode investigation");
                                                serverObj[schemaMap[metadata.Key]] = metadata.Value.Value;
                                            }
                                        }
                                        else
                                        {
                                            // All other schema columns copy the server value
                                            // unchanged under their mapped name.
                                            serverObj[schemaMap[metadata.Key]] = metadata.Value.Value;
                                        }
                                    }
                                }

                                // GENERATE ITEMURI
                                if (schemaMap.ContainsColumn(SchemaMap.ITEMURI))
                                {
                                    // The item URI column is not taken from the properties. It is
                                    // rebuilt from the document's text URI and EID and stored as
                                    // the short URL.
                                    serverObj[schemaMap[SchemaMap.ITEMURI]] = new API.ItemURI(document.TextUri, new EID(document.Eid)).ShortUrl;
                                }

                                // USER FULLNAME
                                if (schemaMap.ContainsColumn("CheckedOutTo"))
                                {
                                    // Defaults to an empty string, so the column is written even
                                    // when the document has no checkout value or it is DBNull.
                                    string username = string.Empty;

                                    Nornenia.API.Result.ColumnValue cv = null;
                                    // Looks up the property under its server column name from
                                    // HierarchyDocument.ColumnName, while the row key comes from
                                    // the schema's "CheckedOutTo" mapping.
                                    if (document.Properties.TryGetValue((HierarchyDocument.ColumnName(DocumentField.CheckedOutTo)), out cv) && cv != null)
                                    {
                                        if (cv.HasValue && cv.Value != DBNull.Value)
                                        {
                                            var fullname = cv.Value as string;

                                            // LANGUAGE SPECIFIC VALUES
                                            int language_id = this.norneniaWcf.CurrentNorneniaUser.TenantId;
                                            // A default KeyValuePair has a null Value, and that is
                                            // the "not found" marker tested below; FirstOrDefault
                                            // returns the same default when nothing matches.
                                            var language = new KeyValuePair<int, Tuple<string, string, string>>();

                                            // TRY TO LOOKUP FULLNAME IN ORGTREE BASED ON USERNAME/EMAIL
                                            if (!fullname.Contains("@"))
                                            {
                                                // FieldLabels entries are matched on Item3, and
                                                // Item2 is the text shown when a match is found.
                                                language = FieldLabels.FirstOrDefault(x => x.Value.Item3.Equals(fullname));
                                            }

                                            // TRY TO LOOKUP FULLNAME IN ORGTREE BASED ON EMAIL
                                            if (language.Value == null)
                                            {
                                                // For a value containing '@', the part before the
                                                // '@' is tried first, then the whole value. For
                                                // "abc@host", "abc" is tried before "abc@host".
                                                if (fullname.Contains("@"))
                                                {
                                                    var email_address = fullname.Substring(0, fullname.IndexOf('@'));
                                                    language = FieldLabels.FirstOrDefault(x => x.Value.Item3.Equals(email_address));
                                                    if (language.Value == null)
                                                    {
                                                        language = FieldLabels.FirstOrDefault(x => x.Value.Item3.Equals(fullname));
                                                    }
                                                }
                                            }

                                            // When no FieldLabels entry matches, the stored
                                            // identifier itself is shown rather than leaving the
                                            // column blank.
                                            if (language.Value != null)
                                            {
                                                // WE HAVE A USERNAME
                                                username = language.Value.Item2;
                                            }
                                            else
                                            {
                                                // FALLBACK OPTION, JUST WRITE USERIDENTIFIER
                                                username = fullname;
                                            }
                                        }
                                    }
                                    // Written unconditionally once the schema has the column,
                                    // using the resolved name, the raw identifier or an empty
                                    // string.
                                    serverObj[schemaMap["CheckedOutTo"]] = username;
                                }

                                // LANGUAGE SPECIFIC LIBRARY NAMES
                                if (schemaMap.ContainsColumn("LibraryName"))
                                {
                                    // Unlike the user columns, there is no fallback to the raw
                                    // value here: an unmatched library id leaves the column as an
                                    // empty string.
                                    string library_name = string.Empty;

                                    Nornenia.API.Result.ColumnValue cv = null;
                                    // The stored value is a numeric library id, converted with
                                    // Convert.ToInt32 and matched against the FieldLabels key
                                    // rather than Item3.
                                    if (document.Properties.TryGetValue((HierarchyDocument.ColumnName(DocumentField.LibraryName)), out cv) && cv != null)
                                    {
                                        if (cv.HasValue && cv.Value != DBNull.Value)
                                        {
                                            // GET LIBID
                                            int lib_id = Convert.ToInt32(cv.Value);

                                            // LOOKUP USERID ONCE
                                            var language = FieldLabels.FirstOrDefault(x => x.Key == lib_id);

                                            // IS THERE A MATCHING OBJECT
                                            if (language.Value != null)
                                            {
                                                // GOT A RESULT, USE IT
                                                library_name = language.Value.Item2;
                                            }
                                        }
                                    }
                                    // Always written when the schema has the column, even if the
                                    // property is missing or the lookup fails.
                                    serverObj[schemaMap["LibraryName"]] = library_name;
                                }

                                // LANGUAGE SPECIFIC CREATEDBY
                                if (schemaMap.ContainsColumn("CreatedBy"))
                                {
                                    Nornenia.API.Result.ColumnValue cv = null;
                                    string username = string.Empty;

                                    // Uses the same resolution as CheckedOutTo: match the bare
                                    // identifier, or the part before '@' and then the full
                                    // address, falling back to the raw value.
                                    if (document.Properties.TryGetValue((HierarchyDocument.ColumnName(DocumentField.CreatedBy)), out cv) && cv != null)
                                    {
                                        if (cv.HasValue && cv.Value != DBNull.Value)
                                        {
                                            var fullname = cv.Value as string;

                                            // LANGUAGE SPECIFIC VALUES
                                            int language_id = this.norneniaWcf.CurrentNorneniaUser.TenantId;
                                            // Same default-pair "not found" marker as in the
                                            // CheckedOutTo block.
                                            var language = new KeyValuePair<int, Tuple<string, string, string>>();

                                            // TRY TO LOOKUP FULLNAME IN ORGTREE BASED ON USERNAME/EMAIL
                                            if (!fullname.Contains("@"))
                                            {
                                                language = FieldLabels.FirstOrDefault(x => x.Value.Item3.Equals(fullname));
                                            }

                                            // TRY TO LOOKUP FULLNAME IN ORGTREE BASED ON EMAIL
                                            if (language.Value == null)
                                            {
                                                if (fullname.Contains("@"))
                                                {
                                                    var email_address = fullname.Substring(0, fullname.IndexOf('@'));
                                                    language = FieldLabels.FirstOrDefault(x => x.Value.Item3.Equals(email_address));
                                                    if (language.Value == null)
                                                    {
                                                        language = FieldLabels.FirstOrDefault(x => x.Value.Item3.Equals(fullname));
                                                    }
                                                }
                                            }

                                            // IS THERE A MATCHING OBJECT
                                            if (language.Value != null)
                                            {
                                                // WE HAVE A USERNAME
                                                username = language.Value.Item2;
                                            }
                                            else
                                            {
                                                // FALLBACK OPTION, JUST WRITE USERIDENTIFIER
                                                username = fullname;
                                            }
                                        }
                                    }
                                    // As with CheckedOutTo, the column is always present, holding
                                    // an empty string when the property is missing or DBNull.
                                    serverObj[schemaMap["CreatedBy"]] = username;
                                }

                                // SPECIAL CASE FOR SIZE-AGNOSTIC SITE ITEMS
                                if (schemaMap.ContainsColumn(SchemaMap.EXTENSIONICON))
                                {
                                    // presentationMode is true when the requested URI equals a
                                    // SiteItems entry. Such rows get the fixed icon resource
                                    // string, not the document's own icon.
                                    if (presentationMode)
                                    {
                                        serverObj[schemaMap[SchemaMap.EXTENSIONICON]] = "Nornenia.32.nornenia";
                                    }
                                    else
                                    {
                                        // Outside presentation mode, a missing or DBNull icon
                                        // leaves the column out of the row entirely, unlike the
                                        // user and library columns.
                                        Nornenia.API.Result.ColumnValue cv = null;
                                        if (document.Properties.TryGetValue((HierarchyDocument.ColumnName(DocumentField.IconResource)), out cv) && cv != null)
                                        {
                                            if (cv.HasValue && cv.Value != DBNull.Value)
                                            {
                                                serverObj[schemaMap[SchemaMap.EXTENSIONICON]] = cv.Value;
                                            }
                                        }
                                    }
                                }


                                // ITEM STATUS
                                if (schemaMap.ContainsColumn(SchemaMap.ITEM_STATUS))
                                {
                                    // Starts at 0, so a missing, valueless or DBNull status
                                    // property means no flags are set.
                                    int itemStatus = 0;
                                    Nornenia.API.Result.ColumnValue cv = null;
                                    if (document.Properties.TryGetValue((HierarchyDocument.ColumnName(DocumentField.ItemStatus)), out cv) && cv != null && cv.HasValue)
                                    {
                                        if (cv.Value != DBNull.Value)
                                        {
                                            itemStatus = Convert.ToInt32(cv.Value);
                                        }
                                    }

                                    // CHECKED OUT BY
                                    if (!string.IsNullOrEmpty(document.CheckoutName))
                                    {
                                        // SPECIAL FLAG
                                        itemStatus |= (int)ItemStatuses.CheckedOutBy;
                                    }

                                    // Casting to the flags enum allows HasFlag tests and bitwise
                                    // edits; itemStatus is only rewritten from statuses inside the
                                    // branch below.
                                    ItemStatuses statuses = (ItemStatuses)itemStatus;

                                    // CHECKED OUT / OUT OF OFFICE
                                    if (statuses.HasFlag(ItemStatuses.CheckedOut) || statuses.HasFlag(ItemStatuses.OutOfOffice))
                                    {
                                        // GET LIST OF CHECKOUTS
                                        if (itemStatuses == null)
                                        {
                                            // The connection is disposed as soon as the statuses
                                            // are read, so it is never held open across the row
                                            // loop.
                                            using (Nornenia.DB.DBAccess.NorneniaDBConnection con = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                                            {
                                                // Queried for the requested container URI and the
                                                // current user's id, not for each document. The
                                                // resulting dictionary is keyed by document short
                                                // URL.
                                                itemStatuses = GetItemStatusesByUrl(con, null, itemUri.OriginalItemURI(class_name), this.norneniaWcf.CurrentNorneniaUser.Id.Value);
                                            }
                                        }

                                        // REMOVE CHECKED OUT / OUT OF OFFICE FLAGS (ignore on purpose)
                                        statuses &= ~(ItemStatuses.CheckedOut | ItemStatuses.OutOfOffice);

                                        // GENERATE SHARE TO COMPARE WITH RESULTS
                                        Nornenia.API.ItemURI itemURI = new Nornenia.API.ItemURI(document.TextUri, new EID(document.Eid));
                                        // RemoveShare runs before ShortUrl is read, so the lookup
                                        // key is the share-removed form of this document's URI.
                                        itemURI.RemoveShare();

                                        // Flags from the server row are replaced by the database
                                        // entry. For example, CheckedOut|X with an entry of
                                        // CheckedOutBy becomes X|CheckedOutBy. With no entry, the
                                        // flags stay cleared and only X remains.
                                        if (itemStatuses.TryGetValue(itemURI.ShortUrl, out ItemStatuses docStatuses))
                                        {
                                            statuses |= docStatuses;
                                        }

                                        // Writes the merged flags back only in this branch. Rows
                                        // without CheckedOut or OutOfOffice keep the value from
                                        // the property and the CheckedOutBy flag.
                                        itemStatus = (int)statuses;
                                    }
                                    // Stored as a plain int, so the row carries the numeric
                                    // combination of ItemStatuses flags.
                                    serverObj[schemaMap[SchemaMap.ITEM_STATUS]] = itemStatus;
                                }
                            }

                            // ADD ROW TO RESULTS
                            return_values.Add(serverObj);
                        }
                    }
                }
            }

            log.MyInfo($"returns", class_name);
            log.Debug(() => $"_results = {return_values.ToStringEx()}");
            // Returns the accumulated rows: the rows from whichever fixed or cache branch matched,
            // or the linked-document rows followed by the server rows for an item URI.
            return return_values;
        }

        #endregion
    }
}
