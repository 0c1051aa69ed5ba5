// Stand-in for the engine's COM server AppServerLog (the entry-point log), kept plain: an in-memory log.
// Every AppServerLogClass in the process writes to one static message store; owner info, subsystem, read format,
// open file name and read position belong to each instance. Error and fatal messages are also kept as traps.
// The coclass interface AppServerLog and the enum EntryPointMsgType are declared in the other AppServerLog.cs.
// Constants chosen here: MaxMsgCount = 10000 (older messages and traps are dropped beyond it), Version = 3.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Interop.AppServerLog
{
	public interface IAppServerLog
	{
		void LogMsgEx(int hrErr, EntryPointMsgType msgType, string file, int lineNum, int duration, string msg);
		void LogMsg(EntryPointMsgType msgType, int duration, string msg);
		EntryPointSubsystem Subsystem { get; set; }
	}

	public interface IAppServerLog2 : IAppServerLog
	{
		int LastError { get; }
		int LastErrorChainId { get; }
		void GetPrevTrap(ref int index, ref uint iterCount, out uint code, out EntryPointMsgType msgType, out EntryPointSubsystem subsystem, out string time, out string alias, out string message);
		void ClearTraps(ref int index, ref uint iterCount);
		void ClearLog(ref int index, ref uint iterCount);
		void GetLastTrap(ref int index, ref uint iterCount, out uint code, out EntryPointMsgType msgType, out EntryPointSubsystem subsystem, out string time, out string alias, out string message);
		void GetNextTrap(ref int index, ref uint iterCount, out uint code, out EntryPointMsgType msgType, out EntryPointSubsystem subsystem, out string time, out string alias, out string message);
	}

	public interface IAppServerLog3 : IAppServerLog2
	{
		void WriteMsg(string machine, string machineType, string subsystem, string appName, EntryPointMsgType type, int code, DateTime date, string file, int line, string msg);
		void WriteSysMsg(string machineType, object msg);
		string ReadFormat { get; set; }
		int MaxMsgCount { get; }
		void Clear();
		void Open(string fileName);
		void Close();
		object ReadPrevMsg(int maxCount, ref int count);
		void Export(string fileName);
		int Version { get; }
		object ReadLastMsg(int maxCount, ref int count);
		object ReadNextMsg(int maxCount, ref int count);
	}

	public interface IAppServerLogOwner
	{
		void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken);
	}

	// Only the member the code names; other subsystem numbers pass through by value.
	public enum EntryPointSubsystem
	{
		EPSUB_NONE = 0,
	}

	// The Guid is the entry-point log's CLSID.
	[Guid("17299374-2B43-4BB9-9D08-37F398E4E800")]
	public class AppServerLogClass : MarshalByRefObject, AppServerLog, IAppServerLog2, IAppServerLog3, IAppServerLogOwner
	{
		const int maxMessages = 10000;
		const int version = 3;
		const string timeFormat = "yyyy-MM-dd HH:mm:ss.fff";

		class Entry
		{
			public int Id, Code, Line, Duration, ChanMask, UserToken;
			public bool Sys;
			public EntryPointMsgType Type;
			public EntryPointSubsystem Subsystem;
			public DateTime Time;
			public string Machine = "", MachineType = "", SubsystemName = "", Suite = "", User = "", App = "", AppServerUuid = "", File = "", Text = "";
		}

		static readonly object sync = new object();
		static readonly List<Entry> messages = new List<Entry>();
		static readonly List<Entry> traps = new List<Entry>();
		static int nextId = 1, lastError, lastErrorChainId;

		string suite = "", user = "", app = "", appServerUuid = "", readFormat = "", fileName = "";
		int chanMask, userToken, readLo, readHi;
		EntryPointSubsystem subsystem = EntryPointSubsystem.EPSUB_NONE;

		public string FileName { get { return fileName; } }

		public void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
			this.suite = suite ?? ""; this.user = user ?? ""; this.app = app ?? ""; this.appServerUuid = appServerUuid ?? "";
			this.chanMask = chanMask; this.userToken = userToken;
		}

		public EntryPointSubsystem Subsystem
		{
			get { return subsystem; }
			set { subsystem = value; }
		}

		Entry NewEntry(EntryPointMsgType type, int code, DateTime time, string text)
		{
			return new Entry { Type = type, Code = code, Time = time, Text = text ?? "", Subsystem = subsystem, Suite = suite, User = user, App = app, AppServerUuid = appServerUuid, ChanMask = chanMask, UserToken = userToken };
		}

		static void Add(Entry e)
		{
			lock (sync)
			{
				e.Id = nextId++;
				messages.Add(e);
				if (messages.Count > maxMessages)
					messages.RemoveAt(0);
				if (!e.Sys && (e.Type == EntryPointMsgType.eErrorMsg || e.Type == EntryPointMsgType.eFatalMsg))
				{
					traps.Add(e);
					if (traps.Count > maxMessages)
						traps.RemoveAt(0);
					lastError = e.Code;
					lastErrorChainId = e.Id;
				}
			}
		}

		public void LogMsgEx(int hrErr, EntryPointMsgType msgType, string file, int lineNum, int duration, string msg)
		{
			Entry e = NewEntry(msgType, hrErr, DateTime.Now, msg);
			e.File = file ?? ""; e.Line = lineNum; e.Duration = duration;
			Add(e);
		}

		public void LogMsg(EntryPointMsgType msgType, int duration, string msg)
		{
			Entry e = NewEntry(msgType, 0, DateTime.Now, msg);
			e.Duration = duration;
			Add(e);
		}

		public void WriteMsg(string machine, string machineType, string subsystem, string appName, EntryPointMsgType type, int code, DateTime date, string file, int line, string msg)
		{
			Entry e = NewEntry(type, code, date, msg);
			e.Machine = machine ?? ""; e.MachineType = machineType ?? ""; e.SubsystemName = subsystem ?? ""; e.App = appName ?? "";
			e.File = file ?? ""; e.Line = line;
			Add(e);
		}

		public void WriteSysMsg(string machineType, object msg)
		{
			Entry e = NewEntry(default(EntryPointMsgType), 0, DateTime.Now, Convert.ToString(msg, CultureInfo.InvariantCulture));
			e.Sys = true; e.MachineType = machineType ?? "";
			Add(e);
		}

		public int LastError { get { lock (sync) return lastError; } }

		public int LastErrorChainId { get { lock (sync) return lastErrorChainId; } }

		// Trap cursor: index is the id of the trap last returned (-1 when there is none), iterCount counts the traps
		// returned since the last GetLastTrap.
		static void Trap(Entry e, ref int index, ref uint iterCount, out uint code, out EntryPointMsgType msgType, out EntryPointSubsystem subsystem, out string time, out string alias, out string message)
		{
			if (e == null)
			{
				index = -1; code = 0; msgType = 0; subsystem = 0; time = ""; alias = ""; message = "";
				return;
			}
			index = e.Id; iterCount++;
			code = unchecked((uint)e.Code); msgType = e.Type; subsystem = e.Subsystem;
			time = e.Time.ToString(timeFormat, CultureInfo.InvariantCulture); alias = e.App; message = e.Text;
		}

		public void GetLastTrap(ref int index, ref uint iterCount, out uint code, out EntryPointMsgType msgType, out EntryPointSubsystem subsystem, out string time, out string alias, out string message)
		{
			Entry e;
			lock (sync)
				e = traps.Count > 0 ? traps[traps.Count - 1] : null;
			iterCount = 0;
			Trap(e, ref index, ref iterCount, out code, out msgType, out subsystem, out time, out alias, out message);
		}

		public void GetPrevTrap(ref int index, ref uint iterCount, out uint code, out EntryPointMsgType msgType, out EntryPointSubsystem subsystem, out string time, out string alias, out string message)
		{
			Entry e = null;
			lock (sync)
				for (int i = traps.Count - 1; i >= 0 && e == null; i--)
					if (traps[i].Id < index)
						e = traps[i];
			Trap(e, ref index, ref iterCount, out code, out msgType, out subsystem, out time, out alias, out message);
		}

		public void GetNextTrap(ref int index, ref uint iterCount, out uint code, out EntryPointMsgType msgType, out EntryPointSubsystem subsystem, out string time, out string alias, out string message)
		{
			Entry e = null;
			lock (sync)
				if (index >= 0)
					for (int i = 0; i < traps.Count && e == null; i++)
						if (traps[i].Id > index)
							e = traps[i];
			Trap(e, ref index, ref iterCount, out code, out msgType, out subsystem, out time, out alias, out message);
		}

		public void ClearTraps(ref int index, ref uint iterCount)
		{
			lock (sync)
				traps.Clear();
			index = -1; iterCount = 0;
		}

		public void ClearLog(ref int index, ref uint iterCount)
		{
			Clear();
			index = -1; iterCount = 0;
		}

		public void Clear()
		{
			lock (sync)
			{
				messages.Clear(); traps.Clear();
				lastError = 0; lastErrorChainId = 0;
			}
		}

		public string ReadFormat
		{
			get { return readFormat; }
			set { readFormat = value ?? ""; }
		}

		public int MaxMsgCount { get { return maxMessages; } }

		public int Version { get { return version; } }

		public void Open(string fileName) { this.fileName = fileName ?? ""; }

		public void Close() { fileName = ""; }

		public void Export(string fileName)
		{
			List<Entry> all;
			lock (sync)
				all = new List<Entry>(messages);
			File.WriteAllText(fileName, ToXml(all), new UTF8Encoding(false));
		}

		// The read position is the id range [readLo, readHi) of the block last read; ReadNextMsg with no block read yet
		// starts at the oldest message.
		public object ReadLastMsg(int maxCount, ref int count)
		{
			List<Entry> block = new List<Entry>();
			lock (sync)
				for (int i = Math.Max(0, messages.Count - Math.Max(0, maxCount)); i < messages.Count; i++)
					block.Add(messages[i]);
			return Block(block, ref count);
		}

		public object ReadPrevMsg(int maxCount, ref int count)
		{
			List<Entry> block = new List<Entry>();
			lock (sync)
				for (int i = messages.Count - 1; i >= 0 && block.Count < maxCount; i--)
					if (messages[i].Id < readLo)
						block.Insert(0, messages[i]);
			return Block(block, ref count);
		}

		public object ReadNextMsg(int maxCount, ref int count)
		{
			List<Entry> block = new List<Entry>();
			lock (sync)
				for (int i = 0; i < messages.Count && block.Count < maxCount; i++)
					if (messages[i].Id >= readHi)
						block.Add(messages[i]);
			return Block(block, ref count);
		}

		object Block(List<Entry> block, ref int count)
		{
			if (block.Count > 0)
			{
				readLo = block[0].Id;
				readHi = block[block.Count - 1].Id + 1;
			}
			count = block.Count;
			return ToXml(block);
		}

		static string ToXml(List<Entry> list)
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("Messages");
				w.WriteAttributeString("count", list.Count.ToString(CultureInfo.InvariantCulture));
				foreach (Entry e in list)
				{
					w.WriteStartElement(e.Sys ? "SysMsg" : "Msg");
					w.WriteAttributeString("id", e.Id.ToString(CultureInfo.InvariantCulture));
					if (!e.Sys)
					{
						w.WriteAttributeString("type", e.Type.ToString());
						w.WriteAttributeString("subsystem", e.Subsystem.ToString());
						w.WriteAttributeString("code", e.Code.ToString(CultureInfo.InvariantCulture));
					}
					w.WriteAttributeString("time", e.Time.ToString(timeFormat, CultureInfo.InvariantCulture));
					w.WriteAttributeString("machine", e.Machine);
					w.WriteAttributeString("machineType", e.MachineType);
					w.WriteAttributeString("subsystemName", e.SubsystemName);
					w.WriteAttributeString("suite", e.Suite);
					w.WriteAttributeString("user", e.User);
					w.WriteAttributeString("app", e.App);
					w.WriteAttributeString("appServerUuid", e.AppServerUuid);
					w.WriteAttributeString("chanMask", e.ChanMask.ToString(CultureInfo.InvariantCulture));
					w.WriteAttributeString("userToken", e.UserToken.ToString(CultureInfo.InvariantCulture));
					w.WriteAttributeString("file", e.File);
					w.WriteAttributeString("line", e.Line.ToString(CultureInfo.InvariantCulture));
					w.WriteAttributeString("duration", e.Duration.ToString(CultureInfo.InvariantCulture));
					w.WriteString(e.Text);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			return sb.ToString();
		}
	}
}
