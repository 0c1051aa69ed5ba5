/*
 * Runs a client against an AppService, given a host name, a user name and a password. The
 * credentials are set before Connect, and sign-in is checked before any other call, with exit code
 * 1 on either failure. It then prints the system status and session count, opens channel C1 under
 * the suite "ExampleSuite", prints who holds it, and closes the controller before the session.
 */
using System;
using IxmeZo.Mseries.AppServer;
using IxmeZo.Mseries.Control;
using IxmeZo.Mseries.Status;

namespace IxmeZo.Example
{
	/// <summary>
	/// Connects to an AppService, prints its status, and opens and closes a controller on "C1".
	/// Usage: mono Example.exe host user password
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			AppServerMgrProxy appServerMgr = new AppServerMgrProxy();
			appServerMgr.SetHost(args[0]);
			// The domain is left empty; the credentials must be set before Connect.
			appServerMgr.SetUserCredentials(args[1], args[2], "", false);
			if (!appServerMgr.Connect())
			{
				Console.WriteLine("Could not connect to " + args[0]);
				return 1;
			}
			if (!appServerMgr.IsUserAuthenticated())
			{
				Console.WriteLine("Sign-in refused for " + args[1]);
				return 1;
			}

			string systemMode;
			BootStage stage;
			BootCode code;
			appServerMgr.GetSystemStatus(out systemMode, out stage, out code);
			Console.WriteLine("System mode " + systemMode + ", boot stage " + stage + ", boot code " + code);
			Console.WriteLine("Sessions: " + appServerMgr.AppServerCount);

			bool isNew;
			// If a session for ExampleSuite already exists, it is reused and isNew is false.
			IAppServer appServer = appServerMgr.CreateAppServer("ExampleSuite", "Example", out isNew);
			// "C1" is resolved by label; isNew now tells whether the channel's broker was newly
			// made.
			ISimpleController controller = appServer.CreateController("Example", "C1", out isNew);
			Console.WriteLine("Opened channel C1 (new connection: " + isNew + "), state " + ((ISimplePlayerRecorder)controller).State);
			string machine, suite, user, app;
			// If another session already held C1, the output names that holder, not this client.
			appServer.GetChannelOwnerInfo("C1", out machine, out suite, out user, out app);
			Console.WriteLine("C1 is held by " + user + " of " + suite + " on " + machine + " for " + app);

			appServer.CloseController("C1");
			appServer.CloseConnection();
			// On the server, a close after CloseConnection returns at once because of the closed
			// flag.
			appServer.Dispose();
			// The count drops by one only if this run made the session.
			Console.WriteLine("Closed; sessions: " + appServerMgr.AppServerCount);
			appServerMgr.Disconnect();
			return 0;
		}
	}
}
