/*
 * Acts as a session's transfer queue, forwarding each IXfrQueue and IXfrQueue2 call to the
 * manager's shared engine. The engine is read from AppServerMgr on every call rather than cached,
 * so after ReconnectRemoteTransferQueue the calls reach the new engine. The IXfrQueue2 calls cast
 * that engine on each use.
 */
using System;

using IxmeZo.Mseries.Security;
using IxmeZo.Mseries.TransferQueue;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// The session's transfer queue, the server side of TransferPassThruProxy: passes every call to
	/// the AppServerMgr's transfer queue engine, and hands out its plug-in manager as a
	/// PluginManagerPassThru.
	/// </summary>
	public class TransferPassThru : IXfrQueue, IXfrQueue2
	{
		/// <summary>
		/// Source of the shared engine on every call.
		/// </summary>
		private AppServerMgr appServerMgr;
		/// <summary>
		/// This session's credentials, used only for the plug-in manager wrapper.
		/// </summary>
		private UserCredentials2 userCredentials;

		public TransferPassThru(AppServerMgr appServerMgr, UserCredentials2 userCredentials)
		{
			this.appServerMgr = appServerMgr;
			this.userCredentials = userCredentials;
		}

		private IXfrQueue Queue { get { return appServerMgr.TransferQueue; } }
		/// <summary>
		/// The cast throws InvalidCastException if the engine doesn't implement IXfrQueue2.
		/// </summary>
		private IXfrQueue2 Queue2 { get { return (IXfrQueue2)appServerMgr.TransferQueue; } }

		/// <summary>
		/// The engine is a server of its own, which AppServerMgr reconnects with
		/// ReconnectRemoteTransferQueue.
		/// </summary>
		public IPluginManager GetPluginMgrInterface()
		{
			// A new wrapper on each call, carrying this session's credentials.
			PluginManagerPassThru pluginManager = new PluginManagerPassThru(appServerMgr, true);
			pluginManager.UserCredentials = userCredentials;
			return pluginManager;
		}

		/// <summary>
		/// The token comes from the engine and is the key for the remove, abort, query and progress
		/// calls.
		/// </summary>
		public void AddXfrItem(string srcUml, string destUml, string type, out int token) { Queue.AddXfrItem(srcUml, destUml, type, out token); }
		public void RemoveXfrItem(int token) { Queue.RemoveXfrItem(token); }
		public void AbortXfrItem(int token) { Queue.AbortXfrItem(token); }
		public void EnumerateXfrItems(out string xmlData, out int count) { Queue.EnumerateXfrItems(out xmlData, out count); }
		public void GetXfrItemXml(int token, out string xmlData) { Queue.GetXfrItemXml(token, out xmlData); }
		public void GetAssetXml(string uri, out string xmlData) { Queue.GetAssetXml(uri, out xmlData); }
		public void GetThumbnailImage(string uri, out object thumnailImage) { Queue.GetThumbnailImage(uri, out thumnailImage); }
		public void GetXfrItemProperty(int token, string properties, out object data) { Queue.GetXfrItemProperty(token, properties, out data); }
		public object XfrImmediate(string srcUml, string destUml) { return Queue.XfrImmediate(srcUml, destUml); }
		/// <summary>
		/// The security token and process id are passed through unchanged.
		/// </summary>
		public void AddXfrItemEx(string srcUml, string destUml, string type, int securityToken, int processId, out int token) { Queue.AddXfrItemEx(srcUml, destUml, type, securityToken, processId, out token); }
		public object XfrImmediateEx(string srcUml, string destUml, int securityToken, int processId) { return Queue.XfrImmediateEx(srcUml, destUml, securityToken, processId); }

		/// <summary>
		/// These calls carry their own account arguments; the session's credentials are not added
		/// here.
		/// </summary>
		public void AddXfrItemEx2(string srcUml, string destUml, string type, string username, string password, string domain, out int token) { Queue2.AddXfrItemEx2(srcUml, destUml, type, username, password, domain, out token); }
		public void XfrImmediateEx2(string srcUml, string destUml, string username, string password, string domain, out int token) { Queue2.XfrImmediateEx2(srcUml, destUml, username, password, domain, out token); }
		public void SetUserCredentials(string user, string password, string domain, bool encrypted) { Queue2.SetUserCredentials(user, password, domain, encrypted); }

		public void GetProgressInfo(int token, out int nXfrState, out int hrInternal, out ulong nTotalBytes, out ulong nCurBytes,
			out ulong nTotalFields, out ulong nCurFields, out int nAveRate, out int nLastRate)
		{
			// Every progress value comes straight from the engine for the given token.
			Queue2.GetProgressInfo(token, out nXfrState, out hrInternal, out nTotalBytes, out nCurBytes, out nTotalFields, out nCurFields, out nAveRate, out nLastRate);
		}

		/// <summary>
		/// The engine is the AppServerMgr's, and stays.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
