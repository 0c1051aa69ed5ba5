using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Timers;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

using IxmeZo.Mseries.AppServerLog;
using IxmeZo.Mseries.ChanStatus;
using IxmeZo.Mseries.ChannelAccessSecurity;
using IxmeZo.Mseries.Control;
using IxmeZo.Mseries.ConfigMgr;
using IxmeZo.Mseries.DVCapture;
using IxmeZo.Mseries.MediaMgr;
using IxmeZo.Mseries.Security;
using IxmeZo.Mseries.TransferQueue;
using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// Client in app server process that periodically queries a remoted IAppServer object
	/// in the same process, while creating additional remote object proxies
	/// </summary>
	[ClassInterfaceAttribute(ClassInterfaceType.None)]
	[GuidAttribute("F6BC845E-EC36-416d-A6E0-AA37726C6DF6")]
	public class AppServerProxy : IAppServer, IDisposable, IProxyParent, IAppServer2
	{
		private static NLog.Logger traceLogger = NLog.LogManager.GetCurrentClassLogger();
		private IAppServer iappServer;
		private IAppServer2 iappServer2;

		private System.Timers.Timer leaseTimer;
		private RealProxy realProxy;
		private object transparentProxy;
		private ILease ilease;

		private string app;
		private int systemTimeout;
		private bool disposed;
		private ArrayList proxyChildList; // children of this pane, such that they are disposed when this pane is disposed
		private UserCredentials2 _userCredentials;

        /// <summary>
        /// Constructor
        /// </summary>
        public AppServerProxy(int systemTimeout, IAppServer iappServer, string app)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { systemTimeout, iappServer, app }));

            this.systemTimeout = systemTimeout;
            this.iappServer = iappServer;
            this.iappServer2 = iappServer as IAppServer2;
			this.app = app;
			proxyChildList = new ArrayList();
			SetupLeaseTimer();
		}
		 /// <summary>
		/// Destructor
		/// </summary>
		~AppServerProxy()
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("");

			Dispose(false); // cleanup what we can
		}


        /// <summary>
        /// Setter method for UserCredentials to be included with method calls that perform an authentication
        /// </summary>
        public UserCredentials2 UserCredentials
        {
            set
            {
                _userCredentials = value;
            }
        }


        /// <summary>
        /// Public method called by client code when they are done using the object
        /// </summary>
        public void Dispose()
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("");

			Dispose(true);
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// General method which cleans up resources
		/// </summary>
		/// <param name="disposeManagedResources">true if managed resources should be disposed; otherwise, false.</param>
		protected void Dispose(bool disposeManagedResources)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { disposeManagedResources }));

			if (!disposed)
			{
				if (disposeManagedResources)
				{
					// Get rid of managed resources.
					leaseTimer.Enabled = false;
					leaseTimer.Dispose();
					leaseTimer = null;
					realProxy = null;
					transparentProxy = null;
					ilease = null;
					app = null;
					try {
						iappServer.Dispose();
					} catch {}
					DisposeAllProxyChildren();
					iappServer = null;
				}
				disposed = true;
			}
		}


		/// <summary>
		/// setup lease timer because our lone remote object being proxied is a singleton
		/// and we need to keep it alive.
		/// </summary>
		private void SetupLeaseTimer()
		{
			try
			{	// setup timer used to renew our lifetime for the remoted object
				leaseTimer = new System.Timers.Timer();
				leaseTimer.Interval = 30000; // timer interval set to 30 seconds
				leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
				leaseTimer.Enabled = false; // turn off timer for now

				realProxy = RemotingServices.GetRealProxy(iappServer);
				if (realProxy != null)
				{
					transparentProxy = realProxy.GetTransparentProxy();
					if (transparentProxy != null)
					{
						ilease = (ILease)((MarshalByRefObject)transparentProxy).GetLifetimeService();
						if (ilease != null)
						{
							leaseTimer.Enabled = true;
						}
					}
				}
			}
			catch {}
		}


		/// <summary>
		/// timer callback to renew our lifetime for the remoted object
		/// because our lone remote object being proxied is a singleton
		/// and we need to keep it alive.
		/// </summary>
		private void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			try
			{
				if (ilease != null)
				{
					TimeSpan currentLeaseTime = ilease.CurrentLeaseTime;
					double secs = currentLeaseTime.TotalSeconds;
					LeaseState leaseState = ilease.CurrentState;

					if ((leaseState == LeaseState.Active) && (secs <= 60))
					{
						// if we're getting close to expiration time, then re-new lease
						// so we prevent the remoted object from going away.
						ilease.Renew(TimeSpan.FromMinutes(2));
					}
				}
			}
			catch {}
		}

		#region Public Methods and Properties

		/// <summary>
		/// returns time that this appserver was created.
		/// </summary>
		public DateTime CreationTime
		{
			get 
			{
				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("");

				DateTime creationTime = DateTime.Now;
				try
				{
					creationTime = iappServer.CreationTime;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}
				
				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("returning: " + creationTime);

				return creationTime;
			}
		}

		/// <summary>
		/// returns client machine for this app server
		/// </summary>
		public string Machine
		{
			get 
			{
				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("");

				string machine = String.Empty;
				try
				{
					machine = iappServer.Machine;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}

				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("returning: " + machine);

				return machine;
			}
		}

		/// <summary>
		/// returns client user for this app server
		/// </summary>
		public string User
		{
			get 
			{
				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("");

				string user = String.Empty;
				try
				{
					user = iappServer.User;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}

				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("returning: USERNAME"); // not logged for security reasons

				return user;
			}
		}

		/// <summary>
		/// returns client suite for this app server
		/// </summary>
		public string Suite
		{
			get 
			{
				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("");

				string suite = String.Empty;
				try
				{
					suite = iappServer.Suite;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}

				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("returning: " + suite);

				return suite;
			}
		}

		/// <summary>
		/// returns Guid for this app server, normally used to correlate an appserver to an aplogger instance
		/// </summary>
		public string Guid
		{
			get 
			{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("");

				string guid = String.Empty;
				try
				{
					guid = iappServer.Guid;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}

				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("returning: " + guid);

				return guid;
			}
		}


		/// <summary>
		/// returns last time that this remoting object was returned from the singleton
		/// </summary>
		public DateTime LastRequestTime
		{
			get 
			{
				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("");

				DateTime dateTime = System.DateTime.Now;
				try
				{
					dateTime = iappServer.LastRequestTime;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}

				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("returning: " + dateTime);

				return dateTime;
			}
		}
		

		/// <summary>
		/// Suspends this client connection by dropping the remote socket connection without throwing an exception.
		/// This is used to pause activity on an app server connection when losing credentials to verify that we had;
		/// has no effect if already suspended.
		/// </summary>
		public void SuspendConnection()
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("");

			try
			{
				iappServer.SuspendConnection();
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				throw new RemotingTimeoutException(ex.Message, ex);
			}
		}


		/// <summary>
		/// returns whether connection is suspended.  Can be set to false to recover a connection
		/// after credentials become valid.
		/// </summary>
		public bool IsSuspended
		{
			get 
			{
				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("");

				bool suspended = false;
				try
				{
					suspended = iappServer.IsSuspended;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}

				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace("returning: " + suspended.ToString());

				return suspended;
			}

			set 
			{
				if (traceLogger.IsTraceEnabled)
					traceLogger.Trace(ServerUtil.GetParametersString(new object[] { value }));

				try
				{
					iappServer.IsSuspended = value;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					throw new RemotingTimeoutException(ex.Message, ex);
				}
			}
		}


		/// <summary>
		/// Notification of closing a controller for channel.  Same as closing Control object.
		/// 'cleanup' argument to CreateController() determines whether the controller closes completely and releases resources.
		/// </summary>
		public void CloseController(object channelId)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { channelId }));

			try
			{
				iappServer.CloseController(channelId);
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				throw new RemotingTimeoutException(ex.Message, ex);
			}
		}


		/// <summary>
		/// Notification of closing a controller for listener.  Same as closing Control object.
		/// 'cleanup' argument to CreateController() determines whether the controller closes completely and releases resources.
		/// </summary>
		public void CloseListener(object channelId)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { channelId }));

			try
			{
				iappServer.CloseListener(channelId);
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				throw new RemotingTimeoutException(ex.Message, ex);
			}
		}


		/// <summary>
		/// Notification of closing this connection. All clients, by proxy, call this method.
		/// </summary>
		public void CloseConnection()
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("");

			try 
			{
				iappServer.CloseConnection();
			}
			catch  { }

			Dispose();
		}


		/// <summary>
		/// returns machine, suite, user and app fields associated with a channel.
		/// </summary>
		public void GetChannelOwnerInfo(object channelId, out string machine, out string suite, out string user, out string app)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { channelId }));

			try
			{
				iappServer.GetChannelOwnerInfo(channelId, out machine, out suite, out user, out app);
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { machine, suite, "USERNAME", app }));
		}

		/// <summary>
		/// Get a new Controller object from our singleton - it proxies and creates a app server control (m or s) object
		/// </summary>
		public ISimpleController CreateController(string app, object channelId, out bool isNewConnection)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app, channelId }));

			ControlProxy controlProxy = null;
			try 
			{
                if (_userCredentials != null)
                {   // place user credentials on the callcontext, which allows them to be used on a server channel sink
                    CallContext.SetData("UserCredentials", _userCredentials);
                }

                ISimpleController controlObj = iappServer.CreateController(app, channelId, out isNewConnection);
				// a controller that this session did not create is shared: its proxy leaves it open
				controlProxy = new ControlProxy(systemTimeout, controlObj, this) { IsCreateController = isNewConnection };

                if (_userCredentials != null)
                {   // we're on the client, so don't want to free when being called from the client
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }

                AddProxyChild(controlProxy);
			}
			catch (System.Net.Sockets.SocketException ex) 
			{ 
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { controlProxy, isNewConnection }));

			return controlProxy;
		}

		/// <summary>
		/// Get a new ChanStatus object from our singleton.
		/// </summary>
		public IChanStatus CreateChanStatus(string app, object channelId)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app, channelId }));

			ChanStatusProxy chanStatusProxy = null;
			try 
			{
				IChanStatus chanStatusObj = iappServer.CreateChanStatus(app, channelId);
				chanStatusProxy = new ChanStatusProxy(systemTimeout, chanStatusObj, this);
				AddProxyChild(chanStatusProxy);
			}
			catch  (System.Net.Sockets.SocketException ex) 
			{ 
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + chanStatusProxy);

			return chanStatusProxy;
		}

		/// <summary>
		/// Get a new ConfigMgr object from our singleton
		/// </summary>
		public IConfigMgr CreateConfigMgr(string app)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app }));

			ConfigMgrProxy configMgrProxy = null;
			try 
			{
                if (_userCredentials != null)
                {   // place user credentials on the callcontext, which allows them to be used on a server channel sink
                    CallContext.SetData("UserCredentials", _userCredentials);
                }

                IConfigMgr configMgrObj = iappServer.CreateConfigMgr(app);
				configMgrProxy = new ConfigMgrProxy(systemTimeout, configMgrObj, this);

                if (_userCredentials != null)
                {   // we're on the client, so don't want to free when being called from the client
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }

                AddProxyChild(configMgrProxy);
			}
			catch (System.Net.Sockets.SocketException ex) 
			{ 
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + configMgrProxy);

			return configMgrProxy;
		}

		/// <summary>
		/// Get a new Log object from our singleton
		/// </summary>
		public IAppServerLog CreateLog(string app)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app }));

			AppServerLogProxy appServerLogProxy = null;
			try 
			{
				IAppServerLog logObj = iappServer.CreateLog(app);
				appServerLogProxy = new AppServerLogProxy(systemTimeout, logObj, this);
				AddProxyChild(appServerLogProxy);
			}
			catch (System.Net.Sockets.SocketException ex) 
			{ 
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + appServerLogProxy);

			return appServerLogProxy;
		}

		/// <summary>
		/// Get a new MediaMgr object from our singleton
		/// </summary>
		public IMediaMgr CreateMediaMgr(string app)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app }));

			MediaMgrProxy mediaMgrProxy = null;
			try 
			{
				IMediaMgr mediaMgrObj = iappServer.CreateMediaMgr(app);
				mediaMgrProxy = new MediaMgrProxy(systemTimeout, mediaMgrObj, this);
				AddProxyChild(mediaMgrProxy);
			}
			catch (System.Net.Sockets.SocketException ex) 
			{ 
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + mediaMgrProxy);

			return mediaMgrProxy;
		}

		/// <summary>
		/// Get a new listener Controller object from our singleton - it proxies and creates a app server control (m or s) object
		/// </summary>
		public ISimpleController CreateListener(string app, string protocol, string controlPort, object channelId, out bool isNewConnection)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app, protocol, controlPort, channelId }));

			ControlProxy controlProxy = null;
			try 
			{
				ISimpleController controlObj = iappServer.CreateListener(app, protocol, controlPort, channelId, out isNewConnection);
				// a controller that this session did not create is shared: its proxy leaves it open
				controlProxy = new ControlProxy(systemTimeout, controlObj, this) { IsCreateController = isNewConnection };
				AddProxyChild(controlProxy);
			}
			catch  (System.Net.Sockets.SocketException ex) 
			{ 
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { controlProxy, isNewConnection }));

			return controlProxy;
		}

		/// <summary>
		/// Get a new DVCapture object from our singleton.
		/// </summary>
		public IDVCapture CreateDVCapture(string app)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app }));

			DVCaptureProxy dvCaptureProxy = null;
			try 
			{
				IDVCapture dvCaptureObj = iappServer.CreateDVCapture(app);
				dvCaptureProxy = new DVCaptureProxy(systemTimeout, dvCaptureObj, this);
				AddProxyChild(dvCaptureProxy);
			}
			catch  (System.Net.Sockets.SocketException ex) 
			{ 
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + dvCaptureProxy);

			return dvCaptureProxy;
		}

		/// <summary>
		/// Get a new XfrQueue object from our singleton.
		/// </summary>
		public IXfrQueue CreateXfrQueue(string app)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app }));

			IXfrQueue xfrQueueObj = null;
			IXfrQueue2 ixfrQueue2 = null;
			TransferQueueProxy xfrQueueProxy = null;
			try 
			{
				xfrQueueObj = iappServer.CreateXfrQueue(app);
                if (_userCredentials != null)
                {
                    ixfrQueue2 = xfrQueueObj as IXfrQueue2;
                    if (ixfrQueue2 != null)
                    {
                        ixfrQueue2.SetUserCredentials(_userCredentials.User, _userCredentials.Password, _userCredentials.Domain, true);
                    }
                }
			}
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
			xfrQueueProxy = new TransferQueueProxy(60, xfrQueueObj, this);

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + xfrQueueProxy);

			return xfrQueueProxy;
		}

		/// <summary>
		/// Get a new Host Browser object from our singleton.
		/// </summary>
		public IHostBrowser CreateHostBrowser(string app)
		{
			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace(ServerUtil.GetParametersString(new object[] { app }));

			HostBrowserProxy hostBrowserProxy = null;
			try 
			{
				IHostBrowser hostBrowserObj = iappServer.CreateHostBrowser(app);
				hostBrowserProxy = new HostBrowserProxy(systemTimeout, hostBrowserObj);
				AddProxyChild(hostBrowserProxy);
			}
			catch (System.Net.Sockets.SocketException ex) 
			{ 
				throw new RemotingTimeoutException(ex.Message, ex);
			}

			if (traceLogger.IsTraceEnabled)
				traceLogger.Trace("returning: " + hostBrowserProxy);

			return hostBrowserProxy;
		}


		#region proxy Child control methods

		/// <summary>
		/// dispose all proxy children that live on this proxy
		/// </summary>
		public void DisposeAllProxyChildren()
		{	// disposing of children is different because disposing removes them from live list for this pane
			while (proxyChildList.Count > 0)
			{
				try
				{
					IDisposable disposeObject = (IDisposable)proxyChildList[0];
					proxyChildList.RemoveAt(0);
					disposeObject.Dispose();
				}
				catch {}
			}
		}

		/// <summary>
		/// Add child objects to a list of proxy children that live on this proxy
		/// </summary>
		public void AddProxyChild(IDisposable child)
		{
			if (!proxyChildList.Contains(child))
			{
				proxyChildList.Add(child);
			}
		}

		/// <summary>
		/// Remove the proxy child, such that it will not be disposed when this proxy is disposed
		/// </summary>
		/// <param name="child"></param>
		public void RemoveProxyChild(IDisposable child)
		{
			if (proxyChildList.Contains(child))
			{
				proxyChildList.Remove(child);
			}
		}

		#endregion proxy Child control methods
