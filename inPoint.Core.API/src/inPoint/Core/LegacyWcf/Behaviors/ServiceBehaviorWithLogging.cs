using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.Linq;

namespace inPoint.Core.LegacyWcf.Behaviors;

/// <summary>
/// A service behavior that adds an OperationBehaviorWithLogging to each operation when dispatch is
/// set up. It adds no binding parameters and does no validation.
/// </summary>
public class ServiceBehaviorWithLogging : IServiceBehavior
{
    public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
    {
    }

    public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
    {
        // Only the operations of the first endpoint's contract are visited. First() throws if the
        // service has no endpoints.
        foreach (var operationDescription in serviceDescription.Endpoints.First().Contract.Operations)
            operationDescription.Behaviors.Add(new OperationBehaviorWithLogging());
    }

    public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
    {
    }
}
