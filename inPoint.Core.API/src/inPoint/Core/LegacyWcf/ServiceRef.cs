/*
 * Start and Stop take the same lock, so only one caller at a time opens or closes a host, and
 * _host is set only once Open has returned. A second Start while a host is held does nothing. Stop
 * clears the host first, so after any Stop the next Start builds a fresh ServiceHost.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using inPoint.Core.LegacyWcf.Behaviors;
using inPoint.Core.LegacyWcf.Shared;
using Microsoft.Extensions.Logging;

namespace inPoint.Core.LegacyWcf
{
    /// <summary>
    /// One legacy WCF service hosted in the API process: a <see cref="ServiceHost"/> for
    /// <see cref="ServiceType"/> with one BasicHttpBinding endpoint of <see cref="ContractType"/> at
    /// <see cref="Address"/>, every operation logged (ServiceBehaviorWithLogging). Start opens the host,
    /// Stop closes it (aborting when closing fails); both can be called again.
    /// </summary>
    public partial class ServiceRef : IServiceRef
    {
        private readonly ILogger _logger;
        private readonly object _sync = new object();
        /// <summary>
        /// Null when stopped or never started; set only after a successful Open.
        /// </summary>
        private ServiceHost _host;

        public ServiceRef(Type serviceType, Type contractType, Uri address, ILogger logger)
        {
            ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
            ContractType = contractType ?? throw new ArgumentNullException(nameof(contractType));
            Address = address ?? throw new ArgumentNullException(nameof(address));
            _logger = logger;
        }

        public Type ServiceType { get; }

        public Type ContractType { get; }

        public Uri Address { get; }

        public bool IsStarted
        {
            // True only while a host is held and in the Opened state.
            get { lock (_sync) return _host != null && _host.State == CommunicationState.Opened; }
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_host != null)
                    return;
                var host = new ServiceHost(ServiceType, Address);
                // int.MaxValue on both sizes lifts the binding's default message and buffer
                // limits.
                var binding = new BasicHttpBinding
                {
                    MaxReceivedMessageSize = int.MaxValue,
                    MaxBufferSize = int.MaxValue,
                };
                // An empty relative address puts the endpoint at Address itself.
                host.AddServiceEndpoint(ContractType, binding, string.Empty);
                host.Description.Behaviors.Add(new ServiceBehaviorWithLogging());
                // When a ServiceDebugBehavior is present, exception details are kept out of the
                // faults sent to clients.
                ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
                if (debug != null)
                    debug.IncludeExceptionDetailInFaults = false;
                // If Open throws, _host stays null and the exception goes to the caller, so Start
                // can be tried again.
                host.Open();
                _host = host;
                _logger?.LogInformation("Legacy WCF service {Service} listens at {Address}", ServiceType.FullName, Address);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                ServiceHost host = _host;
                // Cleared before closing, so the instance counts as stopped even when Close fails.
                _host = null;
                if (host == null)
                    return;
                try
                {
                    host.Close();
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Legacy WCF service {Service} did not close cleanly", ServiceType.FullName);
                    // After a failed Close, Abort tears the host down at once instead of waiting
                    // for a graceful close.
                    host.Abort();
                }
                _logger?.LogInformation("Legacy WCF service {Service} stopped", ServiceType.FullName);
            }
        }
    }
}
