/*
 * Serves a mail document's stored file for download through an admin endpoint. DownloadMail
 * validates the search field names and finds the document in the repository of the first hierarchy
 * area. It then checks read rights on the document's item URI, picks one content and streams its
 * file with a Content-MD5 header. Giving conSearchField switches to raw mode, where the content is
 * chosen by a value match instead of requiring a single content. A positive docVersion selects
 * that version through an EID search.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using inPoint.Core.API.Docs;
using inPoint.Core.API.Shared;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.MimeTypes;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;

namespace inPoint.Core.AdminAPI.Docs
{
    [Route("admin/v{version:apiVersion}/docs")]
    [ApiAuthorize]
    [ApiController]
    public class DocsController : Controller
    {
        private readonly ILogger _logger;
        private readonly IDTOConverter_Document _dtoConverter;
        private readonly IPrincipalInfo _currentUser;
        private readonly INorneniaWCF _norneniaWCF;
        private readonly IUnifyWcf _unifyWCF;
        private readonly IDocsApi _docsApi;

        /// <summary>
        /// Only the converter is checked for null. The DocsApi used for the rights check is built
        /// here from the same services rather than injected.
        /// </summary>
        public DocsController(ILogger<DocsController> logger, DTOConverter_DocumentV1 dtoConverter, IPrincipalInfo currentUser, INorneniaWCF norneniaWCF, IUnifyWcf unifyWCF)
        {
            _logger = logger;
            _dtoConverter = dtoConverter ?? throw new ArgumentNullException(nameof(dtoConverter));
            _currentUser = currentUser;
            _norneniaWCF = norneniaWCF;
            _unifyWCF = unifyWCF;
            _docsApi = new DocsApi(_norneniaWCF, _unifyWCF, _currentUser, _dtoConverter, _logger);
        }

        [ProducesResponseType(typeof(ApiError), (int) HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(ApiError), (int) HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(FileStreamResult), (int) HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ApiError), (int) HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ApiError), (int) HttpStatusCode.InternalServerError)]
        [ProducesResponseType(typeof(ApiError), (int) HttpStatusCode.NotFound)]
        [HttpGet("downloadMail", Name = "DownloadMail")]
        [Produces("application/octet-stream")]
        public async Task<ActionResult> DownloadMail([Required] string searchField, [Required] string searchValue, string conSearchField, string conSearchValue, int docVersion)
        {
            _logger.LogInformation(LoggingEvents.GetItems, "({searchField}) equals: ({searchValue})&({conSearchField}) equals: ({conSearchValue})", searchField, searchValue, conSearchField, conSearchValue);
            var rawData = false;
            // The comparisons ignore case, so 'DocNum' passes. Any other value, for example
            // 'name', is rejected with 400 before any service is called.
            if (string.Equals("docnum", searchField, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals("id", searchField, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals("sysdocid", searchField, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals("from", searchField, StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else
            {
                throw new ApiException(LoggingEvents.UpdateItem, (int)HttpStatusCode.BadRequest, $"Error: Invalid field searchField. The value ({searchField.ToStringEx()}) is not valid. (Valid: 'docnum','id','sysdocid','from' )");
            }

            // A null or empty conSearchField leaves rawData false. Any other value turns on raw
            // mode and must be 'sname' or 'lastmodified', ignoring case.
            if (!string.IsNullOrEmpty(conSearchField))
            {
                rawData = true;
                if (!string.Equals("sname", conSearchField, StringComparison.InvariantCultureIgnoreCase) &&
                    !string.Equals("lastmodified", conSearchField, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new ApiException(LoggingEvents.UpdateItem, (int)HttpStatusCode.BadRequest, $"Error: Invalid field conSearchField. The value ({conSearchField.ToStringEx()}) is not valid. (Valid: 'sname','lastmodified')");
                }
            }


            // First throws if no areas are listed. Only the first area's tenant hierarchy and its
            // document repository are searched.
            var sitesToSearch = _unifyWCF.ListHierarchyAreas(HierarchySiteType.All);
            var activeSite = sitesToSearch.First();
            var docs = wpcommon.NorneniaArchiveHelper.ConnectForUser(_currentUser, null);
            var searchParamFieldWithDocValue = new DescValue(searchField, searchValue);

            var servicesWithoutUri = HierarchyModule.HierarchyModule.GetServices();
            var hierarchy = servicesWithoutUri.GetTenantHierarchy(_currentUser.TenantId.GetValueOrDefault(0), activeSite.HierarchyId);
            var repo = servicesWithoutUri.GetRepository(hierarchy.DocumentRepositoryId, false);
            Nornenia.Archive.IDocument doc = null;
            try
            {
                docs.RawMode = rawData;
                // For docVersion 3, the EIDs where searchField equals searchValue are searched and
                // version 3 of the first EID is retrieved. Zero or a negative value takes the desc
                // value lookup instead.
                if (docVersion > 0)
                {
                    var searchParam = new SearchParam(searchField, false, SearchOperator.eqAND, searchValue);
                    var eids = docs.SearchEids(repo.archiveID, (short)repo.archiveUnitID, new SearchParam[] { searchParam }, -1, out bool truncated);
                    // An empty result raises DocumentNotFoundException, so the catch below turns
                    // it into the same 404 as a failed desc lookup.
                    if (eids.Count <= 0)
                    {
                        throw new DocumentNotFoundException(null, null);
                    }

                    doc = docs.Retrieve(eids[0], docVersion);
                }
                else
                {
                    doc = docs.RetrieveByDesc(repo.archiveID, (short)repo.archiveUnitID, new DescValue[] { searchParamFieldWithDocValue });
                }
            }
            catch (DocumentNotFoundException docNotFound)
            {
                var msg = $"The document with field '{searchField}' and value '{searchValue}' could not be found on the content server. Please validate this search query.";
                _logger.LogError(docNotFound, msg);
                throw new ApiException(LoggingEvents.GetItems, (int)HttpStatusCode.NotFound, msg);
            }
            
            // The repository's first primary key column and the document's doc id are mapped to
            // item URIs. The first URI is checked for read rights before any content is opened.
            var iesedit = servicesWithoutUri.GetURIsforObject(repo, new List<NameValue>() { new NameValue(repo.FirstPrimaryKey.ColumnName, doc.Eid.DocID) }, doc.Eid, true);
            
            _docsApi.AssertReadRights((string)iesedit[0]);
            Nornenia.Archive.IContent content = null;

            // In raw mode the first content whose conSearchField value equals conSearchValue under
            // an ordinal, case-sensitive comparison is chosen. For example, with conSearchValue
            // 'a.msg', a content whose sname is 'A.msg' does not match.
            if (rawData)
            {
                foreach (var cont in doc.Contents)
                {
                    var curValue = cont.GetValue(conSearchField, string.Empty);
                    if (string.Equals(curValue, conSearchValue))
                    {
                        content = cont;
                        break;
                    }
                }

                if (content == null)
                {
                    throw new ApiException(LoggingEvents.GetItems, (int)HttpStatusCode.NotFound, $"Error: The document with the desc value {conSearchField} and value {conSearchValue} could not be found in ({doc.Eid})");
                }
            }
            else
            {
                // Without raw mode exactly one content is required. Zero or several contents both
                // end in a 404, as there is no rule here for choosing among them.
                if (doc.ContentCount == 1)
                {
                    content = doc.Contents[0];
                }
                else
                {
                    throw new ApiException(LoggingEvents.GetItems, (int)HttpStatusCode.NotFound, $"Error:The document ({doc.Eid}) has more than one content. Please use the raw mode with conSearchField and conSearchValue");
                }
            }
            
            // The file's MD5 goes out as Content-MD5 so the client can check the download.
            var fileOut = docs.GetFile(content.File.Id);
            var md5Hash = fileOut.Md5.AsString;
            Response.Headers[HeaderNames.ContentMD5] = md5Hash;
            // The MIME type is derived only from the extension of the content's file name.
            var mimeType = MimeTypeMapping.MimeTypeForExtension(Path.GetExtension(content.File.Name));
            // The result carries the download file name, the content's last modified date and a
            // wildcard ETag. Task.FromResult wraps it, because all the work above runs
            // synchronously.
            return await Task.FromResult(File(fileOut.File, mimeType, content.File.Name, new DateTimeOffset?((DateTimeOffset)content.LastModifiedDate), EntityTagHeaderValue.Any));
        }
    }
}
