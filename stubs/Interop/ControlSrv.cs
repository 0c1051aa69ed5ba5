// Stand-in for the video engine's COM server ControlSrv (the channel controller). Kept plain, not
// the engine: it records per channel what it is told (loaded clips, states, properties) in Engine
// and reports that back; anything else answers the type's empty value.
using System;
using System.Linq;

namespace Interop.ControlSrv
{
	public interface ISimpleController
	{
		void OpenChannel(object chan);
		void RefreshChannelConfig(string changeHint);
		string GenerateUniqueName(string seed, string delimiter);
		void CloseChannel();
		object GetResourceStatus(string resType, int resNum, string statusQuery);
		void GetCurrentBin(ref string volume, ref string bin);
		object GetStatusRange(string statusQuery, ref int startTick, ref int endTick);
		void SetChannelProperty(string propertyName, object propertyValue);
		object GetResourceStatusRange(string resType, int resNum, string statusQuery, ref int startTick, ref int endTick);
		object GetStatus(string statusQuery);
		object GetChannelProperty(string propertyQuery);
		void SetResourceProperty(string resType, int resNum, string propertyName, object propertyValue);
		void SetResourcePropertyEx(string resType, int resNum, string propertyName, object propertyValue, bool persist);
		void GetStorage(string volume, out int totalStorage, out int remainingStorage, ref object timeRemaining);
		object GetResourceProperty(string resType, int resNum, string propertyQuery);
		void SetCurrentBin(string volume, string bin);
	}

	public interface ISimpleController2
	{
		object GetScheduleEditor();
	}

	public interface ISimpleControllerAdmin
	{
		void StartScheduler(string xml);
	}

	public interface ISimplePlayerRecorder
	{
		object GetProperty(string propertyQuery);
		void Cue(object timecode);
		string State { get; }
		void FastForward();
		void BeginContextChange();
		void CueRecord(object timecode);
		void New(string name);
		bool IsUnderConstruction { get; }
		bool IsCued { get; }
		bool LoopPlayMode { get; set; }
		void SetEndLimit(object maxPos);
		void SetStartLimit(object minPos);
		bool SuspendContinuousRecord { set; }
		string EndMode { get; set; }
		void Play();
		void ClearEndLimit();
		void ShuttlePlay(float shuttleRate);
		bool IsLoaded { get; }
		void NextFrame();
		void ClearStartLimit();
		string IdleMode { get; set; }
		void CommitContextChange(string contextTrigger);
		void Record();
		void CueReverse(object tcOffset);
		void CueEnd();
		void Eject();
		void SetContinuousRecord(bool contRec, object length);
		object GetEditor();
		void Stop();
		void Load(string uri);
		void ScheduleContextChange(string condition, object value);
		void CueStart();
		void CancelAllScheduledChanges(string condition);
		void CancelScheduledChange(string condition, object value);
		void Rewind();
		void CueForward(object tcOffset);
		bool PlaybackEtoE { get; set; }
		void SetRecordLength(object length);
		void PrevFrame();
	}

	public interface ISimplePlayerRecorder2
	{
		void JogPlay(float jogRate);
	}

	public interface ISimplePlayerRecorder3
	{
		void SetSplicePoint(byte type, uint id, string propertySpec, object value, out int fieldPos, out string timecode);
	}

	public interface ITwoHeadPlayerRecorder
	{
		void LoadPreview(string uri);
		string PreviewState { get; }
		void CancelScheduledPreviewChange(string condition, object value);
		object GetPreviewProperty(string propertyQuery);
		void EjectPreview();
		void CancelAllScheduledPreviewChanges(string condition);
		void BeginPreviewContextChange();
		void NewPreview(string name);
		bool IsPreviewCued { get; }
		bool IsPreviewLoaded { get; }
		string ActivateMode { get; set; }
		object GetPreviewEditor();
	}

	public interface IMultiCamRecorder
	{
		void NewMultiCam(string name1, string name2);
	}

	public interface IMultiCamPlayer
	{
		void LoadMultiCam(string name1, string name2);
	}

	public interface IMultiCam3
	{
		void LoadMultiCam3(string name1, string name2, string name3);
		void NewMultiCam3(string name1, string name2, string name3);
	}

