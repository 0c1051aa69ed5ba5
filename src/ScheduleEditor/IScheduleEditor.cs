/*
 * Declares the COM-visible contract for editing a schedule of events. It covers reading the list
 * or single events as XML, inserting play, record, transfer, delete and switch events, changing,
 * moving and removing them, and driving playback with Take, Cue and Stop. Dates, timecodes,
 * triggers and mark-ins are typed as object, which COM interop marshals as VARIANT.
 */
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.ScheduleEditor
{
	/// <summary>
	/// The fixed Guid and IUnknown-only layout give the interface a stable identity, and member
	/// order defines its vtable slots. Reordering or inserting members changes the layout native
	/// callers rely on.
	/// </summary>
	[Guid("F3C9DBA1-AE42-4b3e-A46A-76F4CAF99271"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IScheduleEditor : IDisposable
	{
		string GetListXml();
		string CreateEventFromXml(string xml, string afterEventId);
		string GetEventXml(string eventId);
		/// <summary>
		/// count is passed by reference so the callee can report a value back alongside the
		/// returned XML.
		/// </summary>
		string GetXmlChanges(int maxCount, ref int count);
		void ClearAllEvents();
		void Detach();
		string InsertPlayEvent(string uri, int layer, object eventTrigger, object startDate, object startTimecode, object markIn, bool absoluteMarkIn, object tcDuration, string afterEventId );
		void SetAlternateEvent(string eventId, string altUri, object altMarkIn, bool isMarkInAbsolute);
		string InsertRecordEvent(string uri, object eventTrigger, object date, object timecode, object tcDuration );
		string InsertTransferEvent(string sourceUri, string destUri, object eventTrigger, object date, object timecode, string afterEventId);
		string InsertDeleteEvent(string uri, object eventTrigger, object date, object timecode, string afterEventId);
		void RemoveEvent(string eventId);
		void MoveEvent(string eventId, int destLayer, string afterEventId);
		object GetEventProperty(string eventId, string propertyQuery);
		void SetEventProperty(string eventId, string propertySpec, object property);
		void UpdateEventFromXml(string eventId, string xml, string afterEventId);
		void Take(string eventId, object date, object timecode);
		void Stop(string eventId);
		void SetEventStartTimecode(string eventId, bool absolute, object date, object timecode );
		void Cue( string eventId );
        void Switch(bool bEtoE);
        string InsertSwitchEvent(object startDate, object startTimecode, bool bEtoE);
    }
}
