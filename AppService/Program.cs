/*
 * Reads the service port and timeout from ChannelSettings, registers a TCP remoting channel with
 * binary formatters on that port, and publishes one AppServerMgr instance under the URI
 * "IAppServerMgr". The main thread then blocks forever while remoting serves calls on its own
 * threads.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Services;
using System.Runtime.Serialization.Formatters;
using System.Threading;

using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// The AppService: publishes one AppServerMgr at tcp://host:port/IAppServerMgr and runs until it
	/// is stopped.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			int port;
			int timeout;
			ChannelSettings.GetAppServiceChannelSettings("IxmeZo AppService", out port, out timeout);

			IDictionary properties = new Hashtable();
			properties["name"] = "AppService";
			properties["port"] = port;
			// The setting is in seconds and the channel property is in milliseconds, so 30 becomes
			// 30000.
			properties["timeout"] = timeout * 1000;
			BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
			// The Full filter level lets clients pass object references and other types that the
			// Low level rejects during deserialization.
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
			ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider), false);

			// Registered before Marshal so that the tracking handler is notified when the manager
			// is marshaled.
			TrackingServices.RegisterTrackingHandler(new MultiNicUriHandler());
			RemotingServices.Marshal(new AppServerMgr(), "IAppServerMgr");

			Console.WriteLine("IxmeZo AppService listening on port " + port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
