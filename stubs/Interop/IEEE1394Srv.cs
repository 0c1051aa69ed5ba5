// Stand-in for the engine's COM server IEEE1394Srv (DV camera capture over FireWire), kept plain. There is no camera
// here: IsDeviceConnected reports 0 and what only the device could say (its mode and format, frame rate, dropped
// frames, progress, remaining tape, transfer and seek results) is 0 or "". The device belongs to the machine, so every
// DVCaptureClass in the process shares what it is told (static): initialization, host format, preview window
// settings, the last uml imported and exported, the last transport command (TransportState) and the timecode of the
// last SeekTimecode; the owner info from SetOwnerInfo belongs to the instance.
using System;
using System.Globalization;

namespace Interop.IEEE1394Srv
{
	/// <summary>
	/// Records what callers tell the capture device and answers queries from that record, all under
	/// the one static lock sync. Every transport call goes through Transport, which keeps only the
	/// latest command name and its argument, so a Stop after a Run leaves just "Stop". SeekTimecode
	/// stores its timecode as invariant-culture text and then records "SeekTimecode"; GetTimecode
	/// returns that text, or "" before any seek. Import clears the stored duration, while
	/// FixedLengthImport keeps it as text. No call needs another first: nothing here reads
	/// initialized before acting.
	/// </summary>
	public interface IDVCapture
	{
		void SetPreviewWindowForeground();
		void FixedLengthImport(string uml, string sysVideoFmt, object duration);
		void SetPreviewWindowMessageDrain(int hwndMessageWindow);
		void GetXfrResult(out int xfrHR);
		object GetPreviewWindowHandle();
		void GetFrameRate(out int frameRate);
		void IsDeviceConnected(out int connected);
		void GetDroppedFrames(out int dropped);
		void FastForward(int withPreview);
		void ShuttleForward(int speed);
		void Pause(int freezeOnly);
		void GetSeekResult(out int isSeeking, out int seekHR);
		void ShuttleReverse(int speed);
		void GetDeviceMode(out int mode);
		void GetTimecode(out string timecode);
		void Initialize(int bimport);
		void GetRemaining(out string timecode);
		void Export(string uml);
		void ProvidesPreview();
		void InitializeEx(int bimport, int preview);
		void SetPreviewWindowStyleEx(int wsStyle);
		void Run();
		void Stop();
		void SingleFrameMove(int forward);
		void SetHostFormat(int format);
		void SetParentWindow(int hwndParent);
		void GetDeviceFormat(out int format);
		void SetPreviewWindowPos(int left, int top, int width, int height, int visible);
		void Import(string uml, string sysVideoFmt);
		void SetPreviewWindowStyle(int wsStyle);
		void SetPreviewWindowOwner(int hwndOwner);
		void SeekTimecode(object timecode);
		void Rewind(int withPreview);
		void GetProgress(out int progress);
	}

