// Stand-in for the video engine's COM server EventServerLib (the channel schedule editor). Kept
// plain, not the engine: one list per channel of the events it was given (<Events> with <Event id
// type ...> elements, generated ids), changed and reported back as told; nothing is ever run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Interop.EventServerLib
{
	public interface IScheduleEditor
	{
		string GetListXml();
		string CreateEventFromXml(string xml, string afterEventId);
		string GetEventXml(string eventId);
		string GetXmlChanges(int maxCount, ref int count);
		void ClearAllEvents();
		void Detach();
		string InsertPlayEvent(string uri, int layer, object eventTrigger, object startDate, object startTimecode, object markIn, bool absoluteMarkIn, object tcDuration, string afterEventId);
		void SetAlternateEvent(string eventId, string altUri, object altMarkIn, bool isMarkInAbsolute);
		string InsertRecordEvent(string uri, object eventTrigger, object date, object timecode, object tcDuration);
		string InsertTransferEvent(string sourceUri, string destUri, object eventTrigger, object date, object timecode, string afterEventId);
		string InsertDeleteEvent(string uri, object eventTrigger, object date, object timecode, string afterEventId);
		void RemoveEvent(string eventId);
		void MoveEvent(string eventId, int destLayer, string afterEventId);
		object GetEventProperty(string eventId, string propertyQuery);
		void SetEventProperty(string eventId, string propertySpec, object property);
		void UpdateEventFromXml(string eventId, string xml, string afterEventId);
		void Take(string eventId, object date, object timecode);
		void Stop(string eventId);
		void SetEventStartTimecode(string eventId, bool absolute, object date, object timecode);
		void Cue(string eventId);
		void Switch(bool bEtoE);
		string InsertSwitchEvent(object startDate, object startTimecode, bool bEtoE);
	}

	// One per channel, made by the controller's GetScheduleEditor. An empty afterEventId appends.
	public class ScheduleEditorClass : MarshalByRefObject, IScheduleEditor
	{
		// EVTSRV_EVENT_NOT_FOUND (SchedulerErrors in ScheduleEditorProxy.cs)
		private const int EventNotFound = unchecked((int)0x80040023);

		private readonly XElement list;
		// Typed values as they were set, by event id + "\n" + name.
		private readonly Dictionary<string, object> props = new Dictionary<string, object>();

		internal ScheduleEditorClass(string channel)
		{
			list = new XElement("Events", new XAttribute("channel", channel ?? ""));
		}

		private XElement Find(string eventId) => list.Elements().FirstOrDefault(e => (string)e.Attribute("id") == eventId) ?? throw new COMException("event not found", EventNotFound);

		private static void Attr(XElement e, string name, object value) => e.SetAttributeValue(Engine.Name(name), value == null ? null : Engine.Text(value));

		private void Set(string eventId, string name, object value)
		{
			XElement e = Find(eventId);
			props[eventId + "\n" + name] = value;
			Attr(e, name, value);
		}

		private string Put(XElement e, string afterEventId)
		{
			if (string.IsNullOrEmpty(afterEventId))
			{
				list.Add(e);
			}
			else
			{
				Find(afterEventId).AddAfterSelf(e);
			}
			return (string)e.Attribute("id");
		}

		private string Insert(string type, string afterEventId, params object[] pairs) => Engine.Locked(() =>
		{
			XElement e = new XElement("Event", new XAttribute("id", Engine.NewId()), new XAttribute("type", type));
			for (int i = 0; i < pairs.Length; i += 2)
			{
				Attr(e, (string)pairs[i], pairs[i + 1]);
			}
			return Put(e, afterEventId);
		});

		public string GetListXml() => Engine.Locked(() => list.ToString(SaveOptions.DisableFormatting));

		public string CreateEventFromXml(string xml, string afterEventId) => Engine.Locked(() =>
		{
			XElement e = XElement.Parse(xml);
			e.SetAttributeValue("id", Engine.NewId());
			return Put(e, afterEventId);
		});

		public string GetEventXml(string eventId) => Engine.Locked(() => Find(eventId).ToString(SaveOptions.DisableFormatting));

		public string GetXmlChanges(int maxCount, ref int count)
		{
			count = 0;
			return "";
		}

		public void ClearAllEvents() => Engine.Locked(() =>
		{
			list.RemoveNodes();
			props.Clear();
		});

		public void Detach()
		{
		}

		public string InsertPlayEvent(string uri, int layer, object eventTrigger, object startDate, object startTimecode, object markIn, bool absoluteMarkIn, object tcDuration, string afterEventId)
		{
			return Insert("play", afterEventId, "uri", uri, "layer", layer, "trigger", eventTrigger, "startDate", startDate, "startTimecode", startTimecode, "markIn", markIn, "absoluteMarkIn", absoluteMarkIn, "duration", tcDuration);
		}

		public void SetAlternateEvent(string eventId, string altUri, object altMarkIn, bool isMarkInAbsolute) => Engine.Locked(() =>
		{
			Set(eventId, "altUri", altUri);
			Set(eventId, "altMarkIn", altMarkIn);
			Set(eventId, "altMarkInAbsolute", isMarkInAbsolute);
		});

		public string InsertRecordEvent(string uri, object eventTrigger, object date, object timecode, object tcDuration)
		{
			return Insert("record", null, "uri", uri, "trigger", eventTrigger, "startDate", date, "startTimecode", timecode, "duration", tcDuration);
		}

		public string InsertTransferEvent(string sourceUri, string destUri, object eventTrigger, object date, object timecode, string afterEventId)
		{
			return Insert("transfer", afterEventId, "sourceUri", sourceUri, "destUri", destUri, "trigger", eventTrigger, "startDate", date, "startTimecode", timecode);
		}

		public string InsertDeleteEvent(string uri, object eventTrigger, object date, object timecode, string afterEventId)
		{
			return Insert("delete", afterEventId, "uri", uri, "trigger", eventTrigger, "startDate", date, "startTimecode", timecode);
		}

		public void RemoveEvent(string eventId) => Engine.Locked(() => Find(eventId).Remove());

		public void MoveEvent(string eventId, int destLayer, string afterEventId) => Engine.Locked(() =>
		{
			XElement e = Find(eventId);
			Set(eventId, "layer", destLayer);
			e.Remove();
			Put(e, afterEventId);
		});

		public object GetEventProperty(string eventId, string propertyQuery) => Engine.Locked(() =>
		{
			XElement e = Find(eventId);
			return props.TryGetValue(eventId + "\n" + propertyQuery, out object v) ? v : (string)e.Attribute(Engine.Name(propertyQuery));
		});

		public void SetEventProperty(string eventId, string propertySpec, object property) => Engine.Locked(() => Set(eventId, propertySpec, property));

		public void UpdateEventFromXml(string eventId, string xml, string afterEventId) => Engine.Locked(() =>
		{
			XElement old = Find(eventId), e = XElement.Parse(xml);
			e.SetAttributeValue("id", eventId);
			foreach (string key in props.Keys.Where(k => k.StartsWith(eventId + "\n", StringComparison.Ordinal)).ToList())
			{
				props.Remove(key);
			}
			if (string.IsNullOrEmpty(afterEventId))
			{
				old.ReplaceWith(e);
			}
			else
			{
				old.Remove();
				Put(e, afterEventId);
			}
		});

		public void Take(string eventId, object date, object timecode) => Engine.Locked(() =>
		{
			Set(eventId, "startDate", date);
			Set(eventId, "startTimecode", timecode);
			Set(eventId, "state", "taken");
		});

		public void Stop(string eventId) => Engine.Locked(() => Set(eventId, "state", "stopped"));

		public void SetEventStartTimecode(string eventId, bool absolute, object date, object timecode) => Engine.Locked(() =>
		{
			Set(eventId, "absoluteStart", absolute);
			Set(eventId, "startDate", date);
			Set(eventId, "startTimecode", timecode);
		});

		public void Cue(string eventId) => Engine.Locked(() => Set(eventId, "state", "cued"));

		public void Switch(bool bEtoE) => Engine.Locked(() => Attr(list, "etoe", bEtoE));

		public string InsertSwitchEvent(object startDate, object startTimecode, bool bEtoE)
		{
			return Insert("switch", null, "startDate", startDate, "startTimecode", startTimecode, "etoe", bEtoE);
		}
	}
}
