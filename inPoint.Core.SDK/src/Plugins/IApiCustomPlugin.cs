/*
 * Declares the contract for a custom API plugin. Initialize receives a logger, the plugin's
 * configuration and its path. Execute receives a disposable context that exposes the request, the
 * body object, database connections and schemas per archive name, a cancellation token and the
 * base URL.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace inPoint.Core.SDK.Plugins
{
    public interface IApiCustomPlugin
    {
        void Initialize(ILogger logger, 
                        IConfiguration pluginConfiguration, 
                        string pluginConfigurationPath);

        Task<object> Execute(IApiCustomPluginContext ctx);
    }

    public interface IApiCustomPluginContext : IDisposable
    {
        HttpRequest Request { get; }
        object BodyObject { get; }

        /// <summary>
        /// The connection and the schema are both looked up by archive name.
        /// </summary>
        NorneniaDBConnection GetDbConnection(string archiveName);
        string GetDbSchema(string archiveName);

        CancellationToken CancellationToken { get; }

        string BaseURL { get; }
    }
}
