/*
 * Tests the AppService through the client library against the single service that
 * AppServiceFixture starts, each test signing in with AppServiceFixture.Connect. Status state is
 * static in the service's application domain, so the tests set and read it there through
 * InService; the test domain's own copy of StatusSvrClass is not the one the service uses. Session
 * and owner tests use their own suite names, because all tests share one service and its open
 * sessions.
 */
using System;
using NUnit.Framework;
using IxmeZo.Mseries.AppServer;
using IxmeZo.Mseries.Status;
using Interop.statussvr;

namespace IxmeZo.Tests
{
	[TestFixture]
	public class AppServiceTests
	{
		[Test]
		public void ConnectsToTheAppService()
		{
			// AppServerCount is only checked to be non-negative, since sessions left by other
			// tests may still be open.
			AppServerMgrProxy proxy = AppServiceFixture.Connect();
			Assert.IsTrue(proxy.IsConnected());
			Assert.GreaterOrEqual(proxy.AppServerCount, 0);

			// A proxy given no host has nothing to reach, and Connect answers false.
			AppServerMgrProxy noHost = new AppServerMgrProxy();
			Assert.IsFalse(noHost.Connect());
		}

		[Test]
		public void SignInAndRoleAreCheckedAndRefused()
		{
			AppServerMgrProxy proxy = AppServiceFixture.Connect();
			Assert.IsTrue(proxy.IsUserAuthenticated());
			// The test account passes for the group nogroup and fails for root.
			Assert.IsTrue(proxy.IsUserInRole("nogroup"));
			Assert.IsFalse(proxy.IsUserInRole("root"));
			// a role given by its Windows name
			Assert.IsTrue(AppServiceFixture.Connect("TESTDOM\\ixchanok", "chanok-pw").IsUserInRole("TESTDOM\\ixchanops"));

			// a null domain is taken from the user name
			AppServerMgrProxy nullDomain = new AppServerMgrProxy();
			nullDomain.SetHost("localhost");
			nullDomain.SetUserCredentials(AppServiceFixture.User, AppServiceFixture.Password, null, false);
			nullDomain.Connect();
			Assert.IsTrue(nullDomain.IsUserAuthenticated());

			// Connect still hands back a proxy; the wrong password shows only in the sign-in and
			// role answers.
			AppServerMgrProxy wrongPassword = AppServiceFixture.Connect(AppServiceFixture.User, "wrong");
			Assert.IsFalse(wrongPassword.IsUserAuthenticated());
			Assert.IsFalse(wrongPassword.IsUserInRole("nogroup"));
		}

		[Test]
		public void SystemStatusModeAndIdInfo()
		{
			AppServerMgrProxy proxy = AppServiceFixture.Connect();
			// The mode is a string and must come back as the same string; it is kept in the static
			// systemMode, so later tests see "2" too.
			proxy.SystemMode = "2";
			string mode;
			BootStage stage;
			BootCode code;
			proxy.GetSystemStatus(out mode, out stage, out code);
			Assert.AreEqual("2", mode);
			Assert.AreEqual(BootCode.ALIVE, code);
			Assert.AreEqual(BootStage.RUNNING, stage);

			// Run in the service's domain, SetValue fills the dictionary that the service's
			// GetValue reads; run here, it would change only this domain's copy.
			AppServiceFixture.InService(() => StatusSvrClass.SetValue(_IdComp.serialNum, "SN-1234"));
			string val;
			proxy.GetMSeriesIdInfo(IdComp.serialNum, out val);
			Assert.AreEqual("SN-1234", val);
		}

