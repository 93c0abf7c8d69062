/*
 * An obsolete plugin result holding a content type, an HTTP status and a payload. The defaults are
 * JSON and 200, and both factories change only the status and value.
 */
using System;

namespace inPoint.Core.SDK.Plugins
{
    [Obsolete("Plugin.Execute should return Microsoft.AspNetCore.Mvc.IActionResult. Will be removed 2021.1")]
    public class PluginResult
    {
        public string ContentType = "application/json";
        public int Status = 200;
        public object Result;

        public static PluginResult StatusCode(int statusCode, object value) 
            => new PluginResult {Status = statusCode, Result = value};

        public static PluginResult StatusCode(int statusCode) => new PluginResult {Status = statusCode};
    }
}
