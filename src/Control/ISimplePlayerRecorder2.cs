using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.Control
{
	/// <summary>
	/// A client must establish a channel connection before it can invoke this interface.
	/// </summary>
	/// <remarks>
	/// This interface can control one or more network devices. The client must have an open 
	/// channel, which is a session that has a current device selection and a target Mseries 
	/// server, identified as either an IP address or DNS name.
	/// </remarks>
	[Guid("8E67ED29-C408-475a-823E-B87487B13470")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISimplePlayerRecorder2: IMultiCamRecorder, ISimpleControllerAdmin
	{
		/// <summary>
		/// Plays the presently loaded channel of a multichannel device at
		/// a rate as specified by the jog control. The cues for each 
		/// channel does not have be cued to the same PTS value.
		/// </summary>
		/// <param name="jogRate"></param>
		/// <remarks>
		/// This method is inteded to support a jog wheel on channels that have
		/// gateway overlays, such a ring buffer or edit-on-fly, because those
		/// channels may lack the ability to edit independent clips.
		/// </remarks>
		void JogPlay(float jogRate);
	}
}
