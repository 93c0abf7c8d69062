/*
 * A processing stage in a chain of modules that pass a Message by reference in two directions.
 * Each pass runs the stage's own work, then its registered interceptor unless the message is
 * already completed, then the next stage in that direction, and finally the post-work hook once
 * the rest of the chain has returned. Downstream calls the next stage directly; upstream runs it
 * on another thread and waits a bounded time.
 */
using Nornenia.Common;
using System;
using System.Reflection;
using log4net;
namespace wpcommon.communication
{
	public abstract class IModuleProcessing
	{
		internal static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private IModuleProcessing downstreamInterceptor, upstreamInterceptor, downstreamOut, upstreamOut;

		public delegate void AsynchProcessCall(ref Message m);

		public void ProcessDownstream(ref Message m)
		{
			DownstreamWork(ref m);

			ProcessDownstreamInterception(ref m);

			if (downstreamOut != null)
			{
				downstreamOut.ProcessDownstream(ref m);
			}

			DownstreamPostWork(ref m);
		}

		public void ProcessUpstream(ref Message m)
		{
			UpstreamWork(ref m);

			ProcessUpstreamInterception(ref m);

			if (upstreamOut != null)
			{
				AsynchProcessCall asynchCall = new AsynchProcessCall(upstreamOut.ProcessUpstream);
				// EndInvoke copies the updated message back into m; on timeout the exception is
				// thrown while the next stage may still be running.
				IAsyncResult asynchResult = asynchCall.BeginInvoke(ref m, null, null);
				if (!asynchResult.AsyncWaitHandle.WaitOne(ConfigurationFileManager.Asynchtimeout, true))
				{
					log.Error("Timed out waiting for Module processing of AMS upstream message");
					throw new NorneniaMessageTimeOutException();
				}
				asynchCall.EndInvoke(ref m, asynchResult);
			}

			UpstreamPostWork(ref m);
		}

		/// <summary>
		/// An Upstream point sets the interceptor run during ProcessUpstream, a Downstream point
		/// the one run during ProcessDownstream; a later registration replaces the earlier one.
		/// </summary>
		public virtual void RegisterInterception(IModuleProcessing interceptor, InterceptionPoint p)
		{
			if (p == InterceptionPoint.Upstream)
			{
				downstreamInterceptor = interceptor;
				return;
			}
			if (p == InterceptionPoint.Downstream)
			{
				upstreamInterceptor = interceptor;
				return;
			}

			throw new ApplicationException("Misused interception point, received point: ");
		}

		private void ProcessDownstreamInterception(ref Message m)
		{
			if (upstreamInterceptor != null)
			{
				if (!m.Completed)
				{
					upstreamInterceptor.ProcessDownstream(ref m);
				}
				
			}
		}

		private void ProcessUpstreamInterception(ref Message m)
		{
			if (downstreamInterceptor != null)
			{
				if (!m.Completed)
				{
					downstreamInterceptor.ProcessUpstream(ref m);
				}
			}
		}

		protected abstract void DownstreamWork(ref Message m);
		protected abstract void UpstreamWork(ref Message m);
		protected virtual void DownstreamPostWork(ref Message m) { }
		protected virtual void UpstreamPostWork(ref Message m) { }

		public void SetDownstreamOut(IModuleProcessing mp)
		{
			downstreamOut = mp;
		}

		public void SetUpstreamOut(IModuleProcessing mp)
		{
			upstreamOut = mp;
		}
	}
}
