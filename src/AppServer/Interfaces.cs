/*
 * Declares the remoting contracts of the AppService. They cover the manager object clients reach
 * first, a client-side proxy contract for it, the per-suite session it creates, and the channel
 * manager that hands out channel permissions. The members of IAppServerMgr2, IAppServerMgrProxy2
 * and IAppServer2 sit outside their base interfaces, so an object can expose them separately.
 * ChannelManagerProxy implements IChannelManager on the client side.
 */
using System;
using IxmeZo.Mseries.AppServerLog;
using IxmeZo.Mseries.ChanStatus;
using IxmeZo.Mseries.ChannelAccessSecurity;
using IxmeZo.Mseries.ConfigMgr;
using IxmeZo.Mseries.Control;
using IxmeZo.Mseries.DVCapture;
using IxmeZo.Mseries.MediaMgr;
using IxmeZo.Mseries.TransferQueue;
using IxmeZo.Mseries.Status;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// The AppService's single published object, at tcp://host:port/IAppServerMgr.
	/// </summary>
	public interface IAppServerMgr
	{
		int AppServerCount { get; }
		string SystemMode { get; set; }
		string FtpHostName { get; }
		int SuspendedServerCount { get; }
		/// <summary>
		/// host, hostname and username come in from the caller; IAppServerMgrProxy.CreateAppServer
		/// takes only the suite name and app name instead.
		/// </summary>
		IAppServer CreateAppServer(string host, string suiteName, string hostname, string username, out bool isNewConnection);
		void GetChannelOwnerInfo(object channelId, out string machine, out string suite, out string user, out string app);
		void GetSuiteOwnerInfo(string suite, out string machine, out string user);
		void GetSystemStatus(out string systemMode, out BootStage stage, out BootCode code);
		void GetMSeriesIdInfo(IdComp idc, out string val);
		void SystemRestart();
		void SystemShutdown();
		/// <summary>
		/// Same signature as ISysMsg.SendSysMsg. GetSystemStatus and GetMSeriesIdInfo likewise
		/// return the BootStage, BootCode and IdComp types of the Status namespace, as
		/// IStartupStatus and IMseriesIdInfo do.
		/// </summary>
		void SendSysMsg(int msg, ref sbyte args);
		/// <summary>
		/// Export returns a string that the caller passes as filepath to IsExportComplete, Read and
		/// CloseExport. Read takes an offset and a length and reports in lengthReturned how many
		/// bytes the returned array holds.
		/// </summary>
		string Export();
		bool IsExportComplete(string filepath);
		byte[] Read(string filepath, int start, int length, out int lengthReturned);
		void CloseExport(string filepath);
		bool IsUserAuthenticated();
		bool IsUserInRole(string role);
	}

	public interface IAppServerMgr2
	{
		ISimpleController GetController(int chanIndex);
		bool IsLicenseValid(string licenseName, int majorVersion, int minorVersion, out object timeoutArray);
	}

	/// <summary>
	/// Repeats most IAppServerMgr members for a client that first sets the host and credentials and
	/// connects. It also takes in GetController from IAppServerMgr2; IsLicenseValid is split off
	/// into IAppServerMgrProxy2.
	/// </summary>
	public interface IAppServerMgrProxy
	{
		void SetHost(string host);
		void GetEncryptedUserCredentials(out string user, out string password, out string domain);
		/// <summary>
		/// encrypted says whether the password and domain strings given here are already encrypted;
		/// GetEncryptedUserCredentials hands them back in that form.
		/// </summary>
		void SetUserCredentials(string user, string password, string domain, bool encrypted);
		bool IsUserAuthenticated();
		bool IsUserInRole(string role);
		bool IsConnected();
		bool Connect();
		bool Disconnect();
		int AppServerCount { get; }
		string SystemMode { get; set; }
		string FtpHostName { get; }
		IAppServer CreateAppServer(string suiteName, string app, out bool isNewConnection);
		int SuspendedServerCount { get; }
		void GetChannelOwnerInfo(object channelId, out string machine, out string suite, out string user, out string app);
		void GetSuiteOwnerInfo(string suite, out string machine, out string user);
		void GetSystemStatus(out string systemMode, out BootStage stage, out BootCode code);
		void GetMSeriesIdInfo(IdComp idc, out string val);
		void SystemRestart();
		void SystemShutdown();
		void SendSysMsg(int msg, ref sbyte args);
		string Export();
		bool IsExportComplete(string filepath);
		byte[] Read(string filepath, int start, int length, out int lengthReturned);
		void CloseExport(string filepath);
		ISimpleController GetController(int chanIndex);
	}

	public interface IAppServerMgrProxy2
	{
		bool IsLicenseValid(string licenseName, int majorVersion, int minorVersion, out object timeoutArray);
	}

	/// <summary>
	/// One client session of the AppService, per suite.
	/// </summary>
	public interface IAppServer : IDisposable
	{
		DateTime CreationTime { get; }
		string Machine { get; }
		string User { get; }
		string Suite { get; }
		string Guid { get; }
		DateTime LastRequestTime { get; }
		void SuspendConnection();
		bool IsSuspended { get; set; }
		void CloseController(object channelId);
		void CloseListener(object channelId);
		void CloseConnection();
		void GetChannelOwnerInfo(object channelId, out string machine, out string suite, out string user, out string app);
		/// <summary>
		/// CreateController and CreateListener report through isNewConnection, like
		/// IAppServerMgr.CreateAppServer. The other Create methods return only the new object.
		/// </summary>
		ISimpleController CreateController(string app, object channelId, out bool isNewConnection);
		IChanStatus CreateChanStatus(string app, object channelId);
		IConfigMgr CreateConfigMgr(string app);
		IAppServerLog CreateLog(string app);
		IMediaMgr CreateMediaMgr(string app);
		ISimpleController CreateListener(string app, string protocol, string controlPort, object channelId, out bool isNewConnection);
		IDVCapture CreateDVCapture(string app);
		IXfrQueue CreateXfrQueue(string app);
		IHostBrowser CreateHostBrowser(string app);
	}

	public interface IAppServer2
	{
		IChannelManager GetChannelManager();
		/// <summary>
		/// Returns a bool, so a caller can learn that the reservation was not granted.
		/// UnreservePermissionsDialogLock is its counterpart.
		/// </summary>
		bool ReservePermissionsDialogLock();
		void UnreservePermissionsDialogLock();
		bool IsChannelAccessAllowedForUser(int chanNum);
		string GetProtocolUser(int chanNum);
		void SetProtocolUser(int chanNum, string user);
		string GetProtocolPassword(int chanNum);
		void SetProtocolPassword(int chanNum, string password);
		string GetProtocolDomain(int chanNum);
		void SetProtocolDomain(int chanNum, string domain);
		/// <summary>
		/// Takes the same three strings that the per-channel protocol setters above take one at a
		/// time.
		/// </summary>
		bool IsValidProtocolUser(string user, string password, string domain);
	}

	/// <summary>
	/// Hands out the channel permissions of the AppService's channels.
	/// </summary>
	public interface IChannelManager
	{
		/// <summary>
		/// On the client side, ChannelManagerProxy forwards this call and wraps any non-null
		/// result; a null result stays null.
		/// </summary>
		IChannelPermissions GetChannelPermissions(int chanNum);
		string HostName { get; }
	}
}