		[Test]
		public void RestartShutdownAndSystemMessageReachStatus()
		{
			AppServerMgrProxy proxy = AppServiceFixture.Connect();
			proxy.SystemRestart();
			// LastRequest is the latest recorded request, so each assertion checks the call just
			// made.
			Assert.AreEqual("SystemRestart", AppServiceFixture.InService(() => StatusSvrClass.LastRequest));
			proxy.SystemShutdown();
			Assert.AreEqual("SystemShutdown", AppServiceFixture.InService(() => StatusSvrClass.LastRequest));
			sbyte args = 7;
			proxy.SendSysMsg(3, ref args);
			// Only the prefix is checked: the record is "SendSysMsg 3 " followed by the args byte
			// as it reached the service.
			StringAssert.StartsWith("SendSysMsg 3", (string)AppServiceFixture.InService(() => StatusSvrClass.LastRequest));
		}

		[Test]
		public void SessionIsOpenedReusedSuspendedAndClosed()
		{
			AppServerMgrProxy proxy = AppServiceFixture.Connect();
			// The count is taken first, so the +1 check holds whatever other sessions are open.
			int before = proxy.AppServerCount;
			bool isNew;
			IAppServer first = proxy.CreateAppServer("SessionSuite", "Tests", out isNew);
			Assert.IsTrue(isNew);
			// The same suite and application name joins the open session: isNew is false and the
			// Guid is the same.
			IAppServer again = proxy.CreateAppServer("SessionSuite", "Tests", out isNew);
			Assert.IsFalse(isNew);
			Assert.AreEqual(first.Guid, again.Guid);
			Assert.AreEqual(before + 1, proxy.AppServerCount);

			int suspended = proxy.SuspendedServerCount;
			// Suspending through first shows through again, since both are one session.
			first.SuspendConnection();
			Assert.IsTrue(again.IsSuspended);
			Assert.AreEqual(suspended + 1, proxy.SuspendedServerCount);

			// Closing removes the session, so the count returns to before and the next
			// CreateAppServer for the suite makes a new one.
			first.CloseConnection();
			Assert.AreEqual(before, proxy.AppServerCount);
			proxy.CreateAppServer("SessionSuite", "Tests", out isNew);
			Assert.IsTrue(isNew);
		}

		[Test]
		public void SuiteAndChannelOwnerInfo()
		{
			AppServerMgrProxy proxy = AppServiceFixture.Connect();
			bool isNew;
			IAppServer appServer = proxy.CreateAppServer("OwnerSuite", "OwnerApp", out isNew);
			string machine, suite, user, app;
			proxy.GetSuiteOwnerInfo("OwnerSuite", out machine, out user);
			Assert.AreEqual(System.Net.Dns.GetHostName(), machine);
			Assert.AreEqual(AppServiceFixture.User, user);

			appServer.CreateController("OwnerApp", "C4", out isNew);
			proxy.GetChannelOwnerInfo("C4", out machine, out suite, out user, out app);
			Assert.AreEqual(new[] { "OwnerSuite", AppServiceFixture.User, "OwnerApp" }, new[] { suite, user, app });

			appServer.CloseController("C4");
			// Once its controller is closed the channel has no owner, and the suite comes back
			// empty.
			proxy.GetChannelOwnerInfo("C4", out machine, out suite, out user, out app);
			Assert.AreEqual("", suite);
			appServer.CloseConnection();

			// a client that sets no credentials is its own account, domain first
			AppServerMgrProxy anonymous = new AppServerMgrProxy();
			anonymous.SetHost("localhost");
			anonymous.Connect();
			appServer = anonymous.CreateAppServer("AnonymousOwnerSuite", "OwnerApp", out isNew);
			anonymous.GetSuiteOwnerInfo("AnonymousOwnerSuite", out machine, out user);
			Assert.AreEqual(Environment.UserDomainName + "\\" + Environment.UserName, user);
			appServer.CloseConnection();
		}

		[Test]
		public void LicenceIsRefused()
		{
			object timeoutArray;
			// The channel licence is refused; the timeout array is not checked.
			Assert.IsFalse(AppServiceFixture.Connect().IsLicenseValid("Channel", 1, 0, out timeoutArray));
		}
	}
}
