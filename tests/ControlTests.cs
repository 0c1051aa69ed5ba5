/*
 * Exercises channel control end to end. Most tests open an app-server session with
 * AppServiceFixture.Connect, get a controller for a channel from it, cast that controller to the
 * player, two-head, subchannel, multicam, zoom or schedule interfaces, and assert what reads back
 * over the same path. Channel ownership is read through GetChannelOwnerInfo and reduced to
 * "suite/app", so an unowned channel reads as "/". Tests that work channel C3 end with
 * CloseController so the next test finds it free. The last test wraps a link whose every call
 * fails and expects the proxies to turn that failure into RemotingTimeoutException.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using NUnit.Framework;
using IxmeZo.Mseries.AppServer;
using IxmeZo.Mseries.Control;
using IxmeZo.Mseries.Editor;
using IxmeZo.Mseries.ScheduleEditor;

namespace IxmeZo.Tests
{
	/// <summary>
	/// Channel control through AppServerProxy -> ControlProxy -> remoting -> ControlBroker -> the
	/// controller stand-in. C1 holds the shared controller, C2 is opened and closed, C3 is worked.
	/// </summary>
	[TestFixture]
	public class ControlTests
	{
		/// <summary>
		/// One application name serves both the session and every controller, so an owned channel
		/// reads back as "ControlSuite/ControlTests".
		/// </summary>
		private const string App = "ControlTests";
		/// <summary>
		/// The isNew flag is discarded, so the helper serves whether the session already exists or
		/// is made by this call.
		/// </summary>
		private static IAppServer Session()
		{
			bool isNew;
			return AppServiceFixture.Connect().CreateAppServer("ControlSuite", App, out isNew);
		}

		/// <summary>
		/// The helper dropping isNew lets it serve both a first open and a re-open of a channel
		/// already held by this session.
		/// </summary>
		private static ISimpleController Open(IAppServer appServer, object channelId)
		{
			bool isNew;
			return appServer.CreateController(App, channelId, out isNew);
		}

		/// <summary>
		/// Only suite and application are kept of the four out values. Once a channel is released
		/// both come back empty, giving the "/" that the release assertions compare against.
		/// </summary>
		private static string Owner(IAppServer appServer, object channelId)
		{
			string machine, suite, user, app;
			appServer.GetChannelOwnerInfo(channelId, out machine, out suite, out user, out app);
			return suite + "/" + app;
		}

		/// <summary>
		/// Covers the three ways a channel is released: CloseChannel on the controller, Dispose of
		/// a controller, and CloseController by channel name. Each one must leave the owner as "/".
		/// </summary>
		[Test]
		public void ControllerIsOpenedAndClosedByCloseChannelDisposeOrCloseController()
		{
			IAppServer appServer = Session();
			bool isNew;
			// C2 is unowned at the start, so the first open must report isNew true.
			ISimpleController controller = appServer.CreateController(App, "C2", out isNew);
			Assert.IsTrue(isNew);
			// The number 1 is expected to name the same channel as "C2", so this open finds the
			// existing controller and isNew is false. The owner lookup with "c2" shows that
			// channel names match without regard to case.
			appServer.CreateController(App, 1, out isNew);
			Assert.IsFalse(isNew);
			Assert.AreEqual("ControlSuite/" + App, Owner(appServer, "c2"));

			controller.CloseChannel();
			Assert.AreEqual("/", Owner(appServer, "C2"));
			// A controller that is opened and disposed at once is still new, and Dispose alone
			// must release the channel.
			appServer.CreateController(App, "C2", out isNew).Dispose();
			Assert.IsTrue(isNew);
			Assert.AreEqual("/", Owner(appServer, "C2"));
			controller = appServer.CreateController(App, "C2", out isNew);
			Assert.IsTrue(isNew);
			((ISimplePlayerRecorder)controller).Load("V://open/a");
			Assert.AreEqual("loaded", ((ISimplePlayerRecorder)controller).State);
			// Releasing by name must work even while a clip is loaded on the channel.
			appServer.CloseController("C2");
			Assert.AreEqual("/", Owner(appServer, "C2"));
		}

		[Test]
		public void ListenerOpensWithEachProtocolThatControlAccessAccepts()
		{
			IAppServer appServer = Session();
			// The accepted protocol names differ in case ("BVW", "vdcp"), and the empty string is
			// accepted too.
			foreach (string protocol in new[] { "Amp", "BVW", "vdcp", "Native", "" })
			{
				bool isNew;
				appServer.CreateListener(App, protocol, "5000", "C2", out isNew);
				Assert.IsTrue(isNew, protocol);
				Assert.AreEqual("ControlSuite/" + App, Owner(appServer, "C2"));
				// Each listener is closed before the next protocol is tried, so every
				// CreateListener finds C2 free and reports isNew true.
				appServer.CloseListener("C2");
				Assert.AreEqual("/", Owner(appServer, "C2"));
			}
		}

		/// <summary>
		/// An unknown protocol fails with an ArgumentException whose message lists the accepted
		/// protocols, and it must leave C2 unowned. Channel names or numbers with no channel behind
		/// them ("C5", 4) are refused as well. The manager's GetController range-checks its index,
		/// so 4 and -1 throw ArgumentOutOfRangeException.
		/// </summary>
		[Test]
		public void ControlAccessRefusesAnUnknownProtocolOrChannel()
		{
			IAppServer appServer = Session();
			bool isNew;
			ArgumentException e = Assert.Throws<ArgumentException>(() => appServer.CreateListener(App, "Telnet", "5000", "C2", out isNew));
			StringAssert.Contains("Amp, Bvw, Vdcp, or Native", e.Message);
			Assert.AreEqual("/", Owner(appServer, "C2"));
			Assert.Throws<ArgumentException>(() => Open(appServer, "C5"));
			Assert.Throws<ArgumentException>(() => Open(appServer, 4));
			AppServerMgrProxy mgr = AppServiceFixture.Connect();
			Assert.Throws<ArgumentOutOfRangeException>(() => mgr.GetController(4));
			Assert.Throws<ArgumentOutOfRangeException>(() => mgr.GetController(-1));
		}

		/// <summary>
		/// Two proxies share controller 0. Disposing the first releases the editor it created, so a
		/// fresh editor taken through the second no longer has "title", while the clip loaded
		/// through the first stays on the channel.
		/// </summary>
		[Test]
		public void SharedControllerOutlivesAProxyThatReleasesItsEditors()
		{
			AppServerMgrProxy mgr = AppServiceFixture.Connect();
			ISimplePlayerRecorder first = (ISimplePlayerRecorder)mgr.GetController(0);
			ISimplePlayerRecorder second = (ISimplePlayerRecorder)mgr.GetController(0);
			first.Load("V://shared/clip");
			ISimpleEditor2 editor = (ISimpleEditor2)first.GetEditor();
			editor.SetProperty("title", "draft");
			Assert.AreEqual("draft", editor.GetProperty("title"));
			first.Dispose();

			Assert.AreEqual("V://shared/clip", second.GetProperty("Uri"));
			Assert.IsNull(second.GetEditor().GetProperty("title"));
			second.Dispose();
		}

		[Test]
		public void SessionThatSharedAChannelLeavesItOpenWhenItEnds()
		{
			bool isNew;
			IAppServer opener = AppServiceFixture.Connect().CreateAppServer("SharedSuiteA", App, out isNew);
			ISimplePlayerRecorder player = (ISimplePlayerRecorder)opener.CreateController(App, "C2", out isNew);
			player.Load("V://shared/b");
			// The second session uses another suite and another account, yet it reaches the same
			// C2 and gets isNew false.
			IAppServer sharer = AppServiceFixture.Connect("TESTDOM\\ixchanok", "chanok-pw").CreateAppServer("SharedSuiteB", App, out isNew);
			sharer.CreateController(App, "C2", out isNew);
			Assert.IsFalse(isNew);
			// Ending the sharing session must not close C2. The owner is still the opener's suite
			// and the loaded clip stays loaded.
			sharer.CloseConnection();
			Assert.AreEqual("SharedSuiteA/" + App, Owner(opener, "C2"));
			Assert.AreEqual("loaded", player.State);

			// Only when the opener's connection ends is the channel freed, and that is checked
			// from a fresh session.
			opener.CloseConnection();
			Assert.AreEqual("/", Owner(Session(), "C2"));
		}

		[Test]
		public void TransportLoadsCuesPlaysRecordsStopsAndEjects()
		{
			IAppServer appServer = Session();
			ISimpleController controller = Open(appServer, "C3");
			ISimplePlayerRecorder player = (ISimplePlayerRecorder)controller;
			controller.SetCurrentBin("V", "news");
			string volume = null, bin = null;
			// GetCurrentBin fills both values through ref parameters, echoing what SetCurrentBin
			// stored.
			controller.GetCurrentBin(ref volume, ref bin);
			Assert.AreEqual(new[] { "V", "news" }, new[] { volume, bin });

			player.Load("V://news/story");
			player.Cue("00:00:10:00");
			Assert.IsTrue(player.IsCued && player.IsLoaded);
			player.Play();
			// start and end are passed by ref to GetStatusRange, which returns the Uri status
			// string.
			int start = 0, end = 100;
			Assert.AreEqual(new[] { "playing", "V://news/story" }, new[] { controller.GetStatus("State"), controller.GetStatusRange("Uri", ref start, ref end) });
			// ShuttlePlay and then JogPlay each replace the reported state. JogPlay lives on
			// ISimplePlayerRecorder2, so the controller is cast once more.
			player.ShuttlePlay(2f);
			Assert.AreEqual("shuttling", player.State);
			((ISimplePlayerRecorder2)controller).JogPlay(0.5f);
			Assert.AreEqual("jogging", player.State);

			player.New("take1");
			Assert.IsTrue(player.IsUnderConstruction);
			Assert.AreEqual("V://news/take1", player.GetProperty("Uri"));
			player.Record();
			Assert.AreEqual("recording", player.State);
			player.Stop();
			Assert.AreEqual("stopped", player.State);
			Assert.IsFalse(player.IsUnderConstruction);
			player.Eject();
			Assert.IsFalse(player.IsLoaded);

			// A resource property is addressed by resource type, index and property name, and it
			// must read back as the same number.
			controller.SetResourceProperty("Vtr", 1, "Preroll", 5);
			Assert.AreEqual(5, controller.GetResourceStatus("Vtr", 1, "Preroll"));
			appServer.CloseController("C3");
		}

		[Test]
		public void ChannelAndPlayerPropertiesAreReadBack()
		{
			IAppServer appServer = Session();
			ISimpleController controller = Open(appServer, "C3");
			ISimplePlayerRecorder player = (ISimplePlayerRecorder)controller;
			controller.SetChannelProperty("VideoFormat", "1080i");
			player.LoopPlayMode = true;
			player.EndMode = "Loop";
			player.IdleMode = "Black";
			player.PlaybackEtoE = true;
			// A channel property that is set through the controller must be visible through the
			// player's GetProperty as well.
			Assert.AreEqual(new[] { "1080i", "1080i" }, new[] { controller.GetChannelProperty("VideoFormat"), player.GetProperty("VideoFormat") });
			Assert.AreEqual(new object[] { true, "Loop", "Black", true }, new object[] { player.LoopPlayMode, player.EndMode, player.IdleMode, player.PlaybackEtoE });
			appServer.CloseController("C3");
		}

		[Test]
		public void PreviewSubchannelMultiCamAndZoomReachTheChannel()
		{
			IAppServer appServer = Session();
			ISimpleController controller = Open(appServer, "C3");
			ITwoHeadPlayerRecorder twoHead = (ITwoHeadPlayerRecorder)controller;
			twoHead.LoadPreview("V://news/next");
			twoHead.ActivateMode = "Pair";
			Assert.AreEqual(new object[] { true, "loaded", "V://news/next", "Pair" }, new object[] { twoHead.IsPreviewLoaded, twoHead.PreviewState, twoHead.GetPreviewProperty("Uri"), twoHead.ActivateMode });

			ISubchannel sub = (ISubchannel)controller;
			sub.LoadSubchan("V://news/key");
			sub.LoadSubPreview("V://news/fill");
			Assert.AreEqual(new object[] { true, "V://news/key", "V://news/fill" }, new object[] { sub.IsSubchanLoaded, sub.GetSubProperty("Uri"), sub.GetSubPreviewProperty("Uri") });
			sub.EjectSubchan();
			Assert.AreEqual("ejected", sub.SubchanState);

			((IMultiCam3)controller).LoadMultiCam3("V://cams/a", "V://cams/b", "V://cams/c");
			Assert.AreEqual("V://cams/a", twoHead.GetProperty("Uri"));

			IUltraZoom zoom = (IUltraZoom)controller;
			// LearnRegister(1) stores the position just set, Zoom(3f) then changes the scale, and
			// RecallRegister(1, 0) restores 0.25, 0.5 and 2, which GetPosition must return.
			zoom.SetPosition(0.25f, 0.5f, 2f, 0);
			zoom.LearnRegister(1);
			zoom.Zoom(3f, 0);
			zoom.RecallRegister(1, 0);
			float x, y, scale;
			zoom.GetPosition(out x, out y, out scale);
			Assert.AreEqual(new[] { 0.25f, 0.5f, 2f }, new[] { x, y, scale });
			Assert.IsFalse(zoom.Connected());
			appServer.CloseController("C3");
		}

		[Test]
		public void EditorsFromTheControllerEditItsLoadedClips()
		{
			IAppServer appServer = Session();
			ISimpleController controller = Open(appServer, "C3");
			ITwoHeadPlayerRecorder twoHead = (ITwoHeadPlayerRecorder)controller;
			ISubchannel sub = (ISubchannel)controller;
			twoHead.Load("V://edit/main");
			twoHead.LoadPreview("V://edit/preview");
			sub.LoadSubchan("V://edit/sub");
			sub.LoadSubPreview("V://edit/subpreview");

			ISimpleEditor editor = twoHead.GetEditor();
			// The editor handed out is an EditorProxy wrapper rather than the bare remote object.
			Assert.IsInstanceOf<EditorProxy>(editor);
			((ISimpleEditor2)editor).SetProperty("title", "Evening");
			Assert.AreEqual(new[] { "V://edit/main", "Evening" }, new[] { editor.GetProperty("uri"), editor.GetProperty("title") });
			// Each head and subchannel gives its own editor, and each editor's "uri" names the
			// clip loaded on that head.
			Assert.AreEqual("V://edit/preview", twoHead.GetPreviewEditor().GetProperty("uri"));
			Assert.AreEqual("V://edit/sub", sub.GetSubEditor().GetProperty("uri"));
			Assert.AreEqual("V://edit/subpreview", sub.GetSubPreviewEditor().GetProperty("uri"));
			appServer.CloseController("C3");
		}

		[Test]
		public void ScheduleEditorInsertsListsMovesTakesAndRemovesEvents()
		{
			IAppServer appServer = Session();
			IScheduleEditor schedule = ((ISimpleController2)Open(appServer, "C3")).GetScheduleEditor();
			Assert.IsInstanceOf<ScheduleEditorProxy>(schedule);
			// Clearing first removes events left by earlier runs, so the list holds only the five
			// inserted here.
			schedule.ClearAllEvents();
			// Each Insert call returns the new event's id, and the list XML carries that id as an
			// id attribute.
			string play = schedule.InsertPlayEvent("V://news/story", 0, "Time", "2024-01-01", "10:00:00:00", "00:00:00:00", true, "00:00:30:00", "");
			string record = schedule.InsertRecordEvent("V://news/rec", "Time", "2024-01-01", "11:00:00:00", "00:01:00:00");
			string transfer = schedule.InsertTransferEvent("V://news/story", "W://archive/story", "Time", "2024-01-01", "12:00:00:00", "");
			string delete = schedule.InsertDeleteEvent("V://news/old", "Time", "2024-01-01", "13:00:00:00", play);
			string switchEvent = schedule.InsertSwitchEvent("2024-01-01", "14:00:00:00", true);
			string list = schedule.GetListXml();
			foreach (string id in new[] { play, record, transfer, delete, switchEvent })
			{
				StringAssert.Contains("id=\"" + id + "\"", list);
			}
			// Order is checked by where each id first appears in the list XML: the delete event
			// must come before the record event.
			Assert.Less(list.IndexOf(delete), list.IndexOf(record));
			Assert.AreEqual("00:01:00:00", schedule.GetEventProperty(record, "duration"));

			// After MoveEvent with switchEvent as its reference, the play event must be listed
			// after the switch event.
			schedule.MoveEvent(play, 2, switchEvent);
			list = schedule.GetListXml();
			Assert.Greater(list.IndexOf(play), list.IndexOf(switchEvent));
			schedule.SetEventProperty(record, "duration", "00:02:00:00");
			Assert.AreEqual("00:02:00:00", schedule.GetEventProperty(record, "duration"));
			schedule.Cue(play);
			Assert.AreEqual("cued", schedule.GetEventProperty(play, "state"));
			// Take must set the event's startTimecode to the time passed in.
			schedule.Take(play, "2024-01-01", "10:05:00:00");
			Assert.AreEqual("10:05:00:00", schedule.GetEventProperty(play, "startTimecode"));
			schedule.Stop(play);
			Assert.AreEqual("stopped", schedule.GetEventProperty(play, "state"));
			schedule.RemoveEvent(transfer);
			StringAssert.DoesNotContain(transfer, schedule.GetListXml());
			appServer.CloseController("C3");
		}

		[Test]
		public void ScheduleEditorRefusalComesBackAsTheSchedulerError()
		{
			IAppServer appServer = Session();
			IScheduleEditor schedule = ((ISimpleController2)Open(appServer, "C3")).GetScheduleEditor();
			COMException e = Assert.Throws<COMException>(() => schedule.RemoveEvent("{NO-SUCH-EVENT}"));
			// COMException.ErrorCode is an int, so it is cast through uint to compare it with the
			// unsigned scheduler error enum.
			Assert.AreEqual(ScheduleEditorProxy.SchedulerErrors.EVTSRV_EVENT_NOT_FOUND, (ScheduleEditorProxy.SchedulerErrors)(uint)e.ErrorCode);
			appServer.CloseController("C3");
		}

		/// <summary>
		/// A remoting link whose every call fails on the socket, as .NET's TCP channel does when the
		/// service is gone (Mono's TCP channel reports that as a RemotingException instead).
		/// </summary>
		private class DeadLink : RealProxy
		{
			public DeadLink(Type type) : base(type) { }

			/// <summary>
			/// The ReturnMessage carries a SocketException with ConnectionRefused, so the
			/// transparent proxy throws it at the caller on every call.
			/// </summary>
			public override IMessage Invoke(IMessage msg) => new ReturnMessage(new SocketException((int)SocketError.ConnectionRefused), (IMethodCallMessage)msg);
		}

		[Test]
		public void LostConnectionComesBackAsRemotingTimeout()
		{
			// Play must arrive as a RemotingTimeoutException that keeps the SocketException as its
			// InnerException. Getting the schedule editor fails the same way.
			ControlProxy controller = new ControlProxy(60, (ISimpleController)new DeadLink(typeof(IMultiCam3)).GetTransparentProxy(), null);
			Assert.IsInstanceOf<SocketException>(Assert.Throws<RemotingTimeoutException>(() => controller.Play()).InnerException);
			Assert.Throws<RemotingTimeoutException>(() => controller.GetScheduleEditor());
			// The schedule editor proxy, wrapped around its own failing link, must map a failed
			// call the same way.
			ScheduleEditorProxy schedule = new ScheduleEditorProxy(60, (IScheduleEditor)new DeadLink(typeof(IScheduleEditor)).GetTransparentProxy(), null);
			Assert.Throws<RemotingTimeoutException>(() => schedule.RemoveEvent("{ANY}"));
		}
	}
}
