/*
 * Serves as the service's single remote object: it keeps the sessions keyed by suite name, four
 * fixed channel slots labelled C1 to C4, and lazily created per-channel permission objects, the
 * status object and the transfer queue engine. Sessions and channel ownership are looked up here
 * by AppServer, and AppServer calls back to remove itself on close. Exports are tracked by the zip
 * path that Export returns, which later calls use as their key. The appServers table's lock also
 * guards the permissions dialog lock holder, a lock on the manager itself guards status and the
 * transfer queue, and exporters has its own lock.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Messaging;
using Microsoft.Win32;

using IxmeZo.Mseries.Control;
using IxmeZo.Mseries.Security;
using IxmeZo.Mseries.Status;
using IxmeZo.Mseries.TransferQueue;
using IxmeZo.Mseries.ChannelAccessSecurity;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// The AppService's one published object: keeps the sessions (one AppServer per suite), the
	/// channels, the system status and the exports.
	/// </summary>
	public class AppServerMgr : MarshalByRefObject, IAppServerMgr, IAppServerMgr2
	{
		/// <summary>
		/// Fixes the size of both channel arrays and the valid index range 0 to 3.
		/// </summary>
		public const int ChannelCount = 4;

		/// <summary>
		/// One session per suite name; a second request for the same suite gets the existing
		/// session.
		/// </summary>
		private Hashtable appServers = new Hashtable();
		private ControlAccess[] controlAccess = new ControlAccess[ChannelCount];
		private IChannelPermissions[] channelPermissions = new IChannelPermissions[ChannelCount];
		private Hashtable exporters = new Hashtable();
		private Status.Status status;
		private IXfrQueue transferQueue;
		/// <summary>
		/// The session that holds the permissions dialog lock, or null; guarded by the appServers
		/// lock.
		/// </summary>
		private AppServer permissionsDialogLockHolder;
		/// <summary>
		/// Stands in for a session guid on the controllers and export objects that the manager
		/// makes for itself.
		/// </summary>
		private string uuid = System.Guid.NewGuid().ToString();

		public AppServerMgr()
		{
			for (int i = 0; i < ChannelCount; i++)
			{
				// Index i is labelled "C" plus i+1, so index 0 is "C1" and index 3 is "C4".
				controlAccess[i] = new ControlAccess(i, "C" + (i + 1));
			}
		}

		public override object InitializeLifetimeService()
		{
			// the manager lives as long as the service
			return null;
		}

		/// <summary>
		/// The credentials that the caller put in the CallContext slot "UserCredentials".
		/// </summary>
		public static UserCredentials2 CallerCredentials
		{
			// The as cast yields null when the slot is empty or holds another type.
			get { return CallContext.GetData("UserCredentials") as UserCredentials2; }
		}

		#region Sessions

		public int AppServerCount
		{
			get { lock (appServers) { return appServers.Count; } }
		}

		public int SuspendedServerCount
		{
			get
			{
				int count = 0;
				lock (appServers)
				{
					foreach (AppServer appServer in appServers.Values)
					{
						if (appServer.IsSuspended)
							count++;
					}
				}
				return count;
			}
		}

		public IAppServer CreateAppServer(string host, string suiteName, string hostname, string username, out bool isNewConnection)
		{
			lock (appServers)
			{
				// An existing session is returned unchanged, and this caller's host, machine and
				// user values are ignored. The host argument becomes the session's client host
				// name and hostname becomes its machine.
				AppServer appServer = (AppServer)appServers[suiteName];
				isNewConnection = (appServer == null);
				if (isNewConnection)
				{
					appServer = new AppServer(this, host, suiteName, hostname, username, CallerCredentials);
					appServers[suiteName] = appServer;
				}
				return appServer;
			}
		}

		internal void RemoveAppServer(AppServer appServer)
		{
			lock (appServers)
			{
				// The identity check keeps a closed session from removing a newer session that was
				// registered under the same suite.
				if (appServers[appServer.Suite] == appServer)
					appServers.Remove(appServer.Suite);
				if (permissionsDialogLockHolder == appServer)
					permissionsDialogLockHolder = null;
			}
		}

		public void GetSuiteOwnerInfo(string suite, out string machine, out string user)
		{
			// Both outputs stay empty when no session exists for the suite.
			machine = "";
			user = "";
			AppServer appServer;
			lock (appServers) { appServer = (AppServer)appServers[suite]; }
			if (appServer != null)
			{
				machine = appServer.Machine;
				user = appServer.User;
			}
		}

		public void GetChannelOwnerInfo(object channelId, out string machine, out string suite, out string user, out string app)
		{
			// All four outputs stay empty when the channel is free or its broker has no owner, as
			// with one made by GetController.
			machine = suite = user = app = "";
			ControlBroker broker = GetControlAccess(channelId).ControlBroker;
			if (broker != null && broker.Owner != null)
			{
				machine = broker.Owner.Machine;
				suite = broker.Owner.Suite;
				user = broker.Owner.User;
				app = broker.App;
			}
		}

		public bool IsUserAuthenticated()
		{
			UserCredentials2 uc = CallerCredentials;
			// No credentials in the call context means not authenticated.
			return uc != null && Passes(uc.Authenticate);
		}

		public bool IsUserInRole(string role)
		{
			UserCredentials2 uc = CallerCredentials;
			return uc != null && Passes(() => uc.IsInRole(role));
		}

		/// <summary>
		/// Runs a sign-in or role check of UserCredentials2; a refused one is false.
		/// </summary>
		internal static bool Passes(Func<IDisposable> check)
		{
			try
			{
				using (check()) { }
				return true;
			}
			catch (NotInRoleException)
			{
				return false;
			}
			catch (AuthenticationException)
			{
				return false;
			}
			catch (ImpersonationException)
			{
				return false;
			}
		}

		#endregion

		#region Channels

		/// <summary>
		/// The channel named by its label ("C1") or its index.
		/// </summary>
		internal ControlAccess GetControlAccess(object channelId)
		{
			// A label match is tried first and ignores case, so "c2" gives index 1. Otherwise the
			// id is parsed as a zero-based index, so "2" gives the channel labelled "C3". A null
			// id converts to an empty string, fails the parse and throws.
			foreach (ControlAccess access in controlAccess)
			{
				if (access.ChanLabel.Equals(Convert.ToString(channelId), StringComparison.OrdinalIgnoreCase))
					return access;
			}
			int chanIndex;
			if (!Int32.TryParse(Convert.ToString(channelId), out chanIndex) || chanIndex < 0 || chanIndex >= ChannelCount)
				throw new ArgumentException("Unknown channel: " + channelId);
			return controlAccess[chanIndex];
		}

		/// <summary>
		/// Creates an owner-less broker under the manager's uuid and the caller's credentials when
		/// the channel is free; otherwise it returns the current controller. Because such a broker
		/// has no owner, no session's FreeChannel closes it.
		/// </summary>
		public ISimpleController GetController(int chanIndex)
		{
			if (chanIndex < 0 || chanIndex >= ChannelCount)
			{
				throw new ArgumentOutOfRangeException("chanIndex", "Channel index is outside the range of valid values.");
			}
			ControlAccess access = controlAccess[chanIndex];
			lock (access)
			{
				if (access.ControlBroker == null)
				{
					ControlBroker broker = new ControlBroker(access, null, "", "");
					broker.CreateController(chanIndex, "", "", uuid, CallerCredentials);
					access.ControlBroker = broker;
					access.Controller = broker;
				}
				return access.Controller;
			}
		}

		internal IChannelPermissions GetChannelPermissions(int chanNum)
		{
			// chanNum is used directly as the array index; a value outside 0 to 3 throws from the
			// array access.
			lock (channelPermissions)
			{
				if (channelPermissions[chanNum] == null)
					channelPermissions[chanNum] = new Interop.ChannelAccessSecuritySrv.ChannelPermissionsClass(chanNum);
				return channelPermissions[chanNum];
			}
		}

		internal bool ReservePermissionsDialogLock(AppServer appServer)
		{
			lock (appServers)
			{
				// Re-reserving by the holder succeeds; any other session gets false until the
				// holder releases or closes.
				if (permissionsDialogLockHolder != null && permissionsDialogLockHolder != appServer)
					return false;
				permissionsDialogLockHolder = appServer;
				return true;
			}
		}

		internal void UnreservePermissionsDialogLock(AppServer appServer)
		{
			lock (appServers)
			{
				// Only the current holder can release; calls from other sessions do nothing.
				if (permissionsDialogLockHolder == appServer)
					permissionsDialogLockHolder = null;
			}
		}

		#endregion

		#region System status

		private Status.Status Status
		{
			get
			{
				// Creates the status object on first use; it shares the manager's lock with
				// TransferQueue.
				lock (this)
				{
					if (status == null)
						status = new Status.Status();
					return status;
				}
			}
		}

		public string SystemMode
		{
			get
			{
				int mode;
				Status.GetSystemMode(out mode);
				// The mode is sent as its decimal string, and the setter parses it back; a
				// non-numeric value throws FormatException.
				return mode.ToString();
			}
			set { Status.SetSystemMode(Int32.Parse(value)); }
		}

		public void GetSystemStatus(out string systemMode, out BootStage stage, out BootCode code)
		{
			// Mode and boot status come from two separate Status calls, so they are not read as
			// one snapshot.
			systemMode = SystemMode;
			Status.GetStatus(out stage, out code);
		}

		public void GetMSeriesIdInfo(IdComp idc, out string val)
		{
			Status.GetValue(idc, out val);
		}

		public void SystemRestart()
		{
			Status.SystemRestart();
		}

		public void SystemShutdown()
		{
			Status.SystemShutdown();
		}

		public void SendSysMsg(int msg, ref sbyte args)
		{
			Status.SendSysMsg(msg, ref args);
		}

		/// <summary>
		/// The FTP server that ConfigMgr names in the configuration, from the same setting.
		/// </summary>
		public string FtpHostName
		{
			get
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\IxmeZo Group\\MAN"))
				{
					// Returns an empty string when the key or the FtpServer value is absent.
					return (key == null) ? "" : Convert.ToString(key.GetValue("FtpServer", ""));
				}
			}
		}

		public bool IsLicenseValid(string licenseName, int majorVersion, int minorVersion, out object timeoutArray)
		{
			// timeoutArray is always returned as null.
			timeoutArray = null;
			Interop.LicenseServer.ILicenseHandler licenseHandler = new Interop.LicenseServer.LicenseHandlerClass();
			// The name looked up is the license name, a space and "major.minor"; for example
			// "Foo", 2, 1 gives "Foo 2.1". A nonzero handle counts as valid.
			uint handle = licenseHandler.LcFindLicense(licenseName + " " + majorVersion + "." + minorVersion, 0);
			return handle != 0;
		}

		#endregion

		#region Export

		public string Export()
		{
			// A new temp directory for each export, so concurrent exports don't share files.
			string directory = Path.Combine(Path.GetTempPath(), "IxmeZoExport-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			ConfigMgr.ConfigMgr configMgr = new ConfigMgr.ConfigMgr("", "", "AppService", uuid, 0, 0);
			AppServerLog.AppServerLog appServerLog = new AppServerLog.AppServerLog("", "", "AppService", uuid, 0, 0);
			ExporterServer exporter = new ExporterServer(directory, this, configMgr, appServerLog);
			string filepath = Path.Combine(directory, "data.zip");
			// The exporter is registered before Export runs, and the returned zip path is the key
			// that IsExportComplete, Read and CloseExport look up.
			lock (exporters) { exporters[filepath] = exporter; }
			exporter.Export();
			return filepath;
		}

		private ExporterServer GetExporter(string filepath)
		{
			lock (exporters)
			{
				ExporterServer exporter = (ExporterServer)exporters[filepath];
				// An unknown path, including one already passed to CloseExport, throws
				// ArgumentException.
				if (exporter == null)
					throw new ArgumentException("No export at " + filepath);
				return exporter;
			}
		}

		public bool IsExportComplete(string filepath)
		{
			return GetExporter(filepath).IsExportComplete();
		}

		public byte[] Read(string filepath, int start, int length, out int lengthReturned)
		{
			return GetExporter(filepath).Read(start, length, out lengthReturned);
		}

		public void CloseExport(string filepath)
		{
			// The entry is removed only after CloseExport returns; if it throws, the export stays
			// registered.
			GetExporter(filepath).CloseExport();
			lock (exporters) { exporters.Remove(filepath); }
		}

		#endregion

		#region Transfer queue

		/// <summary>
		/// The transfer queue engine's plug-in manager.
		/// </summary>
		public IPluginManager PluginManager
		{
			// Creates the engine if needed, then asks it for its plug-in manager.
			get { return TransferQueue.GetPluginMgrInterface(); }
		}

		internal IXfrQueue TransferQueue
		{
			get
			{
				lock (this)
				{
					// Created on first use and kept until ReconnectRemoteTransferQueue clears it.
					if (transferQueue == null)
						transferQueue = new Interop.TransferQueueSrv.XfrQueueClass();
					return transferQueue;
				}
			}
		}

		/// <summary>
		/// Makes the transfer queue engine anew; true when that worked.
		/// </summary>
		public bool ReconnectRemoteTransferQueue()
		{
			lock (this)
			{
				// The field is cleared under the lock and the getter then creates a new engine, so
				// a creation failure comes back as an exception rather than as false.
				transferQueue = null;
			}
			return TransferQueue != null;
		}

		#endregion
	}
}
