using System;
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace cyroRel.Core.API.Swagger
{
    /// <summary>
    /// When the document is made for a base path (the export asks for host "localhost" and base
    /// path "/api", which become the server URL "localhost/api"), the paths are written relative to
    /// it: "/api/v1/docs" becomes "/v1/docs", so server URL + path is the address to call. Documents
    /// served over HTTP have no such server and keep their paths.
    /// </summary>
    public class BasePathDocumentFilter : IDocumentFilter
    {
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            string serverUrl = swaggerDoc?.Servers?.FirstOrDefault()?.Url;
            if (string.IsNullOrEmpty(serverUrl) || swaggerDoc.Paths == null)
                return;

            string basePath = GetBasePath(serverUrl);
            if (string.IsNullOrEmpty(basePath) || basePath == "/")
                return;

            var paths = new OpenApiPaths();
            foreach (var path in swaggerDoc.Paths)
            {
                string key = path.Key;
                if (key.StartsWith(basePath + "/", StringComparison.OrdinalIgnoreCase))
                    key = key.Substring(basePath.Length);
                paths[key] = path.Value;
            }
            swaggerDoc.Paths = paths;
        }

        internal static string GetBasePath(string serverUrl)
        {
            string rest = serverUrl;
            int scheme = rest.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
                rest = rest.Substring(scheme + 3);
            int slash = rest.IndexOf('/');
            return slash < 0 ? null : rest.Substring(slash).TrimEnd('/');
        }
    }
}