	public interface ISubchannel
	{
		void BeginSubContextChange();
		void BeginSubPreviewContextChange();
		void CancelAllScheduledSubChanges(string condition);
		void CancelAllScheduledSubPreviewChanges(string condition);
		void CancelScheduledSubChange(string condition, object value);
		void CancelScheduledSubPreviewChange(string condition, object value);
		void EjectSubPreview();
		void EjectSubchan();
		object GetSubEditor();
		object GetSubPreviewEditor();
		object GetSubPreviewProperty(string propertyQuery);
		object GetSubProperty(string propertyQuery);
		bool IsSubPreviewCued { get; }
		bool IsSubPreviewLoaded { get; }
		bool IsSubchanCued { get; }
		bool IsSubchanLoaded { get; }
		void LoadSubPreview(string uri);
		void LoadSubchan(string uri);
		void NewSubPreview(string name);
		void NewSubchan(string name);
		string SubPreviewState { get; }
		string SubchanState { get; }
	}

	public interface IUltraZoom
	{
		void ClearRegisters(int regIndex, int count);
		bool Connected();
		object GetConfigProperty(string spec);
		void GetPosition(out float x, out float y, out float scale);
		void GetRegister(int regIndex, out float x, out float y, out float scale);
		void LearnRegister(int regIndex);
		void Pan(float x, float y, int duration);
		void RecallRegister(int regIndex, int duration);
		void SetConfigProperty(string spec, object value);
		void SetPosition(float x, float y, float scale, int duration);
		void SetRegister(int regIndex, float x, float y, float scale, int duration);
		void Zoom(float scale, int duration);
	}

