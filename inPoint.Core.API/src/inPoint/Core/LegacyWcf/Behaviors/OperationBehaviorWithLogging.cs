/*
 * Swaps each operation's dispatcher invoker for an OperationInvokerWithLogging built around the
 * previous invoker; binding parameters, the client side and validation are left unchanged.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace inPoint.Core.LegacyWcf.Behaviors;

/// <summary>
/// Puts <see cref="OperationInvokerWithLogging"/> around an operation's invoker (added to every
/// operation by <see cref="ServiceBehaviorWithLogging"/>).
/// </summary>
public partial class OperationBehaviorWithLogging : IOperationBehavior
{
    public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
    {
    }

    public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
    {
    }

    public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
    {
        // Dispatch behaviors are applied while the host opens, so the wrapper is in place before
        // the first request.
        dispatchOperation.Invoker = new OperationInvokerWithLogging(dispatchOperation.Invoker, dispatchOperation);
    }

    public void Validate(OperationDescription operationDescription)
    {
    }
}
