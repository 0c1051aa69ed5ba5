// Stand-in for the engine's COM server svrmon (the server monitor that Status.cs uses on a K2 server), kept plain.
// The state is the machine's, the one that the statussvr stand-in keeps: system messages are recorded there and id
// components are answered from there; a running stand-in reports RUNNING / ALIVE.
// The enum numbers are those of IxmeZo.Mseries.Status.BootStage/BootCode/IdComp, which Status.cs casts by value.
using System;

namespace Interop.svrmon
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

	public interface ISvrStartupStatus
	{
		void GetStatus(out _BootStage stage, out _BootCode code);
	}

	public interface ISvrInfo
	{
		void GetValue(_IdComp idc, out string val);
	}

	public interface ISvrSysMsg
	{
		void SendSysMsg(int msg, ref sbyte args);
	}

	public interface SvrMon : ISvrStartupStatus
	{
	}

	public class SvrMonClass : MarshalByRefObject, SvrMon, ISvrInfo, ISvrSysMsg
	{
		public void SendSysMsg(int msg, ref sbyte args)
		{
			new Interop.statussvr.StatusSvrClass().SendSysMsg(msg, ref args);
		}

		public void GetStatus(out _BootStage stage, out _BootCode code)
		{
			stage = _BootStage.RUNNING;
			code = _BootCode.ALIVE;
		}

		public void GetValue(_IdComp idc, out string val)
		{
			new Interop.statussvr.StatusSvrClass().GetValue((Interop.statussvr._IdComp)idc, out val);
		}
	}
}
