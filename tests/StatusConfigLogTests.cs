/*
 * Integration tests that open sessions on the running app service through AppServiceFixture and
 * exercise channel status, configuration, the server log, DV capture and the diagnostic export.
 * Each test gets a session on its own suite name through Session. Engine-side state is checked
 * through the returned interfaces or by running code inside the service with
 * AppServiceFixture.InService. Tests that change the registry inside the service undo the change
 * in a finally block, so later tests see the machine as it was. Log reads return an XML string,
 * which Texts flattens into message texts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using NUnit.Framework;
using IxmeZo.Mseries.AppServer;
using IxmeZo.Mseries.AppServerLog;
using IxmeZo.Mseries.ChanStatus;
using IxmeZo.Mseries.ConfigMgr;
using IxmeZo.Mseries.Control;
using IxmeZo.Mseries.DVCapture;
using DVCaptureClass = Interop.IEEE1394Srv.DVCaptureClass;
using Interop.statussvr;

namespace IxmeZo.Tests
{
	[TestFixture]
	public class StatusConfigLogTests
	{
		/// <summary>
		/// Connects and returns the app server for the given suite under the client name Tests. The
		/// isNew flag is ignored, so reusing an existing suite is fine.
		/// </summary>
		private static IAppServer Session(string suite)
		{
			bool isNew;
			return AppServiceFixture.Connect().CreateAppServer(suite, "Tests", out isNew);
		}

		/// <summary>
		/// messages is an XML string with one child element per message; the element text values
		/// are returned in document order.
		/// </summary>
		private static string[] Texts(object messages)
		{
			return XElement.Parse((string)messages).Elements().Select(m => m.Value).ToArray();
		}

		/// <summary>
		/// Calls GetPrevTrap when previous is set, otherwise GetLastTrap, and returns the trap's
		/// code, type and message. index is passed by ref, so the caller's value carries the
		/// position into the next call. iterCount starts at zero on every call.
		/// </summary>
		private static object[] Trap(IAppServerLog2 log, ref int index, bool previous = false)
		{
			uint iterCount = 0, code;
			EntryPtMsgType type;
			EntryPtSubsystem subsystem;
			string time, alias, message;
			if (previous)
				log.GetPrevTrap(ref index, ref iterCount, out code, out type, out subsystem, out time, out alias, out message);
			else
				log.GetLastTrap(ref index, ref iterCount, out code, out type, out subsystem, out time, out alias, out message);
			return new object[] { code, type, message };
		}

		[Test]
		public void ChanStatusReportsWhatTheChannelHolds()
		{
			IAppServer session = Session("StatusSuite");
			IChanStatus status = session.CreateChanStatus("Tests", "C2");
			// The channel named C2 reports ChannelNum 1.
			Assert.AreEqual(1, status.ChannelNum);
			status.ChannelName = "Two";
			status.SetText(3, "on air");
			Assert.AreEqual(new object[] { "Two", "on air" }, new[] { status.GetStatus("ChannelName"), status.GetStatus("Text3") });
			// A second ChanStatus on C2 sees the name set through the first one, while C3 reports
			// an empty name. Status is therefore kept per channel and shared between instances for
			// the same channel.
			Assert.AreEqual("Two", session.CreateChanStatus("Tests", "C2").ChannelName);
			Assert.AreEqual("", session.CreateChanStatus("Tests", "C3").ChannelName);
			status.MonitorMode = "full";
			int start = 0, end, later;
			// GetStatusRange returns the value and sets end past start. That end is kept so the
			// later State read can show the position has moved on after the controller acted.
			Assert.AreEqual("full", status.GetStatusRange("MonitorMode", ref start, out end));
			Assert.Greater(end, start);

			// The channel's state is what its controller did
			bool isNew;
			// Loading and playing through the C2 controller must show up in the same status
			// object, without any call on status itself.
			ISimplePlayerRecorder player = (ISimplePlayerRecorder)session.CreateController("Tests", "C2", out isNew);
			player.Load("V://news/story1");
			player.Play();
			Assert.AreEqual(new object[] { "playing", "V://news/story1" }, new[] { status.GetStatus("State"), status.GetStatus("Uri") });
			status.GetStatusRange("State", ref start, out later);
			Assert.Greater(later, end);
			session.CloseController("C2");

			byte[] jpeg = { 0xFF, 0xD8, 0x01 };
			status.SetThumbnail(jpeg);
			// The thumbnail comes back as the same bytes. Once cleared, the Thumbnail status is an
			// empty string, not null.
			Assert.AreEqual(jpeg, status.GetStatus("Thumbnail"));
			status.ClearThumbnail();
			Assert.AreEqual("", status.GetStatus("Thumbnail"));

			status.SetMonitorInfo(10, 20, 640, 480, 77);
			int left, top, width, height;
			// GetMonitorWndInfo returns the last argument given to SetMonitorInfo and hands back
			// the four rectangle values through its out parameters.
			Assert.AreEqual(77, status.GetMonitorWndInfo(out left, out top, out width, out height));
			Assert.AreEqual(new[] { 10, 20, 640, 480 }, new[] { left, top, width, height });
		}

		[Test]
		public void ConfigurationIsValidatedSetAllocatedAndRefusedWithoutCredentials()
		{
			IAppServer session = Session("ConfigSuite");
			IConfigMgr config = session.CreateConfigMgr("Tests");
			string xml = "<Config><Channel number=\"2\" name=\"C3\" /></Config>", read, chanDef;
			// Unclosed XML fails validation. SetConfigXml followed by GetConfigXml returns the
			// text unchanged.
			Assert.IsTrue(config.ValidateConfigXml(xml));
			Assert.IsFalse(config.ValidateConfigXml("<Config>"));
			config.SetConfigXml(xml);
			config.GetConfigXml(out read);
			Assert.AreEqual(xml, read);

			// Allocating by number and allocating by name both return the same Channel element as
			// chanDef. Each allocation is released before the next one.
			config.AllocateChannel(2, "Tests", session.Guid, out chanDef);
			Assert.AreEqual("<Channel number=\"2\" name=\"C3\" />", chanDef);
			config.ReleaseChannel(2);
			config.AllocateChannelByName("C3", "Tests", session.Guid, out chanDef);
			Assert.AreEqual("<Channel number=\"2\" name=\"C3\" />", chanDef);
			config.ReleaseChannelByName("C3");
			// The name attribute is changed at the XPath /Config/Channel, and the change must show
			// in the stored XML.
			config.SetConfigAttribute("/Config/Channel", "name", "Three", true);
			config.GetConfigXml(out read);
			Assert.AreEqual("<Config><Channel number=\"2\" name=\"Three\" /></Config>", read);

			// This proxy connects without any SetUserCredentials call, and SetConfigXml through it
			// must throw UnauthorizedAccessException.
			AppServerMgrProxy anonymous = new AppServerMgrProxy();
			anonymous.SetHost("localhost");
			anonymous.Connect();
			bool isNew;
			IConfigMgr anonymousConfig = anonymous.CreateAppServer("AnonymousSuite", "Tests", out isNew).CreateConfigMgr("Tests");
			Assert.Throws<UnauthorizedAccessException>(() => anonymousConfig.SetConfigXml("<Config/>"));
			// Malformed XML from the credentialed session fails with a COMException and leaves the
			// earlier configuration, still named Three, in place.
			Assert.Throws<COMException>(() => config.SetConfigXml("<Config><Channel number=\"0\""));
			config.GetConfigXml(out read);
			StringAssert.Contains("Three", read);
		}

		[Test]
		public void ConfigMgrBuildsItsXmlFromTheRegistryOnAServerWithRoles()
		{
			const string man = "HKEY_LOCAL_MACHINE\\Software\\IxmeZo Group\\MAN";
			// The ServerRoles key and the FtpServer value are written inside the service. With
			// them present, GetConfigXml must return a System element that names the FTP server,
			// plus a Version element.
			AppServiceFixture.InService(() => { Registry.SetValue(man + "\\ServerRoles", "1", "FTPServer"); Registry.SetValue(man, "FtpServer", "fs1"); });
			try
			{
				IConfigMgr config = Session("RolesSuite").CreateConfigMgr("Tests");
				string xml, chanDef;
				config.GetConfigXml(out xml);
				Assert.AreEqual("<Config><System model=\"Server\"><SharedStorage ftpServer=\"fs1\"/></System><Version majorVersion=\"1\" minorVersion=\"0\"/></Config>", xml);
				// That generated XML fails validation and has no channels, so AllocateChannel
				// returns an empty chanDef.
				Assert.IsFalse(config.ValidateConfigXml(xml));
				config.AllocateChannel(2, "Tests", "", out chanDef);
				Assert.AreEqual("", chanDef);
			}
			finally
			{
				// This runs even when an assertion fails. The false arguments let DeleteSubKey and
				// DeleteValue do nothing when the item is already gone.
				AppServiceFixture.InService(() =>
				{
					Registry.LocalMachine.DeleteSubKey("Software\\IxmeZo Group\\MAN\\ServerRoles", false);
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\IxmeZo Group\\MAN", true))
						key.DeleteValue("FtpServer", false);
				});
			}
		}

		[Test]
		public void LogIsWrittenReadTrappedClearedAndExported()
		{
			IAppServer session = Session("LogSuite");
			IAppServerLog3 log = (IAppServerLog3)session.CreateLog("Tests");
			// Clearing first means the orders and counts below depend only on this test's
			// messages.
			log.Clear();
			log.WriteMsg("host", "Server", "App", "Tests", EntryPtMsgType.eStatusMsg, 0, DateTime.Now, "a.cs", 1, "first");
			log.WriteSysMsg("Server", "system");
			log.LogMsgEx(0x1234, EntryPtMsgType.eErrorMsg, "a.cs", 2, 0, "broken");
			// Control, Editor, ChanStatus and ConfigMgr log through an interop log of their own in the service
			AppServiceFixture.InService(() => new Interop.AppServerLog.AppServerLog().LogMsg(Interop.AppServerLog.EntryPointMsgType.eWarningMsg, 0, "Control: counter"));

			int count = 0;
			// ReadLastMsg(2) gives the two newest messages, oldest first, and leaves a position in
			// count. ReadPrevMsg then returns the older ones, and ReadNextMsg moves forward again
			// to broken.
			Assert.AreEqual(new[] { "broken", "Control: counter" }, Texts(log.ReadLastMsg(2, ref count)));
			Assert.AreEqual(new[] { "first", "system" }, Texts(log.ReadPrevMsg(10, ref count)));
			Assert.AreEqual(new[] { "broken" }, Texts(log.ReadNextMsg(1, ref count)));
			IAppServerLog3 other = (IAppServerLog3)session.CreateLog("Tests");
			// A fresh log object reading forward starts at the oldest message, even when it is
			// handed the count from the first object.
			Assert.AreEqual(new[] { "first" }, Texts(other.ReadNextMsg(1, ref count)));

			int index = 0;
			uint iterCount = 0;
			// The error written by LogMsgEx is the last trap, with its code returned as a uint,
			// and LastError reports the same code.
			Assert.AreEqual(new object[] { 0x1234u, EntryPtMsgType.eErrorMsg, "broken" }, Trap(log, ref index));
			Assert.AreEqual(0x1234, log.LastError);

			string file = Path.GetTempFileName();
			// The exported file must include the message that was logged from inside the service.
			log.Export(file);
			StringAssert.Contains("Control: counter", File.ReadAllText(file));
			File.Delete(file);

			// After ClearTraps, the next trap read sets index to -1. After ClearLog, ReadLastMsg
			// leaves count at zero.
			log.ClearTraps(ref index, ref iterCount);
			Trap(log, ref index);
			Assert.AreEqual(-1, index);
			log.ClearLog(ref index, ref iterCount);
			log.ReadLastMsg(10, ref count);
			Assert.AreEqual(0, count);
		}

		[Test]
		public void LogMessageTypesMapByNameToTheEngineTypes()
		{
			IAppServerLog3 log = (IAppServerLog3)Session("LogSuite").CreateLog("Tests");
			log.Clear();
			// Each EntryPtMsgType value is logged with its own name as the text, so every element
			// read back must have a type attribute equal to its text.
			foreach (EntryPtMsgType t in Enum.GetValues(typeof(EntryPtMsgType)))
				log.LogMsg(t, 0, t.ToString());
			int count = 0;
			XElement read = XElement.Parse((string)log.ReadLastMsg(100, ref count));
			// The test expects 17 entries after the Clear, one per value logged in the loop.
			Assert.AreEqual(17, count);
			foreach (XElement m in read.Elements())
				Assert.AreEqual(m.Value, m.Attribute("type").Value);

			int index = 0;
			// The last trap must have type eFatalMsg and the one before it eErrorMsg. index
			// carries the position from the first call into the second.
			Assert.AreEqual(EntryPtMsgType.eFatalMsg, Trap(log, ref index)[1]);
			Assert.AreEqual(EntryPtMsgType.eErrorMsg, Trap(log, ref index, true)[1]);
		}

		[Test]
		public void DVCaptureImportsExportsAndMovesTheTape()
		{
			// Calls on IDVCapture are checked against static members of DVCaptureClass, read
			// inside the service, which hold the last import, the last export and the transport
			// state.
			IDVCapture dv = Session("DVSuite").CreateDVCapture("Tests");
			dv.Initialize(1);
			dv.Import("uml://V1/dv/take1", "NTSC");
			dv.Export("uml://V1/dv/take2");
			Assert.AreEqual(new object[] { true, "uml://V1/dv/take1", "uml://V1/dv/take2" }, AppServiceFixture.InService(() => new object[] { DVCaptureClass.Initialized, DVCaptureClass.LastImportUml, DVCaptureClass.LastExportUml }));
			dv.Run();
			Assert.AreEqual("Run", AppServiceFixture.InService(() => DVCaptureClass.TransportState));
			dv.ShuttleReverse(2);
			Assert.AreEqual("ShuttleReverse", AppServiceFixture.InService(() => DVCaptureClass.TransportState));
			// The timecode passed to SeekTimecode is the one GetTimecode returns.
			// IsDeviceConnected is expected to report 0.
			dv.SeekTimecode("00:01:02:03");
			string timecode;
			dv.GetTimecode(out timecode);
			Assert.AreEqual("00:01:02:03", timecode);
			int connected;
			dv.IsDeviceConnected(out connected);
			Assert.AreEqual(0, connected);
		}

		[Test]
		public void ExportIsZippedReadInPiecesAndClosed()
		{
			AppServerMgrProxy proxy = AppServiceFixture.Connect();
			// The model value is set in the status server inside the service before the export, so
			// Version.txt can be checked for it.
			AppServiceFixture.InService(() => StatusSvrClass.SetValue(_IdComp.model, "M-4"));
			IAppServer session = proxy.CreateAppServer("ExportSuite", "Tests", out bool isNew);
			session.CreateLog("Tests").LogMsg(EntryPtMsgType.eStatusMsg, 0, "before export");
			string config;
			session.CreateConfigMgr("Tests").GetConfigXml(out config);

			// Export returns a path immediately. Completion is polled up to 100 times at 100 ms
			// intervals, about ten seconds in all.
			string path = proxy.Export();
			for (int i = 0; i < 100 && !proxy.IsExportComplete(path); i++)
				Thread.Sleep(100);
			MemoryStream zip = new MemoryStream();
			int got;
			// Reads pieces of up to 512 bytes, each starting at the number of bytes already
			// collected, until Read reports zero. Only the first got bytes of each piece are
			// written.
			for (byte[] piece = proxy.Read(path, 0, 512, out got); got > 0; piece = proxy.Read(path, (int)zip.Length, 512, out got))
				zip.Write(piece, 0, got);
			// CloseExport must remove the export's directory, which the next assertion checks.
			proxy.CloseExport(path);
			Assert.IsFalse(Directory.Exists(Path.GetDirectoryName(path)));

			// The archive must hold exactly these three entries. config.xml is compared after
			// parsing both sides, so differences in formatting alone do not fail the test.
			using (ZipArchive archive = new ZipArchive(zip))
			{
				Func<string, string> text = name => new StreamReader(archive.GetEntry(name).Open()).ReadToEnd();
				CollectionAssert.AreEquivalent(new[] { "Version.txt", "config.xml", "mlog.mmf" }, archive.Entries.Select(e => e.Name));
				StringAssert.Contains("Model:  M-4", text("Version.txt"));
				Assert.AreEqual(XElement.Parse(config).ToString(), XElement.Parse(text("config.xml")).ToString());
				StringAssert.Contains("before export", text("mlog.mmf"));
			}
		}

		[Test]
		public void ExportRunAgainBeforeCloseZipsTheSameThreeFiles()
		{
			// An ExporterServer is built inside the service over a fresh temporary directory, with
			// its own manager, config and log objects, and is then driven directly instead of
			// through the proxy.
			ExporterServer exporter = (ExporterServer)AppServiceFixture.InService(() =>
			{
				string directory = Path.Combine(Path.GetTempPath(), "IxmeZoExport-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(directory);
				return new ExporterServer(directory, new AppServerMgr(), new ConfigMgr("", "", "Tests", "", 0, 0), new AppServerLog("", "", "Tests", "", 0, 0));
			});
			Action waitForIt = () => { for (int i = 0; i < 100 && !exporter.IsExportComplete(); i++) Thread.Sleep(100); };
			// Export is started twice back to back and once more after completion. AreEquivalent
			// compares the entries as a multiset, so duplicated entries would fail the test.
			exporter.Export();
			exporter.Export();
			waitForIt();
			exporter.Export();
			waitForIt();
			int got;
			// A single read of up to 1 << 20 bytes is expected to cover the whole zip, and only
			// the first got bytes are wrapped for ZipArchive.
			byte[] zip = exporter.Read(0, 1 << 20, out got);
			exporter.CloseExport();
			using (ZipArchive archive = new ZipArchive(new MemoryStream(zip, 0, got)))
				CollectionAssert.AreEquivalent(new[] { "Version.txt", "config.xml", "mlog.mmf" }, archive.Entries.Select(e => e.Name));
		}

		[Test]
		public void ExportThatFailsIsReportedAndTheServiceStaysUp()
		{
			// a machine whose personality key has no TargetType value
			AppServiceFixture.InService(() => Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\K2Personality", "Other", "1"));
			try
			{
				AppServerMgrProxy proxy = AppServiceFixture.Connect();
				string path = proxy.Export();
				// The failure must surface as an ApplicationException from IsExportComplete while
				// polling. CloseExport still runs afterwards, and reading AppServerCount shows the
				// service still answers.
				Assert.Throws<ApplicationException>(() => { for (int i = 0; i < 100 && !proxy.IsExportComplete(path); i++) Thread.Sleep(100); });
				proxy.CloseExport(path);
				Assert.GreaterOrEqual(proxy.AppServerCount, 0);
			}
			finally
			{
				AppServiceFixture.InService(() => Registry.LocalMachine.DeleteSubKey("SOFTWARE\\K2Personality", false));
			}
		}
	}
}
