using System;
using System.Collections.Generic;
using inPoint.Core.LegacyWcf.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace inPoint.Core.LegacyWcf
{
    /// <summary>
    /// Hosts the legacy WCF services beside the REST API when General:enableLegacyWcf is set (Startup registers
    /// it then): UnifyWcf (IUnifyWcf) and NorneniaWCF (INorneniaWCF), each under
    /// "LegacyWcf:BaseAddress" (default http://127.0.0.1:8733/inPoint/) + "UnifyWcf.svc" / "NorneniaWCF.svc".
    /// A service that fails to open is logged and left out; the others still start.
    /// </summary>
    public partial class WcfServiceLoader : IWcfServiceLoader, IDisposable
    {
        public const string DefaultBaseAddress = "http://127.0.0.1:8733/inPoint/";

        private readonly ILogger _logger;
        private readonly Uri _baseAddress;
        private readonly List<IServiceRef> _services = new List<IServiceRef>();

        public WcfServiceLoader(IConfiguration configuration, ILogger<WcfServiceLoader> logger)
        {
            _logger = logger;
            string configured = configuration?["LegacyWcf:BaseAddress"];
            string baseAddress = string.IsNullOrWhiteSpace(configured) ? DefaultBaseAddress : configured.Trim();
            if (!baseAddress.EndsWith("/", StringComparison.Ordinal))
                baseAddress += "/";
            _baseAddress = new Uri(baseAddress, UriKind.Absolute);
        }

        /// <summary>The services this loader hosts (filled by LoadServices).</summary>
        public IReadOnlyList<IServiceRef> Services => _services;

        /// <summary>The services that LoadServices hosts: implementation, contract, address below the base address.</summary>
        protected virtual IEnumerable<Tuple<Type, Type, string>> ServiceDefinitions()
        {
            yield return Tuple.Create(typeof(Nornenia.Unify.WCF.UnifyWcf), typeof(Nornenia.Unify.WCF.IUnifyWcf), "UnifyWcf.svc");
            yield return Tuple.Create(typeof(Nornenia.WCF.NorneniaWCF), typeof(Nornenia.WCF.INorneniaWCF), "NorneniaWCF.svc");
        }

        public void LoadServices()
        {
            lock (_services)
            {
                if (_services.Count > 0)
                    return;
                foreach (Tuple<Type, Type, string> definition in ServiceDefinitions())
                {
                    var service = new ServiceRef(definition.Item1, definition.Item2, new Uri(_baseAddress, definition.Item3), _logger);
                    try
                    {
                        service.Start();
                        _services.Add(service);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Legacy WCF service {Service} could not be started at {Address}", definition.Item1.FullName, service.Address);
                    }
                }
            }
        }

        /// <summary>Stops every hosted service (in reverse order of starting).</summary>
        public void StopServices()
        {
            lock (_services)
            {
                for (int i = _services.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        _services[i].Stop();
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogWarning(ex, "Legacy WCF service could not be stopped");
                    }
                }
                _services.Clear();
            }
        }

        public void Dispose() => StopServices();
    }
}
