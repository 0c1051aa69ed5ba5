namespace IxmeZo.Mseries.Status
{
	// BootStage, BootCode and IdComp are cast by value to and from the native enums of
	// Interop.statussvr and Interop.svrmon, so each member keeps the native member's number.
	public enum BootStage
	{
		UNKNOWN = 0,
		RUNNING = 1,
	}

	public enum BootCode
	{
		UNKNOWN = 0,
		ALIVE = 1,
	}

	public enum IdComp
	{
		platform,
		model,
		serialNum,
		softwareVersion,
		realTimeVersion,
		dbDescription,
		fileSystemDescription,
		codecBoard,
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
		void GetStatus(out BootStage stage, out BootCode code);
	}

	public interface IMseriesIdInfo
	{
		void GetValue(IdComp idc, out string val);
	}

	public interface ISysMsg
	{
		void SendSysMsg(int msg, ref sbyte args);
	}
}
