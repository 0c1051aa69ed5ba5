/*
 * Wraps a remote IChannelManager for the AppServer client. Each call is forwarded to it, and each
 * non-null permissions object it returns is wrapped in a ChannelPermissionsProxy that gets the
 * same systemTimeout. A socket error from either member is rethrown as a RemotingTimeoutException.
 * The constructor also sets up a 30-second timer that keeps the remote object's lease alive, which
 * runs only when the wrapped object is a remoting proxy with a lease.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Proxies;
using System.Timers;
using NLog;

using IxmeZo.Utility.ServerUtil;
using IxmeZo.Mseries.ChannelAccessSecurity;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// Client side of the AppService's channel manager: keeps its lease alive and wraps the channel
	/// permissions it hands out in a ChannelPermissionsProxy.
	/// </summary>
	public class ChannelManagerProxy : IChannelManager
	{
		private static Logger traceLogger = LogManager.GetCurrentClassLogger();
		private IChannelManager ichannelManager;
		private int systemTimeout;
		private System.Timers.Timer leaseTimer;
		private ILease ilease;

		public ChannelManagerProxy(int systemTimeout, IChannelManager channelManager)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { systemTimeout, channelManager }));

			this.systemTimeout = systemTimeout;
			this.ichannelManager = channelManager;
			SetupLeaseTimer();
		}

		private void SetupLeaseTimer()
		{
			try
			{
				leaseTimer = new System.Timers.Timer();
				leaseTimer.Interval = 30000; // 30 seconds
				leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
				// The timer starts off, so it never ticks unless a lease is found below.
				leaseTimer.Enabled = false;

				RealProxy realProxy = RemotingServices.GetRealProxy(ichannelManager);
				// A local object that is not a remoting proxy gives null here, so no timer runs
				// and no lease is kept alive.
				if (realProxy != null)
				{
					ilease = (ILease)((MarshalByRefObject)realProxy.GetTransparentProxy()).GetLifetimeService();
					if (ilease != null)
					{
						leaseTimer.Enabled = true;
					}
				}
			}
			catch
			{
				// the proxy still forwards calls; it just cannot keep the remote object alive
			}
		}

		private void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			try
			{
				// With 30 s between ticks and a 60 s threshold, a lease with 90 s left is skipped
				// and has 60 s at the next tick. It is then renewed for two minutes, well before
				// it runs out.
				if ((ilease != null) && (ilease.CurrentState == LeaseState.Active) && (ilease.CurrentLeaseTime.TotalSeconds <= 60))
				{
					ilease.Renew(TimeSpan.FromMinutes(2));
				}
			}
			catch
			{
				// best effort
			}
		}

		public IChannelPermissions GetChannelPermissions(int chanNum)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(chanNum));

			IChannelPermissions channelPermissions = null;
			try
			{
				IChannelPermissions channelPermissionsObj = ichannelManager.GetChannelPermissions(chanNum);
				if (channelPermissionsObj != null)
				{
					channelPermissions = new ChannelPermissionsProxy(systemTimeout, channelPermissionsObj);
				}
			}
			catch (SocketException ex)
			{
				// Callers see one exception type for a lost connection, a remoting timeout,
				// instead of a raw socket error; the original error is kept as InnerException.
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + channelPermissions);

			return channelPermissions;
		}

		public string HostName
		{
			get
			{
				string hostName = String.Empty;
				try
				{
					hostName = ichannelManager.HostName;
				}
				catch (SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}
				return hostName;
			}
		}
	}
}
