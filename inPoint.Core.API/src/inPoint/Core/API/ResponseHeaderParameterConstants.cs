namespace inPoint.Core.API
{
    /// <summary>
    /// Http (response) header parameters
    /// </summary>
    internal sealed class ResponseHeaderParameterConstants
    {
        /// <summary>
        /// Represents the number of children of the resource requested
        /// </summary>
        public const string TotalChildren = "X-TotalChildren";
        
        /// <summary>
        /// Represents the total number of pages available for a certain list with given limit
        /// </summary>
        public const string TotalPages = "X-TotalPages";
        
        /// <summary>
        /// Represents the value of the MD5 checksum used for integrity checks of a binary content.
        /// </summary>
        public const string ContentMd5 = "X-Content-MD5";

        /// <summary>
        /// Shows the status of the conversion (E.G. to PDF) / conversion currently in progress
        /// </summary>
        public const string ConversionStatus = "X-ConversionStatus";

        /// <summary>
        /// Continue ID for large COPY/MOVE requests returned in header
        /// </summary>
        public const string ContinueId = "X-ContinueId";
        
        /// <summary>
        /// Universal ID of the resource that is currently requested
        /// </summary>
        public const string ResourceId = "X-ItemUri";
        
        /// <summary>
        /// Virtual name for WebDAV virtual file listing
        /// </summary>
        public const string ResourceNameWebDav = "X-WebDavName";

        /// <summary>
        /// Breadcrumb HATEOAS support
        /// </summary>
        public const string Breadcrumb = "X-Breadcrumb";
    }
}
