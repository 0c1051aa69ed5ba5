/*
 * Starts the SAN configuration service. Start chooses a port, registers a TCP remoting channel
 * named "SANService" with binary formatters, and registers five well-known singleton types, one
 * for each service URI. Main calls Start with 0, so the port comes from the registry or the
 * default, and then blocks forever while remoting serves the calls.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Microsoft.Win32;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANServerInterface
{
	/// <summary>
	/// The SAN configuration service: publishes Gateway, SANServer, Bridge, DbServer and FailoverMonitor
	/// at tcp://host:port/IGateway, /ISANServer, /IBridge, /IDbServer, /IFailoverMonitor and runs until it
	/// is stopped.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Also names the registry subkey that holds the Port value.
		/// </summary>
		public const string ServiceName = "IxmeZo SANConfig";

		public static void Main(string[] args)
		{
			int port = Start(0);
			Console.WriteLine("IxmeZo SAN configuration service listening on port " + port);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>Registers the channel on port (0: the value Port under HKLM\SOFTWARE\IxmeZo Group\ServiceName, else Utils.defaultTCPPort) and publishes the objects.</summary>
		public static int Start(int port)
		{
			// 0 means look up the configured port; any other value is used as given.
			if (port == 0)
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IxmeZo Group\" + ServiceName))
				{
					// A missing key or value falls back to the default. Convert.ToInt32 accepts
					// the value stored as a number or as a numeric string, and any other string
					// throws FormatException.
					port = Convert.ToInt32(key == null ? Utils.defaultTCPPort : key.GetValue("Port", Utils.defaultTCPPort));
				}
			}

			IDictionary properties = new Hashtable();
			properties["name"] = "SANService";
			properties["port"] = port;
			BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
			// The channel name is fixed, so a second Start in the same process fails when
			// registering a duplicate channel name.
			ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider), false);

			// In Singleton mode each type gets one instance, made on the first call to its URI and
			// shared by all clients.
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(Gateway), "IGateway", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(SANServer), "ISANServer", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(Bridge), "IBridge", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(DbServer), "IDbServer", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(FailoverMonitor), "IFailoverMonitor", WellKnownObjectMode.Singleton);
			// Returns the port actually used, for the caller to report.
			return port;
		}
	}
}
