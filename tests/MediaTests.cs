/*
 * Exercises the media manager, permission parsing, access checks and the permissions dialog. Most
 * tests open a MediaMgrProxy through an app-server session and read enumerations through result
 * cookies. Permission sets are written as Security XML built from ten-flag Entity strings.
 * MediaSecurity and MediaAccessSrv are also called directly, with tokens signed in for local
 * accounts. The dialog test drives the modal WinForms dialog from an Application.Idle handler.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using NUnit.Framework;
using IxmeZo.Mseries.AppServer;
using IxmeZo.Mseries.Editor;
using IxmeZo.Mseries.MediaAccessSecurity;
using IxmeZo.Mseries.MediaMgr;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Tests
{
	[TestFixture]
	public class MediaTests
	{
		/// <summary>
		/// Checks signs in with these account names and passwords. The restricted account is the
		/// one given deny entries in the access tests.
		/// </summary>
		private const string Standard = "StandardUser", StandardPw = "<standard-user-password>";
		private const string Restricted = "RestrictedUser", RestrictedPw = "<restricted-user-password>";

		/// <summary>
		/// A test may pass its own manager so that it can count that manager's sessions before and
		/// after.
		/// </summary>
		private static MediaMgrProxy Open(AppServerMgrProxy mgr = null)
		{
			bool isNew;
			return (MediaMgrProxy)(mgr ?? AppServiceFixture.Connect()).CreateAppServer("MediaSuite", "MediaApp", out isNew).CreateMediaMgr("MediaApp");
		}

		/// <summary>
		/// Reads up to 100 items from index 0, then closes the cookie, so each cookie can be read
		/// only once. count is filled by ref.
		/// </summary>
		private static string Results(MediaMgrProxy mm, int cookie)
		{
			int count = 0;
			string xml;
			mm.GetXmlResults(cookie, 0, 100, ref count, out xml);
			mm.CloseResults(cookie);
			return xml;
		}

		// flags: FullAllow FullDeny ExploreAllow ExploreDeny ReadAllow ReadDeny WriteAllow WriteDeny DeleteAllow DeleteDeny
		private static string Entity(string user, string flags)
		{
			// Each character of flags becomes the attribute at the same index. "1010101010" sets
			// every Allow to 1 and every Deny to 0. A string shorter than ten characters throws
			// IndexOutOfRangeException.
			string[] names = { "FullAllow", "FullDeny", "ExploreAllow", "ExploreDeny", "ReadAllow", "ReadDeny", "WriteAllow", "WriteDeny", "DeleteAllow", "DeleteDeny" };
			return new XElement("Entity", new XAttribute("User", user), names.Select((n, i) => new XAttribute(n, flags[i]))).ToString();
		}

		private static string Security(params string[] entities) => "<Security><Permissions>" + string.Concat(entities) + "</Permissions></Security>";

		/// <summary>
		/// Single throws if the user's entry is missing or appears twice.
		/// </summary>
		private static XElement EntityOf(string xml, string user) => XElement.Parse(xml).Descendants("Entity").Single(e => (string)e.Attribute("User") == user);

		[Test]
		public void BrowseAndManageBinsAndAssets()
		{
			MediaMgrProxy mm = Open();
			mm.CreateBin("V1", "News/Today");
			mm.CreateAssetFromXml("V1://News/Today/a.clip", "<Clip name=\"a\" />");
			int count = 0;
			StringAssert.Contains("uri=\"V1://\"", Results(mm, mm.EnumerateVolumes(ref count)));
			// After creating the nested path News/Today, enumerating bins on V1 is expected to
			// give exactly two Bin elements.
			Assert.AreEqual(2, XElement.Parse(Results(mm, mm.EnumerateBins("V1", ref count))).Elements("Bin").Count());
			int cookie = mm.EnumerateAssets("V1", "News/Today", ref count);
			object data;
			// count is reused here as an out value holding the number of PlayList items read for
			// this cookie.
			mm.GetResultProperty(cookie, "PlayList", 0, 10, out count, out data);
			mm.CloseResults(cookie);
			Assert.AreEqual(1, count);
			StringAssert.Contains("V1://News/Today/a.clip", (string)data);

			// Trace of the moves: a.clip is renamed to b.clip, copied up into News, and that copy
			// is moved to Archive as c.clip. Today is renamed Old and moved under Archive, so
			// Archive/Old/b.clip and Archive/c.clip exist and News/b.clip does not.
			mm.RenameAsset("V1://News/Today/a.clip", "b.clip");
			mm.CopyAsset("V1://News/Today/b.clip", "V1://News");
			mm.MoveAsset("V1://News/b.clip", "V1://Archive/c.clip");
			mm.RenameBin("V1://News/Today", "Old");
			mm.MoveBin("V1://News/Old", "V1://Archive/Old");
			Assert.IsTrue(mm.AssetExists("V1://Archive/Old/b.clip") && mm.AssetExists("V1://Archive/c.clip"));
			Assert.IsFalse(mm.AssetExists("V1://News/b.clip") || mm.BinExists("V1://News/Today"));
			mm.DeleteAsset("V1://Archive/c.clip");
			// Deleting the Archive bin must also remove the clip inside Archive/Old.
			mm.DeleteBin("V1", "Archive");
			Assert.IsFalse(mm.AssetExists("V1://Archive/Old/b.clip") || mm.BinExists("V1://Archive"));
		}

		[Test]
		public void AssetPropertiesMetadataAndThumbnail()
		{
			MediaMgrProxy mm = Open();
			string uri = "V6://Props/p.clip";
			mm.CreateAssetFromXml(uri, "<Clip />");
			mm.AddMetadata(uri, "Slug", "weather");
			Assert.AreEqual("weather", mm.GetProperty(uri, "Slug"));
			Assert.AreEqual("p.clip", mm.GetProperty(uri, "name"));
			int count = 0;
			// The metadata id exists only in the SelectMetadata results, and RemoveMetadata needs
			// it.
			string id = (string)XElement.Parse(Results(mm, mm.SelectMetadata(uri, ref count))).Element("Metadata").Attribute("id");
			mm.RemoveMetadata(uri, id);
			Assert.IsNull(mm.GetProperty(uri, "Slug"));
			Assert.IsNull(mm.GetThumbnail(uri));
		}

		[Test]
		public void RefusedNamesAndMissingMediaAreReported()
		{
			MediaMgrProxy mm = Open();
			// A valid name returns without throwing, and its result is not checked. Invalid names
			// throw ArgumentException rather than returning false.
			mm.IsValidBinName("News/Today");
			Assert.Throws<ArgumentException>(() => mm.IsValidBinName("a:b"));
			Assert.Throws<ArgumentException>(() => mm.IsValidAssetName("a/b.clip"));
			Assert.Throws<ArgumentException>(() => mm.DeleteBin("V1", "NoSuchBin"));
			Assert.Throws<ArgumentException>(() => mm.RenameAsset("V1://NoSuch/x.clip", "y.clip"));
			Assert.IsFalse(mm.BinExists("V1://NoSuchBin"));
		}

		[Test]
		public void EditorsEditTracksAndEventsAndSave()
		{
			MediaMgrProxy mm = Open();
			ISimpleEditor8 ed = (ISimpleEditor8)mm.CreateEditor("V2://Edit/new.clip");
			int index;
			string track;
			// AddTrack returns the new track's index and id through out parameters, and the id is
			// used to label the track.
			ed.AddTrack("V2://Src/src.clip", "", 0, 100, 0, out index, out track);
			ed.SetTrackLabel(track, "A1");
			string section = ed.InsertSection("");
			string ev = ed.InsertPlayEvent("V2://Src/src.clip", section, 1, "");
			ed.SetEventProperty(ev, "markIn", 10);
			Assert.AreEqual(10, ed.GetEventProperty(ev, "markIn"));
			ed.SaveAs("", "V2://Edit/new.clip");

			// Reopening the saved clip shows that the track label and the event id survived
			// SaveAs.
			ISimpleEditor8 opened = (ISimpleEditor8)mm.GetEditor("V2://Edit/new.clip", OpenMode.ReadWrite);
			string xml;
			opened.GetXml(null, out xml);
			Assert.AreEqual("A1", (string)XElement.Parse(xml).Element("Track").Attribute("label"));
			Assert.AreEqual(ev, (string)XElement.Parse(xml).Descendants("Event").Single().Attribute("id"));

			// An editor made from XML keeps the track ids given there, so track index 0 reads as
			// "t1".
			ISimpleEditor8 fromXml = (ISimpleEditor8)mm.CreateEditorFromXml("V2://Edit/x.clip", "<Asset AssetId=\"{X}\"><Track id=\"t1\" label=\"V\" /></Asset>");
			Assert.AreEqual("t1", fromXml.GetTrackUuid("", 0));
			// The id given at creation is what GetAssetUri looks up on the volume after the save.
			mm.CreateEditorWithId("V2://Edit/id.clip", "{ID-1}").SaveAs("", "V2://Edit/id.clip");
			Assert.AreEqual("V2://Edit/id.clip", mm.GetAssetUri("V2", "{ID-1}"));
			Assert.AreEqual("News", ((ISimpleEditor8)mm.CreateEditorWithProperty("V2://Edit/p.clip", "category", "News")).GetProperty("category"));
		}

		[Test]
		public void ClipHeldForWritingIsEditedThroughTheServerThatHoldsIt()
		{
			AppServerMgrProxy mgr = AppServiceFixture.Connect();
			MediaMgrProxy mm = Open(mgr);
			string uri = "V3://Shared/s.clip";
			ISimpleEditor8 writer = (ISimpleEditor8)mm.GetEditor(uri, OpenMode.ReadWrite);
			// Setting accessServer and saving records which server holds the clip for writing.
			writer.SetProperty("accessServer", "localhost");
			writer.SaveAs("", uri);
			int sessions = mgr.AppServerCount;

			// A read-only open of the held clip must add one app-server session on the same
			// manager, which is the route the edit goes through.
			ISimpleEditor8 shared = (ISimpleEditor8)mm.GetEditor(uri, OpenMode.ReadOnly);
			Assert.AreEqual(sessions + 1, mgr.AppServerCount);
			shared.InsertSection("");
			shared.SaveAs("", uri);
			string xml;
			mm.GetEditor(uri, OpenMode.ReadOnly).GetXml(null, out xml);
			// The section inserted through the shared editor must be in the saved clip.
			Assert.AreEqual(1, XElement.Parse(xml).Elements("Section").Count());

			// Disposing the manager disposes its editors and ends the remote session
			mm.Dispose();
			Assert.AreEqual(sessions, mgr.AppServerCount);
		}

		[Test]
		public void PermissionsAreSetEditedThroughMediaSecurityAndReadBack()
		{
			MediaMgrProxy mm = Open();
			mm.CreateBin("V4", "Secured");
			// The bin starts with the single Everyone entry (S-1-1-0), with every Allow flag set.
			mm.SetXmlPermissions("V4", "Secured", Security(Entity("S-1-1-0", "1010101010")));
			string xml;
			mm.GetXmlPermissions("V4", "Secured", out xml);
			// MediaSecurity is given the host and the manager, so Serialize writes the edited set
			// back through mm.
			MediaSecurity ms = new MediaSecurity(xml, "V4", "Secured", mm.HostName, mm);
			Assert.IsTrue(ms.AddNewGroup("TESTDOM\\tester"));
			string sid = MediaSecurity.GetSid("TESTDOM\\tester");
			// Delete moves from allow to deny for the new group. Everyone is then removed by name.
			ms.BinPermissions(sid).Delete.Allow = false;
			ms.BinPermissions(sid).Delete.Deny = true;
			ms.RemoveGroup("Everyone");
			ms.Serialize();
			mm.GetXmlPermissions("V4", "Secured", out xml);
			// After Serialize, only the new group is left, stored under its SID with DeleteDeny
			// set.
			Assert.AreEqual(sid, (string)XElement.Parse(xml).Descendants("Entity").Single().Attribute("User"));
			Assert.AreEqual("1", (string)EntityOf(xml, sid).Attribute("DeleteDeny"));
		}

		[Test]
		public void AccountsAreCheckedAndABadSidDoesNotEndTheService()
		{
			// The AppService dies of an unhandled exception; the test host only reports it (legacy policy).
			object unhandled = null;
			// Records any unhandled exception raised in this domain while the account checks run.
			UnhandledExceptionEventHandler report = (s, e) => unhandled = e.ExceptionObject;
			AppDomain.CurrentDomain.UnhandledException += report;
			MediaMgrProxy mm = Open();
			Assert.IsTrue(mm.CheckForValidAccount("TESTDOM\\tester", false));
			Assert.IsTrue(mm.CheckForValidAccount("S-1-1-0", true));
			Assert.IsFalse(mm.CheckForValidAccount("TESTDOM\\nobody", false));
			// A malformed SID must yield false, not an exception.
			Assert.IsFalse(mm.CheckForValidAccount("not-a-sid", true));
			// The pause leaves time for an exception from another thread to reach the handler
			// before it is removed.
			Thread.Sleep(200);
			AppDomain.CurrentDomain.UnhandledException -= report;
			Assert.IsNull(unhandled);
		}

		[Test]
		public void MediaSecurityParsesEntriesAndDefaults()
		{
			// Empty XML gives the default pair of Administrators (S-1-5-32-544) and Everyone, both
			// allowed full control.
			MediaSecurity defaults = new MediaSecurity("", "V", "B");
			CollectionAssert.AreEquivalent(new[] { "S-1-5-32-544", "S-1-1-0" }, defaults.permissionsLD.Keys);
			Assert.IsTrue(defaults.BinPermissions("S-1-5-32-544").FullControl.Allow && defaults.BinPermissions("S-1-1-0").Delete.Allow);

			// Flags "0010000001" set ExploreAllow (index 2) and DeleteDeny (index 9). The Replace
			// turns the self-closing Entity into one that holds an Inherited child.
			string named = Entity("OTHERDOM\\ed", "0010000001").Replace("/>", "><Inherited ExploreAllow=\"0\" /></Entity>");
			MediaSecurity ms = new MediaSecurity(Security(named, Entity("S-1-1-0", "1000000000")), "V", "B");
			// The entry written under another domain is expected to be found under this host's
			// name.
			MediaPermissionInfo ed = ms.BinPermissions(Dns.GetHostName() + "\\ed");
			Assert.IsFalse(ed.IsSID);
			Assert.IsTrue(ed.Explore.Allow && ed.Delete.Deny && ed.Explore.AllowInherited);
			Assert.IsFalse(ed.FullControl.Allow || ed.Delete.Allow || ed.Explore.DenyInherited);
			Assert.IsTrue(ms.BinPermissions("S-1-1-0").IsSID && ms.BinPermissions("S-1-1-0").FullControl.Allow);
			// AddNewGroup returns false when the group is already in the set.
			Assert.IsFalse(ms.AddNewGroup("Everyone"));
		}

		/// <summary>
		/// Signs in for a token, then runs the four checks in the order explore bin, rename clip,
		/// delete clip, change permissions.
		/// </summary>
		private static bool[] Checks(string user, string password, string permissions)
		{
			IntPtr token = (IntPtr)new UserCredentials2(user, password, "", false).GetUserToken();
			MediaAccessSrv ma = new MediaAccessSrv();
			return new[] { ma.IsExploreBinAllowed(permissions, "V", "B", token), ma.IsRenameClipAllowed(permissions, "V", "B", token),
				ma.IsDeleteClipAllowed(permissions, "V", "B", token), ma.CanChangePermissions(permissions, "V", "B", token) };
		}

		[Test]
		public void AccessChecksLetAnyDenyWinAndReadTheDeleteFlags()
		{
			// everyone allows full control. restricted sets only FullDeny (index 1).
			string everyone = Entity("S-1-1-0", "1000000000"), restricted = Entity(".\\" + Restricted, "0100000000");
			Assert.AreEqual(new[] { true, true, true, true }, Checks(Standard, StandardPw, Security(everyone, restricted)));
			// The restricted account is denied everything whichever entry comes first, so a deny
			// wins over the Everyone allow.
			Assert.AreEqual(new[] { false, false, false, false }, Checks(Restricted, RestrictedPw, Security(everyone, restricted)));
			Assert.AreEqual(new[] { false, false, false, false }, Checks(Restricted, RestrictedPw, Security(restricted, everyone)));
			// A user named in none of the entries gets nothing, even though another account is
			// allowed full control.
			Assert.AreEqual(new[] { false, false, false, false }, Checks(Standard, StandardPw, Security(Entity(".\\" + Restricted, "1000000000"))));
			// "0010001001" gives ExploreAllow, WriteAllow and DeleteDeny. Explore and rename pass,
			// while delete and change permissions fail.
			Assert.AreEqual(new[] { true, true, false, false }, Checks(Standard, StandardPw, Security(Entity("S-1-1-0", "0010001001"))));
			// off a media server the FTP account movie has what the ACL gives, and may not change permissions
			Assert.AreEqual(new[] { true, true, false, false }, Checks("movie", "movie-pw", Security(Entity("S-1-1-0", "0010001001"))));
			// An empty permission string allows every check.
			Assert.AreEqual(new[] { true, true, true, true }, Checks(Restricted, RestrictedPw, ""));
			// a failed sign-in (token 0) is denied where Everyone is allowed
			Assert.AreEqual(new[] { false, false, false, false }, Checks(Standard, "wrong", Security(everyone)));
		}

		[Test, Apartment(ApartmentState.STA)]
		public void PermissionsDialogShowsABinsEntriesAndSavesAChange()
		{
			// Without a display the WinForms dialog cannot open, so the test is skipped.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
			{
				Assert.Ignore("needs a display: run the tests under xvfb-run");
			}
			MediaMgrProxy mm = Open();
			mm.CreateBin("V5", "Dialog");
			mm.SetXmlPermissions("V5", "Dialog", Security(Entity("S-1-1-0", "1010101010"), Entity("TESTDOM\\tester", "1010101010")));
			string[] shown = null;
			EventHandler idle = null;
			// Runs on the idle of the dialog's message loop until the Permissions form is open,
			// then unhooks itself so it acts once. It reads the listed names, selects the second
			// entry, ticks Delete Deny and presses OK, which closes the dialog and lets
			// ShowPermissionsDialog return.
			idle = (s, e) =>
			{
				Form form = Application.OpenForms.OfType<Permissions>().FirstOrDefault();
				if (form != null)
				{
					Application.Idle -= idle;
					ListView list = (ListView)form.Controls.Find("listViewGroups", true)[0];
					shown = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
					list.Items[1].Selected = true;
					((CheckBox)form.Controls.Find("checkBoxDeleteDeny", true)[0]).Checked = true;
					((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
				}
			};
			Application.Idle += idle;
			mm.ShowPermissionsDialog("V5", "Dialog", "localhost", "MediaSuite", "MediaApp");

			// Everyone is shown with an empty domain, and the tester under this host's name.
			// Ticking Delete Deny also clears FullAllow for the tester, while Everyone's entry
			// keeps full control.
			string tester = Dns.GetHostName() + "\\tester", xml;
			Assert.AreEqual(new[] { "\\Everyone", tester }, shown);
			mm.GetXmlPermissions("V5", "Dialog", out xml);
			Assert.AreEqual(new[] { "0", "1" }, new[] { (string)EntityOf(xml, tester).Attribute("FullAllow"), (string)EntityOf(xml, tester).Attribute("DeleteDeny") });
			Assert.AreEqual("1", (string)EntityOf(xml, "S-1-1-0").Attribute("FullAllow"));
		}
	}
}
