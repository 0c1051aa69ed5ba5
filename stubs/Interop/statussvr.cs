// Stand-in for the engine's COM server statussvr (the M-series status server), kept plain. The state is the
// machine's, so every StatusSvrClass in the process shares it (static): the system mode set is read back; restart,
// shutdown, shell and system-message requests do nothing but are recorded (LastRequest is the latest);
// a running stand-in reports RUNNING / ALIVE; GetValue answers "" for an id component unless SetValue gave it one.
// The enum numbers are those of IxmeZo.Mseries.Status.BootStage/BootCode/IdComp, which Status.cs casts by value.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Interop.statussvr
{
	public enum _BootStage
	{
		UNKNOWN = 0,
		RUNNING = 1,
	}

	public enum _BootCode
	{
		UNKNOWN = 0,
		ALIVE = 1,
	}

	public enum _IdComp
	{
		platform = 0,
		model = 1,
		serialNum = 2,
		softwareVersion = 3,
		realTimeVersion = 4,
		dbDescription = 5,
		fileSystemDescription = 6,
		codecBoard = 7,
	}

	public interface IStatusSvr
	{
		void GetSystemMode(out int mode);
		void RunWindowsShell();
		void SetSystemMode(int mode);
		void SystemRestart();
		void SystemShutdown();
	}

	public interface IStartupStatus
	{
		void GetStatus(out _BootStage stage, out _BootCode code);
	}

	public interface IMseriesIdInfo
	{
		void GetValue(_IdComp idc, out string val);
	}

	public interface ISysMsg
	{
		void SendSysMsg(int msg, ref sbyte args);
	}

	public class StatusSvrClass : MarshalByRefObject, IStatusSvr, IStartupStatus, IMseriesIdInfo, ISysMsg
	{
		static readonly object sync = new object();
		static readonly List<string> requests = new List<string>();
		static readonly Dictionary<_IdComp, string> values = new Dictionary<_IdComp, string>();
		static int systemMode;

		public static string LastRequest { get { lock (sync) return requests.Count > 0 ? requests[requests.Count - 1] : ""; } }

		public static void SetValue(_IdComp idc, string val)
		{
			lock (sync)
				values[idc] = val ?? "";
		}

		static void Record(string request)
		{
			lock (sync)
				requests.Add(request);
		}

		public void GetSystemMode(out int mode) { lock (sync) mode = systemMode; }

		public void SetSystemMode(int mode) { lock (sync) systemMode = mode; }

		public void RunWindowsShell() { Record("RunWindowsShell"); }

		public void SystemRestart() { Record("SystemRestart"); }

		public void SystemShutdown() { Record("SystemShutdown"); }

		public void SendSysMsg(int msg, ref sbyte args)
		{
			Record(string.Format(CultureInfo.InvariantCulture, "SendSysMsg {0} {1}", msg, args));
		}

		public void GetStatus(out _BootStage stage, out _BootCode code)
		{
			stage = _BootStage.RUNNING;
			code = _BootCode.ALIVE;
		}

		public void GetValue(_IdComp idc, out string val)
		{
			lock (sync)
				if (!values.TryGetValue(idc, out val))
					val = "";
		}
	}
}
