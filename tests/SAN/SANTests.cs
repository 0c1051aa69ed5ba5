using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using NUnit.Framework;
using IxmeZo.Mseries.Security;
using IxmeZo.Utility.SnfsCommonUtil;
using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.SANServerInterface;

namespace IxmeZo.SANTests
{
	/// <summary>
	/// The SAN configuration service's jobs, called through remoting on loopback with credentials in the
	/// CallContext slot "UserCredentials". The service runs in this process, in the output folder, on the
	/// stand-ins' test machine (san-test.conf) and sign-in accounts (signin-test.conf).
	/// </summary>
	[TestFixture]
	public class SANServiceTests
	{
		private const string Config = "<SANConfiguration Name=\"SAN1\" xmlns=\"http://www.vendor.example/SANcfg\"><Server Name=\"fsm1\" /></SANConfiguration>";
		private static int port;

		[OneTimeSetUp]
		public void StartService()
		{
			string dir = TestContext.CurrentContext.TestDirectory;
			Environment.CurrentDirectory = dir;
			// a registry of its own, new each run, that the stand-in tools share: not the one the other test project uses at the same time
			string registry = Path.Combine(dir, "registry");
			if (Directory.Exists(registry))
			{
				Directory.Delete(registry, true);
			}
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
			// the folder Utils.sanConfigFileDir takes first: the backup then lands here, not in /usr
			Directory.CreateDirectory(Utils.defaultFileDir);
			Environment.SetEnvironmentVariable("IXMEZO_SIGNIN_CONF", Path.Combine(dir, "signin-test.conf"));
			Environment.SetEnvironmentVariable("IXMEZO_SAN_CONF", Path.Combine(dir, "san-test.conf"));
			Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "tools") + ":" + Environment.GetEnvironmentVariable("PATH"));
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SnfsCommon.SnfsRegKey))
			{
				key.SetValue("InstallDir", Path.Combine(dir, "snfs"));
			}
			// the iSCSI bridge driver is installed: its parameters key, which GetISCSIHBAConfiguration reads, is there
			Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Services\gibr\Parameters").Close();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Program.Start(port);
		}

		[OneTimeTearDown]
		public void ForgetSnfs()
		{
			Registry.LocalMachine.DeleteSubKey(SnfsCommon.SnfsRegKey, false);
		}

		[TearDown]
		public void SignOut()
		{
			CallContext.FreeNamedDataSlot("UserCredentials");
		}

		private static T Get<T>(string uri)
		{
			return (T)Activator.GetObject(typeof(T), "tcp://127.0.0.1:" + port + "/" + uri);
		}

		private static void As(string user, string password)
		{
			CallContext.SetData("UserCredentials", new UserCredentials2(user, password, "", false));
		}

		[Test]
		public void GatewayGivesTheLockToTheFirstAdministratorAndNamesHimToTheNext()
		{
			IGateway gateway = Get<IGateway>("IGateway");
			bool isAuthenticated, isFirst;
			string name = "first";
			As("sanadmin", "adminpw");
			gateway.Release();
			Assert.IsTrue(gateway.Authorize(ref name, out isAuthenticated, out isFirst));
			Assert.IsTrue(isAuthenticated && isFirst);
			name = "second";
			As("sank2admin", "k2pw");
			Assert.IsFalse(gateway.Authorize(ref name, out isAuthenticated, out isFirst));
			Assert.IsTrue(isAuthenticated);
			Assert.IsFalse(isFirst);
			Assert.AreEqual("first", name);
			// only the holder releases the lock
			Assert.IsFalse(gateway.Release());
			CallContext.FreeNamedDataSlot("UserCredentials");
			Assert.IsFalse(gateway.Release());
			As("sanadmin", "adminpw");
			Assert.IsTrue(gateway.Release());
		}

		[Test]
		public void GatewayRenewsReleasesAndChecksLogin()
		{
			IGateway gateway = Get<IGateway>("IGateway");
			bool isAuthenticated, isFirst;
			string name = "holder";
			As("sanadmin", "adminpw");
			Assert.IsTrue(gateway.CheckLogin());
			Assert.GreaterOrEqual(TimeSpan.Parse(gateway.Renew(TimeSpan.FromSeconds(30))), TimeSpan.FromSeconds(29));
			Assert.IsTrue(gateway.Release());
			Assert.IsTrue(gateway.Authorize(ref name, out isAuthenticated, out isFirst));
			gateway.Release();
		}

		[Test]
		public void GatewayRefusesACallerInNeitherAdministratorRole()
		{
			IGateway gateway = Get<IGateway>("IGateway");
			bool isAuthenticated, isFirst;
			string name = "user";
			gateway.Release();
			As("sanuser", "userpw");
			Assert.IsFalse(gateway.Authorize(ref name, out isAuthenticated, out isFirst));
			Assert.IsFalse(isAuthenticated);
			Assert.IsFalse(gateway.CheckLogin());
		}

		[Test]
		public void SANConfigurationIsSavedWithItsBackupAndReadBack()
		{
			ISANServer san = Get<ISANServer>("ISANServer");
			string backup = Utils.sanConfigFileDir + @"\SANconfig.xml", read = null;
			File.Delete(@"V:\System\config\SANconfig.xml");
			File.Delete(backup);
			Assert.IsTrue(san.SaveSANConfigurationFile(Config));
			Assert.IsTrue(File.Exists(@"V:\System\config\SANconfig.xml"));
			Assert.IsTrue(File.Exists(backup));
			Assert.IsTrue(san.GetSANConfigurationFile(ref read));
			Assert.AreEqual(Config, read);
		}

		[Test]
		public void SchemaCheckLogsAndRefusesABadConfiguration()
		{
			StringWriter log = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(log);
			Trace.Listeners.Add(listener);
			Assert.IsFalse(Get<ISANServer>("ISANServer").SaveSANConfigurationFile("<SANConfig xmlns=\"http://www.vendor.example/SANcfg\" />"));
			Trace.Listeners.Remove(listener);
			StringAssert.Contains("Warning: The 'http://www.vendor.example/SANcfg:SANConfig' element is not declared.", log.ToString());
		}

		[Test]
		public void SoftwareConfigurationListsTheComponents()
		{
			string xml = null;
			Assert.IsTrue(Get<ISANServer>("ISANServer").GetSoftwareConfiguration(ref xml));
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			Assert.AreEqual(7, doc.DocumentElement.ChildNodes.Count);
			Assert.AreEqual(SoftwareDescription.OS, ((XmlElement)doc.DocumentElement.FirstChild).GetAttribute("Label"));
		}

		[Test]
		public void ServerRolesAreSavedAndRemovedInTheRegistry()
		{
			ISANServer san = Get<ISANServer>("ISANServer");
			Assert.IsTrue(san.SaveRoleConfiguration(true, false, true, false, false));
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SANServer.rolesRegKey))
			{
				Assert.AreEqual("DbServer", key.GetValue("1"));
				Assert.AreEqual("iSCSIBridge", key.GetValue("2"));
			}
			Assert.IsTrue(san.RemoveRoleConfiguration());
			Assert.IsNull(Registry.LocalMachine.OpenSubKey(SANServer.rolesRegKey));
		}

		[Test]
		public void BridgeRoleComesFromTheSavedRolesAndGoesWithThePurge()
		{
			ISANServer san = Get<ISANServer>("ISANServer");
			IBridge bridge = Get<IBridge>("IBridge");
			Assert.IsTrue(san.SaveRoleConfiguration(false, false, true, false, false));
			Assert.IsTrue(bridge.IsISCSIBridge());
			Assert.IsTrue(((IPurge)san).Purge());
			Assert.IsFalse(bridge.IsISCSIBridge());
		}

		[Test]
		public void ISCSIHBAConfigurationIsSetReadBackAndRemoved()
		{
			IBridge bridge = Get<IBridge>("IBridge");
			string xml = null;
			Assert.IsTrue(bridge.SetISCSIHBAConfiguration("Port01", "10.9.9.9", "255.255.0.0"));
			Assert.IsTrue(bridge.GetISCSIHBAConfiguration(ref xml));
			StringAssert.Contains("MACAddress=\"port01\" IPAddress=\"10.9.9.9\" SubnetMask=\"255.255.0.0\"", xml);
			Assert.IsTrue(bridge.RemoveISCSIHBAConfiguration("Port01"));
			Assert.IsTrue(bridge.GetISCSIHBAConfiguration(ref xml));
			StringAssert.Contains("IPAddress=\"10.1.1.5\" SubnetMask=\"255.255.255.0\"", xml);
			// a port with no address of its own has none
			StringAssert.Contains("MACAddress=\"port02\" IPAddress=\"\" SubnetMask=\"255.255.255.0\"", xml);
		}

		[Test]
		public void ISCSIHBAConfigurationListsMorePortsThanAPipeHolds()
		{
			// GetHBAInfo prints a line for each of 1000 ports, more than a pipe holds
			string dir = TestContext.CurrentContext.TestDirectory, conf = Path.Combine(dir, "san-many-ports.conf"), xml = null;
			using (StreamWriter writer = new StreamWriter(conf))
			{
				for (int i = 0; i < 1000; i++)
				{
					writer.WriteLine("hba\tPort{0:0000}\t10.3.{1}.{2}\t255.255.0.0", i + 100, i / 250, i % 250);
				}
			}
			Environment.SetEnvironmentVariable("IXMEZO_SAN_CONF", conf);
			bool read = false;
			Thread call = new Thread(() => read = Get<IBridge>("IBridge").GetISCSIHBAConfiguration(ref xml));
			call.IsBackground = true;
			try
			{
				call.Start();
				Assert.IsTrue(call.Join(60000) && read);
			}
			finally
			{
				Environment.SetEnvironmentVariable("IXMEZO_SAN_CONF", Path.Combine(dir, "san-test.conf"));
			}
			StringAssert.Contains("MACAddress=\"port1099\" IPAddress=\"10.3.3.249\"", xml);
		}

		[Test]
		public void PersistentTargetNameIsWritten()
		{
			Assert.IsTrue(Get<IBridge>("IBridge").WritePersistentTargetName(Utils.primaryTargetName));
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\gibr\Parameters"))
			{
				Assert.AreEqual(Utils.primaryTargetName, key.GetValue("TargetName"));
			}
		}

		[Test]
		public void MediaDrivesAreEnumeratedAndConfiguredByTheTools()
		{
			IBridge bridge = Get<IBridge>("IBridge");
			ArrayList exposed = new ArrayList(), unexposed = new ArrayList();
			int added, removed;
			Assert.IsTrue(((IPurge)bridge).Purge());
			Assert.IsTrue(bridge.SetFSConfigurationFile("[Global]\n"));
			Assert.IsTrue(bridge.EnumerateiSCSIMediaDrives(ref exposed, ref unexposed));
			CollectionAssert.IsEmpty(exposed);
			CollectionAssert.AreEqual(new string[] { "Media1", "Media2" }, unexposed);
			Assert.IsTrue(bridge.ConfigureiSCSIMediaDrives(out added, out removed));
			Assert.AreEqual(2, added);
			Assert.AreEqual(0, removed);
		}

		[Test]
		public void BridgePurgeDeletesTheSANConfigKey()
		{
			IBridge bridge = Get<IBridge>("IBridge");
			string xml = null;
			Assert.IsTrue(bridge.GetISCSIHBAConfiguration(ref xml));
			Assert.IsTrue(((IPurge)bridge).Purge());
			Assert.IsNull(Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo\SANConfig"));
		}

		[Test]
		public void ToeBandwidthWithTheLicenceRefused()
		{
			int bandwidth;
			Assert.IsFalse(Get<IBridge>("IBridge").GetToeBandwidth(out bandwidth));
			Assert.AreEqual(100, bandwidth);
		}

		[Test]
		public void DbServerAnswersAsItsCodeSays()
		{
			IDbServer db = Get<IDbServer>("IDbServer");
			bool installed = true, inUse = true, enabled = false;
			string version = null;
			Assert.IsFalse(db.IsDbServer());
			Assert.IsFalse(db.GetDbConfiguration(ref installed, ref version));
			Assert.IsFalse(db.BackupMediaDatabase("media.bak"));
			Assert.IsFalse(db.RestoreMediaDatabaseBackup("media.bak"));
			Assert.IsTrue(db.ValidateDatabaseConfiguration());
			Assert.IsFalse(db.GetDatabaseUsage(out inUse));
			Assert.IsFalse(inUse);
			Assert.IsFalse(db.ClearMediaDatabase());
			Assert.IsFalse(((IServerRoleState)db).Enable());
			Assert.IsFalse(((IServerRoleState)db).Disable());
			Assert.IsTrue(((IServerRoleState)db).IsEnabled(ref enabled));
			Assert.IsTrue(enabled);
		}

		[Test]
		public void FailoverMonitorTakesTheServiceOfflineAndBringsItOnline()
		{
			IDeviceState monitor = Get<IDeviceState>("IFailoverMonitor");
			Assert.IsTrue(monitor.BringOnline());
			Assert.IsTrue(monitor.IsOnline());
			Assert.IsTrue(monitor.TakeOffline());
			Assert.IsFalse(monitor.IsOnline());
			Assert.IsTrue(((IFailoverMonitor)monitor).SetStartupMode("Automatic"));
		}

		[Test]
		public void FailoverMonitorSettingsAreStoredAndPurged()
		{
			IFailoverMonitor monitor = Get<IFailoverMonitor>("IFailoverMonitor");
			Assert.IsTrue(monitor.SetSwitchAddress("10.0.0.1"));
			Assert.IsTrue(monitor.SetRedundantName("fsm2"));
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo Group\MAN"))
			{
				Assert.AreEqual("10.0.0.1", key.GetValue("EthernetSwitchIPAddress"));
				Assert.AreEqual("fsm2", key.GetValue("RedundantFSM"));
			}
			Assert.IsTrue(((IPurge)monitor).Purge());
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo Group\MAN"))
			{
				Assert.IsNull(key.GetValue("EthernetSwitchIPAddress"));
				Assert.IsNull(key.GetValue("RedundantFSM"));
			}
		}
	}
}
