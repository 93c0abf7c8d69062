/*
 * Wraps a WCF operation invoker and logs each call before passing it to the inner invoker. At
 * debug level it records the service type name, operation, caller identity, anonymity, session id
 * and the joined inputs. Every synchronous call is timed and logged at info level. Async begin and
 * end calls are logged by operation name only.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using log4net;

namespace inPoint.Core.LegacyWcf.Behaviors;

public class OperationInvokerWithLogging : IOperationInvoker
{
    private readonly IOperationInvoker invoker;
    private readonly DispatchOperation dispatchOperation;

    public OperationInvokerWithLogging(IOperationInvoker invoker, DispatchOperation dispatchOperation)
    {
        this.invoker = invoker;
        this.dispatchOperation = dispatchOperation;
    }

    public static readonly ILog _logger = LogManager.GetLogger(typeof(OperationInvokerWithLogging));


    public object[] AllocateInputs()
    {
        return this.invoker.AllocateInputs();
    }

    /// <summary>
    /// Builds the debug message only when debug logging is on, so the string work is skipped at
    /// other levels.
    /// </summary>
    public object Invoke(object instance, object[] inputs, out object[] outputs)
    {
        if (_logger.IsDebugEnabled) {
            var context = OperationContext.Current;
            var sec = ServiceSecurityContext.Current;
            var username = (string)null;
            var isAnonymous = true;
            // Without a security context, username stays null and the caller counts as anonymous.
            if (sec != null) {
                username = sec.PrimaryIdentity.Name;
                isAnonymous = sec.IsAnonymous;
            }

            var sessionId = context.SessionId;

            // Split('.').Last() keeps only the last segment of the instance's ToString, for
            // example "Svc" from "a.b.Svc". Null inputs become null strings, which string.Join
            // writes as empty.
            _logger.Debug(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2477), [instance.ToString().Split('.').Last(), this.dispatchOperation.Name, username, isAnonymous, sessionId, string.Join(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2623), inputs.Select(input => input?.ToString()))]));
        }

        var stopwatch = Stopwatch.StartNew();
        // If the inner invoker throws, the timing line below is never logged.
        var result = this.invoker.Invoke(instance, inputs, out outputs);
        stopwatch.Stop();
        // Formats the elapsed milliseconds with a fixed culture, so the decimal separator does not
        // depend on the server's locale.
        _logger.Info(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2626) + instance.ToString().Split('.').Last() + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2641) + this.dispatchOperation.Name + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2644) + stopwatch.Elapsed.TotalMilliseconds.ToString(CultureInfo.CreateSpecificCulture(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2657))) + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2668));
        return result;
    }

    public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
    {
        _logger.Info(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2675), this.dispatchOperation.Name));
        return this.invoker.InvokeBegin(instance, inputs, callback, state);
    }

    public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
    {
        _logger.Info(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2744), this.dispatchOperation.Name));
        return this.invoker.InvokeEnd(instance, out outputs, result);
    }

    /// <summary>
    /// Passes through the inner invoker's setting, so the dispatcher picks the same sync or async
    /// path as the wrapped invoker.
    /// </summary>
    public bool IsSynchronous { get => this.invoker.IsSynchronous; }
}
