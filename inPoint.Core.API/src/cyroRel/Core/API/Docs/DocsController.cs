/*
 * Exposes archive documents over HTTP: summary reads, a HEAD existence check, paged folder
 * listings, content download with optional PDF conversion, version history, thumbnails, creation,
 * content and field updates, JSON-patch edits, move, copy and logical delete. The constructor
 * wires the injected Unify and Nornenia services into a per-request DocsApi helper and an
 * item-validation factory. Most actions finish by calling the private GetDocument wrapper, which
 * hands the current Response and Url to the helper to build a dictionary DTO. Writes guarded by
 * If-Match compare the header with the stored document's GetHashCode. Move and copy share
 * GetEntityFromItemUri, which resolves the source, the target and their formats before checking
 * name uniqueness.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.MimeTypes;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using inPoint.Common;
using inPoint.Core.API.Helpers;
using inPoint.Core.API.Shared;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using inPoint.Utils;
using NameValue = Nornenia.API.NameValue;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace inPoint.Core.API.Docs
{
    /// <summary>
    /// Document endpoints of the archive API. Reads go through the Unify service and writes through
    /// the Nornenia service. Every action requires an authorized caller.
    /// </summary>
    [ApiAuthorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/docs")]
    public partial class DocsController : Controller
    {
        /// <summary>
        /// The logger is also handed to DocsApi and to the validation factory, so all three write
        /// to the same category.
        /// </summary>
        private readonly ILogger _Logger;
        /// <summary>
        /// Stored through the interface but injected as the concrete DTOConverter_DocumentV1. It is
        /// the only constructor argument that is null-checked.
        /// </summary>
        private readonly IDTOConverter_Document _DTOConverter;
        /// <summary>
        /// The authenticated caller. It is shared with DocsApi for rights checks and used by
        /// SetModifiedByInfo to stamp the modifier on patched documents.
        /// </summary>
        private readonly IPrincipalInfo _CurrentUser;
        /// <summary>
        /// Write-side service used for modify, delete, move-path resolution, PDF conversion and
        /// thumbnails.
        /// </summary>
        private readonly INorneniaWCF _NorneniaWCF;
        /// <summary>
        /// Read-side service used for document lookups, versions, element formats and name
        /// validation.
        /// </summary>
        private readonly Nornenia.Unify.WCF.IUnifyWcf _unifyWCF;
        /// <summary>
        /// Built in the constructor rather than injected, so every controller instance gets its own
        /// helper bound to this instance's services and user.
        /// </summary>
        private readonly IDocsApi _DocApi;
        /// <summary>
        /// Produces the validation and utility pair that MoveDocument and CopyDocument request once
        /// per call.
        /// </summary>
        private readonly IItemValidationsFactory _itemValidationsFactory;

        /// <summary>
        /// Besides storing the services, the constructor builds DocsApi and the validation factory
        /// from them. Those two must be created after the fields are assigned, because they read
        /// _NorneniaWCF, _unifyWCF and _CurrentUser.
        /// </summary>
        public DocsController(ILogger<DocsController> logger, DTOConverter_DocumentV1 dtoConverter, IPrincipalInfo currentUser, INorneniaWCF norneniaWCF, IUnifyWcf unifyWCF)
        {
            _Logger = logger;
            _DTOConverter = dtoConverter ?? throw new ArgumentNullException(nameof(dtoConverter));
            _CurrentUser = currentUser;
            _NorneniaWCF = norneniaWCF;
            _unifyWCF = unifyWCF;
            // The concrete converter is passed on here, so the helper and the controller format
            // DTOs the same way.
            _DocApi = new DocsApi(_NorneniaWCF, _unifyWCF, _CurrentUser, dtoConverter, _Logger);
            // The validation utilities wrap both services. The factory later returns them together
            // with the rule checks built on top of them.
            var itemValidationUtils = new ItemValidationUtils_UnifyWcf(_unifyWCF, _NorneniaWCF);
            _itemValidationsFactory = new ItemValidationsFactory(itemValidationUtils, _Logger);
        }

        /// <summary>
        /// Returns one document's fields as a dictionary plus any extra values the Unify service
        /// supplies. If-Match acts as a not-modified check here, and returnDeleted lets deleted
        /// documents be read.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(304)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [HttpGet("summary", Name = "GetDocumentSummary")]
        [Produces("application/json", "application/json+hateoas")]
        [ProducesResponseType(typeof(IDictionary<string, object>), 200)]
        public IActionResult GetDocumentSummary([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)] string itemUri, [FromHeader(Name = "Accept")] string accept, [FromHeader(Name = "If-Match")] string ifMatch, Shared.DataQueryOptions dataQueryOptions, bool returnDeleted)
        {
            _Logger.LogInformation(LoggingEvents.Default, "Retrieving document {0:Info}", itemUri.ToStringEx());

            // The document and its extra dictionary are fetched in one call. Both are later handed
            // to GetDocument as a prefetched pair so the document is not loaded a second time.
            var returnTuple = _unifyWCF.GetDocumentWithExtra(itemUri, returnDeleted);
            var doc = returnTuple.Item1;
            var docExtra = returnTuple.Item2;
            if (doc == null)
            {
                // A null document means nothing exists at the URI, or it is deleted and
                // returnDeleted is false.
                return NotFound();
            }

            // Here the header must carry the quotes. For example, a hash of 12345 matches only the
            // value "12345" with its quote marks. CheckIfMatchHashValidation, by contrast,
            // compares the bare number.
            if (ifMatch != null && ifMatch == String.Format("\"{0}\"", doc.GetHashCode()))
            {
                // This exception is the 304 path listed in the response attributes; no body is
                // produced.
                throw ApiException.NotModifiedInfo(LoggingEvents.Default, "Document hasn't changed!");
            }
            // Additional fields are included when the caller asked for them, and also whenever
            // returnDeleted is set.
            var result = GetDocument(itemUri, false, true, accept, returnDeleted || dataQueryOptions.IncludeAdditionalFields(), new ValueTuple<Nornenia.Unify.Common.HierarchyDocument, IDictionary<string, object>>(doc, docExtra));
            // Extra entries are written last, so an extra key with the same name as a DTO field
            // replaces that field's value.
            docExtra?.ForEach(x => result[x.Key] = x.Value);
            return Ok(result);
        }

        /// <summary>
        /// HEAD check that reports existence through the status code and headers only. When
        /// existsDeleted is given, the document's deleted state must also match it.
        /// </summary>
        [Produces("application/json", "application/json+hateoas")]
        [ProducesResponseType(404)]
        [ProducesResponseType(200)]
        [HttpHead("summary", Name = "ExistsDocument")]
        public IActionResult ExistsDocument([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)] string itemUri, bool? existsDeleted)
        {
            _Logger.LogInformation(LoggingEvents.Default, "Checking for existence of the Document {0}", itemUri);

            // Resolution goes through the WebDAV path lookup rather than a document fetch, so it
            // yields the EID path, the last path segment and the deleted flag in one call.
            var webDavPathfilename = GetWebDavPathFilename(itemUri);
            var EidPathfilename = webDavPathfilename.EidPathfilename;
            var webDavName = webDavPathfilename.webDavName;
            var deleted = webDavPathfilename.deleted;

            // A null path covers both an unresolvable URI and a lookup that threw, because
            // GetWebDavPathFilename maps both to nulls.
            if (EidPathfilename == null)
            {
                return NotFound();
            }

            // When existsDeleted is true, only deleted documents count as found. When it is false,
            // only live ones count. When it is null, the deleted state is ignored.
            if (existsDeleted != null)
            {
                if (existsDeleted != deleted)
                {
                    return NotFound();
                }
            }

            // The resolved data goes into the response headers. For a path such as a/b/c.pdf, the
            // ETag is c.pdf and X-Ip-Eidpath carries the full a/b/c.pdf.
            Response.Headers[HeaderNames.ContentLocation] = itemUri;
            Response.Headers[HeaderNames.ETag] = webDavName;
            Response.Headers["X-Ip-Eidpath"] = EidPathfilename;

            return Ok();
        }

        /// <summary>
        /// Splits the resolved EID path on '/' and takes the last segment as the WebDAV name. Any
        /// exception from the service is logged at information level and reported as (null, null,
        /// false), the same result as an empty path.
        /// </summary>
        private (string EidPathfilename, string webDavName, bool deleted) GetWebDavPathFilename(string docItemUri)
        {
            try
            {
                var currentEidPath = _NorneniaWCF.WebDavResolveUriToFullPathEx(docItemUri);
                var eidPath = currentEidPath.Item1;
                var deleted = currentEidPath.Item2;
                if (!string.IsNullOrEmpty(eidPath))
                {
                    var webDavName = eidPath.Split('/').Last();
                    return (eidPath, webDavName, deleted);
                }
            }
            catch (Exception ex)
            {
                _Logger.LogInformation(LoggingEvents.Default, "Check Document : exception : (Itemuri {0})  (error : {1})", docItemUri, ex.Message);
            }
            return (null, null, false);
        }

        /// <summary>
        /// Lists every document under a folder URI, sorted by name and optionally paged. Each
        /// document is converted to a DTO with its own element format.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(IList<IDictionary<string, object>>), 200)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [HttpGet(Name = "GetFolderDocuments")]
        [Produces("application/json", "application/json+hateoas")]
        public async Task<IList<IDictionary<string, object>>> GetFolderDocuments([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string itemUri, [FromHeader(Name = "Accept")] string accept, Shared.DataQueryPagingOptions dataQueryOptions)
        {
            _Logger.LogInformation(LoggingEvents.Default, "Retrieving documents for {0}", itemUri);

            // Only the page (Item1) is used here. The total count returned alongside it does not
            // reach the response.
            var docs = GetDocumentsForFolder(itemUri, dataQueryOptions);
            var resultDTO = GetDocsDTO(docs.Item1, accept, dataQueryOptions.IncludeAdditionalFields());

            // The work is already done synchronously; the Task wrapper only satisfies the async
            // signature.
            return await Task.FromResult(resultDTO);
        }

        /// <summary>
        /// Returns the requested page together with the count of all documents in the folder.
        /// Sorting by WebDavName and then ItemUri keeps pages stable even when two documents share
        /// a name.
        /// </summary>
        private (List<HierarchyDocument> item1, int item2) GetDocumentsForFolder(string itemUri, Shared.DataQueryPagingOptions dataQueryOptions)
        {
            var docs = _unifyWCF.GetDocumentsWithLinks(itemUri);

            docs = docs.OrderBy(x => x.WebDavName).ThenBy(x => x.ItemUri).ToList();

            // Paging applies only when both PageNum and PageSize are supplied; otherwise the whole
            // sorted list is returned.
            if (dataQueryOptions.PageNum != null && dataQueryOptions.PageSize != null)
            {
                var pageSize = dataQueryOptions.PageSize ?? 100;
                var skip = dataQueryOptions.PageNum ?? 0;

                // Page numbers are zero-based. For example, PageNum 2 with PageSize 10 skips 20
                // documents and takes the next 10.
                var pagedDocs = docs.Skip(pageSize * skip).Take(pageSize).ToList();

                return (pagedDocs, docs.Count);
            }
            return (docs, docs.Count);
        }

        /// <summary>
        /// Converts documents one by one, looking up each one's element format through a fetcher
        /// created for this call. The fetcher can therefore serve repeated formats within one
        /// listing.
        /// </summary>
        private List<IDictionary<string, object>> GetDocsDTO(List<HierarchyDocument> docs, string accept, bool incldeAdditionalFields)
        {
            var fetcher = new ElementFormatFetcher(_unifyWCF);
            // Links are generated only when the Accept header has the HATEOAS suffix; a null
            // helper tells the converter to omit them.
            var urlHelper = Shared.Hateoas.HasHateoasSuffix(accept) ? Url : null;
            var dtos = new List<IDictionary<string, object>>();
            foreach (var doc in docs)
            {
                var eFormat = fetcher.GetElementFormatByItemUri(doc.ItemUri);
                var dto = _DTOConverter.ToDTO(urlHelper, eFormat, doc, incldeAdditionalFields);
                dtos.Add(dto);
            }
            return dtos;
        }

        /// <summary>
        /// Streams a document's content. If the client accepts application/pdf and the stored file
        /// is another type, the file is converted first. When conversion does not finish in time,
        /// the client gets 204 and an X-Ip-Continueid header to resume with.
        /// </summary>
        [Produces("application/octet-stream", "application/pdf")]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [HttpGet("download", Name = "DownloadDocument")]
        [ProducesResponseType(typeof(FileStreamResult), 200)]
        public async Task<ActionResult> DownloadDocument([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)] string itemUri, [FromQuery]string timeout, [FromQuery] string continueId, [FromHeader(Name = "Accept")] string accept, CancellationToken cancellationToken)
        {
            _Logger.LogInformation(LoggingEvents.Default, "Downloading Document at {0}", itemUri);

            // Read rights are checked before any lookup, so an unauthorized caller learns nothing
            // about versions or names.
            _DocApi.AssertReadRights(itemUri);

            // Resolves the exact version addressed by the URI. The WebDAV name of that version
            // supplies the extension and the download file name.
            var result = GetDocument(itemUri);

            var extension = Path.GetExtension(result.WebDavName);

            // The content type comes only from the file extension, not from the stored bytes.
            var contentType = MimeTypeMapping.MimeTypeForExtension(extension);

            Md5Value md5 = null;
            FileResult fileStreamResult = null;
            var msAccept = "application/pdf";
            // Conversion runs only when the client asks for application/pdf and the stored
            // file is not already of that type. Every other Accept value gets the stored content
            // unchanged.
            if (!msAccept.Equals(contentType, StringComparison.InvariantCultureIgnoreCase) && msAccept.Equals(accept, StringComparison.InvariantCultureIgnoreCase))
            {
                // The timeout query string is parsed by the helper, with one minute and 0.1
                // seconds passed as its bounding values.
                var timeoutValue = _DocApi.ParseXmlTimeout(timeout, TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(0.1));
                var pdf = await GetDocumentAsPdf(result, continueId, timeoutValue, cancellationToken);

                // A non-null Result is the 204 response from an unfinished conversion; it is
                // returned as-is, without content or MD5.
                if (pdf.Result != null)
                {
                    return pdf.Result;
                }

                md5 = pdf.Md5;
                fileStreamResult = pdf.File;
            }

            // Reached when no conversion was requested, or when conversion returned a file, in
            // which case this block is skipped.
            if (fileStreamResult == null)
            {
                var content = _DocApi.GetContentStream(itemUri, out var cnt);
                md5 = content.Md5;
                // The stored content's last-modified date and a wildcard entity tag are attached
                // to the file result.
                fileStreamResult = File(content.File, contentType, result.WebDavName, cnt.LastModifiedDate, EntityTagHeaderValue.Any);
            }
            // The Content-MD5 header is set only when a hash is available from either path.
            if (md5 != null)
            {
                Response.Headers[HeaderNames.ContentMD5] = md5.AsString;
            }
            return await Task.FromResult(fileStreamResult);
        }

        /// <summary>
        /// When the URI carries version 0, the last entry of the version list is returned.
        /// Otherwise exactly one version must have this exact URI, and zero or several matches
        /// raise a 500.
        /// </summary>
        private HierarchyDocument GetDocument(string itemUri)
        {
            var listDocuments = _unifyWCF.GetDocumentVersions(itemUri);
            // Parses the URI with the EID prefix to read the version number it addresses.
            var itemUriInfo = new ItemUriUtil(itemUri).ItemURI(ShortUrl.EID_Prefix);
            if (itemUriInfo.EidVersion == 0)
            {
                var document = listDocuments.LastOrDefault();
                if (document == null)
                {
                    throw new ApiException(LoggingEvents.UnExpected, 500, "No Document found at " + itemUri + " the version id appears to be greater than existing version ids.");
                }
                return document;
            }

            var docs = listDocuments.Where(x => x.ItemUri == itemUri).ToArray();
            if (docs.Length != 1)
            {
                throw new ApiException(LoggingEvents.UnExpected, 500, string.Format("Document {0} with version number {1} not found. Ensure that the {0} exists and per the provided version is present.", itemUri, itemUriInfo.EidVersion));
            }

            return docs[0];
        }

        /// <summary>
        /// Polls the conversion service until it reports no continue id, or until the deadline
        /// passes. Each call passes the continue id from the previous one. Between tries it checks
        /// cancellation and waits one second. With a three-second timeout, for instance, there are
        /// at most about three service calls before giving up.
        /// </summary>
        private async Task<PdfDocumentResult> GetDocumentAsPdf(HierarchyDocument document, string continueId, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var result = default(PdfDocumentResult);
            RetrieveAsPdfResult pdfResult = null;
            // The deadline is measured on the local clock from the start of polling.
            var endTime = DateTime.Now + timeout;

            while (DateTime.Now < endTime)
            {
                pdfResult = _NorneniaWCF.DocumentRetrieveAsPdf(document.ItemUri, continueId);
                if (string.IsNullOrEmpty(pdfResult.ContinueId))
                {
                    // The PDF keeps the original base name. For example, report.docx is sent as
                    // report.pdf.
                    var fileName = Path.GetFileNameWithoutExtension(document.WebDavName) + ".pdf";
                    var fileHandle = NorneniaFileHandleServer.Convert(pdfResult.FileId);
                    // The cache file is opened twice: once to compute the MD5, which is disposed
                    // right away, and once for the response body. The second stream is left open
                    // for the FileStreamResult to send.
                    using (var md5Stream = NorneniaWCF._fileCache.GetFileStream(fileHandle.CacheFile, false))
                    {
                        result.Md5 = Md5Value.CreateMD5(md5Stream);
                    }
                    var stream = NorneniaWCF._fileCache.GetFileStream(fileHandle.CacheFile, true);
                    result.File = File(stream, "application/pdf", fileName);
                    return await Task.FromResult(result);
                }

                continueId = pdfResult.ContinueId;
                // The delay is skipped when the deadline has already passed, so the loop ends
                // without an extra second of waiting.
                if (DateTime.Now < endTime)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }

            // A null pdfResult means the loop never ran, for example with a zero or negative
            // timeout. That case is reported as a failed conversion.
            if (string.IsNullOrEmpty(pdfResult?.ContinueId))
            {
                throw new ApiException("The document could not be converted.", LoggingEvents.Default, 500);
            }

            // The last continue id is returned so the client can call again with it and pick up
            // the same conversion.
            Response.Headers["X-Ip-Continueid"] = pdfResult.ContinueId;
            result.Result = new StatusCodeResult(204);
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns every version of the document as DTOs. All versions use the single element
        /// format resolved from the requested URI.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(List<IDictionary<string, object>>), 200)]
        [HttpGet("history", Name = "GetDocHistory")]
        [Produces("application/json", "application/json+hateoas")]
        public async Task<List<IDictionary<string, object>>> GetDocHistory([ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document), Required] string itemUri, [FromHeader(Name = "Accept")] string accept, Shared.DataQueryOptions dataQueryOptions)
        {
            _Logger.LogInformation(LoggingEvents.Default, "Retrieving history of document {0}", itemUri);

            var versions = _unifyWCF.GetDocumentVersions(itemUri);
            var format = _unifyWCF.GetElementFormatByItemUri(itemUri);
            var urlHelper = Shared.Hateoas.HasHateoasSuffix(accept) ? Url : null;
            var dtos = versions.Select(x => _DTOConverter.ToDTO(urlHelper, format, x, dataQueryOptions.IncludeAdditionalFields())).ToList();

            Response.StatusCode = 200;
            return await Task.FromResult(dtos);
        }

        /// <summary>
        /// Returns the stored thumbnail as JPEG, or 204 when the service returns no bytes or an
        /// empty array.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [HttpGet("thumbnail", Name = "GetDocThumbnail")]
        [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.FileContentResult), 200)]
        [Produces("image/jpeg")]
        public async Task<ActionResult> GetDocThumbnail([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)] string itemUri)
        {
            _Logger.LogInformation(LoggingEvents.Default, "Downloading Document Thumbnail at {0}", itemUri);

            var bytes = await Task.FromResult(_NorneniaWCF.GetDocumentThumbnail(itemUri));
            if (bytes == null || bytes.Length == 0)
            {
                return NoContent();
            }
            return File(bytes, "image/jpeg", "thumbnail");
        }

        /// <summary>
        /// Creates a document in the target folder from one multipart file, plus optional JSON
        /// fields, and returns the new document's DTO with status 201.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        [HttpPost(Name = "CreateDoc")]
        [Consumes("multipart/form-data")]
        [Produces("application/json", "application/json+hateoas")]
        public IActionResult CreateDoc([Required][FromQuery][ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)]
            string itemUri, [FromHeader(Name = "Accept")] string accept, [FromHeader(Name = "X-Content-MD5")] string contentMd5Hash,
            [FromForm][ModelBinder(BinderType = typeof(JsonModelBinder))] Dictionary<string, object> fields, IFormFile content, Shared.DataQueryOptions dataQueryOptions)
        {
            var loggingEvents = LoggingEvents.Creation;
            _Logger.LogInformation(loggingEvents, "Creating document at {0}", itemUri);

            if (content == null)
            {
                // Content is mandatory. A request with fields only is rejected before any service
                // call.
                throw new ApiException(loggingEvents, 400, "At least one content input is required.");
            }

            // The file name is taken from the part's Content-Disposition header, with surrounding
            // quotes trimmed. For example, "scan.pdf" becomes scan.pdf.
            var contentfileName = ContentDispositionHeaderValue.Parse(content.ContentDisposition).FileName.Value.Trim('"');
            var format = _unifyWCF.GetElementFormatByItemUri(itemUri);
            using (var stream = content.OpenReadStream())
            {
                // itemUri is reassigned from the folder URI to the new document's URI, so the next
                // line reads back the created document.
                itemUri = _DocApi.CreateDocument(itemUri, contentMd5Hash, contentfileName, stream, fields, format);
                // The folder's element format is passed on, so GetDocument can use it instead of
                // resolving it again.
                var result = GetDocument(itemUri, true, true, accept, dataQueryOptions.IncludeAdditionalFields(), default, format);
                return StatusCode(201, result);
            }
        }

        /// <summary>
        /// Replaces the content of an existing document while keeping its stored name. Fields sent
        /// alongside are merged into the same modify call.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(IDictionary<string, object>), 200)]
        [HttpPut(Name = "UpdateDocContent")]
        [Consumes("multipart/form-data")]
        [Produces("application/json", "application/json+hateoas")]
        public IActionResult UpdateDocContent(
            [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)]
        [FromQuery]
        [Required]
            string itemUri,
            [FromHeader(Name = "Accept")]
            string accept,
            [FromHeader(Name = "X-Content-MD5")]
            string contentMd5Hash, IFormFile content,
            [FromForm]
            [ModelBinder(BinderType = typeof(JsonModelBinder))]
            Dictionary<string, object> fields,
            Shared.DataQueryOptions dataQueryOptions)
        {
            var loggingEvents = LoggingEvents.Update;
            _Logger.LogInformation(loggingEvents, "Update document {0}", itemUri);

            if (content == null)
            {
                throw new ApiException(loggingEvents, 400, "At least one content input is required.");
            }

            // The current document is loaded first because its name and canonical ItemUri are
            // reused for the modification.
            var document = _unifyWCF.GetDocument(itemUri, false);

            var filename = document[DocumentField.Name] as string;

            using (var stream = content.OpenReadStream())
            {
                // The new size is recorded as the uploaded stream's length, and the single content
                // entry is built by the helper with the client's MD5 for verification.
                var norneniaDocument = new NorneniaDocument
                {
                    Desc = new List<NameValue> { new NameValue(HierarchyDocument.ColumnName(DocumentField.AccessSize), stream.Length) },
                    Name = filename,
                    Contents = new List<NorneniaContent> { _DocApi.CreateContent(stream, true, null, contentMd5Hash, loggingEvents) }
                };

                // The source file name is recorded only when the part is not named "file" (exact
                // case) or "blob" (any case).
                if (!string.Equals(content.FileName, "file", StringComparison.InvariantCulture))
                {
                    if (!string.Equals(content.FileName, "blob", StringComparison.InvariantCultureIgnoreCase))
                    {
                        norneniaDocument.Desc.Add(new NameValue(HierarchyDocument.ColumnName(DocumentField.SourceFile), content.FileName));
                    }
                }

                ElementFormat format = null;
                // The element format is loaded only when fields are sent. Otherwise null is passed
                // on to GetDocument.
                if (fields != null && fields.Count > 0)
                {
                    format = _unifyWCF.GetElementFormatByItemUri(document.ItemUri);
                    _DocApi.CopyFieldsToDocument(fields, format, norneniaDocument, true);
                }

                // Checksum failures from the modify call are routed through the helper's wrapper
                // under the update logging event.
                _DocApi.WrapChecksumErrors(loggingEvents, () => _NorneniaWCF.DocumentModify(document.ItemUri, norneniaDocument, null));

                return Ok(GetDocument(document.ItemUri, true, true, accept, dataQueryOptions.IncludeAdditionalFields(), default, format));
            }
        }

        /// <summary>
        /// Writes a flat set of field values to an existing document and returns the refreshed DTO
        /// with status 201. When If-Match is given, the stored document's hash must match it.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        [Produces("application/json", "application/json+hateoas")]
        [ProducesResponseType(typeof(ApiError), 412)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [HttpPatch(Name = "UpdateDocFields")]
        [ProducesResponseType(typeof(ApiError), 500)]
        public IActionResult UpdateDocFields([Required][FromQuery] [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)] string itemUri,
            [Required][FromBody] Dictionary<string, object> fields,
            [FromHeader(Name = "Accept")]
            string accept,
            [FromHeader(Name = "If-Match")]
            string ifMatch, Shared.DataQueryOptions dataQueryOptions)
        {
            _Logger.LogInformation(LoggingEvents.Update, "Updating fields on document at {0:Info} : FieldsPatched {1:Info}", itemUri.ToStringEx(), fields.ToStringEx());

            // An empty or missing dictionary is rejected with 400 before any service call.
            if (fields == null || fields.Count == 0)
            {
                throw new ApiException(LoggingEvents.UnExpected, 400, "At least one field input is required.");
            }

            // If-Match is optional here. Without it, the update runs with no concurrency check.
            if (ifMatch != null)
            {
                var doc = _unifyWCF.GetDocument(itemUri, false);
                CheckIfMatchHashValidation(ifMatch, doc, LoggingEvents.Update);
            }

            var format = _unifyWCF.GetElementFormatByItemUri(itemUri);
            // Only the fields supplied are copied into the descriptor list, so the modify call
            // touches just those columns.
            var norneniaDoc = new NorneniaDocument { Desc = new List<NameValue>() };
            _DocApi.CopyFieldsToDocument(fields, format, norneniaDoc, true);
            // The value mapped to the name column is treated as the new name and validated for
            // the target. When the service recommends another name, that name is written instead.
            var name = (norneniaDoc.Desc.FirstOrDefault(x => x.Name == HierarchyDocument.ColumnName(DocumentField.Name))?.Value as string);
            if (name != null)
            {
                var validateNameResult = _unifyWCF.ValidateDocumentNameForUpdate(name, itemUri);
                if (validateNameResult != null && validateNameResult.RecommendedName != null)
                {
                    norneniaDoc.Desc.FirstOrDefault(x => x.Name == HierarchyDocument.ColumnName(DocumentField.Name)).Value = validateNameResult.RecommendedName;
                }
            }
            // RawMode is switched off for this modify call.
            _NorneniaWCF.DocumentModify(itemUri, norneniaDoc, new ArchiveOptions { RawMode = false });

            var result = GetDocument(itemUri, true, true, accept, dataQueryOptions.IncludeAdditionalFields(), default, format);

            // A successful update answers 201 with the re-read document.
            return StatusCode(201, result);
        }

        /// <summary>
        /// Applies a JSON patch to a loaded copy of the document, then writes back every field that
        /// has a common name in the format. A null If-Match passes the hash check.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 412)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        [ProducesResponseType(typeof(ApiError), 409)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [HttpPatch("patch", Name = "PatchDocFields")]
        [Produces("application/json", "application/json+hateoas")]
        public IActionResult PatchDocFields([ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)][Required][FromQuery] string itemUri,
            [Required][FromBody] JsonPatchDocument<IDictionary<string, object>> patch,
            [FromHeader(Name = "Accept")] string accept,
            [FromHeader(Name = "If-Match")] string ifMatch,
            Shared.DataQueryOptions dataQueryOptions)
        {
            _Logger.LogInformation(LoggingEvents.Update, "Patching fields on document at {0:Info} : Patch {1:Info}", itemUri.ToStringEx(), patch.ToStringEx());

            if (patch == null || patch.Operations.Count == 0)
            {
                throw new ApiException(LoggingEvents.UnExpected, 400, "At least one field input is required.");
            }

            // The document is loaded before patching, because the patch is applied to this
            // in-memory copy.
            var document = _unifyWCF.GetDocument(itemUri, false);
            // The name before patching is kept so SavePatchedDocument can tell whether the patch
            // renamed the document.
            var originalName = document.WebDavName;
            CheckIfMatchHashValidation(ifMatch, document, LoggingEvents.Update);

            var fetcher = new ElementFormatFetcher(_unifyWCF);
            var format = fetcher.GetElementFormatByItemUri(itemUri);

            MapDocumentToCheckFields(patch, itemUri, document, format, LoggingEvents.Update);

            // From here on, the in-memory document is treated as the full desired state.
            return SavePatchedDocument(itemUri, accept, dataQueryOptions.IncludeAdditionalFields(), document, originalName, format);
        }

        /// <summary>
        /// Stamps the modifier and validates a changed name, swapping in the service's
        /// recommendation when one is given. It checks required fields and then sends every mapped
        /// field of the document in one modify call.
        /// </summary>
        private IActionResult SavePatchedDocument(string itemUri, string accept, bool includeAdditionalFields, HierarchyDocument document, string originalName, ElementFormat format)
        {
            SetModifiedByInfo(document, _CurrentUser);

            // Name validation runs only on an actual rename, so unchanged names are never replaced
            // with a recommendation.
            if (originalName != document.WebDavName)
            {
                var validateNameResult = _unifyWCF.ValidateDocumentNameForUpdate(document.WebDavName, itemUri);
                if (validateNameResult?.RecommendedName != null)
                {
                    document.WebDavName = validateNameResult.RecommendedName;
                }
            }

            // Runs before the field dictionary is built, so a document missing required values is
            // rejected before anything is written.
            _DocApi.VerifyNoMissingFields(document, format);

            // Builds a common-name-to-value map from each DocumentField except the default member.
            // Fields with no common name in the format's view settings are dropped. For example,
            // if Name has common name "title", the entry is title mapped to the document's name.
            // SingleOrDefault throws if two settings exist for the same field.
            var fields = Enum.GetValues(typeof(DocumentField)).Cast<DocumentField>()
                .Where(x => x != default(DocumentField))
                .Select(x => new
                {
                    field = x,
                    value = document[x],
                    commonName = format.DocumentFieldViewSettings.SingleOrDefault(s => s.Field == x)?.CommonName
                })
                .Where(x => !string.IsNullOrEmpty(x.commonName))
                .ToDictionary(x => x.commonName, x => x.value);

            var norneniaDoc = new NorneniaDocument { Desc = new List<NameValue>() };
            _DocApi.CopyFieldsToDocument(fields, format, norneniaDoc, true);
            // The same modify options as UpdateDocFields are used, so both paths write through the
            // non-raw mode.
            _NorneniaWCF.DocumentModify(itemUri, norneniaDoc, new ArchiveOptions { RawMode = false });

            var result = GetDocument(itemUri, true, true, accept, includeAdditionalFields, default, format);

            return StatusCode(201, result);
        }

        /// <summary>
        /// Uses local time for the modified date. The values take effect only when the patched
        /// fields are written back.
        /// </summary>
        private static void SetModifiedByInfo(HierarchyDocument doc, IPrincipalInfo user)
        {
            doc.ModifiedDate = DateTime.Now;
            doc.ModifiedId = user.Id;
            doc.ModifiedName = user.Name;
        }

        /// <summary>
        /// Moves a document into another folder after checking the move rules, resolving and
        /// mapping fields into the target format, and applying the patch. It also rejects link
        /// duplicates and name conflicts before moving.
        /// </summary>
        [HttpPost("move", Name = "MoveDocument")]
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        [Produces("application/json", "application/json+hateoas")]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 412)]
        [ProducesResponseType(typeof(ApiError), 500)]
        public async Task<IActionResult> MoveDocument([Required][FromQuery][ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)] string itemUri
            , [Required][FromQuery][ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string targetItemUri
            , [Required][FromBody] JsonPatchDocument<IDictionary<string, object>> patch
        , [FromHeader(Name = "Accept")] string accept
        , [FromHeader(Name = "If-Match")] string ifMatch
        , Shared.DataQueryOptions dataQueryOptions)
        {
            _Logger.LogInformation(LoggingEvents.Update, "Moving document from Sourcepath {0:Info} to Targetpath {1:Info} with Fields {2:Info}", itemUri, targetItemUri, patch.ToStringEx());

            // Validations and utilities are built per request with the update logging event.
            var (itemValidations, itemUtils) = _itemValidationsFactory.Build(new ItemValidationUtils_UnifyWcf.ValidationsBuilder
            {
                LogEvents = LoggingEvents.Update
            });

            var srcItemUri = new ItemURI(itemUri);
            var trgItemUri = new ItemURI(targetItemUri);

            // A URI that is itself a link is rejected before any rule or lookup runs.
            if(srcItemUri.IsLinkItselve){
                throw new InvalidOperationException("Linked document can be moved in an Item, Unify Books, Unify Collection");
            }

            // The move rule check uses both URIs, so the source and target folders each take part.
            if (!itemValidations.CanMoveDocument(srcItemUri, trgItemUri))
            {
                throw new ApiException("At least one DOC_MOVE rule must be enabled on both source and destination folders to move documents.", LoggingEvents.Update, 500);
            }

            var entities = await GetEntityFromItemUri(itemUtils, srcItemUri, trgItemUri);
            if (entities == null)
            {
                throw new ApiException("Unable to resolve the source document specified", LoggingEvents.Validation, 500);
            }

            // The hash is checked against the document as fetched from the source, not against the
            // mapped copy.
            CheckIfMatchHashValidation(ifMatch, entities.Document, LoggingEvents.Update);

            // The source document's EID is checked against existing links in the target under the
            // mapped name.
            var destination = new ItemURI(entities.MappedDocument.ItemUri).Eid;
            var (linkExists, _) = await itemUtils.VerifyLinkAlreadyExists(trgItemUri, destination, entities.MappedDocument.WebDavName);
            if (linkExists)
            {
                throw new ApiException("Linked Document could not be processed due to an internal error.", LoggingEvents.Validation, 500);
            }

            // The patch is applied to the mapped document, so patch paths refer to the target
            // format's fields.
            MapDocumentToCheckFields(patch, itemUri, entities.MappedDocument, entities.TargetElementFormat, LoggingEvents.Update);
            _DocApi.VerifyNoMissingFields(entities.MappedDocument, entities.TargetElementFormat);

            // itemExists raises an error. Otherwise the move goes ahead only if no conflicting
            // entity was found, or if the one found is in the target folder itself.
            var (itemExists, entityInSourceItem) = await itemUtils.CheckUniqueDocumentName(entities.MappedDocument.WebDavName, trgItemUri);
            if (itemExists)
            {
                throw new ApiException("Linked Document could not be processed due to an internal error.", LoggingEvents.Validation, 500);
            }
            if (entityInSourceItem == null ||
                String.Equals(entityInSourceItem.FoundItemUri, trgItemUri.ShortUrl, StringComparison.InvariantCultureIgnoreCase))
            {
                // The returned value is the document's new URI, which is then read back for the
                // response.
                var result = await itemUtils.MoveDocument(entities.MappedDocument, trgItemUri.ShortUrl);

                var docDto = GetDocument(result, true, true, accept, dataQueryOptions.IncludeAdditionalFields());

                return Ok(docDto);
            }
            // Any other conflict names the recommended alternative in the error message.
            throw new ApiException("Document could not be moved to a folder; a Document with the same name exists: " + entityInSourceItem.RecommendedName, LoggingEvents.Update, 500);
        }

        /// <summary>
        /// Copies a document into another folder, following the same steps as MoveDocument but with
        /// the copy rules and the creation logging event, and without the link checks.
        /// </summary>
        [HttpPost("copy", Name = "CopyDocument")]
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        [Produces("application/json", "application/json+hateoas")]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 412)]
        [ProducesResponseType(typeof(ApiError), 500)]
        public async Task<IActionResult> CopyDocument(
            [FromQuery][Required][ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)] string itemUri
            , [Required][ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)][FromQuery] string targetItemUri
            , [Required][FromBody] JsonPatchDocument<IDictionary<string, object>> patch
            , [FromHeader(Name = "Accept")] string accept
            , [FromHeader(Name = "If-Match")] string ifMatch
            , Shared.DataQueryOptions dataQueryOptions)
        {
            _Logger.LogInformation(LoggingEvents.Creation, "Copying document from Sourcepath {0:Info} to Targetpath {1:Info} with Fields {2:Info}", itemUri, targetItemUri, patch.ToStringEx());

            var (itemValidations, itemUtils) = _itemValidationsFactory.Build(new ItemValidationUtils_UnifyWcf.ValidationsBuilder
            {
                LogEvents = LoggingEvents.Creation
            });

            var srcItemUri = new ItemURI(itemUri);
            var trgItemUri = new ItemURI(targetItemUri);

            // Copy rules are checked before any document is fetched.
            if (!itemValidations.CanCopyDocument(srcItemUri, trgItemUri))
            {
                throw new ApiException("At least one DOC_COPY rule must be enabled on both source and destination folders to copy documents.", LoggingEvents.Validation, 500);
            }

            var entities = await GetEntityFromItemUri(itemUtils, srcItemUri, trgItemUri);
            if (entities == null)
            {
                throw new ApiException("Unable to resolve the source document specified", LoggingEvents.Validation, 500);
            }

            CheckIfMatchHashValidation(ifMatch, entities.Document, LoggingEvents.Creation);

            // The patch lets the caller change fields, such as the name, on the copy before the
            // uniqueness check runs.
            MapDocumentToCheckFields(patch, itemUri, entities.MappedDocument, entities.TargetElementFormat, LoggingEvents.Creation);
            _DocApi.VerifyNoMissingFields(entities.MappedDocument, entities.TargetElementFormat);
            
            var (itemExists, entityInSourceItem) = await itemUtils.CheckUniqueDocumentName(entities.MappedDocument.WebDavName, trgItemUri);
            
            // An existing item with the mapped name blocks the copy.
            if(itemExists)
            {
                throw new ApiException("Cannot copy the document. A document with the same name already exists", LoggingEvents.Validation, 500);
            }

            // As in MoveDocument, a conflict located in the target folder itself does not block
            // the operation.
            if (entityInSourceItem == null 
                || string.Equals(entityInSourceItem.FoundItemUri, trgItemUri.ShortUrl, StringComparison.InvariantCultureIgnoreCase))
            {
                // The copy is created from the mapped document, and its new URI is returned for
                // the response.
                var result = await itemUtils.CopyDocument(entities.MappedDocument, trgItemUri.ShortUrl);

                var dto = GetDocument(result, true, true, accept, dataQueryOptions.IncludeAdditionalFields());

                return Ok(dto); 
            }

            throw new ApiException("A document could not be copied to a folder; a document with the same name exists, rename the copied document with a unique name "
                   + entityInSourceItem.RecommendedName, LoggingEvents.Creation, 500);
        }

        /// <summary>
        /// Resolves, in order: the source document, its element, the source format, the target
        /// element and the target format. It then maps the document by common name into the target
        /// format. Any step that yields null makes the whole result null, which callers report as
        /// an unresolvable source.
        /// </summary>
        private static async Task<DocumentEntities> GetEntityFromItemUri(IItemValidationUtils itemUtils, ItemURI sourceItemUri, ItemURI targetItemUri)
        {
            var entities = new DocumentEntities();

            entities.Document = await itemUtils.FetchHierarchyDocument(sourceItemUri, "Source document");
            if (entities.Document == null)
            {
                return null;
            }

            entities.SourceElement = await itemUtils.FetchHierarchyElement(sourceItemUri, "Source document");
            if (entities.SourceElement == null)
            {
                return null;
            }

            var sourceElementFormat = await itemUtils.FetchElementFormatById(entities.SourceElement.FormatId, "Source format");
            if (sourceElementFormat == null)
            {
                return null;
            }

            entities.TargetElement = await itemUtils.FetchHierarchyElement(targetItemUri, "Target folder");
            if (entities.TargetElement == null)
            {
                return null;
            }

            // When both folders share a format id, the source format is reused and the second
            // fetch is skipped.
            if (entities.SourceElement.FormatId == entities.TargetElement.FormatId)
            {
                entities.TargetElementFormat = sourceElementFormat;
            }
            else
            {
                entities.TargetElementFormat = await itemUtils.FetchElementFormatById(entities.TargetElement.FormatId, "Target format");
                if (entities.TargetElementFormat == null)
                {
                    return null;
                }
            }

            // Mapping produces a separate document shaped for the target format; the original
            // stays in Document for the If-Match check.
            entities.MappedDocument = itemUtils.MapByCommonName(entities.Document, sourceElementFormat, entities.TargetElementFormat, null);
            if (entities.MappedDocument == null)
            {
                return null;
            }

            return entities;
        }

        /// <summary>
        /// Moves a document to the recycle bin and returns true. When If-Match is given, the stored
        /// hash must match it first.
        /// </summary>
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 412)]
        [HttpDelete(Name = "DeleteDoc")]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(bool), 200)]
        [Produces("application/json", "application/json+hateoas")]
        public IActionResult DeleteDoc([Required][ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)] string itemUri, [FromHeader(Name = "If-Match")]  string ifMatch)
        {
            _Logger.LogInformation(LoggingEvents.Delete, "Deleting document {0}", itemUri);

            if (ifMatch != null)
            {
                var doc = _unifyWCF.GetDocument(itemUri, false);
                CheckIfMatchHashValidation(ifMatch, doc, LoggingEvents.Delete);
            }

            // Do logical delete only (move to recycle bin)
            _NorneniaWCF.DocumentDeleteLogical(new List<string> { itemUri });
            // Setting the status is redundant with Ok but harmless; the body is the boolean true.
            Response.StatusCode = 200;
            return Ok(true);
        }

        /// <summary>
        /// Passes when ifMatch is null. Otherwise the header must equal the document's hash as an
        /// invariant-culture number, without quotes, compared case-insensitively. For example, a
        /// hash of -42 needs "-42". A null document gives a null string, so any supplied header
        /// fails.
        /// </summary>
        private static void CheckIfMatchHashValidation(string ifMatch, HierarchyDocument doc, LoggingEvents loggingEvents)
        {
            if (ifMatch != null && !ifMatch.Equals(doc?.GetHashCode().ToString(CultureInfo.InvariantCulture), StringComparison.InvariantCultureIgnoreCase))
            {
                throw ApiException.IfMatchError(loggingEvents, "The document has been changed since it was retrieved.");
            }
        }

        /// <summary>
        /// Thin wrapper that supplies the current Response, the URL helper and the If-Match header
        /// name to the helper. Callers pass a prefetched pair or a known format to skip lookups.
        /// </summary>
        private IDictionary<string, object> GetDocument(string itemUri, bool setMetadata = false, bool ignoreNullFields = false, string acceptMetadata = null, bool returnDeleted = false, (HierarchyDocument document, IDictionary<string, object> extra)? preFetched = null, ElementFormat optionalElementFormat = null)
        {
            return _DocApi.GetDocument(Response, Url, HeaderNames.IPHeaderIfMatch, itemUri, setMetadata, ignoreNullFields, acceptMetadata, returnDeleted, preFetched, optionalElementFormat);
        }

        /// <summary>
        /// Applies the JSON patch to the given document in place through the helper, using the
        /// given format to validate the field paths.
        /// </summary>
        private void MapDocumentToCheckFields(JsonPatchDocument<IDictionary<string, object>> patch, string itemeUri, HierarchyDocument document, ElementFormat elementFormat, LoggingEvents logEvent)
        {
            _DocApi.PatchDocument(Response, Url, HeaderNames.IPHeaderIfMatch, patch, itemeUri, document, elementFormat, logEvent);
        }

        /// <summary>
        /// Holds the pieces resolved by GetEntityFromItemUri. It is only returned with every field
        /// set; otherwise null is returned instead.
        /// </summary>
        private class DocumentEntities
        {
            public HierarchyElement SourceElement;
            public HierarchyDocument Document;
            public HierarchyDocument MappedDocument;
            public HierarchyElement TargetElement;
            public ElementFormat TargetElementFormat;
        }

        /// <summary>
        /// Result of a PDF attempt. When Result is set, it is returned directly; otherwise File and
        /// Md5 describe the converted file.
        /// </summary>
        private struct PdfDocumentResult
        {
            public Md5Value Md5;
            public FileResult File;
            public ActionResult Result;
        }
    }
}
