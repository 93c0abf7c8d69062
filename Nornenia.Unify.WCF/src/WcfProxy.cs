/*
 * Base for WCF client proxies that builds a WSHttpBinding with uniform timeouts and near-unlimited
 * message limits, and offers a handler that logs when a channel faults.
 */
using System;
using System.ServiceModel;
using log4net;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public abstract class WcfProxy
    {
        protected WcfProxy()
        {
        }

        private static readonly ILog Logger = LogManager.GetLogger(nameof(WcfProxy));
        /// <summary>
        /// One value feeds all four binding timeouts, so changing it moves open, close, send and
        /// receive together.
        /// </summary>
        protected const double ServiceTimeoutSeconds = 60.0;

        protected WSHttpBinding CreateBinding()
        {
            return new WSHttpBinding
            {
                OpenTimeout = TimeSpan.FromSeconds(ServiceTimeoutSeconds),
                CloseTimeout = TimeSpan.FromSeconds(ServiceTimeoutSeconds),
                SendTimeout = TimeSpan.FromSeconds(ServiceTimeoutSeconds),
                ReceiveTimeout = TimeSpan.FromSeconds(ServiceTimeoutSeconds),
                ReaderQuotas =
                {
                    MaxStringContentLength = int.MaxValue,
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue,
                    MaxDepth = int.MaxValue
                },
                MaxReceivedMessageSize = 2147483647L,
                MaxBufferPoolSize = 2147483647L
            };
        }

        /// <summary>
        /// Its signature fits a channel's Faulted event, and it only logs; the faulted channel is
        /// neither reopened nor replaced here.
        /// </summary>
        protected void WcfProxy_Faulted(object sender,
            EventArgs e)
        {
            Logger.Error(() => $"Transport channel has expired!");
        }
    }
}
