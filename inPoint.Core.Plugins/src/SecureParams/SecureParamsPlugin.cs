using inPoint.Core.SDK;
using inPoint.Core.SDK.Plugins;
using inPoint.Core.SDK.Shared;
using inPoint.Web.Secure;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace inPoint.Core.Plugins.SecureParams
{
    /// <summary> SecureParams plugin. </summary>
    [ExportApiCustomPlugin("secureParams", "Plugin that returns secureParams URLs", true)]
    public class SecureParamsPlugin : IApiCustomPlugin
    {
        /// <summary> The plugin logger. </summary>
        private ILogger _logger;

        /// <summary> Configuration of plugin. </summary>
        private SecureParamsConfig _config;

        /// <summary> Initializes a new instance of the SecureParamsPlugin class. </summary>
        public SecureParamsPlugin()
        {
        }

        /// <summary> Initializes a new instance of the SecureParamsPlugin class. </summary>
        /// <param name="config">   Config of plugin. </param>
        public SecureParamsPlugin(SecureParamsConfig config)
        {
            _config = config;
        }

        /// <summary> Initialize this instance with configuration. </summary>
        /// <exception cref="ArgumentNullException"> Thrown when required data is missing. </exception>
        /// <param name="logger">           Plugin logger (ApiApp.{plugingAssemblyName}.{pluginName}). </param>
        /// <param name="pluginConfig">     Configuration located at
        ///                                 $Plugins:{plugingAssemblyName}:{pluginName}. E.g. if plugin assembly
        ///                                 is 'inpoint.core.plugins.dll' and plugin name is (returned from
        ///                                 attribute) 'plugin' and the configuration section was found
        ///                                 $Plugins:Core:plugin. </param> <param name="pluginConfigPath">
        ///                                 The pathe of found plugin configuration (For the example above,
        ///                                 this is: 'plugins:core:plugin'). Can be null or empty. </param>
        public void Initialize(ILogger logger, IConfiguration pluginConfig, string pluginConfigPath)
        {
            // When pluginConfig is null, the config from the constructor is kept; a missing
            // section gives an empty config, and if neither exists _config stays null.
            _logger = logger;

            // If pluginConfig is used from constructor
            if (pluginConfig != null)
            {
                // Get config for this plugin
                _config = pluginConfig.GetSection("secureParamsPlugin").Get<SecureParamsConfig>() ?? new SecureParamsConfig();
            }

            // Log warning that no secret will be used to encode params
            if (string.IsNullOrEmpty(_config?.Secret))
            {
                // Also reached when _config itself is null.
                _logger.LogWarning("SecureParams Custom plugin has no secret setup!");
            }
        }

        /// <summary> Execute the logic with the given context. </summary>
        /// <param name="ctx"> The context. </param>
        /// <returns>
        /// Result of execution will be transfered to API response. Will try to serialize the object to
        /// a string. If NULL is returned, 204 No content will be sent to the caller. You can also
        /// return action results (from Microsoft.AspNetCore.Mvc) that will be passed to the caller.
        /// </returns>
        public Task<object> Execute(IApiCustomPluginContext ctx)
        {
            string url = string.Empty;

            string secureParamsCommand;
            // A missing cmd reads as null and falls to the default branch; matching is
            // case-sensitive, so only the exact "make" is handled.
            secureParamsCommand = getParam(ctx.Request, "cmd");
            switch (secureParamsCommand)
            {
                case "make":
                    url = make(getParam(ctx.Request, "base"), getParam(ctx.Request, "view"), getParam(ctx.Request, "secure-user"), getParam(ctx.Request, "secure-uri"), getParam(ctx.Request, "secure-impersonate"), getParam(ctx.Request, "secure-ip"), getParam(ctx.Request, "uri"));
                    break;
                default:
                    _logger.LogWarning(((LoggingEvents)20).Id(), "SecureParams unknown command '{secureParamsCommand}'", secureParamsCommand);
                    // Null makes the host answer 204 No Content.
                    return Task.FromResult<object>(null);
            }

            // Every parameter not consumed by make is passed through onto the generated URL.
            IDictionary<string, string> queryString = getOtherParameters(ctx.Request);
            if (queryString.Count > 0)
            {
                // The url from make already holds '?', so these are appended after '&' with their
                // names and values URL-encoded.
                url = QueryHelpers.AddQueryString(url, queryString);
            }

            return Task.FromResult<object>(url);
        }

        /// <summary> Makes.</summary>
        /// <param name="baseUrl"> URL of the base.</param>
        /// <param name="view">    The view.</param>
        /// <param name="suser">   Security user.</param>
        /// <param name="suri">    Security uri.</param>
        /// <param name="simpersonate">Security impersonate.</param>
        /// <param name="sip">     Security ip.</param>
        /// <param name="uri">     The uri.</param>
        /// <returns> A string.</returns>
        private string make(string baseUrl, string view, string suser, string suri, string simpersonate, string sip, string uri)
        {
            var secureParamsCrypto = new Crypto(_config?.Secret);
            // SinceTicks stamps the UTC creation time in 100-nanosecond ticks.
            string secureUrl = baseUrl + view + "?" + Crypto.EncryptQuerySecureParams(
                new inPoint.Web.Secure.SecureParams()
                {
                    SinceTicks = DateTime.UtcNow.Ticks,
                    User = suser,
                    ItemUri = suri,
                    Impersonate = simpersonate,
                    IP = sip
                });
            // The item uri is appended as a separate encrypted part only when given.
            if (!string.IsNullOrEmpty(uri))
            {
                secureUrl += "&" + Crypto.EncryptQueryItemUri(uri);
            }
            return secureUrl;
        }

        /// <summary> Gets other parameters.</summary>
        /// <param name="request"> The request.</param>
        /// <returns> The other parameters.</returns>
        private IDictionary<string, string> getOtherParameters(HttpRequest request)
        {
            // Must list every name Execute reads, in lower case, or those values would also be
            // appended to the URL as plain query parameters.
            List<string> commandParameters = new List<string>() { "cmd", "base", "view", "secure-user", "secure-uri", "secure-impersonate", "secure-ip", "uri" };

            Dictionary<string, string> queryString = new Dictionary<string, string>();
            // Reads the same source as getParam: the form for form posts, otherwise the query
            // string, never both.
            foreach (string paramName in request.HasFormContentType ? request.Form.Keys : request.Query.Keys)
            {
                // Names are lower-cased before the check, so 'CMD' is excluded too; the original
                // name is kept for lookup and output.
                if (!commandParameters.Contains(paramName.ToLower()))
                {
                    queryString.Add(paramName, getParam(request, paramName));
                }
            }
            return queryString;
        }

        /// <summary> Gets a parameter.</summary>
        /// <param name="request">   The request.</param>
        /// <param name="paramName"> Name of the parameter.</param>
        /// <returns> The parameter.</returns>
        private string getParam(HttpRequest request, string paramName)
        {
            // A missing key yields null; repeated values are joined with commas.
            return request.HasFormContentType ? request.Form[paramName] : request.Query[paramName];
        }
    } // SecureParamsPlugin
} // namespace
