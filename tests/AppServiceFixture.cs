using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using NUnit.Framework;
using IxmeZo.Mseries.AppServer;

namespace IxmeZo.Tests
{
	/// <summary>
	/// Starts the AppService in this process, as its program does, once for all tests, on a free
	/// port set where the service and the client read it; the tests reach it through the client
	/// library over loopback remoting.
	/// </summary>
	[SetUpFixture]
	public class AppServiceFixture
	{
		public const string User = "TESTDOM\\tester";
		public const string Password = "secret";
		private const string SettingsKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\IxmeZo Group\\IxmeZo AppService";

		[OneTimeSetUp]
		public void StartAppService()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Registry.SetValue(SettingsKey, "Port", port);

			Thread service = new Thread(() => Program.Main(new string[0]));
			service.IsBackground = true;
			service.Start();
			for (int i = 0; i < 50 && !Connect().IsConnected(); i++)
			{
				Thread.Sleep(200);
			}
		}

		[OneTimeTearDown]
		public void RemoveSetting()
		{
			Registry.LocalMachine.DeleteSubKey("SOFTWARE\\IxmeZo Group\\IxmeZo AppService", false);
		}

		/// <summary>
		/// A client connected to the AppService on this machine, signed in as the test account.
		/// </summary>
		public static AppServerMgrProxy Connect(string user = User, string password = Password)
		{
			AppServerMgrProxy proxy = new AppServerMgrProxy();
			proxy.SetHost("localhost");
			proxy.SetUserCredentials(user, password, "", false);
			proxy.Connect();
			return proxy;
		}
	}
}
