/*
 * Wraps an IChanStatus that is reached through .NET Remoting and passes each property and method
 * on to it, logging arguments and results at trace level. Every forwarded call rethrows a
 * SocketException as a RemotingTimeoutException that keeps the socket message and carries the
 * original as its inner exception; other exceptions pass through unchanged. The constructor starts
 * a 30-second timer that keeps the remote object's lease alive. Dispose stops that timer, detaches
 * the proxy from its parent and disposes the wrapped object.
 */
using System;
using System.Timers;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Net.Sockets;
using System.Net.Security;
using System.Runtime.Remoting.Proxies;
using System.Runtime.InteropServices;
using IxmeZo.Utility.ServerUtil;
using NLog;


namespace IxmeZo.Mseries.ChanStatus
{
	/// <summary>
	/// ClassInterfaceType.None gives COM clients no generated class interface, so they reach this
	/// object only through the interfaces it implements, under the fixed GUID.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None),
	Guid("5A47A260-58FA-407a-BCDD-571B618204E0")]
	public class ChanStatusProxy : IChanStatus
	{
		private static Logger traceLogger = LogManager.GetCurrentClassLogger();
		
		/// <summary>
		/// The target of every forwarded call; Dispose(true) disposes it and then sets it to null.
		/// </summary>
		private IChanStatus ichanStatus = null;
		/// <summary>
		/// Created in SetupLeaseTimer and left disabled unless a lease is found; Dispose(true)
		/// stops and releases it.
		/// </summary>
		private System.Timers.Timer leaseTimer = null;
		private RealProxy realProxy = null;
		private Object transparentProxy = null;
		/// <summary>
		/// Stays null when the wrapped object yields no real proxy, transparent proxy or lease, and
		/// the timer then never renews anything.
		/// </summary>
		private ILease ilease = null;
		private int systemTimeout = 0;
		/// <summary>
		/// Guards Dispose(bool) so that its clean-up runs at most once.
		/// </summary>
		private bool disposed = false;
		/// <summary>
		/// Told to drop this proxy when it is disposed, then released.
		/// </summary>
		private IProxyParent proxyParent = null;

		/// <summary>
		/// The fields are assigned before SetupLeaseTimer runs because it reads ichanStatus to find
		/// the lease.
		/// </summary>
		public ChanStatusProxy (int systemTimeout, IChanStatus ichanStatus, IProxyParent proxyParent)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(systemTimeout, ichanStatus));
			}

			this.systemTimeout = systemTimeout;
			this.ichanStatus = ichanStatus;
			this.proxyParent = proxyParent;

			SetupLeaseTimer ();
		}

		/// <summary>
		/// Passes false, so a finalizer run only marks the object disposed and does not touch the
		/// timer, the parent or the remote object.
		/// </summary>
		~ChanStatusProxy()
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("");
			}

			// Finalizer calls Dispose(false)
			Dispose(false);
		}

		#region IDisposable Members

		/// <summary>
		/// Dispose(true) does the full clean-up; SuppressFinalize then keeps the finalizer from
		/// running afterwards.
		/// </summary>
		public void Dispose()
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("");
			}

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		// The bulk of the clean-up code is implemented in Dispose(bool)
		protected void Dispose(bool disposeManagedResources)
		{
			// process only if mananged and unmanaged resources have
			// not been disposed of.
			if (!this.disposed)
			{
				// True only on an explicit Dispose, when the referenced managed objects are still
				// safe to use.
				if (disposeManagedResources)
				{
					// Notify proxyParent to remove this child
					if (proxyParent != null)
					{
						// Detaching comes first so the parent no longer lists a proxy that is
						// being torn down.
						proxyParent.RemoveProxyChild(this);
						proxyParent = null;
					}

					// Stop the lease manager
					leaseTimer.Enabled = false;
					// The timer is disabled before it is released, so no new renewals are
					// scheduled; OnTimedEvent checks ilease for null, so a tick that sees it
					// cleared does nothing.
					leaseTimer.Dispose();	
					leaseTimer = null;

					realProxy = null;
					transparentProxy = null;
					ilease = null;				

					// Dispose managed resources.
					try 
					{
						// A failure here, such as an unreachable remote end, is ignored so that
						// disposal still finishes and the reference is cleared.
						ichanStatus.Dispose();
					}
					catch (Exception)
					{
					}
					ichanStatus = null;
				}
				
				// Note disposing has been done.
				this.disposed = true;
			}
		}

		#region ILease Management

		/// <summary>
		/// Assigns the timer first and enables it only at the end of a chain of null checks (real
		/// proxy, transparent proxy, lease). Any exception on the way leaves the timer disabled.
		/// </summary>
		private void SetupLeaseTimer ()
		{
			try
			{
				// Kick-off a timer to keep on renewing the lease time
				leaseTimer = new System.Timers.Timer(30 * 1000);
				leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
				leaseTimer.Enabled = false;

				// Get the underlying proxy
				realProxy = RemotingServices.GetRealProxy(ichanStatus);

				if (realProxy != null)
				{
					transparentProxy = realProxy.GetTransparentProxy();

					if (transparentProxy != null)
					{
						// GetLifetimeService is called on the transparent proxy so that it returns
						// the lease held for the remote object.
						ilease = (ILease)((MarshalByRefObject)transparentProxy).GetLifetimeService();

						if(ilease != null)
						{
							leaseTimer.Enabled = true;
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Runs on each 30-second tick. For example, if 70 s of lease remain, the first tick skips
		/// (70 &gt; 60); the next sees 40 s and renews for two minutes. The ticks after that see
		/// about 90 s and skip, then about 60 s and renew again, so the lease never drops much
		/// below half a minute. Errors are swallowed, and the next tick tries again.
		/// </summary>
		private void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			try
			{
				if (ilease != null)
				{
					TimeSpan currentLeaseTimeSpan = ilease.CurrentLeaseTime;
					double currentLeaseTimeInSeconds = currentLeaseTimeSpan.TotalSeconds;			
					LeaseState leaseState = ilease.CurrentState;

					// Renew the lease only if Active and less than 1 minute left, otherwise don't bother.
					if (leaseState == LeaseState.Active && currentLeaseTimeInSeconds <= 60)
					{
						ilease.Renew(TimeSpan.FromMinutes(2));	// The pessimistic "systemTimeout" for clean-up
					}
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion ILease Management



		#region IChanStatus Members

		public string ChannelName 
		{
			get 
			{ 
				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace("");
				}

				// The remote call either assigns a value or throws, so this default is never
				// returned.
				string retValue = String.Empty;
				try 
				{
					retValue = ichanStatus.ChannelName; 
				}
				catch (SocketException se)
				{
					throw new RemotingTimeoutException(se.Message, se);
				}

				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace("returning: " + retValue);
				}
				return retValue;
			}

			set 
			{ 
				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(value));
				}

				try 
				{
					ichanStatus.ChannelName = value; 
				}
				catch (SocketException se)
				{
					throw new RemotingTimeoutException(se.Message, se);
				}
			}
		}

		/// <summary>
		/// The out values come only from the remote call; if it throws, the exception leaves the
		/// method before they are read.
		/// </summary>
		public int GetMonitorWndInfo(out int left, out int top, out int width, out int height)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("");
			}

			int retValue = 0;
			try 
			{
				retValue = ichanStatus.GetMonitorWndInfo(out left, out top, out width, out height); 
			}
			catch (SocketException se)
			{
				throw new RemotingTimeoutException(se.Message, se);
			}

			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("returning: " + IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(retValue, left, top, width, height));
			}

			return retValue;
		}

		public void SetThumbnail(object jpeg)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(jpeg));
			}

			try 
			{
				ichanStatus.SetThumbnail(jpeg);
			}
			catch (SocketException se)
			{
				throw new RemotingTimeoutException(se.Message, se);
			}
		}

		public void ClearThumbnail()
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("");
			}

			try 
			{
				ichanStatus.ClearThumbnail(); 
			}
			catch (SocketException se)
			{
				throw new RemotingTimeoutException(se.Message, se);
			}
		}

		/// <summary>
		/// startUpdateNum is logged as passed in; the remote call may change it through the ref,
		/// but the return trace records only the result and endUpdateNum.
		/// </summary>
		public object GetStatusRange(string statusQuery, ref int startUpdateNum, out int endUpdateNum)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(statusQuery, startUpdateNum));
			}

			object retObj = null;
			try 
			{
				retObj = ichanStatus.GetStatusRange(statusQuery, ref startUpdateNum, out endUpdateNum); 
			}
			catch (SocketException se)
			{
				throw new RemotingTimeoutException(se.Message, se);
			}

			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("returning: " + IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(retObj, endUpdateNum));
			}

			return retObj;
		}

		/// <summary>
		/// Forwards all five values as given; the proxy checks none of them.
		/// </summary>
		public void SetMonitorInfo (int left, int top, int width, int height, int monitorHwnd)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(left, top, width, height, monitorHwnd));
			}

			try 
			{
				ichanStatus.SetMonitorInfo(left, top, width, height, monitorHwnd); 
			}
			catch (SocketException se)
			{
				throw new RemotingTimeoutException(se.Message, se);
			}
		}

		public int ChannelNum 
		{
			get 
			{ 
				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace("");
				}

				// Stays -1 only if the remote call throws, and then it is never returned.
				Int32 retValue = -1;
				try 
				{
					retValue = ichanStatus.ChannelNum; 
				}
				catch (SocketException se)
				{
					throw new RemotingTimeoutException(se.Message, se);
				}

				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace("returning: " + retValue);
				}

				return retValue;
			}
			set 
			{ 
				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(value));
				}

				try 
				{
					ichanStatus.ChannelNum = value; 
				}
				catch (SocketException se)
				{
					throw new RemotingTimeoutException(se.Message, se);
				}
			}
		}

		public string MonitorMode 
		{
			get 
			{ 
				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace("");
				}

				string retValue = String.Empty;
				try 
				{
					retValue = ichanStatus.MonitorMode; 
				}
				catch (SocketException se)
				{
					throw new RemotingTimeoutException(se.Message, se);
				}

				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace("returning: " + retValue);
				}

				return retValue;
			}
			set 
			{ 
				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(value));
				}

				try 
				{
					ichanStatus.MonitorMode = value; 
				}
				catch (SocketException se)
				{
					throw new RemotingTimeoutException(se.Message, se);
				}
			}
		}

		public object GetStatus(string statusQuery)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(statusQuery));
			}

			object retObj = null;
			try 
			{
				retObj = ichanStatus.GetStatus(statusQuery); 
			}
			catch (SocketException se)
			{
				throw new RemotingTimeoutException(se.Message, se);
			}

			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace("returning: " + IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(retObj));
			}

			return retObj;
		}

		public string StatusTemplate
		{
			get
			{
				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace("");
				}

				string retValue = String.Empty;
				try 
				{
					retValue = ichanStatus.StatusTemplate; 
				}
				catch (SocketException se)
				{
					throw new RemotingTimeoutException(se.Message, se);
				}

				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace("returning: " + retValue);
				}

				return retValue;
			}

			set
			{
				if (traceLogger.IsTraceEnabled)
				{
					traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(value));
				}

				try 
				{
					ichanStatus.StatusTemplate = value; 
				}
				catch (SocketException se)
				{
					throw new RemotingTimeoutException(se.Message, se);
				}
			}
		}

		public void SetText(int textIndex, string text)
		{
			if (traceLogger.IsTraceEnabled)
			{
				traceLogger.Trace(IxmeZo.Utility.ServerUtil.ServerUtil.GetParametersString(textIndex, text));
			}

			try 
			{
				ichanStatus.SetText(textIndex, text);
			}
			catch (SocketException se)
			{
				throw new RemotingTimeoutException(se.Message, se);
			}
		}

		#endregion IChanStatus Members
	}
}
