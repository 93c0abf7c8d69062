/*
 * Declares the document operations behind the docs endpoints. These cover creating documents and
 * their content from a stream, copying field dictionaries onto documents, and checking read rights
 * on an item URI. They also cover opening content streams and reading or JSON-patching a document
 * as a field dictionary, with optional link and ETag response headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Nornenia.Archive;
using Nornenia.Unify.Common;
using Nornenia.WCF;

namespace inPoint.Core.API.Docs
{
    public interface IDocsApi
    {
        String CreateDocument(string folderItemUri, string optionalContentMd5Hash, string fileName, Stream reader, Dictionary<string, object> fields = null, ElementFormat opionalElementFormat = null);
        NorneniaContent CreateContent(Stream reader, bool updateContent, string fileName, string optionalCheckSumString, LoggingEvents loggingEvent);
        void CopyFieldsToDocument(IDictionary<string, object> fields, ElementFormat ef, NorneniaDocument norneniaDoc, bool forUpdate);
        void WrapChecksumErrors(LoggingEvents loggingEvent, Action action);
        /// <summary>
        /// DocsController.DownloadMail calls this with the first item URI of the found document
        /// before it opens any content.
        /// </summary>
        void AssertReadRights(String itemUri);
        /// <summary>
        /// Both overloads return the file and hand out the matching content through the out
        /// parameter. One locates it by item URI, the other by EID and version number.
        /// </summary>
        FileOut GetContentStream(string textItemUri, out IContent content);
        FileOut GetContentStream(EID eid, int docVersion, out IContent content);
        TimeSpan ParseXmlTimeout(string timeout, TimeSpan @default, TimeSpan minimum);
        void VerifyNoMissingFields(HierarchyDocument mappedSourceDocument, ElementFormat targetElementFormat);
        void PatchDocument(HttpResponse Response, IUrlHelper Url, string getDocumentRouteName, JsonPatchDocument<IDictionary<string, object>> patch, string itemUri, HierarchyDocument doc, ElementFormat fmt,  LoggingEvents eventId);
        IDictionary<string, object> GetDocument(HttpResponse response, IUrlHelper url, string getDocumentRouteName, string docItemUri, bool addLinkToHeader = false, bool addETagHeader = false, string acceptHeader = null, bool includeAdditionalFields = false, (HierarchyDocument doc, IDictionary<string, object>)? document = null, ElementFormat format = null);
    }
}
