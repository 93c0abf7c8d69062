using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using inPoint.Common.HierarchyItemUtils;
using inPoint.Core.API.Shared;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using DocumentRights = Nornenia.Security.DocumentRights;
using NameValue = Nornenia.API.NameValue;

namespace inPoint.Core.API.Docs
{
    /// <summary>
    /// The document work the document controllers share: creating documents and contents through
    /// NorneniaWCF, field mapping by common name, rights, content streams from the archive, the
    /// document DTO with its headers, and JSON-patching a document.
    /// </summary>
    public partial class DocsApi : IDocsApi
    {
        /// <summary>
        /// Only the two service clients are required; the logger and current user are used
        /// null-tolerantly below.
        /// </summary>
        private readonly INorneniaWCF _norneniaWcf;
        private readonly IUnifyWcf _unifyWcf;
        private readonly IPrincipalInfo _currentUser;
        private readonly IDTOConverter_Document _dtoConverter;
        private readonly ILogger _logger;

        public DocsApi(INorneniaWCF norneniaWcf, IUnifyWcf unifyWcf, IPrincipalInfo currentUser, IDTOConverter_Document dtoConverter, ILogger logger)
        {
            _norneniaWcf = norneniaWcf ?? throw new ArgumentNullException(nameof(norneniaWcf));
            _unifyWcf = unifyWcf ?? throw new ArgumentNullException(nameof(unifyWcf));
            _currentUser = currentUser;
            _dtoConverter = dtoConverter;
            _logger = logger;
        }

        /// <summary>Creates a document with one content in the folder; gives the new document's item URI.</summary>
        public string CreateDocument(string folderItemUri, string optionalContentMd5Hash, string fileName, Stream reader,
            Dictionary<string, object> fields = null, ElementFormat opionalElementFormat = null)
        {
            var document = new NorneniaDocument
            {
                Name = fileName,
                Desc = new List<NameValue>(),
                Contents = new List<NorneniaContent> { CreateContent(reader, false, fileName, optionalContentMd5Hash, LoggingEvents.INSERT_ITEM) }
            };

            if (fields != null && fields.Count > 0)
            {
                // A format the caller already holds saves a service round trip.
                ElementFormat format = opionalElementFormat ?? _unifyWcf.GetElementFormatByItemUri(folderItemUri);
                CopyFieldsToDocument(fields, format, document, false);
            }

            string itemUri = null;
            // A checksum failure that the service reports comes back as 412. Any other exception
            // propagates unchanged.
            WrapChecksumErrors(LoggingEvents.INSERT_ITEM, () => itemUri = _norneniaWcf.DocumentCreate(folderItemUri, document, null));
            return itemUri;
        }

