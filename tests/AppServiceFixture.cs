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
	/// Starts the AppService, as its program does, in an application domain of its own, once for
	/// all tests, on a free port set where the service and the client read it; the tests reach it
	/// through the client library over loopback remoting. InService runs a lambda that captures
	/// nothing in the service's domain, to set or read the stand-ins' state there.
	/// </summary>
	[SetUpFixture]
	public class AppServiceFixture
	{
		public const string User = "TESTDOM\\tester";
		public const string Password = "secret";
		private static AppDomain serviceDomain;

		[OneTimeSetUp]
		public void StartAppService()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\IxmeZo Group\\IxmeZo AppService"))
			{
				key.SetValue("Port", port);
				key.Flush();
			}

			serviceDomain = AppDomain.CreateDomain("AppService", null, AppDomain.CurrentDomain.SetupInformation);
			serviceDomain.DoCallBack(StartInThisDomain);
			for (int i = 0; i < 50 && !Connect().IsConnected(); i++)
			{
				Thread.Sleep(200);
			}
		}

		private static void StartInThisDomain()
		{
			Thread service = new Thread(() => Program.Main(new string[0]));
			service.IsBackground = true;
			service.Start();
		}

		public static object InService(Func<object> call)
		{
			serviceDomain.SetData("call", call);
			serviceDomain.DoCallBack(CallInThisDomain);
			return serviceDomain.GetData("result");
		}

		public static void InService(Action call)
		{
			serviceDomain.DoCallBack(new CrossAppDomainDelegate(call));
		}

		private static void CallInThisDomain()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			domain.SetData("result", ((Func<object>)domain.GetData("call"))());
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
