/*
 * Declares a COM interface for a transfer queue: callers set a host and credentials, manage a
 * connection, then add, abort, remove and query items identified by an integer token, and fetch
 * XML, thumbnails or properties by token or URI.
 */
using System;
using System.Runtime.InteropServices;
namespace IxmeZo.Mseries.TransferQueue
{
	[Guid("0213818C-EC47-4603-9621-0BCDE1DB3172")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IXfrQueueProxy
	{
		void SetHost(string host);

		void SetUserCredentials(string user, string password, string domain, bool encrypted);

		bool IsConnected();

		bool Connect();

		bool ReConnect();

		bool Disconnect();

		void AddXfrItem(string srcUml, string destUml, string type, out int token);

		void RemoveXfrItem(int token);

		void AbortXfrItem(int token);

		/// <summary>
		/// The out strings are marshaled as COM BSTRs.
		/// </summary>
		void EnumerateXfrItems([MarshalAs(UnmanagedType.BStr)] out string xmlData, out int count);

		void GetXfrItemXml(int token, [MarshalAs(UnmanagedType.BStr)] out string xmlData);

		void GetAssetXml(string uri, [MarshalAs(UnmanagedType.BStr)] out string xmlData);

		void GetThumbnailImage(string uri, out object thumnailImage);

		void GetXfrItemProperty(int token, string properties, out object data);

		object XfrImmediate(string srcUml, string destUml);

		IPluginManager GetPluginMgrInterface();

		void AddXfrItemEx(string srcUml, string destUml, string type, int securityToken, int processId, out int token);

		object XfrImmediateEx(string srcUml, string destUml, int securityToken, int processId);
	}
}