	public interface IAppServerLogOwner
	{
		void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken);
	}

	public class DVCaptureClass : MarshalByRefObject, IDVCapture, IAppServerLogOwner
	{
		static readonly object sync = new object();
		string suite = "", user = "", app = "", appServerUuid = "";
		int chanMask, userToken;
		static bool initialized;
		static int importMode, previewMode, hostFormat;
		static int parentWindow, ownerWindow, messageDrain, style, styleEx, left, top, width, height, visible;
		static bool foreground;
		static string importUml = "", importFormat = "", importDuration = "", exportUml = "";
		static string transportState = "", timecode = "";
		static int transportArg;

		public static bool Initialized { get { lock (sync) return initialized; } }
		public static string LastImportUml { get { lock (sync) return importUml; } }
		public static string LastExportUml { get { lock (sync) return exportUml; } }
		public static string TransportState { get { lock (sync) return transportState; } }

		public void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
			lock (sync)
			{
				this.suite = suite ?? ""; this.user = user ?? ""; this.app = app ?? ""; this.appServerUuid = appServerUuid ?? "";
				this.chanMask = chanMask; this.userToken = userToken;
			}
		}

		public void Initialize(int bimport)
		{
			lock (sync) { initialized = true; importMode = bimport; }
		}

		public void InitializeEx(int bimport, int preview)
		{
			lock (sync) { initialized = true; importMode = bimport; previewMode = preview; }
		}

		public void SetHostFormat(int format) { lock (sync) hostFormat = format; }

		public void SetParentWindow(int hwndParent) { lock (sync) parentWindow = hwndParent; }

		public void SetPreviewWindowOwner(int hwndOwner) { lock (sync) ownerWindow = hwndOwner; }

		public void SetPreviewWindowMessageDrain(int hwndMessageWindow) { lock (sync) messageDrain = hwndMessageWindow; }

		public void SetPreviewWindowStyle(int wsStyle) { lock (sync) style = wsStyle; }

		public void SetPreviewWindowStyleEx(int wsStyle) { lock (sync) styleEx = wsStyle; }

		public void SetPreviewWindowForeground() { lock (sync) foreground = true; }

		public void SetPreviewWindowPos(int left, int top, int width, int height, int visible)
		{
			lock (sync) { DVCaptureClass.left = left; DVCaptureClass.top = top; DVCaptureClass.width = width; DVCaptureClass.height = height; DVCaptureClass.visible = visible; }
		}

		// No preview window is made here, so there is no handle.
		public object GetPreviewWindowHandle() { return 0; }

		public void ProvidesPreview() { }

		public void Import(string uml, string sysVideoFmt)
		{
			lock (sync) { importUml = uml ?? ""; importFormat = sysVideoFmt ?? ""; importDuration = ""; }
		}

		public void FixedLengthImport(string uml, string sysVideoFmt, object duration)
		{
			lock (sync) { importUml = uml ?? ""; importFormat = sysVideoFmt ?? ""; importDuration = Convert.ToString(duration, CultureInfo.InvariantCulture) ?? ""; }
		}

		public void Export(string uml) { lock (sync) exportUml = uml ?? ""; }

		public void Run() { Transport("Run", 0); }

		public void Stop() { Transport("Stop", 0); }

		public void Pause(int freezeOnly) { Transport("Pause", freezeOnly); }

		public void FastForward(int withPreview) { Transport("FastForward", withPreview); }

		public void Rewind(int withPreview) { Transport("Rewind", withPreview); }

		public void ShuttleForward(int speed) { Transport("ShuttleForward", speed); }

		public void ShuttleReverse(int speed) { Transport("ShuttleReverse", speed); }

		public void SingleFrameMove(int forward) { Transport("SingleFrameMove", forward); }

		public void SeekTimecode(object timecode)
		{
			lock (sync)
			{
				DVCaptureClass.timecode = Convert.ToString(timecode, CultureInfo.InvariantCulture) ?? "";
				Transport("SeekTimecode", 0);
			}
		}

		void Transport(string command, int arg)
		{
			lock (sync) { transportState = command; transportArg = arg; }
		}

		public void GetTimecode(out string timecode) { lock (sync) timecode = DVCaptureClass.timecode; }

		public void IsDeviceConnected(out int connected) { connected = 0; }

		public void GetDeviceMode(out int mode) { mode = 0; }

		public void GetDeviceFormat(out int format) { format = 0; }

		public void GetFrameRate(out int frameRate) { frameRate = 0; }

		public void GetDroppedFrames(out int dropped) { dropped = 0; }

		public void GetProgress(out int progress) { progress = 0; }

		public void GetRemaining(out string timecode) { timecode = ""; }

		public void GetXfrResult(out int xfrHR) { xfrHR = 0; }

		public void GetSeekResult(out int isSeeking, out int seekHR) { isSeeking = 0; seekHR = 0; }
	}
}
