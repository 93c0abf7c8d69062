using System.ComponentModel.Design;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace inPoint.Core.API
{
    /// <summary>
    /// Media types
    /// </summary>
    internal sealed class MediaTypeConstants
    {
        /// <summary>
        /// HAL Extension constant
        /// </summary>
        public const string ExtensionHateoas = "+hateoas";

        /// <summary>
        /// Application/json constant
        /// </summary>
        public const string ApplicationJson = "application/json";
        
        /// <summary>
        /// Application/hateoas json constant
        /// </summary>
        public const string ApplicationHateoasJson = ApplicationJson + ExtensionHateoas;

        /// <summary>
        /// Application/JSON Patch media type
        /// </summary>
        public const string ApplicationJsonPatch = "application/json-patch+json";
        
        /// <summary>
        /// Application/xml constant
        /// </summary>
        public const string ApplicationXml = "application/xml";
        
        /// <summary>
        /// Application/pdf constant
        /// </summary>
        public const string ApplicationPdf = "application/pdf";
        
        /// <summary>
        /// Application/YAML media type
        /// </summary>
        public const string ApplicationYaml = "application/x-yaml";
        
        /// <summary>
        /// Text/YAML media type
        /// </summary>
        public const string TextYaml = "text/yaml";

        /// <summary>
        /// text/CSV media type
        /// </summary>
        public const string TextCsv = "text/csv";

        /// <summary>
        /// RFC 7946 media type - "application/geo+json"
        /// </summary>
        public const string ApplicationGeoJson = "application/geo+json";
        
        /// <summary>
        /// HATEOAS support for RFC 7946 media type - "application/geo+json"
        /// </summary>
        public const string ApplicationGeoJsonHateoas = ApplicationGeoJson + ExtensionHateoas;

        /// <summary>
        /// Application/octet-stream constant
        /// </summary>
        public const string ApplicationOctetStream = "application/octet-stream";
        
        /// <summary>
        /// Image/jpeg constant
        /// </summary>
        public const string ImageJpeg = "image/jpeg";

        /// <summary>
        /// multipart/form-data is commonly used to maintain file integrity and suppress escaping
        /// </summary>
        public const string MultipartFormData = "multipart/form-data";

        /// <summary>
        /// Default MediaTypeHeaderValues for JSON content
        /// </summary>
        public static readonly MediaTypeHeaderValue ApplicationJsonHeaderValue =
            MediaTypeHeaderValue.Parse(ApplicationJson)
                .CopyAsReadOnly();
        
        /// <summary>
        /// Default JSON Patch media type
        /// </summary>
        public static readonly MediaTypeHeaderValue ApplicationJsonPatchHeaderValue = 
            MediaTypeHeaderValue.Parse(ApplicationJsonPatch)
                .CopyAsReadOnly();
        
        /// <summary>
        /// Default MediaTypeHeaderValues for YAML content
        /// </summary>
        public static readonly MediaTypeHeaderValue TextYamlHeaderValue = 
            MediaTypeHeaderValue.Parse(TextYaml)
                .CopyAsReadOnly();

        /// <summary>
        /// Default MediaTypeHeaderValues for CSV content
        /// </summary>
        public static readonly MediaTypeHeaderValue TextCsvHeaderValue =
            MediaTypeHeaderValue.Parse(TextCsv)
                .CopyAsReadOnly();
    }
}
