/*
 * Holds one client session that AppServerMgr creates per suite and hands out by remoting. Each
 * Create method first calls Touch to update lastRequestTime, then builds a server object that
 * carries the session's suite, user, app name, guid and credentials. Channels opened through
 * OpenChannel are recorded in the channels list, so that CloseConnection can free them later.
 * CloseConnection runs its work once: it frees the held channels, drops the permissions dialog
 * lock and removes the session from the manager. The permission and protocol-account methods
 * forward to the manager's per-channel permission objects, which every session shares.
 */
using System;
using System.Collections;
using System.Net;
using System.Runtime.Remoting.Lifetime;

using IxmeZo.Utility.ServerUtil;
using IxmeZo.Mseries.AppServerLog;
using IxmeZo.Mseries.ChanStatus;
using IxmeZo.Mseries.ChannelAccessSecurity;
using IxmeZo.Mseries.ConfigMgr;
using IxmeZo.Mseries.Control;
using IxmeZo.Mseries.DVCapture;
using IxmeZo.Mseries.MediaMgr;
using IxmeZo.Mseries.Security;
using IxmeZo.Mseries.TransferQueue;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// One client session: builds the server objects that the client asks for, under the session's
	/// suite, user and credentials, and holds the channels it opened.
	/// </summary>
	public class AppServer : MarshalByRefObject, IAppServer, IAppServer2
	{
		/// <summary>
		/// The manager that created this session; used for channel lookup, permissions, the
		/// transfer queue engine and removal on close.
		/// </summary>
		private AppServerMgr appServerMgr;
		private string clientHostName;
		private string suite;
		private string machine;
		private string user;
		/// <summary>
		/// A fresh id for each session, passed to every controller and server object it creates so
		/// they can tell this session apart.
		/// </summary>
		private string guid = System.Guid.NewGuid().ToString();
		private DateTime creationTime = DateTime.Now;
		/// <summary>
		/// Updated by Touch, so it shows the session's most recent call; the permissions-lock and
		/// protocol-account methods don't update it.
		/// </summary>
		private DateTime lastRequestTime = DateTime.Now;
		private bool isSuspended;
		private bool closed;
		/// <summary>
		/// May be null when the caller put no credentials in the call context; UserToken is then 0.
		/// </summary>
		private UserCredentials2 userCredentials;
		/// <summary>
		/// The ControlAccess entries this session opened. The list object is also the lock that
		/// guards the closed flag.
		/// </summary>
		private ArrayList channels = new ArrayList();
		/// <summary>
		/// Cached so that repeated InitializeLifetimeService calls register only one
		/// DisposingSponsor.
		/// </summary>
		private ILease ilease;

		public AppServer(AppServerMgr appServerMgr, string clientHostName, string suite, string machine, string user, UserCredentials2 userCredentials)
		{
			this.appServerMgr = appServerMgr;
			this.clientHostName = clientHostName;
			this.suite = suite;
			this.machine = machine;
			this.user = user;
			this.userCredentials = userCredentials;
		}

		public override object InitializeLifetimeService()
		{
			// the client's lease timer keeps the session; a lease that runs out closes it
			if (ilease == null)
			{
				ilease = (ILease)base.InitializeLifetimeService();
				ilease.Register(new DisposingSponsor(this));
			}
			return ilease;
		}

		public string ClientHostName
		{
			get { return clientHostName; }
		}

		private int UserToken
		{
			// 0 when the session has no credentials; otherwise the token comes from the
			// credentials on every read.
			get { return (userCredentials == null) ? 0 : userCredentials.GetUserToken(); }
		}

		private void Touch()
		{
			lastRequestTime = DateTime.Now;
		}

		#region Session

		public DateTime CreationTime { get { return creationTime; } }
		public string Machine { get { return machine; } }
		public string User { get { return user; } }
		public string Suite { get { return suite; } }
		public string Guid { get { return guid; } }
		public DateTime LastRequestTime { get { return lastRequestTime; } }

		public bool IsSuspended
		{
			get { return isSuspended; }
			// Setting the flag also calls Touch, so suspending a session counts as activity.
			set { Touch(); isSuspended = value; }
		}

		public void SuspendConnection()
		{
			IsSuspended = true;
		}

		public void GetChannelOwnerInfo(object channelId, out string machine, out string suite, out string user, out string app)
		{
			Touch();
			appServerMgr.GetChannelOwnerInfo(channelId, out machine, out suite, out user, out app);
		}

		public void CloseConnection()
		{
			// Takes a snapshot of the channels under the lock, because FreeChannel removes entries
			// from the same list while the loop runs. Setting closed first makes any later call,
			// such as Dispose after CloseConnection, return at once.
			object[] held;
			lock (channels)
			{
				if (closed)
					return;
				closed = true;
				held = channels.ToArray();
			}
			foreach (ControlAccess access in held)
			{
				FreeChannel(access);
			}
			// Drops the dialog lock before removing the session; RemoveAppServer would also clear
			// it if this session held it.
			appServerMgr.UnreservePermissionsDialogLock(this);
			appServerMgr.RemoveAppServer(this);
		}

		public void Dispose()
		{
			CloseConnection();
		}

		#endregion

		#region Channels

		/// <summary>
		/// Takes the per-channel lock so that opening, FreeChannel and ControlBroker.Dispose don't
		/// interleave. If a broker already exists, it is returned as it is with isNewConnection
		/// false and is not added to this session's list. For example, session A opens C1 and owns
		/// the new broker; session B then asks for C1 and gets A's broker.
		/// </summary>
		private ControlBroker OpenChannel(ControlAccess access, string app, out bool isNewConnection)
		{
			lock (access)
			{
				isNewConnection = (access.ControlBroker == null);
				if (isNewConnection)
				{
					// CreateController runs before the broker is stored, so if it throws, the
					// channel stays empty and is not listed.
					ControlBroker broker = new ControlBroker(access, this, app, clientHostName);
					broker.CreateController(access.ChanIndex, suite, app, guid, userCredentials);
					access.ControlBroker = broker;
					access.Controller = broker;
					// Locks are taken in the order channel, then list; CloseConnection releases
					// the list lock before it calls FreeChannel.
					lock (channels) { channels.Add(access); }
				}
				return access.ControlBroker;
			}
		}

		/// <summary>
		/// Closes the broker only when this session owns it, so a channel held by another session
		/// or by AppServerMgr.GetController stays open. The entry is removed from this session's
		/// list in either case.
		/// </summary>
		private void FreeChannel(ControlAccess access)
		{
			lock (access)
			{
				// closing disposes the broker, which frees the channel
				if (access.ControlBroker != null && access.ControlBroker.Owner == this)
				{
					access.ControlBroker.CloseChannel();
				}
				lock (channels) { channels.Remove(access); }
			}
		}

		public ISimpleController CreateController(string app, object channelId, out bool isNewConnection)
		{
			Touch();
			return OpenChannel(appServerMgr.GetControlAccess(channelId), app, out isNewConnection);
		}

		public ISimpleController CreateListener(string app, string protocol, string controlPort, object channelId, out bool isNewConnection)
		{
			Touch();
			ControlAccess access = appServerMgr.GetControlAccess(channelId);
			// The protocol is written to the channel before OpenChannel, and ControlPort is set on
			// the returned broker, whether that broker is new or already existed.
			access.Protocol = protocol;
			ControlBroker broker = OpenChannel(access, app, out isNewConnection);
			broker.ControlPort = controlPort;
			return broker;
		}

		public void CloseController(object channelId)
		{
			Touch();
			// Resolves channelId by label or index; an unknown id throws ArgumentException from
			// GetControlAccess.
			FreeChannel(appServerMgr.GetControlAccess(channelId));
		}

		public void CloseListener(object channelId)
		{
			Touch();
			// Does the same as CloseController.
			FreeChannel(appServerMgr.GetControlAccess(channelId));
		}

		#endregion

		#region Server objects

		public IChanStatus CreateChanStatus(string app, object channelId)
		{
			Touch();
			// ChanStatus is the only object here bound to a channel; its channel index comes from
			// the resolved ControlAccess.
			ChanStatus.ChanStatus chanStatus = new ChanStatus.ChanStatus(suite, user, app, guid, appServerMgr.GetControlAccess(channelId).ChanIndex, UserToken);
			chanStatus.ClientHostName = clientHostName;
			chanStatus.UserCredentials = userCredentials;
			return chanStatus;
		}

		public IConfigMgr CreateConfigMgr(string app)
		{
			Touch();
			ConfigMgr.ConfigMgr configMgr = new ConfigMgr.ConfigMgr(suite, user, app, guid, 0, UserToken);
			configMgr.ClientHostName = clientHostName;
			configMgr.UserCredentials = userCredentials;
			return configMgr;
		}

		public IAppServerLog CreateLog(string app)
		{
			Touch();
			AppServerLog.AppServerLog appServerLog = new AppServerLog.AppServerLog(suite, user, app, guid, 0, UserToken);
			appServerLog.ClientHostName = clientHostName;
			appServerLog.UserCredentials = userCredentials;
			return appServerLog;
		}

		public IMediaMgr CreateMediaMgr(string app)
		{
			Touch();
			// MediaMgr takes the credentials through its constructor and gets no user name or user
			// token.
			MediaMgr.MediaMgr mediaMgr = new MediaMgr.MediaMgr(suite, app, guid, userCredentials);
			mediaMgr.ClientHostName = clientHostName;
			return mediaMgr;
		}

		public IDVCapture CreateDVCapture(string app)
		{
			Touch();
			DVCapture.DVCapture dvCapture = new DVCapture.DVCapture(suite, user, app, guid, 0, UserToken);
			dvCapture.ClientHostName = clientHostName;
			dvCapture.UserCredentials = userCredentials;
			return dvCapture;
		}

		public IXfrQueue CreateXfrQueue(string app)
		{
			Touch();
			// The proxy wraps a TransferPassThru that is bound to the manager's shared engine and
			// to this session's credentials.
			TransferQueueProxy transferQueue = new TransferQueueProxy(60, new TransferPassThru(appServerMgr, userCredentials), null);
			transferQueue.ClientHostName = clientHostName;
			return transferQueue;
		}

		public IHostBrowser CreateHostBrowser(string app)
		{
			Touch();
			return new Interop.TransferQueueSrv.HostBrowserClass();
		}

		#endregion

		#region IAppServer2

		public IChannelManager GetChannelManager()
		{
			Touch();
			// A new ChannelManager on each call; it holds only the manager, so every instance sees
			// the same permission objects.
			return new ChannelManager(appServerMgr);
		}

		public bool ReservePermissionsDialogLock()
		{
			// Returns true when the lock is free or already held by this session.
			return appServerMgr.ReservePermissionsDialogLock(this);
		}

		public void UnreservePermissionsDialogLock()
		{
			appServerMgr.UnreservePermissionsDialogLock(this);
		}

		public bool IsChannelAccessAllowedForUser(int chanNum)
		{
			Touch();
			// Credentials sent with the current call take precedence over the session's. With
			// neither, access is refused without asking the permission object.
			UserCredentials2 credentials = AppServerMgr.CallerCredentials ?? userCredentials;
			if (credentials == null)
				return false;
			// The permission check runs under impersonation of the chosen credentials, which ends
			// when the using block exits.
			using (credentials.Impersonate())
			{
				return appServerMgr.GetChannelPermissions(chanNum).IsChannelAccessAllowed();
			}
		}

		public string GetProtocolUser(int chanNum)
		{
			// Protocol account values live on the shared per-channel permission object, so a set
			// from one session is seen by all of them.
			return appServerMgr.GetChannelPermissions(chanNum).ProtocolUser;
		}

		public void SetProtocolUser(int chanNum, string user)
		{
			appServerMgr.GetChannelPermissions(chanNum).ProtocolUser = user;
		}

		public string GetProtocolPassword(int chanNum)
		{
			return appServerMgr.GetChannelPermissions(chanNum).ProtocolPassword;
		}

		public void SetProtocolPassword(int chanNum, string password)
		{
			appServerMgr.GetChannelPermissions(chanNum).ProtocolPassword = password;
		}

		public string GetProtocolDomain(int chanNum)
		{
			return appServerMgr.GetChannelPermissions(chanNum).ProtocolDomain;
		}

		public void SetProtocolDomain(int chanNum, string domain)
		{
			appServerMgr.GetChannelPermissions(chanNum).ProtocolDomain = domain;
		}

		public bool IsValidProtocolUser(string user, string password, string domain)
		{
			// Builds throwaway credentials from the arguments; Passes turns a refused sign-in into
			// false.
			return AppServerMgr.Passes(new UserCredentials2(user, password, domain, false).Authenticate);
		}

		#endregion
	}

	/// <summary>
	/// Server side of IChannelManager: the channel permissions of the AppService's channels.
	/// </summary>
	public class ChannelManager : MarshalByRefObject, IChannelManager
	{
		private AppServerMgr appServerMgr;

		public ChannelManager(AppServerMgr appServerMgr)
		{
			this.appServerMgr = appServerMgr;
		}

		public IChannelPermissions GetChannelPermissions(int chanNum)
		{
			return appServerMgr.GetChannelPermissions(chanNum);
		}

		public string HostName
		{
			// Asks DNS for the local machine name on each read.
			get { return Dns.GetHostName(); }
		}
	}
}
