// Stand-in for the engine's COM server ChanStatusSrv (channel status), kept plain. What it is told (channel name,
// monitor mode, status template, texts, thumbnail, monitor info) belongs to the channel set by ChannelNum, and is kept
// in the shared Engine store, where the ControlSrv stand-in keeps that channel's state (channel n is Engine's "n").
// GetStatus takes a query that names a stored value (ChannelName, ChannelNum, MonitorMode, StatusTemplate,
// Thumbnail, or Text<n> for the text set at index n, case ignored); any other query is answered as the controller's
// GetStatus answers it for the channel (State, Uri, ...), and "" when that has nothing.
// The owner info from SetOwnerInfo belongs to the instance.
using System;
using System.Globalization;

namespace Interop.ChanStatusSrv
{
	public interface IChanStatus
	{
		string ChannelName { get; set; }
		void SetThumbnail(object jpeg);
		void ClearThumbnail();
		object GetStatusRange(string statusQuery, ref int startUpdateNum, out int endUpdateNum);
		void SetMonitorInfo(int left, int top, int width, int height, int monitorHwnd);
		int ChannelNum { get; set; }
		string MonitorMode { get; set; }
		object GetStatus(string statusQuery);
		string StatusTemplate { get; set; }
		void SetText(int textIndex, string text);
		int GetMonitorInfo(out int left, out int top, out int width, out int height);
	}

	public interface IAppServerLogOwner
	{
		void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken);
	}

	public class ChanStatusClass : MarshalByRefObject, IChanStatus, IAppServerLogOwner
	{
		string suite = "", user = "", app = "", appServerUuid = "";
		int channelNum, chanMask, userToken;

		Engine.Channel Chan => Engine.GetChannel(Engine.Text(channelNum));

		public void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
			lock (Engine.Sync)
			{
				this.suite = suite ?? ""; this.user = user ?? ""; this.app = app ?? ""; this.appServerUuid = appServerUuid ?? "";
				this.chanMask = chanMask; this.userToken = userToken;
			}
		}

		string Value(string name) => Engine.Locked(() => Chan.Status.TryGetValue(name, out object value) ? (string)value : "");

		// Every change counts one update of the channel.
		void Change(Action<Engine.Channel> change) => Engine.Locked(() =>
		{
			change(Chan);
			Chan.Updates++;
		});

		public string ChannelName
		{
			get { return Value("ChannelName"); }
			set { Change(c => c.Status["ChannelName"] = value ?? ""); }
		}

		public int ChannelNum
		{
			get { lock (Engine.Sync) return channelNum; }
			set { lock (Engine.Sync) channelNum = value; }
		}

		public string MonitorMode
		{
			get { return Value("MonitorMode"); }
			set { Change(c => c.Status["MonitorMode"] = value ?? ""); }
		}

		public string StatusTemplate
		{
			get { return Value("StatusTemplate"); }
			set { Change(c => c.Status["StatusTemplate"] = value ?? ""); }
		}

		public void SetText(int textIndex, string text)
		{
			Change(c => c.Status["Text" + textIndex.ToString(CultureInfo.InvariantCulture)] = text ?? "");
		}

		public void SetThumbnail(object jpeg)
		{
			Change(c => c.Status["Thumbnail"] = jpeg);
		}

		public void ClearThumbnail()
		{
			Change(c => c.Status.Remove("Thumbnail"));
		}

		public void SetMonitorInfo(int left, int top, int width, int height, int monitorHwnd)
		{
			Change(c => c.Monitor = new[] { left, top, width, height, monitorHwnd });
		}

		// Gives back the rectangle and, as the result, the monitor window handle set by SetMonitorInfo (0 before).
		public int GetMonitorInfo(out int left, out int top, out int width, out int height)
		{
			int[] m;
			lock (Engine.Sync)
				m = Chan.Monitor ?? new int[5];
			left = m[0]; top = m[1]; width = m[2]; height = m[3];
			return m[4];
		}

		public object GetStatus(string statusQuery)
		{
			string q = (statusQuery ?? "").Trim();
			lock (Engine.Sync)
			{
				if (string.Equals(q, "ChannelNum", StringComparison.OrdinalIgnoreCase))
					return channelNum.ToString(CultureInfo.InvariantCulture);
				return Chan.Status.TryGetValue(q, out object value) ? value : Chan.Query("main", q) ?? "";
			}
		}

		// endUpdateNum is the channel's count of changes and the answer is that of GetStatus. startUpdateNum is left
		// as given.
		public object GetStatusRange(string statusQuery, ref int startUpdateNum, out int endUpdateNum)
		{
			lock (Engine.Sync)
			{
				endUpdateNum = Chan.Updates;
				return GetStatus(statusQuery);
			}
		}
	}
}
