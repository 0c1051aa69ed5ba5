// Stand-in for the engine's COM server ChanStatusSrv (channel status), kept plain: each instance keeps what it is
// told (channel, monitor mode, status template, texts, thumbnail, monitor info, owner) and answers from it.
// GetStatus takes a query that names a stored value (ChannelName, ChannelNum, MonitorMode, StatusTemplate,
// Thumbnail, or Text<n> for the text set at index n, case ignored) and answers "" for anything else.
using System;
using System.Collections.Generic;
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
		readonly object sync = new object();
		readonly Dictionary<int, string> texts = new Dictionary<int, string>();
		string channelName = "", monitorMode = "", statusTemplate = "";
		string suite = "", user = "", app = "", appServerUuid = "";
		int channelNum, chanMask, userToken, left, top, width, height, monitorHwnd;
		object thumbnail;
		int updateNum;

		public void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
			lock (sync)
			{
				this.suite = suite ?? ""; this.user = user ?? ""; this.app = app ?? ""; this.appServerUuid = appServerUuid ?? "";
				this.chanMask = chanMask; this.userToken = userToken;
			}
		}

		public string ChannelName
		{
			get { lock (sync) return channelName; }
			set { lock (sync) { channelName = value ?? ""; updateNum++; } }
		}

		public int ChannelNum
		{
			get { lock (sync) return channelNum; }
			set { lock (sync) { channelNum = value; updateNum++; } }
		}

		public string MonitorMode
		{
			get { lock (sync) return monitorMode; }
			set { lock (sync) { monitorMode = value ?? ""; updateNum++; } }
		}

		public string StatusTemplate
		{
			get { lock (sync) return statusTemplate; }
			set { lock (sync) { statusTemplate = value ?? ""; updateNum++; } }
		}

		public void SetText(int textIndex, string text)
		{
			lock (sync) { texts[textIndex] = text ?? ""; updateNum++; }
		}

		public void SetThumbnail(object jpeg)
		{
			lock (sync) { thumbnail = jpeg; updateNum++; }
		}

		public void ClearThumbnail()
		{
			lock (sync) { thumbnail = null; updateNum++; }
		}

		public void SetMonitorInfo(int left, int top, int width, int height, int monitorHwnd)
		{
			lock (sync)
			{
				this.left = left; this.top = top; this.width = width; this.height = height; this.monitorHwnd = monitorHwnd;
				updateNum++;
			}
		}

		// Gives back the rectangle and, as the result, the monitor window handle set by SetMonitorInfo (0 before).
		public int GetMonitorInfo(out int left, out int top, out int width, out int height)
		{
			lock (sync)
			{
				left = this.left; top = this.top; width = this.width; height = this.height;
				return monitorHwnd;
			}
		}

		public object GetStatus(string statusQuery)
		{
			string q = (statusQuery ?? "").Trim();
			lock (sync)
			{
				if (Is(q, "ChannelName")) return channelName;
				if (Is(q, "ChannelNum")) return channelNum.ToString(CultureInfo.InvariantCulture);
				if (Is(q, "MonitorMode")) return monitorMode;
				if (Is(q, "StatusTemplate")) return statusTemplate;
				if (Is(q, "Thumbnail")) return thumbnail ?? "";
				int index;
				string text;
				if (q.StartsWith("Text", StringComparison.OrdinalIgnoreCase)
					&& int.TryParse(q.Substring(4), NumberStyles.Integer, CultureInfo.InvariantCulture, out index)
					&& texts.TryGetValue(index, out text))
					return text;
				return "";
			}
		}

		// Every change made through this instance counts one update; endUpdateNum is the current count and the
		// answer is that of GetStatus. startUpdateNum is left as given.
		public object GetStatusRange(string statusQuery, ref int startUpdateNum, out int endUpdateNum)
		{
			lock (sync)
			{
				endUpdateNum = updateNum;
				return GetStatus(statusQuery);
			}
		}

		static bool Is(string query, string name)
		{
			return string.Equals(query, name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
