/*
 * Middleware that times each request through the rest of the pipeline and logs method, path,
 * status and elapsed milliseconds. When a downstream exception occurs, an exception filter logs it
 * with request headers, host, protocol and form fields, masking sensitive values, and returns
 * false, so the exception keeps propagating with its stack intact.
 */
using Microsoft.AspNetCore.Http;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace inPoint.Core.Shared
{
    public class PerformanceMiddleware
    {
        private const string MessageTemplate = "HTTP {RequestMethod} {RequestPath} responded {StatusCode} in {Elapsed:0.0000} ms";
        private static readonly ILogger Log = Serilog.Log.ForContext<PerformanceMiddleware>();
        /// <summary>
        /// Matched as case-insensitive substrings of the key, so "X-Api-Key" matches "api-key" and
        /// "Set-Cookie" matches "cookie".
        /// </summary>
        private static readonly string[] SensitiveKeyParts = { "authorization", "cookie", "password", "token", "secret", "apikey", "api-key" };
        private readonly RequestDelegate _next;

        public PerformanceMiddleware(RequestDelegate next)
        {
            if (next == null) { throw new ArgumentNullException(nameof(next)); }
            _next = next;
        }

        public async Task Invoke(HttpContext httpContext)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                await _next(httpContext);
                // Stopped only after the downstream pipeline completes, so the time covers all
                // later middleware and the endpoint.
                sw.Stop();

                Log.Information(MessageTemplate,
                    httpContext.Request.Method, httpContext.Request.Path, httpContext.Response.StatusCode, sw.Elapsed.TotalMilliseconds);
            }
            catch (Exception ex) when (LogError(httpContext, sw, ex))
            {
                // never caught
            }
        }

        /// <summary>
        /// Runs inside the exception filter before the stack unwinds; returning false lets the
        /// original exception propagate as if no catch existed.
        /// </summary>
        static bool LogError(HttpContext httpContext, Stopwatch sw, Exception ex)
        {
            sw.Stop();

            // Status 500 is logged rather than the response's current status.
            GetLogger(httpContext)
                .Error(ex, MessageTemplate,
                    httpContext.Request.Method, httpContext.Request.Path, 500, sw.Elapsed.TotalMilliseconds);
            return false;
        }

        static ILogger GetLogger(HttpContext httpContext)
        {
            var request = httpContext.Request;

            // Header values are joined to one string before redaction; destructureObjects makes
            // the dictionary log as structured data.
            var result = Log
                .ForContext(nameof(request.Headers), request.Headers.ToDictionary(h => h.Key, h => Redact(h.Key, h.Value.ToString())), destructureObjects: true)
                .ForContext(nameof(request.Host), request.Host)
                .ForContext(nameof(request.Protocol), request.Protocol);

            // The form is read only for form content types, so other request bodies are not parsed
            // here.
            if (request.HasFormContentType)
                result = result.ForContext(nameof(request.Form), request.Form.ToDictionary(v => v.Key, v => Redact(v.Key, v.Value.ToString())));

            return result;
        }

        static string Redact(string key, string value)
        {
            // A null key cannot match any sensitive part, so its value passes through unmasked.
            if (key == null) return value;
            return SensitiveKeyParts.Any(p => key.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0) ? "***" : value;
        }
    }
}