        /// <summary>
        /// A content from the stream (added, or replacing the document's content with
        /// <paramref name="updateContent"/>). A given checksum (MD5, hex) must match the data.
        /// </summary>
        public NorneniaContent CreateContent(Stream reader, bool updateContent, string fileName, string optionalCheckSumString, LoggingEvents loggingEvent)
        {
            if (reader == null)
                throw new ApiException(loggingEvent, StatusCodes.Status400BadRequest, "The content is missing.");

            Stream data = reader;
            // Hashing reads the stream and the content then carries the same stream inline, and
            // Length needs seeking. So a forward-only stream is buffered in memory first.
            if (!data.CanSeek)
            {
                var copy = new MemoryStream();
                data.CopyTo(copy);
                copy.Position = 0;
                data = copy;
            }

            Md5Value md5 = Md5Value.CreateMD5(data, true);
            // Hex case is ignored, so the upper-case hex from the Base64 path matches either case.
            // An empty checksum skips the check.
            if (!string.IsNullOrEmpty(optionalCheckSumString)
                && !string.Equals(NormalizeChecksum(optionalCheckSumString), md5.AsString, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApiException(loggingEvent, StatusCodes.Status400BadRequest,
                    "The checksum of the content (" + md5.AsString + ") does not match the given one (" + optionalCheckSumString + ").");
            }

            return new NorneniaContent
            {
                File = new NorneniaFile
                {
                    Action = updateContent ? NorneniaFile.ActionFlag.Update : NorneniaFile.ActionFlag.Add,
                    CheckSum = md5,
                    FileName = fileName,
                    ExternalId = new NorneniaFile.NorneniaFileInfo { Size = data.Length, InlineData = data }
                }
            };
        }

        /// <summary>Hex MD5 as the content holds it; a Base64 value (Content-MD5 header form) is turned into hex.</summary>
        private static string NormalizeChecksum(string checksum)
        {
            string value = checksum.Trim();
            if (value.Length == 32)
                return value;
            try
            {
                return BitConverter.ToString(Convert.FromBase64String(value)).Replace("-", "");
            }
            catch (FormatException)
            {
                // Text that is not Base64 comes back trimmed, so it fails the comparison and gets
                // the 400.
                return value;
            }
        }

        /// <summary>
        /// Puts the fields (by common name of the format's document fields) into the document's
        /// description. Unknown names and, for updates, read-only fields are refused.
        /// </summary>
        public void CopyFieldsToDocument(IDictionary<string, object> fields, ElementFormat ef, NorneniaDocument norneniaDoc, bool forUpdate)
        {
            if (fields == null || fields.Count == 0)
                return;
            if (norneniaDoc.Desc == null)
                norneniaDoc.Desc = new List<NameValue>();

            foreach (KeyValuePair<string, object> field in fields)
            {
                // Special-field keys are matched case-sensitively here.
                if (field.Key.StartsWith(SpecialFields.PREFIX, StringComparison.Ordinal))
                    continue;

                DocumentFieldViewSettings setting = ef?.DocumentFieldViewSettings?
                    .FirstOrDefault(s => string.Equals(s.CommonName, field.Key, StringComparison.OrdinalIgnoreCase));
                if (setting == null)
                    throw new ApiException(forUpdate ? LoggingEvents.UPDATE_ITEM : LoggingEvents.INSERT_ITEM, StatusCodes.Status400BadRequest,
                        "The field '" + field.Key + "' is not part of the document's format.");
                if (forUpdate && setting.ReadOnly)
                    throw new ApiException(LoggingEvents.UPDATE_ITEM, StatusCodes.Status400BadRequest, "The field '" + field.Key + "' is read only.");

                string column = HierarchyDocument.ColumnName(setting.Field);
                // An existing entry for the column is dropped first, so the description never
                // holds a column twice.
                norneniaDoc.Desc.RemoveAll(nv => string.Equals(nv.Name, column, StringComparison.OrdinalIgnoreCase));
                norneniaDoc.Desc.Add(new NameValue(column, field.Value));
            }
        }

        /// <summary>Runs the service call; a checksum failure it reports becomes a 412 for the client.</summary>
        public void WrapChecksumErrors(LoggingEvents loggingEvent, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (IsChecksumError(ex))
            {
                _logger?.LogWarning(ex, "Checksum error");
                throw new ApiException(loggingEvent, StatusCodes.Status412PreconditionFailed, "The checksum of the content does not match: " + ex.Message);
            }
        }

        private static bool IsChecksumError(Exception ex)
        {
            // The whole inner-exception chain is searched, because the service may wrap the
            // original failure.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                string message = e.Message ?? string.Empty;
                if (message.IndexOf("checksum", StringComparison.OrdinalIgnoreCase) >= 0 || message.IndexOf("md5", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        public void AssertReadRights(string itemUri)
        {
            // Without a current user, a null name goes to the rights check.
            if (!_norneniaWcf.IsDocumentOperationAllowed(_currentUser?.Name, DocumentRights.Read, itemUri, new List<NameValue>()))
                throw new ApiException(LoggingEvents.NOTALLOWED, StatusCodes.Status403Forbidden, "No right to read the document " + itemUri + ".");
        }

        /// <summary>The content of the document the item URI names (its EID and version).</summary>
        public FileOut GetContentStream(string textItemUri, out IContent content)
        {
            var itemUri = new ItemURI(textItemUri);
            // A URI without an EID names a folder, which has no content to stream.
            if (!itemUri.HasEid)
                throw new ApiException(LoggingEvents.GET_ITEM, StatusCodes.Status400BadRequest, "The item " + textItemUri + " is not a document.");
            return GetContentStream(itemUri.Eid, itemUri.EidVersion, out content);
        }

        /// <summary>
        /// The single content of the archive document (a version above 0 names that version);
        /// read as the current user.
        /// </summary>
        public FileOut GetContentStream(EID eid, int docVersion, out IContent content)
        {
            INorneniaArchive archive = wpcommon.NorneniaArchiveHelper.ConnectForUser(_currentUser, null);
            IDocument document = docVersion > 0 ? archive.Retrieve(eid, docVersion) : archive.Retrieve(eid);
            if (document == null || document.ContentCount == 0)
                throw new ApiException(LoggingEvents.GET_ITEM, StatusCodes.Status404NotFound, "The document " + eid + " has no content.");
            // With several contents it is not clear which one to stream, so the request is refused
            // with 409.
            if (document.ContentCount > 1)
                throw new ApiException(LoggingEvents.GET_ITEM, StatusCodes.Status409Conflict, "The document " + eid + " has more than one content.");

            content = document.Contents[0];
            return archive.GetFile(content.File.Id);
        }

        /// <summary>An xs:duration (e.g. "PT30S"); empty gives the default, less than the minimum the minimum.</summary>
        public TimeSpan ParseXmlTimeout(string timeout, TimeSpan @default, TimeSpan minimum)
        {
            if (string.IsNullOrWhiteSpace(timeout))
                return @default;
            TimeSpan value;
            try
            {
                value = XmlConvert.ToTimeSpan(timeout.Trim());
            }
            catch (FormatException)
            {
                throw new ApiException(LoggingEvents.ARGUMENTERROR, StatusCodes.Status400BadRequest,
                    "The timeout '" + timeout + "' is not an xs:duration (e.g. PT30S).");
            }
            return value < minimum ? minimum : value;
        }

        /// <summary>Refuses a document that lacks a value for a required field of the format.</summary>
        public void VerifyNoMissingFields(HierarchyDocument mappedSourceDocument, ElementFormat targetElementFormat)
        {
            if (mappedSourceDocument == null || targetElementFormat?.DocumentFieldViewSettings == null)
                return;

            // Whitespace-only text counts as missing. All missing fields are listed in one error,
            // by common name, or by field when there is none.
            List<string> missing = targetElementFormat.DocumentFieldViewSettings
                .Where(s => s.IsRequired && IsEmpty(mappedSourceDocument[s.Field]))
                .Select(s => s.CommonName ?? s.Field.ToString())
                .ToList();
            if (missing.Count > 0)
                throw new ApiException(LoggingEvents.ERROR_VALIDATION, StatusCodes.Status400BadRequest,
                    "Required fields are missing: " + string.Join(", ", missing) + ".");
        }

        private static bool IsEmpty(object value) => value == null || (value is string text && string.IsNullOrWhiteSpace(text));

        /// <summary>
        /// Applies the patch to the document's DTO with the document adapter; any failure aborts
        /// (FailOnErrors) before the document is changed, then the patched values go back into it.
        /// </summary>
        public void PatchDocument(HttpResponse Response, IUrlHelper Url, string getDocumentRouteName, JsonPatchDocument<IDictionary<string, object>> patch,
            string itemUri, HierarchyDocument doc, ElementFormat fmt, LoggingEvents eventId)
        {
            if (patch == null || doc == null)
                return;

            // The tuple hands over the loaded document, so it is not fetched again. Both header
            // flags are off, so the response headers stay untouched.
            IDictionary<string, object> dto = GetDocument(Response, Url, getDocumentRouteName, itemUri, false, false, null, true, (doc, null), fmt);
            var adapter = new DocsAdapter(doc, fmt, new DocumentFieldParser());
            // The patch runs against the DTO, so the document is written only after every
            // operation has succeeded.
            patch.PatchElement(dto, adapter).FailOnErrors(eventId);

            foreach (KeyValuePair<string, object> item in dto)
            {
                if (item.Key.StartsWith(SpecialFields.PREFIX, StringComparison.OrdinalIgnoreCase))
                    continue;
                DocumentFieldViewSettings setting = fmt?.DocumentFieldViewSettings?
                    .FirstOrDefault(s => string.Equals(s.CommonName, item.Key, StringComparison.OrdinalIgnoreCase));
                // Unknown and read-only keys in the patched DTO are dropped, not refused.
                if (setting != null && !setting.ReadOnly)
                    doc[setting.Field] = item.Value;
            }
        }

        /// <summary>
        /// The document as the API returns it; with <paramref name="addLinkToHeader"/> the Location
        /// header links it (route <paramref name="getDocumentRouteName"/>), with
        /// <paramref name="addETagHeader"/> the ETag carries its hash.
        /// </summary>
        public IDictionary<string, object> GetDocument(HttpResponse response, IUrlHelper url, string getDocumentRouteName, string docItemUri,
            bool addLinkToHeader = false, bool addETagHeader = false, string acceptHeader = null, bool includeAdditionalFields = false,
            (HierarchyDocument doc, IDictionary<string, object>)? document = null, ElementFormat format = null)
        {
            HierarchyDocument doc = document?.doc ?? _unifyWcf.GetDocument(docItemUri);
            if (doc == null)
                throw new ApiException(LoggingEvents.GET_ITEM, StatusCodes.Status404NotFound, "The document " + docItemUri + " does not exist.");

            format = format ?? _unifyWcf.GetElementFormatByItemUri(docItemUri);
            // Links are built only for a HATEOAS Accept header.
            IUrlHelper linkHelper = acceptHeader.HasHateoasSuffix() ? url : null;
            IDictionary<string, object> result = _dtoConverter.ToDTO(linkHelper, format, doc, includeAdditionalFields);

            IDictionary<string, object> extra = document?.Item2;
            if (extra != null)
            {
                // Extra entries overwrite what the converter produced for the same key.
                foreach (KeyValuePair<string, object> pair in extra)
                    result[pair.Key] = pair.Value;
            }

            if (response != null)
            {
                if (addLinkToHeader && url != null && !string.IsNullOrEmpty(getDocumentRouteName))
                    response.Headers["Location"] = url.Link(getDocumentRouteName, new { itemUri = docItemUri });
                if (addETagHeader)
                    response.Headers["ETag"] = "\"" + doc.GetHashCode() + "\"";
            }
            return result;
        }
    }
}
