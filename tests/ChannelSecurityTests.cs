/*
 * Tests channel access security through AppServerProxy: a permission table is saved per channel
 * number and read back from other sessions, access checks answer for each caller's own
 * credentials, protocol credentials are kept per channel, and one permissions dialog lock is
 * shared by all sessions. Each test opens sessions under its own suite names, except where sharing
 * a session is the point. The dialog tests drive the modal form from a timer on its message loop
 * and rethrow any failure once the dialog has closed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using IxmeZo.Mseries.AppServer;
using IxmeZo.Mseries.ChannelAccessSecurity;

namespace IxmeZo.Tests
{
	/// <summary>
	/// Channel access security through the client library. The accounts ixchanok and ixchandeny
	/// (stubs/signin/signin.conf) are both in the group ixchanops. The dialog tests need a display
	/// (xvfb-run).
	/// </summary>
	[TestFixture]
	public class ChannelSecurityTests
	{
		private const string Ok = "TESTDOM\\ixchanok", OkPassword = "chanok-pw";
		/// <summary>
		/// Denied is in Group too, so only a deny entry by name keeps it out.
		/// </summary>
		private const string Denied = "TESTDOM\\ixchandeny", DeniedPassword = "chandeny-pw";
		private const string Group = "TESTDOM\\ixchanops";

		/// <summary>
		/// The cast to AppServerProxy is needed for the channel manager, the protocol credentials,
		/// the dialog lock and the dialog itself.
		/// </summary>
		private static AppServerProxy Open(string user, string password, string suite)
		{
			bool isNew;
			return (AppServerProxy)AppServiceFixture.Connect(user, password).CreateAppServer(suite, "ChannelSecurityTests", out isNew);
		}

		/// <summary>
		/// Entries are flat triples of user, allow and deny; for example Group, true, false,
		/// Denied, false, true saves two rows. The table is cleared first, so it holds only these
		/// entries even though channel numbers are shared by every test on the one service.
		/// </summary>
		private static IChannelPermissions SaveTable(AppServerProxy server, int chanNum, params object[] entries)
		{
			IChannelPermissions permissions = server.GetChannelManager().GetChannelPermissions(chanNum);
			permissions.Clear();
			for (int i = 0; i < entries.Length; i += 3)
			{
				permissions.AddUserPermissions((string)entries[i], (bool)entries[i + 1], (bool)entries[i + 2]);
			}
			permissions.Save();
			return permissions;
		}

		/// <summary>
		/// Packs one row as user, allow, deny, isValidAccount, so a single AreEqual compares the
		/// whole row.
		/// </summary>
		private static object[] Entry(IChannelPermissions permissions, int index)
		{
			string user;
			bool allow, deny, isValidAccount;
			permissions.GetUserPermissions(index, out user, out allow, out deny, out isValidAccount);
			return new object[] { user, allow, deny, isValidAccount };
		}

		[Test]
		public void ChannelPermissionsAreSavedAndReadBack()
		{
			using (AppServerProxy server = Open(Ok, OkPassword, "ChanSecTable"))
			{
				// A table saved with no entries allows access.
				Assert.IsTrue(SaveTable(server, 0).IsChannelAccessAllowed());
				SaveTable(server, 0, Group, true, false, Denied, false, true, "TESTDOM\\nobodyknown", true, false);

				// Read through another account's session in another suite: the saved table belongs
				// to the channel, not to the session that wrote it.
				IChannelPermissions permissions = Open(AppServiceFixture.User, AppServiceFixture.Password, "ChanSecOther").GetChannelManager().GetChannelPermissions(0);
				Assert.AreEqual(3, permissions.GetEntityCount());
				Assert.AreEqual(new object[] { Group, true, false, true }, Entry(permissions, 0));
				Assert.AreEqual(new object[] { Denied, false, true, true }, Entry(permissions, 1));
				// An unknown account is kept in the table but flagged as not valid.
				Assert.AreEqual(new object[] { "TESTDOM\\nobodyknown", true, false, false }, Entry(permissions, 2));
				// no impersonation on this call: it answers for the service's own account, which is not listed
				Assert.IsFalse(permissions.IsChannelAccessAllowed());
			}
		}

		[Test]
		public void ChannelAccessForUserFollowsTheSavedTableAndDenyWins()
		{
			using (AppServerProxy allowed = Open(Ok, OkPassword, "ChanSecAccess"))
			using (AppServerProxy sameSuite = Open(Denied, DeniedPassword, "ChanSecAccess"))
			using (AppServerProxy unlisted = Open(AppServiceFixture.User, AppServiceFixture.Password, "ChanSecUnlisted"))
			{
				SaveTable(allowed, 1, Group, true, false, Denied, false, true);
				Assert.IsTrue(allowed.IsChannelAccessAllowedForUser(1));
				// ixchandeny is allowed through the group, denied by name; it joined ixchanok's session,
				// yet the answer is for its own credentials
				Assert.IsFalse(sameSuite.IsChannelAccessAllowedForUser(1));
				// An account that is in neither the group nor the table is refused, unlike the
				// empty table of the test above.
				Assert.IsFalse(unlisted.IsChannelAccessAllowedForUser(1));
			}
		}

		[Test]
		public void ProtocolCredentialsAreKeptPerChannelAndChecked()
		{
			using (AppServerProxy server = Open(AppServiceFixture.User, AppServiceFixture.Password, "ChanSecProtocol"))
			{
				server.SetProtocolUser(1, "ixchanok");
				server.SetProtocolPassword(1, OkPassword);
				server.SetProtocolDomain(1, "TESTDOM");
				Assert.AreEqual(new[] { "ixchanok", OkPassword, "TESTDOM" }, new[] { server.GetProtocolUser(1), server.GetProtocolPassword(1), server.GetProtocolDomain(1) });
				Assert.AreEqual("ixchanok", server.GetChannelManager().GetChannelPermissions(1).ProtocolUser);
				// Channel 2 keeps its own protocol user; setting channel 1 does not change it.
				Assert.AreNotEqual("ixchanok", server.GetProtocolUser(2));

				// A known account with its password is accepted; the same account with a wrong
				// password is not.
				Assert.IsTrue(server.IsValidProtocolUser("ixchanok", OkPassword, "TESTDOM"));
				Assert.IsFalse(server.IsValidProtocolUser("ixchanok", "wrong", "TESTDOM"));
			}
		}

		[Test]
		public void PermissionsDialogLockHasOneHolder()
		{
			using (AppServerProxy first = Open(AppServiceFixture.User, AppServiceFixture.Password, "ChanSecLockA"))
			using (AppServerProxy second = Open(AppServiceFixture.User, AppServiceFixture.Password, "ChanSecLockB"))
			{
				Assert.IsTrue(first.ReservePermissionsDialogLock());
				Assert.IsFalse(second.ReservePermissionsDialogLock());
				first.UnreservePermissionsDialogLock();
				Assert.IsTrue(second.ReservePermissionsDialogLock());
				// Disposing the holding session releases its lock, so first can take it again.
				second.Dispose();
				Assert.IsTrue(first.ReservePermissionsDialogLock());
				// Released at the end, so the dialog test finds the lock free.
				first.UnreservePermissionsDialogLock();
			}
		}

		/// <summary>
		/// Opens the dialog as ShowPermissionsDialog does (modal) and acts on it from a timer of its loop.
		/// </summary>
		private static void OnDialog(AppServerProxy server, int chanNum, Action<ChannelPermissionsForm, DataGridView> act)
		{
			// An exception thrown in the Tick handler would escape into the modal loop, so it is
			// stored here and rethrown after ShowPermissionsDialog returns.
			Exception error = null;
			bool seen = false;
			using (Timer timer = new Timer { Interval = 300 })
			{
				timer.Tick += (s, e) =>
				{
					// Until the form is visible the tick does nothing and tries again 300 ms
					// later.
					ChannelPermissionsForm form = Application.OpenForms.OfType<ChannelPermissionsForm>().FirstOrDefault(f => f.Visible);
					if (form == null)
						return;
					// Stopped before acting, so a later tick cannot act on the same form a second
					// time.
					timer.Stop();
					seen = true;
					try { act(form, form.Controls.OfType<DataGridView>().Single()); }
					catch (Exception ex) { error = ex; }
					// A form that act left open, for example after a failed assertion, is closed
					// so that the modal call returns and the test does not hang.
					if (form.Visible)
						form.Close();
				};
				timer.Start();
				// The modal call blocks until the form closes; the timer's ticks run inside its
				// loop.
				server.ShowPermissionsDialog(chanNum, "C" + (chanNum + 1));
			}
			// False here means the dialog returned without a visible form ever being found.
			Assert.IsTrue(seen);
			if (error != null)
				throw error;
		}

		private static void Click(ChannelPermissionsForm form, string text)
		{
			// Single fails if no button, or more than one, has that text.
			form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
		}

		[Test]
		public void PermissionsDialogSavesAChangeAndOpensReadOnlyWhileLocked()
		{
			using (AppServerProxy server = Open(AppServiceFixture.User, AppServiceFixture.Password, "ChanSecDialog"))
			using (AppServerProxy other = Open(AppServiceFixture.User, AppServiceFixture.Password, "ChanSecDialogOther"))
			{
				IChannelPermissions permissions = SaveTable(server, 2, Group, true, false);
				OnDialog(server, 2, (form, grid) =>
				{
					Assert.AreEqual("Permissions for C3", form.Text);
					Assert.IsTrue(form.EnablePermissionsDialog);
					Assert.AreEqual(Group, grid.Rows[0].Cells[0].Value);
					// Cell 2 is the deny column, in the same order as Entry, so Group becomes
					// allowed and denied.
					grid.Rows[0].Cells[2].Value = true;
					form.Controls.OfType<TextBox>().Single().Text = Ok;
					Click(form, "Add");
					Click(form, "OK");
				});
				// The permissions object taken before the dialog reads back what OK saved: the
				// changed Group row and the added Ok row.
				Assert.AreEqual(2, permissions.GetEntityCount());
				Assert.AreEqual(new object[] { Group, true, true, true }, Entry(permissions, 0));
				Assert.AreEqual(new object[] { Ok, true, false, true }, Entry(permissions, 1));
				Assert.IsTrue(server.ReservePermissionsDialogLock(), "the dialog gave the lock back");
				server.UnreservePermissionsDialogLock();

				// While another session holds the lock, the dialog opened through server must come
				// up read-only.
				Assert.IsTrue(other.ReservePermissionsDialogLock());
				OnDialog(server, 2, (form, grid) =>
				{
					Assert.IsFalse(form.EnablePermissionsDialog);
					Assert.IsTrue(grid.ReadOnly);
					// The two rows are the table saved by the first dialog; Cancel then leaves it
					// as it is.
					Assert.AreEqual(2, grid.Rows.Count);
					Click(form, "Cancel");
				});
				// Released so that the lock is free for the rest of the tests.
				other.UnreservePermissionsDialogLock();
			}
		}
	}
}
