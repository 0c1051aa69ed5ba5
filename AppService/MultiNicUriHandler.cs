/*
 * Rewrites the host part of the channel URIs in an ObjRef while remoting marshals a server object.
 * The new host is the value of that object's ClientHostName property. Only ObjRefs that carry
 * channel info, belong to one of the listed object types and have a non-empty client host name are
 * changed. AppServerMgr and lease objects pass through as they are, and the disconnect and
 * unmarshal hooks do nothing.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;
using System.Net;

namespace IxmeZo.Mseries.AppServer
{
	public class MultiNicUriHandler : ITrackingHandler
	{
		private string hostName;

		public MultiNicUriHandler()
		{
			hostName = Dns.GetHostName();
		}

		//
		//	System.Runtime.Remoting.Services.ITrackingHandler methods.
		//
		public void DisconnectedObject(Object obj)
		{
		}
		
		public void UnmarshaledObject(Object obj, ObjRef or)
		{
		}

		//
		//	MarshaledObject method
		//
		public void MarshaledObject(Object obj, ObjRef or)
		{
			// With no channel info there are no URIs to rewrite.
			if (or.ChannelInfo == null)
				return;

			// These two types are marshaled through the same hook but keep their URIs unchanged.
			if (obj is AppServerMgr || obj is ILease)
				return;

			string	clientHostName = "";

			if (obj is AppServer)
				clientHostName = ((AppServer)obj).ClientHostName;
			else if (obj is ControlBroker)
				clientHostName = ((ControlBroker)obj).ClientHostName;
			else if (obj is IxmeZo.Mseries.Editor.Editor)
				clientHostName = ((IxmeZo.Mseries.Editor.Editor)obj).ClientHostName;
			else if (obj is IxmeZo.Mseries.ChanStatus.ChanStatus)
				clientHostName = ((IxmeZo.Mseries.ChanStatus.ChanStatus)obj).ClientHostName;
			else if (obj is IxmeZo.Mseries.ConfigMgr.ConfigMgr)
				clientHostName = ((IxmeZo.Mseries.ConfigMgr.ConfigMgr)obj).ClientHostName;
			else if (obj is IxmeZo.Mseries.AppServerLog.AppServerLog)
				clientHostName = ((IxmeZo.Mseries.AppServerLog.AppServerLog)obj).ClientHostName;
			else if (obj is IxmeZo.Mseries.MediaMgr.MediaMgr)
				clientHostName = ((IxmeZo.Mseries.MediaMgr.MediaMgr)obj).ClientHostName;
			else if (obj is IxmeZo.Mseries.DVCapture.DVCapture)
				clientHostName = ((IxmeZo.Mseries.DVCapture.DVCapture)obj).ClientHostName;
			else if (obj is IxmeZo.Mseries.TransferQueue.TransferQueueProxy)
				clientHostName = ((IxmeZo.Mseries.TransferQueue.TransferQueueProxy)obj).ClientHostName;

			// Types not listed above, and objects whose ClientHostName is null or empty, keep
			// their original URIs.
			if (String.IsNullOrEmpty(clientHostName))
				return;

			// ChannelData can hold entries other than ChannelDataStore, and only those are
			// rewritten. The loop goes by index so the array slot itself can be replaced.
			for (int j = or.ChannelInfo.ChannelData.GetLowerBound(0); j <= or.ChannelInfo.ChannelData.GetUpperBound(0); j++)
			{
				if (or.ChannelInfo.ChannelData[j] is ChannelDataStore)
				{
					foreach (string uri in ((ChannelDataStore)or.ChannelInfo.ChannelData[j]).ChannelUris)
					{
						// uri contains host name we have to convert
						int nStart = uri.IndexOf(@"//") + 2;
						string newUri = uri.Substring(0, nStart);
						newUri += clientHostName;
						nStart = uri.IndexOf(@":", nStart);
						newUri += uri.Substring(nStart, uri.Length - nStart);

						string[] uriArray = new string[1];
						uriArray[0] = newUri;
						// The entry is replaced by a new store that holds only the rewritten URI;
						// the existing store is not edited.
						or.ChannelInfo.ChannelData[j] = new ChannelDataStore(uriArray);
					}
				}
			}
		}
	}
}
