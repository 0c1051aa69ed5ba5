/*
 * Exposes one engine schedule editor over .NET remoting. Each IScheduleEditor method passes its
 * arguments unchanged to the wrapped COM interface and returns its result, so the engine decides
 * every rule about event ids, XML and times. The object's lifetime is tied to its lease. When the
 * lease time runs out, the registered DisposingSponsor calls Dispose, which drops the reference to
 * the engine object, and answers zero so the lease ends. After that, any forwarded call throws
 * NullReferenceException.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Mseries.ScheduleEditor
{
	/// <summary>
	/// Server side of IScheduleEditor: forwards each call to the engine's schedule editor of the
	/// channel, as Editor forwards to the engine's editor.
	/// </summary>
	public class ScheduleEditor : MarshalByRefObject, IScheduleEditor
	{
		private Interop.EventServerLib.IScheduleEditor ischeduleEditor;
		private ILease ilease;

		public ScheduleEditor(Interop.EventServerLib.IScheduleEditor scheduleEditor)
		{
			this.ischeduleEditor = scheduleEditor;
		}

		public override object InitializeLifetimeService()
		{
			// The field keeps one lease per object, so repeated calls hand back the same lease and
			// register only one sponsor.
			if (ilease == null)
			{
				ilease = (ILease)base.InitializeLifetimeService();
				// The sponsor is asked for a renewal only when the lease time is up. It disposes
				// this object once, since it drops its owner after the first call, and returns
				// TimeSpan.Zero.
				ilease.Register(new DisposingSponsor(this));
			}
			return ilease;
		}

		public void Dispose()
		{
			// Unlike Detach, this makes no call to the engine; it only drops the two references
			// held here.
			ischeduleEditor = null;
			ilease = null;
		}

		public string GetListXml()
		{
			return ischeduleEditor.GetListXml();
		}

		public string CreateEventFromXml(string xml, string afterEventId)
		{
			return ischeduleEditor.CreateEventFromXml(xml, afterEventId);
		}

		public string GetEventXml(string eventId)
		{
			return ischeduleEditor.GetEventXml(eventId);
		}

		public string GetXmlChanges(int maxCount, ref int count)
		{
			// count is passed by reference, so whatever value the engine leaves in it comes back
			// to the remote caller.
			return ischeduleEditor.GetXmlChanges(maxCount, ref count);
		}

		public void ClearAllEvents()
		{
			ischeduleEditor.ClearAllEvents();
		}

		public void Detach()
		{
			ischeduleEditor.Detach();
		}

		public string InsertPlayEvent(string uri, int layer, object eventTrigger, object startDate, object startTimecode, object markIn, bool absoluteMarkIn, object tcDuration, string afterEventId)
		{
			// The object parameters are handed on exactly as they arrived. Across remoting, each
			// must be serializable or a MarshalByRefObject to reach this method at all.
			return ischeduleEditor.InsertPlayEvent(uri, layer, eventTrigger, startDate, startTimecode, markIn, absoluteMarkIn, tcDuration, afterEventId);
		}

		public void SetAlternateEvent(string eventId, string altUri, object altMarkIn, bool isMarkInAbsolute)
		{
			ischeduleEditor.SetAlternateEvent(eventId, altUri, altMarkIn, isMarkInAbsolute);
		}

		public string InsertRecordEvent(string uri, object eventTrigger, object date, object timecode, object tcDuration)
		{
			return ischeduleEditor.InsertRecordEvent(uri, eventTrigger, date, timecode, tcDuration);
		}

		public string InsertTransferEvent(string sourceUri, string destUri, object eventTrigger, object date, object timecode, string afterEventId)
		{
			return ischeduleEditor.InsertTransferEvent(sourceUri, destUri, eventTrigger, date, timecode, afterEventId);
		}

		public string InsertDeleteEvent(string uri, object eventTrigger, object date, object timecode, string afterEventId)
		{
			return ischeduleEditor.InsertDeleteEvent(uri, eventTrigger, date, timecode, afterEventId);
		}

		public void RemoveEvent(string eventId)
		{
			ischeduleEditor.RemoveEvent(eventId);
		}

		public void MoveEvent(string eventId, int destLayer, string afterEventId)
		{
			ischeduleEditor.MoveEvent(eventId, destLayer, afterEventId);
		}

		public object GetEventProperty(string eventId, string propertyQuery)
		{
			// The returned object goes back over remoting as the engine produced it, so the same
			// serializable-or-MarshalByRefObject rule applies to it.
			return ischeduleEditor.GetEventProperty(eventId, propertyQuery);
		}

		public void SetEventProperty(string eventId, string propertySpec, object property)
		{
			ischeduleEditor.SetEventProperty(eventId, propertySpec, property);
		}

		public void UpdateEventFromXml(string eventId, string xml, string afterEventId)
		{
			ischeduleEditor.UpdateEventFromXml(eventId, xml, afterEventId);
		}

		public void Take(string eventId, object date, object timecode)
		{
			ischeduleEditor.Take(eventId, date, timecode);
		}

		public void Stop(string eventId)
		{
			ischeduleEditor.Stop(eventId);
		}

		public void SetEventStartTimecode(string eventId, bool absolute, object date, object timecode)
		{
			ischeduleEditor.SetEventStartTimecode(eventId, absolute, date, timecode);
		}

		public void Cue(string eventId)
		{
			ischeduleEditor.Cue(eventId);
		}

		public void Switch(bool bEtoE)
		{
			ischeduleEditor.Switch(bEtoE);
		}

		public string InsertSwitchEvent(object startDate, object startTimecode, bool bEtoE)
		{
			return ischeduleEditor.InsertSwitchEvent(startDate, startTimecode, bEtoE);
		}
	}
}
