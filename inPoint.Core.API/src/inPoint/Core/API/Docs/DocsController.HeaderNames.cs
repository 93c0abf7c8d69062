namespace inPoint.Core.API.Docs
{
    public partial class DocsController
    {
        /// <summary>
        /// The header names this controller writes (the standard ones, taken from
        /// Microsoft.Net.Http.Headers.HeaderNames), plus IPHeaderIfMatch, which the controller hands to
        /// IDocsApi.GetDocument/PatchDocument as their getDocumentRouteName: the route that the Location
        /// header of a single-document answer links to. That is this controller's single-document read
        /// (GetDocumentSummary), so a created or updated document answers with a link to itself.
        /// </summary>
        private static class HeaderNames
        {
            public static readonly string ContentLocation = Microsoft.Net.Http.Headers.HeaderNames.ContentLocation;
            public static readonly string ETag = Microsoft.Net.Http.Headers.HeaderNames.ETag;
            public static readonly string ContentMD5 = Microsoft.Net.Http.Headers.HeaderNames.ContentMD5;
            public static readonly string IfMatch = Microsoft.Net.Http.Headers.HeaderNames.IfMatch;
            public static readonly string IPHeaderIfMatch = "GetDocumentSummary";
        }
    }
}
