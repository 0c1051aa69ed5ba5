using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;

namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// Interface for Remote Worker Object that will operate on a remote machine
	/// </summary>
	public interface IMediaMgrRemote
	{
		IMediaMgr GetRemoteMediaMgr(string server);
		void Disconnect(string server);
		void Fail(string server);
		/// <summary>
		/// Each editor passed to RegisterEditor should be paired with a RevokeEditor call using the
		/// same object.
		/// </summary>
		void RegisterEditor(IDisposable editorObj);
		void RevokeEditor(IDisposable editorObj);
	}
}
