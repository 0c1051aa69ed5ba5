using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// A channel except for a single program consisting of two independent subchannel or
	/// preview clips is active, for example with one clip being played to air or ingested
	/// while the other independent entity is being built over in the background.
	/// </summary>

	[Guid("41AD27F6-8215-49D1-8DF1-919C05AECA71")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISimplePlayerRecorder3: ISubchannel, IMultiCamPlayer
	{
		/// <summary>
		/// This is the only member added by this interface. The splice point is named by a byte
		/// type id and an unsigned id, and the field position and timecode are returned as out
		/// values.
		/// </summary>
		void SetSplicePoint(Byte typeId, uint id, String propertySpec, Object value,
			out int fieldPos, out String timecode); 

	}
}
