/*
 * Integration tests for the transfer queue, its plugin manager, the pass-through proxies and the
 * host browser. Every test except the pass-through one reaches them through a session on the
 * XfrSuite suite. Engine state is read back inside the service through static members of
 * XfrQueueClass, and tests that query plugins first register MXF plugin data there with
 * RegisterMxf. State keeps only the state from GetProgressInfo, so token states can be compared
 * with the XfrQueueClass constants.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Xml.Linq;
using Microsoft.Win32;
using NUnit.Framework;
using Interop.TransferQueueSrv;
using IxmeZo.Mseries.AppServer;
using IxmeZo.Mseries.Security;
using IxmeZo.Mseries.TransferQueue;

namespace IxmeZo.Tests
{
	[TestFixture]
	public class TransferTests
	{
		/// <summary>
		/// The plugin descriptor passed to every plugin query; GetUmlFileType is also expected to
		/// return it for .mxf files.
		/// </summary>
		private const string Mxf = "attrName=MXF;attrVersion=1";

		private static IAppServer Session()
		{
			bool isNew;
			return AppServiceFixture.Connect().CreateAppServer("XfrSuite", "Tests", out isNew);
		}

		private static void RegisterMxf()
		{
			// Registers the descriptor with the values the later assertions read back: source
			// extension mxf, destination description WAV audio, config module MxfConfig.dll and
			// asset type clip.
			AppServiceFixture.InService(() => PluginManagerClass.RegisterPlugin(Mxf, new[] { "mxf" }, new[] { "MXF file" }, new[] { "wav" }, new[] { "WAV audio" },
				"MxfConfig.dll", new[] { "clip" }, new[] { "DV25" }));
		}

		private static string[] EngineCredentials()
		{
			// Reads the user, password and domain the engine holds, in that order, inside the
			// service.
			return (string[])AppServiceFixture.InService(() => new[] { XfrQueueClass.CredentialsUser, XfrQueueClass.CredentialsPassword, XfrQueueClass.CredentialsDomain });
		}

		private static int State(IXfrQueue queue, int token)
		{
			int state, hr, aveRate, lastRate;
			ulong totalBytes, curBytes, totalFields, curFields;
			((IXfrQueue2)queue).GetProgressInfo(token, out state, out hr, out totalBytes, out curBytes, out totalFields, out curFields, out aveRate, out lastRate);
			return state;
		}

		[Test]
		public void QueueItemsAreAddedListedReadAbortedAndRemoved()
		{
			IXfrQueue queue = Session().CreateXfrQueue("Tests");
			int t1, t2, t3;
			// One item is added through each of the three add methods; only the AddXfrItemEx2 item
			// carries the user ops.
			queue.AddXfrItem("file:///clips/a.mxf", "uml://C1/a", "copy", out t1);
			queue.AddXfrItemEx("file:///clips/b.mxf", "uml://C1/b", "move", 0, 42, out t2);
			((IXfrQueue2)queue).AddXfrItemEx2("file:///clips/c.mxf", "uml://C1/c", "copy", "ops", "pw", "", out t3);

			string xml;
			int count;
			queue.EnumerateXfrItems(out xml, out count);
			XElement[] items = XElement.Parse(xml).Elements("XfrItem").ToArray();
			Assert.AreEqual(count, items.Length);
			// Only a subset is checked, so items already in the queue do not fail the test.
			CollectionAssert.IsSubsetOf(new[] { t1, t2, t3 }, items.Select(i => (int)i.Attribute("token")));

			queue.GetXfrItemXml(t1, out xml);
			Assert.AreEqual("uml://C1/a", (string)XElement.Parse(xml).Attribute("destUml"));
			object data;
			// Several property names joined with semicolons return an object array in the same
			// order.
			queue.GetXfrItemProperty(t3, "user;type", out data);
			CollectionAssert.AreEqual(new object[] { "ops", "copy" }, (object[])data);

			// The aborted item reports StateAborted and the removed one StateNone, while the
			// untouched t3 stays queued. Removing t1 a second time throws ArgumentException.
			queue.AbortXfrItem(t2);
			Assert.AreEqual(XfrQueueClass.StateAborted, State(queue, t2));
			queue.RemoveXfrItem(t1);
			Assert.AreEqual(XfrQueueClass.StateNone, State(queue, t1));
			Assert.AreEqual(XfrQueueClass.StateQueued, State(queue, t3));
			Assert.Throws<ArgumentException>(() => queue.RemoveXfrItem(t1));
		}

		[Test]
		public void QueueProxyOfTheRemoteQueueCanBeMarshaledWithALeaseOfItsOwn()
		{
			MarshalByRefObject queue = (MarshalByRefObject)Session().CreateXfrQueue("Tests");
			// Marshaling the object here gives it a lease of its own with a five-minute initial
			// time. Disconnect unpublishes it afterwards.
			RemotingServices.Marshal(queue);
			Assert.AreEqual(TimeSpan.FromMinutes(5), ((ILease)queue.GetLifetimeService()).InitialLeaseTime);
			RemotingServices.Disconnect(queue);
		}

		[Test]
		public void XfrImmediateIsRefusedByTheProxyAndXfrImmediateEx2Queues()
		{
			IXfrQueue queue = Session().CreateXfrQueue("Tests");
			// XfrImmediate must throw a plain Exception with exactly this message, while
			// XfrImmediateEx2 queues the item and returns a token.
			Assert.AreEqual("Not implemented.", Assert.Throws<Exception>(() => queue.XfrImmediate("file:///clips/d.mxf", "uml://C2/d")).Message);
			int token;
			((IXfrQueue2)queue).XfrImmediateEx2("file:///clips/d.mxf", "uml://C2/d", "ops", "pw", "", out token);
			Assert.AreEqual(XfrQueueClass.StateQueued, State(queue, token));
		}

		[Test]
		public void CredentialsReachTheEngineDecryptedAndABadCallKeepsThem()
		{
			IXfrQueue queue = Session().CreateXfrQueue("Tests");
			// Before any SetUserCredentials call, the engine is expected to hold these three
			// values.
			Assert.AreEqual(new[] { "tester", "secret", "TESTDOM" },
				EngineCredentials());

			// The credentials are encrypted in the test and passed with true, and the engine must
			// end up with the clear values.
			UserCredentials2 encrypted = new UserCredentials2("ops", "pw2", "OPSDOM", false);
			Assert.AreNotEqual("pw2", encrypted.Password);
			((IXfrQueue2)queue).SetUserCredentials(encrypted.User, encrypted.Password, encrypted.Domain, true);
			Assert.AreEqual(new[] { "ops", "pw2", "OPSDOM" },
				EngineCredentials());
			int token;
			object user;
			queue.AddXfrItem("file:///clips/e.mxf", "uml://C1/e", "copy", out token);
			// Items added afterwards carry the new user.
			queue.GetXfrItemProperty(token, "user", out user);
			Assert.AreEqual("ops", user);

			// An empty password is refused, and the engine keeps the earlier password.
			Assert.Throws<ArgumentException>(() => ((IXfrQueue2)queue).SetUserCredentials(encrypted.User, "", encrypted.Domain, true));
			Assert.AreEqual("pw2", EngineCredentials()[1]);
		}

		[Test]
		public void PluginManagerAnswersFromTheEnginesPlugins()
		{
			RegisterMxf();
			IPluginManager plugins = Session().CreateXfrQueue("Tests").GetPluginMgrInterface();
			object descs, extensions, descriptions;
			plugins.EnumeratePlugins(out descs);
			CollectionAssert.Contains((string[])descs, Mxf);
			plugins.QuerySrcFileTypes(Mxf, out extensions, out descriptions);
			CollectionAssert.AreEqual(new[] { "mxf" }, (string[])extensions);
			plugins.QueryDstFileTypes(Mxf, out extensions, out descriptions);
			CollectionAssert.AreEqual(new[] { "WAV audio" }, (string[])descriptions);

			int requires, asset, compression;
			string module, umlType;
			plugins.RequiresConfiguration(Mxf, out requires);
			plugins.GetConfigModule(Mxf, out module);
			// The upper-case .MXF extension must still resolve to the registered descriptor.
			plugins.GetUmlFileType("/clips/news.MXF", out umlType);
			plugins.AssetTypeSupported(Mxf, "clip", out asset);
			plugins.CompressionFormatSupported(Mxf, "MPEG2", out compression);
			// The support queries return ints: clip is supported (1) and MPEG2 is not (0).
			Assert.AreEqual(new object[] { 1, "MxfConfig.dll", Mxf, 1, 0 }, new object[] { requires, module, umlType, asset, compression });
		}

		[Test]
		public void PluginManagerRetriesOnANewEngineAfterAFailedCall()
		{
			RegisterMxf();
			IPluginManager plugins = Session().CreateXfrQueue("Tests").GetPluginMgrInterface();
			// Even after the engine is disconnected inside the service, the next plugin query must
			// still answer 1.
			AppServiceFixture.InService(() => XfrQueueClass.Disconnect());
			int supported;
			plugins.AssetTypeSupported(Mxf, "clip", out supported);
			Assert.AreEqual(1, supported);
		}

		[Test]
		public void PassThruProxiesForwardToTheRemoteQueueAndPluginManager()
		{
			RegisterMxf();
			bool isNew;
			// The port is read from the registry, falling back to 0 when the value is missing.
			// IAppServerMgr is then reached over .NET remoting TCP instead of through
			// AppServerMgrProxy.
			object port = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\IxmeZo Group\\IxmeZo AppService", "Port", 0);
			IAppServerMgr appServerMgr = (IAppServerMgr)RemotingServices.Connect(typeof(IAppServerMgr), "tcp://localhost:" + port + "/IAppServerMgr");
			IAppServer server = appServerMgr.CreateAppServer("localhost", "PassThruSuite", "localhost", "tester", out isNew);
			IXfrQueue serverQueue = server.CreateXfrQueue("Tests");

			TransferPassThruProxy queue = new TransferPassThruProxy(60, serverQueue, null);
			int token;
			object srcUml;
			// The srcUml read back through the pass-through proxy must be the source given to
			// AddXfrItem on it.
			queue.AddXfrItem("file:///clips/f.mxf", "uml://C3/f", "copy", out token);
			queue.GetXfrItemProperty(token, "srcUml", out srcUml);
			Assert.AreEqual("file:///clips/f.mxf", srcUml);

			PluginManagerPassThruProxy plugins = new PluginManagerPassThruProxy(60, serverQueue.GetPluginMgrInterface());
			string umlType;
			// The plugin pass-through must give the same file-type answer as the remote plugin
			// manager.
			plugins.GetUmlFileType("news.mxf", out umlType);
			Assert.AreEqual(Mxf, umlType);
		}

		[Test]
		public void HostBrowserWorksOnThisMachinesFiles()
		{
			// A unique root under the temp folder keeps runs apart.
			string root = Path.Combine(Path.GetTempPath(), "IxmeZoHostBrowser-" + Guid.NewGuid().ToString("N"));
			IHostBrowser browser = Session().CreateHostBrowser("Tests");
			CollectionAssert.Contains((string[])browser.GetDrives(), "/");
			Assert.AreEqual("/", browser.GetDriveProperty("/", "name"));
			browser.CreateDirectory(Path.Combine(root, "in"));
			Assert.IsTrue(browser.StreamWrite(Path.Combine(root, "in", "a.wav"), new byte[] { 1, 2, 3 }));
			// RenameFile takes only the new file name, while MoveDirectory takes a full
			// destination path.
			browser.RenameFile(Path.Combine(root, "in", "a.wav"), "b.wav");
			browser.MoveDirectory(Path.Combine(root, "in"), Path.Combine(root, "out"));
			CollectionAssert.AreEqual(new[] { "out" }, (string[])browser.GetDirectories(root));
			// The filter holds several patterns separated by semicolons.
			CollectionAssert.AreEqual(new[] { "b.wav" }, (string[])browser.GetFiles(Path.Combine(root, "out"), "*.wav;*.mxf"));
			// The size property comes back as a long.
			Assert.AreEqual(3L, browser.GetFileProperty(Path.Combine(root, "out", "b.wav"), "size"));
			Assert.AreEqual("out", browser.GetDirectoryProperty(Path.Combine(root, "out"), "name"));
			byte[] buf;
			Assert.IsTrue(browser.StreamRead(Path.Combine(root, "out", "b.wav"), out buf));
			CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, buf);
			// The file, the subdirectory and the root are deleted in that order, innermost first.
			browser.DeleteFile(Path.Combine(root, "out", "b.wav"));
			browser.DeleteDirectory(Path.Combine(root, "out"));
			browser.DeleteDirectory(root);
			Assert.IsFalse(browser.DirectoryExists(root));
		}

		[Test]
		public void FtpTransferIsATokenWhoseStateFtpStatusReports()
		{
			IHostBrowser browser = Session().CreateHostBrowser("Tests");
			// FtpDownload returns a token at once, and that token's state starts as Pending.
			int token = browser.FtpDownload("ftp://media/clip.mxf", "file:///clips/clip.mxf", "", "ops", "pw", "", false);
			int state, rate, percent;
			uint err;
			browser.FtpStatus(token, out state, out err, out rate, out percent);
			Assert.AreEqual(FtpState.Pending, (FtpState)state);
			browser.FtpAbort(token);
			browser.FtpStatus(token, out state, out err, out rate, out percent);
			Assert.AreEqual(FtpState.Aborted, (FtpState)state);
			// A token that was never issued reports Unknown instead of throwing.
			browser.FtpStatus(token + 1000, out state, out err, out rate, out percent);
			Assert.AreEqual(FtpState.Unknown, (FtpState)state);
			// ConnectDrive is expected to return false for Z:.
			Assert.IsFalse(browser.ConnectDrive("Z:", "ops", "pw", "", false));
		}
	}
}