#endregion Public Methods and Properties


#region IAppServer2 methods

        /// <summary>
        /// Gets the channel manager from this app server.
        /// </summary>
        /// <returns>IChannelManager</returns>
        public IChannelManager GetChannelManager()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            IChannelManager iChannelManager = null;
            try
            {
                if (iappServer2 != null)
                {
                    IChannelManager channelManagerObj = iappServer2.GetChannelManager();
                    iChannelManager = new ChannelManagerProxy(this.systemTimeout, channelManagerObj);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + iChannelManager);

            return iChannelManager;
        }


        /// <summary>
        /// Shows the permissions settings for a given channel number.
        /// This requires domain credentials and that the instance of this app is in local mode.
        /// </summary>
        /// <param name="chanNum">the channel number.</param>
        /// <param name="chanLabel">the mseries channel label</param>
        public void ShowPermissionsDialog(int chanNum, string chanLabel)
        {
            IChannelManager iChannelManager = GetChannelManager();
            if (iChannelManager == null)
                return;

            IChannelPermissions chanPermissions = iChannelManager.GetChannelPermissions(chanNum);
            ChannelPermissionsForm chanPermForm = new ChannelPermissionsForm(chanPermissions, iChannelManager.HostName);
            if (ReservePermissionsDialogLock())
            {
                try
                {
                    chanPermForm.EnablePermissionsDialog = true;
                    chanPermForm.Text = "Permissions for " + chanLabel;
                    chanPermForm.ShowDialog();
                }
                finally
                {
                    UnreservePermissionsDialogLock();
                    chanPermForm.Dispose();
                }
            }
            else
            {   // do not allow changes since someone else has the lock
                chanPermForm.EnablePermissionsDialog = false;
                chanPermForm.ShowDialog();
                chanPermForm.Dispose();
            }
        }


        /// <summary>
        /// Reserves the global lock on the permissions dialog for the current user within the environment.
        /// </summary>
        /// <remarks>
        /// Inorder to prevent multiple users from changing the permissions at the same time the server
        /// must implement this method so that multiple concurrent locks are blocked.  The client will
        /// use the UnreservePermissionsDialogLock method to release the lock once the user has exited
        /// the permissions dialog.
        /// </remarks>
        /// <returns>true if the lock is held by the current user.</returns>
        public bool ReservePermissionsDialogLock()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            bool result = true;
            try
            {
                if (iappServer2 != null)
                {
                    result = iappServer2.ReservePermissionsDialogLock();
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + result.ToString());

            return result;
        }

        /// <summary>
        /// Unreserves the permission dialog lock held by the current user. 
        /// </summary>
        /// <remarks>
        /// This method is called when the current user closes the channel permission dialog.
        /// </remarks>
        public void UnreservePermissionsDialogLock()
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("");

            try
            {
                if (iappServer2 != null)
                {
                    iappServer2.UnreservePermissionsDialogLock();
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true if the credentials can be authenticated and the the channel group 
        /// of the user credential grants access rights to perform downstream via incoming profiles is of global scope.
        /// </summary>
        /// <param name="chanNum">The channel number.</param>
        /// <returns></returns>
        public bool IsChannelAccessAllowedForUser(int chanNum)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum }));

            bool result = true;
            try
            {
                if (_userCredentials != null)
                {   // place user credentials on the callcontext, which allows them to be used on a server channel sink
                    CallContext.SetData("UserCredentials", _userCredentials);
                }

                if (iappServer2 != null)
                {
                    result = iappServer2.IsChannelAccessAllowedForUser(chanNum);
                }

                if (_userCredentials != null)
                {   // we're on the client, so don't want to free when being called from the client
                    CallContext.FreeNamedDataSlot("UserCredentials");
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + result.ToString());

            return result;
        }

        /// <summary>
        /// Gets the protocol user.  E.g. the FTP. HTTP or UMS username that is allowed to access 
        /// the channel for the given channel number.
        /// This requires domain credentials and that the instance of this app is in local mode.
        /// </summary>
        /// <param name="chanNum">the channel number.</param>
        public string GetProtocolUser(int chanNum)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum }));

            string result = "";
            try
            {
                if (iappServer2 != null)
                {
                    result = iappServer2.GetProtocolUser(chanNum);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: USERNAME"); // not logged for security reasons

            return result;
        }

        /// <summary>
        /// Sets the protocol user.  E.g. the FTP. HTTP or UMS username that is allowed to access 
        /// the channel for the given channel number.
        /// This requires domain credentials and that the instance of this app is in local mode.
        /// </summary>
        /// <param name="chanNum">the channel number.</param>
        /// <param name="user">The user.</param>
        public void SetProtocolUser(int chanNum, string user)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum, "USERNAME" }));

            try
            {
                if (iappServer2 != null)
                {
                    iappServer2.SetProtocolUser(chanNum, user); 
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the protocol password.  E.g. the FTP. HTTP or UMS username password that
        /// is allowed to access the channel for the given channel number.
        /// This requires domain credentials and that the instance of this app is in local mode.
        /// </summary>
        /// <param name="chanNum">the channel number.</param>
        public string GetProtocolPassword(int chanNum)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum }));

            string result = "";
            try
            {
                if (iappServer2 != null)
                {
                    result = iappServer2.GetProtocolPassword(chanNum);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: PASSWORD"); // not logged for security reasons

            return result;
        }

        /// <summary>
        /// Sets the protocol password.  E.g. the FTP. HTTP or UMS username password that
        /// is allowed to access the channel for the given channel number.
        /// This requires domain credentials and that the instance of this app is in local mode.
        /// </summary>
        /// <param name="chanNum">the channel number.</param>
        /// <param name="password">The password.</param>
        public void SetProtocolPassword(int chanNum, string password)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum, "USERNAME" }));

            try
            {
                if (iappServer2 != null)
                {
                    iappServer2.SetProtocolPassword(chanNum, password); 
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// When a user credential is attempted to be authenticated against a domain controller, the user name and
        /// password are combined with the domain.  When the IGS assigns admin, ftp, http, rss user channel credentials
        /// it can specify a domain value to which that credential will be authenticated against.  If no domain value
        /// is specified, then the IGS defaults that to the domain controller of the IGS.  Permissions must be in local mode
        /// to use this method and the domain user must have DTPRO rights.
        /// </summary>
        /// <param name="chanNum">The channel number.</param>
        /// <returns></returns>
        public string GetProtocolDomain(int chanNum)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum }));

            string result = "";
            try
            {
                if (iappServer2 != null)
                {
                    result = iappServer2.GetProtocolDomain(chanNum);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + result);

            return result;
        }

        /// <summary>
        /// When a user credential is attempted to be authenticated against a domain controller, the user name and
        /// password are combined with the domain.  When the IGS assigns admin, ftp, http, rss user channel credentials
        /// it can specify a domain value to which that credential will be authenticated against.  If no domain value
        /// is specified, then the IGS defaults that to the domain controller of the IGS.  Permissions must be in local mode
        /// to use this method and the domain user must have DTPRO rights.
        /// </summary>
        /// <param name="chanNum">The channel number.</param>
        /// <param name="domain">The domain name in the form of a dns suffix.</param>
        public void SetProtocolDomain(int chanNum, string domain)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { chanNum, "USERNAME" }));

            try
            {
                if (iappServer2 != null)
                {
                    iappServer2.SetProtocolDomain(chanNum, domain);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Authenticates that the username, password and domain are valid credentials with the
        /// DTPRO rights.  An exception is thown if the credentials cannot be establised.  Permissions
        /// must be in local mode to use this method.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <param name="domain">The domain.</param>
        public bool IsValidProtocolUser(string user, string password, string domain)
        {
            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { "USERNAME", "PASSWORD", domain }));

            bool result = true;
            try
            {
                if (iappServer2 != null)
                {
                    result = iappServer2.IsValidProtocolUser(user, password, domain);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new RemotingTimeoutException(ex.Message, ex);
            }

            if (traceLogger.IsTraceEnabled)
                traceLogger.Trace("returning: " + result.ToString());

            return result;
        }

#endregion IAppServer2 methods




    }
}