	public interface IAppServerLogOwner
	{
		void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken);
	}

	public interface IAppServerCredentials
	{
		void SetCredentials(string user, string password, string domain, bool encrypted);
	}

	// Heads: "main", "preview", "sub", "subpreview", and "cam2"/"cam3" for multi-camera clips.
	// GetStatus/GetProperty of a head answer "State", "Uri", a stored head setting, then a channel property.
	public class SimpleControllerClass : MarshalByRefObject, ISimpleController, ISimpleController2, ISimpleControllerAdmin,
		ISimplePlayerRecorder, ISimplePlayerRecorder2, ISimplePlayerRecorder3, ITwoHeadPlayerRecorder, IMultiCamRecorder,
		IMultiCamPlayer, IMultiCam3, ISubchannel, IUltraZoom, IAppServerLogOwner, IAppServerCredentials
	{
		private Engine.Channel chan;
		private string suite, user, app, appServerUuid, credUser, credDomain;
		private int chanMask;

		private Engine.Channel Chan => chan ?? throw new InvalidOperationException("channel is not open");

		private void Do(string head, Action<Engine.Head> action)
		{
			lock (Engine.Sync)
			{
				action(Chan.Head(head));
				chan.Updates++;
			}
		}

		private T Get<T>(string head, Func<Engine.Head, T> get)
		{
			lock (Engine.Sync)
			{
				return get(Chan.Head(head));
			}
		}

		private void SetState(string head, string state) => Do(head, h => h.State = state);

		private void Set(string head, string name, object value) => Do(head, h => h.Props[name] = value);

		private T Setting<T>(string head, string name) => Get(head, h => h.Props.TryGetValue(name, out object v) && v is T ? (T)v : default(T));

		private void Load(string head, string uri) => Do(head, h =>
		{
			h.Uri = uri;
			h.State = "loaded";
			h.UnderConstruction = false;
			h.Editor = null;
		});

		// A new clip goes into the channel's current bin unless its name is a full uri.
		private void New(string head, string name) => Do(head, h =>
		{
			string uri = name != null && name.Contains("://") || chan.Volume == null ? name : Engine.Child(Engine.BinUri(chan.Volume, chan.Bin), name);
			if (!string.IsNullOrEmpty(uri))
			{
				Engine.PutAsset(uri);
			}
			h.Uri = uri == null ? null : Engine.Norm(uri);
			h.State = "loaded";
			h.UnderConstruction = true;
			h.Editor = null;
		});

		private void Eject(string head) => Do(head, h =>
		{
			h.Uri = null;
			h.State = "ejected";
			h.UnderConstruction = false;
			h.Editor = null;
		});

		private object Query(string head, string query) => Engine.Locked(() => Chan.Query(head, query));

		private object Editor(string head) => Get(head, h =>
		{
			if (h.Editor == null || h.Editor.Detached)
			{
				h.Editor = new EditMgr.SimpleEditorClass(h.Uri, 1, null);
			}
			return h.Editor;
		});

		private static string ResKey(string resType, int resNum, string name) => resType + ":" + resNum + ":" + name;

		// ISimpleController
		public void OpenChannel(object chan)
		{
			lock (Engine.Sync)
			{
				this.chan = Engine.GetChannel(Engine.Text(chan));
			}
		}

		public void RefreshChannelConfig(string changeHint)
		{
		}

		public string GenerateUniqueName(string seed, string delimiter)
		{
			lock (Engine.Sync)
			{
				string bin = Chan.Volume == null ? null : Engine.BinUri(chan.Volume, chan.Bin);
				string name = seed;
				for (int n = 1; Engine.Assets.Values.Any(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase) && (bin == null || string.Equals(Engine.BinUri(a.Volume, a.Bin), bin, StringComparison.OrdinalIgnoreCase))); n++)
				{
					name = seed + delimiter + n;
				}
				return name;
			}
		}

		public void CloseChannel()
		{
			chan = null;
		}

		public object GetResourceStatus(string resType, int resNum, string statusQuery) => GetResourceProperty(resType, resNum, statusQuery);

		public void GetCurrentBin(ref string volume, ref string bin)
		{
			lock (Engine.Sync)
			{
				volume = Chan.Volume ?? "";
				bin = chan.Bin ?? "";
			}
		}

		public object GetStatusRange(string statusQuery, ref int startTick, ref int endTick) => GetStatus(statusQuery);

		public void SetChannelProperty(string propertyName, object propertyValue)
		{
			lock (Engine.Sync)
			{
				Chan.Props[propertyName] = propertyValue;
				chan.Updates++;
			}
		}

		public object GetResourceStatusRange(string resType, int resNum, string statusQuery, ref int startTick, ref int endTick) => GetResourceProperty(resType, resNum, statusQuery);

		public object GetStatus(string statusQuery) => Query("main", statusQuery);

		public object GetChannelProperty(string propertyQuery)
		{
			lock (Engine.Sync)
			{
				return Chan.Props.TryGetValue(propertyQuery, out object v) ? v : null;
			}
		}

		public void SetResourceProperty(string resType, int resNum, string propertyName, object propertyValue) => SetChannelProperty(ResKey(resType, resNum, propertyName), propertyValue);

		public void SetResourcePropertyEx(string resType, int resNum, string propertyName, object propertyValue, bool persist) => SetResourceProperty(resType, resNum, propertyName, propertyValue);

		public void GetStorage(string volume, out int totalStorage, out int remainingStorage, ref object timeRemaining)
		{
			totalStorage = 0;
			remainingStorage = 0;
			timeRemaining = "";
		}

		public object GetResourceProperty(string resType, int resNum, string propertyQuery) => GetChannelProperty(ResKey(resType, resNum, propertyQuery));

		public void SetCurrentBin(string volume, string bin)
		{
			lock (Engine.Sync)
			{
				Chan.Volume = volume;
				chan.Bin = bin;
				chan.Updates++;
			}
		}

		// ISimpleController2, ISimpleControllerAdmin
		public object GetScheduleEditor()
		{
			lock (Engine.Sync)
			{
				return Chan.Schedule ?? (chan.Schedule = new EventServerLib.ScheduleEditorClass(chan.Key));
			}
		}

		public void StartScheduler(string xml) => SetChannelProperty("SchedulerXml", xml);

		// ISimplePlayerRecorder (the main head)
		public object GetProperty(string propertyQuery) => Query("main", propertyQuery);
		public void Cue(object timecode) => SetState("main", "cued");
		public string State => Get("main", h => h.State);
		public void FastForward() => SetState("main", "fastforwarding");
		public void BeginContextChange() { }
		public void CueRecord(object timecode) => SetState("main", "cued");
		public void New(string name) => New("main", name);
		public bool IsUnderConstruction => Get("main", h => h.UnderConstruction);
		public bool IsCued => Get("main", h => h.State == "cued");
		public bool LoopPlayMode { get => Setting<bool>("main", "LoopPlayMode"); set => Set("main", "LoopPlayMode", value); }
		public void SetEndLimit(object maxPos) => Set("main", "EndLimit", maxPos);
		public void SetStartLimit(object minPos) => Set("main", "StartLimit", minPos);
		public bool SuspendContinuousRecord { set => Set("main", "SuspendContinuousRecord", value); }
		public string EndMode { get => Setting<string>("main", "EndMode") ?? ""; set => Set("main", "EndMode", value); }
		public void Play() => SetState("main", "playing");
		public void ClearEndLimit() => Do("main", h => h.Props.Remove("EndLimit"));
		public void ShuttlePlay(float shuttleRate) => SetState("main", "shuttling");
		public bool IsLoaded => Get("main", h => h.Uri != null);
		public void NextFrame() { }
		public void ClearStartLimit() => Do("main", h => h.Props.Remove("StartLimit"));
		public string IdleMode { get => Setting<string>("main", "IdleMode") ?? ""; set => Set("main", "IdleMode", value); }
		public void CommitContextChange(string contextTrigger) { }
		public void Record() => SetState("main", "recording");
		public void CueReverse(object tcOffset) => SetState("main", "cued");
		public void CueEnd() => SetState("main", "cued");
		public void Eject() => Eject("main");

		public void SetContinuousRecord(bool contRec, object length)
		{
			Set("main", "ContinuousRecord", contRec);
			Set("main", "ContinuousRecordLength", length);
		}

		public object GetEditor() => Editor("main");
		public void Stop() => Do("main", h => { h.State = "stopped"; h.UnderConstruction = false; });
		public void Load(string uri) => Load("main", uri);
		public void ScheduleContextChange(string condition, object value) { }
		public void CueStart() => SetState("main", "cued");
		public void CancelAllScheduledChanges(string condition) { }
		public void CancelScheduledChange(string condition, object value) { }
		public void Rewind() => SetState("main", "rewinding");
		public void CueForward(object tcOffset) => SetState("main", "cued");
		public bool PlaybackEtoE { get => Setting<bool>("main", "PlaybackEtoE"); set => Set("main", "PlaybackEtoE", value); }
		public void SetRecordLength(object length) => Set("main", "RecordLength", length);
		public void PrevFrame() { }

		// ISimplePlayerRecorder2, ISimplePlayerRecorder3
		public void JogPlay(float jogRate) => SetState("main", "jogging");

		public void SetSplicePoint(byte type, uint id, string propertySpec, object value, out int fieldPos, out string timecode)
		{
			Set("main", "SplicePoint:" + type + ":" + id + ":" + propertySpec, value);
			fieldPos = 0;
			timecode = "";
		}

		// ITwoHeadPlayerRecorder
		public void LoadPreview(string uri) => Load("preview", uri);
		public string PreviewState => Get("preview", h => h.State);
		public void CancelScheduledPreviewChange(string condition, object value) { }
		public object GetPreviewProperty(string propertyQuery) => Query("preview", propertyQuery);
		public void EjectPreview() => Eject("preview");
		public void CancelAllScheduledPreviewChanges(string condition) { }
		public void BeginPreviewContextChange() { }
		public void NewPreview(string name) => New("preview", name);
		public bool IsPreviewCued => Get("preview", h => h.State == "cued");
		public bool IsPreviewLoaded => Get("preview", h => h.Uri != null);
		public string ActivateMode { get => Setting<string>("main", "ActivateMode") ?? ""; set => Set("main", "ActivateMode", value); }
		public object GetPreviewEditor() => Editor("preview");

		// IMultiCamRecorder, IMultiCamPlayer, IMultiCam3
		public void NewMultiCam(string name1, string name2)
		{
			New("main", name1);
			New("cam2", name2);
		}

		public void LoadMultiCam(string name1, string name2)
		{
			Load("main", name1);
			Load("cam2", name2);
		}

		public void LoadMultiCam3(string name1, string name2, string name3)
		{
			LoadMultiCam(name1, name2);
			Load("cam3", name3);
		}

		public void NewMultiCam3(string name1, string name2, string name3)
		{
			NewMultiCam(name1, name2);
			New("cam3", name3);
		}

		// ISubchannel
		public void BeginSubContextChange() { }
		public void BeginSubPreviewContextChange() { }
		public void CancelAllScheduledSubChanges(string condition) { }
		public void CancelAllScheduledSubPreviewChanges(string condition) { }
		public void CancelScheduledSubChange(string condition, object value) { }
		public void CancelScheduledSubPreviewChange(string condition, object value) { }
		public void EjectSubPreview() => Eject("subpreview");
		public void EjectSubchan() => Eject("sub");
		public object GetSubEditor() => Editor("sub");
		public object GetSubPreviewEditor() => Editor("subpreview");
		public object GetSubPreviewProperty(string propertyQuery) => Query("subpreview", propertyQuery);
		public object GetSubProperty(string propertyQuery) => Query("sub", propertyQuery);
		public bool IsSubPreviewCued => Get("subpreview", h => h.State == "cued");
		public bool IsSubPreviewLoaded => Get("subpreview", h => h.Uri != null);
		public bool IsSubchanCued => Get("sub", h => h.State == "cued");
		public bool IsSubchanLoaded => Get("sub", h => h.Uri != null);
		public void LoadSubPreview(string uri) => Load("subpreview", uri);
		public void LoadSubchan(string uri) => Load("sub", uri);
		public void NewSubPreview(string name) => New("subpreview", name);
		public void NewSubchan(string name) => New("sub", name);
		public string SubPreviewState => Get("subpreview", h => h.State);
		public string SubchanState => Get("sub", h => h.State);

		// IUltraZoom: no zoom device is attached, so Connected() is false; positions are only kept.
		public void ClearRegisters(int regIndex, int count) => Do("main", h =>
		{
			for (int i = regIndex; i < regIndex + count; i++)
			{
				chan.Registers.Remove(i);
			}
		});

		public bool Connected() => false;
		public object GetConfigProperty(string spec) => GetChannelProperty("Zoom:" + spec);

		public void GetPosition(out float x, out float y, out float scale)
		{
			lock (Engine.Sync)
			{
				x = Chan.X;
				y = chan.Y;
				scale = chan.Scale;
			}
		}

		public void GetRegister(int regIndex, out float x, out float y, out float scale)
		{
			float[] r;
			lock (Engine.Sync)
			{
				r = Chan.Registers.TryGetValue(regIndex, out r) ? r : new float[3];
			}
			x = r[0];
			y = r[1];
			scale = r[2];
		}

		public void LearnRegister(int regIndex) => Do("main", h => chan.Registers[regIndex] = new[] { chan.X, chan.Y, chan.Scale });

		public void Pan(float x, float y, int duration) => Do("main", h => { chan.X = x; chan.Y = y; });

		public void RecallRegister(int regIndex, int duration) => Do("main", h =>
		{
			if (chan.Registers.TryGetValue(regIndex, out float[] r))
			{
				chan.X = r[0];
				chan.Y = r[1];
				chan.Scale = r[2];
			}
		});

		public void SetConfigProperty(string spec, object value) => SetChannelProperty("Zoom:" + spec, value);
		public void SetPosition(float x, float y, float scale, int duration) => Do("main", h => { chan.X = x; chan.Y = y; chan.Scale = scale; });
		public void SetRegister(int regIndex, float x, float y, float scale, int duration) => Do("main", h => chan.Registers[regIndex] = new[] { x, y, scale });
		public void Zoom(float scale, int duration) => Do("main", h => chan.Scale = scale);

		// IAppServerLogOwner, IAppServerCredentials: kept, not checked.
		public void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
			this.suite = suite;
			this.user = user;
			this.app = app;
			this.appServerUuid = appServerUuid;
			this.chanMask = chanMask;
		}

		public void SetCredentials(string user, string password, string domain, bool encrypted)
		{
			credUser = user;
			credDomain = domain;
		}
	}
}
